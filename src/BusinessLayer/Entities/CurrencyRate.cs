/*
 * An exchange rate for one currency on one date, taken from a named table. It holds buying,
 * selling and average rates, remarks and a used flag; Program saves one and reads it back by Id.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class CurrencyRate
    {
        public int Id { get; set; }
        public System.DateTime Date { get; set; }
        public string Currency { get; set; }
        public string TableName { get; set; }
        public decimal BuyingRate { get; set; }
        public decimal SellingRate { get; set; }
        public decimal AverageRate { get; set; }
        public string Remarks { get; set; }
        public bool IsUsed { get; set; }
    }
}
