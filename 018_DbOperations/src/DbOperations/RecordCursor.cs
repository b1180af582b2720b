/*
 * Defines the base cursor contract that concrete cursors fill in, plus shared state: the query
 * text, and parameter names and values that AddParameter keeps side by side. Row stepping and
 * field access are abstract. MoveNext, IsClosed and Close have simple defaults that subclasses may
 * replace.
 */
namespace DbOperations
{
    public abstract class RecordCursor
    {
        /// <summary>
        /// Child list and current index, read by CompositeCursor; other cursors leave them at null
        /// and zero.
        /// </summary>
        internal StringifiableArrayList items;
        internal int position;
        private string sqlText = null;
        protected StringifiableArrayList names = new StringifiableArrayList();
        protected StringifiableArrayList values = new StringifiableArrayList();
        protected bool isLoaded = false;
        protected internal bool isClosed = false;

        public abstract bool Advance();

        public abstract int GetFieldCount();

        public abstract string GetFieldName(int index);

        public abstract object GetFieldValue(int index);

        public abstract string GetFieldTypeName(int index);

        public abstract string GetFieldString(int index);

        /// <summary>
        /// By default there is no further result set, so a single-source cursor stops after its own
        /// rows.
        /// </summary>
        public virtual bool MoveNext()
        {
            return false;
        }

        public virtual bool IsClosed()
        {
            return this.isClosed;
        }

        /// <summary>
        /// Only sets the flag; subclasses that hold resources override this.
        /// </summary>
        public virtual void Close()
        {
            this.isClosed = true;
        }

        public bool IsLoaded()
        {
            return this.isLoaded;
        }

        public virtual void SetText(string sqltext)
        {
            this.sqlText = sqltext;
        }

        public virtual string GetText()
        {
            object sqlTxt = this.sqlText;

            return sqlTxt as string;
        }

        public int GetCount()
        {
            return this.names.Size();
        }

        public string GetParameterName(int index)
        {
            return (this.names.GetItemAt(index)) as string;
        }

        public object GetParameterValue(int index)
        {
            return this.values.GetItemAt(index);
        }

        /// <summary>
        /// Index i of names matches index i of values, so GetParameterName(i) and
        /// GetParameterValue(i) describe the same entry. A duplicate key is stored again rather
        /// than replaced.
        /// </summary>
        public void AddParameter(string key, object val)
        {
            this.names.Add(key);
            this.values.Add(val);

            this.isLoaded = true;
        }

        internal sealed class CursorState
        {
            internal int position;
            internal Token source;
            internal int length;

            internal CursorState()
            {
            }
        }

        /// <summary>
        /// These helpers forward to Assembly.Location, Stream.Seek and StringBuilder.Append, and
        /// their two trailing int arguments are ignored.
        /// </summary>
        internal static string GetAssemblyLocation<T0>(T0 assembly, int reserved1, int reserved2) where T0 : System.Reflection.Assembly
        {
            return assembly.Location;
        }

        internal static long SeekStream(System.IO.Stream stream, long offset, System.IO.SeekOrigin origin, int reserved1, int reserved2)
        {
            return stream.Seek(offset, origin);
        }

        internal static System.Text.StringBuilder d(System.Text.StringBuilder builder, char[] value, int startIndex, int count, int reserved1, int reserved2)
        {
            return builder.Append(value, startIndex, count);
        }
    }
}
