/*
 * Transforms one 8-byte block in place with three key schedules. The bytes are packed into two
 * little-endian 32-bit halves, run through BlockMixer steps and unpacked in the same byte order.
 * DecryptBlock applies the steps and keys in the opposite order from EncryptBlock. The class also
 * carries BlobRecord, a record type made only of fields.
 */
namespace SyleNia
{
    internal sealed class CipherHelper : AesCipher2
    {
        public CipherHelper()
        {
        }

        /// <summary>
        /// Only block[0..7] is read and written, so block needs at least 8 bytes. For example,
        /// bytes 01 02 03 04 05 06 07 08 load as halves 0x04030201 and 0x08070605.
        /// </summary>
        internal static void EncryptBlock(byte[] block, uint[] firstKey, uint[] secondKey, uint[] thirdKey)
        {
            uint[] halves = new uint[2];
            int position = 0;
            for (int i = 0; i < 2; i++)
            {
                // C# evaluates operands left to right, so the four post-increments read the bytes
                // in order. The top byte is cast to uint before the 24-bit shift so the combined
                // value stays uint.
                halves[i] = (uint)(block[position++] | block[position++] << 8 | block[position++] << 16) | (uint)block[position++] << 24;
            }

            BlockMixer.y(halves, firstKey);
            BlockMixer.O(halves, secondKey);
            BlockMixer.y(halves, thirdKey);

            position = 0;
            for (int i = 0; i < 2; i++)
            {
                block[position++] = (byte)halves[i];
                block[position++] = (byte)(halves[i] >> 8);
                block[position++] = (byte)(halves[i] >> 16);
                block[position++] = (byte)(halves[i] >> 24);
            }
        }

        internal static void DecryptBlock(byte[] block, uint[] firstKey, uint[] secondKey, uint[] thirdKey)
        {
            uint[] halves = new uint[2];
            int position = 0;
            for (int i = 0; i < 2; i++)
            {
                halves[i] = (uint)(block[position++] | block[position++] << 8 | block[position++] << 16) | (uint)block[position++] << 24;
            }

            // This mirrors EncryptBlock in reverse: O runs with the third key, then y with the
            // second, then O with the first.
            BlockMixer.O(halves, thirdKey);
            BlockMixer.y(halves, secondKey);
            BlockMixer.O(halves, firstKey);

            position = 0;
            for (int i = 0; i < 2; i++)
            {
                block[position++] = (byte)halves[i];
                block[position++] = (byte)(halves[i] >> 8);
                block[position++] = (byte)(halves[i] >> 16);
                block[position++] = (byte)(halves[i] >> 24);
            }
        }

        internal sealed class BlobRecord
        {
            internal byte[] Data;
            internal int Length;
            internal bool IsValid;
            internal string Name;
            internal string Title;
            internal byte[] Salt;
            internal string Label;
            internal bool IsEnabled;
            internal bool IsHidden;
            internal long Timestamp;
            internal IIndexedWriter Meta;

            internal BlobRecord()
            {
            }
        }
    }
}
