/*
 * Installment row bound to RMK_RozliczeniaMiedzyokrBezDokumentu; every column comes from the base.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class RMK_BillingPlanInstallmentPeriodItemWithoutCreationDocumentDbo : BillingPlanInstallmentPeriodItemBase
    {
    }
}
