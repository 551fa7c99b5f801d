/*
 * Entity Framework 6 context for billing plan data, exposing eleven DbSets whose table mappings
 * come from configuration classes registered in ConfigureMaping. Like FkApiDbContext it turns off
 * database initialization, but its constructor also calls the base class's
 * SetExecuteCommandTimeout.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.DAL.Mappings;
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using Sage.PL.Common.SQL.DAL;
using System.Data.Entity;

namespace Sage.PL.FK.Api.DAL
{
    public class RmkDbContext : BaseDbContext
    {
        /// <summary>
        /// Runs once, before the type is first used. The null initializer means EF never creates,
        /// checks or migrates the schema for this context.
        /// </summary>
        static RmkDbContext()
        {
            System.Data.Entity.Database.SetInitializer(new NullDatabaseInitializer<RmkDbContext>());
        }

        public DbSet<RMK_BillingPlanAccount> BillingPlanAccountDbos { get; set; }
        public DbSet<BillingPlanCreationDocDbo> BillingPlanCreationDocDbos { get; set; }
        public DbSet<BillingPlanCreationDocWithAccountDbo> BillingPlanCreationDocWithAccountDbos { get; set; }
        public DbSet<BillingPlanPreviewDocDbo> BillingPlanPreviewDocDbos { get; set; }
        public DbSet<RMK_BillingPlanPreviewInstallmentDbo> BillingPlanPreviewInstallmentDbos { get; set; }
        public DbSet<BillingPlanInstallmentPeriodItemDbo> BillingPlanInstallmentPeriodItemDbos { get; set; }
        public DbSet<RMK_BillingPlanInstallmentPeriodItemWithoutCreationDocumentDbo> BillingPlanInstallmentPeriodItemWithoutCreationDocumentDbos { get; set; }
        public DbSet<RMK_BillingPlanInstallmentAdditionalAccountDbo> BillingPlanInstallmentAdditionalAccountDbos { get; set; }
        public DbSet<RMK_BillingPlanPreviewInstallmentWithoutCreationDocDbo> BillingPlanPreviewInstallmentWithoutCreationDocDbos { get; set; }
        public DbSet<BillingPlanPreviewWithoutCreationDocDbo> BillingPlanPreviewsWithoutCreationDocDbos { get; set; }
        public DbSet<BillingPlanCreationShowAllAccountsDbo> BillingPlanCreationShowAllAccountsDbos { get; set; }

        public RmkDbContext()
            : base(null, null)
        {
            // Called on every construction, so each new context has this applied before any query
            // can run; FkApiDbContext makes no such call.
            this.SetExecuteCommandTimeout();
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // konfiguracja mapowania

            this.ConfigureMaping(modelBuilder);
        }

        /// <summary>
        /// EF6 builds the model from these configurations once per context type and caches it.
        /// Giving a newly added DbSet a configured mapping means registering its map here as well.
        /// </summary>
        private void ConfigureMaping(DbModelBuilder modelBuilder)
        {
            modelBuilder.Configurations.Add(new RMK_BillingPlanAccountMap());
            modelBuilder.Configurations.Add(new BillingPlanCreationDocMap());
            modelBuilder.Configurations.Add(new BillingPlanCreationDocWithAccountMap());
            modelBuilder.Configurations.Add(new BillingPlanPreviewDocMap());
            modelBuilder.Configurations.Add(new RMK_BillingPlanPreviewInstallmentMap());
            modelBuilder.Configurations.Add(new BillingPlanInstallmentPeriodItemMap());
            modelBuilder.Configurations.Add(new RMK_BillingPlanInstallmentPeriodItemWithoutCreationDocumentMap());
            modelBuilder.Configurations.Add(new RMK_BillingPlanInstallmentAdditionalAccountDbosMap());
            modelBuilder.Configurations.Add(new RMK_BillingPlanPreviewInstallmentWithoutCreationDocMap());
            modelBuilder.Configurations.Add(new RMK_BillingPlanPreviewWithoutCreationDocMap());
            modelBuilder.Configurations.Add(new BillingPlanShowAllAccountsMap());
        }
    }
}
