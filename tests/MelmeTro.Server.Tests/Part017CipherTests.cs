using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using QuadeRix;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part017CipherTests
    {
        private static byte[] Bytes(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        private static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
        }

        private static string EncryptBlock(SymmetricAlgorithm algorithm, string key, string plain)
        {
            algorithm.Mode = CipherMode.ECB;
            algorithm.Padding = PaddingMode.None;
            algorithm.KeySize = key.Length * 4;
            using (ICryptoTransform encryptor = algorithm.CreateEncryptor(Bytes(key), null))
            {
                return Hex(encryptor.TransformFinalBlock(Bytes(plain), 0, plain.Length / 2));
            }
        }

        // The DES block function DesEncryptor, DesDecryptor and TripleDesBlockCipher run: the FIPS 81
        // answer, then blocks under several keys against the framework's DES, both ways.
        [Fact]
        public void DesCipherBlockFunctionMatchesTheFramework()
        {
            uint[] schedule = new uint[32];
            byte[] block = Bytes("4e6f772069732074");
            DesCipher.CreateKeySchedule(Bytes("000123456789abcdef"), 1, schedule);
            DesCipher.EncryptBlock(block, schedule);
            Assert.Equal("3fa40e8a984d4815", Hex(block));

            Random random = new Random(17);
            for (int i = 0; i < 20; i++)
            {
                byte[] key = new byte[8], plain = new byte[8];
                random.NextBytes(key);
                random.NextBytes(plain);
                if (DES.IsWeakKey(key) || DES.IsSemiWeakKey(key)) continue;
                DESCryptoServiceProvider framework = new DESCryptoServiceProvider { Mode = CipherMode.ECB, Padding = PaddingMode.None };
                byte[] expected = framework.CreateEncryptor(key, null).TransformFinalBlock(plain, 0, 8);
                DesCipher.CreateKeySchedule(key, 0, schedule);
                byte[] work = (byte[])plain.Clone();
                DesCipher.EncryptBlock(work, schedule);
                Assert.Equal(Hex(expected), Hex(work));
                DesCipher.DecryptBlock(work, schedule);
                Assert.Equal(Hex(plain), Hex(work));
            }

            // TripleDesBlockCipher's form: the block in two words, low byte first.
            uint[] words = { 0x20776f4e, 0x74207369 };
            DesCipher.CreateKeySchedule(Bytes("0123456789abcdef"), 0, schedule);
            DesCipher.EncryptBlock(words, schedule);
            Assert.Equal(new uint[] { 0x8a0ea43f, 0x15484d98 }, words);
            DesCipher.DecryptBlock(words, schedule);
            Assert.Equal(new uint[] { 0x20776f4e, 0x74207369 }, words);
        }

        // The four DES weak keys of FIPS 74, whose halves differ in two of them, are all found.
        [Fact]
        public void DesWeakKeysAreAllFound()
        {
            foreach (string key in new[] { "0101010101010101", "fefefefefefefefe", "1f1f1f1f0e0e0e0e", "e0e0e0e0f1f1f1f1" })
            {
                Assert.True(DesAlgorithmBase.IsWeakKey(Bytes(key)), key);
            }
        }

        // One block of each cipher DefaultCryptoProvider creates by name: FIPS 81 (DES), RFC 2268
        // (RC2, 64 effective bits), RFC 2144 B.1 (CAST5), Schneier's table (Blowfish), the Twofish
        // paper's zero-key vector, and the zero-key TEA, XTEA and XXTEA vectors.
        [Fact]
        public void BlockCiphersGiveTheirKnownAnswers()
        {
            Assert.Equal("3fa40e8a984d4815", EncryptBlock(new DesCipher(), "0123456789abcdef", "4e6f772069732074"));
            Assert.Equal("278b27e42e2f0d49", EncryptBlock(new Rc2Algorithm(), "ffffffffffffffff", "ffffffffffffffff"));
            Assert.Equal("30649edf9be7d2c2", EncryptBlock(new Rc2Algorithm(), "3000000000000000", "1000000000000001"));
            Assert.Equal("238b4fe5847e44b2", EncryptBlock(new Cast5Algorithm(), "0123456712345678234567893456789a", "0123456789abcdef"));
            Assert.Equal("51866fd5b85ecb8a", EncryptBlock(new BlowfishAlgorithm(), "ffffffffffffffff", "ffffffffffffffff"));
            Assert.Equal("9f589f5cf6122c32b6bfec2f2ae8c35a", EncryptBlock(new TwofishAlgorithm(), "00000000000000000000000000000000", "00000000000000000000000000000000"));
            Assert.Equal("41ea3a0a94baa940", EncryptBlock(new TeaAlgorithm(), "00000000000000000000000000000000", "0000000000000000"));
            Assert.Equal("dee9d4d8f7131ed9", EncryptBlock(new XteaAlgorithm(), "00000000000000000000000000000000", "0000000000000000"));
            Assert.Equal("053704ab575d8c80", EncryptBlock(new XxteaAlgorithm(), "00000000000000000000000000000000", "0000000000000000"));
        }

        // XXTEA takes a block of any number of words: a three-word block in CBC goes and comes back.
        [Fact]
        public void XxteaWiderBlockRoundTrips()
        {
            XxteaAlgorithm xxtea = new XxteaAlgorithm { BlockSize = 96, Padding = PaddingMode.PKCS7 };
            byte[] key = Bytes("0123456789abcdef0123456789abcdef"), iv = Bytes("000102030405060708090a0b");
            byte[] plain = Encoding.ASCII.GetBytes("twenty-five bytes of text");
            byte[] cipher = xxtea.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length);
            Assert.Equal(36, cipher.Length);
            Assert.Equal(plain, xxtea.CreateDecryptor(key, iv).TransformFinalBlock(cipher, 0, cipher.Length));
        }

        // The RC2 key size is the effective key length (RFC 2268): one 16-byte key with 64 and with
        // 128 effective bits.
        [Fact]
        public void Rc2KeySizeIsTheEffectiveKeyLength()
        {
            Rc2Algorithm rc2 = new Rc2Algorithm { Mode = CipherMode.ECB, Padding = PaddingMode.None };
            byte[] key = Bytes("88bca90e90875a7f0f79c384627bafb2");
            rc2.KeySize = 64;
            Assert.Equal("1a807d272bbe5db1", Hex(rc2.CreateEncryptor(key, null).TransformFinalBlock(new byte[8], 0, 8)));
            rc2.KeySize = 128;
            Assert.Equal("2269552ab0f85ca6", Hex(rc2.CreateEncryptor(key, null).TransformFinalBlock(new byte[8], 0, 8)));
        }

        // CBC with PKCS #7 padding, through CryptoStream in pieces, matches the framework's DES and
        // decrypts back; a second message on the same transform starts from the IV.
        [Fact]
        public void CbcPaddedMatchesTheFrameworkAndTheTransformIsReusable()
        {
            SymmetricAlgorithm ours = new DesCipher();
            SymmetricAlgorithm framework = new DESCryptoServiceProvider();
            byte[] key = Bytes("0123456789abcdef");
            byte[] iv = Bytes("1234567890abcdef");
            byte[] plain = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog");
            byte[] expected = framework.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length);

            ICryptoTransform encryptor = ours.CreateEncryptor(key, iv);
            Assert.Equal(Hex(expected), Hex(Run(encryptor, plain, 5)));
            Assert.Equal(Hex(expected), Hex(Run(encryptor, plain, 16)));
            Assert.Equal(plain, Run(ours.CreateDecryptor(key, iv), expected, 7));

            // Zero padding fills only a short last block, and decrypting leaves the zeros on.
            framework.Padding = ours.Padding = PaddingMode.Zeros;
            byte[] zeroPadded = framework.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length);
            Assert.Equal(Hex(zeroPadded), Hex(ours.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length)));
            Assert.Equal(48, ours.CreateDecryptor(key, iv).TransformFinalBlock(zeroPadded, 0, zeroPadded.Length).Length);
            framework.Padding = ours.Padding = PaddingMode.PKCS7;

            byte[] damaged = (byte[])expected.Clone();
            damaged[damaged.Length - 1] ^= 1;
            Assert.ThrowsAny<CryptographicException>(() => ours.CreateDecryptor(key, iv).TransformFinalBlock(damaged, 0, damaged.Length));
        }

        // The AES encryptor and decryptor the "aes" provider name gives: a second message on the
        // same transform starts from the IV again, so both match the framework's.
        [Fact]
        public void AesTransformsStartEachMessageFromTheIv()
        {
            SymmetricAlgorithm ours = new RijndaelCore();
            SymmetricAlgorithm framework = new RijndaelManaged();
            ours.Mode = CipherMode.CBC;
            ours.Padding = PaddingMode.PKCS7;
            byte[] key = Bytes("000102030405060708090a0b0c0d0e0f");
            byte[] iv = Bytes("0f0e0d0c0b0a09080706050403020100");
            byte[] plain = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog");
            string expected = Hex(framework.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length));

            ICryptoTransform encryptor = ours.CreateEncryptor(key, iv);
            Assert.Equal(expected, Hex(encryptor.TransformFinalBlock(plain, 0, plain.Length)));
            Assert.Equal(expected, Hex(encryptor.TransformFinalBlock(plain, 0, plain.Length)));

            byte[] cipher = Bytes(expected);
            ICryptoTransform decryptor = ours.CreateDecryptor(key, iv);
            Assert.Equal(plain, decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            Assert.Equal(plain, decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
        }

        private static byte[] Run(ICryptoTransform transform, byte[] data, int piece)
        {
            using (System.IO.MemoryStream output = new System.IO.MemoryStream())
            {
                CryptoStream stream = new CryptoStream(output, transform, CryptoStreamMode.Write);
                for (int offset = 0; offset < data.Length; offset += piece)
                {
                    stream.Write(data, offset, Math.Min(piece, data.Length - offset));
                }
                stream.FlushFinalBlock();
                return output.ToArray();
            }
        }

        // CFB with an 8-bit feedback (the framework's default for DES) takes any length without
        // padding; the framework pads each one-byte block, so its first bytes are the same.
        [Fact]
        public void CfbEightBitMatchesTheFramework()
        {
            byte[] key = Bytes("0123456789abcdef"), iv = Bytes("1234567890abcdef");
            byte[] plain = Encoding.ASCII.GetBytes("odd length text");
            DESCryptoServiceProvider framework = new DESCryptoServiceProvider { Mode = CipherMode.CFB, FeedbackSize = 8, Padding = PaddingMode.PKCS7 };
            DesCipher ours = new DesCipher { Mode = CipherMode.CFB, FeedbackSize = 8, Padding = PaddingMode.None };
            byte[] expected = framework.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length).Take(plain.Length).ToArray();
            Assert.Equal(Hex(expected), Hex(ours.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length)));
            Assert.Equal(plain, ours.CreateDecryptor(key, iv).TransformFinalBlock(expected, 0, expected.Length));
        }

        // PBKDF2 of KeyDerivation's "hmac" names: RFC 6070 case 1 (HMAC-SHA1) and RFC 7914 section
        // 11 (HMAC-SHA256), the hash picked from the name.
        [Fact]
        public void HmacHashDerivesWithTheNamedHmac()
        {
            HmacHash sha1 = new HmacHash();
            sha1.SetAlgorithm("hmacsha1");
            sha1.SetKeyBits(160);
            sha1.SetPassword(Encoding.ASCII.GetBytes("password"));
            sha1.SetIterations(1);
            sha1.SetSalt(Encoding.ASCII.GetBytes("salt"));
            Assert.Equal("0c60c80f961f0e71f3a9b524af6012062fe037a6", Hex(sha1.DeriveKey()));

            HmacHash sha256 = new HmacHash();
            sha256.SetAlgorithm("HMAC-SHA256");
            sha256.SetKeyBits(512);
            sha256.SetPassword(Encoding.ASCII.GetBytes("passwd"));
            sha256.SetIterations(1);
            sha256.SetSalt(Encoding.ASCII.GetBytes("salt"));
            Assert.Equal("55ac046e56e3089fec1691c22544b605f94185216dde0465e68b9d57c20dacbc49ca9cccf179b645991664b39d77ef317c71b845b1e30bd509112041d3a19783", Hex(sha256.DeriveKey()));
        }

        // DSA as CryptoKeyCodec and CertificateCodec use it: a new 512-bit key signs data (f, r and
        // s of 20 bytes each), the framework's DSA verifies it with the exported key, and the
        // framework's signature verifies here after import (l); a changed byte fails, and the DER
        // format (q(1)) verifies too.
        [Fact]
        public void DsaAlgorithmSignaturesInteroperateWithTheFramework()
        {
            DsaAlgorithm dsa = new DsaAlgorithm { KeySize = 512 };
            byte[] data = Encoding.ASCII.GetBytes("certificate body");
            byte[] signature = dsa.SignWithDefaultHash(data);
            Assert.Equal(40, signature.Length);
            Assert.True(dsa.VerifyWithDefaultHash(data, signature));

            byte[] hash = SHA1.Create().ComputeHash(data);
            DSACryptoServiceProvider framework = new DSACryptoServiceProvider();
            framework.ImportParameters(dsa.ExportKey(false));
            Assert.True(framework.VerifyHash(hash, "SHA1", signature));

            DSACryptoServiceProvider signer = new DSACryptoServiceProvider(512);
            DsaAlgorithm verifier = new DsaAlgorithm();
            verifier.ImportKey(signer.ExportParameters(false));
            byte[] frameworkSignature = signer.SignHash(hash, "SHA1");
            Assert.True(verifier.VerifyHash(hash, "SHA1", frameworkSignature));
            frameworkSignature[5] ^= 1;
            Assert.False(verifier.VerifyHash(hash, "SHA1", frameworkSignature));

            dsa.SetSignatureFormat(1);
            byte[] der = dsa.SignHash(hash, "SHA1");
            Assert.Equal(0x30, der[0]);
            Assert.True(dsa.VerifyHash(hash, "SHA1", der));
        }
    }
}
