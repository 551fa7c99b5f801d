using System;
using System.Data.SqlClient;
using System.Linq;
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.Dal;
using Sage.PL.FK.Api.Interfaces.Repositories;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    /// <summary>
    /// Repozytorium dokumentów
    /// </summary>
    public class DocumentRepository : IDocumentRepository
    {
        /// <summary>
        /// Przenumerowuje dokumenty (nietwardych)
        /// </summary>
        /// <param name="yearId">Id roku</param>
        /// <param name="from">Data od</param>
        /// <param name="to">Data do</param>
        /// <param name="shortcut">Skrót ewidencji (dziennika)</param>
        /// <param name="nextNumber">Pierwszy numerw ewidencji</param>
        /// <param name="signature">Podpis</param>
        /// <param name="all">Parametr określający czy przenumerować wszystkie dokumenty czy tylko te, które mają numer dziennika 0 lub jest ona pusta</param>
        /// <param name="sort">Sortowanie</param>
        /// <returns>Status przenumerowania dokumentu</returns>
        public RenumberStatusDTO RenumberDocuments(int yearId, DateTime from, DateTime to, string shortcut, int nextNumber, string signature, int all, int sort)
        {
            // The stored procedure does the renumbering and returns its status as one row;
            // FirstOrDefault gives null if it returns none.
            using (FkApiDbContext context = new FkApiDbContext())
            {
                return context.Database
                    .SqlQuery<RenumberStatusDTO>(
                    "[FK].[fk_RenumberDocuments] @year, @from, @to, @shortcut, @next, @sygnatura, @all, @sort",
                        new SqlParameter("year", yearId),
                        new SqlParameter("from", from), 
                        new SqlParameter("to", to), 
                        new SqlParameter("shortcut", shortcut),
                        new SqlParameter("next", nextNumber), 
                        new SqlParameter("sygnatura", signature), 
                        new SqlParameter("all", all),
                        new SqlParameter("sort", sort)
                    )
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Zwraca szczegóły dokumentu fk
        /// </summary>
        /// <param name="documentId">Id dokumentu</param>
        /// <param name="yearId">Id roku</param>
        /// <returns>Szczegóły dokumentu</returns>
        public DocumentDetailsDTO GetDocumentDetailsByID(int documentId, int yearId) 
        {
            // Ids and the number are converted to INT and the date to DATETIME so the columns fit
            // the DTO property types; null is returned when no document matches both ids.
            using (FkApiDbContext context = new FkApiDbContext())
            {
                return context.Database
                    .SqlQuery<DocumentDetailsDTO>(
                        "SELECT CONVERT(INT, Id) as DocumentId, CONVERT(INT, rokId) as YearId, skrot as DocumentShortcut, CONVERT(INT, numer) as DocumentEvidenceNumber, nazwa as DocumentName,CONVERT(DATETIME, datadok) as DocumentDate from fk.dokumenty where Id = @documentId and rokId = @yearId",
                        new SqlParameter("yearID", yearId),
                        new SqlParameter("documentId", documentId)
                    ).FirstOrDefault(); 
            }
        }
    }
}
