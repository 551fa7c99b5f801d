/*
 * Reads countries from the FK.AMXTFK table, taking the rows whose flag is 202 and converting their
 * id to int for Country.Id. Each call opens a short-lived FkApiDbContext only to run the query.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.Interfaces.Repositories.Contractors;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class CountryRepository : ICountryRepository
    {
        static readonly List<Country> Countries = new List<Country>() {
            new Country(){Id=1, Shortcut="PL", Name="Polska"}
        };

        public List<Country> GetAll()
        {
            using (var context = new FkApiDbContext())
            {
                return context.Database.SqlQuery<Country>(@"SELECT convert(int, [id]) as Id,[kod] as Shortcut,[nazwa] as Name FROM [FK].[AMXTFK] where flag = 202")
                                       .ToList();
            }
        }

        public Country GetByName(string name)
        {
            using (var context = new FkApiDbContext())
            {
                // The name is used as a LIKE pattern, so callers may pass wildcards. First throws
                // InvalidOperationException when nothing matches, and a null name becomes SQL
                // NULL, which LIKE never matches.
                return context.Database.SqlQuery<Country>(@"SELECT convert(int, [id]) as Id,[kod] as Shortcut,[nazwa] as Name FROM [FK].[AMXTFK] where flag = 202 and nazwa like @name",
                                                          new SqlParameter("name", (object)name ?? System.DBNull.Value))
                                       .First();
            }
        }
    }
}
