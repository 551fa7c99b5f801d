/*
 * Keys preview installments on BillingPlanId, Date and IsCorrection, so EF treats rows that share
 * a plan, date and correction flag as one entity.
 */
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class RMK_BillingPlanPreviewInstallmentWithoutCreationDocMap : EntityTypeConfiguration<RMK_BillingPlanPreviewInstallmentWithoutCreationDocDbo>
    {
        public RMK_BillingPlanPreviewInstallmentWithoutCreationDocMap()
        {
            ToTable("RMK_BillingPlanPreviewInstallmentsWithoutDocument", "FK");
            HasKey(x => new { x.BillingPlanId, x.Date, x.IsCorrection });
        }
    }
}
