/*
 * Declares the operation that returns a worksheet's contents. Info returns an rsb:info description
 * of its inputs and outputs. Exec picks the handler: ExcelActions.AddRow when
 * ExcelHelper.UseWorkbookCache is true for the context, otherwise WorkbookOperations.QueryRows,
 * which reads the sheet through OLE DB.
 */
using MelmeTro;
using FormulaEngine;

namespace MelmeTro.ExcelOps {
    // RSS operations are required to extend from RSBOperation
    public class Get : RSBOperation {

        ///<summary>
        /// Returns information about the operation .
        ///</summary>
        public string Info() {
            // The shared ExcelHelper fragments come first, followed by this operation's own
            // inputs. The headerlocation values listed here are the ones QueryRows switches on
            // after lowercasing, and an empty value there also falls back to TOP.
            return @"<rsb:info desc='Describe the specified Excel worksheet.'>" +
                      ExcelHelper.FileInputInfo +
                      ExcelHelper.SheetInputInfo +
                      ExcelHelper.ConnectionInputInfo +
                      ExcelHelper.RowInputInfo +
                      "<input name=headerlocation  desc='Location of the column headers, if any.' values = 'TOP,LEFT,BOTTOM,RIGHT,NONE,NONEVERTICAL' default='TOP'/>" +
                      "<input name=headernames     desc='Comma-delimited list of column or row headers that you want to use (i.e. firstName, lastName).'/>" +
                      "<input name=recalculate     desc='If true, recalculate the formulas and save the results before returning values.' default='true'/>" +
                      "<input name=Ignorecalcerror desc='If ignorecalcerror is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' />" +
                      "<input name=preevaluateformulas desc='If true the formulas will be parsed from the beginning.' default='false' />" +
                      "<input name=logfile         desc='The logfile used to log errors occurred during the calculation.' default='' />" +
                      "<output name=* desc='Dependent on the content of the sheet and the range specified.'/>" +
                      "<output name=meta:row desc='The index of the row in the excel document.'/>" +
                      "</rsb:info>";
        }

        public void Exec(RSBContext rsbContext) {
            // The cache check decides which code reads the workbook; the context is passed through
            // unchanged to either handler.
            if(ExcelHelper.UseWorkbookCache(rsbContext))
                ExcelActions.AddRow(rsbContext);
            else
                WorkbookOperations.QueryRows(rsbContext);
        }
    }
}
