// Stands in for Android.Database.Sqlite: SQLiteOpenHelper and SQLiteDatabase on a real SQLite file (through SQLitePCLRaw).
using SQLitePCL;

namespace Android.Database.Sqlite
{
    public abstract partial class SQLiteOpenHelper : Java.Lang.Object
    {
        readonly Android.Content.Context? _context;
        readonly string? _name;
        readonly int _version;
        SQLiteDatabase? _database;

        /// <summary>
        /// The cursor factory is ignored. Queries always return a MatrixCursor of strings.
        /// </summary>
        protected SQLiteOpenHelper(Android.Content.Context? context, string? name, SQLiteDatabase.ICursorFactory? factory, int version)
        {
            _context = context;
            _name = name;
            _version = version;
        }

        public abstract void OnCreate(SQLiteDatabase? db);
        public abstract void OnUpgrade(SQLiteDatabase? db, int oldVersion, int newVersion);

        // Opens (or creates) the database and brings it to this helper's version, as Android's getWritableDatabase does.
        public SQLiteDatabase? WritableDatabase
        {
            get
            {
                lock (this)
                {
                    if (_database is { IsOpen: true }) return _database;
                    var db = SQLiteDatabase.Open(_name is null ? ":memory:" : _context!.GetDatabasePath(_name)!.AbsolutePath);
                    var version = db.Version;
                    if (version != _version)
                    {
                        db.ExecSQL("BEGIN EXCLUSIVE");
                        try
                        {
                            // A stored version above this helper's version also goes to OnUpgrade
                            // here, with oldVersion greater than newVersion. Android calls
                            // onDowngrade instead, which throws by default.
                            if (version == 0) OnCreate(db);
                            else OnUpgrade(db, version, _version);
                            db.Version = _version;
                            db.ExecSQL("COMMIT");
                        }
                        catch
                        {
                            db.ExecSQL("ROLLBACK");
                            db.Close();
                            throw;
                        }
                    }
                    return _database = db;
                }
            }
        }
    }

    public partial class SQLiteDatabase : Java.Lang.Object
    {
        public partial interface ICursorFactory { }

        static SQLiteDatabase() => raw.SetProvider(new SQLite3Provider_e_sqlite3());

        readonly sqlite3 _db;
        SQLiteDatabase(sqlite3 db) { _db = db; }

        public static SQLiteDatabase Open(string path)
        {
            Check(raw.sqlite3_open_v2(path, out var db, raw.SQLITE_OPEN_READWRITE | raw.SQLITE_OPEN_CREATE, null), null);
            raw.sqlite3_busy_timeout(db, 2500); // as Android's SQLiteConnection waits for a locked database
            return new SQLiteDatabase(db);
        }

        public bool IsOpen { get; private set; } = true;

        public int Version
        {
            get { using var c = RawQuery("PRAGMA user_version", null)!; c.MoveToFirst(); return int.Parse(c.GetString(0)!); }
            set => ExecSQL($"PRAGMA user_version = {value}");
        }

        public void ExecSQL(string sql) => Check(raw.sqlite3_exec(_db, sql), _db);

        public ICursor? RawQuery(string sql, string[]? selectionArgs)
        {
            Check(raw.sqlite3_prepare_v2(_db, sql, out var stmt), _db);
            using (stmt)
            {
                for (int i = 0; i < (selectionArgs?.Length ?? 0); i++) raw.sqlite3_bind_text(stmt, i + 1, selectionArgs![i]);
                var columns = Enumerable.Range(0, raw.sqlite3_column_count(stmt)).Select(i => raw.sqlite3_column_name(stmt, i).utf8_to_string()).ToArray();
                var cursor = new MatrixCursor(columns);
                int rc;
                while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
                    cursor.AddRow(Enumerable.Range(0, columns.Length).Select(i => raw.sqlite3_column_type(stmt, i) == raw.SQLITE_NULL ? null : (object)raw.sqlite3_column_text(stmt, i).utf8_to_string()).ToArray());
                if (rc != raw.SQLITE_DONE) Check(rc, _db);
                return cursor;
            }
        }

        public void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            raw.sqlite3_close_v2(_db);
        }

        static void Check(int rc, sqlite3? db)
        {
            if (rc != raw.SQLITE_OK) throw new SQLiteException(db is null ? $"sqlite error {rc}" : raw.sqlite3_errmsg(db).utf8_to_string());
        }
    }

    public partial class SQLiteException : Java.Lang.Exception
    {
        public SQLiteException(string? message) : base(message) { }
    }
}
