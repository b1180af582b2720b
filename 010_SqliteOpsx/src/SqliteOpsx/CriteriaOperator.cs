namespace SqliteOpsx
{
    /// <summary>
    /// The connectors of a WHERE clause. SqlSelectParser ranks them by value: a higher value binds
    /// tighter, and an open parenthesis is never unwound by an operator.
    /// </summary>
    public enum CriteriaOperator
    {
        None,
        OpenParen,
        CloseParen,
        Or,
        And,
        Not
    }
}
