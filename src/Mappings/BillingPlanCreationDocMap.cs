/*
 * Maps BillingPlanCreationDocDbo to BillingPlanCreationDocs in schema FK; EF tracks each loaded
 * row by its Id key.
 */
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class BillingPlanCreationDocMap : EntityTypeConfiguration<BillingPlanCreationDocDbo>
    {
        public BillingPlanCreationDocMap()
        {
            // Filled only by DbSet.SqlQuery from SqlResources.BillingPlanCreationDocs.
            ToTable("BillingPlanCreationDocs", "FK");
            HasKey(x => x.Id);
        }
    }
}
