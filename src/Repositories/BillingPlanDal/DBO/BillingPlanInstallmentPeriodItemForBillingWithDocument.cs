/*
 * Billing row that adds the non-nullable dokTworzId, dokTworzRokId and zapisTworzIdDlaRozliczen to
 * the shared columns.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class BillingPlanInstallmentPeriodItemForBillingWithDocument : BillingPlanInstallmentPeriodItemForBillingBase
    {
        public int dokTworzId { get; set; }
        public short dokTworzRokId { get; set; }
        public int zapisTworzIdDlaRozliczen { get; set; }
    }
}
