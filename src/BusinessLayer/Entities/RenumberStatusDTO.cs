/*
 * Result of a renumbering: how many were renumbered and the next number.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class RenumberStatusDTO
    {
        public int Renumbered { get; set; }
        public int NextNumber { get; set; }
    }
}
