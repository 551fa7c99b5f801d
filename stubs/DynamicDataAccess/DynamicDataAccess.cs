// Stand-in for the dynamic data access library (Sage.PL.App.Interfaces / Sage.PL.Common.SQL.DAL.DynamicDataAccess): a field list becomes a SELECT whose rows come back as dictionaries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sage.PL.App.Interfaces.DynamicDataAccess;
using Sage.PL.Common.SQL.DAL.Factories;

namespace Sage.PL.App.Interfaces.DynamicDataAccess
{
    public interface IDynamicPropertyData
    {
        string FieldName { get; }
        Type FieldType { get; }
    }

    public interface IDynamicQueryGenerator
    {
        IQueryable GetQueryable(string className, string schemaName, IDynamicPropertyData[] fields);
    }
}

namespace Sage.PL.Common.SQL.DAL.DynamicDataAccess
{
    public class DynamicPropertyData : IDynamicPropertyData
    {
        public string FieldName { get; set; }
        public Type FieldType { get; set; }
    }

    public abstract class DynamicDataRepository
    {
        private readonly IDynamicQueryGenerator queryGenerator;
        private IDynamicPropertyData[] fields;

        protected DynamicDataRepository(IDynamicQueryGenerator queryGenerator)
        {
            this.queryGenerator = queryGenerator;
        }

        public string DataClassName { get; protected set; }
        public string DataSchemaName { get; protected set; }

        protected void Initialize(string className, string schemaName, IDynamicPropertyData[] fields)
        {
            DataClassName = className;
            DataSchemaName = schemaName;
            this.fields = fields;
        }

        public IQueryable GetDataQueryable()
        {
            return queryGenerator.GetQueryable(DataClassName, DataSchemaName, fields);
        }
    }

    /// <summary>Rows are IDictionary&lt;string, object&gt; (names case-insensitive); the query runs on each enumeration.</summary>
    public class DynamicQueryGenerator : IDynamicQueryGenerator
    {
        public IQueryable GetQueryable(string className, string schemaName, IDynamicPropertyData[] fields)
        {
            if (fields == null || fields.Length == 0) throw new ArgumentException("No fields to select.", nameof(fields));
            string sql = $"SELECT {string.Join(", ", fields.Select(f => $"[{f.FieldName}]"))} FROM [{schemaName}].[{className}]";
            return Rows(sql, fields).AsQueryable();
        }

        private static IEnumerable<IDictionary<string, object>> Rows(string sql, IDynamicPropertyData[] fields)
        {
            using var connection = ConnectionFactory.CreateConnection();
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < fields.Length; i++)
                {
                    row[fields[i].FieldName] = ToFieldType(reader.GetValue(i), fields[i].FieldType);
                }
                yield return row;
            }
        }

        private static object ToFieldType(object value, Type type)
        {
            if (value == null || value is DBNull) return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(Guid)) return Guid.Parse(value.ToString());
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
