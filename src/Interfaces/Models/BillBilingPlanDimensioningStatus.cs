/*
 * Two flags returned for one plan by IBillingPlanRepository.GetDimensionsStatus.
 */
namespace Sage.PL.FK.Api.Interfaces.Models
{
    public class BillBilingPlanDimensioningStatus
    {
        public bool areDimensions { get; set; }
        public bool areRequiredDimensionsSet { get; set; }
    }
}
