/*
 * Saves, reads, updates, confirms, unlocks and deletes billing plans of both id kinds: one tied to
 * a creation document and one keyed by a Guid. Plans from Plan are compared through a text Dump of
 * their snapshot. Row counts show which settlement table each kind writes to. The dimensioned-item
 * queries read the static DimensioningRmkService.Items list, which these tests clear before and
 * after use.
 */
using Sage.PL.Dimensioning.Services;
using Sage.PL.Dimensioning.Services.Generic;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.Utils;
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal;
using SqlServerStandIn;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Sage.PL.FK.Api.DAL.Tests
{
    public class BillingPlanRepositoryTests
    {
        /// <summary>
        /// Document 10, record 20 and year 5 match the CreationRecord rows.
        /// </summary>
        private static readonly BillingPlanId WithDoc = BillingPlanId.ForBillingPlanWithCreationDocumentOfValue(10, 20, 5);
        /// <summary>
        /// A fixed Guid lets the same id be rebuilt in each call and matched by RmkPlanGuid in the
        /// dimension tests.
        /// </summary>
        private static readonly BillingPlanId WithoutDoc = BillingPlanId.ForBillingPlanWithEmptyCreationDocumentOfValueId(Guid.Parse("5b0c2f8e-1d7a-4c2b-9e3f-6a1b2c3d4e5f"));
        /// <summary>
        /// The creation document and its record with idDlaRozliczen 20 on 640-1-2 for 300.
        /// </summary>
        private static readonly string[] CreationRecord =
        {
            "INSERT INTO FK.dokumenty (id, rokId, skrot, datadok, dataokr) VALUES (10, 5, 'PK', '20240115', '20240115')",
            "INSERT INTO FK.zapisy (id, rokId, dokId, idDlaRozliczen, strona, synt, poz1, poz2, kwota, opis) VALUES (33, 5, 10, 20, 1, 640, 1, 2, 300, 'Ubezpieczenie')"
        };
        private readonly BillingPlanRepository repository = new BillingPlanRepository();

        /// <summary>
        /// January is already billed by document 70, record 71, and holds jan plus 40 with an
        /// automatic extra. February is unbilled, holding feb and an on-demand extra on the CREDIT
        /// side. The plan also has one correction of -20.
        /// </summary>
        private static BillingPlan Plan(BillingPlanId id, decimal jan = 60m, decimal feb = 100m, bool confirmed = false)
        {
            var side = new DocumentSide(DocumentSideEnum.DEBIT);
            var creation = BillingPlanCreationDocument.New(id.ParentDocumentId, id.RecordDocumentId, id.ParentDocumentYearId, new Money(300m, Currency.PLN), side,
                new DocumentAccount("640-1-2"), new DateTime(2024, 1, 15), "Ubezpieczenie", id.IsBillingPlanWithEmptyCreationDocument);
            var periods = new[]
            {
                BillingPlanInstallmentPeriod.RestoreFrom(new DateTime(2024, 1, 1), new() { new(new DocumentAccount("401-3"), jan, "a"), new(new DocumentAccount("402"), 40m, "b") },
                    InstallmentPeriodBillingDocument.OfValues(70, 71, 5), new() { new(10m, "401-1", 10m, "490", null) }, new()),
                BillingPlanInstallmentPeriod.RestoreFrom(new DateTime(2024, 2, 1), new() { new(new DocumentAccount("401-3-1"), feb, "c") },
                    InstallmentPeriodBillingDocument.CreateEmpty(), new(), new() { new(5m, "550", 5m, "490", DocumentSideEnum.CREDIT) }),
            };
            var correction = BillingPlanCorrectionDocument.New(80, 81, 5, new Money(-20m, Currency.PLN), side, new DocumentAccount("640-1-2"), new DateTime(2024, 2, 10), "korekta");
            return new BillingPlan(id, creation, periods, new[] { correction }, confirmed);
        }

        /// <summary>
        /// Prints a header line, then one line per period, then each correction document. Amounts
        /// use 0.00, so a difference in decimal scale cannot fail a comparison.
        /// </summary>
        private static string Dump(BillingPlan plan)
        {
            var s = plan.GetSimpleSnapshot();
            string Doc(BillingPlanDocument d) => $"{d.ParentDocumentId}/{d.DocumentRecordId}/{d.DocumentYearId} {d.Cost.Amount:0.00} {d.DocumentSide.DocumentSideValue} {d.DocumentAccount.Number} {d.MonthAndYear:yyyy-MM-dd} {d.Description}";
            string Add(IEnumerable<BillingPlanInstallmentPeriodAdditionalItem> a) => string.Join(",", a.Select(x => $"{x.DueCost:0.00} {x.DueAccount} {x.HaveCost:0.00} {x.HavAccount} {x.DivisionSide}"));
            return string.Join("\n", s.InstallmentPeriods.Select(p =>
                $"{p.MonthAndYear:yyyy-MM-dd} {p.InstallmentPeriodBillingDocument.Exists} {p.InstallmentPeriodBillingDocument.DocumentId}/{p.InstallmentPeriodBillingDocument.DocumentRecordId}/{p.InstallmentPeriodBillingDocument.DocumentYearId} "
                + $"{string.Join(",", p.BillingPlanInstallmentPeriodItems.Select(i => $"{i.Account.Number} {i.Value:0.00} {i.Description}"))} | {Add(p.AutomaticAdditionalAccounts)} | {Add(p.OnDemandAdditionalAccounts)}")
                .Prepend($"{s.BillingPlanBillingPlanId.Id} {s.IsConfirmed} {s.BillingPlanCreationDocument.IsEmptyCreationDocument} {Doc(s.BillingPlanCreationDocument)}")
                .Concat(s.CorrectionDocuments.Select(Doc)));
        }

        /// <summary>
        /// Counts the settlement rows in the table used by the given plan kind; COUNT(*) is read
        /// back as a long.
        /// </summary>
        private static object Rows(bool withDocument) => ScriptLoader.Scalar($"SELECT COUNT(*) FROM FK.{(withDocument ? "rozliczeniaMiedzyokr" : "RMK_RozliczeniaMiedzyokrBezDokumentu")}");

        [Theory, InlineData(true), InlineData(false)]
        public void Plan_CreatedThenRead_IsEqual(bool withDocument)
        {
            TestDatabase.Reset(CreationRecord);
            var plan = Plan(withDocument ? WithDoc : WithoutDoc);

            repository.Create(plan);

            var read = repository.Get(plan.BillingPlanId);
            Assert.Equal(Dump(plan), Dump(read));
            Assert.True(read.IsPersisted);
            // Four rows: two January items, one February item and the correction.
            Assert.Equal(4L, Rows(withDocument));
            Assert.Equal(0L, Rows(!withDocument));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void UpdateBillingPlan_ReplacesUnsettledRowsAndKeepsTheSettledPeriod(bool withDocument)
        {
            TestDatabase.Reset(CreationRecord);
            var id = withDocument ? WithDoc : WithoutDoc;
            repository.Create(Plan(id));

            // Changes both months: January to 65 and February to 90.
            repository.UpdateBillingPlan(Plan(id, jan: 65m, feb: 90m));

            // The expected plan keeps January at 60, so the billed period survives while the
            // unbilled February is replaced.
            Assert.Equal(Dump(Plan(id, feb: 90m)), Dump(repository.Get(id)));
            // Still four rows, so old unbilled rows are replaced rather than added to.
            Assert.Equal(4L, Rows(withDocument));
        }

        [Fact]
        public void ConfirmAndUnlock_ChangeTheStateReadBack()
        {
            TestDatabase.Reset(CreationRecord);
            repository.Create(Plan(WithDoc));
            repository.Create(Plan(WithoutDoc));

            repository.Confirm(new[] { WithDoc, WithoutDoc });
            Assert.True(repository.Get(WithDoc).GetSimpleSnapshot().IsConfirmed);
            Assert.True(repository.Get(WithoutDoc).GetSimpleSnapshot().IsConfirmed);

            repository.Unlock(new[] { WithDoc, WithoutDoc });
            Assert.False(repository.Get(WithDoc).GetSimpleSnapshot().IsConfirmed);
            Assert.False(repository.Get(WithoutDoc).GetSimpleSnapshot().IsConfirmed);
        }

        [Fact]
        public void Delete_RemovesPlansOfBothKindsAndGetOfAnUnknownPlanThrows()
        {
            TestDatabase.Reset(CreationRecord);
            // A third plan that is not deleted shows that Delete removes only the ids it is given.
            var other = BillingPlanId.ForBillingPlanWithEmptyCreationDocumentOfValueId(Guid.NewGuid());
            repository.Create(Plan(WithDoc));
            repository.Create(Plan(WithoutDoc));
            repository.Create(Plan(other));

            repository.Delete(new[] { WithDoc, WithoutDoc });

            // Reading a plan that no longer exists throws BusinessException.
            Assert.Throws<BusinessException>(() => repository.Get(WithDoc));
            Assert.Throws<BusinessException>(() => repository.Get(WithoutDoc));
            Assert.Equal(Dump(Plan(other)), Dump(repository.Get(other)));
            // The two rows left are the surviving plan's automatic and on-demand extras.
            Assert.Equal(2L, ScriptLoader.Scalar("SELECT COUNT(*) FROM FK.RMK_BillingPlanAdditionalAccounts"));
        }

        /// <summary>
        /// Registers an item with one division in the static list and returns it for comparison.
        /// </summary>
        private static RmkItem Item(RmkPlanId plan, int month, string symbol)
        {
            var item = new RmkItem { ParentId = plan, Period = new DateTime(2024, month, 1) };
            var division = new DimensionedItemDivision<RmkPlanId, RmkItemId> { Amount = 10m };
            division.Dimensions["MPK"] = new DimensionValue { Symbol = symbol };
            item.Divisions.Add(division);
            DimensioningRmkService.Items.Add(item);
            return item;
        }

        [Fact]
        public void GetDimensionedItems_FindsItemsOfBothKindsOfPlanInThePeriod()
        {
            DimensioningRmkService.Items.Clear();
            var withDoc = Item(new RmkPlanDocumentId(5, 10, 20), 1, "MPK1");
            var withoutDoc = Item(new RmkPlanGuid(WithoutDoc.Id), 2, "MPK2");
            // Document and record are swapped here, so this item must match neither plan.
            Item(new RmkPlanDocumentId(5, 20, 10), 1, "MPK3");

            Assert.Equal(new[] { withDoc, withoutDoc }, repository.GetDimensionedItems(new[] { WithDoc, WithoutDoc }));
            // A date of 20 February selects the February item, so the date picks a month rather
            // than an exact day.
            Assert.Equal(new[] { withoutDoc }, repository.GetDimensionedItems(new[] { WithDoc, WithoutDoc }, new DateTime(2024, 2, 20)));
            DimensioningRmkService.Items.Clear();
        }

        [Fact]
        public void GetDimensionsStatus_TellsWhetherItemsExistAndAllHaveTheirDimensionsSet()
        {
            DimensioningRmkService.Items.Clear();
            // With no items, areDimensions is false but areRequiredDimensionsSet is still true.
            var none = repository.GetDimensionsStatus(WithoutDoc);
            Assert.False(none.areDimensions);
            Assert.True(none.areRequiredDimensionsSet);

            Item(new RmkPlanGuid(WithoutDoc.Id), 1, "MPK1");
            var valid = repository.GetDimensionsStatus(WithoutDoc);
            Assert.True(valid.areDimensions);
            Assert.True(valid.areRequiredDimensionsSet);

            // An empty symbol counts as an unset dimension.
            Item(new RmkPlanGuid(WithoutDoc.Id), 2, "");
            var invalid = repository.GetDimensionsStatus(WithoutDoc);
            Assert.True(invalid.areDimensions);
            Assert.False(invalid.areRequiredDimensionsSet);
            // Limiting to January leaves out the February item with the empty symbol.
            Assert.True(repository.GetDimensionsStatus(WithoutDoc, new DateTime(2024, 1, 1)).areRequiredDimensionsSet);
            DimensioningRmkService.Items.Clear();
        }
    }
}
