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

        internal static int b(System.IO.Stream stream, int reserved1, int reserved2)
        {
            return stream.ReadByte();
        }

        internal static int IndexOfText<T0, T1>(T0 text, T1 value, int reserved1, int reserved2) where T0 : class where T1 : class
        {
            return ((string)(object)text).IndexOf((string)(object)value);
        }
    }
}
