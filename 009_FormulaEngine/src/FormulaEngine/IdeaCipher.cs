/*
 * Implements the IDEA block function on 16-bit big-endian words. A 16-byte key expands into 52
 * subkeys, and CipherBlock runs eight rounds of six subkeys each, followed by a four-subkey output
 * step, over an 8-byte block in place. The same CipherBlock both encrypts and decrypts; only the
 * schedule differs, since decryption uses ComputeDecryptionKeys, which inverts and reorders the
 * encryption subkeys.
 */
namespace FormulaEngine
{
    internal sealed class IdeaCipher : IdeaAlgorithm                         
    {
        private static ushort ReadUInt16(byte[] data, int offset)
        {
            ushort b = (ushort)((ushort)(data[offset] << 8) & 0xff00 | data[offset + 1] & 0xff);
            return b;
        }

        private static void WriteUInt16(ushort value, byte[] data, int offset)
        {
            data[offset] = (byte)(value >> 8);
            data[offset + 1] = (byte)value;
        }

        internal static void ExpandEncryptionKeys(byte[] key, ushort[] keys)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                if (i < key.Length / 2)
                {
                    keys[i] = ReadUInt16(key, i * 2);
                }
                else
                {
                    // Each derived word joins the low 7 bits of one earlier word with the high 9
                    // bits of the next, so each group of eight words is the previous 128 bits
                    // rotated left by 25. For example, keys[8] = keys[1]<<9 | keys[2]>>7, and the
                    // pair wraps to keys[7],keys[0] at i=14 and to keys[0],keys[1] at i=15.
                    // Reaching back as far as 15 words relies on a 16-byte key filling the first
                    // eight.
                    uint temp1 = (uint)(keys[(i + 1) % 8 != 0 ? i - 7 : i - 15] & 0xffff);
                    uint temp2 = (uint)(keys[(i + 2) % 8 < 2 ? i - 14 : i - 6] & 0xffff);
                    keys[i] = (ushort)((temp1 << 9 | temp2 >> 7) & 0xffff);
                }
           }
        }

        internal static void ComputeDecryptionKeys(byte[] key, ushort[] keys)
        {
            ushort[] temp = new ushort[52];
            ExpandEncryptionKeys(key, temp);
            // Encryption subkeys are taken from the start and placed from the end: multiplicative
            // ones become inverses mod 65537 and additive ones become negations mod 65536. For
            // example, temp[0..3] fill keys[48..51]; then for i=42, keys[46] and keys[47] take
            // temp[4] and temp[5] unchanged, keys[42] = Inverse(temp[6]), keys[44] and keys[43]
            // take the negated temp[7] and temp[8], and keys[45] = Inverse(temp[9]).
            int j = 0;
            keys[48] = Inverse(temp[j++]);
            keys[49] = (ushort)(-temp[j++] & 0xffff);
            keys[50] = (ushort)(-temp[j++] & 0xffff);
            keys[51] = Inverse(temp[j++]);
            for (int i = 42; i >= 0; i -= 6)
            {
                keys[i + 4] = temp[j++];
                keys[i + 5] = temp[j++];
                keys[i] = Inverse(temp[j++]);
                if (i > 0)
                {
                    keys[i + 2] = (ushort)(-temp[j++] & 0xffff);
                    keys[i + 1] = (ushort)(-temp[j++] & 0xffff);
                }
                else
                {
                    keys[1] = (ushort)(-temp[j++] & 0xffff);
                    keys[2] = (ushort)(-temp[j++] & 0xffff);
                }
                keys[i + 3] = Inverse(temp[j++]);
            }
        }

        internal static void CipherBlock(byte[] block, ushort[] keys)
        {
            ushort X1 = ReadUInt16(block, 0 * 2);
            ushort X2 = ReadUInt16(block, 1 * 2);
            ushort X3 = ReadUInt16(block, 2 * 2);
            ushort X4 = ReadUInt16(block, 3 * 2);
            int i = 0;
            for (int j = 8; j > 0; j--)
            {
                X1 = Multiply(X1, keys[i++]);
                X2 = (ushort)(X2 + keys[i++] & 0xffff);
                X3 = (ushort)(X3 + keys[i++] & 0xffff);
                X4 = Multiply(X4, keys[i++]);
                var t0 = (ushort)(X1 ^ X3);
                t0 = Multiply(t0, keys[i++]);
                var t1 = (ushort)(t0 + (X2 ^ X4) & 0xffff);
                t1 = Multiply(t1, keys[i++]);
                t0 = (ushort)(t1 + t0 & 0xffff);
                X1 ^= t1;
                X4 ^= t0;
                t0 ^= X2;
                // The middle words trade places every round, X2 taking X3's side and X3 taking
                // X2's.
                X2 = (ushort)(X3 ^ t1);
                X3 = t0;
            }
            // The eight rounds used subkeys 0 to 47; subkeys 48 to 51 form the output step, which
            // writes X3 before X2 to undo the last round's trade.
            X1 = Multiply(X1, keys[i++]);
            WriteUInt16(X1, block, 0 * 2);
            WriteUInt16((ushort)(X3 + keys[i++] & 0xffff), block, 1 * 2);
            WriteUInt16((ushort)(X2 + keys[i++] & 0xffff), block, 2 * 2);
            X4 = Multiply(X4, keys[i]);
            WriteUInt16(X4, block, 3 * 2);
        }

        private static ushort Multiply(ushort x, ushort y)
        {
            // Multiplies modulo 65537, with 0 standing for 65536. Subtracting 1 and adding it back
            // makes c the full product, and the low part minus the high part (plus 1 on a borrow)
            // reduces it, since 65536 counts as minus one. For example, Multiply(2,3) gives 6,
            // while Multiply(0,2) gives lo 0, hi 2, d = -1, and so returns 65535.
            x = (ushort)((x & 0xffff) - 1 & 0xffff);
            ushort b = (ushort)((y & 0xffff) - 1 & 0xffff);
            uint c = (uint)((x & 0xffff) * (b & 0xffff) + (x & 0xffff) + (b & 0xffff) + 1);
            x = (ushort)(c & 0xffff);
            b = (ushort)((c >> 16) & 0xffff);
            int d = (x & 0xffff) - (b & 0xffff) + ((x & 0xffff) > (b & 0xffff) ? 0 : 1);
            x = (ushort)(d & 0xffff);
            return x;
        }

        private static ushort Inverse(ushort value)
        {
            // Runs the extended Euclidean algorithm against 65537; 0 (standing for 65536) and 1
            // are their own inverses and are returned unchanged. For example, with Inverse(2) the
            // first step gives q = 32768 and x2 = -32768, the next remainder is 0, and adding
            // 65537 yields 32769, since 2·32769 = 65538 ≡ 1.
            int modulus = 65537;
            int f = value & 0xffff;
            if (f <= 1)
            {
                return value;
            }
            int temp, x1, x2;
            x2 = 1;
            temp = 0;
            while (true)
            {
                int next = (modulus % f);
                int q = modulus / f;

                if (next == 0)
                {
                    if (x2 < 0) x2 += 65537;
                    value = (ushort)(x2 & 0xffff);
                    break;
                }
                modulus = f;
                f = next;

                x1 = x2;
                x2 = temp - q * x2;
                temp = x1;
             }
            return value;
        }
    }
}
