using System;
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
    }
}
