using App.Metadata;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// Lists worksheet names. As in Get, ConnectionStringBuilder.up chooses between ExcelSheetOps
    /// and ExcelWorksheet.
    /// </summary>
    public class ListSheets : RSBOperation
    {

        /// <summary>
        /// Describes this operation, its inputs and its outputs.
        /// </summary>
        /// <returns>the description of the operation</returns>
        public string Info()
        {
            string id = @"<rsb:info desc='Lists the worksheets in a specified Excel workbook.'>" +
                ConnectionStringBuilder.csc +
                ConnectionStringBuilder.u + //show xsd
                ConnectionStringBuilder.a +//inline schema
                // Inputs
                "<input name='includecustomnames' desc='determines whether to include the custom names in the result.' def='false'/>" +
                 // Outputs
                 "<output name=sheet" +
                 "  desc='The name of the Excel worksheet. Note that the name ends with $. This is not required when specifying worksheet names to other operations.'" +
                 " required=true/>" +
                 "</rsb:info>";

            return id;
        }


        /// <summary>
        /// executes the request
        /// </summary>
        /// <param name="rsbContext">the Context</param>
        public void Exec(RSBContext rsbContext)
        {
            if (App.Metadata.ConnectionStringBuilder.up(rsbContext))
            {
                App.Metadata.ExcelSheetOps.ListSheetsAndNames(rsbContext);
            }
            else
            {
                // This path pushes only tables whose names end in $. Other tables in the schema
                // are skipped.
                App.Metadata.ExcelWorksheet.ListSheetNames(rsbContext);
            }
        }
    }
}
