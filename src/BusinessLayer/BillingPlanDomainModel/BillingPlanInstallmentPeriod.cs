/*
 * One month of a plan: the items to post, the document that settled it, and two lists of
 * additional accounts, automatic and on demand. The private constructor and init-only properties
 * leave RestoreFrom as the only way to build one. RestoreFrom always moves the month to its first
 * day at midnight.
 */
using System;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public class BillingPlanInstallmentPeriod
    {
        private BillingPlanInstallmentPeriod()
        {
        }

        /// <summary>
        /// First day of the period's month: billing selects rows and additional accounts by it.
        /// </summary>
        public DateTime MonthAndYear { get; private init; }
        /// <summary>
        /// An empty document, with Exists false, marks the period as not yet settled.
        /// </summary>
        public InstallmentPeriodBillingDocument InstallmentPeriodBillingDocument { get; private init; }
        public IReadOnlyList<BillingPlanInstallmentPeriodItem> BillingPlanInstallmentPeriodItems { get; private init; }
        public IReadOnlyList<BillingPlanInstallmentPeriodAdditionalItem> AutomaticAdditionalAccounts { get; private init; }
        public IReadOnlyList<BillingPlanInstallmentPeriodAdditionalItem> OnDemandAdditionalAccounts { get; private init; }

        /// <summary>
        /// The lists are stored as passed, not copied, so later changes by the caller show through
        /// the read-only views.
        /// </summary>
        public static BillingPlanInstallmentPeriod RestoreFrom(DateTime monthAndYear, List<BillingPlanInstallmentPeriodItem> items, InstallmentPeriodBillingDocument billingDocument,
            List<BillingPlanInstallmentPeriodAdditionalItem> automaticAdditionalAccounts, List<BillingPlanInstallmentPeriodAdditionalItem> onDemandAdditionalAccounts)
        {
            // Drops the day and time: 2024-01-17 14:30 becomes 2024-01-01 00:00. Periods of the
            // same month therefore compare equal by MonthAndYear.
            return new BillingPlanInstallmentPeriod
            {
                MonthAndYear = new DateTime(monthAndYear.Year, monthAndYear.Month, 1),
                BillingPlanInstallmentPeriodItems = items,
                InstallmentPeriodBillingDocument = billingDocument,
                AutomaticAdditionalAccounts = automaticAdditionalAccounts,
                OnDemandAdditionalAccounts = onDemandAdditionalAccounts
            };
        }
    }
}
