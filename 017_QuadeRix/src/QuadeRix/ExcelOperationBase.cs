/*
 * Holds the shared state and helpers of the Excel operations. Two static tables keep workbook
 * sessions and per-sheet readers under a connection handle, so a series of operations can work on
 * one open workbook until Close calls ReleaseWorkbook. GetWorkbook creates a session through
 * CreateWorkbook and stores it unless it is transient or has no handle. GetOrCreateSheetHandle
 * caches readers by handle and sheet key. The remaining methods parse inputs such as version,
 * header location, sheet#range and data type; adapt cell names to a row in WriteCells; and convert
 * stored cell values into output text.
 */
using System;
using System.Collections;
using MelmeTro;

namespace QuadeRix
{
    /// <summary>
    /// Shared support for the Excel operations: workbook sessions, sheet readers and cell handling.
    /// </summary>
    public class ExcelOperationBase
    {
        /// <summary>
        /// These version strings are compared against the version input in IsVersionSupported;
        /// VersionInputXml lists the same four values.
        /// </summary>
        private const string Version95 = "95";
        private const string Version97To2003 = "97-2003";
        private const string Version2007 = "2007";
        private const string VersionAuto = "AUTO";
        /// <summary>
        /// GetColumnType compares this against the session's number format category to tell dates
        /// apart from plain numbers.
        /// </summary>
        private const string DateTimeCategory = "Date&Time";

        protected internal const string FileInputXml = "<input name=file desc='The path to the Excel workbook.'/>";
        protected internal const string SheetInputXml = "<input name=sheet desc='The name of the Excel worksheet.' required='true' />";
        protected internal const string VersionInputXml = "<input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' />";
        protected internal const string EmptyXml = "";
        protected internal const string RowsNextTag = "rows@next";

        /// <summary>
        /// Codes 0 to 3 match CellValueType. Code 4 is read as Text by GetColumnType, whereas
        /// CellValueType uses 4 for DateTime.
        /// </summary>
        private const int CellTypeText = 0;
        private const int CellTypeNumber = 1;
        private const int CellTypeBoolean = 2;
        private const int CellTypeOther = 3;
        private const int CellTypeString = 4;

        /// <summary>
        /// When version is AUTO, IsVersionSupported looks up a value derived from the file input in
        /// this list.
        /// </summary>
        private static string[] supportedExtensions = new string[] { ".xlsx", ".xlsm" };
        /// <summary>
        /// FormatValue uses this pattern to render DateTime cells as a date, a literal T, then the
        /// time.
        /// </summary>
        private static DateFormatter dateFormatter = new DateFormatter("yyyy-MM-dd'T'HH:mm:ss.S");
        /// <summary>
        /// Maps a handle to a table from sheet key to reader. The table is static, so all instances
        /// share it, and every access to it in this class holds SyncLock.
        /// </summary>
        private static TypedTable<string, TypedTable<string, SheetReaderBase>> readerHandles = new TypedTable<string, TypedTable<string, SheetReaderBase>>();
        /// <summary>
        /// Maps a handle to its open session. GetWorkbook fills it, ReleaseWorkbook empties it, and
        /// IsVersionSupported looks handles up in it.
        /// </summary>
        private static TypedTable<string, ExcelSession> sessions = new TypedTable<string, ExcelSession>();
        /// <summary>
        /// This is the single lock for both tables; it is protected internal so derived operations
        /// can join it.
        /// </summary>
        protected internal static object SyncLock = new object();

        /// <summary>
        /// Returns the connection handle given by the "handle" input, or else by "ConnectionId".
        /// </summary>
        protected internal static string GetConnectionHandle(RSBContext context)
        {
            // "handle" takes precedence. The result can still be empty, and callers check for that
            // before using it.
            string handle = context.GetInput("handle");
            if (FileUtils.IsNullOrEmpty(handle))
                handle = context.GetInput("ConnectionId");

            return handle;
        }

        /// <summary>
        /// Checks whether the requested Excel version (or the file's extension) is supported.
        /// </summary>
        protected internal static bool IsVersionSupported(RSBContext context)
        {
            string handle = GetConnectionHandle(context);
            // A handle that already has a session passes at once, so later operations on that
            // handle need neither version nor file inputs.
            if (!FileUtils.IsNullOrEmpty(handle) && SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(sessions, handle, 315, 'Š'))
                return true;

            string version = context.GetInput("version");
            string file = FileUtils.ToStringOrEmpty(context.GetInput("file"));
            if (FileUtils.IsNullOrEmpty(file))
                throw ErrorMessages2.CreateException("CreateException", "You must specify an Excel file: Set the ExcelFile property to an .xlsx file.", new object[0]);

            // A version matching 2007 is accepted. With AUTO, acceptance depends on the file's
            // extension. Any other version yields false.
            bool supported = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(version, Version2007, 644, '˸') == 0;
            if (!supported && MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(version, VersionAuto, 146, 'î') == 0)
                supported = Array.IndexOf<string>(supportedExtensions, TransferEventsBase.EncodeValue<string>(file, 'Ȫ', 561)) > -1;

            return supported;
        }

        /// <summary>
        /// Returns the cached sheet reader for the handle, or creates a new one.
        /// </summary>
        protected internal SheetReaderBase GetOrCreateSheetHandle(string sheetKey, string handle, RSBContext context)
        {
            // The cache is consulted only when there is a handle. Without one, each call builds a
            // new reader and stores nothing.
            if (!FileUtils.IsNullOrEmpty(handle))
            {
                lock (SyncLock)
                {
                    if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(readerHandles, handle, 493, 'ƶ') &&
                        SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(readerHandles.Get(handle), sheetKey, 743, 'ʼ'))
                        return readerHandles.Get(handle).Get(sheetKey);
                }
            }

            HeaderLocation location = ParseHeaderLocation(context.GetInput("headerlocation"));
            // create is false, so this returns only a session already cached under the handle and
            // never builds one.
            ExcelSession session = this.GetWorkbook(context, handle, false, false);

            SheetReaderBase reader;
            // ForwardSheetReader is used when a session is open, or when headers are Vertical or
            // Left. Only the remaining cases without a session get a CachedSheetReader.
            if (session != null)
                reader = new ForwardSheetReader(context, handle);
            else if (location == HeaderLocation.Vertical || location == HeaderLocation.Left)
                reader = new ForwardSheetReader(context, handle);
            else
                reader = new CachedSheetReader(context, handle);

            // Each new reader is reset to its starting position before it is cached and returned.
            reader.ResetPosition();

            // Storing the reader lets the next call with the same handle and sheet key return it
            // through the lookup above.
            if (!FileUtils.IsNullOrEmpty(handle))
                StoreHandle(handle, sheetKey, reader);

            return reader;
        }

        /// <summary>
        /// Returns the workbook session for the handle, creating it when requested.
        /// </summary>
        protected internal ExcelSession GetWorkbook(RSBContext context, string handle, bool create, bool transient)
        {
            // The whole method runs under the lock, so the lookup and the insert cannot interleave
            // with another caller's.
            lock (SyncLock)
            {
                if (!FileUtils.IsNullOrEmpty(handle) && SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(sessions, handle, 170, 'ñ'))
                    return sessions.Get(handle);

                if (create)
                {
                    ExcelSession session = CreateWorkbook(context);
                    // Transient and handle-less sessions go only to the caller, who must save
                    // them, as Delete does when CloseFile is true.
                    if (!transient && !FileUtils.IsNullOrEmpty(handle))
                        sessions.Put(handle, session);

                    return session;
                }

                return null;
            }
        }

        /// <summary>
        /// Closes the sheet readers of the handle and saves and releases its workbook.
        /// </summary>
        protected internal void ReleaseWorkbook(string handle)
        {
            lock (SyncLock)
            {
                // Every reader under the handle is closed before the handle's reader table is
                // dropped.
                if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(readerHandles, handle, 922, 'ρ'))
                {
                    ListCursor keys = readerHandles.Get(handle).KeyList();
                    while (keys.HasNext())
                    {
                        SheetReaderBase reader = readerHandles.Get(handle).Get((string)keys.Next());
                        if (reader != null)
                            reader.Close();
                    }

                    readerHandles.RemoveAndGet(handle);
                }

                if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(sessions, handle, 476, 'Ƈ'))
                {
                    ExcelSession session = sessions.Get(handle);
                    // The session is saved only if IsOpen reports false. Operations that defer
                    // closing call SetOpen(false), so their changes are written here. The save
                    // path comes from GetSheetName, which CreateWorkbook set from the file input.
                    session.SetLoadAllSheets(false);
                    if (!session.IsOpen())
                        this.SaveWorkbook(session, session.GetSheetName(), true);

                    // The session is removed whether or not it was saved; an unknown handle leaves
                    // both tables unchanged.
                    sessions.RemoveAndGet(handle);
                }
            }
        }

        /// <summary>
        /// Closes and removes one sheet reader of the handle.
        /// </summary>
        protected internal void RemoveSheetHandle(string sheetKey, string handle)
        {
            lock (SyncLock)
            {
                // The reader is closed and removed only when both the handle and the sheet key are
                // present; otherwise nothing happens.
                if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(readerHandles, handle, 251, '\u00A0') &&
                    SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(readerHandles.Get(handle), sheetKey, 725, 'ʎ'))
                {
                    SheetReaderBase reader = readerHandles.Get(handle).Get(sheetKey);
                    if (reader != null)
                        reader.Close();

                    readerHandles.Get(handle).RemoveAndGet(sheetKey);
                }
            }
        }

        /// <summary>
        /// Stores a sheet reader under the handle.
        /// </summary>
        protected internal void StoreHandle(string handle, string sheetKey, SheetReaderBase reader)
        {
            lock (SyncLock)
            {
                // The inner table is created with the first reader for a handle. Put replaces any
                // reader already stored under the same key, and that reader is not closed here.
                if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(readerHandles, handle, 116, '/'))
                    readerHandles.Put(handle, new TypedTable<string, SheetReaderBase>());

                readerHandles.Get(handle).Put(sheetKey, reader);
            }
        }

        /// <summary>
        /// Writes the "cell", "value" and "dataType" attributes of the input item into the workbook.
        /// </summary>
        protected internal void WriteCells(ExcelSession session, RSBContext context, string range, int rowIndex)
        {
            HeaderLocation location = ParseHeaderLocation(context.GetInput("headerlocation"));
            bool allowFormula = FileUtils.ParseBool(context.GetInput("allowformula"), false);
            // Cell names are rewritten for rowIndex according to the header location; see
            // ResolveCellNames.
            string[] cells = ResolveCellNames(GetInputAttrs(context, "cell"), rowIndex, location);
            string[] values = GetInputAttrs(context, "value");
            string[] dataTypes = GetInputAttrs(context, "dataType");

            if (cells.Length == 0)
                throw ErrorMessages2.CreateException("CoreException", "No cells specified", new object[0]);

            // Every cell needs a value. dataType may be shorter, and cells beyond its length fall
            // back to code 0.
            if (cells.Length != values.Length)
                throw ErrorMessages2.CreateException("CoreException", "The cells and values must match.", new object[0]);

            for (int i = 0; i < cells.Length; i++)
            {
                // When allowformula is true, a value matched against "=" goes to SetDelimiter
                // without its first character, so "=A1+B1" becomes "A1+B1".
                if (values[i] != null && TextHelper2.Matches<string, string>(values[i], "=", 607, 615) && allowFormula)
                {
                    session.SetPassword(cells[i]);
                    session.SetDelimiter(OpmlReader.SliceFrom<string>(values[i], 1, 719, 705));
                }
                else
                {
                    session.SetPassword(cells[i]);
                    // GetInputAttrs always returns an array, so the length check is what actually
                    // decides here.
                    if (dataTypes != null && dataTypes.Length > i)
                        session.SetHeaderRow(GetCellTypeCode(dataTypes[i]));
                    else
                        session.SetHeaderRow(0);

                    session.SetDateFormat(values[i]);
                }
            }

            bool recalculate = FileUtils.ParseBool(context.GetInput("recalculate"), false);
            if (recalculate)
                session.Recalculate();

            string file = context.GetInput("file");
            bool closeFile = FileUtils.ParseBool(context.GetInput("CloseFile"), false);

            // The save-or-defer logic is the same as in Delete: save now with the file input, or
            // mark the session for saving in ReleaseWorkbook.
            if (closeFile)
            {
                session.SetLoadAllSheets(false);
                this.SaveWorkbook(session, file, true);
            }
            else
            {
                session.SetOpen(false);
            }

            context.SetOutput("file", file);
            context.SetOutput("sheet", session.GetActiveSheetName());
            context.SetOutput("range", range);
            // RowId is reported counting from 1, so rowIndex 4 is output as 5.
            context.SetOutput("RowId", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(rowIndex + 1, "", 1016, 1013));
            context.PushItem("Updated workbook: " + file, "Cell updated in " + session.GetActiveSheetName());
        }

        /// <summary>
        /// Creates a new workbook session from the context's inputs.
        /// </summary>
        protected internal ExcelSession CreateWorkbook(RSBContext context)
        {
            // The session is configured from inputs only; no file is read at this point.
            ExcelSession session = new ExcelSession(context.GetInput("logfile"));
            bool ignoreCalcError = FileUtils.ParseBool(context.GetInput("ignorecalcerror"), false);
            string file = context.GetInput("file");
            bool crossSheetReferences = false;

            // Cross-sheet references need every sheet loaded; otherwise SetLoadAllSheets receives
            // false.
            if (FileUtils.ParseBool(context.GetInput("hascrosssheetreferences"), false))
                crossSheetReferences = true;

            session.SetLoadAllSheets(crossSheetReferences);
            session.SetIgnoreCalcErrors(ignoreCalcError);
            // The file path is kept with SetSheetName, and ReleaseWorkbook reads it back through
            // GetSheetName as the save target.
            session.SetSheetName(file);

            return session;
        }

        /// <summary>
        /// SaveWorkbook passes the overwrite flag to SetUseSharedStrings, then the target path to
        /// SetQuery. ReleaseWorkbook, Delete and WriteCells pass true; Create passes its overwrite
        /// input.
        /// </summary>
        protected internal void SaveWorkbook(ExcelSession session, string file, bool overwrite)
        {
            session.SetUseSharedStrings(overwrite);
            session.SetQuery(file);
        }

        /// <summary>
        /// Selects the sheet named by the input (a "sheet#range" value or a named range) and returns the range part.
        /// </summary>
        protected internal string ParseSheetName(string sheet, ExcelSession session)
        {
            string sheetName = sheet;
            string range = "";
            int index = -1;

            // "Sheet1#A1:C5" splits at the first '#' into the sheet "Sheet1" and the range
            // "A1:C5".
            if ((index = SocketSupport.IndexOfChar<string>(sheet, '#', 903, 961)) > -1)
            {
                sheetName = TextCodec.Substring(sheet, 0, index);
                range = TextCodec.TailOfString(sheet, index + 1);
            }
            else
            {
                // Without '#', the input is looked up as a named range; a name that is not found
                // keeps the input as the sheet name and returns "".
                string reference = session.GetNamedRange(sheet);
                if (!FileUtils.IsNullOrEmpty(reference))
                {
                    index = ConnectionHandlerBase2.FindTextIndex<string, string>(reference, "!", 170, 194);
                    // index > 0 requires at least one character before '!', so a reference
                    // starting with '!' is ignored.
                    if (index > 0)
                    {
                        sheetName = TextCodec.Substring(reference, 0, index);
                        // Surrounding single quotes are removed, so "'My Sheet'" becomes "My
                        // Sheet".
                        if (TextHelper2.Matches<string, string>(sheetName, "'", 744, 720) && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(sheetName, "'", 246, 'ë'))
                            sheetName = TextCodec.Substring(sheetName, 1, EncodeStream.GetStringLength<string>(sheetName, 603, 620) - 1);

                        range = FileUtils.FirstNonEmpty(TextCodec.TailOfString(reference, index + 1), "$", "");
                    }
                }
            }

            int i;
            // Sheets are selected in turn through SetStartRow until one matches the name, ignoring
            // case. The loop leaves the matching sheet selected.
            for (i = 0; i < session.GetRowCount(); i++)
            {
                session.SetStartRow(i);
                if (TextCodec.EqualsIgnoreCase(sheetName, session.GetActiveSheetName()))
                    break;
            }

            // Running past the last index means no sheet matched, and that is an error.
            if (i == session.GetRowCount())
                throw ErrorMessages2.CreateException("CoreException", "Sheet is invalid: {0}", new object[] { sheet });

            return range;
        }

        /// <summary>
        /// Returns the range of a named range, or the name itself.
        /// </summary>
        protected internal string ResolveSheetReference(string name, ExcelSession session)
        {
            // Works like the named-range branch of ParseSheetName, but selects no sheet. It
            // returns the name unchanged when no usable reference exists.
            string reference = session.GetNamedRange(name);
            if (!FileUtils.IsNullOrEmpty(reference))
            {
                int index = ConnectionHandlerBase2.FindTextIndex<string, string>(reference, "!", 106, 2);
                if (index > 0)
                    return FileUtils.FirstNonEmpty(TextCodec.TailOfString(reference, index + 1), "$", "");
            }

            return name;
        }

        /// <summary>
        /// Empty or unrecognised values give None. Middle and Right are never returned, and
        /// "nonevertical" is the text that gives Vertical.
        /// </summary>
        protected internal HeaderLocation ParseHeaderLocation(string value)
        {
            if (!FileUtils.IsNullOrEmpty(value))
            {
                string location = TransferEventsBase.EncodeValue<string>(value, 'ǽ', 486);

                if (MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(location, "top", 351, 'ģ') == 0)
                    return HeaderLocation.Top;

                if (MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(location, "none", 44, 'P') == 0)
                    return HeaderLocation.None;

                if (MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(location, "left", 219, '§') == 0)
                    return HeaderLocation.Left;

                if (MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(location, "nonevertical", 619, 'ȗ') == 0)
                    return HeaderLocation.Vertical;
            }

            return HeaderLocation.None;
        }

        /// <summary>
        /// Other and any unlisted value are reported as "string".
        /// </summary>
        protected internal string GetTypeName(CellValueType type)
        {
            switch (type)
            {
                case CellValueType.Text:
                    return "string";
                case CellValueType.Number:
                    return "double";
                case CellValueType.Boolean:
                    return "bool";
                case CellValueType.DateTime:
                    return "datetime";
                default:
                    return "string";
            }
        }

        /// <summary>
        /// "datetime" maps to the number code because Excel stores dates as serial numbers. Empty
        /// or unknown types give the text code.
        /// </summary>
        protected internal int GetCellTypeCode(string dataType)
        {
            if (FileUtils.IsNullOrEmpty(dataType))
                return CellTypeText;

            if (TextCodec.EqualsIgnoreCase(dataType, "double") || TextCodec.EqualsIgnoreCase(dataType, "datetime"))
                return CellTypeNumber;

            if (TextCodec.EqualsIgnoreCase(dataType, "bool"))
                return CellTypeBoolean;

            return CellTypeText;
        }

        /// <summary>
        /// Makes the header names unique by appending a number to repeated names.
        /// </summary>
        protected internal string[] DistinctHeaders(string[] headers)
        {
            // The keys record the final header names, so a later header that happens to equal an
            // earlier renamed one is numbered as well.
            KeyValueStore<string, string> seen = new KeyValueStore<string, string>();

            for (int i = 0; i < headers.Length; i++)
            {
                string header = headers[i];
                string key = TransferEventsBase.EncodeValue<string>(header, 'ϭ', 1014);
                int suffix = 0;

                // The suffix counts up from 1 until the key derived from the header and the suffix
                // has not been seen.
                while (seen.ContainsKey(key))
                    key = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(TransferEventsBase.EncodeValue<string>(header, '\0', 27), suffix = suffix + 1, 137, 132);

                if (suffix > 0)
                    header = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(header, suffix, 685, 672);

                // The input array is changed in place and also returned.
                headers[i] = header;
                seen.Set(TransferEventsBase.EncodeValue<string>(header, 'Φ', 957), "");
            }

            return headers;
        }

        /// <summary>
        /// Fills the unset bounds of the range from the given default range.
        /// </summary>
        protected internal TextRange MergeRanges(TextRange range, TextRange defaults)
        {
            // A negative bound means unset. For example, FirstStart 2 with the other bounds at -1,
            // against defaults covering 0 to 9, keeps the start of 2 and takes the rest from the
            // defaults.
            if (range.IsEmpty())
            {
                range = defaults;
            }
            else
            {
                if (range.FirstStart < 0)
                    range.FirstStart = defaults.FirstStart;

                if (range.FirstEnd < 0)
                    range.FirstEnd = defaults.FirstEnd;

                if (range.SecondStart < 0)
                    range.SecondStart = defaults.SecondStart;

                if (range.SecondEnd < 0)
                    range.SecondEnd = defaults.SecondEnd;
            }

            return range;
        }

        /// <summary>
        /// Returns one entry for each occurrence of the attribute on the current input item, in
        /// order; no occurrences give an empty array.
        /// </summary>
        private string[] GetInputAttrs(RSBContext context, string name)
        {
            RSBItem item = context.GetInputItem();
            int count = item.GetAttrCount(name);
            string[] values = new string[count];

            for (int i = 0; i < count; i++)
                values[i] = item.GetAttr(name, i);

            return values;
        }

        /// <summary>
        /// With Top, or with None and a name that is not a valid cell reference, rowIndex + 1 is
        /// appended to text derived from the name, so rowIndex 4 addresses row 5. With Left or
        /// Vertical, the column name of rowIndex replaces the name's first character.
        /// </summary>
        private string[] ResolveCellNames(string[] cells, int rowIndex, HeaderLocation location)
        {
            if (cells.Length <= 0)
                return cells;

            string[] resolved = new string[cells.Length];

            for (int i = 0; i < resolved.Length; i++)
            {
                string cell = cells[i];
                if (cell == null || EncodeStream.GetStringLength<string>(cell, 598, 609) == 0)
                    throw ErrorMessages2.CreateException("CoreException", "The cell name cannot be null", new object[0]);

                switch (location)
                {
                    case HeaderLocation.Top:
                    case HeaderLocation.None:
                        // Under None, a complete reference such as "C7" is used unchanged.
                        if (location == HeaderLocation.None && CellReference2.IsValidCellReference(cell))
                            break;

                        cell = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(TransferEventsBase.EncodeValue<string>(cell, '˻', 736), rowIndex + 1, 28, 17);
                        break;
                    case HeaderLocation.Left:
                    case HeaderLocation.Vertical:
                        cell = PathAndCryptoSupport.JoinPaths<string, string>(CellReference2.ColumnIndexToName(rowIndex), TextCodec.TailOfString(cell, 1), 663, 688);
                        break;
                }

                resolved[i] = cell;
            }

            return resolved;
        }

        /// <summary>
        /// The type code is read from session.GetColumnCount. Code 1 becomes DateTime when the
        /// number format category matches Date&amp;Time, and unknown codes give Text.
        /// </summary>
        public CellValueType GetColumnType(ExcelSession session)
        {
            switch (session.GetColumnCount())
            {
                case CellTypeText:
                case CellTypeString:
                    return CellValueType.Text;
                case CellTypeBoolean:
                    return CellValueType.Boolean;
                case CellTypeOther:
                    return CellValueType.Other;
                case CellTypeNumber:
                    if (TextHelper2.Matches<string, string>(DateTimeCategory, session.GetNumberFormatCategory(), 878, 857))
                        return CellValueType.DateTime;

                    return CellValueType.Number;
                default:
                    return CellValueType.Text;
            }
        }

        /// <summary>
        /// number is a one-element array that TryParseNumber fills. Unparsable DateTime and Number
        /// values are returned as they came in.
        /// </summary>
        public string FormatValue(string value, CellValueType type, bool use1904Dates)
        {
            double[] number = new double[1];

            switch (type)
            {
                case CellValueType.Boolean:
                    // A Boolean value matched against "0" is FALSE; every other value is TRUE.
                    if (TextHelper2.Matches<string, string>(value, "0", 345, 366))
                        return "FALSE";

                    return "TRUE";
                case CellValueType.DateTime:
                    if (CellReference2.TryParseNumber(value, number))
                        return dateFormatter.Format(CellReference2.ToDateTimeFromSerial(number[0], use1904Dates));

                    return value;
                case CellValueType.Number:
                    if (CellReference2.TryParseNumber(value, number))
                        return number[0].ToString();

                    return value;
                default:
                    return value;
            }
        }

        public static string GenerateId()
        {
            // The id is built from the hash code of a new Guid, formatted with "x", so it carries
            // only an int's worth of the Guid's bits.
            Guid guid = ElementBase.CreateGuid(594, 563);
            int hash = guid.GetHashCode();
            return BotsParser.FormatValue<string>(ref hash, "x", 'ˋ', 723);
        }

        public enum CellValueType : int
        {
            Text = 0,
            Number = 1,
            Boolean = 2,
            Other = 3,
            DateTime = 4,
        }

        /// <summary>
        /// Middle and Right are never produced by ParseHeaderLocation.
        /// </summary>
        public enum HeaderLocation : int
        {
            Top = 0,
            Middle = 1,
            None = 2,
            Left = 3,
            Right = 4,
            Vertical = 5,
        }
    }
}
