namespace DbOperations
{
	/// <summary>
	/// A column of a CREATE TABLE statement. Text parts default to empty, and a column allows null
	/// unless NOT NULL is read.
	/// </summary>
	public class ColumnDefinition
	{
		public string Name = "";
		public string DataType = "";
		public string Size = "";
		public string DefaultValue = "";
		public string AutoIncrement = "";
		public bool AllowNull = true;
		public bool PrimaryKey = false;
		public bool Unique = false;
		/// <summary>
		/// Constraint text written with the column, such as an inline PRIMARY KEY AUTOINCREMENT.
		/// </summary>
		public string Constraint = "";

		public string TypeName
		{
			get { return DataType; }
		}
	}
}
