namespace Community.CsharpSqlite.SQLiteClient
{
    /// <summary>
    /// Text helpers of the SQLite client that the SqliteOps statements call.
    /// </summary>
    public partial class SqliteCommand
    {
        internal static string f(string text, int reserved1, int reserved2)
        {
            return text.ToLower();
        }

        internal static string NormalizeCase(string text, int reserved1, int reserved2)
        {
            return text.ToLower();
        }

        internal static string N(object first, string second, object third, int reserved1, int reserved2)
        {
            return string.Concat(first, second, third);
        }

        internal static System.Text.StringBuilder l(System.Text.StringBuilder builder, byte value, int reserved1, int reserved2)
        {
            return builder.Append(value);
        }
    }
}
