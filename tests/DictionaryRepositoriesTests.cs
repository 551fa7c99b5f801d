/*
 * Seeds tables through TestDatabase.Reset and checks how the dictionary repositories filter,
 * order, update and copy those rows: EU export limits by year, markers, provinces, registry
 * definitions and VAT rates. Expected values trace back to each test's own INSERT rows, and the
 * current-term check needs no rows at all.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.DAL.Repositories;
using SqlServerStandIn;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Sage.PL.FK.Api.DAL.Tests
{
    public class DictionaryRepositoriesTests
    {
        private readonly EUExportLimitsRepository limits = new EUExportLimitsRepository();

        /// <summary>
        /// Reads every limit row through a new repository, ordered by Id, as
        /// Id:Country/Year/Actual/Default with whole-number amounts; a null amount prints empty, as
        /// in 2:11/2024//9.
        /// </summary>
        private static string Rows() => string.Join(" ", new EUExportLimitsRepository().GetAll().OrderBy(x => x.Id).Select(x => $"{x.Id}:{x.CountryId}/{x.Year}/{x.ActualAmount:0}/{x.DefaultAmount:0}"));

        [Fact]
        public void EUExportLimits_AreReadByYearUpdatedInsertedAndRestored()
        {
            TestDatabase.Reset("INSERT INTO FK.EUExportLimits (Id, CountryId, Year, ActualAmount, DefaultAmount) VALUES (0, 12, 2022, 2, 3), (1, 10, 2024, 5, 8), (2, 11, 2024, NULL, 9), (3, 10, 2023, 1, 4)");

            // Id 0 is expected as well, even though its seeded year is 2022.
            Assert.Equal(new[] { 0, 1, 2 }, limits.GetAllByYear(2024).Select(x => x.Id).OrderBy(x => x));

            // The Id 1 item keeps country 10 and year 2024 and stores 0 for its null actual
            // amount. The Id 0 item leaves seeded row 0 alone and is inserted as row 4 with
            // default 0.
            limits.UpdateAll(new List<EUExportLimit> { new EUExportLimit { Id = 1, ActualAmount = null, DefaultAmount = 6 }, new EUExportLimit { Id = 0, CountryId = 13, Year = 2024, ActualAmount = 7 } });
            Assert.Equal("0:12/2022/2/3 1:10/2024/0/6 2:11/2024//9 3:10/2023/1/4 4:13/2024/7/0", Rows());

            // Row 3, the only 2023 row, gets actual 4 from its default. A new row 5 with country
            // 12, year 2022 and both amounts 3 also appears, while row 0 stays 2/3.
            limits.RestoreDefaultValues(2023);
            Assert.Equal("0:12/2022/2/3 1:10/2024/0/6 2:11/2024//9 3:10/2023/4/4 4:13/2024/7/0 5:12/2022/3/3", Rows());
        }

        [Fact]
        public void EUExportLimits_CopyIntoNewYear_CopiesThePreviousYearOrReturnsFalse()
        {
            TestDatabase.Reset("INSERT INTO FK.EUExportLimits (CountryId, Year, ActualAmount, DefaultAmount) VALUES (10, 2024, 5, 8)");

            // 2025 gets a copy of the 2024 row as row 2 with amounts 5 and 8; 2030 returns false
            // and adds nothing.
            Assert.True(limits.CopyIntoNewYear(2025));
            Assert.False(limits.CopyIntoNewYear(2030));
            Assert.Equal("1:10/2024/5/8 2:10/2025/5/8", Rows());
        }

        [Fact]
        public void Markers_OfEachKindSkipSubtypZeroAndAreActiveByFlagBit128()
        {
            // Marker Id comes from subtyp and the name from kod, and super 110, 101, 200 and 100
            // give contractor, register, settlement and document markers. Active is bit 128 of
            // flag, so 128, 129 and 384 are active and 127 and 0 are not; subtyp 0 is skipped.
            TestDatabase.Reset("INSERT INTO FK.AMXTFK (id, super, subtyp, kod, flag) VALUES (1, 110, 1, 'K1', 128), (2, 110, 2, 'K2', 127), (3, 110, 0, 'K0', 128), (4, 101, 1, 'R1', 129), (5, 200, 3, 'S3', 0), (6, 100, 4, 'D4', 384)");
            var repository = new MarkerRepository();

            Assert.Equal(new[] { "1 K1 True", "2 K2 False" }, repository.GetAllContractorMarkers().Select(x => $"{x.Id} {x.Name} {x.Active}"));
            Assert.Equal(new[] { "1 R1 True" }, repository.GetAllRegisterMarkers().Select(x => $"{x.Id} {x.Name} {x.Active}"));
            Assert.Equal(new[] { "3 S3 False" }, repository.GetAllSettlementMarkers().Select(x => $"{x.Id} {x.Name} {x.Active}"));
            Assert.Equal(new[] { "4 D4 True" }, repository.GetAllDocumentMarkers().Select(x => $"{x.Id} {x.Name} {x.Active}"));
        }

        [Fact]
        public void Provinces_AreTheActiveElementsOfKind36ByPositionDescending()
        {
            // Only the two kind 36 rows with 1 in the last column come back, and the one with 2 in
            // the sixth column comes before the one with 1.
            TestDatabase.Reset("INSERT INTO SSCommon.STElements VALUES (1, '00000000-0000-0000-0000-000000000001', 36, 'Mazowieckie', 'MZ', 1, 1), (2, '00000000-0000-0000-0000-000000000002', 36, 'Śląskie', 'SL', 2, 1), (3, '00000000-0000-0000-0000-000000000003', 36, 'Stare', 'ST', 3, 0), (4, '00000000-0000-0000-0000-000000000004', 35, 'Inne', 'IN', 4, 1)");

            Assert.Equal(new[] { "2 Śląskie SL", "1 Mazowieckie MZ" }, new ProvinceRepository().GetAll().Select(x => $"{x.Id} {x.Name} {x.Shortcut}"));
        }

        [Fact]
        public void RegistryDefinitions_AreTheUnblockedOnesByKindTypeAndName()
        {
            // Row 4, with 1 in the last column, is left out. Columns three to five give kind, type
            // and Conditional, and results sort by kind, then type, then name. 'Środki trwałe'
            // comes before 'zakupy krajowe', which an ordinal sort would reverse.
            TestDatabase.Reset("INSERT INTO FK.defRej VALUES (1, 'Zakup', 0, 1, 0, 0), (2, 'Sprzedaż', 0, 0, 1, 0), (3, 'Środki', 1, 0, 0, 0), (4, 'Blokowany', 0, 0, 0, 1), (5, 'Eksport', 0, 0, 0, 0), (6, 'zakupy krajowe', 0, 0, 0, 0), (7, 'Środki trwałe', 0, 0, 0, 0)");

            Assert.Equal(new[] { "5 0 0 False", "2 0 0 True", "7 0 0 False", "6 0 0 False", "1 0 1 False", "3 1 0 False" }, new RegistryRepository().GetAllRegistryDefinitions().Select(x => $"{x.Id} {x.RegistryKind} {x.RegistryType} {x.Conditional}"));
        }

        [Fact]
        public void VatRates_AreTheValidOnesWithZwNpAndBpNames()
        {
            // Only typ 50 rows count. Id is the wartosc value, sorted descending, and -1, -2 and
            // -3 are named ZW, NP and BP. Rows dropped: -4, the window that ended in 2000, the one
            // starting in 2999, the flag 1 row and the typ 51 row.
            TestDatabase.Reset("INSERT INTO FK.XT (id, typ, wartosc, data_od, data_do, flag) VALUES (1, 50, 8, '2000-01-01', NULL, 2), (2, 50, 23, NULL, '2999-01-01', 0), (3, 50, -1, NULL, NULL, 0), (4, 50, -2, NULL, NULL, 0), (5, 50, -3, NULL, NULL, 0), " +
                "(6, 50, -4, NULL, NULL, 0), (7, 50, 5, NULL, '2000-01-01', 0), (8, 50, 0, '2999-01-01', NULL, 0), (9, 50, 7, NULL, NULL, 1), (10, 51, 22, NULL, NULL, 0)");

            Assert.Equal(new[] { "23 23%", "8 8%", "-1 ZW", "-2 NP", "-3 BP" }, new VatRateRepository().GetAllVatRates().Select(x => $"{x.Id} {x.Name}"));
        }

        [Fact]
        public void CurrentTerm_IsFixed()
        {
            // Both fixed values come back without any database setup.
            Assert.Equal((0, 3), (new RegistryCurrentTerm().GetCurrentYear(), new RegistryCurrentTerm().GetCurrentPeriod()));
        }
    }
}
