/*
 * Implements a 64-bit block cipher with a 128-bit key on top of the SymmetricAlgorithm and
 * ICryptoTransform pattern, several routines that stretch secret input and a salt into a requested
 * number of bytes, and a stepping search over a BigNumber progression that skips positions marked
 * by a table of small primes. XteaAlgorithm2 holds the sizes and mode and builds XteaEncryptor2 or
 * XteaDecryptor2. Those load the key into four words through XteaCore.LoadKey and run XteaCore's
 * round functions on the base class's workBlock, using blockBits as the round count. The
 * HMAC-based derivations in KeyDerivation share HashPadEx. DiscreteLogSolver builds its prime
 * table once, then refills a candidate window whenever NextCandidate uses it up.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace HttpOpsl
{
    # region CryptHelpers

    /// <summary>
    /// Walks a progression held in cachedValues one window of at most 32768 positions at a time.
    /// Positions are marked at intervals of each table prime and skipped. Once First passes limit
    /// under jR, NextCandidate returns null.
    /// </summary>
    internal sealed class DiscreteLogSolver
    {
        private BigNumber limit;
        /// <summary>
        /// Index in candidates where the next scan for an unmarked entry begins; reset to 0 each
        /// time a new window is generated.
        /// </summary>
        private int startCandidatesIndex;
        private int[] primeTable;
        private bool[] candidates;
        /// <summary>
        /// First is the window start and is advanced by NextCandidate. Second is checked against
        /// zero in GenerateCandidates and scales the position index.
        /// </summary>
        private XteaAlgorithm2.NumberPair cachedValues = new XteaAlgorithm2.NumberPair();

        public DiscreteLogSolver(BigNumber bigInteger1, BigNumber bigInteger2, BigNumber bigInteger3)
        {
            primeTable = new int[3511];

            cachedValues.First = bigInteger1;
            limit = bigInteger2;
            cachedValues.Second = bigInteger3;

            // generate prime number table
            startCandidatesIndex = 0;
            // The prime table must be filled before GenerateCandidates, which reads every entry of
            // it to mark the first window.
            GeneratePrimeTable();
            GenerateCandidates();
        }

        /// <summary>
        /// Holds 1 at index 0, then writes each odd number from 3 to 32719 that no earlier tested
        /// table entry divides. Index 0 is skipped as a divisor, since 1 divides everything.
        /// </summary>
        private void GeneratePrimeTable()
        {
            int testCount = 1;
            int index = 0;
            int index2 = 0;
            primeTable[index++] = 1;

            for (int candidate = 3; candidate <= 32719; candidate += 2)
            {
                for (index2 = 1; index2 < testCount; index2++)
                {
                    if (candidate % primeTable[index2] == 0)
                        break;
                }

                if (index2 == testCount)
                {
                    primeTable[index] = candidate;
                    // testCount trails index by one and is capped at 54, so trial division uses at
                    // most primeTable[1..53]. The last of these is 251, and 251 * 251 = 63001 is
                    // above 32719, so every composite odd candidate has a divisor among the tested
                    // primes. Example: for 9 the test of 3 breaks early, index2 stays below
                    // testCount, and 9 is rejected.
                    testCount = (54 < index) ? 54 : index;
                    index++;
                }
            }
        }

        /// <summary>
        /// Returns the value for the next unmarked position and advances past it. Calls in a row
        /// therefore yield increasing positions until the window and limit run out.
        /// </summary>
        public BigNumber NextCandidate()
        {
            // startCandidatesIndex is set to Length if every remaining entry is marked, so the
            // Length check below then slides the window.
            for (int index = startCandidatesIndex; index <= candidates.Length; index++)
            {
                if (index == candidates.Length || !candidates[index])
                {
                    startCandidatesIndex = index;
                    break;
                }
            }

            if (startCandidatesIndex == candidates.Length)
            {
                // The new window starts at the value built from Second and the full window length,
                // so the next window continues where this one ended.
                cachedValues.First = cachedValues.First.G(cachedValues.Second.R(BigNumber.c(candidates.Length)));

                if (cachedValues.First.jR(limit) > 0)
                    return null;

                startCandidatesIndex = 0;
                GenerateCandidates();
                // The recursion scans the freshly marked window. It ends either with an unmarked
                // entry or with null once the limit check above fails.
                return NextCandidate();
            }

            // startCandidatesIndex is moved past the chosen entry before returning, so the next
            // call does not hand out the same position; the value is built from
            // startCandidatesIndex - 1.
            startCandidatesIndex++;
            return cachedValues.First.G(cachedValues.Second.R(BigNumber.c(startCandidatesIndex - 1)));
        }

        private void GenerateCandidates()
        {
            // A zero Second is rejected here, before any window is sized or marked.
            if (SequenceCodec.CompareValues<object, object>(cachedValues.Second, (object)0, 187, 228))
                throw new CryptographicException("m_Step should not be ZERO.");

            int numberOfCandidates = limit.N(cachedValues.First).f(cachedValues.Second).G(BigNumber.W).X();
            // The window is capped at 32768 entries. When the span to limit is larger,
            // NextCandidate slides the window instead.
            numberOfCandidates = (numberOfCandidates < 32768) ? numberOfCandidates : 32768;

            candidates = new bool[numberOfCandidates];

            // Mark candidates in list
            for (int i = 0; i < primeTable.Length; i++)
            {
                BigNumber stepInverse = cachedValues.Second.h(BigNumber.c(primeTable[i]));
                // One marking pass runs per table entry, including the 1 at index 0. Each pass
                // gets that prime's value from h, turned into an int by X.
                MarkCandidates(candidates, primeTable[i], cachedValues.First, cachedValues.Second, stepInverse.X());
            }
        }

        /// <summary>
        /// Marks every prime-th slot starting from the first position tied to prime. A stepInverse
        /// of zero or less leaves the array untouched.
        /// </summary>
        private void MarkCandidates(bool[] candidates, int prime, BigNumber bigInteger1, BigNumber bigInteger2, int stepInverse)
        {
            if (stepInverse > 0)
            {
                BigNumber remainder = bigInteger1.i(BigNumber.c(prime));
                // Example: prime 7, remainder 3 and stepInverse 5 give (7 - 3) * 5 % 7 = 20 % 7 =
                // 6, so slots 6, 13, 20 and so on are marked.
                int index2 = (prime - remainder.X()) * stepInverse % prime;

                // The left test holds when m() is at most 32 (32 gives 63 / 32 = 1, 33 gives 64 /
                // 32 = 2). If the value at index2 then equals prime itself, marking starts one
                // prime later, so that entry stays unmarked.
                if ((bigInteger1.m() + 31) / 32 <= 1 && bigInteger1.G(bigInteger2.R(BigNumber.c(index2))).X() == prime)
                    index2 += prime;

                for (; index2 < this.candidates.Length; index2 += prime)
                    candidates[index2] = true;
            }
        }

        /// <summary>
        /// Only paddingMode is applied; the two char arguments are not read.
        /// </summary>
        internal static void ConfigurePadding<T0>(T0 symmetricAlgorithm, PaddingMode paddingMode, char charParam1, char charParam2)
                                                                            where T0 : SymmetricAlgorithm
        {
            symmetricAlgorithm.Padding = paddingMode;
        }
    }

    /// <summary>
    /// Fixes the key at 128 bits and the block at 64 bits, with CBC and no padding by default.
    /// blockBits is handed to the transforms as their round count.
    /// </summary>
    internal class XteaAlgorithm2 : CipherBase
    {
        public XteaAlgorithm2()
        {
            // Initialization block
            blockBits = 0;
            LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
            // blockBits is set again here after the 0 above, and this value reaches
            // CreateEncryptor and CreateDecryptor.
            blockBits = 64;
            BlockSizeValue = 64;
            FeedbackSizeValue = 64;
            KeySizeValue = 128;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        public override void GenerateKey()
        {
            // KeySizeValue / 8 asks Q for 16 bytes, which SetKeyBytes stores as the key.
            SetKeyBytes(CryptoHelpers.Q(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // The IV length follows BlockSizeValue, so it matches the 8-byte block.
            SetIvBytes(CryptoHelpers.Q(BlockSizeValue / 8));
        }

        /// <summary>
        /// Both factories pass the current mode and padding, so changing Mode or Padding before the
        /// call changes the transform that is returned.
        /// </summary>
        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            return new XteaDecryptor2(key, iv, ModeValue, PaddingValue, blockBits);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new XteaEncryptor2(key, iv, ModeValue, PaddingValue, blockBits);
        }

        /// <summary>
        /// count and charParam are unused. The cast requires inputString to be a string, or the
        /// cast throws.
        /// </summary>
        internal static string UrlEncodeKey<T0>(T0 inputString, int count, char charParam) where T0 : class
        {
            return HttpUtility.UrlEncode((string)(object)inputString);
        }

        /// <summary>
        /// Forwards the two pointers and count; the char arguments are ignored.
        /// </summary>
        internal static void InstallCertificate(IntPtr intPointer1, IntPtr intPointer2, int count, char charParam1, char charParam2)
        {
            nsoftware.Sys.Internal.Public.CertLib.AddCertificateToStore(intPointer1, intPointer2, count);
        }

        internal static int GetCertificateVersion<T0>(T0 x509Certificate2, char charParam1, char charParam2) where T0 : X509Certificate2
        {
            return x509Certificate2.Version;
        }

        internal sealed class NumberPair
        {
            /// <summary>
            /// DiscreteLogSolver keeps its moving window start in First and the scaling value in
            /// Second.
            /// </summary>
            internal BigNumber First;
            internal BigNumber Second;

            internal NumberPair()
            {
            }
        }
    }

    /// <summary>
    /// Enciphers each 8-byte workBlock in place with the key words in LaneWords. The
    /// ModeTransformBase base is given an 8-byte block and the chosen mode and padding.
    /// </summary>
    internal sealed class XteaEncryptor2 : ModeTransformBase
    {
        private int splittedValue;

        internal XteaEncryptor2(byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode paddingMode, int size)
            : base(iv, 8, 8, cipherMode, paddingMode)
        {
            LaneWords = new uint[4];
            splittedValue = 32;
            // LoadKey reads 16 bytes from key, so a shorter key fails with an index error here, at
            // construction time.
            XteaCore.LoadKey(key, LaneWords);

            // splittedValue is the number of rounds EncipherBlock runs. The 32 set above is
            // overwritten by size, which is 64 when built by XteaAlgorithm2.
            splittedValue = size;
            isReusable = true;
            canTransformMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            XteaCore.EncipherBlock(workBlock, LaneWords, splittedValue);
        }

        /// <summary>
        /// Both arguments are ignored; the current UTC time is always returned.
        /// </summary>
        internal static DateTime GetUtcNowOrDefault(int count, short shortParam)
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// datetimeParam is passed by ref but is only read, and the converted copy is returned.
        /// </summary>
        internal static DateTime ToUniversalTimeOrDefault(ref DateTime datetimeParam, int count, short shortParam)
        {
            return datetimeParam.ToUniversalTime();
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime choose the field order, so this struct has no fixed
        /// memory layout for interop.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct TransformBuffers
        {
            internal byte[] Input;
            internal byte[] Output;
            internal byte[] Scratch;
            internal CipherParameters2 State;
        }
    }

    /// <summary>
    /// Reverses XteaEncryptor2 when both are built with the same key, size and mode. The key is
    /// loaded into TapWords the same way.
    /// </summary>
    internal sealed class XteaDecryptor2 : FeedbackTransformBase
    {
        private int splittedValue;

        internal XteaDecryptor2(byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode paddingMode, int size)
            : base(iv, 8, 8, cipherMode, paddingMode)
        {
            TapWords = new uint[4];
            splittedValue = 32;

            XteaCore.LoadKey(key, TapWords);

            splittedValue = size;
            isReusable = true;
            canTransformMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            // In CFB and OFB the block function is run forward even when decrypting, because those
            // modes produce a keystream from the feedback block; every other mode uses the inverse
            // rounds.
            if (this.cipherMode != CipherMode.CFB && !(this.cipherMode == CipherMode.OFB))
            {
                XteaCore.DecipherBlock(workBlock, TapWords, splittedValue);
            }
            else
            {
                XteaCore.EncipherBlock(workBlock, TapWords, splittedValue);
            }
        }

        /// <summary>
        /// Only the first five arguments are forwarded; count and integerParam are not read.
        /// </summary>
        internal static int DecryptBuffer<T0>(nsoftware.Sys.Internal.Public.SecBuffer[] secBuffers, T0 secHandle, byte[] given, int given2, int given3, int count, int integerParam)
            where T0 : nsoftware.Sys.Internal.Public.SecHandle
        {
            return nsoftware.Sys.Internal.Public.SSLSockFilter.DecryptData(secBuffers, secHandle, given, given2, given3);
        }
    }

    /// <summary>
    /// Static round and byte-order helpers shared by XteaEncryptor2 and XteaDecryptor2.
    /// </summary>
    internal sealed class XteaCore : XteaAlgorithm2
    {
        private static uint LoadUnsignedInt32(byte[] value, int startPosition)
        {
            // Reads four bytes as a big-endian word; for example 01 02 03 04 becomes 0x01020304.
            // The masks keep each byte in its own position.
            uint number = ((uint)value[startPosition] << 24 & 4278190080U) | ((uint)value[startPosition + 1] << 16 & 16711680U) | ((uint)value[startPosition + 2] << 8 & 65280U) | ((uint)value[startPosition + 3] & 255U);

            return number;
        }

        /// <summary>
        /// Inverse of LoadUnsignedInt32: writes the word back big-endian, most significant byte
        /// first.
        /// </summary>
        private static void LoadInt32ToBytes(uint value, byte[] bytes, int index)
        {
            bytes[index] = (byte)(value >> 24);
            bytes[index + 1] = (byte)(value >> 16);
            bytes[index + 2] = (byte)(value >> 8);
            bytes[index + 3] = (byte)value;
        }

        /// <summary>
        /// Fills all four key words from bytes 0 to 15, each read big-endian.
        /// </summary>
        internal static void LoadKey(byte[] bytes, uint[] keyBytes)
        {
            for (int i = 0; i < 4; i++)
            {
                keyBytes[i] = LoadUnsignedInt32(bytes, i * 4);
            }
        }

        /// <summary>
        /// Runs size rounds on the two 32-bit halves of an 8-byte block and writes them back in
        /// place. delta grows by doubleWord before each round, and uint arithmetic wraps at 2^32.
        /// </summary>
        internal static void EncipherBlock(byte[] value, uint[] keyBytes, int size)
        {
            int i = 0;
            uint doubleWord = 2654435769;
            uint delta = 0;
            uint leftValue = LoadUnsignedInt32(value, 0);
            uint rightValue = LoadUnsignedInt32(value, 4);

            while (i < size)
            {
                delta += doubleWord;
                // The left half mixes the right half with key words 0 and 1. The right update on
                // the next line then uses the new left half with key words 2 and 3, and that order
                // is what DecipherBlock undoes.
                leftValue += ((rightValue << 4) + keyBytes[0]) ^ (rightValue + delta) ^ ((rightValue >> 5) + keyBytes[1]);
                rightValue += ((leftValue << 4) + keyBytes[2]) ^ (leftValue + delta) ^ ((leftValue >> 5) + keyBytes[3]);
                i++;
            }

            LoadInt32ToBytes(leftValue, value, 0);
            LoadInt32ToBytes(rightValue, value, 4);
        }

        internal static void DecipherBlock(byte[] value, uint[] keyBytes, int size)
        {
            uint doubleWord = 2654435769;
            // delta starts at the sum EncipherBlock reaches after size rounds: doubleWord * 32
            // wrapped to 32 bits is 3337565984, which is -957401312 as an int. Other sizes
            // multiply in unchecked int arithmetic, which wraps the same way.
            uint delta = (uint)((size == 32) ? -957401312 : ((int)doubleWord * size));
            uint leftValue = LoadUnsignedInt32(value, 0);
            uint rightValue = LoadUnsignedInt32(value, 4);
            int i = 0;

            while (i < size)
            {
                // Steps run in reverse order: right first, then left, and delta is reduced only
                // after both, mirroring the add-then-use order of encipher.
                rightValue -= ((leftValue << 4) + keyBytes[2]) ^ (leftValue + delta) ^ ((leftValue >> 5) + keyBytes[3]);
                leftValue -= ((rightValue << 4) + keyBytes[0]) ^ (rightValue + delta) ^ ((rightValue >> 5) + keyBytes[1]);
                delta -= doubleWord;
                i++;
            }

            LoadInt32ToBytes(leftValue, value, 0);
            LoadInt32ToBytes(rightValue, value, 4);
        }

        public XteaCore()
        {
        }

        /// <summary>
        /// Throws an InvalidCastException if value does not implement ICloneable; the char and
        /// count arguments are unused.
        /// </summary>
        internal static object CloneValue<T0>(T0 value, char charParam, int count)
        {
            return ((ICloneable)value).Clone();
        }

        /// <summary>
        /// Forwards to TextReader.Read, so the return value is the number of chars read, with 0 at
        /// end of input.
        /// </summary>
        internal static int ReadBlock<T0>(T0 reader, char[] buffer, int index, int count, int integerParam, char charParam) where T0 : TextReader
        {
            return reader.Read(buffer, index, count);
        }

        internal sealed class CipherContext
        {
            internal ChaCha20Cipher Parameters;
            internal xS Mode;
            internal int Length;
            internal byte[] Key;
            internal byte[] Iv;
            internal long Position;

            internal CipherContext()
            {
            }
        }
    }

    internal sealed class KeyDerivation
    {
        /// <summary>
        /// Uses HmacSha256 keyed with pubInput, then stretches the salt to size bytes through
        /// HashPadEx.
        /// </summary>
        public static byte[] DeriveKeyHmacMd5(byte[] pubInput, byte[] pubSalt, int size)
        {
            HmacBase shaHash = new HmacSha256(pubInput);
            byte[] data = HashPadEx(shaHash, pubSalt, size);

            return data;
        }

        /// <summary>
        /// Same as the method above, but keyed HmacSha384.
        /// </summary>
        public static byte[] DeriveKeyHmacSha1(byte[] pubInput, byte[] pubSalt, int size)
        {
            HmacBase shaHash = new HmacSha384(pubInput);
            byte[] data = HashPadEx(shaHash, pubSalt, size);

            return data;
        }

        /// <summary>
        /// Keys Md5Hmac with a leading slice of pubInput and HmacSha1 with a slice ending at its
        /// last byte. Both stretch the same salt to size bytes, and the result is their byte-wise
        /// XOR.
        /// </summary>
        public static byte[] DeriveKeyXor(byte[] pubInput, byte[] pubSalt, int size)
        {
            int byteLength = pubInput.Length;
            int byteLengthToDecrease = (int)MathUtilities.E(byteLength / 2d, 802, 771);

            byte[] preByte = new byte[byteLengthToDecrease];
            byte[] resultByte = new byte[byteLengthToDecrease];

            CertificateUtilities.o<Array, Array>(pubInput, 0, preByte, 0, byteLengthToDecrease, 182, '¿');
            // The second source offset, byteLength - byteLengthToDecrease, anchors the slice at
            // the end of pubInput, so with an odd length the two slices can share a middle byte.
            CertificateUtilities.o<Array, Array>(pubInput, byteLength - byteLengthToDecrease, resultByte, 0, byteLengthToDecrease, 4, '\r');

            HmacBase firstShaHash = new Md5Hmac(preByte);
            HmacBase secondShaHash = new HmacSha1(resultByte);

            byte[] preByteEx = HashPadEx(firstShaHash, pubSalt, size);
            byte[] resultByteEx = HashPadEx(secondShaHash, pubSalt, size);

            // Both HashPadEx outputs are exactly size bytes, so the XOR loop covers all of each.
            byte[] result = new byte[preByteEx.Length];

            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)(preByteEx[i] ^ resultByteEx[i]);
            }

            return result;
        }

        /// <summary>
        /// Builds size bytes from rounds that each hash a growing prefix, the input and the salt
        /// with SHA1, then hash the input and that SHA1 result with MD5. Each round's MD5 digest is
        /// appended to the result.
        /// </summary>
        public static byte[] DeriveKeyMd5Sha1(byte[] input, byte[] salt, int size)
        {
            HashAlgorithm md5 = (HashAlgorithm)CryptoProvider.b<string>("MD5", '\'', 33);
            HashAlgorithm sha1 = (HashAlgorithm)CryptoProvider.b<string>("SHA1", 'Ƕ', 496);

            // Round n uses n copies of hashByteValue: one byte of 65, then two of 66, then three
            // of 67. The buffer value holds at most 100 of them.
            byte hashByteValue = 65;

            byte[] result = new byte[size];
            byte[] value = new byte[100];

            int computedLength = 1;
            int length = result.Length;
            int nextIndex = 0;

            while (length > 0)
            {
                for (int i = 0; i < computedLength; i++)
                {
                    value[i] = hashByteValue;
                }

                HashInitializer.C<HashAlgorithm>(sha1, 901, 916);
                AttributeSetWriter.TransformHashBlock<HashAlgorithm>(sha1, value, 0, computedLength, value, 0, 187, 222);
                AttributeSetWriter.TransformHashBlock<HashAlgorithm>(sha1, input, 0, input.Length, input, 0, 786, 887);
                P7bCertificateLoader.HashBlocks<HashAlgorithm>(sha1, salt, 0, salt.Length, 626, 636);
                byte[] sha1Hash = (byte[])CryptoHelpers.e(sha1);

                HashInitializer.C<HashAlgorithm>(md5, 519, 534);
                AttributeSetWriter.TransformHashBlock<HashAlgorithm>(md5, input, 0, input.Length, input, 0, 322, 295);
                P7bCertificateLoader.HashBlocks<HashAlgorithm>(md5, sha1Hash, 0, sha1Hash.Length, 374, 376);
                byte[] md5Hash = (byte[])CryptoHelpers.e(md5);

                // The 16-byte digest is copied each round; the last copy stops at the end of result.
                CertificateUtilities.o<Array, Array>(md5Hash, 0, result, nextIndex, Math.Min(md5Hash.Length, length), 882, 'ͻ');

                // Example: size 40 copies 16, 16 and then 8 bytes at nextIndex 0, 16 and 32, while
                // length goes 40, 24, 8, -8 and the loop stops.
                length -= md5Hash.Length;

                nextIndex += md5Hash.Length;
                computedLength += 1;
                hashByteValue += 1;
            }

            return result;
        }

        /// <summary>
        /// Returns size bytes from chained rounds. data starts as pubSalt, and each round's
        /// firstHash comes from data and then becomes the next round's data.
        /// </summary>
        private static byte[] HashPadEx(HmacBase algo, byte[] pubSalt, int size)
        {
            byte[] result = new byte[size];
            byte[] data = pubSalt;
            int hashSize = ContextHandshake.ReadHashSize<HashAlgorithm>(algo, 'ú', 164) / 8;
            // current holds a hashSize-byte slot followed by the salt. Each round rewrites only
            // the slot, and the salt copied in below stays fixed.
            byte[] current = new byte[hashSize + pubSalt.Length];

            // Extend the salt
            CertificateUtilities.o<Array, Array>(pubSalt, 0, current, hashSize, pubSalt.Length, 329, 'ŀ');

            int recommendSize = size;
            int destIndex = 0;

            while (recommendSize > 0)
            {
                byte[] firstHash = (byte[])XteaCore.CloneValue<Array>(HashComputer.U<HashAlgorithm>(algo, data, 'ʈ', 'ʛ'), 'ĸ', 314);
                CertificateUtilities.o<Array, Array>(firstHash, 0, current, 0, firstHash.Length, 1011, 'Ϻ');

                // The output block comes from current, so each output depends on both that round's
                // chained value and the salt.
                byte[] secondHash = (byte[])XteaCore.CloneValue<Array>(HashComputer.U<HashAlgorithm>(algo, current, '\'', '4'), 'u', 119);
                // The copy is bounded by the bytes still needed, so the last round writes only a
                // partial block and result is never overrun.
                int size2 = ClampHelper.L(secondHash.Length, recommendSize, 651, '˩');

                Array.Copy(secondHash, 0, result, destIndex, size2);

                destIndex += size2;
                recommendSize -= size2;

                data = firstHash;
            }

            return result;
        }

        public KeyDerivation()
        {
        }

        /// <summary>
        /// Both arguments are ignored; only a full garbage collection is requested.
        /// </summary>
        internal static void ForceCollection(short shortParam1, short shortParam2)
        {
            GC.Collect();
        }

        internal sealed class FlagHolder
        {
            internal bool Enabled;

            internal FlagHolder()
            {
            }
        }
    }

    internal sealed class Md5Hmac : HmacBase
    {
        /// <summary>
        /// Passes "MD5" and the key to HmacBase, which hands the name to CreateHashAlgorithm below.
        /// </summary>
        public Md5Hmac(byte[] key) : base("MD5", key)
        {
        }

        protected override HashAlgorithm CreateHashAlgorithm(string name)
        {
            return (HashAlgorithm)CryptoHelpers.D(name);
        }
    }
    #endregion
}
