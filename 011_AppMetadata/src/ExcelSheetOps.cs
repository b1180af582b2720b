/*
 * Runs spreadsheet operations driven by the inputs of an RSBContext: it reads a sheet's rows as
 * output items, either directly or through a SQL query over a temporary SQLite copy, updates or
 * appends cells, deletes rows, creates sheets, and adds or removes defined names. Most row
 * operations start with LoadSheetReader. It opens the workbook file named in the inputs, resolves
 * the sheet or defined name through ResolveSheet, clips the requested range to the worksheet's dck
 * range, and returns a configured SheetReader, or null when that area is empty. QueryToSheet keeps
 * its readers in the static SheetCache, so a later call with the same connection id and sheet name
 * reuses the cached reader instead of opening the file again. Failures are rethrown as
 * InvalidDatePartException, wrapping the underlying exception or carrying a message.
 */
using MelmeTro;
using MelmeTro.ExcelOps.calc;
using System;

namespace App.Metadata
{
	internal sealed class ExcelSheetOps
	{
		/// <summary>
		/// The outer key is the connection id and the inner key is the sheet name upper-cased, so
		/// cache lookups ignore the case of the sheet name.
		/// </summary>
		public static ItemMap<string, ItemMap<string, SheetReader>> SheetCache = new ItemMap<string, ItemMap<string, SheetReader>>();
		/// <summary>
		/// The same pattern is used to print DateTime cells on the direct read path and to bind
		/// DateTime values into SQLite, so both read paths render dates alike.
		/// </summary>
		private static DateFormatter DateFormat = new DateFormatter("yyyy-MM-dd'T'HH:mm:ss.S");
		/// <summary>
		/// Output attribute that QueryToSheet sets on the last row of a batch when the worksheet's
		/// dcl flag is set; it holds that row's first cell.
		/// </summary>
		private static readonly string NextRowAttribute = "rows@next";
		/// <summary>
		/// Opens the sheet in Read mode and hands the context to the reader's WriteColumnSchema. An
		/// empty sheet or range gives a null reader, and the call then ends without output.
		/// </summary>
		public static void InsertRow(RSBContext context)
		{
			SheetReader reader = ExcelSheetOps.LoadSheetReader(context, ContextMode.Read);
			if (reader == null)
			{
				return;
			}
			reader.WriteColumnSchema(context);
		}
		public static void QueryToSheet(RSBContext context)
		{
			string query = context.GetInput(OptionNames.QueryParam);
			string sheetName = context.GetInput(OptionNames.SheetParam);
			string connectionId = context.GetInput(OptionNames.ConnectionIdParam);
			string tempDb = context.GetInput(OptionNames.TempDbParam);
			// An empty or missing temp database input falls back to SQLite's ":memory:" database.
			if (tempDb == null || tempDb.Length <= 0)
			{
				tempDb = ":memory:";
			}
			string fromClause = null;
			// With no explicit query, a query is built only if criteria or orderby is given.
			// fromClause keeps the prefix so it can later be swapped for the worksheet's own NY
			// value. Example: sheet "orders", criteria "Total > 5", limit "10" gives "SELECT *
			// FROM [orders] WHERE Total > 5 LIMIT 10".
			if (query == null || query.Length <= 0)
			{
				string criteria = context.GetInput("criteria");
				string orderBy = context.GetInput("orderby");
				if (!Utility.IsNullOrEmpty(criteria) || !Utility.IsNullOrEmpty(orderBy))
				{
					fromClause = "SELECT * FROM [" + sheetName + "]";
					query = fromClause;
					if (!Utility.IsNullOrEmpty(criteria))
					{
						query = query + " WHERE " + criteria;
					}
					if (!Utility.IsNullOrEmpty(orderBy))
					{
						query = query + " ORDER BY " + orderBy;
					}
					// limit is appended only inside this branch, so it has no effect on an
					// explicit query or when neither criteria nor orderby is set.
					string limit = context.GetInput("limit");
					if (!Utility.IsNullOrEmpty(limit))
					{
						query = query + " LIMIT " + limit;
					}
				}
			}
			SheetReader reader = null;
			string text = sheetName.ToUpper();
			// On a cache hit the stored reader is reused and Ne is called on its worksheet before
			// reading. On a miss the connection's inner map is created if absent, and the freshly
			// loaded reader is stored under the upper-cased name.
			if (ExcelSheetOps.SheetCache.ContainsKey(connectionId) && ExcelSheetOps.SheetCache.uk(connectionId).ContainsKey(text))
			{
				reader = ExcelSheetOps.SheetCache.uk(connectionId).uk(text);
				reader.GetContext().Ne();
			}
			else
			{
				if (!ExcelSheetOps.SheetCache.ContainsKey(connectionId))
				{
					ExcelSheetOps.SheetCache.ue(connectionId, new ItemMap<string, SheetReader>());
				}
				reader = ExcelSheetOps.LoadSheetReader(context, ContextMode.Read);
				ExcelSheetOps.SheetCache.uk(connectionId).ue(text, reader);
			}
			// A null reader means the sheet or range held no cells, so no items are pushed.
			if (reader == null)
			{
				return;
			}
			// Rebuilds the generated query around the worksheet's NY value and keeps the WHERE,
			// ORDER BY and LIMIT tail. It cuts off exactly fromClause.Length characters, which is
			// the prefix built above.
			if (fromClause != null)
			{
				query = "SELECT * FROM [" + reader.GetContext().NY() + "]" + query.Substring(fromClause.Length);
			}
			// SQL path: the whole result table is copied into a SQLite table, the query runs
			// against it, and each result row becomes one output item. With no query at all, the
			// else branch streams the reader's table directly.
			if (query != null && query.Length > 0)
			{
				MelmeTro.oputils.sqlite.SqliteDatabase sqliteDatabase = null;
				try
				{
					sqliteDatabase = new MelmeTro.oputils.sqlite.SqliteDatabase(tempDb);
					sqliteDatabase.Open();
					DbHelper.uv(sqliteDatabase);
					ExcelSheetOps.LoadIntoDatabase(reader, sqliteDatabase);
					sqliteDatabase.PrepareStatement(query);
					sqliteDatabase.ExecuteReader();
					while (sqliteDatabase.Next())
					{
						// Attributes matching excel:* are cleared on the output item before each
						// row is filled, so values from an earlier row do not carry over under
						// those names.
						context.GetOutputItem().ClearAttrs("excel:*");
						int columnCount = sqliteDatabase.GetColumnCount();
						for (int i = 0; i < columnCount; i++)
						{
							object value = sqliteDatabase.GetValue(i);
							// NULL column values are skipped, so that attribute is absent from the
							// item rather than empty. Column names go through ToSafeIdentifier
							// before being used as attribute names.
							if (value != null)
							{
								context.SetOutput(Utility.ToSafeIdentifier(sqliteDatabase.GetColumnName(i)), value.ToString());
							}
						}
						context.PushItem();
					}
				}
				catch (Exception ex)
				{
					// Any failure while opening, loading, preparing or stepping the query,
					// including a bad SQL string, is rethrown wrapped.
					throw new InvalidDatePartException(ex);
				}
				finally
				{
					// Errors while closing are swallowed, so they cannot replace an exception
					// already thrown from the try block.
					try
					{
						if (sqliteDatabase != null && !sqliteDatabase.IsClosed())
						{
							sqliteDatabase.Close();
						}
					}
					catch (Exception)
					{
					}
				}
			}
			else
			{
				ResultTable table = reader.BuildResultTable();
				string[] array = table.GetHeaders();
				int num = reader.GetRowLimit();
				for (int j = 0; j < table.RowCount(); j++)
				{
					// num is the reader's row limit, and -1 means unlimited. With a limit of 3,
					// rows j = 0, 1, 2 are emitted, and at j = 3 the test 3 < 4 breaks the loop.
					if (num != -1 && num < j + 1)
					{
						break;
					}
					object[] row = table.GetRow(j);
					// Null rows are skipped without pushing an item.
					if (row == null)
					{
						continue;
					}
					for (int k = 0; k < row.Length; k++)
					{
						if (row[k] != null)
						{
							string text2 = row[k].ToString();
							// DateTime cells use DateFormat. Booleans are upper-cased, so true
							// becomes "TRUE". Other values use ToString, and null cells are
							// omitted.
							if (row[k] is DateTime)
							{
								text2 = ExcelSheetOps.DateFormat.uk((DateTime)row[k]);
							}
							else
							{
								if (row[k] is bool)
								{
									text2 = text2.ToUpper();
								}
							}
							context.SetOutput(Utility.ToSafeIdentifier(array[k]), text2);
						}
					}
					// Only the final row of the table decides what happens next. If the
					// worksheet's dcl flag is set, that row's first cell is published as
					// rows@next, with string.Concat turning null into "". Otherwise ua is called
					// on the connection's inner cache map with the upper-cased sheet name.
					if (j == table.RowCount() - 1)
					{
						if (reader.GetContext().dcl)
						{
							context.SetOutput(ExcelSheetOps.NextRowAttribute, string.Concat(row[0]));
						}
						else
						{
							if (ExcelSheetOps.SheetCache.ContainsKey(connectionId))
							{
								ExcelSheetOps.SheetCache.uk(connectionId).ua(sheetName.ToUpper());
							}
						}
					}
					context.PushItem();
				}
			}
		}
		/// <summary>
		/// IDs are 1-based: "5" targets row index 4. A missing ID, a non-integer ID, or an ID below
		/// 1 each raise a distinct error before any cell is written.
		/// </summary>
		public static void UpdateRow(RSBContext context)
		{
			SheetReader reader = ExcelSheetOps.LoadSheetReader(context, ContextMode.Write);
			if (reader == null)
			{
				return;
			}
			string input = context.GetInput("ID");
			if (input == null || input.Length <= 0)
			{
				throw new InvalidDatePartException("The ID must be provided to update the record.");
			}
			int num = -1;
			try
			{
				num = int.Parse(input) - 1;
			}
			catch (Exception)
			{
				throw new InvalidDatePartException("The ID must be an integer.");
			}
			if (num < 0)
			{
				throw new InvalidDatePartException("Invalid id [" + input + "] encountered.");
			}
			ExcelSheetOps.UpdateCells(context, reader, num);
		}
		/// <summary>
		/// Writes value# inputs into the cells named by cell# inputs, or into a range, for the
		/// 0-based rowIndex. It can turn on recalculation, calls NS on the worksheet, and pushes
		/// one result item. UpdateRow and DeleteRow both end here, so its checks and outputs apply
		/// to both.
		/// </summary>
		private static void UpdateCells(RSBContext context, SheetReader reader, int rowIndex)
		{
			bool allowFormula = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionNames.AllowFormulaParam));
			string input = context.GetInput("range");
			// Each cell# input is resolved against the reader's header mode and column names.
			// values are then paired with cells by position.
			string[] cells = ExcelSheetOps.ResolveCellNames(reader, ExcelSheetOps.GetIndexedInputs(context, "cell"), rowIndex);
			string[] array = ExcelSheetOps.GetIndexedInputs(context, "value");
			Worksheet sheet = reader.GetContext();
			// These two checks run before the range branch too, so range mode still needs at least
			// one cell# input and as many cell# inputs as values.
			if (cells.Length == 0)
			{
				throw new InvalidDatePartException("The attribute 'cell#' is required by 'excelUpdateRow'.");
			}
			if (cells.Length != array.Length)
			{
				throw new InvalidDatePartException("The cells and values must match.");
			}
			// Cell mode: a value starting with "=" is passed to uZ without its "=" only when
			// formulas are allowed. Otherwise the raw text, including any "=", goes to ux.
			if (input == null || input.Length <= 0)
			{
				try
				{
					for (int i = 0; i < cells.Length; i++)
					{
						if (array[i] != null && array[i].StartsWith("=") && allowFormula)
						{
							sheet.uZ(cells[i], array[i].Substring(1));
						}
						else
						{
							sheet.ux(cells[i], array[i]);
						}
					}
				}
				catch (Exception ex)
				{
					throw new InvalidDatePartException(ex);
				}
			}
			else
			{
				try
				{
					// Range mode: the number of values must equal columns × rows. The column index
					// runs in the outer loop and the row index in the inner loop, so in a 2×2
					// range the first two values go to the first column's two rows.
					CellRange range = new CellRange(sheet, input);
					if (array.Length != range.GetColCount() * range.GetRowCount())
					{
						throw new InvalidDatePartException("The cells in the range and values must match.");
					}
					int num = 0;
					for (int j = range.GetFirstCol(); j <= range.GetLastCol(); j++)
					{
						for (int k = range.GetFirstRow(); k <= range.GetLastRow(); k++)
						{
							string text = array[num++];
							if (text != null && text.StartsWith("=") && allowFormula)
							{
								sheet.Y(j, k, StringHelper.uS(text, 1));
							}
							else
							{
								sheet.v(j, k, text);
							}
						}
					}
				}
				catch (Exception ex2)
				{
					throw new InvalidDatePartException(ex2);
				}
			}
			// Recalculation is switched on for the workbook only when asked, and any failure is
			// wrapped.
			bool recalculate = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionNames.RecalculateParam));
			if (recalculate)
			{
				try
				{
					sheet.Np().SetRecalcMode(true);
				}
				catch (Exception ex3)
				{
					throw new InvalidDatePartException(ex3);
				}
			}
			try
			{
				// The reported id converts back to 1-based. The range output is the raw range
				// input, which is null or empty in cell mode.
				string file = context.GetInput(OptionNames.FileParam);
				sheet.NS();
				context.SetOutput("file", file);
				context.SetOutput("id", string.Concat(rowIndex + 1));
				context.SetOutput("sheet", sheet.NY());
				context.SetOutput("range", input);
				context.PushItem("Updated workbook: " + file, "Cell updated in " + sheet.NY());
			}
			catch (Exception ex4)
			{
				throw new InvalidDatePartException(ex4);
			}
		}
		/// <summary>
		/// Pushes one item per sheet with its NY value as "sheet". If custom names are requested,
		/// it then pushes one item per defined name with its name and value.
		/// </summary>
		public static void ListSheetsAndNames(RSBContext context)
		{
			bool includeCustomNames = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionNames.IncludeCustomNamesParam));
			string input = context.GetInput(OptionNames.FileParam);
			if (!Utility.IsValidFile(input))
			{
				throw new InvalidDatePartException("The file doesn't exist.");
			}
			try
			{
				ExcelWorkbook workbook = new ExcelWorkbook();
				workbook.ParseOptions("LoadSheet=false");
				workbook.OpenFile(input);
				for (int i = 0; i < workbook.GetSheetCount(); i++)
				{
					context.SetOutput("sheet", workbook.GetSheet(i).NY());
					context.PushItem();
				}
				if (includeCustomNames)
				{
					DefinedName[] array = workbook.GetDefinedNames();
					for (int j = 0; j < array.Length; j++)
					{
						DefinedName definedName = array[j];
						context.SetOutput("customname", definedName.Name);
						context.SetOutput("value", definedName.Value);
						context.PushItem();
					}
				}
			}
			catch (Exception ex)
			{
				throw new InvalidDatePartException(ex);
			}
		}
		/// <summary>
		/// Requires an existing file plus sheet, range and name inputs. The sheet is resolved
		/// through ResolveSheet, which throws if it is missing and replaces the input with
		/// spec.Name.
		/// </summary>
		public static void SetNamedRange(RSBContext context)
		{
			string input = context.GetInput(OptionNames.FileParam);
			if (!Utility.IsValidFile(input))
			{
				throw new InvalidDatePartException("The file doesn't exist.");
			}
			string text = context.GetInput("sheet");
			if (Utility.IsNullOrEmpty(text))
			{
				throw new InvalidDatePartException("You must specify a sheet.");
			}
			string text2 = context.GetInput("range");
			if (Utility.IsNullOrEmpty(text2))
			{
				throw new InvalidDatePartException("You must specify a range.");
			}
			string text3 = context.GetInput("name");
			if (Utility.IsNullOrEmpty(text3))
			{
				throw new InvalidDatePartException("You must specify a name.");
			}
			try
			{
				ExcelWorkbook workbook = new ExcelWorkbook();
				workbook.ParseOptions("LoadSheet=false");
				workbook.OpenFile(input);
				ColumnSpec2 spec = ExcelSheetOps.ResolveSheet(workbook, text);
				text = spec.Name;
				// A range with no '!' is qualified with the sheet: sheet "Data" with range "A1:B5"
				// becomes "Data!A1:B5". A range that already has a sheet part is kept as given.
				if (text2.IndexOf('!') == -1)
				{
					text2 = text + "!" + text2;
				}
				workbook.AddDefinedName(text3, text2, true);
				workbook.SaveWorkbook();
				context.SetOutput("file", input);
				context.SetOutput("sheet", text);
				context.SetOutput("range", text2);
				context.SetOutput("name", text3);
				context.PushItem("Updated workbook: " + input, "Range [" + text2 + "] named to " + text3);
			}
			catch (Exception ex)
			{
				throw new InvalidDatePartException(ex);
			}
		}
		/// <summary>
		/// Requires an existing file and a name, calls RemoveDefinedName, and then saves the
		/// workbook.
		/// </summary>
		public static void RemoveNamedRange(RSBContext context)
		{
			string input = context.GetInput(OptionNames.FileParam);
			if (!Utility.IsValidFile(input))
			{
				throw new InvalidDatePartException("The file doesn't exist.");
			}
			string name = context.GetInput("name");
			if (Utility.IsNullOrEmpty(name))
			{
				throw new InvalidDatePartException("You must specify a name.");
			}
			try
			{
				ExcelWorkbook workbook = new ExcelWorkbook();
				workbook.ParseOptions("LoadSheet=false");
				workbook.OpenFile(input);
				workbook.RemoveDefinedName(name);
				workbook.SaveWorkbook();
				context.SetOutput("file", input);
				context.SetOutput("name", name);
				context.PushItem("Updated workbook: " + input, "Custom Name [" + name + "] was removed.");
			}
			catch (Exception ex)
			{
				throw new InvalidDatePartException(ex);
			}
		}
		/// <summary>
		/// With an ID, the 1-based ID becomes an index and Nu or NN is called with a count of 1,
		/// depending on header mode. Without an ID, the index is one past the reader range's last
		/// row or last column. Either way, the cell# and value# inputs are then written at that
		/// index through UpdateCells.
		/// </summary>
		public static void DeleteRow(RSBContext context)
		{
			SheetReader reader = ExcelSheetOps.LoadSheetReader(context, ContextMode.Write);
			if (reader == null)
			{
				return;
			}
			string input = context.GetInput("ID");
			Worksheet sheet = reader.GetContext();
			int num = 0;
			try
			{
				if (!Utility.IsNullOrEmpty(input))
				{
					num = MelmeTro.DortaRo.GetAsInt(input) - 1;
					if (num < 0)
					{
						throw new InvalidDatePartException("Invalid id [" + input + "] encountered.");
					}
					// Left and NoneVertical use Nu, and Top and None use NN. Bottom and Right are
					// rejected here. The ID-less branch below has no default case.
					switch (reader.GetHeaderMode())
					{
					case HeaderMode.Left:
					case HeaderMode.NoneVertical:
						sheet.Nu(num, 1);
						break;
					case HeaderMode.Top:
					case HeaderMode.None:
						sheet.NN(num, 1);
						break;
					default:
						throw new InvalidDatePartException("The header location is not supported.");
					}
				}
				else
				{
					switch (reader.GetHeaderMode())
					{
					case HeaderMode.Left:
					case HeaderMode.NoneVertical:
						// Left and NoneVertical take the range's last row plus one, while Top and
						// None take its last column plus one.
						num = reader.GetRange().GetLastRow() + 1;
						sheet.Nu(num, 1);
						break;
					case HeaderMode.Top:
					case HeaderMode.None:
						num = reader.GetRange().GetLastCol() + 1;
						sheet.NN(num, 1);
						break;
					}
					// When the reader came from a defined name, that name's range grows by one in
					// the same direction and the workbook is saved. A name that resolves to
					// CellRange.Invalid is left unchanged.
					if (reader.HasSheetName())
					{
						string text = reader.GetSheetName();
						CellRange range = sheet.Np().GetDefinedNameValue(text);
						if (!object.ReferenceEquals(range, CellRange.Invalid))
						{
							switch (reader.GetHeaderMode())
							{
							case HeaderMode.Left:
							case HeaderMode.NoneVertical:
								// Only the last row grows, capped at Worksheet.u; a last row of 9
								// becomes 10. The Top and None case below grows the last column
								// instead, capped at Worksheet.dbu.
								range = new CellRange(range.GetSheet(), range.GetFirstCol(), range.GetFirstRow(), range.GetLastCol(), System.Math.Min(Worksheet.u, range.GetLastRow() + 1));
								break;
							case HeaderMode.Top:
							case HeaderMode.None:
								range = new CellRange(range.GetSheet(), range.GetFirstCol(), range.GetFirstRow(), System.Math.Min(Worksheet.dbu, range.GetLastCol() + 1), range.GetLastRow());
								break;
							}
							sheet.Np().AddDefinedName(text, range.ToReference(), true);
							sheet.Np().SaveWorkbook();
						}
					}
				}
				// Any exception from here, including the InvalidDatePartException thrown by
				// UpdateCells, is wrapped again by the catch below.
				ExcelSheetOps.UpdateCells(context, reader, num);
			}
			catch (Exception ex)
			{
				throw new InvalidDatePartException(ex);
			}
		}
		/// <summary>
		/// Takes a 1-based ID and a positive count, then calls Nq for Left and NoneVertical or Nc
		/// for Top and None, with the 0-based start and the count. Other header modes reach no case
		/// in the switch.
		/// </summary>
		public static void DeleteRows(RSBContext context)
		{
			SheetReader reader = ExcelSheetOps.LoadSheetReader(context, ContextMode.Write);
			if (reader == null)
			{
				return;
			}
			string input = context.GetInput("ID");
			if (input == null || input.Length <= 0)
			{
				throw new InvalidDatePartException("The ID must be provided to update the record.");
			}
			int num = -1;
			try
			{
				num = int.Parse(input) - 1;
			}
			catch (Exception)
			{
				throw new InvalidDatePartException("The ID must be an integer.");
			}
			if (num < 0)
			{
				throw new InvalidDatePartException("Invalid id [" + input + "] encountered.");
			}
			// count goes through DortaRo.GetAsInt, unlike ID, which uses int.Parse. Any result of
			// 0 or less is rejected.
			int count = MelmeTro.DortaRo.GetAsInt(context.GetInput("count"));
			if (count <= 0)
			{
				throw new InvalidDatePartException("You must specify a positive number for row count to delete from the document.");
			}
			Worksheet sheet = reader.GetContext();
			try
			{
				switch (reader.GetHeaderMode())
				{
				case HeaderMode.Left:
				case HeaderMode.NoneVertical:
					sheet.Nq(num, count);
					break;
				case HeaderMode.Top:
				case HeaderMode.None:
					sheet.Nc(num, count);
					break;
				}
			}
			catch (Exception ex2)
			{
				throw new InvalidDatePartException(ex2);
			}
			bool recalculate = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionNames.RecalculateParam));
			if (recalculate)
			{
				try
				{
					sheet.Np().SetRecalcMode(true);
				}
				catch (Exception ex3)
				{
					throw new InvalidDatePartException(ex3);
				}
			}
			try
			{
				string file = context.GetInput(OptionNames.FileParam);
				sheet.NS();
				context.SetOutput("file", file);
				context.SetOutput("sheet", sheet.NY());
				// The message concatenates the Worksheet object itself, so it uses that object's
				// ToString rather than NY.
				context.PushItem("Updated workbook: " + file, string.Concat(count, " rows deleted from ", sheet));
			}
			catch (Exception ex4)
			{
				throw new InvalidDatePartException(ex4);
			}
		}
		/// <summary>
		/// Needs a file name and a sheet name. An existing file is deleted only when overwrite is
		/// true; otherwise the call fails before the sheet name is even checked.
		/// </summary>
		public static void CreateSheet(RSBContext context)
		{
			string input = context.GetInput(OptionNames.FileParam);
			bool overwrite = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionNames.OverwriteParam));
			if (input == null || input.Length <= 0)
			{
				throw new InvalidDatePartException("The file name is needed.");
			}
			if (Utility.IsValidFile(input))
			{
				if (!overwrite)
				{
					throw new InvalidDatePartException("File exists and overwrite was set to false.");
				}
				Utility.DeleteFile(input);
			}
			string sheetName = context.GetInput("sheet");
			if (sheetName == null || sheetName.Length <= 0)
			{
				throw new InvalidDatePartException("The sheet name is needed.");
			}
			ConnectionStringBuilder.uS(context, input);
			try
			{
				ExcelWorkbook workbook = new ExcelWorkbook();
				workbook.ParseOptions("LoadSheet=false");
				workbook.OpenFile(input);
				// Adds one sheet at the end of the workbook and names it from the input.
				workbook.SetSheetCount(workbook.GetSheetCount() + 1);
				Worksheet sheet = workbook.GetSheet(workbook.GetSheetCount() - 1);
				sheet.uZ(sheetName);
				// All sheet names, including the new one, go through
				// HeaderNameUniquifier.MakeUnique. The last entry is written back, so a name that
				// repeats an existing sheet name is replaced by whatever MakeUnique returns for
				// it.
				string[] array = new string[workbook.GetSheetCount()];
				for (int i = 0; i < workbook.GetSheetCount(); i++)
				{
					array[i] = workbook.GetSheet(i).NY();
				}
				array = HeaderNameUniquifier.MakeUnique(array);
				sheet.uZ(array[array.Length - 1]);
				// The new sheet gets, through ux, a minimal SpreadsheetML worksheet document whose
				// sheetData element is empty.
				sheet.ux("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><dimension ref=\"A1\"/><sheetViews><sheetView tabSelected=\"1\" workbookViewId=\"0\"/></sheetViews><sheetFormatPr defaultRowHeight=\"15\"/><sheetData/><pageMargins left=\"0.7\" right=\"0.7\" top=\"0.75\" bottom=\"0.75\" header=\"0.3\" footer=\"0.3\"/></worksheet>");
				string feed = context.GetInput("feed");
				string columnNames = context.GetInput("columnnames");
				string[] array2 = new string[0];
				// A feed input takes precedence over columnnames. With neither input, no cells are
				// written before saving.
				if (!Utility.IsNullOrEmpty(feed))
				{
					ExcelSheetOps.WriteFeed(context, sheet, feed);
				}
				else
				{
					if (!Utility.IsNullOrEmpty(columnNames))
					{
						if (!Utility.IsNullOrEmpty(columnNames))
						{
							// columnnames is split on commas, and each name is written at position
							// k of the row obtained from Nt().uD(0, true).
							array2 = Utility.SplitTrimmed(columnNames, ",");
						}
						for (int j = 0; j < array2.Length; j++)
						{
							array2[j] = array2[j].Trim();
						}
						SheetData row = sheet.Nt().uD(0, true);
						for (int k = 0; k < array2.Length; k++)
						{
							row.uD(k, true).uI(array2[k], false);
						}
					}
				}
				// NS is called on the sheet before SaveWorkbook.
				sheet.NS();
				workbook.SaveWorkbook();
			}
			catch (Exception ex)
			{
				throw new InvalidDatePartException(ex);
			}
		}
		/// <summary>
		/// Writes the named feed as a table: a header row at index 0 and feed item l at index l +
		/// 1. Column names come from the attributes of the first feed item, and an empty feed or an
		/// item with no attributes writes nothing.
		/// </summary>
		private static void WriteFeed(RSBContext context, Worksheet sheet, string feedName)
		{
			RSBItem[] feed = context.GetFeed(feedName, context.GetInputItem());
			if (feed == null || feed.Length <= 0)
			{
				return;
			}
			string[] array = feed[0].ListAttrs();
			if (array == null || array.Length <= 0)
			{
				return;
			}
			MyHashtable<string, string> myHashtable = new MyHashtable<string, string>();
			string[] array2 = context.GetInputItem().ListAttrs("map:*");
			string[] array3 = array;
			for (int i = 0; i < array3.Length; i++)
			{
				string text = array3[i];
				// With no map:* inputs, every attribute maps to itself. With them, an attribute is
				// kept only when some map:* input's value equals its name, ignoring case. The
				// column key is then derived from that map attribute's name through uS with 4, and
				// the first matching map wins.
				if (array2 == null)
				{
					myHashtable.Put(text, text);
				}
				else
				{
					string[] array4 = array2;
					for (int j = 0; j < array4.Length; j++)
					{
						string text2 = array4[j];
						string input = context.GetInput(text2);
						if (input != null && text.ToLower().CompareTo(input.ToLower()) == 0)
						{
							string key = StringHelper.uS(text2, 4);
							myHashtable.Put(key, text);
							break;
						}
					}
				}
			}
			// Column order is the order in which myHashtable.Keys() enumerates. Each data cell is
			// the feed item's attribute that the mapping names for that column.
			string[] array5 = new string[myHashtable.Size()];
			int num = 0;
			foreach (string text3 in myHashtable.Keys())
			{
				array5[num++] = text3;
			}
			SheetData row = sheet.Nt().uD(0, true);
			for (int k = 0; k < array5.Length; k++)
			{
				row.uD(k, true).uI(ExcelSheetOps.CleanColumnName(array5[k]), false);
			}
			for (int l = 0; l < feed.Length; l++)
			{
				row = sheet.Nt().uD(l + 1, true);
				for (int m = 0; m < array5.Length; m++)
				{
					string attr = myHashtable.Get(array5[m]);
					row.uD(m, true).uI(feed[l].GetAttr(attr), false);
				}
			}
		}
		/// <summary>
		/// Removes ':' and '@' from header names, so "excel:Name" becomes "excelName".
		/// </summary>
		private static string CleanColumnName(string name)
		{
			name = Utility.ReplaceIfNotEmpty(name, ":", "");
			name = Utility.ReplaceIfNotEmpty(name, "@", "");
			return name;
		}
		/// <summary>
		/// Returns every value of a repeated input attribute in index order, or an empty array when
		/// the attribute is absent.
		/// </summary>
		private static string[] GetIndexedInputs(RSBContext context, string name)
		{
			RSBItem inputItem = context.GetInputItem();
			int attrCount = inputItem.GetAttrCount(name);
			string[] array = new string[attrCount];
			for (int i = 0; i < attrCount; i++)
			{
				array[i] = inputItem.GetAttr(name, i);
			}
			return array;
		}
		private static string[] ResolveCellNames(SheetReader reader, string[] cells, int rowIndex)
		{
			// An empty input is returned as is, so UpdateCells can report the missing cell#
			// attribute.
			if (cells.Length <= 0)
			{
				return cells;
			}
			string[] array = new string[cells.Length];
			string[] columnNames = reader.GetColumnNames();
			for (int i = 0; i < cells.Length; i++)
			{
				array[i] = ExcelSheetOps.ResolveCellName(cells[i], reader.GetRange(), reader.GetHeaderMode(), rowIndex, columnNames);
			}
			return array;
		}
		/// <summary>
		/// Converts a user cell or column name into a cell reference for the target row. Bottom,
		/// Right and any other mode are rejected.
		/// </summary>
		private static string ResolveCellName(string cell, CellRange range, HeaderMode headerMode, int rowIndex, string[] columnNames)
		{
			if (cell == null || cell.Length == 0)
			{
				throw new InvalidDatePartException("The cell name cannot be null.");
			}
			int num = -1;
			string text;
			switch (headerMode)
			{
			case HeaderMode.None:
				// None mode: if StringUtil.NW accepts the name, it is used unchanged. Otherwise
				// the name is upper-cased and the 1-based row is appended, so "b" with rowIndex 4
				// becomes "B5".
				if (StringUtil.NW(cell))
				{
					text = cell;
				}
				else
				{
					text = string.Concat(cell.ToUpper(), rowIndex + 1);
				}
				break;
			case HeaderMode.Top:
				// Top mode: the header position num is found among the column names. The range's
				// first row plus num goes through ub, and the 1-based row number is appended.
				num = ExcelSheetOps.FindColumnIndex(columnNames, cell, true, true);
				if (num < 0)
				{
					throw new InvalidDatePartException("The cell [" + cell + "] could not be found.");
				}
				text = StringUtil.ub(range.GetFirstRow() + num) + (rowIndex + 1);
				break;
			case HeaderMode.NoneVertical:
				// NoneVertical needs no header lookup. The result joins ub(rowIndex) with uS
				// applied to the cell and 1.
				text = StringUtil.ub(rowIndex) + StringHelper.uS(cell, 1);
				break;
			case HeaderMode.Left:
				// Left mode: the header position num is found, and ub(rowIndex) is joined with the
				// range's first column + num + 1.
				num = ExcelSheetOps.FindColumnIndex(columnNames, cell, true, true);
				if (num < 0)
				{
					throw new InvalidDatePartException("The cell [" + cell + "] could not be found.");
				}
				text = StringUtil.ub(rowIndex) + (range.GetFirstCol() + num + 1);
				break;
			default:
				throw new InvalidDatePartException("The headerlocation is not supported.");
			}
			return text;
		}
		/// <summary>
		/// Tries the raw header names first and then their ToSafeIdentifier forms, so an input may
		/// use either spelling. When trySafeNames is false, the second array holds only nulls,
		/// which IndexOf skips, so the second pass returns -1.
		/// </summary>
		private static int FindColumnIndex(string[] names, string name, bool ignoreCase, bool trySafeNames)
		{
			string[] array = new string[names.Length];
			if (trySafeNames)
			{
				for (int i = 0; i < names.Length; i++)
				{
					array[i] = Utility.ToSafeIdentifier(names[i]);
				}
			}
			int num = ExcelSheetOps.IndexOf(names, name, ignoreCase);
			if (num < 0)
			{
				num = ExcelSheetOps.IndexOf(array, name, ignoreCase);
			}
			return num;
		}
		/// <summary>
		/// Returns the first matching index, comparing lower-cased text when ignoreCase is set. A
		/// null entry never matches, and a null or empty list or a null name gives -1.
		/// </summary>
		private static int IndexOf(string[] names, string name, bool ignoreCase)
		{
			if (names == null || names.Length <= 0 || name == null)
			{
				return -1;
			}
			int result = -1;
			if (ignoreCase)
			{
				name = name.ToLower();
			}
			for (int i = 0; i < names.Length; i++)
			{
				if (names[i] != null)
				{
					string text = names[i];
					if (ignoreCase)
					{
						text = text.ToLower();
					}
					if (text.Equals(name))
					{
						result = i;
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Builds and configures a SheetReader for the file and sheet in the inputs. It returns
		/// null when the worksheet's dck range or the clipped range has no rows or columns.
		/// </summary>
		private static SheetReader LoadSheetReader(RSBContext context, ContextMode mode)
		{
			bool ignoreCalcError = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionNames.IgnoreCalcErrorParam));
			bool recalculate = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionNames.RecalculateParam));
			bool autoDiscover = MelmeTro.DortaRo.GetAsBool(context.GetInput(OptionNames.AutoDiscoverColumnTypeParam));
			string emptyValueReadMode = context.GetInput(OptionNames.EmptyValueReadModeParam);
			string nullValueReadMode = context.GetInput(OptionNames.NullValueReadModeParam);
			string logFile = context.GetInput(OptionNames.LogFileParam);
			string file = context.GetInput(OptionNames.FileParam);
			string sheetName = context.GetInput(OptionNames.SheetParam);
			string headerLocation = context.GetInput(OptionNames.HeaderLocationParam);
			string limit = context.GetInput(OptionNames.LimitParam);
			string pageSize = context.GetInput(OptionNames.PageSizeParam);
			// A missing header location means None. ParseHeaderLocation maps any unknown value to
			// NoneVertical.
			HeaderMode headerMode = HeaderMode.None;
			if (headerLocation != null)
			{
				headerMode = ExcelSheetOps.ParseHeaderLocation(headerLocation);
			}
			int rowLimit = -1;
			// A non-numeric limit makes int.Parse throw a FormatException here, outside the
			// wrapping try blocks, and before the file is checked.
			if (limit != null && limit.Length > 0)
			{
				rowLimit = int.Parse(limit);
			}
			if (!Utility.IsValidFile(file))
			{
				throw new InvalidDatePartException("The file doesn't exist.");
			}
			ExcelWorkbook workbook = new ExcelWorkbook();
			Worksheet sheet = null;
			ColumnSpec2 spec = null;
			SheetReader reader = new SheetReader();
			CellRange range = null;
			string[] headerNames = ExcelSheetOps.GetHeaderNames(context);
			if (logFile != null && logFile.Length > 0)
			{
				workbook.SetOptions(new DefaultLogger(context, logFile));
			}
			string formulaExtension = context.GetInput(OptionNames.FormulaExtensionParam);
			if (formulaExtension != null && formulaExtension.Length > 0)
			{
				// A formula extension that fails to load is ignored when ignoreCalcError is set;
				// otherwise it is wrapped and thrown.
				try
				{
					workbook.LoadFunctions(formulaExtension);
				}
				catch (Exception ex)
				{
					if (!ignoreCalcError)
					{
						throw new InvalidDatePartException(ex);
					}
				}
			}
			if (!Utility.IsNullOrEmpty(pageSize))
			{
				reader.recalcInterval = MelmeTro.DortaRo.GetAsInt(pageSize);
			}
			try
			{
				workbook.ParseOptions("LoadSheet=false");
				workbook.OpenFile(file);
				spec = ExcelSheetOps.ResolveSheet(workbook, sheetName);
				sheetName = spec.Name;
				if (spec.Source != null && spec.Source.Length > 0)
				{
					range = new CellRange(sheet, spec.Source);
				}
				reader.SetSheetName(spec.Alias);
				reader.SetFormulaEnabled(recalculate);
				reader.SetCriteria(context.GetInput(OptionNames.CriteriaParam));
				reader.SetHeaderMode(headerMode);
				reader.SetRowLimit(rowLimit);
				reader.Attach(workbook.FindSheet(sheetName));
				reader.SetRange(range);
				reader.SetCustomHeaders(headerNames);
				// Reset is called only in Read mode. The sheet used below is looked up again after
				// ReloadSheet.
				if (mode == ContextMode.Read)
				{
					reader.Reset();
				}
				reader.nullReadOptions = emptyValueReadMode;
				reader.emptyReadOptions = nullValueReadMode;
				workbook.ReloadSheet(sheetName);
				sheet = workbook.FindSheet(sheetName);
			}
			catch (Exception ex2)
			{
				throw new InvalidDatePartException(ex2);
			}
			CellRange usedRange = sheet.dck;
			if (usedRange.GetColCount() <= 0 || usedRange.GetRowCount() <= 0)
			{
				return null;
			}
			int firstCol = -1;
			int firstRow = -1;
			int lastCol = -1;
			int lastRow = -1;
			// The requested range is clamped into the dck range on every side. For columns:
			// requested 2..50 over 0..5 gives 2..5. A request wholly outside is clamped onto the
			// nearest edge, so a first column of 10 over 0..5 becomes 5.
			if (range != null)
			{
				firstCol = System.Math.Min(System.Math.Max(range.GetFirstCol(), usedRange.GetFirstCol()), usedRange.GetLastCol());
				firstRow = System.Math.Min(System.Math.Max(range.GetFirstRow(), usedRange.GetFirstRow()), usedRange.GetLastRow());
				lastCol = System.Math.Max(System.Math.Min(range.GetLastCol(), usedRange.GetLastCol()), usedRange.GetFirstCol());
				lastRow = System.Math.Max(System.Math.Min(range.GetLastRow(), usedRange.GetLastRow()), usedRange.GetFirstRow());
			}
			else
			{
				firstCol = usedRange.GetFirstCol();
				firstRow = usedRange.GetFirstRow();
				lastCol = usedRange.GetLastCol();
				lastRow = usedRange.GetLastRow();
			}
			range = new CellRange(sheet, firstCol, firstRow, lastCol, lastRow);
			if (range.GetColCount() > 0 && range.GetRowCount() > 0)
			{
				try
				{
					// With recalculation on, recalc mode is enabled only outside Read mode. In
					// Read mode a dirty reader triggers NS and a save, and any failure of that
					// save is ignored.
					bool flag = mode == ContextMode.Read;
					if (recalculate)
					{
						workbook.SetRecalcMode(!flag);
					}
					if (flag && reader.dirty)
					{
						try
						{
							sheet.NS();
							workbook.SaveWorkbook();
						}
						catch (Exception)
						{
						}
					}
				}
				catch (Exception ex4)
				{
					if (!ignoreCalcError)
					{
						throw new InvalidDatePartException(ex4);
					}
				}
				reader.SetRange(range);
				// hasHeaderRow is set from the auto-discover column type option.
				reader.hasHeaderRow = autoDiscover;
				return reader;
			}
			return null;
		}
		/// <summary>
		/// Copies the reader's result table into a new SQLite table named after the worksheet's NY
		/// value. A parameterized insert is prepared once, and each non-null row is bound and
		/// executed.
		/// </summary>
		private static void LoadIntoDatabase(SheetReader reader, MelmeTro.oputils.sqlite.SqliteDatabase database)
		{
			ResultTable table = reader.BuildResultTable();
			Worksheet sheet = reader.GetContext();
			CellKind[] array = table.GetColumnKinds();
			ObjectList columns = new ObjectList();
			columns.AddItems(table.GetHeaders());
			try
			{
				ExcelSheetOps.CreateTable(table, database);
				string text = DbHelper.uD(sheet.NY(), columns);
				database.PrepareStatement(text);
				for (int i = 0; i < table.RowCount(); i++)
				{
					object[] array2 = table.GetRow(i);
					if (array2 != null)
					{
						for (int j = 0; j < array2.Length; j++)
						{
							object obj = array2[j];
							if (obj == null)
							{
								database.AddParameter(obj);
							}
							else
							{
								// Column 0 is always bound unchanged, matching the ID INTEGER
								// column from CreateTable. Other columns bind by kind: booleans as
								// 1 or 0, DateTime as DateFormat text, everything else as is.
								// Nulls are bound as null.
								if (j == 0)
								{
									database.AddParameter(obj);
								}
								else
								{
									switch (array[j])
									{
									case CellKind.Number:
										database.AddParameter(obj);
										break;
									case CellKind.Boolean:
										database.AddParameter(((bool)obj) ? 1 : 0);
										break;
									case CellKind.DateTime:
										database.AddParameter(ExcelSheetOps.DateFormat.uk((DateTime)obj));
										break;
									default:
										database.AddParameter(obj);
										break;
									}
								}
							}
						}
						database.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{
				throw new InvalidDatePartException(ex);
			}
		}
		/// <summary>
		/// Column 0 is always declared as "ID INTEGER", whatever its header. The others are
		/// bracketed headers typed by kind. For example, headers [Id, Name, Price] with kinds Text
		/// and Number after the first give "CREATE TABLE [&lt;NY&gt;] (ID INTEGER,[Name]
		/// TEXT,[Price] NUMERIC);".
		/// </summary>
		private static void CreateTable(ResultTable table, MelmeTro.oputils.sqlite.SqliteDatabase database)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			Worksheet sheet = table.sheetReader.GetContext();
			string[] array = table.GetHeaders();
			CellKind[] array2 = table.GetColumnKinds();
			stringBuilder.Append("CREATE TABLE [" + sheet.NY() + "] (");
			stringBuilder.Append("ID INTEGER");
			for (int i = 1; i < array.Length; i++)
			{
				stringBuilder.Append(",");
				stringBuilder.Append("[" + array[i] + "] ");
				CellKind kind = array2[i];
				switch (kind)
				{
				case CellKind.Number:
				case CellKind.Boolean:
					stringBuilder.Append("NUMERIC");
					break;
				case CellKind.DateTime:
					stringBuilder.Append("DATETIME");
					break;
				default:
					stringBuilder.Append("TEXT");
					break;
				}
			}
			stringBuilder.Append(");");
			DbHelper.uI(database, stringBuilder.ToString());
		}
		/// <summary>
		/// Header names are comma-separated. An empty or missing input gives an empty array.
		/// </summary>
		private static string[] GetHeaderNames(RSBContext context)
		{
			string input = context.GetInput(OptionNames.HeaderNamesParam);
			string[] result = new string[0];
			if (!Utility.IsNullOrEmpty(input))
			{
				result = Utility.SplitTrimmed(input, ",");
			}
			return result;
		}
		/// <summary>
		/// Matching ignores case. Any unrecognized value, like "nonevertical", gives NoneVertical.
		/// </summary>
		private static HeaderMode ParseHeaderLocation(string location)
		{
			string text = location.ToLower();
			HeaderMode result;
			if (text.CompareTo("top") == 0)
			{
				result = HeaderMode.Top;
			}
			else
			{
				if (text.CompareTo("bottom") == 0)
				{
					result = HeaderMode.Bottom;
				}
				else
				{
					if (text.CompareTo("none") == 0)
					{
						result = HeaderMode.None;
					}
					else
					{
						if (text.CompareTo("left") == 0)
						{
							result = HeaderMode.Left;
						}
						else
						{
							if (text.CompareTo("right") == 0)
							{
								result = HeaderMode.Right;
							}
							else
							{
								if (text.CompareTo("nonevertical") == 0)
								{
									result = HeaderMode.NoneVertical;
								}
								else
								{
									result = HeaderMode.NoneVertical;
								}
							}
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Resolves sheet input into a sheet name, an optional range source and, for defined names,
		/// an alias. It throws when the resolved sheet name matches no sheet, ignoring case.
		/// </summary>
		private static ColumnSpec2 ResolveSheet(ExcelWorkbook workbook, string sheetName)
		{
			int num = -1;
			ColumnSpec2 spec = new ColumnSpec2();
			spec.Name = sheetName;
			// When the input contains '#', Name and Source are set with L and uS at that position,
			// and no defined name lookup happens.
			if ((num = sheetName.IndexOf('#')) > -1)
			{
				spec.Name = StringHelper.L(sheetName, 0, num);
				spec.Source = StringHelper.uS(sheetName, num + 1);
			}
			else
			{
				DefinedName[] array = workbook.GetDefinedNames();
				for (int i = 0; i < array.Length; i++)
				{
					DefinedName definedName = array[i];
					string name = definedName.Name;
					// A defined name whose name matches the input, ignoring case, sets Alias and
					// IsComplete. If its value has a '!', the sheet part becomes Name, dropping
					// one pair of single quotes around it. The rest with '$' removed becomes
					// Source, so "'My Sheet'!$A$1:$C$9" gives Source "A1:C9". A source that
					// StringUtil.Na rejects raises an error.
					if (name.ToLower().Equals(sheetName.ToLower()))
					{
						string value = definedName.Value;
						spec.Alias = name;
						spec.IsComplete = true;
						if ((num = value.IndexOf('!')) > -1)
						{
							string sheetPart = StringHelper.L(value, 0, num);
							if (sheetPart.StartsWith("'") && sheetPart.EndsWith("'"))
							{
								sheetPart = StringHelper.L(sheetPart, 1, sheetPart.Length - 1);
							}
							spec.Name = sheetPart;
							spec.Source = value.Substring(num + 1).Replace("$", "");
							if (!StringUtil.Na(spec.Source))
							{
								throw new InvalidDatePartException("Bad cell range encountered. Range: [" + value + "].");
							}
						}
						break;
					}
				}
			}
			bool flag = false;
			for (int j = 0; j < workbook.GetSheetCount(); j++)
			{
				// Exceptions from reading an individual sheet are ignored, and the search moves on
				// to the next sheet.
				try
				{
					Worksheet sheet = workbook.GetSheet(j);
					if (!Utility.IsNullOrEmpty(spec.Name) && sheet.NY().ToLower().Equals(spec.Name.ToLower()))
					{
						flag = true;
						break;
					}
				}
				catch (Exception)
				{
				}
			}
			if (!flag)
			{
				string text = "The sheet " + spec.Name + " does not exist.";
				// The extra hint is added only when a range came from '#' syntax rather than from
				// a defined name.
				if (!Utility.IsNullOrEmpty(spec.Source) && !spec.IsComplete)
				{
					text += "You can only specify a range within an existing Sheet.";
				}
				throw new InvalidDatePartException(text);
			}
			return spec;
		}
	}
}
