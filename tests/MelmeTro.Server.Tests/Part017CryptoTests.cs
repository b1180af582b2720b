using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using QuadeRix;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part017CryptoTests
    {
        // Textbook RSA: p = 61, q = 53, n = 3233, e = 17, d = 2753; 65 encrypts to 2790.
        [Fact]
        public void BigNumberRsaKnownAnswerAsRsaOaepProviderComputesIt()
        {
            BigNumber p = BigNumber.ValueOf(61), q = BigNumber.ValueOf(53), e = BigNumber.ValueOf(17);
            BigNumber n = p.Multiply(q);
            BigNumber pMinusOne = p.Subtract(BigNumber.One), qMinusOne = q.Subtract(BigNumber.One);
            BigNumber d = e.ModInverse(pMinusOne.Multiply(qMinusOne));
            Assert.Equal("2753", d.ToString());

            BigNumber cipher = BigNumber.ValueOf(65).ModPow(e, n);
            Assert.Equal("2790", cipher.ToString());

            // The CRT private operation of RsaOaepProvider.PrivateKeyOperation.
            BigNumber resultP = cipher.ModPow(e.ModInverse(pMinusOne), p);
            BigNumber resultQ = cipher.ModPow(e.ModInverse(qMinusOne), q);
            BigNumber factor = resultP.Subtract(resultQ).Multiply(q.ModInverse(p)).Mod(p);
            Assert.Equal("65", resultQ.Add(q.Multiply(factor)).ToString());
            Assert.Equal(12, n.BitLength());
        }

        // A subject alternative name list of a directoryName (form 4) and a dNSName "a.b".
        [Fact]
        public void SubjectAltNamesSkipADirectoryName()
        {
            SecretList list = new SecretList();
            System.Threading.Tasks.Task read = System.Threading.Tasks.Task.Run(() => list.ReadFrom(new byte[] { 0x30, 0x09, 0xA4, 0x02, 0x30, 0x00, 0x82, 0x03, 0x61, 0x2E, 0x62 }));
            Assert.True(read.Wait(10000));
            Assert.Equal("a.b", ((TextValue4)list.Entries.PeekAt(1)).Value);
        }

        [Fact]
        public void BigIntegerValueRsaKnownAnswerAsCustomRsaProviderComputesIt()
        {
            BigIntegerValue n = new BigIntegerValue("3233"), e = new BigIntegerValue("17");
            BigIntegerValue phi = new BigIntegerValue("60").Multiply(new BigIntegerValue("52"));
            Assert.Equal("2753", e.ModInverse(phi).ToString());
            // 2790 = 0x0AE6: big-endian bytes, no sign byte needed.
            Assert.Equal(new byte[] { 0x0A, 0xE6 }, new BigIntegerValue(1, new byte[] { 65 }).ModPow(e, n).ToByteArray());
            Assert.Equal(-1, e.CompareTo(n));
            BigNumber asBigNumber = e;
            Assert.Equal(BigNumber.ValueOf(17), asBigNumber);
        }

        // A key imported without DP and DQ, then signing a SHA-512 hash: the exported CRT
        // exponents are d mod (p-1) and d mod (q-1), and the signature verifies elsewhere.
        [Fact]
        public void CustomRsaProviderDerivesCrtExponentsAndSignsSha512()
        {
            RSAParameters full;
            using (RSACryptoServiceProvider reference = new RSACryptoServiceProvider(1024))
            {
                full = reference.ExportParameters(true);
            }
            RSAParameters partial = full;
            partial.DP = null;
            partial.DQ = null;
            CustomRsaProvider rsa = new CustomRsaProvider();
            rsa.ImportParameters(partial);
            RSAParameters exported = rsa.ExportParameters(true);
            Assert.Equal(full.DP.SkipWhile(b => b == 0), exported.DP.SkipWhile(b => b == 0));
            Assert.Equal(full.DQ.SkipWhile(b => b == 0), exported.DQ.SkipWhile(b => b == 0));

            byte[] hash;
            using (SHA512 sha = SHA512.Create())
            {
                hash = sha.ComputeHash(Encoding.ASCII.GetBytes("abc"));
            }
            byte[] signature = rsa.ComputeSignatureNamed(hash, "SHA512");
            using (RSACryptoServiceProvider verifier = new RSACryptoServiceProvider())
            {
                verifier.ImportParameters(new RSAParameters { Modulus = full.Modulus, Exponent = full.Exponent });
                RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(verifier);
                deformatter.SetHashAlgorithm("SHA512");
                Assert.True(deformatter.VerifySignature(hash, signature));
            }
        }

        // A public key exported from RsaOaepProvider carries the modulus it was given.
        [Fact]
        public void RsaOaepProviderExportsTheModulusItWasGiven()
        {
            RSAParameters full;
            using (RSACryptoServiceProvider reference = new RSACryptoServiceProvider(1024))
            {
                full = reference.ExportParameters(true);
            }
            RsaOaepProvider rsa = new RsaOaepProvider();
            rsa.ImportParameters(full);
            Assert.Equal(full.Modulus, rsa.ExportParameters(false).Modulus);
        }

        // M127 = 2^127 - 1 is prime (Fermat: a^(p-1) = 1 mod p); 2^127 + 1 is divisible by 3.
        [Fact]
        public void MultiWordModPowAndPrimalityOfMersenne127()
        {
            BigNumber m127 = BigNumber.ValueOf(2).Pow(127).Subtract(BigNumber.One);
            Assert.Equal("170141183460469231731687303715884105727", m127.ToString());
            Assert.Equal("7fffffffffffffffffffffffffffffff", m127.ToString(16));
            Assert.Equal(BigNumber.One, new BigNumber("123456789123456789", 10).ModPow(m127.Subtract(BigNumber.One), m127));
            Assert.True(m127.IsProbablePrime(20));
            Assert.False(m127.Add(BigNumber.ValueOf(2)).IsProbablePrime(20));
            Assert.Equal(BigNumber.ValueOf(3), m127.Add(BigNumber.ValueOf(2)).Gcd(BigNumber.ValueOf(3)));
        }

        [Fact]
        public void ByteFormsFollowAsn1IntegerRules()
        {
            // Sign and magnitude: 0x80 needs a leading zero byte to stay positive.
            Assert.Equal(new byte[] { 0x00, 0x80 }, new BigNumber(1, new byte[] { 0x80 }).ToByteArray());
            // Two's complement: 0xFF is -1, and a negative exponent raises the inverse.
            Assert.Equal("-1", new BigNumber(new byte[] { 0xFF }).ToString());
            Assert.Equal("3", BigNumber.ValueOf(5).ModPow(new BigNumber(new byte[] { 0xFF }), BigNumber.ValueOf(7)).ToString());
            Assert.Equal("255", new BigNumber("ff", 16).ToString());
            Assert.Throws<ArithmeticException>(() => BigNumber.ValueOf(6).ModInverse(BigNumber.ValueOf(9)));
            Assert.Throws<FormatException>(() => new BigNumber("12x4"));
        }

        // An INTEGER of five content bytes with a leading zero is read from its last four, and
        // the next element follows it.
        [Fact]
        public void BerIntegerWithALeadingZeroByteIsReadFromItsLastFour()
        {
            BerCodec reader = new BerCodec(new byte[] { 0x02, 0x05, 0x00, 0x80, 0x00, 0x00, 0x01, 0x02, 0x01, 0x07 });
            Assert.Equal(unchecked((int)0x80000001), reader.ReadInteger());
            Assert.Equal(7, reader.ReadInteger());
        }

        [Fact]
        public void ProbablePrimeHasTheRequestedBitLength()
        {
            Random random = new Random(17);
            BigIntegerValue prime = new BigIntegerValue(128, 100, random);
            Assert.Equal(128, prime.BitLength());
            Assert.True(prime.IsProbablePrime(100, random));
            Assert.False(prime.Multiply(new BigIntegerValue("3")).IsProbablePrime(100, random));
        }
            private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        // RFC 4231 case 2 and RFC 2202 case 6 (a key longer than the block is hashed first), as
        // S3Connection and RequestSigner sign requests.
        [Fact]
        public void HmacBase2GivesTheRfcKnownAnswers()
        {
            HashAlgorithm sha256 = SHA256.Create();
            byte[] key = HmacBase2.NormalizeHmacKey(sha256, Encoding.ASCII.GetBytes("Jefe"));
            Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843",
                Hex(HmacBase2.ComputeHmac(sha256, key, Encoding.ASCII.GetBytes("what do ya want for nothing?"))));

            HashAlgorithm sha1 = SHA1.Create();
            byte[] longKey = HmacBase2.NormalizeHmacKey(sha1, Enumerable.Repeat((byte)0xaa, 80).ToArray());
            Assert.Equal("aa4ae5e15272d00e95705637ce8a3b55ed402112",
                Hex(HmacBase2.ComputeHmac(sha1, longKey, Encoding.ASCII.GetBytes("Test Using Larger Than Block-Size Key - Hash Key First"))));
        }

        // RFC 2202 HMAC-MD5 cases 2 and 6, through the HMAC that HmacMd52 uses.
        [Fact]
        public void HmacBase3GivesTheRfcKnownAnswers()
        {
            HashAlgorithm md5 = MD5.Create();
            Assert.Equal("750c783e6ab0b503eaa86e310a5db738",
                Hex(HmacBase3.ComputeHmac(md5, HmacBase3.NormalizeKey(md5, Encoding.ASCII.GetBytes("Jefe")), Encoding.ASCII.GetBytes("what do ya want for nothing?"))));
            Assert.Equal("6b1ab7fe4bd7bf8f0b62e6ce61b9d0cd",
                Hex(HmacBase3.ComputeHmac(md5, HmacBase3.NormalizeKey(md5, Enumerable.Repeat((byte)0xaa, 80).ToArray()), Encoding.ASCII.GetBytes("Test Using Larger Than Block-Size Key - Hash Key First"))));
        }
    
        // FIPS 180 SHA-1 (a fresh instance, and a message whose padding takes a second block) and
        // RFC 2202 HMAC-SHA1 case 1: the SHA-1 that DefaultCryptoProvider creates by name and the
        // PKCS #12 MACs use.
        [Fact]
        public void Sha1AndHmacSha1GiveTheirKnownAnswers()
        {
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Hex(new Hash160Algorithm().ComputeHash(Encoding.ASCII.GetBytes("abc"))));
            Assert.Equal("84983e441c3bd26ebaae4aa1f95129e5e54670f1",
                Hex(CryptoHelper.CreateHashTransform("SHA1").ComputeHash(Encoding.ASCII.GetBytes("abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq"))));
            Assert.Equal("b617318655057264e28bc0b6fb378c8ef146be00",
                Hex(new HmacSha1(Enumerable.Repeat((byte)0x0b, 20).ToArray()).ComputeHash(Encoding.ASCII.GetBytes("Hi There"))));
        }

        // Key text with a PEM header is PEM (read by LoadFromPem / ImportKeyFile); XML key text is not.
        [Fact]
        public void PemKeyTextIsTakenForPem()
        {
            Assert.True(CryptoHelpers.IsPemEncoded("  -----BEGIN PUBLIC KEY-----\nMA==\n-----END PUBLIC KEY-----"));
            Assert.False(CryptoHelpers.IsPemEncoded("<RSAKeyValue><Modulus>AQ==</Modulus></RSAKeyValue>"));
        }

        // The PKCS #12 file a new certificate is made as (portCreateCertificate) opens with its
        // password in the framework's certificate class, key included.
        [Fact]
        public void AGeneratedPkcs12OpensWithItsPassword()
        {
            byte[] pfx = CryptoKeyCodec.CreatePkcs12("CN=part017, O=org", 7, "pw", 30, null, null, null, 1024, "SHA256");
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(pfx, "pw");
            Assert.Equal("part017", certificate.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false));
            Assert.True(certificate.HasPrivateKey);
            Assert.Throws<CryptographicException>(() => new System.Security.Cryptography.X509Certificates.X509Certificate2(pfx, "other"));
        }

        // A certificate issued from a signing request by the key of a certificate in the store is
        // signed with SHA-256 (sha256WithRSAEncryption), and a standard reader checks it with the
        // issuer's key.
        [Fact]
        public void ACertificateIssuedFromARequestIsSignedWithSha256()
        {
            lock (CertificateStores) WithIssuerInStore("part017issuer", issuer =>
            {
                CertificateStore5 store = new CertificateStore5();
                store.OpenStore(0, DataCodec.EncodeDefault("part017issuer"), "");
                store.GetCertificateInfo(issuer.Subject, new byte[0]);
                Org.BouncyCastle.X509.X509Certificate issued = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(Encoding.ASCII.GetBytes(store.CreateCertificateRequest(RequestPem(), 5, 30)));
                store.CloseStore();
                Assert.Equal("1.2.840.113549.1.1.11", issued.SigAlgOid);
                issued.Verify(Org.BouncyCastle.Security.DotNetUtilities.GetRsaPublicKey((RSA)issuer.PublicKey.Key));
            });
        }

        // A certificate the certificate manager makes with no CertSignatureAlgorithm set is signed
        // with SHA-256 too.
        [Fact]
        public void TheCertificateManagerSignsWithSha256ByDefault()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "part017default" + Guid.NewGuid().ToString("N") + ".pfx");
            System.Security.Cryptography.X509Certificates.X509Store x509 = new System.Security.Cryptography.X509Certificates.X509Store("part017default", System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            try
            {
                KeyStoreClient manager = new KeyStoreClient();
                manager.CommitText("part017default");
                manager.SetEntry("CN=part017 default", 1);
                manager.MoveEntry(file, "pw");
                Assert.Equal("1.2.840.113549.1.1.11", new System.Security.Cryptography.X509Certificates.X509Certificate2(file, "pw").SignatureAlgorithm.Value);
            }
            finally
            {
                System.IO.File.Delete(file);
                x509.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
                x509.RemoveRange(new System.Security.Cryptography.X509Certificates.X509Certificate2Collection(x509.Certificates));
                x509.Close();
            }
        }

        // A signing request in PEM for a new 1024-bit key, subject CN=leaf.
        internal static byte[] RequestPem()
        {
            Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator keys = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 1024));
            Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            byte[] request = new Org.BouncyCastle.Pkcs.Pkcs10CertificationRequest("SHA256WithRSA", new Org.BouncyCastle.Asn1.X509.X509Name("CN=leaf"), pair.Public, new Org.BouncyCastle.Asn1.DerSet(), pair.Private).GetEncoded();
            return Encoding.ASCII.GetBytes("-----BEGIN NEW CERTIFICATE REQUEST-----\n" + Convert.ToBase64String(request) + "\n-----END NEW CERTIFICATE REQUEST-----\n");
        }

        // Runs the action with a certificate and its private key in the current user's store of that
        // name. Mono's store keeps no key that a certificate is added with: it takes it from the key
        // container named by the hex SHA-256 of the (SHA-256 signed) certificate's to-be-signed part.
        // The issuers these tests store and the certificates the port operations make are not made
        // at the same time: under Mono one can leave the other's stored issuer without its key.
        internal static readonly object CertificateStores = new object();

        internal static void WithIssuerInStore(string storeName, Action<System.Security.Cryptography.X509Certificates.X509Certificate2> action)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 issuer = Part014Tests.SelfSignedCertificate();
            CspParameters container = new CspParameters();
            container.KeyContainerName = BitConverter.ToString(SHA256.Create().ComputeHash(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(issuer.RawData).GetTbsCertificate())).Replace("-", "");
            RSACryptoServiceProvider key = new RSACryptoServiceProvider(container);
            key.ImportParameters(((RSA)issuer.PrivateKey).ExportParameters(true));
            key.PersistKeyInCsp = true;
            System.Security.Cryptography.X509Certificates.X509Store x509 = new System.Security.Cryptography.X509Certificates.X509Store(storeName, System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
            x509.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
            x509.Add(issuer);
            x509.Close();
            try
            {
                action(issuer);
            }
            finally
            {
                x509.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
                x509.Remove(issuer);
                x509.Close();
                key.PersistKeyInCsp = false;
                key.Clear();
            }
        }

        // MD2 and SHA-3, the hashes DefaultCryptoProvider creates by name, on the served package.
        [Fact]
        public void Md2AndSha3GiveTheirKnownAnswers()
        {
            byte[] abc = Encoding.ASCII.GetBytes("abc");
            Assert.Equal("da853b0d3f88d99b30283a69e6ded6bb", Hex(new Md2Hash().ComputeHash(abc)));
            Assert.Equal("3a985da74fe225b2045c172d6bd390bd855f086e3e9d525b46bfe24511431532", Hex(new Sha3256Hash().ComputeHash(abc)));
        }

        // SHA-1 and SHA-2 as the SSH, OpenPGP and TLS code gets them by name (a new instance each),
        // on the FIPS 180 examples "abc" and the two-block message.
        [Fact]
        public void ShaHashesByNameGiveTheFipsKnownAnswers()
        {
            byte[] abc = Encoding.ASCII.GetBytes("abc"), twoBlocks = Encoding.ASCII.GetBytes("abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq");
            foreach (string[] known in new[]
            {
                new[] { "SHA1", "a9993e364706816aba3e25717850c26c9cd0d89d", "84983e441c3bd26ebaae4aa1f95129e5e54670f1" },
                new[] { "SHA224", "23097d223405d8228642a477bda255b32aadbce4bda0b3f7e36c9da7", "75388b16512776cc5dba5da1fd890150b0c6455cb4f58b1952522525" },
                new[] { "SHA256", "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", "248d6a61d20638b8e5c026930c3e6039a33ce45964ff2167f6ecedd419db06c1" },
                new[] { "SHA384", "cb00753f45a35e8bb5a03d699ac65007272c32ab0eded1631a8b605a43ff5bed8086072ba1e7cc2358baeca134c825a7", "3391fdddfc8dc7393707a65b1b4709397cf8b1d162af05abfe8f450de5f36bc6b0455a8520bc4e6f5fe95b1fe3c8452b" },
                new[] { "SHA512", "ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f", "204a8fc6dda82f0a0ced7beb8e08a41657c16ef468b228a8279be331a703c33596fd15c13b1b07f9aa1d3bea57789ca031ad85c7a71dd70354ec631238ca3445" },
            })
            {
                Assert.Equal(known[1], Hex(CryptoHelper.CreateHashTransform(known[0]).ComputeHash(abc)));
                Assert.Equal(known[2], Hex(CryptoHelper.CreateHashTransform(known[0]).ComputeHash(twoBlocks)));
            }
        }

        // RFC 2047: only whitespace between two encoded words is dropped; other words stay apart.
        [Fact]
        public void DecodedHeaderWordsKeepTheTextBetweenThem()
        {
            Assert.Equal("Hello and World", MailHeaderCodec.DecodeEncodedWords("=?UTF-8?B?SGVsbG8=?= and =?UTF-8?B?V29ybGQ=?="));
            Assert.Equal("ab", MailHeaderCodec.DecodeEncodedWords("=?UTF-8?Q?a?= =?UTF-8?Q?b?="));
        }

        // The regex replace that strips thousands separators from FTP listing sizes.
        [Fact]
        public void ARegexReplaceKeepsTheTextBetweenMatches()
        {
            Assert.Equal("1234567", ListingPatternParser.b("1,234,567", ",", ""));
        }

        // With salt reuse on, the next AES zip entry still gets a fresh salt; a salt handed in is used.
        [Fact]
        public void ZipAesKeysGiveEachEntryItsOwnSalt()
        {
            CryptoSessionKeys keys = new CryptoSessionKeys();
            keys.SetReuseSalt(true);
            byte[] password = Encoding.ASCII.GetBytes("secret");
            keys.DeriveKeysWithSalt(password, new AesKeySettings(3));
            byte[] first = keys.GetSalt();
            keys.DeriveKeysWithSalt(password, new AesKeySettings(3));
            Assert.NotEqual(first, keys.GetSalt());
            keys.salt = first;
            keys.SetReuseSalt(true);
            keys.DeriveKeysWithSalt(password, new AesKeySettings(3));
            Assert.Equal(first, keys.GetSalt());
        }

        // An extraction started from a handler while one runs is refused as busy; the running one
        // keeps its entry list and delivers every entry.
        [Fact]
        public void AnExtractionStartedWhileOneRunsIsRefusedAndTheFirstCarriesOn()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "busyzip-" + Guid.NewGuid().ToString("N") + ".zip");
            using (var zip = new System.IO.Compression.ZipArchive(System.IO.File.Create(path), System.IO.Compression.ZipArchiveMode.Create))
            {
                foreach (string name in new[] { "a.txt", "b.txt" })
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(zip.CreateEntry(name).Open())) writer.Write("text of " + name);
            }
            try
            {
                QuadeRix.ZipArchiver archiver = new QuadeRix.ZipArchiver(null, new object());
                archiver.SetStreamingEnabled(true);
                archiver.SetWriteToFile(false);
                ReenteringSink sink = new ReenteringSink { Archiver = archiver };
                archiver.Listener = sink;
                archiver.SetArchivePath(path);
                archiver.ExtractMatching("*");
                Assert.Contains("busy", sink.Refusal);
                Assert.Equal("text of a.txttext of b.txt", sink.Text.ToString());
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        private sealed class ReenteringSink : QuadeRix.IListSink
        {
            public QuadeRix.ZipArchiver Archiver;
            public string Refusal;
            public readonly System.Text.StringBuilder Text = new System.Text.StringBuilder();

            public void OnBlockStart(int index, bool[] flags)
            {
                if (Refusal != null) return;
                try { Archiver.ExtractMatching("*"); }
                catch (Exception e) { Refusal = e.Message; }
            }

            public void ReportProgress(byte[] data, string name, long offset, int length)
            {
                if (data != null) Text.Append(System.Text.Encoding.ASCII.GetString(data));
            }

            public void OnFilesListed(int code, string[] files) { }
            public void OnEntries(string[] names, bool[] flags) { }
            public void OnFileStart(string name, int index, int count, string text, bool[] flags) { }
            public void OnEnd(int code) { }
        }

        // The issuer name of a loaded trust request is written back escaped in the trust response.
        [Fact]
        public void TrustResponseEscapesTheLoadedIssuerName()
        {
            CertificateRequest request = new CertificateRequest(false);
            request.ExportTrustRequest("<TrustRequest><EndEntity><CertificateIdentifier><X509IssuerName>O=A &amp; B</X509IssuerName>"
                + "<X509SerialNumber>7</X509SerialNumber></CertificateIdentifier><CertificateContentID>c1</CertificateContentID></EndEntity></TrustRequest>");
            Assert.Contains("<ds:X509IssuerName>O=A &amp; B</ds:X509IssuerName>", request.BuildTrustResponseXml(false));
        }
}
}
