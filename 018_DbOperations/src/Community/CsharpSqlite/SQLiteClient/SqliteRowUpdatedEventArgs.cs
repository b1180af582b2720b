namespace Community.CsharpSqlite.SQLiteClient
{
    /// <summary>
    /// Stream helper of the SQLite client that the DbOps buffers call.
    /// </summary>
    public partial class SqliteRowUpdatedEventArgs
    {
        internal static void U(System.IO.Stream stream, byte[] buffer, int offset, int count, int reserved1, int reserved2)
        {
            stream.Write(buffer, offset, count);
        }
    }
}
