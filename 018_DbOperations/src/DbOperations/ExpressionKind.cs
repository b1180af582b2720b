namespace DbOperations
{
	/// <summary>
	/// What a ByteLookup holds: a plain column, a function call, a literal or another expression.
	/// </summary>
	public enum ExpressionKind
	{
		Column,
		Function,
		Literal,
		Expression
	}
}
