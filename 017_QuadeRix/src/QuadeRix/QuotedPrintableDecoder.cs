/*
 * Decodes quoted-printable bytes incrementally. Each Decode call joins the bytes left over from
 * the previous call with the new block, turns "=XX" hex escapes into single bytes, drops "=\r\n"
 * soft line breaks and copies every other byte unchanged. An escape cut off at the end of a block
 * is kept in pending and completed on the next call, so blocks may be split anywhere.
 */
namespace QuadeRix {
    internal sealed class QuotedPrintableDecoder {
        internal byte[] pending = new byte[0];
        public QuotedPrintableDecoder() {}
        public byte[] Decode(byte[] data, int offset, int count) {
            byte[] input = new byte[pending.Length + count];
            UtilityHelpers.CopyArray(pending, 0, input, 0, pending.Length);
            UtilityHelpers.CopyArray(data, offset, input, pending.Length, count);
            ByteBuffer5 output = new ByteBuffer5();
            int position = 0;
            byte[] hex = new byte[2];
            while (position < input.Length) {
                int next = position;
                int current = input[next++];
                // 61 is '='; each break below leaves position at this '=', so the incomplete
                // escape becomes the new pending bytes.
                if (current == 61) {
                    if (next >= input.Length) {
                        break;
                    }
                    int first = input[next++];
                    // A second '=' is accepted only when CR LF follows it, and the byte after that
                    // CR LF is then taken as the first hex digit; anything else throws code 1.
                    if (first == 61) {
                        if (next + 2 >= input.Length) {
                            break;
                        }
                        if (input[next++] == 13 && input[next++] == 10) {
                            first = input[next++];
                        } else {
                            throw new ConnectionException(1, "Protocol error.");
                        }
                    }
                    hex[0] = (byte)first;
                    if (next >= input.Length) {
                        break;
                    }
                    hex[1] = input[next++];
                    // "=\r\n" is a soft line break and produces no output.
                    if (hex[0] == 13 && hex[1] == 10) {
                        position = next;
                        continue;
                    }
                    bool firstValid = (hex[0] >= 48 && hex[0] <= 57) || (hex[0] >= 65 && hex[0] <= 70) || (hex[0] >= 97 && hex[0] <= 102);
                    bool secondValid = (hex[1] >= 48 && hex[1] <= 57) || (hex[1] >= 65 && hex[1] <= 70) || (hex[1] >= 97 && hex[1] <= 102);
                    if (firstValid && secondValid) {
                        // Digits subtract 48, 'A'-'F' subtract 55 and 'a'-'f' subtract 87; e.g.
                        // "=3D" gives (3 << 4) | 13 = 61, while a non-hex pair throws
                        // ConnectionException code 1.
                        int value = (byte)(((hex[0] - (hex[0] > 96 ? 87 : hex[0] > 64 ? 55 : 48)) << 4) & 240);
                        value |= (byte)((hex[1] - (hex[1] > 96 ? 87 : hex[1] > 64 ? 55 : 48)) & 15);
                        output.AppendInt32(value);
                    } else {
                        throw new ConnectionException(1, "Protocol error.");
                    }
                } else {
                    output.AppendInt32(current);
                }
                position = next;
            }
            pending = EncodingHelper.SliceBytes(input, position, input.Length - position);
            return output.ToArray();
        }
    }
}
