/*
 * Binds Currency to table Currencies in schema FK, keyed by Id; AccountancyDbContext registers it.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class CurrencyMap : EntityTypeConfiguration<Currency>
    {
        public CurrencyMap()
        {
            ToTable("Currencies", "FK");
            HasKey(x => x.Id);
        }
    }
}
