/*
 * Reads and writes EDPExceptionDTO rows through FkApiDbContext, and every public method opens and
 * disposes its own context. GetSummaryFor, GetRegistriesCountFor and Remove(string) take a raw SQL
 * filter string and append it after WHERE. The summary and count methods first strip the N prefix
 * from literals through RemoveNvarchars. GetSettlementDocument runs a parameterised query on
 * fk.rozrachunki.
 */
using System.Linq;
using System.Linq.Expressions;
using Sage.PL.FK.Api.Interfaces.DTO;
using Sage.PL.FK.Api.Interfaces.Repositories;
using System;
using System.Collections.Generic;
using Sage.PL.FK.Api.DAL;
using System.Data.Entity;
using System.Text.RegularExpressions;
using Sage.PL.FK.Api.BusinessLayer.Entities;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class EDPExceptionsRepository:IEDPExceptionsRepository
    {
        public EDPExceptionDTO Get(int id)
        {
            using (var context = new FkApiDbContext())
            {
                // Returns null when no row has this id.
                return context.Set<EDPExceptionDTO>().FirstOrDefault(x => x.Id == id);
            }
        }

        /// <summary>
        /// Return settlement document id of edpException with passed document ID
        /// </summary>
        /// <param name="dokId"></param>
        /// <returns>Settlement document id or -1 if nothing was found</returns>
        public int GetSettlementDocument(int rokId, int dokId)
        {
            using (var context = new FkApiDbContext())
            {
                // Arguments bind positionally to @p0 and @p1: rokId filters dokRok and dokId
                // filters idDokRozK.
                var entry = context.Database.SqlQuery<int>(@"SELECT dokId FROM fk.rozrachunki where dokRok = @p0 AND idDokRozK = @p1", rokId, dokId);

                // The first dokId found is returned; with no matching row the result is -1.
                if (entry.ToList().Count > 0)
                {
                    return entry.First();
                }

                return -1;
            }
        }

        public SummaryDTO GetSummaryFor(string subquery)
        {
            // A null or empty subquery adds no WHERE clause, so the totals cover the whole view.
            var optionalWhere = string.Empty;
            if (!string.IsNullOrEmpty(subquery))
            {
                var cleanSQ = RemoveNvarchars(subquery);
                optionalWhere = "WHERE " + cleanSQ;
            }

            using (var context = new FkApiDbContext())
            {
                // ISNULL around each SUM makes an empty result return zeros rather than nulls, and
                // each total is cast to decimal(16,2).
                return context.Database.SqlQuery<SummaryDTO>($"SELECT NetValue = CAST(ISNULL(SUM(Amount), 0.0) as decimal(16,2)), AutomaticValue = CAST(ISNULL(SUM(AutomaticallyCalculatedAmount), 0.0) as decimal(16,2)), DocumentValue = CAST(ISNULL(SUM(DocumentAmount), 0.0) as decimal(16,2)) FROM [FK].[EdpExceptionsCardIndexView] {optionalWhere}").First();
            }
        }

        public int GetRegistriesCountFor(string subquery)
        {
            var optionalWhere = string.Empty;
            if (!string.IsNullOrEmpty(subquery))
            {
                var cleanSQ = RemoveNvarchars(subquery);
                optionalWhere = "WHERE " + cleanSQ;
            }

            using (var context = new FkApiDbContext())
            {
                // Uses the same optional filter as GetSummaryFor, so both describe the same set of
                // rows.
                return context.Database.SqlQuery<int>($"SELECT COUNT(*) FROM [FK].[EdpExceptionsCardIndexView] {optionalWhere}").First();
            }
        }

        /// <summary>
        ///  This is necessary because EntityFramework somehow doesn't recognize NVARCHAR and instead interprets constants as VARCHAR
        ///       This causes invalid query executions
        /// </summary>
        /// <param name="subquery"></param>
        /// <returns></returns>
        private string RemoveNvarchars(string subquery)
        {
            // Only N followed by a quoted run of word characters matches; for example, N'ABC'
            // becomes 'ABC', while N'A B' stays unchanged because a space is not a word character.
            return Regex.Replace(subquery, @"N'\w+'", new MatchEvaluator(RemoveNvarcharIndicator));
        }

        /// <summary>
        /// Removes 'n' letter off match value
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        string RemoveNvarcharIndicator(Match match)
        {
            // Drops the first character, the N, and keeps the quotes and text.
            return match.Value.Substring(1);
        }

        public IQueryable<EDPExceptionDTO> GetAll<T>()
        {
            using (var context = new FkApiDbContext())
            {
                // The whole table is loaded into memory before the context is disposed, so later
                // query operators on the result run in memory and not against the database.
                return context.Set<EDPExceptionDTO>().ToList().AsQueryable();
            }
        }

        public void Remove(int id)
        {
            using (var context = new FkApiDbContext())
            {
                // First throws InvalidOperationException when no row has this id.
                var edpException = context.Set<EDPExceptionDTO>().First(x => x.Id == id);
                context.Set<EDPExceptionDTO>().Remove(edpException);
                context.SaveChanges();
            }
        }

        public void Remove(string subquery)
        {
            using (var context = new FkApiDbContext())
            {
                // Here the subquery is passed without N-prefix stripping; with a null or empty
                // subquery there is no WHERE clause and every row of FK.TABEXC is deleted.
                context.Database.ExecuteSqlCommand($"Delete from FK.TABEXC {(!string.IsNullOrEmpty(subquery) ? " where " + subquery : "")}");
            }
        }

        public void Save(EDPExceptionDTO item)
        {
            using (var context = new FkApiDbContext())
            {
                // Upsert by Id: a new row is added when none exists, otherwise the incoming values
                // are copied onto the tracked entity.
                var existing = context.Set<EDPExceptionDTO>().Where(e => e.Id == item.Id).FirstOrDefault();
                if (existing == null)
                {
                    context.Set<EDPExceptionDTO>().Add(item);
                }
                else
                {
                    context.Entry(existing).CurrentValues.SetValues(item);
                }
                context.SaveChanges();
            }
        }

        public void Save(IList<EDPExceptionDTO> edpExceptions)
        {
            using (var context = new FkApiDbContext())
            {
                // An empty list skips SaveChanges; otherwise every item is added as a new row,
                // with no check for existing ids.
                if(edpExceptions.Count != 0)
                {
                    context.Set<EDPExceptionDTO>().AddRange(edpExceptions);
                    context.SaveChanges();
                }
            }
        }
    }
}
