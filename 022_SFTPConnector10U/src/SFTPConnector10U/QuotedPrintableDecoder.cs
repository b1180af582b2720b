/*
 * Decodes quoted-printable bytes chunk by chunk: each call joins the bytes left from the previous
 * call with the new ones and copies plain bytes through. Each =XY hex escape becomes one byte,
 * =CRLF soft line breaks are dropped, and an escape cut off at the end is kept in pending for the
 * next call. Malformed escapes throw a protocol-error SftpException2.
 */
namespace SFTPConnector10U
{
    using System;
    using MelmeTro.SftpconnectorOps;

    internal sealed class QuotedPrintableDecoder
    {
        /// <summary>
        /// Holds the unfinished tail of the previous chunk; it starts empty and is replaced on
        /// every call.
        /// </summary>
        internal byte[] pending = new byte[0];

        public QuotedPrintableDecoder()
        {
        }

        /// <summary>Decode everything between buffer[position] and the end of the stream</summary>
        /// <remarks>An incomplete escape sequence at the end is kept for the next call.</remarks>
        public byte[] Decode(byte[] data, int offset, int count)
        {
            // Joining pending with the new bytes lets an escape split across calls decode whole: a
            // chunk ending in =4 leaves =4 pending, and a next chunk 1B then decodes as =41
            // followed by B.
            byte[] combined = new byte[this.pending.Length + count];
            NetworkHelpers.CopyArray(pending, 0, combined, 0, pending.Length);
            NetworkHelpers.CopyArray(data, offset, combined, pending.Length, count);
            ByteBuffer output = new ByteBuffer();
            int current;
            int start = 0;
            byte[] pair = new byte[2];
            while (start < combined.Length)
            {
                int i = start;
                current = combined[i++];
                // 61, 13 and 10 are the ASCII codes of '=', CR and LF; each break below leaves
                // start at the '=', so the incomplete escape becomes the new pending.
                if (current == 61)
                {
                    if (i >= combined.Length)
                    {
                        break;
                    }

                    int next = combined[i++], value;
                    // A second '=' must be followed by CRLF, which is dropped, and the byte after
                    // it becomes the first hex digit; three more bytes must be present, otherwise
                    // the whole escape waits for the next call.
                    if (next == 61)
                    {
                        if (i + 2 >= combined.Length)
                        {
                            break;
                        }

                        if (combined[i++] == 13 && combined[i++] == 10)
                        {
                            next = combined[i++];
                        }
                        else
                        {
                            throw new SftpException2(1, "Protocol error.");
                        }
                    }

                    pair[0] = (byte)next;
                    if (i >= combined.Length)
                    {
                        break;
                    }

                    pair[1] = combined[i++];
                    // An '=' followed by CRLF is a soft line break and produces no output.
                    if (pair[0] == 13 && pair[1] == 10)
                    {
                        start = i;
                        continue;
                    }

                    bool firstIsHex = pair[0] >= 48 && pair[0] <= 57 || pair[0] >= 65 && pair[0] <= 70 || pair[0] >= 97 && pair[0] <= 102;
                    bool secondIsHex = pair[1] >= 48 && pair[1] <= 57 || pair[1] >= 65 && pair[1] <= 70 || pair[1] >= 97 && pair[1] <= 102;
                    if (firstIsHex && secondIsHex)
                    {
                        // Each hex digit gets its value by subtracting 48, 55 or 87 for '0'-'9',
                        // 'A'-'F' or 'a'-'f'; for =4a that is (52-48)<<4 | (97-87) = 0x4A.
                        value = (byte)((pair[0] - (pair[0] > 96 ? 87 : pair[0] > 64 ? 55 : 48)) << 4 & 240);
                        value |= (byte)((pair[1] - (pair[1] > 96 ? 87 : pair[1] > 64 ? 55 : 48)) & 15);
                        output.AppendInt32(value);
                    }
                    else
                    {
                        throw new SftpException2(1, "Protocol error.");
                    }
                }
                else
                {
                    output.AppendInt32(current);
                }

                start = i;
            }

            pending = PemCodec.Slice(combined, start, combined.Length - start);
            return output.ToArray();
        }

        internal static int LastIndexOfText<T0, T1>(T1 a, T0 b, int c, int keyA, int keyB) where T0 : class where T1 : class
        {
            return ((string)(object)a).LastIndexOf((string)(object)b, c);
        }
    }
}
