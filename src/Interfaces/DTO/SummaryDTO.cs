/*
 * Three decimal totals, returned by IEDPExceptionsRepository.GetSummaryFor for a subquery.
 */
namespace Sage.PL.FK.Api.Interfaces.DTO
{
    public class SummaryDTO
    {
        public decimal NetValue { get; set; }
        public decimal AutomaticValue { get; set; }
        public decimal DocumentValue { get; set; }
    }
}
