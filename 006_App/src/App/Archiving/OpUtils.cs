/*
 * Runs Excel worksheet operations for an RSBContext. Each entry point copies the workbook from the
 * file service into a local temporary file, works on that copy over OLE DB with a connection
 * string from ExcelConnectionFactory, and then deletes the copy. The insert, update and create
 * operations also write the temporary file back to the service in their finally block. Sheet
 * inputs lose a trailing "$", and NormalizeSheetName rebuilds the table name for SQL, while the
 * header location picks which row of the loaded table names the columns. OpenCommand must run
 * before LoadTable or ExecuteQuery, since both use the command it stores.
 */
using System;
using System.IO;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using MelmeTro;
using MelmeTro.ExcelOps;

namespace App.Archiving
{
    /// <summary>
    /// Plain data holder with public fields for a column's label, alias, source and enabled flag;
    /// it has no behaviour of its own.
    /// </summary>
    internal sealed class ColumnDescriptor
    {
        public string Label;
        public string Alias;
        public string Source;
        public bool IsEnabled;
    }

    /// <summary>
    /// Excel helper
    /// </summary>
    sealed class WorkbookOperations
    {
        /// <summary>
        /// Concrete TableLoader whose ProcessRow does nothing, so the operations here can use
        /// OpenCommand, LoadTable and CloseConnection; LoadTable fills a DataTable through an
        /// adapter and never calls ProcessRow.
        /// </summary>
        private sealed class NullRowReader : TableLoader
        {
            // get the attribute (name) with index for each row
            public override void ProcessRow(RSBContext rsbContext, int rowIndex, string[] headers,
                                   IDataReader reader)
            {
            }
        }

        // insert a row for an ADO.NET database
        public static void InsertRows(RSBContext ctxt)
        {
            string[] cols = null;
            IDbConnection conn = new OleDbConnection();
            string sheet = ctxt.GetInput("sheet");

            // A trailing "$" is dropped so the sheet output carries the bare name;
            // NormalizeSheetName adds it back for the table name, e.g. "Sheet1$" becomes "Sheet1"
            // here and "Sheet1$" in the SELECT.
            if (sheet.EndsWith("$"))
            {
                sheet = sheet.Substring(0, sheet.Length - 1);
            }

            string tmpFile = ctxt.GetInput("temporaryfolder");

            // Path.GetTempFileName creates a zero-byte file, whereas a name under the given folder
            // does not exist yet. With no folder, an empty source stream still passes the later
            // existence check; with a folder, it leads to the not-found exception.
            if (string.IsNullOrEmpty(tmpFile))
            {
                tmpFile = Path.GetTempFileName();
            }
            else
            {
                tmpFile = tmpFile + "/" + Path.GetRandomFileName();
            }

            // Cell and value inputs are numbered from 1 (cell#1, value#1, ...) and stored by
            // position, so keys[i] and values[i] always describe the same cell.
            int inputCount = ctxt.GetInputCount("cell");
            string[] keys = new string[inputCount];
            string[] values = new string[inputCount];

            for (int index = 0; index < inputCount; index++)
            {
                keys[index] = ctxt.GetInput("cell#" + (index + 1));
                values[index] = ctxt.GetInput("value#" + (index + 1));
            }

            string fin = ctxt.GetInput("file");

            try
            {
                // The source is opened for reading only; the write-back in the finally block opens
                // the same path again with mode "w".
                RSBFileService service = (RSBFileService) ctxt.GetService("file.service");
                Stream input = service.Open(fin, "r", false);

                try
                {
                    if (input.Length > 0)
                    {
                        byte[] inputStr = new byte[input.Length];

                        int offset = 0;

                        // Stream.Read may return fewer bytes than requested, so reading repeats
                        // until the buffer is full or Read returns 0; a zero-length stream skips
                        // this block and writes no bytes.
                        while (offset < inputStr.Length)
                        {
                            int read = input.Read(inputStr, offset, inputStr.Length - offset);

                            if (read <= 0)
                            {
                                break;
                            }

                            offset += read;
                        }

                        File.WriteAllBytes(tmpFile, inputStr);
                    }
                }
                finally
                {
                    if (input != null)
                    {
                        input.Dispose();
                    }
                }

                // A missing temporary file ends the operation here before any connection string is
                // built, so the finally block has nothing to copy back.
                if (!File.Exists(tmpFile))
                {
                    throw new ExcelOperationException("The specified Excel workbook [" + fin +
                                             "] was not found.");
                }

                // This connection is used only to load the sheet and its header row. It is closed
                // and its string rebuilt with a different last argument before the insert, because
                // an OleDbConnection's ConnectionString can only be changed while it is closed.
                conn.ConnectionString = ExcelConnectionFactory.BuildConnectionString(ctxt.GetInput("version"), fin, tmpFile, "",
                                                                "1");

                // E.g. sheet "Sheet1" gives table "Sheet1$" and the query SELECT * FROM [Sheet1$].
                string tableName = NormalizeSheetName(sheet);
                string sql = "SELECT * FROM [" + tableName + "]";
                NullRowReader getter = new NullRowReader();

                // OpenCommand opens the connection if it is closed and creates the command that
                // LoadTable then runs; the whole sheet is loaded into metaTable before the
                // connection is closed again.
                getter.OpenCommand(conn);

                DataTable metaTable = getter.LoadTable(sql);

                Range range = new Range(ctxt, metaTable);

                getter.CloseConnection(conn);

                // Only null falls back to "top"; an empty string is kept, matches no case and ends
                // in the default branch's exception.
                string location = ctxt.GetInput("headerlocation");

                // use default
                if (location == null)
                {
                    location = "top";
                }

                location = location.ToLower();
                
                if (location != null)
                {
                    // The second argument chooses the header row in metaTable: 0 for top, the last
                    // row for bottom (9 for 10 rows) and -1 for none. An empty table gives -1 for
                    // bottom as well.
                    switch (location)
                    {
                        case "none":
                            string[] names = range.GetColHeaders(metaTable.Columns.Count,
                                                                 -1);

                            cols = MapHeaderLabels(names, keys);

                            break;

                        case "top":
                            names = range.GetColHeaders(metaTable.Columns.Count, 0);
                            cols = MapHeaderLabels(names, keys);

                            break;

                        case "bottom":
                            names = range.GetColHeaders(metaTable.Columns.Count,
                                                        metaTable.Rows.Count - 1);
                            cols = MapHeaderLabels(names, keys);

                            break;

                        default:
                            throw new RSBException("insert", "The header location [" +
                                                   ctxt.GetInput("headerlocation") +
                                                   "] is not support to insert rows.");
                    }
                }

                // cols has one entry per cell input, so its index lines up with values. Only cells
                // whose key matched a header and whose value is non-empty become attributes, and
                // the null entries left by unmatched keys are skipped.
                RSBItem item = ctxt.CreateItem();

                for (int index = 0; index < cols.Length; index++)
                {
                    if (!string.IsNullOrEmpty(cols[index]) &&
                        !string.IsNullOrEmpty(values[index]))
                    {
                        item.SetAttr(cols[index], values[index]);
                    }
                }

                conn.ConnectionString = ExcelConnectionFactory.BuildConnectionString(ctxt.GetInput("version"), fin, tmpFile, "",
                                                                "0");

                // DbCrud receives the whole cols array, including null entries for unmatched keys,
                // while the item holds only the matched, non-empty values.
                DbCrud dbCreator = new DbCrud(ctxt, conn, cols, new string[0],
                                                              "?", "APPEND");
                dbCreator.InsertWithHeaders(tableName, item);

                // set meta data for other operations
                ctxt.SetOutput("file", fin);
                ctxt.SetOutput("sheet", sheet);
                ctxt.PushItem("Updated workbook: " + fin,
                              "Values appended to " + sheet);
            }
            catch (OleDbException ex)
            {
                // Only OleDbException is wrapped in ExcelOperationException; other exceptions pass
                // through unchanged after the finally block has run.
                throw new ExcelOperationException(ex);
            }
            finally
            {
                // Runs on success and failure alike. The connection is closed, then the whole
                // temporary file is copied back over the source with mode "w" and deleted. A
                // zero-length temporary file is deleted without being written back.
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }

                if (File.Exists(tmpFile))
                {
                    FileStream fs = File.OpenRead(tmpFile);
                    byte[] helper = new byte[fs.Length];

                    fs.Read(helper, 0, helper.Length);
                    fs.Close();

                    if (helper.Length > 0)
                    {
                        RSBFileService service =
                            (RSBFileService) ctxt.GetService("file.service");
                        Stream output = service.Open(fin, "w", true);

                        try
                        {
                            output.Write(helper, 0, helper.Length);
                        }
                        finally
                        {
                            if (output != null)
                            {
                                output.Dispose();
                            }
                        }
                    }

                    File.Delete(tmpFile);
                }
            }
        }

        // map the first column
        public static string[] MapHeaderLabels(string[] names, string[] inputNames)
        {
            // For each user cell name, finds its first case-insensitive match among the header
            // names and stores the 1-based F-name of that column; unmatched names stay null. E.g.
            // headers Id, Name, Qty with inputs qty, x give F3 and null.
            string[] cols = new string[inputNames.Length];

            for (int index = 0; index < inputNames.Length; index++)
            {
                int count = IndexOfName(names, inputNames[index], true);

                if (count > -1)
                {
                    cols[index] = "F" + (count + 1);
                }
            }

            return cols;
        }

        // get the index of the name 
        private static int IndexOfName(string[] names, string name, bool ignoreCase)
        {
            // Linear scan returning the first index whose name compares equal under the current
            // culture, honouring ignoreCase, or -1 when none matches or names is empty.
            for (int index = 0; index < names.Length; index++)
            {
                if (string.Compare(names[index], name, ignoreCase) == 0)
                {
                    return index;
                }
            }

            return -1;
        }

        // list sheets
        public static void ListWorksheets(RSBContext ctxt)
        {
            // Read-only: unlike the insert, update and create operations, its finally block only
            // deletes the temporary file and never writes it back.
            OleDbConnection conn = new OleDbConnection();

            string tmpFile = ctxt.GetInput("temporaryfolder");

            if (string.IsNullOrEmpty(tmpFile))
            {
                tmpFile = Path.GetTempFileName();
            }
            else
            {
                tmpFile = tmpFile + "/" + Path.GetRandomFileName();
            }

            string fin = ctxt.GetInput("file");

            try
            {
                RSBFileService service = (RSBFileService) ctxt.GetService("file.service");
                Stream input = service.Open(fin, "r", false);

                try
                {
                    // There is no length check here, so a zero-length source still writes an empty
                    // temporary file.
                    byte[] inputStr = new byte[input.Length];
                    input.Read(inputStr, 0, inputStr.Length);
                    File.WriteAllBytes(tmpFile, inputStr);
                }
                finally
                {
                    if (input != null)
                    {
                        input.Dispose();
                    }
                }

                if (!File.Exists(tmpFile))
                {
                    throw new ExcelOperationException("The specified Excel workbook can not be " +
                                             "found.");
                }

                conn.ConnectionString = ExcelConnectionFactory.BuildConnectionString(ctxt.GetInput("version"), fin, tmpFile, "NO",
                                             "2");

                // Opened directly, since the schema listing is read through this connection rather
                // than through OpenCommand.
                conn.Open();

                InformationSchema schema = new InformationSchema();
                int index = 0;

                // Only table names ending in "$" are reported as worksheets, and other names are
                // skipped. Each reported sheet clears the output item's "excel" attributes, sets
                // "sheet" and pushes an item numbered from 0, so the numbers stay consecutive even
                // when names are skipped.
                foreach (string schemaName in schema.GetTables(conn))
                {
                    if (schemaName.EndsWith("$"))
                    {
                        ctxt.GetOutputItem().ClearAttrs("excel");
                        ctxt.SetOutput("sheet", schemaName);
                        ctxt.PushItem("WorkSheet: " + (index++), schemaName);
                    }
                }
            }
            catch (OleDbException ex)
            {
                throw new ExcelOperationException(ex);
            }
            finally
            {
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
                
                if (File.Exists(tmpFile))
                {
                    File.Delete(tmpFile);
                }
            }
        }

        // update a row with new values
        public static void UpdateCells(RSBContext ctxt)
        {
            string[] cols = null;
            IDbConnection conn = new OleDbConnection();

            string sheet = ctxt.GetInput("sheet");

            if (sheet.EndsWith("$"))
            {
                sheet = sheet.Substring(0, sheet.Length - 1);
            }

            // The temporary path is chosen as in InsertRows, with the same effect on the not-found
            // check.
            string tmpFile = ctxt.GetInput("temporaryfolder");

            if (string.IsNullOrEmpty(tmpFile))
            {
                tmpFile = Path.GetTempFileName();
            }
            else
            {
                tmpFile = tmpFile + "/" + Path.GetRandomFileName();
            }

            int inputCount = ctxt.GetInputCount("cell");

            string[] keys = new string[inputCount];
            string[] values = new string[inputCount];

            for (int index = 0; index < inputCount; index++)
            {
                keys[index] = ctxt.GetInput("cell#" + (index + 1));
                values[index] = ctxt.GetInput("value#" + (index + 1));
            }

            string fin = ctxt.GetInput("file");

            try
            {
                RSBFileService service = (RSBFileService) ctxt.GetService("file.service");
                Stream input = service.Open(fin, "r", false);

                try
                {
                    if (input.Length > 0)
                    {
                        byte[] inputStr = new byte[input.Length];

                        input.Read(inputStr, 0, inputStr.Length);

                        File.WriteAllBytes(tmpFile, inputStr);
                    }
                }
                finally
                {
                    if (input != null)
                    {
                        input.Dispose();
                    }
                }

                if (!File.Exists(tmpFile))
                {
                    throw new ExcelOperationException("The specified Excel workbook [" + fin +
                                             "] was not found.");
                }

                conn.ConnectionString = ExcelConnectionFactory.BuildConnectionString(ctxt.GetInput("version"), fin, tmpFile, "",
                                                                "1");
                string tableName = NormalizeSheetName(sheet);
                string sql = "SELECT * FROM [" + tableName + "]";

                // NormalizeSheetName returns a name ending in "$" only when no range followed the
                // sheet. For example, "Sheet1" becomes "Sheet1$" and is rejected, while
                // "Sheet1$B5:F5" and "Sheet1#B5:F5" both become "Sheet1$B5:F5" and pass. The check
                // runs before anything is queried.
                if (tableName.EndsWith("$"))
                {
                    throw new RSBException("update",
                                           "The cell range is needed to update. For " +
                                           "example, [Sheet1$B5:F5].");
                }

                NullRowReader getter = new NullRowReader();

                getter.OpenCommand(conn);

                DataTable metaTable = getter.LoadTable(sql);

                Range range = new Range(ctxt, metaTable);

                getter.CloseConnection(conn);

                string location = ctxt.GetInput("headerlocation");

                // use default
                if (location == null)
                {
                    location = "top";
                }

                location = location.ToLower();
                
                // Unlike InsertRows there is no default branch, so any location other than none,
                // top or bottom leaves cols null when the SET clause is built.
                if (location != null)
                {
                    // the col header
                    switch (location)
                    {
                        case "none":
                            string[] names = range.GetColHeaders(metaTable.Columns.Count,
                                                                 -1);

                            cols = MapHeaderLabels(names, keys);

                            break;

                        case "top":
                            names = range.GetColHeaders(metaTable.Columns.Count, 0);

                            cols = MapHeaderLabels(names, keys);

                            break;

                        case "bottom":
                            names = range.GetColHeaders(metaTable.Columns.Count,
                                                        metaTable.Rows.Count - 1);

                            cols = MapHeaderLabels(names, keys);

                            break;
                    }
                }

                // the update template
                string selectTemplate = "UPDATE [{0}] SET {1}";

                // A fresh connection replaces the closed one, built with "0" as its last argument
                // and opened explicitly; the finally block closes this one.
                conn = new OleDbConnection();
                conn.ConnectionString = ExcelConnectionFactory.BuildConnectionString(ctxt.GetInput("version"), fin, tmpFile, "",
                                                                "0");
                conn.Open();

                IDbCommand cmd = conn.CreateCommand();

                // the assign part
                string assign = "";

                // Builds one "[Fn] = ?" pair per column and adds a parameter in the same order,
                // since OLE DB binds "?" markers by position; a null value is sent as an empty
                // string. E.g. cols F2, F4 on range Sheet1$B5:F5 give UPDATE [Sheet1$B5:F5] SET
                // [F2] = ?,[F4] = ?.
                for (int index = 0; index < cols.Length; index++)
                {
                    if (assign.Length > 0)
                    {
                        assign += ",";
                    }

                    assign += ("[" + cols[index] + "] = ?");

                    IDbDataParameter parameter = cmd.CreateParameter();
                    parameter.Value = values[index] ?? "";
                    cmd.Parameters.Add(parameter);
                }

                string selectStr = string.Format(selectTemplate, tableName, assign);

                cmd.CommandText = selectStr;
                
                int result = cmd.ExecuteNonQuery();

                // set meta data for other operations
                ctxt.SetOutput("file", fin);
                ctxt.SetOutput("sheet", sheet);
                ctxt.PushItem("Updated workbook: " + fin,
                              "Cell updated in " + sheet);
            }
            catch (OleDbException ex)
            {
                throw new ExcelOperationException(ex);
            }
            finally
            {
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }

                if (File.Exists(tmpFile))
                {
                    FileStream fs = File.OpenRead(tmpFile);
                    byte[] helper = new byte[fs.Length];

                    fs.Read(helper, 0, helper.Length);
                    fs.Close();

                    if (helper.Length > 0)
                    {
                        RSBFileService service =
                            (RSBFileService) ctxt.GetService("file.service");
                        Stream output = service.Open(fin, "w", true);

                        try
                        {
                            output.Write(helper, 0, helper.Length);
                        }
                        finally
                        {
                            if (output != null)
                            {
                                output.Dispose();
                            }
                        }
                    }

                    File.Delete(tmpFile);
                }
            }
        }

        // get the values for a worksheet
        public static void QueryRows(RSBContext ctxt)
        {
            NullRowReader getter = new NullRowReader();
            OleDbConnection conn = new OleDbConnection();

            string tmpFile = ctxt.GetInput("temporaryfolder");

            if (string.IsNullOrEmpty(tmpFile))
            {
                tmpFile = Path.GetTempFileName();
            }
            else
            {
                tmpFile = tmpFile + "/" + Path.GetRandomFileName();
            }

            string fin = ctxt.GetInput("file");

            try
            {
                string sheet = ctxt.GetInput("sheet");

                if (sheet.EndsWith("$"))
                {
                    sheet = sheet.Substring(0, sheet.Length - 1);
                }

                RSBFileService service = (RSBFileService) ctxt.GetService("file.service");
                Stream input = service.Open(fin, "r", false);

                try
                {
                    if (input.Length > 0)
                    {
                        byte[] inputStr = new byte[input.Length];

                        input.Read(inputStr, 0, inputStr.Length);

                        File.WriteAllBytes(tmpFile, inputStr);
                    }
                }
                finally
                {
                    if (input != null)
                    {
                        input.Dispose();
                    }
                }

                if (!File.Exists(tmpFile))
                {
                    throw new ExcelOperationException("The specified Excel workbook can not be " +
                                             "found.");
                }

                string tableName = NormalizeSheetName(sheet);

                // Unlike insert and update, an empty location also defaults to "top" here.
                string location = ctxt.GetInput("headerlocation");

                // use default
                if (string.IsNullOrEmpty(location))
                {
                    location = "top";
                }

                location = location.ToLower();

                bool hasQuery = false;
                string criteria = "";
                string orderBy = "";
                
                criteria = ctxt.GetInput("criteria");
                orderBy = ctxt.GetInput("orderby");

                hasQuery = !string.IsNullOrEmpty(criteria) ||
                                        !string.IsNullOrEmpty(orderBy);

                // Only the top location builds the connection with "YES"; every other location
                // uses "NO". Criteria or ordering are then allowed only with top or none, so e.g.
                // location bottom with a criteria input throws.
                if (location.Equals("top"))
                {
                    conn.ConnectionString = ExcelConnectionFactory.BuildConnectionString(ctxt.GetInput("version"), fin, tmpFile,
                                                                     "YES", "1");
                }
                else
                {
                    conn.ConnectionString = ExcelConnectionFactory.BuildConnectionString(ctxt.GetInput("version"), fin, tmpFile,
                                                                     "NO", "1");

                    if (hasQuery && !location.Equals("none"))
                    {
                        throw new RSBException("get", "query is not supported with [" +
                                               location + "] header location");
                    }
                }

                // query statement
                string queryStr = "SELECT * FROM [" + tableName + "]";
                
                // Criteria and ordering are appended as given, e.g. criteria "Qty > 5" and orderby
                // "Name" give SELECT * FROM [Sheet1$] WHERE Qty > 5 ORDER BY Name.
                if (hasQuery)
                {
                    if (!string.IsNullOrEmpty(criteria))
                    {
                        queryStr += " WHERE " + criteria;
                    }

                    if (!string.IsNullOrEmpty(orderBy))
                    {
                        queryStr += " ORDER BY " + orderBy;
                    }
                }

                // OpenCommand opens the closed connection, the full result is loaded into table,
                // and the connection is closed before any output is pushed.
                getter.OpenCommand(conn);

                DataTable table = getter.LoadTable(queryStr);

                getter.CloseConnection(conn);

                Range pNode = new Range(ctxt, table);

                string[] names = null;

                // Header names are split on commas without trimming and are used only by the none
                // and nonevertical layouts.
                if (!string.IsNullOrEmpty(ctxt.GetInput("headernames")))
                {
                    string namesStr = ctxt.GetInput("headernames");

                    names = namesStr.Split(',');
                }

                // headeronly is passed unchanged to whichever push layout runs.
                bool headerOnly = MelmeTro.DortaRo.GetAsBool(ctxt.GetInput("headeronly"));

                // A location matching no case pushes nothing and raises no error.
                switch (location)
                {
                    case "top":
                        pNode.PushTop(headerOnly);
                        break;

                    case "bottom":
                        pNode.PushBottom(headerOnly);
                        break;

                    case "none":
                        pNode.PushHorizontal(names, headerOnly);
                        break;

                    case "left":
                        pNode.PushLeft(headerOnly);
                        break;

                    case "right":
                        pNode.PushRight(headerOnly);
                        break;

                    case "nonevertical":
                        pNode.PushVertical(names, headerOnly);
                        break;
                }
            }
            catch (OleDbException ex)
            {
                throw new ExcelOperationException(ex);
            }
            finally
            {
                // As in ListWorksheets, nothing is written back here; the temporary copy is only
                // deleted.
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
                
                if (File.Exists(tmpFile))
                {
                    File.Delete(tmpFile);
                }
            }
        }

        // create a workbook file and put feed data
        public static void CreateSheetFromFeed(RSBContext ctxt)
        {
            string[] names = null;
            OleDbConnection conn = new OleDbConnection();

            string tmpFile = ctxt.GetInput("temporaryfolder");

            if (string.IsNullOrEmpty(tmpFile))
            {
                tmpFile = Path.GetTempFileName();
            }
            else
            {
                tmpFile = tmpFile + "/" + Path.GetRandomFileName();
            }

            string fin = ctxt.GetInput("file");

            // if the file does not exist then create it.
            if (!FileHelper.Exists(ctxt.MapPath(fin)))
            {
                // When the mapped path holds no file, a new workbook is created through the file
                // service first; this runs before the try, so its exceptions are not wrapped.
                RSBFileService service = (RSBFileService) ctxt.GetService("file.service");
                ExcelConnectionFactory.CreateWorkbook(service, ctxt.GetInput("version"), fin);
            }

            try
            {
                string feed = ctxt.GetInput("feed");
                // Names of all input attributes matching "map:*", passed unchanged to DbCrud.
                string[] maps = ctxt.GetInputItem().ListAttrs("map:*");

                string sheetName = ctxt.GetInput("sheet");

                if (sheetName.EndsWith("$"))
                {
                    sheetName = sheetName.Substring(0, sheetName.Length - 1);
                }

                RSBFileService service = (RSBFileService) ctxt.GetService("file.service");
                Stream input = service.Open(fin, "r", false);

                try
                {
                    if (input.Length > 0)
                    {
                        byte[] inputStr = new byte[input.Length];

                        input.Read(inputStr, 0, inputStr.Length);

                        File.WriteAllBytes(tmpFile, inputStr);
                    }
                }
                finally
                {
                    if (input != null)
                    {
                        input.Dispose();
                    }
                }

                conn.ConnectionString = ExcelConnectionFactory.BuildConnectionString(ctxt.GetInput("version"), fin, tmpFile, "YES",
                                                                "2");
                conn.Open();

                InformationSchema schemaProvider = new InformationSchema();

                ArrayList sheets = new ArrayList();

                // Existing table names are collected with every trailing "$" removed, so they
                // compare against the bare sheet name.
                foreach (string schemaName in schemaProvider.GetTables(conn))
                {
                    sheets.Add(schemaName.TrimEnd(new char[] { '$' }));
                }

                int sheetIndex = 1;
                string oldSheetName = sheetName;

                // Picks the first free name by trying the requested name, then that name plus 1,
                // 2, and so on, compared case-insensitively. E.g. with sheets Data and Data1
                // present, a request for "data" ends as "data2".
                while (true)
                {
                    bool isExists = false;

                    for (int index = 0; index < sheets.Count; index++)
                    {
                        if (sheetName.Equals(sheets[index] as string,
                                             StringComparison.InvariantCultureIgnoreCase))
                        {
                            isExists = true;
                        }
                    }

                    if (isExists)
                    {
                        sheetName = oldSheetName + (sheetIndex ++);
                    }
                    else
                    {
                        break;
                    }
                }

                // The table is created under "[name]", while rows are inserted into "[name$]", the
                // worksheet form of the same name.
                string tableName = "[" + sheetName + "]";

                RSBItem[] items = null;

                // use feed for the headers
                if (!string.IsNullOrEmpty(feed))
                {
                    items = ctxt.GetFeed(feed, ctxt.GetInputItem());

                    if (items != null && items.Length > 0)
                    {
                        names = items[0].ListAttrs();
                    }
                }
                else
                {
                    // use the custom columns if not using feed
                    if (!string.IsNullOrEmpty(ctxt.GetInput("columnnames")))
                    {
                        string colNames = ctxt.GetInput("columnnames");

                        names = colNames.Split(',');

                        for (int index = 0; index < names.Length; index++)
                        {
                            names[index] = names[index].Trim();
                        }
                    }
                    else
                    {
                        throw new ExcelOperationException("If not specifying 'feed' you must " +
                                                 "specify 'columnnames'.");
                    }
                }

                // The same DbCrud, given the "map:*" names and the create mode, both creates the
                // table and inserts the rows.
                DbCrud dbCreator = new DbCrud(ctxt, conn, names, maps, "@", "CREATE");

                // create the table
                dbCreator.Create(tableName);

                tableName = "[" + sheetName + "$]";

                // Each feed item is inserted as its own row in feed order; on the columnnames path
                // items stays null, so only the empty sheet is created.
                if (items != null)
                {
                    // add rows
                    foreach (RSBItem item in items)
                    {
                        dbCreator.InsertWithHeaders(tableName, item);
                    }
                }

                // set meta data for other operations
                ctxt.SetOutput("file", fin);
                ctxt.SetOutput("sheet", sheetName);
                ctxt.PushItem("Excel workbook: " + fin,
                              "Created worksheet: " + sheetName +
                              " from the specified feed");
            }
            catch (OleDbException ex)
            {
                throw new ExcelOperationException(ex);
            }
            finally
            {
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }

                // copy to remote output service
                if (File.Exists(tmpFile))
                {
                    // read the bits from local
                    FileStream fs = File.OpenRead(tmpFile);
                    byte[] helper = new byte[fs.Length];

                    fs.Read(helper, 0, helper.Length);
                    fs.Close();

                    if (helper.Length > 0)
                    {
                        RSBFileService service =
                            (RSBFileService) ctxt.GetService("file.service");
                        Stream output = service.Open(fin, "w", true);

                        try
                        {
                            output.Write(helper, 0, helper.Length);
                        }
                        finally
                        {
                            if (output != null)
                            {
                                output.Dispose();
                            }
                        }
                    }

                    File.Delete(tmpFile);
                }
            }
        }

        // make sure the table name has $ after the sheet name
        private static string NormalizeSheetName(string tableName)
        {
            // Splits at the first "$", or failing that the first "#", and rejoins the parts as
            // name + "$" + the rest; a null rest concatenates as empty. E.g. "Sheet1" gives
            // "Sheet1$", "Sheet1#A1:C3" gives "Sheet1$A1:C3", and "Sheet1$A1:C3" is unchanged.
            string name = tableName;
            string parameter = null;
            int index = tableName.IndexOf('$');

            if (index == -1)
            {
                index = tableName.IndexOf('#');
            }

            if (index > -1)
            {
                name = tableName.Substring(0, index);
                parameter = tableName.Substring(index + 1);
            }

            string result = name + "$" + parameter;

            return result;
        }
    }

    /// <summary>
    /// Base for OLE DB readers. OpenCommand stores one command per instance, which GetCommand
    /// returns (null before OpenCommand) and ExecuteQuery runs, calling ProcessRow for each row it
    /// keeps.
    /// </summary>
    abstract class DataCommandBase
    {
        // get the attribute (name) with index for each row
        public abstract void ProcessRow(RSBContext rsbContext, int rowIndex, string[] headers,
                               IDataReader reader);

        /// <summary>
        /// Shared by ExecuteQuery and, through GetCommand, by TableLoader.LoadTable; it holds only
        /// the command from the latest OpenCommand call.
        /// </summary>
        private IDbCommand command;

        /// <summary>
        /// make it protected so they can invoke 'load'
        /// </summary>
        /// <returns></returns>
        protected IDbCommand GetCommand()
        {
            return command;
        }

        /// <summary>
        /// load the driver 
        /// </summary>
        /// <param name="connection"></param>
        public void OpenCommand(IDbConnection connection)
        {
            // An already open connection is reused rather than reopened; each call replaces the
            // stored command with a new one from this connection.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }

            command = connection.CreateCommand();
        }

        /// <summary>
        /// unload the driver
        /// </summary>
        /// <param name="connection"></param>
        public void CloseConnection(IDbConnection connection)
        {
            // Does nothing for a null or already closed connection.
            if (connection != null && connection.State != ConnectionState.Closed)
            {
                connection.Close();
            }
        }

        /// <summary>
        /// do the read job for ADO.NET
        /// </summary>
        /// <param name="rsbContext">rsb context</param>
        /// <param name="index">index</param>
        /// <param name="size">size</param>
        /// <param name="selectStr">select SQL statement</param>
        public virtual void ExecuteQuery(RSBContext rsbContext, long index, long size, string selectStr)
        {
            // The first index rows are skipped, and then at most size rows are passed to
            // ProcessRow, or all remaining rows when size is -1. E.g. index 10, size 5 skips ten
            // rows and hands the next five over with rowIndex 0 to 4.
            command.CommandText = selectStr;

            IDataReader reader = command.ExecuteReader();

            try
            {
                // process header
                int fieldCount = (reader.FieldCount < 0) ? 0 : reader.FieldCount;
                // Column names are normalised once, and the same array is passed to every
                // ProcessRow call; a negative FieldCount is treated as zero columns.
                string[] fields = new string[fieldCount];

                for (int i = 0; i < fieldCount; i++)
                {
                    fields[i] = ExpressionUtil.NormalizeColumnName(reader.GetName(i));
                }

                // process start
                for (int i = 0; i < index && reader.Read(); i++)
                { }

                // process content and meta 
                for (int i = 0; (size == -1 || i < size) && reader.Read(); i++)
                {
                    ProcessRow(rsbContext, i, fields, reader);
                }
            }
            finally
            {
                // The reader is closed even when ProcessRow throws; the connection stays open for
                // the caller to close.
                reader.Close();
            }
        }
    }

    abstract class TableLoader : DataCommandBase
    {
        /// <summary>
        /// Runs selectStr on the stored command through an OleDbDataAdapter and returns every row
        /// in memory. OpenCommand must have run on an OleDbConnection first, or there is no command
        /// to run.
        /// </summary>
        public System.Data.DataTable LoadTable(String selectStr)
        {
            OleDbDataAdapter adapter = new OleDbDataAdapter();

            GetCommand().CommandText = selectStr;

            adapter.SelectCommand = GetCommand() as OleDbCommand;
            // populated the tables first, better performance
            DataTable table = new DataTable();

            // Fill opens the connection itself when it is closed and closes it afterwards; here
            // OpenCommand has already opened it, so Fill leaves it open for CloseConnection.
            adapter.Fill(table);

            return table;
        }
    }
}
