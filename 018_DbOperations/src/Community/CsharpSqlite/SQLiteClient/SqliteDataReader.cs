namespace Community.CsharpSqlite.SQLiteClient
{
    /// <summary>
    /// Path helper of the SQLite client that the DbOps dialects call.
    /// </summary>
    public partial class SqliteDataReader
    {
        internal static string m<T0>(T0 path, int reserved1, int reserved2) where T0 : class
        {
            return System.IO.Path.GetDirectoryName((string)(object)path);
        }
    }
}
