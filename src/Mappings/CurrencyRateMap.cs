/*
 * Binds CurrencyRate to table ExchangeRates in schema FK, keyed by Id; AccountancyDbContext
 * registers it.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class CurrencyRateMap : EntityTypeConfiguration<CurrencyRate>
    {
        public CurrencyRateMap()
        {
            ToTable("ExchangeRates", "FK");
            HasKey(x => x.Id);
        }
    }
}
