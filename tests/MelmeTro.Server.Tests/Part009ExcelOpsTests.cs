using System;
using System.IO;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part009ExcelOpsTests
    {
        // A workbook is created with its header row, rows are appended by header name (one holds a
        // formula whose text needs escaping in the sheet markup), and a query of the sheet reads
        // them back below the header, the formula evaluated.
        [Fact]
        public void RowsAppendedToANewWorkbookAreReadBack()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Stock", "columnnames", "item,qty");
                var appended = Engine.Call("excelAppend", "file", file, "sheet", "Stock", "headerlocation", "TOP", "recalculate", "true",
                    "cell", "item", "value", "pen", "cell", "qty", "value", "3");
                Engine.Call("excelAppend", "file", file, "sheet", "Stock", "headerlocation", "TOP", "allowformula", "true", "recalculate", "true", "cell", "item", "value", "ink", "cell", "qty", "value", "=A2&\"!\"");
                Assert.Equal("Stock", appended[0]["sheet"]);

                var read = Engine.Call("excelQuery", "file", file, "sheet", "Stock", "headerlocation", "TOP", "recalculate", "true", "connectionid", file, "query", "SELECT * FROM Stock");
                Assert.Equal(2, read.Count);
                Assert.Equal("pen", read[0]["item"]);
                Assert.Equal("3", read[0]["qty"]);
                Assert.Equal("ink", read[1]["item"]);
                Assert.Equal("pen!", read[1]["qty"]);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
