using System;
using System.Data.Common;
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
}
