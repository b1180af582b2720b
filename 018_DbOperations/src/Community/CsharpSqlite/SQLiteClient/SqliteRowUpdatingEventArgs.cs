/*
 * Supplies ADO.NET row-updating event arguments for this SQLite client, passing the row, command,
 * statement type and table mapping straight to the base class without adding state of their own.
 * It also hosts static helpers that hold no shared state; each wraps a single framework call,
 * covering object and GUID creation, time offsets, number parsing, statement-type and handle
 * checks, and path resolution.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Community.CsharpSqlite.SQLiteClient
{
    public sealed class SqliteRowUpdatingEventArgs : RowUpdatingEventArgs
    {
        public SqliteRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
        }

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor on the given type and
        /// throws MissingMethodException when there is none.
        /// </summary>
        internal static object CreateInstanceOf<T0>(T0 type, int reserved1, short reserved2) where T0 : Type
        {
            return Activator.CreateInstance(type);
        }

        internal static Guid CreateGuid(int reserved1, int reserved2)
        {
            return Guid.NewGuid();
        }

        /// <summary>
        /// The time passed by reference is left unchanged; AddMinutes returns a new value, so 10:00
        /// with 90 minutes gives 11:30.
        /// </summary>
        internal static DateTime OffsetTime(ref DateTime time, double minutes, short reserved1, char reserved2)
        {
            return time.AddMinutes(minutes);
        }

        /// <summary>
        /// The text is cast to string, so a non-string argument throws InvalidCastException; on a
        /// failed parse, TryParse sets result to 0 and returns false.
        /// </summary>
        internal static bool TryParseDouble<T0, T1>(T0 text, NumberStyles styles, T1 provider, ref double result, int reserved1, char reserved2) where T0 : class where T1 : IFormatProvider
        {
            return double.TryParse((string)(object)text, styles, provider, out result);
        }

        internal static StatementType GetStatementType<T0>(T0 args, int reserved1, short reserved2) where T0 : RowUpdatingEventArgs
        {
            return args.StatementType;
        }

        internal static bool IsHandleInvalid<T0>(T0 handle, short reserved1, int reserved2) where T0 : SafeHandle
        {
            return handle.IsInvalid;
        }

        /// <summary>
        /// The full path of a database file.
        /// </summary>
        internal static string W(string path, int reserved1, int reserved2)
        {
            // GetFullPath resolves a relative path against the current working directory and
            // throws on a null argument.
            return System.IO.Path.GetFullPath(path);
        }
    }
}
