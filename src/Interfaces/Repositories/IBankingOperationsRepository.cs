/*
 * Returns banking operations between two dates for one contractor, optionally only those with
 * discrepancies.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;
using System;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IBankingOperationsRepository
    {
        IEnumerable<BankingOperation> GetBankingOperations(DateTime from, DateTime to, bool showOnlyDiscrepancies, int contratorId);
    }
}
