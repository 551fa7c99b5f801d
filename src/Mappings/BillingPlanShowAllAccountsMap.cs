/*
 * Maps a row with a single flag; EF needs a key, so the bool Allow serves as one, and only the two
 * rows true and false can be told apart.
 */
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class BillingPlanShowAllAccountsMap : EntityTypeConfiguration<BillingPlanCreationShowAllAccountsDbo>
    {
        public BillingPlanShowAllAccountsMap()
        {
            // Filled only by DbSet.SqlQuery from SqlResources.BillingPlanCreationShowAllAccounts.
            ToTable("BillingPlanCreationShowAllAccounts", "FK");
            HasKey(x => x.Allow);
        }
    }
}
