namespace Community.CsharpSqlite.SQLiteClient
{
    /// <summary>
    /// Text and stream helpers of the SQLite client that the DbOps statements call.
    /// </summary>
    public partial class SqliteDataSourceEnumerator
    {
        internal static bool StringEquals<T0, T1>(T0 first, T1 second, int reserved1, int reserved2) where T0 : class where T1 : class
        {
            return string.Equals((string)(object)first, (string)(object)second);
        }

        internal static bool j<T0, T1>(T0 first, T1 second, int reserved1, int reserved2) where T0 : class where T1 : class
        {
            return string.Equals((string)(object)first, (string)(object)second);
        }

        internal static bool ContainsText<T0, T1>(T0 text, T1 value, int reserved1, int reserved2) where T0 : class where T1 : class
        {
            return ((string)(object)text).Contains((string)(object)value);
        }

        internal static bool B(System.IO.Stream stream, int reserved1, int reserved2)
        {
            return stream.CanRead;
        }
    }
}
