/*
 * Binds rows to RMK_RozliczeniaMiedzyokrBezDokumentu keyed by Id. Unlike
 * BillingPlanInstallmentPeriodItemMap it ignores nothing, so BillingPlanId and the other
 * BillingPlan columns are loaded.
 */
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class RMK_BillingPlanInstallmentPeriodItemWithoutCreationDocumentMap : EntityTypeConfiguration<RMK_BillingPlanInstallmentPeriodItemWithoutCreationDocumentDbo>
    {
        public RMK_BillingPlanInstallmentPeriodItemWithoutCreationDocumentMap()
        {
            ToTable("RMK_RozliczeniaMiedzyokrBezDokumentu", "FK");
            HasKey(x => x.Id);
        }
    }
}
