/*
 * Implements RSA on BigNumber arithmetic: key generation, parameter import and export, PKCS#1 v1.5
 * and OAEP encryption and decryption, and PKCS#1 v1.5 and PSS signing and verification. Public
 * methods pick a padding scheme and a hash, then build or check the encoded block. Encoding goes
 * through PublicKeyOperation (public exponent) or PrivateKeyOperation (private exponent, by CRT
 * when all CRT parts are present). All methods share one key held in the BigNumber fields and
 * keyParts. The modulus must be set, by ImportParameters or by lazy generation in
 * ExportParameters, or operations throw. A hash instance or name selects a DigestInfo prefix for
 * v1.5 signatures, and its length selects a stored table for OAEP with an empty label.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace QuadeRix
{
    /// <summary>
    /// Derives from RSA and overrides its raw EncryptValue, DecryptValue, ExportParameters and
    /// ImportParameters hooks. It adds its own public methods for padded encryption, signing and
    /// verification.
    /// </summary>
    internal sealed class RsaOaepProvider : RSA
    {
        /// <summary>
        /// Per-length tables used as the label hash in OAEP when the label is null or empty.
        /// DecryptOaep and EncryptOaep pick one by hashLength (20, 28, 32, 48 or 64 bytes) and fall
        /// back to Sha1EmptyHash for any other length.
        /// </summary>
        private static byte[] Sha1EmptyHash = new byte[] { 218, 0x39, 0xa3, 0xee, 0x5e, 0x6b, 0x4b, 13, 50, 0x55, 0xbf, 0xef, 0x95, 0x60, 0x18, 0x90, 0xaf, 0xd8, 7, 9 };
        private static byte[] Sha224EmptyHash = new byte[] { 
            0xd1, 0x4a, 2, 140, 0x2a, 0x3a, 0x2b, 0xc9, 0x47, 0x61, 2, 0xbb, 40, 130, 0x34, 0xc4, 0x15, 0xa2, 0xb0, 0x1f, 130, 
            0x8e, 0xa6, 0x2a, 0xc5, 0xb3, 0xe4, 0x2f
         };
        private static byte[] Sha256EmptyHash = new byte[] { 
            0xe3, 0xb0, 0xc4, 0x42, 0x98, 0xfc, 0x1c, 20, 0x9a, 0xfb, 0xf4, 200, 0x99, 0x6f, 0xb9, 0x24, 0x27, 0xae, 0x41, 0xe4, 100, 
            0x9b, 0x93, 0x4c, 0xa4, 0x95, 0x99, 0x1b, 120, 0x52, 0xb8, 0x55
         };
        private static byte[] Sha384EmptyHash = new byte[] { 
            0x38, 0xb0, 0x60, 0xa7, 0x51, 0xac, 150, 0x38, 0x4c, 0xd9, 50, 0x7e, 0xb1, 0xb1, 0xe3, 0x6a, 0x21, 0xfd, 0xb7, 0x11, 20, 
            190, 7, 0x43, 0x4c, 12, 0xc7, 0xbf, 0x63, 0xf6, 0xe1, 0xda, 0x27, 0x4e, 0xde, 0xbf, 0xe7, 0x6f, 0x65, 0xfb, 0xd5, 0x1a, 210, 
            0xf1, 0x48, 0x98, 0xb9, 0x5b
         };
        private static byte[] Sha512EmptyHash = new byte[] { 
            0xcf, 0x83, 0xe1, 0x35, 0x7e, 0xef, 0xb8, 0xbd, 0xf1, 0x54, 40, 80, 0xd6, 0x6d, 0x80, 7, 0xd6, 0x20, 0xe4, 5, 11, 
            0x57, 0x15, 220, 0x83, 0xf4, 0xa9, 0x21, 0xd3, 0x6c, 0xe9, 0xce, 0x47, 0xd0, 0xd1, 60, 0x5d, 0x85, 0xf2, 0xb0, 0xff, 0x83, 
            0x18, 210, 0x87, 0x7e, 0xec, 0x2f, 0x63, 0xb9, 0x31, 0xbd, 0x47, 0x41, 0x7a, 0x81, 0xa5, 0x38, 50, 0x7a, 0xf9, 0x27, 0xda, 
            0x3e
         };
        /// <summary>
        /// DigestInfo prefixes placed before the hash in PKCS#1 v1.5 signature blocks. SignPkcs1
        /// and VerifyPkcs1 require the last byte of the chosen prefix to equal the hash length, so
        /// each prefix is paired with one digest size.
        /// </summary>
        private static byte[] Md2DigestInfo = new byte[] { 
            0x30, 0x20, 0x30, 12, 6, 8, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 2, 2, 5, 0, 4, 0x10
         };
        private static byte[] Md5DigestInfo = new byte[] { 
            0x30, 0x20, 0x30, 12, 6, 8, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 2, 5, 5, 0, 4, 0x10
         };
        private static byte[] Sha1DigestInfo = new byte[] { 
            0x30, 0x21, 0x30, 9, 6, 5, 0x2b, 14, 3, 2, 0x1a, 5, 0, 4, 20
         };
        private static byte[] Sha256DigestInfo = new byte[] { 
            0x30, 0x31, 0x30, 13, 6, 9, 0x60, 0x86, 0x48, 1, 0x65, 3, 4, 2, 1, 5, 
            0, 4, 0x20
         };
        private static byte[] Sha384DigestInfo = new byte[] { 
            0x30, 0x41, 0x30, 13, 6, 9, 0x60, 0x86, 0x48, 1, 0x65, 3, 4, 2, 2, 5, 
            0, 4, 0x30
         };
        private static byte[] Sha512DigestInfo = new byte[] { 
            0x30, 0x51, 0x30, 13, 6, 9, 0x60, 0x86, 0x48, 1, 0x65, 3, 4, 2, 3, 5, 
            0, 4, 0x40
         };
        private static byte[] Sha224DigestInfo = new byte[] { 
            0x30, 0x2d, 0x30, 13, 6, 9, 0x60, 0x86, 0x48, 1, 0x65, 3, 4, 2, 4, 5, 
            0, 4, 0x1c
         };
        private static byte[] Ripemd160DigestInfo = new byte[] { 
            0x30, 0x21, 0x30, 9, 6, 5, 0x2b, 0x24, 3, 2, 1, 5, 0, 4, 20
         };
        /// <summary>
        /// One-byte marker for the DualDigest and MD5SHA1 case. SignPkcs1 and VerifyPkcs1 recognise
        /// it by array reference rather than by content, then write or check no prefix, only a zero
        /// separator before the hash. Its single byte must still equal the hash length.
        /// </summary>
        private static byte[] Md5Sha1Marker = new byte[] { 0x24 };
        /// <summary>
        /// Key material. modulus and publicExponent drive PublicKeyOperation, and privateExponent
        /// is the fallback for PrivateKeyOperation. primeP and exponentP are exported as P and DP
        /// and, with the keyParts values, drive the CRT path. Null means absent, and ResetKey nulls
        /// all of them.
        /// </summary>
        private BigNumber modulus;
        private BigNumber publicExponent;
        private BigNumber privateExponent;
        private BigNumber primeP;
        private BigNumber exponentP;
        /// <summary>
        /// Set by the constructor. When true, ImportParameters rejects a modulus whose bit length
        /// is outside LegalKeySizesValue.
        /// </summary>
        private bool enforceKeySizes;
        /// <summary>
        /// Holds the remaining CRT values under its own member names: ExportParameters maps
        /// InsertCommand to Q, DeleteCommand to DQ and UpdateCommand to InverseQ, and the CRT
        /// arithmetic uses them in those roles.
        /// </summary>
        private ConnectionFacade7.ConfigHolder keyParts;
        /// <summary>
        /// Maps a HashAlgorithm instance to its DigestInfo prefix by testing its runtime type in
        /// turn. DualDigest yields the marker, RIPEMD160 is checked last, and any other type throws
        /// CryptographicException.
        /// </summary>
        private static byte[] GetDigestInfo(HashAlgorithm h)
        {
            byte[] buffer;
            if (h is BlockDigest128)
            {
                buffer = Md5DigestInfo;
            }
            else if (h is Md2Hash)
            {
                buffer = Md2DigestInfo;
            }
            else if (h is Hash160Algorithm)
            {
                buffer = Sha1DigestInfo;
            }
            else if (h is Hash224Algorithm)
            {
                buffer = Sha224DigestInfo;
            }
            else if (h is Hash256Algorithm)
            {
                buffer = Sha256DigestInfo;
            }
            else if (h is Hash384Algorithm)
            {
                buffer = Sha384DigestInfo;
            }
            else if (h is Hash512Algorithm)
            {
                buffer = Sha512DigestInfo;
            }
            else if (h is DualDigest)
            {
                buffer = Md5Sha1Marker;
            }
            else
            {
                if (!(h is RIPEMD160))
                {
                    throw new CryptographicException("Unsupported hash.");
                }
                buffer = Ripemd160DigestInfo;
            }

            return buffer;
        }

        /// <summary>
        /// Name-based counterpart of GetDigestInfo. A non-null name first goes through
        /// EnumParser.TrimText, and null selects the SHA1 prefix. Each known name is tested with
        /// TextHelper2.Matches, and both RIPEMD spellings map to one prefix. MD5SHA1 is tested last
        /// with exact string Equals before anything else throws.
        /// </summary>
        private static byte[] GetDigestInfoByName(string h)
        {
            byte[] buffer;
            if (h != null)
            {
                h = EnumParser.TrimText<string>(h, 611, 618);
            }
            if ((h == null) || TextHelper2.Matches<string, string>(h, "SHA1", 151, 160))
            {
                buffer = Sha1DigestInfo;
            }
            else if (TextHelper2.Matches<string, string>(h, "MD5", 572, 523))
            {
                buffer = Md5DigestInfo;
            }
            else if (TextHelper2.Matches<string, string>(h, "MD2", 1007, 984))
            {
                buffer = Md2DigestInfo;
            }
            else if (TextHelper2.Matches<string, string>(h, "SHA256", 788, 803))
            {
                buffer = Sha256DigestInfo;
            }
            else if (TextHelper2.Matches<string, string>(h, "SHA384", 940, 923))
            {
                buffer = Sha384DigestInfo;
            }
            else if (TextHelper2.Matches<string, string>(h, "SHA512", 1022, 969))
            {
                buffer = Sha512DigestInfo;
            }
            else if (TextHelper2.Matches<string, string>(h, "SHA224", 174, 153))
            {
                buffer = Sha224DigestInfo;
            }
            else if (TextHelper2.Matches<string, string>(h, "RIPEMD160", 922, 941) || TextHelper2.Matches<string, string>(h, "RIPEMD-160", 264, 319))
            {
                buffer = Ripemd160DigestInfo;
            }
            else
            {
                if (!h.Equals("MD5SHA1"))
                {
                    throw new CryptographicException("Unsupported hash.");
                }
                buffer = Md5Sha1Marker;
            }

            return buffer;
        }

        /// <summary>
        /// Accepts a hash name, turned into an instance by CryptoHelper.CreateHashTransform, or a
        /// HashAlgorithm. An instance is returned as the same object, so the caller's object and
        /// its state are used. Null throws ArgumentNullException and any other type throws
        /// ArgumentException.
        /// </summary>
        private static HashAlgorithm GetHashAlgorithm(object h)
        {

            HashAlgorithm halg;
            if (null == h)
            {
                throw new ArgumentNullException("halg");
            }
            if (h is string)
            {
                halg = (HashAlgorithm)CryptoHelper.CreateHashTransform((string)h);
            }
            else
            {
                if (!(h is HashAlgorithm))
                {
                    throw new ArgumentException("RSA requires a hash.");
                }
                halg = (HashAlgorithm)h;
            }

            return halg;
        }
        /// <summary>
        /// The default instance does not enforce key sizes on import.
        /// </summary>
        public RsaOaepProvider() : this(false) { }
        /// <summary>
        /// Starts with no key: every key field stays null until ImportParameters or lazy generation
        /// fills it. Legal sizes are 384 to 4096 bits in steps of 8. The default KeySizeValue of
        /// 1024 also sets the size of generated keys.
        /// </summary>
        public RsaOaepProvider(bool h)
        {

            this.keyParts = new ConnectionFacade7.ConfigHolder();
            this.modulus = null;
            this.publicExponent = null;
            this.privateExponent = null;
            this.primeP = null;
            this.keyParts.InsertCommand = null;
            this.keyParts.UpdateCommand = null;
            this.exponentP = null;
            this.keyParts.DeleteCommand = null;
            this.enforceKeySizes = false;
            this.enforceKeySizes = h;
            this.LegalKeySizesValue = new KeySizes[] { new KeySizes(0x180, 0x1000, 8) };
            this.KeySizeValue = 0x400;
        }
        /// <summary>
        /// Raw public operation. It builds a positive BigNumber from h, raises it to publicExponent
        /// mod modulus, and left-pads the result with zeros to KeySizeValue/8 bytes. Example: with
        /// a 1024-bit key, a 127-byte result gets one leading zero to make 128; longer results are
        /// returned unchanged.
        /// </summary>
        private byte[] PublicKeyOperation(byte[] h)
        {
            byte[] buffer;
            if ((this.modulus == null) || (this.publicExponent == null))
            {
                throw new CryptographicException("RSA parameters not set (public key data missing).");
            }
            BigNumber value = new BigNumber(1, h);
            byte[] src = CryptoHelper.ToUnsignedBytes(value.ModPow(this.publicExponent, this.modulus));
            if (src.Length < (this.KeySizeValue / 8))
            {
                byte[] dst = new byte[this.KeySizeValue / 8];
                NetworkHelper.CopyBuffer(src, 0, dst, dst.Length - src.Length, src.Length);
                src = dst;
            }
            buffer = src;

            return buffer;
        }

        /// <summary>
        /// Raw private operation. It needs either privateExponent with modulus, or primeP with Q
        /// and InverseQ. The CRT path runs only when exponentP and DQ are present too; otherwise it
        /// falls back to privateExponent and throws if that is missing.
        /// </summary>
        private byte[] PrivateKeyOperation(byte[] h)
        {
            byte[] bytes;
            if (!(((this.privateExponent != null) && (this.modulus != null)) || ((this.primeP != null) && (this.keyParts.InsertCommand != null) && (this.keyParts.UpdateCommand != null))))
            {
                throw new CryptographicException("RSA parameters not set (private key data missing).");
            }
            BigNumber value = new BigNumber(1, h);
            if ((this.exponentP == null) || (this.keyParts.DeleteCommand == null) || (this.primeP == null) || (this.keyParts.InsertCommand == null) || (this.keyParts.UpdateCommand == null))
            {
                if ((this.privateExponent == null) || (this.modulus == null))
                {
                    throw new CryptographicException("RSA parameters not set (private key data missing).");
                }
                bytes = value.ModPow(this.privateExponent, this.modulus).ToByteArray();
            }
            else
            {
                // CRT recombination: m = mq + q·((mp − mq)·qInv mod p). Example with p=5, q=3, d=3
                // (so dP=3, dQ=1, qInv=2) and input 7: mp=343 mod 5=3, mq=7 mod 3=1, (3−1)·2 mod
                // 5=4, and m=1+3·4=13, which equals 7³ mod 15.
                BigNumber resultP = value.ModPow(this.exponentP, this.primeP);
                BigNumber resultQ = value.ModPow(this.keyParts.DeleteCommand, this.keyParts.InsertCommand);
                BigNumber difference = resultP.Subtract(resultQ);
                BigNumber factor = difference.Multiply(this.keyParts.UpdateCommand).Mod(this.primeP);
                BigNumber product = this.keyParts.InsertCommand.Multiply(factor);
                BigNumber result = resultQ.Add(product);
                bytes = result.ToByteArray();
            }
            // ToByteArray output may start with a zero byte, and one such byte is dropped. The
            // result can be shorter than the key length; callers pad or align it themselves.
            if (bytes[0] == 0)
            {
                byte[] trimmed = new byte[bytes.Length - 1];
                Array.Copy(bytes, 1, trimmed, 0, trimmed.Length);
                bytes = trimmed;
            }

            return bytes;
        }

        /// <summary>
        /// OAEP decoding. h is the ciphertext, k the label, and r an optional string handed to
        /// mgf.o. n is an optional hash name or instance; when it is null, hashLength stays 20 and
        /// a non-empty label is hashed with SHA1. The key must hold at least 2·hashLength+2 bytes,
        /// so a 20-byte hash needs 42.
        /// </summary>
        internal byte[] DecryptOaep(byte[] h, byte[] k, object n, string r)
        {
            if (h == null)
            {
                throw new ArgumentNullException("rgb");
            }
            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int hashLength = 20;
            HashAlgorithm halg = null;
            if (n != null)
            {
                halg = GetHashAlgorithm(n);
                hashLength = CryptoHelper.GetHashSize(halg) / 8;
            }
            int keyLength = (this.modulus.BitLength() + 7) / 8;
            if (keyLength < ((2 * hashLength) + 2))
            {
                throw new CryptographicException("RSA key too short.");
            }
            // The private result is right-aligned into a keyLength buffer. encoded[0] is the
            // leading byte, encoded[1..hashLength] the masked seed, and the rest the masked data
            // block.
            byte[] decrypted = this.PrivateKeyOperation(h);
            if (decrypted.Length > keyLength)
            {
                throw new CryptographicException("Invalid cipher text length.");
            }
            byte[] encoded = new byte[keyLength];
            Array.Copy(decrypted, 0, encoded, keyLength - decrypted.Length, decrypted.Length);
            MaskGenerationFunction mgf = new MaskGenerationFunction();
            // Only a non-empty r is passed to mgf.o. Any exception from that call is caught and
            // discarded, so decoding continues with mgf as constructed.
            if (EncodingHelper.IsNullOrEmpty(r) == false)
            {
                try
                {
                    mgf.o(r);
                }
                catch (Exception)
                {
                }
            }
            // Unmasking reverses EncryptOaep. The array returned by mgf.u over the masked data
            // block is XORed onto the seed bytes. Then the array returned by mgf.u over the
            // recovered seed is XORed onto the data block.
            byte[] dataBlock = new byte[(keyLength - hashLength) - 1];
            Array.Copy(encoded, hashLength + 1, dataBlock, 0, (keyLength - hashLength) - 1);
            byte[] seedMask = mgf.u(dataBlock, hashLength);
            byte[] seed = new byte[hashLength];
            for (int i = 0; i < hashLength; i++)
            {
                seed[i] = (byte)(encoded[i + 1] ^ seedMask[i]);
            }
            byte[] blockMask = mgf.u(seed, dataBlock.Length);
            for (int j = 0; j < dataBlock.Length; j++)
            {
                dataBlock[j] = (byte)(dataBlock[j] ^ blockMask[j]);
            }
            // Errors are collected with OR into invalid instead of returning early. The leading
            // byte must be zero, the first hashLength block bytes must equal the label hash, and
            // the first non-zero byte after them must be 1. One exception is thrown, after all
            // checks.
            int invalid = encoded[0];
            byte[] labelHash = null;
            // Null and empty labels are treated alike and use the stored table for this hash
            // length. A non-empty label is hashed with halg, or with a new SHA1 when no hash was
            // given.
            if ((k == null) || (k.Length == 0))
            {
                if (hashLength == 20)
                {
                    labelHash = Sha1EmptyHash;
                }
                else if (hashLength == 0x1c)
                {
                    labelHash = Sha224EmptyHash;
                }
                else if (hashLength == 0x20)
                {
                    labelHash = Sha256EmptyHash;
                }
                else if (hashLength == 0x30)
                {
                    labelHash = Sha384EmptyHash;
                }
                else if (hashLength == 0x40)
                {
                    labelHash = Sha512EmptyHash;
                }
                else
                {
                    labelHash = Sha1EmptyHash;
                }
            }
            else if (halg != null)
            {
                labelHash = halg.ComputeHash(k);
            }
            else
            {
                using (HashAlgorithm sha1 = SHA1.Create())
                {
                    labelHash = sha1.ComputeHash(k);
                }
            }
            for (int m = 0; m < hashLength; m++)
            {
                invalid |= dataBlock[m] ^ labelHash[m];
            }
            // Skips the zero padding. The loop stops at dataBlock.Length−1 at most, so
            // dataBlock[index] stays in range. Example: with keyLength 128 and hashLength 20 the
            // block is 107 bytes and index ends between 20 and 106.
            int index = hashLength;
            while (index < (keyLength - hashLength) - 2)
            {
                if (dataBlock[index] != 0)
                {
                    break;
                }
                index++;
            }
            invalid |= dataBlock[index] ^ 1;
            if (invalid != 0)
            {
                throw new CryptographicException("Invalid cipher text length.");
            }
            // The message is everything after the 1 byte, and it can be empty.
            index++;
            byte[] dst = new byte[dataBlock.Length - index];
            Array.Copy(dataBlock, index, dst, 0, dataBlock.Length - index);
            return dst;
        }

        /// <summary>
        /// PKCS#1 v1.5 decryption. The decrypted integer has no leading zero byte, so the returned
        /// bytes start at the type byte 2. The scan then looks for the first zero separator. index
        /// below 9 (fewer than 8 padding bytes) or no separator both fail. Example: 02, 8 random
        /// bytes, 00, then two message bytes gives index 9 and returns those 2 bytes.
        /// </summary>
        internal byte[] DecryptPkcs1(byte[] h)
        {
            if (h == null)
            {
                throw new ArgumentNullException("rgb");
            }
            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int keyLength = (this.modulus.BitLength() + 7) / 8;
            if (keyLength < 11)
            {
                throw new CryptographicException("RSA key too short to decrypt message.");
            }
            byte[] buffer = this.PrivateKeyOperation(h);
            bool invalid = (buffer.Length == 0) || (buffer.Length > keyLength) || (buffer[0] != 2);
            int index = 1;
            while ((index < buffer.Length) && (buffer[index] != 0))
            {
                index++;
            }
            if ((index < 9) || (index >= buffer.Length))
            {
                invalid = true;
            }
            if (invalid)
            {
                throw new CryptographicException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
            }
            byte[] dst = new byte[(buffer.Length - index) - 1];
            Array.Copy(buffer, index + 1, dst, 0, dst.Length);
            return dst;
        }

        /// <summary>
        /// Decrypts with the default hash, no label and no mgf setting. k selects OAEP when true
        /// and PKCS#1 v1.5 otherwise.
        /// </summary>
        public byte[] Decrypt(byte[] h, bool k)
        {
            byte[] buffer = this.DecryptWithLabel(h, k, null, null, null);
            return buffer;
        }

        /// <summary>
        /// n is the OAEP label, r the hash name or instance, and s the string given to mgf.o. None
        /// of these is used on the PKCS#1 v1.5 path.
        /// </summary>
        public byte[] DecryptWithLabel(byte[] h, bool k, byte[] n, object r, string s)
        {
            byte[] buffer;
            if (k)
            {
                buffer = DecryptOaep(h, n, r, s);
            }
            else
            {
                buffer = DecryptPkcs1(h);
            }
            return buffer;
        }

        /// <summary>
        /// This raw-value hook of the base class removes PKCS#1 v1.5 padding rather than returning
        /// the bare RSA result.
        /// </summary>
        public override byte[] DecryptValue(byte[] h)
        {
            byte[] buffer = DecryptPkcs1(h);
            return buffer;
        }

        /// <summary>
        /// OAEP encoding followed by the public operation. h is the message, k optional filler
        /// copied into the zero padding (callers here pass null), and n the seed's random source. r
        /// is the label, s the hash and t the mgf setting. The message limit is keyLength −
        /// 2·hashLength − 2, so a 128-byte key with a 20-byte hash allows 86 bytes.
        /// </summary>
        internal byte[] EncryptOaep(byte[] h, byte[] k, RandomNumberGenerator n, byte[] r, object s, string t)
        {
            if (h == null)
            {
                throw new ArgumentNullException("rgb");
            }
            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int hashLength = 20;
            HashAlgorithm halg = null;
            if (s != null)
            {
                halg = GetHashAlgorithm(s);
                hashLength = CryptoHelper.GetHashSize(halg) / 8;
            }
            int keyLength = (this.modulus.BitLength() + 7) / 8;
            if (h.Length > (((keyLength - (2 * hashLength)) - 2)))
            {
                throw new CryptographicException("Message too long.");
            }
            // The data block is labelHash, then count padding bytes, then 1, then the message. Its
            // length keyLength − hashLength − 1 equals hashLength + count + 1 + message length.
            // Example: keyLength 128, hashLength 20 and a 10-byte message give count 76 and a
            // 107-byte block.
            byte[] dataBlock = new byte[(keyLength - hashLength) - 1];
            byte[] labelHash = null;
            if ((r == null) || (r.Length == 0))
            {
                if (hashLength == 20)
                {
                    labelHash = Sha1EmptyHash;
                }
                else if (hashLength == 0x1c)
                {
                    labelHash = Sha224EmptyHash;
                }
                else if (hashLength == 0x20)
                {
                    labelHash = Sha256EmptyHash;
                }
                else if (hashLength == 0x30)
                {
                    labelHash = Sha384EmptyHash;
                }
                else if (hashLength == 0x40)
                {
                    labelHash = Sha512EmptyHash;
                }
                else
                {
                    labelHash = Sha1EmptyHash;
                }
            }
            else if (halg != null)
            {
                labelHash = halg.ComputeHash(r);
            }
            else
            {
                using (HashAlgorithm sha1 = SHA1.Create())
                {
                    labelHash = sha1.ComputeHash(r);
                }
            }
            int dstOffset = 0;
            Array.Copy(labelHash, 0, dataBlock, dstOffset, labelHash.Length);
            dstOffset += hashLength;
            int count = (((keyLength - h.Length) - (2 * hashLength)) - 2);
            // When k is given, up to count of its bytes are copied into the padding, and any bytes
            // not filled stay zero.
            if ((count > 0) && (k != null))
            {
                if (k.Length <= count)
                {
                    Array.Copy(k, 0, dataBlock, dstOffset, k.Length);
                }
                else
                {
                    Array.Copy(k, 0, dataBlock, dstOffset, count);
                }
            }
            dstOffset += count;
            dataBlock[dstOffset++] = 1;
            Array.Copy(h, 0, dataBlock, dstOffset, h.Length);
            MaskGenerationFunction mgf = new MaskGenerationFunction();
            // Exceptions from mgf.o are swallowed, so encoding continues with mgf as constructed.
            if (EncodingHelper.IsNullOrEmpty(t) == false)
            {
                try
                {
                    mgf.o(t);
                }
                catch (Exception)
                {
                }
            }
            // Masking order: a fresh random seed of hashLength bytes, then the mgf.u output over
            // the seed XORed into the data block, then the mgf.u output over the masked block
            // XORed into the seed. DecryptOaep undoes these steps in reverse.
            byte[] seed = CryptoHelper.GetRandomBytes(n, hashLength);
            byte[] blockMask = mgf.u(seed, dataBlock.Length);
            for (int i = 0; i < dataBlock.Length; i++)
            {
                dataBlock[i] = (byte)(dataBlock[i] ^ blockMask[i]);
            }
            byte[] seedMask = mgf.u(dataBlock, hashLength);
            for (int j = 0; j < hashLength; j++)
            {
                seed[j] = (byte)(seed[j] ^ seedMask[j]);
            }
            // encoded[0] is left zero, followed by the masked seed and the masked block, which
            // together fill exactly keyLength bytes.
            byte[] encoded = new byte[keyLength];
            Array.Copy(seed, 0, encoded, 1, hashLength);
            Array.Copy(dataBlock, 0, encoded, hashLength + 1, dataBlock.Length);
            byte[] result = this.PublicKeyOperation(encoded);
            return result;
        }
        /// <summary>
        /// PKCS#1 v1.5 encryption block: 00, 02, non-zero random padding, 00, message. The
        /// keyLength − 11 limit keeps at least 8 padding bytes. Example: a 128-byte key and 20-byte
        /// message put padding at indices 2 to 106, the zero separator at 107 and the message at
        /// 108 to 127.
        /// </summary>
        internal byte[] EncryptPkcs1(byte[] h, RandomNumberGenerator k)
        {
            if (h == null)
            {
                throw new ArgumentNullException("rgb");
            }
            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int keyLength = (this.modulus.BitLength() + 7) / 8;
            if (h.Length > (keyLength - 11))
            {
                throw new CryptographicException("Message too long.");
            }
            byte[] src = new byte[keyLength];
            src[1] = 2;
            CryptoHelper.FillRandomRange(src, 2, keyLength - h.Length - 3);
            // Any random zero in the padding becomes 1, since DecryptPkcs1 would read a zero there
            // as the separator.
            for (int i = 2; i < ((keyLength - h.Length) - 1); i++)
            {
                if (src[i] == 0)
                {
                    src[i] = 1;
                }
            }
            Array.Copy(h, 0, src, keyLength - h.Length, h.Length);
            byte[] buffer = this.PublicKeyOperation(src);
            return buffer;
        }

        /// <summary>
        /// Encrypts with the default hash and no label. k selects OAEP when true.
        /// </summary>
        public byte[] Encrypt(byte[] h, bool k)
        {
            byte[] buffer = this.EncryptWithLabel(h, k, null, null, null);
            return buffer;
        }

        /// <summary>
        /// Each call creates its own RNGCryptoServiceProvider for the OAEP seed or the padding
        /// bytes. n is the label, r the hash and s the mgf setting, used only when k is true.
        /// </summary>
        public byte[] EncryptWithLabel(byte[] h, bool k, byte[] n, object r, string s)
        {
            byte[] buffer;
            if (k)
            {
                buffer = this.EncryptOaep(h, null, new RNGCryptoServiceProvider(), n, r, s);
            }
            else
            {
                buffer = this.EncryptPkcs1(h, new RNGCryptoServiceProvider());
            }
            return buffer;
        }


        /// <summary>
        /// Raw-value hook of the base class; here it adds PKCS#1 v1.5 padding before the public
        /// operation.
        /// </summary>
        public override byte[] EncryptValue(byte[] h)
        {
            byte[] buffer = this.EncryptPkcs1(h, new RNGCryptoServiceProvider());
            return buffer;
        }

        /// <summary>
        /// With no key set and k false, GenerateKeyPair creates one first. With k true,
        /// ExportParameters is reached without a key and creates one through GenerateKey instead. h
        /// selects whether private parts are included.
        /// </summary>
        public RSAParameters ExportKeyParameters(bool h, bool k)
        {
            if ((this.modulus == null) && (k == false))
            {
                this.GenerateKeyPair();
            }
            RSAParameters parameters = this.ExportParameters(h);
            return parameters;
        }

        /// <summary>
        /// Generates a key lazily if none is set, so exporting from an empty instance yields a new
        /// key rather than throwing. The modulus and exponent are always filled. With h true the
        /// private and CRT values are added, each converted by CryptoHelper.ToUnsignedBytes.
        /// </summary>
        public override RSAParameters ExportParameters(bool h)
        {
            if (this.modulus == null)
            {
                this.GenerateKey();
            }
            RSAParameters parameters = new RSAParameters();
            parameters.Modulus = CryptoHelper.ToUnsignedBytes(this.modulus);
            parameters.Exponent = CryptoHelper.ToUnsignedBytes(this.publicExponent);
            if (h)
            {
                parameters.P = CryptoHelper.ToUnsignedBytes(this.primeP);
                parameters.Q = CryptoHelper.ToUnsignedBytes(this.keyParts.InsertCommand);
                parameters.DP = CryptoHelper.ToUnsignedBytes(this.exponentP);
                parameters.DQ = CryptoHelper.ToUnsignedBytes(this.keyParts.DeleteCommand);
                parameters.InverseQ = CryptoHelper.ToUnsignedBytes(this.keyParts.UpdateCommand);
                parameters.D = CryptoHelper.ToUnsignedBytes(this.privateExponent);
            }

            return parameters;
        }

        /// <summary>
        /// The checks here run before any field is assigned. The modulus is required and non-zero,
        /// and at least one of Exponent and D is required. Any exponent given must be non-zero, and
        /// with enforceKeySizes the modulus bit length must be legal.
        /// </summary>
        public override void ImportParameters(RSAParameters h)
        {
            BigNumber newModulus = null;
            BigNumber newExponent = null;
            BigNumber newPrivateExponent = null;
            if (h.Modulus == null)
            {
                throw new CryptographicException("Missing RSA parameter: Modulus.");
            }
            newModulus = new BigNumber(1, h.Modulus);
            if (ConnectionFacade5.ValuesEqual<object, object>(newModulus, BigNumber.Zero, 945, 1000))
            {
                throw new CryptographicException("Invalid RSA parameter: Modulus cannot be zero.");
            }
            if ((h.Exponent == null) && (h.D == null))
            {
                throw new CryptographicException("Missing RSA parameters: Public or Private exponent must be present.");
            }
            if (h.Exponent != null)
            {
                newExponent = new BigNumber(1, h.Exponent);
                if (ConnectionFacade5.ValuesEqual<object, object>(newExponent, BigNumber.Zero, 558, 631))
                {
                    throw new CryptographicException("Invalid RSA parameter: Exponent cannot be zero.");
                }
            }
            if (h.D != null)
            {
                newPrivateExponent = new BigNumber(1, h.D);
                if (ConnectionFacade5.ValuesEqual<object, object>(newPrivateExponent, BigNumber.Zero, 467, 394))
                {
                    throw new CryptographicException("Invalid RSA paramete: D cannot be zero.");
                }
            }
            if ((this.enforceKeySizes == true) && (CryptoHelper.IsValidKeySize(this.LegalKeySizesValue, newModulus.BitLength()) == false))
            {
                CryptoHelper.ThrowInvalidKeySize(this.LegalKeySizesValue);
            }
            // KeySizeValue follows the imported modulus bit length, which then sets the output
            // padding in PublicKeyOperation.
            this.KeySizeValue = newModulus.BitLength();
            this.modulus = newModulus;
            this.publicExponent = newExponent;
            this.privateExponent = newPrivateExponent;
            // All CRT values are cleared first, so nothing from a previous key survives when the
            // new parameters omit them.
            this.primeP = (this.keyParts.InsertCommand = (this.keyParts.UpdateCommand = (this.exponentP = null)));
            this.keyParts.DeleteCommand = null;
            if ((h.P != null) && (h.P.Length > 0))
            {
                this.primeP = new BigNumber(1, h.P);
            }
            if ((h.Q != null) && (h.Q.Length > 0))
            {
                this.keyParts.InsertCommand = new BigNumber(1, h.Q);
            }
            // Missing CRT values are derived where possible: DP = D mod (P−1), DQ = D mod (Q−1)
            // and InverseQ = Q⁻¹ mod P. Empty arrays count as missing. Example: D=3, P=5 and Q=3
            // give DP=3, DQ=1 and InverseQ=2.
            if ((h.DP != null) && (h.DP.Length > 0))
            {
                this.exponentP = new BigNumber(1, h.DP);
            }
            else if ((this.privateExponent != null) && (null != this.primeP))
            {
                this.exponentP = this.privateExponent.Mod(this.primeP.Subtract(BigNumber.One));
            }

            if ((h.DQ != null) && (h.DQ.Length > 0))
            {
                this.keyParts.DeleteCommand = new BigNumber(1, h.DQ);
            }
            else if ((null != this.privateExponent) && (null != this.keyParts.InsertCommand))
            {
                this.keyParts.DeleteCommand = this.privateExponent.Mod(this.keyParts.InsertCommand.Subtract(BigNumber.One));
            }
            if ((h.InverseQ != null) && (h.InverseQ.Length > 0))
            {
                this.keyParts.UpdateCommand = new BigNumber(1, h.InverseQ);
            }
            else if ((null != this.primeP) && (null != this.keyParts.InsertCommand))
            {
                this.keyParts.UpdateCommand = this.keyParts.InsertCommand.ModInverse(this.primeP);
            }
        }

        /// <summary>
        /// PKCS#1 v1.5 signature block: 00, 01, 0xFF padding, 00, DigestInfo prefix, hash. h is the
        /// hash and k the prefix, whose last byte must equal h.Length, and the key must hold prefix
        /// + hash + 11 bytes. Example: a 128-byte key, 15-byte prefix and 20-byte hash give
        /// prefixOffset 93, 0xFF at 2 to 91, zero at 92, prefix at 93 to 107 and hash at 108 to
        /// 127.
        /// </summary>
        private byte[] SignPkcs1(byte[] h, byte[] k)
        {
            if (h == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (h.Length != k[k.Length - 1])
            {
                throw new CryptographicException("Hash size invalid.");
            }
            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int keyLength = (this.modulus.BitLength() + 7) / 8;
            if (keyLength < (((k.Length + h.Length) + 11)))
            {
                throw new CryptographicException("RSA key too short to sign message.");
            }
            byte[] buffer = new byte[keyLength];
            buffer[1] = 1;
            if (k != Md5Sha1Marker)
            {
                int prefixOffset = (keyLength - k.Length) - h.Length;
                for (int i = 2; i < (prefixOffset - 1); i++)
                {
                    buffer[i] = 0xff;
                }
                Array.Copy(k, 0, buffer, prefixOffset, k.Length);
                Array.Copy(h, 0, buffer, prefixOffset + k.Length, h.Length);
            }
            else
            {
                // For the marker no prefix is written. 0xFF fills indices 2 to keyLength −
                // h.Length − 2, a zero follows, and the hash ends the block.
                int paddingLength = (keyLength - h.Length) - 3;
                for (int j = 2; j < (paddingLength + 2); j++)
                {
                    buffer[j] = 0xff;
                }
                Array.Copy(h, 0, buffer, paddingLength + 3, h.Length);
            }
            // The signature is left-padded to the full key length because PrivateKeyOperation can
            // return fewer bytes.
            byte[] signature = this.PrivateKeyOperation(buffer);
            byte[] result = this.PadToLength(signature, keyLength);
            return result;
        }

        /// <summary>
        /// Left-pads h with zeros to k bytes. Input already k bytes or longer is returned as the
        /// same array.
        /// </summary>
        private byte[] PadToLength(byte[] h, int k)
        {
            byte[] src;
            if (h.Length >= k)
            {
                src = h;
            }
            else
            {
                byte[] dst = new byte[k];
                Array.Copy(h, 0, dst, k - h.Length, h.Length);
                src = dst;
            }

            return src;
        }

        /// <summary>
        /// PSS signing. n, the mgf setting, must be non-empty as measured by
        /// EncodeStream.GetStringLength. The block is encoded for modulus bits − 1, run through the
        /// private operation and padded to the key's byte length.
        /// </summary>
        private byte[] SignPss(byte[] h, object k, string n, int r, RandomNumberGenerator s)
        {
            if ((n == null) || (EncodeStream.GetStringLength<string>(n, 358, 337) == 0))
            {
                throw new ArgumentNullException("mgf1HashAlg");
            }
            if (h == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            byte[] src = this.EncodePss(h, k, n, this.modulus.BitLength() - 1, r, s);
            byte[] signature = this.PrivateKeyOperation(src);
            int keyLength = (this.modulus.BitLength() + 7) / 8;
            byte[] dst = this.PadToLength(signature, keyLength);
            return dst;
        }
        /// <summary>
        /// PSS encoding. r is the encoded bit count, s the salt length (negative means k's hash
        /// size), and t the random source. emLen = (r+7)/8 must hold hash + salt + 2 bytes. The
        /// hashed input is 8 zero bytes, h, then the salt, fed block by block to halg and read back
        /// from halg.Hash.
        /// </summary>
        private byte[] EncodePss(byte[] h, object k, string n, int r, int s, RandomNumberGenerator t)
        {
            HashAlgorithm halg = GetHashAlgorithm(k);
            int encodedLength = (r + 7) / 8;
            if (s < 0)
            {
                s = (CryptoHelper.GetHashSize(halg) / 8);
            }
            if (encodedLength < (((h.Length + s) + 2)))
            {
                throw new CryptographicException("RSA key too short to sign message.");
            }
            byte[] salt = new byte[0];
            if (s > 0)
            {
                salt = CryptoHelper.GetRandomBytes(t, s);
            }
            byte[] hash = new byte[h.Length];
            byte[] zeros = new byte[8];
            halg.TransformBlock(zeros, 0, zeros.Length, hash, 0);
            halg.TransformBlock(h, 0, h.Length, hash, 0);
            halg.TransformFinalBlock(salt, 0, salt.Length);
            hash = halg.Hash;
            // Layout: a masked block of emLen − h.Length − 1 bytes, then the hash, then 0xBC.
            // Unmasked, the block is zeros, a 1 at blockLength − s − 1, then the salt. Example: a
            // 1024-bit modulus with 32-byte hash and salt gives emLen 128, blockLength 95, the 1
            // at index 62 and the salt at 63 to 94.
            int blockLength = (encodedLength - h.Length) - 1;
            MaskGenerationFunction mgf = new MaskGenerationFunction();
            // Exceptions from mgf.o are caught and discarded, so encoding continues with mgf as
            // constructed.
            try
            {
                mgf.o(n);
            }
            catch (Exception)
            {
            }
            byte[] blockMask = mgf.u(hash, blockLength);
            byte[] dataBlock = new byte[blockLength];
            dataBlock[(blockLength - s) - 1] = 1;
            Array.Copy(salt, 0, dataBlock, blockLength - s, s);
            for (int i = 0; i < blockLength; i++)
            {
                dataBlock[i] = (byte)(dataBlock[i] ^ blockMask[i]);
            }
            // Clears the first-byte bits that lie above r bits. Example: a 1024-bit modulus gives
            // usedBits (1023 & 7) = 7 and mask 0x7F. When usedBits is 0 the byte is kept whole.
            int usedBits = (this.modulus.BitLength() - 1) & 7;
            if (usedBits > 0)
            {
                dataBlock[0] = (byte)(dataBlock[0] & (0xff >> (8 - usedBits)));
            }
            byte[] encoded = new byte[(blockLength + hash.Length) + 1];
            Array.Copy(dataBlock, 0, encoded, 0, blockLength);
            Array.Copy(hash, 0, encoded, blockLength, hash.Length);
            encoded[encoded.Length - 1] = 0xbc;
            return encoded;
        }

        /// <summary>
        /// Hashes h with the given algorithm and signs with PKCS#1 v1.5, using the prefix that
        /// matches the algorithm's type.
        /// </summary>
        public byte[] SignHash(byte[] h, object k)
        {
            HashAlgorithm halg = GetHashAlgorithm(k);
            byte[] buffer = this.SignPkcs1(halg.ComputeHash(h), GetDigestInfo(halg));
            return buffer;
        }

        /// <summary>
        /// PKCS#1 v1.5 signature over h[k..k+n), via SignBufferInternal with PSS off. The empty mgf
        /// string and zero salt are unused on that path.
        /// </summary>
        public byte[] SignBufferDefault(byte[] h, int k, int n, object r)
        {
            byte[] buffer = this.SignBufferInternal(h, k, n, r, false, "", 0);
            return buffer;
        }
        /// <summary>
        /// Like SignBufferDefault, but s selects PSS with t as the mgf setting and salt length −1,
        /// which EncodePss turns into the hash size.
        /// </summary>
        public byte[] SignBuffer(byte[] h, int k, int n, object r, bool s, string t)
        {
            byte[] buffer = this.SignBufferInternal(h, k, n, r, s, t, -1);
            return buffer;
        }
        /// <summary>
        /// Hashes the slice once, then hands the digest to SignPss or to SignPkcs1 with the type's
        /// prefix. For PSS, r is passed on too, so EncodePss resolves the hash again from the same
        /// object.
        /// </summary>
        public byte[] SignBufferInternal(byte[] h, int k, int n, object r, bool s, string t, int u)
        {
            HashAlgorithm halg = GetHashAlgorithm(r);
            byte[] buffer;
            if (s)
            {
                buffer = SignPss(halg.ComputeHash(h, k, n), r, t, u, new RNGCryptoServiceProvider());
            }
            else
            {
                buffer = this.SignPkcs1(halg.ComputeHash(h, k, n), GetDigestInfo(halg));
            }
            return buffer;
        }

        /// <summary>
        /// Hashes the whole stream with ComputeHash. An IOException during reading is rethrown as
        /// CryptographicException; other exceptions pass through.
        /// </summary>
        public byte[] SignStream(Stream h, object k)
        {
            HashAlgorithm algorithm = GetHashAlgorithm(k);
            byte[] buffer;
            try
            {
                buffer = this.SignPkcs1(algorithm.ComputeHash(h), GetDigestInfo(algorithm));
            }
            catch (IOException)
            {
                throw new CryptographicException("Cannot read from input stream.");
            }

            return buffer;
        }
        /// <summary>
        /// h must already be a hash. k names it and picks the prefix, with null meaning SHA1.
        /// </summary>
        public byte[] SignHashByName(byte[] h, string k)
        {
            byte[] buffer = this.SignPkcs1(h, GetDigestInfoByName(k));
            return buffer;
        }

        /// <summary>
        /// With n true, k names the hash for PSS, r is the mgf setting and s the salt length.
        /// Otherwise k picks the v1.5 prefix and r and s are ignored.
        /// </summary>
        public byte[] SignHashWithOptions(byte[] h, string k, bool n, string r, int s)
        {
            byte[] buffer;
            if (n)
            {
                buffer = SignPss(h, k, r, s, new RNGCryptoServiceProvider());
            }
            else
            {
                buffer = this.SignPkcs1(h, GetDigestInfoByName(k));
            }
            return buffer;
        }

        /// <summary>
        /// Checks the arguments and requires the signature to be exactly the key's byte length. It
        /// then runs the public operation, pads the result to that length and decodes it as PSS for
        /// modulus bits − 1.
        /// </summary>
        private bool VerifyPssHash(byte[] h, object k, string n, byte[] r, int s)
        {
            if (h == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (r == null)
            {
                throw new ArgumentNullException("rgbSignature");
            }
            if ((n == null) || (EncodeStream.GetStringLength<string>(n, 496, 455) == 0))
            {
                throw new ArgumentNullException("mgf1HashAlg");
            }
            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int keyLength = (this.modulus.BitLength() + 7) / 8;
            if (r.Length != keyLength)
            {
                throw new CryptographicException("Invalid signature.");
            }
            byte[] src = this.PublicKeyOperation(r);
            bool flag = this.VerifyPss(h, PadToLength(src, keyLength), k, n, this.modulus.BitLength() - 1, s);
            return flag;
        }
        /// <summary>
        /// PSS decoding mirrors EncodePss and returns false on a mismatch rather than throwing. It
        /// fails on a block too small for hash + salt + 2 or a last byte that is not 0xBC. It also
        /// fails on bits set above usedBits in the first byte, no 1 after the zero run, a wrong
        /// salt length, or a recomputed hash that differs.
        /// </summary>
        private bool VerifyPss(byte[] h, byte[] k, object n, string r, int s, int t)
        {
            HashAlgorithm halg = GetHashAlgorithm(n);
            int hashLength = h.Length;
            int encodedLength = (s + 7) / 8;
            if (t < 0)
            {
                t = CryptoHelper.GetHashSize(halg) / 8;
            }
            if (encodedLength < ((h.Length + t) + 2))
            {
                return false;
            }
            if (k[k.Length - 1] != 0xbc)
            {
                return false;
            }
            int usedBits = (this.modulus.BitLength() - 1) & 7;
            // 0xFF << usedBits selects the first-byte bits that must be clear. With usedBits 7
            // only bit 7 is tested; with usedBits 0 the whole byte must be zero.
            if ((k[0] & (0xff << usedBits)) != 0)
            {
                return false;
            }
            int blockLength = (encodedLength - hashLength) - 1;
            byte[] maskedBlock = new byte[blockLength];
            byte[] hash = new byte[hashLength];
            Array.Copy(k, 0, maskedBlock, 0, maskedBlock.Length);
            Array.Copy(k, maskedBlock.Length, hash, 0, hashLength);
            MaskGenerationFunction mgf = new MaskGenerationFunction();
            try
            {
                mgf.o(r);
            }
            catch (Exception)
            {
            }
            byte[] blockMask = mgf.u(hash, blockLength);
            byte[] dataBlock = new byte[blockLength];
            for (int i = 0; i < blockLength; i++)
            {
                dataBlock[i] = (byte)(maskedBlock[i] ^ blockMask[i]);
            }
            if (usedBits > 0)
            {
                dataBlock[0] = (byte)(dataBlock[0] & (0xff >> (8 - usedBits)));
            }
            // Skips zeros but stops at the last index, so dataBlock[index] stays in range. The
            // byte reached must be the 1 separator.
            int index = 0;
            while ((dataBlock[index] == 0) && (index < (blockLength - 1)))
            {
                index++;
            }
            if (dataBlock[index++] != 1)
            {
                return false;
            }
            // A positive expected salt length must match exactly. With t 0, any remainder after
            // the separator is accepted and no salt is read.
            if ((t > 0) && ((blockLength - index) != t))
            {
                return false;
            }
            byte[] salt = new byte[t];
            Array.Copy(dataBlock, blockLength - t, salt, 0, t);
            byte[] zeros = new byte[8];
            byte[] computed = new byte[hashLength];
            // halg is reset before the 8 zero bytes, h and the salt are hashed again for
            // comparison with the stored hash.
            halg.Initialize();
            halg.TransformBlock(zeros, 0, zeros.Length, computed, 0);
            halg.TransformBlock(h, 0, h.Length, computed, 0);
            halg.TransformFinalBlock(salt, 0, salt.Length);
            computed = halg.Hash;
            for (int j = 0; j < hash.Length; j++)
            {
                if (hash[j] != computed[j])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// PKCS#1 v1.5 verification. h is the hash, k the prefix (its last byte must equal
        /// h.Length) and n the signature. The padded public result is checked for 00 01, 0xFF
        /// bytes, separator, prefix and hash, returning false at the first mismatch. Argument and
        /// key problems throw instead.
        /// </summary>
        private bool VerifyPkcs1(byte[] h, byte[] k, byte[] n)
        {
            if (h == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (n == null)
            {
                throw new ArgumentNullException("rgbSignature");
            }
            if (h.Length != k[k.Length - 1])
            {
                throw new CryptographicException("Invalid hash size.");
            }
            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int keyLength = (this.modulus.BitLength() + 7) / 8;
            if (keyLength < (((k.Length + h.Length) + 11)))
            {
                throw new CryptographicException("RSA key too short to decrypt message.");
            }
            byte[] buffer = this.PublicKeyOperation(n);
            buffer = this.PadToLength(buffer, keyLength);
            if (!(buffer[0] == 0) || !(buffer[1] == 1))
            {
                return false;
            }
            // index is the separator position for a prefixed block. Example: a 128-byte key,
            // 15-byte prefix and 20-byte hash give index 92. 0xFF is then checked at 2 to 91, zero
            // at 92, the prefix at 93 to 107 and the hash from 108.
            int index = ((keyLength - k.Length) - h.Length) - 1;
            int position = 2;
            while (position < index)
            {
                if (buffer[position] != 0xff)
                {
                    return false;
                }
                position++;
            }
            if (k != Md5Sha1Marker)
            {
                if (buffer[index++] != 0)
                {
                    return false;
                }
                for (int d = 0; d < k.Length; d++)
                {
                    if (buffer[index + d] != k[d])
                    {
                        return false;
                    }
                }
            }
            else
            {
                // For the marker the block has one more 0xFF and the zero sits one byte later.
                // After index++ and adding the one-byte marker length, the hash starts at
                // keyLength − h.Length, matching SignPkcs1.
                if ((buffer[index] != 0xff) || (buffer[index + 1] != 0))
                {
                    return false;
                }
                index++;
            }
            index += k.Length;
            for (int i = 0; i < h.Length; i++)
            {
                if (buffer[index] != h[i])
                {
                    return false;
                }
                index++;
            }
            return true;
        }
        /// <summary>
        /// Hashes the data and verifies a v1.5 signature with the prefix for the algorithm's type.
        /// </summary>
        public bool VerifyHash(byte[] h, object k, byte[] n)
        {
            HashAlgorithm hash = GetHashAlgorithm(k);
            bool flag = this.VerifyPkcs1(hash.ComputeHash(h), GetDigestInfo(hash), n);
            return flag;
        }

        /// <summary>
        /// Salt length −1 lets VerifyPss use the hash size when r selects PSS.
        /// </summary>
        public bool VerifyBuffer(byte[] h, object k, byte[] n, bool r, string s)
        {
            bool flag = VerifyBufferInternal(h, k, n, r, s, -1);
            return flag;
        }
        /// <summary>
        /// Hashes h, then checks n as PSS (s is the mgf setting, t the salt length) or as PKCS#1
        /// v1.5.
        /// </summary>
        public bool VerifyBufferInternal(byte[] h, object k, byte[] n, bool r, string s, int t)
        {
            HashAlgorithm halg = GetHashAlgorithm(k);
            bool flag2;
            if (r)
            {
                flag2 = this.VerifyPssHash(halg.ComputeHash(h), k, s, n, t);
            }
            else
            {
                flag2 = this.VerifyPkcs1(halg.ComputeHash(h), GetDigestInfo(halg), n);
            }
            return flag2;
        }

        /// <summary>
        /// h is an existing hash. k is passed as both the hash name and the mgf setting, and the
        /// v1.5 path is taken, where only the name is used.
        /// </summary>
        public bool VerifyHashByName(byte[] h, string k, byte[] n)
        {
            bool flag = this.VerifyHashWithOptions(h, k, n, false, k, 0);
            return flag;
        }
        /// <summary>
        /// With r true, k is the hash name for PSS, s the mgf setting and t the salt length.
        /// Otherwise k selects the v1.5 prefix.
        /// </summary>
        public bool VerifyHashWithOptions(byte[] h, string k, byte[] n, bool r, string s, int t)
        {
            bool flag;
            if (r)
            {
                flag = this.VerifyPssHash(h, k, s, n, t);
            }
            else
            {
                flag = this.VerifyPkcs1(h, GetDigestInfoByName(k), n);
            }
            return flag;
        }

        /// <summary>
        /// Clears every key field; a later ExportParameters will generate a new key.
        /// </summary>
        public void ResetKey()
        {
            this.modulus = null;
            this.publicExponent = null;
            this.privateExponent = null;
            this.primeP = null;
            this.keyParts.InsertCommand = null;
            this.keyParts.UpdateCommand = null;
            this.exponentP = null;
            this.keyParts.DeleteCommand = null;
        }
        /// <summary>
        /// Generates a key of KeySizeValue bits with public exponent 65537. primeP comes from
        /// CryptoHelper.GenerateCandidate between 182·2^(bits/2 − 8) and 2^(bits/2) − 1; for 1024
        /// bits that is 182·2^504 to 2^512 − 1. Each pass draws a new value into InsertCommand and
        /// swaps so primeP holds the larger value. Passes repeat until the product has exactly
        /// KeySizeValue bits.
        /// </summary>
        private void GenerateKeyPair()
        {
            this.publicExponent = new BigNumber("65537");
            Random random = new SecureRandom();
            BigNumber two = BigNumber.ValueOf(2L);
            BigNumber lowerBase = BigNumber.ValueOf(182L);
            BigNumber lowerBound = lowerBase.ShiftLeft(this.KeySizeValue / 2 - 8);
            BigNumber upperBound = two.Pow(this.KeySizeValue / 2).Subtract(BigNumber.One);
            this.primeP = CryptoHelper.GenerateCandidate(lowerBound, upperBound, BigNumber.Zero, BigNumber.One, random);
            do
            {
                this.keyParts.InsertCommand = new BigNumber(this.KeySizeValue / 2, 100, random);
                if (this.primeP.CompareTo(this.keyParts.InsertCommand) < 0)
                {
                    BigNumber swap = this.primeP;
                    this.primeP = this.keyParts.InsertCommand;
                    this.keyParts.InsertCommand = swap;
                }
                this.modulus = this.primeP.Multiply(this.keyParts.InsertCommand);
            }
            while (this.modulus.BitLength() != this.KeySizeValue);
            // d = e⁻¹ mod (p−1)(q−1). DP and DQ are e⁻¹ mod (p−1) and mod (q−1), which equal d
            // reduced by p−1 and q−1 since both divide the product. InverseQ is q⁻¹ mod p.
            BigNumber pMinusOne = this.primeP.Subtract(BigNumber.One);
            BigNumber qMinusOne = this.keyParts.InsertCommand.Subtract(BigNumber.One);
            BigNumber phi = pMinusOne.Multiply(qMinusOne);
            this.privateExponent = this.publicExponent.ModInverse(phi);
            this.exponentP = this.publicExponent.ModInverse(pMinusOne);
            this.keyParts.DeleteCommand = this.publicExponent.ModInverse(qMinusOne);
            this.keyParts.UpdateCommand = this.keyParts.InsertCommand.ModInverse(this.primeP);
        }

        /// <summary>
        /// Used by ExportParameters for lazy generation. Unlike GenerateKeyPair, both factors are
        /// redrawn on each pass. A pass is accepted only when the modulus has KeySizeValue bits and
        /// d's byte length equals KeySizeValue/8, so a shorter d causes another round.
        /// </summary>
        private void GenerateKey()
        {
            this.publicExponent = new BigNumber("65537");
            Random random = new SecureRandom();
            while (true)
            {
                this.primeP = new BigNumber(this.KeySizeValue / 2, 100, random);
                this.keyParts.InsertCommand = new BigNumber(this.KeySizeValue / 2, 100, random);
                if (this.primeP.CompareTo(this.keyParts.InsertCommand) < 0)
                {
                    BigNumber swap = this.primeP;
                    this.primeP = this.keyParts.InsertCommand;
                    this.keyParts.InsertCommand = swap;
                }
                this.modulus = this.primeP.Multiply(this.keyParts.InsertCommand);
                if (this.modulus.BitLength() == this.KeySizeValue)
                {
                    BigNumber pMinusOne = this.primeP.Subtract(BigNumber.One);
                    BigNumber qMinusOne = this.keyParts.InsertCommand.Subtract(BigNumber.One);
                    BigNumber phi = pMinusOne.Multiply(qMinusOne);
                    this.privateExponent = this.publicExponent.ModInverse(phi);
                    this.exponentP = this.publicExponent.ModInverse(pMinusOne);
                    this.keyParts.DeleteCommand = this.publicExponent.ModInverse(qMinusOne);
                    this.keyParts.UpdateCommand = this.keyParts.InsertCommand.ModInverse(this.primeP);
                    if ((((this.privateExponent.BitLength() + 7) / 8) == (this.KeySizeValue / 8)))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Both properties return fixed strings regardless of the key or of the padding used.
        /// </summary>
        public override string KeyExchangeAlgorithm
        {
            get { return "RSA-PKCS1-KeyEx"; }
        }

        public override string SignatureAlgorithm
        {
            get { return "http://www.w3.org/2000/09/xmldsig#rsa-sha1"; }
        }


        /// <summary>
        /// The finalizer calls Dispose(false), whose override has an empty body, so neither path
        /// changes the key fields.
        /// </summary>
        ~RsaOaepProvider()
        {
            this.Dispose(false);
        }

        protected override void Dispose(bool h)
        {
        }

        /// <summary>
        /// A Random whose output comes from RNGCryptoServiceProvider. It is the random source
        /// passed to BigNumber and CryptoHelper.GenerateCandidate during key generation.
        /// </summary>
        private sealed class SecureRandom : Random
        {
            private readonly RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

            /// <summary>
            /// Keeps the top 53 bits of a random 64-bit value and divides by 2^53, giving a double
            /// in [0, 1) with evenly spaced steps.
            /// </summary>
            protected override double Sample()
            {
                byte[] bytes = new byte[8];
                this.rng.GetBytes(bytes);
                return (BitConverter.ToUInt64(bytes, 0) >> 11) / (double)(1UL << 53);
            }

            /// <summary>
            /// Scales Sample to [0, int.MaxValue), truncating toward zero.
            /// </summary>
            public override int Next()
            {
                return (int)(this.Sample() * int.MaxValue);
            }

            /// <summary>
            /// The result lies in [minValue, maxValue), and equal bounds return minValue. The long
            /// arithmetic keeps maxValue − minValue from overflowing when the range exceeds
            /// int.MaxValue.
            /// </summary>
            public override int Next(int minValue, int maxValue)
            {
                if (minValue > maxValue)
                {
                    throw new ArgumentOutOfRangeException("minValue");
                }
                return (int)(minValue + (long)(this.Sample() * ((long)maxValue - minValue)));
            }

            /// <summary>
            /// Fills the buffer straight from the provider without going through Sample.
            /// </summary>
            public override void NextBytes(byte[] buffer)
            {
                this.rng.GetBytes(buffer);
            }
        }
    }
}
