using System;
using System.IO;
using System.Linq;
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

        // A sheet given with a range ("Stock#A1:B3") and criteria is queried from the table the
        // sheet is loaded into, which bears the sheet's own name.
        [Fact]
        public void CriteriaOnASheetWithARangeQueryTheLoadedSheet()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Stock", "columnnames", "item,qty");
                Engine.Call("excelAppend", "file", file, "sheet", "Stock", "headerlocation", "TOP", "cell", "item", "value", "pen", "cell", "qty", "value", "3");
                Engine.Call("excelAppend", "file", file, "sheet", "Stock", "headerlocation", "TOP", "cell", "item", "value", "ink", "cell", "qty", "value", "5");
                var read = Engine.Call("excelQuery", "file", file, "sheet", "Stock#A1:B3", "headerlocation", "TOP", "query", "", "criteria", "item = 'ink'");
                Assert.Equal("5", read.Single()["qty"]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A range whose header row holds no cells gets the column letters as its header names.
        [Fact]
        public void AnEmptyHeaderRowGivesTheColumnLetters()
        {
            FormulaEngine.ExcelWorkbook workbook = new FormulaEngine.ExcelWorkbook();
            FormulaEngine.Worksheet sheet = workbook.GetSheet(0);
            sheet.SetCellValueByRef("A1", "item");
            sheet.SetCellValueByRef("A3", "pen");
            sheet.SetCellValueByRef("B3", 3.0);
            FormulaEngine.SheetTable table = new FormulaEngine.SheetTable();
            table.SetMode(MelmeTro.ExcelOps.calc.ReadMode.Top);
            table.AttachOwner(sheet);
            table.SetOptions(new FormulaEngine.CellRange(sheet, "A2:B3"));
            Assert.Equal(new[] { "A", "B" }, table.GetHeaders());
        }

        // Every XML part of a created and appended workbook is one well-formed document.
        [Fact]
        public void CreatedWorkbookPartsAreWellFormed()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Stock", "columnnames", "item,qty");
                Engine.Call("excelAppend", "file", file, "sheet", "Stock", "headerlocation", "TOP", "cell", "item", "value", "pen");
                using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(file))
                    foreach (System.IO.Compression.ZipArchiveEntry entry in zip.Entries)
                        using (Stream stream = entry.Open())
                            new System.Xml.XmlDocument().Load(stream);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A formula that gives an error reads back as the error's text.
        [Fact]
        public void FormulaErrorReadsBackAsItsText()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Stock", "columnnames", "item,qty");
                Engine.Call("excelAppend", "file", file, "sheet", "Stock", "headerlocation", "TOP", "allowformula", "true", "recalculate", "true", "cell", "item", "value", "1", "cell", "qty", "value", "=A2/0");
                var read = Engine.Call("excelQuery", "file", file, "sheet", "Stock", "headerlocation", "TOP", "recalculate", "true", "connectionid", file, "query", "SELECT * FROM Stock");
                Assert.Equal("#DIV/0!", read[0]["qty"]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // excelQuery, as the console runs it, needs no -connectionid and binds each -param to a "?".
        [Fact]
        public void ConsoleQueryBindsItsParamsWithoutAConnectionId()
        {
            string dir = Path.Combine(Path.GetTempPath(), "p009-" + Path.GetRandomFileName());
            string file = Path.Combine(dir, "book.xlsx");
            Directory.CreateDirectory(dir);
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Stock", "columnnames", "item,qty");
                Engine.Call("excelAppend", "file", file, "sheet", "Stock", "headerlocation", "TOP", "cell", "item", "value", "pen");
                Engine.Call("excelAppend", "file", file, "sheet", "Stock", "headerlocation", "TOP", "cell", "item", "value", "fig");
                string stdout, stderr;
                Assert.Equal(0, Part028Tests.RunConsole(dir, out stdout, out stderr, "excelQuery", "-file", file, "-sheet", "Stock",
                    "-query", "SELECT item FROM Stock WHERE item = ?", "-param", "fig", "@json"));
                Assert.Equal("{\"items\":[{\"item\":\"fig\"}]}", stdout.Trim());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
