/*
 * A country dictionary entry; Program prints it as "PL Polska".
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class Country
    {
        public int Id { get; set; }
        public string Shortcut { get; set; }
        public string Name { get; set; }
    }
}
