/*
 * Gathers small internal helpers for key decoding, pattern matching, keyed hashing and 64-bit
 * encoding. A password-protected key is read from a PacketBuffer as four length-prefixed integers
 * and then handed, with the password, to the inherited LoadDsaKey. A recursive matcher compares
 * text with a pattern that may hold '*', '?' and bracketed character sets. A keyed digest is built
 * over a 64-byte prepared key, with an MD5 subclass that keeps its hash object and key between
 * calls. Several static wrappers run one library call only when two check arguments XOR to a fixed
 * constant, and otherwise return a fixed fallback.
 */
using System;
using System.Data.Common;
using System.Security.Cryptography;

namespace EltaFen {

    internal sealed class PasswordKeyDecoder : DsaKeyBase
    {
      
        /// <summary>
        /// The four values are read in a fixed order (prime, subprime, generator, public value), so
        /// the buffer must hold them in that order; LoadDsaKey runs only after all four reads
        /// succeed.
        /// </summary>
        public PasswordKeyDecoder(PacketBuffer reader, string password)
        {
            try
            {
                this.Prime = new BigNumber(1, reader.ReadLengthPrefixedBytes());
                this.SubPrime = new BigNumber(1, reader.ReadLengthPrefixedBytes());
                this.Generator = new BigNumber(1, reader.ReadLengthPrefixedBytes());
                this.PublicValue = new BigNumber(1, reader.ReadLengthPrefixedBytes());
            }
            catch (Exception)
            {
                // Any exception from the four reads, whatever its cause, is replaced by
                // ArchiveException 280 and the original exception is dropped.
                throw new ArchiveException(280, "Error decoding key: password was incorrect.");
            }
            this.LoadDsaKey(password);
        }

        /// <summary>
        /// Returns algorithm.Key only when check1 XOR check2 equals 80, and null otherwise;
        /// AddTimeSpan and CloseReader use the same test, falling back to default(DateTime) or
        /// doing nothing.
        /// </summary>
        internal static byte[] GetKeyBytes<T0>(T0 algorithm, char check1, short check2) where T0 : SymmetricAlgorithm
        {
            if ((check1 ^ check2) - 80 == 0)
            {
                return algorithm.Key;
            }
            return null;
        }

        internal static DateTime AddTimeSpan(ref DateTime value, TimeSpan span, char check1, short check2)
        {
            if ((check1 ^ check2) - 80 == 0)
            {
                return value.Add(span);
            }
            return default(DateTime);
        }

        internal static void CloseReader<T0>(T0 reader, short check1, char check2) where T0 : DbDataReader
        {
            if ((check1 ^ check2) - 80 == 0)
            {
                reader.Close();
            }
        }

        internal sealed class DecodeState
        {
            internal bool IsComplete;
        }
    }

    internal sealed class WildcardMatcher2
    {

        /// <summary>
        /// Both strings pass through ObjectStack.ToLowerText before matching, so the match does not
        /// depend on the case that helper folds away.
        /// </summary>
        public static bool Match(string A_0, string A_1)
        {
            return WildcardMatcher2.MatchCore(ObjectStack.ToLowerText<string>(A_0, 993, 988), ObjectStack.ToLowerText<string>(A_1, 929, 924));
        }
        

        /// <summary>
        /// A_0 is the text and A_1 the pattern; E walks the pattern and F walks the text. An empty
        /// pattern matches only empty text.
        /// </summary>
        internal static bool MatchCore(string A_0, string A_1)
        {
            int E = 0;
            int F = 0;
            while (true)
            {
                if (ConnectionBase.MeasureLength<string>(A_1, 168, '\u00BC') == E)
                {
                    return ConnectionBase.MeasureLength<string>(A_0, 962, '\u03D6') == F;
                }
                // Once the text is used up, only a '*' can still match, so '?', a set or a literal
                // at this point fails.
                if (ConnectionBase.MeasureLength<string>(A_0, 396, '\u0198') == F && CharAccessor.V<string>(A_1, E, '\u00B6', 253) != '*')
                {
                    return false;
                }
                if (CharAccessor.V<string>(A_1, E, '\u03FB', 944) == '*')
                {
                    // A trailing '*' matches any remaining text. Otherwise each suffix of the text
                    // from F is tried against the rest of the pattern, shortest skip first, and
                    // the search fails once even the empty suffix does not match.
                    E++;
                    if (ConnectionBase.MeasureLength<string>(A_1, 732, '\u02C8') == E)
                    {
                        return true;
                    }
                    while (true)
                    {
                        if (WildcardMatcher2.MatchCore(ByteConverter.SubstringFrom(A_0, F), ByteConverter.SubstringFrom(A_1, E)))
                        {
                            return true;
                        }
                        if (ConnectionBase.MeasureLength<string>(A_0, 109, 'y') == F)
                        {
                            return false;
                        }
                        F++;
                    }
                }
                // '?' consumes exactly one text character of any value.
                if (CharAccessor.V<string>(A_1, E, '\u0302', 841) == '?')
                {
                    E++;
                    F++;
                }
                else if (CharAccessor.V<string>(A_1, E, '\u032D', 870) == WildcardMatcher2.LessChar)
                {
                    E++;
                    while (true)
                    {
                        if (ConnectionBase.MeasureLength<string>(A_1, 323, '\u0157') == E || CharAccessor.V<string>(A_1, E, '\u0395', 990) == WildcardMatcher2.GreaterChar)
                        {
                            return false;
                        }
                        if (CharAccessor.V<string>(A_1, E, '\u01BF', 500) == CharAccessor.V<string>(A_0, F, '\u001B', 80))
                        {
                            break;
                        }
                        if (E + 1 < A_1.Length && CharAccessor.V<string>(A_1, E + 1, '1', 122) == '-')
                        {
                            if (ConnectionBase.MeasureLength<string>(A_1, 31, '\u000B') <= E + 2)
                            {
                                return false;
                            }
                            char upper = CharAccessor.V<string>(A_1, E + 2, '\u0209', 578);
                            if (CharAccessor.V<string>(A_1, E, '\u008C', 199) <= CharAccessor.V<string>(A_0, F, '\u01F9', 434) && upper >= CharAccessor.V<string>(A_0, F, '\u019C', 471))
                            {
                                break;
                            }
                            if (CharAccessor.V<string>(A_1, E, '\u0299', 722) >= CharAccessor.V<string>(A_0, F, '\u008B', 192) && upper <= CharAccessor.V<string>(A_0, F, '\u0123', 360))
                            {
                                break;
                            }
                            E += 2;
                        }
                        E++;
                    }
                    // After a match, E is moved onto the closing '>'. If the pattern ends first, E
                    // is stepped back so the E++ below leaves it at the end.
                    while (A_1.Length == E || A_1[E] != WildcardMatcher2.GreaterChar)
                    {
                        if (A_1.Length == E)
                        {
                            E--;
                            break;
                        }
                        E++;
                    }
                    E++;
                    F++;
                }
                else
                {
                    // Any other pattern character must equal the text character exactly.
                    if (A_1[E] != A_0[F])
                    {
                        return false;
                    }
                    E++;
                    F++;
                }
            }
        }
        

        
        internal static char CaretChar = '^';
        /// <summary>
        /// These static fields set the set delimiters that MatchCore compares against, so changing
        /// them changes the pattern syntax.
        /// </summary>
        internal static char LessChar = '<';
        internal static char GreaterChar = '>';
    }

    internal class HmacComputer
    {



        private const int BlockSize = 64;
        private const int InnerPad = 54;
        private const int OuterPad = 92;
        /// <summary>
        /// A_1 must be at least 64 bytes, as PrepareKey returns. The digest is H((key XOR 0x5C) ||
        /// H((key XOR 0x36) || data)), the HMAC construction.
        /// </summary>
        internal static byte[] ComputeHmac(HashAlgorithm A_0, byte[] A_1, byte[] A_2)
        {
            byte[] obj = new byte[BlockSize];
            for (int i = 0; i < BlockSize; i = i + 1)
            {
                obj[i] = (byte)(A_1[i] ^ InnerPad);
            }
            byte[] array2 = new byte[BlockSize];
            for (int j = 0; j < BlockSize; j = j + 1)
            {
                array2[j] = (byte)(A_1[j] ^ OuterPad);
            }
            byte[] array3 = new byte[BlockSize + A_2.Length];
            ArrayCopier.w(obj, 0, array3, 0, BlockSize);
            ArrayCopier.w(A_2, 0, array3, BlockSize, A_2.Length);
            // The inner digest covers the inner-padded key followed by the data; the outer digest
            // at the end covers the outer-padded key followed by this digest.
            byte[] value = HashComputer.ComputeDigest<HashAlgorithm>(A_0, array3, '\u029D', 692);
            byte[] array4 = new byte[BlockSize + value.Length];
            ArrayCopier.w(array2, 0, array4, 0, BlockSize);
            ArrayCopier.w(value, 0, array4, BlockSize, value.Length);
            return HashComputer.ComputeDigest<HashAlgorithm>(A_0, array4, '\u038B', 930);
        }
        internal static byte[] PrepareKey(HashAlgorithm A_0, byte[] A_1)
        {
            // Keys longer than one block are hashed first. The key is then copied into a zeroed
            // 64-byte block, so a 10-byte key gets 54 trailing zero bytes.
            if (A_1.Length > BlockSize)
            {
                A_1 = HashComputer.ComputeDigest<HashAlgorithm>(A_0, A_1, '\u01CC', 485);
            }
            byte[] array = new byte[BlockSize];
            ArrayCopier.w(A_1, 0, array, 0, A_1.Length);
            return array;
        }
        
    }

    internal sealed class Md5Hmac : HmacComputer
    {
        internal byte[] PreparedKey;
        internal HashAlgorithm Hash;

        /// <summary>
        /// Any failure to create the MD5 object is wrapped in ArchiveException. The key is prepared
        /// once here, so later ComputeMac calls reuse the same padded key and hash object.
        /// </summary>
        internal Md5Hmac(byte[] key)
        {
            try
            {
                this.Hash = ByteBuffer2.CreateHashAlgorithm<string>("MD5", 115, 109);
            }
            catch (Exception exception)
            {
                throw new ArchiveException(exception);
            }
            this.PreparedKey = HmacComputer.PrepareKey(this.Hash, key);
        }

        public byte[] ComputeMac(byte[] data)
        {
            byte[] value = HmacComputer.ComputeHmac(this.Hash, this.PreparedKey, data);
            return value;
        }
        /// <summary>
        /// Returns the native last-error value when check2 XOR check1 equals 94, and 7 otherwise.
        /// </summary>
        internal static int GetLastErrorCode(int check1, int check2)
        {
            if ((check2 ^ check1) - 94 == 0)
            {
                return nsoftware.Sys.Internal.Public.NSSystem.GetLastError();
            }
            return 7;
        }

    }

    /// <summary>
    /// A_2 and A_3 of WriteInt64, and A_1 and A_2 of ReadInt64, are passed unchanged to the byte
    /// helpers of the subclass.
    /// </summary>
    internal abstract class Int64Converter
    {
        public abstract void WriteInt64(long A_0, byte[] A_1, int A_2, int A_3);
        public abstract long ReadInt64(byte[] A_0, int A_1, int A_2);
        

        /// <summary>
        /// Converts the IntPtr to long only when check1 XOR check2 equals 91, and returns 8
        /// otherwise.
        /// </summary>
        internal static long ToLongValue(IntPtr value, char check1, char check2)
        {
            if ((check1 ^ check2) - 91 == 0)
            {
                return (long)value;
            }
            return 8L;
        }
    }

    /// <summary>
    /// Both directions delegate to CertificateCodec's big-endian helpers, so a value written with
    /// WriteInt64 reads back through ReadInt64 with the same offset and length.
    /// </summary>
    internal sealed class NativeInt64Codec : Int64Converter
    {
        public override void WriteInt64(long A_0, byte[] A_1, int A_2, int A_3)
        {
            CertificateCodec.PutBigEndian(A_0, A_1, A_2, A_3);
        }
        public override long ReadInt64(byte[] A_0, int A_1, int A_2)
        {
            return CertificateCodec.ReadUnsignedBigEndian(A_0, A_1, A_2);
        }

        /// <summary>
        /// When check2 XOR check1 equals 72, policy is cast to string and forwarded with the chain
        /// context, flags, options and status to the chain-policy verification call.
        /// </summary>
        internal static bool VerifyChainPolicy<T0>(T0 policy, IntPtr chainContext, uint flags, int options, ref nsoftware.Sys.Internal.Public.CERT_CHAIN_POLICY_STATUS status, int check1, short check2) where T0 : class
        {
            if ((check2 ^ check1) - 72 == 0)
            {
                return nsoftware.Sys.Internal.Public.SSLSockFilter.VerifyCertificateChainPolicy((string)(object)policy, chainContext, flags, options, ref status);
            }
            return true;
        }

    }



}
