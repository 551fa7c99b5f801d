/*
 * Additional account amounts for one installment month, linked by a nullable plan Guid or nullable
 * dokTworz identifiers. It holds Due and Have cost-and-account pairs, an optional division side
 * and a type.
 */
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using System;

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class RMK_BillingPlanInstallmentAdditionalAccountDbo
    {
        public int Id { get; set; }
        public DateTime PeriodMonthAndYear { get; set; }
        public Guid? BillingPlanId { get; set; }
        public int? dokTworzId { get; set; }
        public short? dokTworzRokId { get; set; }
        public int? zapisTworzIdDlaRozliczen { get; set; }
        public double DueCost { get; set; }
        public string DueAccount { get; set; }
        public double HaveCost { get; set; }
        public string HavAccount { get; set; }
        public DocumentSideEnum? DivisionSide { get; set; }
        public InstallmentAdditionalAccountType InstallmentAdditionalAccountType { get; set; }
        /// <summary>
        /// Its map ignores this property, so EF entity loads and saves skip it.
        /// </summary>
        public string Description { get; set; }
    }
}
