/*
 * Binds EUExportLimit to table EUExportLimits in schema FK, keyed by Id.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class EUExportLimitMap : EntityTypeConfiguration<EUExportLimit>
    {
        public EUExportLimitMap()
        {
            ToTable("EUExportLimits", "FK");
            HasKey(x => x.Id);
        }
    }
}
