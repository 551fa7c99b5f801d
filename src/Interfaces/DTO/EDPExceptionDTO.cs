/*
 * Plain row of table TABEXC as bound by EDPExceptionsMap, holding a year, a document, an integer
 * category and three decimal amounts.
 */
namespace Sage.PL.FK.Api.Interfaces.DTO
{
    public class EDPExceptionDTO
    {
        public int Id { get; set; }
        public int YearId { get; set; }
        public int DocumentId { get; set; }
        public int Category { get; set; }
        public decimal Amount { get; set; }
        public decimal AutomaticallyCalculatedAmount { get; set; }
        public decimal DocumentAmount { get; set; }
    }
}
