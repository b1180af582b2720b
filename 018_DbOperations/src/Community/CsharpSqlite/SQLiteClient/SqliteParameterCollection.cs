using System.Globalization;

namespace Community.CsharpSqlite.SQLiteClient
{
    /// <summary>
    /// Culture helper of the SQLite client that the SqliteOps statement reader calls.
    /// </summary>
    public partial class SqliteParameterCollection
    {
        internal static CultureInfo x(int reserved1, int reserved2)
        {
            return CultureInfo.InvariantCulture;
        }
    }
}
