namespace SqliteOpsx
{
    /// <summary>
    /// A CACHE statement; the tokens after the keyword are kept as they were read.
    /// </summary>
    public class CacheStatement : SqlSelectParser
    {
        public CacheStatement(SqlParser parser)
        {
            for (Token token = parser.NextToken(); !token.IsEmpty(); token = parser.NextToken())
            {
                Tokens.Add(token);
            }
        }
    }
}
