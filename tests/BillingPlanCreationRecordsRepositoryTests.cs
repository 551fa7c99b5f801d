/*
 * Reads creation records for billing plans from the accounts whose synthetic number is listed in
 * RMK_BillingPlanAccounts for a year. Results come back as a tree of account header rows, each
 * followed by its records. The constructor seeds two documents and six records, including one on
 * an unlisted account and one in year 2.
 */
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using Sage.PL.FK.Api.BusinessLayer.Entities.RMK;
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Sage.PL.FK.Api.DAL.Tests
{
    public class BillingPlanCreationRecordsRepositoryTests
    {
        private readonly BillingPlanCreationRecordsRepository repository = new BillingPlanCreationRecordsRepository();

        /// <summary>
        /// Records 1 and 2 are on 005-12 and record 6 on 005-12-3. Record 3 is on 007 with strona
        /// 0. Record 4 is on unlisted synt 9, and record 5 is in year 2. Account 007-1 has slownik
        /// 1.
        /// </summary>
        public BillingPlanCreationRecordsRepositoryTests() => TestDatabase.Reset(
            "INSERT FK.RMK_BillingPlanAccounts(YearId, Synt) VALUES (1, 5), (1, 7), (2, 5)",
            "INSERT FK.konta(rokId, synt, poz1, poz2, nazwa, slownik) VALUES (1, 5, 0, 0, 'RMK', 0), (1, 5, 12, 0, 'Polisy', 0), (1, 5, 12, 3, 'OC', 0), (1, 5, 13, 0, 'Najem', 0), (1, 7, 0, 0, 'Bierne', 0), (1, 7, 1, 0, 'Kontrahent', 1), (1, 9, 0, 0, 'Inne', 0)",
            "INSERT FK.dokumenty(id, rokId, skrot, numer, nazwa, datadok, dataokr) VALUES (1, 1, 'PK', 3, 'PK 3/2024', '20240115', '20240115'), (1, 2, 'PK', 1, 'PK 1/2025', '20250110', '20250110')",
            "INSERT FK.zapisy(id, rokId, dokId, idDlaRozliczen, strona, synt, poz1, poz2, kwota, opis) VALUES (1, 1, 1, 11, 1, 5, 12, 0, 1200, 'Polisa'), (2, 1, 1, 12, 1, 5, 12, 0, 300, 'Aneks'), "
                + "(3, 1, 1, 13, 0, 7, 0, 0, 600, 'Czynsz'), (4, 1, 1, 14, 1, 9, 0, 0, 50, 'Inne'), (6, 1, 1, 16, 1, 5, 12, 3, 80, 'OC'), (5, 2, 1, 15, 1, 5, 12, 0, 70, 'Rok 2')");

        /// <summary>
        /// Header rows, whose AccountNumber is set, print as full number and name. Record rows
        /// print as parent account and Id.
        /// </summary>
        private static IEnumerable<string> Tree(IEnumerable<DocumentRecord> records) =>
            records.Select(x => x.AccountNumber == null ? $"{x.ParentAccountNumber}:{x.Id}" : $"{x.AccountFullNumber} {x.AccountName}");

        [Fact]
        public void GetAllForYear_BuildsAccountTreeOfBillingPlanAccountRecords()
        {
            var records = repository.GetAllForYear(1).ToList();

            // 005-13 is missing because it has no records. Records 4 and 5 are excluded by account
            // and by year.
            Assert.Equal(new[] { "005 RMK", "005-12 Polisy", "005-12:1", "005-12:2", "005-12-3 OC", "005-12-3:6", "007 Bierne", "007:3" }, Tree(records));
            var policy = records.Single(x => x.Id == 1);
            // Record 1, with strona 1, reads as Debit.
            Assert.Equal("1 11 1 1200 Debit PK 3 PK 3/2024 Polisa 2024-01-15", $"{policy.DocumentId} {policy.RecordId} {policy.DocumentYearId} {policy.Amount} {policy.Side.DocumentSideValue} {policy.EvidenceNumber} {policy.DocumentNumber} {policy.RecordDescription} {policy.DocumentDate:yyyy-MM-dd}");
            Assert.Equal(DocumentSideEnum.Credit, records.Single(x => x.Id == 3).Side.DocumentSideValue);
        }

        [Fact]
        public void GetAllWithAcountsForYear_AddsAccountsWithoutRecords_DictionaryOnesOnlyWhenAllowed()
        {
            var tree = new[] { "005 RMK", "005-12 Polisy", "005-12:1", "005-12:2", "005-12-3 OC", "005-12-3:6", "005-13 Najem", "007 Bierne", "007:3" };

            // Accounts without records, such as 005-13, are added. The slownik account 007-1
            // appears only when the flag is true, and then last.
            Assert.Equal(tree, Tree(repository.GetAllWithAcountsForYear(1, false)));
            Assert.Equal(tree.Append("007-1 Kontrahent"), Tree(repository.GetAllWithAcountsForYear(1, true)));
            // In the seed, year 1 has the slownik account 007-1 while year 2 has no konta rows.
            Assert.False(repository.CanShowAllAccounts(1));
            Assert.True(repository.CanShowAllAccounts(2));
        }

        [Fact]
        public void GetCorrectionRecordsFor_OtherRecordsOnTheSameAccountOnly()
        {
            // For 5-12 with record 1 given, only record 2 comes back with its headers; record 6 on
            // 005-12-3 does not.
            Assert.Equal(new[] { "005 RMK", "005-12 Polisy", "005-12:2" }, Tree(repository.GetCorrectionRecordsFor(new[] { 5, 12 }, 1, 1)));
            // Record 3 is the only record on account 7.
            Assert.Equal(new[] { "007 Bierne", "007:3" }, Tree(repository.GetCorrectionRecordsFor(new[] { 7 }, 0, 1)));
        }
    }
}
