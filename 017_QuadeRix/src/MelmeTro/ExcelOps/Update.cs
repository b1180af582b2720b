/*
 * Updates cells in one row of an Excel worksheet as an RSB operation. Info returns the XML that
 * declares the operation's inputs and outputs. Exec checks the version, the sheet and the RowId,
 * then opens or reuses the workbook session, loads the selected sheet and passes the row to
 * WriteCells. Each failed check throws an error keyed UpdateRowException.
 */
using System;
using System.Runtime.InteropServices;
using QuadeRix;

namespace MelmeTro.ExcelOps
{
	public class Update : ExcelOperationBase, RSBOperation{
		/// <summary>
		/// Auto layout lets the runtime order the fields; the struct carries a single
		/// ExcelCellRange.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct UpdateBuffer{
			internal ExcelCellRange Buffer;
			
		}
		public string Info() {
			string return_v;
			return_v = "<rsb:info desc='Update cells in an Excel worksheet.'><input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' /><input name=file desc='The path to the Excel workbook.'/><input name=sheet desc='The name of the Excel worksheet.' required='true' /><input name=handle          desc='The handle for the Excel file.' /><input name=headerlocation  desc='Location of the column headers.' default='NONE'/><input name=RowId           desc='The index of the row updated to the document.' required='true'/><input name=cell#           desc='The cells you want to update.' required='true' /><input name=value#          desc='The values you want to set to the range.' required='true' /><input name=allowformula    desc='If true, the cell value that starts with the equals sign (=) will be treated as formula.' default='true'/><input name=recalculate     desc='If true, the cell formulas that depend on the changed cells will be recalculated. If not, they will be calculated on the first opening in Excel.' default='true'/><input name=Ignorecalcerror desc='If IgnoreCalcError is set to True any errors that occur due to formula calculation will be ignored. If this happens the formula result may be unreliable but other data will be accurate.' default='false' /><input name=logfile         desc='The log file used to log any errors that occurred during the calculation.' default='' /><input name=CloseFile       desc='Indicates whether to close the file now or wait until the connection is closed.' /><output name=file           desc='The name of the Excel workbook updated.' /><output name=sheet          desc='The name of the Excel worksheet updated.' /><output name=range          desc='The cell range updated.' /></rsb:info>";
			return return_v;
		}
		public void Exec(RSBContext context) {
			string sheetInput;
			int intSetSheet;
			IConnectionLogSink workbook;
			string excelSheetName;
			// The version check comes before any input is read, so an unsupported file gets this
			// branch's message even when the sheet or RowId is also bad.
			if (ExcelOperationBase.IsVersionSupported(context))
			{
				sheetInput = context.GetInput("sheet");
				if (FileUtils.IsNullOrEmpty(sheetInput))
				{
					throw ErrorMessages2.CreateException("UpdateRowException", "You must specify a sheet", new object[0]);
				}
				// A RowId the parser cannot read falls back to -1, so it is rejected together with
				// negative values.
				intSetSheet = FileUtils.ParseIntOrDefault(context.GetInput("RowId"), -1);
				if (intSetSheet < 0)
				{
					throw ErrorMessages2.CreateException("UpdateRowException", "The RowId [{0}] is invalid.", new object[]{intSetSheet});
				}
				// CloseFile is parsed with false as its fallback, and the connection handle and
				// the true flag go to GetWorkbook unchanged.
				workbook = this.GetWorkbook(context, ExcelOperationBase.GetConnectionHandle(context), true, FileUtils.ParseBool(context.GetInput("CloseFile"), false));
				// The direct cast throws if the session is not an ExcelSession, so the later 'as'
				// casts act on a value that has already passed it.
				excelSheetName = this.ParseSheetName(sheetInput, (ExcelSession)workbook);
				((ExcelSession)workbook).LoadSelectedSheet();
				// When ParseSheetName yields nothing, the value from GetDimension stands in for
				// the sheet name, read after the sheet has been loaded.
				if (FileUtils.IsNullOrEmpty(excelSheetName))
				{
					excelSheetName = (workbook as ExcelSession).GetDimension();
				}
				// RowId is reduced by one here, so RowId 5 reaches WriteCells as 4.
				this.WriteCells(workbook as ExcelSession, context, excelSheetName, intSetSheet - 1);
			}
			else
			{
				throw ErrorMessages2.CreateException("UpdateRowException", "This Excel file version is not supported.", new object[0]);
			}
		}
	}
}
