/*
 * Exposes a delete-rows operation. Info returns rsb:info markup that lists its inputs (file,
 * sheet, connection, row, the one-based start ID, count, recalculation, error-ignoring, formula
 * pre-evaluation and log file options) and its file and sheet outputs. Exec performs the deletion
 * only when the workbook cache is in use.
 */
using MelmeTro;

using FormulaEngine;

namespace MelmeTro.ExcelOps
{
	public class DeleteRow: RSBOperation
	{
		public string Info()
		{
			return
			"<rsb:info desc='Delete the row by ID in an Excel worksheet.'>"	+
				ExcelHelper.FileInputInfo																	+
				ExcelHelper.SheetInputInfo																		+
				ExcelHelper.ConnectionInputInfo																		+
				ExcelHelper.RowInputInfo																		+
				"<input name=ID     desc='The start row index to de deleted from the document. "	+
				"Starts from 1.' required='true'/>"													+
				"<input name=count  desc='The count of rows to be deleted from the document.' "	+
				"required='true'/>"														        +
				"<input name=recalculate     desc='If true, the cell formulas that depend on the changed "	+
				"cells will be recalculated. If not, they will be calculated on the first opening in "	+
                "Excel.' default='true'/>"                                                                      +
                "<input name=Ignorecalcerror desc='If IgnoreCalcError is set to True the provider will " +
                "ignore any errors that occur due to formula calculation. If this happens the formula " +
                "result may be unreliable but other data will be accurate.' default='false' />" +
                "<input name=preevaluateformulas desc='If true the formulas will be parsed from the beginning.' default='false' />" +
                "<input name=logfile desc='The logfile used to log errors occurred during the calculation.' default='' />" +
				"<output name=file   desc='The name of Excel workbook updated.'/>"					+
				"<output name=sheet  desc='The name of the Excel worksheet updated.'/>"				+
			"</rsb:info>";

		}

		public void Exec(RSBContext rsbContext)
		{
            // ExcelActions.DeleteRows is reached only through the workbook cache; otherwise a
            // DateParseException carrying ExcelHelper.UnsupportedOperationMessage is thrown.
            if (ExcelHelper.UseWorkbookCache(rsbContext))
			{
				ExcelActions.DeleteRows(rsbContext);
			}
			else
			{
                throw new DateParseException(ExcelHelper.UnsupportedOperationMessage);
            }
		}
	}
}
