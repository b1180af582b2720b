/*
 * Provides internal helpers for a SQLite-backed component: a URI wrapper that hands its parsed Uri
 * to outside helper methods, an error builder that localizes and formats messages before wrapping
 * them in RSBException, a lock wrapper with one-second timeouts, and a runner for parameterized
 * commands. QueryRunner is the main flow. Prepare creates a command on the connection,
 * AddParameter or SetParameters queue values, Execute or ExecuteQuery binds them and runs the
 * command, and HasResultSet with the typed getters walks the reader. The connection and the
 * current reader both live in one ConnectionInfo object, so each Prepare or Run closes the
 * previous reader first.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Net.Sockets;
using System.Threading;


namespace shared30E
{
    internal class UrlParser
    {
        private Uri uri;

        public UrlParser(string value)
        {
            // The Uri constructor throws for a null, malformed or relative string, so an unusable
            // address fails here rather than in the accessors.
            this.uri = new Uri(value);
        }

        public string GetHost()
        {
            return CsvTokenizer.GetUriHost<Uri>(this.uri, 456, 'Ǡ');
        }

        public string GetScheme()
        {
            return MessageBoxShower.j<Uri>(this.uri, 925, 'ϑ');
        }

        public string GetQuery()
        {
            return DialogResultReader.u<Uri>(this.uri, 149, 168);
        }

        public int GetPort()
        {
            return KR.o<Uri>(this.uri, 'I', 111);
        }

        private int GetDefaultPort()
        {
            // Stays -1 for any scheme string other than the four listed, so callers can tell that
            // no default is known.
            int port = -1;
            // The string to match comes from GetSegments, and the comparisons are exact and
            // case-sensitive.
            string scheme = this.GetSegments();
            if(scheme == "http")
            {
                port = 80;
            }
            else if(scheme == "https")
            {
                port = 443;
            }
            else if(scheme == "ftp")
            {
                port = 21;
            }
            else if(scheme == "ssh")
            {
                port = 22;
            }
            return port;
        }

        public string GetSegments()
        {
            return MelmeTro.BeldeVio.DataServices.s<Uri>(this.uri, 'â', 231);
        }

        public bool IsLocal()
        {
            return oF.f<Uri>(this.uri, 365, 370);
        }

        internal static int ControlSocket<T0>(T0 socket, int ioControlCode, byte[] input, byte[] output, short f, int g) where T0 : Socket
        {
            // The two trailing arguments are ignored, and the call goes straight to
            // Socket.IOControl.
            return socket.IOControl(ioControlCode, input, output);
        }

        internal static DateTime FromFileTimeUtc(long fileTime, char b, char d)
        {
            // The char arguments are ignored, and fileTime is read as a Windows file time in UTC.
            return DateTime.FromFileTimeUtc(fileTime);
        }

        internal static int ReadInt<T0>(T0 reader, int ordinal, int d, char e) where T0 : DbDataReader
        {
            // The last two arguments are ignored, and the column at ordinal is read as a 32-bit
            // integer.
            return reader.GetInt32(ordinal);
        }
    }

    internal class ErrorFactory
    {
        public static string DefaultCulture = "en";
        public static string AlternateCulture = "jp";
        /// <summary>
        /// This is one process-wide setting that every Localize call reads, so SetCulture changes
        /// message language for all callers at once.
        /// </summary>
        private static string currentCulture = DefaultCulture;

        public static void SetCulture(string culture)
        {
            lock(currentCulture)
            {
                currentCulture = culture;
            }
        }

        private static string Format(string text, object[] args)
        {
            string result = "";
            // When ValueUtils.Wk reports true for the text, Format returns an empty string instead
            // of formatting it.
            if(!ValueUtils.Wk(text))
            {
                result = FormatHelper.w<string>(text, args, 1016, 'Β');
            }
            return result;
        }

        public static string Localize(ConnectionContext context, string text, params object[] args)
        {
            object result = text;
            // Translation happens only when a context is supplied and the culture differs from
            // "en" by string equality, so with the default culture the text passes through
            // unchanged.
            if(context != null && currentCulture != DefaultCulture)
            {
                result = context.ia(currentCulture, result as string);
            }
            // Formatting runs only when arguments were passed, so text with no args is returned as
            // is, even if it holds placeholders.
            if(args.Length > 0)
            {
                result = Format(result as string, args);
            }
            return result as string;
        }

        public static MelmeTro.RSBException CreateError(ConnectionContext context, string name, string text, params object[] args)
        {
            return CreateErrorWithCause(context, name, text, null, args);
        }

        public static MelmeTro.RSBException CreateErrorWithCause(ConnectionContext context, string name, string text, Exception cause, params object[] args)
        {
            // The message is localized and formatted before the exception is built, and the cause,
            // which may be null, becomes the inner exception.
            object error = new MelmeTro.RSBException(name, ErrorFactory.Localize(context, text, args), cause);
            if(cause != null)
            {
                // Only errors that have a cause get the extra string derived from that cause.
                FM.n<MelmeTro.RSBException, string>((MelmeTro.RSBException)error, ValueUtils.lg(cause), 241, 162);
            }
            return error as MelmeTro.RSBException;
        }
    }
	
	internal class BusException : MelmeTro.RSBException
    {
        /// <summary>
        /// The name is left empty, and the resource name is passed as the message text.
        /// </summary>
        public BusException(string resourceName) : base("", resourceName)
        {
        }

        public BusException(Exception ex) : base("", ex.Message, ex)
        {
        }

        internal sealed class ItemBuffer
        {
            internal SqliteNative.ItemRecord[] Items;
        }
    }
}


namespace shared30E
{
    internal class LockHolder
    {
        private ReaderWriterLock readerWriterLock;

        public LockHolder()
        {
            this.readerWriterLock = new ReaderWriterLock();
        }

        public void AcquireWriterLock()
        {
            // Each acquire waits at most 1000 ms, and ReaderWriterLock throws an
            // ApplicationException if the lock is not granted in that time.
            this.readerWriterLock.AcquireWriterLock(1000);
        }

        public void AcquireReaderLock()
        {
            this.readerWriterLock.AcquireReaderLock(1000);
        }

        public void ReleaseLock()
        {
            // ReleaseLock frees the lock no matter how many times this thread acquired it, so one
            // call undoes nested acquisitions.
            this.readerWriterLock.ReleaseLock();
        }

        public void UpgradeLock()
        {
            // The LockCookie returned by the upgrade is not kept, so the writer lock is later
            // given up through ReleaseLock, not downgraded.
            this.readerWriterLock.UpgradeToWriterLock(1000);
        }
		
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct UintBuffer
        {
            internal uint[] Words;
        }
    }
}


namespace shared30E
{
    internal class QueryRunner
    {
        /// <summary>
        /// Holds -1 until a non-query runs, and is reset to -1 by Prepare and at the start of each
        /// Run.
        /// </summary>
        private int rowsAffected;
        private DbCommand command;
        private LogBuffer parameters;
        private DC.ConnectionInfo connectionInfo;

        public QueryRunner(string path)
        {
            this.connectionInfo = new DC.ConnectionInfo();
            this.parameters = new LogBuffer();
            // The path is placed into the connection string unchanged, and the connection is
            // created but not opened here.
            this.connectionInfo.O = "data source=file:" + path;
            this.connectionInfo.E = new SqliteConnection(this.connectionInfo.O);
        }

        private void Run(bool query)
        {
            int a = 0;
            // Run does nothing when Prepare has not been called, so queued parameters stay queued.
            if(this.command != null)
            {
                int i;
                this.command.Parameters.Clear();
                // Any reader from an earlier run is closed and cleared, because the command is
                // about to be executed again.
                if(this.connectionInfo.j != null)
                {
                    this.connectionInfo.j.Close();
                    this.connectionInfo.j = null;
                }
                this.rowsAffected = -1;
                i = 1;
                // Parameters are bound in the order they were queued. For example,
                // AddParameter("a") then AddParameter(null) gives @p1 = "a" and @p2 =
                // DBNull.Value.
                for(a = 0;
                    a < this.parameters.Q(); a++)
                {
                    object value = this.parameters.t(a);
                    IDataParameter parameter = this.command.CreateParameter();
                    parameter.ParameterName = "@p" + i++;
                    parameter.DbType = DbType.Object;
                    parameter.Value = value == null ? DBNull.Value : value;
                    this.command.Parameters.Add(parameter);
                }
                if(query)
                {
                    this.connectionInfo.j = this.command.ExecuteReader();
                }
                else
                {
                    this.rowsAffected = this.command.ExecuteNonQuery();
                }
                // The queue is emptied only after execution succeeds, so each value applies to a
                // single run. If execution throws, the values remain queued.
                this.parameters.Clear();
            }
        }

        public bool IsClosed()
        {
            if(this.connectionInfo.E == null)
            {
                return true;
            }
            // Any state other than Closed, such as Open or Connecting, counts as not closed.
            if(this.connectionInfo.E.State != ConnectionState.Closed)
            {
                return false;
            }
            return true;
        }

        public void CloseConnection()
        {
            if(!this.IsClosed())
            {
                this.connectionInfo.E.Close();
            }
        }

        public void Dispose()
        {
            // Resources are released in the order reader, command, connection. The fields are not
            // set to null, so the object should not be used afterward.
            if(this.connectionInfo.j != null)
            {
                this.connectionInfo.j.Close();
            }
            if(this.command != null)
            {
                this.command.Dispose();
            }
            if(this.connectionInfo.E != null)
            {
                this.connectionInfo.E.Close();
                this.connectionInfo.E.Dispose();
            }
        }

        public void Prepare(string commandText)
        {
            // Unlike Run, this closes the old reader without clearing it, so the getters still see
            // a closed reader until the next Run.
            if(this.connectionInfo.j != null)
            {
                this.connectionInfo.j.Close();
            }
            if(this.command != null)
            {
                this.command.Dispose();
            }
            this.parameters.Clear();
            this.rowsAffected = -1;
            // This requires the connection to have been created, which the constructor always
            // does.
            this.command = this.connectionInfo.E.CreateCommand();
            this.command.CommandText = commandText;
        }

        public void Execute()
        {
            this.Run(false);
        }

        public void ExecuteQuery()
        {
            this.Run(true);
        }

        public void AddParameter(object value)
        {
            this.parameters.Add(value);
        }

        public void SetParameters(LogBuffer values)
        {
            this.parameters.s((ICollection)values);
        }

        public bool HasResultSet()
        {
            if(this.connectionInfo.j == null)
            {
                return false;
            }
            // Each call moves the reader to the next row and returns false at the end or when no
            // query has run, so a row loop is simply while (HasResultSet()).
            return this.connectionInfo.j.Read();
        }

        public int FieldCount()
        {
            if(this.connectionInfo.j == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            return this.connectionInfo.j.FieldCount;
        }

        public string GetString(int index)
        {
            if(this.connectionInfo.j == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            return BT.K<DbDataReader>(this.connectionInfo.j, index, '\u0082', 231);
        }

        public int GetRowsAffected()
        {
            return this.rowsAffected;
        }

        public object GetValue(int index)
        {
            if(this.connectionInfo.j == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            return this.connectionInfo.j.GetValue(index);
        }

        public string GetText(int index)
        {
            if(this.connectionInfo.j == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            return Hj.J<DbDataReader>(this.connectionInfo.j, index, 993, 943);
        }

        public int GetInt(int index)
        {
            if(this.connectionInfo.j == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            // Reads through UrlParser.ReadInt, which calls GetInt32 on the current row.
            return UrlParser.ReadInt<DbDataReader>(this.connectionInfo.j, index, 69, 's');
        }

        public double GetDouble(int index)
        {
            if(this.connectionInfo.j == null)
            {
                throw new InvalidOperationException("No result set is currently available.");
            }
            return this.connectionInfo.j.GetDouble(index);
        }
    }
}
