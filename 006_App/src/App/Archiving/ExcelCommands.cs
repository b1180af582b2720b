/*
 * Exposes spreadsheet operations as static commands driven by an RSBContext: each public method
 * reads its inputs from the context, opens the workbook through ShiftContext, and reports results
 * with SetOutput followed by PushItem, one pushed item per output record. Table reads and writes
 * go through LoadTable, which resolves the sheet directly, through a 'sheet#range' id or through a
 * workbook defined name, clamps the range to the sheet's used range and returns null for an empty
 * sheet, which callers treat as nothing to do. Record ids are one-based on input and zero-based
 * inside, and ResolveCell turns header names or column letters into A1-style references according
 * to the header location. SelectRows keeps loaded tables in the static SheetCache so later calls
 * with the same cache key can page onward, and runs SQL queries by copying the table into a SQLite
 * database. Failures are rethrown as ExpressionSyntaxException.
 */
using MelmeTro.oputils.sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Schema;
using MelmeTro;
using MelmeTro.ExcelOps.calc;
using System.Linq;
using System.Data.Common;
using System.Transactions;
using System.Collections.Concurrent;

namespace App.Archiving
{
	/// <summary>
	/// All members are static; the only state kept between calls lives in the static fields below.
	/// </summary>
	sealed class ExcelCommands {

        /// <summary>
        /// Two-level cache of loaded tables: the outer key is the caller's cache-key input, the
        /// inner key is the table input upper-cased, so 'Sheet1' and 'SHEET1' share an entry.
        /// SelectRows fills it and removes an entry once its last page has been returned.
        /// </summary>
        public static ScriptMap<string, ScriptMap<string, ExcelTable>> SheetCache = new ScriptMap<string, ScriptMap<string, ExcelTable>>();

        /// <summary>
        /// Used both for DateTime values written to output in SelectRows and for DateTime cells
        /// bound into SQLite by FillTable, so both paths produce the same text form.
        /// </summary>
        private static DateTimeFormatter IsoDateFormat = new DateTimeFormatter("yyyy-MM-dd'T'HH:mm:ss.S");

        /// <summary>
        /// Output attribute set on the last row of a page when the sheet reports more rows; its
        /// value is the first cell of that row.
        /// </summary>
        private static string NextRowsKey = "rows@next";

        #region UPDATE TABLE

        /// <summary>
        /// Loads the table with WriteMode.None, which marks it read-only, and hands the whole
        /// context to ExcelTable.Update; an empty sheet makes LoadTable return null and the call
        /// ends with no output.
        /// </summary>
        public static void UpdateExcelTable(MelmeTro.RSBContext Q)
        {
            ExcelTable b = LoadTable(Q, WriteMode.None);
            if (null == b)
                return;

            b.Update(Q);

            return;
        }

        #endregion

        #region SELECT

        /// <summary>
        /// Returns rows as pushed items, one per row. With a query, or criteria/orderby inputs from
        /// which one is built, the table is copied into SQLite and the query runs there; with
        /// neither, rows are read straight from the loaded table data, honoring max rows and
        /// setting the paging attribute on the last row.
        /// </summary>
        public static void SelectRows(MelmeTro.RSBContext q)
        {
            string b = q.GetInput(InputKeys.Query);
            string e = q.GetInput(InputKeys.Table);
            string f = q.GetInput(InputKeys.CacheKey);
            string g = q.GetInput(InputKeys.DatabasePath);
            bool generatedQuery = false;

            // Without a database path the SQLite work happens in an in-memory database, which
            // lasts only as long as the connection opened below.
            if (g == null || g.Length == 0)
            {
                g = ":memory:";
            }

            // A clause is built only from criteria and orderby; limit alone does nothing, since it
            // is read inside this branch. For criteria 'Age > 30', orderby 'Name' and limit '5', b
            // becomes ' WHERE Age > 30 ORDER BY Name LIMIT 5', and the SELECT prefix is added once
            // the sheet name is known.
            if (b == null || b.Length == 0)
            {
                string i = q.GetInput("criteria");
                string w = q.GetInput("orderby");
                if (!ExpressionUtil.IsNullOrEmpty(i) || !ExpressionUtil.IsNullOrEmpty(w))
                {
                    b = "";
                    generatedQuery = true;
                    if (!ExpressionUtil.IsNullOrEmpty(i))
                    {
                        b += " WHERE " + i;
                    }
                    if (!ExpressionUtil.IsNullOrEmpty(w))
                    {
                        b += " ORDER BY " + w;
                    }
                    string @as = q.GetInput("limit");
                    int limit;
                    // A limit that does not parse as an integer is dropped from the clause without
                    // an error.
                    if (!ExpressionUtil.IsNullOrEmpty(@as) && int.TryParse(@as, out limit))
                    {
                        b += " LIMIT " + limit;
                    }
                }
            }

            //get from cache first, add to cache if not there
            ExcelTable by = null;
            // Upper-casing makes the cache lookup case-insensitive on the table name.
            string cb = e.ToUpper();
            // On a hit the cached table's sheet is reloaded before use; on a miss a fresh inner
            // map is stored under the cache key before the table is loaded.
            if (SheetCache.ContainsKey(f) && SheetCache.Get(f).ContainsKey(cb))
            {
                by = SheetCache.Get(f).Get(cb);
                by.GetSheet().Reload();
            }
            else
            {
                SheetCache.Put(f, new ScriptMap<string, ExcelTable>());
                by = LoadTable(q, WriteMode.None);
                // A null table from an empty sheet is cached too, and the null check below then
                // ends the call.
                SheetCache.Get(f).Put(cb, by);
            }

            if (null == by)
                return;

            if (generatedQuery)
            {
                string sn = by.GetSheet().GetName();
                // The sheet name goes in brackets with any ']' doubled, the same quoting
                // CreateTable uses, so the generated query targets the table FillTable creates.
                b = "SELECT * FROM [" + (sn == null ? sn : sn.Replace("]", "]]")) + "]" + b;
            }

            if (b != null && b.Length > 0)
            {
                SqliteDatabase cc = null;
                try
                {
                    cc = new SqliteDatabase(g);
                    cc.Open();

                    // SqlRunner is initialized on the connection before FillTable creates the
                    // table and inserts every row, so the statement prepared next runs against the
                    // complete sheet.
                    SqlRunner.Initialize(cc);
                    FillTable(by, cc);

                    cc.PrepareStatement(b);
                    cc.ExecuteReader();
                    while (cc.Next())
                    {
                        // Each row starts by clearing the excel:* attributes on the output item
                        // before this row's columns are set.
                        q.GetOutputItem().ClearAttrs("excel:*");
                        int cl = cc.GetColumnCount();
                        for (int j = 0; j < cl; j++)
                        {
                            // Null column values are skipped, so a NULL in the result leaves that
                            // attribute off the item; column names pass through
                            // ExpressionUtil.NormalizeName.
                            object @if = cc.GetValue(j);
                            if (@if != null)
                            {
                                q.SetOutput(ExpressionUtil.NormalizeName(cc.GetColumnName(j)), @if.ToString());
                            }
                        }
                        q.PushItem();
                    }
                }
                catch (Exception @in)
                {
                    // Any load or SQL failure surfaces as ExpressionSyntaxException; the finally
                    // block still closes the connection and swallows errors from closing, so the
                    // exception reported is the original one.
                    throw new ExpressionSyntaxException(@in);
                }
                finally
                {
                    try
                    {
                        if (cc != null && !cc.IsClosed())
                        {
                            cc.Close();
                        }
                    }
                    catch (Exception ctx)
                    {
                        //ignore this
                    }
                }
            }
            else
            {
                TableDefinition @is = by.GetData();
                string[] on = @is.GetHeaders();
                // Max rows of -1 means no limit. With max rows 10, rows 0 to 9 are pushed and the
                // loop breaks at index 10, since 10 < 11.
                int @or = by.GetMaxRows();
                for (int pi = 0; pi < @is.GetRowCount(); pi++)
                {
                    if (@or != -1 && @or < (pi + 1))
                        break;
                    object[] si = @is.GetRow(pi);
                    // Null rows produce no item and no output.
                    if (null == si)
                        continue;

                    for (int j = 0; j < si.Length; j++)
                    {
                        if (null == si[j])
                            continue;

                        string tk = si[j].ToString();
                        // DateTime values use the ISO pattern and booleans are upper-cased, so
                        // true is output as TRUE.
                        if (si[j] is DateTime)
                        {
                            tk = IsoDateFormat.Format((DateTime)si[j]);
                        }
                        else if (si[j] is bool)
                        {
                            tk = tk.ToUpper();
                        }

                        q.SetOutput(ExpressionUtil.NormalizeName(on[j]), tk);
                    }

                    // On the last row of the data: if the sheet reports more rows, the first cell
                    // of this row goes out as rows@next so the caller can ask for the next page
                    // while the cached table stays; otherwise paging is finished and the table is
                    // dropped from the cache, so the next call with the same keys loads it again.
                    if (pi == @is.GetRowCount() - 1)
                    {
                        if (by.GetSheet().HasMore)
                        {
                            q.SetOutput(NextRowsKey, si[0] + "");
                        }
                        else if (SheetCache.ContainsKey(f))
                        {
                            SheetCache.Get(f).Remove(e.ToUpper());
                        }
                    }

                    q.PushItem();
                }
            }
        }

        #endregion


        #region UPDATE


        /// <summary>
        /// Updates cells of one record, loading the table with WriteMode.Modify. ID is one-based:
        /// '1' gives index 0, '0' gives -1 and is rejected, and a non-numeric id fails in int.Parse
        /// and is reported as not an integer. An empty sheet makes LoadTable return null and
        /// nothing is updated.
        /// </summary>
        public static void UpdateRowById(MelmeTro.RSBContext Q)
        {
            ExcelTable b = LoadTable(Q, WriteMode.Modify);
            if (null == b)
                return;

            string e = Q.GetInput("ID");
            if (e == null || e.Length == 0)
            {
                throw new ExpressionSyntaxException("The ID must be provided to update the record.");
            }
            int f = -1;
            try
            {
                f = int.Parse(e) - 1;
            }
            catch (Exception)
            {
                throw new ExpressionSyntaxException("The ID must be an integer.");
            }
            if (f < 0)
            {
                throw new ExpressionSyntaxException("Invalid id [" + e + "] encountered.");
            }

            //update cell fn
            UpdateCells(Q, b, f);
        }

        /// <summary>
        /// Writes values into line j and saves. Without a range input, each resolved cell is paired
        /// with the value at the same position; with a range, the values fill the range instead. In
        /// both cases at least one cell must be given and the cell and value counts must be equal,
        /// since these checks run before the range branch.
        /// </summary>
        private static void UpdateCells(MelmeTro.RSBContext Q, ExcelTable m, int j)
        {
            //parse mandatory params
            bool b = MelmeTro.DortaRo.GetAsBool(Q.GetInput(InputKeys.AllowFormulas));
            string e = Q.GetInput("range");
            // Cell and value inputs are multi-valued attributes read in index order, so the n-th
            // cell pairs with the n-th value.
            string[] f = ResolveCells(m, GetAttrValues(Q, "cell"), j);
            string[] g = GetAttrValues(Q, "value");
            Worksheet i = m.GetSheet();
            if (f.Length == 0)
            {
                throw new ExpressionSyntaxException("The attribute 'cell#' is required by 'excelUpdateRow'.");
            }
            if (f.Length != g.Length)
            {
                throw new ExpressionSyntaxException("The cells and values must match.");
            }

            if (e == null || e.Length == 0)
            {
                try
                {
                    for (int q = 0; q < f.Length; q++)
                    {
                        // A value starting with '=' becomes a formula only when formulas are
                        // allowed, and the '=' is stripped; otherwise the text is stored as a
                        // value including the '='.
                        if (g[q] != null && g[q].StartsWith("=") && b)
                        {
                            i.SetFormula(f[q], g[q].Substring(1));
                        }
                        else
                        {
                            i.SetValue(f[q], g[q]);
                        }
                    }
                }
                catch (Exception w)
                {
                    throw new ExpressionSyntaxException(w);
                }
            }
            else
            {
                CellRange @as;
                try
                {
                    @as = new CellRange(i, e);
                    // Range values are consumed row by row: a 2-row, 3-column range needs six
                    // values, the first three filling the first row left to right and the next
                    // three the second row.
                    if (g.Length != @as.GetRowCount() * @as.GetColumnCount())
                    {
                        throw new ExpressionSyntaxException("The cells in the range and values must match.");
                    }
                    int cb = 0;
                    for (int cc = @as.GetFirstRow(); cc <= @as.GetLastRow(); cc++)
                    {
                        for (int cl = @as.GetFirstColumn(); cl <= @as.GetLastColumn(); cl++)
                        {
                            string @do = g[cb++];
                            if (@do != null && @do.StartsWith("=") && b)
                            {
                                i.SetFormula(cc, cl, StringUtil.Substring(@do, 1));
                            }
                            else
                            {
                                i.SetValue(cc, cl, @do);
                            }
                        }
                    }
                }
                catch (Exception by)
                {
                    throw new ExpressionSyntaxException(by);
                }
            }

            // Recalculation of the whole workbook runs before saving, and only when requested.
            bool @in = MelmeTro.DortaRo.GetAsBool(Q.GetInput(InputKeys.Recalculate));
            if (@in)
            {
                try
                {
                    i.GetWorkbook().Recalculate();
                }
                catch (Exception @is)
                {
                    throw new ExpressionSyntaxException(@is);
                }
            }

            try
            {
                string @on = Q.GetInput(InputKeys.File);
                i.Save();
                Q.SetOutput("file", @on);
                // The id is reported one-based again, undoing the -1 applied when it was parsed.
                Q.SetOutput("id", (j + 1) + "");
                Q.SetOutput("sheet", i.GetName());
                Q.SetOutput("range", e);
                Q.PushItem("Updated workbook: " + @on, "Cell updated in " + i.GetName());
            }
            catch (Exception @or)
            {
                throw new ExpressionSyntaxException(@or);
            }
        }

        /// <summary>
        /// Pushes one item per sheet with its name, then, when custom names are requested, one item
        /// per defined name with its name and value. The workbook is opened with LoadSheet=false
        /// and no sheet is loaded, since only sheet and defined names are read.
        /// </summary>
        public static void ListCustomNames(MelmeTro.RSBContext Q)
        {
            bool b = MelmeTro.DortaRo.GetAsBool(Q.GetInput(InputKeys.IncludeCustomNames));
            string @file = Q.GetInput(InputKeys.File);
            if (!ExpressionUtil.FileExists(@file))
            {
                throw new ExpressionSyntaxException("The file doesn't exist.");
            }
            try
            {
                ShiftContext e = new ShiftContext();
                e.SetOptions("LoadSheet=false");
                e.Open(@file);
                for (int f = 0; f < e.GetSheetCount(); f++)
                {
                    Q.SetOutput("sheet", e.GetSheet(f).GetName());
                    Q.PushItem();
                }
                if (b)
                {
                    DefinedName[] g = e.GetDefinedNames();
                    for (int i = 0; i < g.Length; i++)
                    {
                        Q.SetOutput("customname", g[i].Name);
                        Q.SetOutput("value", g[i].Value);
                        Q.PushItem();
                    }
                }
            }
            catch (Exception q)
            {
                throw new ExpressionSyntaxException(q);
            }
        }


        /// <summary>
        /// Creates or replaces a defined name for a range. The sheet input goes through
        /// ResolveSheet, so it may be a sheet name in any case or a defined name pointing at a
        /// sheet, and the resolved label is used as the sheet prefix.
        /// </summary>
        public static void CreateCustomName(MelmeTro.RSBContext Q)
        {
            string file = Q.GetInput(InputKeys.File);
            if (!ExpressionUtil.FileExists(file))
            {
                throw new ExpressionSyntaxException("The file doesn't exist.");
            }
            string e = Q.GetInput("sheet");
            if (ExpressionUtil.IsNullOrEmpty(e))
            {
                throw new ExpressionSyntaxException("You must specify a sheet.");
            }
            string f = Q.GetInput("range");
            if (ExpressionUtil.IsNullOrEmpty(f))
            {
                throw new ExpressionSyntaxException("You must specify a range.");
            }
            string g = Q.GetInput("name");
            if (ExpressionUtil.IsNullOrEmpty(g))
            {
                throw new ExpressionSyntaxException("You must specify a name.");
            }
            try
            {
                ShiftContext i = new ShiftContext();
                i.SetOptions("LoadSheet=false");
                i.Open(file);
                ColumnDescriptor q = ResolveSheet(i, e);
                e = q.Label;
                // A range without a sheet qualifier gets the resolved sheet name in front: sheet
                // input 'data' resolving to 'Data' with range 'A1:B4' gives 'Data!A1:B4'. A range
                // already containing '!' is kept exactly as given.
                if (f.IndexOf('!') == -1)
                {
                    f = e + "!" + f;
                }
                i.SetDefinedName(g, f, true);
                i.Save();
                Q.SetOutput("file", file);
                Q.SetOutput("sheet", e);
                Q.SetOutput("range", f);
                Q.SetOutput("name", g);
                Q.PushItem("Updated workbook: " + file, "Range [" + f + "] named to " + g);
            }
            catch (Exception w)
            {
                throw new ExpressionSyntaxException(w);
            }
        }

        /// <summary>
        /// Removes a defined name and saves the workbook; the file must exist and the name must be
        /// non-empty.
        /// </summary>
        public static void DeleteCustomName(MelmeTro.RSBContext Q)
        {
            string file = Q.GetInput(InputKeys.File);
            if (!ExpressionUtil.FileExists(file))
            {
                throw new ExpressionSyntaxException("The file doesn't exist.");
            }
            string g = Q.GetInput("name");
            if (ExpressionUtil.IsNullOrEmpty(g))
            {
                throw new ExpressionSyntaxException("You must specify a name.");
            }
            try
            {
                ShiftContext i = new ShiftContext();
                i.SetOptions("LoadSheet=false");
                i.Open(file);
                i.RemoveDefinedName(g);
                i.Save();
                Q.SetOutput("file", file);
                Q.SetOutput("name", g);
                Q.PushItem("Updated workbook: " + file, "Custom Name [" + g + "] was removed.");
            }
            catch (Exception q)
            {
                throw new ExpressionSyntaxException(q);
            }
        }


        #endregion


        #region INSERT / DELETE

        /// <summary>
        /// Inserts one record and writes its cells. With an ID, a blank row, or a column when
        /// records run vertically, is inserted at that zero-based index, shifting existing content;
        /// without one, the blank line goes right after the table range and the table's defined
        /// name, if any, is widened to include it. UpdateCells then fills the new line and saves.
        /// </summary>
        public static void InsertRow(MelmeTro.RSBContext Q)
        {
            ExcelTable b = LoadTable(Q, WriteMode.Modify);
            if (null == b)
                return;

            string id = Q.GetInput("ID");
            Worksheet f = b.GetSheet();
            int g = 0;
            try
            {
                if (!ExpressionUtil.IsNullOrEmpty(id))
                {
                    // IDs are one-based here too: '3' inserts at index 2, before the current third
                    // line.
                    g = MelmeTro.DortaRo.GetAsInt(id) - 1;
                    if (g < 0)
                    {
                        throw new ExpressionSyntaxException("Invalid id [" + id + "] encountered.");
                    }
                    else
                    {
                        // Bottom and Right header locations are refused when an ID is given.
                        switch (b.GetHeaderLocation())
                        {
                            case HeaderLocation.Left:
                            case HeaderLocation.NoneVertical:
                                f.InsertColumns(g, 1);
                                break;
                            case HeaderLocation.Top:
                            case HeaderLocation.None:
                                f.InsertRows(g, 1);
                                break;
                            default:
                                throw new ExpressionSyntaxException("The header location is not supported.");
                        }
                    }
                }
                else
                {
                    //append mode
                    switch (b.GetHeaderLocation())
                    {
                        case HeaderLocation.Left:
                        case HeaderLocation.NoneVertical:
                            // Append position is one past the table range, so a range whose last
                            // row index is 20 inserts and later writes at 21.
                            g = b.GetRange().GetLastColumn() + 1;
                            f.InsertColumns(g, 1);
                            break;
                        case HeaderLocation.Top:
                        case HeaderLocation.None:
                            g = b.GetRange().GetLastRow() + 1;
                            f.InsertRows(g, 1);
                            break;
                    }

                    //expand the defined name, if not none
                    if (b.HasDefinedName())
                    {
                        string i = b.GetDefinedName();
                        CellRange q = f.GetWorkbook().GetDefinedRange(i);
                        if (q != CellRange.Empty)
                        {
                            switch (b.GetHeaderLocation())
                            {
                                case HeaderLocation.Left:
                                case HeaderLocation.NoneVertical:
                                    // The defined range grows by one column or row, clamped at the
                                    // sheet's maximum so a table already reaching the edge keeps a
                                    // valid reference.
                                    q = new CellRange(q.GetSheet(), q.GetFirstRow(), q.GetFirstColumn(), q.GetLastRow(), System.Math.Min(Worksheet.MaxColumn, q.GetLastColumn() + 1));
                                    break;
                                case HeaderLocation.Top:
                                case HeaderLocation.None:
                                    q = new CellRange(q.GetSheet(), q.GetFirstRow(), q.GetFirstColumn(), System.Math.Min(Worksheet.MaxRow, q.GetLastRow() + 1), q.GetLastColumn());
                                    break;
                            }
                            // The widened reference replaces the existing name, and the workbook
                            // is saved here before UpdateCells writes and saves the cells.
                            f.GetWorkbook().SetDefinedName(i, q.GetReference(), true);
                            //save so that it accounts for the new, blank row
                            f.GetWorkbook().Save();
                        }
                    }
                }
                // g is the zero-based line both for the insertion and for ResolveCell, which adds
                // 1 back when building row numbers.
                UpdateCells(Q, b, g);
            }
            catch (Exception w)
            {
                throw new ExpressionSyntaxException(w);
            }
        }


        /// <summary>
        /// Deletes count consecutive records starting at the one-based ID, so ID '2' with count '3'
        /// removes the lines at indices 1 to 3. Left and NoneVertical layouts delete columns; Top
        /// and None delete rows.
        /// </summary>
        public static void DeleteRows(MelmeTro.RSBContext Q)
        {
            ExcelTable b = LoadTable(Q, WriteMode.Modify);
            if (null == b)
                return;

            string e = Q.GetInput("ID");
            if (e == null || e.Length == 0)
            {
                throw new ExpressionSyntaxException("The ID must be provided to update the record.");
            }
            int f = -1;
            try
            {
                f = int.Parse(e) - 1;
            }
            catch (Exception g)
            {
                throw new ExpressionSyntaxException("The ID must be an integer.");
            }
            if (f < 0)
            {
                throw new ExpressionSyntaxException("Invalid id [" + e + "] encountered.");
            }
            // count must be positive; zero or a negative value is rejected before anything is
            // deleted.
            int i = MelmeTro.DortaRo.GetAsInt(Q.GetInput("count"));
            if (i <= 0)
            {
                throw new ExpressionSyntaxException("You must specify a positive number for row count to delete from the document.");
            }
            Worksheet q = b.GetSheet();
            try
            {
                switch (b.GetHeaderLocation())
                {
                    case HeaderLocation.Left:
                    case HeaderLocation.NoneVertical:
                        q.DeleteColumns(f, i);
                        break;
                    case HeaderLocation.Top:
                    case HeaderLocation.None:
                        q.DeleteRows(f, i);
                        break;
                }
            }
            catch (Exception g)
            {
                throw new ExpressionSyntaxException(g);
            }

            // Recalculation runs before saving, only when requested.
            bool w = MelmeTro.DortaRo.GetAsBool(Q.GetInput(InputKeys.Recalculate));
            if (w)
            {
                try
                {
                    q.GetWorkbook().Recalculate();
                }
                catch (Exception g)
                {
                    throw new ExpressionSyntaxException(g);
                }
            }
            try
            {
                string @as = Q.GetInput(InputKeys.File); ;
                q.Save();
                Q.SetOutput("file", @as);
                Q.SetOutput("sheet", q.GetName());
                Q.PushItem("Updated workbook: " + @as, i + " rows deleted from " + q);
            }
            catch (Exception g)
            {
                throw new ExpressionSyntaxException(g);
            }
        }

        #endregion


        #region API: createSheet


        /// <summary>
        /// Creates a workbook file holding a new, empty sheet, optionally filled from a feed or
        /// from given column names. An existing file is deleted first when overwrite is set,
        /// otherwise its presence is an error. The new sheet is appended after the sheets already
        /// in the file.
        /// </summary>
        public static void CreateWorkbook(MelmeTro.RSBContext Q)
        {
            string file = Q.GetInput(InputKeys.File);
            bool e = MelmeTro.DortaRo.GetAsBool(Q.GetInput(InputKeys.Overwrite));
            if (file == null || file.Length == 0)
            {
                throw new ExpressionSyntaxException("The file name is needed.");
            }
            if (ExpressionUtil.FileExists(file))
            {
                if (!e)
                {
                    throw new ExpressionSyntaxException("File exists and overwrite was set to false.");
                }
                //remove the file, or this will append the sheet regardless
                ExpressionUtil.DeleteFile(file);
            }
            string newSheetName = Q.GetInput("sheet");
            if (newSheetName == null || newSheetName.Length == 0)
            {
                throw new ExpressionSyntaxException("The sheet name is needed.");
            }
            ExcelConnectionFactory.EnsureFile(Q, file);
            try
            {
                ShiftContext f = new ShiftContext();
                f.SetOptions("LoadSheet=false");
                f.Open(file);

                //Add the new sheet to the end of the workbook
                f.SetSheetCount(f.GetSheetCount() + 1);
                Worksheet i = f.GetSheet(f.GetSheetCount() - 1);
                i.SetName(newSheetName);
                string[] sheetNames = new string[f.GetSheetCount()];
                for (int q = 0; q < f.GetSheetCount(); q++)
                {
                    sheetNames[q] = f.GetSheet(q).GetName();
                }
                // All sheet names pass through HeaderNormalizer and only the last one, the new
                // sheet's, is taken back, so its name is normalized alongside the existing names.
                sheetNames = HeaderNormalizer.NormalizeHeaders(sheetNames);
                i.SetName(sheetNames[sheetNames.Length - 1]);
                // The sheet's XML is replaced with a minimal worksheet whose sheetData is empty,
                // so the sheet starts with no cells.
                i.SetXml("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><dimension ref=\"A1\"/><sheetViews><sheetView tabSelected=\"1\" workbookViewId=\"0\"/></sheetViews><sheetFormatPr defaultRowHeight=\"15\"/><sheetData/><pageMargins left=\"0.7\" right=\"0.7\" top=\"0.75\" bottom=\"0.75\" header=\"0.3\" footer=\"0.3\"/></worksheet>");
                string feedURI = Q.GetInput("feed");
                string columnnames = Q.GetInput("columnnames");
                string[] g = new string[0];
                // A feed takes precedence over column names; when both are empty the sheet stays
                // empty apart from its name.
                if (!ExpressionUtil.IsNullOrEmpty(feedURI))
                {
                    WriteFeed(Q, i, feedURI);
                }
                else if (!ExpressionUtil.IsNullOrEmpty(columnnames))
                {
                    if (!ExpressionUtil.IsNullOrEmpty(columnnames))
                    {
                        // Column names are split on commas and trimmed, then written to the first
                        // row from column 0: 'Id, Name ,Age' gives Id, Name and Age in the first
                        // three cells.
                        g = ExpressionUtil.Split(columnnames, ",");
                    }
                    for (int q = 0; q < g.Length; q++)
                    {
                        g[q] = g[q].Trim();
                    }
                    WorksheetRow v = i.GetRows().GetRow(0, true);
                    for (int q = 0; q < g.Length; q++)
                    {
                        v.GetCell(q, true).SetValue(g[q], false);
                    }
                }
                i.Save();
                f.Save();
            }
            catch (Exception w)
            {
                throw new ExpressionSyntaxException(w);
            }
        }

        #endregion


        #region helpers

        /// <summary>
        /// Writes the items of feed j into sheet m: a header row at row 0 and one row per item from
        /// row 1. Columns come from the attributes of the first item only. Without map:* inputs
        /// each attribute maps to itself; with them, an attribute is kept only when some map:X
        /// input's value equals its name ignoring case, and is written under column X, taken from
        /// the input name's fifth character on. So map:Name with value 'fullname' puts attribute
        /// FullName under a column headed Name.
        /// </summary>
        private static void WriteFeed(MelmeTro.RSBContext Q, Worksheet m, string j)
        {
            //get data
            MelmeTro.RSBItem[] b = Q.GetFeed(j, Q.GetInputItem());
            // An empty feed or a first item without attributes leaves the sheet untouched.
            if (b == null || b.Length == 0)
            {
                return;
            }
            string[] e = b[0].ListAttrs();
            if (e == null || e.Length == 0)
            {
                return;
            }
            MyHashtable<string, string> f = new MyHashtable<string, string>();
            string[] g = Q.GetInputItem().ListAttrs("map:*");
            foreach (string i in e)
            {
                if (g == null)
                {
                    f.Put(i, i);
                }
                else
                {
                    foreach (string q in g)
                    {
                        string w = Q.GetInput(q);
                        if (w != null && i.ToLower().CompareTo(w.ToLower()) == 0)
                        {
                            string @as = StringUtil.Substring(q, 4);
                            f.Put(@as, i);
                            break;
                        }
                    }
                }
            }
            string[] by = new string[f.Size()];
            int cb = 0;
            foreach (string cc in f.Keys())
            {
                by[cb++] = cc;
            }
            //write header
            WorksheetRow cl = m.GetRows().GetRow(0, true);
            for (int j2 = 0; j2 < by.Length; j2++)
            {
                // Header cells drop ':' and '@' via CleanHeader, while the data lookup below still
                // uses the uncleaned key to find the source attribute.
                cl.GetCell(j2, true).SetValue(CleanHeader(by[j2]), false);
            }
            //write the data
            for (int j2 = 0; j2 < b.Length; j2++)
            {
                cl = m.GetRows().GetRow(j2 + 1, true);
                for (int j3 = 0; j3 < by.Length; j3++)
                {
                    string @do = f.Get(by[j3]);
                    cl.GetCell(j3, true).SetValue(b[j2].GetAttr(@do), false);
                }
            }
        }

        /// <summary>
        /// Strips ':' and '@' through ExpressionUtil.Replace, turning 'ns:id' into 'nsid'.
        /// </summary>
        private static string CleanHeader(string Q)
        {
            Q = ExpressionUtil.Replace(Q, ":", "");
            Q = ExpressionUtil.Replace(Q, "@", "");
            return Q;
        }

        /// <summary>
        /// Collects the values of the multi-valued input attribute m in index order, with the count
        /// taken from GetAttrCount.
        /// </summary>
        private static string[] GetAttrValues(MelmeTro.RSBContext Q, string m)
        {
            MelmeTro.RSBItem b = Q.GetInputItem();
            int e = b.GetAttrCount(m);
            string[] f = new string[e];
            for (int g = 0; g < e; g++)
            {
                f[g] = b.GetAttr(m, g);
            }
            return f;
        }

        /// <summary>
        /// Maps each user cell name to an A1 reference for line j using the table's range, header
        /// location and headers; an empty list is returned as it is so UpdateCells can report the
        /// missing cell input.
        /// </summary>
        private static string[] ResolveCells(ExcelTable Q, string[] m, int j)
        {
            if (m.Length == 0)
            {
                return m;
            }
            else
            {
                string[] b = new string[m.Length];
                string[] e = Q.GetHeaders();
                for (int f = 0; f < m.Length; f++)
                {
                    b[f] = ExcelCommands.ResolveCell(m[f], Q.GetRange(), Q.GetHeaderLocation(), j, e);
                }
                return b;
            }
        }

        /// <summary>
        /// Builds the reference for name Q in zero-based line K. None: an A1 reference is returned
        /// unchanged, otherwise Q is a column letter, so 'b' with K 4 gives 'B5'. Top: Q is found
        /// among the headers, its index offset by the range's first column, row K+1. NoneVertical:
        /// K picks the column and Q from its second character on gives the row. Left: K picks the
        /// column and the header index offset by the range's first row, plus one, gives the row.
        /// </summary>
        private static string ResolveCell(string Q, CellRange m, HeaderLocation j, int K, string[] u)
        {
            int b = -1;
            if (Q == null || Q.Length == 0)
            {
                throw new ExpressionSyntaxException("The cell name cannot be null.");
            }
            switch (j)
            {
                case HeaderLocation.None:
                    if (ReferenceUtil.IsCellReference(Q))
                    {
                        //User passed A1 style cell addressing.
                        return Q;
                    }
                    return Q.ToUpper() + (K + 1);
                case HeaderLocation.Top:
                    b = ExcelCommands.FindHeaderIndex(u, Q, true, true);
                    if (b < 0)
                    {
                        throw new ExpressionSyntaxException("The cell [" + Q + "] could not be found.");
                    }
                    return ReferenceUtil.ColumnName(m.GetFirstColumn() + b) + (K + 1);
                case HeaderLocation.NoneVertical:
                    // For NoneVertical, 'A5' with K 2 keeps '5' and takes the column name for
                    // index 2.
                    return ReferenceUtil.ColumnName(K) + StringUtil.Substring(Q, 1);
                case HeaderLocation.Left:
                    b = ExcelCommands.FindHeaderIndex(u, Q, true, true);
                    if (b < 0)
                    {
                        throw new ExpressionSyntaxException("The cell [" + Q + "] could not be found.");
                    }
                    return ReferenceUtil.ColumnName(K) + (m.GetFirstRow() + b + 1);
                default:
                    throw new ExpressionSyntaxException("The headerlocation is not supported.");
            }
        }


        /// <summary>
        /// Looks for m first among the raw headers, then among the headers normalized with
        /// ExpressionUtil.NormalizeName, so a caller can pass either form; when K is false that
        /// second array holds only nulls and cannot match. j makes both comparisons ignore case,
        /// and -1 means neither matched.
        /// </summary>
        private static int FindHeaderIndex(string[] Q, string m, bool j, bool K)
        {
            string[] b = new string[Q.Length];
            if (K)
            {
                for (int e = 0; e < Q.Length; e++)
                {
                    b[e] = ExpressionUtil.NormalizeName(Q[e]);
                }
            }
            int f = FindIndex(Q, m, j);
            if (f < 0)
            {
                f = FindIndex(b, m, j);
            }
            int g = f;
            return g;
        }

        /// <summary>
        /// Returns the index of the first entry equal to m, ignoring case when j is set; null
        /// entries are skipped, and a null or empty array or a null m gives -1.
        /// </summary>
        private static int FindIndex(string[] Q, string m, bool j)
        {
            if (Q == null || Q.Length <= 0 || m == null)
            {
                return -1;
            }
            else
            {
                int b = -1;
                if (j)
                {
                    m = m.ToLower();
                }
                for (int e = 0; e < Q.Length; e++)
                {
                    if (Q[e] != null)
                    {
                        string f = Q[e];
                        if (j)
                        {
                            f = f.ToLower();
                        }
                        if (f.Equals(m))
                        {
                            b = e;
                            break;
                        }
                    }
                }
                return b;
            }
        }

        /// <summary>
        /// Opens the workbook named by the file input and builds an ExcelTable over the requested
        /// sheet. The table input goes through ResolveSheet, so a 'Sheet#A1:C10' id or a defined
        /// name can restrict the range; the workbook is opened with LoadSheet=false and only that
        /// sheet is then loaded. The range is clamped into the used range, and null is returned for
        /// an empty sheet or range. WriteMode.None marks the table read-only.
        /// </summary>
        private static ExcelTable LoadTable(MelmeTro.RSBContext Q, WriteMode m)
        {
            // IgnoreErrors only suppresses failures from setting the timeout and from the
            // auto-calculation block below; errors while opening or resolving the sheet are always
            // thrown.
            bool b = MelmeTro.DortaRo.GetAsBool(Q.GetInput(InputKeys.IgnoreErrors));
            bool e = MelmeTro.DortaRo.GetAsBool(Q.GetInput(InputKeys.Recalculate));
            bool f = MelmeTro.DortaRo.GetAsBool(Q.GetInput(InputKeys.DetectTypes));
            string g = Q.GetInput(InputKeys.DateFormat);
            string i = Q.GetInput(InputKeys.EmptyValue);
            string q = Q.GetInput(InputKeys.LogFile);
            string file = Q.GetInput(InputKeys.File);
            string id = Q.GetInput(InputKeys.Table);
            string by = Q.GetInput(InputKeys.HeaderPosition);
            string cb = Q.GetInput(InputKeys.MaxRows);
            string cc = Q.GetInput(InputKeys.RowOffset);
            HeaderLocation cl = HeaderLocation.None;
            if (by != null)
            {
                cl = ParseHeaderLocation(by);
            }
            // Max rows stays -1, meaning no limit, when the input is missing or empty; a
            // non-numeric value makes int.Parse throw.
            int @do = -1;
            if (cb != null && cb.Length > 0)
            {
                @do = int.Parse(cb);
            }
            if (!ExpressionUtil.FileExists(file))
            {
                throw new ExpressionSyntaxException("The file doesn't exist.");
            }
            ShiftContext @if = new ShiftContext();
            Worksheet @in = null;
            ColumnDescriptor @is = null;
            ExcelTable on = new ExcelTable();
            CellRange @or = null;
            string[] pi = GetColumns(Q);

            // The logger and timeout are set on the context before Open is called.
            if (q != null && q.Length > 0)
            {
                @if.SetLogger(new DefaultLogger(Q, q));
            }
            string timeout = Q.GetInput(InputKeys.Timeout);
            if (timeout != null && timeout.Length > 0)
            {
                try
                {
                    @if.SetTimeout(timeout);
                }
                catch (Exception tk)
                {
                    if (!b)
                    {
                        throw new ExpressionSyntaxException(tk);
                    }
                }
            }

            if (!ExpressionUtil.IsNullOrEmpty(cc))
            {
                on.RowOffset = MelmeTro.DortaRo.GetAsInt(cc);
            }
            try
            {
                @if.SetOptions("LoadSheet=false");
                @if.Open(file);
                @is = ResolveSheet(@if, id);
                id = @is.Label;
                if (@is.Alias != null && @is.Alias.Length > 0)
                {
                    @or = new CellRange(@in, @is.Alias);
                }
                // Source holds the defined name when the table id matched one; InsertRow reads it
                // back to widen that name on append.
                on.SetDefinedName(@is.Source);
                on.SetRecalculate(e);
                on.SetColumnTypes(Q.GetInput(InputKeys.ColumnTypes));
                on.SetHeaderLocation(cl);
                on.SetMaxRows(@do);
                on.SetSheet(@if.GetSheet(id));
                on.SetRange(@or);
                on.SetColumns(pi);
                if (m == WriteMode.None)
                {
                    on.MarkReadOnly();
                }
                on.DateFormat = g;
                on.EmptyValue = i;
                // Only the resolved sheet is loaded, and the worksheet reference used below is
                // taken after loading.
                @if.LoadSheet(id);
                @in = @if.GetSheet(id);
            }
            catch (Exception yy)
            {
                throw new ExpressionSyntaxException(yy);
            }
            CellRange daz = @in.UsedRange;

            if (daz.GetRowCount() <= 0 || daz.GetColumnCount() <= 0)
            {
                //empty sheet, no need to go further
                return null;
            }

            int cpu = -1, clm = -1, col = -1, cdu = -1;

            // An explicit range is clamped into the used range: rows 0-100 on a sheet using rows
            // 2-50 become rows 2-50. A range wholly outside collapses to the nearest edge instead
            // of becoming empty: rows 60-80 there give min(max(60,2),50)=50 and
            // max(min(80,50),2)=50, a single row 50.
            if (@or != null)
            {
                cpu = System.Math.Min(System.Math.Max(@or.GetFirstRow(), daz.GetFirstRow()), daz.GetLastRow());
                clm = System.Math.Min(System.Math.Max(@or.GetFirstColumn(), daz.GetFirstColumn()), daz.GetLastColumn());
                col = System.Math.Max(System.Math.Min(@or.GetLastRow(), daz.GetLastRow()), daz.GetFirstRow());
                cdu = System.Math.Max(System.Math.Min(@or.GetLastColumn(), daz.GetLastColumn()), daz.GetFirstColumn());
            }
            else
            {
                cpu = daz.GetFirstRow();
                clm = daz.GetFirstColumn();
                col = daz.GetLastRow();
                cdu = daz.GetLastColumn();
            }

            @or = new CellRange(@in, cpu, clm, col, cdu);
            if ((@or.GetRowCount() <= 0 || @or.GetColumnCount() <= 0))
            {
                //empty range, no need to go further
                return null;
            }

            try
            {
                // With recalculate set, auto-calculation is switched on for writable tables and
                // off for read-only ones.
                bool cos = m == WriteMode.None;
                if (e)
                {
                    @if.SetAutoCalculate(!cos);
                }
                // A read-only table flagged as needing a save writes sheet and workbook here;
                // failures of that save are ignored so reading still proceeds.
                if (cos && on.NeedsSave)
                {
                    try
                    {
                        @in.Save();
                        @if.Save();
                    }
                    catch (Exception cot)
                    {
                    }
                }
            }
            catch (Exception ctx)
            {
                if (!b)
                {
                    throw new ExpressionSyntaxException(ctx);
                }
            }
            // The clamped range replaces the one set on the table earlier.
            on.SetRange(@or);
            on.DetectTypes = f;
            return on;
        }

        /// <summary>
        /// Copies the table's data into SQLite: CreateTable creates a table named after the sheet,
        /// then one prepared insert runs once per row with parameters in column order. Null rows
        /// are skipped; nulls and the first column are bound unchanged, DateTimes as ISO text
        /// through IsoDateFormat and booleans as 1 or 0, matching the NUMERIC type CreateTable
        /// gives boolean columns.
        /// </summary>
        private static void FillTable(ExcelTable Q, SqliteDatabase m)
        {
            TableDefinition b = Q.GetData();
            Worksheet e = Q.GetSheet();
            CellKind[] f = b.GetCellKinds();
            AttributeDictionary g = new AttributeDictionary();
            g.SetNames(b.GetHeaders());
            try
            {
                //create a table named after the Sheet
                CreateTable(b, m);
                //build a SQL insert statement to insert all of the values
                string i = SqlRunner.BuildInsert(e.GetName(), g);
                m.PrepareStatement(i);
                for (int q = 0; q < b.GetRowCount(); q++)
                {
                    object[] w = b.GetRow(q);
                    if (w == null)
                        continue;
                    for (int @as = 0; @as < w.Length; @as++)
                    {
                        object by = w[@as];
                        if (by == null)
                        {
                            m.AddParameter(by);
                        }
                        else if (@as == 0)
                        {
                            //ID column, just ignore the type
                            m.AddParameter(by);
                        }
                        else
                            switch (f[@as])
                            {
                                case CellKind.Number:
                                    m.AddParameter(by);
                                    break;
                                case CellKind.DateTime:
                                    m.AddParameter(IsoDateFormat.Format((DateTime)by));
                                    break;
                                case CellKind.Boolean:
                                    m.AddParameter(((bool)by) ? 1 : 0);
                                    break;
                                default:
                                    m.AddParameter(by);
                                    break;
                            }
                    }
                    m.ExecuteNonQuery();
                }
            }
            catch (Exception cb)
            {
                throw new ExpressionSyntaxException(cb);
            }

        }

        /// <summary>
        /// Builds the CREATE TABLE statement for the sheet. The first column is always ID INTEGER
        /// whatever its header says; each later header becomes a bracketed column with ']' doubled,
        /// typed NUMERIC for numbers and booleans, DATETIME for dates and TEXT otherwise. Headers
        /// ID, Name, Due of kinds Number, Text, DateTime on sheet Tasks give CREATE TABLE [Tasks]
        /// (ID INTEGER,[Name] TEXT,[Due] DATETIME);
        /// </summary>
        private static void CreateTable(TableDefinition Q, SqliteDatabase m)
        {
            StringBuilder b = new StringBuilder();
            Worksheet o = Q.Owner.GetSheet();
            string[] e = Q.GetHeaders();
            CellKind[] f = Q.GetCellKinds();
            string sheetName = o.GetName();
            b.Append("CREATE TABLE [" + (sheetName == null ? sheetName : sheetName.Replace("]", "]]")) + "] (");
            b.Append("ID INTEGER");
            for (int i = 1; i < e.Length; i++)
            {
                b.Append(",");
                b.Append("[" + (e[i] == null ? e[i] : e[i].Replace("]", "]]")) + "] ");
                switch (f[i])
                {
                    case CellKind.Boolean:
                    case CellKind.Number:
                        b.Append("NUMERIC");
                        break;
                    case CellKind.DateTime:
                        b.Append("DATETIME");
                        break;
                    default:
                        b.Append("TEXT");
                        break;
                }
            }
            b.Append(");");
            SqlRunner.Execute(m, b.ToString());
        }


        /// <summary>
        /// Splits the columns input on commas; a missing or empty input yields an empty array.
        /// </summary>
        private static string[] GetColumns(MelmeTro.RSBContext Q)
        {
            string b = Q.GetInput(InputKeys.Columns);
            string[] e = new string[0];
            if (!ExpressionUtil.IsNullOrEmpty(b))
            {
                e = ExpressionUtil.Split(b, ",");
            }
            string[] f = e;
            return f;
        }


        /// <summary>
        /// Matches header position names ignoring case; any unrecognized value falls back to
        /// NoneVertical, while a missing input never reaches here and leaves None in LoadTable.
        /// </summary>
        private static HeaderLocation ParseHeaderLocation(string Q)
        {
            string b = Q.ToLower();
            if ((b.CompareTo("top") == 0))
            {
                return HeaderLocation.Top;
            }
            else if ((b.CompareTo("bottom") == 0))
            {
                return HeaderLocation.Bottom;
            }
            else if ((b.CompareTo("none") == 0))
            {
                return HeaderLocation.None;
            }
            else if ((b.CompareTo("left") == 0))
            {
                return HeaderLocation.Left;
            }
            else if ((b.CompareTo("right") == 0))
            {
                return HeaderLocation.Right;
            }
            else if ((b.CompareTo("nonevertical") == 0))
            {
                return HeaderLocation.NoneVertical;
            }
            else
            {
                return HeaderLocation.NoneVertical;
            }
        }


        /// <summary>
        /// Turns a table id into a sheet label and optional range. 'Sheet1#A1:C10' splits at the
        /// first '#'. Without '#', a defined name equal to the id ignoring case is used: a value
        /// such as 'Sheet1!$A$1:$O$1' gives label Sheet1 and alias A1:O1 once '$' signs are
        /// dropped, and the name is recorded as Source. The label must then match a sheet name
        /// ignoring case, or an error is thrown.
        /// </summary>
        private static ColumnDescriptor ResolveSheet(ShiftContext Q, string id)
        {
            int b = -1;
            ColumnDescriptor e = new ColumnDescriptor();
            e.Label = id;
            if ((b = id.IndexOf('#')) > -1)
            {
                e.Label = StringUtil.Substring(id, 0, b);
                e.Alias = StringUtil.Substring(id, b + 1);
            }
            else
            {
                //Need to find the Sheet defined by the user. The user may have named
                //the Sheet using defined names. Check first...
                DefinedName[] f = Q.GetDefinedNames();
                foreach (DefinedName g in f)
                {
                    string i = g.Name;
                    if (i.ToLower().Equals(id.ToLower()))
                    {
                        string q = g.Value;
                        //Then user can have a name as a defined sheet name which
                        //will make a implied Sheet-range combination in our terminology
                        //Example name = {"Sheet1", "Sheet1!A1:O1"}
                        e.Source = i;
                        e.IsEnabled = true;
                        // A defined name whose value has no '!' keeps the id itself as the label
                        // and sets no range.
                        if ((b = q.IndexOf('!')) > -1)
                        {
                            string w = StringUtil.Substring(q, 0, b);
                            if (w.StartsWith("'") && w.EndsWith("'"))
                            {
                                //handle Excel way of quoting sheets having spaces in their names
                                w = StringUtil.Substring(w, 1, w.Length - 1);
                            }
                            e.Label = w;
                            e.Alias = q.Substring(b + 1).Replace("$", "");
                            // A value that is not a range reference once '$' signs are removed is
                            // rejected.
                            if (!ReferenceUtil.IsRangeReference(e.Alias))
                            {
                                throw new ExpressionSyntaxException("Bad cell range encountered. Range: [" + q + "].");
                            }
                        }
                        break;
                    }
                }
            }
            //Check if that Sheet is present or not. Title of Sheet is same as the 'ID' parameter.
            bool @as = false;
            // Errors while reading a single sheet are swallowed and the search moves on to the
            // next sheet.
            for (int by = 0; by < Q.GetSheetCount(); by++)
            {
                try
                {
                    Worksheet m = Q.GetSheet(by);
                    if (!ExpressionUtil.IsNullOrEmpty(e.Label) && m.GetName().ToLower().Equals(e.Label.ToLower()))
                    {
                        @as = true;
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }
            if (!@as)
            {
                string cb = "The sheet " + e.Label + " does not exist.";
                // The extra hint is added only when the range came from a '#' id, since IsEnabled
                // is set only on the defined-name path.
                if (!ExpressionUtil.IsNullOrEmpty(e.Alias) && !e.IsEnabled)
                {
                    cb += "You can only specify a range within an existing Sheet.";
                }
                throw new ExpressionSyntaxException(cb);
            }
            ColumnDescriptor cc = e;
            return cc;
        }


        #endregion
    }
}
