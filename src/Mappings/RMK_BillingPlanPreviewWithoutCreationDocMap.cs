/*
 * Binds BillingPlanPreviewWithoutCreationDocDbo to BillingPlanPreviewsWithoutDocs. Its key Id is a
 * Guid, whereas BillingPlanPreviewDocDbo is keyed by an int Id.
 */
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class RMK_BillingPlanPreviewWithoutCreationDocMap : EntityTypeConfiguration<BillingPlanPreviewWithoutCreationDocDbo>
    {
        public RMK_BillingPlanPreviewWithoutCreationDocMap()
        {
            // Filled only by DbSet.SqlQuery from SqlResources.BillingPlanPreviewsWithoutDocs.
            ToTable("BillingPlanPreviewsWithoutDocs", "FK");
            HasKey(x => x.Id);
        }
    }
}
