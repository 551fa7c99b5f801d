/*
 * Returns fixed values, year 0 and period 3, without reading any data source.
 */
using Sage.PL.FK.Api.Interfaces.Repositories;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class RegistryCurrentTerm : IRegistryCurrentTerm
    {
        public int GetCurrentYear()
        {
            return 0;
        }

        public int GetCurrentPeriod()
        {
            return 3;
        }
    }
}
