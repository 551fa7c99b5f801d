/*
 * A yearly limit for one country; both the actual and the default amount may be null.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class EUExportLimit
    {
        public int Id { get; set; }
        public int CountryId { get; set; }
        public int Year { get; set; }
        public decimal? ActualAmount { get; set; }
        public decimal? DefaultAmount { get; set; }
    }
}
