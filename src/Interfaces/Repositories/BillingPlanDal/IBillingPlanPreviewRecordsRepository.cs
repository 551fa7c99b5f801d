/*
 * Returns billing plan records for the given months as one sequence.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities.RMK;
using System;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.Interfaces.Repositories.BillingPlanDal
{
    public interface IBillingPlanPreviewRecordsRepository
    {
        IEnumerable<BillingPlanRecord> GetAllFor(IEnumerable<DateTime> months);
    }
}
