/*
 * Static operations that read, query and change spreadsheet workbooks for an RSBContext; they take
 * their parameters from context inputs and emit results through SetOutput and PushItem. Reading,
 * updating, inserting and deleting rows go through LoadSheetReader, which checks the file,
 * resolves the sheet specification with ResolveSheet (either "sheet#range" or a defined name) and
 * clips the requested range to the sheet's used range. QueryRows either streams rows straight from
 * a SheetResultSet, or copies them into SQLite with CreateTable and WriteToDatabase and then runs
 * a SQL query over that table. UpdateRow and InsertRow both end in WriteCells, which turns header
 * names into cell addresses through ConvertHeaderCells, HeaderToCellName and FindIndex. SheetCache
 * is static state shared by all callers, keyed by the ConnectionIdKey input and then by the
 * upper-cased sheet name, so QueryRows can reuse a reader across calls.
 */
using System;
using System.Text;
using System.IO;
using System.Data;

using MelmeTro.ExcelOps.calc;

namespace App.Operations
{
  /// <summary>
  /// Only static members do work here; an instance carries no state, and all shared state sits in
  /// the static fields at the end of the class.
  /// </summary>
  internal sealed class ExcelActions
  {
    public ExcelActions()
    {
    }

    /// <summary>
    /// Loads a reader with read access and passes the context to WriteColumnSchema; when
    /// LoadSheetReader returns null, because the used range or the clipped range is empty, nothing
    /// is written.
    /// </summary>
    public static void AppendRow(MelmeTro.RSBContext context)
    {
      SheetReader reader = LoadSheetReader(context, Qt.Read);
      if (reader == null)
        return;

      reader.WriteColumnSchema(context);
    }

    /// <summary>
    /// Reads the rows of a sheet, either directly or through a SQL query over a database holding the sheet.
    /// </summary>
    /// <param name="context"></param>
    public static void QueryRows(MelmeTro.RSBContext context)
    {
      string query = context.GetInput(OptionKeys.QueryKey);
      string tablename = context.GetInput(OptionKeys.SheetKey);
      string workerid = context.GetInput(OptionKeys.ConnectionIdKey);
      string dbfilepath = context.GetInput(OptionKeys.TempDbKey);

      // ":memory:" is the SQLite name for a database held in memory, so without a TempDbKey input
      // the copied sheet data exists only while the connection is open.
      if (dbfilepath == null || dbfilepath.Length <= 0)
        dbfilepath = ":memory:";

      string fromClause = null;

      if (query == null || query.Length <= 0)
      {
        string qcriteria = context.GetInput("criteria");
        string qorderby = context.GetInput("orderby");

        // A query is generated only when no explicit query was given and ng is not true for both
        // criteria and orderby; for example tablename Sheet1, criteria "Price > 5", orderby "Name"
        // and limit "10" yield "SELECT * FROM [Sheet1] WHERE Price > 5 ORDER BY Name LIMIT 10".
        if (!(StringUtils.ng(qcriteria) && StringUtils.ng(qorderby)))
        {
          fromClause = "SELECT * FROM [" + tablename + "]";
          query = fromClause;
          if (!StringUtils.ng(qcriteria))
            query += " WHERE " + qcriteria;
          if (!StringUtils.ng(qorderby))
            query += " ORDER BY " + qorderby;

          string qlimit = context.GetInput("limit");
          int limitValue;
          // A limit text that does not parse as an int is dropped without an error, and the query
          // then runs with no LIMIT clause.
          if (!StringUtils.ng(qlimit) && int.TryParse(qlimit, out limitValue))
            query += " LIMIT " + limitValue;
        }
      }

      SheetReader reader = null;
      // tablename must be non-null here because ToUpper is called on it; upper-casing makes the
      // cache key the same for "sheet1" and "SHEET1".
      string upperName = tablename.ToUpper();
      // On a hit the cached reader is reused and nQ is called on its context; on a miss an inner
      // lookup is created for the worker if it has none, and the newly loaded reader is stored
      // under the upper-cased name.
      if (SheetCache.ContainsKey(workerid) && SheetCache.sj(workerid).ContainsKey(upperName))
      {
        reader = SheetCache.sj(workerid).sj(upperName);
        reader.GetContext().nQ();
      }
      else
      {
        if (!SheetCache.ContainsKey(workerid))
          SheetCache.sQ(workerid, new Lookup<string, SheetReader>());
        reader = LoadSheetReader(context, Qt.Read);
        SheetCache.sj(workerid).sQ(upperName, reader);
      }

      if (reader == null)
        return;

      // CreateTable names its table from the sheet context's nr() value, so the generated prefix
      // is rebuilt with that name while the WHERE, ORDER BY and LIMIT tail after the prefix is
      // kept unchanged.
      if (fromClause != null)
        query = "SELECT * FROM [" + reader.GetContext().nr() + "]" + query.Substring(fromClause.Length);

      // A non-empty query, whether given or generated, takes the SQLite path; otherwise rows are
      // emitted directly from the reader's result set.
      if (query != null && query.Length > 0)
      {
        MelmeTro.oputils.sqlite.SqliteDatabase db = null;
        try
        {
          db = new MelmeTro.oputils.sqlite.SqliteDatabase(dbfilepath);
          db.Open();

          CacheDatabase.sH(db);

          // The table has to be created and filled before the query is prepared, because the query
          // reads from it.
          WriteToDatabase(reader, db);

          db.PrepareStatement(query);
          db.ExecuteReader();

          while (db.Next())
          {
            // The excel:* attributes are cleared before each row, so that a column missing from
            // this row does not keep the value set for the previous pushed item.
            context.GetOutputItem().ClearAttrs("excel:*");

            int count = db.GetColumnCount();
            for (int i = 0; i < count; i++)
            {
              object value = db.GetValue(i);
              // A null column value sets no attribute at all, instead of setting an empty one.
              if (value != null)
              {
                context.SetOutput(StringUtils.nE(db.GetColumnName(i)), value.ToString());
              }
            }
            context.PushItem();
          }
        }
        catch (Exception ex)
        {
          // Any failure, including SQL syntax errors in a given query, reaches the caller wrapped
          // in RssExcelException.
          throw new RssExcelException(ex);
        }
        finally
        {
          // Errors while closing are swallowed, so they cannot replace the exception already in
          // flight or fail a query that succeeded.
          try
          {
            if (db != null && !db.IsClosed())
              db.Close();
          }
          catch (Exception)
          {
          }
        }
      }
      else
      {
        SheetResultSet resultSet = reader.BuildResultSet();
        string[] columnNames = resultSet.GetColumnNames();
        int limit = reader.GetRowLimit();
        for (int row = 0; row < resultSet.GetRowCount(); row++)
        {
          // A limit of -1 means no limit; otherwise the loop stops once row + 1 exceeds the limit,
          // so a limit of 3 emits rows 0, 1 and 2 and breaks at row 3.
          if (limit != -1 && limit < row + 1)
            break;

          object[] val = resultSet.GetRow(row);
          if (val == null)
            continue;

          for (int jj = 0; jj < val.Length; jj++)
          {
            if (val[jj] == null)
              continue;

            string data = val[jj].ToString();
            // DateTime values are written with the shared DateFormat pattern; bool.ToString gives
            // "True" or "False", which become "TRUE" or "FALSE".
            if (val[jj] is System.DateTime)
            {
              data = DateFormat.sj((System.DateTime)val[jj]);
            }
            else if (val[jj] is bool)
            {
              data = data.ToUpper();
            }

            context.SetOutput(StringUtils.nE(columnNames[jj]), data);
          }

          // Only on the last row: when the context's dao flag is set, the first column of that row
          // goes out as rows@next (val[0] + "" gives "" if it is null); otherwise sK is called on
          // this worker's cache with the same upper-cased key used when storing.
          if (row == resultSet.GetRowCount() - 1)
          {
            if (reader.GetContext().dao)
              context.SetOutput(NextRowsAttribute, val[0] + "");
            else if (SheetCache.ContainsKey(workerid))
              SheetCache.sj(workerid).sK(tablename.ToUpper());
          }

          context.PushItem();
        }
      }
    }

    /// <summary>
    /// Update a row of a file. The row is identified by its offset within the document and the header location specification.
    /// </summary>
    /// <param name="context"></param>
    public static void UpdateRow(MelmeTro.RSBContext context)
    {
      // Write access means LoadSheetReader skips InitializeRead.
      SheetReader reader = LoadSheetReader(context, Qt.Write);
      if (reader == null)
        return;

      string id = context.GetInput("ID");
      if (id == null || id.Length <= 0)
        throw new RssExcelException("The ID must be provided to update the record.");

      int index = -1;
      try
      {
        // The ID is 1-based, so ID "5" gives index 4; "0" or a negative ID gives an index below
        // zero and is rejected below, and text that does not parse, or overflows, is reported as
        // not being an integer.
        index = int.Parse(id) - 1;
      }
      catch
      {
        throw new RssExcelException("The ID must be an integer.");
      }

      if (index < 0)
      {
        throw new RssExcelException("Invalid id [" + id + "] encountered.");
      }

      WriteCells(context, reader, index);
    }

    /// <summary>
    /// Writes the value# attributes of the input item into the sheet, at the cell# targets or
    /// across the range input, recalculates on request, then calls nI and reports the change as one
    /// output item.
    /// </summary>
    private static void WriteCells(MelmeTro.RSBContext context, SheetReader reader, int row)
    {
      bool allowFormula = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionKeys.AllowFormulaKey));
      string range = context.GetInput("range");

      // Each cell# entry may be a header name, which is converted to a cell address on this row
      // according to the reader's header mode.
      string[] cells = ConvertHeaderCells(reader, GetAttributeValues(context, "cell"), row);
      string[] values = GetAttributeValues(context, "value");

      if (cells.Length == 0)
        throw new RssExcelException("The attribute 'cell#' is required by 'excelUpdateRow'.");
      // Even when a range is given, the cell# list is still required and must have as many entries
      // as value#.
      if (cells.Length != values.Length)
        throw new RssExcelException("The cells and values must match.");

      SheetContext sheet = reader.GetContext();

      if (range == null || range.Length <= 0)
      {
        try
        {
          for (int jj = 0; jj < cells.Length; jj++)
          {
            // Formula support
            if (values[jj] != null && values[jj].StartsWith("=") && allowFormula == true)
            {
              sheet.sz(cells[jj], values[jj].Substring(1));
            }
            else
            {
              sheet.sy(cells[jj], values[jj]);
            }
          }
        }
        catch (Exception ex)
        {
          throw new RssExcelException(ex);
        }
      }
      else
      {
        try
        {
          RangeSource rangeInfo = new RangeSource(sheet, range);
          // The number of values must equal nK() times na() of the range; they are then used in
          // loop order, the rowIndex loop outside and the columnIndex loop inside, so the second
          // value goes to the next column of the same row.
          if (values.Length != rangeInfo.nK() * rangeInfo.na())
          {
            throw new RssExcelException("The cells in the range and values must match.");
          }

          int valueCounter = 0;
          for (int rowIndex = rangeInfo.nE(); rowIndex <= rangeInfo.nL(); rowIndex++)
          {
            for (int columnIndex = rangeInfo.nt(); columnIndex <= rangeInfo.nj(); columnIndex++)
            {
              string data = values[valueCounter++];
              // Formula support
              if (data != null && data.StartsWith("=") && allowFormula == true)
              {
                // The same formula rule as the cell# path applies here, but the value goes to r
                // instead of H.
                sheet.r(rowIndex, columnIndex, data.Substring(1));
              }
              else
              {
                sheet.H(rowIndex, columnIndex, data);
              }
            }
          }
        }
        catch (Exception ex)
        {
          throw new RssExcelException(ex);
        }
      }

      // Recalculation runs only when RecalculateKey is true, and only after every cell has been
      // written.
      bool recalculate = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionKeys.RecalculateKey));
      if (recalculate)
      {
        try
        {
          sheet.nX().nQ();
        }
        catch (Exception ex)
        {
          throw new RssExcelException(ex);
        }
      }

      try
      {
        string file = context.GetInput(OptionKeys.FileKey);
        // nI is called before any output is set, so a failure there leaves no output item.
        sheet.nI();
        context.SetOutput("file", file);
        // The id is reported 1-based again; range is echoed as given and is null when no range
        // input was supplied.
        context.SetOutput("id", (row + 1) + "");
        context.SetOutput("sheet", sheet.nr());
        context.SetOutput("range", range);
        context.PushItem("Updated workbook: " + file, "Cell updated in " + sheet.nr());
      }
      catch (Exception ex)
      {
        throw new RssExcelException(ex);
      }
    }

    /// <summary>
    /// Lists the sheets of a workbook and, optionally, its custom names.
    /// </summary>
    /// <param name="context"></param>
    public static void ListSheets(MelmeTro.RSBContext context)
    {
      // Emits one item per sheet, in index order, with its nr() value as "sheet", then one item
      // per defined name when IncludeCustomNamesKey is true.
      bool includeNames = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionKeys.IncludeCustomNamesKey));
      string file = context.GetInput(OptionKeys.FileKey);
      if (!StringUtils.sH(file))
        throw new RssExcelException("The file doesn't exist.");

      try
      {
        DX workbook = new DX();
        // The workbook operations here follow the same order: nK("LoadSheet=false"), then
        // nH(file), before any sheet or name is read.
        workbook.nK("LoadSheet=false");
        workbook.nH(file);
        for (int i = 0; i < workbook.nX(); i++)
        {
          context.SetOutput("sheet", workbook.ns(i).nr());
          context.PushItem();
        }

        if (includeNames)
        {
          DefinedName[] names = workbook.nI();
          foreach (DefinedName name in names)
          {
            context.SetOutput("customname", name.Name);
            context.SetOutput("value", name.Value);
            context.PushItem();
          }
        }
      }
      catch (Exception ex)
      {
        throw new RssExcelException(ex);
      }
    }

    /// <summary>
    /// Makes a given range of cells a custom name. Note that this can be any range,
    /// even cells within a sheet.
    /// </summary>
    /// <param name="context"></param>
    public static void NameRange(MelmeTro.RSBContext context)
    {
      string file = context.GetInput(OptionKeys.FileKey);
      if (!StringUtils.sH(file))
        throw new RssExcelException("The file doesn't exist.");

      string sheetName = context.GetInput("sheet");
      if (StringUtils.ng(sheetName))
        throw new RssExcelException("You must specify a sheet.");

      string range = context.GetInput("range");
      if (StringUtils.ng(range))
        throw new RssExcelException("You must specify a range.");

      string name = context.GetInput("name");
      if (StringUtils.ng(name))
        throw new RssExcelException("You must specify a name.");

      try
      {
        DX workbook = new DX();
        workbook.nK("LoadSheet=false");
        workbook.nH(file);

        // ResolveSheet throws when no sheet matches; the resolved sheet name can differ from the
        // input when the input contained '#' or matched a defined name.
        Qj sheetInfo = ResolveSheet(workbook, sheetName);
        sheetName = sheetInfo.g;

        // A range without a sheet part gets the resolved sheet as prefix, so sheet "Data" and
        // range "A1:B5" become "Data!A1:B5"; a range that already contains '!' is kept, even if it
        // refers to another sheet.
        if (range.IndexOf('!') == -1)
          range = sheetName + "!" + range;

        workbook.H(name, range, true);
        // Outputs are set only after both H and nP succeed.
        workbook.nP();

        context.SetOutput("file", file);
        context.SetOutput("sheet", sheetName);
        context.SetOutput("range", range);
        context.SetOutput("name", name);

        context.PushItem("Updated workbook: " + file, "Range [" + range + "] named to " + name);
      }
      catch (Exception ex)
      {
        throw new RssExcelException(ex);
      }
    }

    /// <summary>
    /// Removes a given custom name.
    /// </summary>
    /// <param name="context"></param>
    public static void RemoveName(MelmeTro.RSBContext context)
    {
      string file = context.GetInput(OptionKeys.FileKey);
      if (!StringUtils.sH(file))
        throw new RssExcelException("The file doesn't exist.");

      string name = context.GetInput("name");
      if (StringUtils.ng(name))
        throw new RssExcelException("You must specify a name.");

      try
      {
        DX workbook = new DX();
        workbook.nK("LoadSheet=false");
        workbook.nH(file);

        // The name is passed to na as given; the file and name outputs follow nP, so they are set
        // only after it returns.
        workbook.na(name);
        workbook.nP();

        context.SetOutput("file", file);
        context.SetOutput("name", name);

        context.PushItem("Updated workbook: " + file, "Custom Name [" + name + "] was removed.");
      }
      catch (Exception ex)
      {
        throw new RssExcelException(ex);
      }
    }

    /// <summary>
    /// With an ID, a row or column is inserted before that 1-based position; without one, it goes
    /// just past the end of the reader's row source, and a defined name used as the sheet
    /// specification is extended to cover it; cell# and value# are written there afterwards.
    /// </summary>
    public static void InsertRow(MelmeTro.RSBContext context)
    {
      SheetReader reader = LoadSheetReader(context, Qt.Write);
      if (reader == null)
        return;

      string id = context.GetInput("ID");
      SheetContext sheet = reader.GetContext();
      int index = 0;

      try
      {
        // Determine id
        if (!StringUtils.ng(id))
        {
          // ID "3" gives index 2, and the row source is not consulted in this branch.
          index = MelmeTro.DortaRo.GetAsInt(id) - 1;
          if (index < 0)
            throw new RssExcelException("Invalid id [" + id + "] encountered.");

          // Insert before ID
          switch (reader.GetRangeMode())
          {
            case RangeMode.Left:
            case RangeMode.NoneVertical: sheet.ns(index, 1); break;
            case RangeMode.Top:
            case RangeMode.None: sheet.nn(index, 1); break;
            default:
              throw new RssExcelException("The header location is not supported.");
          }
        }
        else
        {
          // This switch has no default, so for Bottom or Right the index stays 0 and no insert
          // call is made before WriteCells runs.
          switch (reader.GetRangeMode())
          {
            case RangeMode.Left:
            // The new index is one past nj() for the column-oriented modes and one past nL() for
            // the row-oriented ones, for example 11 when nL() is 10.
            case RangeMode.NoneVertical: index = reader.GetRowSource().nj() + 1; sheet.ns(index, 1); break;
            case RangeMode.Top:
            case RangeMode.None: index = reader.GetRowSource().nL() + 1; sheet.nn(index, 1); break;
          }

          // Extend the named range to cover the new row.
          if (reader.HasSheetName())
          {
            string rangeName = reader.GetSheetName();
            RangeSource rangeInfo = sheet.nX().nL(rangeName);
            // The casts to object force a reference comparison against the RangeSource.cts
            // instance, bypassing any overloaded == operator.
            if ((object)rangeInfo != (object)RangeSource.cts)
            {
              switch (reader.GetRangeMode())
              {
                case RangeMode.Left:
                case RangeMode.NoneVertical:
                  {
                    // Only the end coordinate grows by one, capped with Math.Min at SheetContext.s
                    // for this mode and at SheetContext.czx for the row modes; for example nj() 9
                    // becomes 10 unless that exceeds the cap.
                    rangeInfo = new RangeSource(rangeInfo.nn(), rangeInfo.nE(), rangeInfo.nt(), rangeInfo.nL(), Math.Min(SheetContext.s, rangeInfo.nj() + 1));
                    break;
                  }
                case RangeMode.Top:
                case RangeMode.None:
                  {
                    rangeInfo = new RangeSource(rangeInfo.nn(), rangeInfo.nE(), rangeInfo.nt(), Math.Min(SheetContext.czx, rangeInfo.nL() + 1), rangeInfo.nj());
                    break;
                  }
              }
              // The defined name is set again from the grown range's nV() text, and nP is called
              // before the cells are written.
              sheet.nX().H(rangeName, rangeInfo.nV(), true);
              sheet.nX().nP();
            }
          }
        }

        // Runs inside the try, so an RssExcelException from WriteCells is wrapped once more.
        WriteCells(context, reader, index);
      }
      catch (Exception ex)
      {
        throw new RssExcelException(ex);
      }
    }

    public static void DeleteRows(MelmeTro.RSBContext context)
    {
      SheetReader reader = LoadSheetReader(context, Qt.Write);
      if (reader == null)
        return;

      string id = context.GetInput("ID");
      if (id == null || id.Length <= 0)
        throw new RssExcelException("The ID must be provided to update the record.");

      int index = -1;
      try
      {
        index = int.Parse(id) - 1;
      }
      catch (Exception)
      {
        throw new RssExcelException("The ID must be an integer.");
      }

      if (index < 0)
      {
        throw new RssExcelException("Invalid id [" + id + "] encountered.");
      }

      // Count must be positive; together with the 1-based ID it selects the block to remove, for
      // example ID 4 with count 2 gives index 3 and count 2.
      int count = MelmeTro.DortaRo.GetAsInt(context.GetInput("count"));
      if (count <= 0)
      {
        throw new RssExcelException("You must specify a positive number for row count to delete from the document.");
      }

      SheetContext sheet = reader.GetContext();
      try
      {
        // Left and NoneVertical use ng and Top and None use nE; with no default, Bottom and Right
        // remove nothing but still reach the save and output steps below.
        switch (reader.GetRangeMode())
        {
          case RangeMode.Left:
          case RangeMode.NoneVertical:
            sheet.ng(index, count);
            break;


          case RangeMode.Top:
          case RangeMode.None:
            sheet.nE(index, count);
            break;
        }
      }
      catch (Exception ex)
      {
        throw new RssExcelException(ex);
      }

      bool recalculate = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionKeys.RecalculateKey));
      if (recalculate)
      {
        try
        {
          sheet.nX().nQ();
        }
        catch (Exception ex)
        {
          throw new RssExcelException(ex);
        }
      }

      try
      {
        string file = context.GetInput(OptionKeys.FileKey);
        sheet.nI();
        context.SetOutput("file", file);
        context.SetOutput("sheet", sheet.nr());
        // The message concatenates the sheet object itself, so its text is whatever
        // SheetContext.ToString returns, not necessarily nr().
        context.PushItem("Updated workbook: " + file, count + " rows deleted from " + sheet);
      }
      catch (Exception ex)
      {
        throw new RssExcelException(ex);
      }
    }

    public static void CreateSheet(MelmeTro.RSBContext context)
    {
      string file = context.GetInput(OptionKeys.FileKey);
      bool overwrite = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionKeys.OverwriteKey));

      // The file checks run before the sheet-name check, so an existing file has already gone
      // through sX when a missing sheet name is reported.
      if (file == null || file.Length <= 0)
      {
        throw new RssExcelException("The file name is needed.");
      }

      if (StringUtils.sH(file))
      {
        if (!overwrite)
        {
          throw new RssExcelException("File exists and overwrite was set to false.");
        }

        // Delete the file.
        StringUtils.sX(file);
      }

      string sheetName = context.GetInput("sheet");
      if (sheetName == null || sheetName.Length <= 0)
      {
        throw new RssExcelException("The sheet name is needed.");
      }

      ExcelCommon.sI(context, file);

      try
      {
        DX workbook = new DX();
        workbook.nK("LoadSheet=false");
        workbook.nH(file);
        // After ng is called with nX() + 1, the sheet taken is the one at the last index, nX() -
        // 1.
        workbook.ng(workbook.nX() + 1);
        SheetContext newSheet = workbook.ns(workbook.nX() - 1);

        // Rename sheet.
        newSheet.sz(sheetName);

        // The names of all sheets, the new one included, are collected and passed through
        // ArrayTransform.sH, and the last entry of the result is applied to the new sheet.
        string[] sheetNames = new string[workbook.nX()];
        for (int i = 0; i < workbook.nX(); i++)
        {
          sheetNames[i] = workbook.ns(i).nr();
        }

        sheetNames = ArrayTransform.sH(sheetNames);
        newSheet.sz(sheetNames[sheetNames.Length - 1]);

        // The argument is a minimal SpreadsheetML worksheet with an empty sheetData element, a
        // dimension of A1 and default page margins.
        newSheet.sy("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><dimension ref=\"A1\"/><sheetViews><sheetView tabSelected=\"1\" workbookViewId=\"0\"/></sheetViews><sheetFormatPr defaultRowHeight=\"15\"/><sheetData/><pageMargins left=\"0.7\" right=\"0.7\" top=\"0.75\" bottom=\"0.75\" header=\"0.3\" footer=\"0.3\"/></worksheet>");

        string feed = context.GetInput("feed");
        string columnNames = context.GetInput("columnnames");

        // Write out the data.
        String[] headers = new string[0];
        // A feed takes precedence over columnnames; when both are empty the sheet is saved with no
        // header row.
        if (!StringUtils.ng(feed))
        {
          WriteFeed(context, newSheet, feed);
        }
        else if (!StringUtils.ng(columnNames))
        {
          if (!StringUtils.ng(columnNames))
          {
            // Each piece produced by nn with "," is trimmed, so " Id, Name " gives the headers
            // "Id" and "Name".
            headers = StringUtils.nn(columnNames, ",");
          }

          for (int column = 0; column < headers.Length; column++)
          {
            headers[column] = headers[column].Trim();
          }

          // The header row is written at row index 0, one column per header, in the given order.
          Worksheet cell = newSheet.nu().sB(0, true);

          for (int column = 0; column < headers.Length; column++)
          {
            cell.sB(column, true).sC(headers[column], false);
          }
        }

        // nI is called on the new sheet before nP on the workbook.
        newSheet.nI();
        workbook.nP();
      }
      catch (Exception ex)
      {
        throw new RssExcelException(ex);
      }
    }

    /// <summary>
    /// Write the feed to the document.
    /// </summary>
    /// <param name="context"></param>
    private static void WriteFeed(MelmeTro.RSBContext context, SheetContext sheet, string feedName)
    {
      // Fetch the data.
      MelmeTro.RSBItem[] items = context.GetFeed(feedName, context.GetInputItem());
      if (items == null || items.Length <= 0)
        return;

      // The first item's attribute list alone decides the columns; attributes that appear only on
      // later items are ignored.
      string[] attrs = items[0].ListAttrs();
      if (attrs == null || attrs.Length <= 0)
        return;

      MyHashtable<string, string> map = new MyHashtable<string, string>();
      string[] mapAttrs = context.GetInputItem().ListAttrs("map:*");

      foreach (string attr in attrs)
      {
        // Without map:* inputs every attribute maps to itself; with them, an attribute is kept
        // only when some map:X input equals its name ignoring case, and the column header becomes
        // X (Substring(4) drops "map:"), so map:Customer = "name" turns attribute "Name" into
        // column "Customer".
        if (mapAttrs == null)
        {
          map.Put(attr, attr);
        }
        else
        {
          foreach (string mapAttr in mapAttrs)
          {
            string mapped = context.GetInput(mapAttr);
            if (mapped != null && attr.ToLower().CompareTo(mapped.ToLower()) == 0)
            {
              string header = mapAttr.Substring(4);
              map.Put(header, attr);
              break;
            }
          }
        }
      }

      // Column order is the order in which map.Keys() yields the keys, and headers and data follow
      // that same order.
      string[] keys = new string[map.Size()];
      int j = 0;
      foreach (string key in map.Keys())
        keys[j++] = key;

      // Header.
      Worksheet row = sheet.nu().sB(0, true);
      for (int column = 0; column < keys.Length; column++)
      {
        // Header text is passed through CleanHeaderName, while the map lookup below still uses the
        // key as it was.
        row.sB(column, true).sC(CleanHeaderName(keys[column]), false);
      }

      for (int i = 0; i < items.Length; i++)
      {
        // Data rows start at index 1, below the header; an item is written in every mapped column,
        // whatever GetAttr returns for it.
        row = sheet.nu().sB(i + 1, true);
        for (int column = 0; column < keys.Length; column++)
        {
          string attrName = map.Get(keys[column]);
          row.sB(column, true).sC(items[i].GetAttr(attrName), false);
        }
      }
    }

    /// <summary>
    /// Applies StringUtils.Q twice, first with ":" and then with "@", each paired with an empty
    /// string.
    /// </summary>
    private static string CleanHeaderName(string name)
    {
      name = StringUtils.Q(name, ":", "");
      name = StringUtils.Q(name, "@", "");

      return name;
    }

    /// <summary>
    /// Retrieves the values of the attribute of a given name.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    private static string[] GetAttributeValues(MelmeTro.RSBContext context, string name)
    {
      MelmeTro.RSBItem it = context.GetInputItem();
      // Values are read by position from 0 to GetAttrCount(name) - 1, so the result keeps the
      // order of the indexed attributes.
      int count = it.GetAttrCount(name);
      string[] ret = new string[count];
      for (int i = 0; i < count; i++)
      {
        ret[i] = it.GetAttr(name, i);
      }

      return ret;
    }

    /// <summary>
    /// Converts cells, which are headers, to proper cell names.
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="cells"></param>
    /// <returns></returns>
    private static string[] ConvertHeaderCells(SheetReader reader, string[] cells, int row)
    {
      // An empty input is returned as the same array, which lets WriteCells report the missing
      // cell# attribute itself.
      if (cells.Length <= 0)
        return cells;

      string[] ret = new string[cells.Length];
      // Column names are fetched once and reused for every cell in the list.
      string[] rowValues = reader.GetColumnNames();

      for (int i = 0; i < cells.Length; i++)
      {
        ret[i] = HeaderToCellName(cells[i], reader.GetRowSource(), reader.GetRangeMode(), row, rowValues);
      }

      return ret;
    }

    /// <summary>
    /// Converts a header of a given name at the given row to a cell name.
    /// </summary>
    /// <param name="header"></param>
    /// <param name="range"></param>
    /// <returns></returns>
    private static string HeaderToCellName(string header, RangeSource range, RangeMode mode, int row, string[] columnNames)
    {
      if (header == null || header.Length == 0)
        throw new RssExcelException("The cell name cannot be null.");

      int index = -1;

      string ret;
      switch (mode)
      {
        case RangeMode.None:
          {
            // In None mode a header for which CellParser.na is true is used verbatim; otherwise it
            // is upper-cased and given the 1-based row, so "b" on row index 4 becomes "B5".
            if (CellParser.na(header))
              ret = header;
            else
              ret = header.ToUpper() + (row + 1);
            break;
          }
        case RangeMode.Top:
          {
            // Top mode looks the header up among the column names; the column is
            // CellParser.sD(range.nt() + index) and the row number is row + 1.
            index = FindIndex(columnNames, header, true, true);
            if (index < 0)
              throw new RssExcelException("The cell [" + header + "] could not be found.");

            ret = CellParser.sD(range.nt() + index) + (row + 1);
            break;
          }
        case RangeMode.NoneVertical:
          {
            // NoneVertical swaps the roles: CellParser.sD(row) supplies the letters and
            // StringHelper.sI(header, 1) supplies the rest.
            ret = CellParser.sD(row) + StringHelper.sI(header, 1);
            break;
          }
        case RangeMode.Left:
          {
            index = FindIndex(columnNames, header, true, true);
            if (index < 0)
              throw new RssExcelException("The cell [" + header + "] could not be found.");

            // Left mode uses CellParser.sD(row) for the letters and range.nE() + index + 1 as the
            // number, so index 2 with nE() of 0 gives row 3.
            ret = CellParser.sD(row) + (range.nE() + index + 1);
            break;
          }
        default:
          throw new RssExcelException("The headerlocation is not supported.");
      }

      return ret;
    }

    /// <summary>
    /// Matches string, presenting options of ignoring case and ignoring the non-word
    /// characters.
    /// </summary>
    /// <param name="values"></param>
    /// <param name="target"></param>
    /// <param name="ignoreCase"></param>
    /// <param name="ignoreNonWord"></param>
    /// <returns></returns>
    private static int FindIndex(string[] values, string target, bool ignoreCase, bool ignoreNonWord)
    {
      // Loop all the values.
      string[] cleaned = new string[values.Length];
      // When ignoreNonWord is false, cleaned keeps only nulls, MatchIndex skips them, and so the
      // second pass cannot match anything.
      if (ignoreNonWord)
      {
        for (int i = 0; i < values.Length; i++)
        {
          cleaned[i] = StringUtils.nE(values[i]);
        }
      }

      // The raw values are tried first and the nE-transformed values only if that finds nothing,
      // so an exact header match wins over a cleaned one.
      int ret = MatchIndex(values, target, ignoreCase);
      if (ret < 0)
        ret = MatchIndex(cleaned, target, ignoreCase);

      return ret;
    }

    /// <summary>
    /// Matches a string.
    /// </summary>
    /// <param name="values"></param>
    /// <param name="target"></param>
    /// <param name="ignoreCase"></param>
    /// <returns></returns>
    private static int MatchIndex(string[] values, string target, bool ignoreCase)
    {
      // Returns -1 for null or empty values or a null target; null entries are skipped and the
      // first match wins.
      if (values == null || values.Length <= 0 || target == null)
        return -1;

      int ret = -1;
      if (ignoreCase)
      {
        // ToLower uses the current culture, so case-insensitive matches follow that culture's
        // casing rules.
        target = target.ToLower();
      }

      for (int i = 0; i < values.Length; i++)
      {
        if (values[i] != null)
        {
          string candidate = values[i];
          if (ignoreCase)
          {
            candidate = candidate.ToLower();
          }

          if (candidate.Equals(target))
          {
            ret = i;
            break;
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Retrieves and optionally initializes all data structures necessary for processing the file.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="access"></param>
    /// <returns></returns>
    private static SheetReader LoadSheetReader(MelmeTro.RSBContext context, Qt access)
    {
      // Builds a SheetReader for the sheet named by the inputs: it parses the options, loads the
      // workbook, configures the reader, then returns null when the used range or the clipped
      // range is empty, and otherwise sets the reader's row source to the clipped range.
      bool ignoreCalcError = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionKeys.IgnoreCalcErrorKey));
      bool recalculate = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionKeys.RecalculateKey));
      bool autoDiscover = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionKeys.AutoDiscoverColumnTypeKey));

      string emptyMode = context.GetInput(OptionKeys.EmptyValueReadModeKey);
      string nullMode = context.GetInput(OptionKeys.NullValueReadModeKey);
      string logFile = context.GetInput(OptionKeys.LogFileKey);
      string file = context.GetInput(OptionKeys.FileKey);
      string sheetName = context.GetInput(OptionKeys.SheetKey);
      string headerLocation = context.GetInput(OptionKeys.HeaderLocationKey);
      string limitText = context.GetInput(OptionKeys.LimitKey);
      string pageSize = context.GetInput(OptionKeys.PageSizeKey);

      // No HeaderLocationKey input means None, while unrecognized text means NoneVertical, as
      // ParseHeaderLocation falls back to that.
      RangeMode rangeMode = RangeMode.None;
      if (headerLocation != null)
      {
        rangeMode = ParseHeaderLocation(headerLocation);
      }

      int limit = -1;
      if (limitText != null && limitText.Length > 0)
      {
        // This parse is outside every try block, so a non-numeric limit surfaces as a
        // FormatException, not as an RssExcelException.
        limit = int.Parse(limitText);
      }

      // Validate the file exists.
      if (!StringUtils.sH(file))
      {
        throw new RssExcelException("The file doesn't exist.");
      }

      DX workbook = new DX();

      SheetContext sheet = null;
      Qj sheetInfo = null;
      SheetReader reader = new SheetReader();
      RangeSource range = null;

      string[] headerNames = GetHeaderNames(context);

      if (logFile != null && logFile.Length > 0)
      {
        workbook.sz(new DefaultLogger(context, logFile));
      }

      // Register the formula extension.
      string formulaExtension = context.GetInput(OptionKeys.FormulaExtensionKey);
      // An error in the formula extension is ignored when IgnoreCalcErrorKey is true; otherwise it
      // stops the load.
      if (formulaExtension != null && formulaExtension.Length > 0)
      {
        try
        {
          workbook.nM(formulaExtension);
        }
        catch (Exception ex)
        {
          if (!ignoreCalcError)
            throw new RssExcelException(ex);
        }
      }

      if (!StringUtils.ng(pageSize))
      {
        reader.ProgressInterval = MelmeTro.DortaRo.GetAsInt(pageSize);
      }

      try
      {
        // ResolveSheet has to run after nH(file), because it reads the workbook's defined names
        // and sheets.
        workbook.nK("LoadSheet=false");
        workbook.nH(file);

        // Allow for the specification of ranges inside sheet specification.
        sheetInfo = ResolveSheet(workbook, sheetName);
        sheetName = sheetInfo.g;

        // An explicit range comes either from the text after '#' or from a defined name's value.
        if (sheetInfo.s != null && sheetInfo.s.Length > 0)
        {
          range = new RangeSource(sheet, sheetInfo.s);
        }

        reader.SetSheetName(sheetInfo.n);
        reader.SetReadEmptyCells(recalculate);
        reader.SetEmptyValue(context.GetInput(OptionKeys.CriteriaKey));
        reader.SetRangeMode(rangeMode);
        reader.SetRowLimit(limit);
        reader.AttachContext(workbook.nn(sheetName));
        reader.SetRowSource(range);
        reader.SetCustomColumnNames(headerNames);

        // Only read access calls InitializeRead, and only after the context, row source and custom
        // column names have been set.
        if (access == Qt.Read)
          reader.InitializeRead();

        reader.NullValueReadMode = emptyMode;
        reader.EmptyValueReadMode = nullMode;

        workbook.nQ(sheetName);
        sheet = workbook.nn(sheetName);
      }
      catch (Exception ex)
      {
        throw new RssExcelException(ex);
      }

      // dan provides the sheet's extent; nothing is returned when nK() or na() of it is zero or
      // less.
      RangeSource usedRange = sheet.dan;
      if (usedRange.nK() <= 0 || usedRange.na() <= 0)
        return null;

      // Intersect defined rangeinfo and rangeinfo found.
      int startRow = -1;
      int startColumn = -1;
      int endRow = -1;
      int endColumn = -1;

      if (range != null)
      {
        // Each requested bound is clamped into the used range: with used rows 0 to 99, a request
        // for rows 10 to 500 becomes 10 to 99, and one for rows 200 to 300 becomes a single row,
        // 99 to 99.
        startRow = Math.Min(Math.Max(range.nE(), usedRange.nE()), usedRange.nL());
        startColumn = Math.Min(Math.Max(range.nt(), usedRange.nt()), usedRange.nj());
        endRow = Math.Max(Math.Min(range.nL(), usedRange.nL()), usedRange.nE());
        endColumn = Math.Max(Math.Min(range.nj(), usedRange.nj()), usedRange.nt());
      }
      else
      {
        startRow = usedRange.nE();
        startColumn = usedRange.nt();
        endRow = usedRange.nL();
        endColumn = usedRange.nj();
      }

      range = new RangeSource(sheet, startRow, startColumn, endRow, endColumn);
      if (range.nK() <= 0 || range.na() <= 0)
      {
        return null;
      }

      try
      {
        bool isRead = access == Qt.Read;
        // Recalculation gets !isRead, so the flag is true for write access and false for read
        // access.
        if (recalculate)
        {
          workbook.nE(!isRead);
        }

        // For a read of a dirty reader the sheet and workbook are saved with nI and nP, and errors
        // there are swallowed so the read still goes on.
        if (isRead && reader.IsDirty)
        {
          try
          {
            sheet.nI();
            workbook.nP();
          }
          catch (Exception)
          {
          }
        }
      }
      catch (Exception ex)
      {
        // With IgnoreCalcErrorKey true, a recalculation error is ignored and the reader is still
        // returned.
        if (!ignoreCalcError)
        {
          throw new RssExcelException(ex);
        }
      }

      // The clipped range replaces the unclipped one set during configuration, and IncludeHeaders
      // follows AutoDiscoverColumnTypeKey.
      reader.SetRowSource(range);
      reader.IncludeHeaders = autoDiscover;

      return reader;
    }

    /// <summary>
    /// Writes out the Excel document data to a database.
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="db"></param>
    private static void WriteToDatabase(SheetReader reader, MelmeTro.oputils.sqlite.SqliteDatabase db)
    {
      // Creates the table, prepares one insert statement built by CacheDatabase.sB from the
      // sheet's nr() and the column names, then binds one parameter per value and executes it once
      // for each row.
      SheetResultSet resultSet = reader.BuildResultSet();
      SheetContext sheet = reader.GetContext();
      CellKind[] kinds = resultSet.GetCellKinds();

      ObjectList sqlc = new ObjectList();
      sqlc.AppendAll(resultSet.GetColumnNames());

      // Create table.
      try
      {
        CreateTable(resultSet, db);

        string sql = CacheDatabase.sB(sheet.nr(), sqlc);
        db.PrepareStatement(sql);

        // Write out data.
        int i = 0;

        for (; i < resultSet.GetRowCount(); i++)
        {
          object[] row = resultSet.GetRow(i);
          // Null rows are skipped entirely, so they produce no insert.
          if (row == null) continue;

          int j = 0;
          for (; j < row.Length; j++)
          {
            object obj = row[j];

            // Allow header to be null
            if (obj == null)
            {
              db.AddParameter(obj);
              continue;
            }

            // Nulls and the first column are bound unchanged, whatever their kind, matching the ID
            // INTEGER column that CreateTable always makes first.
            if (j == 0)
            {
              db.AddParameter(obj);
              continue;
            }

            switch (kinds[j])
            {
              case CellKind.Number:
                db.AddParameter(obj);
                break;

              case CellKind.Boolean:
                // Booleans are stored as 1 or 0 and DateTimes as text in the shared DateFormat
                // pattern; numbers and other kinds are bound as they are.
                db.AddParameter(((bool)obj) ? 1 : 0);
                break;

              case CellKind.DateTime:
                db.AddParameter(DateFormat.sj((DateTime)obj));
                break;

              default:
                db.AddParameter(obj);
                break;
            }
          }

          db.ExecuteNonQuery();
        }
      }
      catch (Exception ex)
      {
        throw new RssExcelException(ex);
      }
    }

    /// <summary>
    /// Create the table in the database.
    /// </summary>
    /// <param name="resultSet"></param>
    /// <param name="db"></param>
    private static void CreateTable(SheetResultSet resultSet, MelmeTro.oputils.sqlite.SqliteDatabase db)
    {
      StringBuilder buf = new StringBuilder();
      SheetContext sheet = resultSet.Owner.GetContext();
      string[] columnNames = resultSet.GetColumnNames();
      CellKind[] kinds = resultSet.GetCellKinds();

      // The first column is always declared "ID INTEGER" whatever columnNames[0] holds, and the
      // loop starts at 1; names [ID, Name, Price] with kinds other, Number give "CREATE TABLE
      // [Sheet1] (ID INTEGER,[Name] TEXT,[Price] NUMERIC);".
      buf.Append("CREATE TABLE [" + sheet.nr() + "] (");

      // Add the ID field.
      buf.Append("ID INTEGER");
      for (int i = 1; i < columnNames.Length; i++)
      {
        buf.Append(",");
        buf.Append("[" + columnNames[i] + "] ");

        CellKind kind = kinds[i];
        switch (kind)
        {
          // Boolean shares NUMERIC with Number, which fits the 1 or 0 that WriteToDatabase binds
          // for it.
          case CellKind.Boolean:
          case CellKind.Number:
            buf.Append("NUMERIC");
            break;

          case CellKind.DateTime:
            buf.Append("DATETIME");
            break;

          default:
            buf.Append("TEXT");
            break;
        }
      }

      buf.Append(");");

      CacheDatabase.sC(db, buf.ToString());
    }

    private static string[] GetHeaderNames(MelmeTro.RSBContext context)
    {
      // Returns an empty array when HeaderNamesKey is not given, otherwise the pieces produced by
      // nn with ",".
      string names = context.GetInput(OptionKeys.HeaderNamesKey);
      string[] headers = new string[0];

      if (!StringUtils.ng(names))
      {
        headers = StringUtils.nn(names, ",");
      }

      return headers;
    }

    private static RangeMode ParseHeaderLocation(string location)
    {
      // Matching ignores case, so "Top" and "TOP" both give Top; any other text falls through to
      // NoneVertical.
      string lcase = location.ToLower();
      if (lcase.CompareTo("top") == 0)
      {
        return RangeMode.Top;
      }
      else if (lcase.CompareTo("bottom") == 0)
      {
        return RangeMode.Bottom;
      }
      else if (lcase.CompareTo("none") == 0)
      {
        return RangeMode.None;
      }
      else if (lcase.CompareTo("left") == 0)
      {
        return RangeMode.Left;
      }
      else if (lcase.CompareTo("right") == 0)
      {
        return RangeMode.Right;
      }
      else if (lcase.CompareTo("nonevertical") == 0)
      {
        return RangeMode.NoneVertical;
      }

      return RangeMode.NoneVertical;
    }

    /// <summary>
    /// Resolves the sheet and range of a sheet specification, which may also name a custom range.
    /// </summary>
    /// <param name="workbook"></param>
    /// <param name="specification"></param>
    /// <returns></returns>
    private static Qj ResolveSheet(DX workbook, string specification)
    {
      // specification must be non-null, because IndexOf is called on it; the result's g field
      // starts as the whole specification.
      int position = -1;
      Qj ret = new Qj();
      ret.g = specification;

      // A '#' splits the specification through StringHelper.M and sI into g and s, so
      // "Data#A1:C10" names a sheet and a range without consulting defined names.
      if ((position = specification.IndexOf('#')) > -1)
      {
        ret.g = StringHelper.M(specification, 0, position);
        ret.s = StringHelper.sI(specification, position + 1);
      }
      else
      {
        // Named Range?
        DefinedName[] names = workbook.nI();
        foreach (DefinedName definedName in names)
        {
          String name = definedName.Name;

          // Defined names are matched ignoring case, and the first match sets n and cri, then
          // stops the search.
          if (name.ToLower().Equals(specification.ToLower()))
          {
            String value = definedName.Value;
            ret.n = name;
            ret.cri = true;

            // A value without '!' leaves g as the specification itself; with one, a sheet part
            // wrapped in single quotes goes through M with bounds 1 and Length - 1, and every '$'
            // is removed from the range, so "$A$1:$B$4" becomes "A1:B4".
            if ((position = value.IndexOf('!')) > -1)
            {
              String sheetPart = StringHelper.M(value, 0, position);
              if (sheetPart.StartsWith("'") && sheetPart.EndsWith("'"))
              {
                sheetPart = StringHelper.M(sheetPart, 1, sheetPart.Length - 1);
              }
              ret.g = sheetPart;
              ret.s = value.Substring(position + 1).Replace("$", "");

              if (!CellParser.nK(ret.s))
              {
                throw new RssExcelException("Bad cell range encountered. Range: [" + value + "].");
              }
            }

            break;
          }
        }
      }

      // Ensure the sheet exists
      bool found = false;
      // Sheet names are compared ignoring case; an exception from ns(i) for one index is swallowed
      // and the search moves on to the next.
      for (int i = 0; i < workbook.nX(); i++)
      {
        try
        {
          SheetContext candidate = workbook.ns(i);
          if (!StringUtils.ng(ret.g) && candidate.nr().ToLower().Equals(ret.g.ToLower()))
          {
            found = true;
            break;
          }
        }
        catch (Exception)
        {
        }
      }

      if (!found)
      {
        String message = "The sheet " + ret.g + " does not exist.";
        // The extra hint is added only for a range given after '#', not for one that came from a
        // defined name.
        if (!StringUtils.ng(ret.s) && !ret.cri)
        {
          message += "You can only specify a range within an existing Sheet.";
        }

        throw new RssExcelException(message);
      }

      return ret;
    }

    /// <summary>
    /// Outer key is the ConnectionIdKey input, inner key the upper-cased sheet name; QueryRows is
    /// the only code here that reads or writes it.
    /// </summary>
    public static Lookup<string, Lookup<string, SheetReader>> SheetCache = new Lookup<string, Lookup<string, SheetReader>>();
    /// <summary>
    /// One formatter is shared by every call, for the values emitted by QueryRows and for the
    /// DATETIME values written to SQLite.
    /// </summary>
    private static DateFormatter DateFormat = new DateFormatter("yyyy-MM-dd'T'HH:mm:ss.S");
    /// <summary>
    /// Attribute name under which QueryRows emits the first column of the last row when the sheet
    /// context's dao flag is set.
    /// </summary>
    private static string NextRowsAttribute = "rows@next";

  }
} // End namespace.
