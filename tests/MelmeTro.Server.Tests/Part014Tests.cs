using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using FenreNix;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part014Tests
    {
        private static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }

        // The PKCS #12 key and IV of password "smeg" with salt 0A58CF64530D823F, one round.
        [Fact]
        public void Pkcs12KeyGeneratorGivesTheKnownKeyAndIv()
        {
            Pkcs12KeyGenerator generator = new Pkcs12KeyGenerator();
            generator.SetSalt(new byte[] { 0x0A, 0x58, 0xCF, 0x64, 0x53, 0x0D, 0x82, 0x3F });
            generator.SetHashName("SHA1");
            generator.SetPassword("smeg");
            Assert.Equal("8AAAE6297B6CB04642AB5B077851284EB7128F1A2A7FBCA3", Hex(generator.DeriveKey(1, 24)));
            Assert.Equal("79993DFE048D3B76", Hex(generator.DeriveIV(1, 8)));
        }

        // An encrypted PEM key's 3DES key: MD5(password, salt) then MD5(that, password, salt).
        [Fact]
        public void PasswordDerivationChainsMd5OverPasswordAndSalt()
        {
            byte[] salt = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            byte[] key = new byte[24];
            PasswordDerivation derivation = new PasswordDerivation();
            derivation.SetPassword("secret");
            derivation.SetSalt(salt);
            derivation.DeriveWithAffixes(0, key, null, false);

            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] password = Encoding.ASCII.GetBytes("secret");
                byte[] first = md5.ComputeHash(Concat(password, salt, 8));
                byte[] second = md5.ComputeHash(Concat(Concat(first, password, password.Length), salt, 8));
                Assert.Equal(Hex(first) + Hex(second).Substring(0, 16), Hex(key));
            }
        }

        private static byte[] Concat(byte[] head, byte[] tail, int tailLength)
        {
            byte[] result = new byte[head.Length + tailLength];
            Array.Copy(head, result, head.Length);
            Array.Copy(tail, 0, result, head.Length, tailLength);
            return result;
        }

        // A character set left open at the end of a pattern, with no member matching, is no match.
        [Fact]
        public void AnOpenCharacterSetThatNoMemberMatchesIsNoMatch()
        {
            Assert.True(WildcardMatcher.MatchWildcard("b.txt", "<ab>.txt"));
            Assert.False(WildcardMatcher.MatchWildcard("c", "<ab"));
        }

        // BitSieve takes a candidate's remainder by each small prime from Stepper.DivideByWord.
        [Fact]
        public void StepperDividesByAWordAndKeepsTheRemainder()
        {
            BigIntegerWrapper candidate = new BigIntegerWrapper("123456789012345678901234567890");
            Stepper work = new Stepper();
            Stepper quotient = new Stepper();
            work.SetWords(candidate.Words);
            work.DivideByWord(97, quotient);
            Assert.Equal(52, work.Words[work.Offset]);
            Assert.Equal("1272750402189130710322005854", new BigIntegerWrapper(quotient, 1).ToString());
        }
            // The app server's worker: XmlConfig reads the settings beside the web root, and
        // AspNetListener serves the web root through AspNetServerHost and AspNetWorkerRequest.
        // The exe's layout (web root www, assemblies in www/bin, settings in www's parent) is
        // laid in a temporary folder and the listener started in a domain based there.
        [Fact]
        public void ListenerServesAStaticPageOfTheWebRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "part014-" + Guid.NewGuid().ToString("N"));
            string bin = Path.Combine(root, "www", "bin");
            Directory.CreateDirectory(bin);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            }
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            File.WriteAllText(Path.Combine(root, "SolviTia.xml"), "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n<SolviTia>\n<HostName>127.0.0.1</HostName>\n<PlainPort>" + port + "</PlainPort>\n<UsePlain>true</UsePlain>\n</SolviTia>\n");
            File.WriteAllText(Path.Combine(root, "www", "page.html"), "<html>part 014</html>");
            AppDomain domain = AppDomain.CreateDomain("appserver", null, new AppDomainSetup { ApplicationBase = bin });
            try
            {
                domain.DoCallBack(StartListener);
                Assert.True((bool)domain.GetData("started"));
                using (WebClient client = new WebClient())
                {
                    Assert.Equal("<html>part 014</html>", client.DownloadString("http://127.0.0.1:" + port + "/page.html"));
                    WebException missing = Assert.Throws<WebException>(() => client.DownloadString("http://127.0.0.1:" + port + "/missing.html"));
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
                }
            }
            finally
            {
                domain.DoCallBack(StopListener);
                AppDomain.Unload(domain);
                Directory.Delete(root, true);
            }
        }

        private static void StartListener()
        {
            AspNetListener listener = new AspNetListener();
            AppDomain.CurrentDomain.SetData("listener", listener);
            AppDomain.CurrentDomain.SetData("started", listener.Start(true));
        }

        private static void StopListener()
        {
            ((AspNetListener)AppDomain.CurrentDomain.GetData("listener")).Stop();
        }

        // The compressor's gzip and zlib streams (stored deflate blocks) end in a final block that
        // a standard reader accepts, followed by their trailers, and the project's readers give the
        // data back.
        [Fact]
        public void CompressedStreamsAreReadByStandardAndOwnReaders()
        {
            byte[] data = Encoding.ASCII.GetBytes(new string('x', 3000) + "end");
            CipherStreamAdapter adapter = new CipherStreamAdapter(null, new object());
            adapter.SetMode(CipherStreamAdapter.ModeWriter);
            byte[] gzip = adapter.TransformBytes(data);
            using (GZipStream reader = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress))
            {
                MemoryStream result = new MemoryStream();
                reader.CopyTo(result);
                Assert.Equal(data, result.ToArray());
            }
            Assert.Equal(data, adapter.ReadThroughStream(gzip));

            adapter.SetMode(CipherStreamAdapter.ModeReader);
            byte[] zlib = adapter.TransformBytes(data);
            Assert.Equal(0, ((zlib[0] << 8) | zlib[1]) % 31);
            using (DeflateStream reader = new DeflateStream(new MemoryStream(zlib, 2, zlib.Length - 6), CompressionMode.Decompress))
            {
                MemoryStream result = new MemoryStream();
                reader.CopyTo(result);
                Assert.Equal(data, result.ToArray());
            }
            Assert.Equal(data, adapter.ReadThroughStream(zlib));
            zlib[zlib.Length - 1] ^= 1;
            Assert.Throws<CodecException>(() => adapter.ReadThroughStream(zlib));
        }

        // A Deflate64 inflater made after a Deflate inflater leaves the Deflate inflater's tables
        // as they are: runs of 258 bytes (length code 285) decode to the data.
        [Fact]
        public void InflaterKeepsItsTablesWhenADeflate64InflaterIsMade()
        {
            byte[] data = Encoding.ASCII.GetBytes(new string('a', 3000) + "end");
            MemoryStream deflated = new MemoryStream();
            using (DeflateStream writer = new DeflateStream(deflated, CompressionMode.Compress))
            {
                writer.Write(data, 0, data.Length);
            }
            Inflater inflater = new Inflater();
            new LargeWindowInflater();
            inflater.SetInput(deflated.ToArray());
            byte[] buffer = new byte[8192];
            MemoryStream decoded = new MemoryStream();
            int count;
            while ((count = inflater.Inflate(buffer, 0, buffer.Length)) > 0)
            {
                decoded.Write(buffer, 0, count);
            }
            Assert.Equal(data, decoded.ToArray());
        }

        // ZIP method 98: the encoder writes the order and memory header, the model codes the
        // data, and the inflater of method 98 gives the data back.
        [Fact]
        public void PpmdEncoderOutputDecodesToTheInput()
        {
            byte[] data = Encoding.ASCII.GetBytes("PPMd compresses text by the context of each byte. " + new string('a', 500) + " the end");
            PpmdEncoderStream encoder = new PpmdEncoderStream(6, 16);
            encoder.SetInput(data);
            byte[] buffer = new byte[1 << 16];
            MemoryStream coded = new MemoryStream();
            coded.Write(buffer, 0, encoder.ProcessBytes(buffer, 0, buffer.Length));
            encoder.BeginWriting();
            coded.Write(buffer, 0, encoder.ProcessBytes(buffer, 0, buffer.Length));
            byte[] encoded = coded.ToArray();
            Assert.Equal(5 | (15 << 4), encoded[0] | (encoded[1] << 8));
            Assert.True(encoded.Length < data.Length);

            // The input comes in two pieces, as a stream hands it on.
            VendorInflater inflater = new VendorInflater(encoded.Length);
            inflater.AppendInput(encoded, 0, 10);
            Assert.Equal(0, inflater.Inflate(buffer, 0, buffer.Length));
            Assert.True(inflater.NeedsInput());
            inflater.AppendInput(encoded, 10, encoded.Length - 10);
            MemoryStream decoded = new MemoryStream();
            int count;
            while ((count = inflater.Inflate(buffer, 0, buffer.Length)) > 0)
            {
                decoded.Write(buffer, 0, count);
            }
            Assert.Equal(data, decoded.ToArray());
        }
            // A connection's TLS under Mono runs through the managed channel: the handshake with a
        // server, then a line each way.
        [Fact]
        public void ConnectionTalksToATlsServer()
        {
            X509Certificate2 certificate = SelfSignedCertificate();
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string received = null;
            Thread server = new Thread(() =>
            {
                using (TcpClient accepted = listener.AcceptTcpClient())
                using (SslStream tls = new SslStream(accepted.GetStream()))
                {
                    tls.AuthenticateAsServer(certificate);
                    byte[] hello = Encoding.ASCII.GetBytes("hello\r\n");
                    tls.Write(hello, 0, hello.Length);
                    byte[] buffer = new byte[100];
                    received = Encoding.ASCII.GetString(buffer, 0, tls.Read(buffer, 0, buffer.Length));
                    byte[] echo = Encoding.ASCII.GetBytes("echo " + received);
                    tls.Write(echo, 0, echo.Length);
                }
            }) { IsBackground = true };
            server.Start();
            TlsClient client = new TlsClient();
            client.SetConnectRetries(1);
            client.SetPollCount(20);
            client.SetAcceptAnyServerCert(true);
            client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Assert.True(client.IsConnected());
            client.SendString("ping");
            Assert.True(server.Join(20000));
            listener.Stop();
            Assert.Equal("ping\r\n", received);
            for (int wait = 0; wait < 100 && !client.Data.ToString().Contains("echo"); wait++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("hello\r\necho ping\r\n", client.Data.ToString());
            Assert.Contains("SSL handshake complete.", client.Log.ToString());
        }

        private sealed class TlsClient : ProxiedTcpClient
        {
            internal StringBuilder Data = new StringBuilder();
            internal StringBuilder Log = new StringBuilder();

            public TlsClient() : base(new object(), new object())
            {
            }

            public override void OnDataReceived(byte[] data, bool lineComplete)
            {
                lock (Data)
                {
                    Data.Append(Encoding.ASCII.GetString(data));
                }
            }

            public override void OnLogMessage(string message, int statusCode, string description, string detail)
            {
                Log.AppendLine(message);
            }
        }

        // A BER name whose first RDN has an indefinite length and whose second has a short
        // definite one, then a DER name: each name ends where its own bytes end.
        [Fact]
        public void BerNameWithAnIndefiniteThenADefiniteSetIsReadToItsEnd()
        {
            byte[] data =
            {
                0x30, 0x80,
                0x31, 0x80, 0x30, 0x08, 0x06, 0x03, 0x55, 0x04, 0x03, 0x0C, 0x01, 0x41, 0x00, 0x00,
                0x31, 0x0A, 0x30, 0x08, 0x06, 0x03, 0x55, 0x04, 0x0A, 0x0C, 0x01, 0x42,
                0x00, 0x00,
                0x30, 0x0C, 0x31, 0x0A, 0x30, 0x08, 0x06, 0x03, 0x55, 0x04, 0x0B, 0x0C, 0x01, 0x43
            };
            BerCodec reader = new BerCodec(data);
            RdnSequenceName first = new RdnSequenceName();
            first.DecodeFrom(reader);
            RdnSequenceName second = new RdnSequenceName();
            second.DecodeFrom(reader);
            Assert.Equal(2, first.RelativeNames.Count);
            Assert.Equal("2.5.4.10", ((AttributeTypeAndValue)((RelativeDistinguishedName)first.RelativeNames[1]).Items[0]).Encoder.Value);
            Assert.Equal(1, second.RelativeNames.Count);
            Assert.Equal("2.5.4.11", ((AttributeTypeAndValue)((RelativeDistinguishedName)second.RelativeNames[0]).Items[0]).Encoder.Value);
        }

        // The self-signed certificate of a PKCS #12 export carries its RSA modulus as a positive
        // INTEGER, so a standard reader takes the key and checks the signature with it.
        [Fact]
        public void ExportedSelfSignedCertificateVerifiesWithItsOwnKey()
        {
            byte[] pfx = CertificateCodec.ExportPkcs12("CN=part014", 1, "key", 1, null, null, new TrackedArrayList(), 1024, "SHA256");
            Org.BouncyCastle.Pkcs.Pkcs12Store store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
            store.Load(new MemoryStream(pfx), "key".ToCharArray());
            foreach (string alias in store.Aliases)
            {
                Org.BouncyCastle.X509.X509Certificate certificate = store.GetCertificate(alias).Certificate;
                Assert.Equal("CN=part014", certificate.SubjectDN.ToString());
                certificate.Verify(certificate.GetPublicKey());
                Org.BouncyCastle.Asn1.Asn1Sequence key = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(certificate.CertificateStructure.SubjectPublicKeyInfo.ParsePublicKey());
                Assert.Equal(1, Org.BouncyCastle.Asn1.DerInteger.GetInstance(key[0]).Value.SignValue);
                return;
            }
            Assert.True(false, "no certificate");
        }

        // A certificate issued from a signing request by the key of a certificate in the store is
        // signed with SHA-256 (sha256WithRSAEncryption), and a standard reader checks it with the
        // issuer's key.
        [Fact]
        public void ACertificateIssuedFromARequestIsSignedWithSha256()
        {
            lock (Part017CryptoTests.CertificateStores) Part017CryptoTests.WithIssuerInStore("part014issuer", issuer =>
            {
                CertificateStore3 store = new CertificateStore3();
                store.Emit(0, Encoding.ASCII.GetBytes("part014issuer"), "");
                store.FetchPayload(issuer.Subject, new byte[0]);
                Org.BouncyCastle.X509.X509Certificate issued = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(Encoding.ASCII.GetBytes(store.ComputeDigest(Part017CryptoTests.RequestPem(), 5, 30)));
                store.Reset();
                Assert.Equal("1.2.840.113549.1.1.11", issued.SigAlgOid);
                issued.Verify(Org.BouncyCastle.Security.DotNetUtilities.GetRsaPublicKey((System.Security.Cryptography.RSA)issuer.PublicKey.Key));
            });
        }

        internal static X509Certificate2 SelfSignedCertificate()
        {
            Org.BouncyCastle.Security.SecureRandom random = new Org.BouncyCastle.Security.SecureRandom();
            Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator keys = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(random, 2048));
            Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            Org.BouncyCastle.X509.X509V3CertificateGenerator generator = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            Org.BouncyCastle.Asn1.X509.X509Name name = new Org.BouncyCastle.Asn1.X509.X509Name("CN=127.0.0.1");
            generator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.One);
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(pair.Public);
            Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory("SHA256WithRSA", pair.Private));
            Org.BouncyCastle.Pkcs.Pkcs12Store store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(pair.Private), new[] { new Org.BouncyCastle.Pkcs.X509CertificateEntry(certificate) });
            MemoryStream pfx = new MemoryStream();
            store.Save(pfx, "key".ToCharArray(), random);
            return new X509Certificate2(pfx.ToArray(), "key", X509KeyStorageFlags.Exportable);
        }
            // The FIPS 180 answers: one block, two blocks, and a message fed in pieces across blocks.
        [Fact]
        public void ManagedHashersGiveTheKnownDigests()
        {
            byte[] abc = Encoding.ASCII.GetBytes("abc");
            byte[] twoBlocks = Encoding.ASCII.GetBytes("abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq");
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Hex(new Sha1Hasher().ComputeHash(abc)));
            Assert.Equal("84983E441C3BD26EBAAE4AA1F95129E5E54670F1", Hex(new Sha1Hasher().ComputeHash(twoBlocks)));
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", Hex(new Sha256Hasher().ComputeHash(abc)));
            Assert.Equal("248D6A61D20638B8E5C026930C3E6039A33CE45964FF2167F6ECEDD419DB06C1", Hex(new Sha256Hasher().ComputeHash(twoBlocks)));
            Sha1Hasher pieces = new Sha1Hasher();
            pieces.TransformBlock(twoBlocks, 0, 20, null, 0);
            pieces.TransformFinalBlock(twoBlocks, 20, twoBlocks.Length - 20);
            Assert.Equal("84983E441C3BD26EBAAE4AA1F95129E5E54670F1", Hex(pieces.Hash));
        }

        // Lists grown by TrimTo hold nulls, which their text shows as empty entries.
        [Fact]
        public void AListHoldingNullsIsWrittenAsText()
        {
            TrackedArrayList list = new TrackedArrayList();
            list.Add("a");
            list.TrimTo(2);
            Assert.Equal("[a, ]", list.ToString());
            TypedArrayList<string> typed = new TypedArrayList<string>();
            typed.TrimTo(1);
            Assert.Equal("[]", typed.ToString());
        }

        // The client and the server side of a Diffie-Hellman exchange over the 2048-bit group
        // reach the same secret, g^(xy) mod p.
        [Fact]
        public void KeyExchangeSidesReachTheSameSecret()
        {
            DhKeyExchange client = DhKeyExchange.CreateClient();
            DhKeyExchange server = DhKeyExchange.CreateServer();
            client.Configure(false);
            server.Configure(false);
            client.SetReceivedBytes(server.GetValueBytes());
            server.SetReceivedBytes(client.GetValueBytes());
            byte[] secret = client.GetSharedSecret();
            Assert.Equal(Hex(secret), Hex(server.GetSharedSecret()));

            // The private values are two's complement and may be negative: a negative power is
            // the power of the inverse, b^(p-2) mod p.
            System.Numerics.BigInteger prime = System.Numerics.BigInteger.Parse("0" + DhKeyExchange.Prime2048Hex, System.Globalization.NumberStyles.HexNumber);
            System.Numerics.BigInteger x = Signed(client.PublicValue.ToByteArray());
            System.Numerics.BigInteger y = Signed(server.PublicValue.ToByteArray());
            System.Numerics.BigInteger clientValue = Power(2, x, prime);
            Assert.Equal(clientValue, Signed(client.GetValueBytes()) % prime);
            Assert.Equal(Power(clientValue, y, prime), Signed(secret) % prime);
        }

        private static System.Numerics.BigInteger Power(System.Numerics.BigInteger value, System.Numerics.BigInteger exponent, System.Numerics.BigInteger prime)
        {
            if (exponent.Sign < 0)
            {
                return System.Numerics.BigInteger.ModPow(System.Numerics.BigInteger.ModPow(value, prime - 2, prime), -exponent, prime);
            }
            return System.Numerics.BigInteger.ModPow(value, exponent, prime);
        }

        private static System.Numerics.BigInteger Signed(byte[] bigEndian)
        {
            byte[] little = (byte[])bigEndian.Clone();
            Array.Reverse(little);
            return new System.Numerics.BigInteger(little);
        }
    }
}
