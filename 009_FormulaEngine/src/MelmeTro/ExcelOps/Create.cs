/*
 * Exposes a create-worksheet operation. Info returns rsb:info markup that lists its inputs (file,
 * sheet, connection, overwrite, feed, map:* and columnnames) and its file and sheet outputs. Exec
 * then carries out the operation through one of two paths.
 */
using MelmeTro;


using FormulaEngine;
namespace MelmeTro.ExcelOps
{
	public class Create: RSBOperation
	{
		public string Info()
		{
			// The shared ExcelHelper fragments supply the file, sheet and connection inputs, and
			// sheet is then listed again with its own default.
			return
				"<rsb:info desc='Create a new Excel worksheet and, optionally, populate it using the specified RSS feed.'>"	+
				ExcelHelper.FileInputInfo																			+
				ExcelHelper.SheetInputInfo																			+
				ExcelHelper.ConnectionInputInfo																			+
				"<input name=overwrite   desc='Indicates whether to overwrite the file if it already exists.' "	+
				"value='true,false' def='false'/>"														+
				"<input name=sheet       desc='The name of the Excel worksheet to create inside the workbook.' "	+
				"default='sheet1' required='true'/>"													+
				"<input name=feed        desc='URL to the RSS feed to be inserted into the new Excel worksheet. If not "	+
				"specified an empty spreadsheet is created.'/>"											+
				"<input name=map:*       desc='Column mappings if you wish the column headers in the worksheet to be "	+
				"different from those coming from the feed.'/>"											+
				"<input name=columnnames desc='Comma-separated list of column names if are creating an empty spreadsheet, "	+
				"that is, not specifying &apos;feed&apos;. Column names cannot contain whitespace.'/>"	+
				"<output name=file       desc='The name of Excel workbook updated.' />"							+
				"<output name=sheet      desc='The name of the Excel worksheet to created inside the workbook. May be "	+
				"different from the &apos;sheet&apos; specified if the name conflicts with one already existing.' />"	+
				"</rsb:info>";
		}

		public void Exec(RSBContext rsbContext)
		{
			// When the workbook cache is in use, ExcelActions.CreateWorkbook does the work;
			// otherwise WorkbookOperations.CreateWorksheet does.
			if (ExcelHelper.UseWorkbookCache(rsbContext))
			{
				ExcelActions.CreateWorkbook(rsbContext);
			}
			else
			{
				WorkbookOperations.CreateWorksheet(rsbContext);
			}
		}
	}
}
