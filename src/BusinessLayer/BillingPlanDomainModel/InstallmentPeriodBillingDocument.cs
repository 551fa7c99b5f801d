/*
 * Records which document, record and year settled a period. OfValues is the only factory that sets
 * Exists, so a settled period always carries ids.
 */
namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    /// <summary>
    /// The document that settled a period; Exists is false while the period is unsettled.
    /// </summary>
    public class InstallmentPeriodBillingDocument
    {
        private InstallmentPeriodBillingDocument()
        {
        }

        public bool Exists { get; private init; }
        public int DocumentId { get; private init; }
        public int DocumentRecordId { get; private init; }
        public short DocumentYearId { get; private init; }

        /// <summary>
        /// Sets Exists to true together with the three ids of the settling record.
        /// </summary>
        public static InstallmentPeriodBillingDocument OfValues(int documentId, int documentRecordId, short documentYearId)
            => new InstallmentPeriodBillingDocument { Exists = true, DocumentId = documentId, DocumentRecordId = documentRecordId, DocumentYearId = documentYearId };

        /// <summary>
        /// Leaves Exists false and every id at 0.
        /// </summary>
        public static InstallmentPeriodBillingDocument CreateEmpty() => new InstallmentPeriodBillingDocument();
    }
}
