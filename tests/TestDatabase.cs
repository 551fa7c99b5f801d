using SqlServerStandIn;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.PL.FK.Api.DAL.Tests
{
    /// <summary>
    /// Every test starts from a new stand-in database made from src/Sql/Schema.sql, with its own rows.
    /// </summary>
    internal static class TestDatabase
    {
        static TestDatabase()
        {
            Environment.SetEnvironmentVariable("FKAPI_DATABASE", Path.Combine(Path.GetTempPath(), $"fkapi-tests-{Environment.ProcessId}.db"));
        }

        public static void Reset(params string[] statements)
        {
            ScriptLoader.Reset(Path.Combine(AppContext.BaseDirectory, "Sql", "Schema.sql"));
            foreach (string statement in statements)
            {
                ScriptLoader.Run(statement);
            }
        }
    }
}
