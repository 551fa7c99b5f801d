// Stand-in for the accounting program's COM document engine (MXDokFKForte), Windows only: an in-memory engine that keeps posted documents with their records and dimension rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MXDokFKForte
{
    /// <summary>Managed: failures are reported through return values and ErrorDesc; Exception: Open also throws.</summary>
    public enum ErrorModeType { ErrorModeManaged, ErrorModeException }

    public interface BtDatabase
    {
        DateTime CurrentDate { get; set; }
        ErrorModeType ErrorMode { get; set; }
        void Open(string openParam, string user, string password);
        int IsOpen();
        string ErrorDesc { get; }
    }

    public class BtDatabaseClass : BtDatabase
    {
        private int lastDocumentId, lastRecordId;

        public DateTime CurrentDate { get; set; }
        public ErrorModeType ErrorMode { get; set; }
        public string ErrorDesc { get; private set; }
        public string Server { get; private set; }
        public string Database { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public List<PDokumentClass> Documents { get; } = new List<PDokumentClass>();

        public void Open(string openParam, string user, string password)
        {
            string server = null, database = null;
            foreach (var part in (openParam ?? "").Split(';'))
            {
                var kv = part.Split('=', 2);
                if (kv.Length < 2) continue;
                string key = kv[0].Trim().ToUpperInvariant();
                if (key == "SERVER") server = kv[1].Trim();
                else if (key == "DATABASE") database = kv[1].Trim();
            }
            ErrorDesc = string.IsNullOrEmpty(server) ? "Brak nazwy serwera (SERVER=) w parametrach połączenia."
                : string.IsNullOrEmpty(database) ? "Brak nazwy bazy danych (DATABASE=) w parametrach połączenia." : null;
            bool ok = ErrorDesc == null;
            Server = ok ? server : null;
            Database = ok ? database : null;
            User = ok ? user : null;
            Password = ok ? password : null;
            if (!ok && ErrorMode == ErrorModeType.ErrorModeException) throw new InvalidOperationException(ErrorDesc);
        }

        public int IsOpen() => Database != null ? 1 : 0;

        internal int NextDocumentId() => Interlocked.Increment(ref lastDocumentId);

        internal int NextRecordId() => Interlocked.Increment(ref lastRecordId);
    }

    /// <summary>Named values of a header, record or dimension row; an unset name reads as null.</summary>
    public class FieldValues : Dictionary<string, object>
    {
        public FieldValues() : base(StringComparer.OrdinalIgnoreCase) { }

        public new object this[string name]
        {
            get => TryGetValue(name, out var value) ? value : null;
            set => base[name] = value;
        }
    }

    public class ZapisRecord : FieldValues
    {
        public List<FieldValues> Wymiary { get; } = new List<FieldValues>();
    }

    public interface PDokument
    {
        FieldValues Value { get; }
        void set_Value(string name, object value);
        Zapis Zapis { get; }
        void Open(string spec, BtDatabase db);
        void Validate();
        int Insert();
    }

    public class PDokumentClass : PDokument
    {
        private BtDatabaseClass database;

        public PDokumentClass()
        {
            Zapis = new Zapis(this);
        }

        public int YearId { get; private set; }
        public bool Buffer { get; private set; }
        public FieldValues Value { get; } = new FieldValues();
        public Zapis Zapis { get; }
        public List<ZapisRecord> Records { get; } = new List<ZapisRecord>();

        public void set_Value(string name, object value) => Value[name] = value;

        /// <summary>spec: "yearId[;BUFOR]".</summary>
        public void Open(string spec, BtDatabase db)
        {
            database = db as BtDatabaseClass ?? throw new ArgumentException("Nieobsługiwany obiekt bazy danych.", nameof(db));
            var parts = spec.Split(';');
            YearId = int.Parse(parts[0]);
            Buffer = parts.Skip(1).Any(p => p.Trim().Equals("BUFOR", StringComparison.OrdinalIgnoreCase));
        }

        public void Validate()
        {
            var errors = DocErrorsClass.Current;
            errors.Clear();
            decimal wn = Total(1), ma = Total(0);
            if (wn != ma) errors.Add((1, $"Suma zapisów Wn ({wn:0.00}) różni się od sumy zapisów Ma ({ma:0.00})."));
        }

        public int Insert()
        {
            var errors = DocErrorsClass.Current;
            errors.Clear();
            if (database == null || database.IsOpen() != 1)
            {
                errors.Add((1, "Baza danych nie jest otwarta."));
                return 0;
            }
            int id = database.NextDocumentId();
            Value["id"] = id;
            lock (database.Documents) database.Documents.Add(this);
            return id;
        }

        internal int NextRecordId() => database?.NextRecordId() ?? throw new InvalidOperationException("Dokument nie został otwarty.");

        private decimal Total(int strona) => Math.Round(Records
            .Where(r => r["strona"] != null && Convert.ToInt32(r["strona"]) == strona)
            .Sum(r => Convert.ToDecimal(r["kwota"] ?? 0)), 2);
    }

    /// <summary>The document's records; Insert starts a new current record.</summary>
    public class Zapis
    {
        private readonly PDokumentClass document;

        internal Zapis(PDokumentClass document)
        {
            this.document = document;
            Wymiar = new Wymiar(this);
        }

        internal ZapisRecord Current { get; private set; }
        public FieldValues Value => Current ?? throw new InvalidOperationException("Brak bieżącego zapisu.");
        public Wymiar Wymiar { get; }

        public void Insert()
        {
            Current = new ZapisRecord { ["idDlaRozliczen"] = document.NextRecordId() };
            document.Records.Add(Current);
        }
    }

    /// <summary>Dimension rows of the current record; Insert starts a new current row.</summary>
    public class Wymiar
    {
        private readonly Zapis zapis;

        internal Wymiar(Zapis zapis)
        {
            this.zapis = zapis;
        }

        public void Insert() => ((ZapisRecord)zapis.Value).Wymiary.Add(new FieldValues());

        public void set_Value(string name, object value)
        {
            var rows = ((ZapisRecord)zapis.Value).Wymiary;
            if (rows.Count == 0) throw new InvalidOperationException("Brak bieżącego wiersza wymiaru.");
            rows[^1][name] = value;
        }
    }

    public interface DocErrors
    {
        int Count();
        int Type(int i);
        IList<string> Description { get; }
    }

    /// <summary>Reads the errors that the last Validate or Insert on this thread recorded.</summary>
    public class DocErrorsClass : DocErrors
    {
        [ThreadStatic] private static List<(int Type, string Description)> current;

        internal static List<(int Type, string Description)> Current => current ??= new List<(int, string)>();

        public int Count() => Current.Count;

        public int Type(int i) => Current[i].Type;

        public IList<string> Description => Current.Select(e => e.Description).ToList();
    }
}
