/*
 * Billing row identified by the plan's Guid instead of document identifiers.
 */
using System;

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class BillingPlanInstallmentPeriodItemForBillingBaseWithoutDocument : BillingPlanInstallmentPeriodItemForBillingBase
    {
        public Guid BillingPlanId { get; set; }
    }
}
