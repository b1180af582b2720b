namespace QuadeRix
{
	/// <summary>
	/// The worksheet reader CachedSheetReader uses, over a WorkbookReader: it opens one sheet of a
	/// workbook and walks its cells in order, giving each cell's row, column, text and type.
	/// </summary>
	internal sealed class BusConnection2
	{
		private readonly WorkbookReader impl;

		public BusConnection2()
		{
			// No listener: close errors of the parts are dropped.
			impl = new WorkbookReader(null, new object());
		}

		/// <summary>Opens the sheet of the workbook file.</summary>
		public void SetValue(string fileName, string sheetName) { impl.LoadSheet(fileName, sheetName); }

		/// <summary>A configuration setting (Dimension: the sheet's used range, Use1904).</summary>
		public string Query(string setting) { return impl.GetConfigValue(setting); }

		/// <summary>Moves to the next cell; false past the last one.</summary>
		public bool IsReady() { return impl.HasData(); }

		/// <summary>The row of the current cell.</summary>
		public int GetStatus() { return impl.GetRowCount(); }

		/// <summary>The column of the current cell.</summary>
		public int GetCount() { return impl.GenerateKeyParameters(); }

		/// <summary>The text of the current cell (shared strings resolved).</summary>
		public string ReadTitle() { return impl.ReadAllText(); }

		/// <summary>The type of the current cell ("date" for numbers in a date format).</summary>
		public string ReadName() { return impl.ReadCurrentString(); }

		/// <summary>The type a column's default style implies.</summary>
		public string GetItem(int column) { return impl.ReadCellText(column); }

		/// <summary>Closes the workbook.</summary>
		public void Commit() { impl.GetSigningCertificate2(); }
	}
}
