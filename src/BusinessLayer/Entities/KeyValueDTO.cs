/*
 * A plain pair of an integer id and a name.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class KeyValueDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
