namespace DbOperations
{
	/// <summary>
	/// A column or value entry of a statement: its table, name, alias, value token, the token its
	/// name came from, and what kind of entry it is.
	/// </summary>
	public class ByteLookup
	{
		public string TableName;
		public string Name;
		public string Alias;
		public Token Value;
		public Token NameToken = Token.Empty;
		public ExpressionKind Kind = ExpressionKind.Column;

		// The statements read and write these fields under the names below.
		public string x { get { return TableName; } set { TableName = value; } }
		public string o { get { return Name; } set { Name = value; } }
		public string t { get { return Alias; } set { Alias = value; } }
		public Token Y { get { return Value; } set { Value = value; } }
		public Token C { get { return NameToken; } set { NameToken = value; } }
		public ExpressionKind q { get { return Kind; } set { Kind = value; } }

		public ByteLookup(string name) : this(name, "", Token.Empty)
		{
		}

		public ByteLookup(string name, string alias, Token value) : this("", name, alias, value)
		{
		}

		public ByteLookup(string tableName, string name, string alias, Token value)
		{
			TableName = tableName;
			Name = name;
			Alias = alias;
			Value = value;
		}

		public virtual ByteLookup CloneExpression()
		{
			ByteLookup copy = new ByteLookup(TableName, Name, Alias, Value);
			copy.NameToken = NameToken;
			copy.Kind = Kind;
			return copy;
		}
	}
}
