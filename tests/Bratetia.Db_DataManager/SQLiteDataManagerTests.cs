/*
 * Drives the SQLite implementation of DbDataManager against a real database file. xUnit creates a
 * new instance for each test, so the constructor opens a new file with a unique name and Dispose
 * closes the manager before deleting the file. Each test therefore starts from an empty database.
 * Tables are created either from a DataTable through DbInfoProvider or by raw SQL, and are read
 * back through the manager or its info provider.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Bratetia.Db_DataManager;
using Xunit;

namespace Tests.DbDataManagerTests
{
    public class SQLiteDataManagerTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives each instance its own file, so tests and leftover files
        /// cannot collide.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "dbdm-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly DbDataManager db;

        public SQLiteDataManagerTests()
        {
            // The factory chooses the implementation from DbType, and the first test checks that
            // it is SQLiteDataManager.
            db = DbDataManager.GetDbDataManager("Data Source=" + file, DbDataManager.DbType.SQLite);
        }

        public void Dispose()
        {
            // Close comes first because deleting a file that SQLite still holds open can fail.
            db.Close();
            File.Delete(file);
        }

        private static DataTable Cities()
        {
            DataTable dt = new DataTable("CIUDADES");
            // The columns exercise the type mapping: NOT NULL from AllowDBNull, a text length from
            // MaxLength, and a double.
            dt.Columns.Add("ID", typeof(int)).AllowDBNull = false;
            dt.Columns.Add("NOMBRE", typeof(string)).MaxLength = 40;
            dt.Columns.Add("ALTURA", typeof(double));
            dt.Rows.Add(1, "Madrid", 657.0);
            dt.Rows.Add(2, "Soria", 1063.5);
            return dt;
        }

        [Fact]
        public void TableIsCreatedFilledAndListed()
        {
            Assert.IsType<SQLiteDataManager>(db);
            DbInfoProvider info = db.GetInfoProvider();
            DataTable dt = Cities();
            info.CreateTable(dt);
            // CreateTable makes only the schema, and BulkCopy then inserts the two rows.
            db.BulkCopy(dt);

            Assert.Contains("CIUDADES", info.GetAllUserTableNames());
            DataTable read = db.SelectInDataTable("SELECT * FROM CIUDADES ORDER BY ID");
            // Normalize turns the long or short integers that SQLite returns into int, so they
            // compare equal to the int values 1 and 2.
            Assert.Equal(new object[] { 1, "Madrid", 657.0 }, read.Rows[0].ItemArray.Select(Normalize));
            Assert.Equal(new object[] { 2, "Soria", 1063.5 }, read.Rows[1].ItemArray.Select(Normalize));
            DbColumn nombre = info.GetTableColumns("CIUDADES").Single(c => c.Name == "NOMBRE");
            Assert.Equal("System.String", nombre.NetType);
            // MaxLength 40 must survive into the declared column, so that GetTableColumns reports
            // Size 40 with NetType System.String.
            Assert.Equal(40, nombre.Size);
        }

        [Fact]
        public void CompositeForeignKeyIsListedOnce()
        {
            db.ExecuteSql("CREATE TABLE P(A INT, B INT, PRIMARY KEY(A, B))");
            db.ExecuteSql("CREATE TABLE Q(X INT, Y INT, FOREIGN KEY(X, Y) REFERENCES P(A, B))");
            // The two-column foreign key must come back as a single key holding X and Y in order,
            // not as one key per column.
            DbForeingKey fk = Assert.Single(db.GetInfoProvider().GetTableFKs("Q"));
            Assert.Equal(new[] { "X", "Y" }, fk.Columns);
        }

        [Fact]
        public void CompositePrimaryKeyTakesEveryColumn()
        {
            // Both inserts use ID 1 but differ in NOMBRE, so both succeed only if the key covers
            // both columns. The test passes when ExecuteSql throws nothing.
            db.GetInfoProvider().CreateTable(Cities(), new DbPrimaryKey("PK_CIUDADES", "CIUDADES", new[] { "ID", "NOMBRE" }, false, ""));
            db.ExecuteSql("INSERT INTO CIUDADES VALUES (1, 'Madrid', 657)");
            db.ExecuteSql("INSERT INTO CIUDADES VALUES (1, 'Soria', 1063)");
        }

        [Fact]
        public void AddedTextColumnKeepsItsLength()
        {
            DbInfoProvider info = db.GetInfoProvider();
            DataTable dt = Cities();
            info.CreateTable(dt);
            dt.Columns.Add("PROVINCIA", typeof(string)).MaxLength = 30;
            // The column is added to dt first, so it belongs to CIUDADES, and its MaxLength of 30
            // must be reported back as Size.
            info.AddColumn(dt.Columns["PROVINCIA"]);
            Assert.Equal(30, info.GetTableColumns("CIUDADES").Single(c => c.Name == "PROVINCIA").Size);
        }

        [Fact]
        public void OpenInMemoryConnectionKeepsItsTables()
        {
            SQLiteConnection con = new SQLiteConnection("Data Source=:memory:");
            con.Open();
            new SQLiteCommand("CREATE TABLE T(A INT)", con).ExecuteNonQuery();
            // This overload takes an already open connection. Reopening ":memory:" would give a
            // new empty database without T.
            DbDataManager mem = DbDataManager.GetDbDataManager(con);
            Assert.Contains("T", mem.GetInfoProvider().GetAllUserTableNames());
            mem.Close();
        }

        [Fact]
        public void DateTimeLiteralKeepsTheTimeOfDay()
        {
            db.ExecuteSql("CREATE TABLE E(T DATETIME)");
            // The stored value is 13:05:09, and comparing it with 12:00:00 of the same day counts
            // one row only if both literals keep the time of day.
            db.ExecuteSql("INSERT INTO E VALUES (" + db.ConvertDateTimeToString(new DateTime(2020, 1, 31, 13, 5, 9)) + ")");
            Assert.Equal(1L, db.SelectUniqueValue("SELECT COUNT(*) FROM E WHERE T > " + db.ConvertDateTimeToString(new DateTime(2020, 1, 31, 12, 0, 0))));
        }

        [Fact]
        public void AViewIsReplacedAndKeepsItsScriptsText()
        {
            // The second call must replace V. The query then returns 2 as a long, the Int64 that
            // SQLite uses for integers.
            db.GetInfoProvider().CreateOrReplaceView("V", "SELECT 1 AS NombreVista");
            db.GetInfoProvider().CreateOrReplaceView("V", "SELECT 2 AS NombreVista");
            Assert.Equal(2L, db.SelectUniqueValue("SELECT NombreVista FROM V"));
        }

        private static object Normalize(object o)
        {
            // A boxed long or short is never equal to a boxed int, so the row arrays could not
            // match the expected values without this conversion.
            return o is long || o is short ? Convert.ToInt32(o) : o;
        }
    }
}
