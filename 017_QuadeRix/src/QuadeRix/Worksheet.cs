/*
 * Holds one worksheet of an Excel package in memory and converts it to and from the sheet XML.
 * Cell values, fonts, borders and data type codes live in four parallel CellGrid stores, row and
 * column settings in RowColumnFormats, merged areas in a ParseTools list and the frozen-pane cell
 * in selection. Every editing method keeps these stores aligned by index, and most call
 * EnsureStyleIndex because SheetXml.BuildSheetData writes only cells present in the type grid.
 * SheetXml fills the sheet through its OnBegin and OnEnd callbacks while a sheet part is parsed,
 * and writes it back in WriteDocument. WriteRelationships sets the relationship ids that
 * WriteDocument and BuildPageSetup later emit, so it must run first when saving.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	/// <summary>
	/// A worksheet of an Excel workbook.
	/// </summary>
	internal sealed class Worksheet
	{
		private const string SheetRelsPathFormat = "xl/worksheets/_rels/sheet{0}.xml.rels";
		private const string CommentsPathFormat = "xl/comments{0}.xml";
		private const string VmlDrawingPathFormat = "xl/drawings/vmlDrawing{0}.vml";
		private const string PrinterSettingsPathFormat = "xl/printerSettings/printerSettings{0}.bin";
		private const string DrawingPathFormat = "xl/drawings/drawing{0}.xml";
		private const string DrawingRelsPathFormat = "xl/drawings/_rels/drawing{0}.xml.rels";
		private const string ChartsFolder = "xl/charts/";
		private const string DrawingRelsFolder = "xl/drawings/_rels/";

		private WorkbookDocument workbook;
		private string sheetName = "";
		private string codeName;
		/// <summary>
		/// Position of the sheet in the workbook; the formula engine addresses cells by this
		/// number, so every SetCellObject, SetCellValue and GetCellContent call passes it.
		/// </summary>
		private int sheetIndex;
		private bool enabled = true;
		/// <summary>
		/// Cell values, stored as strings. The other grids and formats are resized, inserted into
		/// and removed from together with this one, so the same row and column indexes address the
		/// same cell in all of them.
		/// </summary>
		private CellGrid cellValues;
		/// <summary>
		/// Per-cell fonts; the family-name text of a FontStyle2 here also serves as the cell's
		/// number format code in FormatValue, SetCellValue and SetNumericValue.
		/// </summary>
		private CellGrid fontGrid;
		private CellGrid borderGrid;
		/// <summary>
		/// Per-cell data type codes: 1 is handled by SetNumericValue, and 2 is stored as a 0/1 flag
		/// and shown as FALSE/TRUE. BuildSheetData walks this grid, so a cell absent here is not
		/// written even if it has a value or a font.
		/// </summary>
		private CellGrid styleIndexes;
		/// <summary>
		/// Row and column heights, widths, fonts, borders and type codes, used as fallbacks when a
		/// cell has no entry of its own; the row setting is always consulted before the column
		/// setting.
		/// </summary>
		private RowColumnFormats formats;
		private SheetXml sheetXml;
		/// <summary>
		/// Merged areas of the sheet; FillRange, MergeRange and CopyRange consult it so that a
		/// merged area holds its value only in its top-left cell.
		/// </summary>
		private ParseTools mergedRanges;
		/// <summary>
		/// Top-left cell of the frozen pane; CellRange.Empty means no pane, which is also what
		/// SetSelection stores for cell (0,0).
		/// </summary>
		private CellRange selection = CellRange.Empty;
		/// <summary>
		/// Used whenever a column width is -1. A defaultColWidth attribute read from sheetFormatPr
		/// replaces it, and WriteSheetFormat writes it back.
		/// </summary>
		private double defaultColumnWidth = ExcelFormatting.DefaultColumnWidth;
		/// <summary>
		/// Used whenever a row height is -1. A defaultRowHeight attribute read from sheetFormatPr
		/// replaces it, and WriteSheetFormat writes it back.
		/// </summary>
		private double defaultRowHeight = ExcelFormatting.DefaultRowHeight;
		private SheetEngine engine;
		/// <summary>
		/// Read by GetCellValueText(CellRange), which turns a missing value into an empty string
		/// only while this is true.
		/// </summary>
		private bool emptyForNull = true;
		/// <summary>
		/// Set only by AddDrawing and read through IsModified.
		/// </summary>
		private bool modified;
		private SheetRelationships relationships;
		private CommentsPart comments;
		private VmlDrawingBuilder vmlDrawing;
		private DrawingPart drawings;
		/// <summary>
		/// Filled by WriteRelationships with the rId given to the comments' VML drawing and read by
		/// WriteDocument when it writes legacyDrawing.
		/// </summary>
		private string commentsRelId;
		/// <summary>
		/// Filled by WriteRelationships with the rId of the drawing part and read by WriteDocument
		/// when it writes the drawing element.
		/// </summary>
		private string drawingRelId;
		/// <summary>
		/// Raw bytes of the printer settings part, read in WriteRelatedParts and written back
		/// unchanged by WriteRelationships. A non-empty buffer is what makes a printerSettings
		/// relationship appear.
		/// </summary>
		private ByteBuffer5 printerSettings;

		/// <summary>
		/// Creates empty stores for every aspect of the sheet. SheetXml's constructor reads the
		/// workbook's shared strings, styles and GetCheckPending, so the workbook must supply them
		/// by now. The engine is the workbook's engine cast with as, so it is null when the
		/// workbook returns another type.
		/// </summary>
		public Worksheet(WorkbookDocument workbook, string name, int index)
		{
			this.workbook = workbook;
			this.sheetName = name;
			this.sheetIndex = index;
			this.cellValues = new CellGrid();
			this.fontGrid = new CellGrid();
			this.borderGrid = new CellGrid();
			this.styleIndexes = new CellGrid();
			this.formats = new RowColumnFormats();
			this.sheetXml = new SheetXml(this);
			this.mergedRanges = new ParseTools(this);
			this.engine = workbook.GetEngine() as SheetEngine;
			this.relationships = new SheetRelationships();
			this.comments = new CommentsPart(this);
			this.vmlDrawing = new VmlDrawingBuilder(this);
			this.drawings = new DrawingPart(this);
			this.printerSettings = new ByteBuffer5();
		}

		public WorkbookDocument GetWorkbook()
		{
			return this.workbook;
		}

		/// <summary>
		/// Number of rows in this sheet.
		/// </summary>
		public int RowCount()
		{
			// The row count is the capacity of the value grid, which SetRowCount keeps equal to
			// the capacity of the other grids.
			return this.cellValues.GetCapacity();
		}

		/// <summary>
		/// Number of columns in this sheet.
		/// </summary>
		public int ColumnCount()
		{
			// The column count is the block size of the value grid, which SetColumnCount keeps
			// equal across all grids.
			return this.cellValues.GetBlockSize();
		}

		/// <summary>
		/// The name of this sheet.
		/// </summary>
		public string GetSheetName()
		{
			return this.sheetName;
		}

		public string GetCodeName()
		{
			return this.codeName;
		}

		public bool IsEnabled()
		{
			return this.enabled;
		}

		// The members above and below under the names the workbook's callers use.
		public string r() { return this.GetSheetName(); }
		public bool n() { return this.IsEnabled(); }
		public void uc(bool value) { this.SetEnabled(value); }
		public int o() { return this.RowCount(); }
		public int y() { return this.ColumnCount(); }
		public void sm(int row, int column) { this.SetSelection(row, column); }
		public void Vx() { this.ClearSelection(); }
		public int VV() { return this.GetSelectionRow(); }
		public int VW() { return this.GetSelectionColumn(); }
		public int G(int start, int count) { return this.GetUniformRowHeight(start, count); }
		public int m(int start, int count) { return this.GetUniformColumnWidth(start, count); }

		/// <summary>
		/// Determines whether an empty cell is read as an empty string instead of null.
		/// </summary>
		public bool IsKeepingNulls()
		{
			return this.emptyForNull;
		}

		public int GetSheetIndex()
		{
			return this.sheetIndex;
		}

		/// <summary>
		/// The amount of merged areas on this sheet.
		/// </summary>
		public int MergedRangeCount()
		{
			return this.mergedRanges.RangeCount();
		}

		/// <summary>
		/// Gets the merged area at the given index.
		/// </summary>
		public CellRange GetMergedRange(int index)
		{
			// Valid indexes run from 0 to MergedRangeCount() - 1; any other value raises
			// ConnectionException 516.
			if (index < 0 || index >= this.mergedRanges.RangeCount())
				throw new ConnectionException(516, "Invalid MergedRange index.");
			return this.mergedRanges.RangeAt(index) as CellRange;
		}

		/// <summary>
		/// Gets the data type of a cell, falling back to the row and then the column.
		/// </summary>
		public int GetStyleIndex(int row, int column)
		{
			// Falls back from the cell's own code to the row's code and then the column's code,
			// and returns 0 when none is set. For example, a cell with no code in a row styled 2
			// returns 2 even if its column is styled 1.
			object style = this.styleIndexes.GetValue(row, column);
			if (style == null)
				style = this.formats.GetRowStyle(row);
			if (style == null)
				style = this.formats.GetColumnStyle(column);
			return style == null ? 0 : (int)style;
		}

		/// <summary>
		/// Data type of this range's top left cell.
		/// </summary>
		public int GetStyleIndex(CellRange range)
		{
			return this.GetStyleIndex(range.firstRow, range.firstColumn);
		}

		public bool IsModified()
		{
			return this.modified;
		}

		public string GetCommentsRelId()
		{
			return this.commentsRelId;
		}

		public string GetDrawingRelId()
		{
			return this.drawingRelId;
		}

		public string GetSheetPropertiesXml()
		{
			// Joins the rebuilt pageSetup element with the sheetPr element read from the file;
			// either part is empty text when it was not present.
			return PathAndCryptoSupport.JoinPaths<string, string>(this.sheetXml.BuildPageSetup(), this.sheetXml.GetElementText("sheetPr"), 953, 926);
		}

		/// <summary>
		/// Determines whether the top left cell of the range has its own font or border.
		/// </summary>
		public bool HasCellFormat(CellRange range)
		{
			// Only the cell's own entries count; fonts or borders inherited from its row or column
			// do not make this true.
			return this.fontGrid.GetValue(range.firstRow, range.firstColumn) != null || this.borderGrid.GetValue(range.firstRow, range.firstColumn) != null;
		}

		/// <summary>
		/// Determines whether the first row of the range has special formatting.
		/// </summary>
		public bool HasRowFormat(CellRange range)
		{
			// A height of -1 means no height was set, so any other height, a row font or a row
			// border counts as row formatting.
			return this.formats.GetRowHeight(range.firstRow) != -1d || this.formats.GetRowCellFormat(range.firstRow) != null || this.formats.GetRowBorder(range.firstRow) != null;
		}

		/// <summary>
		/// Determines whether the first column of the range has special formatting.
		/// </summary>
		public bool HasColumnFormat(CellRange range)
		{
			// A width of -1 means no width was set, so any other width, a column font or a column
			// border counts as column formatting.
			return this.formats.GetColumnWidth(range.firstColumn) != -1d || this.formats.GetColumnCellFormat(range.firstColumn) != null || this.formats.GetColumnBorder(range.firstColumn) != null;
		}

		/// <summary>
		/// Gathers the formatting of a range.
		/// </summary>
		public StyleSettings GetRange(CellRange range)
		{
			// The font is the effective font of the top-left cell, which falls back to row, column
			// and workbook settings. The border is the one common to the whole range from
			// GetRangeBorder. The font is cloned so that editing the returned settings does not
			// change the stored font.
			FontStyle2 font = this.GetEffectiveFont(range.firstRow, range.firstColumn);
			CellStyle border = this.GetRangeBorder(range);
			return new StyleSettings(new ConnectionConfig(font.Clone(), border), this, range);
		}

		public string GetCellText(CellRange range)
		{
			return this.FormatValue(range.firstRow, range.firstColumn);
		}

		/// <summary>
		/// Returns the text of a cell formatted by its data type.
		/// </summary>
		public string FormatValue(int row, int column)
		{
			// The type decides the output. Type 1 looks up the category of the cell's format code,
			// which defaults to "0", and formats through ExcelFormatting.FormatNumber unless the
			// category is Unknown. Type 2 maps a stored "0" to FALSE and anything else to TRUE.
			// Other types return the raw text.
			int type = this.GetStyleIndex(row, column);
			string value = this.GetCellValueText(row, column);
			if (type == 1)
			{
				string format = "0";
				// Only the cell's own font is consulted here, not the row or column font, so a
				// format code set on a whole row or column does not reach this path.
				FontStyle2 font = (FontStyle2)this.fontGrid.GetValue(row, column);
				if (font != null)
					format = font.GetFamilyName();
				string category = StyleSheetSerializer.GetFormatCategory(format);
				if (!TextHelper2.Matches<string, string>(category, "Unknown", 182, 129))
					value = ExcelFormatting.FormatNumber(category, format, value, this.engine.SuppressEvents);
			}
			if (type == 2)
			{
				if (TextHelper2.Matches<string, string>(value, "0", 225, 214))
					return "FALSE";
				return "TRUE";
			}
			return value;
		}

		/// <summary>
		/// Returns the number format category of the top left cell of a range.
		/// </summary>
		public string GetNumberFormat(CellRange range)
		{
			// Returns General when the cell has no font of its own or its format code is "0";
			// otherwise it returns the category StyleSheetSerializer reports for the code.
			string result = "General";
			FontStyle2 font = (FontStyle2)this.fontGrid.GetValue(range.firstRow, range.firstColumn);
			if (font != null)
			{
				string format = font.GetFamilyName();
				if (TextHelper2.Matches<string, string>(format, "0", 80, 103))
					return result;
				result = StyleSheetSerializer.GetFormatCategory(format);
			}
			return result;
		}

		/// <summary>
		/// Returns the value of a cell, or an empty string.
		/// </summary>
		public string GetCellValueText(int row, int column)
		{
			object value = this.cellValues.GetValue(row, column);
			// Values are kept as strings, so the cast holds for anything SetCellValue and
			// SetNumericValue stored. A missing cell gives an empty string regardless of
			// IsKeepingNulls.
			return value == null ? "" : (string)value;
		}

		public object GetCellValue(int row, int column)
		{
			return this.cellValues.GetValue(row, column);
		}

		public string GetCellValueText(CellRange range)
		{
			string value = (string)this.cellValues.GetValue(range.firstRow, range.firstColumn);
			// With the flag set, a missing value becomes an empty string; with it cleared, the
			// caller gets null.
			if (this.emptyForNull)
				return value == null ? "" : value;
			return value;
		}

		/// <summary>
		/// Determines whether every row of the range holds values.
		/// </summary>
		public bool IsRangeBlank(CellRange range)
		{
			// Checks rows firstRow through firstRow + RowCount() - 1 and returns false at the
			// first row the value grid has no entry for; a range whose rows all exist returns
			// true.
			int end = range.RowCount() + range.firstRow;
			for (int row = range.firstRow; row < end; row++)
			{
				if (!this.cellValues.HasRow(row))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the pixel height shared by the given rows, or -1 if they differ.
		/// </summary>
		public int GetUniformRowHeight(int start, int count)
		{
			// Converts points to pixels as height * dpi / 72 and truncates, so at 96 dpi a
			// 15-point row is 20 pixels. Because of the truncation, rows of 15 and 15.5 points (20
			// and 20.67 pixels) both give 20 and count as equal. Any row that differs from the
			// first returns -1 at once, and a count of 1 returns the single row's height.
			int dpi = this.workbook.GetDpi();
			int height = (int)(this.GetRowHeightOrDefault(start) * dpi / 72d);
			for (int i = start + 1; i < start + count; i++)
			{
				int next = (int)(this.GetRowHeightOrDefault(i) * dpi / 72d);
				if (next != height)
					return -1;
			}
			return height;
		}

		private double GetRowHeightOrDefault(int row)
		{
			double height = this.formats.GetRowHeight(row);
			// Adding 1 and comparing with 0 tests for the -1 that RowColumnFormats returns when
			// the row has no height; in that case the sheet default is used.
			if (height + 1d == 0d)
				height = this.defaultRowHeight;
			return height;
		}

		/// <summary>
		/// Returns the pixel width shared by the given columns, or -1 if they differ.
		/// </summary>
		public int GetUniformColumnWidth(int start, int count)
		{
			// Each width is multiplied by the workbook's F() value with no further scaling, unlike
			// row heights, and truncated; -1 is returned as soon as one column differs from the
			// first.
			int dpi = this.workbook.F();
			int width = (int)(this.GetColumnWidthOrDefault(start) * dpi);
			for (int i = start + 1; i < start + count; i++)
			{
				int next = (int)(this.GetColumnWidthOrDefault(i) * dpi);
				if (next != width)
					return -1;
			}
			return width;
		}

		private double GetColumnWidthOrDefault(int column)
		{
			double width = this.formats.GetColumnWidth(column);
			// A width of -1 marks a column without a width and is replaced by the sheet default.
			if (width + 1d == 0d)
				width = this.defaultColumnWidth;
			return width;
		}

		public string GetSerializedCells()
		{
			return this.cellValues.GetReference();
		}

		/// <summary>
		/// Returns the address of the used range, widened by formatted columns.
		/// </summary>
		public string GetUsedRangeAddress()
		{
			// Starts from the range parsed from the type grid's reference and widens its column
			// bounds to every column that has settings in formats, so formatted but empty columns
			// are included; rows are not widened.
			CellRange used = new CellRange(0, 0);
			CellRange.ParseInto(this.styleIndexes.GetReference(), used);
			int[] column = new int[1];
			RowColumnFormats.ColumnInfo[] info = new RowColumnFormats.ColumnInfo[1];
			// formats has a single scan cursor, so it is reset here before walking the column
			// entries.
			this.formats.SetScanPosition(0);
			while (this.formats.TryGetNext(column, info, 1))
			{
				if (column[0] < used.firstColumn)
					used.firstColumn = column[0];
				if (column[0] > used.lastColumn)
					used.lastColumn = column[0];
			}
			return used.ToAddress();
		}

		/// <summary>
		/// Returns the highest column holding a value in the given row.
		/// </summary>
		public int GetFirstColumnInRow(int row)
		{
			// Walks every cell the value grid's cursor yields in the row across columns 0 to 16383
			// and keeps the largest column index. An empty row gives 0, the same result as a row
			// whose only value sits in column 0.
			int[] rowIndex = new int[1];
			int[] columnIndex = new int[1];
			object[] value = new object[1];
			int max = 0;
			this.cellValues.LoadCursor(new CellRange(row, 0, row, 16383));
			while (this.cellValues.NextCell(rowIndex, columnIndex, value))
			{
				if (columnIndex[0] > max)
					max = columnIndex[0];
			}
			return max;
		}

		/// <summary>
		/// Returns the highest row holding a value in the given column.
		/// </summary>
		public int GetFirstRowInColumn(int column)
		{
			// Walks the column across rows 0 to 1048575 and keeps the largest row index. An empty
			// column gives 0, the same as a column whose only value is in row 0.
			int[] rowIndex = new int[1];
			int[] columnIndex = new int[1];
			object[] value = new object[1];
			int max = 0;
			this.cellValues.LoadCursor(new CellRange(0, column, 1048575, column));
			while (this.cellValues.NextCell(rowIndex, columnIndex, value))
			{
				if (rowIndex[0] > max)
					max = rowIndex[0];
			}
			return max;
		}

		/// <summary>
		/// Sets the name of the sheet.
		/// </summary>
		public void SetSheetName(string name)
		{
			this.sheetName = name;
		}

		public void SetCodeName(string name)
		{
			this.codeName = name;
		}

		public void SetEnabled(bool value)
		{
			this.enabled = value;
		}

		public void SetKeepNulls(bool value)
		{
			this.emptyForNull = value;
		}

		/// <summary>
		/// Sets the amount of rows in this sheet.
		/// </summary>
		public void SetRowCount(int count)
		{
			// Accepts 0 through 1048575 and otherwise throws ConnectionException 503.
			if (count < 0 || count > 1048575)
				throw new ConnectionException(503, Asn1BitString.JoinValues<object, object, object>("Invalid row count. Valid values are 1-", 1048575, ".", 753, 657));

			// All five stores change together: the grids take the new capacity and formats drops
			// row entries at and beyond count. This keeps every index valid in all of them.
			this.cellValues.SetCapacity(count);
			this.fontGrid.SetCapacity(count);
			this.formats.TruncateRows(count);
			this.styleIndexes.SetCapacity(count);
			this.borderGrid.SetCapacity(count);
		}

		/// <summary>
		/// Sets the amount of columns in this sheet.
		/// </summary>
		public void SetColumnCount(int count)
		{
			// Accepts 0 through 16383 and otherwise throws ConnectionException 504.
			if (count < 0 || count > 16383)
				throw new ConnectionException(504, Asn1BitString.JoinValues<object, object, object>("Invalid column count. Valid values are 1-", 16383, ".", 164, 196));

			// The grids and formats are cut to the same column count so no store keeps columns the
			// others have dropped.
			this.cellValues.SetBlockSize(count);
			this.fontGrid.SetBlockSize(count);
			this.formats.TruncateColumns(count);
			this.styleIndexes.SetBlockSize(count);
			this.borderGrid.SetBlockSize(count);
		}

		/// <summary>
		/// Writes a value into every cell of a range.
		/// </summary>
		public void FillRange(CellRange range, string value)
		{
			// A single cell is written directly. SetCellValue converts the text by the cell's
			// type, while the engine receives the raw text through SetCellObject.
			if (range.IsSingleCell())
			{
				this.SetCellValue(range.firstRow, range.firstColumn, value);
				this.engine.SetCellObject(this.sheetIndex, range.firstRow, range.firstColumn, value);
				return;
			}

			// For an ordinary range (status 0), each merged area the range contains receives the
			// value only in its top-left cell. Each cell of the parts not covered by merged areas
			// receives it individually, so the hidden cells of a merged area stay untouched.
			if (range.status == 0)
			{
				ElementList merged = (ElementList)this.mergedRanges.FindContainedRanges(range);
				for (int i = 0; i < merged.GetCount(); i++)
				{
					CellRange part = (CellRange)merged.GetItem(i);
					this.SetCellValue(part.firstRow, part.firstColumn, value);
					this.engine.SetCellObject(this.sheetIndex, part.firstRow, part.firstColumn, value);
				}
				ElementList parts = (ElementList)this.mergedRanges.UncoveredPartsOf(range);
				for (int i = 0; i < parts.GetCount(); i++)
				{
					CellRange part = (CellRange)parts.GetItem(i);
					for (int row = part.firstRow; row <= part.lastRow; row++)
					{
						for (int column = part.firstColumn; column <= part.lastColumn; column++)
						{
							this.SetCellValue(row, column, value);
							this.engine.SetCellObject(this.sheetIndex, row, column, value);
						}
					}
				}
			}
			else
			{
				// Whole-column or whole-row ranges (status 1 or 2, as the mergeCell parser assigns
				// them) are first split into lines by SplitRowsOf or SplitColumnsOf. Any other
				// status leaves the list empty, so only the merged areas are filled.
				ElementList lines = new ElementList();
				if (range.status == 1)
					lines = (ElementList)this.mergedRanges.SplitRowsOf(range);
				if (range.status == 2)
					lines = (ElementList)this.mergedRanges.SplitColumnsOf(range);

				ElementList merged = (ElementList)this.mergedRanges.FindContainedRanges(range);
				for (int i = 0; i < merged.GetCount(); i++)
				{
					CellRange part = (CellRange)merged.GetItem(i);
					this.SetCellValue(part.firstRow, part.firstColumn, value);
					this.engine.SetCellObject(this.sheetIndex, part.firstRow, part.firstColumn, value);
				}
				// Each line is reduced to its parts outside merged areas before those cells are
				// written one by one.
				for (int i = 0; i < lines.GetCount(); i++)
				{
					CellRange line = (CellRange)lines.GetItem(i);
					ElementList parts = (ElementList)this.mergedRanges.UncoveredPartsOf(line);
					for (int j = 0; j < parts.GetCount(); j++)
					{
						CellRange part = (CellRange)parts.GetItem(j);
						for (int row = part.firstRow; row <= part.lastRow; row++)
						{
							for (int column = part.firstColumn; column <= part.lastColumn; column++)
							{
								this.SetCellValue(row, column, value);
								this.engine.SetCellObject(this.sheetIndex, row, column, value);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the value of a cell according to its data type.
		/// </summary>
		public void SetCellValue(int row, int column, string value)
		{
			// The effective font's family-name text is the number format code. An empty code or
			// "0" leaves the type alone; any category other than General or Text marks the cell as
			// type 1 before the value is stored.
			string format = this.GetEffectiveFont(row, column).GetFamilyName();
			if (!(EncodeStream.GetStringLength<string>(format, 522, 573) <= 0 || TextHelper2.Matches<string, string>(format, "0", 694, 641)))
			{
				string category = StyleSheetSerializer.GetFormatCategory(format);
				if (!(TextHelper2.Matches<string, string>(category, "General", 274, 293) || TextHelper2.Matches<string, string>(category, "Text", 466, 485)))
					this.styleIndexes.SetValue(row, column, 1);
			}
			// The type is resolved from the cell, then the row, then the column, then 0. When the
			// cell had no code of its own, the resolved code is written into the cell so that
			// BuildSheetData will write the cell.
			bool inherited = false;
			object dataType = this.styleIndexes.GetValue(row, column);
			if (dataType == null)
			{
				inherited = true;
				dataType = this.formats.GetRowStyle(row);
			}
			if (dataType == null)
				dataType = this.formats.GetColumnStyle(column);
			if (dataType == null)
				dataType = 0;
			if (inherited)
				this.styleIndexes.SetValue(row, column, dataType);
			int type = (int)dataType;
			// Type 1 goes through SetNumericValue. Type 2 stores "0" for "0" or any casing of
			// "false" and "1" for everything else, so "False" becomes "0" and "yes" becomes "1".
			// Other types keep the text unchanged.
			if (type == 1)
			{
				this.SetNumericValue(value, row, column);
			}
			else if (type == 2)
			{
				if (TextHelper2.Matches<string, string>(value, "0", 282, 301) || EncodingHelper.EqualsIgnoreCaseText(value, "false"))
					this.cellValues.SetValue(row, column, "0");
				else
					this.cellValues.SetValue(row, column, "1");
			}
			else
				this.cellValues.SetValue(row, column, value);
		}

		/// <summary>
		/// Sets the data type for a range of cells.
		/// </summary>
		public void SetRangeStyleIndex(CellRange range, int type)
		{
			// Ordinary ranges go cell by cell through SetCellType, which also converts existing
			// values. Whole-column and whole-row ranges instead record the type in formats and
			// update only stored cells, without converting their values.
			if (range.status == 0)
			{
				for (int row = range.firstRow; row <= range.lastRow; row++)
				{
					for (int column = range.firstColumn; column <= range.lastColumn; column++)
						this.SetCellType(row, column, type);
				}
			}
			else if (range.status == 1)
			{
				ElementList lines = (ElementList)this.mergedRanges.SplitRowsOf(range);
				// Recording the column type lets cells created later inherit it through
				// EnsureStyleIndex and GetStyleIndex.
				this.formats.SetColumnStyle(range.firstColumn, range.ColumnCount(), type);
				for (int i = 0; i < lines.GetCount(); i++)
				{
					CellRange part = (CellRange)lines.GetItem(i);
					// FillGrid changes only the cells the type grid's cursor yields within the
					// line.
					this.FillGrid(part, this.styleIndexes, type);

					// A row that carries its own type code would win over the column code in every
					// fallback. So each cell where such a row crosses the line gets the new type
					// explicitly, and the scan stops at the first styled row beyond the line.
					int[] rowIndex = new int[1];
					object[] rowStyle = new object[1];
					this.formats.SetScanPosition(part.firstRow);
					while (this.formats.TryGetNext(rowIndex, rowStyle, 2))
					{
						if (rowIndex[0] > part.lastRow)
							break;
						for (int column = part.firstColumn; column <= part.lastColumn; column++)
							this.styleIndexes.SetValue(rowIndex[0], column, type);
					}
				}
			}
			else if (range.status == 2)
			{
				ElementList lines = (ElementList)this.mergedRanges.SplitColumnsOf(range);
				// For whole rows the row type is recorded, and no crossing loop is needed because
				// the row code is already consulted before the column code.
				this.formats.SetRowStyle(range.firstRow, range.RowCount(), type);
				for (int i = 0; i < lines.GetCount(); i++)
				{
					CellRange part = (CellRange)lines.GetItem(i);
					this.FillGrid(part, this.styleIndexes, type);
				}
			}
		}

		/// <summary>
		/// Sets the data type of a cell and converts its current value.
		/// </summary>
		public void SetCellType(int row, int column, int type)
		{
			// The code is stored first, and an existing value is then rewritten to match it. A
			// cell with no value keeps none, and types other than 1 and 2 leave the value
			// untouched.
			this.styleIndexes.SetValue(row, column, type);
			if (type == 1 || type == 2)
			{
				string value = (string)this.cellValues.GetValue(row, column);
				if (value != null)
				{
					if (type == 1)
						this.SetNumericValue(value, row, column);
					if (type == 2)
					{
						if (TextHelper2.Matches<string, string>(value, "0", 956, 907) || EncodingHelper.EqualsIgnoreCaseText(value, "false"))
							this.cellValues.SetValue(row, column, "0");
						else
							this.cellValues.SetValue(row, column, "1");
					}
				}
			}
		}

		/// <summary>
		/// Applies a font and border to a range.
		/// </summary>
		public void ApplyStyle(CellRange range, ConnectionConfig style)
		{
			// A font whose DirtyFlags are 0, or a border whose changed flag is 0, is treated as
			// not given and becomes null. That null then clears the aspect in the cells or line
			// settings written below.
			FontStyle2 font = style.GetTextSettings();
			CellStyle border = style.GetValues();

			if (font.DirtyFlags == 0)
				font = null;
			if (border.changed == 0)
				border = null;

			if (range.status == 0)
			{
				// A single cell takes the font and border directly. A larger ordinary range gets a
				// cloned font and goes through SetRangeBorder, so its outer and inner sides are
				// handled separately.
				if (range.IsSingleCell())
				{
					this.fontGrid.SetValue(range.firstRow, range.firstColumn, font);
					this.borderGrid.SetValue(range.firstRow, range.firstColumn, border);
					this.EnsureStyleIndex(range.firstRow, range.firstColumn);
				}
				else
				{
					this.fontGrid.SetRange(range.firstRow, range.firstColumn, range.RowCount(), range.ColumnCount(), font == null ? null : font.Clone());
					this.SetRangeBorder(range, border);
					for (int row = range.firstRow; row <= range.lastRow; row++)
					{
						for (int column = range.firstColumn; column <= range.lastColumn; column++)
							this.EnsureStyleIndex(row, column);
					}
				}
				return;
			}

			// Whole columns: the column settings are written first, then existing cells in each
			// line get the font. Cells where a row with its own font crosses the columns get the
			// font explicitly, because GetEffectiveFont reads the row's font before the column's
			// and would otherwise keep showing it.
			if (range.status == 1)
			{
				this.SetColumnRangeFormat(range, font, border);
				ElementList lines = (ElementList)this.mergedRanges.SplitRowsOf(range);
				for (int i = 0; i < lines.GetCount(); i++)
				{
					CellRange part = (CellRange)lines.GetItem(i);
					this.SetRangeFont(part, font);

					int[] rowIndex = new int[1];
					RowColumnFormats.RowInfo[] rowInfo = new RowColumnFormats.RowInfo[1];
					// formats has one scan cursor, so every scan sets its start first and nothing
					// in the loop body starts another scan.
					this.formats.SetScanPosition(part.firstRow);
					while (this.formats.TryGetNext(rowIndex, rowInfo, 0))
					{
						// Rows without a font are skipped before the bound check, so the scan ends
						// past the line only at a row that has a font, or at the end of the list.
						if (rowInfo[0].CellFormat == null)
							continue;
						if (rowIndex[0] > part.lastRow)
							break;
						for (int column = part.firstColumn; column <= part.lastColumn; column++)
						{
							this.fontGrid.SetValue(rowIndex[0], column, font == null ? null : font.Clone());
							this.EnsureStyleIndex(rowIndex[0], column);
						}
					}
					// Existing cell borders in the line first get the column borders laid over
					// them. Then each cell without a border of its own, where a row with a border
					// crosses, gets that row border overlaid with its column border so both show.
					this.ApplyLineBorders(part, false);
					this.formats.SetScanPosition(part.firstRow);
					while (this.formats.TryGetNext(rowIndex, rowInfo, 0))
					{
						if (rowInfo[0].Border == null)
							continue;
						if (rowIndex[0] > part.lastRow)
							break;
						for (int column = part.firstColumn; column <= part.lastColumn; column++)
						{
							if (this.borderGrid.GetValue(rowIndex[0], column) != null)
								continue;
							CellStyle columnBorder = this.formats.GetColumnBorder(column);
							this.borderGrid.SetValue(rowIndex[0], column, this.OverlayBorder(rowInfo[0].Border, columnBorder));
						}
					}
				}
				return;
			}

			if (range.status == 2)
			{
				// Whole rows mirror the column case: row settings first, then existing cells, then
				// explicit cells where a column with its own font or border crosses the rows.
				this.SetRowRangeFormat(range, font, border);
				ElementList lines = (ElementList)this.mergedRanges.SplitColumnsOf(range);
				for (int i = 0; i < lines.GetCount(); i++)
				{
					CellRange part = (CellRange)lines.GetItem(i);
					this.SetRangeFont(part, font);

					int[] columnIndex = new int[1];
					RowColumnFormats.ColumnInfo[] columnInfo = new RowColumnFormats.ColumnInfo[1];
					this.formats.SetScanPosition(part.firstColumn);
					while (this.formats.TryGetNext(columnIndex, columnInfo, 1))
					{
						if (columnInfo[0].CellFormat == null)
							continue;
						if (columnIndex[0] > part.lastColumn)
							break;
						for (int row = part.firstRow; row <= part.lastRow; row++)
						{
							this.fontGrid.SetValue(row, columnIndex[0], font == null ? null : font.Clone());
							this.EnsureStyleIndex(row, columnIndex[0]);
						}
					}
					this.ApplyLineBorders(part, true);
					this.formats.SetScanPosition(part.firstColumn);
					while (this.formats.TryGetNext(columnIndex, columnInfo, 1))
					{
						if (columnInfo[0].Border == null)
							continue;
						if (columnIndex[0] > part.lastColumn)
							break;
						for (int row = part.firstRow; row <= part.lastRow; row++)
						{
							if (this.borderGrid.GetValue(row, columnIndex[0]) != null)
								continue;
							CellStyle rowBorder = this.formats.GetRowBorder(row);
							this.borderGrid.SetValue(row, columnIndex[0], this.OverlayBorder(columnInfo[0].Border, rowBorder));
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the font and border of a cell.
		/// </summary>
		public void SetCellStyle(int row, int column, ConnectionConfig style)
		{
			// Unlike ApplyStyle, the parts are stored even when unset. EnsureStyleIndex then gives
			// the cell a type so that it is written out.
			this.fontGrid.SetValue(row, column, style.GetTextSettings());
			this.borderGrid.SetValue(row, column, style.GetValues());
			this.EnsureStyleIndex(row, column);
		}

		/// <summary>
		/// Sets the height of a number of rows.
		/// </summary>
		public void SetRowHeight(int row, int count, double height, bool custom, bool hidden)
		{
			// Giving column 0 of each row a type code makes BuildSheetData open a row element for
			// it, and that element is where the height is written; a row with no stored cell would
			// not be written at all.
			this.formats.SetRowHeight(row, count, height, custom, hidden);
			for (int i = 0; i < count; i++)
			{
				this.EnsureStyleIndex(row + i, 0);
			}
		}

		public void SetRowStyle(int row, ConnectionConfig style)
		{
			// Column 0 gets a type code for the same reason: row attributes are written only for
			// rows that have a cell in the type grid.
			this.formats.SetRowFormat(row, style);
			this.EnsureStyleIndex(row, 0);
		}

		/// <summary>
		/// Sets the width of a number of columns.
		/// </summary>
		public void SetColumnWidth(int column, int count, double width, bool custom, bool hidden)
		{
			// BuildColumns writes column settings straight from formats, so no cell needs to be
			// created here.
			this.formats.SetColumnWidth(column, count, width, custom, hidden);
		}

		public void SetColumnStyle(int column, ConnectionConfig style)
		{
			this.formats.SetColumnFormat(column, style);
		}

		/// <summary>
		/// Sets the comment shape of a cell.
		/// </summary>
		public void SetCellComment(int row, int column, VmlDrawingBuilder.VmlShape shape)
		{
			// Comments are keyed by the value ExcelFormatting.MakeKey builds from row and column;
			// HasComment, GetCommentText, SetComment and RemoveComment use the same key from a
			// range's top-left cell.
			this.comments.SetCommentFormat(ExcelFormatting.MakeKey(row, column), shape);
		}

		public ConnectionConfig GetCellStyle(int row, int column)
		{
			// Returns null when the cell has neither its own font nor its own border; inherited
			// row and column settings are not included.
			FontStyle2 font = (FontStyle2)this.fontGrid.GetValue(row, column);
			CellStyle border = (CellStyle)this.borderGrid.GetValue(row, column);
			if (font == null && border == null)
				return null;
			return new ConnectionConfig(font, border);
		}

		/// <summary>
		/// Inserts columns and shifts the cells to the right.
		/// </summary>
		public void InsertRows(int index, int count)
		{
			// Calls InsertColumns on every grid and on formats, so cells at column index and to
			// its right move count columns right. Comments are shifted through ShiftCommentRows
			// with the same arguments.
			this.cellValues.InsertColumns(index, count);
			this.fontGrid.InsertColumns(index, count);
			this.formats.InsertColumns(index, count);
			this.styleIndexes.InsertColumns(index, count);
			this.borderGrid.InsertColumns(index, count);
			this.comments.ShiftCommentRows(index, count);

			// When the workbook asks for formatted insertion and a column exists to the left, the
			// new columns take their formatting from column index - 1.
			if (index > 0 && this.workbook.GetInsertWithFormat())
			{
				int[] rowIndex = new int[1];
				int[] columnIndex = new int[1];
				object[] value = new object[1];

				// Each font in column index - 1 is cloned into all count new cells of its row, and
				// each of those cells gets a type code.
				this.fontGrid.LoadCursor(new CellRange(0, index - 1, 1048575, index - 1));
				while (this.fontGrid.NextCell(rowIndex, columnIndex, value))
				{
					FontStyle2 font = (FontStyle2)value[0];
					if (font != null)
					{
						for (int i = 0; i < count; i++)
						{
							this.fontGrid.SetValue(rowIndex[0], index + i, font.Clone());
							this.EnsureStyleIndex(rowIndex[0], index + i);
						}
					}
				}

				// A border is given to the new cells only where both the left neighbour and the
				// first shifted column (index + count) have one. Only the sides they share survive
				// IntersectBorders, so a border is carried across the insertion only if it runs on
				// both sides.
				this.borderGrid.LoadCursor(new CellRange(0, index - 1, 1048575, index - 1));
				while (this.borderGrid.NextCell(rowIndex, columnIndex, value))
				{
					CellStyle border = (CellStyle)value[0];
					CellStyle next = (CellStyle)this.borderGrid.GetValue(rowIndex[0], index + count);
					if (border != null && next != null)
					{
						CellStyle shared = this.IntersectBorders(next, border);
						for (int i = 0; i < count; i++)
						{
							this.borderGrid.SetValue(rowIndex[0], index + i, shared.Clone());
							this.EnsureStyleIndex(rowIndex[0], index + i);
						}
					}
				}

				// Column-level borders are combined the same way. The column font and the width,
				// custom and hidden flags come from the left neighbour alone.
				CellStyle before = this.formats.GetColumnBorder(index - 1);
				CellStyle after = this.formats.GetColumnBorder(index + count);
				if (before != null && after != null)
				{
					CellStyle columnBorder = this.IntersectBorders(before, after);
					for (int i = 0; i < count; i++)
					{
						this.formats.SetColumnBorder(index + i, columnBorder.Clone());
					}
				}
				FontStyle2 columnFont = this.formats.GetColumnCellFormat(index - 1);
				if (columnFont != null)
				{
					for (int i = 0; i < count; i++)
					{
						this.formats.SetColumnCellFormat(index + i, columnFont.Clone());
					}
				}
				RowColumnFormats.ColumnInfo info = this.formats.GetColumnInfo(index - 1);
				if (info != null)
					this.formats.SetColumnWidth(index, count, info.Width, info.CustomWidth, info.Hidden);
			}

			// Merged areas starting at or right of index move by count, and one that contains
			// index without starting there grows by count. For example, with 2 columns inserted at
			// index 2, B1:D1 (columns 1 to 3) becomes B1:F1 and E1:F1 becomes G1:H1.
			for (int i = 0; i < this.mergedRanges.RangeCount(); i++)
			{
				CellRange range = (CellRange)this.mergedRanges.RangeAt(i);
				if (index <= range.firstColumn)
				{
					range.firstColumn = range.firstColumn + count;
					range.lastColumn = range.lastColumn + count;
				}
				else if (index > range.firstColumn && index <= range.lastColumn)
				{
					range.lastColumn = range.lastColumn + count;
				}
			}
			// A frozen pane right of index moves with the cells but is clamped to the last column.
			if (!ConnectionFacade5.ValuesEqual<object, object>(CellRange.Empty, this.selection, 876, 821) && this.selection.firstColumn > index)
			{
				if (this.selection.firstColumn + count < this.ColumnCount())
					this.selection.firstColumn = this.selection.lastColumn = this.selection.firstColumn + count;
				else
					this.selection.firstColumn = this.selection.lastColumn = this.ColumnCount() - 1;
			}
		}

		/// <summary>
		/// Inserts rows and moves the cells down.
		/// </summary>
		public void InsertColumns(int index, int count)
		{
			// Mirrors InsertRows along the other axis. InsertRows is called on every grid and on
			// formats, so rows at index and below move down by count, and comments shift through
			// ShiftCommentColumns.
			this.cellValues.InsertRows(index, count);
			this.fontGrid.InsertRows(index, count);
			this.formats.InsertRows(index, count);
			this.styleIndexes.InsertRows(index, count);
			this.borderGrid.InsertRows(index, count);
			this.comments.ShiftCommentColumns(index, count);

			if (index > 0 && this.workbook.GetInsertWithFormat())
			{
				int[] rowIndex = new int[1];
				int[] columnIndex = new int[1];
				object[] value = new object[1];

				// Fonts are copied from row index - 1 into each new row. Borders are copied only
				// where row index - 1 and the first shifted row (index + count) agree, and the row
				// font and height settings come from the row above.
				this.fontGrid.LoadCursor(new CellRange(index - 1, 0, index - 1, 16383));
				while (this.fontGrid.NextCell(rowIndex, columnIndex, value))
				{
					FontStyle2 font = (FontStyle2)value[0];
					if (font != null)
					{
						for (int i = 0; i < count; i++)
						{
							this.fontGrid.SetValue(index + i, columnIndex[0], font.Clone());
							this.EnsureStyleIndex(index + i, columnIndex[0]);
						}
					}
				}

				this.borderGrid.LoadCursor(new CellRange(index - 1, 0, index - 1, 16383));
				while (this.borderGrid.NextCell(rowIndex, columnIndex, value))
				{
					CellStyle border = (CellStyle)value[0];
					CellStyle next = (CellStyle)this.borderGrid.GetValue(index + count, columnIndex[0]);
					if (border != null && next != null)
					{
						CellStyle shared = this.IntersectBorders(next, border);
						for (int i = 0; i < count; i++)
						{
							this.borderGrid.SetValue(index + i, columnIndex[0], shared);
							this.EnsureStyleIndex(index + i, columnIndex[0]);
						}
					}
				}

				CellStyle before = this.formats.GetRowBorder(index - 1);
				CellStyle after = this.formats.GetRowBorder(index + count);
				if (before != null && after != null)
				{
					CellStyle rowBorder = this.IntersectBorders(before, after);
					for (int i = 0; i < count; i++)
					{
						this.formats.SetRowBorder(index + i, rowBorder.Clone());
					}
				}
				FontStyle2 rowFont = this.formats.GetRowCellFormat(index - 1);
				if (rowFont != null)
				{
					for (int i = 0; i < count; i++)
					{
						this.formats.SetRowCellFormat(index + i, rowFont.Clone());
					}
				}
				RowColumnFormats.RowInfo info = this.formats.GetRowInfo(index - 1);
				if (info != null)
					this.formats.SetRowHeight(index, count, info.Height, info.CustomHeight, info.Hidden);
			}

			// Merged areas are shifted or stretched by rows with the same rules as the column
			// case.
			for (int i = 0; i < this.mergedRanges.RangeCount(); i++)
			{
				CellRange range = (CellRange)this.mergedRanges.RangeAt(i);
				if (index <= range.firstRow)
				{
					range.firstRow = range.firstRow + count;
					range.lastRow = range.lastRow + count;
				}
				else if (index > range.firstRow && index <= range.lastRow)
				{
					range.lastRow = range.lastRow + count;
				}
			}
			// A frozen pane below index moves down with the cells but is clamped to the last row.
			if (!ConnectionFacade5.ValuesEqual<object, object>(CellRange.Empty, this.selection, 950, 1007) && this.selection.firstRow > index)
			{
				if (this.selection.firstRow + count < this.RowCount())
					this.selection.firstRow = this.selection.lastRow = this.selection.firstRow + count;
				else
					this.selection.firstRow = this.selection.lastRow = this.RowCount() - 1;
			}
		}

		/// <summary>
		/// Removes columns and shifts the cells to the left.
		/// </summary>
		public void RemoveColumns(int index, int count)
		{
			// Removes count columns starting at index from every grid and from formats, and calls
			// RemoveCommentRows with the same arguments.
			this.cellValues.RemoveColumns(index, count);
			this.fontGrid.RemoveColumns(index, count);
			this.formats.RemoveColumns(index, count);
			this.styleIndexes.RemoveColumns(index, count);
			this.borderGrid.RemoveColumns(index, count);
			this.comments.RemoveCommentRows(index, count);

			// The removed block spans columns index to index + count - 1 over all rows and is
			// marked as whole columns (status 1) for ContainsRange.
			CellRange removed = new CellRange(0, index, this.RowCount(), index + count - 1, 1);
			for (int i = 0; i < this.mergedRanges.RangeCount(); i++)
			{
				CellRange range = (CellRange)this.mergedRanges.RangeAt(i);
				// A merged area inside the removed block is deleted, and i is stepped back so the
				// next area, which now sits at the same index, is not skipped.
				if (ParseTools.ContainsRange(removed, range))
				{
					this.mergedRanges.RemoveRange(range);
					i--;
				}
				else if (removed.lastColumn < range.firstColumn)
				{
					// Areas entirely right of the block shift left by count.
					range.firstColumn = range.firstColumn - count;
					range.lastColumn = range.lastColumn - count;
				}
				else if (removed.lastColumn >= range.firstColumn && removed.lastColumn <= range.lastColumn)
				{
					// When the block ends inside an area, the area loses count columns and starts
					// at index if it started later. For example, C1:F1 (columns 2 to 5) with two
					// columns removed at index 1 becomes B1:D1.
					range.lastColumn = range.lastColumn - count;
					range.firstColumn = index < range.firstColumn ? index : range.firstColumn;
				}
				else if (removed.firstColumn >= range.firstColumn && removed.firstColumn <= range.lastColumn)
				{
					range.lastColumn = removed.lastColumn > range.lastColumn ? removed.firstColumn : range.lastColumn - count;
				}
			}
			// A frozen pane right of index moves left by count. When that would reach 0 or less,
			// it is put at column 1, or at 0 if it was 0.
			if (!ConnectionFacade5.ValuesEqual<object, object>(CellRange.Empty, this.selection, 970, 915) && this.selection.firstColumn > index)
			{
				if (this.selection.firstColumn - count > 0)
					this.selection.firstColumn = this.selection.lastColumn = this.selection.firstColumn - count;
				else
					this.selection.firstColumn = this.selection.lastColumn = this.selection.firstColumn == 0 ? 0 : 1;
			}
		}

		/// <summary>
		/// Removes rows and moves the cells up.
		/// </summary>
		public void RemoveRows(int index, int count)
		{
			// Removes count rows starting at index from every grid and from formats, and calls
			// RemoveCommentColumns with the same arguments.
			this.cellValues.RemoveRows(index, count);
			this.fontGrid.RemoveRows(index, count);
			this.formats.RemoveRows(index, count);
			this.styleIndexes.RemoveRows(index, count);
			this.borderGrid.RemoveRows(index, count);
			this.comments.RemoveCommentColumns(index, count);

			// The removed block spans rows index to index + count - 1 across all columns and is
			// marked as whole rows (status 2); merged areas are then deleted, shifted or shortened
			// by the same rules as for columns.
			CellRange removed = new CellRange(index, 0, index + count - 1, this.ColumnCount(), 2);
			for (int i = 0; i < this.mergedRanges.RangeCount(); i++)
			{
				CellRange range = (CellRange)this.mergedRanges.RangeAt(i);
				if (ParseTools.ContainsRange(removed, range))
				{
					this.mergedRanges.RemoveRange(range);
					i--;
				}
				else if (removed.lastRow < range.firstRow)
				{
					range.firstRow = range.firstRow - count;
					range.lastRow = range.lastRow - count;
				}
				else if (removed.lastRow >= range.firstRow && removed.lastRow <= range.lastRow)
				{
					range.lastRow = range.lastRow - count;
					range.firstRow = index < range.firstRow ? index : range.firstRow;
				}
				else if (removed.firstRow >= range.firstRow && removed.firstRow <= range.lastRow)
				{
					range.lastRow = removed.lastRow > range.lastRow ? removed.firstRow : range.lastRow - count;
				}
			}
			// A frozen pane below index moves up by count, with the same fallback to 1 or 0.
			if (!ConnectionFacade5.ValuesEqual<object, object>(CellRange.Empty, this.selection, 455, 414) && this.selection.firstRow > index)
			{
				if (this.selection.firstRow - count > 0)
					this.selection.firstRow = this.selection.lastRow = this.selection.firstRow - count;
				else
					this.selection.firstRow = this.selection.lastRow = this.selection.firstRow == 0 ? 0 : 1;
			}
		}

		/// <summary>
		/// Widens each column of the range to fit its largest value.
		/// </summary>
		public void AutoFitColumns(CellRange range)
		{
			// Each column starts from its current width in the units GetUniformColumnWidth
			// returns. It measures the formatted text of each stored cell with that cell's
			// effective font at the workbook dpi and keeps the widest. The result, divided by F(),
			// is stored as a custom, visible width, so apart from rounding a column is only
			// widened.
			int[] rowIndex = new int[1];
			int[] columnIndex = new int[1];
			object[] value = new object[1];
			int dpi = this.workbook.GetDpi();

			for (int column = range.firstColumn; column <= range.lastColumn; column++)
			{
				int maxWidth = this.GetUniformColumnWidth(column, 1);
				this.cellValues.LoadCursor(new CellRange(0, column, 1048575, column));
				while (this.cellValues.NextCell(rowIndex, columnIndex, value))
				{
					string text = this.FormatValue(rowIndex[0], columnIndex[0]);
					FontStyle2 font = this.GetEffectiveFont(rowIndex[0], columnIndex[0]);
					// Empty display text is skipped, so a blank cell cannot affect the width.
					if (EncodeStream.GetStringLength<string>(text, 345, 366) > 0)
					{
						int width = ExcelFormatting.MeasureTextWidth(font.GetFontName(), (int)font.GetSize(), dpi, text);
						if (width > maxWidth)
							maxWidth = width;
					}
				}
				this.SetColumnWidth(column, 1, (double)maxWidth / (double)this.workbook.F(), true, false);
			}
		}

		/// <summary>
		/// Raises each row of the range to fit its largest value.
		/// </summary>
		public void AutoFitRows(CellRange range)
		{
			// Heights work in pixels: the current height converted at dpi/72 is the starting
			// maximum, and the tallest measured text replaces it. The result is turned back into
			// points, so 20 pixels at 96 dpi are stored as 15 points.
			int[] rowIndex = new int[1];
			int[] columnIndex = new int[1];
			object[] value = new object[1];
			int dpi = this.workbook.GetDpi();

			for (int row = range.firstRow; row <= range.lastRow; row++)
			{
				int maxHeight = this.GetUniformRowHeight(row, 1);
				this.cellValues.LoadCursor(new CellRange(row, 0, row, 16383));
				while (this.cellValues.NextCell(rowIndex, columnIndex, value))
				{
					string text = this.FormatValue(rowIndex[0], columnIndex[0]);
					FontStyle2 font = this.GetEffectiveFont(rowIndex[0], columnIndex[0]);
					if (EncodeStream.GetStringLength<string>(text, 329, 382) > 0)
					{
						int height = ExcelFormatting.MeasureTextHeight(font.GetFontName(), (int)font.GetSize(), dpi, text);
						if (height > maxHeight)
							maxHeight = height;
					}
				}
				this.SetRowHeight(row, 1, maxHeight * 72d / this.workbook.GetDpi(), true, false);
			}
		}

		public void AddDrawing(TransferHandlerBase source)
		{
			this.sheetXml.Configure(source);
			this.modified = true;
		}

		public void WriteSheetXml(TextBuffer3 buffer, bool useTemplate)
		{
			this.sheetXml.WriteDocument(buffer, useTemplate);
		}

		/// <summary>
		/// Reads the parts related to this sheet from the package.
		/// </summary>
		public void WriteRelatedParts(ArchiveWriter archive, string path)
		{
			// The sheet's relationship part is parsed first, because each following step looks up
			// a target in it. A step whose target is null or empty is skipped.
			if (archive.CanWrite(path))
				this.relationships.Configure(archive.CreateProgressWriter(path));

			string commentsPath = this.relationships.FindTargetByType(4);
			if (!EncodingHelper.IsNullOrEmpty(commentsPath))
			{
				// Each target is cut from its last slash onward, slash included, and appended to a
				// package folder, so only the file name of the target decides which entry is
				// opened.
				commentsPath = PathAndCryptoSupport.JoinPaths<string, string>("xl", EncodingHelper.SubstringFrom(commentsPath, MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(commentsPath, "/", 172, '\u00D7')), 11, 44);
				if (archive.CanWrite(commentsPath))
					this.comments.Configure(archive.CreateProgressWriter(commentsPath));
			}

			string vmlPath = this.relationships.FindTargetByType(6);
			if (!EncodingHelper.IsNullOrEmpty(vmlPath))
			{
				vmlPath = PathAndCryptoSupport.JoinPaths<string, string>("xl/drawings", EncodingHelper.SubstringFrom(vmlPath, MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(vmlPath, "/", 879, '\u0314')), 701, 666);
				if (archive.CanWrite(vmlPath))
					this.vmlDrawing.Configure(archive.CreateProgressWriter(vmlPath));
			}

			string printerPath = this.relationships.FindTargetByType(7);
			if (!EncodingHelper.IsNullOrEmpty(printerPath))
			{
				printerPath = PathAndCryptoSupport.JoinPaths<string, string>("xl/printerSettings", EncodingHelper.SubstringFrom(printerPath, MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(printerPath, "/", 200, '\u00B3')), 94, 121);
				if (archive.CanWrite(printerPath))
				{
					// The printer settings entry is read as raw bytes and appended to the bytes
					// already held in printerSettings.
					ByteBufferHandler reader = new ByteBufferHandler(archive.CreateProgressWriter(printerPath).Session);
					reader.BindTarget(printerPath);
					reader.SendTarget();
					this.printerSettings.Append(reader.ReadBuffer());
					reader.Detach();
				}
			}

			string drawingPath = this.relationships.FindTargetByType(8);
			if (!EncodingHelper.IsNullOrEmpty(drawingPath))
			{
				drawingPath = PathAndCryptoSupport.JoinPaths<string, string>("xl/drawings", EncodingHelper.SubstringFrom(drawingPath, MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(drawingPath, "/", 741, '\u029E')), 258, 293);
				if (archive.CanWrite(drawingPath))
					this.drawings.Configure(archive.CreateProgressWriter(drawingPath));
				// The drawing's own relationship part is looked up by the drawing's file name
				// under DrawingRelsFolder plus .rels; the +1 drops the slash because
				// DrawingRelsFolder already ends with one. That path and the archive are then
				// passed to LoadCharts.
				string drawingRels = DrawingRelsFolder + EncodingHelper.SubstringFrom(drawingPath, MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(drawingPath, "/", 1022, '\u0385') + 1) + ".rels";
				if (archive.CanWrite(drawingRels))
					this.drawings.LoadCharts(archive, drawingRels);
			}
		}

		/// <summary>
		/// Sets the frozen pane cell.
		/// </summary>
		public void SetSelection(int row, int column)
		{
			// Cell (0,0) means no frozen pane and is stored as CellRange.Empty; WriteSheetViews
			// writes a pane element only for a non-empty selection.
			if (row == 0 && column == 0)
				this.selection = CellRange.Empty;
			else
				this.selection = new CellRange(row, column, row, column);
		}

		public void ClearSelection()
		{
			this.selection = CellRange.Empty;
		}

		public int GetSelectionRow()
		{
			// No pane reads as 0, the same value SetSelection turns back into no pane.
			if (ConnectionFacade5.ValuesEqual<object, object>(this.selection, CellRange.Empty, 947, 1002))
				return 0;
			return this.selection.firstRow;
		}

		public int GetSelectionColumn()
		{
			if (ConnectionFacade5.ValuesEqual<object, object>(this.selection, CellRange.Empty, 324, 285))
				return 0;
			return this.selection.firstColumn;
		}

		/// <summary>
		/// Merges a range; the first cell holding a value provides the value and font of the merged cell.
		/// </summary>
		public void MergeRange(CellRange range)
		{
			// Single cells are ignored. Merged areas found inside the range are dropped first so
			// the new area does not overlap them.
			if (range.IsSingleCell())
				return;

			ElementList overlapping = (ElementList)this.mergedRanges.FindContainedRanges(range);
			for (int i = 0; i < overlapping.GetCount(); i++)
			{
				this.mergedRanges.RemoveRange((CellRange)overlapping.GetAt(i));
			}

			// The first cell with a value, searching row by row from the top left, supplies the
			// value and font; with no value anywhere the top-left cell is used. For A1:C2 where
			// only B2 holds text, the text moves to A1, the other values are cleared, and B2's
			// font is spread over the area.
			int row;
			int column = 0;
			bool found = false;
			for (row = range.firstRow; row <= range.lastRow; row++)
			{
				for (column = range.firstColumn; column <= range.lastColumn; column++)
				{
					if (this.cellValues.GetValue(row, column) != null)
					{
						found = true;
						break;
					}
				}
				if (found)
					break;
			}
			if (!found)
			{
				row = range.firstRow;
				column = range.firstColumn;
			}

			this.mergedRanges.AddRange(range);
			this.CopyCellToRange(row, column, range);
			this.CopyFontToRange(row, column, range);
			// Borders common to the outer edge are redrawn, and all inner borders are removed.
			this.RestoreOuterBorders(range);
		}

		/// <summary>
		/// Removes every merged area overlapping the range.
		/// </summary>
		public void UnmergeRange(CellRange range)
		{
			// Only the merge records are removed; values, fonts and borders of the cells stay as
			// they are.
			ElementList overlapping = (ElementList)this.mergedRanges.FindContainedRanges(range);
			for (int i = 0; i < overlapping.GetCount(); i++)
			{
				CellRange merged = (CellRange)overlapping.GetItem(i);
				this.mergedRanges.RemoveRange(merged);
			}
		}

		/// <summary>
		/// Copies the contents and settings of this sheet to another sheet.
		/// </summary>
		public void CopyTo(Worksheet target)
		{
			// Grids are copied cell by cell with fonts and borders cloned. The target's existing
			// cells are overwritten only where the source has a cell and are not cleared
			// elsewhere.
			this.CopyGrid(this.borderGrid, target.borderGrid);
			this.CopyGrid(this.fontGrid, target.fontGrid);
			this.CopyGrid(this.styleIndexes, target.styleIndexes);
			this.CopyGrid(this.cellValues, target.cellValues);
			// The frozen pane is copied as a new CellRange only when set; otherwise the target
			// keeps its own.
			if (!ConnectionFacade5.ValuesEqual<object, object>(this.selection, CellRange.Empty, 37, 124))
				target.selection = new CellRange(this.selection.firstRow, this.selection.firstColumn, this.selection.lastRow, this.selection.lastColumn);

			if (this.mergedRanges.RangeCount() != 0)
			{
				for (int i = 0; i < this.mergedRanges.RangeCount(); i++)
				{
					target.mergedRanges.AddRange((CellRange)this.mergedRanges.RangeAt(i));
				}
			}

			target.defaultColumnWidth = this.defaultColumnWidth;
			target.defaultRowHeight = this.defaultRowHeight;
			this.sheetXml.CopyTo(target.sheetXml);
			this.formats.CopyTo(target.formats);
			// The target's printer settings bytes are replaced rather than added to.
			target.printerSettings.ResetCapacity();
			target.printerSettings.AppendBuffer(this.printerSettings);
		}

		/// <summary>
		/// Copies the print settings of this sheet to another sheet.
		/// </summary>
		public void CopyPrintSetupTo(Worksheet target)
		{
			target.printerSettings.ResetCapacity();
			target.printerSettings.AppendBuffer(this.printerSettings);
			this.sheetXml.CopyTo(target.sheetXml);
		}

		public void ReplaceMergedRange(CellRange oldRange, CellRange newRange)
		{
			this.mergedRanges.ExpandRange(oldRange, newRange);
		}

		public void DeleteMergedRange(CellRange range)
		{
			this.mergedRanges.ExtendRange(range);
		}

		public void ClearMergedRanges()
		{
			this.mergedRanges.RefreshRanges();
		}

		/// <summary>
		/// Copies a range of cells from a sheet into this sheet.
		/// </summary>
		public void CopyRange(Worksheet source, CellRange from, CellRange to, bool copyValues, bool skipCells)
		{
			// The target is the source range moved so that its top left lands on the top left of
			// to. It must fit inside the sheet, and an ordinary target may not cut through a
			// merged area; either failure raises ConnectionException 506. For whole-row or
			// whole-column sources, TranslateRange also widens from itself to the full sheet
			// extent.
			CellRange target = this.TranslateRange(from, to, from);
			if (!(target.lastColumn < this.ColumnCount() && target.lastRow < this.RowCount()))
				throw new ConnectionException(506, "Cannot import cells, the copy and the paste area are not the same size and shape.");
			if (target.status == 0 && this.mergedRanges.OverlapsPartly(target))
				throw new ConnectionException(506, "Cannot change part of merged cell.");

			// Merged areas inside the target are removed, and the source's merged areas inside
			// from are added at their translated positions, so the merge layout moves with the
			// cells.
			ElementList overlapping = (ElementList)this.mergedRanges.FindContainedRanges(target);
			for (int i = 0; i < overlapping.GetCount(); i++)
			{
				this.UnmergeRange((CellRange)overlapping.GetItem(i));
			}
			ElementList sourceMerged = (ElementList)source.mergedRanges.FindContainedRanges(from);
			for (int i = 0; i < sourceMerged.GetCount(); i++)
			{
				CellRange moved = this.TranslateRange(from, to, (CellRange)sourceMerged.GetItem(i));
				this.mergedRanges.AddRange(moved);
			}

			object value = null;
			// Ordinary ranges copy every cell. The source's effective font and border, which
			// include its row and column fallbacks, become the target cell's own; formulas are set
			// in the engine; and values are copied only when copyValues is set.
			if (target.status == 0)
			{
				for (int row = 0; row < from.RowCount(); row++)
				{
					for (int column = 0; column < from.ColumnCount(); column++)
					{
						CellStyle border = source.GetEffectiveBorder(from.firstRow + row, from.firstColumn + column);
						FontStyle2 font = source.GetEffectiveFont(from.firstRow + row, from.firstColumn + column);
						if (copyValues)
							value = source.cellValues.GetValue(from.firstRow + row, from.firstColumn + column);
						object type = source.styleIndexes.GetValue(from.firstRow + row, from.firstColumn + column);
						Expression2 content = source.engine.GetCellContent(source.GetSheetIndex(), from.firstRow + row, from.firstColumn + column) as Expression2;
						if (content != null)
							this.engine.SetCellValue(this.sheetIndex, to.firstRow + row, to.firstColumn + column, content);
						this.fontGrid.SetValue(to.firstRow + row, to.firstColumn + column, font == null ? null : font.Clone());
						this.borderGrid.SetValue(to.firstRow + row, to.firstColumn + column, border == null ? null : border.Clone());
						if (copyValues)
							this.cellValues.SetValue(to.firstRow + row, to.firstColumn + column, value);
						// A source type code is copied as is. Without one, the target cell gets a
						// resolved code through EnsureStyleIndex only when a font, border or value
						// was copied, so nothing is added for empty source cells.
						if (type != null)
							this.styleIndexes.SetValue(to.firstRow + row, to.firstColumn + column, type);
						else if (!(font == null && value == null && border == null))
							this.EnsureStyleIndex(to.firstRow + row, to.firstColumn + column);
					}
				}
			}
			else
			{
				int[] rowIndex = new int[1];
				int[] columnIndex = new int[1];
				// For whole rows or columns, unless skipCells is set, the target's stored cells
				// are cleared first, values only when copyValues is set. Then each cell stored in
				// the source type grid within from is copied to the same offset from to.
				if (!skipCells)
				{
					this.FillGrid(target, this.styleIndexes, null);
					if (copyValues)
						this.FillGrid(target, this.cellValues, null);
					this.FillGrid(target, this.fontGrid, null);
					this.FillGrid(target, this.borderGrid, null);
					source.styleIndexes.LoadCursor(from);
					object[] type = new object[1];
					while (source.styleIndexes.NextCell(rowIndex, columnIndex, type))
					{
						CellStyle border = source.GetEffectiveBorder(rowIndex[0], columnIndex[0]);
						FontStyle2 font = source.GetEffectiveFont(rowIndex[0], columnIndex[0]);
						if (copyValues)
							value = source.cellValues.GetValue(rowIndex[0], columnIndex[0]);
						int row = to.firstRow + rowIndex[0] - from.firstRow;
						int column = to.firstColumn + columnIndex[0] - from.firstColumn;
						this.fontGrid.SetValue(row, column, font == null ? null : font.Clone());
						this.borderGrid.SetValue(row, column, border == null ? null : border.Clone());
						if (copyValues)
							this.cellValues.SetValue(row, column, value);
						this.styleIndexes.SetValue(row, column, type[0]);
					}
				}

				// Whole rows also take the source rows' settings, cloned, and each formula the
				// engine reports for a source row is set at the same column in the target row.
				if (target.status == 2)
				{
					for (int row = 0; row < target.RowCount(); row++)
					{
						RowColumnFormats.RowInfo info = source.formats.GetRowInfo(from.firstRow + row);
						this.formats.SetRowInfo(to.firstRow + row, info == null ? null : info.Clone());
						ElementList expressions = new ElementList();
						ElementList columns = new ElementList();
						source.engine.CollectRowValues(source.sheetIndex, from.firstRow + row, expressions, columns);
						for (int i = 0; i < expressions.GetCount(); i++)
						{
							this.engine.SetCellValue(this.sheetIndex, to.firstRow + row, (int)columns.GetItem(i), (Expression2)expressions.GetItem(i));
						}
					}
				}
				else if (target.status == 1)
				{
					// Whole columns take the column settings and column formulas the same way.
					for (int column = 0; column < target.ColumnCount(); column++)
					{
						RowColumnFormats.ColumnInfo info = source.formats.GetColumnInfo(from.firstColumn + column);
						this.formats.SetColumnInfo(to.firstColumn + column, info == null ? null : info.Clone());
						ElementList expressions = new ElementList();
						ElementList rows = new ElementList();
						source.engine.CollectColumnValues(source.sheetIndex, from.firstColumn + column, expressions, rows);
						for (int i = 0; i < expressions.GetCount(); i++)
						{
							this.engine.SetCellValue(this.sheetIndex, (int)rows.GetItem(i), to.firstColumn + column, (Expression2)expressions.GetItem(i));
						}
					}

					// After the column settings change, cells where a row with its own font or
					// border crosses the copied columns get an entry from the column settings if
					// they have none of their own. This keeps the row setting from hiding the
					// column's.
					RowColumnFormats.RowInfo[] rowInfo = new RowColumnFormats.RowInfo[1];
					this.formats.SetScanPosition(0);
					while (this.formats.TryGetNext(rowIndex, rowInfo, 0))
					{
						if (rowInfo[0].CellFormat == null)
							continue;
						for (int column = 0; column < target.ColumnCount(); column++)
						{
							if (this.fontGrid.GetValue(rowIndex[0], to.firstColumn + column) != null)
								continue;
							FontStyle2 columnFont = this.formats.GetColumnCellFormat(column);
							if (columnFont == null)
								continue;
							this.fontGrid.SetValue(rowIndex[0], to.firstColumn + column, columnFont.Clone());
							this.EnsureStyleIndex(rowIndex[0], to.firstColumn + column);
						}
					}
					this.formats.SetScanPosition(0);
					while (this.formats.TryGetNext(rowIndex, rowInfo, 0))
					{
						if (rowInfo[0].Border == null)
							continue;
						for (int column = 0; column < target.ColumnCount(); column++)
						{
							if (this.borderGrid.GetValue(rowIndex[0], to.firstColumn + column) != null)
								continue;
							CellStyle columnBorder = this.formats.GetColumnBorder(column);
							if (columnBorder == null)
								continue;
							this.borderGrid.SetValue(rowIndex[0], to.firstColumn + column, this.OverlayBorder(rowInfo[0].Border, columnBorder));
						}
					}
				}
				// When the engine reports IsBatching, the workbook recalculates with false passed;
				// the ordinary-range path does not make this call.
				if (this.engine.IsBatching)
					this.workbook.Recalculate(false);
			}
		}

		public bool HasComment(CellRange range)
		{
			return this.comments.HasComment(ExcelFormatting.MakeKey(range.firstRow, range.firstColumn));
		}

		public string GetCommentText(CellRange range)
		{
			return this.comments.GetCommentText(ExcelFormatting.MakeKey(range.firstRow, range.firstColumn));
		}

		public void SetComment(CellRange range, string text)
		{
			this.comments.SetComment(ExcelFormatting.MakeKey(range.firstRow, range.firstColumn), range.firstRow, range.firstColumn, text, true);
		}

		public void RemoveComment(CellRange range)
		{
			this.comments.RemoveComment(ExcelFormatting.MakeKey(range.firstRow, range.firstColumn));
		}

		public int GetCommentCount()
		{
			return this.comments.GetSession();
		}

		public int GetDrawingCount()
		{
			return this.drawings.CountCharts();
		}

		public ChartPart GetDrawing(int index)
		{
			return this.drawings.GetChart(index) as ChartPart;
		}

		public string GetCommentsXml()
		{
			return this.comments.BuildVmlDrawing();
		}

		/// <summary>
		/// Writes the relationship part of this sheet and the parts it refers to.
		/// </summary>
		public void WriteRelationships(ArchiveWriter archive, int sheetNumber)
		{
			// Ids are numbered from rId1 in a fixed order, each only when present: printer
			// settings, the comments' VML drawing, the comments part, then the drawing part. For a
			// sheet with printer settings, comments and a chart, these get rId1, rId2 (kept as
			// commentsRelId), rId3 and rId4.
			TextBuffer3 buffer = new TextBuffer3();
			int relId = 1;
			buffer.AppendString("<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");

			if (this.printerSettings.Length() > 0)
			{
				// The printer settings id must be set here, before the sheet XML is written,
				// because BuildPageSetup puts it into the r:id attribute of pageSetup.
				this.sheetXml.SetPageRelId(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("rId", relId, 980, 985));
				archive.AddEntry(ExcelFormatting.Format(PrinterSettingsPathFormat, sheetNumber), this.printerSettings.ToArray());
				buffer.AppendString(ExcelFormatting.Format("<Relationship Id=\"rId{0}\" Target=\"../printerSettings/printerSettings{1}.bin\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/printerSettings\"/>", relId, sheetNumber));
				relId++;
			}
			if (this.comments.GetSession() > 0)
			{
				// legacyDrawing in the sheet XML points at the VML drawing, so it is the VML
				// relationship's id that is kept as commentsRelId.
				buffer.AppendString(ExcelFormatting.Format("<Relationship Id=\"rId{0}\" Target=\"../drawings/vmlDrawing{1}.vml\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing\"/>", relId, sheetNumber));
				this.commentsRelId = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("rId", relId, 682, 679);
				relId++;
				buffer.AppendString(ExcelFormatting.Format("<Relationship Id=\"rId{0}\" Target=\"../comments{1}.xml\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments\"/>", relId, sheetNumber));
				relId++;
				// The comments XML and the VML shapes are added as separate entries named by the
				// sheet number, both encoded with EncodeAsciiText.
				archive.AddEntry(ExcelFormatting.Format(CommentsPathFormat, sheetNumber), EncodingHelper.EncodeAsciiText(this.comments.BuildCommentsXml()));
				archive.AddEntry(ExcelFormatting.Format(VmlDrawingPathFormat, sheetNumber), EncodingHelper.EncodeAsciiText(this.vmlDrawing.ToXml()));
			}
			int chartCount = this.drawings.CountCharts();
			if (chartCount > 0)
			{
				// The drawing part, its relationship part and one entry per chart under the charts
				// folder are added, each chart entry named by GetSeriesName.
				buffer.AppendString(ExcelFormatting.Format("<Relationship Id=\"rId{0}\" Target=\"../drawings/drawing{1}.xml\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing\"/>", relId, sheetNumber));
				this.drawingRelId = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("rId", relId, 641, 652);
				archive.AddEntry(ExcelFormatting.Format(DrawingPathFormat, sheetNumber), EncodingHelper.EncodeAsciiText(this.drawings.BuildDrawingXml()));
				archive.AddEntry(ExcelFormatting.Format(DrawingRelsPathFormat, sheetNumber), EncodingHelper.EncodeAsciiText(this.drawings.GetCheckPending()));
				for (int i = 0; i < chartCount; i++)
				{
					ChartPart chart = (ChartPart)(object)this.drawings.GetChart(i);
					archive.AddEntry(PathAndCryptoSupport.JoinPaths<string, string>(ChartsFolder, chart.GetSeriesName(), 136, 175), EncodingHelper.EncodeAsciiText(chart.BuildXml()));
				}
				relId++;
			}
			buffer.AppendString("</Relationships>");
			// The relationship part itself is always added, and it holds no Relationship entries
			// when the sheet has none of these parts.
			archive.AddEntry(ExcelFormatting.Format(SheetRelsPathFormat, sheetNumber), EncodingHelper.EncodeAsciiText(buffer.ToText()));
		}

		/// <summary>
		/// Moves a range by the offset between two ranges.
		/// </summary>
		private CellRange TranslateRange(CellRange from, CellRange to, CellRange range)
		{
			// Whole-row ranges (status 2) are widened to all columns and whole-column ranges
			// (status 1) to all rows, which changes the passed range object itself. The result is
			// range moved by to minus from. With from at B2 (row 1, column 1), to at D5 (row 4,
			// column 3) and range B2:C3, the result runs from row 4, column 3 to row 5, column 4.
			if (range.status == 2)
			{
				range.firstColumn = 0;
				range.lastColumn = this.ColumnCount() - 1;
			}
			if (range.status == 1)
			{
				range.firstRow = 0;
				range.lastRow = this.RowCount() - 1;
			}

			int firstRow = range.firstRow + to.firstRow - from.firstRow;
			int firstColumn = range.firstColumn + to.firstColumn - from.firstColumn;
			int lastRow = firstRow + range.RowCount() - 1;
			int lastColumn = firstColumn + range.ColumnCount() - 1;

			return new CellRange(firstRow, firstColumn, lastRow, lastColumn, range.status);
		}

		/// <summary>
		/// Moves the value and type of a cell to the top left cell of a range.
		/// </summary>
		private void CopyCellToRange(int row, int column, CellRange range)
		{
			// Nothing happens when the source cell has no value. Otherwise the value is read
			// before FillGrid clears the range, since the source cell lies inside it. The type is
			// set on the top-left cell before SetCellValue so that the value is converted for that
			// type.
			object value = this.cellValues.GetValue(row, column);
			if (value == null)
				return;

			string text = (string)value;
			this.FillGrid(range, this.cellValues, null);
			this.SetCellType(range.firstRow, range.firstColumn, this.GetStyleIndex(row, column));
			this.SetCellValue(range.firstRow, range.firstColumn, text);
		}

		/// <summary>
		/// Writes value into each cell the grid's cursor yields for the range; with null, this
		/// clears the stored cells of the range in that grid.
		/// </summary>
		private void FillGrid(CellRange range, CellGrid grid, object value)
		{
			int[] rowIndex = new int[1];
			int[] columnIndex = new int[1];
			object[] current = new object[1];
			grid.LoadCursor(range);
			while (grid.NextCell(rowIndex, columnIndex, current))
			{
				grid.SetValue(rowIndex[0], columnIndex[0], value);
			}
		}

		/// <summary>
		/// Applies the font of a cell to a range.
		/// </summary>
		private void CopyFontToRange(int row, int column, CellRange range)
		{
			// Existing cells first get the font through SetRangeFont. Then an ordinary range
			// spreads a cloned font over every cell, whole columns store it as the column font and
			// in each cell where a row with its own font crosses, and whole rows store it as the
			// row font.
			FontStyle2 font = (FontStyle2)this.fontGrid.GetValue(row, column);
			this.SetRangeFont(range, font);

			if (range.status == 0)
			{
				if (font != null)
				{
					this.fontGrid.SetRange(range.firstRow, range.firstColumn, range.RowCount(), range.ColumnCount(), font.Clone());
					for (int i = range.firstRow; i <= range.lastRow; i++)
					{
						for (int j = range.firstColumn; j <= range.lastColumn; j++)
						{
							this.EnsureStyleIndex(i, j);
						}
					}
				}
			}
			else if (range.status == 1)
			{
				for (int i = range.firstColumn; i <= range.lastColumn; i++)
					this.formats.SetColumnCellFormat(i, font == null ? null : font.Clone());

				int[] rowIndex = new int[1];
				RowColumnFormats.RowInfo[] rowInfo = new RowColumnFormats.RowInfo[1];
				this.formats.SetScanPosition(0);
				while (this.formats.TryGetNext(rowIndex, rowInfo, 0))
				{
					if (rowInfo[0].CellFormat == null)
						continue;
					for (int i = range.firstColumn; i <= range.lastColumn; i++)
					{
						this.fontGrid.SetValue(rowIndex[0], i, font == null ? null : font.Clone());
						if (font != null)
							this.EnsureStyleIndex(rowIndex[0], i);
					}
				}
			}
			else if (range.status == 2)
			{
				for (int i = range.firstRow; i <= range.lastRow; i++)
				{
					this.formats.SetRowCellFormat(i, font == null ? null : font.Clone());
					if (font != null)
						this.EnsureStyleIndex(i, 0);
				}
			}
		}

		/// <summary>
		/// Clears the borders of a range and redraws its common outer borders.
		/// </summary>
		private void RestoreOuterBorders(CellRange range)
		{
			// Only ordinary ranges are handled. The common border is read before the borders are
			// cleared. Each outer side whose style is not 100, the marker for a side whose borders
			// differ, is then drawn again on the edge cells without touching neighbour cells.
			if (range.status != 0)
				return;

			CellStyle border = this.GetRangeBorder(range);
			this.borderGrid.SetRange(range.firstRow, range.firstColumn, range.RowCount(), range.ColumnCount(), null);

			if (border.bottomStyle != 100)
			{
				for (int column = range.firstColumn; column <= range.lastColumn; column++)
					this.SetBorderSide(range.lastRow, column, 1, border.bottomColor, border.bottomStyle, false);
			}
			if (border.topStyle != 100)
			{
				for (int column = range.firstColumn; column <= range.lastColumn; column++)
					this.SetBorderSide(range.firstRow, column, 0, border.topColor, border.topStyle, false);
			}
			if (border.leftStyle != 100)
			{
				for (int row = range.firstRow; row <= range.lastRow; row++)
					this.SetBorderSide(row, range.firstColumn, 2, border.leftColor, border.leftStyle, false);
			}
			if (border.rightStyle != 100)
			{
				for (int row = range.firstRow; row <= range.lastRow; row++)
					this.SetBorderSide(row, range.lastColumn, 3, border.rightColor, border.rightStyle, false);
			}
		}

		/// <summary>
		/// Stores a value in a numeric cell, as a number when it can be read as one.
		/// </summary>
		private void SetNumericValue(string value, int row, int column)
		{
			// Text that ExcelFormatting.IsNumeric accepts is stored unchanged. Text that
			// TryParseDate parses is stored as the number it returns; if the cell's format is not
			// in the Date&Time category, a cloned font with a blank format code is written to the
			// cell.
			if (ExcelFormatting.IsNumeric(value))
			{
				this.cellValues.SetValue(row, column, value);
				return;
			}

			double[] number = new double[1];
			if (ExcelFormatting.TryParseDate(value, number, this.engine.SuppressEvents))
			{
				this.cellValues.SetValue(row, column, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(number[0], "", 532, 537));
				FontStyle2 font = this.GetEffectiveFont(row, column);
				string category = StyleSheetSerializer.GetFormatCategory(font.GetFamilyName());
				if (!TextHelper2.Matches<string, string>(category, "Date&Time", 628, 579))
				{
					// The clone matters because GetEffectiveFont can return a row, column,
					// workbook or default font, and changing that object would change every cell
					// that uses it.
					font = font.Clone();
					font.SetFamilyName("");
					this.fontGrid.SetValue(row, column, font);
				}
			}
			else
			{
				// Text that is neither a number nor a date is kept as text, and the cell's type is
				// reset to 0.
				this.cellValues.SetValue(row, column, value);
				this.styleIndexes.SetValue(row, column, 0);
			}
		}

		/// <summary>
		/// Gets the border of a cell, falling back to its row and then its column.
		/// </summary>
		private CellStyle GetEffectiveBorder(int row, int column)
		{
			// Unlike GetEffectiveFont, this has no workbook or default fallback and returns null
			// when the cell, row and column all lack a border.
			CellStyle border = (CellStyle)this.borderGrid.GetValue(row, column);
			if (border == null)
			{
				border = this.formats.GetRowBorder(row);
				if (border == null)
					border = this.formats.GetColumnBorder(column);
			}
			return border;
		}

		/// <summary>
		/// Gets the font of a cell, falling back to its row, its column and the workbook default.
		/// </summary>
		private FontStyle2 GetEffectiveFont(int row, int column)
		{
			// Never returns null: the last fallback is FontStyle2.Default. The object returned may
			// be shared with a row, a column, the workbook styles or other cells, so callers clone
			// it before changing it.
			FontStyle2 font = (FontStyle2)this.fontGrid.GetValue(row, column);
			if (font == null)
			{
				font = this.formats.GetRowCellFormat(row);
				if (font == null)
					font = this.formats.GetColumnCellFormat(column);
				if (font == null && this.workbook.GetStyles().GetCurrentRecord() != null)
					font = this.workbook.GetStyles().GetCurrentRecord().GetTextSettings();
			}
			if (font == null)
				font = FontStyle2.Default;
			return font;
		}

		/// <summary>
		/// Gets the borders common to a range; 100 marks a side whose borders differ.
		/// </summary>
		private CellStyle GetRangeBorder(CellRange range)
		{
			if (range.IsSingleCell())
				return this.GetEffectiveBorder(range.firstRow, range.firstColumn) == null ? new CellStyle() : (CellStyle)this.borderGrid.GetValue(range.firstRow, range.firstColumn);

			// For several cells, each side is computed by GetCommonBorderSide, with side numbers 0
			// to 5 mapping to top, bottom, left, right, inner horizontal and inner vertical, as
			// the assignments below show.
			CellStyle border = new CellStyle();
			string[] color = { "" };
			int[] weight = new int[1];

			this.GetCommonBorderSide(range, 0, color, weight);
			border.topColor = color[0];
			border.topStyle = weight[0];

			this.GetCommonBorderSide(range, 1, color, weight);
			border.bottomColor = color[0];
			border.bottomStyle = weight[0];

			this.GetCommonBorderSide(range, 2, color, weight);
			border.leftColor = color[0];
			border.leftStyle = weight[0];

			this.GetCommonBorderSide(range, 3, color, weight);
			border.rightColor = color[0];
			border.rightStyle = weight[0];

			this.GetCommonBorderSide(range, 4, color, weight);
			border.innerHorizontalColor = color[0];
			border.innerHorizontalStyle = weight[0];

			this.GetCommonBorderSide(range, 5, color, weight);
			border.innerVerticalColor = color[0];
			border.innerVerticalStyle = weight[0];

			return border;
		}

		private void GetCommonBorderSide(CellRange range, int side, string[] color, int[] weight)
		{
			// The first cell looked at sets the color and weight that every later cell must match;
			// at the first mismatch the loop stops and the weight becomes 100. For the top side of
			// B2:D2 with thin, thin and no border, the loop stops at D2, and the result keeps B2's
			// color with weight 100.
			string commonColor = null;
			int commonWeight = -1;
			bool firstDiffers = false;
			bool secondDiffers = false;
			int row, column;

			if (side == 0 || side == 1)
			{
				row = range.lastRow;
				if (side == 0)
					row = range.firstRow;

				for (column = range.firstColumn; column <= range.lastColumn; column++)
				{
					this.GetBorderSide(row, column, side, color, weight);
					if (commonColor == null)
						commonColor = color[0];
					if (commonWeight == -1)
						commonWeight = weight[0];
					if (!(TextHelper2.Matches<string, string>(commonColor, color[0], 548, 531) && commonWeight == weight[0]))
						break;
				}
				color[0] = commonColor;
				// The loop ran to completion only if column passed lastColumn, which is how a
				// match on every cell is detected.
				weight[0] = column == range.lastColumn + 1 ? commonWeight : 100;
			}
			else if (side == 3 || side == 2)
			{
				for (row = range.firstRow; row <= range.lastRow; row++)
				{
					column = range.firstColumn;
					if (side == 3)
						column = range.lastColumn;

					this.GetBorderSide(row, column, side, color, weight);
					if (commonColor == null)
						commonColor = color[0];
					if (commonWeight == -1)
						commonWeight = weight[0];
					if (!(TextHelper2.Matches<string, string>(commonColor, color[0], 148, 163) && commonWeight == weight[0]))
						break;
				}
				color[0] = commonColor;
				weight[0] = row == range.lastRow + 1 ? commonWeight : 100;
			}
			else if (side == 4)
			{
				// The inner horizontal side compares the bottom of every row but the last, then
				// the top of every row but the first, all against the first bottom seen. A line
				// drawn on only one of two touching cells therefore counts as differing.
				for (row = range.firstRow; row < range.lastRow; row++)
				{
					for (column = range.firstColumn; column <= range.lastColumn; column++)
					{
						this.GetBorderSide(row, column, 1, color, weight);
						if (commonColor == null)
							commonColor = color[0];
						if (commonWeight == -1)
							commonWeight = weight[0];
						if (!(TextHelper2.Matches<string, string>(commonColor, color[0], 398, 441) && commonWeight == weight[0]))
						{
							firstDiffers = true;
							break;
						}
					}
					if (firstDiffers)
						break;
				}
				if (!firstDiffers)
				{
					for (row = range.firstRow + 1; row <= range.lastRow; row++)
					{
						for (column = range.firstColumn; column <= range.lastColumn; column++)
						{
							this.GetBorderSide(row, column, 0, color, weight);
							if (!(TextHelper2.Matches<string, string>(commonColor, color[0], 382, 329) && commonWeight == weight[0]))
							{
								secondDiffers = true;
								break;
							}
						}
						if (secondDiffers)
							break;
					}
				}
				// In a range one row high neither loop runs, so the result is the null color and
				// weight -1 set at the start.
				color[0] = commonColor;
				weight[0] = secondDiffers || firstDiffers ? 100 : commonWeight;
			}
			else if (side == 5)
			{
				// The inner vertical side checks the right side of every column but the last, then
				// the left side of every column but the first, against the first right side seen.
				for (row = range.firstRow; row <= range.lastRow; row++)
				{
					for (column = range.firstColumn; column <= range.lastColumn - 1; column++)
					{
						this.GetBorderSide(row, column, 3, color, weight);
						if (commonColor == null)
							commonColor = color[0];
						if (commonWeight == -1)
							commonWeight = weight[0];
						if (!(TextHelper2.Matches<string, string>(commonColor, color[0], 702, 649) && commonWeight == weight[0]))
						{
							firstDiffers = true;
							break;
						}
					}
					if (firstDiffers)
						break;
				}
				if (!firstDiffers)
				{
					for (row = range.firstRow; row <= range.lastRow; row++)
					{
						for (column = range.firstColumn + 1; column <= range.lastColumn; column++)
						{
							this.GetBorderSide(row, column, 2, color, weight);
							if (!(TextHelper2.Matches<string, string>(commonColor, color[0], 498, 453) && commonWeight == weight[0]))
							{
								secondDiffers = true;
								break;
							}
						}
						if (secondDiffers)
							break;
					}
				}
				color[0] = commonColor;
				weight[0] = secondDiffers || firstDiffers ? 100 : commonWeight;
			}
		}

		/// <summary>
		/// Returns the color and weight of one side of a cell's border.
		/// </summary>
		private void GetBorderSide(int row, int column, int side, string[] color, int[] weight)
		{
			// A cell with no border anywhere reads as a new CellStyle, so its defaults count as
			// that cell's side. Only sides 0 to 3 are filled; any other side number leaves color
			// and weight as the caller left them.
			CellStyle border = this.GetEffectiveBorder(row, column);
			if (border == null)
				border = new CellStyle();
			if (side == 0)
			{
				color[0] = border.topColor;
				weight[0] = border.topStyle;
			}
			else if (side == 1)
			{
				color[0] = border.bottomColor;
				weight[0] = border.bottomStyle;
			}
			else if (side == 2)
			{
				color[0] = border.leftColor;
				weight[0] = border.leftStyle;
			}
			else if (side == 3)
			{
				color[0] = border.rightColor;
				weight[0] = border.rightStyle;
			}
		}

		/// <summary>
		/// Sets the borders of a range.
		/// </summary>
		private void SetRangeBorder(CellRange range, CellStyle border)
		{
			// A null border, or one equal to CellStyle.Default, clears every stored border in the
			// range.
			if (border == null || border.SameAs(CellStyle.Default))
			{
				this.FillGrid(range, this.borderGrid, null);
				return;
			}

			// A side is rewritten when the new border sets it or the current common border has it
			// set, so switching a side off clears it only where one is shown. The outer sides also
			// clear the facing side of the neighbouring cell outside the range.
			CellStyle current = this.GetRangeBorder(range);
			if (border.topStyle != 0 || current.topStyle != 0)
			{
				for (int column = range.firstColumn; column <= range.lastColumn; column++)
					this.SetBorderSide(range.firstRow, column, 0, border.topColor, border.topStyle, true);
			}
			if (border.bottomStyle != 0 || current.bottomStyle != 0)
			{
				for (int column = range.firstColumn; column <= range.lastColumn; column++)
					this.SetBorderSide(range.lastRow, column, 1, border.bottomColor, border.bottomStyle, true);
			}
			if (border.leftStyle != 0 || current.leftStyle != 0)
			{
				for (int row = range.firstRow; row <= range.lastRow; row++)
					this.SetBorderSide(row, range.firstColumn, 2, border.leftColor, border.leftStyle, true);
			}
			if (border.rightStyle != 0 || current.rightStyle != 0)
			{
				for (int row = range.firstRow; row <= range.lastRow; row++)
					this.SetBorderSide(row, range.lastColumn, 3, border.rightColor, border.rightStyle, true);
			}
			// Inner lines are written on both cells of each touching pair, bottom and top for
			// horizontal lines and right and left for vertical ones, without clearing neighbours.
			// This keeps each pair consistent for GetCommonBorderSide.
			if (border.innerHorizontalStyle != 0 || current.innerHorizontalStyle != 0)
			{
				for (int row = range.firstRow; row < range.lastRow; row++)
				{
					for (int column = range.firstColumn; column <= range.lastColumn; column++)
						this.SetBorderSide(row, column, 1, border.innerHorizontalColor, border.innerHorizontalStyle, false);
				}
				for (int row = range.firstRow + 1; row <= range.lastRow; row++)
				{
					for (int column = range.firstColumn; column <= range.lastColumn; column++)
						this.SetBorderSide(row, column, 0, border.innerHorizontalColor, border.innerHorizontalStyle, false);
				}
			}
			if (border.innerVerticalStyle != 0 || current.innerVerticalStyle != 0)
			{
				for (int row = range.firstRow; row <= range.lastRow; row++)
				{
					for (int column = range.firstColumn; column < range.lastColumn; column++)
						this.SetBorderSide(row, column, 3, border.innerVerticalColor, border.innerVerticalStyle, false);
				}
				for (int row = range.firstRow; row <= range.lastRow; row++)
				{
					for (int column = range.firstColumn + 1; column <= range.lastColumn; column++)
						this.SetBorderSide(row, column, 2, border.innerVerticalColor, border.innerVerticalStyle, false);
				}
			}
		}

		/// <summary>
		/// Sets one side of a cell's border; optionally clears the facing side of the neighbour.
		/// </summary>
		private void SetBorderSide(int row, int column, int side, string color, int weight, bool clearNeighbour)
		{
			// A cell without a border gets a new CellStyle stored in the grid before the side is
			// set.
			CellStyle border = (CellStyle)this.borderGrid.GetValue(row, column);
			if (border == null)
			{
				border = new CellStyle();
				this.borderGrid.SetValue(row, column, border);
			}

			// With clearNeighbour, the opposite side of the adjacent cell is cleared; for example,
			// setting the left side of C3 clears the right side of B3, so only one of the two
			// cells describes the shared line.
			if (side == 2)
			{
				border.leftColor = color;
				border.leftStyle = weight;
				if (clearNeighbour)
					this.ClearBorderSide(row, column - 1, 3);
			}
			else if (side == 3)
			{
				border.rightColor = color;
				border.rightStyle = weight;
				if (clearNeighbour)
					this.ClearBorderSide(row, column + 1, 2);
			}
			else if (side == 0)
			{
				border.topColor = color;
				border.topStyle = weight;
				if (clearNeighbour)
					this.ClearBorderSide(row - 1, column, 1);
			}
			else if (side == 1)
			{
				border.bottomColor = color;
				border.bottomStyle = weight;
				if (clearNeighbour)
					this.ClearBorderSide(row + 1, column, 0);
			}
		}

		/// <summary>
		/// Clears one side of a cell's border.
		/// </summary>
		private void ClearBorderSide(int row, int column, int side)
		{
			// Neighbours outside the grid, such as column -1 next to column 0, are ignored, as are
			// cells without a border. The side is set to style 0 and to the color text whose
			// fields are all empty.
			if (row >= 0 && column >= 0 && row < this.borderGrid.GetCapacity() && column < this.borderGrid.GetBlockSize())
			{
				CellStyle border = (CellStyle)this.borderGrid.GetValue(row, column);
				if (border == null)
					return;

				this.borderGrid.SetValue(row, column, border);
				if (side == 2)
				{
					border.leftColor = "auto=;indexed=;rgb=;tint=;theme=";
					border.leftStyle = 0;
				}
				else if (side == 3)
				{
					border.rightColor = "auto=;indexed=;rgb=;tint=;theme=";
					border.rightStyle = 0;
				}
				else if (side == 0)
				{
					border.topColor = "auto=;indexed=;rgb=;tint=;theme=";
					border.topStyle = 0;
				}
				else if (side == 1)
				{
					border.bottomColor = "auto=;indexed=;rgb=;tint=;theme=";
					border.bottomStyle = 0;
				}
			}
		}

		/// <summary>
		/// Gives a cell a data type, taken from its row, its column or the default.
		/// </summary>
		public void EnsureStyleIndex(int row, int column)
		{
			// Leaves an existing code alone; otherwise it stores the row code, else the column
			// code, else 0. Most editing methods call it because BuildSheetData writes only cells
			// present in the type grid.
			if (this.styleIndexes.GetValue(row, column) != null)
				return;

			object style = this.formats.GetRowStyle(row);
			if (style != null)
			{
				this.styleIndexes.SetValue(row, column, style);
				return;
			}
			style = this.formats.GetColumnStyle(column);
			if (style != null)
				this.styleIndexes.SetValue(row, column, style);
			else
				this.styleIndexes.SetValue(row, column, 0);
		}

		/// <summary>
		/// Returns a copy of the second border keeping only the sides equal in both.
		/// </summary>
		private CellStyle IntersectBorders(CellStyle first, CellStyle second)
		{
			// Starts from a clone of second and resets each outer side whose style or color
			// differs between the two to style 0 with the empty color; inner sides are kept from
			// second. If both have a thin top and only first has a bottom, the result keeps the
			// top and has no bottom.
			CellStyle result = second.Clone();
			if (!(second.bottomStyle == first.bottomStyle && TextHelper2.Matches<string, string>(second.bottomColor, first.bottomColor, 77, 122)))
			{
				result.bottomStyle = 0;
				result.bottomColor = "auto=;indexed=;rgb=;tint=;theme=";
			}
			if (!(second.topStyle == first.topStyle && TextHelper2.Matches<string, string>(second.topColor, first.topColor, 262, 305)))
			{
				result.topStyle = 0;
				result.topColor = "auto=;indexed=;rgb=;tint=;theme=";
			}
			if (!(second.leftStyle == first.leftStyle && TextHelper2.Matches<string, string>(second.leftColor, first.leftColor, 417, 406)))
			{
				result.leftStyle = 0;
				result.leftColor = "auto=;indexed=;rgb=;tint=;theme=";
			}
			if (!(second.rightStyle == first.rightStyle && TextHelper2.Matches<string, string>(second.rightColor, first.rightColor, 265, 318)))
			{
				result.rightStyle = 0;
				result.rightColor = "auto=;indexed=;rgb=;tint=;theme=";
			}
			return result;
		}

		/// <summary>
		/// Returns a copy of the first border with the set sides of the second laid over it.
		/// </summary>
		private CellStyle OverlayBorder(CellStyle target, CellStyle source)
		{
			// Each side of source with a non-zero style replaces that side of the clone, and unset
			// sides of source leave the target's side in place. A null source gives a plain clone.
			CellStyle result = target.Clone();
			if (source == null)
				return result;
			if (source.topStyle != 0)
			{
				result.topStyle = source.topStyle;
				result.topColor = source.topColor;
			}
			if (source.bottomStyle != 0)
			{
				result.bottomStyle = source.bottomStyle;
				result.bottomColor = source.bottomColor;
			}
			if (source.rightStyle != 0)
			{
				result.rightStyle = source.rightStyle;
				result.rightColor = source.rightColor;
			}
			if (source.leftStyle != 0)
			{
				result.leftStyle = source.leftStyle;
				result.leftColor = source.leftColor;
			}
			return result;
		}

		/// <summary>
		/// Sets the font of every cell of the range that holds a font.
		/// </summary>
		private void SetRangeFont(CellRange range, FontStyle2 font)
		{
			// Only the cells the font grid's cursor yields are changed; each gets its own clone,
			// or null to clear it.
			int[] rowIndex = new int[1];
			int[] columnIndex = new int[1];
			object[] value = new object[1];

			this.fontGrid.LoadCursor(range);
			while (this.fontGrid.NextCell(rowIndex, columnIndex, value))
			{
				this.fontGrid.SetValue(rowIndex[0], columnIndex[0], font == null ? null : font.Clone());
			}
		}

		/// <summary>
		/// Lays the row or column borders over the cell borders of a range.
		/// </summary>
		private void ApplyLineBorders(CellRange range, bool useRows)
		{
			// useRows picks each cell's row border, and otherwise its column border. The cell's
			// stored border is replaced by the overlay, so the row or column sides that are set
			// win over the cell's own.
			int[] rowIndex = new int[1];
			int[] columnIndex = new int[1];
			CellStyle[] border = new CellStyle[1];
			this.borderGrid.LoadCursor(range);

			while (this.borderGrid.NextCell(rowIndex, columnIndex, border))
			{
				CellStyle lineBorder;
				if (useRows)
					lineBorder = this.formats.GetRowBorder(rowIndex[0]);
				else
					lineBorder = this.formats.GetColumnBorder(columnIndex[0]);

				this.borderGrid.SetValue(rowIndex[0], columnIndex[0], this.OverlayBorder(border[0], lineBorder));
			}
		}

		/// <summary>
		/// Sets the font and borders of whole columns.
		/// </summary>
		private void SetColumnRangeFormat(CellRange range, FontStyle2 font, CellStyle border)
		{
			// Every column gets the inner vertical style on its left and right and the inner
			// horizontal style on its top and bottom; the first column's left and the last
			// column's right take the outer sides. For B:D with a thick left, a thin inner
			// vertical and a thick right, B gets thick left and thin right, C thin on both sides,
			// and D thin left and thick right.
			int column;

			if (border == null || border.SameAs(CellStyle.Default))
			{
				for (column = range.firstColumn; column <= range.lastColumn; column++)
				{
					this.formats.SetColumnBorder(column, null);
				}
			}
			else
			{
				CellStyle inner = new CellStyle();
				inner.leftStyle = inner.rightStyle = border.innerVerticalStyle;
				inner.rightColor = border.innerVerticalColor;
				inner.leftColor = border.innerVerticalColor;
				inner.topStyle = inner.bottomStyle = border.innerHorizontalStyle;
				inner.bottomColor = border.innerHorizontalColor;
				inner.topColor = border.innerHorizontalColor;

				for (column = range.firstColumn; column <= range.lastColumn; column++)
				{
					CellStyle columnBorder = inner.Clone();
					if (column == range.firstColumn)
					{
						columnBorder.leftStyle = border.leftStyle;
						columnBorder.leftColor = border.leftColor;
					}
					if (column == range.lastColumn)
					{
						columnBorder.rightStyle = border.rightStyle;
						columnBorder.rightColor = border.rightColor;
					}
					this.formats.SetColumnBorder(column, columnBorder);
				}
			}

			// The font is cloned for each column so that columns do not share one object.
			for (column = range.firstColumn; column <= range.lastColumn; column++)
			{
				this.formats.SetColumnCellFormat(column, font == null ? null : font.Clone());
			}
		}

		/// <summary>
		/// Sets the font and borders of whole rows.
		/// </summary>
		private void SetRowRangeFormat(CellRange range, FontStyle2 font, CellStyle border)
		{
			// Rows get the same treatment, with top and bottom as the outer sides. Each row also
			// gets a type code in column 0 so that BuildSheetData writes its row element.
			int row;
			if (border == null || border.SameAs(CellStyle.Default))
			{
				for (row = range.firstRow; row <= range.lastRow; row++)
				{
					this.formats.SetRowBorder(row, null);
				}
			}
			else
			{
				CellStyle inner = new CellStyle();
				inner.leftStyle = inner.rightStyle = border.innerVerticalStyle;
				inner.rightColor = border.innerVerticalColor;
				inner.leftColor = border.innerVerticalColor;
				inner.topStyle = inner.bottomStyle = border.innerHorizontalStyle;
				inner.bottomColor = border.innerHorizontalColor;
				inner.topColor = border.innerHorizontalColor;

				for (row = range.firstRow; row <= range.lastRow; row++)
				{
					CellStyle rowBorder = inner.Clone();
					if (row == range.firstRow)
					{
						rowBorder.topStyle = border.topStyle;
						rowBorder.topColor = border.topColor;
					}
					if (row == range.lastRow)
					{
						rowBorder.bottomStyle = border.bottomStyle;
						rowBorder.bottomColor = border.bottomColor;
					}
					this.formats.SetRowBorder(row, rowBorder);
				}
			}

			for (row = range.firstRow; row <= range.lastRow; row++)
			{
				this.formats.SetRowCellFormat(row, font == null ? null : font.Clone());
				this.EnsureStyleIndex(row, 0);
			}
		}

		/// <summary>
		/// Copies every cell of one grid into another, cloning fonts and borders.
		/// </summary>
		private void CopyGrid(CellGrid source, CellGrid target)
		{
			// Resets the source cursor and walks every stored cell. CellStyle and FontStyle2
			// values are cloned; other values, such as strings and type codes, are stored as they
			// are.
			source.ResetCursor();
			int[] rowIndex = new int[1];
			int[] columnIndex = new int[1];
			object[] value = new object[1];

			while (source.NextCell(rowIndex, columnIndex, value))
			{
				object item = value[0];
				if (item is CellStyle)
					item = ((CellStyle)item).Clone();
				else if (item is FontStyle2)
					item = ((FontStyle2)item).Clone();
				target.SetValue(rowIndex[0], columnIndex[0], item);
			}
		}

		/// <summary>
		/// Row and column settings of a worksheet.
		/// </summary>
		internal sealed class RowColumnFormats
		{
			/// <summary>Reads a section of the application's configuration file.</summary>
			internal static object ReadConfigSection<T0>(T0 sectionName, int check1, char check2) where T0 : class
			{
				return System.Configuration.ConfigurationSettings.GetConfig((string)(object)sectionName);
			}

			/// <summary>
			/// Kind numbers accepted by TryGetNext: rows, columns, row type codes and column type
			/// codes.
			/// </summary>
			public const int RowInfoKind = 0;
			public const int ColumnInfoKind = 1;
			public const int RowStyleKind = 2;
			public const int ColumnStyleKind = 3;

			/// <summary>
			/// Lists indexed by row or column number. A null entry, or an index past the end, means
			/// no setting, which the getters report as -1 or null.
			/// </summary>
			private ElementList rowStyles;
			private ElementList columnStyles;
			/// <summary>
			/// Shared scan cursor for TryGetNext. Only one scan can run at a time, and each scan
			/// must set its start with SetScanPosition.
			/// </summary>
			private int scanPosition;
			private ElementList rows;
			private ElementList columns;

			public RowColumnFormats()
			{
				this.scanPosition = 0;
				this.rows = new ElementList();
				this.columns = new ElementList();
				this.rowStyles = new ElementList();
				this.columnStyles = new ElementList();
			}

			public double GetRowHeight(int row)
			{
				// Returns -1 for rows past the list or without a RowInfo. An existing RowInfo
				// still holds -1 when only its font or border was set.
				if (row >= this.rows.GetCount())
					return -1d;
				return this.rows.GetItem(row) == null ? -1d : ((RowInfo)this.rows.GetItem(row)).Height;
			}

			public object GetRowStyle(int row)
			{
				if (row >= this.rowStyles.GetCount())
					return null;
				return this.rowStyles.GetItem(row);
			}

			public RowInfo GetRowInfo(int row)
			{
				if (row >= this.rows.GetCount())
					return null;
				return (RowInfo)this.rows.GetItem(row);
			}

			/// <summary>
			/// Returns null unless the row has a border or a font, so a row with only a height
			/// gives BuildSheetData no style to write.
			/// </summary>
			public ConnectionConfig GetRowFormat(int row)
			{
				RowInfo info = null;
				if (row < this.rows.GetCount())
					info = (RowInfo)this.rows.GetItem(row);

				if (info == null || (info.Border == null && info.CellFormat == null))
					return null;
				return new ConnectionConfig(info.CellFormat, info.Border);
			}

			public FontStyle2 GetRowCellFormat(int row)
			{
				if (row >= this.rows.GetCount())
					return null;
				RowInfo info = (RowInfo)this.rows.GetItem(row);
				return info == null ? null : info.CellFormat;
			}

			public CellStyle GetRowBorder(int row)
			{
				if (row >= this.rows.GetCount())
					return null;
				RowInfo info = (RowInfo)this.rows.GetItem(row);
				return info == null ? null : info.Border;
			}

			public double GetColumnWidth(int column)
			{
				if (column >= this.columns.GetCount())
					return -1d;
				return this.columns.GetItem(column) == null ? -1d : ((ColumnInfo)this.columns.GetItem(column)).Width;
			}

			public object GetColumnStyle(int column)
			{
				if (column >= this.columnStyles.GetCount())
					return null;
				return this.columnStyles.GetItem(column);
			}

			public ColumnInfo GetColumnInfo(int column)
			{
				if (column >= this.columns.GetCount())
					return null;
				return (ColumnInfo)this.columns.GetItem(column);
			}

			public ConnectionConfig GetColumnFormat(int column)
			{
				ColumnInfo info = null;
				if (column < this.columns.GetCount())
					info = (ColumnInfo)this.columns.GetItem(column);

				if (info == null || (info.CellFormat == null && info.Border == null))
					return null;
				return new ConnectionConfig(info.CellFormat, info.Border);
			}

			public FontStyle2 GetColumnCellFormat(int column)
			{
				if (column >= this.columns.GetCount())
					return null;
				ColumnInfo info = (ColumnInfo)this.columns.GetItem(column);
				return info == null ? null : info.CellFormat;
			}

			public CellStyle GetColumnBorder(int column)
			{
				if (column >= this.columns.GetCount())
					return null;
				ColumnInfo info = (ColumnInfo)this.columns.GetItem(column);
				return info == null ? null : info.Border;
			}

			public void SetRowHeight(int row, int count, double height, bool custom, bool hidden)
			{
				// The list is grown to cover row + count first. Existing RowInfo objects keep
				// their font and border, and only the size fields change.
				ExcelFormatting.EnsureSize(this.rows, row + count);
				for (int i = 0; i < count; i++)
				{
					RowInfo info = (RowInfo)this.rows.GetItem(row + i);
					if (info == null)
					{
						info = new RowInfo();
						this.rows.InsertBefore(info, row + i);
					}
					info.Height = height;
					info.CustomHeight = custom;
					info.Hidden = hidden;
				}
			}

			public void SetRowStyle(int row, int count, object style)
			{
				// Writes the same type code into count consecutive row slots.
				ExcelFormatting.EnsureSize(this.rowStyles, row + count);
				for (int i = 0; i < count; i++)
					this.rowStyles.InsertBefore(style, row + i);
			}

			public void SetRowInfo(int row, RowInfo info)
			{
				ExcelFormatting.EnsureSize(this.rows, row);
				this.rows.InsertBefore(info, row);
			}

			/// <summary>
			/// Border and font are taken from the ConnectionConfig and replace the row's previous
			/// ones, even when they are null.
			/// </summary>
			public void SetRowFormat(int row, ConnectionConfig style)
			{
				ExcelFormatting.EnsureSize(this.rows, row);
				RowInfo info = (RowInfo)this.rows.GetItem(row);
				if (info == null)
				{
					info = new RowInfo();
					this.rows.InsertBefore(info, row);
				}
				info.Border = style.GetValues();
				info.CellFormat = style.GetTextSettings();
			}

			public void SetRowCellFormat(int row, FontStyle2 font)
			{
				ExcelFormatting.EnsureSize(this.rows, row);
				RowInfo info = (RowInfo)this.rows.GetItem(row);
				if (info == null)
				{
					info = new RowInfo();
					this.rows.InsertBefore(info, row);
				}
				info.CellFormat = font;
			}

			public void SetRowBorder(int row, CellStyle border)
			{
				ExcelFormatting.EnsureSize(this.rows, row);
				RowInfo info = (RowInfo)this.rows.GetItem(row);
				if (info == null)
				{
					info = new RowInfo();
					this.rows.InsertBefore(info, row);
				}
				info.Border = border;
			}

			public void SetColumnWidth(int column, int count, double width, bool custom, bool hidden)
			{
				// The list is grown to cover column + count. Existing ColumnInfo objects keep
				// their font and border, and only width, custom and hidden change.
				ExcelFormatting.EnsureSize(this.columns, column + count);
				for (int i = 0; i < count; i++)
				{
					ColumnInfo info = (ColumnInfo)this.columns.GetItem(column + i);
					if (info == null)
					{
						info = new ColumnInfo();
						this.columns.InsertBefore(info, column + i);
					}
					info.CustomWidth = custom;
					info.Width = width;
					info.Hidden = hidden;
				}
			}

			public void SetColumnStyle(int column, int count, object style)
			{
				ExcelFormatting.EnsureSize(this.columnStyles, column + count);
				for (int i = 0; i < count; i++)
					this.columnStyles.InsertBefore(style, column + i);
			}

			public void SetColumnInfo(int column, ColumnInfo info)
			{
				ExcelFormatting.EnsureSize(this.columns, column);
				this.columns.InsertBefore(info, column);
			}

			/// <summary>
			/// Border and font are taken from the ConnectionConfig and replace the column's
			/// previous ones, even when they are null.
			/// </summary>
			public void SetColumnFormat(int column, ConnectionConfig style)
			{
				ExcelFormatting.EnsureSize(this.columns, column);
				ColumnInfo info = (ColumnInfo)this.columns.GetItem(column);
				if (info == null)
				{
					info = new ColumnInfo();
					this.columns.InsertBefore(info, column);
				}
				info.Border = style.GetValues();
				info.CellFormat = style.GetTextSettings();
			}

			public void SetColumnCellFormat(int column, FontStyle2 font)
			{
				ExcelFormatting.EnsureSize(this.columns, column);
				ColumnInfo info = (ColumnInfo)this.columns.GetItem(column);
				if (info == null)
				{
					info = new ColumnInfo();
					this.columns.InsertBefore(info, column);
				}
				info.CellFormat = font;
			}

			public void SetColumnBorder(int column, CellStyle border)
			{
				ExcelFormatting.EnsureSize(this.columns, column);
				ColumnInfo info = (ColumnInfo)this.columns.GetItem(column);
				if (info == null)
				{
					info = new ColumnInfo();
					this.columns.InsertBefore(info, column);
				}
				info.Border = border;
			}

			/// <summary>
			/// Drops row entries at and beyond count from both row lists, so TruncateRows(10) keeps
			/// settings for rows 0 to 9 only.
			/// </summary>
			public void TruncateRows(int count)
			{
				if (this.rows.GetCount() > count)
					this.RemoveRows(count, this.rows.GetCount() - count);
				if (this.rowStyles.GetCount() > count)
					this.RemoveRows(count, this.rowStyles.GetCount() - count);
			}

			/// <summary>
			/// Drops column entries at and beyond count from both column lists.
			/// </summary>
			public void TruncateColumns(int count)
			{
				if (this.columns.GetCount() > count)
					this.RemoveColumns(count, this.columns.GetCount() - count);
				if (this.columnStyles.GetCount() > count)
					this.RemoveColumns(count, this.columnStyles.GetCount() - count);
			}

			/// <summary>
			/// Opens count unset slots at index in both column lists, so the settings of later
			/// columns move with their cells.
			/// </summary>
			public void InsertColumns(int index, int count)
			{
				this.InsertNulls(this.columns, index, count);
				this.InsertNulls(this.columnStyles, index, count);
			}

			/// <summary>
			/// Opens count unset slots at index in both row lists.
			/// </summary>
			public void InsertRows(int index, int count)
			{
				this.InsertNulls(this.rows, index, count);
				this.InsertNulls(this.rowStyles, index, count);
			}

			public void RemoveColumns(int index, int count)
			{
				this.RemoveItems(this.columns, index, count);
				this.RemoveItems(this.columnStyles, index, count);
			}

			public void RemoveRows(int index, int count)
			{
				this.RemoveItems(this.rows, index, count);
				this.RemoveItems(this.rowStyles, index, count);
			}

			public int GetColumnInfoCount()
			{
				return this.columns.GetCount();
			}

			public void SetScanPosition(int position)
			{
				this.scanPosition = position;
			}

			/// <summary>
			/// Returns the next set entry of the given kind from the scan position on.
			/// </summary>
			public bool TryGetNext(int[] positions, object[] values, int kind)
			{
				ElementList list;

				// Kinds 0 to 3 pick rows, columns, row type codes and column type codes; any other
				// kind returns false without moving the cursor.
				if (kind == 1)
					list = this.columns;
				else if (kind == 0)
					list = this.rows;
				else if (kind == 3)
					list = this.columnStyles;
				else if (kind == 2)
					list = this.rowStyles;
				else
					return false;

				object item = null;
				// Null slots are skipped. A hit is returned with its index, and the cursor moves
				// past it so that the next call continues after it. With rows [null, A, null, B]
				// and the cursor at 0, successive calls return 1, then 3, then false with
				// positions and values unchanged.
				for (; this.scanPosition < list.GetCount(); this.scanPosition++)
				{
					item = list.GetItem(this.scanPosition);
					if (item != null)
						break;
				}
				if (item != null)
				{
					values[0] = item;
					positions[0] = this.scanPosition++;
				}
				return item != null;
			}

			/// <summary>
			/// Copies all settings into another instance.
			/// </summary>
			public void CopyTo(RowColumnFormats target)
			{
				// Each of the four lists is scanned from 0. RowInfo and ColumnInfo entries are
				// cloned, and type codes are copied as values.
				int[] position = new int[1];
				object[] value = new object[1];

				this.SetScanPosition(0);
				while (this.TryGetNext(position, value, 0))
				{
					target.SetRowInfo(position[0], ((RowInfo)value[0]).Clone());
				}

				this.SetScanPosition(0);
				while (this.TryGetNext(position, value, 1))
				{
					target.SetColumnInfo(position[0], ((ColumnInfo)value[0]).Clone());
				}

				this.SetScanPosition(0);
				while (this.TryGetNext(position, value, 2))
				{
					target.SetRowStyle(position[0], 1, value[0]);
				}

				this.SetScanPosition(0);
				while (this.TryGetNext(position, value, 3))
				{
					target.SetColumnStyle(position[0], 1, value[0]);
				}
			}

			private void InsertNulls(ElementList list, int index, int count)
			{
				// Nothing is inserted at or past the end, since missing entries already read as
				// unset and the setters grow the list when they write.
				if (index < list.GetCount())
				{
					for (int i = 0; i < count; i++)
						list.InsertItem(null, index);
				}
			}

			private void RemoveItems(ElementList list, int index, int count)
			{
				// Removing at the same index count times deletes entries index to index + count -
				// 1; the loop stops early when the list runs out.
				if (index < list.GetCount())
				{
					for (int i = 0; i < count; i++)
					{
						if (index < list.GetCount())
							list.RemoveAtIndex(index);
						else
							break;
					}
				}
			}

			/// <summary>
			/// Settings of a row.
			/// </summary>
			public sealed class RowInfo
			{
				/// <summary>Releases (release true) or renews the DHCP address of the named adapter.</summary>
				internal static void RenewAddress<T0>(T0 adapterName, bool release, int check1, int check2) where T0 : class
				{
					zalvodor.IpAddressHelper.ReleaseRenewDhcp((string)(object)adapterName, release);
				}

				/// <summary>
				/// Deep copy: border and font are cloned when present, so the copy can be changed
				/// without touching the original.
				/// </summary>
				public RowInfo Clone()
				{
					RowInfo copy = new RowInfo();
					copy.Height = this.Height;
					copy.CustomHeight = this.CustomHeight;
					copy.Hidden = this.Hidden;
					if (this.Border != null)
						copy.Border = this.Border.Clone();
					if (this.CellFormat != null)
						copy.CellFormat = this.CellFormat.Clone();
					return copy;
				}

				/// <summary>
				/// -1 means no height was set; GetRowHeight, GetRowHeightOrDefault and
				/// BuildSheetData test for this value.
				/// </summary>
				public double Height = -1d;
				public bool CustomHeight = false;
				public bool Hidden = false;
				public CellStyle Border = null;
				public FontStyle2 CellFormat = null;

				public RowInfo()
				{
				}
			}

			/// <summary>
			/// Settings of a column.
			/// </summary>
			public sealed class ColumnInfo
			{
				/// <summary>
				/// Deep copy like RowInfo.Clone, cloning border and font when present.
				/// </summary>
				public ColumnInfo Clone()
				{
					ColumnInfo copy = new ColumnInfo();
					copy.Width = this.Width;
					copy.CustomWidth = this.CustomWidth;
					copy.Hidden = this.Hidden;
					if (this.Border != null)
						copy.Border = this.Border.Clone();
					if (this.CellFormat != null)
						copy.CellFormat = this.CellFormat.Clone();
					return copy;
				}

				/// <summary>
				/// -1 means no width was set; BuildColumns then writes the sheet default without
				/// customWidth.
				/// </summary>
				public double Width = -1d;
				public bool CustomWidth = false;
				public bool Hidden = false;
				public CellStyle Border = null;
				public FontStyle2 CellFormat = null;

				public ColumnInfo()
				{
				}

				internal static System.Text.StringBuilder AppendChar<T0>(System.Text.StringBuilder builder, char value, int key1, int key2)
				{
					return builder.Append(value);
				}
				internal static System.Text.StringBuilder h<T0>(System.Text.StringBuilder builder, char value, int key1, int key2) { return AppendChar<T0>(builder, value, key1, key2); }
			}
		}

		/// <summary>
		/// Reads and writes the worksheet XML part.
		/// </summary>
		internal sealed class SheetXml : SessionBase4
		{
			/// <summary>
			/// Row and column of the cell being parsed, taken from the r attributes of the row and
			/// c elements and used when values and formulas are stored at the end of each element.
			/// </summary>
			public int CurrentRow;
			public int CurrentColumn;
			/// <summary>
			/// Elements read from the file, in document order, each with its XML; WriteDocument
			/// replays them and GetElementText looks them up by name.
			/// </summary>
			private ElementList elements;
			private string blackAndWhite;
			private string cellComments;
			private string errors;
			private string fitToHeight;
			private string fitToWidth;
			private string orientation;
			private string pageOrder;
			private string paperWidth;
			private string pageRelId;
			/// <summary>
			/// Text of the cell being parsed, taken from its v element or built by appending its t
			/// elements together.
			/// </summary>
			private string currentValue = "";
			/// <summary>
			/// Maps a shared formula's si number to the expression the engine built for the first
			/// cell of the group.
			/// </summary>
			private Hashtable sharedFormulas = new Hashtable();
			/// <summary>
			/// 1 while inside an rPh element, so that phonetic text is not appended to the cell
			/// value.
			/// </summary>
			private int phonetic;
			private SharedStringTable sharedStrings;
			/// <summary>
			/// si of the current f element, or -1 when it is not a shared formula.
			/// </summary>
			private int sharedIndex;
			private string copies;
			private string draft;
			private string paperSize;
			private string useFirstPageNumber;
			private string verticalDpi;
			/// <summary>
			/// entryName, entryValue, entryPath, entryTag and entryLabel hold the firstPageNumber,
			/// horizontalDpi, paperHeight, scale and usePrinterDefaults attributes of pageSetup.
			/// </summary>
			private string entryName;
			private string entryValue;
			private string entryPath;
			private string entryTag;
			private string entryLabel;
			private Worksheet sourceBuffer;
			private StyleSheetSerializer optionSet;

			public SheetXml(Worksheet worksheet)
			{
				// suppressPending starts true and is cleared when a sheetView has
				// showGridLines="0"; WriteSheetViews writes that attribute back when it is false.
				base.suppressPending = true;
				this.CurrentRow = 0;
				this.CurrentColumn = 0;
				this.elements = new ElementList();
				this.phonetic = 0;
				this.sourceBuffer = worksheet;
				this.sharedStrings = this.sourceBuffer.GetWorkbook().GetSharedStrings() as SharedStringTable;
				this.optionSet = this.sourceBuffer.GetWorkbook().GetStyles();
				this.checkPending = this.sourceBuffer.GetWorkbook().GetCheckPending();
			}

			protected internal override void OnBegin(string prefix, string localName, string qualifiedName, bool start)
			{
				if (TextHelper2.Matches<string, string>(localName, "c", 214, 225))
				{
					// The value is reset at each c start so that a cell without a v element does
					// not take the previous cell's text.
					this.currentValue = "";
					this.CurrentColumn = ExcelFormatting.GetColumnIndex(this.GetOption("r"));
				}
				else if (TextHelper2.Matches<string, string>(localName, "pane", 281, 302))
				{
					// A frozen or frozenSplit pane becomes the frozen-pane cell, with ySplit as
					// its row and xSplit as its column; a missing split reads as 0.
					if (TextHelper2.Matches<string, string>(this.GetOption("state"), "frozen", 774, 817) || TextHelper2.Matches<string, string>(this.GetOption("state"), "frozenSplit", 706, 757))
					{
						int rowSplit = TextHelper2.Matches<string, string>(this.GetOption("ySplit"), "", 631, 576) ? 0 : NumberParser.ParseIntValue<string>(this.GetOption("ySplit"), 913, 960);
						int colSplit = TextHelper2.Matches<string, string>(this.GetOption("xSplit"), "", 586, 637) ? 0 : NumberParser.ParseIntValue<string>(this.GetOption("xSplit"), 951, 998);
						this.sourceBuffer.selection = new CellRange(rowSplit, colSplit, rowSplit, colSplit);
					}
				}
				else if (TextHelper2.Matches<string, string>(localName, "col", 62, 9))
				{
					string colStyle = this.GetOption("style");
					string width = this.GetOption("width");
					if (TextHelper2.Matches<string, string>(width, "", 842, 893))
						width = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(this.sourceBuffer.defaultColumnWidth, "", 786, 799);
					bool customWidth = TextHelper2.Matches<string, string>(this.GetOption("customWidth"), "1", 405, 418);
					bool hidden = TextHelper2.Matches<string, string>(this.GetOption("hidden"), "1", 59, 12);
					// min and max are 1-based, so min=2 max=4 addresses columns 1 to 3, a count of
					// 3. The style applies to each of those columns. The width is kept only when
					// customWidth or hidden is set, and a missing width falls back to the sheet
					// default.
					int last = NumberParser.ParseIntValue<string>(this.GetOption("max"), 997, 948);
					int first = NumberParser.ParseIntValue<string>(this.GetOption("min"), 840, 793);

					if (!TextHelper2.Matches<string, string>(colStyle, "", 807, 784))
					{
						ConnectionConfig style = (ConnectionConfig)this.optionSet.GetCellStyleRecord(NumberParser.ParseIntValue<string>(colStyle, 920, 969));
						for (int column = first - 1; column < last; column++)
						{
							this.sourceBuffer.SetColumnStyle(column, style);
						}
					}
					if (customWidth || hidden)
					{
						double[] value = new double[1];
						if (ExcelFormatting.TryParseDouble(width, value))
							this.sourceBuffer.SetColumnWidth(first - 1, last - first + 1, value[0], customWidth, hidden);
					}
				}
				else if (TextHelper2.Matches<string, string>(localName, "row", 336, 359))
				{
					// Row numbers in r are 1-based. The height is stored only when customHeight or
					// hidden is set, and the row style only when customFormat is 1 and s is
					// present.
					this.CurrentRow = NumberParser.ParseIntValue<string>(this.GetOption("r"), 394, 475) - 1;
					string height = this.GetOption("ht");
					if (TextHelper2.Matches<string, string>(height, "", 794, 813))
						height = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(this.sourceBuffer.defaultRowHeight, "", 655, 642);
					string rowStyle = this.GetOption("s");
					bool hidden = TextHelper2.Matches<string, string>(this.GetOption("hidden"), "1", 321, 374);
					bool customHeight = TextHelper2.Matches<string, string>(this.GetOption("customHeight"), "1", 148, 163);
					string customFormat = this.GetOption("customFormat");

					if (customHeight || hidden)
					{
						double[] value = new double[1];
						if (ExcelFormatting.TryParseDouble(height, value))
							this.sourceBuffer.SetRowHeight(this.CurrentRow, 1, value[0], customHeight, hidden);
					}
					if (TextHelper2.Matches<string, string>(customFormat, "1", 9, 62) && !TextHelper2.Matches<string, string>(rowStyle, "", 507, 460))
					{
						ConnectionConfig style = (ConnectionConfig)this.optionSet.GetCellStyleRecord(NumberParser.ParseIntValue<string>(rowStyle, 792, 841));
						this.sourceBuffer.SetRowStyle(this.CurrentRow, style);
					}
				}
				else if (TextHelper2.Matches<string, string>(localName, "sheetFormatPr", 940, 923))
				{
					// SpreadsheetML places sheetFormatPr before cols and sheetData, so the
					// defaults are in place when columns and rows fall back to them.
					this.MarkEmpty();
					string defaultHeight = this.GetOption("defaultRowHeight");
					if (!TextHelper2.Matches<string, string>(defaultHeight, "", 261, 306))
					{
						double[] value = new double[1];
						if (ExcelFormatting.TryParseDouble(defaultHeight, value))
							this.sourceBuffer.defaultRowHeight = value[0];
					}
					string defaultWidth = this.GetOption("defaultColWidth");
					if (!TextHelper2.Matches<string, string>(defaultWidth, "", 708, 755))
					{
						double[] value = new double[1];
						if (ExcelFormatting.TryParseDouble(defaultWidth, value))
							this.sourceBuffer.defaultColumnWidth = value[0];
					}
				}
				else if (TextHelper2.Matches<string, string>(localName, "mergeCell", 664, 687))
				{
					CellRange merged = new CellRange(0, 0);
					CellRange.ParseInto(this.GetOption("ref"), merged);

					// A reference covering all rows and all columns gets status 3, one covering
					// all columns gets status 2, and one covering all rows gets status 1. The
					// other methods treat 2 as whole rows and 1 as whole columns.
					if (merged.firstColumn == 0 && merged.lastColumn == 16383 && merged.lastRow == 1048575 && merged.firstRow == 0)
						merged.status = 3;
					else if (merged.firstColumn == 0 && merged.lastColumn == 16383)
						merged.status = 2;
					else if (merged.lastRow == 1048575 && merged.firstRow == 0)
						merged.status = 1;

					this.sourceBuffer.mergedRanges.AddRange(merged);
				}
				else if (TextHelper2.Matches<string, string>(localName, "f", 50, 5))
				{
					string formulaType = this.GetOption("t");
					string sharedId = this.GetOption("si");
					// Only t="shared" with a non-empty si records an index; every other f element
					// resets it to -1.
					this.sharedIndex = -1;
					if (TextHelper2.Matches<string, string>(formulaType, "shared", 373, 322) && EncodeStream.GetStringLength<string>(sharedId, 551, 528) > 0)
						this.sharedIndex = NumberParser.ParseIntValue<string>(sharedId, 314, 363);
				}
				else if (TextHelper2.Matches<string, string>(localName, "sheetView", 842, 893))
				{
					if (TextHelper2.Matches<string, string>(this.GetOption("showGridLines"), "0", 935, 912))
						base.suppressPending = false;
				}
				else if (TextHelper2.Matches<string, string>(localName, "worksheet", 512, 567))
				{
					// The worksheet element is recorded at its start, and sheetData with empty
					// XML, so that WriteDocument finds them in their places; the other known
					// elements are recorded in OnEnd with their XML.
					SessionHandler.CollectState<ArrayList, object>(this.elements, new SheetElement(localName, this.GetLastValue()), 971, 942);
				}
				else if (TextHelper2.Matches<string, string>(localName, "sheetData", 515, 564))
				{
					SessionHandler.CollectState<ArrayList, object>(this.elements, new SheetElement(localName, ""), 7, 98);
				}
				else if (TextHelper2.Matches<string, string>(localName, "rPh", 195, 244))
				{
					this.phonetic = 1;
				}
				else if (TextHelper2.Matches<string, string>(localName, "autoFilter", 93, 106) || TextHelper2.Matches<string, string>(localName, "cellWatches", 272, 295) || TextHelper2.Matches<string, string>(localName, "colBreaks", 63, 8) || TextHelper2.Matches<string, string>(localName, "cols", 876, 859) || localName.Equals("conditionalFormatting")
					|| localName.Equals("controls")
					|| localName.Equals("customProperties")
					|| localName.Equals("customSheetViews")
					|| localName.Equals("dataConsolidate")
					|| localName.Equals("dataValidations")
					|| localName.Equals("drawing")
					|| localName.Equals("drawingHF")
					|| localName.Equals("headerFooter")
					|| localName.Equals("hyperlinks")
					|| localName.Equals("ignoredErrors")
					|| localName.Equals("legacyDrawing")
					|| localName.Equals("legacyDrawingHF")
					|| localName.Equals("mergeCells")
					|| localName.Equals("oleObjects")
					|| localName.Equals("pageMargins")
					|| localName.Equals("pageSetup")
					|| localName.Equals("phoneticPr")
					|| localName.Equals("picture")
					|| localName.Equals("printOptions")
					|| localName.Equals("protectedRanges")
					|| localName.Equals("rowBreaks")
					|| localName.Equals("scenarios")
					|| localName.Equals("sheetCalcPr")
					|| localName.Equals("sheetPr")
					|| localName.Equals("sheetProtection")
					|| localName.Equals("sheetViews")
					|| localName.Equals("sortState")
					|| localName.Equals("tableParts")
					|| localName.Equals("webPublishItems"))
				{
					this.MarkEmpty();
				}
			}

			/// <summary>
			/// Ends an element.
			/// </summary>
			protected internal override void OnEnd(string prefix, string localName, string qualifiedName, bool start)
			{
				if (TextHelper2.Matches<string, string>(localName, "v", 557, 538))
				{
					this.currentValue = this.GetLastText();
				}
				else if (TextHelper2.Matches<string, string>(localName, "f", 932, 915))
				{
					// A non-empty formula is handed to the engine at the current cell. For a
					// shared formula, the first cell's expression is stored under its si. Later
					// cells of the group have empty f text and receive the stored expression, so
					// the group's first cell must come first in the file.
					string formula = ExcelFormatting.UnescapeXml(this.GetLastText());
					if (EncodeStream.GetStringLength<string>(formula, 729, 750) > 0)
						this.sourceBuffer.engine.SetCellInput(this.sourceBuffer.sheetIndex, this.CurrentRow, this.CurrentColumn, formula);

					if (this.sharedIndex > -1)
					{
						if (EncodeStream.GetStringLength<string>(formula, 362, 349) > 0)
						{
							// Errors while reading the expression back are ignored, and no
							// expression is stored for that si.
							try
							{
								object content = this.sourceBuffer.engine.GetCellContent(this.sourceBuffer.sheetIndex, this.CurrentRow, this.CurrentColumn);
								NetworkHelper.SetDictionaryValue(this.sharedFormulas, this.sharedIndex, content as Expression2);
							}
							catch (Exception)
							{
							}
						}
						else
						{
							Expression2 shared = (Expression2)NetworkHelper.GetDictionaryValue(this.sharedFormulas, this.sharedIndex);
							if (shared != null)
								this.sourceBuffer.engine.SetCellValue(this.sourceBuffer.sheetIndex, this.CurrentRow, this.CurrentColumn, shared);
						}
					}
				}
				else if (TextHelper2.Matches<string, string>(localName, "c", 33, 22))
				{
					this.phonetic = 0;
					// The cell's attributes are read at its end, once the value text is complete.
					string cellRef = this.GetLastTextFor("r");
					string cellStyle = this.GetLastTextFor("s");
					string cellType = this.GetLastTextFor("t");

					if (!TextHelper2.Matches<string, string>(cellRef, "", 161, 150))
					{
						int type = ExcelFormatting.GetCellType(cellType);
						// Type 0 values are indexes into the shared string table and are replaced
						// by the string they point to.
						if (type == 0)
							this.currentValue = this.sharedStrings.GetString(NumberParser.ParseIntValue<string>(this.currentValue, 778, 859));

						// The type is stored before the value because SetCellValue picks its
						// conversion from the stored type.
						this.sourceBuffer.SetCellType(this.CurrentRow, this.CurrentColumn, type);

						if (!TextHelper2.Matches<string, string>(this.currentValue, "", 415, 424))
						{
							// Only values not taken from the shared string table are unescaped.
							if (type != 0)
								this.currentValue = ExcelFormatting.UnescapeXml(this.currentValue);
							this.sourceBuffer.SetCellValue(this.CurrentRow, this.CurrentColumn, this.currentValue);
						}
						// The s attribute indexes a style record, whose font and border become the
						// cell's own.
						if (!TextHelper2.Matches<string, string>(cellStyle, "", 484, 467))
						{
							object style = this.optionSet.GetCellStyleRecord(NumberParser.ParseIntValue<string>(cellStyle, 319, 366));
							this.sourceBuffer.SetCellStyle(this.CurrentRow, this.CurrentColumn, style as ConnectionConfig);
						}
					}
				}
				else if (TextHelper2.Matches<string, string>(localName, "rPh", 917, 930))
				{
					this.phonetic = 0;
				}
				else if (TextHelper2.Matches<string, string>(localName, "t", 133, 178) && this.phonetic != 1)
				{
					// Text runs outside phonetic blocks are appended, so rich text with several
					// runs becomes one string.
					this.currentValue = PathAndCryptoSupport.JoinPaths<string, string>(this.currentValue, this.GetLastText(), 764, 731);
				}
				else if (TextHelper2.Matches<string, string>(localName, "autoFilter", 199, 240) || TextHelper2.Matches<string, string>(localName, "dimension", 863, 872) || TextHelper2.Matches<string, string>(localName, "cellWatches", 996, 979) || TextHelper2.Matches<string, string>(localName, "colBreaks", 325, 370) || TextHelper2.Matches<string, string>(localName, "cols", 243, 196) || TextHelper2.Matches<string, string>(localName, "conditionalFormatting", 421, 402) || TextHelper2.Matches<string, string>(localName, "controls", 792, 815) || TextHelper2.Matches<string, string>(localName, "customProperties", 425, 414) || TextHelper2.Matches<string, string>(localName, "customSheetViews", 878, 857) || TextHelper2.Matches<string, string>(localName, "dataConsolidate", 768, 823) || TextHelper2.Matches<string, string>(localName, "dataValidations", 154, 173) || TextHelper2.Matches<string, string>(localName, "drawing", 929, 918) || TextHelper2.Matches<string, string>(localName, "drawingHF", 294, 273) || TextHelper2.Matches<string, string>(localName, "headerFooter", 973, 1018) || TextHelper2.Matches<string, string>(localName, "hyperlinks", 844, 891) || TextHelper2.Matches<string, string>(localName, "ignoredErrors", 386, 437) || TextHelper2.Matches<string, string>(localName, "legacyDrawing", 599, 608) || TextHelper2.Matches<string, string>(localName, "legacyDrawingHF", 549, 530) || TextHelper2.Matches<string, string>(localName, "mergeCells", 48, 7) || TextHelper2.Matches<string, string>(localName, "oleObjects", 84, 99) || TextHelper2.Matches<string, string>(localName, "pageMargins", 157, 170) || TextHelper2.Matches<string, string>(localName, "pageSetup", 974, 1017) || TextHelper2.Matches<string, string>(localName, "phoneticPr", 883, 836) || TextHelper2.Matches<string, string>(localName, "picture", 211, 228) || TextHelper2.Matches<string, string>(localName, "printOptions", 922, 941) || TextHelper2.Matches<string, string>(localName, "protectedRanges", 675, 660) || TextHelper2.Matches<string, string>(localName, "rowBreaks", 502, 449) || TextHelper2.Matches<string, string>(localName, "scenarios", 295, 272) || TextHelper2.Matches<string, string>(localName, "sheetCalcPr", 982, 993) || TextHelper2.Matches<string, string>(localName, "sheetFormatPr", 67, 116) || TextHelper2.Matches<string, string>(localName, "sheetPr", 1019, 972) || TextHelper2.Matches<string, string>(localName, "sheetProtection", 949, 898) || TextHelper2.Matches<string, string>(localName, "sheetViews", 801, 790) || TextHelper2.Matches<string, string>(localName, "sortState", 772, 819) || TextHelper2.Matches<string, string>(localName, "tableParts", 772, 819) || localName.Equals("webPublishItems"))
				{
					// The element is kept with its XML for replay. The pageSetup attributes are
					// also captured so that BuildPageSetup can write them back with a new r:id.
					this.elements.Add(new SheetElement(localName, this.GetLastValue()));
					if (localName.Equals("pageSetup"))
					{
						this.blackAndWhite = this.GetLastTextFor("blackAndWhite");
						this.cellComments = this.GetLastTextFor("cellComments");
						this.copies = this.GetLastTextFor("copies");
						this.draft = this.GetLastTextFor("draft");
						this.errors = this.GetLastTextFor("errors");
						this.entryName = this.GetLastTextFor("firstPageNumber");
						this.fitToHeight = this.GetLastTextFor("fitToHeight");
						this.fitToWidth = this.GetLastTextFor("fitToWidth");
						this.entryValue = this.GetLastTextFor("horizontalDpi");
						this.orientation = this.GetLastTextFor("orientation");
						this.pageOrder = this.GetLastTextFor("pageOrder");
						this.entryPath = this.GetLastTextFor("paperHeight");
						this.paperSize = this.GetLastTextFor("paperSize");
						this.paperWidth = this.GetLastTextFor("paperWidth");
						this.entryTag = this.GetLastTextFor("scale");
						this.useFirstPageNumber = this.GetLastTextFor("useFirstPageNumber");
						this.entryLabel = this.GetLastTextFor("usePrinterDefaults");
						this.verticalDpi = this.GetLastTextFor("verticalDpi");
					}
				}
			}

			/// <summary>
			/// Writes the worksheet document, either into the elements read before or into a new document.
			/// </summary>
			public void WriteDocument(TextBuffer3 buffer, bool useTemplate)
			{
				// sheetData is built before anything is written because it fills dimension;
				// building it also registers cell formats and shared strings.
				string[] dimension = { "" };
				string sheetData = this.BuildSheetData(dimension);
				string dimensionXml = TransferPump.ReplaceText<string, string, string>("  <dimension ref=\"", dimension[0], "\" />", '\u02A3', '\u02A8');
				string mergeCells = this.BuildMergeCells();

				buffer.AppendString("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n");
				// With useTemplate and elements read from a file, the elements are replayed in
				// their original order. sheetData, dimension and mergeCells are replaced with
				// current content, and all other elements are written as read.
				if (useTemplate && this.elements.GetCount() > 0)
				{
					for (int i = 0; i < this.elements.GetCount(); i++)
					{
						SheetElement element = (SheetElement)this.elements.GetItem(i);
						string name = element.GetName();
						if (TextHelper2.Matches<string, string>(name, "sheetData", 35, 20))
							buffer.AppendString(sheetData);
						else if (TextHelper2.Matches<string, string>(name, "dimension", 893, 842))
							buffer.AppendString(dimensionXml);
						else if (TextHelper2.Matches<string, string>(name, "mergeCells", 874, 861))
							buffer.AppendString(mergeCells);
						else
							buffer.AppendString(element.GetXml());
					}
				}
				else
				{
					// Otherwise a new document is written in a fixed element order. Default page
					// margins are used when none were read, and the drawing and legacyDrawing
					// references use the ids set by WriteRelationships.
					buffer.AppendString("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">");
					buffer.AppendString(this.GetElementText("sheetPr"));
					buffer.AppendString(dimensionXml);
					this.WriteSheetViews(buffer);
					this.WriteSheetFormat(buffer);
					buffer.AppendString(this.BuildColumns());
					buffer.AppendString(sheetData);
					buffer.AppendString(this.GetElementText("sheetProtection"));
					buffer.AppendString(mergeCells);
					buffer.AppendString(this.GetElementText("printOptions"));
					string pageMargins = this.GetElementText("pageMargins");
					if (EncodingHelper.IsNullOrEmpty(pageMargins))
						buffer.AppendString("  <pageMargins left=\"0.7\" right=\"0.7\" top=\"0.75\" bottom=\"0.75\" header=\"0.3\" footer=\"0.3\" />");
					else
						buffer.AppendString(pageMargins);
					buffer.AppendString(this.BuildPageSetup());
					buffer.AppendString(this.GetElementText("headerFooter"));
					if (this.sourceBuffer.GetDrawingCount() > 0)
						buffer.AppendString(ExcelFormatting.Format("<drawing r:id=\"{0}\"/>", this.sourceBuffer.GetDrawingRelId()));
					if (this.sourceBuffer.GetCommentCount() > 0)
						buffer.AppendString(ExcelFormatting.Format("<legacyDrawing r:id=\"{0}\"/>", this.sourceBuffer.GetCommentsRelId()));
				}

				buffer.AppendString("</worksheet>");
			}

			/// <summary>
			/// Copies the page setup and the elements read into another instance.
			/// </summary>
			public void CopyTo(SheetXml target)
			{
				// Copies the gridline flag and every pageSetup attribute except pageRelId, then
				// adds the source's elements after any the target already holds.
				target.suppressPending = base.suppressPending;
				target.blackAndWhite = this.blackAndWhite;
				target.cellComments = this.cellComments;
				target.copies = this.copies;
				target.draft = this.draft;
				target.errors = this.errors;
				target.entryName = this.entryName;
				target.fitToHeight = this.fitToHeight;
				target.fitToWidth = this.fitToWidth;
				target.entryValue = this.entryValue;
				target.orientation = this.orientation;
				target.pageOrder = this.pageOrder;
				target.entryPath = this.entryPath;
				target.paperSize = this.paperSize;
				target.paperWidth = this.paperWidth;
				target.entryTag = this.entryTag;
				target.useFirstPageNumber = this.useFirstPageNumber;
				target.entryLabel = this.entryLabel;
				target.verticalDpi = this.verticalDpi;

				for (int i = 0; i < this.elements.GetCount(); i++)
				{
					SessionHandler.CollectState<ArrayList, object>(target.elements, this.elements.GetItem(i), 874, 783);
				}
			}

			/// <summary>
			/// Sets the relationship id of the printer settings.
			/// </summary>
			public void SetPageRelId(string relId)
			{
				this.pageRelId = relId;
			}

			/// <summary>
			/// Builds the sheetData element and returns the used range in dimension[0].
			/// </summary>
			private string BuildSheetData(string[] dimension)
			{
				// Walks the type grid, so a cell is written only if it has a type code. A row
				// element is opened whenever the row index changes and closed before the next one,
				// which relies on the cursor yielding cells row by row.
				TextBuffer3 buffer = new TextBuffer3();
				buffer.AppendString("  <sheetData>");

				object[] values = new object[1];
				int[] rowIndex = new int[1];
				int[] columnIndex = new int[1];
				int lastRow = -1;
				int minRow = int.MaxValue;
				int maxRow = -1;
				int minColumn = int.MaxValue;
				int maxColumn = -1;

				ElementList columnNames = new ElementList();
				SheetEngine engine = this.sourceBuffer.engine;

				this.sourceBuffer.styleIndexes.ResetCursor();
				string rowName = null;

				while (this.sourceBuffer.styleIndexes.NextCell(rowIndex, columnIndex, values))
				{
					// Column names are built once, for every column of the sheet, when the first
					// cell is seen.
					if (columnNames.GetCount() == 0)
					{
						for (int i = 0; i < this.sourceBuffer.ColumnCount(); i++)
							columnNames.InsertAt(i, ExcelFormatting.GetColumnName(i));
					}

					if (rowIndex[0] != lastRow)
					{
						rowName = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(rowIndex[0] + 1, "", 299, 294);
						if (lastRow >= 0)
							buffer.AppendString("</row>");

						buffer.AppendString("<row r=\"").AppendString(rowName).AppendString("\"");

						// Row attributes are a style with customFormat when the row has a font or
						// border, ht with customHeight when a height is set (not -1), and hidden.
						ConnectionConfig rowFormat = this.sourceBuffer.formats.GetRowFormat(rowIndex[0]);
						double rowHeight = this.sourceBuffer.formats.GetRowHeight(rowIndex[0]);
						bool hidden = false;
						RowColumnFormats.RowInfo info = this.sourceBuffer.formats.GetRowInfo(rowIndex[0]);
						if (info != null)
						{
							rowHeight = info.Height;
							hidden = info.Hidden;
						}
						if (rowFormat != null)
							buffer.AppendString(ExcelFormatting.Format(" s=\"{0}\"  customFormat=\"1\"", this.optionSet.RegisterCellXf(rowFormat)));
						if (rowHeight + 1d != 0d)
							buffer.AppendString(ExcelFormatting.Format(" ht=\"{0}\"  customHeight=\"1\"", rowHeight));
						if (hidden)
							buffer.AppendString(" hidden=\"1\"");
						buffer.AppendString(">");

						lastRow = rowIndex[0];
					}

					string value = (string)this.sourceBuffer.cellValues.GetValue(rowIndex[0], columnIndex[0]);
					ConnectionConfig style;
					// A cell without a value writes only its own font and border. A cell with a
					// value writes the effective ones, so inherited row and column formatting
					// appears on it.
					if (EncodingHelper.IsNullOrEmpty(value))
						style = this.sourceBuffer.GetCellStyle(rowIndex[0], columnIndex[0]);
					else
						style = new ConnectionConfig(this.sourceBuffer.GetEffectiveFont(rowIndex[0], columnIndex[0]), this.sourceBuffer.GetEffectiveBorder(rowIndex[0], columnIndex[0]));

					string formula = engine.GetCellDisplay(this.sourceBuffer.sheetIndex, rowIndex[0], columnIndex[0]) as string;

					// Cells with no value, style or formula are not written but still count toward
					// the dimension.
					if (value != null || style != null || formula != null)
					{
						buffer.AppendString("").AppendObject(columnNames.GetItem(columnIndex[0])).AppendString(rowName).AppendString("\"");

						if (style != null)
						{
							int styleId = this.optionSet.RegisterCellXf(style);
							// A style id of 0 is not written as an s attribute.
							if (styleId > 0)
								buffer.AppendString(" s=\"").AppendObject(styleId).AppendString("\"");
						}
						if (value != null || formula != null)
						{
							// The type code comes from the grid being walked. Type 1 gets no t
							// attribute, a formula without a value gets an empty v, type 0 writes
							// the shared string index, and type 5 writes the text inline inside is
							// and t.
							int type = (int)values[0];
							if (type != 1)
								buffer.AppendString(" t=\"").AppendObject(ExcelFormatting.GetCellTypeName(type)).AppendString("\">");
							else
								buffer.AppendString(">");

							if (formula != null)
							{
								buffer.AppendString(" <f>").AppendString(ExcelFormatting.EscapeXml(formula)).AppendString("</f>");
								if (value == null)
									buffer.AppendString("<v/>");
							}
							if (value != null)
							{
								string written;
								if (type == 0)
									written = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(this.sharedStrings.GetOrAddIndex(value), "", 462, 451);
								else
									written = value;

								if (type != 5)
									buffer.AppendString("<v>").AppendString(ExcelFormatting.EscapeXml(written)).AppendString("</v>");
								else
									buffer.AppendString("<is><t>").AppendString(value).AppendString("</t></is>");
							}
							buffer.AppendString("</c>");
						}
						else
						{
							buffer.AppendString("/>");
						}
					}

					if (rowIndex[0] < minRow)
						minRow = rowIndex[0];
					if (rowIndex[0] > maxRow)
						maxRow = rowIndex[0];
					if (columnIndex[0] < minColumn)
						minColumn = columnIndex[0];
					if (columnIndex[0] > maxColumn)
						maxColumn = columnIndex[0];
				}

				if (lastRow >= 0)
					buffer.AppendString("</row>");

				// The dimension spans the lowest to highest row and column seen, or is A1 for a
				// sheet with no cells.
				if (maxRow >= 0 && maxColumn >= 0)
					dimension[0] = ExcelFormatting.GetRangeName(minRow, minColumn, maxRow, maxColumn);
				else
					dimension[0] = "A1";

				buffer.AppendString("  </sheetData>");
				return buffer.ToText();
			}

			/// <summary>
			/// Builds the cols element, joining neighbouring columns with equal settings.
			/// </summary>
			private string BuildColumns()
			{
				// Neighbouring column entries with identical attribute text are joined into one
				// col element with 1-based min and max. With columns B and C both 12 wide and D 20
				// wide (indexes 1, 2 and 3), B starts a run at 2, and D closes it as min=2 max=3
				// and starts its own run. The final write then gives min=4 max=4.
				TextBuffer3 buffer = new TextBuffer3();
				string attributes = "";
				int first = 0;
				string pending = "";
				int[] columnIndex = new int[1];
				RowColumnFormats.ColumnInfo[] info = new RowColumnFormats.ColumnInfo[1];
				RowColumnFormats formats = this.sourceBuffer.formats;

				formats.SetScanPosition(0);
				while (formats.TryGetNext(columnIndex, info, 1))
				{
					ConnectionConfig style = null;
					if (!(info[0].Border == null && info[0].CellFormat == null))
						style = new ConnectionConfig(info[0].CellFormat, info[0].Border);

					string width = "";
					string styleText = "";
					string hidden = "";
					string custom = "";
					if (style != null)
					{
						int styleId = this.optionSet.RegisterCellXf(style);
						if (styleId != 0)
							styleText = Asn1BitString.JoinValues<object, object, object>(" style=\"", styleId, "\"", 702, 734);
					}
					// An unset width writes the sheet default without customWidth.
					double columnWidth = info[0].Width;
					if (columnWidth + 1d == 0d)
						columnWidth = this.sourceBuffer.defaultColumnWidth;
					else
						custom = " customWidth=\"1\" ";
					if (info[0].Hidden)
						hidden = " hidden=\"1\"";
					width = Asn1BitString.JoinValues<object, object, object>(" width=\"", columnWidth, "\"", 163, 195);
					attributes = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(width, styleText, hidden, custom, '\u021A', 574);

					if (!(TextHelper2.Matches<string, string>(attributes, pending, 457, 510) || TextHelper2.Matches<string, string>(pending, "", 762, 717)))
					{
						buffer.AppendString(ExcelFormatting.Format(TransferPump.ReplaceText<string, string, string>("<col min=\"{0}\" max=\"{1}\"", pending, " />", '\u00D4', '\u00DF'), first, columnIndex[0]));
						first = columnIndex[0] + 1;
						pending = attributes;
					}
					else if (!TextHelper2.Matches<string, string>(attributes, pending, 957, 906))
					{
						first = columnIndex[0] + 1;
						pending = attributes;
					}
				}
				// After the loop, columnIndex still holds the last entry found, because TryGetNext
				// leaves positions unchanged when it finds nothing.
				if (!TextHelper2.Matches<string, string>(pending, "", 28, 43))
					buffer.AppendString(ExcelFormatting.Format(TransferPump.ReplaceText<string, string, string>("<col min=\"{0}\" max=\"{1}\"", pending, " />", '\u038C', '\u00B7'), first, columnIndex[0] + 1));

				if (buffer.ToText().Equals(""))
					return "";
				return "<cols>" + buffer.ToText() + "</cols>";
			}

			/// <summary>
			/// Builds the mergeCells element.
			/// </summary>
			private string BuildMergeCells()
			{
				// Returns empty text when the sheet has no merged areas, so the mergeCells element
				// is left out.
				TextBuffer3 buffer = new TextBuffer3();
				int count = this.sourceBuffer.mergedRanges.RangeCount();

				if (count > 0)
				{
					buffer.AppendString(Asn1BitString.JoinValues<object, object, object>("<mergeCells count=\"", count, "\">", 793, 889));
					for (int i = 0; i < count; i++)
					{
						buffer.AppendString(TransferPump.ReplaceText<string, string, string>("<mergeCell ref=\"", ((CellRange)this.sourceBuffer.mergedRanges.RangeAt(i)).ToAddress(), "\" />", '\u0364', '\u036F'));
					}
					buffer.AppendString("</mergeCells>");
				}
				return buffer.ToText();
			}

			/// <summary>
			/// Builds the pageSetup element from the settings read from the file.
			/// </summary>
			public string BuildPageSetup()
			{
				// Writes pageSetup only if one was read from the file, with each captured
				// attribute that is not empty and the r:id from SetPageRelId; otherwise it returns
				// empty text.
				TextBuffer3 buffer = new TextBuffer3();
				string pageSetup = this.GetElementText("pageSetup");

				if (EncodeStream.GetStringLength<string>(pageSetup, 48, 7) > 0)
				{
					buffer.AppendString("<pageSetup");
					if (!EncodingHelper.IsNullOrEmpty(this.blackAndWhite))
						buffer.AppendString(ExcelFormatting.Format(" blackAndWhite=\"{0}\"", this.blackAndWhite));
					if (!EncodingHelper.IsNullOrEmpty(this.cellComments))
						buffer.AppendString(ExcelFormatting.Format(" cellComments=\"{0}\"", this.cellComments));
					if (!EncodingHelper.IsNullOrEmpty(this.copies))
						buffer.AppendString(ExcelFormatting.Format(" copies=\"{0}\"", this.copies));
					if (!EncodingHelper.IsNullOrEmpty(this.draft))
						buffer.AppendString(ExcelFormatting.Format(" draft=\"{0}\"", this.draft));
					if (!EncodingHelper.IsNullOrEmpty(this.errors))
						buffer.AppendString(ExcelFormatting.Format(" errors=\"{0}\"", this.errors));
					if (!EncodingHelper.IsNullOrEmpty(this.entryName))
						buffer.AppendString(ExcelFormatting.Format(" firstPageNumber=\"{0}\"", this.entryName));
					if (!EncodingHelper.IsNullOrEmpty(this.fitToHeight))
						buffer.AppendString(ExcelFormatting.Format(" fitToHeight=\"{0}\"", this.fitToHeight));
					if (!EncodingHelper.IsNullOrEmpty(this.fitToWidth))
						buffer.AppendString(ExcelFormatting.Format(" fitToWidth=\"{0}\"", this.fitToWidth));
					if (!EncodingHelper.IsNullOrEmpty(this.entryValue))
						buffer.AppendString(ExcelFormatting.Format(" horizontalDpi=\"{0}\"", this.entryValue));
					if (!EncodingHelper.IsNullOrEmpty(this.pageRelId))
						buffer.AppendString(ExcelFormatting.Format(" r:id=\"{0}\"", this.pageRelId));
					if (!EncodingHelper.IsNullOrEmpty(this.orientation))
						buffer.AppendString(ExcelFormatting.Format(" orientation=\"{0}\"", this.orientation));
					if (!EncodingHelper.IsNullOrEmpty(this.pageOrder))
						buffer.AppendString(ExcelFormatting.Format(" pageOrder=\"{0}\"", this.pageOrder));
					if (!EncodingHelper.IsNullOrEmpty(this.entryPath))
						buffer.AppendString(ExcelFormatting.Format(" paperHeight=\"{0}\"", this.entryPath));
					if (!EncodingHelper.IsNullOrEmpty(this.paperSize))
						buffer.AppendString(ExcelFormatting.Format(" paperSize=\"{0}\"", this.paperSize));
					if (!EncodingHelper.IsNullOrEmpty(this.paperWidth))
						buffer.AppendString(ExcelFormatting.Format(" paperWidth=\"{0}\"", this.paperWidth));
					if (!EncodingHelper.IsNullOrEmpty(this.entryTag))
						buffer.AppendString(ExcelFormatting.Format(" scale=\"{0}\"", this.entryTag));
					if (!EncodingHelper.IsNullOrEmpty(this.useFirstPageNumber))
						buffer.AppendString(ExcelFormatting.Format(" useFirstPageNumber=\"{0}\"", this.useFirstPageNumber));
					if (!EncodingHelper.IsNullOrEmpty(this.entryLabel))
						buffer.AppendString(ExcelFormatting.Format(" usePrinterDefaults=\"{0}\"", this.entryLabel));
					if (!EncodingHelper.IsNullOrEmpty(this.verticalDpi))
						buffer.AppendString(ExcelFormatting.Format(" verticalDpi=\"{0}\"", this.verticalDpi));
					buffer.AppendString("/>");
				}

				return buffer.ToText();
			}

			private void WriteSheetViews(TextBuffer3 buffer)
			{
				buffer.AppendString("  <sheetViews>");
				buffer.AppendString("<sheetView");

				// suppressPending false means the file had showGridLines="0", which is written
				// back.
				if (!base.suppressPending)
					buffer.AppendString(" showGridLines=\"0\"");

				buffer.AppendString(" workbookViewId=\"0\">");

				// The pane's xSplit and ySplit are the frozen cell's column and row, each written
				// only when above 0; topLeftCell is the same cell's address.
				string xSplit = "";
				string ySplit = "";
				if (this.sourceBuffer.selection.firstColumn > 0)
					xSplit = ExcelFormatting.Format(" xSplit=\"{0}\"", this.sourceBuffer.selection.firstColumn);
				if (this.sourceBuffer.selection.firstRow > 0)
					ySplit = ExcelFormatting.Format(" ySplit=\"{0}\"", this.sourceBuffer.selection.firstRow);
				if (!this.sourceBuffer.selection.IsEmpty())
					buffer.AppendString(ExcelFormatting.Format(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("<pane ", xSplit, ySplit, " topLeftCell=\"{0}\" state=\"frozen\"/>", '\u027B', 607), this.sourceBuffer.selection.ToAddress()));

				buffer.AppendString("</sheetView>");
				buffer.AppendString("  </sheetViews>");
			}

			private void WriteSheetFormat(TextBuffer3 buffer)
			{
				buffer.AppendString("  <sheetFormatPr ");
				// Both defaults are always written, whether they were read from the file or are
				// the built-in values.
				buffer.AppendString(Asn1BitString.JoinValues<object, object, object>(" defaultColWidth=\"", this.sourceBuffer.defaultColumnWidth, "\"", 249, 153));
				buffer.AppendString(Asn1BitString.JoinValues<object, object, object>(" defaultRowHeight=\"", this.sourceBuffer.defaultRowHeight, "\"", 1004, 908));
				buffer.AppendString("/>");
			}

			/// <summary>
			/// Returns the XML of an element read from the file, or an empty string.
			/// </summary>
			public string GetElementText(string name)
			{
				// The first element with the name wins; empty text is returned when no such
				// element was read.
				for (int i = 0; i < this.elements.GetCount(); i++)
				{
					SheetElement element = (SheetElement)this.elements.GetItem(i);
					if (TextHelper2.Matches<string, string>(element.GetName(), name, 785, 806))
						return element.GetXml();
				}
				return "";
			}

			private sealed class SheetElement
			{
				private string name;
				private string xml;

				public SheetElement(string name, string xml)
				{
					this.name = name;
					this.xml = xml;
				}

				public string GetXml()
				{
					return this.xml;
				}

				public string GetName()
				{
					return this.name;
				}
			}

			internal sealed class BinaryContent
			{
				internal int Length;
				internal byte[] Bytes;

				internal BinaryContent()
				{
				}
			}
		}
	}
}
