/*
 * Keeps the point-of-sale data in one SQLite file through a single shared connection: devices
 * (Device), queues bound to a device (Pos), print tasks and commands (Checks) and name/value
 * settings (Settings). GetInstance creates the one instance. CreateDB builds the four tables in a
 * new file, and Migrate brings an older file up to the same layout and adds missing settings. Most
 * methods open the connection on demand through Connect, which throws when the file is missing. A
 * task enters Checks through InsertCheck or InsertCommand, is handed out and marked by GetTask or
 * GetCommand, and is later flagged by SetFiscal and given a response by AddResponseData, all keyed
 * by the task id.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Windows;
using WinPos.Helpers;
using WinPos.Model;
using WinPos.Model.Entities;
using WinPos.Model.Enum;

namespace WinPos.DAL
{
    /// <summary>
    /// Holds one SQLiteConnection for the life of the instance. No lock is taken around its use, so
    /// every caller shares the same connection object.
    /// </summary>
    public class DataBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Raised only by GetActiveQueues, with IsFatal set to false, when a stored queue cannot be
        /// rebuilt; the failing row is skipped and loading goes on.
        /// </summary>
        public event EventHandler<ErrorArgs> RaiseDBError;
        /// <summary>
        /// Set once by GetInstance and never replaced, so the path of the first call fixes the
        /// database file for the whole process.
        /// </summary>
        private static DataBase instance;
        /// <summary>
        /// Lock object used only while the singleton is being created, not around database calls.
        /// </summary>
        private static readonly object Locked = new object();

        /// <summary>
        /// Used by Connect to check that the file exists, by the connection string, and by CreateDB
        /// to create the file and to delete it again when creation fails.
        /// </summary>
        private readonly string dataBaseFileName;

        /// <summary>
        /// Seeded into Settings only by CreateDB. Migrate adds further settings that are not in
        /// this list (serverRequestTimeout, isCountCheckToCloseShift, countCheckToCloseShift,
        /// splitPositionWhenAmountIsDifferent), so a new file gets them only once Migrate has run.
        /// </summary>
        private Dictionary<string, string> defaultParams = new Dictionary<string, string>
        {
            { "useRpcServer", "false" },
            { "rpcPort", "3333" },
            { "rpcIpAddress", "127.0.0.1" },
            { "isMinimized", "false" },
            { "isElectronicSessionDocuments", "false" },
            { "raiseErrorOnInvalidMarking", "true" }
        };

        /// <summary>
        /// Created in the constructor but opened only by Connect or CreateDB; Disconnect closes it,
        /// and the next Connect can reopen it.
        /// </summary>
        private SQLiteConnection dbConnection;

        /// <summary>
        /// Private, so instances come only from GetInstance. Builds the connection string from the
        /// path without touching the file; the file may not exist yet when CreateDB is still to
        /// run.
        /// </summary>
        private DataBase(string fileName)
        {
            dataBaseFileName = fileName;
            dbConnection = new SQLiteConnection("Data Source=" + dataBaseFileName + ";Version=3;");
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from creating two instances. Any
        /// fileName passed after the first call is ignored.
        /// </summary>
        public static DataBase GetInstance(string fileName)
        {
            if (instance == null)
                lock (Locked)
                {
                    if (instance == null)
                        instance = new DataBase(fileName);
                }

            return instance;
        }

        public void Connect()
        {
            // Checks for the file first, so a missing database is reported as NotFound instead of
            // SQLite silently creating an empty file when it opens.
            if (!File.Exists(dataBaseFileName)) throw new SQLiteException(SQLiteErrorCode.NotFound, "File not exist");
            // Makes Connect safe to call repeatedly; every method that needs the connection calls
            // it whenever the state is not Open.
            if (dbConnection.State == System.Data.ConnectionState.Open) return;
            dbConnection.Open();
        }

        public void Disconnect()
        {
            // Closing only an open connection avoids acting on one that was never opened.
            if (dbConnection.State == System.Data.ConnectionState.Open) dbConnection.Close();
        }

        /// <summary>
        /// Upgrades an existing file in place and can run on every start. Each step either inspects
        /// the CREATE statement stored in sqlite_master and adds the columns that are absent, or
        /// asks Settings whether a parameter row exists and writes its default. A later run finds
        /// everything present and changes nothing.
        /// </summary>
        public void Migrate()
        {
            // Shared across the column checks and cleared between them, so one table's result does
            // not trigger the next table's ALTER.
            var columnMissing = false;
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                //Миграция
                var sql = "Select sql from sqlite_master where tbl_name = 'Checks' and type= 'table'";
                cmd.CommandText = sql;
                // sqlite_master returns the full CREATE TABLE text. IndexOf is a plain substring
                // search in that text, so a column name that contains the searched word also
                // counts as present. If the table does not exist the reader has no rows and no
                // ALTER runs.
                var reader = cmd.ExecuteReader();
                while (reader.Read()) if (reader["sql"].ToString().IndexOf("Is1CCommand") < 0) columnMissing = true;
                reader.Close();
                if (columnMissing)
                {
                    // ADD COLUMN gives existing rows the DEFAULT value, so old checks read as not
                    // being 1C commands.
                    sql = "alter table Checks ADD column Is1CCommand BOOLEAN DEFAULT false;";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                // Resets the flag so the next check starts clean. The Settings check below reads
                // HasRows instead of this flag; the flag is reset again before the Device check.
                columnMissing = false;

                //Проверка на существование таблицы Settings
                sql = "Select sql from sqlite_master where tbl_name = 'Settings' and type= 'table'";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                // Settings has no column check; a missing table is created here and seeded before
                // the later steps query Settings, which would otherwise fail.
                if (!reader.HasRows)
                {
                    reader.Close();
                    sql = "CREATE TABLE Settings(Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE, Paramether VARCHAR(255) NOT NULL, Value VARCHAR(255));";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                    //Дефолтные настройки (Поля для создания в таблице Settings)
                    SaveParamether("useRpcServer", "false");
                    // Only three defaults are written here. isMinimized and the other parameters
                    // are added by the existence checks further down, which run for a newly
                    // created table as well.
                    SaveParamether("rpcPort", "3333");
                    SaveParamether("rpcIpAddress", "127.0.0.1");
                }
                reader.Close();

                //Проверка на существование столбца UseShedule в таблице Pos и CloseTime
                sql = "Select sql from sqlite_master where tbl_name = 'Pos' and type= 'table'";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                while (reader.Read()) if (reader["sql"].ToString().IndexOf("UseShedule") < 0) columnMissing = true;
                reader.Close();
                // Both Pos columns are added together but only UseShedule is looked for, so a file
                // that somehow has UseShedule without CloseTime is left as it is.
                if (columnMissing)
                {
                    sql = "alter table 'Pos' ADD column 'UseShedule' BOOLEAN DEFAULT false;";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    sql = "alter table Pos ADD column CloseTime DATETIME DEFAULT NULL;";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                columnMissing = false;

                //Проверка на существование столбца SerialNumber в таблице Device
                sql = "Select sql from sqlite_master where tbl_name = 'Device' and type= 'table'";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                while (reader.Read()) if (reader["sql"].ToString().IndexOf("SerialNumber") < 0) columnMissing = true;
                reader.Close();
                if (columnMissing)
                {
                    sql = "alter table Device ADD column SerialNumber TEXT(20);";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    sql = "alter table Device ADD column DeviceSettings TEXT;";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    // Runs right after the two Device columns are created, so every existing
                    // device gets a serial number and settings from its driver before the queues
                    // are loaded.
                    UpdatePrinterDeviceSettingsAndSerialNumber();
                }

                columnMissing = false;

                //Проверка на существование столбца Response в таблице Checks
                sql = "Select sql from sqlite_master where tbl_name = 'Checks' and type= 'table'";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                while (reader.Read()) if (reader["sql"].ToString().IndexOf("Response") < 0) columnMissing = true;
                reader.Close();
                // Response holds the serialized result written by AddResponseData; rows written
                // before this step keep null there.
                if (columnMissing)
                {
                    sql = "alter table Checks ADD column Response TEXT;";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                //Проверка на существование параметра isMinimized таблице Settings
                sql = "select exists ( select 1 from Settings where Paramether = 'isMinimized');";
                // select exists returns exactly one row whose value is 0 or 1; Convert.ToInt32
                // then Convert.ToBoolean turns 1 into true.
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                var containMinimizeParam = false;
                while (reader.Read())
                    containMinimizeParam = Convert.ToBoolean(Convert.ToInt32(reader[0].ToString()));
                reader.Close();
                // SaveParamether upserts by name, so writing the default here does not duplicate a
                // row even if the check were wrong.
                if (!containMinimizeParam)
                {
                    SaveParamether("isMinimized", "false");
                }

                //Проверка на существование параметра isElectronicSessionDocuments таблице Settings
                sql = "select exists ( select 1 from Settings where Paramether = 'isElectronicSessionDocuments');";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                var isElectronicSessionDocumentsParam = false;
                while (reader.Read())
                    isElectronicSessionDocumentsParam = Convert.ToBoolean(Convert.ToInt32(reader[0].ToString()));
                reader.Close();
                if (!isElectronicSessionDocumentsParam)
                {
                    SaveParamether("isElectronicSessionDocuments", "false");
                }


                // Unlike the earlier checks, the flag is cleared right beside the query here and
                // in the steps that follow.
                sql = "Select sql from sqlite_master where tbl_name = 'Pos' and type = 'table'";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                columnMissing = false;
                while (reader.Read()) if (reader["sql"].ToString().IndexOf("Cashier") < 0) columnMissing = true;
                reader.Close();
                if (columnMissing)
                {
                    sql = "alter table Pos ADD column Cashier TEXT(128);";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }


                sql = "Select sql from sqlite_master where tbl_name = 'Pos' and type = 'table'";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                columnMissing = false;
                while (reader.Read()) if (reader["sql"].ToString().IndexOf("ShiftIsOpenFrom1C") < 0) columnMissing = true;
                reader.Close();
                if (columnMissing)
                {
                    sql = "alter table Pos ADD column ShiftIsOpenFrom1C BOOLEAN DEFAULT false;";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }


                sql = "select exists ( select 1 from Settings where Paramether = 'serverRequestTimeout');";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                var containsServerRequestTimeoutParam = false;
                while (reader.Read())
                    containsServerRequestTimeoutParam =
                        Convert.ToBoolean(Convert.ToInt32(reader[0].ToString()));
                reader.Close();
                if (!containsServerRequestTimeoutParam)
                {
                    // The default is "0", while countCheckToCloseShift below defaults to "6500".
                    SaveParamether("serverRequestTimeout", "0");
                }

                //Проверка на существование столбца Department в таблице Pos
                sql = "Select sql from sqlite_master where tbl_name = 'Pos' and type = 'table'";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                columnMissing = false;
                while (reader.Read()) if (reader["sql"].ToString().IndexOf("Department") < 0) columnMissing = true;
                reader.Close();
                if (columnMissing)
                {
                    // Department is added without a default, so existing queues get null;
                    // GetActiveQueues reads that as an empty string and leaves the device's
                    // Department null.
                    sql = "alter table Pos ADD column Department INTEGER;";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }

                // Defaults to "true", unlike the other flags added by these checks, which default
                // to "false".
                sql = "select exists ( select 1 from Settings where Paramether = 'raiseErrorOnInvalidMarking');";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                var containsRaiseErrorOnInvalidMarkingParam = false;
                while (reader.Read())
                    containsRaiseErrorOnInvalidMarkingParam =
                        Convert.ToBoolean(Convert.ToInt32(reader[0].ToString()));
                reader.Close();
                if (!containsRaiseErrorOnInvalidMarkingParam)
                {
                    SaveParamether("raiseErrorOnInvalidMarking", "true");
                }


                // The flag and its count are separate parameters, each checked and defaulted on
                // its own.
                sql = "select exists ( select 1 from Settings where Paramether = 'isCountCheckToCloseShift');";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                var containIsCountCheckToCloseShiftParam = false;
                while (reader.Read())
                    containIsCountCheckToCloseShiftParam =
                        Convert.ToBoolean(Convert.ToInt32(reader[0].ToString()));
                reader.Close();
                if (!containIsCountCheckToCloseShiftParam)
                {
                    SaveParamether("isCountCheckToCloseShift", "false");
                }

                sql = "select exists ( select 1 from Settings where Paramether = 'countCheckToCloseShift');";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                var containCountCheckToCloseShiftParam = false;
                while (reader.Read())
                    containCountCheckToCloseShiftParam =
                        Convert.ToBoolean(Convert.ToInt32(reader[0].ToString()));
                reader.Close();
                if (!containCountCheckToCloseShiftParam)
                {
                    SaveParamether("countCheckToCloseShift", "6500");
                }

                // Like the other settings, stored as text; callers reading it through
                // LoadParamether get the string "true".
                sql = "select exists ( select 1 from Settings where Paramether = 'splitPositionWhenAmountIsDifferent');";
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader();
                var containSplitPositionWhenAmountIsDifferent = false;
                while (reader.Read())
                    containSplitPositionWhenAmountIsDifferent =
                        Convert.ToBoolean(Convert.ToInt32(reader[0].ToString()));
                reader.Close();
                if (!containSplitPositionWhenAmountIsDifferent)
                {
                    SaveParamether("splitPositionWhenAmountIsDifferent", "true");
                }

                sql = "PRAGMA journal_mode;";
                cmd.CommandText = sql;
                // The comparison is lower-cased because the mode name is compared as text.
                if (!cmd.ExecuteScalar().ToString()
                    .ToLower().Equals("wal"))
                {
                    // WAL mode is stored in the database file itself, so once set this branch does
                    // not run again on later starts.
                    sql = "PRAGMA journal_mode=WAL;";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Creates a new database at the instance's path. SQLiteConnection.CreateFile makes an
        /// empty file, and the four tables plus the default settings are then written in one
        /// transaction, so either everything is created or, on failure, the file is removed.
        /// </summary>
        public void CreateDB()
        {
            SQLiteConnection.CreateFile(dataBaseFileName);
            // Opened directly rather than through Connect; the file now exists, and the
            // transaction below needs an open connection.
            dbConnection.Open();
            using (var transaction = dbConnection.BeginTransaction())
            {
                try
                {
                    using (var cmd = dbConnection.CreateCommand())
                    {
                        // The column list matches what Migrate adds to older files, so Migrate
                        // finds every column present on a new database.
                        cmd.CommandText =
                            " CREATE TABLE Pos (" +
                            "Id INTEGER PRIMARY KEY AUTOINCREMENT," +
                            "FriendName TEXT (20)," +
                            "PosId TEXT (20) NOT NULL," +
                            "SecKey TEXT (50) NOT NULL," +
                            "IsActive BOOLEAN NOT NULL DEFAULT false," +
                            "DeviceId BIGINT REFERENCES Device (Id) NOT NULL," +
                            "UseShedule BOOLEAN DEFAULT false," +
                            "CloseTime DATETIME DEFAULT NULL," +
                            "Cashier TEXT(128)," +
                            "ShiftIsOpenFrom1C BOOLEAN DEFAULT false" +
                            "); " +
                            "CREATE TABLE Device (" +
                            "Id INTEGER PRIMARY KEY AUTOINCREMENT," +
                            "ModelName TEXT (20) NOT NULL," +
                            "Port TEXT (10) NOT NULL," +
                            "FiscalNumber TEXT (20) NOT NULL, " +
                            "Type INTEGER NOT NULL, " +
                            "SerialNumber TEXT(20), " +
                            "DeviceSettings TEXT" +
                            "); " +
                            "CREATE TABLE Checks (" +
                            "Id INTEGER PRIMARY KEY, " +
                            "Command TEXT, " +
                            "Status TEXT, " +
                            "Target TEXT (10) NOT NULL, " +
                            "Fiscalased BOOLEAN DEFAULT false NOT NULL, " +
                            "Is1CCommand BOOLEAN DEFAULT false NOT NULL, " +
                            "Response TEXT" +
                            "); " +
                            "CREATE TABLE Settings (" +
                            "Id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL UNIQUE, " +
                            "Paramether VARCHAR (255) NOT NULL, " +
                            "Value VARCHAR (255) " +
                            ");";
                        cmd.ExecuteNonQuery();
                        cmd.Reset();

                        // Inside the open write transaction SQLite keeps the journal mode as it
                        // is, without an error; Migrate, which follows CreateDB on the same start,
                        // sets WAL.
                        cmd.CommandText = "PRAGMA journal_mode = WAL;";
                        cmd.ExecuteNonQuery();

                        // Runs inside the same transaction as the CREATE statements, so a failure
                        // here also rolls back the tables and leads to the file being deleted.
                        foreach (var defaultParam in defaultParams)
                        {
                            cmd.Reset();
                            // Upsert by name: the subquery yields the existing row's Id or null.
                            // With no "rpcPort" row the Id is null and SQLite assigns a new one;
                            // with a row of Id 2 the insert replaces row 2, so names stay unique.
                            cmd.CommandText = "insert or replace into Settings(Id, Paramether, Value) " +
                                              "values ( " +
                                              "(select Id from Settings where Paramether = @name), " +
                                              "@name, @value)";
                            cmd.Parameters.AddWithValue("@name", defaultParam.Key);
                            cmd.Parameters.AddWithValue("@value", defaultParam.Value);
                            cmd.Prepare();
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Until this commit nothing is stored; an exception in any statement jumps to
                    // the catch, which undoes it all.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Logger.Error("Ошибка при создании БД", ex);
                    transaction.Rollback();
                    // Without its tables the file goes, so the next start creates the database
                    // again instead of running on an empty one.
                    dbConnection.Close();
                    File.Delete(dataBaseFileName);
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes a single row of Checks, task or command alike; an id that does not exist deletes
        /// nothing and raises no error.
        /// </summary>
        public void DeleteCheck(long id)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                // In SQLite "==" is the same comparison as "=".
                cmd.CommandText = "Delete from Checks where Id == @taskId";
                cmd.Parameters.AddWithValue("@taskId", id);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Removes every 1C command row whatever its status or target; plain print tasks are kept.
        /// </summary>
        public void CleanRpcCommands()
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                // A bool parameter is stored as the integer 1 (InsertCheck); the text 'true' matches too.
                cmd.CommandText = "Delete from Checks where Is1CCommand = 'true' OR Is1CCommand = 1";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes ids one by one; a SQLiteException for one id is logged and the rest are still
        /// tried. Other exceptions stop the loop and reach the caller.
        /// </summary>
        public void DeleteCheck(List<long> itemsToDelete)
        {
            foreach (var idToDelete in itemsToDelete)
            {
                try
                {
                    DeleteCheck(idToDelete);
                }
                catch (SQLiteException sqlEx)
                {
                    Logger.Error("Ошибка при удалении", sqlEx);
                }
            }
        }

        /// <summary>
        /// Used by InsertCheck to detect an id that is already taken; count is 0 or 1 because Id is
        /// the primary key.
        /// </summary>
        private bool CheckExist(long checkId)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "select count(Id) from Checks where Id = @checkId";
                cmd.Parameters.AddWithValue("@checkId", checkId);
                cmd.Prepare();
                var count = Convert.ToInt32(cmd.ExecuteScalar());
                return count > 0;
            }

        }

        /// <summary>
        /// Stores a task or a command under a caller-given id. Any old row with that id is deleted
        /// first, so re-sending an id replaces the earlier task along with its status, fiscal flag
        /// and response.
        /// </summary>
        private void InsertCheck(long checkId, string posId, string checkData, bool isCommand = false)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            if (CheckExist(checkId))
                DeleteCheck(checkId);

            using (var cmd = dbConnection.CreateCommand())
            {
                // New rows start with Status 'N' and Fiscalased false, which is what GetTask's
                // filter looks for; Response is left empty.
                cmd.CommandText = "INSERT INTO Checks ('Id', 'Command', 'Status', 'Target', 'Fiscalased', 'Is1CCommand') " +
                                  "values ( @checkId, @checkData, 'N', @posId, false, @is1CCommand)";
                cmd.Parameters.AddWithValue("@checkId", checkId);
                cmd.Parameters.AddWithValue("@checkData", checkData);
                cmd.Parameters.AddWithValue("@posId", posId);
                cmd.Parameters.AddWithValue("@is1CCommand", isCommand);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Plain print task: Is1CCommand is false, so GetTask can hand it out.
        /// </summary>
        public void InsertCheck(string check, long checkId, string posId)
        {
            InsertCheck(checkId, posId, check, false);
        }

        /// <summary>
        /// 1C command: Is1CCommand is true, so only GetCommand returns it and CleanRpcCommands
        /// removes it.
        /// </summary>
        public void InsertCommand(long taskId, string jsonCommand, string posId)
        {
            InsertCheck(taskId, posId, jsonCommand, true);
        }

        /// <summary>
        /// Runs the prepared select on the given command and returns the Command text of the last
        /// row read, or null with no rows. It then marks that row as printed through the same
        /// command object, so calling it hands the task over and changes its status.
        /// </summary>
        private string ReadTask(SQLiteCommand sqlCommand)
        {
            string checkData = null;
            long? checkId = null;
            using (var reader = sqlCommand.ExecuteReader())
            {
                if (!reader.HasRows) return checkData;
                // Every row is read and each overwrites the previous one, so the last row in query
                // order wins. In GetTask's ordering by Status descending, a row with 'N' comes
                // after rows whose status sorts above 'N' and is the one returned.
                while (reader.Read())
                {
                    checkData = reader["Command"].ToString();
                    checkId = long.Parse(reader["Id"].ToString());
                }
            }

            // Runs after the using block has disposed the reader, so the command can be reset and
            // reused for the UPDATE; checkId is set because HasRows guaranteed at least one row.
            Update(Mark.Print, checkId.Value, sqlCommand);
            return checkData;
        }

        /// <summary>
        /// Returns the next print task for a queue, or null when there is none or a SQLite error
        /// occurred (the error is only logged). The returned row is marked printed by ReadTask.
        /// </summary>
        public string GetTask(string posId)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            string checkData = null;
            using (var cmd = dbConnection.CreateCommand())
            {
                // Both spellings of false are accepted because flags end up stored either as bound
                // booleans, as in InsertCheck, or as the text 'true', as in SetFiscal. Rows with
                // Status 'E' are never handed out.
                cmd.CommandText =
                    "Select Id, Command from Checks where Target = @posId AND ( Fiscalased='false' OR Fiscalased=0) AND Status <> 'E' and ( Is1CCommand = 'false' OR Is1CCommand=0) ORDER BY Status DESC";
                cmd.Parameters.AddWithValue("@posId", posId);
                cmd.Prepare();
                try
                {
                    checkData = ReadTask(cmd);
                }
                catch (SQLiteException ex)
                {
                    Logger.Error("Ошибка при получении задачи", ex);
                }
            }

            return checkData;
        }

        /// <summary>
        /// Fetches one 1C command by id and queue and marks it printed. Returns null when no row
        /// matches, when the stored text is empty, or after a logged SQLite error; otherwise the
        /// stored JSON is deserialized into a Command.
        /// </summary>
        public Command GetCommand(string posId, long rpcId)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            string checkData = null;
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText =
                    "Select Id, Command from Checks where Target = @posId AND (Is1CCommand='true' OR Is1CCommand=1) and Id = @id";
                cmd.Parameters.AddWithValue("@id", rpcId);
                cmd.Parameters.AddWithValue("@posId", posId);
                cmd.Prepare();
                try
                {
                    checkData = ReadTask(cmd);
                }
                catch (SQLiteException ex)
                {
                    Logger.Error("Ошибка при получении задачи из 1С", ex);
                }
            }

            // A malformed JSON text is not caught here; the Newtonsoft exception reaches the
            // caller, while the row is already marked.
            return string.IsNullOrEmpty(checkData) ? null : JsonConvert.DeserializeObject<Command>(checkData);
        }

        /// <summary>
        /// Reuses a command object passed by the caller. Reset discards the previous statement
        /// before the new text and parameters are set. The status text comes from the Mark value's
        /// ToDBString.
        /// </summary>
        private void Update(Mark mark, long id, SQLiteCommand sqlCommand)
        {
            sqlCommand.Reset();
            sqlCommand.CommandText = "Update Checks set Status = @status where Id = @taskId";
            sqlCommand.Parameters.AddWithValue("@status", mark.ToDBString());
            sqlCommand.Parameters.AddWithValue("@taskId", id);
            sqlCommand.Prepare();
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Public form for callers without a command: opens a fresh command and delegates.
        /// </summary>
        public void Update(Mark mark, long id)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                Update(mark, id, cmd);
            }
        }

        /// <summary>
        /// Rebuilds the queue objects from the stored rows, creating a driver object for each
        /// device and applying any fiscal-number corrections the drivers report. Rows that fail are
        /// reported and left out, so the result may hold fewer queues than GetActiveQueuesCount.
        /// </summary>
        public ObservableCollection<Queue> GetActiveQueues()
        {
            var collection = new ObservableCollection<Queue>();
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                // IsActive is compared with the text 'True', which is how SaveQueue writes it;
                // devices of Type 0 are left out.
                cmd.CommandText = "select * " +
                                  "from Pos join Device on Pos.DeviceId = Device.Id " +
                                  "where Pos.IsActive = 'True' and Device.Type != 0";
                
                // Collected while the reader is open and written only after it is closed, in the
                // loop at the end.
                var fiscalIdErrors = new Dictionary<int, string>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IKkm printer = null;
                        Queue queue = null;
                        var useShedule = false;
                        try
                        {
                            var cashierInfo = JsonConvert.DeserializeObject<Cashier>(reader["Cashier"].ToString());
                            var shiftIsOpenFrom1C = Convert.ToBoolean(reader["ShiftIsOpenFrom1C"].ToString());
                            // Type picks the driver class; each gets the stored DeviceSettings
                            // text, the cashier decoded from JSON and the flag for a shift opened
                            // from 1C.
                            switch (int.Parse(reader["Type"].ToString()))
                            {
                                case (int)KkmTypeEnum.ATOL:
                                    printer = new AtolKKM(reader["DeviceSettings"].ToString(), cashierInfo, shiftIsOpenFrom1C);
                                    break;
                                case (int)KkmTypeEnum.SHTRIH:
                                    printer = new ShtrihKKM(reader["DeviceSettings"].ToString(), cashierInfo, shiftIsOpenFrom1C);
                                    break;
                                case (int)KkmTypeEnum.DRAVANO:
                                    printer = new DravaNoKKM(reader["DeviceSettings"].ToString(), cashierInfo, shiftIsOpenFrom1C);
                                    break;
                            }

                            printer.DeviceModel = reader["ModelName"].ToString();
                            printer.DevicePort = reader["Port"].ToString();
                            printer.SerialNumber = reader["SerialNumber"].ToString();
                            // A null column reads as an empty string, so no department leaves
                            // Department null, and "3" becomes 3.
                            int? department = null;
                            if (!string.IsNullOrEmpty(reader["Department"].ToString()))
                                department = int.Parse(reader["Department"].ToString());
                            printer.Department = department;

                            // The driver may report its own fiscal number. If it does and it
                            // differs from the stored one, the driver's value is kept on the
                            // object and queued to overwrite the Device row; if it reports none,
                            // the stored number is used.
                            if (printer.DeviceFiscNumber == null)
                                printer.DeviceFiscNumber = reader["FiscalNumber"].ToString();
                            else
                            {
                                if (printer.DeviceFiscNumber != reader["FiscalNumber"].ToString())
                                {
                                    // Keyed by the Device row's id (Pos.DeviceId): "Id" of a
                                    // Pos join Device select * is the Pos row's.
                                    fiscalIdErrors.Add(int.Parse(reader["DeviceId"].ToString()), printer.DeviceFiscNumber);
                                }
                            }

                            // CloseTime is parsed only for scheduled queues; otherwise it stays
                            // null, so the "NULL" text SaveQueue writes for unscheduled queues is
                            // never parsed.
                            useShedule = Convert.ToBoolean(reader["UseShedule"].ToString());
                            var posId = reader["PosId"].ToString();
                            var secKey = reader["SecKey"].ToString();
                            var userDefinedName = reader["FriendName"].ToString();
                            var serialNumber = reader["SerialNumber"].ToString();
                            DateTime? closeTime = useShedule ? Convert.ToDateTime(reader["CloseTime"].ToString()) : (DateTime?)null;
                            queue = new Queue(posId, secKey, userDefinedName, serialNumber, useShedule, closeTime) { Printer = printer };
                            collection.Add(queue);
                        }
                        catch (KKMException e)
                        {
                            // Driver errors are only logged: no dialog and no RaiseDBError, unlike
                            // the general catch below.
                            Logger.Error($"Ошибка при загрузке сохраненной ККМ\r\n\t {e.ErrorDecription}({e.ErrorCode})");
                        }
                        catch (Exception e)
                        {
                            // Any other failure shows a modal error box and raises a non-fatal
                            // RaiseDBError; the queue for this row is not added.
                            var msg = e.Message;
                            var caption = "Ошибка драйвера";
                            Logger.Error($"Ошибка при загрузке сохраненной ККМ\r\n\t {msg})");
                            Logger.Error($"error: {e.GetType().Name}");
                            MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                            RaiseDBError?.Invoke(this, new ErrorArgs()
                            {
                                IsFatal = false,
                                Description = $"Ошибка при создании очереди. {msg}"
                            });
                        }
                    }
                }

                // Runs after the reader is closed, so the updates do not overlap the open select
                // on the same connection.
                foreach (var fidError in fiscalIdErrors)
                {
                    UpdateDeviceFiscalId(fidError.Key, fidError.Value);
                }
            }

            return collection;
        }

        /// <summary>
        /// Counts active Pos rows with a matching device. Unlike GetActiveQueues, devices of Type 0
        /// are included and no row can fail, so this can be larger than the loaded collection.
        /// </summary>
        public int GetActiveQueuesCount()
        {
            var cnt = 0;
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "select count(*) " +
                                  "from Pos join Device on Pos.DeviceId = Device.Id " +
                                  "where Pos.IsActive = 'True'";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        cnt = Convert.ToInt32(reader[0].ToString());
                    }
                }

                return cnt;
            }
        }

        /// <summary>
        /// Returns the stored value of a setting as text. A missing name throws instead of
        /// returning a default, so callers rely on CreateDB and Migrate having written it.
        /// </summary>
        public string LoadParamether(string name)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "select * from Settings " +
                                  " where Paramether = @name";
                cmd.Parameters.AddWithValue("@name", name);
                using (var reader = cmd.ExecuteReader())
                {
                    if (!reader.HasRows)
                        throw new Exception("БД не содержит настроек для " + name);
                    var paramether = string.Empty;
                    // If several rows share the name the last one read wins; a null Value comes
                    // back as an empty string.
                    while (reader.Read())
                    {
                        paramether = reader["Value"].ToString();
                    }
                    return paramether;
                }
            }
        }

        /// <summary>
        /// Creates or overwrites a setting by name with the same Id-preserving upsert as CreateDB,
        /// so repeated saves never add rows.
        /// </summary>
        public void SaveParamether(string name, string value)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "insert or replace into Settings(Id, Paramether, Value) " +
                                  "values ((select Id from Settings where Paramether = @name), @name, @value)";
                cmd.Parameters.AddWithValue("@name", name);
                cmd.Parameters.AddWithValue("@value", value);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Registers a new queue together with its device: the device row is inserted first and the
        /// Pos row then points at it by fiscal number.
        /// </summary>
        public void SaveQueue(Queue queue)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            // Must come before the Pos insert because DeviceId is looked up from the Device row by
            // fiscal number; without that row the subquery yields null and the NOT NULL column
            // rejects the insert.
            SavePrinter(queue.Printer);
            using (var cmd = dbConnection.CreateCommand())
            {
                // If several Device rows share the fiscal number, the scalar subquery takes the
                // first one SQLite returns.
                cmd.CommandText = "INSERT INTO Pos ('FriendName', 'PosId', 'SecKey', 'IsActive', 'DeviceId', 'UseShedule', 'CloseTime') " +
                                  "values ( @queyName, @posId, @secretKey, 'True', (Select Id from Device where FiscalNumber =  @fiscalNumber), @useShedule, @closeTime)";
                cmd.Parameters.AddWithValue("@queyName", queue.UserdefinedName);
                cmd.Parameters.AddWithValue("@posId", queue.PosId);
                cmd.Parameters.AddWithValue("@secretKey", queue.SecretKey);
                cmd.Parameters.AddWithValue("@fiscalNumber", queue.Printer.DeviceFiscNumber);
                cmd.Parameters.AddWithValue("@useShedule", queue.UseShedule.ToString());
                // Unscheduled queues store the four-letter text NULL, not an SQL null;
                // GetActiveQueues never parses it because it reads CloseTime only when UseShedule
                // is true.
                cmd.Parameters.AddWithValue("@closeTime",
                    queue.UseShedule ? queue.CloseTime.ToString("yyyy-MM-dd HH:mm:ss") : "NULL");
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Changes the schedule of every Pos row with this PosId. When useShedule is true,
        /// closeTime must have a value or .Value throws before the update runs.
        /// </summary>
        public void UpdateQueue(string posId, bool useShedule, DateTime? closeTime)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "Update Pos set UseShedule = @useShedule, CloseTime = @closeTime where PosId = @posId";
                cmd.Parameters.AddWithValue("@useShedule", useShedule.ToString());
                cmd.Parameters.AddWithValue("@posId", posId);
                // Same text format and "NULL" convention as SaveQueue, so GetActiveQueues reads
                // both alike.
                cmd.Parameters.AddWithValue("@closeTime", useShedule ? closeTime.Value.ToString("yyyy-MM-dd HH:mm:ss") : "NULL");
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets the department for the queue's Pos rows; GetActiveQueues turns an empty value back
        /// into a null Department.
        /// </summary>
        public void UpdateQueue(string posId, int? department)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "Update Pos set Department = @department where PosId = @posId";
                cmd.Parameters.AddWithValue("@department", department);
                cmd.Parameters.AddWithValue("@posId", posId);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }
        
        /// <summary>
        /// Stores the flag that GetActiveQueues passes to the driver object when the queue is
        /// rebuilt.
        /// </summary>
        public void SetShiftIsOpenFrom1C(string posId, bool shiftIsOpenFrom1C)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE Pos set ShiftIsOpenFrom1C = @shiftIsOpenFrom1C where PosId=@posId";
                cmd.Parameters.AddWithValue("@shiftIsOpenFrom1C", shiftIsOpenFrom1C);
                cmd.Parameters.AddWithValue("@posId", posId);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Always inserts a new Device row; nothing is checked for an existing device with the same
        /// fiscal or serial number. The enum Type is stored as its integer.
        /// </summary>
        public void SavePrinter(IKkm printer)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText =
                    "INSERT INTO Device ('ModelName', 'Port', 'FiscalNumber', 'Type', 'SerialNumber', 'DeviceSettings') values" +
                    " (@deviceModel, @devicePort, @deviceFiscNumber, @printerType, @serialNumber, @deviceSettings)";
                cmd.Parameters.AddWithValue("@deviceModel", printer.DeviceModel);
                cmd.Parameters.AddWithValue("@devicePort", printer.DevicePort);
                cmd.Parameters.AddWithValue("@deviceFiscNumber", printer.DeviceFiscNumber);
                cmd.Parameters.AddWithValue("@printerType", (int)printer.Type);
                cmd.Parameters.AddWithValue("@serialNumber", printer.SerialNumber);
                cmd.Parameters.AddWithValue("@deviceSettings", printer.DeviceSettings);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores the cashier as JSON on the queue's Pos rows, or null to clear it; GetActiveQueues
        /// decodes it back when the queue is rebuilt.
        /// </summary>
        public void SaveCashier(string posId, Cashier cashierInfo)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE Pos set Cashier = @cashierData where PosId=@posId";
                cmd.Parameters.AddWithValue("@cashierData", cashierInfo != null ? JsonConvert.SerializeObject(cashierInfo) : null);
                cmd.Parameters.AddWithValue("@posId", posId);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clears the stored cashier by saving null.
        /// </summary>
        public void ResetCashier(string posId)
        {
            SaveCashier(posId, null);
        }

        /// <summary>
        /// Fills SerialNumber and DeviceSettings for devices where either is empty by asking the
        /// matching driver. Values are gathered while reading and written afterwards on the same
        /// command. Types without a branch keep the values they had, and those are written back
        /// unchanged.
        /// </summary>
        public void UpdatePrinterDeviceSettingsAndSerialNumber()
        {
            var updates = new List<Tuple<string, string, object>>();
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM Device";
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var deviceSettings = reader["DeviceSettings"].ToString();
                        var serialNumber = reader["SerialNumber"].ToString();
                        // Rows that already have both values are skipped, so running this again
                        // only touches devices still incomplete.
                        if (string.IsNullOrEmpty(deviceSettings) || string.IsNullOrEmpty(serialNumber))
                        {
                            if (int.Parse(reader["Type"].ToString()) == (int)KkmTypeEnum.ATOL)
                            {
                                // Only the ATOL helper takes the model name and port; both are
                                // passed by ref so the driver can fill the two values.
                                AtolLogicDevice.GetDriverLogicDeviceSettings(reader["ModelName"].ToString(), reader["Port"].ToString(), ref deviceSettings, ref serialNumber);
                            }
                            if (int.Parse(reader["Type"].ToString()) == (int)KkmTypeEnum.SHTRIH)
                            {
                                ShtrihLogicDevice.GetDriverLogicDeviceSettings(ref deviceSettings, ref serialNumber);
                            }
                            if (int.Parse(reader["Type"].ToString()) == (int)KkmTypeEnum.DRAVANO)
                            {
                                DravaNoLogicDevice.GetDriverLogicDeviceSettings(ref deviceSettings, ref serialNumber);
                            }

                            // reader["Id"] is kept as the raw column value and bound as it is in
                            // the UPDATE.
                            updates.Add(Tuple.Create(serialNumber, deviceSettings, reader["Id"]));
                        }
                    }
                }

                // Runs after the reader's using block ends, so the reader is closed before any
                // UPDATE.
                foreach (var update in updates)
                {
                    cmd.Reset();
                    // Cleared explicitly because the same command is reused each pass; the earlier
                    // pass's @serialNumber, @deviceSettings and @id must not stay bound.
                    cmd.Parameters.Clear();
                    cmd.CommandText = "UPDATE Device SET SerialNumber = @serialNumber, DeviceSettings = @deviceSettings WHERE Id = @id";
                    cmd.Parameters.AddWithValue("@serialNumber", update.Item1);
                    cmd.Parameters.AddWithValue("@deviceSettings", update.Item2);
                    cmd.Parameters.AddWithValue("@id", update.Item3);
                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes every Pos row with this PosId; the device row it pointed to stays, and is
        /// removed separately by RemovePrinter.
        /// </summary>
        public void RemoveQueue(string posId)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "Delete from Pos where PosId == @posId";
                cmd.Parameters.AddWithValue("@posId", posId);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes all Device rows with this fiscal number, including duplicates left by repeated
        /// SavePrinter calls.
        /// </summary>
        public void RemovePrinter(string fiscalNumber)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "Delete from Device where FiscalNumber == @fiscalNumber";
                cmd.Parameters.AddWithValue("@fiscalNumber", fiscalNumber);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the text 'true', not a bound boolean; GetTask's filter compares with both 'false'
        /// and 0, so this row is no longer returned.
        /// </summary>
        public void SetFiscal(long checkId)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "Update Checks set Fiscalased = 'true' where Id = @checkId";
                cmd.Parameters.AddWithValue("@checkId", checkId);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Called only by GetActiveQueues to store the fiscal number a driver reported. The key is
        /// the Device row's id, not the Pos row's.
        /// </summary>
        private void UpdateDeviceFiscalId(int deviceId, string newFnNumber)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "Update Device set FiscalNumber = @newFnNumber where Id = @deviceId";
                cmd.Parameters.AddWithValue("@newFnNumber", newFnNumber);
                cmd.Parameters.AddWithValue("@deviceId", deviceId);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Keyed by serial number, so every device row with that serial gets the new settings text;
        /// an unknown serial changes nothing.
        /// </summary>
        public void UpdateDeviceSettings(string serialNumber, string deviceSettings)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "Update Device set DeviceSettings = @newSettings where SerialNumber = @serialNumber;";
                cmd.Parameters.AddWithValue("@newSettings", deviceSettings);
                cmd.Parameters.AddWithValue("@serialNumber", serialNumber);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores the whole response as compact JSON on the Checks row whose Id equals response.Id;
        /// without a matching row nothing is written and no error is raised.
        /// </summary>
        public void AddResponseData(CheckResponce response)
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "Update Checks set Response = @jsonData where Id = @checkId";
                cmd.Parameters.AddWithValue("@jsonData", JsonConvert.SerializeObject(response, Formatting.None));
                cmd.Parameters.AddWithValue("@checkId", response.Id);
                cmd.Prepare();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns each distinct non-zero device type once, as the integer values SavePrinter
        /// stored; an empty Device table gives an empty list.
        /// </summary>
        public List<int> GetTypesKKM()
        {
            if (dbConnection.State != System.Data.ConnectionState.Open) Connect();
            using (var cmd = dbConnection.CreateCommand())
            {
                cmd.CommandText = "SELECT DISTINCT Type FROM Device WHERE Type <> 0";
                using (var reader = cmd.ExecuteReader())
                {
                    var types = new List<int>();
                    while (reader.Read())
                    {
                        types.Add(int.Parse(reader["Type"].ToString()));
                    }
                    return types;
                }
            }
        }
    }
}
