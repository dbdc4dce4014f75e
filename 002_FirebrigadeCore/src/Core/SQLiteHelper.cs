using Android.Content;
using Android.Graphics;
using SQLite;
using AndroidSqlite = Android.Database.Sqlite;
namespace Firebrigade.Core
{
    /// <summary>
    /// The base class decides when OnCreate and OnUpgrade run, based on DATABASE_NAME and
    /// DATABASE_VERSION.
    /// </summary>
    public class SQLiteHelper : AndroidSqlite.SQLiteOpenHelper
    {
        const string DATABASE_NAME = "firebrigade_dbx.db";
        /// <summary>
        /// Android compares this to the version stored in the file, and raising it makes the next
        /// WritableDatabase access call OnUpgrade with the old and new numbers.
        /// </summary>
        const int DATABASE_VERSION = 19;
        public const string TABLE_LOGS = "logs";
        public const string TABLE_PHONE_NUMBERS = "phone_numbers";
        public const string TABLE_ALARMS = "alarms";
        public const string TABLE_ALARM_FILES = "alarm_files";
        public const string TABLE_INCIDENT_CATEGORIES = "incident_categories";
        public const string TABLE_FS_PROFILES = "fs_profiles";        
        public const string TABLE_EVENTS = "events";
        public const string TABLE_FS_MEMBERS = "fs_members";

        /// <summary>
        /// Every CREATE uses IF NOT EXISTS so OnUpgrade can re-run them on an existing database
        /// without touching tables already there. Columns that the Update methods add later are
        /// also listed here, so fresh installs get them directly.
        /// </summary>
        const string CMD_CT_PHONE_NUMBERS = "CREATE TABLE IF NOT EXISTS phone_numbers (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT UNIQUE NOT NULL, phone TEXT UNIQUE NOT NULL, filter_start TEXT, filter_contains TEXT, activateAlertForIncomingCall INTEGER DEFAULT 0);";
        const string CMD_CT_ALARMS = "CREATE TABLE IF NOT EXISTS alarms (id INTEGER PRIMARY KEY AUTOINCREMENT, date TEXT NOT NULL, contact TEXT NOT NULL, message TEXT NOT NULL, note TEXT, color INTEGER NULL, category_name TEXT, category_key TEXT, reaction INTEGER DEFAULT 0, reactionDate TEXT NULL, reachedStationDate TEXT NULL );";
        const string CMD_CT_ALARM_FILES = "CREATE TABLE IF NOT EXISTS alarm_files (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT UNIQUE NOT NULL, file_path TEXT UNIQUE NOT NULL);";
        /// <summary>
        /// This is static readonly rather than const because the default colour is built at runtime
        /// from Color.Red cast to int.
        /// </summary>
        static readonly string CMD_CT_INCIDENT_CATEGORIES = "CREATE TABLE IF NOT EXISTS incident_categories (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT UNIQUE NOT NULL, filter_key TEXT UNIQUE NOT NULL, color INTEGER NOT NULL DEFAULT " + ((int)Color.Red) + ", category_id INTEGER NULL );";
        const string CMD_CT_LOGS =
     "CREATE TABLE IF NOT EXISTS logs (" +
     "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
     "level TEXT NOT NULL, " +
     "message TEXT, " +
     "data TEXT, " +
     "member TEXT, " +
     "file TEXT, " +
     "line INTEGER, " +
     "created_at TEXT NOT NULL, " +
     "dispatched INTEGER DEFAULT 0);";

        /// <summary>
        /// The composite index has dispatched first, then created_at. It names the logs table, so
        /// OnCreate executes it after CMD_CT_LOGS.
        /// </summary>
        const string CMD_CREATE_LOG_DISPATCH_INDEX =
            "CREATE INDEX IF NOT EXISTS idx_logs_dispatch_created_at ON logs (dispatched, created_at);";

        readonly Context _context;

        /// <summary>
        /// Built from the package name to point at the app's databases directory under
        /// DATABASE_NAME. It throws NullReferenceException if the helper was constructed with a
        /// null context.
        /// </summary>
        string DbPath => $"/data/data/{_context.PackageName}/databases/{DATABASE_NAME}";
        /// <summary>
        /// Opens a new synchronous connection on every call. Nothing here keeps or disposes it, so
        /// that is left to the caller.
        /// </summary>
        public SQLiteConnection GetDB()
        {
            return new SQLiteConnection(DbPath);
        }
        /// <summary>
        /// The Create flag makes this open an empty file if InitializeDatabase has not yet run, and
        /// that file has no tables.
        /// </summary>
        public SQLiteAsyncConnection GetAsyncDB()
        {
            // Without FullMutex sqlite-net locks the shared connection for each call, so an insert reads back its own row id.
            return new SQLiteAsyncConnection(DbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
        }
        /// <summary>
        /// Reading WritableDatabase makes the helper open the file and run OnCreate or OnUpgrade as
        /// needed. The handle is closed right away because later access goes through sqlite-net
        /// connections.
        /// </summary>
        public void InitializeDatabase()
        {
            var db = Helpers.Guard.GetRequiredValueOfType<AndroidSqlite.SQLiteDatabase>(WritableDatabase);
            db.Close();
        }

        public SQLiteHelper(Context? context) : base(context, DATABASE_NAME, null, DATABASE_VERSION)
        {
            // The null-forgiving operator only silences the warning, so a null context surfaces
            // later when DbPath reads PackageName.
            this._context = context!;
        }



        /// <summary>
        /// Runs on a fresh database and also from OnUpgrade, which relies on every statement here
        /// being safe to repeat.
        /// </summary>
        public override void OnCreate(AndroidSqlite.SQLiteDatabase? dtbs)
        {
            dtbs = Helpers.Guard.GetRequiredValueOfType<AndroidSqlite.SQLiteDatabase>(dtbs);
            dtbs.ExecSQL(CMD_CT_PHONE_NUMBERS);
            dtbs.ExecSQL(CMD_CT_ALARMS);
            dtbs.ExecSQL(CMD_CT_ALARM_FILES);
            dtbs.ExecSQL(CMD_CT_INCIDENT_CATEGORIES);
            dtbs.ExecSQL(CMD_CT_LOGS);
            dtbs.ExecSQL(CMD_CREATE_LOG_DISPATCH_INDEX);
        }

        public override void OnUpgrade(AndroidSqlite.SQLiteDatabase? dtbs, int oldVersion, int newVersion)
        {
            dtbs = Helpers.Guard.GetRequiredValueOfType<AndroidSqlite.SQLiteDatabase>(dtbs);
            Android.Util.Log.Info("DB Migration", $"Migrating DB from version {oldVersion} to {newVersion}");
            // Creates any table missing from the old schema first. A table created here already
            // has every current column, so the checks below find nothing to add to it.
            OnCreate(dtbs);
            if (oldVersion < newVersion) // Ensure migration logic runs only when needed
            {
                // Each step inspects the live schema before changing it, so one pass brings a
                // database from any older version up to date, and a step whose change is already
                // present does nothing.
                UpdateIncidentCategoriesAddCategoriId(dtbs);
                UpdateAlarmsAddCategoryColumns(dtbs);
                UpdateAlarmsAddReactionColumn(dtbs);
                UpdateAlarmsReactionDateColumns(dtbs);
                UpdatePhoneNumbersAddActivateAlertColumn(dtbs);
            }
        }

        void UpdateIncidentCategoriesAddCategoriId(AndroidSqlite.SQLiteDatabase dtbs)
        {
            var cursor = Helpers.Guard.GetRequiredValueOfType<Android.Database.ICursor>(
                dtbs.RawQuery("PRAGMA table_info(incident_categories)", null));
            bool isCategoryIdExists = false;
            while (cursor.MoveToNext())
            {
                if (cursor.GetString(cursor.GetColumnIndex("name")) == "category_id")
                {
                    isCategoryIdExists = true;
                    break;
                }
            }
            cursor.Close();

            // The column is added by rebuilding the table: rows are copied aside, the table is
            // dropped, recreated from CMD_CT_INCIDENT_CATEGORIES and refilled. Ids are copied
            // explicitly, so rows keep their keys. The backup CREATE has no IF NOT EXISTS, so a
            // leftover incident_categories_backup table makes it throw.
            if (!isCategoryIdExists)
            {
                // Migration Steps:
                var backupTable = "incident_categories_backup";

                // 1. Create a temporary table to store current data
                dtbs.ExecSQL($"CREATE TABLE {backupTable} AS SELECT * FROM incident_categories");

                // 2. Drop the original table
                dtbs.ExecSQL("DROP TABLE incident_categories");

                // 3. Recreate the table with the new column
                dtbs.ExecSQL(CMD_CT_INCIDENT_CATEGORIES);

                // 4. Restore data from the backup table, ensuring category_id gets default NULL
                dtbs.ExecSQL($@"
                INSERT INTO incident_categories (id, name, filter_key, color)
                SELECT id, name, filter_key, color FROM {backupTable}");

                // 5. Drop the backup table
                dtbs.ExecSQL($"DROP TABLE {backupTable}");
            }
        }

        /// <summary>
        /// Adds category_name and category_key columns to the alarms table if they don't already exist.
        /// Safe to call on every migration – uses PRAGMA table_info to check before altering.
        /// </summary>
        void UpdateAlarmsAddCategoryColumns(AndroidSqlite.SQLiteDatabase dtbs)
        {
            // The loop scans every row without breaking early because two columns are checked in
            // one pass.
            var cursor = Helpers.Guard.GetRequiredValueOfType<Android.Database.ICursor>(
                dtbs.RawQuery("PRAGMA table_info(alarms)", null));

            bool hasCategoryName = false;
            bool hasCategoryKey = false;

            while (cursor.MoveToNext())
            {
                var colName = cursor.GetString(cursor.GetColumnIndex("name"));
                if (colName == "category_name") hasCategoryName = true;
                if (colName == "category_key") hasCategoryKey = true;
            }
            cursor.Close();

            // ADD COLUMN without a default leaves existing alarms with NULL in the new category
            // columns.
            if (!hasCategoryName)
            {
                dtbs.ExecSQL("ALTER TABLE alarms ADD COLUMN category_name TEXT;");
            }

            if (!hasCategoryKey)
            {
                dtbs.ExecSQL("ALTER TABLE alarms ADD COLUMN category_key TEXT;");
            }
        }

        void UpdateAlarmsAddReactionColumn(AndroidSqlite.SQLiteDatabase dtbs)
        {
            var cursor = Helpers.Guard.GetRequiredValueOfType<Android.Database.ICursor>(
                dtbs.RawQuery("PRAGMA table_info(alarms)", null));

            bool hasReaction = false;

            while (cursor.MoveToNext())
            {
                var colName = cursor.GetString(cursor.GetColumnIndex("name"));
                if (colName == "reaction") hasReaction = true;
            }
            cursor.Close();

            // With DEFAULT 0, SQLite reports 0 for rows that existed before the column was added,
            // matching the default in CMD_CT_ALARMS.
            if (!hasReaction)
            {
                dtbs.ExecSQL("ALTER TABLE alarms ADD COLUMN reaction INTEGER DEFAULT 0;");
            }
        }

        void UpdateAlarmsReactionDateColumns(AndroidSqlite.SQLiteDatabase dtbs)
        {
            var cursor = Helpers.Guard.GetRequiredValueOfType<Android.Database.ICursor>(
                dtbs.RawQuery("PRAGMA table_info(alarms)", null));

            bool hasReactionDate = false, hasReachedStationDate = false;

            while (cursor.MoveToNext())
            {
                var colName = cursor.GetString(cursor.GetColumnIndex("name"));
                if (colName == "reactionDate") hasReactionDate = true;
                if (colName == "reachedStationDate") hasReachedStationDate = true;
            }
            cursor.Close();

            // Both date columns are nullable text, and existing alarms get NULL. Each column is
            // checked and added on its own, so a schema holding only one of them gets just the
            // other.
            if (!hasReactionDate)
            {
                dtbs.ExecSQL("ALTER TABLE alarms ADD COLUMN reactionDate TEXT NULL;");
            }

            if (!hasReachedStationDate)
            {
                dtbs.ExecSQL("ALTER TABLE alarms ADD COLUMN reachedStationDate TEXT NULL;");
            }
        }

        void UpdatePhoneNumbersAddActivateAlertColumn(AndroidSqlite.SQLiteDatabase dtbs)
        {
            var cursor = Helpers.Guard.GetRequiredValueOfType<Android.Database.ICursor>(
                dtbs.RawQuery("PRAGMA table_info(phone_numbers)", null));

            bool hasActivateAlert = false;

            while (cursor.MoveToNext())
            {
                var colName = cursor.GetString(cursor.GetColumnIndex("name"));
                if (colName == "activateAlertForIncomingCall") hasActivateAlert = true;
            }
            cursor.Close();

            // Existing phone numbers get 0 here, the same default that new rows get from
            // CMD_CT_PHONE_NUMBERS.
            if (!hasActivateAlert)
            {
                dtbs.ExecSQL("ALTER TABLE phone_numbers ADD COLUMN activateAlertForIncomingCall INTEGER DEFAULT 0;");
            }
        }
        
        
    }


}
