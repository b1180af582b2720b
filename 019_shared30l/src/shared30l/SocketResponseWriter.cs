using System;
using System.Net.Sockets;
using System.Threading;
using System.Web;

namespace shared30l
{
    /// <summary>
    /// Encodes as an octet string. The static helpers ignore their int arguments.
    /// </summary>
    internal sealed class SocketResponseWriter : Asn1OctetString
    {
        public SocketResponseWriter()
        {
        }

        internal static int SendBytes(Socket socket, byte[] buffer, int offset, int size, SocketFlags flags, int guard1, int guard2)
        {
            // Returns the number of bytes sent, which can be fewer than size.
            return socket.Send(buffer, offset, size, flags);
        }

        internal static int CompareExchangeInt(ref int location, int value, int comparand, int guard1, int guard2)
        {
            // Returns the original value; location changes only when it equaled comparand.
            return Interlocked.CompareExchange(ref location, value, comparand);
        }

        internal static void SetBufferOutput(HttpResponse response, bool bufferOutput, int guard1, int guard2)
        {
            response.BufferOutput = bufferOutput;
        }

        internal static string GetScheme(UriBuilder builder, int guard1, int guard2)
        {
            return builder.Scheme;
        }
    }
}
