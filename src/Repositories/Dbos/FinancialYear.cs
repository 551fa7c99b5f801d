/*
 * Holds a financial year's rokId, Catalog name and CostSchema number as plain settable properties.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.Dbos
{
    public class FinancialYear
    {
        public short rokId { get; set; }
        public string Catalog { get; set; }
        public short CostSchema { get; set; }
    }
}
