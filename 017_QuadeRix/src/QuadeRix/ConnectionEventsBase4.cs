/*
 * Provides an abstract event base whose virtual callbacks for log messages, pings, headers,
 * responses, cancels and transfer progress do nothing, so a subclass overrides only the events it
 * handles; it also holds a small pending-state struct and a byte-reading helper.
 */
namespace QuadeRix
{
    using MelmeTro.ExcelportOps;
    using MelmeTro.PortOps;
    using System;
    using System.Runtime.InteropServices;

    internal abstract class ConnectionEventsBase4 : ILockWriter
    {
        public virtual void OnLogged(string message, int code, string description)
        {
        }

        public virtual void OnPing(int code)
        {
        }

        public virtual void OnHeader(int code, string description)
        {
        }

        public virtual void OnResponse(int code, string description)
        {
        }

        public virtual void OnCancel(int code)
        {
        }

        public virtual void OnRecord(int direction, long bytesTransferred, int percentDone)
        {
        }

        protected ConnectionEventsBase4()
        {
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct PendingState
        {
            internal UntypedList Buffer;
            internal bool IsDone;
        }

        /// <summary>
        /// Returns what Stream.ReadByte returns: 0 to 255 for a byte that was read, or -1 once the
        /// stream is at its end.
        /// </summary>
        internal static int ReadDecoded<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
        {
            return stream.ReadByte();
        }
    }
}
