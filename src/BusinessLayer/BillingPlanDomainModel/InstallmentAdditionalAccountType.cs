/*
 * Kinds of additional account: Automatic is 0, OnDemand is 1.
 */
namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public enum InstallmentAdditionalAccountType
    {
        Automatic = 0,
        OnDemand = 1
    }
}
