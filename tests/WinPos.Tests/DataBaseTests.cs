/*
 * Exercises the SQLite-backed DataBase on a throwaway file per test: schema creation and
 * migration, WAL journal mode, default settings, the task queue kept in the Checks table, and
 * per-POS cashier storage. The instance under test writes through its own connection, while Query
 * opens a second, separate connection to the same file, so each assertion sees what was committed
 * to disk. Dispose disconnects, clears the connection pool and deletes the database together with
 * its WAL side files.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using WinPos.DAL;
using WinPos.Model;
using WinPos.Model.Entities;
using WinPos.Model.Enum;
using Xunit;

namespace WinPos.Tests
{
    /// <summary>
    /// DataBase on a fresh file each test. GetInstance keeps one instance for the whole program, so
    /// each test builds its own through the private constructor.
    /// </summary>
    public class DataBaseTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps test runs and leftover files from sharing a database.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "winpos-test-" + Guid.NewGuid() + ".db");
        private readonly DataBase db;

        public DataBaseTests()
        {
            // Activator with NonPublic binding reaches the private constructor that takes the file
            // path.
            db = (DataBase)Activator.CreateInstance(typeof(DataBase), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { file }, null);
        }

        public void Dispose()
        {
            db.Disconnect();
            // Pooled connections can keep the file open, and clearing the pools lets the deletes
            // below go through.
            SQLiteConnection.ClearAllPools();
            // In WAL mode SQLite keeps -wal and -shm files beside the database, so all three are
            // removed. File.Delete does not throw for a file that is absent.
            foreach (var f in new[] { file, file + "-wal", file + "-shm" })
                File.Delete(f);
        }

        /// <summary>
        /// Runs any SQL and returns the first column of every row as text. A statement that returns
        /// no rows gives an empty list, so the method also serves for CREATE and INSERT.
        /// </summary>
        private List<string> Query(string sql)
        {
            var rows = new List<string>();
            using (var connection = new SQLiteConnection("Data Source=" + file + ";Version=3;"))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                            rows.Add(reader[0].ToString());
                }
            }
            return rows;
        }

        /// <summary>
        /// Ordering by name makes the joined schema text stable, so two snapshots can be compared
        /// as strings.
        /// </summary>
        private string Schema() => string.Join("\n", Query("select sql from sqlite_master order by name"));

        [Fact]
        public void NewDataBaseHasEveryTableColumnAndDefaultSetting()
        {
            db.CreateDB();
            db.Migrate();

            var schema = Schema();
            foreach (var column in new[] { "UseShedule", "CloseTime", "Cashier", "ShiftIsOpenFrom1C", "Department", "SerialNumber", "DeviceSettings", "Is1CCommand", "Response" })
                Assert.Contains(column, schema);
            Assert.Equal("wal", Query("PRAGMA journal_mode")[0].ToLower());
            Assert.Equal("false", db.LoadParamether("useRpcServer"));
            Assert.Equal("3333", db.LoadParamether("rpcPort"));
            Assert.Equal("127.0.0.1", db.LoadParamether("rpcIpAddress"));
            Assert.Equal("true", db.LoadParamether("raiseErrorOnInvalidMarking"));
            Assert.Equal("6500", db.LoadParamether("countCheckToCloseShift"));
            Assert.Equal("true", db.LoadParamether("splitPositionWhenAmountIsDifferent"));
        }

        [Fact]
        public void OldDataBaseIsMigratedOnceAndASecondMigrateChangesNothing()
        {
            // CreateFile makes an empty database. None of the columns checked below appears in
            // these tables, and no Settings table is created, so Migrate has to add all of them.
            SQLiteConnection.CreateFile(file);
            Query("CREATE TABLE Pos (Id INTEGER PRIMARY KEY AUTOINCREMENT, FriendName TEXT (20), PosId TEXT (20) NOT NULL, SecKey TEXT (50) NOT NULL, IsActive BOOLEAN NOT NULL DEFAULT false, DeviceId BIGINT NOT NULL);" +
                  "CREATE TABLE Device (Id INTEGER PRIMARY KEY AUTOINCREMENT, ModelName TEXT (20) NOT NULL, Port TEXT (10) NOT NULL, FiscalNumber TEXT (20) NOT NULL, Type INTEGER NOT NULL, SerialNumber TEXT(20), DeviceSettings TEXT);" +
                  "CREATE TABLE Checks (Id INTEGER PRIMARY KEY, Command TEXT, Status TEXT, Target TEXT (10) NOT NULL, Fiscalased BOOLEAN DEFAULT false NOT NULL);");

            db.Migrate();
            var migrated = Schema();
            // A second Migrate on an already migrated file must change nothing, which the schema
            // comparison below proves.
            db.Migrate();

            Assert.Equal(migrated, Schema());
            foreach (var column in new[] { "UseShedule", "CloseTime", "Cashier", "ShiftIsOpenFrom1C", "Department", "Is1CCommand", "Response" })
                Assert.Contains(column, migrated);
            // The old file had no Settings table, so these values can only have come from Migrate.
            Assert.Equal("false", db.LoadParamether("isMinimized"));
            Assert.Equal("0", db.LoadParamether("serverRequestTimeout"));
        }

        [Fact]
        public void TaskIsHandedOutMarkedAndKeptOutByAnErrorOrFiscalisation()
        {
            db.CreateDB();
            db.InsertCheck("1", 1, "pos1");
            db.InsertCheck("2", 2, "pos1");
            // The command uses Id 3, so the two check ids 1 and 2 add up to 3.
            db.InsertCommand(3, "{\"Id\":3,\"Method\":\"OpenShift\"}", "pos1");

            Assert.Null(db.GetTask("pos2"));
            // The test does not fix which check comes first. Since the ids are 1 and 2, the other
            // one is 3 minus the first, e.g. first 2 gives second 1.
            var first = long.Parse(db.GetTask("pos1"));
            var second = 3 - first;
            // Handing a task out marks its Status as P.
            Assert.Equal("P", Query("select Status from Checks where Id = " + first)[0]);
            // A check marked Error is not handed out again, so the next call must return the other
            // one.
            db.Update(Mark.Error, first);
            Assert.Equal(second, long.Parse(db.GetTask("pos1")));
            db.SetFiscal(second);
            // Null here, even though command 3 is still stored, shows that rows added by
            // InsertCommand are not handed out by GetTask.
            Assert.Null(db.GetTask("pos1"));

            Assert.Equal("OpenShift", db.GetCommand("pos1", 3).Method);
            // GetCommand finds only rows stored as commands, so a plain check id gives null.
            Assert.Null(db.GetCommand("pos1", first));
        }

        [Fact]
        public void TasksAreDeletedByTheirLongIdsAndRpcCommandsAreCleaned()
        {
            db.CreateDB();
            // 705032705 is 5000000001 minus 2^32, the value left in its low 32 bits. The two ids
            // differ only above 32 bits, so the delete must match the full 64-bit id.
            db.InsertCheck("1", 5000000001, "pos1");
            db.InsertCheck("2", 705032705, "pos1");
            db.InsertCommand(3, "{\"Id\":3,\"Method\":\"OpenShift\"}", "pos1");

            db.DeleteCheck(new List<long> { 5000000001 });
            // The command row 3 stays. Ids come back from Query as text.
            Assert.Equal(new[] { "3", "705032705" }, Query("select Id from Checks order by Id"));

            // CleanRpcCommands removes the command row and leaves the check.
            db.CleanRpcCommands();
            Assert.Equal(new[] { "705032705" }, Query("select Id from Checks"));
        }

        [Fact]
        public void SettingsRoundTripAndAMissingOneThrows()
        {
            db.CreateDB();
            // Saving the same key twice overwrites it, and the row count below shows that no
            // duplicate row is added.
            db.SaveParamether("rpcPort", "4444");
            db.SaveParamether("rpcPort", "5555");

            Assert.Equal("5555", db.LoadParamether("rpcPort"));
            Assert.Single(Query("select Id from Settings where Paramether = 'rpcPort'"));
            // Assert.Throws requires exactly System.Exception, not a subclass, for an unknown key.
            Assert.Throws<Exception>(() => db.LoadParamether("noSuchSetting"));
        }

        [Fact]
        public void CashierAndShiftFlagAreStoredPerPosId()
        {
            db.CreateDB();
            // Two POS rows let the test show that writes for pos1 leave pos2 untouched.
            Query("insert into Pos (PosId, SecKey, IsActive, DeviceId) values ('pos1', 'k', 'True', 1), ('pos2', 'k', 'True', 1)");

            db.SaveCashier("pos1", new Cashier { Name = "Иванов И.И.", Inn = "500100732259" });
            db.SetShiftIsOpenFrom1C("pos1", true);

            var cashiers = Query("select Cashier from Pos order by PosId");
            // The cashier is stored as JSON text in the Cashier column.
            Assert.Equal("Иванов И.И.", Newtonsoft.Json.JsonConvert.DeserializeObject<Cashier>(cashiers[0]).Name);
            // reader[0].ToString() turns a NULL column into an empty string, so an unset cashier
            // reads as "".
            Assert.Equal("", cashiers[1]);
            // The boolean column comes back as the text True or False.
            Assert.Equal(new[] { "True", "False" }, Query("select ShiftIsOpenFrom1C from Pos order by PosId"));
            // ResetCashier brings pos1 back to the same empty reading that pos2 has.
            db.ResetCashier("pos1");
            Assert.Equal("", Query("select Cashier from Pos where PosId = 'pos1'")[0]);
        }
    }
}
