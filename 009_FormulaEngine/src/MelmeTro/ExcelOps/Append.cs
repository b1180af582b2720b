/*
 * Appends values to a worksheet: into a given range, from a start cell, or after the last row when
 * range is empty. Info advertises the shared ExcelHelper input fragments plus range, value#,
 * formula and recalculation switches and a log file, with file, sheet and row ID as outputs. Exec
 * chooses the implementation by whether the workbook cache is in use.
 */
using FormulaEngine;

namespace MelmeTro.ExcelOps
{
    public class Append: RSBOperation
    {
        public string Info()
        {
            // The defaults listed here, such as allowformula and recalculate true and
            // ignorecalcerror false, are only markup handed to the host; this class does not apply
            // them itself.
            string inf = "<rsb:info desc='Append a record to an excel sheet.'>"+ExcelHelper.FileInputInfo+ExcelHelper.SheetInputInfo+ExcelHelper.ConnectionInputInfo+ExcelHelper.OptionsInputInfo+
                "<input name=range   desc='The range that you want to set(for example: A1:C4) or the start cell from which you want to append new cells(for example, A1). Leave it empty to append at the end.' default=''/>" +
                "<input name=value#  desc='The values you want to set to the range.' default='' required='true'/>" +
                "<input name=allowformula    desc='If true, the cell value starts with equal sign(=) will be treated as formula.' default='true'/>" +
                "<input name=recalculate     desc='If true, the cell formulas that depend on the changed cells will be recalculated. If not, they will be calculated on the first opening in Excel.' default='true'/>" +
                "<input name=ignorecalcerror desc='If IgnoreCalcError is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' />" +
                "<input name=preevaluateformulas desc='If true the formulas will be parsed from the beginning.' default='false' />" +
                "<input name=logfile desc='The logfile used to log errors occurred during the calculation.' default='' />" +
                "<output name=file   desc='The name of Excel workbook updated.'/>" +
                "<output name=sheet  desc='The name of the Excel worksheet updated.'/>" +
                "<output name=ID  desc='The index of the row appended to the document'/>" +
                "</rsb:info>";

            return inf;
        }

        public void Exec(RSBContext rsbContext)
        {
            // With the cache in use the insert goes through ExcelActions.InsertRow; otherwise
            // WorkbookOperations.InsertRows does it, both receiving the same context.
            if (ExcelHelper.UseWorkbookCache(rsbContext))
            {
                ExcelActions.InsertRow(rsbContext);
            }
            else
            {
                WorkbookOperations.InsertRows(rsbContext);
            }
        }
    }
}
