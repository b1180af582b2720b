namespace QuadeRix
{
    /// <summary>
    /// The socket engine of a FirewallConnection: hands each socket event straight to the
    /// connection given at construction.
    /// </summary>
    internal sealed class RelayConnection : SocketConnection3
    {
        private FirewallConnection connection;

        public RelayConnection(FirewallConnection connection, System.Net.Sockets.Socket socket, object owner)
            : base(connection, socket, owner)
        {
            this.connection = connection;
        }

        // Raised when a connect completes (null) or fails.
        public override void OnConnectionChanged(ProtocolException exception)
        {
            connection.HandleDisconnect(exception);
        }

        public override void OnDisconnected(ProtocolException exception)
        {
            connection.HandleConnectFailure(exception);
        }

        public override void OnDataReceived(byte[] buffer, bool complete)
        {
            connection.HandleReceived(buffer, complete);
        }

        public override void OnError(ProtocolException exception)
        {
            connection.HandleSslFailure(exception);
        }

        public override void OnSendReady()
        {
            connection.CheckConnectionReady();
        }

        public override void OnDataSent(int bytesSent, byte[] buffer)
        {
            connection.OnUnusedEvent(bytesSent, buffer);
        }
    }
}
