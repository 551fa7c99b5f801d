/*
 * Supplies the current financial year id and the current posting date.
 */
using System;

namespace Sage.PL.FK.Api.Interfaces
{
    public interface IDateProvider
    {
        int GetCurrentYearId();
        DateTime GetCurrentPostingDate();
    }
}
