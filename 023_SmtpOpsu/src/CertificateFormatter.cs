using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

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
        internal static RegexPattern PemBlockPattern = new RegexPattern("((-{4,5})[ \\t]?BEGIN ((((.+) (PRIVATE|PUBLIC)) KEY)|CERTIFICATE)[ \\t]?\\2)(?:\\r\\n|\\r|\\n)*((?:.*:(?:[ \\t](?:[^\\\\\\r\\n]*(?:\\\\(?:\\r\\n|\\r|\\n)?)?)*)?(?:\\r\\n|\\r|\\n))*)(?:\\r\\n|\\r|\\n)*((?:[a-zA-Z0-9+/]+={0,2}(?:\\r\\n|\\r|\\n)+)+)(\\2[ \\t]?END \\3[ \\t]?\\2)(?:\\r\\n|\\r|\\n)*", 6);

        /// <summary>
        /// One PEM header line: group 1 the name, group 2 the value with its continuation lines.
        /// </summary>
        internal static RegexPattern PemHeaderPattern = new RegexPattern("([^: \\t\\r\\n]+)[ \\t]*:((?:[^\\\\\\r\\n]*(?:[ \\t]*\\\\(?:\\r\\n|\\r|\\n))*)+)(?:\\r\\n|\\r|\\n)", 6);

        /// <summary>
        /// The KeyFormat setting, shared by every store.
        /// </summary>
        internal static int KeyFormat;

        /// <summary>
        /// A PuTTY private key file: version, key type, encryption, comment, public line count,
        /// public blob, private line count, private blob and MAC, as groups 1 to 9.
        /// </summary>
        internal static RegexPattern PuttyKeyPattern = new RegexPattern("PuTTY-User-Key-File-(\\d+):[ \\t]*(\\S+)(?:\\r\\n|\\r|\\n)Encryption:[ \\t]*(\\S+)(?:\\r\\n|\\r|\\n)Comment:[ \\t]*([^\\r\\n]*)(?:\\r\\n|\\r|\\n)Public-Lines:[ \\t]*(\\d+)(?:\\r\\n|\\r|\\n)((?:[a-zA-Z0-9+/=]+(?:\\r\\n|\\r|\\n))+)Private-Lines:[ \\t]*(\\d+)(?:\\r\\n|\\r|\\n)((?:[a-zA-Z0-9+/=]+(?:\\r\\n|\\r|\\n))+)Private-MAC:[ \\t]*([0-9a-fA-F]+)", 0);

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
                hashValue = ArrayZeroer.CreateHashAlgorithm(hashName).ComputeHash(data);
            }
            catch (Exception)
            {
            }
            return CertificateCodec.DecodeDefault(CertificateCodec.TransformRange(8, hashValue, 0, hashValue.Length));
        }

        /// <summary>
        /// Decodes a base64 body; bytes that are not all ASCII are already binary and stay as they are.
        /// </summary>
        internal static byte[] DecodeBase64Body(byte[] data)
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
        internal static byte[] GetPemBody(byte[] data)
        {
            MatchEnumerator match = PemBlockPattern.Match(CertificateCodec.DecodeAsciiOrLatin(data));
            if (!match.HasMatch())
            {
                return data;
            }
            return DecodeBase64Body(CertificateCodec.EncodeAscii(match.GetGroupValue(9)));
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
        internal static string FormatAsn1Time(DateTime time)
        {
            string format = time.Year >= 2050 ? "yyyyMMddHHmmss" : "yyMMddHHmmss";
            return time.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + "Z";
        }

        /// <summary>
        /// True when text holds the comma-separated names as written or in reverse order (a
        /// subject selector against a certificate subject).
        /// </summary>
        internal static bool SubjectMatches(string names, string text)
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
        /// The time an ASN.1 time element holds: tag 23 is UTCTime (two-digit year, before 2050
        /// when under 50), any other tag GeneralizedTime; seconds may be left out.
        /// </summary>
        internal static DateTime ParseAsn1Time(int tag, string text)
        {
            string digits = text.TrimEnd('Z');
            string format = (tag == 23) ? "yyMMddHHmm" : "yyyyMMddHHmm";
            if (digits.Length > format.Length)
            {
                format += "ss";
            }
            return DateTime.ParseExact(digits, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// True when the certificate's signature (DER or PEM) verifies under the public key of
        /// the issuer certificate; the certificate parsing and signature check are BouncyCastle's.
        /// </summary>
        internal static bool VerifySignature(byte[] certificate, byte[] issuer)
        {
            Org.BouncyCastle.X509.X509CertificateParser parser = new Org.BouncyCastle.X509.X509CertificateParser();
            try
            {
                parser.ReadCertificate(certificate).Verify(parser.ReadCertificate(issuer).GetPublicKey());
                return true;
            }
            catch (Org.BouncyCastle.Security.GeneralSecurityException)
            {
                return false;
            }
        }

        /// <summary>
        /// The private blob of a PuTTY key file under its encryption: "none" leaves it as it is,
        /// aes256-cbc decrypts it with a zero IV under the key SHA1(0, password) followed by
        /// SHA1(1, password), cut to 32 bytes.
        /// </summary>
        internal static byte[] DecryptPuttyPrivateBlob(byte[] data, string password, string encryption)
        {
            if (encryption == "none")
            {
                return data;
            }
            if (encryption != "aes256-cbc")
            {
                throw new SmtpException(271, "Unsupported PPK encryption: " + encryption + ".");
            }
            byte[] passwordBytes = CertificateCodec.EncodeDefault(password);
            byte[] key = new byte[40];
            for (int counter = 0; counter < 2; counter++)
            {
                byte[] input = new byte[4 + passwordBytes.Length];
                input[3] = (byte)counter;
                Array.Copy(passwordBytes, 0, input, 4, passwordBytes.Length);
                using (SHA1 hash = SHA1.Create())
                {
                    Array.Copy(hash.ComputeHash(input), 0, key, counter * 20, 20);
                }
            }
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                byte[] cipherKey = new byte[32];
                Array.Copy(key, cipherKey, 32);
                using (ICryptoTransform decryptor = aes.CreateDecryptor(cipherKey, new byte[16]))
                {
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// The friendly name of an algorithm OID (sha1RSA for 1.2.840.113549.1.1.5), or the OID
        /// itself when it has none.
        /// </summary>
        internal static string GetOidFriendlyName(string oid)
        {
            string name = new Oid(oid).FriendlyName;
            return string.IsNullOrEmpty(name) ? oid : name;
        }

        /// <summary>
        /// A distinguished name in the one form subjects are compared in: each comma-separated
        /// part trimmed, no spaces around its "=", parts joined by ", ".
        /// </summary>
        internal static string NormalizeName(string name)
        {
            string[] parts = name.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                int equals = part.IndexOf('=');
                parts[i] = (equals > 0) ? part.Substring(0, equals).Trim() + "=" + part.Substring(equals + 1).Trim() : part;
            }
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Decrypts a key body under its named cipher (DES-EDE3-CBC or 3des-cbc; "none" or no name
        /// leaves it as it is), the key derived from the password and salt. zeroIv uses a zero IV
        /// and hashes the digest after the password; otherwise the salt is the IV.
        /// </summary>
        internal static byte[] DecryptKeyBody(byte[] data, string password, string algorithm, byte[] salt, bool zeroIv)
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
                ArrayZeroer.SetPadding(cipher, PaddingMode.None);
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

        /// <summary>
        /// An SSH public key line: the key type (group 1), then the base64 key body (group 6) and
        /// an optional comment (group 7).
        /// </summary>
        internal static RegexPattern SshPublicKeyPattern = new RegexPattern("((ssh-(rsa|dss))|(ecdsa-sha2-nistp\\d+)|(ssh-ed25519)) ([a-zA-Z0-9+/]+={0,2})(?: (.*))?", 6);

        /// <summary>The extensions of a certificate as Attachment entries (OID, DER value, critical flag).</summary>
        internal static ExtendedArrayList GetExtensions(ExtensionListEncoder extensions)
        {
            ExtendedArrayList list = new ExtendedArrayList();
            X509Extensions all = X509Extensions.GetInstance(Asn1Object.FromByteArray(extensions.GetContentBytes()));
            foreach (DerObjectIdentifier oid in all.ExtensionOids)
            {
                X509Extension extension = all.GetExtension(oid);
                list.AddItem(new Attachment(oid.Id, extension.Value.GetOctets(), extension.IsCritical));
            }
            return list;
        }

        /// <summary>The extensions an extension request attribute (PKCS#9 extensionRequest) of a request asks for.</summary>
        internal static FrameStream GetRequestedExtensions(SetOfAttributeValues attributes)
        {
            ExtensionListEncoder extensions = new ExtensionListEncoder();
            Asn1Set set = Asn1Set.GetInstance(Asn1Object.FromByteArray(attributes.GetContentBytes()));
            foreach (Asn1Encodable item in set)
            {
                AttributePkcs attribute = AttributePkcs.GetInstance(item);
                if (attribute.AttrType.Id == "1.2.840.113549.1.9.14" && attribute.AttrValues.Count > 0)
                {
                    extensions.DecodeExact(attribute.AttrValues[0].GetDerEncoded());
                }
            }
            return extensions;
        }

        /// <summary>A distinguished name as text, most specific part first ("CN=..., O=...").</summary>
        internal static string FormatName(RdnSequence name)
        {
            return NormalizeName(X509Name.GetInstance(Asn1Object.FromByteArray(name.GetContentBytes())).ToString(true, X509Name.DefaultSymbols));
        }

        /// <summary>A distinguished name from its text, most specific part first.</summary>
        internal static RdnSequence ParseName(string name)
        {
            RdnSequence sequence = new RdnSequence();
            sequence.DecodeExact(new X509Name(true, name).GetDerEncoded());
            return sequence;
        }

        /// <summary>The key algorithm of a public key as the stores name it (RSA_RSA, X957_DSA, IdEcPublicKey), else its OID's name.</summary>
        internal static string GetKeyAlgorithm(PublicKeyInfo key)
        {
            string oid = key.algorithmId.Identifier.Oid;
            return oid == "1.2.840.113549.1.1.1" ? "RSA_RSA" : oid == "1.2.840.10040.4.1" ? "X957_DSA" : oid == "1.2.840.10045.2.1" ? "IdEcPublicKey" : GetOidFriendlyName(oid);
        }

        /// <summary>The size of a public key in bits (RSA modulus, DSA prime, EC field).</summary>
        internal static int GetKeyBits(PublicKeyInfo key)
        {
            AsymmetricKeyParameter parameters = PublicKeyFactory.CreateKey(key.GetContentBytes());
            if (parameters is RsaKeyParameters)
            {
                return ((RsaKeyParameters)parameters).Modulus.BitLength;
            }
            if (parameters is DsaPublicKeyParameters)
            {
                return ((DsaPublicKeyParameters)parameters).Parameters.P.BitLength;
            }
            return parameters is ECPublicKeyParameters ? ((ECPublicKeyParameters)parameters).Parameters.Curve.FieldSize : 0;
        }

        /// <summary>A public key as the key factories make it (RSA, DSA or EC); null for another algorithm.</summary>
        internal static IEncodableKey CreatePublicKey(PublicKeyInfo key)
        {
            AsymmetricKeyParameter parameters = PublicKeyFactory.CreateKey(key.GetContentBytes());
            if (parameters is RsaKeyParameters)
            {
                RsaKeyParameters rsa = (RsaKeyParameters)parameters;
                return new RsaKeyFactory().CreatePublicKey(new RsaPublicKeySpec(ToBigNum(rsa.Modulus), ToBigNum(rsa.Exponent)));
            }
            if (parameters is DsaPublicKeyParameters)
            {
                DsaPublicKeyParameters dsa = (DsaPublicKeyParameters)parameters;
                return new DsaKeyFactory().CreatePublicKey(new DsaKeySpec(ToBigNum(dsa.Y), ToBigNum(dsa.Parameters.P), ToBigNum(dsa.Parameters.Q), ToBigNum(dsa.Parameters.G)));
            }
            if (parameters is ECPublicKeyParameters)
            {
                string curve = DerObjectIdentifier.GetInstance(Asn1Object.FromByteArray(key.algorithmId.Parameters.GetContentBytes())).Id;
                byte[] point = ((ECPublicKeyParameters)parameters).Q.GetEncoded(false);
                return new EcKeyFactory().CreatePublicKey(new EcPublicKeySpec(EcKeyBase.DecodePublicPoint(point, curve), EcKeyBase.LookupCurve(curve)));
            }
            return null;
        }

        /// <summary>A public key as PEM text, labelled by its algorithm (RSA, DSA or EC PUBLIC KEY).</summary>
        internal static string ToPemPublicKey(PublicKeyInfo key)
        {
            IEncodableKey publicKey = CreatePublicKey(key);
            string algorithm = GetKeyAlgorithm(key);
            string label = algorithm == "RSA_RSA" ? "RSA" : algorithm == "X957_DSA" ? "DSA" : "EC";
            return publicKey == null ? "" : CertificateCodec.DecodeDefault(CertificateCodec.ExtractPemBlock(publicKey.Encode(), label + " PUBLIC KEY"));
        }

        /// <summary>True when the certificate is signed by the key of the candidate issuer.</summary>
        internal static bool IsSignedBy(CertificateSet certificate, Certificate issuer)
        {
            return VerifySignature(certificate.GetContentBytes(), issuer.GetData());
        }

        /// <summary>
        /// Decrypts a PKCS#8 body under PBES2: the key from PBKDF2 (HMAC-SHA1) over the password,
        /// salt and iteration count, the cipher DES-EDE3-CBC with the IV given.
        /// </summary>
        internal static byte[] DecryptPbes2(byte[] data, string password, string algorithm, byte[] salt, bool zeroIv, string prf, int iterations, byte[] iv)
        {
            if (!CertificateCodec.EqualsIgnoreCase(algorithm, "DES-EDE3-CBC") || !CertificateCodec.EqualsIgnoreCase(prf, "hmacsha1"))
            {
                throw new SmtpException(271, "Cannot open certificate store: unknown algorithm identifer \"" + algorithm + "\".");
            }
            try
            {
                byte[] key = new Rfc2898DeriveBytes(CertificateCodec.EncodeDefault(password), salt, iterations).GetBytes(24);
                using (TripleDES cipher = TripleDES.Create())
                {
                    cipher.Mode = CipherMode.CBC;
                    cipher.Padding = PaddingMode.PKCS7;
                    return cipher.CreateDecryptor(key, zeroIv ? new byte[8] : iv).TransformFinalBlock(data, 0, data.Length);
                }
            }
            catch (CryptographicException ex)
            {
                throw new SmtpException(ex, 271, "Cannot open certificate store: could not decrypt data (" + ex.Message + ").");
            }
        }

        /// <summary>The key pair of an RSA private key and its public key.</summary>
        internal static AsymmetricCipherKeyPair CreateRsaKeyPair(EcPublicParams privateKey, EcParamsSet publicKey)
        {
            return new AsymmetricCipherKeyPair(new RsaKeyParameters(false, ToBig(publicKey.FirstPart()), ToBig(publicKey.PublicExponent())),
                new RsaKeyParameters(true, ToBig(privateKey.FirstPart()), ToBig(privateKey.SecondPart())));
        }

        /// <summary>The key pair of a DSA private key and its public key.</summary>
        internal static AsymmetricCipherKeyPair CreateDsaKeyPair(DsaKeyContainer privateKey, DsaPublicKeyInfo publicKey)
        {
            CertificateInfo domain = publicKey.DomainParameters();
            DsaParameters parameters = new DsaParameters(ToBig(domain.P()), ToBig(domain.Q()), ToBig(domain.G()));
            return new AsymmetricCipherKeyPair(new DsaPublicKeyParameters(ToBig(publicKey.PublicValue()), parameters), new DsaPrivateKeyParameters(ToBig(privateKey.PrivateValue()), parameters));
        }

        /// <summary>The key pair of an EC private key and its public key, on the named curve of the key's parameters.</summary>
        internal static AsymmetricCipherKeyPair CreateEcKeyPair(DsaPublicParams privateKey, DsaParamsSet publicKey)
        {
            DerObjectIdentifier curve = new DerObjectIdentifier(EcCurveTable.GetOid(EcKeyBase.GetCurveId(publicKey.Params())));
            ECNamedDomainParameters parameters = new ECNamedDomainParameters(curve, ECNamedCurveTable.GetByOid(curve));
            Org.BouncyCastle.Math.EC.ECPoint point = parameters.Curve.CreatePoint(ToBig(publicKey.Point().AffineX()), ToBig(publicKey.Point().AffineY()));
            return new AsymmetricCipherKeyPair(new ECPublicKeyParameters(point, parameters), new ECPrivateKeyParameters(ToBig(privateKey.PrivateValue()), parameters));
        }

        /// <summary>
        /// A certificate for a key pair: the subject given, valid from offsetDays (from now) for
        /// validDays, signed with the pair's private key under the hash named (self-signed; the
        /// issuer is not used to sign), with the extensions given (Attachment entries).
        /// </summary>
        internal static CertificateSet CreateCertificate(object keyPair, string subject, int serial, int offsetDays, int validDays, Certificate issuer, ExtendedArrayList extensions, string hashName)
        {
            AsymmetricCipherKeyPair pair = (AsymmetricCipherKeyPair)keyPair;
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            X509Name name = new X509Name(true, subject);
            generator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ValueOf(serial));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(offsetDays));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(offsetDays + validDays));
            generator.SetPublicKey(pair.Public);
            for (int i = 0; extensions != null && i < extensions.GetSize(); i++)
            {
                Attachment extension = (Attachment)extensions.ItemAt(i);
                generator.AddExtension(extension.GetName2(), extension.IsEmbedded(), Asn1Object.FromByteArray(extension.GetData()));
            }
            string hash = (hashName ?? "SHA1").Replace("-", "").ToUpper();
            string algorithm = pair.Private is RsaKeyParameters ? "RSA" : pair.Private is DsaKeyParameters ? "DSA" : "ECDSA";
            CertificateSet certificate = new CertificateSet();
            certificate.DecodeExact(generator.Generate(new Asn1SignatureFactory(hash + "WITH" + algorithm, pair.Private)).GetEncoded());
            return certificate;
        }

        /// <summary>
        /// A PKCS#12 store under the password given, holding a new RSA key of keyBits bits and a
        /// certificate for it (CreateCertificate) with the subject, serial, validity and extensions given.
        /// </summary>
        internal static byte[] CreatePkcs12(string subject, int serial, string password, int offsetDays, int validDays, Certificate issuer, MessageData info, ExtendedArrayList extensions, int keyBits, string hashName)
        {
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), keyBits > 0 ? keyBits : 1024));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            CertificateSet certificate = CreateCertificate(pair, subject, serial, offsetDays, validDays, issuer, extensions, hashName);
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            X509CertificateEntry entry = new X509CertificateEntry(new X509CertificateParser().ReadCertificate(certificate.GetContentBytes()));
            store.SetKeyEntry(subject, new AsymmetricKeyEntry(pair.Private), new X509CertificateEntry[] { entry });
            using (MemoryStream output = new MemoryStream())
            {
                store.Save(output, (password ?? "").ToCharArray(), new SecureRandom());
                return output.ToArray();
            }
        }

        internal static byte[] BuildPkcs12(string subject, int serial, string password, int keyBits, int validDays, Certificate issuer, MessageData info, ExtendedArrayList extensions, int offsetDays, string hashName)
        {
            return CreatePkcs12(subject, serial, password, offsetDays, validDays, issuer, info, extensions, keyBits, hashName);
        }

        private static Org.BouncyCastle.Math.BigInteger ToBig(BigNum value)
        {
            return new Org.BouncyCastle.Math.BigInteger(value.ToByteArray());
        }

        private static BigNum ToBigNum(Org.BouncyCastle.Math.BigInteger value)
        {
            return new BigNum(value.SignValue, value.Abs().ToByteArrayUnsigned());
        }
    }
}
