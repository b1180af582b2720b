using System;
using System.Collections;
using System.IO;
using System.Text;

namespace QuadeRix
{
	/// <summary>
	/// An Excel (xlsx) workbook: its worksheets, shared strings, styles and calculation engine,
	/// read from and written to the package through ArchiveWriter. Its operations work on the
	/// active sheet and on the current range (a cell reference, GetReference/SetReference). The member names are
	/// the ones PropertyBridge, Worksheet, RowMatcher and TK call.
	/// </summary>
	internal sealed class WorkbookDocument : ILogger
	{
		private readonly ElementList sheets = new ElementList();
		private readonly SheetEngine engine;
		private SharedStringTable sharedStrings = new SharedStringTable();
		private StyleSheetSerializer styles = NewStyles();
		private ArchiveWriter package;
		private Hashtable sheetParts = new Hashtable(), loaded = new Hashtable();
		private string fileName = "", tempFile;
		private string logPath = "";
		private string reference = "A1";
		private int active;
		private int selected;
		private int nextSheetId = 1;
		private int dpi = 96;
		private int cellType;
		private bool checkPending = true, loadAll = true, insertWithFormat = true, nullAsEmpty = true;
		private bool closeInput = true, closeOutput = true, copyStyle = true, directCopy, sharedText = true;

		public WorkbookDocument()
		{
			this.engine = new SheetEngine(this);
			this.AddSheet("Sheet1");
		}

		// The host that receives formula errors and custom function calls.
		public void SetHost(IFactory host) { this.engine.ReportIssue(host); }

		public SheetEngine GetEngine() { return this.engine; }
		public object GetSharedStrings() { return this.sharedStrings; }
		public StyleSheetSerializer GetStyles() { return this.styles; }

		// Sheets: the count, a sheet and its name by position, the active sheet.
		public int GetSheetCount() { return this.sheets.Count; }
		public Worksheet GetSheet(int index) { return (Worksheet)this.sheets[index]; }
		public string GetSheetName(int index) { return this.GetSheet(index).GetSheetName(); }
		public Worksheet GetActiveSheet() { return this.GetSheet(this.active); }
		public int GetActiveIndex() { return this.active; }

		public void SetActiveIndex(int index)
		{
			if (index < 0 || index >= this.sheets.Count)
				throw new ConnectionException(553, "Invalid sheet index: " + index);
			this.active = index;
		}

		public void SetActiveSheet(string name)
		{
			for (int i = 0; i < this.sheets.Count; i++)
			{
				if (EncodingHelper.EqualsIgnoreCaseText(name, this.GetSheetName(i)))
				{
					this.active = i;
					return;
				}
			}
			throw new ConnectionException(553, "Sheet not exist: " + name);
		}

		public void AddSheet(string name)
		{
			Worksheet sheet = new Worksheet(this, name, this.nextSheetId++);
			sheet.SetKeepNulls(this.nullAsEmpty);
			this.sheets.Add(sheet);
		}

		public void RemoveSheet(string name)
		{
			this.SetActiveSheet(name);
			this.RemoveSheetAt(this.active);
		}

		public void RemoveSheetAt(int index)
		{
			if (this.sheets.Count < 2)
				throw new ConnectionException(553, "A workbook must contain at least one sheet.");
			this.engine.RemoveRow(this.GetSheet(index).GetSheetIndex());
			this.sheets.RemoveAt(index);
			this.active = Math.Min(this.active, this.sheets.Count - 1);
		}

		// Sets the number of sheets, adding SheetN sheets or removing the last ones.
		public void SetSheetCount(int count)
		{
			while (this.sheets.Count < count)
				this.AddSheet("Sheet" + (this.sheets.Count + 1));
			while (this.sheets.Count > Math.Max(count, 1))
				this.RemoveSheetAt(this.sheets.Count - 1);
		}

		// The sheet chosen for loading alone (LoadSelectedSheet).
		public int GetSelectedSheet() { return this.selected; }
		public void SetSelectedSheet(int index) { this.selected = index; }
		public void SetSheetRowCount(int index, int rows) { this.GetSheet(index).SetRowCount(rows); }

		// Rows and columns of the active sheet.
		public void SetRowCount(int count) { this.GetActiveSheet().SetRowCount(count); }
		public void SetColumnCount(int count) { this.GetActiveSheet().SetColumnCount(count); }
		public void InsertRows(int index, int count) { this.GetActiveSheet().InsertRows(index, count); }
		public void InsertColumns(int index, int count) { this.GetActiveSheet().InsertColumns(index, count); }
		public void RemoveRow(int index) { this.GetActiveSheet().RemoveRows(index, 1); }

		// The current range, set as a reference, a cell or a box.
		public string GetReference() { return this.reference; }
		public void SetReference(string cell) { this.reference = CellRange.Parse(cell).ToAddress(); }
		public void SetReference(int row, int column) { this.reference = new CellRange(row, column).ToAddress(); }
		public void SetReference(int firstRow, int firstColumn, int lastRow, int lastColumn) { this.reference = new CellRange(firstRow, firstColumn, lastRow, lastColumn).ToAddress(); }
		public void RemoveColumns(int index, int count) { this.GetActiveSheet().RemoveColumns(index, count); }
		private CellRange Current() { return CellRange.Parse(this.reference); }

		// The current range's value, type, number format, text and style.
		public object GetCellValue() { CellRange r = this.Current(); return this.GetActiveSheet().GetCellValueText(r.firstRow, r.firstColumn); }
		public string GetFormattedValue() { CellRange r = this.Current(); return this.GetActiveSheet().FormatValue(r.firstRow, r.firstColumn); }
		public int GetCellType() { return this.cellType; }
		public void SetCellType(int type) { this.cellType = type; }

		public void SetCellValue(string value)
		{
			CellRange r = this.Current();
			if (this.cellType == 4)
			{
				this.engine.SetCellFormula(this.GetActiveSheet().GetSheetIndex(), r.firstColumn, r.firstRow, value);
				return;
			}
			this.GetActiveSheet().FillRange(r, value);
			this.GetActiveSheet().SetRangeStyleIndex(r, this.cellType);
		}

		public object GetNumberFormat() { return this.GetActiveSheet().GetNumberFormat(this.Current()); }
		public void SetNumberFormat(string format) { this.GetStyle().SetNumberFormat(format); }
		public StyleSettings GetStyle() { return this.GetActiveSheet().GetRange(this.Current()); }
		public void SetStyle(StyleSettings style) { this.GetActiveSheet().ApplyStyle(this.Current(), style.GetConfig()); }
		public string GetFormatCategory() { return StyleSheetSerializer.GetFormatCategory(this.GetActiveSheet().GetNumberFormat(this.Current())); }
		public bool HasCellFormat() { return this.GetActiveSheet().HasCellFormat(this.Current()); }
		public bool HasRowFormat() { return this.GetActiveSheet().HasRowFormat(this.Current()); }
		public bool HasColumnFormat() { return this.GetActiveSheet().HasColumnFormat(this.Current()); }

		// Evaluates a formula at the current cell of the active sheet.
		public object EvaluateFormula(string formula)
		{
			CellRange r = this.Current();
			return this.engine.EvaluateFormula(this.GetActiveSheet().GetSheetIndex(), r.firstColumn, r.firstRow, formula);
		}

		public void SetFormula(string formula)
		{
			CellRange r = this.Current();
			this.engine.SetCellFormula(this.GetActiveSheet().GetSheetIndex(), r.firstColumn, r.firstRow, formula);
		}

		// Comments of the current range.
		public string GetComment() { return this.GetActiveSheet().GetCommentText(this.Current()); }
		public bool HasComment() { return this.GetActiveSheet().HasComment(this.Current()); }
		public void RemoveComment() { this.GetActiveSheet().RemoveComment(this.Current()); }

		// Merged ranges of the active sheet.
		public int GetMergedRangeCount() { return this.GetActiveSheet().MergedRangeCount(); }
		public string GetMergedRange(int index) { return this.GetActiveSheet().GetMergedRange(index).ToAddress(); }

		public void AutoFitColumns() { this.GetActiveSheet().AutoFitColumns(this.Current()); }
		public void AutoFitRows() { this.GetActiveSheet().AutoFitRows(this.Current()); }

		// Copies the current range of the active sheet to the given sheet, row and column: with its
		// values (CopyValues), or only its formats (CopyFormats).
		public void CopyValues(int sheet, int row, int column) { this.CopyCurrent(sheet, row, column, true); }
		public void CopyFormats(int sheet, int row, int column) { this.CopyCurrent(sheet, row, column, false); }

		private void CopyCurrent(int sheet, int row, int column, bool values)
		{
			CellRange from = this.Current();
			CellRange to = new CellRange(row, column, row + from.RowCount() - 1, column + from.ColumnCount() - 1);
			this.GetSheet(sheet).CopyRange(this.GetActiveSheet(), from, to, values, values && !this.copyStyle);
		}

		public string GetUsedRange() { return this.GetActiveSheet().GetUsedRangeAddress(); }

		public string GetUsedRanges()
		{
			StringBuilder all = new StringBuilder();
			for (int i = 0; i < this.sheets.Count; i++)
			{
				if (i > 0) all.Append(';');
				all.Append(this.GetSheetName(i)).Append('!').Append(this.GetSheet(i).GetUsedRangeAddress());
			}
			return all.ToString();
		}

		// Whether a row of the active sheet's used range is empty.
		public bool HasBlankRow()
		{
			CellRange used = CellRange.Parse(this.GetActiveSheet().GetUsedRangeAddress());
			for (int row = used.firstRow; row <= used.lastRow; row++)
			{
				if (this.GetActiveSheet().IsRangeBlank(new CellRange(row, used.firstColumn, row, used.lastColumn)))
					return true;
			}
			return false;
		}

		// The last column with a value in a row, the last row with a value in a column; -1 if none.
		public int GetLastColumn(int row)
		{
			for (int column = this.GetActiveSheet().ColumnCount() - 1; column >= 0; column--)
				if (this.GetActiveSheet().GetCellValue(row, column) != null) return column;
			return -1;
		}

		public int GetLastRow(int column)
		{
			for (int row = this.GetActiveSheet().RowCount() - 1; row >= 0; row--)
				if (this.GetActiveSheet().GetCellValue(row, column) != null) return row;
			return -1;
		}

		// Named ranges: "name=reference" to add, a name to read or remove.
		public string GetNamedRange(string name) { return this.engine.GetNamedText(name); }
		public void RemoveNamedRange(string name) { this.engine.RemoveName(name); }

		public void AddNamedRange(string definition)
		{
			int eq = definition.IndexOf('=');
			if (eq <= 0)
				throw new ConnectionException(553, "Named range must be given as name=reference: " + definition);
			this.engine.DefineName(definition.Substring(0, eq).Trim(), definition.Substring(eq + 1).Trim(), true);
		}

		public string GetNamedRanges()
		{
			ElementList names = new ElementList(), refs = new ElementList();
			this.engine.CollectNamedReferences(names, refs);
			StringBuilder list = new StringBuilder();
			for (int i = 0; i < names.Count; i++)
				list.Append(i > 0 ? ";" : "").Append(names[i]).Append('=').Append(refs[i]);
			return list.ToString();
		}

		public void Recalculate(bool full) { this.engine.RecalculateAll(full); }

		// The formula parser's log file.
		public void SetLogFile(string path)
		{
			this.logPath = path;
			this.engine.ApplyChange(EncodingHelper.IsNullOrEmpty(path) ? null : this);
		}

		public void Write(string text) { File.AppendAllText(this.logPath, text); }

		// Printer settings: copied from another sheet; the page setup of the active sheet.
		public void CopyPrintSetup(int index) { this.GetSheet(index).CopyPrintSetupTo(this.GetActiveSheet()); }
		public string GetSheetPropertiesXml() { return this.GetActiveSheet().GetSheetPropertiesXml(); }

		// Options.
		public int GetDpi() { return this.dpi; }
		public void SetDpi(int value) { this.dpi = value; }
		public int F() { return (7 * this.dpi + 48) / 96; }
		public bool GetCheckPending() { return this.checkPending; }
		public void SetCheckPending(bool value) { this.checkPending = value; }
		public bool GetLoadAll() { return this.loadAll; }
		public void SetLoadAll(bool value) { this.loadAll = value; }
		public bool GetInsertWithFormat() { return this.insertWithFormat; }
		public void SetInsertWithFormat(bool value) { this.insertWithFormat = value; }
		public bool GetNullAsEmpty() { return this.nullAsEmpty; }
		public bool GetCloseInput() { return this.closeInput; }
		public void SetCloseInput(bool value) { this.closeInput = value; }
		public string GetCloseOutput() { return this.closeOutput ? "true" : "false"; }
		public void SetCloseOutput(bool value) { this.closeOutput = value; }
		public bool GetCopyStyle() { return this.copyStyle; }
		public void SetCopyStyle(bool value) { this.copyStyle = value; }
		public bool GetDirectCopy() { return this.directCopy; }
		public void SetDirectCopy(bool value) { this.directCopy = value; }
		public bool GetSharedText() { return this.sharedText; }
		public void SetSharedText(bool value) { this.sharedText = value; }

		public void SetNullAsEmpty(bool value)
		{
			this.nullAsEmpty = value;
			for (int i = 0; i < this.sheets.Count; i++)
				this.GetSheet(i).SetKeepNulls(value);
		}

		/// <summary>
		/// Copies the sheet of the given name from another workbook to the end of this one.
		/// </summary>
		public void CopySheetFrom(string name, WorkbookDocument source)
		{
			if (source == null)
				throw new ConnectionException(553, "No template workbook is loaded.");
			source.SetActiveSheet(name);
			this.AddSheet(name);
			source.GetActiveSheet().CopyTo(this.GetSheet(this.sheets.Count - 1));
		}

		/// <summary>
		/// Drops every sheet, name and string; the workbook has one empty sheet again.
		/// </summary>
		public void Clear()
		{
			this.Close();
			this.sheets.Clear();
			this.engine.Reset();
			this.sharedStrings.Reset();
			this.styles = NewStyles();
			this.sheetParts.Clear();
			this.loaded.Clear();
			this.fileName = "";
			this.active = 0;
			this.AddSheet("Sheet1");
		}

		#region package
		public string GetFileName() { return this.fileName; }

		/// <summary>
		/// Opens a workbook file: the sheet list and names, shared strings, styles and the sheets
		/// (all, or with LoadAllSheet off only the selected one).
		/// </summary>
		public void Open(string path)
		{
			this.Clear();
			this.fileName = path;
			this.package = new ArchiveWriter();
			this.package.SaveToFile(path);
			PartReader rels = this.ReadPart("xl/_rels/workbook.xml.rels");
			PartReader book = this.ReadPart("xl/workbook.xml");
			if (book == null)
				throw new ConnectionException(553, "Not a workbook: " + path);
			if (this.package.CanWrite("xl/sharedStrings.xml"))
				this.sharedStrings.Configure(this.package.CreateProgressWriter("xl/sharedStrings.xml"));
			if (this.package.CanWrite("xl/styles.xml"))
			{
				this.styles = new StyleSheetSerializer();
				this.styles.Configure(this.package.CreateProgressWriter("xl/styles.xml"));
			}
			this.engine.SuppressEvents = book.Date1904;
			this.sheets.Clear();
			for (int i = 0; i < book.Names.Count; i++)
			{
				this.AddSheet((string)book.Names[i]);
				string target = rels == null ? null : (string)rels.Targets[book.Ids[i]];
				this.sheetParts[i] = target == null ? "xl/worksheets/sheet" + (i + 1) + ".xml" : "xl/" + target.TrimStart('/').Replace("xl/", "");
			}
			if (this.sheets.Count == 0)
				this.AddSheet("Sheet1");
			for (int i = 0; i < book.DefinedNames.Count; i++)
				this.engine.DefineName((string)book.DefinedNames[i], (string)book.DefinedValues[i], true);
			for (int i = 0; i < this.sheets.Count; i++)
				if (this.loadAll || i == this.selected)
					this.LoadSheet(i);
			this.engine.RecalculateRows(false);
		}

		// Loads one sheet of the open file.
		public void LoadSheet(int index)
		{
			if (this.package == null)
				throw new ConnectionException(553, "No workbook is open.");
			string part = (string)this.sheetParts[index];
			if (part == null || !this.package.CanWrite(part))
				return;
			Worksheet sheet = this.GetSheet(index);
			this.loaded[index] = true;
			sheet.AddDrawing(this.package.CreateProgressWriter(part));
			int slash = part.LastIndexOf('/');
			sheet.WriteRelatedParts(this.package, part.Substring(0, slash) + "/_rels" + part.Substring(slash) + ".rels");
		}

		// Opens a workbook from a stream (through a temporary file, removed when the workbook closes).
		public void Open(StreamWrapper input)
		{
			string temp = Path.GetTempFileName();
			using (FileStream file = File.Create(temp))
				((Stream)input).CopyTo(file);
			if (this.closeInput)
				((Stream)input).Close();
			this.Open(temp);
			this.fileName = "";
			this.tempFile = temp;
		}

		// Writes the workbook to a stream.
		public void Save(StreamWrapper output)
		{
			ArchiveWriter archive = new ArchiveWriter();
			archive.AddStream(output);
			archive.SetCloseStreamAfterCompress(this.closeOutput);
			this.Save(archive);
		}

		// Makes the given sheet active and writes the workbook back to the file it was opened from;
		// sheets not loaded yet are loaded first, so none is lost.
		public void SaveSheet(int index)
		{
			if (EncodingHelper.IsNullOrEmpty(this.fileName))
				throw new ConnectionException(553, "No workbook file is open.");
			this.SetActiveIndex(index);
			for (int i = 0; i < this.sheets.Count; i++)
				if (this.package != null && this.loaded[i] == null)
					this.LoadSheet(i);
			string path = this.fileName;
			this.Close();
			File.Delete(path);
			ArchiveWriter archive = new ArchiveWriter();
			archive.WriteToFile(path);
			this.Save(archive);
		}

		private void Save(ArchiveWriter archive)
		{
			StringBuilder types = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Default Extension=\"vml\" ContentType=\"application/vnd.openxmlformats-officedocument.vmlDrawing\"/><Default Extension=\"bin\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.printerSettings\"/>");
			types.Append("<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/><Override PartName=\"/xl/sharedStrings.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml\"/>");
			StringBuilder book = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">");
			book.Append(this.engine.SuppressEvents ? "<workbookPr date1904=\"1\"/>" : "<workbookPr/>").Append("<sheets>");
			StringBuilder rels = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
			for (int i = 0; i < this.sheets.Count; i++)
			{
				Worksheet sheet = this.GetSheet(i);
				int number = i + 1;
				sheet.WriteRelationships(archive, number);
				TextBuffer3 xml = new TextBuffer3();
				sheet.WriteSheetXml(xml, false);
				archive.AddEntry("xl/worksheets/sheet" + number + ".xml", Encoding.UTF8.GetBytes(xml.ToText()));
				types.Append("<Override PartName=\"/xl/worksheets/sheet").Append(number).Append(".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>");
				if (sheet.GetCommentCount() > 0)
					types.Append("<Override PartName=\"/xl/comments").Append(number).Append(".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.comments+xml\"/>");
				if (sheet.GetDrawingCount() > 0)
					types.Append("<Override PartName=\"/xl/drawings/drawing").Append(number).Append(".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.drawing+xml\"/>");
				book.Append("<sheet name=\"").Append(ExcelFormatting.EscapeXml(sheet.GetSheetName())).Append("\" sheetId=\"").Append(number).Append("\" r:id=\"rId").Append(number).Append("\"/>");
				rels.Append("<Relationship Id=\"rId").Append(number).Append("\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet").Append(number).Append(".xml\"/>");
			}
			book.Append("</sheets>");
			ElementList names = new ElementList(), refs = new ElementList();
			this.engine.CollectNamedReferences(names, refs);
			if (names.Count > 0)
			{
				book.Append("<definedNames>");
				for (int i = 0; i < names.Count; i++)
					book.Append("<definedName name=\"").Append(ExcelFormatting.EscapeXml((string)names[i])).Append("\">").Append(ExcelFormatting.EscapeXml((string)refs[i])).Append("</definedName>");
				book.Append("</definedNames>");
			}
			book.Append("</workbook>");
			int n = this.sheets.Count;
			rels.Append("<Relationship Id=\"rId").Append(n + 1).Append("\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles\" Target=\"styles.xml\"/>");
			rels.Append("<Relationship Id=\"rId").Append(n + 2).Append("\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings\" Target=\"sharedStrings.xml\"/></Relationships>");
			types.Append("</Types>");
			archive.AddEntry("[Content_Types].xml", Encoding.UTF8.GetBytes(types.ToString()));
			archive.AddEntry("_rels/.rels", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>"));
			archive.AddEntry("xl/workbook.xml", Encoding.UTF8.GetBytes(book.ToString()));
			archive.AddEntry("xl/_rels/workbook.xml.rels", Encoding.UTF8.GetBytes(rels.ToString()));
			archive.AddEntry("xl/styles.xml", Encoding.UTF8.GetBytes(this.styles.GetLastRaw()));
			archive.AddEntry("xl/sharedStrings.xml", Encoding.UTF8.GetBytes(this.sharedStrings.GetLastText()));
			archive.DisableProgressEvents();
		}

		private void Close()
		{
			if (this.package != null)
				this.package.Shutdown();
			this.package = null;
			if (this.tempFile != null)
			{
				try { File.Delete(this.tempFile); } catch (IOException) { }
				this.tempFile = null;
			}
		}

		// The styles of a new workbook: the default cell format.
		private static StyleSheetSerializer NewStyles()
		{
			StyleSheetSerializer styles = new StyleSheetSerializer();
			styles.AppendDefaultCellXf();
			return styles;
		}

		private PartReader ReadPart(string name)
		{
			if (!this.package.CanWrite(name))
				return null;
			PartReader reader = new PartReader();
			reader.Configure(this.package.CreateProgressWriter(name));
			return reader;
		}

		/// <summary>
		/// Reads the sheet list, defined names and date system of workbook.xml, and the targets
		/// of its relationships part.
		/// </summary>
		private sealed class PartReader : SessionBase4
		{
			internal ElementList Names = new ElementList(), Ids = new ElementList();
			internal ElementList DefinedNames = new ElementList(), DefinedValues = new ElementList();
			internal Hashtable Targets = new Hashtable();
			internal bool Date1904;
			private string definedName;

			protected internal override void OnBegin(string uri, string qualifiedName, string localName, bool isEmpty)
			{
				if (localName == "sheet")
				{
					this.Names.Add(this.GetOption("name"));
					this.Ids.Add(this.GetOption("r:id"));
				}
				else if (localName == "Relationship")
					this.Targets[this.GetOption("Id")] = this.GetOption("Target");
				else if (localName == "workbookPr")
					this.Date1904 = this.GetOption("date1904") == "1" || this.GetOption("date1904") == "true";
				else if (localName == "definedName")
					this.definedName = this.GetOption("name");
			}

			protected internal override void OnEnd(string uri, string qualifiedName, string localName, bool isEmpty)
			{
				if (localName == "definedName" && !EncodingHelper.IsNullOrEmpty(this.definedName))
				{
					this.DefinedNames.Add(this.definedName);
					this.DefinedValues.Add(this.GetLastText());
				}
			}
		}
		#endregion
	}
}
