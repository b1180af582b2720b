using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Common.CommandTrees.ExpressionBuilder;
using System.Data.Metadata.Edm;
using System.Data.RSSBus.Excel;
using App.Data.Sql;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part005Tests
    {
        private static string Parse(string sql)
        {
            return CommandNode.Parse(sql).ToSql(NameFormatter.Default);
        }

        [Fact]
        public void SelectKeepsWhereOrderAndLimit()
        {
            Assert.Equal("SELECT [Name], [Age] FROM [Sheet1] WHERE (([Age] > 30) AND ([Name] = 'Bob')) LIMIT 5",
                Parse("SELECT Name, Age FROM Sheet1 WHERE Age > 30 AND Name = 'Bob' LIMIT 5"));
            Assert.Equal("SELECT * FROM [Sheet1] WHERE ([Age] >= 30) ORDER BY [Name] DESC LIMIT 2,5",
                Parse("SELECT * FROM [Sheet1] WHERE Age >= 30 ORDER BY Name DESC LIMIT 2, 5"));
        }

        // A closing ';' ends the statement and is not part of the number before it.
        [Fact]
        public void SemicolonAfterANumberEndsTheStatement()
        {
            Assert.Equal("SELECT * FROM [Sheet1] WHERE ([Age] = 30)", Parse("SELECT * FROM Sheet1 WHERE Age = 30;"));
            Assert.Equal("SELECT * FROM [Sheet1] LIMIT 5", Parse("SELECT * FROM Sheet1 LIMIT 5;"));
        }

        // The provider's dialect takes ORDER BY before GROUP BY; the SQL written for the database
        // puts GROUP BY first, as the database needs it.
        [Fact]
        public void GroupedSelectThroughTheProviderGivesTheGroupsInOrder()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Sheet1", "columnnames", "item,qty");
                foreach (string item in new[] { "pen", "ink", "pen" })
                    Engine.Call("excelAppend", "file", file, "sheet", "Sheet1", "headerlocation", "TOP", "cell", "item", "value", item, "cell", "qty", "value", "1");
                using (ExcelConnection connection = new ExcelConnection("Excel File=" + file))
                {
                    connection.Open();
                    ExcelCommand command = connection.CreateCommand();
                    command.CommandText = "SELECT item, COUNT(*) AS n FROM Sheet1 ORDER BY item DESC GROUP BY item LIMIT 5";
                    string rows = "";
                    using (ExcelDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                            rows += reader.GetString(0) + "=" + Convert.ToInt32(reader[1]) + ";";
                    Assert.Equal("pen=2;ink=1;", rows);
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        // Entity Framework finds the provider services through the provider factory; a command tree
        // over a sheet becomes an ExcelCommand whose statement reads the workbook's rows.
        [Fact]
        public void EntityFrameworkTreeRunsAsAnExcelCommand()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Sheet1", "columnnames", "item,qty");
                Engine.Call("excelAppend", "file", file, "sheet", "Sheet1", "headerlocation", "TOP", "cell", "item", "value", "pen", "cell", "qty", "value", "3");
                Engine.Call("excelAppend", "file", file, "sheet", "Sheet1", "headerlocation", "TOP", "cell", "item", "value", "ink", "cell", "qty", "value", "5");
                using (ExcelConnection connection = new ExcelConnection("Excel File=" + file))
                {
                    DbProviderServices services = DbProviderServices.GetProviderServices(connection);
                    Assert.Same(ExcelProviderServices.Instance, services);
                    EntitySet sheet;
                    MetadataWorkspace workspace = Part003Tests.StoreModel("Sheet1", new[] { "ID", "item", "qty" }, out sheet);
                    DbExpressionBinding binding = sheet.Scan().BindAs("s");
                    DbExpressionBinding filtered = binding.Filter(binding.Variable.Property("item").Equal(DbExpression.FromString("ink"))).BindAs("f");
                    DbExpression projection = filtered.Project(DbExpressionBuilder.NewRow(new[] { new KeyValuePair<string, DbExpression>("q", filtered.Variable.Property("qty")) }));
                    DbCommand command = services.CreateCommandDefinition(Part003Tests.Tree<DbQueryCommandTree>(workspace, DataSpace.SSpace, projection, false)).CreateCommand();
                    Assert.IsType<ExcelCommand>(command);
                    command.Connection = connection;
                    connection.Open();
                    Assert.Equal("5", Convert.ToString(command.ExecuteScalar()));

                    DbExpressionBinding target = sheet.Scan().BindAs("t");
                    TypeUsage text = sheet.ElementType.Properties["qty"].TypeUsage;
                    var setClauses = new List<DbModificationClause>
                    {
                        Part003Tests.Tree<DbSetClause>(target.Variable.Property("item"), DbExpression.FromString("cap")),
                        Part003Tests.Tree<DbSetClause>(target.Variable.Property("qty"), text.Parameter("q")),
                    };
                    DbCommand insert = services.CreateCommandDefinition(Part003Tests.Tree<DbInsertCommandTree>(workspace, DataSpace.SSpace, target, setClauses.AsReadOnly(), null)).CreateCommand();
                    insert.Connection = connection;
                    insert.Parameters["q"].Value = "7";
                    Assert.Equal(1, insert.ExecuteNonQuery());
                    command.CommandText = "SELECT qty FROM Sheet1 WHERE item = 'cap'";
                    Assert.Equal("7", Convert.ToString(command.ExecuteScalar()));
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        // A scan of an asys_ table is found under a take/top limit as it is under a filter.
        [Fact]
        public void AsysTableDetectorFindsTheScanUnderALimit()
        {
            EntitySet sheet;
            MetadataWorkspace workspace = Part003Tests.StoreModel("asys_tables", new[] { "ID", "TableName" }, out sheet);
            DbExpression limited = sheet.Scan().Limit(DbExpression.FromInt32(1));
            Assert.True(new AsysTableDetector().IsAsysOnlyQuery(Part003Tests.Tree<DbQueryCommandTree>(workspace, DataSpace.SSpace, limited, false)));
        }

        [Fact]
        public void DataChangesParseToTheirStatements()
        {
            CommandNode insert = CommandNode.Parse("INSERT INTO Sheet1 (Name, Age) VALUES ('Eve', 41)");
            Assert.IsType<InsertStatement>(insert.Statement);
            Assert.Equal("INSERT INTO [Sheet1] ([Name], [Age]) VALUES ('Eve', 41)", insert.ToSql(NameFormatter.Default));
            Assert.IsType<UpdateStatement>(CommandNode.Parse("UPDATE Sheet1 SET Age = 42 WHERE Name = 'Eve'").Statement);
            Assert.Equal("UPDATE [Sheet1]  SET [Age] = 42 WHERE ([Name] = 'Eve')", Parse("UPDATE Sheet1 SET Age = 42 WHERE Name = 'Eve'"));
            Assert.Equal("DELETE FROM [Sheet1] WHERE ([Name] = 'Eve')", Parse("DELETE FROM Sheet1 WHERE Name = 'Eve'"));
        }

        [Fact]
        public void DefaultValuesInsertParses()
        {
            Assert.Equal("INSERT INTO [t] DEFAULT VALUES", Parse("INSERT INTO t DEFAULT VALUES"));
        }

        // A call with an empty argument list parses to the form it is written in.
        [Fact]
        public void CallWithoutArgumentsParses()
        {
            Assert.Equal("{CALL [p]()}", Parse("CALL p()"));
            Assert.Equal("{CALL [p](?, ?)}", Parse("CALL p(?, ?)"));
        }

        [Fact]
        public void InSubqueryKeepsItsInnerParentheses()
        {
            Assert.Equal("SELECT * FROM [t] WHERE (([a] IN '(SELECT MAX ( b ) FROM u)') AND ([c] = 1))",
                Parse("SELECT * FROM t WHERE a IN (SELECT MAX(b) FROM u) AND c = 1"));
        }

        [Fact]
        public void CacheAndResetStatementsParse()
        {
            Assert.Equal("CACHE [t] WITH TRUNCATE SELECT * FROM [t]", Parse("CACHE WITH TRUNCATE SELECT * FROM [t]"));
            Assert.Equal("RESET MAX CONNECTIONS 4", Parse("RESET MAX CONNECTIONS 4"));
        }

        [Fact]
        public void RejectedStatementsGiveTheParserError()
        {
            Exception e = Assert.ThrowsAny<Exception>(() => CommandNode.Parse("SELEKT * FROM x"));
            Assert.StartsWith("Malformed SQL Statement: Unrecognized keyword: SELEKT", e.Message);
            Assert.ThrowsAny<Exception>(() => CommandNode.Parse("INSERT INTO t (a, b) VALUES (1, 2, 3)"));
        }

        // A null entry of a list is written as an empty entry of its text.
        [Fact]
        public void AListHoldingANullIsWrittenAsText()
        {
            ObjectList list = new ObjectList();
            list.AddItem("a");
            list.AddItem(null);
            Assert.Equal("[a, ]", list.ToString());
        }
    }
}
