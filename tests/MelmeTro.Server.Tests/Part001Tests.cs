using System;
using System.IO;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part001Tests
    {
        // The ExcelOps operations run from melmetro.exe on a workbook they make: excelCreate writes
        // the header row, excelAppend adds rows, excelQuery runs SQL on the sheet and excelDeleteRow
        // removes a row by its ID (an input named in capitals, as the operation reads it).
        [Fact]
        public void ExcelOperationsRunFromTheConsole()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part001-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string stdout, stderr;
                Assert.Equal(0, Part028Tests.RunConsole(dir, out stdout, out stderr, "excelCreate", "-file", "book.xlsx", "-sheet", "S", "-columnnames", "item,qty"));
                foreach (string[] row in new[] { new[] { "pen", "3" }, new[] { "ink", "5" } })
                    Assert.Equal(0, Part028Tests.RunConsole(dir, out stdout, out stderr, "excelAppend", "-file", "book.xlsx", "-sheet", "S", "-headerlocation", "TOP", "-cell", "item", "-value", row[0], "-cell", "qty", "-value", row[1]));
                Assert.Equal(0, Part028Tests.RunConsole(dir, out stdout, out stderr, "excelQuery", "-file", "book.xlsx", "-sheet", "S", "-connectionid", "c", "-query", "SELECT item FROM S WHERE qty > 4", "@json"));
                Assert.Equal("{\"items\":[{\"item\":\"ink\"}]}", stdout.Trim());
                Assert.Equal(0, Part028Tests.RunConsole(dir, out stdout, out stderr, "excelDeleteRow", "-file", "book.xlsx", "-sheet", "S", "-ID", "2", "-count", "1", "@json"));
                Assert.Contains("\"rss:description\":\"1 rows deleted from S\"", stdout);
                Assert.Equal(0, Part028Tests.RunConsole(dir, out stdout, out stderr, "excelQuery", "-file", "book.xlsx", "-sheet", "S", "-connectionid", "c", "-query", "SELECT item, qty FROM S", "@json"));
                Assert.Equal("{\"items\":[{\"item\":\"ink\",\"qty\":\"5\"}]}", stdout.Trim());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A list grown by TrimTo holds nulls, which its text shows as empty entries.
        [Fact]
        public void AListHoldingNullsIsWrittenAsText()
        {
            App.Operations.ObjectList list = new App.Operations.ObjectList();
            list.Add("a");
            list.TrimTo(2);
            Assert.Equal("[a, ]", list.ToString());
            App.Operations.TypedList<string> typed = new App.Operations.TypedList<string>();
            typed.Append(null);
            Assert.Equal("[]", typed.ToString());
        }
    }
}
