/*
 * One posted document record: account numbers and name, document, record and year ids, amount,
 * side, evidence and document numbers, and date. Unlike BillingPlanRecord, its ids and amount
 * cannot be null.
 */
using System;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;

namespace Sage.PL.FK.Api.BusinessLayer.Entities.RMK
{
    public class DocumentRecord
    {
        public string AccountFullNumber { get; set; }
        public string AccountNumber { get; set; }
        public string ParentAccountNumber { get; set; }
        public string AccountName { get; set; }
        public string RecordDescription { get; set; }
        public int DocumentId { get; set; }
        public int RecordId { get; set; }
        public short DocumentYearId { get; set; }
        public decimal Amount { get; set; }
        public DocumentSide Side { get; set; }
        public string EvidenceNumber { get; set; }
        public DateTime? DocumentDate { get; set; }
        public string DocumentNumber { get; set; }
        public int Id { get; set; }
    }
}
