namespace Community.CsharpSqlite.SQLiteClient
{
    /// <summary>
    /// Character helper of the SQLite client that the SqliteOps statement reader calls.
    /// </summary>
    public partial class SqliteDataAdapter
    {
        internal static bool G(char value, int reserved1, int reserved2)
        {
            return char.IsWhiteSpace(value);
        }
    }
}
