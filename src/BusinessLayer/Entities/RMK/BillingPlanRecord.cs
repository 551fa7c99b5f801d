/*
 * One row of a plan preview: either an account row or a plan row. Program treats a row with null
 * Amount as an account row. BO fields hold opening balances, BZ fields closing balances, and Plan
 * fields the planned closing balances, each split into a debit side (Due) and a credit side
 * (Have). Month columns go into AdditionalFields through AddAdditionalField.
 */
using System;
using System.Collections.Generic;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using Sage.PL.FK.Api.BusinessLayer.Enums;

namespace Sage.PL.FK.Api.BusinessLayer.Entities.RMK
{
    public class BillingPlanRecord
    {
        public string AccountFullNumber { get; set; }
        public string AccountNumber { get; set; }
        public string ParentAccountNumber { get; set; }
        public string Account { get; set; }
        public string DocShortcut { get; set; }
        public string DocumentName { get; set; }
        public int? DocumentId { get; set; }
        public int? RecordId { get; set; }
        public short? DocumentYearId { get; set; }
        public string RecordDescription { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Correction { get; set; }
        public bool? IsBilled { get; set; }
        public decimal? HaveBO { get; set; }
        public decimal? DueBO { get; set; }
        public decimal? HaveBZ { get; set; }
        public decimal? DueBZ { get; set; }
        public decimal? PlanHaveBZ { get; set; }
        public decimal? PlanDueBZ { get; set; }
        public DocumentSide Side { get; set; }
        public bool? IsConfirmed { get; set; }
        public DateTime? DocumentDate { get; set; }
        public string Id { get; set; }
        public BillingPlanDimensioningStatus DimensioningStatus { get; set; }

        /// <summary>
        /// Month columns, "Wn yyyy-MM" and "Ma yyyy-MM".
        /// </summary>
        public Dictionary<string, object> AdditionalFields { get; } = new Dictionary<string, object>();

        public void AddAdditionalField(string name, object value)
        {
            // The indexer replaces an existing value for the same column name, where
            // Dictionary.Add would throw on a duplicate.
            AdditionalFields[name] = value;
        }
    }
}
