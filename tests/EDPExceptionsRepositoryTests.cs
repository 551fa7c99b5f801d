/*
 * Checks the EDP exceptions repository on FK.TABEXC. It saves single items and batches, reads by
 * id, and removes by id or by filter. It also sums amounts and counts rows under a filter written
 * with DTO property names, and finds the settlement document for a year and document.
 */
using Sage.PL.FK.Api.DAL.Repositories;
using Sage.PL.FK.Api.Interfaces.DTO;
using SqlServerStandIn;
using System.Linq;
using Xunit;

namespace Sage.PL.FK.Api.DAL.Tests
{
    public class EDPExceptionsRepositoryTests
    {
        private readonly EDPExceptionsRepository repository = new EDPExceptionsRepository();

        /// <summary>
        /// Builds an exception in year 1 whose document id is 10 plus its id.
        /// </summary>
        private static EDPExceptionDTO Item(int id, int category, decimal amount) => new EDPExceptionDTO { Id = id, YearId = 1, DocumentId = 10 + id, Category = category, Amount = amount };

        [Fact]
        public void Exceptions_AreSavedReadAndRemoved()
        {
            TestDatabase.Reset();

            // An item with Id 0 is inserted and gets id 1, and saving Id 1 then updates that row
            // to category 2 and amount 7. The batch adds ids 2 to 4 with amounts 1, 2 and 3.
            repository.Save(Item(0, 1, 5m));
            repository.Save(Item(1, 2, 7m));
            repository.Save(new[] { Item(0, 2, 1m), Item(0, 3, 2m), Item(0, 3, 3m) });

            Assert.Equal((2, 7m), (repository.Get(1).Category, repository.Get(1).Amount));
            Assert.Null(repository.Get(9));
            Assert.Equal(new[] { 7m, 1m, 2m, 3m }, repository.GetAll<EDPExceptionDTO>().OrderBy(x => x.Id).Select(x => x.Amount));

            // Removing id 2 drops amount 1. The string overload takes a filter on column names
            // such as kategoria, which removes ids 3 and 4.
            repository.Remove(2);
            repository.Remove("kategoria = 3");
            Assert.Equal(new[] { 1 }, repository.GetAll<EDPExceptionDTO>().Select(x => x.Id));

            // A null filter removes every row, and the COUNT scalar comes back as a long 0.
            repository.Remove((string)null);
            Assert.Equal(0L, ScriptLoader.Scalar("SELECT COUNT(*) FROM FK.TABEXC"));
        }

        [Fact]
        public void Summary_CountAndSettlementDocument_FollowTheFilter()
        {
            TestDatabase.Reset(
                "INSERT INTO FK.TABEXC (rokId, dokId, kategoria, kwota, kwotaAuto, kwotaDok) VALUES (1, 10, 1, 1.25, 2, 3), (1, 11, 2, 10, 20, 30), (2, 12, 2, 100, 200, 300)",
                "INSERT INTO FK.rozrachunki VALUES (50, 1, 10), (60, 2, 10)");

            // A null filter sums all three rows, e.g. 1.25 + 10 + 100 = 111.25. The second filter
            // uses the DTO names Category and YearId and keeps only the 10/20/30 row.
            var all = repository.GetSummaryFor(null);
            var some = repository.GetSummaryFor("Category = N'2' AND YearId = 1");

            Assert.Equal((111.25m, 222m, 333m), (all.NetValue, all.AutomaticValue, all.DocumentValue));
            Assert.Equal((10m, 20m, 30m), (some.NetValue, some.AutomaticValue, some.DocumentValue));
            // A filter matching no rows gives 0, not null, and an empty filter counts all 3 rows.
            Assert.Equal(0m, repository.GetSummaryFor("YearId = 3").NetValue);
            Assert.Equal(3, repository.GetRegistriesCountFor(""));
            Assert.Equal(2, repository.GetRegistriesCountFor("Category = N'2'"));
            // Year 1, document 10 maps to settlement 50, skipping the year 2 row with the same
            // document, and a document with no row gives -1.
            Assert.Equal(50, repository.GetSettlementDocument(1, 10));
            Assert.Equal(-1, repository.GetSettlementDocument(1, 11));
        }
    }
}
