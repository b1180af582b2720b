/*
 * Reads and edits an Excel workbook held by the context's file service through OLE DB: it appends
 * a row, updates cells, queries rows, lists worksheets and creates a worksheet. Each public method
 * copies the workbook's bytes into a local temporary file, points an OleDbConnection at that copy
 * with ExcelHelper.ConnectionString, and runs SQL against a range built by GetSheetRange. The
 * writing methods copy the temporary file back to the service in their finally blocks and then
 * delete it; the reading methods only delete it. QueryRowSink, through TableQueryBase, needs
 * OpenCommand on a connection before FillTable, and CloseConnection afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Data;
using System.Data.OleDb;

using MelmeTro;
using MelmeTro.ExcelOps;

namespace FormulaEngine {
    sealed class WorkbookOperations {

        /// <summary>
        /// Appends one row built from the cell#N/value#N input pairs. The sheet is read once to
        /// find its header row, the names are mapped to positional columns, and DbCrud inserts the
        /// item in APPEND mode over the same connection after its string is rebuilt.
        /// </summary>
        public static void InsertRows(RSBContext context) {
            string[] columns = null;
            IDbConnection connection = new OleDbConnection();
            string sheet = context.GetInput("sheet");
            // GetSheetRange adds the "$" back, so "Sheet1$" and "Sheet1" both become the range
            // "Sheet1$".
            if (sheet.EndsWith("$"))
                sheet = sheet.Substring(0, sheet.Length - 1);
            // Without a folder, Path.GetTempFileName creates an empty file, so the existence check
            // below passes even when nothing is copied. With a folder, a random name is joined on,
            // and no file exists until WriteAllBytes runs.
            string tempFile = context.GetInput("temporaryfolder");
            if (string.IsNullOrEmpty(tempFile))
                tempFile = Path.GetTempFileName();
            else
                tempFile = tempFile + "/" + Path.GetRandomFileName();

            // Inputs are numbered from 1 but stored from index 0, and cells[i] stays paired with
            // values[i]. MatchHeaders keeps the same index in its result.
            int cellCount = context.GetInputCount("cell");
            string[] cells = new string[cellCount];
            string[] values = new string[cellCount];
            for (int i = 0; i < cellCount; i++) {
                cells[i] = context.GetInput("cell#" + (i + 1));
                values[i] = context.GetInput("value#" + (i + 1));
            }
            string file = context.GetInput("file");
            try {
                RSBFileService fileService = (RSBFileService) context.GetService("file.service");
                Stream stream = fileService.Open(file, "r", false);
                try {
                    // An empty source writes nothing, so in the folder case no temporary file
                    // exists and the check below throws.
                    if (stream.Length > 0L) {
                        byte[] data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                        File.WriteAllBytes(tempFile, data);
                    }
                } finally {
                    if (stream != null) {
                        stream.Dispose();
                    }
                }
                if (!File.Exists(tempFile)) {
                    throw new DateParseException("The specified Excel workbook [" + file + "] was not found.");
                }
                connection.ConnectionString = ExcelHelper.ConnectionString(context.GetInput("version"), file, tempFile, "", "1");
                string range = GetSheetRange(sheet);
                string query = "SELECT * FROM [" + range + "]";
                // The range is loaded into a DataTable only to locate headers. FillTable never
                // calls the sink's empty ProcessRow.
                QueryRowSink sink = new QueryRowSink();
                sink.OpenCommand(connection);
                DataTable table = sink.FillTable(query);
                Range excelRange = new Range(context, table);
                // The connection has to be closed here, because OleDbConnection rejects a new
                // ConnectionString while it is open, and the string is replaced before the insert.
                sink.CloseConnection(connection);
                // Only a missing input defaults to "top". An empty string lowercases to "" and
                // reaches the default case, which throws; left, right and vertical layouts are
                // also rejected.
                string headerLocation = (context.GetInput("headerlocation") ?? "top").ToLower();
                switch (headerLocation)
                {
                    case "none":
                        {
                            // "none" passes row -1, "top" passes row 0, and "bottom" passes the
                            // last row index.
                            string[] headers = excelRange.GetColHeaders(table.Columns.Count, -1);
                            columns = MatchHeaders(headers, cells);
                            break;
                        }
                    case "top":
                        {
                            string[] headers = excelRange.GetColHeaders(table.Columns.Count, 0);
                            columns = MatchHeaders(headers, cells);
                            break;
                        }
                    case "bottom":
                        {
                            // With an empty table, Count - 1 is -1, the same argument that "none"
                            // passes.
                            string[] headers = excelRange.GetColHeaders(table.Columns.Count, table.Rows.Count - 1);
                            columns = MatchHeaders(headers, cells);
                            break;
                        }
                    default:
                        throw new RSBException("insert", "The header location [" + context.GetInput("headerlocation") + "] is not support to insert rows.");
                }
                // Only pairs whose name matched a header and whose value is non-empty become
                // attributes. An unmatched name leaves columns[i] null, and that pair is skipped.
                RSBItem item = context.CreateItem();
                for (int i = 0; i < columns.Length; i++) {
                    if (!string.IsNullOrEmpty(columns[i]) && !string.IsNullOrEmpty(values[i])) {
                        item.SetAttr(columns[i], values[i]);
                    }
                }
                // The rebuilt string ends in "0" instead of "1". Replacing it is allowed because
                // the read closed the connection.
                connection.ConnectionString = ExcelHelper.ConnectionString(context.GetInput("version"), file, tempFile, "", "0");
                // "?" is the positional parameter marker OLE DB uses. There is no attribute
                // mapping list.
                DbCrud crud = new DbCrud(context, connection, columns, new string[0], "?", "APPEND");
                crud.InsertWithHeaders(range, item);
                context.SetOutput("file", file);
                context.SetOutput("sheet", sheet);
                context.PushItem("Updated workbook: " + file, "Values appended to " + sheet);
            } catch (OleDbException ex) {
                throw new DateParseException(ex);
            } finally {
                // The connection is closed before the temporary file is read back, so the provider
                // has released the file. The copy-back runs whenever the file exists, whether or
                // not the insert succeeded.
                if (connection != null && connection.State != ConnectionState.Closed) {
                    connection.Close();
                }
                if (File.Exists(tempFile)) {
                    FileStream fileStream = File.OpenRead(tempFile);
                    byte[] data = new byte[fileStream.Length];
                    fileStream.Read(data, 0, data.Length);
                    fileStream.Close();
                    // A zero-length copy is never written over the stored workbook, but it is
                    // still deleted.
                    if (data.Length > 0) {
                        RSBFileService fileService = (RSBFileService) context.GetService("file.service");
                        Stream stream = fileService.Open(file, "w", true);
                        try {
                            stream.Write(data, 0, data.Length);
                        } finally {
                            if (stream != null) {
                                stream.Dispose();
                            }
                        }
                    }
                    File.Delete(tempFile);
                }
            }
        }

        /// <summary>
        /// Maps each requested name to F&lt;n&gt;, where n is the zero-based index of the first
        /// header matching it, ignoring case, plus one. For headers [Id, Name, Qty] and cells [qty,
        /// Color], the result is [F3, null]. With repeated headers, only the first can match.
        /// F-numbers count from the first column of the range that was read, matching the
        /// provider's naming for headerless columns.
        /// </summary>
        public static string [] MatchHeaders(string[] headers, string[] cells) {
            string[] columns = new string[cells.Length];
            for (int i = 0; i < cells.Length; i++) {
                int index = IndexOfHeader(headers, cells[i], true);
                if (index > -1) {
                    columns[i] = "F" + (index + 1);
                }
            }
            string[] result = columns;
            return result;
        }

        /// <summary>
        /// String.Compare returns 0 for equal strings and also when both are null, so a null name
        /// matches a null header. Returns -1 when there is no match.
        /// </summary>
        static int IndexOfHeader(string[] headers, string name, bool ignoreCase) {
            for (int i = 0; i < headers.Length; i++) {
                if (0 == String.Compare(headers[i], name, ignoreCase)) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gives the abstract base a concrete type so OpenCommand, FillTable and CloseConnection
        /// can be used; rows arrive through the DataTable.
        /// </summary>
        sealed class QueryRowSink : TableQueryBase {
            public override void ProcessRow(RSBContext context, int row, string[] names, IDataReader reader) {
            }
        }

        /// <summary>
        /// Pushes one item per worksheet, with the name still ending in "$" as the sheet output. It
        /// only reads, so the temporary copy is deleted and never written back.
        /// </summary>
        public static void ListWorksheets(RSBContext context) {
            OleDbConnection connection = new OleDbConnection();
            string tempFile = context.GetInput("temporaryfolder");
            if (string.IsNullOrEmpty(tempFile))
                tempFile = Path.GetTempFileName();
            else
                tempFile = tempFile + "/" + Path.GetRandomFileName();

            string file = context.GetInput("file");
            try {
                RSBFileService fileService = (RSBFileService)context.GetService("file.service");
                System.IO.Stream stream = fileService.Open(file, "r", false);
                try {
                    // There is no length check here, so an empty source still creates a
                    // zero-length file and the existence check passes.
                    byte[] data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    System.IO.File.WriteAllBytes(tempFile, data);
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                }
                if (!System.IO.File.Exists(tempFile)) {
                    throw new DateParseException("The specified Excel workbook can not be found.");
                }
                connection.ConnectionString = ExcelHelper.ConnectionString(context.GetInput("version"), file, tempFile, "NO", "2");
                connection.Open();
                InformationSchema schema = new InformationSchema();
                int index = 0;
                // Only names ending in "$" are pushed. index counts pushed sheets only, so the
                // labels run WorkSheet: 0, 1, 2 without gaps.
                System.Collections.Generic.IEnumerator<string> tables = schema.GetTables(connection).GetEnumerator();
                try {
                    while (tables.MoveNext()) {
                        string table = tables.Current;
                        if (table.EndsWith("$")) {
                            context.GetOutputItem().ClearAttrs("excel");
                            context.SetOutput("sheet", table);
                            context.PushItem("WorkSheet: " + index, table);
                            index++;
                        }
                    }
                } finally {
                    if (tables != null) {
                        tables.Dispose();
                    }
                }
            } catch (OleDbException ex) {
                throw new DateParseException(ex);
            } finally {
                if (connection != null && connection.State != ConnectionState.Closed) {
                    connection.Close();
                }
                if (File.Exists(tempFile)) {
                    File.Delete(tempFile);
                }
            }
        }

        /// <summary>
        /// Overwrites cells in a given range with the cell#N/value#N pairs. Names map to positional
        /// columns as in InsertRows, and then a single parameterised UPDATE sets the matched
        /// columns. The sheet input must carry a cell range, such as Sheet1$B5:F5 or Sheet1#B5:F5.
        /// </summary>
        public static void UpdateCells(RSBContext context)
        {
            string[] columns = null;
            IDbConnection connection = new OleDbConnection();
            string sheet = context.GetInput("sheet");
            if (sheet.EndsWith("$"))
                sheet = sheet.Substring(0, sheet.Length - 1);
            string tempFile = context.GetInput("temporaryfolder");
            if (string.IsNullOrEmpty(tempFile))
                tempFile = Path.GetTempFileName();
            else
                tempFile = tempFile + "/" + Path.GetRandomFileName();
            int cellCount = context.GetInputCount("cell");
            string[] cells = new string[cellCount];
            string[] values = new string[cellCount];
            for (int i = 0; i < cellCount; i++)
            {
                cells[i] = context.GetInput("cell#" + (i + 1));
                values[i] = context.GetInput("value#" + (i + 1));
            }
            string file = context.GetInput("file");
            try
            {
                RSBFileService fileService = (RSBFileService)context.GetService("file.service");
                Stream stream = fileService.Open(file, "r", false);
                try
                {
                    if (stream.Length > 0L)
                    {
                        byte[] data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                        File.WriteAllBytes(tempFile, data);
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                }
                if (!File.Exists(tempFile))
                {
                    throw new DateParseException("The specified Excel workbook [" + file + "] was not found.");
                }
                connection.ConnectionString = ExcelHelper.ConnectionString(context.GetInput("version"), file, tempFile, "", "1");
                string range = GetSheetRange(sheet);
                string query = "SELECT * FROM [" + range + "]";
                // A range ending in "$" has no cell part. For input "Sheet1", GetSheetRange
                // returns "Sheet1$" and this throws, while "Sheet1$B5:F5" passes.
                if (range.EndsWith("$"))
                {
                    throw new RSBException("update", "The cell range is needed to update. For example, [Sheet1$B5:F5].");
                }
                QueryRowSink sink = new QueryRowSink();
                sink.OpenCommand(connection);
                DataTable table = sink.FillTable(query);
                Range excelRange = new Range(context, table);
                sink.CloseConnection(connection);
                switch ((context.GetInput("headerlocation") ?? "top").ToLower())
                {
                    case "none":
                        {
                            string[] headers = excelRange.GetColHeaders(table.Columns.Count, -1);
                            columns = MatchHeaders(headers, cells);
                            break;
                        }
                    case "top":
                        {
                            string[] headers = excelRange.GetColHeaders(table.Columns.Count, 0);
                            columns = MatchHeaders(headers, cells);
                            break;
                        }
                    case "bottom":
                        {
                            string[] headers = excelRange.GetColHeaders(table.Columns.Count, table.Rows.Count - 1);
                            columns = MatchHeaders(headers, cells);
                            break;
                        }
                }
                string template = "UPDATE [{0}] SET {1}";
                // A new connection object replaces the one CloseConnection already closed, so the
                // finally block only has to close this one.
                connection = new OleDbConnection();
                connection.ConnectionString = ExcelHelper.ConnectionString(context.GetInput("version"), file, tempFile, "", "0");
                connection.Open();
                IDbCommand command = connection.CreateCommand();
                string assignments = "";
                // Markers and parameters are added in the same order because OLE DB matches
                // parameters by position. For columns [F2, F4] and values [a, b] over
                // Sheet1$B5:F5, the text is UPDATE [Sheet1$B5:F5] SET [F2] = ?,[F4] = ? and the
                // parameters are a and b; a null value is sent as "".
                for (int i = 0; i < columns.Length; i++)
                {
                    if (assignments.Length > 0)
                    {
                        assignments += ",";
                    }
                    assignments = assignments + "[" + columns[i] + "] = ?";
                    IDbDataParameter parameter = command.CreateParameter();
                    parameter.Value = values[i] ?? "";
                    command.Parameters.Add(parameter);
                }
                // There is no WHERE clause, so every row of the range gets the values. A one-row
                // range such as B5:F5 limits the change to that row.
                string statement = string.Format(template, range, assignments);
                command.CommandText = statement;
                int updated = command.ExecuteNonQuery();
                context.SetOutput("file", file);
                context.SetOutput("sheet", sheet);
                context.PushItem("Updated workbook: " + file, "Cell updated in " + sheet);
            }
            catch (OleDbException ex)
            {
                throw new DateParseException(ex);
            }
            finally
            {
                if (connection != null && connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
                if (File.Exists(tempFile))
                {
                    FileStream fileStream = File.OpenRead(tempFile);
                    byte[] data = new byte[fileStream.Length];
                    fileStream.Read(data, 0, data.Length);
                    fileStream.Close();
                    if (data.Length > 0)
                    {
                        RSBFileService fileService = (RSBFileService)context.GetService("file.service");
                        Stream stream = fileService.Open(file, "w", true);
                        try
                        {
                            stream.Write(data, 0, data.Length);
                        }
                        finally
                        {
                            if (stream != null)
                            {
                                stream.Dispose();
                            }
                        }
                    }
                    File.Delete(tempFile);
                }
            }
        }

        /// <summary>
        /// Reads a sheet range and pushes its rows, or only its headers, in the layout named by
        /// headerlocation. Optional criteria and orderby inputs become WHERE and ORDER BY clauses.
        /// The temporary copy is deleted and not written back.
        /// </summary>
        public static void QueryRows(RSBContext context) {
            QueryRowSink sink = new QueryRowSink();
            OleDbConnection connection = new OleDbConnection();
            string tempFile = context.GetInput("temporaryfolder");
            if (string.IsNullOrEmpty(tempFile))
                tempFile = Path.GetTempFileName();
            else
                tempFile = tempFile + "/" + Path.GetRandomFileName();

            string file = context.GetInput("file");
            try {
                string sheet = context.GetInput("sheet");
                if (sheet.EndsWith("$"))
                    sheet = sheet.Substring(0, sheet.Length - 1);
                RSBFileService fileService = (RSBFileService)context.GetService("file.service");
                Stream stream = fileService.Open(file, "r", false);
                try {
                    if (stream.Length > 0L) {
                        byte[] data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                        File.WriteAllBytes(tempFile, data);
                    }
                } finally {
                    if (stream != null) {
                        stream.Dispose();
                    }
                }
                if (!File.Exists(tempFile)) {
                    throw new DateParseException("The specified Excel workbook can not be found.");
                }
                string range = GetSheetRange(sheet);
                string headerLocation = context.GetInput("headerlocation");
                // Here an empty string also defaults to "top", unlike InsertRows and UpdateCells.
                if (string.IsNullOrEmpty(headerLocation))
                    headerLocation = "top";
                headerLocation = headerLocation.ToLower();

                bool isQuery = false;
                string criteria = "";
                string orderBy = "";
                criteria = context.GetInput("criteria");
                orderBy = context.GetInput("orderby");
                isQuery = (!string.IsNullOrEmpty(criteria) || !string.IsNullOrEmpty(orderBy));
                // Only "top" uses "YES" in the connection string. Filtering or sorting is refused
                // for every location except top and none.
                if (headerLocation.Equals("top")) {
                    connection.ConnectionString = ExcelHelper.ConnectionString(context.GetInput("version"), file, tempFile, "YES", "1");
                } else {
                    connection.ConnectionString = ExcelHelper.ConnectionString(context.GetInput("version"), file, tempFile, "NO", "1");
                    if (isQuery && !headerLocation.Equals("none")) {
                        throw new RSBException("get", "query is not supported with [" + headerLocation + "] header location");
                    }
                }
                string query = "SELECT * FROM [" + range + "]";
                // The inputs are appended as written. Criteria Qty > 5 with orderby Name gives
                // SELECT * FROM [Sheet1$] WHERE Qty > 5 ORDER BY Name.
                if (isQuery) {
                    if (!string.IsNullOrEmpty(criteria))
                        query = query + " WHERE " + criteria;
                    if (!string.IsNullOrEmpty(orderBy))
                        query = query + " ORDER BY " + orderBy;
                }
                sink.OpenCommand(connection);
                System.Data.DataTable table = sink.FillTable(query);
                sink.CloseConnection(connection);
                Range excelRange = new Range(context, table);
                string[] headerNames = null;
                // The split does not trim, so "a, b" yields "a" and " b". The list is used only by
                // the none and nonevertical layouts.
                if (!string.IsNullOrEmpty(context.GetInput("headernames"))) {
                    headerNames = context.GetInput("headernames").Split(new char[] {
                        ','
                    });
                }
                bool headerOnly = DortaRo.GetAsBool(context.GetInput("headeronly"));
                // A location not listed here matches no case, so nothing is pushed and no error is
                // raised.
                switch (headerLocation) {
                case "top":
                    excelRange.PushTop(headerOnly);
                    break;
                case "bottom":
                    excelRange.PushBottom(headerOnly);
                    break;
                case "none":
                    excelRange.PushHorizontal(headerNames, headerOnly);
                    break;
                case "left":
                    excelRange.PushLeft(headerOnly);
                    break;
                case "right":
                    excelRange.PushRight(headerOnly);
                    break;
                case "nonevertical":
                    excelRange.PushVertical(headerNames, headerOnly);
                    break;
                }
            } catch (OleDbException ex) {
                throw new DateParseException(ex);
            } finally {
                if (connection != null && connection.State != ConnectionState.Closed) {
                    connection.Close();
                }
                if (File.Exists(tempFile)) {
                    File.Delete(tempFile);
                }
            }
        }

        /// <summary>
        /// Adds a worksheet, creating the workbook first when the mapped path is not a valid file.
        /// Columns come from the first item of a named feed or from columnnames. The sheet name is
        /// made unique, DbCrud creates the table in CREATE mode with the map:* attribute names,
        /// each feed item is inserted, and the copy is written back.
        /// </summary>
        public static void CreateWorksheet(RSBContext context)
        {
            string[] columns = null;
            OleDbConnection connection = new OleDbConnection();
            string tempFile = context.GetInput("temporaryfolder");
            if (string.IsNullOrEmpty(tempFile))
                tempFile = Path.GetTempFileName();
            else
                tempFile = tempFile + "/" + Path.GetRandomFileName();

            string file = context.GetInput("file");

            //See if we need to create the file first
            if (!GeneralHelper.IsFileValid(context.MapPath(file)))
            {
                RSBFileService fileService = (RSBFileService)context.GetService("file.service");
                ExcelHelper.CreateWorkbookFile(fileService, context.GetInput("version"), file);
            }

            try
            {
                string feed = context.GetInput("feed");
                string[] mappings = context.GetInputItem().ListAttrs("map:*");

                string sheet = context.GetInput("sheet");
                if (sheet.EndsWith("$"))
                    sheet = sheet.Substring(0, sheet.Length - 1);

                RSBFileService fileService = (RSBFileService)context.GetService("file.service");
                Stream stream = fileService.Open(file, "r", false);
                try
                {
                    if (stream.Length > 0L)
                    {
                        byte[] data = new byte[stream.Length];
                        stream.Read(data, 0, data.Length);
                        File.WriteAllBytes(tempFile, data);
                    }
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                }
                connection.ConnectionString = ExcelHelper.ConnectionString(context.GetInput("version"), file, tempFile, "YES", "2");
                connection.Open();
                InformationSchema schema = new InformationSchema();
                ArrayList existingSheets = new ArrayList();
                System.Collections.Generic.IEnumerator<string> tables = schema.GetTables(connection).GetEnumerator();
                try
                {
                    while (tables.MoveNext())
                    {
                        string table = tables.Current;
                        // TrimEnd strips trailing "$" so that schema names compare with the bare
                        // requested name.
                        existingSheets.Add(table.TrimEnd(new char[] { '$' }));
                    }
                }
                finally
                {
                    if (tables != null)
                    {
                        tables.Dispose();
                    }
                }
                // Appends 1, 2, ... until no existing sheet matches, ignoring case. With sheets
                // Data and data1, a request for Data tries Data, then Data1, and settles on Data2,
                // which is also the name given in the sheet output.
                int suffix = 1;
                string baseName = sheet;
                while (true)
                {
                    bool exists = false;
                    for (int i = 0; i < existingSheets.Count; i++)
                    {
                        if (sheet.Equals(existingSheets[i] as string, StringComparison.InvariantCultureIgnoreCase))
                        {
                            exists = true;
                        }
                    }
                    if (!exists)
                    {
                        break;
                    }
                    sheet = baseName + suffix++;
                }
                // The table is created under the bare name, while rows are inserted under the
                // "$"-suffixed name set below.
                string tableName = "[" + sheet + "]";
                RSBItem[] items = null;
                if (!string.IsNullOrEmpty(feed))
                {
                    items = context.GetFeed(feed, context.GetInputItem());
                    if (items != null && items.Length > 0)
                    {
                        // Only the first item's attributes define the columns. If the feed returns
                        // no items, no rows are inserted.
                        columns = items[0].ListAttrs();
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(context.GetInput("columnnames")))
                    {
                        // Names are trimmed, so "Id, Name" gives Id and Name. In this branch items
                        // stays null, so the sheet gets columns but no rows.
                        columns = context.GetInput("columnnames").Split(new char[] { ',' });
                        for (int i = 0; i < columns.Length; i++)
                        {
                            columns[i] = columns[i].Trim();
                        }
                    }
                    else
                    {
                        // DateParseException is not an OleDbException, so the catch below passes
                        // it on, and the finally block still writes the copy back.
                        throw new DateParseException("If not specifying 'feed' you must specify 'columnnames'.");
                    }
                }
                DbCrud crud = new DbCrud(context, connection, columns, mappings, "@", "CREATE");
                crud.Create(tableName);
                tableName = "[" + sheet + "$]";
                if (items != null)
                {
                    RSBItem[] array = items;
                    for (int i = 0; i < array.Length; i++)
                    {
                        RSBItem item = array[i];
                        crud.InsertWithHeaders(tableName, item);
                    }
                }
                context.SetOutput("file", file);
                context.SetOutput("sheet", sheet);
                context.PushItem("Excel workbook: " + file, "Created worksheet: " + sheet + " from the specified feed");
            }
            catch (OleDbException ex)
            {
                throw new DateParseException(ex);
            }
            finally
            {
                if (connection != null && connection.State != ConnectionState.Closed)
                {
                    connection.Close();
                }
                if (File.Exists(tempFile))
                {
                    FileStream fileStream = File.OpenRead(tempFile);
                    byte[] data = new byte[fileStream.Length];
                    fileStream.Read(data, 0, data.Length);
                    fileStream.Close();
                    if (data.Length > 0)
                    {
                        RSBFileService fileService = (RSBFileService)context.GetService("file.service");
                        Stream stream = fileService.Open(file, "w", true);
                        try
                        {
                            stream.Write(data, 0, data.Length);
                        }
                        finally
                        {
                            if (stream != null)
                            {
                                stream.Dispose();
                            }
                        }
                    }
                    File.Delete(tempFile);
                }
            }
        }

        /// <summary>
        /// Splits at the first "$", or at the first "#" when there is no "$", and rejoins the two
        /// parts with "$". Sheet1 gives Sheet1$, because a null cell part concatenates as empty;
        /// Sheet1$A1:C3 is unchanged; and Sheet1#A1:C3 gives Sheet1$A1:C3.
        /// </summary>
        static string GetSheetRange(string sheet) {
            string name = sheet;
            string cells = null;
            int index = sheet.IndexOf('$');
            if (-1 == index) {
                index = sheet.IndexOf('#');
            }
            if (index > -1) {
                name = sheet.Substring(0, index);
                cells = sheet.Substring(index + 1);
            }
            string range = name + "$" + cells;
            return range;
        }

    }

    /// <summary>
    /// Holds one command created by OpenCommand. GetCommand returns null until OpenCommand has run,
    /// so every use of the command depends on calling it first.
    /// </summary>
    internal abstract class QueryRunnerBase {
        private System.Data.IDbCommand command;

        public abstract void ProcessRow(RSBContext context, int row, string[] names, IDataReader reader);

        protected IDbCommand GetCommand() {
            System.Data.IDbCommand current = this.command;
            return current;
        }

        /// <summary>
        /// Opens the connection only when it is closed, then replaces any earlier command with a
        /// new one.
        /// </summary>
        public void OpenCommand(System.Data.IDbConnection connection) {
            if (connection.State == ConnectionState.Closed) {
                connection.Open();
            }
            this.command = connection.CreateCommand();
        }

        public void CloseConnection(System.Data.IDbConnection connection) {
            if (connection != null && connection.State != ConnectionState.Closed) {
                connection.Close();
            }
        }

        /// <summary>
        /// Skips offset rows, then hands up to limit rows to ProcessRow; a limit of -1 means no
        /// limit. With offset 2 and limit 3, rows 0 and 1 are discarded and the next three are
        /// processed as rows 0, 1 and 2. An offset past the end leaves nothing to process, and the
        /// reader is closed even if ProcessRow throws.
        /// </summary>
        public virtual void ExecuteQuery(RSBContext context, long offset, long limit, string query) {
            this.command.CommandText = query;
            IDataReader reader = this.command.ExecuteReader();
            try {
                int count = reader.FieldCount >= 0 ? reader.FieldCount : 0;
                string[] names = new string[count];
                for (int i = 0; i < count; i++) {
                    names[i] = GeneralHelper.ToIdentifier(reader.GetName(i));
                }
                long row;
                for (row = 0L; row < offset && reader.Read(); row += 1L) { }
                for (row = 0L; row < limit || limit == -1; row += 1L) {
                    if (!reader.Read()) {
                        break;
                    }
                    this.ProcessRow(context, (int)row, names, reader);
                }
            } finally {
                reader.Close();
            }
        }
    }
    internal abstract class TableQueryBase : QueryRunnerBase
    {
        /// <summary>
        /// Uses the stored command as the adapter's select command and returns every row in a new
        /// DataTable. The as-cast yields null unless OpenCommand was given an OleDbConnection.
        /// OpenCommand already opened the connection, so Fill leaves it open and the caller must
        /// close it with CloseConnection.
        /// </summary>
        public System.Data.DataTable FillTable(string query)
        {
            System.Data.OleDb.OleDbDataAdapter adapter = new System.Data.OleDb.OleDbDataAdapter();
            this.GetCommand().CommandText = query;
            adapter.SelectCommand = (this.GetCommand() as System.Data.OleDb.OleDbCommand);
            System.Data.DataTable table = new System.Data.DataTable();
            adapter.Fill(table);
            System.Data.DataTable result = table;
            return result;
        }
    }

}
