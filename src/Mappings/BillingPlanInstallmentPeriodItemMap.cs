using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class BillingPlanInstallmentPeriodItemMap : EntityTypeConfiguration<BillingPlanInstallmentPeriodItemDbo>
    {
        public BillingPlanInstallmentPeriodItemMap()
        {
            ToTable("rozliczeniaMiedzyokr", "FK");
            HasKey(x => x.Id);
            // Plans with a creation document are keyed by the document, so these columns exist
            // only in the table of plans without one.
            Ignore(x => x.BillingPlanId);
            Ignore(x => x.BillingPlanCost);
            Ignore(x => x.BillingPlanDate);
            Ignore(x => x.BillingPlanDescription);
        }
    }
}
