/*
 * Preview columns shared by both preview row types, on top of the account tree. They hold the
 * amount, a nullable correction cost and billed flag, HaveBO and DueBO, side, state, date and an
 * int dimensioning status.
 */
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using System;

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public abstract class BillingPlanPreviewDocBase : BillingPlanTreeDocBase
    {
        public double Amount { get; set; }
        public double? CorrectionCost { get; set; }
        public bool? IsBilled { get; set; }
        public double? HaveBO { get; set; }
        public double? DueBO { get; set; }
        public DocumentSideEnum Side { get; set; }
        public int State { get; set; }
        public DateTime? DocumentDate { get; set; }
        public int DimensioningStatus { get; set; }
    }
}
