// Stand-in for SQL Server: runs T-SQL scripts (batches split on GO lines) on the stand-in database.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    public static class ScriptLoader
    {
        public static void RunFile(string path)
        {
            using var connection = new StandInConnection();
            connection.Open();
            var batch = new StringBuilder();
            foreach (var line in File.ReadAllLines(path))
            {
                // Only a bare GO line ends a batch here; the "GO n" repeat form that sqlcmd
                // accepts is not recognised and stays in the batch text.
                if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
                {
                    Execute(connection, batch.ToString());
                    batch.Clear();
                }
                else
                    batch.AppendLine(line);
            }
            Execute(connection, batch.ToString());
        }

        public static void Run(string tsql)
        {
            using var connection = new StandInConnection();
            connection.Open();
            Execute(connection, tsql);
        }

        public static object Scalar(string tsql)
        {
            using var connection = new StandInConnection();
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = tsql;
            return command.ExecuteScalar();
        }

        /// <summary>Deletes the database file named by FKAPI_DATABASE, then runs the schema script.</summary>
        public static void Reset(string schemaPath)
        {
            if (File.Exists(StandInConnection.DatabasePath))
                File.Delete(StandInConnection.DatabasePath);
            RunFile(schemaPath);
        }

        private static void Execute(StandInConnection connection, string tsql)
        {
            if (string.IsNullOrWhiteSpace(tsql))
                return;
            using var command = connection.CreateCommand();
            command.CommandText = tsql;
            command.ExecuteNonQuery();
        }
    }
}
