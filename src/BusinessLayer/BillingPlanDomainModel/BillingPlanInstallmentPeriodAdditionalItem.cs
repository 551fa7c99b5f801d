namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    /// <summary>
    /// An extra posting of a period: a new two-sided position, or with DivisionSide a split record
    /// of the previous position on that side.
    /// </summary>
    public class BillingPlanInstallmentPeriodAdditionalItem
    {
        public BillingPlanInstallmentPeriodAdditionalItem(decimal dueCost, string dueAccount, decimal haveCost, string havAccount, DocumentSideEnum? divisionSide)
        {
            DueCost = dueCost;
            DueAccount = dueAccount;
            HaveCost = haveCost;
            HavAccount = havAccount;
            DivisionSide = divisionSide;
        }

        public decimal DueCost { get; }
        public string DueAccount { get; }
        public decimal HaveCost { get; }
        public string HavAccount { get; }
        public DocumentSideEnum? DivisionSide { get; }
    }
}
