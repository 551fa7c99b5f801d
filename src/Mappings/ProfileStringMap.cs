/*
 * Binds ProfileString to ProfileStrings with a composite key, so EF treats each FileName, Section
 * and Key triple as one row.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Sage.PL.FK.Api.DAL.Mappings
{
    public class ProfileStringMap : EntityTypeConfiguration<ProfileString>
    {
        public ProfileStringMap()
        {
            ToTable("ProfileStrings", "FK");
            HasKey(x => new { x.FileName, x.Section, x.Key });
        }
    }
}
