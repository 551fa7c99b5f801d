/*
 * Adds an integer Id to the shared preview installment base fields.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class RMK_BillingPlanPreviewInstallmentDbo : BillingPlanPreviewInstallmentBase
    {
        public int Id { get; set; }
    }
}
