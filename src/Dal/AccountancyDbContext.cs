/*
 * Entity Framework context for currencies, exchange rates and profile strings. The three maps
 * added in OnModelCreating give each entity its FK-schema table and key, and a null initializer
 * means the tables must already exist.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.DAL.Mappings;
using Sage.PL.Common.SQL.DAL;
using System.Data.Entity;

namespace Sage.PL.FK.Api.Dal
{
    public class AccountancyDbContext : BaseDbContext
    {
        static AccountancyDbContext()
        {
            // A static constructor runs once, before the type is first used, so no context
            // instance ever tries to create or check the schema.
            System.Data.Entity.Database.SetInitializer(new NullDatabaseInitializer<AccountancyDbContext>());
        }

        public AccountancyDbContext()
            : base(null, null)
        {
        }

        public DbSet<Currency> Currencies { get; set; }
        public DbSet<CurrencyRate> CurrencyRates { get; set; }
        public DbSet<ProfileString> ProfileStrings { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Configurations.Add(new CurrencyMap());
            modelBuilder.Configurations.Add(new CurrencyRateMap());
            modelBuilder.Configurations.Add(new ProfileStringMap());
        }
    }
}
