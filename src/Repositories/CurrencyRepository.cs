/*
 * Exposes the currency list from AccountancyDbContext, either fully loaded or as a query.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.Dal;
using Sage.PL.FK.Api.Interfaces.Repositories;
using Sage.PL.Common.Application;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class CurrencyRepository : ICurrencyRepository
    {
        /// <summary>
        /// Konstruktor domyślny
        /// </summary>
        public CurrencyRepository()
        {
        }

        public List<Currency> GetAll()
        {
            using (var context = new AccountancyDbContext())
            {
                return context.Currencies.ToList();
            }
        }

        public IQueryable<Currency> GetQueryable(WorkingContext ctx)
        {
            // The context comes from the WorkingContext and is not disposed here, unlike in
            // GetAll, so the returned query can be composed and run later.
            var context = ctx.Resolve(() => new AccountancyDbContext());
            return context.Currencies.AsQueryable();
        }
    }
}
