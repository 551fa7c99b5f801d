/*
 * Data shared by creation and correction documents: the document, record and year ids, cost, side,
 * account, month and description. The setters are protected init, so only a subclass's factory can
 * set them, and only once.
 */
using System;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.Utils;

namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public abstract class BillingPlanDocument
    {
        public int ParentDocumentId { get; protected init; }
        public int DocumentRecordId { get; protected init; }
        public short DocumentYearId { get; protected init; }
        public Money Cost { get; protected init; }
        public DocumentSide DocumentSide { get; protected init; }
        public DocumentAccount DocumentAccount { get; protected init; }
        public DateTime? MonthAndYear { get; protected init; }
        public string Description { get; protected init; }
    }
}
