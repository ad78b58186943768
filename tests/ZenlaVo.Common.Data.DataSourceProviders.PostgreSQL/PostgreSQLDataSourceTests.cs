/*
 * Tests the PostgreSQL data source and database classes against a local server. Each test instance
 * creates its own table with two holders in the constructor and drops it in Dispose. The tests
 * check a command timeout, reading rows by criteria or by the table filter alone, and that after a
 * failed save the edits made before it are still read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tests.DinaMap;
using Xunit;
using ZenlaVo.Common.Data.DataSourceProviders;
using ZenlaVo.Common.Data.Sql;
using ZenlaVo.Common.Data.Sql.Postgre;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.WindsorDependencyResolver;
using ZenlaVo.Common.Types.Cryptography;

namespace Tests.DataSourceProvidersPostgreSQL
{
    /// <summary>
    /// Needs the PostgreSQL server of this machine, a role and a database "zenlavo" (password
    /// "zenlavo"); .ci/run starts it and makes them.
    /// </summary>
    public class PostgreSQLDataSourceTests : IDisposable
    {
        /// <summary>
        /// The password is written in the form Passwords.Encrypt returns rather than as plain text.
        /// </summary>
        private static readonly string ConnectionString =
            "Host=localhost;Port=5432;Database=zenlavo;User Id=zenlavo;Password=" + Passwords.Encrypt("zenlavo");

        /// <summary>
        /// A random suffix of 8 lowercase hex digits keeps tables of separate runs apart; being
        /// lowercase, the unquoted name is stored unchanged and GetTables can find it as written.
        /// </summary>
        private readonly string table = "titular_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// One database object per test instance, used by the constructor, the tests and Dispose.
        /// </summary>
        private readonly PostgreSQLDatabase database = new PostgreSQLDatabase { ConnectionString = ConnectionString };

        public PostgreSQLDataSourceTests()
        {
            using (ISqlConnection con = database.OpenConnection())
            {
                // Two rows, ids 1 and 2, that the tests read by id.
                con.Execute("CREATE TABLE " + table + " (id integer PRIMARY KEY, nombre varchar(20))");
                con.Execute("INSERT INTO " + table + " VALUES (1, 'Ana'), (2, 'Luis')");
            }
        }

        public void Dispose()
        {
            using (ISqlConnection con = database.OpenConnection())
                con.Execute("DROP TABLE " + table);
        }

        [Fact]
        public void AStatementLongerThanTheCommandTimeoutInSecondsIsStopped()
        {
            // The connections log slow and failed statements through the program's logger.
            var container = new WindsorDependencyResolver();
            container.AddComponentInstance(typeof(ILogger), typeof(RecordingLogger), new RecordingLogger());
            // The container holding the recording logger is installed before the connection is
            // opened.
            IoC.Initialize(container);
            // A timeout of 1 second against a 3-second pg_sleep must make the statement fail.
            database.CommandTimeout = 1;
            using (ISqlConnection con = database.OpenConnection())
                Assert.ThrowsAny<Exception>(() => con.Execute("SELECT pg_sleep(3)"));
        }

        [Fact]
        public void RowsOfATableAreReadByTheirColumnValues()
        {
            var source = new PostgreSQLDataSource(null) { ConnectionString = ConnectionString };
            Assert.True(source.Open());
            // The table made by the constructor is listed among the source's tables.
            Assert.Contains(table, source.GetTables());

            var dataSourceTable = new DataSourceTable { Name = table };
            dataSourceTable.AddColumn("nombre");
            // Criteria values come as text, whatever the type of the column.
            var rows = source.GetValues(dataSourceTable, null, null, new[] { "nombre" }, new Dictionary<string, string> { { "id", "2" } });
            // Only id 2 matches, and its name is Luis.
            Assert.Equal("Luis", rows.Single()["nombre"]);
            source.Close();
        }

        /// <summary>
        /// Reads the single row with id 1 of the named table; Single fails unless exactly one row
        /// comes back.
        /// </summary>
        private static DataSourceRow Row(PostgreSQLDataSource source, string name)
        {
            var dataSourceTable = new DataSourceTable { Name = name };
            dataSourceTable.AddColumn("id");
            dataSourceTable.AddColumn("nombre");
            return source.GetValues(dataSourceTable, null, null, new[] { "id", "nombre" }, new Dictionary<string, string> { { "id", "1" } }).Single();
        }

        [Fact]
        public void EditsOfATableStayPendingWhenTheSaveOfTheNextTableFails()
        {
            // The second table shares the random prefix, so it is as unique as the first.
            string other = table + "_b";
            using (ISqlConnection con = database.OpenConnection())
            {
                con.Execute("CREATE TABLE " + other + " (id integer PRIMARY KEY, nombre varchar(20) CHECK (nombre <> 'Nadie'))");
                con.Execute("INSERT INTO " + other + " VALUES (1, 'Eva')");
                // Both tables get the same check, so the failing edit breaks it whichever table is
                // listed second.
                con.Execute("ALTER TABLE " + table + " ADD CHECK (nombre <> 'Nadie')");
            }
            try
            {
                var source = new PostgreSQLDataSource(null) { ConnectionString = ConnectionString };
                Assert.True(source.Open());
                // The tables are saved in the order the source lists them; the later one's edit breaks its check.
                string[] names = source.GetTables().Where(n => n == table || n == other).ToArray();
                // The first table gets a valid edit, and the second gets one its check rejects.
                DataSourceRow first = Row(source, names[0]), second = Row(source, names[1]);
                first["nombre"] = "Ana Mar\u00eda";
                // UpdateValues only records the edit in the source; SaveChanges below is what
                // writes the tables.
                source.UpdateValues((DataSourceTable)first.Table, first);
                second["nombre"] = "Nadie";
                source.UpdateValues((DataSourceTable)second.Table, second);

                Assert.ThrowsAny<Exception>(() => source.SaveChanges());

                // After the failed save, reading through the source still gives the first table's
                // edit.
                Assert.Equal("Ana Mar\u00eda", Row(source, names[0])["nombre"]);
                source.Close();
            }
            finally
            {
                // The extra table is dropped here because Dispose only drops the main one.
                using (ISqlConnection con = database.OpenConnection())
                    con.Execute("DROP TABLE " + other);
            }
        }

        [Fact]
        public void WithoutCriteriaTheTableFilterStillApplies()
        {
            var source = new PostgreSQLDataSource(null) { ConnectionString = ConnectionString };
            Assert.True(source.Open());

            // With no criteria given, only the filter "id = 1" limits the rows, leaving Ana.
            var dataSourceTable = new DataSourceTable { Name = table, WhereCriteria = "id = 1" };
            dataSourceTable.AddColumn("nombre");
            var rows = source.GetValues(dataSourceTable, null, null, new[] { "nombre" }, null);
            Assert.Equal("Ana", rows.Single()["nombre"]);
            source.Close();
        }
    }
}
