/*
 * Checks the lookup repositories: fixed ABCD types, cities and contractors held in memory, and
 * database-backed banking operations, countries, contractors, incidental contractors and
 * declaration patterns with their fields. Tests that read tables reset them with their own rows
 * first. The city test instead edits a list that every CityRepository instance shares.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.BusinessLayer.Enums;
using Sage.PL.FK.Api.DAL.Repositories;
using System;
using System.Linq;
using Xunit;

namespace Sage.PL.FK.Api.DAL.Tests
{
    public class LookupRepositoriesTests
    {
        [Fact]
        public void AbcdTypes_AreAToDInFreshLists()
        {
            var repository = new ABCDTypeRepository();
            var types = repository.GetAllABCDType();

            Assert.Equal(new[] { "A", "B", "C", "D" }, types.Select(x => x.Name));
            Assert.Equal(new[] { 1, 2, 3, 4 }, types.Select(x => x.Id));
            // Each call returns a new list holding the same four types.
            Assert.NotSame(types, repository.GetAllABCDType());
        }

        [Fact]
        public void BankingOperations_InRangeForOneOrAllContractors_OptionallyOnlyDiscrepancies()
        {
            // Dates are stored as yyyymmdd strings. The rows one day before and one day after
            // March sit just outside the range, which includes both of its ends.
            TestDatabase.Reset("INSERT INTO FK.operacjeBankowe (data, khId, opis, kwota, kwotaRozliczona) VALUES " +
                "('20240229', 1, 'early', 5, 5), ('20240301', 1, 'a', 10, 10), ('20240315', 2, 'b', 20, 5), ('20240331', 1, 'c', 30, 0), ('20240401', 1, 'late', 1, 0)");
            var repository = new BankingOperationsRepository();
            DateTime from = new DateTime(2024, 3, 1), to = new DateTime(2024, 3, 31);

            var one = repository.GetBankingOperations(from, to, false, 1).ToList();
            Assert.Equal(new[] { "a", "c" }, one.Select(x => x.Description));
            Assert.Equal(new DateTime(2024, 3, 31), one[1].Date);
            Assert.Equal(30m, one[1].Amount);
            Assert.Equal(0m, one[1].SettledAmount);
            // Contractor 0 means all contractors. With the discrepancy flag set, only rows whose
            // settled amount differs from the amount remain, so 'a', with 10 of 10 settled, drops
            // out.
            Assert.Equal(new[] { "a", "b", "c" }, repository.GetBankingOperations(from, to, false, 0).Select(x => x.Description));
            Assert.Equal(new[] { "b", "c" }, repository.GetBankingOperations(from, to, true, 0).Select(x => x.Description));
            Assert.Equal(new[] { 2 }, repository.GetBankingOperations(from, to, true, 2).Select(x => x.ContractorId));
        }

        [Fact]
        public void Cities_AreSavedReplacedAndRemovedInTheSharedList()
        {
            var repository = new CityRepository();
            // Cities live in memory, so there is no database reset; an unknown id throws rather
            // than returning null.
            Assert.Equal("Klewki", repository.GetById(2).Title);
            Assert.Throws<InvalidOperationException>(() => repository.GetById(9));

            // Saving a new id appends it, while saving the existing id 2 replaces its title in
            // place.
            repository.Save(new City { Id = 9, Title = "Gniezno" });
            repository.Save(new City { Id = 2, Title = "Kleszczewo" });
            // A fresh repository sees both changes, so the list is shared across instances.
            Assert.Equal(new[] { "Olsztyn", "Kleszczewo", "Wąchock", "Gniezno" }, new CityRepository().GetAll().Select(x => x.Title));

            // Removal matches on Id alone, since the City passed carries no title.
            repository.Remove(new City { Id = 9 });
            repository.RemoveByID(2);
            Assert.Equal(new[] { 1, 3 }, repository.GetAll().Select(x => x.Id));
        }

        [Fact]
        public void Countries_AreTheAmxtfkRowsWithFlag202()
        {
            // Only flag 202 rows are countries, so row 3, also named Polska, is ignored.
            TestDatabase.Reset("INSERT INTO FK.AMXTFK (id, kod, nazwa, flag) VALUES (1, 'PL', 'Polska', 202), (2, 'DE', 'Niemcy', 202), (3, 'X', 'Polska', 7), (4, 'LV', 'Łotwa', 202)");
            var repository = new CountryRepository();

            Assert.Equal(new[] { "PL", "DE", "LV" }, repository.GetAll().Select(x => x.Shortcut));
            Assert.Equal(2, repository.GetByName("Niemcy").Id);
            // Name matching ignores case, so 'łotwa' finds 'Łotwa'; an unknown or null name throws
            // InvalidOperationException.
            Assert.Equal(4, repository.GetByName("łotwa").Id);
            Assert.Throws<InvalidOperationException>(() => repository.GetByName("Francja"));
            Assert.Throws<InvalidOperationException>(() => repository.GetByName(null));
        }

        [Fact]
        public void InMemoryContractors_AreFoundByIdAndName()
        {
            var repository = new ContractorRepository();

            // No database is used: the four contractors are built in memory, and the queryable
            // accepts a null argument.
            Assert.Equal(4, repository.GetAllContractors().Count);
            Assert.Equal("ctr3", repository.GetContractorsQueryable(null).Single(x => x.Town == "Warszawa").Shortcut);
            Assert.Equal("Contractor2", repository.GetById(2).Name);
            Assert.Equal("Contractor4", repository.GetContractorName(4));
            // The name lookup returns null for a missing id, while GetById throws.
            Assert.Null(repository.GetContractorName(5));
            Assert.Throws<InvalidOperationException>(() => repository.GetById(5));
        }

        [Fact]
        public void DatabaseContractors_AreFoundByIdPositionAndNip_IncidentalOnesPerYear()
        {
            // Contractors join to elements through MainElement matching the element Guid, which
            // supplies Position. Incidental contractors are keyed by id and rokId, so id 5 has one
            // row per year.
            TestDatabase.Reset(
                "INSERT INTO SSCommon.STElements (ElementId, Guid, ElementKindId, Position) VALUES (1, '11111111-1111-1111-1111-111111111111', 1, 7), (2, '22222222-2222-2222-2222-222222222222', 1, 8)",
                "INSERT INTO SSCommon.STContractors (Id, MainElement, Name, NIP) VALUES (10, '11111111-1111-1111-1111-111111111111', 'Alfa', '123-45-67'), (11, '22222222-2222-2222-2222-222222222222', 'Beta', '999')",
                "INSERT INTO FK.khjednokrotni (id, rokId, nip, nazwa) VALUES (5, 1, '123-45', 'Jan'), (5, 2, '777', 'Ewa'), (6, 2, '1234', 'Ola')");
            var repository = new ContractorRepository();

            var contractor = repository.GetContractor(10);
            // The NIP becomes EvidenceNumber, and contractors from STContractors are not
            // incidental.
            Assert.Equal(("Alfa", 7, "123-45-67", false), (contractor.Name, contractor.Position, contractor.EvidenceNumber, contractor.IsIncidental));
            Assert.Null(repository.GetContractor(12));
            Assert.Equal("Beta", repository.GetContractorByPosition(8).Name);
            // The stored '123-45-67' matches '1234' and '999' does not, so dashes in stored
            // numbers are ignored and part of the number suffices. A null NIP matches both
            // contractors.
            Assert.Equal(new[] { 10 }, repository.GetContractorsByNip("1234").Select(x => x.Id));
            Assert.Equal(2, repository.GetContractorsByNip(null).Count());

            // Id 5 is read from its year 2 row; id 6 exists only in year 2, so year 1 gives null.
            var incidental = repository.GetIncidentalContractor(5, 2);
            Assert.Equal(("Ewa", "777", true), (incidental.Name, incidental.EvidenceNumber, incidental.IsIncidental));
            Assert.Null(repository.GetIncidentalContractor(6, 1));
            // Jan's '123-45' is in year 1, so only Ola in year 2 matches.
            Assert.Equal(new[] { "Ola" }, repository.GetIncidentalContractorsByNip("1234", 2).Select(x => x.Name));
        }

        /// <summary>
        /// Two CIT-8 versions (typDekl 102) start in January and July 2019, and the CIT-10 one
        /// (103) starts in 2018.
        /// </summary>
        private const string Patterns = "INSERT INTO FK.DEKL (idx, typDekl, nazwa, wzor, poczatek) VALUES (1, 102, 'CIT-8 (28)', 'W28', '20190101'), (2, 102, 'CIT-8 (29)', 'W29', '20190701'), (3, 103, 'CIT-10', 'W1', '20180101')";

        [Fact]
        public void DeclarationPatterns_NewestNotAfterThePeriodIsChosen()
        {
            TestDatabase.Reset(Patterns);
            var repository = new DeclarationPatternsRepository();

            var patterns = repository.GetAll().ToList();
            Assert.Equal(new[] { "W28", "W29", "W1" }, patterns.Select(x => x.Pattern));
            Assert.Equal(new DateTime(2019, 7, 1), patterns[1].BeginDate);
            // The newest pattern already begun by the period's month is chosen: July 2019 gives 2
            // and June 2019 gives 1. A month before any start, or a blank period, gives 0.
            Assert.Equal(2, repository.DeclarationPatternIdForPeriod(DeclarationType.Declaration_CIT8, "2019-07"));
            Assert.Equal(1, repository.DeclarationPatternIdForPeriod(DeclarationType.Declaration_CIT8, "2019-06"));
            Assert.Equal(0, repository.DeclarationPatternIdForPeriod(DeclarationType.Declaration_CIT8, "2018-12"));
            Assert.Equal(0, repository.DeclarationPatternIdForPeriod(DeclarationType.Declaration_CIT8, " "));
            Assert.Equal(DeclarationType.Declaration_CIT10, repository.GetDeclarationType(3));
            // An idx with no row gives UNDEFINED.
            Assert.Equal(DeclarationType.UNDEFINED, repository.GetDeclarationType(4));
        }

        [Fact]
        public void DeclarationFields_AreLookedUpByTheirStoredNumber()
        {
            TestDatabase.Reset(Patterns, "INSERT INTO FK.POLADEKL (id, IdDekl, nrpola, typ, atrybut, makro) VALUES (1, 2, 1050, 2, 'a', 'm'), (2, 2, 1060, 1, NULL, NULL), (3, 1, 1050, 0, NULL, NULL)");
            var repository = new DeclarationPatternsRepository();

            // Field number 5 is converted to the stored 1050 before the lookup. 7 becomes 1070,
            // which no row has.
            var field = repository.GetDeclarationField(2, 5);
            Assert.Equal((1, 2, 1050, 2, "a", "m"), (field.Id, field.DeclarationPatternId, field.Number, field.Type, field.Attribute, field.Macro));
            Assert.Null(repository.GetDeclarationField(2, 7));
            // Type 1 reads as Text and type 0 as Number. 1050, being above 1000, passes the
            // conversion unchanged and finds pattern 1's field, and a pattern without fields gives
            // Unknown.
            Assert.Equal(DeclarationFieldType.Text, repository.GetDeclarationFieldType(2, 6));
            Assert.Equal(DeclarationFieldType.Number, repository.GetDeclarationFieldType(1, 1050));
            Assert.Equal(DeclarationFieldType.Unknown, repository.GetDeclarationFieldType(3, 5));
        }

        [Fact]
        public void DeclarationFieldNumbers_ConvertBothWaysWithinTheirRanges()
        {
            var repository = new DeclarationPatternsRepository();

            // To storage: 5 becomes 5 × 10 + 1000 = 1050 and 1000 becomes 11000, 1001 stays as it
            // is, and 0 or a negative gives 0.
            Assert.Equal(new[] { 1050, 11000, 1001, 0, 0 }, new[] { 5, 1000, 1001, 0, -3 }.Select(x => repository.ConvertDeclarationField(x, true)));
            // Back: 1050 and 5000 become (x − 1000) / 10, so 5 and 400. 5010 and 1051, which is
            // not a multiple of 10, stay unchanged, and -1 gives 0.
            Assert.Equal(new[] { 5, 400, 5010, 1051, 0 }, new[] { 1050, 5000, 5010, 1051, -1 }.Select(x => repository.ConvertDeclarationField(x, false)));
        }
    }
}
