// Stand-in for the program's database manager contracts (Sage.PL.Database.Interfaces): the current database and its closing event.
using System;
using System.ComponentModel;

namespace Sage.PL.Database.Interfaces
{
    public interface IDatabaseManager
    {
        event EventHandler<CancelDatabaseEventArgs> DatabaseClosing;
        DatabaseInfo CurrentDatabase { get; }
    }

    public class CancelDatabaseEventArgs : CancelEventArgs
    {
    }

    public class DatabaseInfo
    {
        /// <summary>The SQL Server instance that holds the database.</summary>
        public string Location { get; set; }
        public string DatabaseName { get; set; }
    }
}
