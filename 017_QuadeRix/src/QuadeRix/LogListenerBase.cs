namespace QuadeRix
{
    internal class LogListenerBase
    {
        /// <summary>
        /// A database port operation's log state: the log service (I), the open transaction depth
        /// (q), the transaction id (n), the log file's base name (Y) and its full path (K).
        /// </summary>
        internal sealed class LogRecord
        {
            internal MelmeTro.RSBLogService I;
            internal int q;
            internal string n;
            internal string Y;
            internal string K;
        }
    }
}
