/*
 * Binds additional-account rows to RMK_BillingPlanAdditionalAccounts keyed by Id. Description is
 * ignored, so EF neither reads nor writes it, and it stays null unless code sets it.
 */
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class RMK_BillingPlanInstallmentAdditionalAccountDbosMap : EntityTypeConfiguration<RMK_BillingPlanInstallmentAdditionalAccountDbo>
    {
        public RMK_BillingPlanInstallmentAdditionalAccountDbosMap()
        {
            ToTable("RMK_BillingPlanAdditionalAccounts", "FK");
            HasKey(x => x.Id);
            Ignore(x => x.Description);
        }
    }
}
