/*
 * Dimensioning status of a plan row: none 0, valid 1, invalid 2.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Enums
{
    public enum BillingPlanDimensioningStatus
    {
        None = 0,
        Valid = 1,
        Invalid = 2
    }
}
