using System;

namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    /// <summary>
    /// A plan's creation record (document, record, year) or, without a creation document, a Guid.
    /// The first kind gets an Id encoding the triple and a Guid id has the triple 0, 0, 0, so the
    /// kind and Id alone decide equality.
    /// </summary>
    public sealed class BillingPlanId : IEquatable<BillingPlanId>
    {
        private BillingPlanId(int parentDocumentId, int recordDocumentId, short yearId, Guid id, bool isEmpty)
        {
            ParentDocumentId = parentDocumentId;
            RecordDocumentId = recordDocumentId;
            ParentDocumentYearId = yearId;
            Id = id;
            IsBillingPlanWithEmptyCreationDocument = isEmpty;
        }

        public int ParentDocumentId { get; }
        public int RecordDocumentId { get; }
        public short ParentDocumentYearId { get; }
        public Guid Id { get; }
        public bool IsBillingPlanWithEmptyCreationDocument { get; }

        public static BillingPlanId ForBillingPlanWithCreationDocumentOfValue(int parentDocumentId, int recordDocumentId, short yearId)
            => new BillingPlanId(parentDocumentId, recordDocumentId, yearId, new Guid(parentDocumentId, yearId, 0, BitConverter.GetBytes((long)recordDocumentId)), false);

        public static BillingPlanId ForBillingPlanWithEmptyCreationDocumentOfValueId(Guid id) => new BillingPlanId(0, 0, 0, id, true);

        public bool Equals(BillingPlanId other)
            => other is not null && Id == other.Id && IsBillingPlanWithEmptyCreationDocument == other.IsBillingPlanWithEmptyCreationDocument;

        public override bool Equals(object obj) => Equals(obj as BillingPlanId);

        public override int GetHashCode() => Id.GetHashCode();
    }
}
