/*
 * Reads financial years from FK.FROK and derives their monthly periods, some in SQL and some in
 * C#. Most methods open their own FkApiDbContext and run raw SQL mapped by column alias.
 * GetAllPeriodsForDocuments and GetAllVatPeriodsForFinancialYear only format the months from
 * GetMonthPeriodsForFinancialYear, while GetFinancialPeriods and GetAllCalendarYears build on the
 * single-year and all-year readers. The injected date provider supplies the current year id where
 * one is needed.
 */
namespace Sage.PL.FK.Api.DAL.Repositories
{
    using Sage.PL.FK.Api.BusinessLayer;
    using Sage.PL.FK.Api.BusinessLayer.Entities;
    using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
    using Sage.PL.FK.Api.Interfaces;
    using Sage.PL.FK.Api.Interfaces.Models;
    using Sage.PL.FK.Api.Interfaces.Repositories;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PeriodRepository: IPeriodRepository
    {
        /// <summary>
        /// Supplies the current year id for GetPeriodsBordersForYear with a negative id and for
        /// IsCostSchemaForAutomaticAccountsInCurrentYear.
        /// </summary>
        private readonly IDateProvider dateProvider;
        /// <summary>
        /// Shared projection onto FinancialYear; callers append their own WHERE clause, and the
        /// aliases must match the FinancialYear property names.
        /// </summary>
        private const string baseSql = @"SELECT
            CONVERT(int, rokId) AS Id
            ,katalog AS Name
            ,poczatek AS BeginDate
            ,koniec AS EndDate
            ,dlugosc AS Length
            ,CONVERT(int, zamkniety) AS Status
            ,CONVERT(SMALLINT, mcZamkniety) AS ClosedPeriod 
            FROM FK.FROK";

        /// <summary>
        /// Target for queries returning a date pair; the StartDate and EndDate column aliases must
        /// match these property names.
        /// </summary>
        private class DatesDto
        {
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
        }

        public PeriodRepository(IDateProvider dateProvider)
        {
            this.dateProvider = dateProvider;
        }

        public IEnumerable<FinancialYear> GetAllFinancialYears()
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // All years, unfiltered, in whatever order the server returns them.
                return context.Database.SqlQuery<FinancialYear>(baseSql).ToList();
            }
        }


        public FinancialYear GetFinancialYear(int yearId)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // Null when no year has this id.
                return context.Database.SqlQuery<FinancialYear>($"{baseSql} WHERE rokId=@yearId", new System.Data.SqlClient.SqlParameter("yearId", yearId)).FirstOrDefault();
            }

        }

        public FinancialYear GetFinancialYearByDate(DateTime date)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // The date is sent as a yyyyMMdd string, which SQL Server reads as a date under
                // any language setting; BETWEEN includes both borders, and null means no year
                // covers the date.
                return context.Database.SqlQuery<FinancialYear>($"{baseSql} WHERE @date BETWEEN poczatek AND koniec", new System.Data.SqlClient.SqlParameter("date", date.ToString("yyyyMMdd"))).FirstOrDefault();
            }

        }

        public IEnumerable<DateTime> GetFinancialPeriods(int yearId)
        {
            List<DateTime> periods = new List<DateTime>();
            var year = GetFinancialYear(yearId);
            if (year != null)
            {
                // Starts on the first day of the begin month and steps a month at a time while not
                // past EndDate, so a year from 2023-04-15 to 2024-03-31 gives 12 entries,
                // 2023-04-01 to 2024-03-01. An unknown id leaves the list empty.
                for (DateTime s = new DateTime(year.BeginDate.Year, year.BeginDate.Month, 1); s <= year.EndDate; s = s.AddMonths(1))
                {
                    periods.Add(s);
                }
            }
            return periods;
        }

        public IEnumerable<int> GetAllCalendarYears()
        {
            var years = GetAllFinancialYears();
            // Needs at least one financial year, since Min and Max throw InvalidOperationException
            // on an empty sequence. Years spanning 2022-07-01 to 2024-06-30 give min 2022, max
            // 2024 and the range 2022, 2023, 2024.
            var min = years.Min(x => x.BeginDate.Year);
            var max = years.Max(x => x.EndDate.Year);
            return Enumerable.Range(min, max - min + 1).ToList();
        }

        public List<KeyValueDTO> GetAllYears()
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // The year's katalog becomes the Name beside its id.
                return context.Database.SqlQuery<KeyValueDTO>("SELECT convert(int, [rokId]) as Id,[katalog] as Name FROM [FK].[FROK]").ToList();
            }
        }

        public KeyValueDTO GetYearForTerm(int year, int month)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // The variables stay NULL when no year contains the first day of the month, so no
                // row is returned and the result is null. The columns are named after the KeyValueDTO
                // properties, because SqlQuery maps them by name.
                var sql = @"
                    DECLARE @id INT
                    DECLARE @yearName VARCHAR(13)
                    SELECT @id = [rokId], @yearName = [katalog] FROM [fk].[FROK]
                    WHERE [poczatek] <= CAST(datefromparts(@year, @month, 1) as datetime) AND [koniec] >= CAST(datefromparts(@year, @month, 1) as datetime)
                    SELECT @id AS Id, @yearName AS Name WHERE @id IS NOT NULL";

                return context.Database.SqlQuery<KeyValueDTO>(sql, new System.Data.SqlClient.SqlParameter("year", year), new System.Data.SqlClient.SqlParameter("month", month)).FirstOrDefault();
            }
        }

        public List<KeyValueDTO> GetAllPeriodsForYear(int yearId)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // The recursive CTE starts at the begin date itself, not the first of its month,
                // and adds a month while the result stays within the end date. Id is the month
                // number and Name its Polish month name, so 2023-04-01 to 2024-03-31 gives Ids 4
                // to 12, then 1 to 3.
                var sql = @"
                    DECLARE @start DATE
                    DECLARE @end DATE
                    SELECT @start = [poczatek], @end = [koniec] FROM [fk].[FROK] WHERE [rokId] = @yearId

                    ;WITH months(DATE)
                    AS
                    (
                        SELECT @start
                        UNION ALL
                        SELECT DATEADD(month, 1, DATE)
                        FROM months
                        WHERE DATEADD(month, 1, DATE) <= @end
                    )
                    SELECT
	                    MONTH(DATE) as [Id],
	                    CASE MONTH(DATE) 
		                    WHEN 1 THEN 'Styczeń'
		                    WHEN 2 THEN 'Luty'
		                    WHEN 3 THEN 'Marzec'
		                    WHEN 4 THEN 'Kwiecień'
		                    WHEN 5 THEN 'Maj'
		                    WHEN 6 THEN 'Czerwiec'
		                    WHEN 7 THEN 'Lipiec'
		                    WHEN 8 THEN 'Sierpień'
		                    WHEN 9 THEN 'Wrzesień'
		                    WHEN 10 THEN 'Październik'
		                    WHEN 11 THEN 'Listopad'
		                    WHEN 12 THEN 'Grudzień'
	                    END
	                    as [Name]
                    FROM months";

                return context.Database.SqlQuery<KeyValueDTO>(sql, new System.Data.SqlClient.SqlParameter("yearId", yearId)).ToList();
            }
        }

        public List<KeyValueDTO> GetAllPeriodsForYearContainingTerm(int year, int month)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // This is the same month list as GetAllPeriodsForYear, but the year is found by
                // the first day of the given month. The list is empty when no year contains it.
                var sql = @"
                    DECLARE @start DATE
                    DECLARE @end DATE
                    SELECT @start = [poczatek], @end = [koniec]
                    FROM [fk].[FROK]
                    WHERE [poczatek] <= CAST(datefromparts(@year, @month, 1) as datetime) AND [koniec] >= CAST(datefromparts(@year, @month, 1) as datetime)

                    ;WITH months(DATE)
                    AS
                    (
                        SELECT @start WHERE @start IS NOT NULL
                        UNION ALL
                        SELECT DATEADD(month, 1, DATE)
                        FROM months
                        WHERE DATEADD(month, 1, DATE) <= @end
                    )
                    SELECT
	                    MONTH(DATE) as [Id],
	                    CASE MONTH(DATE) 
		                    WHEN 1 THEN 'Styczeń'
		                    WHEN 2 THEN 'Luty'
		                    WHEN 3 THEN 'Marzec'
		                    WHEN 4 THEN 'Kwiecień'
		                    WHEN 5 THEN 'Maj'
		                    WHEN 6 THEN 'Czerwiec'
		                    WHEN 7 THEN 'Lipiec'
		                    WHEN 8 THEN 'Sierpień'
		                    WHEN 9 THEN 'Wrzesień'
		                    WHEN 10 THEN 'Październik'
		                    WHEN 11 THEN 'Listopad'
		                    WHEN 12 THEN 'Grudzień'
	                    END
	                    as [Name]
                    FROM months";

                return context.Database.SqlQuery<KeyValueDTO>(sql, new System.Data.SqlClient.SqlParameter("year", year), new System.Data.SqlClient.SqlParameter("month", month)).ToList();
            }
        }

        public Tuple<DateTime, DateTime> GetPeriodsBordersForYear(int yearId)
        {
            // A negative id stands for the current year.
            if (yearId < 0)
                yearId = this.dateProvider.GetCurrentYearId();

            using (FkApiDbContext context = new FkApiDbContext())
            {
                // StartDate is the begin date itself, and EOMONTH makes EndDate the last day of
                // the month holding the last generated date: 2023-04-01 to 2024-03-31 gives
                // 2023-04-01 and 2024-03-31.
                var sql = @"
                    DECLARE @start DATE
                    DECLARE @end DATE
                    SELECT @start = [poczatek], @end = [koniec] FROM [fk].[FROK] WHERE [rokId] = @yearId

                    ;WITH months(date)
                    AS
                    (
                        SELECT @start
                        UNION ALL
                        SELECT DATEADD(month, 1, date)
                        FROM months
                        WHERE DATEADD(month, 1, date) <= @end
                    )
                    SELECT CAST(MIN([date]) as DateTime) as [StartDate], CAST(EOMONTH(MAX([date])) as DateTime) as [EndDate] FROM months";

                // The aggregate SELECT always returns exactly one row, so First always has a row
                // to take.
                var queryResult = context.Database.SqlQuery<DatesDto>(sql, new System.Data.SqlClient.SqlParameter("yearId", yearId)).First();
                return new Tuple<DateTime, DateTime>(queryResult.StartDate, queryResult.EndDate);
            }
        }

        public List<string> GetAllPeriodsForDocuments(int yearId)
        {
            // One yyyy-MM string per month, such as 2023-04.
            return GetMonthPeriodsForFinancialYear(yearId).Select(x => x.ToString("yyyy-MM")).ToList();
        }

        public List<Tuple<DateTime, string>> GetAllVatPeriodsForFinancialYear(int yearId)
        {
            // Pairs each month's first day with its yyyy-MM label.
            return GetMonthPeriodsForFinancialYear(yearId).Select(x => new Tuple<DateTime, string>(x, x.ToString("yyyy-MM"))).ToList();
        }

        public List<DateTime> GetMonthPeriodsForFinancialYear(int yearId)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // First throws InvalidOperationException when no year has this id.
                var financialYear = context.Database.SqlQuery<DatesDto>("SELECT convert(DateTime, [poczatek]) as StartDate ,convert(DateTime, [koniec]) as EndDate FROM [FK].[FROK] where rokId = @yearId", new System.Data.SqlClient.SqlParameter("yearId", yearId)).First();

                // Counts the calendar months the year touches, both ends included: 2023-04-01 to
                // 2024-03-31 gives 12 * 1 + 3 - 4 + 1 = 12.
                var numbersOfMonthFromBeginToEndOfYear = 12 * (financialYear.EndDate.Year - financialYear.StartDate.Year) + financialYear.EndDate.Month - financialYear.StartDate.Month + 1;

                var start = new DateTime(financialYear.StartDate.Year, financialYear.StartDate.Month, 1);
                // Every entry is the first day of a month, beginning with the begin month.
                return Enumerable.Range(0, numbersOfMonthFromBeginToEndOfYear).Select(e => start.AddMonths(e)).ToList();
            }
        }

        public bool IsCostSchemaForAutomaticAccountsInCurrentYear()
        {
            var currentYearId = this.dateProvider.GetCurrentYearId();
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // First throws when the current year id has no row.
                var year = context.FinancialYears.First(x => x.rokId == currentYearId);

                // True only when the year's CostSchema is listed in
                // BillingPlan.CostSchemaIdsForAutomaticAccounts.
                if (BillingPlan.CostSchemaIdsForAutomaticAccounts.Contains(year.CostSchema))
                    return true;
                else
                    return false;
            }
        }
    }
}
