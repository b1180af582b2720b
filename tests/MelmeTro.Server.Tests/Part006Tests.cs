using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using System.Data.RSSBus.Excel;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part006Tests
    {
        [Fact]
        public void ConnectionStringBuilderReadsSpacedAndCompactKeys()
        {
            ExcelConnectionStringBuilder builder = new ExcelConnectionStringBuilder();
            builder.ConnectionString = "Excel File=/tmp/book.xlsx;Header=false;MaxPrecision=4";
            Assert.Equal("/tmp/book.xlsx", builder.ExcelFile);
            Assert.False(builder.Header);
            Assert.Equal(false, builder["Header"]);
            Assert.Equal("4", builder.GetExtraProperties()["maxprecision"]);
            Assert.Throws<ArgumentException>(() => builder.ConnectionString = "NoSuchKey=1");
        }

        [Fact]
        public void ParameterTypeFollowsItsValue()
        {
            ExcelParameter parameter = new ExcelParameter();
            parameter.Value = 42;
            Assert.Equal(DbType.Int32, parameter.DbType);
            parameter.Value = DateTime.Now;
            Assert.Equal(DbType.DateTime, parameter.DbType);
        }

        [Fact]
        public void FileFormattersLookAtThePath()
        {
            string file = System.IO.Path.GetTempFileName();
            Assert.Equal("yes", new MelmeTro.Formatters.fileexists().Format(file, new[] { "yes", "no" }));
            Assert.Equal("no", new MelmeTro.Formatters.fileexists().Format(file + ".missing", new[] { "yes", "no" }));
            Assert.Equal(System.IO.File.GetLastWriteTime(file).ToString("s"), new MelmeTro.Formatters.filemtime().Format(file, new string[0]));
            System.IO.File.Delete(file);
            Assert.Equal(".xlsx", new MelmeTro.Formatters.getfileext().Format("/tmp/book.xlsx", new string[0]));
            Assert.Equal("a  b", new MelmeTro.Formatters.expandtabs().Format("a\tb", new[] { "2" }));
        }
    
        [Fact]
        public void ExprFormatterEvaluatesItsSelfTestCases()
        {
            string[][] cases = {
                new[] { "12+34+56+78+90", "270" }, new[] { "-15*2+3*(1+2)", "-21" },
                new[] { "1+((2-3)*4/5%(6+7)-8)*9", "-78.2" }, new[] { "-1--1", "0" },
                new[] { "1.1+2.2-3.3*4.4/5.5%6.6", "0.6600000000000001" }, new[] { "~1|2&3^4", "-2" },
                new[] { "true || true && false", "true" }, new[] { "1>=2 || 3!=4 && 5<=5", "true" },
                new[] { "1+2-3* 4/5 >=6<=7>8 <9&&10||11& 12|13**14%15^(16+17)", "true" },
                new[] { "!!!!true+~~~~~2", "-2" }, new[] { "3**3*2", "54" },
            };
            string failed = "";
            foreach (string[] c in cases)
            {
                string result = new MelmeTro.Formatters.expr().Format("", new[] { c[0] });
                if (result != c[1]) failed += c[0] + " gave " + result + "; ";
            }
            Assert.Equal("", failed);
            Exception e = Assert.ThrowsAny<Exception>(() => new MelmeTro.Formatters.expr().Format("", new[] { "1+(2" }));
            Assert.StartsWith("Invalid expression syntax.", e.Message);
        }

        // A minus right after an opening parenthesis negates.
        [Fact]
        public void ExprFormatterNegatesAfterAnOpeningParenthesis()
        {
            Assert.Equal("-4", new MelmeTro.Formatters.expr().Format("", new[] { "2*(-3+1)" }));
        }

        // A workbook made by the Excel operations is opened through the ADO.NET provider: a SELECT
        // returns its rows through a reader and a data adapter, INSERT, UPDATE and DELETE (and the
        // adapter's changes) write the workbook, and GetSchema lists its sheets and columns; a
        // statement the parser rejects, and a workbook that does not exist, give the provider's error.
        [Fact]
        public void ProviderQueriesAndChangesTheRowsOfAWorkbook()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Sheet1", "columnnames", "item,qty");
                Engine.Call("excelAppend", "file", file, "sheet", "Sheet1", "headerlocation", "TOP", "cell", "item", "value", "pen", "cell", "qty", "value", "3");
                Engine.Call("excelAppend", "file", file, "sheet", "Sheet1", "headerlocation", "TOP", "cell", "item", "value", "ink", "cell", "qty", "value", "5");
                using (ExcelConnection connection = new ExcelConnection("Excel File=" + file))
                {
                    connection.Open();
                    ExcelCommand command = connection.CreateCommand();
                    command.CommandText = "SELECT * FROM Sheet1";
                    using (ExcelDataReader reader = command.ExecuteReader())
                    {
                        Assert.True(reader.Read());
                        Assert.Equal("pen", reader["item"]);
                        Assert.Equal(3, Convert.ToInt32(reader["qty"]));
                        Assert.True(reader.Read());
                        Assert.Equal("ink", reader["item"]);
                        Assert.False(reader.Read());
                    }
                    DataTable table = new DataTable();
                    command.CommandText = "SELECT item FROM Sheet1 WHERE qty > @p1";
                    command.Parameters.AddWithValue("@p1", 4);
                    new ExcelDataAdapter(command).Fill(table);
                    Assert.Equal(1, table.Rows.Count);
                    Assert.Equal("ink", table.Rows[0]["item"]);

                    // The data adapter writes a changed row back through the command builder's UPDATE.
                    command.Parameters.Clear();
                    command.CommandText = "SELECT * FROM Sheet1";
                    ExcelDataAdapter adapter = new ExcelDataAdapter(command);
                    new ExcelCommandBuilder(adapter);
                    DataTable sheet = new DataTable();
                    adapter.Fill(sheet);
                    sheet.Rows[1]["qty"] = "6";
                    Assert.Equal(1, adapter.Update(sheet));
                    command.CommandText = "SELECT qty FROM Sheet1 WHERE item = 'ink'";
                    Assert.Equal("6", Convert.ToString(command.ExecuteScalar()));

                    command.Parameters.Clear();
                    command.CommandText = "INSERT INTO Sheet1 (item, qty) VALUES ('cap', 7)";
                    Assert.Equal(1, command.ExecuteNonQuery());
                    command.CommandText = "UPDATE Sheet1 SET qty = @qty WHERE item = @item";
                    command.Parameters.AddWithValue("@item", "pen");
                    command.Parameters.AddWithValue("@qty", 9);
                    Assert.Equal(1, command.ExecuteNonQuery());
                    command.Parameters.Clear();
                    command.CommandText = "DELETE FROM Sheet1 WHERE item = 'ink'";
                    Assert.Equal(1, command.ExecuteNonQuery());
                    command.CommandText = "SELECT item, qty FROM Sheet1";
                    string rows = "";
                    using (ExcelDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                            rows += reader.GetString(0) + "=" + reader.GetInt32(1) + ";";
                    Assert.Equal("pen=9;cap=7;", rows);
                    command.CommandText = "SELECT item FROM Sheet1 ORDER BY item LIMIT 1";
                    Assert.Equal("cap", command.ExecuteScalar());

                    DataTable sheets = connection.GetSchema("Tables");
                    Assert.Equal("Sheet1", sheets.Rows[0]["TABLE_NAME"]);
                    DataTable columns = connection.GetSchema("Columns", new[] { "Sheet1" });
                    Assert.Equal("ID,item,qty", string.Join(",", columns.Rows.Cast<DataRow>().Select(r => (string)r["ColumnName"])));
                    Assert.Equal(typeof(int), columns.Rows[0]["DataType"]);
                    Assert.Equal(typeof(string), columns.Rows[1]["DataType"]);

                    command.CommandText = "SELEC * FROM Sheet1";
                    ExcelException bad = Assert.Throws<ExcelException>(() => command.ExecuteReader());
                    Assert.Contains("Unrecognized keyword: SELEC", bad.Message);
                }
                ExcelException missing = Assert.Throws<ExcelException>(() => new ExcelConnection("Excel File=" + file + ".missing").Open());
                Assert.Contains("does not exist", missing.Message);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        // GetSchema("Columns") without a table lists the columns of every sheet, a name that two
        // sheets share once for each (excelCreate makes one sheet; the second is added as it adds its own).
        [Fact]
        public void ColumnsOfAllSheetsKeepASharedColumnName()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Sheet1", "columnnames", "item,qty");
                FormulaEngine.ExcelWorkbook workbook = new FormulaEngine.ExcelWorkbook();
                workbook.OpenFile(file);
                workbook.SetSheetCount(2);
                workbook.GetSheet(1).LoadXml("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><dimension ref=\"A1\"/><sheetData/></worksheet>");
                workbook.GetSheet(1).SetCellValueByRef("A1", "item");
                workbook.GetSheet(1).SetCellValueByRef("B1", "price");
                workbook.GetSheet(1).FlushSheet();
                workbook.Save();
                using (ExcelConnection connection = new ExcelConnection("Excel File=" + file))
                {
                    connection.Open();
                    DataTable columns = connection.GetSchema("Columns");
                    Assert.Equal("Sheet1.ID,Sheet1.item,Sheet1.qty,Sheet2.ID,Sheet2.item,Sheet2.price", string.Join(",", columns.Rows.Cast<DataRow>().Select(r => r["TableName"] + "." + r["ColumnName"])));
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        // A literal with a quote in it is inserted and matched as the value it stands for.
        [Fact]
        public void LiteralWithAQuoteIsInsertedAndSelected()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Sheet1", "columnnames", "item,qty");
                using (ExcelConnection connection = new ExcelConnection("Excel File=" + file))
                {
                    connection.Open();
                    ExcelCommand command = connection.CreateCommand();
                    command.CommandText = "INSERT INTO Sheet1 (item, qty) VALUES ('it''s', 1)";
                    Assert.Equal(1, command.ExecuteNonQuery());
                    command.CommandText = "SELECT item FROM Sheet1 WHERE item = 'it''s'";
                    Assert.Equal("it's", command.ExecuteScalar());
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        // With a cache database (Cache Location), Auto Cache writes each sheet a query reads into
        // it, a CACHE statement fills a table of it, and Offline answers queries from it alone;
        // Query Cache keeps what a query read in memory for the seconds it gives.
        [Fact]
        public void QueriesAreCachedAndAnsweredOfflineFromTheCache()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            string cache = file + ".db";
            Func<string, string, string> items = (settings, sql) =>
            {
                using (ExcelConnection connection = new ExcelConnection("Excel File=" + file + ";Cache Location=" + cache + ";" + settings))
                {
                    connection.Open();
                    ExcelCommand command = connection.CreateCommand();
                    command.CommandText = sql;
                    if (!sql.StartsWith("SELECT"))
                        return command.ExecuteNonQuery().ToString();
                    string rows = "";
                    using (ExcelDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                            rows += reader["item"] + ";";
                    return rows;
                }
            };
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Sheet1", "columnnames", "item,qty");
                Engine.Call("excelAppend", "file", file, "sheet", "Sheet1", "headerlocation", "TOP", "cell", "item", "value", "pen", "cell", "qty", "value", "3");
                Assert.Equal("pen;", items("Auto Cache=true", "SELECT * FROM Sheet1"));
                Engine.Call("excelAppend", "file", file, "sheet", "Sheet1", "headerlocation", "TOP", "cell", "item", "value", "ink", "cell", "qty", "value", "5");
                Assert.Equal("pen;", items("Offline=true", "SELECT item FROM Sheet1"));
                Assert.Equal("2", items("", "CACHE Sheet1 WITH TRUNCATE SELECT * FROM Sheet1"));
                Assert.Equal("ink;", items("Offline=true", "SELECT item FROM Sheet1 WHERE qty > 4"));
                ExcelException offline = Assert.Throws<ExcelException>(() => items("Offline=true", "DELETE FROM Sheet1"));
                Assert.Contains("Offline", offline.Message);

                // Query Cache: the sheet read by the first query answers the next ones for that
                // many seconds, until the provider itself writes the sheet.
                Assert.Equal("pen;ink;", items("Query Cache=600", "SELECT * FROM Sheet1"));
                Engine.Call("excelAppend", "file", file, "sheet", "Sheet1", "headerlocation", "TOP", "cell", "item", "value", "cap", "cell", "qty", "value", "7");
                Assert.Equal("ink;", items("Query Cache=600", "SELECT * FROM Sheet1 WHERE qty > 4"));
                Assert.Equal("pen;ink;cap;", items("", "SELECT * FROM Sheet1"));
                Assert.Equal("1", items("Query Cache=600", "DELETE FROM Sheet1 WHERE item = 'pen'"));
                Assert.Equal("ink;cap;", items("Query Cache=600", "SELECT * FROM Sheet1"));
                Assert.Throws<ExcelException>(() => items("Query Cache=soon", "SELECT * FROM Sheet1"));
            }
            finally
            {
                System.IO.File.Delete(file);
                System.IO.File.Delete(cache);
            }
        }

        private sealed class Feed : RSBCallback
        {
            public List<Dictionary<string, string>> Items = new List<Dictionary<string, string>>();

            public void FireItem(RSBItem item)
            {
                Items.Add(item.ListAttrs().Distinct().ToDictionary(name => name, name => item.GetAttr(name)));
            }
        }

        // excelado:GetTables, ListTables and GetTableColumns run by name through the engine over the
        // provider's connection; a wrong file gives the operation's error.
        [Fact]
        public void TablesAndColumnsAreListedThroughTheEngine()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p006-" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(dir, "book.xlsx");
            Directory.CreateDirectory(dir);
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Stock", "columnnames", "item,qty");
                Func<string, string[], Feed> call = (operation, inputs) =>
                {
                    Hashtable args = new Hashtable();
                    for (int i = 0; i < inputs.Length; i += 2) args[inputs[i]] = inputs[i + 1];
                    Feed feed = new Feed();
                    using (RSBEngine engine = new RSBEngine(dir, Path.GetDirectoryName(typeof(Part006Tests).Assembly.Location)))
                    {
                        engine.SetResponseCallBack(feed);
                        engine.SetInput(args);
                        engine.Call(operation);
                    }
                    return feed;
                };
                Feed tables = call("exceladoGetTables", new[] { "connectionobject", "Excel File=" + file });
                Assert.Equal("Stock", tables.Items.Single()["tablename"]);
                Assert.Equal("Stock", call("exceladoListTables", new[] { "excelfile", file }).Items.Single()["excelado:tablename"]);
                Feed columns = call("exceladoGetTableColumns", new[] { "connectionobject", "Excel File=" + file, "query:table", "Stock" });
                Assert.Equal(new[] { "item", "qty" }, columns.Items.Select(c => c["columnname"]).Skip(1).ToArray());
                RSBException error = Assert.Throws<RSBException>(() => call("exceladoGetTables", new[] { "connectionobject", "Excel File=" + Path.Combine(dir, "none.xlsx") }));
                Assert.Contains("Unable to get table meta-data", error.GetMessage());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
