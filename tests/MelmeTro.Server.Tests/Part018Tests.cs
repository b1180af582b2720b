using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// The DbOps operations, by name through the engine, through the ADO.NET provider System.Data.SQLite on a database file
    /// made for each test.
    /// </summary>
    public class Part018Tests : IDisposable
    {
        private readonly string database = Path.Combine(Path.GetTempPath(), "part018-" + Guid.NewGuid().ToString("N") + ".db");

        public Part018Tests()
        {
            Exec("dbNonQuery", "query", "CREATE TABLE people (id INTEGER, name TEXT)");
            Exec("dbNonQuery", "query", "INSERT INTO people (id, name) VALUES (1, 'Ann')");
        }

        public void Dispose()
        {
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(database), Path.GetFileName(database) + "*"))
                File.Delete(file);
        }

        private List<Dictionary<string, string>> Exec(string operation, params string[] inputs)
        {
            return Engine.Call(operation, new[] { "provider", "System.Data.SQLite", "conn", "Data Source=" + database }.Concat(inputs).ToArray());
        }

        [Fact]
        public void QueryGivesTheRowsOfAParameterizedSelect()
        {
            Assert.Equal("Ann", Assert.Single(Exec("dbQuery", "query", "SELECT name FROM people WHERE id = @id", "paramname", "id", "paramvalue", "1", "returnrows", "AUTO"))["db:name"]);
        }

        private int Count()
        {
            return Exec("dbQuery", "query", "SELECT id FROM people", "returnrows", "AUTO").Count;
        }

        private void InTransaction(string values, string action)
        {
            string id = Exec("dbBeginTransaction")[0]["transactionid"];
            Exec("dbQuery", "query", "INSERT INTO people (id, name) VALUES " + values, "returnrows", "AUTO", "transactionid", id);
            Exec("dbEndTransaction", "transactionid", id, "transactionaction", action);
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
            Exception e = Assert.ThrowsAny<Exception>(() => Exec("dbNonQuery", "query", "INSERT INTO nowhere VALUES (1)"));
            Assert.Contains("no such table", e.Message);
        }

        [Fact]
        public void ListsTheSchema()
        {
            Exec("dbNonQuery", "query", "CREATE VIEW named AS SELECT name FROM people");
            Assert.Contains(Exec("dbListTables"), i => i["db:name"] == "people");
            Assert.Contains(Exec("dbListViews"), i => i["db:name"] == "named");
            Assert.Equal(2, Exec("dbListColumns", "table", "people").Count);
        }
    }
    /// <summary>
    /// The DbOps operations through ODBC (unixODBC and the PostgreSQL driver) against a server on
    /// 127.0.0.1:5432 with a database and user melmetro (password melmetro), which .ci/run starts.
    /// </summary>
    public class Part018OdbcTests
    {
        private const string conn = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=melmetro";
        private readonly string table = "part018_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private List<Dictionary<string, string>> Exec(string operation, params string[] inputs)
        {
            return Engine.Call(operation, new[] { "provider", "System.Data.Odbc", "conn", conn, "user", "melmetro", "password", "melmetro" }.Concat(inputs).ToArray());
        }

        private int Count()
        {
            return int.Parse(Exec("dbQuery", "query", "SELECT count(*) AS n FROM " + table)[0]["db:n"]);
        }

        [Fact]
        public void TheOperationsRunAgainstAServer()
        {
            Exec("dbNonQuery", "query", "CREATE TABLE " + table + " (id INTEGER PRIMARY KEY, name VARCHAR(20))");
            try
            {
                Exec("dbNonQuery", "query", "CREATE VIEW " + table + "_v AS SELECT name FROM " + table);
                Exec("dbQuery", "query", "INSERT INTO " + table + " VALUES (?, ?)", "paramname", "id", "paramvalue", "1", "paramname", "name", "paramvalue", "Ann");
                Assert.Equal("Ann", Exec("dbQuery", "query", "SELECT name FROM " + table + " WHERE id = ?", "paramname", "id", "paramvalue", "1")[0]["db:name"]);

                string id = Exec("dbBeginTransaction")[0]["transactionid"];
                Exec("dbQuery", "query", "INSERT INTO " + table + " VALUES (2, 'Bob')", "transactionid", id);
                Exec("dbEndTransaction", "transactionid", id, "transactionaction", "rollback");
                Assert.Equal(1, Count());

                Assert.Contains(Exec("dbListTables"), i => i["db:name"] == table && i["db:type"] == "TABLE");
                Assert.Contains(Exec("dbListViews"), i => i["db:name"] == table + "_v");
                Assert.Equal(new[] { "id", "name" }, Exec("dbListColumns", "table", table).ConvertAll(i => i["db:columnname"]));
                Assert.Equal("5", Exec("dbCall", "sp", "{? = call abs(?)}", "inparam:n", "-5", "paramtype:n", "integer")[0]["db:retvalue"]);

                Exception e = Assert.ThrowsAny<Exception>(() => Exec("dbNonQuery", "query", "INSERT INTO " + table + "_none VALUES (1)"));
                Assert.Contains("does not exist", e.Message);
            }
            finally
            {
                Exec("dbNonQuery", "query", "DROP VIEW IF EXISTS " + table + "_v");
                Exec("dbNonQuery", "query", "DROP TABLE " + table);
            }
        }
    }
}
