/*
 * Exposes worksheet querying as an RSB operation. Info returns descriptor markup built from shared
 * file, sheet and header fragments plus the query's own inputs and outputs. Exec hands the whole
 * context to one of two query implementations.
 */
using System.Data.Common;
using System.Data.OleDb;
using RSBCSharpLib;
using App.Metadata;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// Queries an Excel worksheet.
    ///</summary>
    public class Query : RSBOperation
    {
        /// <summary>
        /// The file, sheet and header inputs come from ConnectionStringBuilder, so changing those
        /// fragments changes every descriptor that concatenates them.
        /// </summary>
        public string Info()
        {
            return "<rsb:info desc='Queries the specified Excel worksheet.'>"
                   + ConnectionStringBuilder.FileInputInfo + ConnectionStringBuilder.SheetInputInfo + ConnectionStringBuilder.HeaderInputInfo
                    + "<input name=query       desc='The SQL query.' required=true /><input name=param#      desc='Query parameters, if the query calls for any. Parameters are positional and designated in the query with &apos;?&apos;.' /><input name=recalculate     desc='If true, recalcuates the formulas and saves the result before returning values.' default='true'/><input name=Ignorecalcerror desc='If IgnoreCalcError is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' /><input name=preevaluateformulas desc='If true the formulas will be parsed from the beginning.' default='false' /><input name=logfile desc='The logfile used to log errors occurred during the calculation.' default='' /><output name=*          desc='Dependent on the content of the sheet and the query specified. If column headers are present they will be used to name the output attributes.' /><output name=meta:row desc='The index of the row in the excel document.'/></rsb:info>";
        }

        /// <summary>
        /// Queries the worksheet.
        /// </summary>
        public void Exec(RSBContext rsbContext)
        {
            // UseNewModel picks the implementation: ExcelSheetOps.QueryToSheet when true,
            // otherwise ExcelWorksheet.QueryRows.
            if (ConnectionStringBuilder.UseNewModel(rsbContext))
            {
                ExcelSheetOps.QueryToSheet(rsbContext);
            }
            else
            {
                ExcelWorksheet.QueryRows(rsbContext);
            }
        }
    }
}
