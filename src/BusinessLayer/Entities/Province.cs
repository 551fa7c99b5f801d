/*
 * A province dictionary entry: id, name and shortcut.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class Province
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Shortcut { get; set; }
    }
}
