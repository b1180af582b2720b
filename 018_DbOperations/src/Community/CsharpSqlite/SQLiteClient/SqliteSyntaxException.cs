namespace Community.CsharpSqlite.SQLiteClient
{
    /// <summary>
    /// String helpers of the SQLite client that the SqliteOps statements call.
    /// </summary>
    public partial class SqliteSyntaxException
    {
        internal static int GetStringLength(string text, int reserved1, int reserved2)
        {
            return text.Length;
        }

        internal static int a(string text, int reserved1, int reserved2)
        {
            return text.Length;
        }

        internal static char GetCharAt(string text, int index, int reserved1, int reserved2)
        {
            return text[index];
        }

        internal static char j(string text, int index, int reserved1, int reserved2)
        {
            return text[index];
        }

        /// <summary>
        /// True unless the name is a wildcard such as "*" or "t.*".
        /// </summary>
        internal static bool r(string text, string wildcard, int reserved1, int reserved2)
        {
            return !text.EndsWith(wildcard);
        }
    }
}
