namespace Community.CsharpSqlite.SQLiteClient
{
    /// <summary>
    /// Text and stream helpers of the SQLite client that the DbOps statements call.
    /// </summary>
    public partial class SqliteExecutionException
    {
        internal static bool s<T0>(T0 text, int reserved1, int reserved2) where T0 : class
        {
            return string.IsNullOrEmpty((string)(object)text);
        }

        internal static bool IsNullOrEmpty<T0>(T0 text, int reserved1, int reserved2) where T0 : class
        {
            return string.IsNullOrEmpty((string)(object)text);
        }

        internal static void B(System.IO.Stream stream, byte value, int reserved1, int reserved2)
        {
            stream.WriteByte(value);
        }
    }
}
