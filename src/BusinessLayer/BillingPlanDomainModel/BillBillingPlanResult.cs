/*
 * Outcome codes for billing plans; the members take the values 0 to 4 in order.
 */
namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public enum BillBillingPlanResult
    {
        Success,
        ZeroCountMatchingItems,
        DocumentSaved,
        ValidationFailed,
        InsertFailed
    }
}
