/*
 * Adapts socket client callbacks to a ProxyConnection. Each overridden TcpSocketClient callback
 * passes its arguments to a single connection method and does nothing more. The class also carries
 * static helpers for parsing integers and building certificate requests, and a Tables holder for
 * an int lookup array.
 */
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl
{
    internal sealed class SocketRelay : TcpSocketClient
    {
        /// <summary>
        /// Kept apart from the base constructor argument so that the callbacks can reach
        /// ProxyConnection members.
        /// </summary>
        private ProxyConnection connection;
        public SocketRelay(ProxyConnection connection, System.Net.Sockets.Socket socket, object state)
            : base(connection, socket, state)
        {
            this.connection = connection;
        }
        /// <summary>
        /// By the code, an error being set goes to OnConnectFailed and a disconnection goes to
        /// OnConnectCompleted.
        /// </summary>
        public override void OnErrorSet(HttpOpsException error)
        {
            this.connection.OnConnectFailed(error);
        }
        public override void OnDisconnected(HttpOpsException error)
        {
            this.connection.OnConnectCompleted(error);
        }
        public override void OnDataReceived(byte[] data, bool isLast)
        {
            this.connection.OnDataReceived(data, isLast);
        }
        public override void OnFailure(HttpOpsException error)
        {
            this.connection.OnSocketError(error);
        }
        public override void OnClosed()
        {
            this.connection.CheckAuthState();
        }
        public override void OnWouldBlock()
        {
            this.connection.ClearAuthFlag();
        }
        public override void OnSendReady(int count, byte[] data)
        {
            this.connection.OnRawData(count, data);
        }
        /// <summary>
        /// text must be a string at runtime, or the cast throws; the last two parameters are
        /// ignored.
        /// </summary>
        static internal bool TryParseInt<T0>(T0 text, ref int value, char unused1, int unused2) where T0 : class
        {
            return int.TryParse((string)(object)text, out value);
        }
        /// <summary>
        /// Passes the request bytes to CertMgrLib.SetCSR; both short parameters are ignored.
        /// </summary>
        static internal CERT_REQUEST_INFO CreateCertRequest(byte[] request, short unused1, short unused2)
        {
            return CertMgrLib.SetCSR(request);
        }
        internal sealed class Tables
        {
            internal int[] Lookup;
            internal Tables()
            {
            }
        }
    }
}
