/*
 * Holds one column or value entry of a parsed statement: table name, name, alias, source token and
 * kind.
 */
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

		/// <summary>
		/// The shorter overloads fill the missing parts with empty text and Token.Empty; in the
		/// four-argument form the first argument goes to TableName.
		/// </summary>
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
			// DefaultToken is not passed on, so the copy keeps its initial Token.Empty.
			ColumnAssignment copy = new ColumnAssignment(TableName, Name, Alias, Value);
			copy.Kind = Kind;
			return copy;
		}
	} // class
}
