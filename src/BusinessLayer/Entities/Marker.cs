/*
 * A named marker with an id and an active flag.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class Marker
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
    }
}
