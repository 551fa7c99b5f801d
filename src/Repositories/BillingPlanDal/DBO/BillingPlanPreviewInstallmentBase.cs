/*
 * Per-installment preview columns: date, correction flag, nullable cost, side, billed flag, and a
 * nullable billing document id and year.
 */
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using System;

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public abstract class BillingPlanPreviewInstallmentBase
    {
        public DateTime Date { get; set; }
        public bool IsCorrection { get; set; }
        public double? Cost { get; set; }
        public DocumentSideEnum Side { get; set; }
        public bool IsBilled { get; set; }
        public int? BillingDocumentId { get; set; }
        public short? BillingDocumentYearId { get; set; }
    }
}
