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

        internal static string P<T0>(T0 value, int reserved1, int reserved2)
        {
            return value.ToString();
        }

        internal static string ToStringValue<T0>(T0 value, int reserved1, int reserved2)
        {
            return value == null ? null : value.ToString();
        }

        internal static string e<T0, T1, T2>(T0 first, T1 second, T2 third, int reserved1, int reserved2)
        {
            return string.Concat(first, second, third);
        }
    }
}
