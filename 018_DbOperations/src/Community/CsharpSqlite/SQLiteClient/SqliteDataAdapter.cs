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

        internal static System.Reflection.AssemblyName T<T0>(T0 path, int reserved1, int reserved2) where T0 : class
        {
            return System.Reflection.AssemblyName.GetAssemblyName((string)(object)path);
        }
    }
}
