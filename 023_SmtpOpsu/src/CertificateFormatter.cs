using System;
using System.IO;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    /// <summary>
    /// Certificate and key text helpers of the SmtpOpsu engine: the PEM block and header patterns,
    /// the key format setting, fingerprints, base64 bodies and ASN.1 times.
    /// </summary>
    internal static class CertificateFormatter
    {
        /// <summary>
        /// A PEM block: group 3 is the block type (a key or CERTIFICATE), group 8 the headers,
        /// group 9 the base64 body.
        /// </summary>
        internal static RegexPattern xw = new RegexPattern("((-{4,5})[ \\t]?BEGIN ((((.+) (PRIVATE|PUBLIC)) KEY)|CERTIFICATE)[ \\t]?\\2)(?:\\r\\n|\\r|\\n)*((?:.*:(?:[ \\t](?:[^\\\\\\r\\n]*(?:\\\\(?:\\r\\n|\\r|\\n)?)?)*)?(?:\\r\\n|\\r|\\n))*)(?:\\r\\n|\\r|\\n)*((?:[a-zA-Z0-9+/]+={0,2}(?:\\r\\n|\\r|\\n)+)+)(\\2[ \\t]?END \\3[ \\t]?\\2)(?:\\r\\n|\\r|\\n)*", 6);

        /// <summary>
        /// One PEM header line: group 1 the name, group 2 the value with its continuation lines.
        /// </summary>
        internal static RegexPattern R = new RegexPattern("([^: \\t\\r\\n]+)[ \\t]*:((?:[^\\\\\\r\\n]*(?:[ \\t]*\\\\(?:\\r\\n|\\r|\\n))*)+)(?:\\r\\n|\\r|\\n)", 6);

        /// <summary>
        /// The KeyFormat setting, shared by every store.
        /// </summary>
        internal static int xz;

        /// <summary>
        /// Hex fingerprint of data under the named hash, or "" for no data.
        /// </summary>
        internal static string ComputeDigest(string hashName, byte[] data)
        {
            byte[] hashValue = CodecBase.EmptyBytes;
            if (data == null || data.Length == 0)
            {
                return "";
            }
            try
            {
                hashValue = ArrayZeroer.i(hashName).ComputeHash(data);
            }
            catch (Exception)
            {
            }
            return CertificateCodec.DecodeDefault(CertificateCodec.TransformRange(8, hashValue, 0, hashValue.Length));
        }

        /// <summary>
        /// Decodes a base64 body; bytes that are not all ASCII are already binary and stay as they are.
        /// </summary>
        internal static byte[] mV(byte[] data)
        {
            if (!CertificateCodec.IsAsciiOnly(data))
            {
                data = CertificateCodec.TransformBytesWithKey(1, data);
            }
            return data;
        }

        /// <summary>
        /// The binary body of the first PEM block in data, or data itself when it holds none.
        /// </summary>
        internal static byte[] Z(byte[] data)
        {
            MatchEnumerator match = xw.Match(CertificateCodec.DecodeAsciiOrLatin(data));
            if (!match.HasMatch())
            {
                return data;
            }
            return mV(CertificateCodec.EncodeAscii(match.GetGroupValue(9)));
        }

        internal static byte[] ReadFileData(string path)
        {
            FileStream reader;
            try
            {
                reader = new FileStream(path, FileMode.Open, FileAccess.Read);
            }
            catch (IOException)
            {
                throw new SmtpException(303, "Could not open file (" + path + ").");
            }
            byte[] contents = new byte[(int)reader.Length];
            int read;
            int total = 0;
            try
            {
                while (total < contents.Length && (read = reader.Read(contents, total, contents.Length - total)) > 0)
                {
                    total += read;
                }
            }
            catch (IOException)
            {
                throw new SmtpException(305, "Could not read file contents (" + path + ").");
            }
            finally
            {
                reader.Close();
            }
            if (total < contents.Length)
            {
                throw new SmtpException(305, "Could not read file contents: reached unexpected EOF (" + path + ").");
            }
            return contents;
        }

        /// <summary>
        /// ASN.1 time text: UTCTime (two-digit year) before 2050, GeneralizedTime from 2050 on.
        /// </summary>
        internal static string s(DateTime time)
        {
            string format = time.Year >= 2050 ? "yyyyMMddHHmmss" : "yyMMddHHmmss";
            return time.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + "Z";
        }

        /// <summary>
        /// True when text holds the comma-separated names as written or in reverse order (a
        /// subject selector against a certificate subject).
        /// </summary>
        internal static bool w(string names, string text)
        {
            if (text.IndexOf(names) >= 0)
            {
                return true;
            }
            string[] parts = CertificateCodec.SplitTextIgnoreEmpty(names, ", ", true);
            names = "";
            for (int i = 0; i < parts.Length; i++)
            {
                names = parts[i] + ((names.Length > 0) ? ", " : "") + names;
            }
            return text.IndexOf(names) >= 0;
        }

        /// <summary>
        /// The RSA signature OID of a hash name (SHA1 when none is given); other text is returned as it is.
        /// </summary>
        internal static string mj(string algorithm)
        {
            if (algorithm == null || algorithm.Length == 0)
            {
                return "1.2.840.113549.1.1.5";
            }
            string text = algorithm.ToUpper();
            if (text.IndexOf("MD2") >= 0)
            {
                return "1.2.840.113549.1.1.2";
            }
            if (text.IndexOf("MD5") >= 0)
            {
                return "1.2.840.113549.1.1.4";
            }
            if (text.IndexOf("SHA1") >= 0 || text.IndexOf("SHA-1") >= 0)
            {
                return "1.2.840.113549.1.1.5";
            }
            if (text.IndexOf("SHA256") >= 0 || text.IndexOf("SHA-256") >= 0)
            {
                return "1.2.840.113549.1.1.11";
            }
            if (text.IndexOf("SHA384") >= 0 || text.IndexOf("SHA-384") >= 0)
            {
                return "1.2.840.113549.1.1.12";
            }
            if (text.IndexOf("SHA512") >= 0 || text.IndexOf("SHA-512") >= 0)
            {
                return "1.2.840.113549.1.1.13";
            }
            if (text.IndexOf("SHA224") >= 0 || text.IndexOf("SHA-224") >= 0)
            {
                return "1.2.840.113549.1.1.14";
            }
            return algorithm;
        }

        /// <summary>
        /// Decrypts a key body under its named cipher (DES-EDE3-CBC or 3des-cbc; "none" or no name
        /// leaves it as it is), the key derived from the password and salt. zeroIv uses a zero IV
        /// and hashes the digest after the password; otherwise the salt is the IV.
        /// </summary>
        internal static byte[] F(byte[] data, string password, string algorithm, byte[] salt, bool zeroIv)
        {
            SymmetricAlgorithm cipher = null;
            byte[] key = null;
            byte[] iv = null;
            if (algorithm != null && !CertificateCodec.EqualsIgnoreCase(algorithm, "none"))
            {
                if (CertificateCodec.EqualsIgnoreCase(algorithm, "DES-EDE3-CBC") || CertificateCodec.EqualsIgnoreCase(algorithm, "3des-cbc"))
                {
                    key = new byte[24];
                    if (zeroIv)
                    {
                        iv = new byte[8];
                    }
                    try
                    {
                        cipher = ArrayZeroer.CreateAlgorithm("3des");
                    }
                    catch (Exception ex)
                    {
                        throw new SmtpException(ex, 271, ex.Message);
                    }
                    ArrayZeroer.SetMode(cipher, CipherMode.CBC);
                }
                else
                {
                    throw new SmtpException(271, "Cannot open certificate store: unknown algorithm identifer \"" + algorithm + "\".");
                }
                ArrayZeroer.S(cipher, PaddingMode.None);
                try
                {
                    HmacDeriver deriver = new HmacDeriver();
                    deriver.SetPassword(password);
                    deriver.SetKeyBytes(salt);
                    deriver.ComputeHmacParts(0, key, null, zeroIv);
                    ICryptoTransform transform = cipher.CreateDecryptor(key, zeroIv ? iv : salt);
                    data = transform.TransformFinalBlock(data, 0, data.Length);
                }
                catch (Exception ex)
                {
                    throw new SmtpException(ex, 271, "Cannot open certificate store: could not decrypt data (" + ex.Message + ").");
                }
            }
            return data;
        }
    }
}
