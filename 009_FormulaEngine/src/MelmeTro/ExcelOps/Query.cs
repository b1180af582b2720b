/*
 * Exposes the worksheet query operation. Info returns descriptor markup built from shared
 * ExcelHelper input blocks plus query-specific inputs and outputs. Exec sends the context to
 * ExcelActions.QueryRows when the workbook cache is in use and to WorkbookOperations.QueryRows
 * otherwise.
 */
using System.Linq;
using FormulaEngine;

namespace MelmeTro.ExcelOps
{
    public class Query : RSBOperation
    {
        public string Info()
        {
            // Attribute values are quoted with single quotes, so apostrophes inside the param#
            // description are written as the &apos; entity to keep the markup well formed.
            return "<rsb:info "
                + "desc='Queries the specified Excel worksheet.'>"
                + ExcelHelper.FileInputInfo
                + ExcelHelper.SheetInputInfo
                + ExcelHelper.WorksheetNameInput
                + "<input name=query       desc='The SQL query.' required=true />"
                + "<input name=param#      desc='Query parameters, if the query calls for any. Parameters are positional and designated in the query with &apos;?&apos;.' />"
                + "<input name=recalculate     desc='If true, recalcuates the formulas and saves the result before returning values.' default='true'/>"
                + "<input name=Ignorecalcerror desc='If IgnoreCalcError is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' />"
                + "<input name=preevaluateformulas desc='If true the formulas will be parsed from the beginning.' default='false' />"
                + "<input name=logfile desc='The logfile used to log errors occurred during the calculation.' default='' />"
                + "<output name=*          desc='Dependent on the content of the sheet and the query specified. If column headers are present they will be used to name the output attributes.' />"
                + "<output name=meta:row desc='The index of the row in the excel document.'/></rsb:info>";
        }

        public void Exec(RSBContext rsbContext)
        {
            // Both branches receive the same context; the cache check alone decides which
            // implementation reads it, and nothing is returned to the caller.
            if (ExcelHelper.UseWorkbookCache(rsbContext))
            {
              ExcelActions.QueryRows(rsbContext);
            }
            else
            {
              WorkbookOperations.QueryRows(rsbContext);
            }
            return;
        }
    }
}
