/*
 * A currency identified by its code. PLN is the only instance, because the constructor is private.
 */
namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.Utils
{
    public sealed class Currency
    {
        public static readonly Currency PLN = new Currency("PLN");

        private Currency(string code) => Code = code;

        public string Code { get; }
    }
}
