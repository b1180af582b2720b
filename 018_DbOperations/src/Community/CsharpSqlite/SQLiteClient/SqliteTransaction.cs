/*
 * Represents a transaction on an SQLite connection and ends it by running a plain COMMIT or
 * ROLLBACK statement on that same connection. A new instance starts pending, and SetConnection
 * must be called before Commit or Rollback. Both require the connection to be open and the
 * transaction still pending. They clear the pending flag only after the statement runs without
 * throwing, so each instance can finish once, and a second call throws. The isolation level is
 * read from a stored options value, and the class also carries small static helpers for string,
 * date, parameter and exception operations.
 */
using System;
using System.Data;
using System.Data.Common;
using DbOperations;
using MelmeTro.DbOps;

namespace Community.CsharpSqlite.SQLiteClient
{
    public sealed class SqliteTransaction : DbTransaction
    {
        private SqliteConnection sqliteConnection;
        /// <summary>
        /// True until COMMIT or ROLLBACK succeeds; this guards against ending the transaction
        /// twice.
        /// </summary>
        private bool pending;
        private DropTableStatement.TransactionOptions options;

        protected override DbConnection DbConnection
        {
            get
            {
                return sqliteConnection as DbConnection;
            }
        }

        public override IsolationLevel IsolationLevel
        {
            get
            {
                return options.IsolationLevel;
            }
        }

        internal SqliteTransaction()
        {
            pending = true;
        }

        internal void SetConnection(DbConnection connection)
        {
            // A connection that is not a SqliteConnection throws InvalidCastException here; null
            // is stored as is, which makes Commit and Rollback throw later.
            sqliteConnection = (SqliteConnection)(object)connection;
        }

        public override void Commit()
        {
            // A null connection and a connection in any state other than Open both lead to the
            // else branch.
            if (sqliteConnection != null && (ConnectionState)DbConnectionBase.GetConnectionState<DbConnection>(sqliteConnection, '\u01AC', 385) == ConnectionState.Open)
            {
                if (!pending)
                    throw new InvalidOperationException("Transaction has already been committed or is not pending");
                try
                {
                    // The command is created on the same connection, so COMMIT applies to whatever
                    // transaction that connection has open.
                    SqliteCommand command = (SqliteCommand)(object)CreateTableStatement.CreateDbCommand<DbConnection>(sqliteConnection, 412, '\u01BD');
                    Call.SetCommandText<string, DbCommand>(command, "COMMIT", 512, '\u027B');
                    FunctionExpression.ExecuteNonQuery<DbCommand>(command, 557, 581);
                    // Cleared only after execution succeeds, so a failed COMMIT leaves the
                    // transaction pending and it can be tried again.
                    pending = false;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
                throw new InvalidOperationException("Connection must be valid and open to commit transaction");
        }

        public override void Rollback()
        {
            if (sqliteConnection != null && (ConnectionState)DbConnectionBase.GetConnectionState<DbConnection>(sqliteConnection, '9', 20) == ConnectionState.Open)
            {
                if (!pending)
                    throw new InvalidOperationException("Transaction has already been rolled back or is not pending");
                try
                {
                    SqliteCommand command = (SqliteCommand)(object)CreateTableStatement.CreateDbCommand<DbConnection>(sqliteConnection, 439, '\u0196');
                    Call.SetCommandText<string, DbCommand>(command, "ROLLBACK", 550, '\u025D');
                    FunctionExpression.ExecuteNonQuery<DbCommand>(command, 331, 291);
                    // As in Commit, the flag changes only after a successful ROLLBACK.
                    pending = false;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
                throw new InvalidOperationException("Connection must be valid and open to commit transaction");
        }

        /// <summary>
        /// The comparison is strict, so two equal times give false.
        /// </summary>
        internal static bool IsEarlierThan(DateTime first, DateTime second, int reserved1, int reserved2)
        {
            return first < second;
        }

        internal static string JoinStrings(string[] parts, short reserved1, short reserved2)
        {
            // Null elements count as empty strings, so {"a", null, "b"} gives "ab".
            return string.Concat(parts);
        }

        internal static bool EndsWithText<T0, T1>(T0 text, T1 value, StringComparison comparison, char reserved1, int reserved2) where T0 : class where T1 : class
        {
            return ((string)(object)text).EndsWith((string)(object)value, comparison);
        }

        internal static void SetErrorDetails<T0, T1>(T1 exception, T0 details, short reserved1, short reserved2) where T0 : class where T1 : MelmeTro.RSBException
        {
            exception.SetDetails((string)(object)details);
        }

        internal static int IndexOfText<T0, T1>(T0 text, T1 value, int startIndex, char reserved1, short reserved2) where T0 : class where T1 : class
        {
            // Uses a culture-sensitive search that returns -1 when the value is not found; for
            // "a.b.c", searching "." from index 2 gives 3.
            return ((string)(object)text).IndexOf((string)(object)value, startIndex);
        }

        internal static void SetSourceVersion<T0>(T0 parameter, DataRowVersion version, char reserved1, short reserved2) where T0 : DbParameter
        {
            // SourceVersion picks which DataRow version, such as Original or Current, supplies
            // this parameter's value during an adapter update.
            parameter.SourceVersion = version;
        }

        /// <summary>
        /// Mutable box for a single DateTime, which starts as DateTime.MinValue until it is
        /// assigned.
        /// </summary>
        internal sealed class TimestampHolder
        {
            internal DateTime Timestamp;

            internal TimestampHolder()
            {
            }
        }
    }
}
