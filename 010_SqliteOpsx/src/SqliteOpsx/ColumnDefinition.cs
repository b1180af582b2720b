namespace SqliteOpsx {
	/// <summary>
	/// A column of a create table statement.
	/// </summary>
	public class ColumnDefinition {
		/// <summary>
		/// Strings default to empty rather than null, so RenderPrefix tests Length directly. A
		/// column stays nullable unless NOT NULL is parsed.
		/// </summary>
		public string ColumnName = "";
		public string Size = "";
		public string DataType = "";
		public string DefaultValue = "";
		public bool IsNullable = true;
		public bool IsPrimaryKey = false;
		public bool IsUnique = false;
		public string AutoIncrement = "";

		public ColumnDefinition() {}
	} // class
}
