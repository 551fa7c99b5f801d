/*
 * Binds the FinancialYear type from Repositories.Dbos to table FROK, keyed by rokId, with Catalog
 * and CostSchema renamed.
 */
using Sage.PL.FK.Api.DAL.Repositories.Dbos;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class FinancialYearMap : EntityTypeConfiguration<FinancialYear>
    {
        public FinancialYearMap()
        {
            ToTable("FROK", "FK");
            HasKey(x => x.rokId);
            Property(x => x.Catalog).HasColumnName("katalog");
            Property(x => x.CostSchema).HasColumnName("schematKosztow");
        }
    }
}
