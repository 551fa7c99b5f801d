/*
 * Checks the currency and exchange rate repositories against seeded tables. It covers listing
 * currencies, saving and deleting rates, reading rates by id, import settings kept in
 * ProfileStrings, and dynamic queries over rates. Every CurrencyRateModifiedEvent published
 * through the Prism EventAggregator is captured in events, so the tests assert when it is sent and
 * which ids it carries.
 */
using Microsoft.Practices.Prism.Events;
using Sage.PL.Common.Application;
using Sage.PL.Common.SQL.DAL.DynamicDataAccess;
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.DAL.Repositories;
using Sage.PL.FK.Api.Interfaces.Events;
using SqlServerStandIn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Xunit;

namespace Sage.PL.FK.Api.DAL.Tests
{
    public class CurrencyRepositoriesTests
    {
        /// <summary>
        /// EUR and USD rates on 1 March and a USD rate on 2 March, with ids 1 to 3.
        /// </summary>
        private const string Rates = "INSERT INTO FK.ExchangeRates (Id, Date, Currency, TableName, BuyingRate, SellingRate, AverageRate, Remarks) VALUES " +
            "(1, '20240301', 'EUR', 'A/1', 4.3, 4.4, 4.35, 'r'), (2, '20240301', 'USD', 'A/1', 3.9, 4.1, 4, NULL), (3, '20240302', 'USD', 'A/2', 3.8, 4, 3.9, NULL)";
        private readonly List<CurrencyRateModifiedEvent> events = new List<CurrencyRateModifiedEvent>();
        private readonly CurrencyRateRepository repository;

        public CurrencyRepositoriesTests()
        {
            var aggregator = new EventAggregator();
            aggregator.GetEvent<CompositePresentationEvent<CurrencyRateModifiedEvent>>().Subscribe(events.Add);
            repository = new CurrencyRateRepository(aggregator);
        }

        [Fact]
        public void Currencies_AreListedAndQueriedInAWorkingContext()
        {
            TestDatabase.Reset("INSERT INTO FK.Currencies (Symbol, Name) VALUES ('EUR', 'euro'), ('USD', 'dolar')");
            var currencies = new CurrencyRepository();

            Assert.Equal(new[] { "EUR", "USD" }, currencies.GetAll().Select(x => x.Symbol));
            using var ctx = new WorkingContext();
            // Id is not inserted, so the 2 comes from the database numbering.
            Assert.Equal(2, currencies.GetQueryable(ctx).Single(x => x.Symbol == "USD").Id);
        }

        [Fact]
        public void SavedRates_UpdateById_InsertNewOnesWithoutTwins_AndAnnounceAfterTheTransaction()
        {
            TestDatabase.Reset(Rates);
            var date = new DateTime(2024, 3, 1);

            // Inside the outer scope no event is sent; it arrives only after Complete and
            // disposal.
            using (var outer = new TransactionScope())
            {
                // Rate 1 is updated and rate 2 is updated by id even though its currency becomes
                // GBP. Of the two id-less USD rates for 1 March, only one row, id 4, is added.
                repository.Save(new[]
                {
                    new CurrencyRate { Id = 1, Date = date, Currency = "EUR", TableName = "A/9", BuyingRate = 4.5m, SellingRate = 4.6m, Remarks = "r" },
                    new CurrencyRate { Date = date, Currency = "USD", BuyingRate = 1 },
                    new CurrencyRate { Date = date, Currency = "USD", BuyingRate = 3.95m, AverageRate = 4, Remarks = "korekta" },
                    new CurrencyRate { Id = 2, Date = date, Currency = "GBP", BuyingRate = 5m },
                });
                Assert.Empty(events);
                outer.Complete();
            }

            Assert.Equal(new[] { 4 }, events.Single().Added);
            Assert.Equal(new[] { 1, 2 }, events.Single().Modified);
            Assert.Equal("GBP", ScriptLoader.Scalar("SELECT Currency FROM FK.ExchangeRates WHERE Id = 2"));
            Assert.Equal(4.5m, Convert.ToDecimal(ScriptLoader.Scalar("SELECT BuyingRate FROM FK.ExchangeRates WHERE Id = 1")));
            Assert.Equal("A/9", ScriptLoader.Scalar("SELECT TableName FROM FK.ExchangeRates WHERE Id = 1"));
            // The added USD row holds the 3.95 rate marked korekta.
            Assert.Equal(3.95m, Convert.ToDecimal(ScriptLoader.Scalar("SELECT SUM(BuyingRate) FROM FK.ExchangeRates WHERE Currency = 'USD' AND Date = '20240301' AND Remarks = 'korekta'")));
            Assert.Equal(4L, ScriptLoader.Scalar("SELECT COUNT(*) FROM FK.ExchangeRates"));

            // The scope is disposed without Complete, so the change rolls back and no second event
            // is sent.
            using (new TransactionScope())
            {
                repository.Save(new[] { new CurrencyRate { Id = 1, Date = date, Currency = "EUR", BuyingRate = 4.7m } });
            }
            Assert.Single(events);
        }

        [Fact]
        public void DeletedRates_AreRemoved_OnlyDeletionByIdAnnouncesEveryIdGiven_AndNoIdIsGivenAgain()
        {
            TestDatabase.Reset(Rates);

            // Deleting by rate objects sends no event.
            repository.Delete(new[] { new CurrencyRate { Id = 1, Currency = "EUR" }, new CurrencyRate { Currency = "USD" } });
            Assert.Empty(events);
            repository.Delete(new[] { 2, 9 });

            Assert.Equal(new[] { 3 }, repository.GetByIds(new[] { 1, 2, 3 }).Select(x => x.Id));
            // Every id given to Delete is announced, including 9, which does not exist.
            Assert.Equal(new[] { 2, 9 }, events.Single().Deleted);
            Assert.Empty(events.Single().Added);

            // Once the table is empty a new rate still gets id 4, so deleted ids are not handed
            // out again.
            repository.Delete(new[] { 3 });
            repository.Save(new[] { new CurrencyRate { Date = new DateTime(2024, 3, 4), Currency = "EUR", BuyingRate = 4.2m } });
            Assert.Equal(new[] { 4 }, events.Last().Added);

            // A deletion inside an uncompleted scope sends no event, so three events remain.
            using (new TransactionScope())
            {
                repository.Delete(new[] { 4 });
            }
            Assert.Equal(3, events.Count);
        }

        [Fact]
        public void Rates_AreReadByIdAndByIds()
        {
            TestDatabase.Reset(Rates);

            var rate = repository.GetById(1);
            Assert.Equal(("EUR", new DateTime(2024, 3, 1), 4.4m, 4.35m, "r"), (rate.Currency, rate.Date, rate.SellingRate, rate.AverageRate, rate.Remarks));
            // Id 0 and an unknown id both give null.
            Assert.Null(repository.GetById(0));
            Assert.Null(repository.GetById(9));
            // The result order is not asserted, so ids are sorted; unknown id 9 is skipped.
            Assert.Equal(new[] { 1, 3 }, repository.GetByIds(new[] { 3, 1, 9 }).Select(x => x.Id).OrderBy(x => x));
            Assert.Empty(repository.GetByIds(new int[0]));
        }

        [Fact]
        public void ImportSettings_AreReadFromProfileStrings()
        {
            TestDatabase.Reset();
            // Without ProfileStrings rows, every setting keeps its default.
            var defaults = repository.GetSettings();
            Assert.Equal((false, 0, null, null), (defaults.AutoImport, defaults.ImportInterval, defaults.TableUrl, defaults.ExcludedCurrencies));

            // Settings come from file FIRMA.FK, section KursyNBP; the URL in section Inne is
            // ignored.
            TestDatabase.Reset("INSERT INTO FK.ProfileStrings (FileName, Section, [Key], Value) VALUES ('FIRMA.FK', 'KursyNBP', 'wTle', 'On'), ('FIRMA.FK', 'KursyNBP', 'MinInt', '15'), " +
                "('FIRMA.FK', 'KursyNBP', 'URL', 'http://t'), ('FIRMA.FK', 'KursyNBP', 'WalutyNieImportowane', 'USD, EUR'), ('FIRMA.FK', 'Inne', 'URL', 'x')");
            var settings = repository.GetSettings();
            Assert.Equal((true, 15, "http://t"), (settings.AutoImport, settings.ImportInterval, settings.TableUrl));
            // The list is split at commas without trimming, so " EUR" keeps its leading space.
            Assert.Equal(new[] { "USD", " EUR" }, settings.ExcludedCurrencies);

            // Lowercase 'on' does not turn AutoImport on, and a non-numeric interval reads as 0.
            ScriptLoader.Run("UPDATE FK.ProfileStrings SET Value = CASE [Key] WHEN 'wTle' THEN 'on' ELSE 'x' END WHERE [Key] IN ('wTle', 'MinInt')");
            settings = repository.GetSettings();
            Assert.Equal((false, 0), (settings.AutoImport, settings.ImportInterval));
        }

        [Fact]
        public void SavedImportSettings_WriteOnlyTheAutoImportFlag()
        {
            TestDatabase.Reset();
            // With no existing row, a false flag writes nothing, and the interval is never stored.
            repository.SaveSettings(new CurrencyRatesSettings { ImportInterval = 5 });
            Assert.Equal(0L, ScriptLoader.Scalar("SELECT COUNT(*) FROM FK.ProfileStrings"));

            repository.SaveSettings(new CurrencyRatesSettings { AutoImport = true, TableUrl = "u" });
            Assert.Equal("On", ScriptLoader.Scalar("SELECT Value FROM FK.ProfileStrings WHERE FileName = 'FIRMA.FK' AND Section = 'KursyNBP' AND [Key] = 'wTle'"));
            repository.SaveSettings(new CurrencyRatesSettings());
            // Once the row exists a false flag is written as Off. The single scalar shows TableUrl
            // was not stored either.
            Assert.Equal("Off", ScriptLoader.Scalar("SELECT Value FROM FK.ProfileStrings"));
        }

        [Fact]
        public void CardIndexRates_AreQueriedDynamicallyOrInAWorkingContext()
        {
            TestDatabase.Reset(Rates);
            // The dynamic query yields rows as dictionaries keyed by column name.
            var dynamicRates = new DynamicCurrencyRateRepository(new DynamicQueryGenerator());

            var row = dynamicRates.GetCurrencyRatesQueryable().Cast<IDictionary<string, object>>().Single(x => (int)x["Id"] == 3);
            Assert.Equal(new object[] { new DateTime(2024, 3, 2), "USD", "A/2", 3.8m, 4m, 3.9m, null }, new[] { "Date", "Currency", "TableName", "BuyingRate", "SellingRate", "AverageRate", "Remarks" }.Select(x => row[x]));
            using var ctx = new WorkingContext();
            Assert.Equal(new[] { 2, 3 }, dynamicRates.GetCurrencyRatesQueryable(ctx).Where(x => x.Currency == "USD").Select(x => x.Id));
            // Rates 2 (3.9) and 3 (3.8) pass these filters; ordered by Id, Skip(1).Take(1) leaves
            // 3.
            var march = dynamicRates.GetCurrencyRatesQueryable(ctx).Where(x => x.Date.Year == 2024 && x.Date.Month == 3 && x.Date.Day <= 2 && x.BuyingRate < 4m);
            Assert.Equal(new[] { 3 }, march.OrderBy(x => x.Id).Skip(1).Take(1).Select(x => x.Id));
        }
    }
}
