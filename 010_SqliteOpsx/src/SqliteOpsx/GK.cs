namespace SqliteOpsx
{
    /// <summary>
    /// A REPLICATE statement; the tokens after the keyword are kept as they were read.
    /// </summary>
    public class GK : SqlSelectParser
    {
        public GK(SqlParser parser)
        {
            for (Token token = parser.NextToken(); !token.IsEmpty(); token = parser.NextToken())
            {
                Tokens.Add(token);
            }
        }
    }
}
