/*
 * Wraps .NET cryptography for the rest of the program. It reads and sets properties of symmetric,
 * asymmetric and hash objects, and it builds algorithms by name through the shared default
 * provider from CryptoProvider2. On top of that it adds hashing, signing, verifying, RSA
 * encryption, random-byte filling, key-size checks and a streaming transform loop. Every factory
 * method here goes through CryptoProvider2.GetDefaultProvider(), so replacing that provider
 * changes what they all return. SignHash and VerifyHash hash first and hand the digest to SignData
 * or VerifyData, which choose RSA or DSA from the runtime type of the key parameters. The only
 * state is the name pattern, built once in the static constructor.
 */
namespace QuadeRix
{
    using System;
    using System.Reflection;
    using System.Security.Cryptography;

    internal sealed class CryptoHelper2
    {
        private static PatternMatcher2 symmetricAlgorithmPattern;

        static CryptoHelper2()
        {
            // Group 1 captures the base cipher (des, 3des, tripledes, aes or rc2), followed by an
            // optional key size, -ede suffix and -cbc or -ecb mode. For example, aes256-cbc gives
            // group 1 "aes" and 3des-ede-cbc gives group 1 "3des". CreateSymmetricAlgorithm reads
            // only group 1.
            symmetricAlgorithmPattern = new PatternMatcher2("((?:3|triple)?des|aes|rc2)((?<=aes)128|192|256)?(?:(?<=(?:3|triple)des)-ede)?(?:-(cbc|ecb))?", 4);
        }

        public CryptoHelper2()
        {
        }

        /// <summary>
        /// Casting to uint makes &gt;&gt; fill with zero bits instead of copying the sign bit: -8
        /// (0xFFFFFFF8) shifted by 1 gives 2147483644 (0x7FFFFFFC) rather than -4.
        /// </summary>
        public static int UnsignedShiftRight(int value, int count)
        {
            int result = (int) ((uint) value >> count);
            return result;
        }

        /// <summary>
        /// The same zero-filling shift for 64-bit values, done through ulong: -1 shifted by 63
        /// gives 1 instead of -1.
        /// </summary>
        public static long UnsignedShiftRightLong(long value, int count)
        {
            long result = (long) ((ulong) value >> count);
            return result;
        }

        public static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode)
        {
            FileStreamService.A<SymmetricAlgorithm>(algorithm, mode, '\u00b7', '\u0091');
        }

        public static CipherMode GetCipherMode(SymmetricAlgorithm algorithm)
        {
            CipherMode mode = EncodeStream.GetCipherMode<SymmetricAlgorithm>(algorithm, 0x2e0, 0x2d7);
            return mode;
        }

        public static void SetPaddingMode(SymmetricAlgorithm algorithm, PaddingMode mode)
        {
            AddressUtil.ApplyPadding<SymmetricAlgorithm>(algorithm, mode, '¢', 0xc4);
        }

        public static PaddingMode GetPaddingMode(SymmetricAlgorithm algorithm)
        {
            PaddingMode mode = RequestWrapper.GetPaddingMode<SymmetricAlgorithm>(algorithm, '\u0331', '\u0357');
            return mode;
        }

        public static void SetKey(SymmetricAlgorithm algorithm, byte[] key)
        {
            SocketConnectionBase.InitializeCipher<SymmetricAlgorithm>(algorithm, key, 743, '\u02cf');
        }

        public static byte[] GetKey(SymmetricAlgorithm algorithm)
        {
            object key = MelmeTro.help.mft.pg_as4resend_rst.GetInitVector<SymmetricAlgorithm>(algorithm, 0x1b2, 480);
            return (byte[]) key;
        }

        public static void SetIV(SymmetricAlgorithm algorithm, byte[] iv)
        {
            algorithm.IV = iv;
        }

        public static byte[] GetIV(SymmetricAlgorithm algorithm)
        {
            object iv = DatabaseFeed.GetSymmetricKey<SymmetricAlgorithm>(algorithm, 780, '\u0339');
            return (byte[]) iv;
        }

        public static void SetFeedbackSize(SymmetricAlgorithm algorithm, int size)
        {
            MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(algorithm, size, '\u039f', 0x3c8);
        }

        public static int GetFeedbackSize(SymmetricAlgorithm algorithm)
        {
            int size = MelmeTro.SchedulerOps.Update.GetKeySize<SymmetricAlgorithm>(algorithm, '\u01cf', '\u01bc');
            return size;
        }

        public static int GetKeySize(SymmetricAlgorithm algorithm)
        {
            int size = RsbPanel.GetBlockSize<SymmetricAlgorithm>(algorithm, 0x321, '\u034e');
            return size;
        }

        public static int GetBlockSize(SymmetricAlgorithm algorithm)
        {
            int size = Association.ComputeChecksum<SymmetricAlgorithm>(algorithm, 0x234, 0x202);
            return size;
        }

        public static void SetKeySize(AsymmetricAlgorithm algorithm, int size)
        {
            MelmeTro.src.databaseListMetadata_rsb.ApplyKeySize<AsymmetricAlgorithm>(algorithm, size, 0x380, 0x3bb);
        }

        public static int GetAsymmetricKeySize(AsymmetricAlgorithm algorithm)
        {
            int size = MelmeTro.pub.ReceiveMDN_rsb.GetKeySize<AsymmetricAlgorithm>(algorithm, 134, 251);
            return size;
        }

        public static int GetOutputBlockSize(ICryptoTransform transform)
        {
            int size = transform.OutputBlockSize;
            return size;
        }

        public static int GetInputBlockSize(ICryptoTransform transform)
        {
            int size = transform.InputBlockSize;
            return size;
        }

        public static int GetHashSize(HashAlgorithm hash)
        {
            int size = PgpHashProcessorBase.GetHashSize<HashAlgorithm>(hash, 0x35a, 0x361);
            return size;
        }

        public static byte[] GetHashValue(HashAlgorithm hash)
        {
            Array value = HashFinalizer.i<HashAlgorithm>(hash, '\u015b', '\u010b');
            return (byte[]) value;
        }

        public static void SetKeyedHashKey(KeyedHashAlgorithm hash, byte[] key)
        {
            HashKeySetter.ApplyHmacKey<KeyedHashAlgorithm>(hash, key, 0x379, '\u0355');
        }

        public static byte[] GetKeyedHashKey(KeyedHashAlgorithm hash)
        {
            object key = FieldMetadata.GetKeyBytes<KeyedHashAlgorithm>(hash, 0x3b8, 0x3f6);
            return key as byte[];
        }

        public static bool AlgorithmNamesEqual(string first, string second)
        {
            bool equal = RoutingFileService.CompareStrings<string, string>(first, second, StringComparison.OrdinalIgnoreCase, '1', '+') == 0;
            return equal;
        }

        public static Type GetAesProviderType()
        {
            MemberInfo type = XmlDecryptionHandler.ResolveType<string>("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", 0x353, 0x32f);
            return (Type) type;
        }

        /// <summary>
        /// Only the first pattern group, the base cipher, reaches the provider, so key size and
        /// mode text in the name are not applied to the returned object. A name with no match
        /// throws CryptographicException. The as-cast yields null if the provider returns something
        /// other than a SymmetricAlgorithm.
        /// </summary>
        public static SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
        {
            MatchReader match = symmetricAlgorithmPattern.Match(name);
            object algorithm;
            if (match.HasRows())
            {
                algorithm = CryptoProvider2.GetDefaultProvider().CreateSymmetric(match.GetGroupValue(1));
            }
            else
            {
                throw new CryptographicException(TransferPump.ReplaceText<string, string, string>("Symmetric algorithm \"", name, "\" is not supported.", 'Q', 'Z'));
            }
            return algorithm as SymmetricAlgorithm;
        }

        public static RandomNumberGenerator CreateRandomNumberGenerator(string name)
        {
            // Provider exceptions propagate, and the direct cast throws InvalidCastException for
            // an object of another type, unlike TryCreateRandomNumberGenerator.
            object generator = CryptoProvider2.GetDefaultProvider().CreateRandom(name);
            return (RandomNumberGenerator) generator;
        }

        /// <summary>
        /// Returns null instead of throwing when the provider raises CryptographicException;
        /// exceptions of any other type still propagate.
        /// </summary>
        public static RandomNumberGenerator TryCreateRandomNumberGenerator(string name)
        {
            object generator = null;
            try
            {
                generator = CryptoProvider2.GetDefaultProvider().CreateRandom(name);
            }
            catch (CryptographicException)
            {
            }
            return generator as RandomNumberGenerator;
        }

        public static HashAlgorithm CreateHashAlgorithm(string name)
        {
            // The result is null if the provider returns an object that is not a HashAlgorithm.
            object hash = CryptoProvider2.GetDefaultProvider().CreateHash(name);
            return hash as HashAlgorithm;
        }

        /// <summary>
        /// A new hash object is created on every call, so no hash state carries over between calls;
        /// offset and count select the slice of data to hash.
        /// </summary>
        public static byte[] ComputeHash(string name, byte[] data, int offset, int count)
        {
            Array result = MelmeTro.FileOps.Receive.ComputeHashOf<HashAlgorithm>(CreateHashAlgorithm(name), data, offset, count, '\u014e', '\u0103');
            return (byte[]) result;
        }

        public static byte[] ComputeHashFromBytes(string name, byte[] data)
        {
            // Hashes the whole array; a null data throws NullReferenceException on data.Length
            // before any hashing starts.
            object result = ComputeHash(name, data, 0, data.Length);
            return result as byte[];
        }

        public static KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
        {
            object hash = CryptoProvider2.GetDefaultProvider().CreateKeyedHash(name);
            return (KeyedHashAlgorithm) hash;
        }

        public static AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
        {
            object algorithm = CryptoProvider2.GetDefaultProvider().CreateAsymmetric(name);
            return algorithm as AsymmetricAlgorithm;
        }

        /// <summary>
        /// Allocates count bytes and fills all of them from a fresh generator made by
        /// FillRandomBytesDefault.
        /// </summary>
        public static byte[] GenerateRandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            FillRandomBytesDefault(bytes, 0, count);
            return bytes;
        }

        public static byte[] GenerateRandomBytesWith(RandomNumberGenerator generator, int count)
        {
            byte[] bytes = new byte[count];
            FillRandomBytesRange(generator, bytes, 0, count);
            return bytes;
        }

        public static void FillRandomBytes(byte[] buffer)
        {
            FillRandomBytesDefault(buffer, 0, buffer.Length);
        }

        public static void FillRandomBytesWith(RandomNumberGenerator generator, byte[] buffer)
        {
            FillRandomBytesRange(generator, buffer, 0, buffer.Length);
        }

        public static void FillRandomBytesDefault(byte[] buffer, int offset, int count)
        {
            // A new generator named "RNG" is requested from the default provider on every call. If
            // the provider throws CryptographicException, the generator passed on is null.
            FillRandomBytesRange(TryCreateRandomNumberGenerator("RNG"), buffer, offset, count);
        }

        public static void FillRandomBytesRange(RandomNumberGenerator generator, byte[] buffer, int offset, int count)
        {
            // count is recomputed from the requested count and the room left after offset
            // (buffer.Length - offset), and the scratch array below is sized from that result.
            count = MathHelper.ComputeMinimum(count, buffer.Length - offset, 0x1c3, 0x1c5);
            byte[] random = new byte[count];
            // Random bytes go into a separate scratch array first, and then that many of them are
            // placed into buffer starting at offset.
            PpmdEncodeStream.FillNonZeroRandom<RandomNumberGenerator>(generator, random, 615, 566);
            ArrayUtil.A(random, 0, buffer, offset, count);
        }

        /// <summary>
        /// Hashes data with the named algorithm and then signs the resulting digest, passing the
        /// same algorithm name along with it to SignData.
        /// </summary>
        public static byte[] SignHash(object keyParameters, byte[] data, string hashAlgorithm)
        {
            ICryptoTransform hash = CreateHashAlgorithm(hashAlgorithm);
            object digest = HashComputer.C<HashAlgorithm>(hash as HashAlgorithm, data, 0xd5, 0x80);
            Array signature = SignData(keyParameters, (byte[]) digest, hashAlgorithm);
            return (byte[]) signature;
        }

        public static byte[] SignData(object keyParameters, byte[] data, string hashAlgorithm)
        {
            object signature;
            // The branch follows the boxed runtime type of keyParameters: RSAParameters uses an
            // RSA object, DSAParameters a DSA object, and anything else throws
            // CryptographicException. A null keyParameters fails both is-tests and throws
            // NullReferenceException on ToString instead. data reaches the signer unchanged;
            // SignHash calls this with an already computed digest.
            if (keyParameters is RSAParameters)
            {
                RSA rsa = (RSA) CreateAsymmetricAlgorithm("RSA");
                MelmeTro.pub.Receive_rsb.ImportKeyParameters<RSA>(rsa, (RSAParameters) keyParameters, 'W', '\u000f');
                // The provider may return the framework RSACryptoServiceProvider or a
                // CustomRsaProvider. The else branch casts without checking, so any other RSA type
                // throws InvalidCastException.
                if (rsa is RSACryptoServiceProvider)
                {
                    signature = DatabasePortOperation.l<RSACryptoServiceProvider, string>((RSACryptoServiceProvider) rsa, data, hashAlgorithm, '\u03b2', 896);
                }
                else
                {
                    signature = ((CustomRsaProvider) (object) rsa).ComputeSignatureNamed(data, hashAlgorithm);
                }
            }
            else if (keyParameters is DSAParameters)
            {
                AsymmetricAlgorithm dsa = CreateAsymmetricAlgorithm("DSA");
                if (dsa is DSACryptoServiceProvider)
                {
                    DSACryptoServiceProvider provider = (DSACryptoServiceProvider) dsa;
                    // The key parameters are imported before signing; the DsaAlgorithm branch
                    // below does the same through ImportKey.
                    MelmeTro.includes.as4ProfileSettingsForm_rst.ImportDsaParameters<DSA>(provider, (DSAParameters) keyParameters, 0x159, 0x152);
                    signature = YearFunction.h<DSACryptoServiceProvider, string>(provider, data, hashAlgorithm, 'I', 94);
                }
                else
                {
                    DsaAlgorithm provider = (DsaAlgorithm) (object) dsa;
                    provider.ImportKey((DSAParameters) keyParameters);
                    signature = provider.SignHash(data, hashAlgorithm);
                }
            }
            else
            {
                throw new CryptographicException("Cannot use \"" + keyParameters.ToString() + "\" algorithm for data signing.");
            }
            return (byte[]) signature;
        }

        public static bool VerifyHash(object keyParameters, byte[] signature, byte[] data, string hashAlgorithm)
        {
            // Any CryptographicException while creating the hash, hashing or verifying becomes
            // false, so a broken key and a wrong signature look the same to callers.
            bool valid;
            try
            {
                HashAlgorithm hash = CreateHashAlgorithm(hashAlgorithm);
                object digest = HashComputer.C<HashAlgorithm>(hash, data, 0x349, 0x31c);
                valid = VerifyData(keyParameters, signature, digest as byte[], hashAlgorithm);
            }
            catch (CryptographicException)
            {
                valid = false;
            }
            return valid;
        }

        public static bool VerifyData(object keyParameters, byte[] signature, byte[] data, string hashAlgorithm)
        {
            bool valid;
            try
            {
                // Only RSAParameters is tested; every other keyParameters goes to the DSA branch.
                // There, unboxing a null or non-DSAParameters value throws NullReferenceException
                // or InvalidCastException, which the catch below does not turn into false.
                if (keyParameters is RSAParameters)
                {
                    RSA rsa = (RSA) CreateAsymmetricAlgorithm("RSA");
                    MelmeTro.pub.Receive_rsb.ImportKeyParameters<RSA>(rsa, (RSAParameters) keyParameters, '\u01b7', '\u01ef');
                    if (rsa is RSACryptoServiceProvider)
                    {
                        valid = EdifactConstants.H<RSACryptoServiceProvider, string>((RSACryptoServiceProvider) rsa, data, hashAlgorithm, signature, 942, 961);
                    }
                    else
                    {
                        valid = ((CustomRsaProvider) (object) rsa).IsValidSignatureNamed(data, hashAlgorithm, signature);
                    }
                }
                else
                {
                    AsymmetricAlgorithm dsa = CreateAsymmetricAlgorithm("DSA");
                    if (dsa is DSACryptoServiceProvider)
                    {
                        DSACryptoServiceProvider provider = (DSACryptoServiceProvider) dsa;
                        MelmeTro.includes.as4ProfileSettingsForm_rst.ImportDsaParameters<DSA>(provider, (DSAParameters) keyParameters, 90, 81);
                        valid = MelmeTro.help.mft.pg_op_excelupdate_rst.a<DSACryptoServiceProvider, string>(provider, data, hashAlgorithm, signature, 953, 974);
                    }
                    else
                    {
                        DsaAlgorithm provider = (DsaAlgorithm) (object) dsa;
                        provider.ImportKey((DSAParameters) keyParameters);
                        valid = provider.VerifyHash(data, hashAlgorithm, signature);
                    }
                }
            }
            catch (CryptographicException)
            {
                valid = false;
            }
            return valid;
        }

        public static byte[] EncryptWithPublicKey(object keyParameters, byte[] data)
        {
            // algorithm only feeds the error message: it stays "UNKNOWN" unless the key is RSA,
            // and becomes "DSA" for DSA keys, which are rejected.
            string algorithm = "UNKNOWN";
            object result;
            if (keyParameters is RSAParameters)
            {
                algorithm = "RSA";
                RSA rsa = (RSA) CreateAsymmetricAlgorithm(algorithm);
                MelmeTro.pub.Receive_rsb.ImportKeyParameters<RSA>(rsa, (RSAParameters) keyParameters, 'i', '1');
                if (rsa is RSACryptoServiceProvider)
                {
                    // Both provider kinds go to the same MonthNameProvider.Q helper and differ
                    // only in the cast and the numeric arguments.
                    result = MonthNameProvider.Q<RSA>((RSACryptoServiceProvider) rsa, data, 929, 1015);
                }
                else
                {
                    result = MonthNameProvider.Q<RSA>((CustomRsaProvider) (object) rsa, data, 790, 832);
                }
            }
            else
            {
                if (keyParameters is DSAParameters)
                {
                    algorithm = "DSA";
                }
                throw new CryptographicException("Algorithm \"" + algorithm + "\" cannot be used to for public-key data encryption.");
            }
            return (byte[]) result;
        }

        /// <summary>
        /// Mirrors EncryptWithPublicKey for RSA private-key decryption. useOaep is passed unchanged
        /// to whichever RSA object the provider returned, and DSA or other keys throw.
        /// </summary>
        public static byte[] DecryptWithPrivateKey(object keyParameters, byte[] data, bool useOaep)
        {
            string algorithm = "UNKNOWN";
            object result;
            if (keyParameters is RSAParameters)
            {
                algorithm = "RSA";
                RSA rsa = (RSA) CreateAsymmetricAlgorithm(algorithm);
                MelmeTro.pub.Receive_rsb.ImportKeyParameters<RSA>(rsa, (RSAParameters) keyParameters, 'h', '0');
                if (rsa is RSACryptoServiceProvider)
                {
                    result = DerivedPairSequenceCodec.p<RSACryptoServiceProvider>((RSACryptoServiceProvider) rsa, data, useOaep, '\u014f', 275);
                }
                else
                {
                    result = ((CustomRsaProvider) (object) rsa).DecryptPadded(data, useOaep);
                }
            }
            else
            {
                if (keyParameters is DSAParameters)
                {
                    algorithm = "DSA";
                }
                throw new CryptographicException("Algorithm \"" + algorithm + "\" cannot be used to for public-key data decryption.");
            }
            return (byte[]) result;
        }

        public static byte[] GetUnsignedBytes(BigIntegerValue value)
        {
            // Turns the value's byte array into its unsigned form by dropping a single leading
            // zero byte when one is present.
            Array bytes = StripLeadingZero(value.ToByteArray());
            return (byte[]) bytes;
        }

        public static byte[] StripLeadingZero(byte[] bytes)
        {
            // Only one leading zero is removed: {0x00, 0xFF} becomes {0xFF}, {0x00, 0x00, 0x01}
            // becomes {0x00, 0x01}, and {0x00} becomes an empty array. An empty input throws
            // IndexOutOfRangeException on bytes[0].
            if (bytes[0] == 0)
            {
                byte[] stripped = new byte[bytes.Length - 1];
                ArrayUtil.A(bytes, 1, stripped, 0, stripped.Length);
                bytes = stripped;
            }
            // When nothing is stripped, the caller gets back the same array, not a copy.
            return bytes;
        }

        public static byte[] GetSignedBytes(BigIntegerValue value)
        {
            object bytes = AddLeadingZero(value.ToByteArray());
            return bytes as byte[];
        }

        public static byte[] AddLeadingZero(byte[] bytes)
        {
            // A first byte above 127 has its top bit set, so a zero byte is put in front to keep a
            // reader that treats that bit as a sign from seeing a negative number. For example,
            // {0x80} becomes {0x00, 0x80}, while {0x7F} comes back as the same array. An empty
            // input throws IndexOutOfRangeException.
            if (bytes[0] > 127)
            {
                byte[] padded = new byte[bytes.Length + 1];
                ArrayUtil.A(bytes, 0, padded, 1, bytes.Length);
                padded[0] = 0;
                bytes = padded;
            }
            return bytes;
        }

        public static int GetMinKeySize(KeySizes sizes)
        {
            int size = BlockDigest128.w<KeySizes>(sizes, 0x331, '\u036c');
            return size;
        }

        public static int GetMaxKeySize(KeySizes sizes)
        {
            int size = BlockDigest128.w<KeySizes>(sizes, 0x277, '\u0229');
            return size;
        }

        public static int GetSkipSize(KeySizes sizes)
        {
            int size = MelmeTro.help.mft.pg_op_excelget_rst.H<KeySizes>(sizes, 928, 969);
            return size;
        }

        public static bool IsValidKeySize(KeySizes[] legalSizes, int size)
        {
            // Returns true as soon as one legal range accepts size; an empty array gives false.
            for (int index = 0; index < legalSizes.Length; index++)
            {
                KeySizes sizes = legalSizes[index];
                if (size < GetMinKeySize(sizes) || size > GetMaxKeySize(sizes))
                {
                    continue;
                }
                int difference = size - GetMinKeySize(sizes);
                int skip = GetSkipSize(sizes);
                // Inside a range, size must be the minimum plus a whole number of skip steps, and
                // a skip of 0 means the range holds only its minimum. With min 128, max 256 and
                // skip 64, size 192 gives a difference of 64 and passes, while 160 gives 32 and
                // fails for that range.
                if (skip == 0 ? difference == 0 : difference % skip == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static void ThrowInvalidKeySize(KeySizes[] legalSizes)
        {
            // Always ends by throwing. The message merges all ranges into one span, and zero marks
            // a value not yet set while scanning.
            int minSize = 0;
            int maxSize = 0;
            int skipSize = 0;
            for (int index = 0; index < legalSizes.Length; index++)
            {
                KeySizes sizes = legalSizes[index];
                if (minSize == 0 || GetMinKeySize(sizes) < minSize)
                {
                    minSize = GetMinKeySize(sizes);
                }
                if (maxSize == 0 || GetMaxKeySize(sizes) > maxSize)
                {
                    maxSize = GetMaxKeySize(sizes);
                }
                // skipSize comes from the first range whose skip is nonzero and is never compared
                // across ranges. For example, ranges 128 to 256 step 64 and 64 to 64 step 0 give
                // min 64, max 256 and skip 64; an empty array leaves all three at 0.
                if (skipSize == 0)
                {
                    skipSize = GetSkipSize(sizes);
                }
            }
            object[] parts = new object[7];
            parts[0] = "Invalid key size: must be a multiple of ";
            parts[1] = skipSize;
            parts[2] = " bits between ";
            parts[3] = minSize;
            parts[4] = " and ";
            parts[5] = maxSize;
            parts[6] = ".";
            throw new CryptographicException(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 133, '\u00c6'));
        }

        public static int CopyTransform(ICryptoTransform transform, InputStream input, InputStream output)
        {
            // Pushes all of input through transform into output and returns the total bytes
            // written. The most recent block is always held back so that, once input ends, it goes
            // to TransformFinalBlock, where final-block padding is handled; all earlier data goes
            // through TransformBlock in whole blocks.
            int blockSize = GetInputBlockSize(transform);
            // The read buffer holds 1000 input blocks. block keeps the held-back tail between
            // reads, and pendingLength is how many of its bytes are filled.
            byte[] buffer = new byte[blockSize * 1000];
            byte[] block = new byte[blockSize];
            bool hasPending = false;
            int read = 0;
            int offset = 0;
            int total = 0;
            int written = 0;
            int pendingLength = block.Length;
            // offset counts bytes left at the front of buffer from the previous round, so each
            // read appends after them and available covers both.
            while ((read = input.ReadInto(buffer, offset, buffer.Length - offset)) > 0)
            {
                int available = offset + read;
                offset = 0;
                if (hasPending)
                {
                    // A held-back partial block is first topped up from the start of the new data.
                    // If that uses every new byte, the block stays pending and the loop reads
                    // again; otherwise offset skips the bytes just taken.
                    if (pendingLength < blockSize)
                    {
                        int count = MathHelper.ComputeMinimum(available, blockSize - pendingLength, 596, 594);
                        ArrayUtil.A(buffer, 0, block, pendingLength, count);
                        available -= count;
                        pendingLength += count;
                        if (available == 0)
                        {
                            continue;
                        }
                        offset = count;
                    }
                    // More data has arrived, so the held-back block is not the last one and is
                    // transformed in place with TransformBlock.
                    written = transform.TransformBlock(block, 0, pendingLength, block, 0);
                    output.WriteFrom(block, 0, written);
                    total += written;
                    hasPending = false;
                }
                // The tail of this round is held back: available % blockSize bytes, or a whole
                // block when the data ends on a block boundary, so TransformBlock below sees only
                // whole blocks. Trace with blockSize 16: a 40-byte read holds back bytes 32 to 39
                // and transforms 32. A later 10-byte read tops the 8 pending bytes up to 16,
                // transforms that block and holds back the last 2 for TransformFinalBlock.
                pendingLength = available % blockSize;
                if (pendingLength == 0)
                {
                    pendingLength = MathHelper.ComputeMinimum(available, block.Length, 690, 692);
                }
                ArrayUtil.A(buffer, offset + available - pendingLength, block, 0, pendingLength);
                available -= pendingLength;
                hasPending = true;
                // Output overwrites buffer from index 0. The last available - written input bytes
                // are then moved to the front and become the offset for the next read.
                written = transform.TransformBlock(buffer, offset, available, buffer, 0);
                output.WriteFrom(buffer, 0, written);
                total += written;
                ArrayUtil.A(buffer, offset + available - written, buffer, 0, available - written);
                offset = available - written;
            }
            // Empty input never sets hasPending, so no final block is transformed and 0 is
            // returned.
            if (hasPending)
            {
                byte[] finalBlock = transform.TransformFinalBlock(block, 0, pendingLength);
                output.WriteFrom(finalBlock, 0, finalBlock.Length);
                total += finalBlock.Length;
            }
            return total;
        }
    }
}
