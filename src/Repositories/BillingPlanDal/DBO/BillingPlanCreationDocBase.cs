/*
 * Columns shared by creation-document rows: the account tree from BillingPlanTreeDocBase, plus key
 * Id, year, site, evidence prefix and number, and document name, description and date.
 */
using System;

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public abstract class BillingPlanCreationDocBase : BillingPlanTreeDocBase
    {
        public int Id { get; set; }
        public short DocumentYearId { get; set; }
        public int? DocumentSite { get; set; }
        public string EvidenceNumberPrefix { get; set; }
        public int? EvidenceNumber { get; set; }
        public string DocumentName { get; set; }
        public string DocumentDescription { get; set; }
        public DateTime? DocumentDate { get; set; }
    }
}
