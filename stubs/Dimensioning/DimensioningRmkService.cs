// Stand-in for the dimensioning module's billing-plan service (Sage.PL.Dimensioning.Services): answers from an in-memory store of dimensioned items that the host fills.
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Dimensioning.Services.Generic;

namespace Sage.PL.Dimensioning.Services
{
    /// <summary>Key of a billing plan; 0 from CompareTo means the same plan.</summary>
    public abstract class RmkPlanId
    {
        public abstract int CompareTo(RmkPlanId other);
    }

    public class RmkPlanDocumentId : RmkPlanId
    {
        private readonly (short, int, int) key;

        public RmkPlanDocumentId(short yearId, int documentId, int recordId)
        {
            key = (yearId, documentId, recordId);
        }

        public override int CompareTo(RmkPlanId other) =>
            other is RmkPlanDocumentId o ? key.CompareTo(o.key) : other == null ? 1 : -1;
    }

    public class RmkPlanGuid : RmkPlanId
    {
        private readonly Guid id;

        public RmkPlanGuid(Guid id)
        {
            this.id = id;
        }

        public override int CompareTo(RmkPlanId other) => other is RmkPlanGuid o ? id.CompareTo(o.id) : 1;
    }

    /// <summary>Key of a dimensioned item; only used as a type argument here.</summary>
    public class RmkItemId
    {
    }

    public enum RmkItemKind { BillingPlan, BillingPlanOnDemand }

    public enum RmkItemSide { Ma = 0, Wn = 1 }

    /// <summary>The dimension divisions of one account and side of a plan in one period.</summary>
    public class RmkItem
    {
        public RmkPlanId ParentId { get; set; }
        public RmkItemKind Kind { get; set; }
        public int Synt { get; set; }
        public int A1 { get; set; }
        public int A2 { get; set; }
        public int A3 { get; set; }
        public int A4 { get; set; }
        public int A5 { get; set; }
        public RmkItemSide Side { get; set; }
        public DateTime Period { get; set; }
        public DimensionedItemDivisions<RmkPlanId, RmkItemId> Divisions { get; } = new DimensionedItemDivisions<RmkPlanId, RmkItemId>();

        public bool IsEmpty() => Divisions.Count == 0;
    }

    public class DimensioningRmkService
    {
        /// <summary>The dimensioning module's data; the host fills it.</summary>
        public static List<RmkItem> Items { get; } = new List<RmkItem>();

        /// <summary>Items of the given plans; with periodDate, only those of its month.</summary>
        public IEnumerable<RmkItem> GetItems(IEnumerable<RmkPlanId> planIds, DateTime? periodDate)
        {
            var ids = planIds.ToList();
            lock (Items)
            {
                return Items.Where(x => ids.Any(id => id.CompareTo(x.ParentId) == 0)
                        && (periodDate == null || (x.Period.Year == periodDate.Value.Year && x.Period.Month == periodDate.Value.Month)))
                    .ToList();
            }
        }
    }
}

namespace Sage.PL.Dimensioning.Services.Generic
{
    public class DimensionValue
    {
        public string Symbol { get; set; }
    }

    public class DimensionedItemDivision<TParentId, TItemId>
    {
        public decimal Amount { get; set; }
        public int DivisionType { get; set; }
        public decimal DivisionPercent { get; set; }

        /// <summary>Dimension code to value, in the order the dimensions are listed; a null value or empty symbol is a dimension not set.</summary>
        public IDictionary<string, DimensionValue> Dimensions { get; } = new Dictionary<string, DimensionValue>();
    }

    public class DimensionedItemDivisions<TParentId, TItemId> : List<DimensionedItemDivision<TParentId, TItemId>>
    {
        /// <summary>True when every division has all its dimensions set.</summary>
        public bool IsValid => TrueForAll(d => d.Dimensions.Values.All(v => !string.IsNullOrEmpty(v?.Symbol)));
    }
}
