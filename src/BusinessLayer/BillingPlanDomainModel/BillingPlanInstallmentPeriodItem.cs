/*
 * One posting of an installment period: an account, an amount and a description, all fixed at
 * construction.
 */
namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public class BillingPlanInstallmentPeriodItem
    {
        public BillingPlanInstallmentPeriodItem(DocumentAccount account, decimal value, string description)
        {
            Account = account;
            Value = value;
            Description = description;
        }

        public DocumentAccount Account { get; }
        public decimal Value { get; }
        public string Description { get; }
    }
}
