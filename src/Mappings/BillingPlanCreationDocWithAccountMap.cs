/*
 * Maps BillingPlanCreationDocWithAccountDbo to BillingPlanCreationDocsWithAccounts, keyed by the
 * base Id. Its DocumentId, RecordId and Amount are nullable, so rows may lack them.
 */
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class BillingPlanCreationDocWithAccountMap : EntityTypeConfiguration<BillingPlanCreationDocWithAccountDbo>
    {
        public BillingPlanCreationDocWithAccountMap()
        {
            // Filled only by DbSet.SqlQuery from SqlResources.BillingPlanCreationDocsWithAccounts.
            ToTable("BillingPlanCreationDocsWithAccounts", "FK");
            HasKey(x => x.Id);
        }
    }
}
