/*
 * Single-flag result row; Allow also serves as its EF key.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class BillingPlanCreationShowAllAccountsDbo
    {
        public bool Allow { get; set; }
    }
}
