/*
 * Exception type built from a code and message, plus a static helper that closes any given socket.
 */
namespace AS2Connector34y {
    internal sealed class SocketCloser : ConnectorException2 {
        internal SocketCloser(int code, string message) : base(code, message) { }

        internal static void CloseSocket<T0>(T0 socket, int state, char key) where T0: System.Net.Sockets.Socket {
            socket.Close();
        }
    }
}
