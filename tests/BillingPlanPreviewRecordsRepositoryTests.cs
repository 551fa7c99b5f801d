/*
 * Builds the billing plan preview for a set of months from settlement rows of both tables, those
 * with and without a creation document. The output is account header rows plus plan rows carrying
 * amounts, balances and three fields per month. The seed has one year, three accounts and one
 * document with two records. Record 11 has rows from February to June, one of them a billed
 * correction; record 12 has a January row; and a plan without a document has three rows.
 */
using Sage.PL.FK.Api.BusinessLayer.Models;
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal;
using System;
using System.Linq;
using Xunit;

namespace Sage.PL.FK.Api.DAL.Tests
{
    public class BillingPlanPreviewRecordsRepositoryTests
    {
        /// <summary>
        /// Column order shared by both tables; Row fills the columns in this order, and the
        /// Guid-keyed table appends four more.
        /// </summary>
        private const string Cols = "dokTworzBufor,strona,zapisTworzSynt,zapisTworzPoz1,zapisTworzPoz2,zapisTworzPoz3,zapisTworzPoz4,zapisTworzPoz5,data,kwota,dokRozliczId,dokRozliczRokId,"
            + "zapisRozliczSynt,zapisRozliczPoz1,zapisRozliczPoz2,zapisRozliczPoz3,zapisRozliczPoz4,zapisRozliczPoz5,korekta,stan,dokTworzId,dokTworzRokId,zapisTworzIdDlaRozliczen";
        /// <summary>
        /// A and B supply strona, synt and poz1: side 1 on 5-12, and side 0 on 7. Id is the
        /// document-less plan's Guid.
        /// </summary>
        private const string A = "1,5,12", B = "0,7,0", Id = "5b0c2f8e-1d7a-4c2b-9e3f-6a1b2c3d4e5f";

        /// <summary>
        /// billed fills dokRozliczId, where NULL means unbilled. key fills the last columns: the
        /// creation document id, year and record id, or for table B also the plan Guid, cost, date
        /// and description.
        /// </summary>
        private static string Row(string account, string month, int cost, string key, string billed = "NULL", int correction = 0) =>
            $"(0,{account},0,0,0,0,'2024{month}01',{cost},{billed},1,4,0,0,0,0,0,{correction},1,{key})";

        [Fact]
        public void GetAllFor_ThreeMonths_GivesAccountHeadersAndPlansWithInstallmentsAndBalances()
        {
            // The creation keys are zero, and the plan's cost is 600 dated 1 March.
            var keyB = $"0,0,0,'{Id}',600,'20240301','Czynsz'";
            TestDatabase.Reset(
                "INSERT FK.FROK(rokId, katalog, poczatek, koniec, dlugosc) VALUES (1, '2024', '20240101', '20241231', 12)",
                "INSERT FK.konta(rokId, synt, poz1, nazwa) VALUES (1, 5, 0, 'RMK'), (1, 5, 12, 'Polisy'), (1, 7, 0, 'Bierne')",
                "INSERT FK.dokumenty(id, rokId, skrot, numer, nazwa, datadok, dataokr) VALUES (1, 1, 'PK', 3, 'PK 3/2024', '20240115', '20240115')",
                "INSERT FK.zapisy(id, rokId, dokId, idDlaRozliczen, strona, synt, poz1, kwota, opis) VALUES (1, 1, 1, 11, 1, 5, 12, 1200, 'Polisa'), (2, 1, 1, 12, 1, 5, 12, 100, 'Stara')",
                $"INSERT FK.rozliczeniaMiedzyokr({Cols}) VALUES " + string.Join(",", Row(A, "02", 100, "1,1,11", "2"), Row(A, "03", 100, "1,1,11", "3"), Row(A, "04", 100, "1,1,11"),
                    Row(A, "04", 50, "1,1,11", "4", 1), Row(A, "05", 100, "1,1,11"), Row(A, "06", 100, "1,1,11"), Row(A, "01", 100, "1,1,12", "2")),
                $"INSERT FK.RMK_RozliczeniaMiedzyokrBezDokumentu({Cols},BillingPlanId,BillingPlanCost,BillingPlanDate,BillingPlanDescription) VALUES "
                    + string.Join(",", Row(B, "03", 200, keyB, "5"), Row(B, "04", 200, keyB), Row(B, "05", 200, keyB)));

            // Asks for March to May and sorts ordinally by full account number.
            var records = new BillingPlanPreviewRecordsRepository().GetAllFor(new[] { 3, 4, 5 }.Select(m => new DateTime(2024, m, 1))).OrderBy(x => x.AccountFullNumber, StringComparer.Ordinal).ToList();

            // The document-less plan shows 600, then 400 after its billed March installment of
            // 200, then 0. The document plan starts March at 1100, which is 1200 less the February
            // 100 billed before the range. Record 12 has only a January row, so it gets no plan
            // row. Billed months show their billing document and year, such as 3/1 and 5/1.
            Assert.Equal(new[]
            {
                ">005 005: RMK    //       Wn    Ma    Wn,Ma,Wn,Ma,Wn,Ma",
                "005>005-12 12: Polisy    //       Wn    Ma    Wn,Ma,Wn,Ma,Wn,Ma",
                ">007 007: Bierne    //       Wn    Ma    Wn,Ma,Wn,Ma,Wn,Ma",
                $"007>{Id}   Czynsz  // 2024-03-01 600  False True Debit Wn    Ma 600 400 0 Wn,Ma 2024-03=200 5/1,Wn,Ma 2024-04=200,Wn,Ma 2024-05=200",
                "005-12>d1 PK 3 PK PK 3/2024 Polisa 1/11/1 2024-01-15 1200 50 False True Credit Wn 1100 1050 850 Ma    Wn 2024-03=100 3/1,Ma,Wn 2024-04=100,Ma,Wn 2024-05=100,Ma"
            }, records.Select(x => $"{x.ParentAccountNumber}>{x.AccountFullNumber} {x.Account} {x.DocShortcut} {x.DocumentName} {x.RecordDescription} {x.DocumentId}/{x.RecordId}/{x.DocumentYearId} {x.DocumentDate:yyyy-MM-dd} "
                + $"{x.Amount} {x.Correction} {x.IsBilled} {x.IsConfirmed} {x.Side?.DocumentSideValue} Wn {x.DueBO} {x.DueBZ} {x.PlanDueBZ} Ma {x.HaveBO} {x.HaveBZ} {x.PlanHaveBZ} "
                + string.Join(",", x.AdditionalFields.Select(f => f.Value is BillingInstallmentCost c ? $"{f.Key}={c.Cost}{(c.IsBilled ? $" {c.BillingDocumentId}/{c.BillingDocumentYearId}" : "")}" : f.Key[..2]))));
        }
    }
}
