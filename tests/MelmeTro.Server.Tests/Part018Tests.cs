using System;
using System.Data.Common;
using System.Data.Odbc;
using System.IO;
using MelmeTro.DbOps;
using Xunit;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// The DbOps operations through the ADO.NET provider System.Data.SQLite on a database file
    /// made for each test.
    /// </summary>
    public class Part018Tests : IDisposable
    {
        private readonly string database = Path.Combine(Path.GetTempPath(), "part018-" + Guid.NewGuid().ToString("N") + ".db");

        public Part018Tests()
        {
            Exec(new NonQuery(), "query", "CREATE TABLE people (id INTEGER, name TEXT)");
            Exec(new NonQuery(), "query", "INSERT INTO people (id, name) VALUES (1, 'Ann')");
        }

        public void Dispose()
        {
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(database), Path.GetFileName(database) + "*"))
                File.Delete(file);
        }

        private OpContext Exec(RSBOperation operation, params string[] inputs)
        {
            OpContext ctx = new OpContext("provider", "System.Data.SQLite", "conn", "Data Source=" + database);
            for (int i = 0; i < inputs.Length; i += 2) ctx.Input.AppendAttr(inputs[i], inputs[i + 1]);
            operation.Exec(ctx);
            return ctx;
        }

        [Fact]
        public void QueryGivesTheRowsOfAParameterizedSelect()
        {
            OpContext ctx = Exec(new Query(), "query", "SELECT name FROM people WHERE id = @id", "paramname", "id", "paramvalue", "1", "returnrows", "AUTO");
            Assert.Single(ctx.Items);
            Assert.Equal("Ann", ctx.Items[0].GetAttr("name"));
        }

        private int Count()
        {
            return Exec(new Query(), "query", "SELECT id FROM people", "returnrows", "AUTO").Items.Count;
        }

        private void InTransaction(string values, string action)
        {
            string id = Exec(new BeginTransaction()).Items[0].GetAttr("transactionid");
            Exec(new Query(), "query", "INSERT INTO people (id, name) VALUES " + values, "returnrows", "AUTO", "transactionid", id);
            Exec(new EndTransaction(), "transactionid", id, "transactionaction", action);
        }

        [Fact]
        public void ATransactionCommitsOrRollsBack()
        {
            InTransaction("(2, 'Bob')", "commit");
            Assert.Equal(2, Count());
            InTransaction("(3, 'Cy')", "rollback");
            Assert.Equal(2, Count());
        }

        [Fact]
        public void ABadStatementGivesItsError()
        {
            DbException e = Assert.ThrowsAny<DbException>(() => Exec(new NonQuery(), "query", "INSERT INTO nowhere VALUES (1)"));
            Assert.Contains("no such table", e.Message);
        }

        [Fact]
        public void ListsTheSchema()
        {
            Exec(new NonQuery(), "query", "CREATE VIEW named AS SELECT name FROM people");
            Assert.Contains(Exec(new ListTables()).Items, i => i.GetAttr("name") == "people");
            Assert.Contains(Exec(new ListViews()).Items, i => i.GetAttr("name") == "named");
            Assert.Equal(2, Exec(new ListColumns(), "table", "people").Items.Count);
        }
    }
    /// <summary>
    /// The DbOps operations through ODBC (unixODBC and the PostgreSQL driver) against a server on
    /// 127.0.0.1:5432 with a database and user melmetro (password melmetro). Where no such server
    /// answers, there is nothing to run.
    /// </summary>
    public class Part018OdbcTests
    {
        private const string conn = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=melmetro";
        private readonly string table = "part018_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private OpContext Exec(RSBOperation operation, params string[] inputs)
        {
            OpContext ctx = new OpContext("provider", "System.Data.Odbc", "conn", conn, "user", "melmetro", "password", "melmetro");
            for (int i = 0; i < inputs.Length; i += 2) ctx.Input.AppendAttr(inputs[i], inputs[i + 1]);
            operation.Exec(ctx);
            return ctx;
        }

        private static bool ServerAnswers()
        {
            try { using (OdbcConnection c = new OdbcConnection(conn + ";UID=melmetro;PWD=melmetro")) c.Open(); return true; }
            catch (Exception) { return false; }
        }

        private int Count()
        {
            return int.Parse(Exec(new Query(), "query", "SELECT count(*) AS n FROM " + table).Items[0].GetAttr("n"));
        }

        [Fact]
        public void TheOperationsRunAgainstAServer()
        {
            if (!ServerAnswers()) return;
            Exec(new NonQuery(), "query", "CREATE TABLE " + table + " (id INTEGER PRIMARY KEY, name VARCHAR(20))");
            try
            {
                Exec(new NonQuery(), "query", "CREATE VIEW " + table + "_v AS SELECT name FROM " + table);
                Exec(new Query(), "query", "INSERT INTO " + table + " VALUES (?, ?)", "paramname", "id", "paramvalue", "1", "paramname", "name", "paramvalue", "Ann");
                Assert.Equal("Ann", Exec(new Query(), "query", "SELECT name FROM " + table + " WHERE id = ?", "paramname", "id", "paramvalue", "1").Items[0].GetAttr("name"));

                string id = Exec(new BeginTransaction()).Items[0].GetAttr("transactionid");
                Exec(new Query(), "query", "INSERT INTO " + table + " VALUES (2, 'Bob')", "transactionid", id);
                Exec(new EndTransaction(), "transactionid", id, "transactionaction", "rollback");
                Assert.Equal(1, Count());

                Assert.Contains(Exec(new ListTables()).Items, i => i.GetAttr("name") == table && i.GetAttr("type") == "TABLE");
                Assert.Contains(Exec(new ListViews()).Items, i => i.GetAttr("name") == table + "_v");
                Assert.Equal(new[] { "id", "name" }, Exec(new ListColumns(), "table", table).Items.ConvertAll(i => i.GetAttr("columnname")));
                Assert.Equal("5", Exec(new Call(), "sp", "{? = call abs(?)}", "inparam:n", "-5", "paramtype:n", "integer").Items[0].GetAttr("retvalue"));

                OdbcException e = Assert.Throws<OdbcException>(() => Exec(new NonQuery(), "query", "INSERT INTO " + table + "_none VALUES (1)"));
                Assert.Contains("does not exist", e.Message);
            }
            finally
            {
                Exec(new NonQuery(), "query", "DROP VIEW IF EXISTS " + table + "_v");
                Exec(new NonQuery(), "query", "DROP TABLE " + table);
            }
        }
    }
}
