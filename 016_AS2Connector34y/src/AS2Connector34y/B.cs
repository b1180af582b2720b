/*
 * Implements a family of sponge-style hashes and several block-cipher algorithm classes. For the
 * hashes, HashCore collects input in Buffer and XORs each full rate-sized block into a 5x5 array
 * of 64-bit lanes, running a 24-round permutation after each block. HashFinal pads what is left,
 * absorbs it, and reads the digest bytes back out of the lanes. Subclasses change only the output
 * size and rate. The cipher classes are SymmetricAlgorithm-style factories whose encryptor and
 * decryptor objects pass each 8-byte register to static block routines. A few unrelated static
 * helpers wrap DateTime parsing, handle comparison and an HTTP request timeout.
 */
using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal class KeccakBase : HashAlgorithm
    {
        /// <summary>
        /// Written at the first padding position of the last block when DomainMode is not 2; set to
        /// 1 in the static constructor.
        /// </summary>
        protected static byte PadStandard;

        protected static byte ConstTwo;

        protected static byte ConstFour;

        protected static byte ConstFive;

        /// <summary>
        /// Used instead of PadStandard when DomainMode is 2; set to 6 in the static constructor.
        /// </summary>
        protected static byte PadShake;

        protected static byte ConstSeven;

        /// <summary>
        /// One constant per round; Permute passes entry j to round j, and Round XORs it into lane
        /// [0][0] as its last step.
        /// </summary>
        public static ulong[] RoundConstants;

        /// <summary>
        /// Indexed [x][y] like State; gives the left-rotation applied to each lane in Round before
        /// the lanes are moved to their new positions.
        /// </summary>
        public static ulong[][] RotationOffsets;

        /// <summary>
        /// Bytes taken from the message per permutation. RateBytes*8 plus twice HashSizeValue is
        /// 1600 in every constructor here (72*8 + 2*512 = 1600), matching the 25 lanes of 64 bits
        /// in State.
        /// </summary>
        protected int RateBytes;

        /// <summary>
        /// Chooses the first padding byte in Pad: 2 selects PadShake, any other value PadStandard.
        /// </summary>
        protected int DomainMode;

        /// <summary>
        /// The new modifier hides HashAlgorithm's integer State, so inside this class State is the
        /// lane array indexed [x][y]; it stays null until Initialize runs.
        /// </summary>
        protected new ulong[][] State = null;

        /// <summary>
        /// Holds an incomplete block between HashCore calls; Initialize sizes it to 144 bytes, the
        /// largest rate used here, so one size fits every subclass.
        /// </summary>
        protected byte[] Buffer = null;

        /// <summary>
        /// Count of valid bytes at the front of Buffer; kept below RateBytes because a full block
        /// is absorbed at once.
        /// </summary>
        protected int BufferLength = 0;

        /// <summary>
        /// Defaults give a 512-bit digest with a 72-byte rate; subclass constructors run this first
        /// and then overwrite both values.
        /// </summary>
        public KeccakBase()
        {
            HashSizeValue = 512;
            RateBytes = 72;
            DomainMode = 1;

            try
            {
                // Any exception thrown by this call is swallowed, so construction always finishes
                // with the values set above.
                CryptoContext.ResetHash<HashAlgorithm>(this, 372, 331);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes into target's existing State rows and Buffer rather than allocating them, so
        /// target must already be initialized and its Buffer at least as long as this one's.
        /// </summary>
        protected void CopyTo(KeccakBase target)
        {
            for (int i = 0; i < 5; i++)
            {
                for (int k = 0; k < 5; k++)
                {
                    target.State[i][k] = State[i][k];
                }
            }
            Array.Copy(Buffer, 0, target.Buffer, 0, Buffer.Length);
            target.BufferLength = BufferLength;
            target.RateBytes = RateBytes;
            target.HashSizeValue = HashSizeValue;
            target.DomainMode = DomainMode;
        }

        /// <summary>
        /// Subclasses override this to create their own type, so the copied RateBytes and
        /// HashSizeValue end up on an object of the matching class.
        /// </summary>
        public virtual object Clone()
        {
            KeccakBase clone = new KeccakBase();
            CopyTo(clone);
            return clone;
        }

        /// <summary>
        /// Requires Initialize to have run, since Pad and Absorb read Buffer and State. Only one
        /// permutation's worth of output is read, so the digest must fit in the rate, e.g. 64 bytes
        /// within 72.
        /// </summary>
        protected override byte[] HashFinal()
        {
            // Pad always returns exactly one rate-sized block because BufferLength is below
            // RateBytes.
            byte[] array = Pad(Buffer, BufferLength);
            Absorb(array, RateBytes);

            HashValue = new byte[HashSizeValue / 8];
            int i = 0;
            for (int j = 0; j < 5; j++)
            {
                for (int k = 0; k < 5; k++)
                {
                    // Only the first RateBytes/8 lanes, numbered x + 5y, are read. For 256-bit
                    // output the 32 bytes come from State[0][0], [1][0], [2][0] and [3][0].
                    if (k + 5 * j < RateBytes / 8)
                    {
                        ulong num = State[k][j];
                        for (int l = 0; l < 8; l++)
                        {
                            // Stops once HashSizeValue/8 bytes are written; the break leaves only
                            // the byte loop, but every later lane also hits this check at once, so
                            // nothing more is written.
                            if (i >= HashSizeValue / 8)
                            {
                                break;
                            }
                            // Each lane is emitted low byte first, the reverse of how ReadUInt64
                            // assembled it.
                            HashValue[i++] = (byte)(num & 0xFF);
                            num >>= 8;
                        }
                    }
                }
            }
            return HashValue;
        }

        /// <summary>
        /// Example with RateBytes 136, BufferLength 100 and length 200: offset 36 fills and absorbs
        /// Buffer, 136 of the remaining 164 bytes are absorbed as one block, and the last 28 bytes
        /// become the new Buffer contents.
        /// </summary>
        protected override void HashCore(byte[] data, int start, int length)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Input that cannot complete a block is only appended; BufferLength stays below
            // RateBytes.
            if (length < RateBytes - BufferLength)
            {
                Array.Copy(data, start, Buffer, BufferLength, length);
                BufferLength += length;
                return;
            }

            int offset = 0;
            // Completes the pending block first so it is absorbed before any later bytes, keeping
            // the message order.
            if (BufferLength > 0)
            {
                offset = RateBytes - BufferLength;
                Array.Copy(data, start, Buffer, BufferLength, offset);
                Absorb(Buffer, RateBytes);
            }

            if (length - offset >= RateBytes)
            {
                // Rounds the rest down to a whole number of blocks, as Absorb requires; the
                // remainder is kept in Buffer below.
                byte[] blocks = new byte[length - offset - (length - offset) % RateBytes];
                Array.Copy(data, start + offset, blocks, 0, blocks.Length);
                Absorb(blocks, blocks.Length);
            }

            // When the pending block was just absorbed, this also discards the old Buffer bytes by
            // resetting the count.
            BufferLength = (length - offset) % RateBytes;
            if (BufferLength > 0)
            {
                // The leftover bytes are the last BufferLength bytes of the input range, so they
                // are copied from its end to the start of Buffer.
                Array.Copy(data, start + length - BufferLength, Buffer, 0, BufferLength);
            }
        }

        /// <summary>
        /// Must be called before hashing: it allocates the five State rows and Buffer and clears
        /// the pending count.
        /// </summary>
        public override void Initialize()
        {
            BufferLength = 0;
            State = new ulong[5][];
            int num = 0;
            do
            {
                State[num] = new ulong[5];
                num++;
            }
            while (num < State.Length);
            Buffer = new byte[144];
        }

        private byte[] Pad(byte[] input, int inLen)
        {
            // Rounds up to the next block boundary and always adds at least one byte; inLen 28
            // with rate 136 gives q = 136, and inLen 0 gives q = RateBytes.
            int q = inLen + (RateBytes - inLen % RateBytes);
            byte[] padded = new byte[q];
            Array.Copy(input, 0, padded, 0, inLen);
            // True only when just one byte is free (inLen = RateBytes - 1), so the opening and
            // closing marks share that byte: 1 | 128 = 129.
            if (inLen % RateBytes > RateBytes - 2)
            {
                padded[inLen] = 129;
            }
            else
            {
                if (DomainMode == 2)
                {
                    padded[inLen] = PadShake;
                }
                else
                {
                    padded[inLen] = PadStandard;
                }
                // The last byte of the block gets its high bit set; with two or more free bytes
                // this is a different byte from the one written at inLen.
                padded[q - 1] = 128;
            }

            return padded;
        }

        /// <summary>
        /// Throws ConnectorException2 when inLen is not a whole number of blocks; both callers pass
        /// multiples of RateBytes.
        /// </summary>
        private void Absorb(byte[] input, int inLen)
        {
            if (inLen % RateBytes != 0)
            {
                throw new ConnectorException2("The message size must be an integral multiple of the block size.");
            }
            // q is the lane count per block, e.g. 17 for a 136-byte rate.
            int q = RateBytes / 8;
            for (int block = 0; block < inLen / RateBytes; block++)
            {
                for (int y = 0; y < 5; y++)
                {
                    for (int x = 0; x < 5; x++)
                    {
                        if (x + 5 * y < q)
                        {
                            // Lane x + 5y of block number block starts at byte (block*q + x +
                            // 5y)*8; with q 17, block 1 lane 0 reads bytes 136 to 143.
                            State[x][y] ^= ReadUInt64(input, (x + block * q + 5 * y) * 8);
                        }
                    }
                }
                Permute(State);
            }
        }

        /// <summary>
        /// Little-endian read: p[i] is the lowest byte, so bytes 01 02 ... 08 give
        /// 0x0807060504030201.
        /// </summary>
        private static ulong ReadUInt64(byte[] p, int i)
        {
            return (ulong)(p[i + 7] & 0xFF) << 56 | (ulong)(p[i + 6] & 0xFF) << 48 | (ulong)(p[i + 5] & 0xFF) << 40 | (ulong)(p[i + 4] & 0xFF) << 32 | (ulong)(p[i + 3] & 0xFF) << 24 | (ulong)(p[i + 2] & 0xFF) << 16 | (ulong)(p[i + 1] & 0xFF) << 8 | (ulong)(p[i] & 0xFF);
        }

        /// <summary>
        /// Runs the round function 24 times, once with each entry of RoundConstants, modifying t in
        /// place.
        /// </summary>
        private static void Permute(ulong[][] t)
        {
            for (int j = 0; j < 24; j++)
            {
                Round(t, RoundConstants[j]);
            }
        }

        /// <summary>
        /// Works on t[x][y]. It XORs column parities into the lanes, rotates each lane and moves it
        /// to a new position, mixes each row nonlinearly, and finally adds the round constant.
        /// </summary>
        private static void Round(ulong[][] t, ulong rc)
        {
            ulong[] columns = new ulong[5];
            ulong[] deltas = new ulong[5];
            ulong[][] rotated = new ulong[5][];
            for (int i = 0; i < 5; i++)
            {
                rotated[i] = new ulong[5];
            }

            for (int j = 0; j < 5; j++)
            {
                // columns[x] is the XOR of the five lanes in column x.
                columns[j] = t[j][0] ^ t[j][1] ^ t[j][2] ^ t[j][3] ^ t[j][4];
            }

            for (int k = 0; k < 5; k++)
            {
                // (k + 4) % 5 is column k - 1 without a negative index; the other column is
                // rotated left by one bit.
                deltas[k] = columns[(k + 4) % 5] ^ (columns[(k + 1) % 5] << 1 | columns[(k + 1) % 5] >> 63);
            }

            for (int l = 0; l < 5; l++)
            {
                for (int m = 0; m < 5; m++)
                {
                    t[l][m] ^= deltas[l];
                }
            }

            for (int l = 0; l < 5; l++)
            {
                for (int m = 0; m < 5; m++)
                {
                    // Lane (x, y) moves to (y, 2x + 3y mod 5). For the zero offset at [0][0], C#
                    // masks the ulong shift count to six bits, so >> 64 acts as >> 0 and the lane
                    // is left unchanged.
                    rotated[m][Mod(2 * l + 3 * m, 5)] = t[l][m] << (int)RotationOffsets[l][m] | t[l][m] >> 64 - (int)RotationOffsets[l][m];
                }
            }

            for (int l = 0; l < 5; l++)
            {
                for (int m = 0; m < 5; m++)
                {
                    // Each lane is combined with the two lanes to its right in the same row,
                    // wrapping with Mod; reading from rotated keeps t's new values from feeding
                    // back into this step.
                    t[l][m] = rotated[l][m] ^ (~rotated[Mod(l + 1, 5)][m] & rotated[Mod(l + 2, 5)][m]);
                }
            }

            t[0][0] ^= rc;
        }

        /// <summary>
        /// Returns a remainder in 0..n-1 for positive n even when m is negative: Mod(-1, 5) gives 4
        /// where -1 % 5 gives -1.
        /// </summary>
        private static int Mod(int m, int n)
        {
            if (n < 0)
            {
                return Mod(-m, -n);
            }

            int num = m % n;
            if (num < 0)
            {
                num += n;
            }

            return num;
        }

        /// <summary>
        /// Sets the padding bytes and the round and rotation tables before any instance hashes.
        /// </summary>
        static KeccakBase()
        {
            PadStandard = 1;
            ConstTwo = 2;
            ConstFour = 4;
            ConstFive = 5;
            PadShake = 6;
            ConstSeven = 7;
            RoundConstants = new ulong[24]
            {
                1uL, 32898uL, 9223372036854808714uL, 9223372039002292224uL, 32907uL, 2147483649uL, 9223372039002292353uL, 9223372036854808585uL, 138uL, 136uL,
                2147516425uL, 2147483658uL, 2147516555uL, 9223372036854775947uL, 9223372036854808713uL, 9223372036854808579uL, 9223372036854808578uL, 9223372036854775936uL, 32778uL, 9223372039002259466uL,
                9223372039002292353uL, 9223372036854808704uL, 2147483649uL, 9223372039002292232uL
            };
            RotationOffsets = new ulong[5][]
            {
                new ulong[5] { 0uL, 36uL, 3uL, 41uL, 18uL },
                new ulong[5] { 1uL, 44uL, 10uL, 45uL, 2uL },
                new ulong[5] { 62uL, 6uL, 43uL, 15uL, 61uL },
                new ulong[5] { 28uL, 55uL, 25uL, 21uL, 56uL },
                new ulong[5] { 27uL, 20uL, 39uL, 8uL, 14uL }
            };
        }
    }

    internal sealed class Keccak224 : KeccakBase
    {
        /// <summary>
        /// A 224-bit digest with a 144-byte rate, the size Initialize gives Buffer.
        /// </summary>
        public Keccak224()
        {
            HashSizeValue = 224;
            RateBytes = 144;

            try
            {
                CryptoContext.ResetHash<HashAlgorithm>(this, 236, 211);
            }
            catch (Exception)
            {
            }
        }

        public override object Clone()
        {
            Keccak224 clone = new Keccak224();
            CopyTo(clone);
            return clone;
        }

        /// <summary>
        /// Casts value to string, so a non-string T0 throws InvalidCastException; on failure result
        /// is set by TryParseExact and false is returned.
        /// </summary>
        internal static bool TryParseDate<T0, T1>(T0 value, string[] formats, T1 provider, DateTimeStyles styles, ref DateTime result, short key1, char key2) where T0 : class where T1 : IFormatProvider
        {
            return DateTime.TryParseExact((string)(object)value, formats, provider, styles, out result);
        }
    }

    internal sealed class Keccak256 : KeccakBase
    {
        /// <summary>
        /// Plain holder whose fields start at their defaults of null, zero and false until
        /// assigned.
        /// </summary>
        internal sealed class HashContext
        {
            internal IByteWriter Iv;

            internal ContentInfo Transform;

            internal byte[] Key;

            internal byte[] Salt;

            internal byte[] Nonce;

            internal HashAlgorithm HashOne;

            internal HashAlgorithm HashTwo;

            internal HashAlgorithm HashThree;

            internal ByteBuffer Stream;

            internal int Count;

            internal SegmentArrayList Options;

            internal bool IsFinal;

            internal Base64Decoder Reader;

            internal byte[] Prefix;

            internal string Label;

            internal HashContext()
            {
            }
        }

        /// <summary>
        /// A 256-bit digest with a 136-byte rate; exceptions from ResetHash are swallowed as in the
        /// base constructor.
        /// </summary>
        public Keccak256()
        {
            HashSizeValue = 256;
            RateBytes = 136;

            try
            {
                CryptoContext.ResetHash<HashAlgorithm>(this, 466, 493);
            }
            catch (Exception)
            {
            }
        }

        public override object Clone()
        {
            Keccak256 clone = new Keccak256();
            CopyTo(clone);
            return clone;
        }

        /// <summary>
        /// Returns true when the two handles differ and false when they are equal.
        /// </summary>
        internal static bool CompareHandles(IntPtr x, IntPtr y, char key1, char key2)
        {
            return x != y;
        }
    }

    internal sealed class Keccak384 : KeccakBase
    {
        /// <summary>
        /// A 384-bit digest with a 104-byte rate.
        /// </summary>
        public Keccak384()
        {
            HashSizeValue = 384;
            RateBytes = 104;

            try
            {
                CryptoContext.ResetHash<HashAlgorithm>(this, 555, 532);
            }
            catch (Exception)
            {
            }
        }

        public override object Clone()
        {
            Keccak384 clone = new Keccak384();
            CopyTo(clone);
            return clone;
        }
    }

    /// <summary>
    /// Accepts only 128-bit keys and 64-bit blocks, defaults to CBC with no padding, and passes its
    /// round count to every transform it creates.
    /// </summary>
    internal class XteaAlgorithm : AesAlgorithmBase
    {
        private nsoftware.Sys.Internal.Public.CSystemTime.IntHolder rounds;

        public XteaAlgorithm()
        {
            rounds = new nsoftware.Sys.Internal.Public.CSystemTime.IntHolder();
            rounds.Value = 0;
            LegalKeySizesValue = new KeySizes[1]
            {
                new KeySizes(128, 128, 0)
            };
            LegalBlockSizesValue = new KeySizes[1]
            {
                new KeySizes(64, 64, 0)
            };
            // Replaces the initial 0; this count reaches Encipher and Decipher as the number of
            // cycles, each of which updates both halves of the block.
            rounds.Value = 64;
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // The argument is the key length in bytes, 16 for the single legal key size.
            WriteKeyBytes(BitMath.c(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            WriteIVBytes(BitMath.c(BlockSizeValue / 8));
        }

        /// <summary>
        /// Creates a new decryptor from the given key and IV with the current mode, padding and
        /// round count.
        /// </summary>
        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            object iCryptoTransform = new XteaDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue, rounds.Value);
            return iCryptoTransform as ICryptoTransform;
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            object obj = new XteaEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue, rounds.Value);
            return obj as ICryptoTransform;
        }
    }

    /// <summary>
    /// Transforms the register in place on each call to ProcessRound, with the key words and round
    /// count prepared once in the constructor.
    /// </summary>
    internal sealed class XteaEncryptor : BlockCipherEngine
    {
        private CredentialHandle.KeyScheduleState schedule;

        internal XteaEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int rounds) : base(iv, 8, 8, mode, padding)
        {
            schedule = new CredentialHandle.KeyScheduleState();
            schedule.J = new uint[4];
            schedule.H = 32;
            // Reads the first 16 key bytes as four big-endian words, so a shorter key throws
            // IndexOutOfRangeException.
            XteaCore2.LoadKey(key, schedule.J);
            // Overwrites the 32 set above; the cycle count Encipher uses comes from the algorithm
            // object.
            schedule.H = rounds;
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessRound()
        {
            XteaCore2.Encipher(Register, schedule.J, schedule.H);
        }

        /// <summary>
        /// Casts a to string, so a non-string T1 throws InvalidCastException; parse failures throw
        /// from DateTime.Parse.
        /// </summary>
        internal static DateTime ParseDateTime<T0, T1>(T1 a, T0 p, char key1, int key2) where T0 : IFormatProvider where T1 : class
        {
            return DateTime.Parse((string)(object)a, p);
        }
    }

    internal sealed class XteaDecryptor : BlockCipherTransform
    {
        private uint[] keyWords;

        /// <summary>
        /// Uses the same key loading and round count as the encryptor, so blocks from one can be
        /// reversed by the other with the same key.
        /// </summary>
        internal XteaDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int rounds) : base(iv, 8, 8, mode, padding)
        {
            keyWords = new uint[4];
            Length = 32;
            XteaCore2.LoadKey(key, keyWords);
            Length = rounds;
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlock()
        {
            // In CFB and OFB the register is only turned into keystream, so decryption runs the
            // forward routine; other modes use the inverse.
            if (CipherModeValue == CipherMode.CFB || CipherModeValue == CipherMode.OFB)
            {
                XteaCore2.Encipher(Register, keyWords, Length);
            }
            else
            {
                XteaCore2.Decipher(Register, keyWords, Length);
            }
        }

        /// <summary>
        /// Both strings come from casts, so non-string arguments throw InvalidCastException.
        /// </summary>
        internal static DateTime ParseDateExact<T0, T1, T2>(T2 a, T1 b, T0 p, DateTimeStyles s, short key1, int key2) where T0 : IFormatProvider where T1 : class where T2 : class
        {
            return DateTime.ParseExact((string)(object)a, (string)(object)b, p, s);
        }
    }

    internal sealed class XteaCore2 : XteaAlgorithm
    {
        /// <summary>
        /// Big-endian read: block[pos] becomes the highest byte, so 01 02 03 04 gives 0x01020304.
        /// </summary>
        private static uint D(byte[] block, int pos)
        {
            uint result = (uint)(
                block[pos] << 24 & -16777216 | block[pos + 1] << 16 & 0xFF0000 | block[pos + 2] << 8 & 0xFF00 |
                (block[pos + 3] & 0xFF));
            return result;
        }

        /// <summary>
        /// Inverse of the reader above: writes val back out high byte first.
        /// </summary>
        private static void D(uint val, byte[] block, int pos)
        {
            block[pos] = (byte)(val >> 24);
            block[pos + 1] = (byte)(val >> 16);
            block[pos + 2] = (byte)(val >> 8);
            block[pos + 3] = (byte)val;
        }

        internal static void LoadKey(byte[] key, uint[] k)
        {
            for (int i = 0; i < 4; i++)
            {
                k[i] = D(key, i * 4);
            }
        }

        /// <summary>
        /// Runs c cycles over the two big-endian halves of an 8-byte block. num grows by delta each
        /// cycle, and each half is updated from the other with two of the four key words, the first
        /// half before the second.
        /// </summary>
        internal static void Encipher(byte[] a, uint[] b, int c)
        {
            //for block ciphers, block is 2 words (64 bits)
            uint delta = 2654435769u;
            uint num = 0u;
            uint v = D(a, 0);
            uint v2 = D(a, 4);

            //now encipher
            for (int i = 0; i < c; i++)
            {
                num += delta; //delta used to alter each cycle
                v += ((v2 << 4) + (uint)b[0]) ^ (v2 + num) ^ ((v2 >> 5) + (uint)b[1]);
                v2 += ((v << 4) + (uint)b[2]) ^ (v + num) ^ ((v >> 5) + (uint)b[3]);
            }

            D(v, a, 0);
            D(v2, a, 4);
        }

        /// <summary>
        /// Undoes Encipher by running the same cycles backwards, so c must match the count used to
        /// encrypt.
        /// </summary>
        internal static void Decipher(byte[] a, uint[] b, int c)
        {
            uint delta = 2654435769u;
            // num starts where Encipher's sum ends, delta*c mod 2^32; for c = 32 the literal
            // equals delta*32 mod 2^32 (0xC6EF3720), and other counts such as 64 use the wrapped
            // int product.
            uint num = (uint)((c == 32) ? -957401312 : (int)delta * c);
            uint v = D(a, 0);
            uint v2 = D(a, 4);

            //now decipher
            for (int i = 0; i < c; i++)
            {
                // The second half is restored first because Encipher updated it last, using the
                // first half's value before that first half is restored.
                v2 -= ((v << 4) + (uint)b[2]) ^ (v + num) ^ ((v >> 5) + (uint)b[3]);
                v -= ((v2 << 4) + (uint)b[0]) ^ (v2 + num) ^ ((v2 >> 5) + (uint)b[1]);
                num -= delta; //delta used to alter each cycle
            }

            D(v, a, 0); //put the data back
            D(v2, a, 4);
        }

        public XteaCore2()
        {
        }
    }

    /// <summary>
    /// Keys may be 128 or 192 bits in 64-bit steps, i.e. two or three 8-byte parts; other settings
    /// come from DesAlgorithm.
    /// </summary>
    internal class Xtea3Algorithm : DesAlgorithm
    {
        public Xtea3Algorithm()
        {
            LegalKeySizesValue = new KeySizes[1]
            {
                new KeySizes(128, 192, 64)
            };
            KeySizeValue = 128;
        }

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            object iCryptoTransform = new Xtea3Decryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return iCryptoTransform as ICryptoTransform;
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            object obj = new Xtea3Encryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
            return obj as ICryptoTransform;
        }

        /// <summary>
        /// Each 8-byte part of the stored key is passed to ThrowIfWeakKey, the third only for
        /// 24-byte keys, so a rejected key throws after base.WriteKeyBytes has run.
        /// </summary>
        public override void WriteKeyBytes(byte[] b)
        {
            base.WriteKeyBytes(b);
            DesAlgorithm.ThrowIfWeakKey(KeyValue, 0);
            DesAlgorithm.ThrowIfWeakKey(KeyValue, 8);
            if (KeyValue.Length == 24)
            {
                DesAlgorithm.ThrowIfWeakKey(KeyValue, 16);
            }
        }
    }

    internal sealed class Xtea3Encryptor : BlockCipherEngine
    {
        private uint[] middleKeys;

        /// <summary>
        /// Each 8-byte part of the key fills its own 32-word schedule through DesCipher.i. With a
        /// 16-byte key the third schedule is the same array as the first.
        /// </summary>
        internal Xtea3Encryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            InverseTable = new uint[32];
            middleKeys = new uint[32];
            RoundConstants = new uint[32];
            DesCipher.i(key, 0, InverseTable);
            DesCipher.i(key, 8, middleKeys);
            if (key.Length == 24)
            {
                RoundConstants = new uint[32];
                DesCipher.i(key, 16, RoundConstants);
            }
            else
            {
                RoundConstants = InverseTable;
            }

            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessRound()
        {
            // The three schedules are applied in the order InverseTable, middleKeys,
            // RoundConstants inside Xtea3Core.EncryptBlock.
            Xtea3Core.EncryptBlock(Register, InverseTable, middleKeys, RoundConstants);
        }
    }

    internal sealed class Xtea3Decryptor : BlockCipherTransform
    {
        private DsaTwoReaderKey.WordBuffer buffer;

        /// <summary>
        /// Builds the same three schedules as Xtea3Encryptor: Tail from bytes 0-7, buffer.Words
        /// from 8-15, and Chain from 16-23 or sharing Tail for a 16-byte key.
        /// </summary>
        internal Xtea3Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            buffer = new DsaTwoReaderKey.WordBuffer();
            Tail = new uint[32];
            bool flag;
            buffer.Words = new uint[32];
            Chain = new uint[32];
            DesCipher.i(key, 0, Tail);
            DesCipher.i(key, 8, buffer.Words);
            flag = (key.Length == 24);
            if (flag)
            {
                Chain = new uint[32];
                DesCipher.i(key, 16, Chain);
            }
            else
            {
                Chain = Tail;
            }

            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void ProcessBlock()
        {
            // CFB and OFB use the forward routine here for the same keystream reason as
            // XteaDecryptor.
            if (CipherModeValue == CipherMode.CFB || CipherModeValue == CipherMode.OFB)
            {
                Xtea3Core.EncryptBlock(Register, Tail, buffer.Words, Chain);
            }
            else
            {
                Xtea3Core.DecryptBlock(Register, Tail, buffer.Words, Chain);
            }
        }
    }

    internal sealed class Xtea3Core : Xtea3Algorithm
    {
        /// <summary>
        /// Packs the 8 bytes into two little-endian words, calls V with key1, o with key2 and V
        /// with key3, and writes the words back in the same byte order.
        /// </summary>
        internal static void EncryptBlock(byte[] block, uint[] key1, uint[] key2, uint[] key3)
        {
            uint[] words = new uint[2];
            int num = 0;
            int num3 = 0;
            while (num != 2)
            {
                // C# evaluates the index before the right-hand side, so words[0] gets bytes 0-3
                // and words[1] bytes 4-7; bytes 01 02 03 04 give 0x04030201.
                words[num++] = (uint)(block[num3++] & 0xFF | (block[num3++] << 8 & 0xFF00) | (block[num3++] << 16 & 0xFF0000)) |
                               ((uint)block[num3++] << 24 & 0xFF000000u);
            }

            DesCipher.V(words, key1);
            DesCipher.o(words, key2);
            DesCipher.V(words, key3);
            num = (num3 = 0);
            while (num != 2)
            {
                block[num3++] = (byte)words[num];
                block[num3++] = (byte)(words[num] >> 8);
                block[num3++] = (byte)(words[num] >> 16);
                block[num3++] = (byte)(words[num] >> 24);
                num++;
            }
        }

        /// <summary>
        /// Mirrors EncryptBlock: the schedules are used in reverse order (key3, key2, key1) with o
        /// and V swapped at each step.
        /// </summary>
        internal static void DecryptBlock(byte[] block, uint[] key1, uint[] key2, uint[] key3)
        {
            uint[] words = new uint[2];
            int num = 0;
            int num3 = 0;
            while (num != 2)
            {
                words[num++] = (uint)(block[num3++] & 0xFF | (block[num3++] << 8 & 0xFF00) | (block[num3++] << 16 & 0xFF0000)) |
                               ((uint)block[num3++] << 24 & 0xFF000000u);
            }

            DesCipher.o(words, key3);
            DesCipher.V(words, key2);
            DesCipher.o(words, key1);
            num = (num3 = 0);
            while (num != 2)
            {
                block[num3++] = (byte)words[num];
                block[num3++] = (byte)(words[num] >> 8);
                block[num3++] = (byte)(words[num] >> 16);
                block[num3++] = (byte)(words[num] >> 24);
                num++;
            }
        }

        public Xtea3Core()
        {
        }

        /// <summary>
        /// Sets only ReadWriteTimeout, in milliseconds; the request's other timeouts are untouched.
        /// </summary>
        internal static void SetTimeout<T0>(T0 request, int timeout, char key1, char key2) where T0 : HttpWebRequest
        {
            request.ReadWriteTimeout = timeout;
        }
    }

    /// <summary>
    /// Accepts keys from 128 to 256 bits in 8-bit steps and 128-bit blocks, defaulting to a 256-bit
    /// key, CBC and no padding.
    /// </summary>
    internal class WideBlockCipher : AesAlgorithmBase
    {
        public WideBlockCipher()
        {
            LegalKeySizesValue = new KeySizes[1]
            {
                new KeySizes(128, 256, 8)
            };
            LegalBlockSizesValue = new KeySizes[1]
            {
                new KeySizes(128, 128, 0)
            };
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            KeySizeValue = 256;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        /// <summary>
        /// The decryptor and encryptor are separate classes; both get the current mode and padding.
        /// </summary>
        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            object iCryptoTransform = new CipherBlockTransform(rgbKey, rgbIV, ModeValue, PaddingValue);
            return (ICryptoTransform)iCryptoTransform;
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            object iCryptoTransform = new EncryptorBlock(rgbKey, rgbIV, ModeValue, PaddingValue);
            return (ICryptoTransform)iCryptoTransform;
        }

        public override void GenerateKey()
        {
            // The argument is the current key size in bytes, 32 for the default.
            WriteKeyBytes(BitMath.c(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            WriteIVBytes(BitMath.c(BlockSizeValue / 8));
        }

        /// <summary>
        /// Adds nothing to the base behaviour; the key is stored by base.WriteKeyBytes.
        /// </summary>
        public override void WriteKeyBytes(byte[] b)
        {
            base.WriteKeyBytes(b);
        }
    }
}
