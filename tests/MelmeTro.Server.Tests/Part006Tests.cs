using System;
using System.Data;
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
            System.IO.File.Delete(file);
            Assert.Equal(".xlsx", new MelmeTro.Formatters.getfileext().Format("/tmp/book.xlsx", new string[0]));
            Assert.Equal("a  b", new MelmeTro.Formatters.expandtabs().Format("a\tb", new[] { "2" }));
        }
    }
}
