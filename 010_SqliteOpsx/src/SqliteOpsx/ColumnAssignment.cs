namespace SqliteOpsx {
	/// <summary>
	/// A column or value entry of a statement with its source token.
	/// </summary>
	public class ColumnAssignment {
		public string TableName;
		public string Name;
		public string Alias;
		public Token Value;
		public ColumnKind Kind = ColumnKind.Column;
		public Token DefaultToken = Token.Empty;

		// The parser reads and writes these fields under the names below.
		public string nk { get { return TableName; } set { TableName = value; } }
		public string a { get { return Name; } set { Name = value; } }
		public string G { get { return Alias; } set { Alias = value; } }
		public Token nm { get { return Value; } set { Value = value; } }
		public Token nl { get { return DefaultToken; } set { DefaultToken = value; } }
		public ColumnKind v { get { return Kind; } set { Kind = value; } }

		public ColumnAssignment(string qualifier) : this(qualifier, "") {}

		public ColumnAssignment(string qualifier, string label) : this(qualifier, label, Token.Empty) {}

		public ColumnAssignment(string qualifier, string label, Token token) : this("", qualifier, label, token) {}

		public ColumnAssignment(string name, string qualifier, string label, Token token) {
			TableName = name;
			Name = qualifier;
			Alias = label;
			Value = token;
		}

		public virtual ColumnAssignment Clone() {
			ColumnAssignment copy = new ColumnAssignment(TableName, Name, Alias, Value);
			copy.Kind = Kind;
			return copy;
		}
	} // class
}
