using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

#region Utility classes

namespace App.Metadata
{

	internal sealed class OptionNames
	{
		public static String FileParam = "file";

		public static String SheetParam = "sheet";

		public static String QueryParam = "query";

		public static String CriteriaParam = "criteria";

		public static String LimitParam = "limit";

		public static String IgnoreCalcErrorParam = "ignorecalcerror";

		public static String RecalculateParam = "recalculate";

		public static String AllowFormulaParam = "allowformula";

		public static String FormulaExtensionParam = "formulaextension";

		public static String HeaderLocationParam = "headerlocation";

		public static String LogFileParam = "logfile";

		public static String HeaderNamesParam = "headernames";

		public static String HeaderOnlyParam = "headeronly";

		public static String IncludeCustomNamesParam = "includecustomnames";

		public static String OverwriteParam = "overwrite";

		public static String AutoDiscoverColumnTypeParam = "autodiscovercolumntype";

		public static String EmptyValueReadModeParam = "emptyvaluereadmode";

		public static String NullValueReadModeParam = "nullvaluereadmode";

		public static String PageSizeParam = "pagesize";

		public static String ConnectionIdParam = "connectionid";

		public static String TempDbParam = "tempdb";
	}
}
#endregion

namespace MelmeTro.ExcelOps
{

	public class Create : RSBOperation
	{

		public String Info()
		{
			return "<rsb:info desc='Create a new Excel worksheet and, optionally, " + "populate it using the specified RSS feed.'>" + App.Metadata.ConnectionStringBuilder.FileInputInfo + App.Metadata.ConnectionStringBuilder.SheetInputInfo + App.Metadata.ConnectionStringBuilder.ConnectionInputInfo + "<input " + "name=overwrite   desc='Indicates whether to overwrite the file " + "if it already exists.' value='true,false' def='false'/>" + "<input name=sheet       desc='The name of the Excel worksheet " + "to create inside the workbook.' default='sheet1' required='true'/>" + "<input name=feed        desc='URL to the RSS feed to be inserted " + "into the new Excel worksheet. If not specified an empty spreadsheet is " + "created.'/>" + "<input name=map:*       desc='Column mappings if you wish the " + "column headers in the worksheet to be different from those coming from " + "the feed.'/>" + "<input name=columnnames desc='Comma-separated list of column names " + "if are creating an empty spreadsheet, that is, not specifying &apos;feed&apos;. Column " + "names cannot contain whitespace.'/>" + "<output name=file       desc='The name of Excel workbook updated.' />" + "<output name=sheet      desc='The name of the Excel worksheet " + "to created inside the workbook. May be different from the &apos;sheet&apos; specified " + "if the name conflicts with one already existing.' />" + "</rsb:info>";
		}

		public void Exec(RSBContext rsbContext)
		{
			// Open XML workbooks and other workbooks are handled by separate classes.
			if (App.Metadata.ConnectionStringBuilder.UsesOpenXml(rsbContext))
			{
				App.Metadata.ExcelSheetOps.CreateSheet(rsbContext);
			}
			else
			{
				App.Metadata.ExcelWorksheet.CreateSheet(rsbContext);
			}
		}
	}




	public class DbCrud
	{

		private RSBContext context;
		private string[] columnNames;
		private string[] mapNames;
		private string paramToken;
		private string action;

		private IDbCommand command = null;
		public int MAX_COL_LENGTH = 250;

		public DbCrud(RSBContext ctx, IDbConnection connection, string[] colNames, string[] mapNames, string paramToken, string action)
		{
			this.context = ctx;
			this.columnNames = colNames;
			this.mapNames = mapNames;
			this.paramToken = paramToken;
			this.action = action;

			// The connection is opened only when it is closed; an already open connection is used
			// as it is.
			if (connection.State == System.Data.ConnectionState.Closed)
				connection.Open();
			command = connection.CreateCommand();
		}

		private IDictionary<string, string> GetColumnMap()
		{
			IDictionary<string, string> dictionary = new Dictionary<string, string>();
			bool flag = false;
			if (columnNames != null)
			{
				for (int i = 0; i < columnNames.Length; i++)
				{
					flag = false;
					for (int j = 0; j < mapNames.Length; j++)
					{
						// The feed column is matched against the map input case-insensitively.
						if (columnNames[i].ToLower() == context.GetInput(mapNames[j]).ToLower())
						{
							flag = true;
							// Map inputs carry a four-character prefix that is cut off here, so
							// "map:Title" gives the key "Title". The key is the mapped name and
							// the value is the feed column.
							string key = mapNames[j].Substring(4);
							string value = columnNames[i];
							// Dictionary.Add throws if two mappings give the same key.
							dictionary.Add(key, value);
						}
					}
					// With no mappings, every column keeps its own name; in APPEND mode, unmapped
					// columns are kept by their own name too.
					if (mapNames.Length == 0 || (!flag && action == "APPEND"))
					{
						dictionary.Add(columnNames[i], columnNames[i]);
					}
				}
			}
			return dictionary;
		}

		public void Create(string tableName)
		{
			string cmd = "CREATE TABLE {0} ({1})";

			string cols = BuildColumnDefinitions();

			var command = String.Format(cmd, tableName, cols);

			Execute(command);
		}


		public void InsertWithHeaders(string tableName, RSBItem item)
		{
			string cmd = "INSERT INTO [{0}] ({1}) VALUES ({2})";

			string cols;
			string vals;
			BuildInsertColumns(out cols, out vals, item);

			cmd = string.Format(cmd, tableName.Replace("]", "]]"), cols, vals);

			Execute(cmd);
		}

		public void InsertWithoutHeaders(string tableName, RSBItem item)
		{
			string cmd = "INSERT INTO {0} VALUES ({1})";

			string vals;
			BuildInsertValues(out vals, item, getColCount(tableName));

			cmd = string.Format(cmd, tableName, vals);

			Execute(cmd);
		}

		public void UpdateWithoutHeaders(string tableName, RSBItem item)
		{
			string cmd = "UPDATE {0} SET {1}";

			string vals;
			BuildUpdateValues(out vals, item);

			cmd = string.Format(cmd, tableName, vals);

			Execute(cmd);
		}

		private void Execute(String commandText)
		{
			command.CommandText = commandText;
			command.ExecuteNonQuery();
			// Parameters are cleared after each statement so those of one row are not sent with
			// the next.
			command.Parameters.Clear();
		}

		private int getColCount(String tableName)
		{
			command.CommandText = String.Format("SELECT * from {0}", tableName);
			// SELECT * is run only to read the field count; the reader is disposed before the
			// command is used again.
			using (IDataReader reader = command.ExecuteReader())
			{
				return reader.FieldCount;
			}
		}

		private void AddParam(String name, String value)
		{
			IDbDataParameter param = command.CreateParameter();
			param.ParameterName = paramToken + name;
			int i;
			double d;
			DateTime dt;

			if (!string.IsNullOrEmpty(value))
			{
				// Parsing tries int, then double, then DateTime, using the current culture; "42"
				// becomes an int, "4.2" a double, and anything else stays text.
				if (int.TryParse(value, out i))
				{
					param.Value = i;
					param.DbType = DbType.Object;
				}
				else if (double.TryParse(value, out d))
				{
					param.Value = d;
					param.DbType = DbType.Object;
				}
				else if (DateTime.TryParse(value, out dt))
				{
					param.Value = dt;
					param.DbType = DbType.Object;
				}
				else
				{
					param.Value = value;
					param.DbType = DbType.Object;
				}
			}
			else
			{
				// Null or empty values are sent as DBNull.
				param.Value = DBNull.Value;
			}

			command.Parameters.Add(param);
		}

		private void AddTextParam(String name, String value)
		{
			IDbDataParameter param = command.CreateParameter();
			param.ParameterName = paramToken + name;
			// Null text is sent as "", never as DBNull.
			param.Value = value ?? "";
			command.Parameters.Add(param);
		}

		private string BuildColumnDefinitions()
		{
			StringBuilder b = new StringBuilder();
			IDictionary<string, string> dictionary = GetColumnMap();
			int i = 0;

			foreach (KeyValuePair<string, string> c in dictionary)
			{
				b.Append(App.Metadata.ConnectionStringBuilder.QuoteColumnName(c.Key));
				// Every created column has type MEMO, whatever the data.
				b.Append(" MEMO");
				// The separator is added only between entries, not after the last one.
				if (i < (dictionary.Count - 1))
				{
					b.Append(" , ");
				}
				i++;
			}

			return b.ToString();
		}

		private void BuildInsertColumns(out string columns, out string values, RSBItem item)
		{
			columns = "";
			values = "";
			String[] attrs = item.ListAttrs();
			int index = 0;
			foreach (String name in attrs)
			{
				if (columns.Length > 0)
				{
					columns += ",";
					values += ",";
				}

				// A "]" inside a name is doubled so it cannot end the bracketed identifier.
				columns += "[" + name.Replace("]", "]]") + "]";
				// The placeholders carry no names, so parameters bind by position; AddTextParam
				// must run in the same order as the columns.
				values += paramToken;
				index++;
				AddTextParam("col" + index, item.GetAttr(name));
			}
		}

		private void BuildInsertValues(out string values, RSBItem item, int columnCount)
		{
			StringBuilder c = new StringBuilder();
			int f = item.GetAttrCount("value");
			// The loop runs to the larger of the item's value count and the table's column count;
			// positions with no value are padded with "", which AddParam turns into DBNull.
			for (int i = 0; i < f || columnCount - i > 0; i++)
			{
				if (i != 0)
				{
					c.Append(",");
				}

				String name = "value" + (i + 1);
				c.Append(paramToken);
				String v = i < f ? item.GetAttr("value", i) : "";
				if (v.Length > MAX_COL_LENGTH)
				{
					// Values longer than 250 characters are cut to their first 240 and end with "
					// ... ", giving 245 characters.
					v = v.Substring(0, MAX_COL_LENGTH - 10) + " ... ";
				}
				AddParam(name, v);
			}
			values = c.ToString();
		}

		private void BuildUpdateValues(out string values, RSBItem item)
		{
			StringBuilder c = new StringBuilder();
			for (int i = 0; i < item.GetAttrCount("value"); i++)
			{
				if (i != 0)
				{
					c.Append(",");
				}

				String name = "value" + (i + 1);
				// Columns are addressed by position as F1, F2 and so on, in the order of the
				// item's values.
				c.Append("F" + (i + 1) + "=" + paramToken);
				String v = item.GetAttr("value", i);
				if (v.Length > MAX_COL_LENGTH)
				{
					v = v.Substring(0, MAX_COL_LENGTH - 10) + " ... ";
				}
				AddParam(name, v);
			}
			values = c.ToString();
		}
	}


	/// <summary>
	/// Operation to delete a row from an excel file.
	/// </summary>
	public class DeleteRow : RSBOperation
	{

		public String Info()
		{
			return "<rsb:info desc='Delete the row by ID in an Excel worksheet.'>" + App.Metadata.ConnectionStringBuilder.FileInputInfo + App.Metadata.ConnectionStringBuilder.SheetInputInfo + App.Metadata.ConnectionStringBuilder.ConnectionInputInfo + App.Metadata.ConnectionStringBuilder.RowInputInfo + "<input name=ID" + "     desc='The start row index to de deleted from the document. " + "Starts from 1.' required='true'/>" + "<input name=count" + "  desc='The count of rows to be deleted from the document.' required='true'/>" + "<input name=recalculate" + "     desc='If true, the cell formulas that depend on the changed " + "cells will be recalculated. If not, they will be calculated on the first " + "opening in Excel.' default='true'/>" + "<input name=Ignorecalcerror" + " desc='If IgnoreCalcError is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' />" + "<input name=preevaluateformulas" + " desc='If true the formulas will be parsed from the beginning.' default='false' />" + "<input name=logfile" + " desc='The logfile used to log errors occurred during the calculation.' default='' />" + "<output name=file" + "   desc='The name of Excel workbook updated.'/>" + "<output name=sheet" + "  desc='The name of the Excel worksheet updated.'/>" + "</rsb:info>";
		}

		public void Exec(RSBContext rsbContext)
		{
			if (App.Metadata.ConnectionStringBuilder.UsesOpenXml(rsbContext))
			{
				App.Metadata.ExcelSheetOps.DeleteRows(rsbContext);
			}
			else
			{
				// Deleting rows is supported only for Open XML workbooks; any other workbook
				// throws.
				throw (new App.Metadata.InvalidDatePartException(App.Metadata.ConnectionStringBuilder.UnsupportedOperationMessage));
			}
		}

	}
}

namespace App.Metadata
{

	internal sealed class SheetReader : ICalcListener
	{
		private Worksheet sheet;
		private CellRange range;
		private HeaderMode headerMode;
		private MelmeTro.ExcelOps.calc.CellKind[] columnKinds;
		private bool formulaEnabled;
		private string criteria;
		private string sheetName;
		private int rowLimit = -1;
		internal bool dirty = false;
		internal bool hasHeaderRow = true;
		private string[] customHeaders = new string[0];
		private string[] columnNames = null;
		public int recalcInterval = 100;
		internal string nullReadOptions;
		internal string emptyReadOptions;
		private int firstRow;
		private int rowCounter;

		public void MarkDirty(int row, int column)
		{
			dirty = true;
		}

		public void AdvanceRow(int row)
		{
			// Rows before firstRow are not counted toward the limit.
			if (row < firstRow)
			{
				return;
			}
			rowCounter++;
			// A limit of -1 means no limit; reading stops once the counter passes the limit.
			if (rowCounter > rowLimit && rowLimit > -1)
			{
				this.sheet.StopReading();
			}
			// With the default interval of 100, a recalculation is requested at rows 100, 200 and
			// so on.
			if (recalcInterval > 0 && rowCounter % recalcInterval == 0)
			{
				this.sheet.recalcPending = true;
			}
		}

		public void Reset()
		{
			firstRow = -1;
			rowCounter = 0;
			if (range != null)
			{
				firstRow = range.GetFirstCol();
				// A limit taken from the range is applied only when no limit was set.
				if (rowLimit == -1)
				{
					rowLimit = range.GetColCount();
				}
			}
			// Rows are streamed only when headers are in cells or inline, formulas are off or
			// ignored, and no criteria are given.
			this.sheet.streamRows = (headerMode == HeaderMode.CELLS || headerMode == HeaderMode.INLINE) && (!formulaEnabled || this.sheet.GetWorkbook().GetOptions().ignoreFormulas) && (criteria == null || criteria.Length == 0);
		}

		public void Attach(Worksheet sheet)
		{
			this.sheet = sheet;
			this.sheet.SetCalcListener(this);
		}

		public Worksheet GetContext()
		{
			return this.sheet;
		}

		private void DetectColumnKinds()
		{
			System.Int32 i;
			System.Int32 j;
			System.Int32 k;
			System.Int32 l;
			System.Int32 m;
			SheetData row;
			System.Int32 col;
			Cell2 cell;
			// Kinds are found once and cached; later calls reuse them.
			if (columnKinds != null)
			{
				return;
			}
			i = System.Math.Max(range.GetFirstCol(), this.sheet.GetFirstRowIndex());
			j = System.Math.Max(range.GetFirstRow(), this.sheet.GetFirstColumnIndex());
			k = System.Math.Min(range.GetLastCol(), this.sheet.GetLastRowIndex());
			l = System.Math.Min(range.GetLastRow(), this.sheet.GetLastColumnIndex());

			if (headerMode == HeaderMode.CELLS || headerMode == HeaderMode.INLINE)
			{
				columnKinds = new MelmeTro.ExcelOps.calc.CellKind[1 + l - j];

				if (hasHeaderRow)
				{
					m = i;
					if (headerMode == HeaderMode.CELLS)
					{
						// In CELLS mode the first row holds the headers, so kinds come from the
						// row below it.
						m++;
					}
					row = this.sheet.GetRows().GetRow(m, false);
					if (row != null)
					{
						for (col = j; col <= l; col++)
						{
							cell = row.GetCell(col, false);
							columnKinds[col - j] = GetCellKind(cell);
						}
					}
				}
			}
			else
			{
				columnKinds = new MelmeTro.ExcelOps.calc.CellKind[1 + k - i];

				if (hasHeaderRow)
				{
					int r;
					m = j;
					if (headerMode == HeaderMode.ROWNAMES)
					{
						m++;
					}
					for (r = i; r <= k; r++)
					{
						row = this.sheet.GetRows().GetRow(r, false);
						cell = null;
						if (row != null)
						{
							cell = row.GetCell(m, false);
						}
						columnKinds[r - i] = GetCellKind(cell);
					}
				}
			}
		}

		private MelmeTro.ExcelOps.calc.CellKind GetCellKind(Cell2 cell)
		{
			// Missing or empty cells are typed as Str.
			if (cell == null || cell.GetValue() == null || cell.GetValue().Equals(""))
			{
				return MelmeTro.ExcelOps.calc.CellKind.Str;
			}

			bool date1904 = this.sheet.GetWorkbook().GetOptions().UseDate1904();

			// For General cells the first parser that succeeds decides, so text accepted by both
			// the number and the date parser is typed Number.
			if (cell.GetKind() == MelmeTro.ExcelOps.calc.CellKind.General)
			{
				if (StringUtil.TryParseNumber(cell.GetValue(), new double[1], date1904, false, true, false, false, false))
				{
					return MelmeTro.ExcelOps.calc.CellKind.Number;
				}
				else if (StringUtil.TryParseDateTime(cell.GetValue(), new DateTime[1], date1904, false))
				{
					return MelmeTro.ExcelOps.calc.CellKind.DateTime;
				}
				else if (StringUtil.TryParseBoolean(cell.GetValue(), new bool[1], date1904, false, false, false, true))
				{
					return MelmeTro.ExcelOps.calc.CellKind.Boolean;
				}

				return MelmeTro.ExcelOps.calc.CellKind.Str;
			}

			return cell.GetKind();
		}

		public ResultTable BuildResultTable()
		{
			DetectColumnKinds();

			var i = System.Math.Max(range.GetFirstCol(), sheet.GetFirstRowIndex());
			int j = System.Math.Max(range.GetFirstRow(), sheet.GetFirstColumnIndex());
			int k = System.Math.Min(range.GetLastCol(), sheet.GetLastRowIndex());
			int l = System.Math.Min(range.GetLastRow(), sheet.GetLastColumnIndex());
			bool headers = false;

			// In read mode 1, CELLS skips the header row and ROWNAMES skips the name column.
			if (this.sheet.readMode == 1)
			{
				switch (headerMode)
				{
					case HeaderMode.CELLS:
						i++;
						break;
					case HeaderMode.ROWNAMES:
						j++;
						headers = true;
						break;
					case HeaderMode.COLUMNNAMES:
						headers = true;
						break;
				}
			}

			int R = k - i + 1;
			// Column 0 of every data row holds the 1-based sheet row number, so a row needs one
			// slot more than the cell span: cells 0..2 give C = 4. In the transposed layout, an
			// extra first row carries the column numbers instead, so R grows by one and C loses
			// that slot.
			int C = l - j + 2;
			if (headers)
			{
				R++;
				C--;
			}
			Object[][] v = new Object[R][];
			if (headers)
			{
				v[0] = new Object[C];
				for (int n = j; n <= l; n++)
				{
					v[0][n - j] = 1 + n;
				}
			}

			// Sheet rows that do not exist leave their entry in v as null. ResultTable.GetRow
			// returns null for them, or skips them when rows are columns.
			for (int p = i; p <= k; p++)
			{
				SheetData row = this.sheet.GetRows().GetRow(p, false);
				if (row == null)
				{
					continue;
				}
				if (headers)
				{
					v[p - i + 1] = new Object[C];
				}
				else
				{
					v[p - i] = new Object[C];
				}
				for (int n = j; n <= l; n++)
				{
					Cell2 cell = row.GetCell(n, false);
					if (cell == null)
					{
						continue;
					}
					if (headers)
					{
						v[p - i + 1][n - j] = cell.GetValue();
					}
					else
					{
						v[p - i][0] = row.rowIndex + 1;
						v[p - i][n - j + 1] = cell.GetValue();
					}
				}
			}
			ResultTable table = new ResultTable(this, v);
			table.SetHeaders(GetColumnNames());
			table.SetColumnKinds(columnKinds);
			table.rowsAreColumns = headers;
			return table;
		}

		public void WriteColumnSchema(MelmeTro.RSBContext context)
		{
			DetectColumnKinds();

			var cols = GetColumnNames();

			String n = "ColumnName";
			String n2 = "DataType";

			// The Id column is written first, in step with the Id column that heads the result
			// headers.
			context.SetOutput(n, "Id");
			context.SetOutput(n2, "int");
			context.PushItem();

			for (int n3 = 0; n3 < cols.Length; n3++)
			{
				context.SetOutput(n, cols[n3]);
				switch (columnKinds[n3])
				{
					case MelmeTro.ExcelOps.calc.CellKind.Boolean:
						context.SetOutput(n2, "bool");
						break;
					case MelmeTro.ExcelOps.calc.CellKind.Number:
						context.SetOutput(n2, "double");
						break;
					case MelmeTro.ExcelOps.calc.CellKind.DateTime:
						context.SetOutput(n2, "datetime");
						break;
					default:
						context.SetOutput(n2, "string");
						break;
				}

				context.PushItem();
			}
		}

		public String[] GetColumnNames()
		{
			if (columnNames != null)
			{
				return columnNames;
			}

			int i = Math.Max(range.GetFirstCol(), sheet.GetFirstRowIndex());
			int j = Math.Max(range.GetFirstRow(), sheet.GetFirstColumnIndex());
			int k = Math.Min(range.GetLastCol(), sheet.GetLastRowIndex());
			int l = Math.Min(range.GetLastRow(), sheet.GetLastColumnIndex());
			switch (headerMode)
			{
				case HeaderMode.CELLS:
				case HeaderMode.INLINE:
					if (headerMode == HeaderMode.CELLS)
					{
						SheetData row = this.sheet.GetRows().GetRow(i, false);
						if (row != null)
						{
							columnNames = new string[l - j + 1];
							for (int i2 = j; i2 <= l; i2++)
							{
								int n = i2 - j;
								// Custom headers replace names by position, starting at the first
								// column; columns past their count fall back to cell text or the
								// column letter.
								if (n < customHeaders.Length)
								{
									columnNames[n] = customHeaders[n];
									continue;
								}
								Cell2 cell = row.GetCell(i2, false);
								if (cell != null && !Utility.IsNullOrEmpty(cell.GetText()))
								{
									columnNames[n] = cell.GetText();
								}
								else
								{
									columnNames[n] = StringUtil.GetColumnLetter(i2);
								}
							}
						}
					}
					if (columnNames == null)
					{
						columnNames = new string[l - j + 1];
						for (int i3 = j; i3 <= l; i3++)
						{
							columnNames[i3 - j] = StringUtil.GetColumnLetter(i3);
						}
					}
					break;
				case HeaderMode.ROWNAMES:
				case HeaderMode.COLUMNNAMES:
					if (headerMode == HeaderMode.ROWNAMES)
					{
						columnNames = new string[k - i + 1];
						for (int n = i; n <= k; n++)
						{
							int n2 = n - i;
							if (n2 < customHeaders.Length)
							{
								columnNames[n2] = customHeaders[n2];
								continue;
							}
							SheetData row = this.sheet.GetRows().GetRow(n, false);
							String name = null;
							if (row != null)
							{
								Cell2 cell = row.GetCell(j, false);
								if (cell != null)
								{
									String text = cell.GetText();
									if (text != null && text.Length > 0)
									{
										name = text;
									}
								}
							}
							if (name == null)
							{
								// Rows with no name text are named from their 1-based index, so
								// index 0 gives "R1".
								name = "R" + (n + 1);
							}
							columnNames[n2] = name;
						}
					}
					if (columnNames == null)
					{
						columnNames = new string[k - i + 1];
						for (int i4 = i; i4 <= k; i4++)
						{
							columnNames[i4 - i] = "R" + (i4 + 1);
						}
					}
					break;
			}
			return MakeHeadersUnique(columnNames);
		}

		/// <summary>
		/// "Id" is put in front before uniquifying, so no header can take the name of the Id
		/// column. The result is copied back into names in place, so the cached columnNames holds
		/// the unique names.
		/// </summary>
		private static String[] MakeHeadersUnique(String[] names)
		{
			String[] array = new string[names.Length + 1];
			array[0] = "Id";
			TimeUtil2.CopyArray(names, 0, array, 1, names.Length);
			array = HeaderNameUniquifier.MakeUnique(array);
			TimeUtil2.CopyArray(array, 1, names, 0, names.Length);
			var result = names;
			return result;
		}

		public void SetRange(CellRange range)
		{
			this.range = range;
		}

		public CellRange GetRange()
		{
			CellRange cellRange = range;
			return cellRange;
		}

		public void SetHeaderMode(HeaderMode mode)
		{
			headerMode = mode;
		}

		public HeaderMode GetHeaderMode()
		{
			HeaderMode mode = headerMode;
			return mode;
		}

		public int GetRowLimit()
		{
			int limit = rowLimit;
			return limit;
		}

		public void SetRowLimit(int limit)
		{
			rowLimit = limit;
		}

		public void SetFormulaEnabled(bool enabled)
		{
			formulaEnabled = enabled;
		}

		public void SetCriteria(String criteria)
		{
			this.criteria = criteria;
		}

		public void SetCustomHeaders(String[] headers)
		{
			customHeaders = headers;
		}

		public String GetSheetName()
		{
			String name = this.sheetName;
			return name;
		}

		public void SetSheetName(String name)
		{
			sheetName = name;
		}

		public bool HasSheetName()
		{
			bool hasName = sheetName != null && sheetName.Length > 0;
			return hasName;
		}
	}

	internal sealed class ResultTable
	{
		internal SheetReader sheetReader;
		private Object[][] rows;
		private MelmeTro.ExcelOps.calc.CellKind[] columnKinds;
		private String[] headers;
		internal bool rowsAreColumns = false;

		public ResultTable(SheetReader reader, Object[][] rows)
		{
			this.rows = rows;
			sheetReader = reader;
		}

		public int RowCount()
		{
			int r;
			if (rowsAreColumns)
			{
				// rows[0] is the header row that BuildResultTable always fills in the transposed
				// layout, so it is never null here.
				r = rows[0].Length;
			}
			else
			{
				r = rows.Length;
			}
			return r;
		}

		public void SetHeaders(String[] names)
		{
			headers = new string[names.Length + 1];
			// "ID" sits at slot 0 to match the Number kind that SetColumnKinds puts at slot 0.
			headers[0] = "ID";
			TimeUtil2.CopyArray(names, 0, headers, 1, names.Length);
		}

		public String[] GetHeaders()
		{

			var columnNames = this.headers;
			return columnNames;
		}

		public void SetColumnKinds(MelmeTro.ExcelOps.calc.CellKind[] kinds)
		{
			columnKinds = new MelmeTro.ExcelOps.calc.CellKind[1 + kinds.Length];
			columnKinds[0] = MelmeTro.ExcelOps.calc.CellKind.Number;
			TimeUtil2.CopyArray(kinds, 0, columnKinds, 1, kinds.Length);
		}

		public MelmeTro.ExcelOps.calc.CellKind[] GetColumnKinds()
		{
			var kinds = columnKinds;
			return kinds;
		}

		public Object[] GetRow(int index)
		{
			Object[] row = null;
			if (rowsAreColumns)
			{
				// In the transposed layout, a result row is built by taking one index across all
				// stored rows; rows that were missing leave null entries.
				row = new object[this.rows.Length];
				Boolean allNull = true;
				for (int i = 0; i < this.rows.Length; i++)
				{
					if (this.rows[i] == null)
					{
						continue;
					}
					row[i] = this.rows[i][index];
					allNull = false;
				}
				if (allNull)
				{
					row = null;
				}
			}
			else
			{
				row = this.rows[index];
			}
			if (row == null)
			{
				Object[] objects = row;
				return objects;
			}

			// Index 0 is the Id column and is never converted.
			for (int i = 1; i < row.Length; i++)
			{
				row[i] = ConvertValue(i, row[i]);
			}

			Object[] objects2 = row;
			return objects2;
		}

		private Object ConvertValue(int index, Object value)
		{
			MelmeTro.ExcelOps.calc.CellKind cellKind = columnKinds[index];

			var c = sheetReader.GetContext();
			bool z = c.GetWorkbook().GetOptions().UseDate1904();
			bool isOk = false;

			if (value != null)
			{
				switch (cellKind)
				{
					case MelmeTro.ExcelOps.calc.CellKind.Boolean:
						{
							bool[] boolean = new bool[1];
							isOk = StringUtil.TryParseBoolean(value, boolean, z, false, true, false, true);
							if (isOk)
							{
								// Booleans are returned as 1 or 0, not as bool.
								value = (boolean[0] ? 1 : 0);
							}
							else
							{
								columnKinds[index] = MelmeTro.ExcelOps.calc.CellKind.Str;
							}
						}
						break;
					case MelmeTro.ExcelOps.calc.CellKind.DateTime:
						if (value is System.DateTime)
						{
							isOk = true;
						}
						else
						{
							double[] number = new double[1];
							System.DateTime[] datetime = new System.DateTime[1];
							if (StringUtil.IsNumeric(value.ToString()))
							{
								StringUtil.TryParseNumber(value.ToString(), number, z, false, true, false, false, false);
								isOk = StringUtil.TryParseDateTime(number[0], datetime, z, false);
							}
							else
							{
								isOk = StringUtil.TryParseDateTime(value.ToString(), datetime, z, false);
							}
							if (isOk)
							{
								value = datetime[0];
							}
							else
							{
								columnKinds[index] = MelmeTro.ExcelOps.calc.CellKind.Str;
							}
						}
						break;
					case MelmeTro.ExcelOps.calc.CellKind.Number:
						if (StringUtil.IsNumber(value))
						{
							isOk = true;
						}
						else
						{
							double[] number = new double[1];
							isOk = StringUtil.TryParseNumber(value, number, z, false, true, false, false, false);
							if (isOk)
							{
								value = number[0];
							}
							else
							{
								columnKinds[index] = MelmeTro.ExcelOps.calc.CellKind.Str;
							}
						}
						break;
				}
			}

			// A failed parse above sets the column kind to Str for good, so every later row of
			// that column is also read as trimmed text.
			switch (columnKinds[index])
			{
				case MelmeTro.ExcelOps.calc.CellKind.Str:
				case MelmeTro.ExcelOps.calc.CellKind.SharedString:
				case MelmeTro.ExcelOps.calc.CellKind.InlineString:
				case MelmeTro.ExcelOps.calc.CellKind.Unkown:
				case MelmeTro.ExcelOps.calc.CellKind.Error:
					if (value == null)
					{
						// A null cell becomes "" only when emptyReadOptions is "ReadAsEmpty";
						// otherwise it stays null.
						String text = sheetReader.emptyReadOptions;
						if (StringHelper.EqualsIgnoreCase(text, "ReadAsEmpty"))
						{
							value = "";
						}
					}
					else
					{
						String text = sheetReader.nullReadOptions;
						value = value.ToString().Trim();
						// Text that is empty after trimming becomes null only when nullReadOptions
						// is "ReadAsNull".
						if (value.Equals("") && StringHelper.EqualsIgnoreCase(text, "ReadAsNull"))
						{
							value = null;
						}
					}
					break;
			}
			return value;
		}
	}
}
