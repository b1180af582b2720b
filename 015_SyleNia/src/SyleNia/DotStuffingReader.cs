/*
 * Wraps a ByteStream and, as bytes are read, doubles every dot that begins a line, the
 * dot-stuffing used for SMTP-style data. Read refills an internal buffer from the inner stream
 * only when the caller asks for more bytes than are pending. It then copies bytes out while
 * tracking whether the previous byte was a line feed. ReadByte goes through the same Read path.
 */
using System.Security.Cryptography.X509Certificates;

namespace SyleNia
{
    internal sealed class DotStuffingReader : ByteStream
    {
        private const byte Dot = 46;
        private const byte LineFeed = 10;
        private int position;
        internal ByteStream innerStream;
        private HttpHeaderConfigurator.ByteBuffer buffer;

        /// <summary>
        /// Starts with an empty buffer and the line-start flag set, so a dot as the very first byte
        /// is doubled too.
        /// </summary>
        internal DotStuffingReader(ByteStream inner)
        {
            buffer = new HttpHeaderConfigurator.ByteBuffer();
            byte[] empty = new byte[0];
            buffer.Data = (byte[])empty;
            position = 0;
            P = 0;
            bool atLineStart = true;
            buffer.IsComplete = atLineStart;
            innerStream = inner;
        }

        public override int ReadByte()
        {
            byte[] single = new byte[1];
            // A -1 from Read is returned as -1; any other byte is masked to 0–255 so it is never
            // negative.
            int result = Read(single, 0, 1) == -1 ? -1 : single[0] & 255;
            return result;
        }

        public override int Read(byte[] destination, int offset, int count)
        {
            // Refills only when the request exceeds the pending bytes: a new buffer of exactly
            // count bytes takes the pending bytes at its front, and the inner stream fills the
            // rest. At the end of the inner stream, -1 is returned only if nothing is pending;
            // pending bytes are still served.
            if (count > P)
            {
                byte[] previous = buffer.Data;
                buffer.Data = new byte[count];
                ArrayUtil.p(previous, position, buffer.Data, 0, P);
                int read = innerStream.Read(buffer.Data, P, count - P);
                if (read == -1)
                {
                    if (P == 0)
                    {
                        return -1;
                    }
                }
                else
                {
                    P += read;
                }
                position = 0;
            }
            int written = 0;
            int end = position + P;
            while (written < count && position < end)
            {
                // A dot at line start is written once here without advancing position, and the
                // flag is cleared, so the next pass writes the same dot again. For ".a" at line
                // start with count 3, the output is "..a".
                if (buffer.Data[position] == Dot && buffer.IsComplete)
                {
                    destination[offset + written++] = Dot;
                    buffer.IsComplete = false;
                    continue;
                }
                buffer.IsComplete = buffer.Data[position] == LineFeed;
                destination[offset + written++] = buffer.Data[position++];
            }
            // Doubling adds bytes, so count can be reached before the buffered input is used up;
            // the unread rest stays pending for the next call.
            P = end - position;
            return written;
        }

        public override void Flush()
        {
            innerStream.Flush();
        }

        /// <summary>
        /// Returns the certificate's Subject distinguished name.
        /// </summary>
        internal static string GetSubject<T0>(T0 certificate, int first, int second) where T0 : X509Certificate
        {
            return certificate.Subject;
        }
    }
}
