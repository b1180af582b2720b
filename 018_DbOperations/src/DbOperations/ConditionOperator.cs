namespace DbOperations
{
	/// <summary>
	/// The connectors of a WHERE clause. SelectQuery2 reduces a stacked connector while it is lower
	/// than the one just read, so a lower value binds tighter, and an open parenthesis, the
	/// highest, is never reduced by a connector.
	/// </summary>
	public enum ConditionOperator
	{
		None,
		Not,
		And,
		Or,
		CloseParen,
		OpenParen
	}
}
