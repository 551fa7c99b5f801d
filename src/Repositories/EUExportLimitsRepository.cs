/*
 * Reads and writes EU export limits, reading through the EUExportLimits set and writing through
 * the FK.EUExportLimits_UPDATE and FK.EUExportLimits_INSERT stored procedures. Update picks the
 * procedure by Id. UpdateAll, RestoreDefaultValues and CopyIntoNewYear all end in Update, called
 * once per record with its own context.
 */
namespace Sage.PL.FK.Api.DAL.Repositories
{
    using Sage.PL.FK.Api.BusinessLayer.Entities;
    using Sage.PL.FK.Api.Interfaces.Repositories;
    using System.Collections.Generic;
    using System.Linq;
    public class EUExportLimitsRepository : IEUExportLimitsRepository
    {
        public List<EUExportLimit> GetAll()
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                return context.EUExportLimits.ToList();
            }
        }

        public List<EUExportLimit> GetAllByYear(int year)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // Rows with Id 0 come back for every year, alongside the requested year's own
                // rows.
                return context.EUExportLimits.Where(x => x.Year == year || x.Id == 0).ToList();
            }
        }

        public void Update(EUExportLimit record)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // Null amounts become 0 on the passed record itself before either procedure runs.
                record.ActualAmount = record.ActualAmount ?? 0;
                record.DefaultAmount = record.DefaultAmount ?? 0;

                // A positive Id updates the amounts of that row; Id 0 or less inserts a new row
                // keyed by CountryId and Year.
                if (record.Id > 0)
                    context.Database.ExecuteSqlCommand(
                        "EXECUTE FK.EUExportLimits_UPDATE @Id, @ActualAmount, @DefaultAmount",
                        new System.Data.SqlClient.SqlParameter("Id", record.Id),
                        new System.Data.SqlClient.SqlParameter("ActualAmount", record.ActualAmount),
                        new System.Data.SqlClient.SqlParameter("DefaultAmount", record.DefaultAmount));
                else
                    context.Database.ExecuteSqlCommand(
                        "EXECUTE FK.EUExportLimits_INSERT @CountryId, @Year, @ActualAmount, @DefaultAmount",
                        new System.Data.SqlClient.SqlParameter("CountryId", record.CountryId),
                        new System.Data.SqlClient.SqlParameter("Year", record.Year),
                        new System.Data.SqlClient.SqlParameter("ActualAmount", record.ActualAmount),
                        new System.Data.SqlClient.SqlParameter("DefaultAmount", record.DefaultAmount));

            }
        }

        public void UpdateAll(List<EUExportLimit> list)
        {
            // Items are written one at a time with no shared transaction, so a failure part way
            // leaves the earlier items saved.
            foreach (var item in list)
            {
                Update(item);
            }
        }

        public void RestoreDefaultValues(int year)
        {
            var list = GetAllByYear(year);
            foreach (var item in list)
            {
                // A null DefaultAmount leaves ActualAmount null here, and Update then stores both
                // as 0.
                item.ActualAmount = item.DefaultAmount;
                Update(item);
            }
        }

        public bool CopyIntoNewYear(int year)
        {
            // Returns false without writing anything when the previous year has no rows.
            var listLastYear = GetAllByYear(year - 1);
            if (listLastYear.Count() == 0)
                return false;

            List<EUExportLimit> newList = new List<EUExportLimit>();
            foreach (var item in listLastYear)
            {
                item.Year = year;
                // Resetting Id to 0 makes Update insert a copy for the new year instead of
                // changing last year's row.
                item.Id = 0;
                newList.Add(item);
            }
            UpdateAll(newList);
            return true;
        }
    }
}
