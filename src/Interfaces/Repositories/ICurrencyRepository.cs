/*
 * Lists currencies, either loaded as a list or as a query built for a WorkingContext.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;
using Sage.PL.Common.Application;
using System.Linq;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface ICurrencyRepository
    {
        List<Currency> GetAll();
        IQueryable<Currency> GetQueryable(WorkingContext ctx);
    }
}
