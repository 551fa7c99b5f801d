/*
 * Maintains export limits by year: reads all rows or one year's rows, updates rows, restores a
 * year's defaults, and copies into a new year, returning a bool.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IEUExportLimitsRepository
    {
        List<EUExportLimit> GetAll();
        List<EUExportLimit> GetAllByYear(int year);
        void Update(EUExportLimit record);
        void UpdateAll(List<EUExportLimit> list);
        void RestoreDefaultValues(int year);
        bool CopyIntoNewYear(int year);
    }
}
