using MelmeTro;
using MelmeTro.ExcelOps.calc;
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Management;
using MelmeTro.oputils.sqlite;

namespace FormulaEngine
{
    internal sealed class ExcelActions
    {
        public static void AddRow(RSBContext context)
        {
            SheetTable table = OpenTable(context, RecordMode.Read);
            if (table == null) {
            } else {
                table.DescribeColumns(context);
            }
        }
        static public void QueryRows(RSBContext context)
        {
            string query = context.GetInput(OptionNames.QueryOption);
            string sheetName = context.GetInput(OptionNames.SheetOption);
            string connectionId = context.GetInput(OptionNames.ConnectionIdOption);
            string tempDb = context.GetInput(OptionNames.TempDbOption);
            if (tempDb == null || tempDb.Length == 0) {
                tempDb = ":memory:";
            }
            string fromClause = null;
            if (query == null || query.Length == 0) {
                string criteria = context.GetInput("criteria");
                string orderBy = context.GetInput("orderby");
                if (!(GeneralHelper.IsNullOrEmpty(criteria) && GeneralHelper.IsNullOrEmpty(orderBy))) {
                    fromClause = "SELECT * FROM " + QuoteName(sheetName);
                    query = fromClause;
                    if (!GeneralHelper.IsNullOrEmpty(criteria)) {
                        query = query + " WHERE " + criteria;
                    }
                    if (!GeneralHelper.IsNullOrEmpty(orderBy)) {
                        query = query + " ORDER BY " + orderBy;
                    }
                    string limit = context.GetInput("limit");
                    if (!GeneralHelper.IsNullOrEmpty(limit)) {
                        query = query + " LIMIT " + limit;
                    }
                }
            }
            SheetTable table = null;
            string sheetKey = sheetName.ToUpper();
            if (connectionId != null && WorkbookCache.ContainsKey(connectionId) && WorkbookCache.Lookup(connectionId).ContainsKey(sheetKey)) {
                table = WorkbookCache.Lookup(connectionId).Lookup(sheetKey);
                table.GetOwner().ProcessStream();
            } else if (connectionId == null) {
                table = OpenTable(context, RecordMode.Read);
            } else {
                if (!WorkbookCache.ContainsKey(connectionId))
                    WorkbookCache.Exchange(connectionId, new GenericTable<string, SheetTable>());
                table = OpenTable(context, RecordMode.Read);
                WorkbookCache.Lookup(connectionId).Exchange(sheetKey, table);
            }
            if (table != null && fromClause != null)
                query = "SELECT * FROM " + QuoteName(table.GetOwner().GetSheetName()) + query.Substring(fromClause.Length);
            if (table == null) {
            } else if (query != null && query.Length > 0) {
                SqliteDatabase database = null;
                try {
                    database = new SqliteDatabase(tempDb);
                    database.Open();
                    SqlHelper.ApplyPragmas(database);
                    LoadIntoDatabase(table, database);
                    database.PrepareStatement(query);
                    foreach (string param in GetInputValues(context, "param"))
                        database.AddParameter(param);
                    database.ExecuteReader();
                    while (database.Next()) {
                        context.GetOutputItem().ClearAttrs("excel:*");
                        int columnCount = database.GetColumnCount();
                        for (int column = 0; column < columnCount; column++) {
                            object value = database.GetValue(column);
                            if (value != null) {
                                context.SetOutput(GeneralHelper.ToIdentifier(database.GetColumnName(column)), value.ToString());
                            }
                        }
                        context.PushItem();
                    }
                } catch (Exception ex) {
                    throw new DateParseException(ex);
                } finally {
                    try {
                        if (database != null && !database.IsClosed()) {
                            database.Close();
                        }
                    } catch (Exception) {
                    }
                }
            } else {
                RowSet rows = table.BuildRowSet();
                string[] columnNames = rows.GetColumnNames();
                int rowLimit = table.GetRowLimit();
                for (int rowIndex = 0; rowIndex < rows.GetColumnCount(); rowIndex++) {
                    if (rowLimit != -1 && rowLimit < rowIndex + 1) {
                        break;
                    }
                    object[] values = rows.GetRow(rowIndex);
                    if (values == null) {
                        continue;
                    }

                    for (int column = 0; column < values.Length; column++) {
                        if (values[column] == null) {
                            continue;
                        }

                        string text = values[column].ToString();
                        if (values[column] is DateTime) {
                            text = dateFormatter.Format((DateTime)values[column]);
                        } else if (values[column] is bool) {
                            text = text.ToUpper();
                        }
                        context.SetOutput(GeneralHelper.ToIdentifier(columnNames[column]), text);
                    }
                    if (rowIndex == rows.GetColumnCount() - 1) {
                        if (table.GetOwner().stopParsing) {
                            context.SetOutput(NextRowsAttribute, values[0] + "");
                        } else if (connectionId != null && WorkbookCache.ContainsKey(connectionId)) {
                            WorkbookCache.Lookup(connectionId).TakeValue(sheetName.ToUpper());
                        }
                    }
                    context.PushItem();
                }
            }
        }
        static public void UpdateRow(RSBContext context)
        {
            SheetTable table = OpenTable(context, RecordMode.Write);
            if (table == null) {
                return;
            }

            string id = context.GetInput("ID");
            if (id == null || id.Length <= 0)
                throw new DateParseException("The ID must be provided to update the record.");
            int rowIndex = -1;
            try {
                rowIndex = int.Parse(id) - 1;
            } catch (Exception) {
                throw new DateParseException("The ID must be an integer.");
            }
            if (rowIndex < 0)
                throw new DateParseException("Invalid id [" + id + "] encountered.");

            WriteCells(context, table, rowIndex);
        }
        private static void WriteCells(RSBContext context, SheetTable table, int rowIndex)
        {
            bool allowFormula = DortaRo.GetAsBool(context.GetInput(OptionNames.AllowFormulaOption));
            string range = context.GetInput("range");
            string[] cells = ResolveCellNames(table, GetInputValues(context, "cell"), rowIndex);
            string[] values = GetInputValues(context, "value");
            Worksheet sheet = table.GetOwner();
            if (cells.Length == 0) {
                throw new DateParseException("The attribute 'cell#' is required by 'excelUpdateRow'.");
            }

            if (cells.Length != values.Length) {
                throw new DateParseException("The cells and values must match.");
            }

            if (range == null || range.Length <= 0) {
                try {
                    for (int i = 0; i < cells.Length; i++) {
                        if (values[i] != null && values[i].StartsWith("=") && allowFormula) {
                            sheet.SetCellTextByRef(cells[i], values[i].Substring(1));
                        } else {
                            sheet.SetCellValueByRef(cells[i], values[i]);
                        }
                    }
                } catch (Exception ex) {
                    throw new DateParseException(ex);
                }
            } else {
                try {
                    CellRange cellRange = new CellRange(sheet, range);
                    if (values.Length != cellRange.GetRowCount() * cellRange.GetColumnCount()) {
                        throw new DateParseException("The cells in the range and values must match.");
                    }

                    int valueIndex = 0;
                    for (int row = cellRange.GetFirstRow(); row <= cellRange.GetLastRow(); row++) {
                        for (int column = cellRange.GetFirstColumn(); column <= cellRange.GetLastColumn(); column++) {
                            string value = values[valueIndex++];
                            if (value != null && value.StartsWith("=") && allowFormula) {
                                sheet.SetCellText(row, column, TextHelper.Tail(value, 1));
                            } else {
                                sheet.SetCellValue(row, column, value);
                            }
                        }
                    }
                } catch (Exception ex) {
                    throw new DateParseException(ex);
                }
            }

            bool recalculate = DortaRo.GetAsBool(context.GetInput(OptionNames.RecalculateOption));
            if (recalculate) {
                try {
                    sheet.GetWorkbook().DisableAutoCalc();
                } catch (Exception ex) {
                    throw new DateParseException(ex);
                }
            }

            try {
                string file = context.GetInput(OptionNames.FileOption);
                sheet.FlushSheet();
                context.SetOutput("file", file);
                context.SetOutput("id", (rowIndex + 1) + "");
                context.SetOutput("sheet", sheet.GetSheetName());
                context.SetOutput("range", range);
                context.PushItem("Updated workbook: " + file, "Cell updated in " + sheet.GetSheetName());
            } catch (Exception ex) {
                throw new DateParseException(ex);
            }
        }
        public static void ListWorkbookInfo(RSBContext context)
        {
            bool includeCustomNames = DortaRo.GetAsBool(context.GetInput(OptionNames.IncludeCustomNamesOption));
            string file = context.GetInput(OptionNames.FileOption);
            if (!GeneralHelper.IsFileValid(file))
                throw new DateParseException("The file doesn't exist.");
            try {
                ExcelWorkbook workbook = new ExcelWorkbook();
                workbook.ParseOptions("LoadSheet=false");
                workbook.OpenFile(file);
                for (int i = 0; i < workbook.GetSheetCount(); i++) {
                    context.SetOutput("sheet", workbook.GetSheet(i).GetSheetName());
                    context.PushItem();
                }

                if (includeCustomNames) {
                    DefinedName[] names = workbook.BuildDefinedNames();
                    foreach (DefinedName name in names) {
                        context.SetOutput("customname", name.Name);
                        context.SetOutput("value", name.Value);
                        context.PushItem();
                    }
                }
            } catch (Exception ex) {
                throw new DateParseException(ex);
            }
        }
        public static void NameRange(RSBContext context)
        {
            string file = context.GetInput(OptionNames.FileOption);
            if (!GeneralHelper.IsFileValid(file))
                throw new DateParseException("The file doesn't exist.");

            string sheetName = context.GetInput("sheet");
            if (GeneralHelper.IsNullOrEmpty(sheetName))
                throw new DateParseException("You must specify a sheet.");

            string range = context.GetInput("range");
            if (GeneralHelper.IsNullOrEmpty(range))
                throw new DateParseException("You must specify a range.");

            string name = context.GetInput("name");
            if (GeneralHelper.IsNullOrEmpty(name))
                throw new DateParseException("You must specify a name.");

            try {
                ExcelWorkbook workbook = new ExcelWorkbook();
                workbook.ParseOptions("LoadSheet=false");
                workbook.OpenFile(file);
                ColumnInfo info = ResolveSheet(workbook, sheetName);
                sheetName = info.Name;
                if (range.IndexOf('!') == -1)
                    range = sheetName + "!" + range;
                workbook.AddNamedRange(name, range, true);
                workbook.Save();
                context.SetOutput("file", file);
                context.SetOutput("sheet", sheetName);
                context.SetOutput("range", range);
                context.SetOutput("name", name);
                context.PushItem("Updated workbook: " + file, "Range [" + range + "] named to " + name);
            } catch (Exception ex) {
                throw new DateParseException(ex);
            }
        }
        public static void RemoveCustomName(RSBContext context)
        {
            string file = context.GetInput(OptionNames.FileOption);
            if (!GeneralHelper.IsFileValid(file))
                throw new DateParseException("The file doesn't exist.");

            string name = context.GetInput("name");
            if (GeneralHelper.IsNullOrEmpty(name))
                throw new DateParseException("You must specify a name.");

            try {
                ExcelWorkbook workbook = new ExcelWorkbook();
                workbook.ParseOptions("LoadSheet=false");
                workbook.OpenFile(file);
                workbook.RemoveNamedRange(name);
                workbook.Save();
                context.SetOutput("file", file);
                context.SetOutput("name", name);
                context.PushItem("Updated workbook: " + file, "Custom Name [" + name + "] was removed.");
            } catch (Exception ex) {
                throw new DateParseException(ex);
            }
        }
        public static void InsertRow(RSBContext context)
        {
            SheetTable table = OpenTable(context, RecordMode.Write);
            if (table == null) {
                return;
            }

            string id = context.GetInput("ID");
            Worksheet sheet = table.GetOwner();
            int rowIndex = 0;
            try {
                if (!GeneralHelper.IsNullOrEmpty(id)) {
                    rowIndex = DortaRo.GetAsInt(id) - 1;
                    if (rowIndex < 0)
                        throw new DateParseException("Invalid id [" + id + "] encountered.");

                    switch (table.GetMode()) {
                        case ReadMode.Left:
                        case ReadMode.NoneVertical:
                            sheet.EndGroup(rowIndex, 1);
                            break;

                        case ReadMode.Top:
                        case ReadMode.None:
                            sheet.NotifyRangeAdded(rowIndex, 1);
                            break;

                        default:
                            throw new DateParseException("The header location is not supported.");
                    }
                } else {
                    switch (table.GetMode()) {
                        case ReadMode.Left:
                        case ReadMode.NoneVertical:
                            rowIndex = table.GetOptions().GetLastColumn() + 1;
                            sheet.EndGroup(rowIndex, 1);
                            break;

                        case ReadMode.Top:
                        case ReadMode.None:
                            rowIndex = table.GetOptions().GetLastRow() + 1;
                            sheet.NotifyRangeAdded(rowIndex, 1);
                            break;
                    }

                    if (table.HasName()) {
                        string name = table.GetName();
                        CellRange range = sheet.GetWorkbook().GetNamedRangeValue(name);
                        if (!ReferenceEquals(range, CellRange.Empty)) {
                            switch (table.GetMode()) {
                                case ReadMode.Left:
                                case ReadMode.NoneVertical:
                                    range = new CellRange(range.GetSheet(), range.GetFirstRow(), range.GetFirstColumn(), range.GetLastRow(), System.Math.Min(Worksheet.MaxColumnIndex, range.GetLastColumn() + 1));
                                    break;

                                case ReadMode.Top:
                                case ReadMode.None:
                                    range = new CellRange(range.GetSheet(), range.GetFirstRow(), range.GetFirstColumn(), System.Math.Min(Worksheet.MaxRowIndex, range.GetLastRow() + 1), range.GetLastColumn());
                                    break;
                            }

                            sheet.GetWorkbook().AddNamedRange(name, range.GetFullAddress(), true);
                            sheet.GetWorkbook().Save();
                        }
                    }
                }

                WriteCells(context, table, rowIndex);
            } catch (Exception ex) {
                throw new DateParseException(ex);
            }
        }
        public static void DeleteRows(RSBContext context)
        {
            SheetTable table = OpenTable(context, RecordMode.Write);
            if (table == null) {
                return;
            }

            string id = context.GetInput("ID");
            if (id == null || id.Length <= 0)
                throw new DateParseException("The ID must be provided to update the record.");
            int rowIndex = -1;
            try {
                rowIndex = int.Parse(id) - 1;
            } catch (Exception) {
                throw new DateParseException("The ID must be an integer.");
            }
            if (rowIndex < 0)
                throw new DateParseException("Invalid id [" + id + "] encountered.");

            int count = DortaRo.GetAsInt(context.GetInput("count"));
            if (count <= 0)
                throw new DateParseException("You must specify a positive number for row count to delete from the document.");

            Worksheet sheet = table.GetOwner();
            try {
                switch (table.GetMode()) {
                    case ReadMode.Left:
                    case ReadMode.NoneVertical:
                        sheet.BeginGroup(rowIndex, count);
                        break;

                    case ReadMode.Top:
                    case ReadMode.None:
                        sheet.NotifyRangeRemoved(rowIndex, count);
                        break;
                }
            } catch (Exception ex) {
                throw new DateParseException(ex);
            }

            bool recalculate = DortaRo.GetAsBool(context.GetInput(OptionNames.RecalculateOption));
            if (recalculate) {
                try {
                    sheet.GetWorkbook().DisableAutoCalc();
                } catch (Exception ex) {
                    throw new DateParseException(ex);
                }
            }

            try {
                string file = context.GetInput(OptionNames.FileOption);
                sheet.FlushSheet();
                context.SetOutput("file", file);
                context.SetOutput("sheet", sheet.GetSheetName());
                context.PushItem("Updated workbook: " + file, count + " rows deleted from " + sheet.GetSheetName());
            } catch (Exception ex) {
                throw new DateParseException(ex);
            }
        }
        public static void CreateWorkbook(RSBContext context)
        {
            string file = context.GetInput(OptionNames.FileOption);
            bool overwrite = DortaRo.GetAsBool(context.GetInput(OptionNames.OverwriteOption));
            if (file == null || file.Length <= 0)
                throw new DateParseException("The file name is needed.");
            if (GeneralHelper.IsFileValid(file)) {
                if (!overwrite)
                    throw new DateParseException("File exists and overwrite was set to false.");
                GeneralHelper.DeleteFile(file);
            }

            string sheetName = context.GetInput("sheet");
            if (sheetName == null || sheetName.Length <= 0)
                throw new DateParseException("The sheet name is needed.");

            ExcelHelper.CreateWorkbookFile(context, file);
            try {
                ExcelWorkbook workbook = new ExcelWorkbook();
                workbook.ParseOptions("LoadSheet=false");
                workbook.OpenFile(file);
                workbook.SetSheetCount(workbook.GetSheetCount() + 1);
                Worksheet sheet = workbook.GetSheet(workbook.GetSheetCount() - 1);
                sheet.SetSheetName(sheetName);
                string[] sheetNames = new string[workbook.GetSheetCount()];
                for (int i = 0; i < workbook.GetSheetCount(); i++) {
                    sheetNames[i] = workbook.GetSheet(i).GetSheetName();
                }

                sheetNames = HeaderDeduplicator.DeduplicateHeaders(sheetNames);
                sheet.SetSheetName(sheetNames[sheetNames.Length - 1]);
                sheet.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><dimension ref=\"A1\"/><sheetViews><sheetView tabSelected=\"1\" workbookViewId=\"0\"/></sheetViews><sheetFormatPr defaultRowHeight=\"15\"/><sheetData/><pageMargins left=\"0.7\" right=\"0.7\" top=\"0.75\" bottom=\"0.75\" header=\"0.3\" footer=\"0.3\"/></worksheet>");
                string feed = context.GetInput("feed");
                string columnNames = context.GetInput("columnnames");
                string[] columns = new string[0];
                if (!GeneralHelper.IsNullOrEmpty(feed)) {
                    FillFromFeed(context, sheet, feed);
                } else if (!GeneralHelper.IsNullOrEmpty(columnNames)) {
                    if (!GeneralHelper.IsNullOrEmpty(columnNames)) {
                        columns = GeneralHelper.SplitTrimmed(columnNames, ",");
                    }

                    for (int i = 0; i < columns.Length; i++) {
                        columns[i] = columns[i].Trim();
                    }

                    Row header = sheet.GetRowList().GetOrCreateRow(0, true);
                    for (int i = 0; i < columns.Length; i++) {
                        header.GetOrCreateCell(i, true).SetValueFromUser(columns[i], false);
                    }
                }

                sheet.FlushSheet();
                workbook.Save();
            } catch (Exception ex) {
                throw new DateParseException(ex);
            }
        }
        private static void FillFromFeed(RSBContext context, Worksheet sheet, string feed)
        {
            RSBItem[] items = context.GetFeed(feed, context.GetInputItem());
            if (items == null || items.Length == 0) {
                return;
            }

            string[] attributes = items[0].ListAttrs();
            if (attributes == null || attributes.Length == 0) {
                return;
            }

            MyHashtable<string, string> columns = new MyHashtable<string, string>();
            string[] mappings = context.GetInputItem().ListAttrs("map:*");
            foreach (string attribute in attributes) {
                if (mappings == null) {
                    columns.Put(attribute, attribute);
                } else {
                    foreach (string mapping in mappings) {
                        string mapped = context.GetInput(mapping);
                        if (mapped != null && attribute.ToLower().CompareTo(mapped.ToLower()) == 0) {
                            string column = TextHelper.Tail(mapping, 4);
                            columns.Put(column, attribute);
                            break;
                        }
                    }
                }
            }

            string[] columnNames = new string[columns.Size()];
            int count = 0;
            using (IEnumerator<string> enumerator = columns.Keys().GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    string column = enumerator.Current;
                    columnNames[count++] = column;
                }
            }

            Row row = sheet.GetRowList().GetOrCreateRow(0, true);
            for (int i = 0; i < columnNames.Length; i++) {
                row.GetOrCreateCell(i, true).SetValueFromUser(CleanColumnName(columnNames[i]), false);
            }

            for (int itemIndex = 0; itemIndex < items.Length; itemIndex++) {
                row = sheet.GetRowList().GetOrCreateRow(itemIndex + 1, true);
                for (int i = 0; i < columnNames.Length; i++) {
                    string attribute = columns.Get(columnNames[i]);
                    row.GetOrCreateCell(i, true).SetValueFromUser(items[itemIndex].GetAttr(attribute), false);
                }
            }
        }
        private static string CleanColumnName(string name)
        {
            name = GeneralHelper.ReplaceIfNotEmpty(name, ":", "");
            name = GeneralHelper.ReplaceIfNotEmpty(name, "@", "");
            return name;
        }
        private static string[] GetInputValues(RSBContext context, string attribute)
        {
            RSBItem item = context.GetInputItem();
            int count = item.GetAttrCount(attribute);
            string[] values = new string[count];
            for (int i = 0; i < count; i++) {
                values[i] = item.GetAttr(attribute, i);
            }
            return values;
        }
        private static string[] ResolveCellNames(SheetTable table, string[] cells, int rowIndex)
        {
            if (cells.Length <= 0) {
                return cells;
            }

            string[] resolved = new string[cells.Length];
            string[] headers = table.GetHeaders();
            for (int i = 0; i < cells.Length; i++) {
                resolved[i] = ResolveCellName(cells[i], table.GetOptions(), table.GetMode(), rowIndex, headers);
            }

            return resolved;
        }
        private static string ResolveCellName(string cell, CellRange range, ReadMode location, int rowIndex, string[] headers)
        {
            if (cell == null || cell.Length == 0)
                throw new DateParseException("The cell name cannot be null.");

            int index = -1;
            string result;
            switch (location) {
                case ReadMode.None:
                    if (FormulaUtil.IsCellReference(cell))
                        result = cell;
                    else {
                        result = cell.ToUpper() + (rowIndex + 1);
                    }

                    break;

                case ReadMode.Top:
                    index = FindHeaderIndex(headers, cell, true, true);
                    if (index < 0)
                        throw new DateParseException("The cell [" + cell + "] could not be found.");
                    result = FormulaUtil.ColumnToLetters(range.GetFirstColumn() + index) + (rowIndex + 1);
                    break;

                case ReadMode.NoneVertical:
                    result = FormulaUtil.ColumnToLetters(rowIndex) + TextHelper.Tail(cell, 1);
                    break;

                case ReadMode.Left:
                    index = FindHeaderIndex(headers, cell, true, true);
                    if (index < 0)
                        throw new DateParseException("The cell [" + cell + "] could not be found.");
                    result = FormulaUtil.ColumnToLetters(rowIndex) + (range.GetFirstRow() + index + 1);
                    break;

                default:
                    throw new DateParseException("The headerlocation is not supported.");
            }

            return result;
        }
        private static int FindHeaderIndex(string[] headers, string name, bool ignoreCase, bool tryIdentifiers)
        {
            String[] identifiers = new String[headers.Length];
            if (tryIdentifiers) {
                for (int i = 0; i < headers.Length; i++) {
                    identifiers[i] = GeneralHelper.ToIdentifier(headers[i]);
                }
            }

            int index = FindIndex(headers, name, ignoreCase);
            if (index < 0) {
                index = FindIndex(identifiers, name, ignoreCase);
            }

            return index;
        }
        private static int FindIndex(string[] values, string name, bool ignoreCase)
        {
            if (values == null || values.Length <= 0 || name == null) {
                return -1;
            }

            int index = -1;
            if (ignoreCase) {
                name = name.ToLower();
            }

            for (int i = 0; i < values.Length; i++) {
                if (values[i] != null) {
                    string value = values[i];
                    if (ignoreCase) {
                        value = value.ToLower();
                    }

                    if (value.Equals(name)) {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
        internal static SheetTable OpenTable(RSBContext context, RecordMode mode)
        {
            bool ignoreErrors = DortaRo.GetAsBool(context.GetInput(OptionNames.IgnoreCalcErrorOption));
            bool recalculate = DortaRo.GetAsBool(context.GetInput(OptionNames.RecalculateOption));
            bool autoDiscover = DortaRo.GetAsBool(context.GetInput(OptionNames.AutoDiscoverColumnTypeOption));
            string emptyMode = context.GetInput(OptionNames.EmptyValueReadModeOption), nullMode = context.GetInput(OptionNames.NullValueReadModeOption), logFile = context.GetInput(OptionNames.LogFileOption), file = context.GetInput(OptionNames.FileOption), sheetName = context.GetInput(OptionNames.SheetOption), headerLocation = context.GetInput(OptionNames.HeaderLocationOption), limit = context.GetInput(OptionNames.LimitOption), pageSize = context.GetInput(OptionNames.PageSizeOption);
            ReadMode location = ReadMode.None;
            if (headerLocation != null)
                location = ParseHeaderLocation(headerLocation);
            int rowLimit = -1;
            if (limit != null && limit.Length > 0)
                rowLimit = Int32.Parse(limit);
            if (GeneralHelper.IsFileValid(file) == false)
                throw new DateParseException("The file doesn't exist.");

            ExcelWorkbook workbook = new ExcelWorkbook();
            Worksheet sheet = null;
            ColumnInfo info = null;
            SheetTable table = new SheetTable();
            CellRange range = null;
            string[] headers = GetHeaderNames(context);
            if (logFile != null && logFile.Length > 0) {
                workbook.SetHost(new DefaultLogger(context, logFile));
            }

            string extensions = context.GetInput(OptionNames.FormulaExtensionOption);
            if (extensions != null && extensions.Length > 0) {
                try {
                    workbook.LoadFormulaExtensions(extensions);
                } catch (Exception ex) {
                    if (!ignoreErrors) {
                        throw new DateParseException(ex);
                    }
                }
            }

            if (GeneralHelper.IsNullOrEmpty(pageSize) == false) {
                table.BatchSize = DortaRo.GetAsInt(pageSize);
            }

            try {
                workbook.ParseOptions("LoadSheet=false");
                workbook.OpenFile(file);
                info = ResolveSheet(workbook, sheetName);
                sheetName = info.Name;
                if (info.Caption != null && info.Caption.Length > 0) {
                    range = new CellRange(sheet, info.Caption);
                }

                table.SetName(info.DataType);
                table.SetHasHeaders(recalculate);
                table.SetSourceName(context.GetInput(OptionNames.CriteriaOption));
                table.SetMode(location);
                table.SetRowLimit(rowLimit);
                table.AttachOwner(workbook.GetSheetByName(sheetName));
                table.SetOptions(range);
                table.SetCustomHeaders(headers);
                if (mode == RecordMode.Read) {
                    table.ResetCursor();
                }
                table.nullValueMode = emptyMode;
                table.emptyValueMode = nullMode;
                workbook.LoadSheetByName(sheetName);
                sheet = workbook.GetSheetByName(sheetName);
            } catch (Exception ex) {
                throw new DateParseException(ex);
            }

            CellRange dimension = sheet.Dimension;
            if (dimension.GetRowCount() <= 0 || dimension.GetColumnCount() <= 0) {
                return null;
            }

            int firstRow = -1, firstColumn = -1, lastRow = -1, lastColumn = -1;
            if (range != null) {
                firstRow = System.Math.Min(System.Math.Max(range.GetFirstRow(), dimension.GetFirstRow()), dimension.GetLastRow());
                firstColumn = System.Math.Min(System.Math.Max(range.GetFirstColumn(), dimension.GetFirstColumn()), dimension.GetLastColumn());
                lastRow = System.Math.Max(System.Math.Min(range.GetLastRow(), dimension.GetLastRow()), dimension.GetFirstRow());
                lastColumn = System.Math.Max(System.Math.Min(range.GetLastColumn(), dimension.GetLastColumn()), dimension.GetFirstColumn());
            } else {
                firstRow = dimension.GetFirstRow();
                firstColumn = dimension.GetFirstColumn();
                lastRow = dimension.GetLastRow();
                lastColumn = dimension.GetLastColumn();
            }

            range = new CellRange(sheet, firstRow, firstColumn, lastRow, lastColumn);
            if (range.GetRowCount() <= 0 || range.GetColumnCount() <= 0) {
                return null;
            }

            try {
                bool isRead = mode == RecordMode.Read;
                if (recalculate) {
                    workbook.SetAutoCalc(!isRead);
                }

                if (isRead && table.hasChanged) {
                    try {
                        sheet.FlushSheet();
                        workbook.Save();
                    } catch (Exception) {
                    }
                }
            } catch (Exception ex) {
                if (!ignoreErrors) {
                    throw new DateParseException(ex);
                }
            }

            table.SetOptions(range);
            table.calcEnabled = autoDiscover;
            return table;
        }
        internal static void LoadIntoDatabase(SheetTable table, SqliteDatabase database)
        {
            RowSet rows = table.BuildRowSet();
            Worksheet sheet = table.GetOwner();
            CellKind[] kinds = rows.GetColumnKinds();
            ObjectList3 columns = new ObjectList3();
            columns.AppendRange(rows.GetColumnNames());
            try {
                CreateSheetTable(rows, database);
                string insert = SqlHelper.BuildInsert(sheet.GetSheetName(), columns);
                database.PrepareStatement(insert);
                for (int rowIndex = 0; rowIndex < rows.GetColumnCount(); rowIndex++) {
                    object[] values = rows.GetRow(rowIndex);
                    if (values == null) {
                        continue;
                    }

                    for (int column = 0; column < values.Length; column++) {
                        object value = values[column];
                        if (value == null) {
                            database.AddParameter(value);
                            continue;
                        }

                        if (column == 0) {
                            database.AddParameter(value);
                            continue;
                        }

                        switch (kinds[column]) {
                            case CellKind.Number:
                                database.AddParameter(value);
                                break;

                            case CellKind.Boolean:
                                database.AddParameter((bool)value ? 1 : 0);
                                break;

                            case CellKind.DateTime:
                                database.AddParameter(dateFormatter.Format((DateTime)value));
                                break;

                            default:
                                database.AddParameter(value);
                                break;
                        }
                    }

                    database.ExecuteNonQuery();
                }
            } catch (Exception ex) {
                throw new DateParseException(ex);
            }
        }
        private static void CreateSheetTable(RowSet rows, SqliteDatabase database)
        {
            StringBuilder sql = new StringBuilder();
            Worksheet sheet = rows.table.GetOwner();
            string[] columnNames = rows.GetColumnNames();
            CellKind[] kinds = rows.GetColumnKinds();
            sql.Append("CREATE TABLE " + QuoteName(sheet.GetSheetName()) + " (");
            sql.Append("ID INTEGER");
            for (int column = 1; column < columnNames.Length; column++) {
                sql.Append(",");
                sql.Append(QuoteName(columnNames[column]) + " ");
                CellKind kind = kinds[column];
                switch (kind) {
                    case CellKind.Boolean:
                    case CellKind.Number:
                        sql.Append("NUMERIC");
                        break;

                    case CellKind.DateTime:
                        sql.Append("DATETIME");
                        break;

                    default:
                        sql.Append("TEXT");
                        break;
                }
            }

            sql.Append(");");
            SqlHelper.ExecuteSql(database, sql.ToString());
        }
        private static string QuoteName(string name)
        {
            return "\"" + (name == null ? "" : name.Replace("\"", "\"\"")) + "\"";
        }
        private static string[] GetHeaderNames(RSBContext context)
        {
            string headers = context.GetInput(OptionNames.HeaderNamesOption);
            string[] names = new string[0];
            if (GeneralHelper.IsNullOrEmpty(headers) == false) {
                names = GeneralHelper.SplitTrimmed(headers, ",");
            }

            return names;
        }
        private static ReadMode ParseHeaderLocation(string value)
        {
            string location = value.ToLower();
            if (location.CompareTo("top") == 0) {
                return ReadMode.Top;
            }

            if (location.CompareTo("bottom") == 0) {
                return ReadMode.Bottom;
            }

            if (location.CompareTo("none") == 0) {
                return ReadMode.None;
            }

            if (location.CompareTo("left") == 0) {
                return ReadMode.Left;
            }

            if (location.CompareTo("right") == 0) {
                return ReadMode.Right;
            }

            if (location.CompareTo("nonevertical") == 0) {
                return ReadMode.NoneVertical;
            }

            return ReadMode.NoneVertical;
        }
        private static ColumnInfo ResolveSheet(ExcelWorkbook workbook, string name)
        {
            int index = -1;
            ColumnInfo info = new ColumnInfo();
            info.Name = name;
            if ((index = name.IndexOf('#')) > -1) {
                info.Name = TextHelper.Slice(name, 0, index);
                info.Caption = TextHelper.Tail(name, index + 1);
            } else {
                DefinedName[] definedNames = workbook.BuildDefinedNames();
                foreach (DefinedName definedName in definedNames) {
                    string customName = definedName.Name;
                    if (customName.ToLower().Equals(name.ToLower())) {
                        string value = definedName.Value;
                        info.DataType = customName;
                        info.IsKey = true;
                        if ((index = value.IndexOf('!')) > -1) {
                            string sheetName = TextHelper.Slice(value, 0, index);
                            if (sheetName.StartsWith("'") && sheetName.EndsWith("'")) {
                                sheetName = TextHelper.Slice(sheetName, 1, sheetName.Length - 1);
                            }

                            info.Name = sheetName;
                            info.Caption = value.Substring(index + 1).Replace("$", "");
                            if (!FormulaUtil.IsValidRange(info.Caption)) {
                                throw new DateParseException("Bad cell range encountered. Range: [" + value + "].");
                            }
                        }

                        break;
                    }
                }
            }

            bool found = false;
            for (int i = 0; i < workbook.GetSheetCount(); i++) {
                try {
                    Worksheet sheet = workbook.GetSheet(i);
                    if (!GeneralHelper.IsNullOrEmpty(info.Name) && sheet.GetSheetName().ToLower().Equals(info.Name.ToLower())) {
                        found = true;
                        break;
                    }
                } catch (Exception) {
                }
            }

            if (!found) {
                String message = "The sheet " + info.Name + " does not exist.";
                if (!GeneralHelper.IsNullOrEmpty(info.Caption) || info.IsKey) {
                    message += "You can only specify a range within an existing Sheet.";
                }

                throw new DateParseException(message);
            }

            return info;
        }
        public static GenericTable<string, GenericTable<string, SheetTable>> WorkbookCache = new GenericTable<string, GenericTable<string, SheetTable>>();
        private static DateFormatter dateFormatter = new DateFormatter("yyyy-MM-dd'T'HH:mm:ss.S");
        private static string NextRowsAttribute = "rows@next";
    }
}
