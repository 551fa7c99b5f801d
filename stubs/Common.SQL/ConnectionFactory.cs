// Stand-in for Sage.PL.Common.SQL (ConnectionFactory): connections to the SQL Server stand-in.
using System.Data.Common;
using SqlServerStandIn;

namespace Sage.PL.Common.SQL.DAL.Factories
{
    public static class ConnectionFactory
    {
        public static DbConnection CreateConnection() => new StandInConnection();
    }
}
