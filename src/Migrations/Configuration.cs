/*
 * Configures Entity Framework code-first migrations for the accountancy context, with an empty
 * seed step.
 */
namespace Sage.PL.FK.Api.DAL.Migrations
{
    using Sage.PL.FK.Api.Dal;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    public sealed class Configuration : DbMigrationsConfiguration<Sage.PL.FK.Api.Dal.AccountancyDbContext>
    {
        public Configuration()
        {
            // Model changes then reach the database only through explicitly added migration
            // classes, not inferred schema updates.
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(Sage.PL.FK.Api.Dal.AccountancyDbContext context)
        {

        }
    }
}
