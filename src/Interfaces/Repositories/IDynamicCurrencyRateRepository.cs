/*
 * Exposes exchange rates as an untyped IQueryable, or as a typed query bound to a WorkingContext.
 */
using Sage.PL.Common.Application;
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Linq;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IDynamicCurrencyRateRepository
    {
        IQueryable GetCurrencyRatesQueryable();
        IQueryable<CurrencyRate> GetCurrencyRatesQueryable(WorkingContext ctx);
    }
}
