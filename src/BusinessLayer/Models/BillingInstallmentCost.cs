/*
 * One month cell of a plan preview: its cost, whether it is billed, and the ids of the billing
 * document, if there is one.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Models
{
    public class BillingInstallmentCost
    {
        public decimal Cost { get; set; }
        public bool IsBilled { get; set; }
        public int? BillingDocumentId { get; set; }
        public int? BillingDocumentYearId { get; set; }
    }
}
