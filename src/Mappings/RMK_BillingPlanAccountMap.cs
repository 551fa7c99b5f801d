/*
 * Binds RMK_BillingPlanAccount, a YearId and Synt pair with an Id key, to RMK_BillingPlanAccounts.
 */
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class RMK_BillingPlanAccountMap : EntityTypeConfiguration<RMK_BillingPlanAccount>
    {
        public RMK_BillingPlanAccountMap()
        {
            ToTable("RMK_BillingPlanAccounts", "FK");
            HasKey(x => x.Id);
        }
    }
}
