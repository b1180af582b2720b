/*
 * Builds AES substitution and round lookup tables once, expands a 128-, 192- or 256-bit key into
 * forward and inverse round-key schedules, and encrypts or decrypts one 16-byte block in place. An
 * abstract authenticated-cipher base keeps the key, IV, associated data and tag, checks tag sizes,
 * and passes them to factory methods that subclasses implement. GcmAes implements those factories
 * with GCM size rules and with an encryptor and a decryptor that expand the key through AesCore
 * and then drive GcmCore in order: initialize, IV, associated data, data, then tag finalization.
 * The decryptor returns plaintext only after the computed tag matches the expected tag.
 */
using HttpOpsl;
using System;
using System.Collections;
using System.Security.Cryptography;

namespace HttpOpsl
{
    /// <summary>
    /// Stateless AES block engine: all tables are static and filled once by the type initializer,
    /// and callers own the key-schedule arrays passed into ExpandKey, EncryptBlock and
    /// DecryptBlock.
    /// </summary>
    internal sealed class AesCore : AesCipher2
    {
        /// <summary>
        /// Forward S-box, indexed by byte value; entries are 0..255 even though they are stored as
        /// uint so they can be shifted straight into words.
        /// </summary>
        private static uint[] SBox;
        /// <summary>
        /// Encrypt0..Encrypt3 merge SubBytes and MixColumns for one input byte; each table is the
        /// previous one rotated right by 8 bits, one per byte position.
        /// </summary>
        private static uint[] Encrypt0;
        private static uint[] Encrypt1;
        private static uint[] Encrypt2;
        private static uint[] Encrypt3;
        private static uint[] InverseSBox;
        /// <summary>
        /// Decrypt0..Decrypt3 merge InvSubBytes and InvMixColumns in the same rotated layout as the
        /// encrypt tables.
        /// </summary>
        private static uint[] Decrypt0;
        private static uint[] Decrypt1;
        private static uint[] Decrypt2;
        private static uint[] Decrypt3;
        /// <summary>
        /// Ten round constants, each stored in the top byte of a word so it lines up with the first
        /// byte of a key-schedule word.
        /// </summary>
        private static uint[] RoundConstants;
        /// <summary>
        /// KeyMix tables apply InvMixColumns alone (no S-box), so ExpandKey can turn forward round
        /// keys into equivalent decryption round keys.
        /// </summary>
        private static uint[] KeyMix0;
        private static uint[] KeyMix1;
        private static uint[] KeyMix2;
        private static uint[] KeyMix3;

        /// <summary>
        /// Rotates a word right by one byte, e.g. 0x11223344 becomes 0x44112233.
        /// </summary>
        static uint RotateRight8(uint d)
        {
            uint b;
            b = d << 24 | d >> 8;
            return (b);
        }

        /// <summary>
        /// Doubles a byte in the AES field: shift left, keep 8 bits, and XOR 27 when the top bit
        /// was set. Example: 0x57 gives 0xAE, and 0x80 gives 0x00 ^ 27 = 0x1B.
        /// </summary>
        static uint XTime(uint d)
        {
            uint b;
            b = (d << 1) & 255 ^ ((d & 128) != 0 ? (uint)27 : 0);
            return (b);
        }

        /// <summary>
        /// Multiplies two field elements as exp[(log a + log b) mod 255]; zero is tested first
        /// because zero has no logarithm, and the product is zero whenever either input is.
        /// </summary>
        static uint GfMultiply(uint d, uint b, uint[] e, uint[] q)
        {
            uint a2;
            a2 = (d != 0 && b != 0) ? (e[(q[d] + q[b]) % 255]) : 0;
            return (a2);
        }

        /// <summary>
        /// Fills every table in dependency order: exp/log first, then round constants, then the
        /// S-boxes built from inverses, then the round tables built from the S-boxes, and finally
        /// KeyMix built from both.
        /// </summary>
        static AesCore()
        {
            SBox = new uint[256];
            Encrypt0 = new uint[256];
            Encrypt1 = new uint[256];
            Encrypt2 = new uint[256];
            Encrypt3 = new uint[256];
            InverseSBox = new uint[256];
            Decrypt0 = new uint[256];
            Decrypt1 = new uint[256];
            Decrypt2 = new uint[256];
            Decrypt3 = new uint[256];
            RoundConstants = new uint[10];
            KeyMix0 = new uint[256];
            KeyMix1 = new uint[256];
            KeyMix2 = new uint[256];
            KeyMix3 = new uint[256];

            uint d, q, k;
            uint[] exp = new uint[256];
            uint[] log = new uint[256];

            d = 0;
            q = 1;
            // Walks powers of 3 (q ^ 2q) to fill exp and log. exp[255] wraps back to 1, so log[1]
            // ends as 255 instead of 0; both the mod 255 in GfMultiply and the 255 - log lookup
            // below give the same results either way.
            while (d < 256)
            {
                exp[d] = q;
                log[q] = d;
                d++;
                q ^= XTime(q);
            }

            d = 0;
            q = 1;
            // Doubling from 1 gives 1, 2, 4, ..., 0x80 and then 0x1B and 0x36, each shifted into
            // the top byte.
            while (d < 10)
            {
                RoundConstants[d] = q << 24;
                d++;
                q = XTime(q);
            }

            // Zero has no multiplicative inverse, so its S-box entry is set directly and the loop
            // below starts at 1.
            SBox[0] = 99;
            InverseSBox[99] = 0;

            d = 1;
            while (d < 256)
            {
                // exp[255 - log[d]] is the multiplicative inverse of d because the exponents add
                // up to 255, which maps back to 1.
                q = exp[255 - log[d]];
                k = q;
                // Four one-bit left rotations of the inverse are XORed into it, and then 99 is
                // added; this is the AES affine transform. The inverse S-box is filled from the
                // same pair of values.
                k = ((k << 1) | (k >> 7)) & 255;

                q ^= k;

                k = ((k << 1) | (k >> 7)) & 255;
                q ^= k;

                k = ((k << 1) | (k >> 7)) & 255;
                q ^= k;

                k = ((k << 1) | (k >> 7)) & 255;
                q ^= (k ^ 99);

                SBox[d] = q;
                InverseSBox[q] = d;

                d++;
            }

            d = 0;
            while (d < 256)
            {
                q = SBox[d];
                k = XTime(q);

                // Packs the MixColumns column for S-box output s from the top byte down as 2s, s,
                // s, 3s, where k is 2s and q ^ k is 3s.
                Encrypt0[d] = (q ^ k ^ (q << 8) ^ (q << 16) ^ (k << 24));
                Encrypt1[d] = RotateRight8(Encrypt0[d]);
                Encrypt2[d] = RotateRight8(Encrypt1[d]);
                Encrypt3[d] = RotateRight8(Encrypt2[d]);

                // The decrypt tables use the inverse S-box value, so each one is InvSubBytes
                // followed by the 14, 9, 13, 11 column written from the top byte down.
                k = InverseSBox[d];

                Decrypt0[d] = GfMultiply(11, k, exp, log) ^ (GfMultiply(13, k, exp, log) << 8) ^ (GfMultiply(9, k, exp, log) << 16) ^ (GfMultiply(14, k, exp, log) << 24);
                Decrypt1[d] = RotateRight8(Decrypt0[d]);
                Decrypt2[d] = RotateRight8(Decrypt1[d]);
                Decrypt3[d] = RotateRight8(Decrypt2[d]);
                d++;
            }

            d = 0;
            while (d < 256)
            {
                // Feeding SBox[d] into a Decrypt table undoes the inverse S-box inside it, so what
                // is left is InvMixColumns of the raw byte d.
                KeyMix0[d] = Decrypt0[SBox[d]];
                KeyMix1[d] = Decrypt1[SBox[d]];
                KeyMix2[d] = Decrypt2[SBox[d]];
                KeyMix3[d] = Decrypt3[SBox[d]];
                d++;
            }
        }

        /// <summary>
        /// Reads four bytes big-endian starting at q; the caller must leave at least four bytes
        /// from q.
        /// </summary>
        static uint ReadUInt32(byte[] d, int q)
        {
            uint b = ((((uint)(d[q]) << 24) & 0xff000000) |
                    (((uint)(d[q + 1]) << 16) & 0x00ff0000) |
                    (((uint)(d[q + 2]) << 8) & 0x0000ff00) |
                    (((uint)(d[q + 3])) & 0x000000ff));
            return b;
        }

        /// <summary>
        /// Writes the forward schedule into e, writes the decryption schedule into u and returns
        /// the round count. The key must be 16, 24 or 32 bytes. The 192-bit loop fills 54 words and
        /// the 256-bit loop fills 64, beyond the 4 × (rounds + 1) that are used, so e must hold at
        /// least 64 words; the callers in this file pass 64 for both arrays.
        /// </summary>
        internal static int ExpandKey(byte[] d, uint[] e, uint[] u)
        {
            int n = 0;
            int c = 0;
            int keyBits = d.Length * 8;
            int q = 10;
            // Round count by key size: 10, 12 or 14, which gives 11, 13 or 15 round keys of four
            // words each.
            switch (keyBits)
            {
                case 128: q = 10; break;
                case 192: q = 12; break;
                case 256: q = 14; break;
            }

            // The first keyBits / 32 schedule words are the key itself, e.g. 4 words for a 16-byte
            // key.
            for (n = 0; n < (keyBits >> 5); n++)
            {
                e[n] = ReadUInt32(d, n * 4);
            }

            switch (keyBits)
            {
                case 128:
                    n = 0;
                    c = 0;
                    while (n < 10)
                    {
                        // The first word of each group is the word one group back, XOR the round
                        // constant, XOR the S-box applied to the last word rotated left by one
                        // byte (its byte taken from bits 16..23 goes to the top).
                        e[c + 4] = e[c] ^ RoundConstants[n] ^ (SBox[(e[c + 3] >> 16) & 255] << 24) ^ (SBox[(e[c + 3] >> 8) & 255] << 16) ^ (SBox[(e[c + 3]) & 255] << 8) ^ (SBox[(e[c + 3] >> 24) & 255]);
                        e[c + 5] = e[c + 1] ^ e[c + 4];
                        e[c + 6] = e[c + 2] ^ e[c + 5];
                        e[c + 7] = e[c + 3] ^ e[c + 6];
                        n++;
                        c += 4;
                    }
                    break;
                case 192:
                    n = 0;
                    c = 0;
                    while (n < 8)
                    {
                        e[c + 6] = e[c] ^ RoundConstants[n] ^ (SBox[(e[c + 5] >> 16) & 255] << 24) ^ (SBox[(e[c + 5] >> 8) & 255] << 16) ^ (SBox[(e[c + 5]) & 255] << 8) ^ (SBox[(e[c + 5] >> 24) & 255]);
                        e[c + 7] = e[c + 1] ^ e[c + 6];
                        e[c + 8] = e[c + 2] ^ e[c + 7];
                        e[c + 9] = e[c + 3] ^ e[c + 8];
                        e[c + 10] = e[c + 4] ^ e[c + 9];
                        e[c + 11] = e[c + 5] ^ e[c + 10];
                        n++;
                        c += 6;
                    }
                    break;
                case 256:
                    n = 0;
                    while (n < 7)
                    {
                        e[c + 8] = e[c] ^ RoundConstants[n] ^ (SBox[(e[c + 7] >> 16) & 255] << 24) ^ (SBox[(e[c + 7] >> 8) & 255] << 16) ^ (SBox[(e[c + 7]) & 255] << 8) ^ (SBox[(e[c + 7] >> 24) & 255]);
                        e[c + 9] = e[c + 1] ^ e[c + 8];
                        e[c + 10] = e[c + 2] ^ e[c + 9];
                        e[c + 11] = e[c + 3] ^ e[c + 10];
                        // Only for 256-bit keys: the middle word of each 8-word group also goes
                        // through the S-box, but with no rotation and no round constant.
                        e[c + 12] = e[c + 4] ^ (SBox[(e[c + 11] >> 24) & 255] << 24) ^ (SBox[(e[c + 11] >> 16) & 255] << 16) ^ (SBox[(e[c + 11] >> 8) & 255] << 8) ^ (SBox[(e[c + 11]) & 255]);
                        e[c + 13] = e[c + 5] ^ e[c + 12];
                        e[c + 14] = e[c + 6] ^ e[c + 13];
                        e[c + 15] = e[c + 7] ^ e[c + 14];
                        n++;
                        c += 8;
                    }
                    break;
            }

            // The decryption schedule lists the round keys in reverse. For a 128-bit key, c is 40
            // here, so u starts with e[40..43], then e[36..39] and so on, and ends with e[0..3].
            int t = 0;
            u[t++] = e[c++];
            u[t++] = e[c++];
            u[t++] = e[c++];
            u[t++] = e[c++];
            n = 1;
            while (n < q)
            {
                // Each pass has just moved c four words past the group it read, so going back 8
                // lands on the previous round key.
                c -= 8;
                // The middle round keys go through InvMixColumns via KeyMix so DecryptBlock can
                // add them after its combined table lookups. The first and last keys stay raw
                // because those rounds have no MixColumns.
                u[t++] = KeyMix0[(e[c] >> 24) & 255] ^ KeyMix1[(e[c] >> 16) & 255] ^ KeyMix2[(e[c] >> 8) & 255] ^ KeyMix3[(e[c]) & 255];
                c++;
                u[t++] = KeyMix0[(e[c] >> 24) & 255] ^ KeyMix1[(e[c] >> 16) & 255] ^ KeyMix2[(e[c] >> 8) & 255] ^ KeyMix3[(e[c]) & 255];
                c++;
                u[t++] = KeyMix0[(e[c] >> 24) & 255] ^ KeyMix1[(e[c] >> 16) & 255] ^ KeyMix2[(e[c] >> 8) & 255] ^ KeyMix3[(e[c]) & 255];
                c++;
                u[t++] = KeyMix0[(e[c] >> 24) & 255] ^ KeyMix1[(e[c] >> 16) & 255] ^ KeyMix2[(e[c] >> 8) & 255] ^ KeyMix3[(e[c]) & 255];
                c++;
                n++;
            }

            c -= 8;
            u[t++] = e[c++];
            u[t++] = e[c++];
            u[t++] = e[c++];
            u[t++] = e[c++];

            return q;
        }

        /// <summary>
        /// Encrypts the first 16 bytes of d in place with forward schedule e and round count t from
        /// ExpandKey. It runs t - 1 table rounds and then a final round that uses only the S-box.
        /// </summary>
        internal static void EncryptBlock(byte[] d, uint[] e, int t)
        {
            uint[] j = new uint[4];
            uint[] f = new uint[4];
            uint[] l;
            int n = 0;
            int u = 0;
            int a3 = 0;
            u = 0;
            while (u < 4)
            {
                // Loads each 4-byte column big-endian and adds round key 0 at the same time.
                j[u] = e[n++] ^ (((uint)(d[a3++] << 24) & 0xff000000) | ((uint)(d[a3++] << 16) & 0x00ff0000) | ((uint)(d[a3++] << 8) & 0x0000ff00) | ((uint)(d[a3++]) & 0x000000ff));
                u++;
            }

            u = 1;
            while (u < t)
            {
                // Taking the top byte from column i, the next byte from i + 1, and so on (wrapping
                // at 4) is ShiftRows; the four tables supply SubBytes and MixColumns for each byte
                // position.
                f[0] = e[n++] ^ Encrypt0[(j[0] >> 24) & 255] ^ Encrypt1[(j[1] >> 16) & 255] ^ Encrypt2[(j[2] >> 8) & 255] ^ Encrypt3[(j[3]) & 255];
                f[1] = e[n++] ^ Encrypt0[(j[1] >> 24) & 255] ^ Encrypt1[(j[2] >> 16) & 255] ^ Encrypt2[(j[3] >> 8) & 255] ^ Encrypt3[(j[0]) & 255];
                f[2] = e[n++] ^ Encrypt0[(j[2] >> 24) & 255] ^ Encrypt1[(j[3] >> 16) & 255] ^ Encrypt2[(j[0] >> 8) & 255] ^ Encrypt3[(j[1]) & 255];
                f[3] = e[n++] ^ Encrypt0[(j[3] >> 24) & 255] ^ Encrypt1[(j[0] >> 16) & 255] ^ Encrypt2[(j[1] >> 8) & 255] ^ Encrypt3[(j[2]) & 255];
                // Swaps the state and output buffers so the next round reads this round's result
                // without copying.
                l = f;
                f = j;
                j = l;
                u++;
            }

            // The last round has no MixColumns, so it looks up the plain S-box and shifts each
            // byte back into its position.
            f[0] = e[n++] ^ (SBox[(j[0] >> 24) & 255] << 24) ^ (SBox[(j[1] >> 16) & 255] << 16) ^ (SBox[(j[2] >> 8) & 255] << 8) ^ (SBox[(j[3]) & 255]);
            f[1] = e[n++] ^ (SBox[(j[1] >> 24) & 255] << 24) ^ (SBox[(j[2] >> 16) & 255] << 16) ^ (SBox[(j[3] >> 8) & 255] << 8) ^ (SBox[(j[0]) & 255]);
            f[2] = e[n++] ^ (SBox[(j[2] >> 24) & 255] << 24) ^ (SBox[(j[3] >> 16) & 255] << 16) ^ (SBox[(j[0] >> 8) & 255] << 8) ^ (SBox[(j[1]) & 255]);
            f[3] = e[n++] ^ (SBox[(j[3] >> 24) & 255] << 24) ^ (SBox[(j[0] >> 16) & 255] << 16) ^ (SBox[(j[1] >> 8) & 255] << 8) ^ (SBox[(j[2]) & 255]);

            u = 0;
            a3 = 0;
            while (u < 4)
            {
                // Stores the columns back into d big-endian, overwriting the input block.
                d[a3++] = (byte)((f[u]) >> 24);
                d[a3++] = (byte)((f[u]) >> 16);
                d[a3++] = (byte)((f[u]) >> 8);
                d[a3++] = (byte)(f[u]);
                u++;
            }

        }

        /// <summary>
        /// Decrypts the first 16 bytes of d in place using the inverse schedule u from ExpandKey
        /// and the same round count e.
        /// </summary>
        internal static void DecryptBlock(byte[] d, uint[] t, int e)
        {
            uint[] l = new uint[4];
            uint[] j = new uint[4];
            uint[] z;
            int q = 0;
            int f = 0;
            int a4 = 0;
            f = 0;
            while (f < 4)
            {
                l[f] = t[q++] ^ (((uint)(d[a4++] << 24) & 0xff000000) | ((uint)(d[a4++] << 16) & 0x00ff0000) | ((uint)(d[a4++] << 8) & 0x0000ff00) | ((uint)(d[a4++]) & 0x000000ff));
                f++;
            }

            f = 1;
            while (f < e)
            {
                // Inverse ShiftRows takes the bytes from columns i, i + 3, i + 2 and i + 1, the
                // mirror of the encrypt order.
                j[0] = t[q++] ^ Decrypt0[(l[0] >> 24) & 255] ^ Decrypt1[(l[3] >> 16) & 255] ^ Decrypt2[(l[2] >> 8) & 255] ^ Decrypt3[(l[1]) & 255];
                j[1] = t[q++] ^ Decrypt0[(l[1] >> 24) & 255] ^ Decrypt1[(l[0] >> 16) & 255] ^ Decrypt2[(l[3] >> 8) & 255] ^ Decrypt3[(l[2]) & 255];
                j[2] = t[q++] ^ Decrypt0[(l[2] >> 24) & 255] ^ Decrypt1[(l[1] >> 16) & 255] ^ Decrypt2[(l[0] >> 8) & 255] ^ Decrypt3[(l[3]) & 255];
                j[3] = t[q++] ^ Decrypt0[(l[3] >> 24) & 255] ^ Decrypt1[(l[2] >> 16) & 255] ^ Decrypt2[(l[1] >> 8) & 255] ^ Decrypt3[(l[0]) & 255];
                z = j;
                j = l;
                l = z;
                f++;
            }

            // The final round uses only the inverse S-box and the last entry of the inverse
            // schedule, which is the original key's first four words.
            j[0] = t[q++] ^ (InverseSBox[(l[0] >> 24) & 255] << 24) ^ (InverseSBox[(l[3] >> 16) & 255] << 16) ^ (InverseSBox[(l[2] >> 8) & 255] << 8) ^ (InverseSBox[(l[1]) & 255]);
            j[1] = t[q++] ^ (InverseSBox[(l[1] >> 24) & 255] << 24) ^ (InverseSBox[(l[0] >> 16) & 255] << 16) ^ (InverseSBox[(l[3] >> 8) & 255] << 8) ^ (InverseSBox[(l[2]) & 255]);
            j[2] = t[q++] ^ (InverseSBox[(l[2] >> 24) & 255] << 24) ^ (InverseSBox[(l[1] >> 16) & 255] << 16) ^ (InverseSBox[(l[0] >> 8) & 255] << 8) ^ (InverseSBox[(l[3]) & 255]);
            j[3] = t[q++] ^ (InverseSBox[(l[3] >> 24) & 255] << 24) ^ (InverseSBox[(l[2] >> 16) & 255] << 16) ^ (InverseSBox[(l[1] >> 8) & 255] << 8) ^ (InverseSBox[(l[0]) & 255]);

            f = 0;
            a4 = 0;
            while (f < 4)
            {
                d[a4++] = (byte)((j[f]) >> 24);
                d[a4++] = (byte)((j[f]) >> 16);
                d[a4++] = (byte)((j[f]) >> 8);
                d[a4++] = (byte)(j[f]);
                f++;
            }

        }

    }
}

namespace HttpOpsl
{
    /// <summary>
    /// Holds the state shared by authenticated modes (associated data, tag, tag size held in
    /// feedbackBits) and sends each transform request to the abstract CreateEncryptorInternal or
    /// CreateDecryptorInternal.
    /// </summary>
    internal abstract class AeadBase : CipherBase
    {
        /// <summary>
        /// Starts empty, so a decryptor built before SetTag is called receives a zero-length tag.
        /// </summary>
        protected byte[] tag = new byte[0];
        private byte[] associatedData = new byte[0];

        protected AeadBase()
        {
        }

        public static string AesGcmName = "AES-GCM";
        public static string ChaCha20Poly1305Name = "CHACHA20-POLY1305";
        public static string InvalidName = "Invalid";
        /// <summary>
        /// Stays null until a subclass sets it; IsLegalTagSize loops over it, so SetTagSize needs
        /// it to be set first.
        /// </summary>
        protected KeySizes[] legalTagSizes = null;

        public abstract IAuthenticatedTransform CreateEncryptorInternal(byte[] p0, byte[] p1, byte[] p2);
        public abstract IAuthenticatedTransform CreateDecryptorInternal(byte[] p0, byte[] p1, byte[] p2, byte[] p3);


        /// <summary>
        /// Sets the authentication data. Authentication data is used during the encyption and decryption process,
        /// but is not altered by this process.
        /// </summary>
        public virtual void SetAssociatedData(byte[] d)
        {
            associatedData = (byte[])XteaCore.CloneValue<Array>(d, 'e', 103);
        }

        /// <summary>
        /// Gets the authentication data. Authentication data is used during the encyption and decryption process,
        /// but is not altered by this process.
        /// </summary>
        public virtual byte[] GetAssociatedData()
        {
            Array d = associatedData;
            return d as byte[];
        }

        /// <summary>
        /// Sets the authentication tag. The authentication tag is generated during encryption, and must be provided
        /// at decryption time.
        /// </summary>
        public virtual void SetTag(byte[] d)
        {
            // Stores the caller's array reference as it is; later changes to that array change the
            // tag that decryptors receive.
            tag = d;
        }

        /// <summary>
        /// Gets the authentication tag. The authentication tag is generated during encryption, and must be provided
        /// at decryption time.
        /// </summary>
        public virtual byte[] GetTag()
        {
            object d = tag;
            return (byte[])d;
        }

        /// <summary>
        /// Gets the tag length.
        /// </summary>
        public virtual int GetKeyBits()
        {
            // Returns the tag size in bits held in feedbackBits, the same value SetTagSize writes;
            // the GCM transforms receive it as their tag length.
            int d = feedbackBits;
            return d;
        }


        /// <summary>
        /// Sets the tag length.
        /// </summary>
        public virtual void SetTagSize(int d)
        {
            // An invalid size throws and leaves the previous tag size in place.
            bool c = this.IsLegalTagSize(d);

            if (!c)
            {
                throw new CryptographicException("Tag length is not valid.");
            }

            feedbackBits = d;
        }

        /// <summary>
        /// Sets the initialization vector (IV) for the symmetric algorithm.
        /// </summary>
        public override void SetIvBytes(byte[] d)
        {
            IVValue = (byte[])XteaCore.CloneValue<Array>(d, '-', 47);
        }

        /// <summary>
        /// Sets the Nonce for this operation.
        /// </summary>
        /// <param name="d">The value of the nonce (IV).</param>
        /// <returns>true if the nonce was accepted, otherwise false.</returns>
        public virtual bool TrySetNonce(byte[] d)
        {
            bool c;
            // The size is checked in bits, e.g. a 12-byte nonce is checked as 96. A rejected nonce
            // leaves the current IV unchanged and returns false.
            bool e = !IsValidNonceSize(d.Length * 8);

            if (!e)
            {
                IVValue = (byte[])XteaCore.CloneValue<Array>(d, '\u009B', 153);
                c = true;
            }
            else
            {
                c = false;
            }

            return c;
        }

        public override ICryptoTransform CreateEncryptor()
        {
            object d;
            // With no key set yet, one is generated before the encryptor is built; the IV is not
            // generated here.
            bool e = !(KeyValue == null);
            if (!e)
            {
                SymmetricKeyEncoder.GenerateSymmetricKey<SymmetricAlgorithm>(this, 423, 429);
            }

            d = BuildEncryptor(KeyValue, IVValue, associatedData);
            return d as ICryptoTransform;
        }

        public override ICryptoTransform CreateDecryptor()
        {
            object d = this.BuildDecryptor(KeyValue, IVValue, associatedData);
            return d as ICryptoTransform;
        }

        public override ICryptoTransform CreateEncryptor(byte[] d, byte[] c)
        {
            object e = CreateEncryptorInternal(d, c, associatedData);
            return e as ICryptoTransform;
        }

        public override ICryptoTransform CreateDecryptor(byte[] d, byte[] c)
        {
            // Uses the supplied key and IV together with the associated data and tag already
            // stored on this object.
            object e = this.CreateDecryptorInternal(d, c, associatedData, tag);
            return (ICryptoTransform)e;
        }

        /// <summary>
        /// Creates a symmetric cryptographic object.
        /// </summary>
        public IAuthenticatedTransform BuildEncryptor(byte[] d, byte[] c, byte[] e)
        {
            object q = CreateEncryptorInternal(d, c, e);
            return (IAuthenticatedTransform)q;
        }

        /// <summary>
        /// Creates a symmetric cryptographic object.
        /// </summary>
        public IAuthenticatedTransform BuildDecryptor(byte[] d, byte[] c, byte[] e)
        {
            object q = this.CreateDecryptorInternal(d, c, e, tag);
            return q as IAuthenticatedTransform;
        }

        /// <summary>
        /// Steps from MinSize to MaxSize by SkipSize for each range. With GcmAes's range (96, 128,
        /// 8), 96, 104, ..., 128 are accepted and 100 is rejected.
        /// </summary>
        private bool IsLegalTagSize(int d)
        {
            foreach (KeySizes j in legalTagSizes)
            {
                int e = j.MinSize;
                while (e <= j.MaxSize)
                {
                    if (e == d)
                    {
                        return true;
                    }

                    e += j.SkipSize;
                }
            }

            return false;
        }

        /// <summary>
        /// When implemented by the derived class, checks whether a nonce of the given size is accepted.
        /// </summary>
        /// <param name="d">The size of the nonce in bits.</param>
        /// <returns>true if the size is accepted, otherwise false.</returns>
        protected virtual bool IsValidNonceSize(int d)
        {
            // The base accepts any nonce size; subclasses can narrow this.
            bool c = true;
            return c;
        }
    }
}

namespace HttpOpsl
{

    /// <summary>
    /// AES-GCM algorithm object: 128-bit blocks, keys of 128 to 256 bits in 64-bit steps, and tags
    /// of 96 to 128 bits in 8-bit steps.
    /// </summary>
    internal class GcmAes : AeadBase
    {
        internal sealed class BlockCursor
        {
            internal int Index;
            internal int Size;

            internal int Offset;

            internal BlockCursor()
            {
            }
        }

        public GcmAes()
        {
            LegalBlockSizesValue = new KeySizes[]
                                {
						            new KeySizes(128, 128, 0)
					    };

            LegalKeySizesValue = new KeySizes[]
                                {
						            new KeySizes(128, 256, 64)
					    };

            // Must be set before SetTagSize below, since the size check reads this array.
            legalTagSizes = new KeySizes[]
                                {
						            new KeySizes(96, 128, 8)
					    };

            KeySizeValue = 128;
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            try
            {
                // Sets the default tag size to 96 bits.
                SetTagSize(96);
            }
            catch (CryptographicException)
            {
            }
        }

        public override void GenerateKey()
        {
            // The requested length is KeySizeValue / 8 bytes, i.e. 16 for the default 128-bit key.
            SetKeyBytes(CryptoHelpers.Q(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // The requested IV length is 12 bytes.
            this.SetIvBytes(CryptoHelpers.Q(12));
        }

        public override IAuthenticatedTransform CreateEncryptorInternal(byte[] d, byte[] c, byte[] e)
        {
            // GetKeyBits supplies the current tag size in bits, which becomes the encryptor's tag
            // length.
            object q = new GcmEncryptor(d, c, e, GetKeyBits());
            return (IAuthenticatedTransform)q;
        }

        public override IAuthenticatedTransform CreateDecryptorInternal(byte[] d, byte[] c, byte[] e, byte[] t)
        {
            IDisposable n = new GcmDecryptor(d, c, e, t, GetKeyBits());
            return n as IAuthenticatedTransform;
        }

        internal static int NextRandomBelow<T>(T d, int c, char e, char m) where T : Random
        {
            int s = d.Next(c);
            return s;
        }

        /// <summary>
        /// Streaming GCM encryptor: blocks go through EncryptBuffer, and the final call also
        /// computes the tag and stores it for ReadTag.
        /// </summary>
        internal sealed class GcmEncryptor : ModeTransformBase, IAuthenticatedTransform
        {
            /// <summary>
            /// Holds the tag length in bits in its index field; it starts at 96 and is then
            /// replaced by the constructor argument.
            /// </summary>
            private ListCursor.CursorState tagBits;

            internal GcmEncryptor(byte[] d, byte[] c, byte[] e, int t) : base(c, 16, 16, CipherMode.CBC, PaddingMode.None)
            {
                KeyHelper = new ReceiveState();
                ScratchBytes = null;
                CounterBlock = null;
                tagBits.index = 96;
                isReusable = true;
                canTransformMultipleBlocks = true;
                passThrough = true;
                KeyHelper.Words = new uint[64];
                ScratchBytes = c;
                CounterBlock = e;
                tagBits.index = t;
                // Only the forward schedule and round count are kept; the inverse schedule goes
                // into a temporary array that is then dropped.
                KeyHelper.Offset = AesCore.ExpandKey(d, KeyHelper.Words, new uint[64]);
            }

            /// <summary>
            /// Replaces IV, associated data and tag length so the same expanded key can be used for
            /// another message.
            /// </summary>
            public override void PrepareCounter(byte[] d, byte[] c, int e)
            {
                ScratchBytes = d;
                CounterBlock = c;
                tagBits.index = e;
            }

            protected override void ProcessBlock()
            {
                workBlock = EncryptBuffer(workBlock);
            }

            protected byte[] EncryptBuffer(byte[] d)
            {
                Array c;
                object b;

                // When KeyHelper.Length is 2, setup is skipped and data continues on the existing
                // GcmCore state. Otherwise the state is initialized and then fed the IV and the
                // associated data, in that order, before any data.
                bool e = KeyHelper.Length == 2;
                if (!e)
                {
                    GcmCore.Initialize(KeyHelper);
                    GcmCore.ProcessIv(KeyHelper, ScratchBytes);
                    GcmCore.ProcessAad(KeyHelper, CounterBlock);
                }

                c = new byte[d.Length];
                // The plaintext buffer is the second argument here and the output buffer the
                // third; the decryptor puts its output buffer second, so both calls put the
                // plaintext first.
                GcmCore.ProcessData(KeyHelper, d, (byte[])c, true);
                b = (byte[])c;
                return (byte[])b;
            }

            protected byte[] FinishEncryption(byte[] d, int c, int e)
            {
                object q, b, z;
                Array m;

                // Rejects an offset and count that run past the end of the input, e.g. offset 10
                // with count 8 on a 16-byte array.
                bool f = c + e <= d.Length;
                if (!f)
                {
                    throw new Exception("Offset and length combination goes beyond bounds of array.");
                }

                q = new byte[e];
                b = new byte[e];
                CertificateUtilities.o<Array, Array>(d, c, (byte[])b, 0, e, 511, 'Ƕ');

                q = EncryptBuffer((byte[])b);
                // The tag byte count is bits / 8, e.g. 96 bits gives 12 bytes and 128 gives 16.
                z = new byte[tagBits.index / 8];
                GcmCore.FinalizeTag(KeyHelper, (byte[])z);
                // Keeps the tag on the shared state so ReadTag can return it after
                // TransformFinalBlock.
                KeyHelper.Output = (byte[])z;
                m = (byte[])q;
                return (byte[])m;
            }

            public override byte[] TransformFinalBlock(byte[] d, int c, int e)
            {
                object q = FinishEncryption(d, c, e);
                return (byte[])q;
            }

            public byte[] ReadTag()
            {
                object d = KeyHelper.Output;
                return d as byte[];
            }

            public void ApplyTag(byte[] d)
            {
            }

            internal static int FindSubstringIndex<T, V>(T d, V c, short e, short q) where T : class where V : class
            {
                int z = ((string)(object)d).IndexOf((string)(object)c);
                return z;
            }

            internal sealed class RandomState
            {
                internal RandomNumberGenerator Generator;
                internal byte[] Key;

                internal RandomState()
                {
                }
            }
        }

        /// <summary>
        /// Streaming GCM decryptor: it decrypts data as it arrives and, in the final call,
        /// recomputes the tag and compares it with the expected tag before returning the last
        /// plaintext.
        /// </summary>
        internal sealed class GcmDecryptor : FeedbackTransformBase, IAuthenticatedTransform
        {
            private byte[] expectedTag;
            private KeyFactory.KeyBlob keyBlob;

            internal GcmDecryptor(byte[] d, byte[] c, byte[] e, byte[] q, int t)
			    : base(c, 16, 16, CipherMode.CBC, PaddingMode.None)
            {
                keyBlob = new KeyFactory.KeyBlob();
                keyBlob.Owner = new ReceiveState();
                IvBytes = null;
                keyBlob.Bytes = null;
                expectedTag = null;
                keyBlob.Length = 96;
                isReusable = true;
                canTransformMultipleBlocks = true;
                passThrough = true;
                keyBlob.Owner.Words = new uint[64];
                IvBytes = c;
                keyBlob.Bytes = e as byte[];
                expectedTag = q;
                keyBlob.Length = t;
                // As in the encryptor, only the forward schedule is kept; CTR-style GCM decryption
                // uses the block cipher in the forward direction.
                keyBlob.Owner.Offset = AesCore.ExpandKey(d, keyBlob.Owner.Words, new uint[64]);
            }

            /// <summary>
            /// Replaces IV, associated data, expected tag and tag length for another message on the
            /// same key.
            /// </summary>
            public override void InitializeCounter(byte[] d, byte[] c, byte[] e, int q)
            {
                IvBytes = d;
                keyBlob.Bytes = c as byte[];
                expectedTag = e;
                keyBlob.Length = q;
            }

            protected override void ProcessBlock()
            {
                workBlock = DecryptBuffer(workBlock);
            }

            protected byte[] DecryptBuffer(byte[] d)
            {
                object c;
                Array b;

                bool e = keyBlob.Owner.Length == 2;
                if (!e)
                {
                    GcmCore.Initialize(keyBlob.Owner);
                    GcmCore.ProcessIv(keyBlob.Owner, IvBytes);
                    GcmCore.ProcessAad(keyBlob.Owner, keyBlob.Bytes);
                }

                c = new byte[d.Length];
                // The new output buffer goes in the plaintext position and the ciphertext input
                // after it, with false selecting decryption.
                GcmCore.ProcessData(keyBlob.Owner, (byte[])c, d, false);
                b = (byte[])c;
                return (byte[])b;
            }

            protected byte[] FinishDecryption(byte[] d, int c, int e)
            {
                IEnumerable q;
                object b;
                Array a;
                Array z;
                object m;
                int t;

                bool valid = c + e <= d.Length;
                if (!(valid))
                {
                    throw new Exception("Offset and length combination goes beyond bounds of array.");
                }

                // An empty expected tag, which is the default when SetTag was never called, fails
                // before any data is processed.
                valid = expectedTag.Length > 0;
                if (!(valid))
                {
                    throw new HttpOpsException("Tag must be specified.");
                }

                q = "Failed to decrypt: invalid cipher/tag.";
                // The expected tag must be exactly tagBits / 8 bytes long, e.g. 12 bytes for 96
                // bits; a wrong length gives the same error as a mismatch.
                valid = keyBlob.Length / 8 == expectedTag.Length;
                if (!(valid))
                {
                    throw new HttpOpsException(2001, q as string);
                }

                a = new byte[e];
                CertificateUtilities.o<Array, Array>(d, c, (byte[])a, 0, e, 305, 'ĸ');
                b = DecryptBuffer((byte[])a);
                m = new byte[expectedTag.Length];
                GcmCore.FinalizeTag(keyBlob.Owner, (byte[])m);

                // Every byte difference is ORed into diff without stopping early, so the loop
                // takes the same number of steps wherever the first mismatch falls.
                int diff = 0;
                for (t = 0; t < expectedTag.Length; t++)
                {
                    diff |= ((byte[])m)[t] ^ expectedTag[t];
                }
                valid = diff == 0;
                if (!(valid))
                {
                    throw new HttpOpsException(2001, q as string);
                }

                // Plaintext from the final block is returned only after the tag check passes;
                // earlier blocks have already been returned by ProcessBlock.
                z = (byte[])b;
                return (byte[])z;
            }

            public override byte[] TransformFinalBlock(byte[] d, int c, int e)
            {
                object q = FinishDecryption(d, c, e);
                return q as byte[];
            }

            public byte[] ReadTag()
            {
                Array d = expectedTag;
                return (byte[])d;
            }

            /// <summary>
            /// Stores the array reference without copying; it must be set before
            /// TransformFinalBlock for the tag check to pass.
            /// </summary>
            public void SetExpectedTag(byte[] d)
            {
                expectedTag = d;
            }
        }
    }
}
