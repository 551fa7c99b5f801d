/*
 * A contractor: ids, name, evidence number, shortcut and town, with its default price type,
 * gross-price flag and incidental flag.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class Contractor
    {
        public int Id { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string EvidenceNumber { get; set; }
        public string Shortcut { get; set; }
        public string Town { get; set; }
        public int DefaultPriceType { get; set; }
        public bool IsGrossPrice { get; set; }
        public bool IsIncidental { get; set; }
    }
}
