using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class RMK_BillingPlanPreviewInstallmentMap : EntityTypeConfiguration<RMK_BillingPlanPreviewInstallmentDbo>
    {
        public RMK_BillingPlanPreviewInstallmentMap()
        {
            // A view with one row per installment; Id is the plan id of BillingPlanPreviewDocs.
            ToTable("RMK_BillingPlanPreviewInstallments", "FK");
            HasKey(x => new { x.Id, x.Date, x.IsCorrection });
        }
    }
}
