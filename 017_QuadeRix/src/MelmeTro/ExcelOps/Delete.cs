/*
 * Deletes rows from a worksheet of a workbook reached through a connection handle or a file path.
 * After checking the version, sheet, RowId and count inputs, it gets or creates a session with
 * GetWorkbook and selects the sheet and its range with ParseSheetName. Depending on the header
 * location, it then marks the rows with SetCellPosition or SetSkipRange. Without a RowId, the
 * bounds come from the sheet range merged with the sheet's dimension; with a RowId, the 1-based
 * RowId becomes a 0-based start. The session is then optionally recalculated, and either saved now
 * or kept under its handle, before file and sheet are output.
 */
using MelmeTro;
using QuadeRix;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// Delete streaming operation
    /// </summary>
    public class Delete : ExcelOperationBase, RSBOperation
    {
        /// <summary>
        /// The Info metadata for this operation
        /// </summary>
        public string Info()
        {
            // Inputs the operation advertises; RowId and count are marked required here, but Exec
            // accepts an empty RowId and then ignores count.
            string s = "<rsb:info desc='Delete the row by RowId in an Excel worksheet.'>" +
                        "<input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' />" +
                        "<input name=file desc='The path to the Excel workbook.'/>" +
                        "<input name=sheet desc='The name of the Excel worksheet.' required='true' />" +
                        "<input name=handle          desc='The handle for the Excel file.' />" +
                        "<input name=headerlocation  desc='Location of the column headers.' default='NONE'/>" +
                        "<input name=RowId           desc='The start row index to be deleted from the document. Starts from 1.' required='true'/>" +
                        "<input name=count           desc='The count of rows to be deleted from the document.' required='true'/>" +
                        "<input name=recalculate     desc='If true, the cell formulas that depend on the changed cells will be recalculated. If not, they will be calculated on the first opening in Excel.' default='true'/>" +
                        "<input name=Ignorecalcerror desc='If IgnoreCalcError is set to True any errors that occur due to formula calculation will be ignored. If this happens the formula result may be unreliable but other data will be accurate.' default='false' />" +
                        "<input name=logfile         desc='The log file used to log any errors that occurred during the calculation.' default='' />" +
                        "<input name=CloseFile       desc='Indicates whether to close the file now or wait until the connection is closed.' />" +
                        "<output name=file           desc='The name of the Excel workbook updated.'/>" +
                        "<output name=sheet          desc='The name of the Excel worksheet updated.'/>" +
                      "</rsb:info>";

            return s;
        }

        /// <summary>
        /// Execute this operation instance in the given context.
        /// </summary>
        /// <param name="c">The context of the calling program.</param>
        public void Exec(RSBContext c)
        {
            // Uses the same version rules as Create: an already open handle passes, otherwise
            // version and file are checked.
            if (!IsVersionSupported(c))
                throw ErrorMessages2.CreateException("DeleteRowException", "This Excel file version is not supported.", new object[0]);

            string sheet = c.GetInput("sheet");
            // The sheet is needed because ParseSheetName selects it and raises "Sheet is invalid"
            // when no sheet matches.
            if (FileUtils.IsNullOrEmpty(sheet))
                throw ErrorMessages2.CreateException("DeleteRowException", "You must specify a sheet", new object[0]);

            // Without a RowId the rows of the sheet range are deleted.
            bool noRowId = false;
            // An empty RowId switches to deleting the whole sheet range. In that mode count is not
            // validated.
            if (FileUtils.IsNullOrEmpty(c.GetInput("RowId")))
                noRowId = true;

            int rowId = -1;
            // -1 is the fallback when count is missing.
            int count = FileUtils.ParseIntOrDefault(c.GetInput("count"), -1);

            if (!noRowId)
            {
                rowId = FileUtils.ParseIntOrDefault(c.GetInput("RowId"), -1);
                // Negative RowIds, including the -1 fallback for text that does not parse, are
                // rejected.
                if (rowId < 0)
                    throw ErrorMessages2.CreateException("DeleteRowException", "The RowId [{0}] is invalid.", new object[] { rowId });

                // When a RowId is given, count must be 1 or more.
                if (count <= 0)
                    throw ErrorMessages2.CreateException("DeleteRowException", "The row count to delete from the document was not a positive integer.", new object[0]);
            }

            // create is true, so a session is built when the handle has none. transient equals
            // CloseFile, so a session that will be saved at once is not stored under the handle.
            ExcelSession session = GetWorkbook(c, GetConnectionHandle(c), true, FileUtils.ParseBool(c.GetInput("CloseFile"), false));
            // ParseSheetName selects the sheet as a side effect. It returns the text after '#',
            // the range of a named range, or "" for a plain sheet name; that text is parsed here.
            TextRange range = TextRange.Parse(ParseSheetName(sheet, session));
            session.LoadSelectedSheet();

            HeaderLocation location = ParseHeaderLocation(c.GetInput("headerlocation"));

            if (noRowId)
            {
                // The sheet's dimension fills in whatever bounds the given range leaves unset; an
                // empty range takes the dimension as a whole.
                TextRange dimension = TextRange.Parse(session.GetDimension());
                range = MergeRanges(range, dimension);

                switch (location)
                {
                    // With Left, the first position on the second axis is the header and is kept.
                    // For example, SecondStart 0 with length 5 gives SetCellPosition(1, 4).
                    case HeaderLocation.Left:
                        session.SetCellPosition(range.SecondStart + 1, range.SecondLength() - 1);
                        break;
                    case HeaderLocation.Vertical:
                        session.SetCellPosition(range.SecondStart, range.SecondLength());
                        break;
                    // With Top, the header is the first position on the first axis. For example,
                    // FirstStart 0 with length 10 gives SetSkipRange(1, 9), so the header stays.
                    case HeaderLocation.Top:
                        session.SetSkipRange(range.FirstStart + 1, range.FirstLength() - 1);
                        break;
                    // With None there is no header, so the whole first-axis span is used.
                    case HeaderLocation.None:
                        session.SetSkipRange(range.FirstStart, range.FirstLength());
                        break;
                }
            }
            else
            {
                // RowId counts from 1, hence rowId - 1. For example, RowId 3 with count 2 gives a
                // start of 2 and a length of 2, with the call chosen by header location.
                switch (location)
                {
                    case HeaderLocation.Left:
                    case HeaderLocation.Vertical:
                        session.SetCellPosition(rowId - 1, count);
                        break;
                    case HeaderLocation.Top:
                    case HeaderLocation.None:
                        session.SetSkipRange(rowId - 1, count);
                        break;
                }
            }

            // Recalculation runs only when the input parses as true; the fallback here is false.
            bool recalculate = FileUtils.ParseBool(c.GetInput("recalculate"), false);
            if (recalculate)
                session.Recalculate();

            string file = c.GetInput("file");
            // This is the same CloseFile value that set transient in GetWorkbook, so a session
            // saved here was never cached.
            bool closeFile = FileUtils.ParseBool(c.GetInput("CloseFile"), false);

            if (closeFile)
            {
                // Loading of all sheets is switched off before saving, as ReleaseWorkbook and
                // WriteCells also do.
                session.SetLoadAllSheets(false);
                this.SaveWorkbook(session, file, true);
            }
            else
            {
                // The session stays cached under its handle. Close later calls ReleaseWorkbook,
                // which saves it because IsOpen now reports false.
                session.SetOpen(false);
            }

            c.SetOutput("file", file);
            // The active sheet is the one ParseSheetName selected above.
            c.SetOutput("sheet", session.GetActiveSheetName());

            // The item joins "Updated workbook: " with the file path, and the count input with the
            // active sheet name.
            c.PushItem(PathAndCryptoSupport.JoinPaths<string, string>("Updated workbook: ", file, 441, 414),
                       Asn1BitString.JoinValues<object, object, object>(count, " rows deleted from ", session.GetActiveSheetName(), 80, 48));
        }
    }
}
