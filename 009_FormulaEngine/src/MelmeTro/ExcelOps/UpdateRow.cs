/*
 * Exposes the cell update operation. Info returns descriptor markup that combines shared
 * ExcelHelper inputs with range, cell#, value# and calculation options, plus file, sheet and range
 * outputs. Exec routes the context to ExcelActions.UpdateRow when the workbook cache applies and
 * to WorkbookOperations.UpdateCells otherwise.
 */
using FormulaEngine;

namespace MelmeTro.ExcelOps
{
    public class UpdateRow : RSBOperation
    {
        public string Info()
        {
            // Of the operation-specific inputs, only value# is marked required; range is
            // explicitly optional, and allowformula and recalculate default to true.
            return "<rsb:info "
                + "desc='Update cells in an Excel worksheet.'>"
                + ExcelHelper.FileInputInfo
                + ExcelHelper.SheetInputInfo
                + ExcelHelper.WorksheetNameInput
                + ExcelHelper.ModelInput
                + "<input name=range           desc='The range that you want to set(i.e. A1:C1). The range cannot span rows.' required='false' />"
                + "<input name=cell#           desc='The cells you want to update.' />"
                + "<input name=value#          desc='The values you want to set to the range.' required='true' />"
                + "<input name=allowformula    desc='If true, the cell value starts with equal sign(=) will be treated as formula.' default='true'/>"
                + "<input name=recalculate     desc='If true, the cell formulas that depend on the changed cells will be recalculated. If not, they will be calculated on the first opening in Excel.' default='true'/>"
                + "<input name=Ignorecalcerror desc='If IgnoreCalcError is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' />"
                + "<input name=preevaluateformulas desc='If true the formulas will be parsed from the beginning.' default='false' />"
                + "<input name=logfile desc='The logfile used to log errors occurred during the calculation.' default='' />"
        + "<output name=file           desc='The name of Excel workbook updated.' />"
        + "<output name=sheet          desc='The name of the Excel worksheet updated.' />"
        + "<output name=range          desc='The cell range updated.' />"
        + "</rsb:info>";
        }

        public void Exec(RSBContext rsbContext)
        {
            // The two paths use differently named entry points, UpdateRow and UpdateCells, but
            // both receive the same context and nothing is returned.
            if (ExcelHelper.UseWorkbookCache(rsbContext))
            {
              ExcelActions.UpdateRow(rsbContext);
            }
            else
            {
              WorkbookOperations.UpdateCells(rsbContext);
            }
            return;
        }
    }
}
