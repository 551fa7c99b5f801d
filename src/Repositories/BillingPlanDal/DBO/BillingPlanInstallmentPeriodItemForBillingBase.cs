/*
 * Columns used for billing: the zapisTworz and zapisRozlicz positions, kwota and kwotaTworz,
 * tresc, strona and dokTworz. Subclasses add a plan Guid or document identifiers.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public abstract class BillingPlanInstallmentPeriodItemForBillingBase
    {
        public int zapisTworzSynt { get; set; }
        public int zapisTworzPoz1 { get; set; }
        public int zapisTworzPoz2 { get; set; }
        public int zapisTworzPoz3 { get; set; }
        public int zapisTworzPoz4 { get; set; }
        public int zapisTworzPoz5 { get; set; }
        public int zapisRozliczSynt { get; set; }
        public int zapisRozliczPoz1 { get; set; }
        public int zapisRozliczPoz2 { get; set; }
        public int zapisRozliczPoz3 { get; set; }
        public int zapisRozliczPoz4 { get; set; }
        public int zapisRozliczPoz5 { get; set; }
        public double kwota { get; set; }
        public double kwotaTworz { get; set; }
        public string tresc { get; set; }
        public short strona { get; set; }
        /// <summary>
        /// dokTworz is a string here, while BillingPlanInstallmentPeriodItemBase holds int
        /// dokTworzId.
        /// </summary>
        public string dokTworz { get; set; }
    }
}
