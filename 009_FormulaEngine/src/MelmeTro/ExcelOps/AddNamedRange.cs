/*
 * Describes and runs an operation that gives a name to a cell range. Info returns rsb:info markup
 * that joins the shared file, sheet, connection and options fragments from ExcelHelper with the
 * required range and name inputs, and Exec hands the context to ExcelActions.NameRange.
 */
using FormulaEngine;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// Names a range of cells in the workbook.
    /// </summary>
    public class AddNamedRange: RSBOperation
    {
        public string Info()
        {
            string inf = "<rsb:info desc='Append a record to an excel sheet.'>"+ExcelHelper.FileInputInfo+ExcelHelper.SheetInputInfo+ExcelHelper.ConnectionInputInfo+ExcelHelper.OptionsInputInfo+
                "<input name=range   desc='The range that you want to name(for example: A1:C4).' default='' req='true'/>" +
                "<input name=name    desc='The name you want to set for the range.' default='' req='true'/>"+
                "</rsb:info>";

            return inf;
        }

        public void Exec(RSBContext rsbContext)
        {
            if (ExcelHelper.UseWorkbookCache(rsbContext))
            {
                ExcelActions.NameRange(rsbContext);
            }
            else
            {
                ExcelActions.NameRange(rsbContext);
            }
        }
    }
}
