/*
 * Creates an Excel workbook file, first checking that the requested version is supported and that
 * an existing file may be replaced. A fresh ExcelSession is built from the logfile input and given
 * the sheet input through SetSheetFilter. When columnnames is supplied, each comma-separated name
 * is handed to the session at row 0 and at a rising column index. SaveWorkbook from
 * ExcelOperationBase then writes the session to the file path, passing the overwrite flag along.
 * No connection handle is involved, so the session never enters the shared session table.
 */
using MelmeTro;
using QuadeRix;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// Create streaming operation
    /// </summary>
    public class Create : ExcelOperationBase, RSBOperation
    {
        /// <summary>
        /// The Info metadata for this operation
        /// </summary>
        public string Info()
        {
            // These are the inputs and outputs the operation advertises. The version input is not
            // read here but by IsVersionSupported in the base class.
            string s = "<rsb:info desc='Create a new Excel worksheet and, optionally, populate it using the specified RSS feed.'>" +
                        "<input name=file desc='The path to the Excel workbook.'/>" +
                        "<input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' />" +
                        "<input name=overwrite   desc='Indicates whether to overwrite the file if it already exists.' value='true,false' default='false'/>" +
                        "<input name=sheet       desc='The name of the Excel worksheet to create inside the workbook.' default='sheet1' required='true'/>" +
                        "<input name=columnnames desc='Comma-separated list of column names if you are creating an empty spreadsheet, that is, not specifying &apos;feed&apos;. Column names cannot contain whitespace.'/>" +
                        "<output name=file       desc='The name of the Excel workbook updated.' />" +
                        "<output name=sheet      desc='The name of the Excel worksheet to be created inside the workbook. May be different from the sheet specified if the name conflicts with one already existing.' />" +
                        "</rsb:info>";

            return s;
        }

        /// <summary>
        /// Execute this operation instance in the given context.
        /// </summary>
        /// <param name="c">The context of the calling program.</param>
        public void Exec(RSBContext c)
        {
            // With no open handle, IsVersionSupported requires the file input, so a missing path
            // fails here before the overwrite check.
            if (!IsVersionSupported(c))
                throw ErrorMessages2.CreateException("CreateException", "This Excel file version is not supported.", new object[0]);

            ExcelSession nf = new ExcelSession(c.GetInput("logfile"));

            object file = c.GetInput("file");
            // false is passed as the fallback, so leaving overwrite unset makes the check below
            // refuse an existing file.
            bool overwrite = FileUtils.ParseBool(c.GetInput("overwrite"), false);

            // Check whether to overwrite the file
            if (FileUtils.FileExists(file as string))
            {
                // Only an existing file combined with overwrite false aborts; a file that does not
                // exist passes whatever overwrite says.
                if (!overwrite)
                    throw ErrorMessages2.CreateException("CreateException", "File exists and overwrite was set to false.", new object[0]);
            }

            nf.SetSheetFilter(c.GetInput("sheet"));

            object columnNames = c.GetInput("columnnames");
            // Starting from an empty array means that, without columnnames, the loop below does
            // nothing and the saved workbook has no column names.
            string[] values = new string[0];

            // If columnnames is specified we will use the names given and ignore the columns in the feed
            if (!FileUtils.IsNullOrEmpty(columnNames as string))
                values = FileUtils.SplitByString(columnNames as string, ",");

            // For "Id,Name,Price", j runs 0 to 2: SetRange(0,0,1,1), SetRange(0,1,1,1) and
            // SetRange(0,2,1,1) each come before SetDateFormat with "Id", "Name" and "Price" in
            // turn.
            for (int j = 0; j < values.Length; j++)
            {
                nf.SetRange(0, j, 1, 1);
                nf.SetDateFormat(values[j]);
            }

            // The user's overwrite value is what reaches SaveWorkbook, which passes it to
            // SetUseSharedStrings before SetQuery(file).
            this.SaveWorkbook(nf, file as string, overwrite);
        }
    }
}
