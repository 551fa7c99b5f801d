/*
 * A banking operation: id, date, contractor id, description, amount and the part of it already
 * settled.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class BankingOperation
    {
        public int Id { get; set; }
        public System.DateTime Date { get; set; }
        public int ContractorId { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public decimal SettledAmount { get; set; }
    }
}
