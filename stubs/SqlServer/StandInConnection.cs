// Stand-in for SQL Server: the ADO.NET provider (factory, connection, transaction, command) over one SQLite file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public const string InvariantName = "SqlServerStandIn";
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection() => new StandInConnection();
        public override DbCommand CreateCommand() => new StandInCommand();
        public override DbParameter CreateParameter() => new SqliteParameter();
    }

    public sealed class StandInConnection : DbConnection
    {
        private ConnectionState state;

        public static string DatabasePath => Environment.GetEnvironmentVariable("FKAPI_DATABASE") is { Length: > 0 } p ? p : "fkapi.db";

        internal SqliteConnection Inner { get; private set; }
        internal StandInTransaction Current { get; set; }

        public override string ConnectionString { get; set; } = new SqliteConnectionStringBuilder { DataSource = DatabasePath, Pooling = false }.ToString();
        public override string Database => Path.GetFileNameWithoutExtension(DatabasePath);
        public override string DataSource => DatabasePath;
        /// <summary>
        /// Fixed here, whereas SqlConnection reports the version of the server it is connected to.
        /// </summary>
        public override string ServerVersion => "11.00.0000";
        public override ConnectionState State => state;
        protected override DbProviderFactory DbProviderFactory => StandInFactory.Instance;

        /// <summary>
        /// Calling Open on an open connection does nothing in this stub, unlike SqlConnection,
        /// which throws InvalidOperationException.
        /// </summary>
        public override void Open()
        {
            if (state == ConnectionState.Open)
                return;
            Inner = new SqliteConnection(ConnectionString);
            Inner.Open();
            SqlFunctions.Register(Inner);
            SetState(ConnectionState.Open);
        }

        public override void Close()
        {
            if (state == ConnectionState.Closed)
                return;
            Current = null;
            Inner.Dispose();
            Inner = null;
            SetState(ConnectionState.Closed);
        }

        private void SetState(ConnectionState s)
        {
            var old = state;
            state = s;
            OnStateChange(new StateChangeEventArgs(old, s));
        }

        /// <summary>
        /// Always throws here, whereas SqlConnection switches to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        /// <summary>
        /// Ignores the ambient transaction, whereas SqlConnection enlists in it.
        /// </summary>
        public override void EnlistTransaction(System.Transactions.Transaction transaction)
        {
        }

        /// <summary>
        /// The requested isolation level is ignored and the transaction reports Serializable,
        /// whereas SqlConnection applies the requested level.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            Current = new StandInTransaction(this, Inner.BeginTransaction());

        protected override DbCommand CreateDbCommand() => new StandInCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection connection;

        internal StandInTransaction(StandInConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; private set; }
        public override IsolationLevel IsolationLevel => IsolationLevel.Serializable;
        protected override DbConnection DbConnection => Inner == null ? null : connection;

        public override void Commit() => End(true);
        public override void Rollback() => End(false);

        private void End(bool commit)
        {
            if (commit)
                Inner.Commit();
            else
                Inner.Rollback();
            Inner.Dispose();
            Inner = null;
            if (connection.Current == this)
                connection.Current = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner != null)
                End(false);
            base.Dispose(disposing);
        }
    }

    public sealed class StandInCommand : DbCommand
    {
        private readonly ParameterList parameters = new ParameterList();

        public override string CommandText { get; set; }
        /// <summary>
        /// Stored but never applied to the run, whereas SqlCommand stops a command that runs longer
        /// than this many seconds.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Does nothing here, whereas SqlCommand tries to stop the running command.
        /// </summary>
        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new SqliteParameter();

        private Batch Run()
        {
            var c = (StandInConnection)Connection;
            var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (DbParameter p in parameters)
                vars[p.ParameterName.TrimStart('@')] = ToDb(p.Value);
            var batch = new Batch(c.Inner, c.Current?.Inner);
            batch.Run(TSql.Tokens(CommandText), vars);
            return batch;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var b = Run();
            return new StandInReader(b.First, b.Changed);
        }

        /// <summary>
        /// Counts only INSERT, UPDATE and DELETE rows, so a batch without them gives 0 here, where
        /// SqlCommand returns -1.
        /// </summary>
        public override int ExecuteNonQuery() => Run().Changed;

        public override object ExecuteScalar()
        {
            using var r = ExecuteReader();
            return r.Read() ? r.GetValue(0) : null;
        }

        /// <summary>
        /// SQLite form of a parameter value. A yyyyMMdd string is a date sent as text (SQL Server
        /// converts it when compared with a date column), so it gets the one date form too.
        /// </summary>
        internal static object ToDb(object v) => v switch
        {
            null or DBNull => DBNull.Value,
            DateTime d => SqlFunctions.Text(d),
            Guid g => g.ToString("D"),
            bool b => b ? 1L : 0L,
            Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture),
            decimal m => (double)m,
            string s when s.Length == 8 && s.All(char.IsDigit) && SqlFunctions.TryParse(s, out var d) => SqlFunctions.Text(d),
            _ => v,
        };
    }

    internal sealed class ParameterList : DbParameterCollection
    {
        private readonly List<DbParameter> list = new List<DbParameter>();

        public override int Count => list.Count;
        public override object SyncRoot => list;
        public override int Add(object value)
        {
            list.Add((DbParameter)value);
            return list.Count - 1;
        }
        public override void AddRange(Array values)
        {
            foreach (var v in values)
                Add(v);
        }
        public override void Clear() => list.Clear();
        public override bool Contains(object value) => list.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)list).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => list.GetEnumerator();
        protected override DbParameter GetParameter(int index) => list[index];
        protected override DbParameter GetParameter(string parameterName) => list[IndexOf(parameterName)];
        public override int IndexOf(object value) => list.IndexOf((DbParameter)value);
        public override int IndexOf(string parameterName) =>
            list.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@'), parameterName.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => list.Insert(index, (DbParameter)value);
        public override void Remove(object value) => list.Remove((DbParameter)value);
        public override void RemoveAt(int index) => list.RemoveAt(index);
        public override void RemoveAt(string parameterName) => list.RemoveAt(IndexOf(parameterName));
        protected override void SetParameter(int index, DbParameter value) => list[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => list[IndexOf(parameterName)] = value;
    }
}
