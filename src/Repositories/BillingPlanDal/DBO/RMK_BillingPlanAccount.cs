/*
 * Row pairing a year id with a Synt value, keyed by Id.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class RMK_BillingPlanAccount
    {
        public int Id { get; set; }
        public short YearId { get; set; }
        public int Synt { get; set; }
    }
}
