/*
 * Reads document records for a year, with or without accounts. It also returns a nullable
 * show-all-accounts flag and finds correction records by document positions and record id.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities.RMK;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.Interfaces.Repositories.BillingPlanDal
{
    public interface IBillingPlanCreationRecordsRepository
    {
        IEnumerable<DocumentRecord> GetAllForYear(short yearId);
        bool? CanShowAllAccounts(short yearId);
        IEnumerable<DocumentRecord> GetAllWithAcountsForYear(short yearId, bool allowDictionary);
        IEnumerable<DocumentRecord> GetCorrectionRecordsFor(IEnumerable<int> documentPosition, int recordId, short yearId);
    }
}
