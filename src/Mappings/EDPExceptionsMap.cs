/*
 * Binds EDPExceptionDTO to table TABEXC in schema FK and renames every property except Id to its
 * column name.
 */
using Sage.PL.FK.Api.Interfaces.DTO;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class EDPExceptionsMap : EntityTypeConfiguration<EDPExceptionDTO>
    {
        public EDPExceptionsMap()
        {
            ToTable("TABEXC", "FK");
            HasKey(x => x.Id);
            // Without these renames EF would look for columns named after the properties, and
            // loading or saving would fail.
            Property(x => x.YearId).HasColumnName("rokId");
            Property(x => x.DocumentId).HasColumnName("dokId");
            Property(x => x.Category).HasColumnName("kategoria");
            Property(x => x.Amount).HasColumnName("kwota");
            Property(x => x.AutomaticallyCalculatedAmount).HasColumnName("kwotaAuto");
            Property(x => x.DocumentAmount).HasColumnName("kwotaDok");
        }
    }
}
