/*
 * An amount paired with a currency, both fixed at construction; Program builds 300 PLN with it.
 */
namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.Utils
{
    public class Money
    {
        public Money(decimal amount, Currency currency)
        {
            Amount = amount;
            Currency = currency;
        }

        public decimal Amount { get; }
        public Currency Currency { get; }
    }
}
