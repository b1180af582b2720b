namespace SqliteOpsx
{
    /// <summary>
    /// What a ColumnAssignment holds: a plain column, a function call or another expression.
    /// </summary>
    public enum ColumnKind
    {
        Column,
        Function,
        Expression
    }
}
