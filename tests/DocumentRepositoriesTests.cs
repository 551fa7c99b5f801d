/*
 * Seeds FK.dokumenty and related tables, then checks the document repositories. They renumber a
 * journal's documents in a date range and read one document's details by document and year. They
 * also list document types of a year or permitted for a user, and find the numbering template and
 * the next free number. Docs is shared by several tests, and Numbers reads back the stored numbers
 * of year 1 documents 1 to 5.
 */
using Sage.PL.FK.Api.BusinessLayer.Enums;
using Sage.PL.FK.Api.DAL.Repositories;
using SqlServerStandIn;
using System;
using System.Linq;
using Xunit;

namespace Sage.PL.FK.Api.DAL.Tests
{
    public class DocumentRepositoriesTests
    {
        /// <summary>
        /// Document id 1 exists in both year 1 and year 2, so lookups need both keys. In year 1, FZ
        /// documents 2 and 4 already hold 7 and 9, and document 4 is dated in February.
        /// </summary>
        private const string Docs = "INSERT INTO FK.dokumenty (id, rokId, skrot, numer, nazwa, datadok, dataokr) VALUES " +
            "(1, 1, 'FZ', 0, 'A', '2024-01-09', '2024-01-09'), (2, 1, 'FZ', 7, 'B', '2024-01-02', '2024-01-02'), (3, 1, 'FZ', 0, 'C', '2024-01-05', '2024-01-05'), " +
            "(4, 1, 'FZ', 9, 'D', '2024-02-01', '2024-02-01'), (5, 1, 'RK', 0, 'E', '2024-01-03', '2024-01-03'), (1, 2, 'FZ', 0, 'F', '2024-01-04', '2024-01-04')";

        private static object Numbers() => string.Join(",", Enumerable.Range(1, 5).Select(i => ScriptLoader.Scalar($"SELECT numer FROM FK.dokumenty WHERE rokId = 1 AND id = {i}")));

        [Fact]
        public void RenumberDocuments_NumbersTheJournalsDocumentsInTheRangeFromNext()
        {
            TestDatabase.Reset(Docs);
            var repository = new DocumentRepository();

            // With the last two arguments 0, only unnumbered FZ documents in January get numbers,
            // in date order from 10. Document 3 (Jan 5) gets 10 and document 1 (Jan 9) gets 11, so
            // 2 are renumbered and 12 is next. Document 3 also gets signature AB, and 7, the
            // February document and the RK one stay.
            var status = repository.RenumberDocuments(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), "FZ", 10, "AB", 0, 0);

            Assert.Equal((2, 12), (status.Renumbered, status.NextNumber));
            Assert.Equal("11,7,10,9,0", Numbers());
            Assert.Equal("AB", ScriptLoader.Scalar("SELECT sygnatura FROM FK.dokumenty WHERE rokId = 1 AND id = 3"));
            // Year 2's document 1 keeps 0, so only the given year is renumbered.
            Assert.Equal("0", $"{ScriptLoader.Scalar("SELECT numer FROM FK.dokumenty WHERE rokId = 2")}");

            // With the last two arguments 1, already numbered documents in range are renumbered
            // too: documents 2, 3 and 1, in date order, get 1, 2 and 3, and 4 is next.
            status = repository.RenumberDocuments(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), "FZ", 1, "CD", 1, 1);

            Assert.Equal((3, 4), (status.Renumbered, status.NextNumber));
            Assert.Equal("1,2,3,9,0", Numbers());
        }

        [Fact]
        public void DocumentDetails_AreReadByDocumentAndYear()
        {
            TestDatabase.Reset(Docs);
            var repository = new DocumentRepository();

            var details = repository.GetDocumentDetailsByID(3, 1);

            Assert.Equal((3, 1, "FZ", 0, "C", new DateTime(2024, 1, 5)), (details.DocumentId, details.YearId, details.DocumentShortcut, details.DocumentEvidenceNumber, details.DocumentName, details.DocumentDate));
            // Document 3 exists only in year 1, so the year 2 lookup gives null.
            Assert.Null(repository.GetDocumentDetailsByID(3, 2));
        }

        [Fact]
        public void DocumentTypes_OfTheYearAllActiveSimpleAndPermittedForUser()
        {
            TestDatabase.Reset(
                "INSERT INTO FK.fk_def_dok VALUES (1, 1, 'FZ', 'Faktura', 1, 2, 1), (2, 1, 'RK', 'Raport', 0, 1, 1), (3, 1, 'XX', 'Stary', 1, 0, 0), (4, 2, 'FZ', 'Faktura', 1, 2, 1)",
                "INSERT INTO SSCommon.STElementKinds VALUES (1, 'FKF', 'DDF'), (2, 'FKF', 'KNT'), (3, 'ABC', 'DDF')",
                "INSERT INTO SSCommon.STEKOperations VALUES (10, 1, 'FZ'), (11, 1, 'RK'), (12, 2, 'Inne'), (13, 3, 'Obce')",
                "INSERT INTO SSCommon.STEffPerm VALUES (5, 10), (5, 10), (5, 12), (5, 13), (6, 11)");
            var repository = new DocumentTypeRepository();

            // Row 4 belongs to year 2. The active list leaves out row 3 and maps the fifth and
            // sixth columns to DocumentTemplate and DocumentType, and only row 1 counts as active
            // and simple.
            Assert.Equal(new[] { "1 FZ Faktura", "2 RK Raport", "3 XX Stary" }, repository.GetAllDocumentType(1).Select(x => $"{x.Id} {x.Code} {x.Value}"));
            Assert.Equal(new[] { "1 FZ 1 2", "2 RK 0 1" }, repository.GetActiveDocumentType(1).Select(x => $"{x.Id} {x.Code} {x.DocumentTemplate} {x.DocumentType}"));
            Assert.Equal(new[] { 1 }, repository.GetActiveSimpleDocumentType(1).Select(x => x.Id));
            // Only operations under the FKF/DDF kind count, so user 5's operations 12 and 13 are
            // ignored. The doubled permission for operation 10 yields FZ once.
            Assert.Equal(new[] { "FZ" }, repository.GetDocumentTypeForUserId(5));
        }

        [Fact]
        public void Numbering_TemplateDefaultsToMonthlyAndNextNumberIsCountedInAHalfOpenWindow()
        {
            // Templates hang under node 4500, then a year node with kod '2024', then a code node
            // whose zawartosc 0 gives byYear and 1 gives byMonth. KP sits under root 9 and 2023
            // has no node, so both fall back to byMonth.
            TestDatabase.Reset(
                "INSERT INTO FK.XT (id, super, kod, zawartosc) VALUES (4500, NULL, NULL, NULL), (4501, 4500, '2024', NULL), (4502, 4501, 'FZ', 0), (4503, 4501, 'RK', 1), (9, NULL, '2024', NULL), (10, 9, 'KP', 0)",
                Docs);
            var repository = new DocumentTypeRepository();

            Assert.Equal(NumberingTemplateType.byYear, repository.GetNumberingTemplateType(2024, "FZ"));
            Assert.Equal(NumberingTemplateType.byMonth, repository.GetNumberingTemplateType(2024, "RK"));
            Assert.Equal(NumberingTemplateType.byMonth, repository.GetNumberingTemplateType(2024, "KP"));
            Assert.Equal(NumberingTemplateType.byMonth, repository.GetNumberingTemplateType(2023, "FZ"));
            // FZ numbers from Jan 2 up to but not including Feb 1 are 0, 7 and 0, and 8 is one
            // above the highest; lowercase 'fz' still matches. From Jan 3 to Jan 5, document 3
            // falls outside the half-open window, so no number is found and 1 is returned.
            Assert.Equal(8, repository.GetNextDocumentNumber(1, "fz", new DateTime(2024, 1, 2), new DateTime(2024, 2, 1)));
            Assert.Equal(1, repository.GetNextDocumentNumber(1, "FZ", new DateTime(2024, 1, 3), new DateTime(2024, 1, 5)));
        }
    }
}
