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
