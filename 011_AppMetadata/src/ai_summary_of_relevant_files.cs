/*
 * Runs worksheet operations on an Excel workbook held by the context's file service. Each public
 * operation copies the workbook bytes into a local temporary file, points an OLE DB connection at
 * it through ConnectionStringBuilder.q, and reads the sheet into a DataTable with a NullRowReader
 * before querying, inserting, updating or creating tables. InsertRows, UpdateCells and CreateSheet
 * copy the temporary file back to the file service in their finally blocks, so bytes on disk are
 * uploaded even after an error; ListSheetNames and QueryRows only delete it. DbRowReader and
 * DbTableReader hold the command shared between OpenCommand and the later read.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;
using System.Data.OleDb;
using MelmeTro;
using MelmeTro.ExcelOps;
using MelmeTro.ExcelOps.calc;

namespace App.Metadata
{
/// <summary>
/// Static handlers that each read their inputs by name from the context and report through
/// SetOutput and PushItem.
/// </summary>
internal sealed class ExcelWorksheet
{
    /// <summary>
    /// Appends one row: each cell#n input names a header and value#n gives its value, the headers
    /// are mapped to F-style column names, and DbCrud inserts the resulting item in APPEND mode.
    /// </summary>
    public static void InsertRows(RSBContext context)
    {
        string[] columns = null;
        IDbConnection connection = new OleDbConnection();

        // Get the info

        String sheet = context.GetInput("sheet");
        // A trailing $ is removed here and added back by NormalizeSheetName, so Sheet1 and Sheet1$
        // name the same table.
        if (sheet.EndsWith("$"))
        {
            sheet = sheet.Substring(0, sheet.Length - 1); // remove the $
        }

        // Generate a temporary file

        string tempFile = context.GetInput("temporaryfolder");

        // Path.GetTempFileName creates an empty file, whereas GetRandomFileName only yields a
        // name, so with a temporary folder the file exists only once workbook bytes are written.
        if (string.IsNullOrEmpty(tempFile))
            tempFile = Path.GetTempFileName();
        else
            tempFile = tempFile + "/" + Path.GetRandomFileName();

        // Determine the cells
        int count = context.GetInputCount("cell");
        string[] cells = new String[count];
        string[] values = new String[count];
        for (int i = 0; i < count; ++i)
        {
            cells[i] = context.GetInput("cell#" + (1 + i));
            values[i] = context.GetInput("value#" + (1 + i));
        }

        // Open the file
        var file = context.GetInput("file");

        // The copy happens inside try, so file-service and OLE DB failures still reach the cleanup
        // in finally.
        try
        {
            var fileService = (RSBFileService)context.GetService("file.service");
            using (var input = fileService.Open(file, "r", false))
            {
                // An empty source writes nothing, leaving the temporary file as it was created.
                if (input.Length > 0)
                {
                    byte[] buffer = new byte[input.Length];
                    input.Read(buffer, 0, buffer.Length);
                    File.WriteAllBytes(tempFile, buffer);
                }
            }

            if (!File.Exists(tempFile))
                throw new ExcelException2("The specified Excel workbook [" + file + "] was not found.");

            // The read connection differs from the insert connection further down only in the last
            // argument, "1" here versus "0".
            connection.ConnectionString = ConnectionStringBuilder.q(
                    context.GetInput("version"),
                    file,
                    tempFile,
                    "",
                    "1");

            // Fix the sheet name
            var tableName = NormalizeSheetName(sheet);
            string query = "SELECT * FROM [" + tableName + "]";
            var reader = new NullRowReader();
            // OpenCommand opens the connection; it is closed again after the fill because a
            // connection string cannot be changed while the connection is open, and the insert
            // needs a new one.
            reader.OpenCommand(connection);
            DataTable table = reader.FillTable(query);
            Range range = new Range(context, table);
            reader.CloseConnection(connection);

            // Determine the columns
            string[] headers = null;
            // A null location defaults to top, but an empty string reaches the default branch and
            // throws; the header row is -1 for none, 0 for top and the last row for bottom.
            switch ((context.GetInput("headerlocation") ?? "top").ToLower())
            {
                case "none":
                    headers = range.GetColHeaders(table.Columns.Count, -1);
                    break;
                case "top":
                    headers = range.GetColHeaders(table.Columns.Count, 0);
                    break;
                case "bottom":
                    headers = range.GetColHeaders(table.Columns.Count, table.Rows.Count - 1);
                    break;
                default:
                    throw new RSBException("insert", "The header location [" + context.GetInput("headerlocation") + "] is not support to insert rows.");
            }
            // Columns stay parallel to cells, with null where a requested header was not found.
            columns = MapHeaderNames(headers, cells);

            // Lookup input fields

            var item = context.CreateItem();
            for (int i = 0; i < columns.Length; ++i)
            {
                // Attributes are set only for found columns with non-empty values, so unmatched
                // cells are left out of the insert.
                if (!string.IsNullOrEmpty(columns[i]) &&
                    !string.IsNullOrEmpty(values[i]))
                {
                    item.SetAttr(columns[i], values[i]);
                }
            }


            // Open the data provider

            connection.ConnectionString = ConnectionStringBuilder.q(
                    context.GetInput("version"),
                    file,
                    tempFile,
                    "",
                    "0");

            // Execute the command

            var crud = new DbCrud(context, connection, columns, new string[0], "?", "APPEND");
            crud.InsertWithHeaders(tableName, item);

            // Close everything and upload everything

            context.SetOutput("file", file);
            context.SetOutput("sheet", sheet);
            // The pushed item reports the workbook and sheet although the upload itself happens
            // afterwards, in finally.
            context.PushItem("Updated workbook: " + file, "Values appended to " + sheet);
        }
        catch (OleDbException ex)
        {
            // Only OleDbException is wrapped in ExcelException2; other exceptions, including the
            // RSBException from the header switch, propagate unchanged.
            throw new ExcelException2(ex);
        }
        finally
        {
            if (connection != null)
            {
                if (connection.State != ConnectionState.Closed)
                    connection.Close();
            }
            // The temporary file is uploaded only when it holds bytes, so an empty local copy
            // never overwrites the stored workbook; it is then deleted.
            if (File.Exists(tempFile))
            {
                FileStream input = File.OpenRead(tempFile);
                byte[] buffer = new byte[input.Length];
                input.Read(buffer, 0, buffer.Length);
                input.Close();
                if (buffer.Length > 0)
                {
                    var fileService = (RSBFileService)context.GetService("file.service");
                    using (var output = fileService.Open(file, "w", true))
                    {
                        output.Write(buffer, 0, buffer.Length);
                    }
                }
                File.Delete(tempFile);
            }
        }

    }

    /// <summary>
    /// E.g. headers Name, Age, City with cells age and Zip give F2 and null: matching ignores case
    /// and column numbers are 1-based.
    /// </summary>
    public static string[] MapHeaderNames(string[] headers, string[] cells)
    {
        string[] result = new string[cells.Length];

        // Map each requested header to its provider column name
        for (int i = 0; i < cells.Length; ++i)
        {
            int index = FindIndex(headers, cells[i], true);
            if (index > -1)
                result[i] = "F" + (index + 1);
        }
        return result;
    }

    /// <summary>
    /// Returns the first match, so with duplicate headers the leftmost wins.
    /// </summary>
    private static int FindIndex(string[] items, string value, bool ignoreCase)
    {
        for (int i = 0; i < items.Length; ++i)
        {
            if (String.Compare(items[i], value, ignoreCase) == 0)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Pushes one item per worksheet, numbered from 0, without writing the workbook back.
    /// </summary>
    public static void ListSheetNames(RSBContext context)
    {
        OleDbConnection connection = new OleDbConnection();

        // Generate a temporary file

        string tempFile = context.GetInput("temporaryfolder");

        if (string.IsNullOrEmpty(tempFile))
            tempFile = Path.GetTempFileName();
        else
            tempFile = tempFile + "/" + Path.GetRandomFileName();

        // Open the file
        var file = context.GetInput("file");

        try
        {
            var fileService = (RSBFileService)context.GetService("file.service");
            using (var input = fileService.Open(file, "r", false))
            {
                // No length check here, so an empty source still produces an empty temporary file.
                byte[] buffer = new byte[input.Length];
                input.Read(buffer, 0, buffer.Length);
                File.WriteAllBytes(tempFile, buffer);
            }

            if (!File.Exists(tempFile))
                throw new ExcelException2("The specified Excel workbook can not be found.");

            // Open the OleDbConnection

            connection.ConnectionString = ConnectionStringBuilder.q(
                    context.GetInput("version"),
                    file,
                    tempFile,
                    "NO",
                    "2");
            connection.Open();

            InformationSchema schema = new InformationSchema();
            int index = 0;

            // Only table names ending in $ are pushed and counted, so the index stays consecutive
            // over the ones reported.
            foreach (String sheet in schema.GetTables(connection))
            {
                if (sheet.EndsWith("$"))
                {
                    // Insert the item in the context
                    context.GetOutputItem().ClearAttrs("excel");
                    context.SetOutput("sheet", sheet);
                    context.PushItem("WorkSheet: " + index, sheet);
                    index++;
                }
            }
        }
        catch (OleDbException ex)
        {
            throw new ExcelException2(ex);
        }
        finally
        {
            if (connection != null)
            {
                if (connection.State != ConnectionState.Closed)
                    connection.Close();
            }
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
        }
    }

    /// <summary>
    /// Sets cells in a sheet range from cell#n and value#n inputs with a single UPDATE, then
    /// uploads the workbook.
    /// </summary>
    public static void UpdateCells(RSBContext context)
    {
        // Get the info
        string[] columns = null;
        IDbConnection connection = new OleDbConnection();

        // Get the name of the sheet

        string sheet = context.GetInput("sheet");
        if (sheet.EndsWith("$"))
        {
            sheet = sheet.Substring(0, sheet.Length - 1); // remove the $
        }

        // Generate a temporary file

        string tempFile = context.GetInput("temporaryfolder");

        if (string.IsNullOrEmpty(tempFile))
            tempFile = Path.GetTempFileName();
        else
            tempFile = tempFile + "/" + Path.GetRandomFileName();

        // Determine the cells
        int count = context.GetInputCount("cell");
        string[] cells = new String[count];
        string[] values = new String[count];
        for (int i = 0; i < count; ++i)
        {
            cells[i] = context.GetInput("cell#" + (1 + i));
            values[i] = context.GetInput("value#" + (1 + i));
        }

        // Open the file
        var file = context.GetInput("file");
        try
        {
            var fileService = (RSBFileService)context.GetService("file.service");
            using (Stream input = fileService.Open(file, "r", false))
            {
                if (input.Length > 0)
                {
                    byte[] buffer = new byte[input.Length];
                    input.Read(buffer, 0, buffer.Length);
                    File.WriteAllBytes(tempFile, buffer);
                }
            }

            if (!File.Exists(tempFile))
                throw new ExcelException2("The specified Excel workbook [" + file + "] was not found.");

            connection.ConnectionString = ConnectionStringBuilder.q(
                    context.GetInput("version"),
                    file,
                    tempFile,
                    "",
                    "1");

            // Fix the sheet name
            var tableName = NormalizeSheetName(sheet);
            string query = "SELECT * FROM [" + tableName + "]";

            // Requires a range: Sheet1 normalizes to Sheet1$ and is rejected, while Sheet1$B5:F5
            // keeps its range and passes.
            if (tableName.EndsWith("$"))
                throw new RSBException("update", "The cell range is needed to update. For example, [Sheet1$B5:F5].");

            NullRowReader reader = new NullRowReader();
            reader.OpenCommand(connection);
            DataTable table = reader.FillTable(query);
            Range range = new Range(context, table);
            reader.CloseConnection(connection);

            // Determine the columns
            string[] headers = null;

            // Only none, top and bottom assign columns; the header row indexes match those in
            // InsertRows.
            switch ((context.GetInput("headerlocation") ?? "top").ToLower())
            {
                case "none":
                    headers = range.GetColHeaders(table.Columns.Count, -1);
                    columns = MapHeaderNames(headers, cells);
                    break;
                case "top":
                    headers = range.GetColHeaders(table.Columns.Count, 0);
                    columns = MapHeaderNames(headers, cells);
                    break;
                case "bottom":
                    headers = range.GetColHeaders(table.Columns.Count, table.Rows.Count - 1);
                    columns = MapHeaderNames(headers, cells);
                    break;
            }

            // Create the DbCommand

            string statement = "UPDATE [{0}] SET {1}";
            // A fresh connection is used for the write; the reading one was closed by
            // CloseConnection, and finally now closes this one.
            connection = new OleDbConnection();
            connection.ConnectionString = ConnectionStringBuilder.q(
                    context.GetInput("version"),
                    file,
                    tempFile,
                    "",
                    "0");
            connection.Open();

            IDbCommand command = connection.CreateCommand();

            // Equate the columns

            string assignments = "";
            // E.g. columns F2 and F3 give [F2] = ?,[F3] = ?, with parameters added in the same
            // order because OLE DB parameters are positional; a null value is sent as an empty
            // string.
            for (int i = 0; i < columns.Length; ++i)
            {
                if (assignments.Length > 0)
                    assignments += ",";
                assignments += "[" + columns[i] + "] = ?";
                IDbDataParameter parameter = command.CreateParameter();
                parameter.Value = (object)values[i] ?? "";
                command.Parameters.Add(parameter);
            }

            // Execute the command

            String commandText = String.Format(statement, tableName, assignments);
            // The statement has no WHERE clause, so the range in the table name alone bounds the
            // cells that change.
            command.CommandText = commandText;
            int affected = command.ExecuteNonQuery();

            // Close everything and upload everything
            context.SetOutput("file", file);
            context.SetOutput("sheet", sheet);
            context.PushItem("Updated workbook: " + file, "Cell updated in " + sheet);
        }
        catch (OleDbException ex)
        {
            throw new ExcelException2(ex);
        }
        finally
        {
            if (connection != null)
            {
                if (connection.State != ConnectionState.Closed)
                    connection.Close();
            }

            if (File.Exists(tempFile))
            {
                FileStream input = File.OpenRead(tempFile);
                byte[] buffer = new byte[input.Length];
                input.Read(buffer, 0, buffer.Length);
                input.Close();
                if (buffer.Length > 0)
                {
                    var fileService = (RSBFileService)context.GetService("file.service");
                    using (var output = fileService.Open(file, "w", true))
                    {
                        output.Write(buffer, 0, buffer.Length);
                    }
                }
                File.Delete(tempFile);
            }
        }

    }

    /// <summary>
    /// Reads a sheet, optionally filtered and sorted, and hands the table to the Range push method
    /// chosen by headerlocation; the workbook is only read.
    /// </summary>
    public static void QueryRows(RSBContext context)
    {
        // Get the info
        NullRowReader reader = new NullRowReader();
        OleDbConnection connection = new OleDbConnection();

        // Generate a temporary file

        string tempFile = context.GetInput("temporaryfolder");

        if (string.IsNullOrEmpty(tempFile))
            tempFile = Path.GetTempFileName();
        else
            tempFile = tempFile + "/" + Path.GetRandomFileName();

        // Open the file
        var file = context.GetInput("file");

        try
        {
            var sheet = context.GetInput("sheet");
            if (sheet.EndsWith("$"))
            {
                sheet = sheet.Substring(0, sheet.Length - 1); // remove the $
            }

            var fileService = (RSBFileService)context.GetService("file.service");
            using (Stream input = fileService.Open(file, "r", false))
            {
                if (input.Length > 0)
                {
                    byte[] buffer = new byte[input.Length];
                    input.Read(buffer, 0, buffer.Length);
                    File.WriteAllBytes(tempFile, buffer);
                }
            }

            if (!File.Exists(tempFile))
                throw new ExcelException2("The specified Excel workbook can not be found.");

            // Fix the sheet name

            var tableName = NormalizeSheetName(sheet);

            // The headers are located at the top

            var headerLocation  = context.GetInput("headerlocation");
            // Null or empty both default to top here, and the value is lowercased before every
            // comparison.
            if (string.IsNullOrEmpty(headerLocation))
            {
                headerLocation = "top"; // default header location
            }
            headerLocation = headerLocation.ToLower();

            bool hasQuery = false;

            string criteria = "";
            string orderBy = "";
            criteria = context.GetInput("criteria");
            orderBy = context.GetInput("orderby");
            // Either criteria or orderby alone counts as a query.
            hasQuery =
                !string.IsNullOrEmpty(criteria) ||
                !string.IsNullOrEmpty(orderBy);

            // Only top passes "YES"; every other location passes "NO".
            if (headerLocation.Equals("top"))
            {
                connection.ConnectionString = ConnectionStringBuilder.q(
                        context.GetInput("version"),
                        file,
                        tempFile,
                        "YES",
                        "1");
            }
            else
            {
                connection.ConnectionString = ConnectionStringBuilder.q(
                        context.GetInput("version"),
                        file,
                        tempFile,
                        "NO",
                        "1");
                // Queries are allowed only with top and none; e.g. bottom with criteria throws.
                if (hasQuery && !headerLocation.Equals("none"))
                    throw new RSBException("get", "query is not supported with [" + headerLocation + "] header location");
            }

            // Build the query

            string query = "SELECT * FROM [" + tableName + "]";
            // Criteria and orderby are appended as given, e.g. criteria F1 > 3 and orderby F2 give
            // SELECT * FROM [Sheet1$] WHERE F1 > 3 ORDER BY F2.
            if (hasQuery)
            {
                if (!string.IsNullOrEmpty(criteria))
                    query = query + " WHERE " + criteria;
                if (!string.IsNullOrEmpty(orderBy))
                    query = query + " ORDER BY " + orderBy;

            }

            reader.OpenCommand(connection);
            DataTable table = reader.FillTable(query);
            reader.CloseConnection(connection);

            Range range = new Range(context, table);

            // Determine the columns
            string[] headerNames = null;
            // Header names are split on commas without trimming, so "a, b" yields a space before
            // b; they are used only by none and nonevertical.
            if (!string.IsNullOrEmpty(context.GetInput("headernames")))
            {
                var names = context.GetInput("headernames");
                headerNames = names.Split(',');
            }
            var headerOnly = DortaRo.GetAsBool(context.GetInput("headeronly"));

            // A location matching no case pushes nothing and raises no error.
            switch (headerLocation)
            {
                case "top":
                    range.PushTop(headerOnly);
                    break;
                case "bottom":
                    range.PushBottom(headerOnly);
                    break;
                case "none":
                    range.PushHorizontal(headerNames, headerOnly);
                    break;
                case "left":
                    range.PushLeft(headerOnly);
                    break;
                case "right":
                    range.PushRight(headerOnly);
                    break;
                case "nonevertical":
                    range.PushVertical(headerNames, headerOnly);
                    break;
            }
        }
        catch (OleDbException ex)
        {
            throw new ExcelException2(ex);
        }
        finally
        {
            if (connection != null)
            {
                if (connection.State != ConnectionState.Closed)
                    connection.Close();
            }
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
        }
    }
    /// <summary>
    /// Creates a worksheet from either a feed or columnnames, giving it a name not already used,
    /// inserts any feed items, then uploads the workbook.
    /// </summary>
    public static void CreateSheet(RSBContext context)
    {
        // Get the info
        string[] columns = null;
        OleDbConnection connection = new OleDbConnection();

        // Generate a temporary file
        string tempFile = context.GetInput("temporaryfolder");
        if (string.IsNullOrEmpty(tempFile))
            tempFile = Path.GetTempFileName();
        else
            tempFile = tempFile + "/" + Path.GetRandomFileName();

        // Open the file
        var file = context.GetInput("file");

        // When Utility.IsValidFile rejects the mapped path, ConnectionStringBuilder.f is called
        // with the file service, version and file before the workbook is read.
        if (!Utility.IsValidFile(context.MapPath(file)))
        {
            var fileService = (RSBFileService)context.GetService("file.service");
            ConnectionStringBuilder.f(fileService, context.GetInput("version"), file);
        }

        try
        {
            var feed = context.GetInput("feed");
            // Full attribute names of every map:* input are passed to DbCrud as they are, prefix
            // included.
            string[] maps = context.GetInputItem().ListAttrs("map:*");

            // Get the name of the sheet
            string sheet = context.GetInput("sheet");
            if (sheet.EndsWith("$"))
            {
                sheet = sheet.Substring(0, sheet.Length - 1); 
            }

            // Open the file
            
            var fileService = (RSBFileService)context.GetService("file.service");
            using (Stream input = fileService.Open(file, "r", false))
            {
                if (input.Length > 0)
                {
                    byte[] buffer = new byte[input.Length];
                    input.Read(buffer, 0, buffer.Length);
                    File.WriteAllBytes(tempFile, buffer);
                }
            }

            connection.ConnectionString = ConnectionStringBuilder.q(
                    context.GetInput("version"),
                    file,
                    tempFile,
                    "YES",
                    "2");
            connection.Open();

            // Check if the sheet already exists
            InformationSchema schema = new InformationSchema();
            ArrayList existing  = new ArrayList();
            foreach (string name in schema.GetTables(connection))
            {
                // TrimEnd removes every trailing $, so Data$ is compared as Data.
                existing.Add(name.TrimEnd('$'));
            }

            int suffix = 1;
            String baseName = sheet;
            // With Data and Data1 taken, Data is tried, then Data1, then Data2, which is used; the
            // suffix always goes on the base name and the comparison ignores case.
            while (true)
            {
                bool found = false;
                for (int i = 0; i < existing.Count; ++i)
                {
                    if (sheet.Equals((existing[i] as string), StringComparison.InvariantCultureIgnoreCase))
                    {
                        found = true;
                    }
                }


                if (found)
                {
                    sheet = baseName + (suffix++);
                }
                else
                {
                    break;
                }
            }
            // Creation uses the bare name in brackets, while the inserts afterwards use the same
            // name with a trailing $.
            string tableName = "[" + sheet + "]";

            // Need the column names
            RSBItem[] items = null;
            if (!string.IsNullOrEmpty(feed))
            {
                // Only the first feed item's attribute names define the columns; a feed with no
                // items leaves columns null.
                items = context.GetFeed(feed, context.GetInputItem());
                // Grab the names from the first item in the feed
                if (items != null && items.Length > 0)
                    columns = items[0].ListAttrs();
            }
            else
            {
                // Construct the array from the columnnames
                if (!string.IsNullOrEmpty(context.GetInput("columnnames")))
                {
                    var columnNames = context.GetInput("columnnames");
                    // Each name is trimmed, so "a, b" gives a and b.
                    columns = columnNames.Split(',');
                    for (int i = 0; i < columns.Length; i++)
                    {
                        columns[i] = columns[i].Trim();
                    }
                }
                else
                {
                    // We cannot create the worksheet
                    throw new ExcelException2(
                        "If not specifying 'feed' you must specify 'columnnames'.");
                }
            }


            // Generate the command for creating the table
            DbCrud crud = new DbCrud(context, connection,
                columns, maps, "@", "CREATE");
            // The sheet is created before any insert, and each feed item is then inserted through
            // the same DbCrud.
            crud.Create(tableName);

            tableName = "[" + sheet + "$]";
            if (items != null)
            {
                // Insert the items of the feed one by one
                foreach (RSBItem item in items)
                {
                    crud.InsertWithHeaders(tableName, item);
                }
            }

            // Close everything and upload everything
            context.SetOutput("file", file);
            context.SetOutput("sheet", sheet);
            context.PushItem("Excel workbook: " + file, "Created worksheet: " + sheet + " from the specified feed");
        }
        catch (OleDbException ex)
        {
            throw new ExcelException2(ex);
        }
        finally
        {
            if (connection != null)
            {
                if (connection.State != ConnectionState.Closed)
                    connection.Close();
            }

            if (File.Exists(tempFile))
            {
                FileStream input = File.OpenRead(tempFile);
                byte[] buffer = new byte[input.Length];
                input.Read(buffer, 0, buffer.Length);
                input.Close();
                if (buffer.Length > 0)
                {
                    var fileService = (RSBFileService)context.GetService("file.service");
                    using (var output = fileService.Open(file, "w", true))
                    {
                        output.Write(buffer, 0, buffer.Length);
                    }
                }
                File.Delete(tempFile);
            }
        }
    }

    /// <summary>
    /// E.g. Sheet1 gives Sheet1$, Sheet1$A1:C3 stays the same, and Sheet1#A1 gives Sheet1$A1; # is
    /// looked for only when there is no $, and a null range adds nothing.
    /// </summary>
    private static String NormalizeSheetName(String name)
    {
        string table = name; // name = 'Sheet1$'
        string cellRange = null;

        int index = name.IndexOf('$');
        if (index == -1)
            index = name.IndexOf('#');
        if (index > -1)
        {
            table = name.Substring(0, index);
            cellRange = name.Substring(index + 1);
        }

        String result = table + "$" + cellRange;
        return result;
    }

    /// <summary>
    /// HandleRow does nothing; this reader serves only OpenCommand, FillTable and CloseConnection.
    /// </summary>
    private sealed class NullRowReader : DbTableReader
    {

        public override void HandleRow(
            RSBContext context,
            int rowIndex,
            string[] fieldNames,
            IDataReader reader)
        {
        }

    }
}

/// <summary>
/// Holds one command shared by OpenCommand and the later reads; GetCommand returns null until
/// OpenCommand has run.
/// </summary>
internal abstract class DbRowReader
{
    private IDbCommand command;

    public abstract void HandleRow(RSBContext context, int rowIndex, string[] fieldNames, IDataReader reader);

    protected IDbCommand GetCommand()
    {
        IDbCommand result = this.command;
        return result;
    }

    /// <summary>
    /// Opens only a closed connection, and each call replaces the stored command with a new one.
    /// </summary>
    public void OpenCommand(IDbConnection connection)
    {
        if (connection.State == ConnectionState.Closed)
        {
            connection.Open();
        }

        this.command = connection.CreateCommand();
    }

    public void CloseConnection(IDbConnection connection)
    {
        if (connection != null)
        {
            if (connection.State != ConnectionState.Closed)
                connection.Close();
        }
    }

    /// <summary>
    /// E.g. skip 2 and maxRows 3 over ten records hand records three to five to HandleRow with
    /// indexes 0, 1 and 2; maxRows -1 means no limit.
    /// </summary>
    public virtual void ReadRows(RSBContext context, long skip, long maxRows, string commandText)
    {
        // Populate the command object
        this.command.CommandText = commandText;

        // Execute the reader
        IDataReader reader = this.command.ExecuteReader();
        // The reader is closed in finally even when HandleRow throws.
        try
        {
            // Fetch all the fields
            int fieldCount = reader.FieldCount < 0 ? 0 : reader.FieldCount;
            string[] fieldNames = new string[fieldCount];
            for (int i = 0; i < fieldCount; ++i)
            {
                // Field names are computed once through Utility.ToSafeIdentifier and passed to
                // every HandleRow call.
                fieldNames[i] = Utility.ToSafeIdentifier(reader.GetName(i));
            }

            // Skip first records

            int row;
            // The count is tested before Read, so reaching skip consumes no extra record, and a
            // short result just leaves the next loop with nothing to read.
            for (row = 0; row < skip && reader.Read(); ++row)
            {; }

            // Call HandleRow for each record

            for (row = 0; (maxRows == -1 || row < maxRows) && reader.Read(); ++row)
            {
                this.HandleRow(context, row, fieldNames, reader);
            }
        }
        finally
        {
            // ensure the reader is closed
            reader.Close();
        }
    }

}

/// <summary>
/// Loads a whole query result into a DataTable through the stored command, which must come from
/// OpenCommand on an OLE DB connection.
/// </summary>
internal abstract class DbTableReader : DbRowReader
{
    public DataTable FillTable(string query)
    {
        var adapter = new OleDbDataAdapter();
        // Populate the command object
        this.GetCommand().CommandText = query;
        // The as cast yields null for a command that is not an OleDbCommand.
        adapter.SelectCommand = this.GetCommand() as OleDbCommand;

        // Execute the request
        var table = new DataTable();
        // Fill leaves an already open connection open, so the caller still closes it.
        adapter.Fill(table);

        var result = table;
        return result;
    }
}
}
