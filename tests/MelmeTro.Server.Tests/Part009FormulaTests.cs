using FormulaEngine;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part009FormulaTests
    {
        // Sets each formula into column B of a new workbook's first sheet and reads back what the
        // recalculation engine computed.
        private static object[] Evaluate(params string[] formulas)
        {
            ExcelWorkbook workbook = new ExcelWorkbook();
            Worksheet sheet = workbook.GetSheet(0);
            sheet.SetCellValueByRef("A1", 2.0);
            sheet.SetCellValueByRef("A2", 3.5);
            sheet.SetCellValueByRef("A3", 10.0);
            for (int i = 0; i < formulas.Length; i++)
                sheet.SetCellTextByRef("B" + (i + 1), formulas[i]);
            workbook.GetCalcEngine().ProcessQueue(true);
            object[] values = new object[formulas.Length];
            for (int i = 0; i < formulas.Length; i++)
                values[i] = sheet.GetCellByRef("B" + (i + 1)).GetValue();
            return values;
        }

        [Fact]
        public void FormulasEvaluateToTheirKnownValues()
        {
            object[] values = Evaluate("SUM(A1:A3)", "ROUND(2.345,2)", "DATE(2024,3,15)", "ROUND(SUM(A1:A2)*A3/3,1)", "SUMIF(A1:A3,\">3\")");
            Assert.Equal(15.5, values[0]);
            Assert.Equal(2.35, values[1]);
            Assert.Equal(new System.DateTime(2024, 3, 15), values[2]);
            Assert.Equal(18.3, values[3]);
            Assert.Equal(13.5, values[4]);
        }

        // Functions at the edges of their arguments: ATAN2 takes x, then y; DATE rolls a month or
        // day outside its range over; FIND of an empty text gives the start position; SUBSTITUTE
        // of instance 0 is a wrong argument; STDEV is a known function.
        [Fact]
        public void FunctionsGiveExcelsResultsAtTheEdgesOfTheirArguments()
        {
            object[] values = Evaluate("ATAN2(1,0)", "ATAN2(0,2)", "DATE(2024,13,1)", "DATE(2024,3,0)", "FIND(\"\",\"abc\",2)", "SUBSTITUTE(\"abc\",\"b\",\"x\",0)", "STDEV(A1:A3)");
            Assert.Equal(0.0, values[0]);
            Assert.Equal(System.Math.PI / 2, (double)values[1], 12);
            Assert.Equal(new System.DateTime(2025, 1, 1), values[2]);
            Assert.Equal(new System.DateTime(2024, 2, 29), values[3]);
            Assert.Equal(2.0, System.Convert.ToDouble(values[4]));
            Assert.Equal("#VALUE!", ((ErrorValue)values[5]).GetText());
            Assert.Equal(4.25, System.Math.Round((double)values[6], 2));
        }

        // WEEKDAY's return type 2 numbers Monday 1 through Sunday 7; 7 Jan 2024 is a Sunday.
        [Fact]
        public void WeekdayTypeTwoGivesSevenForSunday()
        {
            object[] values = Evaluate("WEEKDAY(DATE(2024,1,7),2)", "WEEKDAY(DATE(2024,1,8),2)");
            Assert.Equal(7.0, System.Convert.ToDouble(values[0]));
            Assert.Equal(1.0, System.Convert.ToDouble(values[1]));
        }

        // Texts are compared as Excel compares them, ignoring letter case: "abc" = "ABC" is true.
        [Fact]
        public void TextComparisonsIgnoreLetterCase()
        {
            object[] values = Evaluate("\"abc\"=\"ABC\"", "\"abc\"<>\"ABC\"", "\"ABC\"<=\"abc\"", "\"abc\">\"ABC\"");
            Assert.Equal(new object[] { true, false, true, false }, values);
        }

        // Serial 1 is 1 Jan 1900, serial 45292 is 1 Jan 2024, and 1904 serial 0 is 1 Jan 1904.
        [Fact]
        public void SerialNumbersReadAsTheirExcelDates()
        {
            object[] values = Evaluate("DAY(1)", "MONTH(1)", "DAY(45292)");
            Assert.Equal(1.0, System.Convert.ToDouble(values[0]));
            Assert.Equal(1.0, System.Convert.ToDouble(values[1]));
            Assert.Equal(1.0, System.Convert.ToDouble(values[2]));
            Assert.Equal(new System.DateTime(1904, 1, 1), DateHelper.FromSerialDate(0, true));
        }

        // A sum range wider than the tested range is cut to the tested range's width, so each
        // tested cell pairs with the cell in the sum range's first column on its row.
        [Fact]
        public void SumIfCutsAWiderSumRangeToTheTestedRangesWidth()
        {
            ExcelWorkbook workbook = new ExcelWorkbook();
            Worksheet sheet = workbook.GetSheet(0);
            sheet.SetCellValueByRef("A1", 2.0);
            sheet.SetCellValueByRef("A2", 3.5);
            sheet.SetCellValueByRef("A3", 10.0);
            sheet.SetCellValueByRef("C1", 1.0);
            sheet.SetCellValueByRef("C2", 2.0);
            sheet.SetCellValueByRef("C3", 3.0);
            sheet.SetCellValueByRef("D1", 100.0);
            sheet.SetCellValueByRef("D2", 200.0);
            sheet.SetCellValueByRef("D3", 300.0);
            sheet.SetCellTextByRef("B1", "SUMIF(A1:A3,\">3\",C1:D3)");
            workbook.GetCalcEngine().ProcessQueue(true);
            Assert.Equal(5.0, sheet.GetCellByRef("B1").GetValue());
        }

        // A function name that is also a cell reference (LOG10) reads that cell when no "(" follows.
        [Fact]
        public void AFunctionNameWithoutParenthesesIsACellReference()
        {
            ExcelWorkbook workbook = new ExcelWorkbook();
            Worksheet sheet = workbook.GetSheet(0);
            sheet.SetCellValueByRef("LOG10", 4.0);
            sheet.SetCellTextByRef("B1", "LOG10*2");
            workbook.GetCalcEngine().ProcessQueue(true);
            Assert.Equal(8.0, sheet.GetCellByRef("B1").GetValue());
        }

        // A sum range on other rows than the tested range is read from its own top-left cell.
        [Fact]
        public void SumIfReadsTheSumRangeFromItsTopLeftCell()
        {
            ExcelWorkbook workbook = new ExcelWorkbook();
            Worksheet sheet = workbook.GetSheet(0);
            sheet.SetCellValueByRef("A1", 2.0);
            sheet.SetCellValueByRef("A2", 3.5);
            sheet.SetCellValueByRef("A3", 10.0);
            sheet.SetCellValueByRef("C2", 1.0);
            sheet.SetCellValueByRef("C3", 2.0);
            sheet.SetCellValueByRef("C4", 3.0);
            sheet.SetCellTextByRef("B1", "SUMIF(A1:A3,\">3\",C2:C4)");
            workbook.GetCalcEngine().ProcessQueue(true);
            Assert.Equal(5.0, sheet.GetCellByRef("B1").GetValue());
        }

        // A matching row whose sum cell holds text is skipped, not turned into a value error.
        [Fact]
        public void SumIfSkipsATextSumCell()
        {
            ExcelWorkbook workbook = new ExcelWorkbook();
            Worksheet sheet = workbook.GetSheet(0);
            sheet.SetCellValueByRef("A1", 5.0);
            sheet.SetCellValueByRef("A2", 6.0);
            sheet.SetCellValueByRef("C1", "n/a");
            sheet.SetCellValueByRef("C2", 2.0);
            sheet.SetCellTextByRef("B1", "SUMIF(A1:A2,\">3\",C1:C2)");
            workbook.GetCalcEngine().ProcessQueue(true);
            Assert.Equal(2.0, sheet.GetCellByRef("B1").GetValue());
        }

        // A wildcard criterion matches the whole text, not only its start.
        [Fact]
        public void SumIfWildcardMatchesTheWholeText()
        {
            ExcelWorkbook workbook = new ExcelWorkbook();
            Worksheet sheet = workbook.GetSheet(0);
            sheet.SetCellValueByRef("A1", "abc");
            sheet.SetCellValueByRef("A2", "abcd");
            sheet.SetCellValueByRef("A3", "axc");
            sheet.SetCellValueByRef("C1", 1.0);
            sheet.SetCellValueByRef("C2", 10.0);
            sheet.SetCellValueByRef("C3", 100.0);
            sheet.SetCellTextByRef("B1", "SUMIF(A1:A3,\"a?c\",C1:C3)");
            workbook.GetCalcEngine().ProcessQueue(true);
            Assert.Equal(101.0, sheet.GetCellByRef("B1").GetValue());
        }

        // A sorted lookup returns the last of equal keys and still reaches a key that sits after
        // a text cell at the end of the range.
        [Fact]
        public void SortedLookupFindsTheLastKeyOfTheRange()
        {
            ExcelWorkbook workbook = new ExcelWorkbook();
            Worksheet sheet = workbook.GetSheet(0);
            object[] keys = { 1.0, 5.0, 5.0, 1.0, "x", 7.0 };
            string[] names = { "a", "b", "c", "d", "e", "f" };
            for (int i = 0; i < keys.Length; i++)
            {
                sheet.SetCellValueByRef("A" + (i + 1), keys[i]);
                sheet.SetCellValueByRef("B" + (i + 1), names[i]);
            }
            sheet.SetCellTextByRef("C1", "VLOOKUP(5,A1:B3,2,TRUE)");
            sheet.SetCellTextByRef("C2", "VLOOKUP(7,A4:B6,2,TRUE)");
            workbook.GetCalcEngine().ProcessQueue(true);
            Assert.Equal("c", sheet.GetCellByRef("C1").GetValue());
            Assert.Equal("f", sheet.GetCellByRef("C2").GetValue());
        }

        // A wrong argument gives the Excel error value, and an error passes up through the
        // functions that use it; a text repeated past 32767 characters is a wrong argument too.
        [Fact]
        public void WrongArgumentsGiveTheExcelErrorValue()
        {
            object[] values = Evaluate("ROUND(\"abc\",1)", "SUM(A1,1/0)", "SQRT(-4)", "REPT(\"ab\",2000000000)");
            Assert.Equal("#VALUE!", ((ErrorValue)values[0]).GetText());
            Assert.Equal("#DIV/0!", ((ErrorValue)values[1]).GetText());
            Assert.Equal("#NUM!", ((ErrorValue)values[2]).GetText());
            Assert.Equal("#VALUE!", ((ErrorValue)values[3]).GetText());
        }

        // A workbook file is opened as the provider opens it: its zip entries, shared strings and
        // sheet markup are read, and the formula stored in the sheet is evaluated.
        [Fact]
        public void FormulasOfAWorkbookFileEvaluate()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid() + ".xlsx");
            try
            {
                // An empty zip archive (its end record only) that the package then writes into.
                System.IO.File.WriteAllBytes(file, new byte[] { 0x50, 0x4B, 5, 6, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
                ZipPackage zip = new ZipPackage(file);
                {
                    Add(zip, "[Content_Types].xml", "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"xml\" ContentType=\"application/xml\"/></Types>");
                    Add(zip, "xl/workbook.xml", "<?xml version=\"1.0\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Data\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                    Add(zip, "xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/><Relationship Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings\" Target=\"sharedStrings.xml\"/></Relationships>");
                    Add(zip, "xl/sharedStrings.xml", "<?xml version=\"1.0\"?><sst xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><si><t>Total &amp; more</t></si></sst>");
                    Add(zip, "xl/worksheets/sheet1.xml", "<?xml version=\"1.0\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData><row r=\"1\"><c r=\"A1\"><v>4</v></c><c r=\"B1\" t=\"s\"><v>0</v></c></row><row r=\"2\"><c r=\"A2\"><v>6</v></c><c r=\"B2\"><f>SUM(A1:A2)*2</f><v>0</v></c></row></sheetData></worksheet>");
                }
                ExcelWorkbook workbook = new ExcelWorkbook();
                workbook.ParseOptions("LoadSheet=true");
                workbook.OpenFile(file);
                Worksheet sheet = workbook.GetSheetByName("Data");
                workbook.GetCalcEngine().ProcessQueue(true);
                Assert.Equal("Total & more", sheet.GetCellByRef("B1").GetValue());
                Assert.Equal(20.0, sheet.GetCellByRef("B2").GetValue());
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        private static void Add(ZipPackage zip, string name, string text)
        {
            zip.WriteEntry(name, System.Text.Encoding.UTF8.GetBytes(text));
        }
    }
}
