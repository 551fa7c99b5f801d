/*
 * Reads banking operations for a date range and a contractor by running the
 * FK.fk_GetBankingOperations stored procedure through a short-lived FkApiDbContext.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.Interfaces.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class BankingOperationsRepository : IBankingOperationsRepository
    {
        public IEnumerable<BankingOperation> GetBankingOperations(DateTime from, DateTime to, bool showOnlyDiscrepancies, int contratorId)
        {
            using (var context = new FkApiDbContext())
            {
                // Parameter names must match the @ names in the command text. ToList runs the
                // query and materializes the rows before the using block disposes the context, so
                // the returned list stays usable afterwards.
                var operations = context.Database.SqlQuery<BankingOperation>
                                             ("[FK].[fk_GetBankingOperations] @from, @to, @showOnlyDiscrepancies, @contratorsId",
                                              new SqlParameter("from", from),
                                              new SqlParameter("to", to),
                                              new SqlParameter("showOnlyDiscrepancies", showOnlyDiscrepancies),
                                              new SqlParameter("contratorsId", contratorId))
                                             .ToList();

                return operations;
            }
        }
    }
}
