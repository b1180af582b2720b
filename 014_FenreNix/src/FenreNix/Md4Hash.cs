/*
 * Computes a 128-bit MD4 digest as a HashAlgorithm. HashCore gathers input into a 64-byte buffer
 * and calls ProcessBlock on each full block, which mixes it into four 32-bit chaining words.
 * HashFinal pads the message, appends its bit length and writes those words out little-endian.
 * Next to the hash sit static helpers that make their library call only when two key arguments XOR
 * to a given constant, and otherwise return a fixed value or do nothing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FenreNix {
    internal abstract class TransformBase {
        public abstract byte[] Transform(byte[] data, int count);

        protected TransformBase() {
        }

        /// <summary>
        /// Returns false whenever the keys do not XOR to 61, without reading the message-loop flag.
        /// </summary>
        internal static bool IsMessageLoopActive(short keyA, short keyB) {
            return (keyB ^ keyA) == 61 && System.Windows.Forms.Application.MessageLoop;
        }

        /// <summary>
        /// Reads one byte only when the keys XOR to 35; otherwise returns 4 and leaves the stream
        /// unread.
        /// </summary>
        internal static int ReadStreamByte<T0>(T0 stream, char keyA, char keyB) where T0 : Stream {
            if ((keyB ^ keyA) == 35) {
                return stream.ReadByte();
            }
            return 4;
        }

        /// <summary>
        /// The three generic arguments are cast to string, so passing anything else throws
        /// InvalidCastException once the keys match.
        /// </summary>
        internal static string ReplaceText<T0, T1, T2>(T0 source, T2 oldValue, T1 newValue, short keyA, short keyB) where T0 : class where T1 : class where T2 : class {
            if ((keyB ^ keyA) == 23) {
                return ((string)(object)source).Replace((string)(object)oldValue, (string)(object)newValue);
            }
            return null;
        }

        internal static int CountChars<T0>(T0 encoding, byte[] bytes, int index, int count, short keyA, short keyB) where T0 : Encoding {
            if ((keyA ^ keyB) == 23) {
                return encoding.GetCharCount(bytes, index, count);
            }
            return 10;
        }

        /// <summary>
        /// Does nothing at all when the keys do not XOR to 66, so encodedLength keeps its incoming
        /// value.
        /// </summary>
        internal static void SignCertificate(IntPtr provider, int keySpec, nsoftware.Sys.Internal.Public.CERT_INFO info, nsoftware.Sys.Internal.Public.CRYPT_ALGORITHM_IDENTIFIER algorithm, byte[] encoded, ref int encodedLength, int keyA, int keyB) {
            if ((keyB ^ keyA) == 66) {
                nsoftware.Sys.Internal.Public.CertMgrLib.CryptSignAndEncodeCertificate(provider, keySpec, info, algorithm, encoded, ref encodedLength);
            }
        }

        /// <summary>
        /// Auto layout lets the runtime order and pack the two fields as it chooses.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct HostContext {
            internal MelmeTro.core.CAspNetHost Host;
            internal StringComparer Comparer;
        }
    }

    internal sealed class Md4Hash : HashAlgorithm {
        /// <summary>
        /// Chaining words A through D, updated once per 64-byte block.
        /// </summary>
        private uint[] state = new uint[4];
        private byte[] buffer = new byte[64];
        private uint[] block = new uint[16];
        /// <summary>
        /// Bytes currently held in buffer, from 0 to 64; ProcessBlock resets it to 0.
        /// </summary>
        private int bufferLength = 0;
        /// <summary>
        /// Total input length in bytes. HashFinal turns it into bits in place, so it is only valid
        /// until then.
        /// </summary>
        private long byteCount = 0L;

        public Md4Hash() {
            HashSizeValue = 128;
            PpmdEncoderStream.ResetAlgorithm<HashAlgorithm>(this, 239, 239);
        }

        public override void Initialize() {
            byteCount = bufferLength = 0;
            state[0] = 0x67452301u;
            state[1] = 0xEFCDAB89u;
            state[2] = 0x98BADCFEu;
            state[3] = 0x10325476u;
        }

        protected override void HashCore(byte[] array, int offset, int count) {
            while (count > 0) {
                // n is worked out from the bytes still to consume and the room left in buffer.
                // Each pass either fills the buffer or uses up the input.
                int n = DecryptStream.ClampToLimit(count, 64 - bufferLength, 'i', 124);
                ByteHelper.CopyArray(array, offset, buffer, bufferLength, n);
                count -= n;
                offset += n;
                byteCount += n;
                bufferLength += n;
                if (bufferLength == 64) {
                    ProcessBlock();
                }
            }
        }

        protected override byte[] HashFinal() {
            // MD4 padding starts with a single 1 bit, the 0x80 byte, right after the data.
            buffer[bufferLength++] = 128;
            // The 8-byte length must fit at offsets 56 to 63. For example, a 60-byte tail makes
            // bufferLength 61, so that block is zero-filled and processed, and the length goes
            // into a fresh block.
            if (bufferLength > 56) {
                while (bufferLength < 64) {
                    buffer[bufferLength++] = 0;
                }
                ProcessBlock();
            }
            while (bufferLength < 56) {
                buffer[bufferLength++] = 0;
            }
            byteCount *= 8L;
            // This runs exactly twice, from 56 to 60 to 64, writing the 64-bit bit count
            // little-endian. For a 3-byte message, buffer[56] is 24 and bytes 57 to 63 are 0.
            while (bufferLength < 64) {
                buffer[bufferLength++] = (byte)(byteCount & 255L);
                buffer[bufferLength++] = (byte)(byteCount >> 8);
                buffer[bufferLength++] = (byte)(byteCount >> 16);
                buffer[bufferLength++] = (byte)(byteCount >> 24);
                byteCount >>= 32;
            }
            ProcessBlock();
            HashValue = new byte[16];
            int pos = 0;
            for (int k = 0; k < 4; k++) {
                HashValue[pos++] = (byte)(state[k] & 255u);
                HashValue[pos++] = (byte)(state[k] >> 8);
                HashValue[pos++] = (byte)(state[k] >> 16);
                HashValue[pos++] = (byte)(state[k] >> 24);
                // The state is zeroed after output, so Initialize must run before this instance
                // hashes again.
                state[k] = 0u;
            }
            return HashValue;
        }

        private static uint Rotate(uint value, int bits) {
            // Callers pass shifts from 3 to 19, so both shift counts stay within 1 to 31.
            return value << bits | value >> (32 - bits);
        }

        private static uint Select(uint x, uint y, uint z) {
            return x & y | ~x & z;
        }

        private static uint Majority(uint x, uint y, uint z) {
            return x & y | x & z | y & z;
        }

        private static uint Parity(uint x, uint y, uint z) {
            return x ^ y ^ z;
        }

        private void ProcessBlock() {
            uint a = state[0];
            uint b = state[1];
            uint c = state[2];
            uint d = state[3];
            int p = 0;
            // Unpacks the 64 buffered bytes into 16 little-endian words.
            for (int k = 0; k < 16; k++) {
                block[k] = (uint)(buffer[p++] | buffer[p++] << 8 | buffer[p++] << 16) | (uint)buffer[p++] << 24;
            }

            // Round 1 feeds words 0 to 15 in order, using rotations 3, 7, 11 and 19.
            for (int k = 0; k < 16; k += 4) {
                a = Rotate(a + Select(b, c, d) + block[k], 3);
                d = Rotate(d + Select(a, b, c) + block[k + 1], 7);
                c = Rotate(c + Select(d, a, b) + block[k + 2], 11);
                b = Rotate(b + Select(c, d, a) + block[k + 3], 19);
            }

            // Round 2 walks the words by column, for example 0, 4, 8 and 12 when k is 0.
            for (int k = 0; k < 4; k++) {
                a = Rotate(a + Majority(b, c, d) + block[k] + 0x5A827999u, 3);
                d = Rotate(d + Majority(a, b, c) + block[k + 4] + 0x5A827999u, 5);
                c = Rotate(c + Majority(d, a, b) + block[k + 8] + 0x5A827999u, 9);
                b = Rotate(b + Majority(c, d, a) + block[k + 12] + 0x5A827999u, 13);
            }

            // In round 3 the order array gives the word sequence 0, 8, 4, 12, 2, 10, 6, 14, 1, 9,
            // 5, 13, 3, 11, 7, 15.
            int[] order = { 0, 2, 1, 3 };
            foreach (int k in order) {
                a = Rotate(a + Parity(b, c, d) + block[k] + 0x6ED9EBA1u, 3);
                d = Rotate(d + Parity(a, b, c) + block[k + 8] + 0x6ED9EBA1u, 9);
                c = Rotate(c + Parity(d, a, b) + block[k + 4] + 0x6ED9EBA1u, 11);
                b = Rotate(b + Parity(c, d, a) + block[k + 12] + 0x6ED9EBA1u, 15);
            }

            // Adding the round output to the previous state chains this block into the running
            // digest.
            state[0] += a;
            state[1] += b;
            state[2] += c;
            state[3] += d;
            bufferLength = 0;
        }

        internal static DateTimeFormatInfo GetInvariantFormat(char keyA, char keyB) {
            // Returns the invariant culture's date format only when the keys XOR to 20, and null
            // otherwise.
            if ((keyA ^ keyB) == 20) {
                return DateTimeFormatInfo.InvariantInfo;
            }
            return null;
        }

        internal static byte[] GetDerEncoding(IntPtr certificate, char keyA, int keyB) {
            if ((keyB ^ keyA) == 111) {
                return nsoftware.Sys.Internal.Public.CertLib.GetDEREncoded(certificate);
            }
            return null;
        }

        internal static void FreeBuffer(nsoftware.Sys.Internal.Public.SecBuffer secBuffer, short keyA, short keyB) {
            // The context buffer is freed only when the keys XOR to 94.
            if ((keyB ^ keyA) == 94) {
                nsoftware.Sys.Internal.Public.SSLSockFilter.FreeContextBuffer(secBuffer);
            }
        }
    }
}
