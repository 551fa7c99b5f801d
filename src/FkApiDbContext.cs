/*
 * Entity Framework 6 context exposing financial years, EU export limits and EDP exception records,
 * with their table mappings supplied by configuration classes rather than by convention. The
 * repositories in this code also create it briefly just to run raw SQL through its Database
 * property.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.DAL.Mappings;
using Sage.PL.FK.Api.DAL.Repositories.Dbos;
using Sage.PL.FK.Api.Interfaces.DTO;
using Sage.PL.Common.SQL.DAL;
using System.Data.Entity;

namespace Sage.PL.FK.Api.DAL
{
    public class FkApiDbContext : BaseDbContext
    {
        /// <summary>
        /// Runs once, before the type is first used. The null initializer stops EF from creating,
        /// checking or migrating the database, so the schema must already exist.
        /// </summary>
        static FkApiDbContext()
        {
            System.Data.Entity.Database.SetInitializer(new NullDatabaseInitializer<FkApiDbContext>());
        }

        public FkApiDbContext()
            : base(null, null)
        {
        }

        public DbSet<FinancialYear> FinancialYears { get; set; }
        public DbSet<EUExportLimit> EUExportLimits { get; set; }

        #region EdpExceptions
        public DbSet<EDPExceptionDTO> EDPExceptions { get; set; }
        #endregion

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // konfiguracja mapowania

            this.ConfigureMapping(modelBuilder);
        }

        /// <summary>
        /// EF6 builds the model from these configurations once per context type and caches it, so
        /// edits here take effect only in a new process.
        /// </summary>
        private void ConfigureMapping(DbModelBuilder modelBuilder)
        {
            modelBuilder.Configurations.Add(new FinancialYearMap());
            modelBuilder.Configurations.Add(new EUExportLimitMap());

            modelBuilder.Configurations.Add(new EDPExceptionsMap());
        }
    }
}
