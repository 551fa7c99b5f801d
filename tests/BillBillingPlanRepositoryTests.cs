/*
 * Bills one installment month of billing plans and checks the posted document and the settlement
 * rows. The constructor seeds one document and saves two plans: one tied to that document and one
 * keyed by a Guid that also carries a correction. It then registers a dimensioned item and builds
 * the repository with this class as date provider and error prompt. The first test bills both
 * plans at once, inspects the single document and its dimension split, checks that the month's
 * rows point at it, and shows a second run finds nothing. The second test covers an empty list, a
 * refused validation and each plan billed alone.
 */
using MXDokFKForte;
using Sage.PL.Dimensioning.Services;
using Sage.PL.Dimensioning.Services.Generic;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.Utils;
using Sage.PL.FK.Api.DAL.ITG;
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal;
using Sage.PL.FK.Api.Interfaces;
using Sage.PL.Users.Interfaces.DTO;
using SqlServerStandIn;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Item = Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.BillingPlanInstallmentPeriodItem;
using DocumentTypeDTO = Sage.PL.FK.Api.BusinessLayer.Entities.DocumentTypeDTO;
using Extra = Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.BillingPlanInstallmentPeriodAdditionalItem;

namespace Sage.PL.FK.Api.DAL.Tests
{
    /// <summary>
    /// Implementing both interfaces here fixes the year and posting date the repository sees and
    /// records every validation prompt it raises.
    /// </summary>
    public class BillBillingPlanRepositoryTests : IDateProvider, ICheckErrorsUIService
    {
        /// <summary>
        /// First day of the billed month. The plans' first period and the dimensioned item use it,
        /// and each plan's second period is April.
        /// </summary>
        private static readonly DateTime March = new DateTime(2024, 3, 1);
        /// <summary>
        /// The numbers 10, 100 and 5 reappear in the seeded document row and in the
        /// RmkPlanDocumentId of the dimensioned item, so all three refer to the same creation
        /// record.
        /// </summary>
        private readonly BillingPlanId withDocument = BillingPlanId.ForBillingPlanWithCreationDocumentOfValue(10, 100, 5);
        /// <summary>
        /// A plan with no creation document, identified only by a Guid that is new for each test
        /// instance.
        /// </summary>
        private readonly BillingPlanId withoutDocument = BillingPlanId.ForBillingPlanWithEmptyCreationDocumentOfValueId(Guid.NewGuid());
        /// <summary>
        /// Each AllowContinue call appends "title: fatal/errors", so an empty list proves
        /// validation never prompted.
        /// </summary>
        private readonly List<string> asked = new List<string>();
        private readonly BtDatabaseClass itg;
        private readonly BillBillingPlanRepository repository;

        /// <summary>
        /// Year 5 matches the plans' year. The posting date of 15 March becomes datadok and dataokr
        /// of the posted document, whatever billing date is passed.
        /// </summary>
        public int GetCurrentYearId() => 5;
        public DateTime GetCurrentPostingDate() => new DateTime(2024, 3, 15);

        /// <summary>
        /// Returning false declines to continue, so any reported error ends billing as
        /// ValidationFailed with nothing posted.
        /// </summary>
        public bool AllowContinue(List<string> fatalErrors, List<string> errors, string title)
        {
            asked.Add($"{title}: {fatalErrors.Count}/{errors.Count}");
            return false;
        }

        /// <summary>
        /// The reset must run before the plans are saved, and the static dimension list is cleared
        /// because other test classes share it.
        /// </summary>
        public BillBillingPlanRepositoryTests()
        {
            // Creation document 10 of year 5, referred to by withDocument.
            TestDatabase.Reset("INSERT FK.dokumenty(id, rokId, skrot, numer, nazwa, datadok, dataokr) VALUES (10, 5, 'FV', 7, 'Polisa', '20240201', '20240201')");
            var plans = new BillingPlanRepository();
            // Debit plan on 640 with March items 25 + 20 = 45, an automatic extra of 12 from 501
            // against 490, and an on-demand extra of 5 from 403 against 490.
            Create(plans, withDocument, DocumentSideEnum.DEBIT, "640", "Polisa", new[] { ("401-1", 25m), ("402", 20m) },
                new List<Extra> { new Extra(12, "501", 12, "490", null) }, new List<Extra> { new Extra(5, "403", 5, "490", null) });
            // Credit plan on 641 for 45 with only an on-demand extra of 8, plus a correction of -5
            // on 402-2 dated March for document 80, record 81, year 5.
            Create(plans, withoutDocument, DocumentSideEnum.CREDIT, "641", "Najem", new[] { ("402-2", 25m), ("403", 20m) },
                new List<Extra>(), new List<Extra> { new Extra(8, "550", 8, "490", null) },
                BillingPlanCorrectionDocument.New(80, 81, 5, new Money(-5m, Currency.PLN), new DocumentSide(DocumentSideEnum.CREDIT), new DocumentAccount("402-2"), March, "korekta"));
            DimensioningRmkService.Items.Clear();
            // Amount 25 equals the 401-1 item of withDocument, which is the record expected to
            // carry this dimension later.
            var division = new DimensionedItemDivision<RmkPlanId, RmkItemId> { Amount = 25, DivisionType = 1, DivisionPercent = 100 };
            division.Dimensions["MPK"] = new DimensionValue { Symbol = "K1" };
            var item = new RmkItem { ParentId = new RmkPlanDocumentId(5, 10, 100), Synt = 401, A1 = 1, Side = RmkItemSide.Ma, Period = March };
            item.Divisions.Add(division);
            DimensioningRmkService.Items.Add(item);
            // The current user is passed into ITGInitializer; the ITG it exposes is cast so the
            // test can read the documents it stores.
            var logins = new Logins { CurrentUser = new User { Login = "jan" } };
            var initializer = new ITGInitializer(new Databases(), logins);
            itg = (BtDatabaseClass)initializer.ITG;
            repository = new BillBillingPlanRepository(this, initializer, this, plans);
        }

        /// <summary>
        /// Builds and saves an unconfirmed plan. The creation amount is the sum of the items, e.g.
        /// 25 + 20 = 45. March holds all items and the given extras; April holds 9 on the first
        /// item's account and no extras. Both periods start unbilled.
        /// </summary>
        private static void Create(BillingPlanRepository plans, BillingPlanId id, DocumentSideEnum side, string account, string text,
            (string, decimal)[] items, List<Extra> automatic, List<Extra> onDemand, params BillingPlanCorrectionDocument[] corrections)
        {
            var document = BillingPlanCreationDocument.New(id.ParentDocumentId, id.RecordDocumentId, id.ParentDocumentYearId,
                new Money(items.Sum(x => x.Item2), Currency.PLN), new DocumentSide(side), new DocumentAccount(account), new DateTime(2024, 2, 1), text,
                id.IsBillingPlanWithEmptyCreationDocument);
            var periods = new[]
            {
                BillingPlanInstallmentPeriod.RestoreFrom(March, items.Select(x => new Item(new DocumentAccount(x.Item1), x.Item2, text)).ToList(),
                    InstallmentPeriodBillingDocument.CreateEmpty(), automatic, onDemand),
                BillingPlanInstallmentPeriod.RestoreFrom(March.AddMonths(1), new List<Item> { new Item(new DocumentAccount(items[0].Item1), 9, text) },
                    InstallmentPeriodBillingDocument.CreateEmpty(), new List<Extra>(), new List<Extra>()),
            };
            plans.Create(new BillingPlan(id, document, periods, corrections, false));
        }

        /// <summary>
        /// Sums kwota over the records whose strona equals side. Comparing side 1 with side 0
        /// checks balance: position 0 has 45 on side 1 against 20 + 25 on side 0.
        /// </summary>
        private static double Total(IEnumerable<ZapisRecord> records, int side) => records.Where(r => (int)r["strona"] == side).Sum(r => (double)r["kwota"]);

        /// <summary>
        /// Returns two counts joined by a space: rows matching the condition, then rows dated
        /// 2024-03-01. "2 2" means both March rows match.
        /// </summary>
        private static string Settled(string table, string set = "dokRozliczId IS NOT NULL") =>
            ScriptLoader.Scalar($"SELECT COUNT(*) FROM FK.{table} WHERE {set}") + " " + ScriptLoader.Scalar($"SELECT COUNT(*) FROM FK.{table} WHERE data = '20240301'");

        [Fact]
        public void BillInstallmentPeriod_PostsOneDocumentForPlansOfBothKinds_AndSettlesTheirMonth()
        {
            var type = new DocumentTypeDTO { Code = "PK" };

            // The date passed is 17 March, yet the document dates asserted below are 15 March from
            // GetCurrentPostingDate.
            Assert.Equal(BillBillingPlanResult.DocumentSaved, repository.BillInstallmentPeriod(new List<BillingPlanId> { withDocument, withoutDocument }, March.AddDays(16), "RMK 03/2024", type));

            // One document holds both plans; its kwota 90 is 45 + 45.
            var document = Assert.Single(itg.Documents);
            Assert.Equal(new object[] { "PK", "RMK 03/2024", "Rozliczenia Raty RMK", new DateTime(2024, 3, 15), new DateTime(2024, 3, 15), 90.0, 5, true },
                new[] { document.Value["skrot"], document.Value["nazwa"], document.Value["tresc"], document.Value["datadok"], document.Value["dataokr"], document.Value["kwota"], document.YearId, document.Buffer });
            // Each string is pozycja, rozbicie, strona, account, kwota, zapisRownolegly and opis.
            // Positions 0 and 1 are the two plans' main entries, mirrored by side. Positions 2 to
            // 4 are the extras. The credit plan's 402-2 stays 25 because its correction is not
            // posted here.
            Assert.Equal(new[]
            {
                "0 0 1 640-0-0-0-0-0 45  Polisa", "0 1 0 402-0-0-0-0-0 20 -1 Polisa", "0 2 0 401-1-0-0-0-0 25 -1 Polisa",
                "1 0 1 403-0-0-0-0-0 20  Najem", "1 1 0 641-0-0-0-0-0 45  Najem", "1 2 1 402-2-0-0-0-0 25  Najem",
                "2 0 1 501-0-0-0-0-0 12 -2 Polisa", "2 1 0 490-0-0-0-0-0 12 -2 Polisa",
                "3 0 1 403-0-0-0-0-0 5 -3 Polisa", "3 1 0 490-0-0-0-0-0 5 -3 Polisa",
                "4 0 1 550-0-0-0-0-0 8 -3 Najem", "4 1 0 490-0-0-0-0-0 8 -3 Najem",
            }, document.Records.Select(r => $"{r["pozycja"]} {r["rozbicie"]} {r["strona"]} "
                + string.Join("-", new[] { "synt", "poz1", "poz2", "poz3", "poz4", "poz5" }.Select(k => r[k])) + $" {r["kwota"]} {r["zapisRownolegly"]} {r["opis"]}"));
            // Every position balances on its own.
            Assert.All(document.Records.GroupBy(r => r["pozycja"]), p => Assert.Equal(Total(p, 1), Total(p, 0)));
            var dimension = Assert.Single(document.Records.SelectMany(r => r.Wymiary));
            // The only dimension sits on record 2, the 401-1 line for 25.
            Assert.Same(dimension, Assert.Single(document.Records[2].Wymiary));
            Assert.Equal(new object[] { 25.0, 1, 100m, "K1" }, new[] { dimension["kwota"], dimension["podzial"], dimension["procent"], dimension["WYMIAR01"] });
            Assert.Empty(asked);

            // Common condition for the rows this document settled, completed with the
            // idDlaRozliczen of each plan's main record: record 0 for 640 and record 4 for 641.
            var settled = $"dokRozliczId = {document.Value["id"]} AND dokRozliczRokId = 5 AND dokRozliczBufor = 1 AND zapisRozliczIdDlaRozliczen = ";
            Assert.Equal("2 2", Settled("rozliczeniaMiedzyokr", settled + document.Records[0]["idDlaRozliczen"]));
            // Two rows are settled, but three rows are dated March; the third is the correction,
            // checked next.
            Assert.Equal("2 3", Settled("RMK_RozliczeniaMiedzyokrBezDokumentu", settled + document.Records[4]["idDlaRozliczen"]));
            // The correction row keeps its own settlement with document 80, record 81.
            Assert.Equal("1 3", Settled("RMK_RozliczeniaMiedzyokrBezDokumentu", "korekta = 1 AND dokRozliczId = 80 AND dokRozliczRokId = 5 AND zapisRozliczIdDlaRozliczen = 81"));
            // Only the two March rows are settled; the April row is untouched.
            Assert.Equal("2 2", Settled("rozliczeniaMiedzyokr"));
            // A second run over March finds no unsettled items and posts nothing.
            Assert.Equal(BillBillingPlanResult.ZeroCountMatchingItems, repository.BillInstallmentPeriod(new List<BillingPlanId> { withDocument, withoutDocument }, March, "RMK", type));
            Assert.Single(itg.Documents);
        }

        [Fact]
        public void BillInstallmentPeriod_EmptyListOrRefusedValidation_PostsAndSettlesNothing_AndEachPlanAloneBalances()
        {
            var type = new DocumentTypeDTO { Code = "PK" };
            // An empty list returns Success without prompting.
            Assert.Equal(BillBillingPlanResult.Success, repository.BillInstallmentPeriod(new List<BillingPlanId>(), March, "RMK", type));
            // Raising HaveCost to 13 against a DueCost of 12 unbalances the automatic extra. It is
            // reported as one fatal error and no plain errors.
            ScriptLoader.Run("UPDATE FK.RMK_BillingPlanAdditionalAccounts SET HaveCost = 13 WHERE DueAccount = '501'");

            Assert.Equal(BillBillingPlanResult.ValidationFailed, repository.BillInstallmentPeriod(new List<BillingPlanId> { withDocument }, March, "RMK", type));

            Assert.Equal(new[] { "Kontrola poprawności dokumentu: 1/0" }, asked);
            Assert.Empty(itg.Documents);
            // No row gained a settlement.
            Assert.Equal("0 2", Settled("rozliczeniaMiedzyokr"));

            // Restoring 12 lets each plan pass validation alone and post its own balanced
            // document.
            ScriptLoader.Run("UPDATE FK.RMK_BillingPlanAdditionalAccounts SET HaveCost = 12 WHERE DueAccount = '501'");
            Assert.Equal(BillBillingPlanResult.DocumentSaved, repository.BillInstallmentPeriod(new List<BillingPlanId> { withDocument }, March, "RMK", type));
            Assert.Equal(BillBillingPlanResult.DocumentSaved, repository.BillInstallmentPeriod(new List<BillingPlanId> { withoutDocument }, March, "RMK", type));
            Assert.All(itg.Documents, d => Assert.Equal(Total(d.Records, 1), Total(d.Records, 0)));
        }
    }
}
