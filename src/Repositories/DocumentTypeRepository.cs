/*
 * Reads document definitions and numbering data with raw SQL through FkApiDbContext, opening one
 * context per call and mapping columns to DTO properties by the aliases in each SELECT. Three
 * methods list a year's document definitions under different filters, one lists operation names a
 * user holds, and two serve numbering: reading the numbering template for a shortcut and computing
 * the next free number in a date range.
 */
namespace Sage.PL.FK.Api.DAL.Repositories
{
    using Sage.PL.FK.Api.BusinessLayer.Entities;
    using Sage.PL.FK.Api.BusinessLayer.Enums;
    using Sage.PL.FK.Api.Interfaces.Repositories;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DocumentTypeRepository : IDocumentTypeRepository
    {
        public List<DocumentTypeDTO> GetAllDocumentType(int year)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // All definitions for the year, active or not; id is converted to INT so it maps
                // to the integer Id.
                return context.Database.SqlQuery<DocumentTypeDTO>("SELECT CONVERT(INT, id) AS Id, dSkrot AS Code, dNazwa AS Value FROM [FK].[fk_def_dok] WHERE rokId = @year", new System.Data.SqlClient.SqlParameter("year", year)).ToList();
            }
        }

        public List<DocumentTypeDTO> GetActiveDocumentType(int year)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // Keeps rows with dAktywny = 1 and also returns dWzor and dZs as integers for
                // DocumentTemplate and DocumentType.
                return context.Database.SqlQuery<DocumentTypeDTO>("SELECT CONVERT(INT, id) AS Id, dSkrot AS Code, dNazwa AS Value, CONVERT(INT, dWzor) AS DocumentTemplate, dNazwa AS Value, CONVERT(INT, dZs) AS DocumentType FROM [FK].[fk_def_dok] WHERE dAktywny = 1 AND rokId = @year", new System.Data.SqlClient.SqlParameter("year", year)).ToList();
            }
        }

        public List<DocumentTypeDTO> GetActiveSimpleDocumentType(int year)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // Narrower than the active list because dWzor must also equal 1; only Id, Code and
                // Value are filled.
                return context.Database.SqlQuery<DocumentTypeDTO>("SELECT CONVERT(INT, id) AS Id, dSkrot AS Code, dNazwa AS Value  FROM [FK].[fk_def_dok] WHERE rokId = @year AND dAktywny = 1 AND dWzor = 1", new System.Data.SqlClient.SqlParameter("year", year)).ToList();
            }
        }

        public List<string> GetDocumentTypeForUserId(int userId)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // Each operation name appears once among the user's effective permissions whose
                // element kind has Owner 'FKF' and Shortcut 'DDF'. The embedded line breaks and
                // tabs only lay out the SQL text.
                return context.Database.SqlQuery<string>($"SELECT DISTINCT o.[Name]" +
                        $"\r\n\t                        FROM [SSCommon].[STEffPerm] p" +
                        $"\r\n\t                        JOIN [SSCommon].[STEKOperations] o ON o.[OperationId] = p.[OperId]" +
                        $"\r\n\t                        JOIN [SSCommon].[STElementKinds] k ON o.[ElementKindId] = k.[ElementKindId] " +
                        $"\r\n\t                        WHERE k.[Owner] = 'FKF' AND k.[Shortcut] = 'DDF' AND p.[UserId] = @userId",
                        new System.Data.SqlClient.SqlParameter("userId", userId)).ToList();
            }
        }

        public NumberingTemplateType GetNumberingTemplateType(int year, string shortcut)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // Follows FK.XT rows linked through super: the row with id 4500, its child whose
                // kod is the year, then that child's child whose kod is the shortcut. Its
                // zawartosc maps to the enum.
                var result = context.Database.SqlQuery<NumberingTemplateType>(
                    $"SELECT T3.zawartosc "
                    + $"FROM FK.XT AS T1 "
                    + $"JOIN FK.XT AS T2 "
                    + $"ON T1.id = T2.super "
                    + $" AND T2.kod = @year "
                    + $"AND T1.id = 4500 "
                    + $"JOIN FK.XT AS T3 "
                    + $"ON T2.id = T3.super "
                    + $"AND T3.kod = @shortcut",
                    new System.Data.SqlClient.SqlParameter("year", year),
                    new System.Data.SqlClient.SqlParameter("shortcut", shortcut)).ToList();

                // No matching row gives byMonth; with several rows the first one returned wins.
                if (result.Count == 0)
                    return NumberingTemplateType.byMonth;
                else
                    return result.FirstOrDefault();
            }
        }

        public int GetNextDocumentNumber(int year, string shortcut, DateTime from, DateTime to)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // Takes MAX(numer) + 1 over the year's documents with this shortcut whose dataokr
                // is at or after from and before to. ISNULL turns the no-document case into 1, so
                // existing numbers 1 to 7 give 8 and none gives 1.
                var sql = "DECLARE @res AS INT "
                    + "SET @res = (SELECT MAX(numer) + 1 AS NextNumber FROM [FK].[dokumenty] WHERE rokId = @year AND skrot = @shortcut AND [dataokr]>=@from AND [dataokr]<@to) "
                    + "SELECT ISNULL(@res, 1)";

                return context.Database.SqlQuery<int>(sql,
                        new System.Data.SqlClient.SqlParameter("year", year),
                        new System.Data.SqlClient.SqlParameter("shortcut", shortcut),
                        new System.Data.SqlClient.SqlParameter("from", from),
                        new System.Data.SqlClient.SqlParameter("to", to))
                    .FirstOrDefault();
            }
        }
    }
}
