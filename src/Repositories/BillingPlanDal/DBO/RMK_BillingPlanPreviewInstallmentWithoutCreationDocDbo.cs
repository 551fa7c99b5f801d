/*
 * Adds a Guid BillingPlanId to the shared preview installment base fields.
 */
using System;

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class RMK_BillingPlanPreviewInstallmentWithoutCreationDocDbo : BillingPlanPreviewInstallmentBase
    {
        public Guid BillingPlanId { get; set; }
    }
}
