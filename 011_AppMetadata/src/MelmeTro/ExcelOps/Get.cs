/*
 * Exposes the Get operation: Info returns the XML description of its inputs and outputs, and Exec
 * hands the request context to one of two handlers. Which handler runs depends only on
 * ConnectionStringBuilder.up for that context: true goes to ExcelSheetOps.InsertRow, false to
 * ExcelWorksheet.QueryRows, which reads the headerlocation and headernames inputs described here.
 */
using App.Metadata;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// This class can be used to get the information requested in the sheet
    /// </summary>
    public class Get : RSBOperation
    {
        /// <summary>
        /// Describes this operation, its inputs and its outputs.
        /// </summary>
        /// <returns>the description of the operation</returns>
        public string Info()
        {
            // The description is a single concatenated string, with shared fragments from
            // ConnectionStringBuilder placed before the inputs specific to this operation.
            string id = @"<rsb:info desc='Describe the specified Excel worksheet.'>" +
                ConnectionStringBuilder.csc +
                ConnectionStringBuilder.u + //show xsd
                ConnectionStringBuilder.a +//inline schema
                // Inputs
                ConnectionStringBuilder.W +
                 "<input name=headerlocation" +
                 "  desc='Location of the column headers, if any.' values = 'TOP,LEFT,BOTTOM,RIGHT,NONE,NONEVERTICAL'" +
		 " default='TOP'/>" +
                 "<input name=headernames" +
                 "     desc='Comma-delimited list of column or row headers that you want to use (i.e. firstName, lastName).'/>" +
                 // a boolean value
                 "<input name=recalculate" +
                 "     desc='If true, recalculate the formulas and save the results before returning values.'" +
                 " default='true'/>" +
                 "<input name=Ignorecalcerror" +
                 " desc='If ignorecalcerror is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.'" +
                 " default='false' />" +
                 "<input name=preevaluateformulas" +
                 " desc='If true the formulas will be parsed from the beginning.'" +
                 " default='false' />" +
                 "<input name=logfile" +
                 "         desc='The logfile used to log errors occurred during the calculation.'" +
                 " default='' />" +
                 // Outputs
                 "<output name=* desc='Dependent on the content of the sheet and the range specified.'/>" +
                 "<output name=meta:row desc='The index of the row in the excel document.'/>" +
                 "</rsb:info>";
            return id;
        }

        /// <summary>
        /// executes the request
        /// </summary>
        /// <param name="rsbContext">the Context</param>
        public void Exec(RSBContext rsbContext)
        {
            // Both branches receive the same context and write their results into it; Exec itself
            // returns nothing.
            if (App.Metadata.ConnectionStringBuilder.up(rsbContext))
            {
                App.Metadata.ExcelSheetOps.InsertRow(rsbContext);
            }
            else
            {
                // The declared default of TOP matches QueryRows, which treats a missing or empty
                // headerlocation as top.
                App.Metadata.ExcelWorksheet.QueryRows(rsbContext);
            }
        }
    }
}
