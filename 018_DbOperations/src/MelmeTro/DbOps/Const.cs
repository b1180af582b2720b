/*
 * Holds the names, defaults and numeric codes that the database operations share, plus two small
 * holder classes. It also has static generic helpers that pass their arguments to Encoding, File
 * and long formatting.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using MelmeTro;
using System.IO;
using System.Text;
using DbOperations;

namespace MelmeTro.DbOps
{
  internal sealed class Const
  {
    public const string DB_NAME = "db";
    public const string DB_DRIVER = "";

    public const string PREFIX_DB_BLOB = "dbblob";
		public const string PREFIX_DB = "db";

    public const string CONNECTOR_NAME = "DbOps";

    // Default return parameter = string
    public const string PARAM_TYPE_SQL = "String";
    public const string PARAM_TYPE_DEFAULT_SQL = "String";

    // Default parameter size.
    public const int PARAM_SIZE_DEFAULT = -1;

    // Db Type ID.
    public const int DB_TYPE = 8;

    public const string PARAM_TOKEN = "";

    // Default DateTime format
    public const string DATETIME_DEFAULT_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";
    public const string DATE_DEFAULT_FORMAT = "yyyy-MM-dd";
    public const string TIME_DEFAULT_FORMAT = "HH:mm:ss";

    // the database type unknown
    public const int PROVIDER_TYPE_UNKNOW = 0;
    /// <summary>
    /// SqlIxsaRenConnection compares the provider type with the literal 1, which equals this
    /// constant.
    /// </summary>
    public const int PROVIDER_TYPE_MANAGED = 1;
    public const int PROVIDER_TYPE_NATIVE = 2;

    /// <summary>
    /// Plain field holder with no behaviour; until they are assigned, the fields read as zero,
    /// false or each enum's zero value.
    /// </summary>
    internal sealed class CommandOptions
    {
      internal int Timeout;
      internal CommandType CommandType;
      internal UpdateRowSource UpdateSource;
      internal bool IsOptional, IsCached;
    }

    internal sealed class ConnectionHolder
    {
      /// <summary>
      /// Holds a session reference that is null until assigned.
      /// </summary>
      internal IDbSession Inner;
    }


        internal static char[] ReadChars<T0>(T0 encoding, byte[] bytes, int index, int count, int check1, char check2) where T0 : Encoding
        {
            // Decodes count bytes starting at index; GetChars throws when index plus count runs
            // past the end of the array.
            char[] chars = encoding.GetChars(bytes, index, count);
            return chars;
        }

        internal static FileAttributes GetFileAttributes<T0>(T0 path, int check1, char check2) where T0 : class
        {
            // File.GetAttributes throws ArgumentNullException when path is not a string, and
            // FileNotFoundException when the file does not exist.
            FileAttributes attributes = File.GetAttributes(path as string);
            return attributes;
        }

        internal static string FormatValue<T0>(ref long value, T0 format, short check1, int check2) where T0 : class
        {
            // For example, 1234 with format "D6" gives "001234".
            string text = value.ToString(format as string);
            return text;
        }
  }
}
