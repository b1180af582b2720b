namespace SqliteOpsx
{
    /// <summary>
    /// The kinds of token SqlParser reads. The statements name some kinds twice: a literal is read
    /// as Literal and tested as String or StringLiteral, a generated parameter name is made as Name
    /// and tested as Identifier, and a comment ahead of a column is tested as Modifier.
    /// </summary>
    public enum TokenKind
    {
        None,
        Identifier,
        Name = Identifier,
        QuotedIdentifier,
        Keyword,
        Literal,
        String = Literal,
        StringLiteral = Literal,
        Number,
        Boolean,
        Null,
        Operator,
        Delimiter,
        Group,
        Comment,
        Modifier = Comment
    }
}
