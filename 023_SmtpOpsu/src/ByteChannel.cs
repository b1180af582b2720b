/*
 * Defines a contract for encoding a long into a slice of a byte array and decoding it back, with
 * subclasses choosing the byte layout.
 */
namespace SmtpOpsu
{
    /*
     * Referenced imports
     */
    using System.Net;
    using System.Net.Sockets;

    abstract class ByteChannel
    {
        public abstract void Write(long value, byte[] buffer, int offset, int length);

        public abstract long Read(byte[] buffer, int offset, int length);

        internal static void ConnectSocket<T0, T1>(T1 socket, T0 endPoint, char tag1, char tag2) where T0:
            EndPoint where T1: Socket
        {
            socket.Connect(endPoint);
        }
    }
}
