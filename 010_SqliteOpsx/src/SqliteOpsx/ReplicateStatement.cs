namespace SqliteOpsx
{
    /// <summary>
    /// A REPLICATE statement; the tokens after the keyword are kept as they were read.
    /// </summary>
    public class ReplicateStatement : SqlSelectParser
    {
        public ReplicateStatement(SqlParser parser)
        {
            for (Token token = parser.NextToken(); !token.IsEmpty(); token = parser.NextToken())
            {
                Tokens.Add(token);
            }
        }
    }
}
