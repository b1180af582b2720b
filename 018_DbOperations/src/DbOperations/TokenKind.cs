namespace DbOperations
{
	/// <summary>
	/// The kinds of token SqlParser reads. The statements name some kinds several times: an
	/// identifier is also tested as Column, Word, Symbol, Other or TK_ID, a string as Literal or
	/// Quoted, an operator such as "(" as Function or OpenParen, and a comment ahead of a column as
	/// Qualifier.
	/// </summary>
	public enum TokenKind
	{
		Identifier,
		Column = Identifier,
		Word = Identifier,
		Symbol = Identifier,
		Other = Identifier,
		TK_ID = Identifier,
		Note,
		Keyword,
		String,
		Literal = String,
		Quoted = String,
		Number,
		Boolean,
		Null,
		Operator,
		Function = Operator,
		OpenParen = Operator,
		Paren,
		Comment,
		Qualifier = Comment,
		Eof,
		TK_ASTERISK
	}
}
