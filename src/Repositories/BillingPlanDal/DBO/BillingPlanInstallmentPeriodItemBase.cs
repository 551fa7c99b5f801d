/*
 * Column set shared by both installment-period tables. It holds the key Id, the four BillingPlan
 * fields, the dokTworz and zapisTworz groups, the dokRozlicz and zapisRozlicz groups, and data,
 * kwota, tresc, korekta, stan and uwagi.
 */
using System;

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public abstract class BillingPlanInstallmentPeriodItemBase
    {
        public int Id { get; set; }
        /// <summary>
        /// BillingPlanInstallmentPeriodItemMap ignores these four, so after a load they keep their
        /// defaults: Guid.Empty, 0, DateTime.MinValue and null.
        /// </summary>
        public Guid BillingPlanId { get; set; }
        public double BillingPlanCost { get; set; }
        public DateTime BillingPlanDate { get; set; }
        public string BillingPlanDescription { get; set; }
        public int dokTworzId { get; set; }
        public short dokTworzRokId { get; set; }
        public int zapisTworzIdDlaRozliczen { get; set; }
        public byte dokTworzBufor { get; set; }
        public short strona { get; set; }
        public int zapisTworzSynt { get; set; }
        public int zapisTworzPoz1 { get; set; }
        public int zapisTworzPoz2 { get; set; }
        public int zapisTworzPoz3 { get; set; }
        public int zapisTworzPoz4 { get; set; }
        public int zapisTworzPoz5 { get; set; }
        public DateTime data { get; set; }
        public double kwota { get; set; }
        public string tresc { get; set; }
        /// <summary>
        /// Only this dokRozlicz group is nullable. The zapisRozlicz columns below are ints, and EF6
        /// cannot load a NULL into them.
        /// </summary>
        public int? dokRozliczId { get; set; }
        public short? dokRozliczRokId { get; set; }
        public int? zapisRozliczIdDlaRozliczen { get; set; }
        public byte? dokRozliczBufor { get; set; }
        public int zapisRozliczSynt { get; set; }
        public int zapisRozliczPoz1 { get; set; }
        public int zapisRozliczPoz2 { get; set; }
        public int zapisRozliczPoz3 { get; set; }
        public int zapisRozliczPoz4 { get; set; }
        public int zapisRozliczPoz5 { get; set; }
        public bool korekta { get; set; }
        public byte stan { get; set; }
        public string uwagi { get; set; }
    }
}
