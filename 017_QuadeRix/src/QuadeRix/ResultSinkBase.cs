namespace QuadeRix
{
    /// <summary>
    /// Empty default handlers, so subclasses override only the log, data or row events they need.
    /// </summary>
    internal abstract class ResultSinkBase : IEventLogWriter
    {
        protected ResultSinkBase()
        {
        }

        public virtual void OnLog(int code, string message)
        {
        }

        public virtual void OnData(byte[] data)
        {
        }

        public virtual void OnRowDetail(int a, string b, int c, string d, string f, string h, int i)
        {
        }

        /// <summary>
        /// Holds a source and its binding with no behaviour of its own.
        /// </summary>
        internal sealed class ColumnMap
        {
            internal IStreamBuilder Source;
            internal AmazonEcsClient Binding;

            internal ColumnMap()
            {
            }
        }

        /// <summary>
        /// Holds a set of three marker characters.
        /// </summary>
        internal sealed class CharSet2
        {
            internal char OpenChar;
            internal char CloseChar;
            internal char EscapeChar;

            internal CharSet2()
            {
            }
        }
    }
}
