using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// The SqliteOps operations, by name through the engine, on a database file made for each test.
    /// </summary>
    public class Part010Tests : IDisposable
    {
        private readonly string database = Path.Combine(Path.GetTempPath(), "part010-" + Guid.NewGuid().ToString("N") + ".db");

        public Part010Tests()
        {
            Exec("sqliteNonQuery", "query", "CREATE TABLE people (id INTEGER, name TEXT)");
            Exec("sqliteNonQuery", "query", "INSERT INTO people (id, name) VALUES (1, 'Ann')");
            Exec("sqliteNonQuery", "query", "INSERT INTO people (id, name) VALUES (2, 'Bob')");
        }

        public void Dispose()
        {
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(database), Path.GetFileName(database) + "*"))
                File.Delete(file);
        }

        private List<Dictionary<string, string>> Exec(string operation, params string[] inputs)
        {
            return Engine.Call(operation, new[] { "database", database }.Concat(inputs).ToArray());
        }

        private List<string> Names(string drivertype)
        {
            return Exec("sqliteSelectRow", "table", "people", "sort", "name", "drivertype", drivertype).ConvertAll(i => i["sqlite:name"]);
        }

        [Fact]
        public void QueryGivesTheRowsOfAParameterizedSelect()
        {
            Assert.Equal("Bob", Assert.Single(Exec("sqliteQuery", "query", "SELECT name FROM people WHERE id = @id", "paramname", "id", "paramvalue", "2", "returnrows", "AUTO"))["sqlite:name"]);
        }

        [Fact]
        public void RowOperationsInsertUpdateSelectAndDelete()
        {
            Assert.Equal("1", Exec("sqliteInsertRow", "table", "people", "rec:id", "3", "rec:name", "Cy")[0]["sqlite:rowsinserted"]);
            Exec("sqliteUpdateRow", "table", "people", "rec:id", "1", "new:name", "Amy");
            Assert.Equal(new[] { "Amy", "Bob", "Cy" }, Names("Native"));
            Assert.Equal("1", Exec("sqliteDeleteRow", "table", "people", "rec:name", "Bob")[0]["sqlite:rowsdeleted"]);
            Assert.Equal(new[] { "Amy", "Cy" }, Names("Managed"));
        }

        // The feed is a script whose items InsertFeed inserts.
        [Fact]
        public void InsertFeedInsertsARowForEachItem()
        {
            string root = Path.Combine(Path.GetTempPath(), "part010-" + Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            try
            {
                File.WriteAllText(Path.Combine(root, "people.rsb"),
                    "<rsb:set attr=\"p.pid\" value=\"3\"/><rsb:set attr=\"p.who\" value=\"Cy\"/><rsb:push item=\"p\"/>" +
                    "<rsb:set attr=\"p.pid\" value=\"4\"/><rsb:set attr=\"p.who\" value=\"Di\"/><rsb:push item=\"p\"/>");
                Assert.Equal("2", Exec("sqliteInsertFeed", "table", "people", "feed", Path.Combine(root, "people.rsb"), "rec:id", "pid", "rec:name", "who")[0]["sqlite:rowsinserted"]);
                Assert.Equal(new[] { "Ann", "Bob", "Cy", "Di" }, Names("Native"));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ListsTheSchema()
        {
            Exec("sqliteNonQuery", "query", "CREATE VIEW named AS SELECT name FROM people");
            foreach (string drivertype in new[] { "Native", "Managed" })
            {
                Assert.Contains(Exec("sqliteListTables", "drivertype", drivertype), i => i["sqlite:name"] == "people");
                Assert.Contains(Exec("sqliteListViews", "drivertype", drivertype), i => i["sqlite:name"] == "named");
                Assert.Equal(new[] { "id", "name" }, Exec("sqliteListColumns", "table", "people", "drivertype", drivertype).ConvertAll(i => i["sqlite:columnname"]));
            }
        }

        [Fact]
        public void ExecuteQueryWithoutAContextGivesAReaderOfTheRows()
        {
            SqliteOpsx.SqliteDatabase crud = new MelmeTro.SqliteOps.SqliteDbCrud(4);
            crud.SetCredentials(null, "Version=3,uri=file:" + database, null, null);
            SqliteOpsx.SqliteCommandBase reader = crud.ExecuteQuery("SELECT name FROM people ORDER BY id");
            Assert.True(reader.Read());
            Assert.Equal("Ann", reader.GetColumnValue(0));
            reader.Close();
        }

        [Fact]
        public void ABadStatementGivesItsError()
        {
            Exception e = Assert.ThrowsAny<Exception>(() => Exec("sqliteQuery", "query", "SELEC name FROM people"));
            Assert.Contains("syntax error", e.Message);
        }

        [Fact]
        public void EnforcedParameterizedQueryRefusesLiterals()
        {
            RSBException e = Assert.ThrowsAny<RSBException>(() => Exec("sqliteQuery", "query", "SELECT name FROM people WHERE id = 1", "enforceparameterizedquery", "true"));
            Assert.Contains("non-parameterized", e.Message);
            Assert.Single(Exec("sqliteQuery", "query", "SELECT name FROM people WHERE id = @id", "paramname", "id", "paramvalue", "1", "enforceparameterizedquery", "true"));
        }

        [Fact]
        public void EnforcedParameterizedQueryRefusesIsAgainstALiteralButNotIsNull()
        {
            RSBException e = Assert.ThrowsAny<RSBException>(() => Exec("sqliteQuery", "query", "SELECT name FROM people WHERE name IS 'Ann'", "enforceparameterizedquery", "true"));
            Assert.Contains("non-parameterized", e.Message);
            Assert.Empty(Exec("sqliteQuery", "query", "SELECT name FROM people WHERE name IS NULL", "enforceparameterizedquery", "true"));
        }
    }
}
