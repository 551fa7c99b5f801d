/*
 * Maps BillingPlanPreviewDocDbo to BillingPlanPreviewDocs keyed by Id, so EF merges rows that
 * share an Id into one tracked entity.
 */
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class BillingPlanPreviewDocMap : EntityTypeConfiguration<BillingPlanPreviewDocDbo>
    {
        public BillingPlanPreviewDocMap()
        {
            // Filled only by DbSet.SqlQuery from SqlResources.BillingPlanPreviewDocs.
            ToTable("BillingPlanPreviewDocs", "FK");
            HasKey(x => x.Id);
        }
    }
}
