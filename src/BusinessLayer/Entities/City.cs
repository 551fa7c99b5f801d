/*
 * A city dictionary entry with both Guid and integer ids, an active flag, a position, a shortcut
 * and a title.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class City
    {
        public System.Guid Guid { get; set; }
        public int Id { get; set; }
        public bool IsActive { get; set; }
        public int Position { get; set; }
        public string Shortcut { get; set; }
        public string Title { get; set; }
    }
}
