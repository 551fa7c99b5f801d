/*
 * Preview row keyed by a Guid Id, with a plain Description in place of document fields.
 */
using System;

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class BillingPlanPreviewWithoutCreationDocDbo : BillingPlanPreviewDocBase
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
    }
}
