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

        // A wrong argument gives the Excel error value, and an error passes up through the
        // functions that use it.
        [Fact]
        public void WrongArgumentsGiveTheExcelErrorValue()
        {
            object[] values = Evaluate("ROUND(\"abc\",1)", "SUM(A1,1/0)", "SQRT(-4)");
            Assert.Equal("#VALUE!", ((ErrorValue)values[0]).GetText());
            Assert.Equal("#DIV/0!", ((ErrorValue)values[1]).GetText());
            Assert.Equal("#NUM!", ((ErrorValue)values[2]).GetText());
        }
    }
}
