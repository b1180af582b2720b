namespace App.Data.Sql
{
    /// <summary>
    /// Kind of a token. The parser classes name several kinds in more than one spelling; each
    /// spelling stands for the kind the tokenizer gives: words and parameters are NONE, quoted
    /// values VALUE.
    /// </summary>
    internal enum SqlValueKind
    {
        NONE,
        OPERATOR,
        NUMBER,
        BOOLEAN,
        NULL,
        CONSTANT,
        VALUE,
        COMMENT,
        List,
        IDENTIFIER = NONE,
        Identifier = NONE,
        Name = NONE,
        Parameter = NONE,
        LITERAL = VALUE,
        String = VALUE,
        Number = NUMBER,
        Boolean = BOOLEAN,
        Null = NULL
    }

    /// <summary>
    /// Kind of a select item; a new item is a column.
    /// </summary>
    internal enum ItemKind
    {
        Column,
        Function,
        Constant,
        FUNCTION = Function
    }

    /// <summary>
    /// Logical operators of a condition, and the markers the condition parser stacks with them.
    /// </summary>
    internal enum SqlLogicalOperator
    {
        None,
        And,
        Or,
        Not,
        OpenParen,
        CloseParen
    }

    internal enum SortDirection
    {
        Ascending,
        Descending
    }
}
