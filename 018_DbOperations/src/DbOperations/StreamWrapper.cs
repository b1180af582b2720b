/*
 * Wraps a System.IO.Stream held in the inner field and exposes reading, writing, seeking, flushing
 * and closing by passing that stream to helper methods in other classes, so every instance method
 * acts on the same inner stream. An instance built with no argument owns a fresh MemoryStream,
 * which is the case where ToArray yields bytes. The static members at the end are thin generic
 * wrappers over framework calls for parameter counts, comparers, string comparison, schema lookup
 * and array length.
 */
using System;
using Community.CsharpSqlite.SQLiteClient;
using DbOperations;
using MelmeTro.DbOps;

namespace DbOperations
{
    public class StreamWrapper
    {
        protected internal System.IO.Stream inner;
        internal StreamWrapper(System.IO.Stream d) => inner = d;
        internal StreamWrapper() : this(new System.IO.MemoryStream()) { }
        /// <summary>
        /// A null stream converts to a null wrapper rather than to a wrapper around null, so null
        /// checks on the converted value keep working.
        /// </summary>
        public static implicit operator StreamWrapper(System.IO.Stream d) => d == null ? null : new StreamWrapper(d);
        public virtual bool CanRead() => SqliteDataSourceEnumerator.B(inner, 271, 'Ŝ');
        /// <summary>
        /// The difference of the two helper results is masked to its low 28 bits before the int
        /// cast, so the result lies in 0 to 268435455; a difference of -1, for example, becomes
        /// 268435455.
        /// </summary>
        public virtual int Remaining() => (int)(MelmeTro.DbOps.DataProvider.GetStreamLength(inner, 778, 789) - CollectionWrapper.O(inner, 560, 'ȯ') & 268435455L);
        /// <summary>
        /// The offset is passed with SeekOrigin.Current, so it is given relative to the current
        /// position rather than to the start of the stream.
        /// </summary>
        public virtual long Seek(long d) => RecordCursor.SeekStream(inner, d, System.IO.SeekOrigin.Current, 4, 54);
        public virtual int ReadByte() => SqliteParameterCollection.b(inner, 'ƛ', 'Ǚ');
        public virtual int Read(byte[] h) => Read(h, 0, h.Length);
        public virtual int Read(byte[] d, int e, int g)
        {
            int k = LoadMemoryQuery.ReadBytes(inner, d, e, g, 'Ǵ', 385);
            // A zero count from the helper is reported as -1, the usual end-of-stream signal,
            // while positive counts pass through unchanged.
            int l = k == 0 ? -1 : k;
            return l;
        }
        public virtual void Write(string d) => Write(NameMatcher.H(d));
        /// <summary>
        /// The cast keeps only the low 8 bits, so Write(300) hands the byte 44 to the helper; the
        /// long and char overloads below truncate the same way.
        /// </summary>
        public virtual void Write(int d) => SqliteExecutionException.B(inner, (byte)d, 823, 797);
        public virtual void Write(long d) => SqliteExecutionException.B(inner, (byte)d, 360, 322);
        public virtual void Write(char d) => SqliteExecutionException.B(inner, (byte)d, 745, 707);
        public virtual void Write(byte[] d, int e, int g) => SqliteRowUpdatedEventArgs.U(inner, d, e, g, 106, '8');
        public virtual void Write(byte[] b) => Write(b, 0, b.Length);
        /// <summary>
        /// Any inner stream other than a MemoryStream yields null instead of its contents.
        /// </summary>
        public virtual byte[] ToArray() => (inner is System.IO.MemoryStream ? OracleProviderInfo.ToByteArray((System.IO.MemoryStream)inner, 452, 500) : null) as byte[];
        /// <summary>
        /// A null inner stream is skipped, so Close on such a wrapper does nothing.
        /// </summary>
        public virtual void Close() { if (inner != null) MelmeTro.DbOps.ListViews.CloseStream(inner, 336, 355); }
        public virtual void Flush() => MelmeTro.DbOps.SqlIxsaRenCommand.FlushStream(inner, 'Ǖ', 387);
        internal static int GetParameterCount<T0>(T0 parameters, char key1, short key2) where T0 : System.Data.Common.DbParameterCollection
        {
            return parameters.Count;
        }
        internal static StringComparer GetComparer(int key1, short key2)
        {
            return System.StringComparer.InvariantCultureIgnoreCase;
        }

        internal static int CompareStrings<T0, T1>(T1 first, T0 second, System.StringComparison comparison, int key1, short key2) where T0 : class where T1 : class
        {
            // Both arguments are cast to string, so a non-string reference throws
            // InvalidCastException, while null references pass through to string.Compare.
            return string.Compare((string)(object)first, (string)(object)second, comparison);
        }
        internal static System.Data.DataTable GetSchemaTable<T0, T1>(T0 connection, T1 collectionName, string[] restrictions, int key1, short key2) where T0 : System.Data.Common.DbConnection where T1 : class
        {
            return connection.GetSchema((string)(object)collectionName, restrictions) as System.Data.DataTable;
        }
        internal static long GetLongLength<T0>(T0 array, short key1, char key2)
        {
            // Throws InvalidCastException when the argument is not an array.
            return ((System.Array)(object)array).LongLength;
        }
    }
}
