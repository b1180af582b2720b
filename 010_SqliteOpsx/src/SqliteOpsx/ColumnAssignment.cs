namespace SqliteOpsx {
	/// <summary>
	/// A column or value entry of a statement with its source token.
	/// </summary>
	public class ColumnAssignment {
		public string Name;
		public string Qualifier;
		public string Label;
		public Token Token;
		public ColumnKind Kind = ColumnKind.Column;
		public Token DefaultToken = Token.Empty;

		public ColumnAssignment(string qualifier) : this(qualifier, "") {}

		public ColumnAssignment(string qualifier, string label) : this(qualifier, label, Token.Empty) {}

		public ColumnAssignment(string qualifier, string label, Token token) : this("", qualifier, label, token) {}

		public ColumnAssignment(string name, string qualifier, string label, Token token) {
			Name = name;
			Qualifier = qualifier;
			Label = label;
			Token = token;
		}

		public virtual ColumnAssignment Clone() {
			ColumnAssignment copy = new ColumnAssignment(Name, Qualifier, Label, Token);
			copy.Kind = Kind;
			return copy;
		}
	} // class
}
