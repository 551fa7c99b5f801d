/*
 * Checks PeriodRepository against two seeded financial years: 2023 as a calendar year, and 2024
 * running from April 2024 to March 2025. The Dates fake supplies the current year id through its
 * mutable Year field, which tests change to see how year-dependent methods respond. The
 * constructor reseeds the table before each test.
 */
using Sage.PL.FK.Api.DAL.Repositories;
using Sage.PL.FK.Api.Interfaces;
using System;
using System.Linq;
using Xunit;

namespace Sage.PL.FK.Api.DAL.Tests
{
    public class PeriodRepositoryTests
    {
        private class Dates : IDateProvider
        {
            /// <summary>
            /// The current year id. Changing it in the middle of a test changes later results, so
            /// the repository reads it anew on each call.
            /// </summary>
            public int Year = 2;
            public int GetCurrentYearId() => Year;
            public DateTime GetCurrentPostingDate() => DateTime.Today;
        }

        /// <summary>
        /// The first day of each month from April 2024 to March 2025, the periods of year 2.
        /// </summary>
        private static readonly DateTime[] Months = Enumerable.Range(0, 12).Select(i => new DateTime(2024, 4, 1).AddMonths(i)).ToArray();
        private readonly Dates dates = new Dates();
        private readonly PeriodRepository repository;

        public PeriodRepositoryTests()
        {
            // The first seven columns read back as id, name, begin, end, length, status and closed
            // period; year 1 is a calendar year and year 2 starts in April.
            TestDatabase.Reset("INSERT INTO FK.FROK VALUES (1, '2023', '2023-01-01', '2023-12-31', 12, 1, 5, 0), (2, '2024', '2024-04-01', '2025-03-31', 12, 0, 0, 3)");
            repository = new PeriodRepository(dates);
        }

        [Fact]
        public void FinancialYears_AreReadByIdDateAndAsCalendarYears()
        {
            var first = repository.GetAllFinancialYears().First();

            Assert.Equal((1, "2023", new DateTime(2023, 1, 1), new DateTime(2023, 12, 31), 12, 1, (short)5), (first.Id, first.Name, first.BeginDate, first.EndDate, first.Length, first.Status, first.ClosedPeriod));
            Assert.Equal("2024", repository.GetFinancialYear(2).Name);
            Assert.Null(repository.GetFinancialYear(9));
            // The end date is inclusive, so 31 March 2025 still falls in year 2; a date before all
            // years gives null.
            Assert.Equal(2, repository.GetFinancialYearByDate(new DateTime(2025, 3, 31)).Id);
            Assert.Null(repository.GetFinancialYearByDate(new DateTime(2022, 12, 31)));
            Assert.Equal(new[] { "1 2023", "2 2024" }, repository.GetAllYears().Select(x => $"{x.Id} {x.Name}"));
            // Year 2 spans two calendar years, so the result is 2023, 2024 and 2025, each once.
            Assert.Equal(new[] { 2023, 2024, 2025 }, repository.GetAllCalendarYears());
            Assert.Equal(Months, repository.GetFinancialPeriods(2));
            Assert.Empty(repository.GetFinancialPeriods(9));
        }

        [Fact]
        public void PeriodsOfAYear_RunFromItsFirstMonthToItsLast()
        {
            // Period ids are calendar month numbers, starting at 4 for year 2's April.
            var months = new[] { "4 Kwiecień", "5 Maj", "6 Czerwiec", "7 Lipiec", "8 Sierpień", "9 Wrzesień", "10 Październik", "11 Listopad", "12 Grudzień", "1 Styczeń", "2 Luty", "3 Marzec" };

            Assert.Equal(months, repository.GetAllPeriodsForYear(2).Select(x => $"{x.Id} {x.Name}"));
            // February 2025 lies in year 2, so its whole list comes back; a term in no year gives
            // null or an empty list.
            Assert.Equal(months, repository.GetAllPeriodsForYearContainingTerm(2025, 2).Select(x => $"{x.Id} {x.Name}"));
            Assert.Equal((2, "2024"), (repository.GetYearForTerm(2025, 3).Id, repository.GetYearForTerm(2025, 3).Name));
            Assert.Null(repository.GetYearForTerm(2030, 1));
            Assert.Empty(repository.GetAllPeriodsForYearContainingTerm(2030, 1));
            Assert.Equal(Tuple.Create(new DateTime(2024, 4, 1), new DateTime(2025, 3, 31)), repository.GetPeriodsBordersForYear(2));
            dates.Year = 1;
            // -1 stands for the current year id from the Dates fake, now 1.
            Assert.Equal(Tuple.Create(new DateTime(2023, 1, 1), new DateTime(2023, 12, 31)), repository.GetPeriodsBordersForYear(-1));
            Assert.Equal(Months, repository.GetMonthPeriodsForFinancialYear(2));
            // Indices 0 and 11 hold the first and last months of year 1, formatted yyyy-MM.
            Assert.Equal(new[] { "2023-01", "2023-12" }, repository.GetAllPeriodsForDocuments(1).Where((x, i) => i % 11 == 0));
            // The second VAT period pairs the first of May with its yyyy-MM label.
            Assert.Equal(Tuple.Create(new DateTime(2024, 5, 1), "2024-05"), repository.GetAllVatPeriodsForFinancialYear(2)[1]);
        }

        [Fact]
        public void CostSchemaForAutomaticAccounts_IsTheCurrentYears()
        {
            // True while the current year id is 2 and false once it is 1, for these seeded rows.
            Assert.True(repository.IsCostSchemaForAutomaticAccountsInCurrentYear());
            dates.Year = 1;
            Assert.False(repository.IsCostSchemaForAutomaticAccountsInCurrentYear());
        }
    }
}
