/*
 * Loads VAT registry definitions from fk.defRej with raw SQL, keeping only rows whose zablok is 0.
 */
using System.Collections.Generic;
using System.Linq;
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.Interfaces.Repositories;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class RegistryRepository : IRegistryRepository
    {
        public List<VatRegistryDefinition> GetAllRegistryDefinitions()
        {
            using (var context = new FkApiDbContext())
            {
                // Column aliases must match VatRegistryDefinition property names for SqlQuery to
                // fill them. Rows are ordered by srTrwale, then rZs, then name.
                return context.Database.SqlQuery<VatRegistryDefinition>(
                    @"select convert(int, id) as Id, rNazwa as Name, convert(int, srTrwale) as RegistryKind, convert(int, rZs) as RegistryType, warunkowy as Conditional from fk.defRej where zablok = 0 order by srTrwale, rZs, rNazwa").ToList();
            }
        }
    }
}
