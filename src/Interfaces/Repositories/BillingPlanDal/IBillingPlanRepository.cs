/*
 * Persistence contract for billing plans keyed by BillingPlanId. It creates and updates one plan
 * at a time, and confirms, unlocks or deletes a batch of plans. It reads a plan, its dimensioned
 * items and its dimensioning status; the last two take an optional period date that defaults to
 * null.
 */
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using System;
using System.Collections.Generic;
using Sage.PL.Dimensioning.Services;
using Sage.PL.FK.Api.Interfaces.Models;

namespace Sage.PL.FK.Api.Interfaces.Repositories.BillingPlanDal
{
    public interface IBillingPlanRepository
    {
        void Create(BillingPlan billingPlan);
        void UpdateBillingPlan(BillingPlan billingPlan);
        void Confirm(IEnumerable<BillingPlanId> billingPlanIds);
        void Unlock(IEnumerable<BillingPlanId> billingPlanIds);
        void Delete(IEnumerable<BillingPlanId> billingPlanIds);
        BillingPlan Get(BillingPlanId billingPlanId);
        IEnumerable<RmkItem> GetDimensionedItems(IEnumerable<BillingPlanId> planIds, DateTime? periodDate = null);
        BillBilingPlanDimensioningStatus GetDimensionsStatus(BillingPlanId planId, DateTime? periodDate = null);
    }
}
