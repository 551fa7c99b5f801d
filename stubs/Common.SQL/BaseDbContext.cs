// Stand-in for Sage.PL.Common.SQL (BaseDbContext): every context works on the SQL Server stand-in.
using System.Data.Entity;
using Sage.PL.Common.SQL.DAL.Factories;
using SqlServerStandIn;

namespace Sage.PL.Common.SQL.DAL
{
    [DbConfigurationType(typeof(StandInDbConfiguration))]
    public class BaseDbContext : DbContext
    {
        /// <summary>The arguments are ignored: the connection goes to the stand-in database, and stays open while the context lives.</summary>
        protected BaseDbContext(string server, string database)
            : base(ConnectionFactory.CreateConnection(), true)
        {
            Database.Connection.Open();
        }

        public void SetExecuteCommandTimeout()
        {
            Database.CommandTimeout = 600;
        }
    }
}
