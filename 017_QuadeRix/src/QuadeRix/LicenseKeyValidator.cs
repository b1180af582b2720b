using System;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace QuadeRix
{
	/// <summary>
	/// All members are static, and every encoding helper depends on AlphabetBytes, which the static
	/// constructor fills before any member runs.
	/// </summary>
	internal sealed class LicenseKeyValidator
	{
		/// <summary>
		/// Numeric names for offsets and codes; ValidateLicense returns IndexEleven as its
		/// version-mismatch code.
		/// </summary>
		public const int IndexZero = 0;
		public const int IndexOne = 1;
		public const int IndexTwo = 2;
		public const int IndexThree = 3;
		public const int IndexFour = 4;
		public const int IndexFive = 5;
		public const int IndexSix = 6;
		public const int IndexSeven = 7;
		public const int IndexEight = 8;
		public const int IndexNine = 9;
		public const int IndexTen = 10;
		public const int IndexEleven = 11;
		public const int IndexTwelve = 12;
		public const int IndexSeventeen = 17;
		public const int IndexEighteen = 18;
		public const int IndexNineteen = 19;
		public const int IndexTwenty = 20;
		public const int IndexTwentyTwo = 22;
		public const int IndexTwentyThree = 23;
		public const int IndexTwentyFour = 24;
        public const int IndexTwentyFive = 25;

        /// <summary>
        /// These are positional format strings, so a string.Format call needs arguments up to the
        /// highest index used; some skip indexes, e.g. EvaluationMessage uses {0} and {2}, and
        /// ServerOsMessage uses {1} and {2}.
        /// </summary>
        public const string NotActivatedMessage = "This system contains a license for {0} that has been installed but not activated.  You must run setup in order to activate the license on this system [code: {3} nodeid: {4}].";
        public const string TrialExpiredMessage = "This system contains a trial license for {0} that has expired.  Please visit {1} or email {2} for information on purchasing a license or extending your trial [code: {3} nodeid: {4}].";
        public const string NoLicenseMessage = "Could not find a valid license for using {0} on this system.  To obtain a trial license, please visit {1} or email {2} [code: {3} nodeid: {4}].";
        public const string BetaExpiredMessage = "The beta version of {0} used by this application has expired.\nPlease visit {1} for an updated version.";
        public const string RegistryErrorMessage = "Error reading registry: {0}";
        public const string NoLicenseWithPathsMessage = "Could not find a valid license for using {0} on this system.  To obtain a trial license, please visit {1} or email {2} [code: {3} nodeid: {4}].If you believe you already have a license, please check the following path(s):{5}, {6}.";
        public const string EnterProductKeyMessage = "You must enter a valid Product Key in order to continue.";
        public const string InvalidProductKeyMessage = "Invalid product key [code: {0} nodeid: {1}].";
        public const string UserInputErrorMessage = "Error validating user input: {0}";

        public const string ContactForHelpMessage = "Contact {0} for further help.";
        public const string DownloadErrorMessage = "Error downloading license: {0}";
        public const string ManualActivationMessage = "\r\nPlease try to activate manually by going to:";
        public const string VerificationFailedMessage = "License verification failed [code: {0}]. Please try again.";

		public const string JdbcJarMissingMessage = "Could not find {0}.jdbc.{1}.jar.";
		public const string CheckFailedMessage = "The license check failed for the following reason: {0}, code: {1}";
		public const string VersionInfoErrorMessage = "Failed to get system version information. [code: {0} nodeid: {1}]";

		public const string EvaluationMessage = "This application uses an evaluation version of the {0}. You may test it for a period of 30 days as specified in the Licensing Agreement. Further use requires a license. For more information, please visit {2}.";
		public const string ServerOsMessage = "This license can not be used in a Server Operating System [code: {1} nodeid: {2}]";
		public const string InstallSucceededMessage = "License installation succeeded.";

        /// <summary>
        /// The 32 key symbols indexed by 5-bit value: the digits, then the letters without I, L, O
        /// and Q.
        /// </summary>
        internal static byte[] AlphabetBytes;

        public static string DecodeBytes(byte[] b, int index, int len)
        {
            return Encoding.ASCII.GetString(b, index, len);
        }

        public static byte[] EncodeText(string str)
        {
            return Encoding.ASCII.GetBytes(str);
        }

        public static void CopyBytes(byte[] source, int sourceIndex, byte[] dest, int destIndex, int len)
        {
            Array.Copy(source, sourceIndex, dest, destIndex, len);
        }

        /// <summary>
        /// Appends a zero so DecodeBase32InPlace finds a terminator, then returns only the kept
        /// symbols, e.g. "ab-cd" becomes "ABCD".
        /// </summary>
        public static string DecodeText(string input)
        {
            byte[] buf = EncodeText(input + "\0");
            int len = DecodeBase32InPlace(buf, 0);

            return DecodeBytes(buf, 0, len);
        }
        /// <summary>
        /// Casting the byte to char keeps its ASCII value, so a lowercase key character is not
        /// recognized unless it was normalized first.
        /// </summary>
        public static bool IsSupportedProductCode(byte mt)
        {
            switch ((char)mt)
            {
                case 'A':
                case 'B':
                case 'C':
                case 'X':
                case 'Y':
                case 'S':
                case 'T':
                case 'P':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// X and Y, together with Z, are the types that CheckTrialExpiry and GetDaysRemaining read
        /// trial dates from.
        /// </summary>
        public static bool IsExtendedCode(byte mt)
        {
            switch ((char)mt)
            {
                case 'X':
                case 'Y':
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsProfessionalCode(byte mt)
        {
            switch ((char)mt)
            {
                case 'P':
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsBasicCode(byte mt)
        {
            switch ((char)mt)
            {
                case 'A':
                case 'B':
                case 'C':
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsCOrTCode(byte mt)
        {
            switch ((char)mt)
            {
                case 'C':
                case 'T':
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsBCode(byte mt)
        {
            switch ((char)mt)
            {
                case 'B':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Encrypts one 64-bit block held as two 32-bit halves with the key words k[0..3], over 32
        /// rounds; uint arithmetic wraps modulo 2^32 in the default unchecked context.
        /// </summary>
        internal static void EncryptBlock(uint[] v, uint[] k)
        {
            uint y = v[0];
            uint z = v[1];

            uint sum = 0;
            uint delta = (uint)0x9e3779b9;
            uint n = 32;

            while (n-- > 0)
            {
                sum += delta;
                y += ((z << 4) + k[0]) ^ (z + sum) ^ ((z >> 5) + k[1]);
                z += ((y << 4) + k[2]) ^ (y + sum) ^ ((y >> 5) + k[3]);
            }

            v[0] = y;
            v[1] = z;
        }

        internal static void DecryptBlock(uint[] v, uint[] k)
        {
            uint y = v[0];
            uint z = v[1];

            uint sum = 0;
            uint delta = (uint)0x9e3779b9;
            uint n = 32;

            // delta << 5 is 32 * delta modulo 2^32, the value sum reaches after EncryptBlock's 32
            // rounds. The rounds then undo z before y and step sum back down, exactly reversing
            // the encryption.
            sum = delta << 5;
            while (n-- > 0)
            {
                z -= ((y << 4) + k[2]) ^ (y + sum) ^ ((y >> 5) + k[3]);
                y -= ((z << 4) + k[0]) ^ (z + sum) ^ ((z >> 5) + k[1]);
                sum -= delta;
            }

            v[0] = y;
            v[1] = z;
        }

        /// <summary>
        /// Little-endian: bytes 01 02 03 04 at start give 0x04030201, and start + 3 must lie inside
        /// the array.
        /// </summary>
        internal static uint ReadUInt32LE(byte[] inbytes, int start)
        {
            uint outValue;

            outValue = inbytes[start + 3] & 0xffu;
            outValue = outValue * 256 + (inbytes[start + 2] & 0xffu);
            outValue = outValue * 256 + (inbytes[start + 1] & 0xffu);
            outValue = outValue * 256 + (inbytes[start] & 0xffu);

            return outValue;
        }

        /// <summary>
        /// Inverse of ReadUInt32LE; writes four bytes at position, lowest byte first.
        /// </summary>
        internal static void WriteUInt32LE(uint inValue, byte[] outbytes, int position)
        {
            outbytes[position++] = (byte)(inValue);
            outbytes[position++] = (byte)((inValue >> 8) & 0xff);
            outbytes[position++] = (byte)((inValue >> 16) & 0xff);
            outbytes[position++] = (byte)((inValue >> 24) & 0xff);
        }

        /// <summary>
        /// Decrypts the 8 bytes at index in place, using the first 16 bytes of key as the four key
        /// words.
        /// </summary>
        internal static void DecryptBlockFromBytes(byte[] plain, int index, byte[] key)
        {
            uint[] v = new uint[2];
            uint[] k = new uint[4];
            int i;

            for (i = 0; i < 2; ++i)
            {
                v[i] = ReadUInt32LE(plain, index + i * 4);
            }

            for (i = 0; i < 4; ++i)
            {
                k[i] = ReadUInt32LE(key, i * 4);
            }

            DecryptBlock(v, k);

            for (i = 0; i < 2; ++i)
            {
                WriteUInt32LE(v[i], plain, index + i * 4);
            }

        }

        /// <summary>
        /// Reads the block at index and the key words from index onward, and writes the result to
        /// bytes 0..7. ComputeChecksum calls it with index 0, which makes this an in-place
        /// encryption keyed by the first 16 bytes.
        /// </summary>
        internal static void EncryptBlockFromBytes(byte[] plain, int index, byte[] key)
        {
            uint[] v = new uint[2];
            uint[] k = new uint[4];
            int i;

            for (i = 0; i < 2; i++)
            {
                v[i] = ReadUInt32LE(plain, index + i * 4);
            }

            for (i = 0; i < 4; i++)
            {
                k[i] = ReadUInt32LE(key, index + i * 4);
            }

            EncryptBlock(v, k);

            for (i = 0; i < 2; ++i)
            {
                WriteUInt32LE(v[i], plain, i * 4);
            }
        }

        /// <summary>
        /// Regroups the first length bits from 8-bit bytes into 5-bit bytes in the same buffer: bit
        /// pos moves to bit pos % 5 of byte pos / 5. Walking from the top bit down never overwrites
        /// an unread bit, since the target byte index pos / 5 is never below the source index pos /
        /// 8. For example, 40 bits in 5 bytes become 8 bytes, each holding 0..31.
        /// </summary>
        internal static void PackBits5(byte[] str, int length)
        {
            int pos = length - 1;

            while (pos >= 0)
            {
                if ((str[pos / 8] & (1 << (pos % 8))) != 0)
                {
                    str[pos / 5] |= (byte)(1 << (pos % 5));
                }
                else
                {
                    str[pos / 5] &= (byte)~(1 << (pos % 5));
                }

                // At the lowest bit of each output byte, clear bits 5..7. They still hold
                // already-read 8-bit input, and clearing them leaves a value of 0..31.
                if ((pos % 5) == 0)
                    str[pos / 5] &= 0x1f;

                --pos;
            }
        }

        /// <summary>
        /// Inverse of PackBits5, spreading length bits back into 8-bit bytes. Going upward works in
        /// place because pos / 8 never exceeds pos / 5. Bytes past the last output byte keep their
        /// old content.
        /// </summary>
        internal static void UnpackBits5(byte[] str, int length)
        {
            int pos = 0;

            while (pos < length)
            {
                if ((str[pos / 5] & (1 << (pos % 5))) != 0)
                {
                    str[pos / 8] |= (byte)(1 << (pos % 8));
                }
                else
                {
                    str[pos / 8] &= (byte)~(1 << (pos % 8));
                }

                ++pos;
            }
        }

        static LicenseKeyValidator()
        {
            AlphabetBytes = new byte[32];
            AlphabetBytes[0] = (byte)'0';
            AlphabetBytes[1] = (byte)'1';
            AlphabetBytes[2] = (byte)'2';
            AlphabetBytes[3] = (byte)'3';
            AlphabetBytes[4] = (byte)'4';
            AlphabetBytes[5] = (byte)'5';
            AlphabetBytes[6] = (byte)'6';
            AlphabetBytes[7] = (byte)'7';
            AlphabetBytes[8] = (byte)'8';
            AlphabetBytes[9] = (byte)'9';
            AlphabetBytes[10] = (byte)'A';
            AlphabetBytes[11] = (byte)'B';
            AlphabetBytes[12] = (byte)'C';
            AlphabetBytes[13] = (byte)'D';
            AlphabetBytes[14] = (byte)'E';
            AlphabetBytes[15] = (byte)'F';
            AlphabetBytes[16] = (byte)'G';
            AlphabetBytes[17] = (byte)'H';
            AlphabetBytes[18] = (byte)'J';
            AlphabetBytes[19] = (byte)'K';
            AlphabetBytes[20] = (byte)'M';
            AlphabetBytes[21] = (byte)'N';
            AlphabetBytes[22] = (byte)'P';
            AlphabetBytes[23] = (byte)'R';
            AlphabetBytes[24] = (byte)'S';
            AlphabetBytes[25] = (byte)'T';
            AlphabetBytes[26] = (byte)'U';
            AlphabetBytes[27] = (byte)'V';
            AlphabetBytes[28] = (byte)'W';
            AlphabetBytes[29] = (byte)'X';
            AlphabetBytes[30] = (byte)'Y';
            AlphabetBytes[31] = (byte)'Z';
        }

        /// <summary>
        /// The index is taken modulo 32, so any byte maps to a symbol.
        /// </summary>
        internal static byte MapToAlphabet(byte index)
        {
            byte realindex = index;

            byte c = AlphabetBytes[realindex % 32];

            return (c);
        }

        internal static sbyte FindAlphabetIndex(byte c)
        {
            if (c >= 'a' && c <= 'z')
                c -= 32;

            if (c == 'I')
                c = (byte)'1';
            if (c == 'L')
                c = (byte)'1';
            if (c == 'O')
                c = (byte)'0';
            if (c == 'Q')
                c = (byte)'0';

            for (sbyte i = 0; i < 32; i++)
            {
                if (c == AlphabetBytes[i])
                {
                    return (i);
                }
            }

            return (-1);
        }

        /// <summary>
        /// Only a to z change; every other byte is returned unchanged.
        /// </summary>
        internal static byte ToUpperAscii(byte b)
        {
            byte newb = b;

            if (newb >= 'a' && newb <= 'z')
            {
                newb -= (byte)32;
            }

            return newb;
        }

        /// <summary>
        /// Normalizes, in place, the zero-terminated text that begins at start. Characters with an
        /// index are rewritten as their canonical symbol at the write position, others are dropped,
        /// and the freed tail is zeroed. Returns the kept count, e.g. "ab-c1" becomes "ABC1" and
        /// returns 4. A zero must exist at or after start.
        /// </summary>
        protected internal static int DecodeBase32InPlace(byte[] str, int start)
        {
            // This is the write position, which never passes the read position i and so makes the
            // in-place rewrite possible.
            int haskell = start;
            int i;

            for (i = start; str[i] != 0; i++)
            {
                sbyte index = FindAlphabetIndex(str[i]);

                if (index != -1)
                {
                    str[haskell++] = MapToAlphabet((byte)index);
                }
                else
                {
                    str[i] = 0;
                }
            }

            // Zero from the new end up to the old terminator, so no stale symbols remain after the
            // shortened text.
            for (int j = haskell; j < i; j++)
            {
                str[j] = 0;
            }

            return (haskell - start);
        }

        /// <summary>
        /// Turns length bytes into symbol text: pads with zero bytes to a multiple of 5, then packs
        /// each 40 bits into 8 symbols. For length 8, bytes 8 and 9 are zeroed and str[10] is set
        /// to 0. The 16 symbols come back in a new 17-byte array ending in a zero, so str needs
        /// room for the padding plus one.
        /// </summary>
        internal static byte[] ToBase32Chars(byte[] str, int length)
        {
            while (length % 5 != 0)
                str[length++] = 0;

            str[length] = 0;
            int numBits = length / 5 * 8;

            byte[] bits = new byte[numBits + 1];

            for (int i = 0; i < length; ++i)
            {
                bits[i] = str[i];
            }

            PackBits5(bits, length * 8);

            for (int i = 0; i < numBits; ++i)
            {
                bits[i] = MapToAlphabet(bits[i]);
            }

            bits[numBits] = (byte)'\0';

            return bits;
        }

        /// <summary>
        /// Normalizes str, pads it with '0' symbols to a multiple of 8, replaces each symbol by its
        /// 5-bit value and unpacks the bits to the front of str. Returns the byte count, e.g. 16
        /// symbols give 80 bits, which is 10 bytes; str needs room for the padding.
        /// </summary>
        internal static int EncodeBase32InPlace(byte[] str)
        {
            int length = DecodeBase32InPlace(str, 0);

            while (length % 8 != 0)
                str[length++] = (byte)'0';

            for (int i = 0; i < length; ++i)
            {
                str[i] = (byte)FindAlphabetIndex(str[i]);
            }

            int numBits = length / 8 * 5;

            UnpackBits5(str, length * 5);

            int numConverted = numBits;

            return numConverted;
        }

        /// <summary>
        /// Adds both digit values to each of the first 16 bytes, wrapping modulo 256; jj '3' with
        /// cc '4' adds 7 to every byte.
        /// </summary>
        protected internal static void AccumulateDigits(byte[] iv, byte jj, byte cc)
        {

            for (int i = 0; i < 16; ++i)
            {
                iv[i] += (byte)(jj - '0' + (byte)(cc - '0'));
            }
        }

        /// <summary>
        /// Chains the normalized licenseform, then '*' and the normalized userinfo when given,
        /// through the cipher 8 bytes at a time. Each block is XORed into the running state, which
        /// is then encrypted with the first 16 bytes of password. Only bytes 0..7 of the 14
        /// returned carry the result; the rest stay zero, giving ToBase32Chars room to pad and
        /// terminate.
        /// </summary>
        internal static byte[] ComputeChecksum(byte[] licenseform, byte[] userinfo, byte[] password)
        {
            // This work copy holds up to 300 symbols plus a terminator, so a licenseform longer
            // than 301 bytes makes the copy throw.
            byte[] lform = new byte[301];
            byte[] licenseinfo = new byte[14];

            CopyBytes(licenseform, 0, lform, 0, licenseform.Length);

            int len = DecodeBase32InPlace(lform, 0);

            if (len == 0)
            {
                // we can not create a valid license
                // we want to return an array of bytes that do not mean
                // anything and the ones which fail the hash check
                return licenseinfo;
            }

            if (userinfo != null && userinfo.Length > 0)
            {
                // The second normalization starts after the '*', so it stays in the text even
                // though it is no symbol; "ABC" with user "x1" becomes "ABC*X1".
                lform[len] = (byte)'*';
                len++;

                int i;
                // Copies userinfo until its first zero, its end, or the last buffer slot, which is
                // kept for the terminator.
                for (i = len; i < (lform.Length - 1) && (i - len) < userinfo.Length && userinfo[i - len] != 0; ++i)
                {
                    lform[i] = userinfo[i - len];
                }

                lform[i] = 0;

                len += DecodeBase32InPlace(lform, len);
            }

            // Zero-pads to whole 8-byte blocks, so "ABC*X1" (6 bytes) becomes one block of 8.
            while (len % 8 != 0)
            {
                lform[len++] = 0;
            }

            for (int s = 0; s < (len / 8); ++s)
            {
                for (byte k = 0; k < 8; ++k)
                {
                    licenseinfo[k] ^= lform[8 * s + k];
                }

                EncryptBlockFromBytes(licenseinfo, 0, password);
            }

            return licenseinfo;
        }

        /// <summary>
        /// Keeps the first 12 of the 16 symbols, covering 60 of the 64 checksum bits, as
        /// zero-terminated text in a 17-byte array.
        /// </summary>
        internal static byte[] ComputeFormattedChecksum(byte[] licenseform, byte[] userinfo, byte[] password)
        {
            byte[] blankspace = ComputeChecksum(licenseform, userinfo, password);

            blankspace = ToBase32Chars(blankspace, 8);

            blankspace[12] = (byte)'\0';

            return blankspace;
        }

        /// <summary>
        /// Inserts dashes after the 4th and 8th symbols, so ABCDEFGHJKMN becomes ABCD-EFGH-JKMN (14
        /// characters). The moves run from the top down so each symbol is copied before its slot is
        /// overwritten.
        /// </summary>
        internal static string FormatLicenseKey(byte[] licenseform, byte[] userinfo, byte[] password)
        {
            byte[] license14 = ComputeFormattedChecksum(licenseform, userinfo, password);

            license14[13] = license14[11];
            license14[12] = license14[10];
            license14[11] = license14[9];
            license14[10] = license14[8];
            license14[9] = 0x2D; // a '-'

            license14[8] = license14[7];
            license14[7] = license14[6];
            license14[6] = license14[5];
            license14[5] = license14[4];
            license14[4] = 0x2D;
            return (DecodeBytes(license14, 0, 14));
        }


        /// <summary>
        /// Recomputes the checksum of licensekey plus userinfo and compares it with a normalized
        /// copy of requestedtype, of which at most 30 non-zero bytes fit. It compares 6 symbols, or
        /// 12 when the expected text has a 7th. Returns 0 on a match, 1 when the expected text ends
        /// inside the compared range, 2 at the first differing symbol, and 3 when the expected text
        /// is longer than 12.
        /// </summary>
        public static int VerifyChecksum(byte[] licensekey, byte[] userinfo, byte[] requestedtype, byte[] password)
        {
            byte[] licenseform = new byte[31];

            int index2 = 0;

            while (index2 < requestedtype.Length && requestedtype[index2] != 0)
            {
                licenseform[index2] = requestedtype[index2];
                index2++;
            }
            licenseform[index2] = 0;

            DecodeBase32InPlace(licenseform, 0);

            byte[] license14 = ComputeFormattedChecksum(licensekey, userinfo, password);

            int yearcheck = 1;

            for (index2 = 0; index2 < ((licenseform[6] == '\0') ? 6 : 12); index2++)
            {
                if (licenseform[index2] != '\0')
                    yearcheck = 0;

                if (licenseform[index2] == '\0')
                {
                    return 1;
                }

                if (licenseform[index2] != license14[index2])
                {
                    return 2;
                }
            }

            if (licenseform[12] != 0)
            {
                return 3;
            }
            else if (yearcheck != 0)
            {
                return 4;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Takes the machine name or, when _CLUSTER_NETWORK_NAME_ is set, the NV Hostname value
        /// under the Tcpip parameters key. A failing registry read is swallowed and the machine
        /// name kept. If reading the machine name throws, eight '0' characters are returned instead
        /// of a computed id.
        /// </summary>
        public static string GetNodeId()
        {
            string name = "";

            try
            {
                name = Environment.MachineName;

                try
                {
                    string clusterName = Environment.GetEnvironmentVariable("_CLUSTER_NETWORK_NAME_");

                    if (clusterName != null && clusterName.Length > 0)
                    {
                        name = (string)Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters").GetValue("NV Hostname");
                    }
                }
                catch
                {
                }
            }
            catch (Exception)
            {
                return "00000000";
            }

            return ComputeNodeId(name);
        }

        /// <summary>
        /// Builds a checksum of 'A' followed by the name, with a fixed 16-byte key and no user
        /// text, and keeps its first 8 symbols. Because the text is normalized first, "my-pc" and
        /// "MYPC" give the same id. The name must leave room for the terminator in the 100-byte
        /// buffer.
        /// </summary>
        public static string ComputeNodeId(string name)
        {
            byte[] buf = new byte[100];
            byte[] nameBytes = EncodeText(name);

            CopyBytes(nameBytes, 0, buf, 1, nameBytes.Length);
            buf[0] = (byte)'A';

            byte[] key = EncodeText("NODE-ID-KEY-HERE");

            byte[] checksum = ComputeFormattedChecksum(buf, new byte[0], key);

            return DecodeBytes(checksum, 0, 8);
        }

        /// <summary>
        /// Expands length bytes into 2 * length uppercase hex characters in place, so data needs
        /// that capacity. Working from the last byte down keeps the writes at 2i and 2i + 1 off
        /// bytes not yet read; 0x3C becomes '3','C'.
        /// </summary>
        public static byte[] ToHexChars(byte[] data, int length)
        {
            byte[] hex = new byte[] {
                (byte)'0', (byte)'1', (byte)'2', (byte)'3',
                (byte)'4', (byte)'5', (byte)'6', (byte)'7',
                (byte)'8', (byte)'9', (byte)'A', (byte)'B',
                (byte)'C', (byte)'D', (byte)'E', (byte)'F'
            };

            for (int i = length - 1; i >= 0; i--)
            {
                byte b = data[i];

                data[2 * i + 1] = hex[b & 15];
                b >>= 4;
                data[2 * i] = hex[b];
            }

            return data;
        }

        /// <summary>
        /// Turns length hex characters back into length / 2 bytes at the front of data; a write at
        /// i never reaches 2i, which is still unread. Only 0 to 9 and uppercase A to F are
        /// accepted. Any other character zeros the first length bytes and returns, which
        /// ValidateLicense reports as 18.
        /// </summary>
        public static byte[] FromHexChars(byte[] data, int length)
        {
            for (int i = 0; i < length / 2; i++)
            {
                byte c = data[2 * i];

                if (c >= '0' && c <= '9')
                {
                    data[i] = (byte)((c - '0') << 4);
                }
                else if (c >= 'A' && c <= 'F')
                {
                    data[i] = (byte)((c - 'A' + 10) << 4);
                }
                else
                {
                    for (int j = 0; j < length; j++)
                    {
                        data[j] = 0;
                    }

                    return data;
                }

                c = data[2 * i + 1];

                if (c >= '0' && c <= '9')
                {
                    data[i] += (byte)(c - '0');
                }
                else if (c >= 'A' && c <= 'F')
                {
                    data[i] += (byte)(c - 'A' + 10);
                }
                else
                {
                    for (int j = 0; j < length; j++)
                    {
                        data[j] = 0;
                    }

                    return data;
                }
            }

            return data;
        }

        /// <summary>
        /// Fills a 64-byte record, then hex-encodes it to 128 characters plus a terminator, so
        /// block needs at least 129 bytes. Bytes 0..39 hold the normalized licensekey, 40..47 the
        /// node id, and 50..61 the checksum of key plus node id. Bytes 48, 49, 62 and 63 keep
        /// whatever block held; licensekey needs 40 bytes and nodeid 8.
        /// </summary>
        public static byte[] BuildLicenseBlock(byte[] block, byte[] licensekey, byte[] nodeid, byte[] password)
        {
            // Marking the block empty first means an empty key yields a block that ValidateLicense
            // reports as 18.
            if (block != null)
                block[0] = 0;

            DecodeBase32InPlace(licensekey, 0);

            if (licensekey[0] == 0)
                return block;

            byte[] checksum = ComputeFormattedChecksum(licensekey, nodeid, password);

            int i;
            for (i = 0; i < 40; i++)
            {
                block[i] = licensekey[i];
            }

            for (i = 40; i < 48; i++)
            {
                block[i] = nodeid[i - 40];
            }

            for (i = 50; i < 62; i++)
            {
                block[i] = checksum[i - 50];
            }

            block = ToHexChars(block, 64);
            block[128] = 0;

            return block;
        }

        /// <summary>
        /// Same as BuildLicenseBlock, using this machine's id from GetNodeId.
        /// </summary>
        public static byte[] BuildNodeLicenseBlock(byte[] block, byte[] licensekey, byte[] password)
        {
            byte[] nodeid = EncodeText(GetNodeId());

            return BuildLicenseBlock(block, licensekey, nodeid, password);
        }

        /// <summary>
        /// Decodes a block made by BuildLicenseBlock. Returns 17 when the block is null or under
        /// 129 bytes, and 18 when it is empty or not valid hex. A checksum mismatch returns
        /// VerifyChecksum's code; otherwise the type rules apply, and unknown types give 10.
        /// Decoding happens in place, so the caller's array is overwritten.
        /// </summary>
        public static int ValidateLicense(byte[] block, byte[] password, int version)
        {
            if (block == null)
                return 17;

            if (block.Length - 1 < 128)
                return 17;

            block = FromHexChars(block, 128);
            // Terminates after the 64 decoded bytes so later normalization stops there.
            block[64] = 0;

            if (block[0] == 0)
                return 18;

            byte[] licensekey = new byte[40];
            byte[] nodeid = new byte[9];
            byte[] checksum = new byte[16];

            int i;
            for (i = 0; i < 40; i++)
            {
                licensekey[i] = block[i];
            }

            for (i = 40; i < 49; i++)
            {
                nodeid[i - 40] = block[i];
            }

            for (i = 50; i < 62; i++)
            {
                checksum[i - 50] = block[i];
            }

            // The stored checksum is passed as the expected text, so this recomputes the checksum
            // over the key plus the stored node id and compares it with the stored value.
            int result = VerifyChecksum(licensekey, nodeid, checksum, password);

            if (result != 0)
                return result;

            // Key symbol 5 selects the license type.
            switch ((char)ToUpperAscii(block[5]))
            {
                case 'A':
                case 'B':
                    byte[] key = new byte[41];
                    CopyBytes(block, 0, key, 0, 40);
                    key[40] = 0;
                    DecodeBase32InPlace(key, 0);

                    // A normalized A or B key containing this fixed text is rejected with 24.
                    if (DecodeBytes(key, 0, key.Length - 1).Contains("N1RN1R"))
                        return 24;

                    return result;
                case 'X':
                case 'Y':
                    // X and Y are bound to one machine: the stored node id must equal this
                    // machine's, else 20, and then the trial dates decide.
                    byte[] nodeBytes = EncodeText(GetNodeId());

                    for (i = 0; i < 8; i++)
                    {
                        if (nodeBytes[i] != block[40 + i])
                            return 20;
                    }

                    return CheckTrialExpiry(block);
                case 'Z':
                    return 19;
                case 'C':
                    // Version 0 skips this check. Otherwise symbols 6 and 7 form a two-digit
                    // version, e.g. '0','5' means 5, and a mismatch returns IndexEleven (11).
                    if (version == 0)
                        return result;

                    if (version != 10 * (block[6] - '0') + block[7] - '0')
                        return IndexEleven;

                    return 0;
            }

            return 10;
        }

        /// <summary>
        /// Reads a trial window from symbols 6-7 (month), 8-9 (day), 10-11 (years after 2000) and
        /// 12-13 (allowance in days, times 10 for Y). Both sides count 365 days per year and 30 per
        /// month. Returns 9 when today is past start plus allowance and 12 when it is more than the
        /// allowance before the start; other types give 0.
        /// </summary>
        public static int CheckTrialExpiry(byte[] identinfo)
        {
            // Forces a terminator into the last slot so normalization stops inside the array;
            // identinfo is changed.
            identinfo[identinfo.Length - 1] = 0;

            DecodeBase32InPlace(identinfo, 0);

            if (IsExtendedCode(identinfo[5]) || identinfo[5] == 'Z' || identinfo[5] == 'Y')
            {
                int futuredays = 10 * (identinfo[12] - '0') + (identinfo[13] - '0');

                if (identinfo[5] == 'Y')
                    futuredays = 10 * futuredays;

                System.DateTime currdate = System.DateTime.Now;

                int currdays = 365 * (currdate.Year - 2000) + 30 * currdate.Month + currdate.Day;

                // Example: symbols 6..13 reading 03152530 give 365*25 + 30*3 + 15 = 9230 and an
                // allowance of 30, so 9 is returned once currdays exceeds 9260.
                int filedays = 365 * (10 * (identinfo[10] - '0') + (identinfo[11] - '0')) +
                                        30 * (10 * (identinfo[6] - '0') + (identinfo[7] - '0')) +
                                        (10 * (identinfo[8] - '0') + (identinfo[9] - '0'));

                if (currdays > (filedays + futuredays))
                    return 9;
                if (currdays < (filedays - futuredays))
                    return 12;
            }

            return 0;
        }

        /// <summary>
        /// Parses the key like CheckTrialExpiry and returns start + allowance − today only while
        /// today lies within the window, else 0. Expired, not-yet-started and undated keys
        /// therefore all give 0. With the example there, currdays 9250 gives 9230 + 30 − 9250 = 10.
        /// </summary>
        public static int GetDaysRemaining(byte[] identinfo)
        {
            identinfo[identinfo.Length - 1] = 0;

            DecodeBase32InPlace(identinfo, 0);

            if (IsExtendedCode(identinfo[5]) || identinfo[5] == 'Z' || identinfo[5] == 'Y')
            {

                int remaindays = 10 * (identinfo[12] - '0') + (identinfo[13] - '0');

                if (identinfo[5] == 'Y')
                    remaindays = 10 * remaindays;

                System.DateTime currdate = System.DateTime.Now;

                int currdays = 365 * (currdate.Year - 2000) + 30 * currdate.Month + currdate.Day;

                int filedays = 365 * (10 * (identinfo[10] - '0') + (identinfo[11] - '0')) +
                                        30 * (10 * (identinfo[6] - '0') + (identinfo[7] - '0')) +
                                        (10 * (identinfo[8] - '0') + (identinfo[9] - '0'));

                if (currdays <= (filedays + remaindays))
                {
                    if (currdays >= filedays)
                    {
                        int daystoexpire = (filedays + remaindays) - currdays;

                        return daystoexpire;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// True when the product-code slice contains either of two fixed texts.
        /// </summary>
        public static bool IsServerEdition(string Name)
        {
            string parsedKeyString = GetProductCode(Name);

            return parsedKeyString.Contains("SRRF") || parsedKeyString.Contains("1SRV");
        }

        public static string GetProductCode(string Name)
        {
            string parsedKeyString = "";
            int part = 6;

            int len = Name.Length;

            if (len > 6 && ((Name[6] == 'S' ||
                Name[6] == 'Z') &&
                Name[7] == 'U'))
            {
                part = 12;
            }

            if (!(len < part + 4))
            {
                parsedKeyString = EncodingHelper.Substring(Name, part, part + 4);
            }

            if (parsedKeyString.Equals("ENT"))
            {
                return "ENT";
            }
            else if (parsedKeyString.Equals("STD"))
            {
                return "STD";
            }
            else if (parsedKeyString.Equals("PRO") || parsedKeyString.Equals("PR0"))
            {
                return "PRO";
            }
            else if (parsedKeyString.Equals("S1TE"))
            {
                return "SITE";
            }

            return parsedKeyString;
        }
	}
}
