using System;
using System.Linq;
using System.Text;

namespace SFTPConnector10U
{   
    #region PaddedRsa class
    /// <summary>
    /// This file contains a managed implementation of RSA algorithm
    /// as an alternative to the standard .Net framework and Mono CAPI
    /// RSA providers
    /// </summary>
    internal sealed class PaddedRsa : System.Security.Cryptography.RSA
    {
        private static byte[] emptySha1Hash = { 0xda, 0x39, 0xa3, 0xee, 0x5e, 0x6b, 0x4b, 0x0d, 0x32, 0x55,
									 0xbf, 0xef, 0x95, 0x60, 0x18, 0x90, 0xaf, 0xd8, 0x07, 0x09 };
        private static byte[] emptySha224Hash = { 0xd1, 0x4a, 0x02, 0x8c, 0x2a, 0x3a, 0x2b, 0xc9, 0x47, 0x61, 0x02, 0xbb, 0x28, 0x82, 0x34, 0xc4,
									0x15, 0xa2, 0xb0, 0x1f, 0x82, 0x8e, 0xa6, 0x2a, 0xc5, 0xb3, 0xe4, 0x2f };
        private static byte[] emptySha256Hash = { 0xe3, 0xb0, 0xc4, 0x42, 0x98, 0xfc, 0x1c, 0x14, 0x9a, 0xfb, 0xf4, 0xc8, 0x99, 0x6f, 0xb9, 0x24,
									0x27, 0xae, 0x41, 0xe4, 0x64, 0x9b, 0x93, 0x4c, 0xa4, 0x95, 0x99, 0x1b, 0x78, 0x52, 0xb8, 0x55 };
        private static byte[] emptySha384Hash = { 0x38, 0xb0, 0x60, 0xa7, 0x51, 0xac, 0x96, 0x38, 0x4c, 0xd9, 0x32, 0x7e, 0xb1, 0xb1, 0xe3, 0x6a,
									0x21, 0xfd, 0xb7, 0x11, 0x14, 0xbe, 0x07, 0x43, 0x4c, 0x0c, 0xc7, 0xbf, 0x63, 0xf6, 0xe1, 0xda,
									0x27, 0x4e, 0xde, 0xbf, 0xe7, 0x6f, 0x65, 0xfb, 0xd5, 0x1a, 0xd2, 0xf1, 0x48, 0x98, 0xb9, 0x5b };
        private static byte[] emptySha512Hash = { 0xcf, 0x83, 0xe1, 0x35, 0x7e, 0xef, 0xb8, 0xbd, 0xf1, 0x54, 0x28, 0x50, 0xd6, 0x6d, 0x80, 0x07,
									0xd6, 0x20, 0xe4, 0x05, 0x0b, 0x57, 0x15, 0xdc, 0x83, 0xf4, 0xa9, 0x21, 0xd3, 0x6c, 0xe9, 0xce,
									0x47, 0xd0, 0xd1, 0x3c, 0x5d, 0x85, 0xf2, 0xb0, 0xff, 0x83, 0x18, 0xd2, 0x87, 0x7e, 0xec, 0x2f,
									0x63, 0xb9, 0x31, 0xbd, 0x47, 0x41, 0x7a, 0x81, 0xa5, 0x38, 0x32, 0x7a, 0xf9, 0x27, 0xda, 0x3e };

        private static byte[] md2DigestInfo = {0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x02, 0x05, 0x00, 0x04, 0x10 };
        private static byte[] md5DigestInfo = {0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x05, 0x05, 0x00, 0x04, 0x10 };
        private static byte[] sha1DigestInfo = {0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14};
        private static byte[] sha256DigestInfo = {0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20};
        private static byte[] sha384DigestInfo = {0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30};
        private static byte[] sha512DigestInfo = {0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40};
        private static byte[] sha224DigestInfo = {0x30, 0x2d, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x04, 0x05, 0x00, 0x04, 0x1c};
        private static byte[] ripemd160DigestInfo = {0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x24, 0x03, 0x02, 0x01, 0x05, 0x00, 0x04, 0x14 };
		private static byte[] md5Sha1Marker = { 0x24 };

        private BigNumber publicExponent;
        private BigNumber primeP;
        private BigNumber inverseQ;

		private NativeCrypto.HandleBundle keyParts = new NativeCrypto.HandleBundle();
        /// <summary>
        /// Maps a hash algorithm type to an ASN.1 OID sequence.
        /// </summary>
        /// <param name="hash">
        /// The type of hash algorithm to map.
        /// </param>
        /// <returns>
        /// The ASN.1 OID sequence that represents the given hash algorithm.
        /// Throws if there is no known mapping.
        /// </returns>
        private static byte[] GetHashOid(System.Security.Cryptography.HashAlgorithm hash)
        {
            if (hash is Md5Hasher)
                return md5DigestInfo;
            if (hash is Md2Algorithm)
                return md2DigestInfo;
            if (hash is Sha1Hasher)
                return sha1DigestInfo;
            if (hash is Sha224Hasher) 
                return sha224DigestInfo;
            if (hash is Sha256Hasher)
                return sha256DigestInfo;
            if (hash is Sha384Algorithm)
                return sha384DigestInfo;
            if (hash is Sha512Hasher)
                return sha512DigestInfo;
            // ChainedHash maps to the MD5SHA1 marker, so its signatures carry no DigestInfo.
            if (hash is ChainedHash)
                return md5Sha1Marker;
            if (hash is Ripemd160Algorithm)
                return ripemd160DigestInfo;
            throw new System.Security.Cryptography.CryptographicException("Unsupported hash.");
        }

        /// <summary>
        /// Maps the name of a hash algorithm to an ASN.1 OID sequence.
        /// </summary>
        /// <param name="name">
        /// A hash algorithm name. A null name maps to SHA1.
        /// </param>
        /// <returns>
        /// The ASN.1 OID sequence that represents the given hash algorithm.
        /// Throws if there is no known mapping.
        /// </returns>
        private static byte[] GetHashOidByName(string name)
        {
            if (name != null)
            {
				name = AesTransform.GetUpperExtension<string>(name, 805, 'ͣ');
            }
            // A null name selects SHA-1.
            if (name == null || CodeLengthEncoder.AreStringsEqual<string, string>(name, "SHA1", 'έ', 921))
                return sha1DigestInfo;
            if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "MD5", 'Z', 110))
                return md5DigestInfo;
            if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "MD2", '̈', 828))
                return md2DigestInfo;
            if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "SHA256", '͋', 895))
                return sha256DigestInfo;
            if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "SHA384", 'Ȭ', 536))
                return sha384DigestInfo;
            if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "SHA512", 'Ī', 286))
                return sha512DigestInfo;
            if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "SHA224", '̏', 827))
                return sha224DigestInfo;
            if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "RIPEMD160", 'ͱ', 837) || CodeLengthEncoder.AreStringsEqual<string, string>(name, "RIPEMD-160", '̻', 783))
                return ripemd160DigestInfo;
            // MD5SHA1 is matched with a plain Equals rather than the helper used for the other
            // names.
            if (name.Equals("MD5SHA1"))
                return md5Sha1Marker;
            throw new System.Security.Cryptography.CryptographicException("Unsupported hash.");
        }

        /// <summary>
        /// Creates a hash algorithm object from its name or instance.
        /// </summary>
        /// <param name="halg">
        /// The name or instance of a hash algorithm object.
        /// </param>
        /// <returns>
        /// An object that derrives from the HashAlgorithm type.
        /// </returns>
        private static System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm(object halg)
        {
            if (halg == null)
            {
                throw new System.ArgumentNullException("halg");
            }
            // String names are resolved through CryptoHelper.v. Instances are used as given.
            if (halg is string)
            {
                return CryptoHelper.v((string)halg);
            }
            if (halg is System.Security.Cryptography.HashAlgorithm)
            {
                return (System.Security.Cryptography.HashAlgorithm)halg;
            }
            // Any other type is rejected. Null has already thrown ArgumentNullException.
            throw new System.ArgumentException("RSA requires a hash.");
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PaddedRsa()
            : this(false)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PaddedRsa(bool validateKeySize)
        {
            // The object starts with no key. The first export generates one, and any other key
            // operation throws until a key is present.
            keyParts.PrimaryHandle = null;
            publicExponent = null;
            keyParts.AcnHandle = null;
            primeP = null;
            keyParts.SecondaryHandle = null;
            inverseQ = null;
            keyParts.ContextHandle = null;
            keyParts.ReferenceHandle = null;
            keyParts.IsActive = false;

            // This flag is read only in ImportParameters, to decide whether the modulus size is
            // checked.
            keyParts.IsActive = validateKeySize;
            // Legal sizes run from 384 to 4096 bits in steps of 8. The default key size is 1024
            // bits.
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[] { new System.Security.Cryptography.KeySizes(384, 4096, 8) };
            KeySizeValue = 1024;
        }

        /// <summary>
        /// Performs the plain RSA public key operation on one block of data.
        /// </summary>
        /// <param name="block">
        /// The data to be operated upon. NOTE: the data is assume to be properly padded.
        /// </param>
        /// <returns>
        /// The result of the RSA public key operation.
        /// </returns>
        private byte[] PublicKeyOperation(byte[] block)
        {
            object p;

            if (keyParts.PrimaryHandle == null || publicExponent == null)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA parameters not set (public key data missing).");
            }

            p = new BigNumber(1, block);
            byte[] ab = CryptoHelper.Q(((BigNumber)p).b(publicExponent, keyParts.PrimaryHandle));
            // Left-pads the result with zeros to KeySizeValue / 8 bytes. For a 1024-bit key, a
            // 127-byte result becomes 128 bytes with one leading zero.
            if (ab.Length < KeySizeValue / 8)
            {
                byte[] tmp = new byte[KeySizeValue / 8];
                MimeTypeTable.N(ab, 0, tmp, tmp.Length - ab.Length, ab.Length);
                ab = tmp;
            }
            return ab;
        }

        /// <summary>
        /// Performs the plain RSA private key operation on one block of data.
        /// </summary>
        /// <param name="block">
        /// The data to be operated upon. NOTE: the data is assume to be properly padded.
        /// </param>
        /// <returns>
        /// The result of the RSA private key operation.
        /// </returns>
        private byte[] PrivateKeyOperation(byte[] block)
        {
            object p;
            byte[] u;

            // Throws unless either D with the modulus, or the full P, Q and InverseQ set, is
            // available.
            if ((keyParts.AcnHandle == null || keyParts.PrimaryHandle == null) &&
                (primeP == null || keyParts.SecondaryHandle == null || inverseQ == null))
            {
                throw new System.Security.Cryptography.CryptographicException("RSA parameters not set (private key data missing).");
            }

            p = new BigNumber(1, block);
            u = null;
            // The CRT path runs only when DP, DQ, P, Q and InverseQ are all present. Otherwise it
            // falls back to D with the modulus. That fallback is what keys imported with only D
            // use.
            if (keyParts.ContextHandle != null && keyParts.ReferenceHandle != null && primeP != null && keyParts.SecondaryHandle != null && inverseQ != null)
            {
                object m1 = ((BigNumber)p).b(keyParts.ContextHandle, primeP);
                object m2 = ((BigNumber)p).b(keyParts.ReferenceHandle, keyParts.SecondaryHandle);
                object h = ((BigNumber)m1).x((BigNumber)m2);
                object h2 = (h as BigNumber).i(inverseQ).Q(primeP);
                object h3 = keyParts.SecondaryHandle.i((BigNumber)h2);
                object m3 = (m2 as BigNumber).T((BigNumber)h3);
                u = (m3 as BigNumber).f();
            }
            else if (keyParts.AcnHandle != null && keyParts.PrimaryHandle != null)
            {
                u = ((BigNumber)p).b(keyParts.AcnHandle, keyParts.PrimaryHandle).f();
            }
            else
            {
                throw new System.Security.Cryptography.CryptographicException("RSA parameters not set (private key data missing).");
            }

            // Drops a single leading zero byte, so the result can be one byte shorter than the
            // key. Callers re-pad to the key length.
            if (u[0] == 0)
            {
                byte[] u2 = new byte[u.Length - 1];
                MdnMessage.S<System.Array, System.Array>(u, 1, u2, 0, u2.Length, 16, 8);
                u = u2;
            }
            return u;
        }

        /// <summary>
        /// Performs RSA PKCS#1 OAEP decryption.
        /// </summary>
        /// <param name="rgb">
        /// Raw data to be decrypted.
        /// </param>
        /// <param name="label">
        /// Optional label whose hash is expected in the decoded block.
        /// </param>
        /// <param name="halg">
        /// Optional hash algorithm (name or instance).
        /// </param>
        /// <param name="mgf1HashAlg">
        /// Optional name of the mask generation hash algorithm.
        /// </param>
        /// <returns>
        /// An array containing the result of the PKCS#1 OAEP decryption.
        /// </returns>
        internal byte[] DecodeOaep(byte[] rgb, byte[] label, object halg, string mgf1HashAlg)
        {
            if (rgb == null)
            {
                throw new System.ArgumentNullException("rgb");
            }
            if (keyParts.PrimaryHandle == null)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA parameters not set.");
            }

            // Without halg the hash length defaults to 20 bytes, and the empty-label hash falls
            // back to emptySha1Hash.
            int hashLength = 0x14;
            System.Security.Cryptography.HashAlgorithm oh = null;
            if (halg != null)
            {
                oh = CreateHashAlgorithm(halg);
                hashLength = CryptoHelper.L(oh as System.Security.Cryptography.HashAlgorithm) / 8;
            }

            // Key length in bytes, rounded up. A 2047-bit modulus gives 256.
            int keyLength = (keyParts.PrimaryHandle.w() + 7) / 8;
            // OAEP needs two hash lengths plus two bytes. With the default 20-byte hash, the key
            // must be at least 42 bytes.
            if (keyLength < 2 * hashLength + 2)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA key too short.");
            }
            byte[] decoded;
            if ((decoded = PrivateKeyOperation(rgb)).Length > keyLength)
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid cipher text length.");
            }
            // Right-aligns the decoded block in a key-length buffer. This restores the leading
            // zero that the private key operation may have stripped.
            byte[] padded = new byte[keyLength];
            MdnMessage.S<System.Array, System.Array>(decoded, 0, padded, keyLength - decoded.Length, decoded.Length, 861, 837);
            Pkcs12KeyGenerator mgf = new Pkcs12KeyGenerator();
            if (!PemCodec.IsNullOrEmpty(mgf1HashAlg))
            {
                try
                {
                    mgf.SetHashName(mgf1HashAlg);
                }
                catch (System.Exception)
                {
                }
            }
            // DB is everything after the leading byte and the masked seed: keyLength - hashLength
            // - 1 bytes.
            byte[] db = new byte[keyLength - hashLength - 1];
            MdnMessage.S<System.Array, System.Array>(padded, hashLength + 1, db, 0, keyLength - hashLength - 1, 93, 69);
            // The seed mask is derived from the still-masked DB. DB must be unmasked only after
            // the seed is recovered.
            byte[] gmr = mgf.Transform(db, hashLength);
            byte[] seed = new byte[hashLength];
            for (int j = 0; j < hashLength; j++)
            {
                seed[j] = (byte)(padded[j + 1] ^ gmr[j]);
            }
            byte[] dbmask = mgf.Transform(seed, db.Length);
            for (int j = 0; j < db.Length; j++)
            {
                db[j] ^= dbmask[j];
            }

            // Every mismatch is OR-ed into one value and tested once. The leading byte must be
            // zero, the label hash must match, and a 0x01 must follow the zero padding.
            int odd = padded[0];
            byte[] hashPrefix = null;
            // With no label, the precomputed hash of empty input matching the hash length is used.
            // Unknown lengths fall back to emptySha1Hash.
            if (label == null || label.Length == 0)
            {
                if (hashLength == 0x14)
                    hashPrefix = emptySha1Hash;
                else if (hashLength == 0x1C)
                    hashPrefix = emptySha224Hash;
                else if (hashLength == 0x20)
                    hashPrefix = emptySha256Hash;
                else if (hashLength == 0x30)
                    hashPrefix = emptySha384Hash;
                else if (hashLength == 0x40)
                    hashPrefix = emptySha512Hash;
                // default to sha1 algo id for everthing else
                else
                    hashPrefix = emptySha1Hash;
            }
            else
            {
                if (oh != null)
                    hashPrefix = HostConfig.ComputeHash<System.Security.Cryptography.HashAlgorithm>(oh, label, 581, 536);
                else
                    hashPrefix = emptySha1Hash;
            }

            for (int j = 0; j < hashLength; j++)
            {
                odd |= db[j] ^ hashPrefix[j];
            }

            // Skips zero padding after the label hash. The loop bound keeps db[offset] inside DB
            // even when no separator is found.
            int offset = hashLength;
            while (offset < keyLength - hashLength - 2)
            {
                if (db[offset] != 0)
                {
                    break;
                }
                offset++;
            }
            odd |= db[offset] ^ 0x01;

            if (odd != 0)
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid cipher text length.");
            }
            offset++; //First value at the offset is 1 (start of the plaintext)
            byte[] pln = new byte[db.Length - offset];
            System.Array.Copy(db, offset, pln, 0, db.Length - offset);
            return pln;
        }

        /// <summary>
        /// Performs RSA PKCS#1 V1.5 decryption.
        /// </summary>
        /// <param name="rgb">
        /// Raw covered text to be decrypted.
        /// </param>
        /// <returns>
        /// An array containing the decrypted covered text.
        /// </returns>
        internal byte[] DecodePkcs1(byte[] rgb)
        {
            if (rgb == null)
            {
                throw new System.ArgumentNullException("rgb");
            }

            if (keyParts.PrimaryHandle == null)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA parameters not set.");
            }

            // PKCS#1 v1.5 needs at least 11 bytes: 00 02, eight padding bytes, and the 00
            // delimiter.
            int keyLength = (keyParts.PrimaryHandle.w() + 7) / 8;
            if (keyLength < 11)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA key too short to decrypt message.");
            }

            byte[] decoded;
            if ((decoded = PrivateKeyOperation(rgb)).Length > keyLength)
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid cipher text length.");
            }

            // The leading zero has already been removed by PrivateKeyOperation, so decoded[0] is
            // the block type byte.
            if (decoded[0] > 0x02)
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
            }
            int j = 1;
            while (j < decoded.Length && decoded[j] != 0)
            {
                j++;
            }
            // The scan starts after the type byte. j < 9 means fewer than eight nonzero padding
            // bytes came before the delimiter.
            if (j < 9)
            {
                throw new System.Security.Cryptography.CryptographicException("Inadequate amount of padding in encrypted message.");
            }
            // Reaching the end without a zero byte means there is no delimiter, so there is no
            // message to extract.
            if (j == decoded.Length)
            {
                throw new System.Security.Cryptography.CryptographicException("No delimiter between padding and encrypted data found.");
            }
            // The plaintext is everything after the zero delimiter. It may be empty when the
            // delimiter is the last byte.
            byte[] pln = new byte[decoded.Length - j - 1];
            MdnMessage.S<System.Array, System.Array>(decoded, j + 1, pln, 0, pln.Length, 88, 64);
            return pln;
        }

        /// <summary>
        /// Public API access to pkcs#1 decryption.
        /// </summary>
        /// <param name="input">Raw covered text to be decrypted.</param>
        /// <param name="fOAEP">true for OAEP padding, false for PKCS#1 v1.5 padding.</param>
        /// <returns>Array containing the decrypted data.</returns>
        public byte[] Decrypt(byte[] input, bool fOAEP)
        {
            byte[] result =
                DecryptPadded(input, fOAEP, null, null, null);
            return result;
        }

        /// <summary>
        /// Public API access to pkcs#1 OAEP or v1.5 decryption.
        /// </summary>
        /// <param name="input">Raw covered text to be decrypted.</param>
        /// <param name="fOAEP">true for OAEP padding, false for PKCS#1 v1.5 padding.</param>
        /// <param name="label">Optional label (only for OAEP)</param>
        /// <param name="halg">Optional hash algorithm (only for OAEP)</param>
        /// <param name="mgf1HashAlg">Optional mask generation hash algorithm name (only for OAEP)</param>
        /// <returns>Array containing the decrypted data.</returns>
        public byte[] DecryptPadded(byte[] input, bool fOAEP, byte[] label, object halg, string mgf1HashAlg)
        {
            if (fOAEP)
            {
                return this.DecodeOaep(input, label, halg, mgf1HashAlg);
            }
            else
            {
                return this.DecodePkcs1(input);
            }
        }

        /// <summary>
        /// Performs RSA PKCS#1 v1.5 decryption.
        /// </summary>
        /// <param name="rgb">
        /// Raw covered text to be decrypted.
        /// </param>
        /// <returns>Decrypted data.</returns>
        public override byte[] DecryptValue(byte[] rgb)
        {
            return this.DecodePkcs1(rgb);
        }

        /// <summary>
        /// Implementation of RSA PKCS#1 OAEP encryption.
        /// </summary>
        /// <param name="rgb">
        /// Raw plain text to encrypt.
        /// </param>
        /// <param name="padding">
        /// Optional bytes placed in the padding area.
        /// </param>
        /// <param name="rng">
        /// Random number generator for the seed.
        /// </param>
        /// <param name="label">
        /// Optional label.
        /// </param>
        /// <param name="halg">
        /// Hash algorithm to use.
        /// </param>
        /// <param name="mgf1HashAlg">
        /// Optional name of the mask generation hash algorithm.
        /// </param>
        /// <returns></returns>
        internal byte[] EncodeOaep(byte[] rgb, byte[] padding, System.Security.Cryptography.RandomNumberGenerator rng, byte[] label, object halg, string mgf1HashAlg)
        {
            if (rgb == null)
            {
                throw new System.ArgumentNullException("rgb");
            }
            if (keyParts.PrimaryHandle == null)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA parameters not set.");
            }

            int hashLength = 0x14;
            System.Security.Cryptography.HashAlgorithm oh = null;
            if (halg != null)
            {
                oh = CreateHashAlgorithm(halg);
                hashLength = CryptoHelper.L(oh as System.Security.Cryptography.HashAlgorithm) / 8;
            }
            int keyLength = (keyParts.PrimaryHandle.w() + 7) / 8;

            // This is the OAEP capacity. For a 1024-bit key with a 20-byte hash, 128 - 40 - 2 = 86
            // bytes.
            if (rgb.Length > keyLength - 2 * hashLength - 2)
            {
                throw new System.Security.Cryptography.CryptographicException("Message too long.");
            }

            // frame is DB: label hash, zero or caller-padding bytes, 0x01, then the message. Its
            // length is keyLength - hashLength - 1.
            byte[] frame = new byte[keyLength - hashLength - 1];

            byte[] hashPrefix = null;
            if (label == null || label.Length == 0)
            {
                if (hashLength == 0x14)
                    hashPrefix = emptySha1Hash;
                else if (hashLength == 0x1C)
                    hashPrefix = emptySha224Hash;
                else if (hashLength == 0x20)
                    hashPrefix = emptySha256Hash;
                else if (hashLength == 0x30)
                    hashPrefix = emptySha384Hash;
                else if (hashLength == 0x40)
                    hashPrefix = emptySha512Hash;
                // default to sha1 algo id for everthing else
                else
                    hashPrefix = emptySha1Hash;
            }
            else
            {
                if (oh != null)
                    hashPrefix = HostConfig.ComputeHash<System.Security.Cryptography.HashAlgorithm>(oh as System.Security.Cryptography.HashAlgorithm, label, 999, 954);
                else
                    hashPrefix = emptySha1Hash;
            }

            // Copy the input 
            int j = 0;
            MdnMessage.S<System.Array, System.Array>(hashPrefix, 0, frame, j, hashPrefix.Length, 210, 202);
            j += hashLength;
            // xy is the number of filler bytes between the label hash and the 0x01. Caller padding
            // fills them and is cut to xy. Unfilled bytes stay zero from allocation.
            int xy = keyLength - rgb.Length - 2 * hashLength - 2;
            if (xy > 0)
            {
                if (padding != null)
                {
                    if (padding.Length <= xy)
                    {
                        MdnMessage.S<System.Array, System.Array>(padding, 0, frame, j, padding.Length, 436, 428);
                    }
                    else
                    {
                        MdnMessage.S<System.Array, System.Array>(padding, 0, frame, j, xy, 60, 36);
                    }
                }
            }
            j += xy;
            // The 0x01 separator tells the decoder where the message starts.
            frame[j++] = 0x01;
            MdnMessage.S<System.Array, System.Array>(rgb, 0, frame, j, rgb.Length, 799, 775);

            Pkcs12KeyGenerator mgf = new Pkcs12KeyGenerator();
            if (!PemCodec.IsNullOrEmpty(mgf1HashAlg))
            {
                try
                {
                    mgf.SetHashName(mgf1HashAlg);
                }
                catch (System.Exception)
                {
                }
            }

            byte[] seed = CryptoHelper.G(rng, hashLength);
            // DB is masked from the seed first, then the seed is masked from the masked DB.
            // DecodeOaep undoes these steps in reverse order.
            byte[] mask = mgf.Transform(seed, frame.Length);

            for (int i1 = 0; i1 < frame.Length; i1++)
            {
                frame[i1] ^= mask[i1];
            }
            byte[] mask2 = mgf.Transform(frame, hashLength);
            for (int i1 = 0; i1 < hashLength; i1++)
            {
                seed[i1] ^= mask2[i1];
            }

            // result[0] stays zero, so the encoded value is below the modulus.
            byte[] result = new byte[keyLength];
            MdnMessage.S<System.Array, System.Array>(seed, 0, result, 1, hashLength, 491, 499);
            System.Array.Copy(frame, 0, result, hashLength + 1, frame.Length);
            byte[] ret = this.PublicKeyOperation(result);
            return ret;
        }

        /// <summary>
        /// RSA PKCS#1 v1.5 encryption.
        /// </summary>
        /// <param name="input">Raw covered text to be operated upon.</param>
        /// <param name="rng">Optional random number generator.</param>
        /// <returns>Data encrypted with RSA PKCS#1</returns>
        internal byte[] EncodePkcs1(byte[] input, System.Security.Cryptography.RandomNumberGenerator rng)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("rgb");
            }
            if (keyParts.PrimaryHandle == null)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA parameters not set.");
            }

            int keyLength = (keyParts.PrimaryHandle.w() + 7) / 8;

            // v1.5 overhead is 11 bytes. A 1024-bit key can carry at most 117.
            if (input.Length > keyLength - 11)
            {
                throw new System.Security.Cryptography.CryptographicException("Message too long.");
            }

            byte[] frame = new byte[keyLength];

            // The layout is 00 02, random nonzero padding, 00, then the message. frame[0] is left
            // zero from allocation.
            frame[1] = 0x02;

            CryptoHelper.J(frame, 2, keyLength - input.Length - 3);

            // Zero bytes in the random padding are replaced with 0x01, because a zero would be
            // read as the delimiter. The byte at keyLength - input.Length - 1 is not touched and
            // stays zero as the delimiter.
            for (int z = 2; z < keyLength - input.Length - 1; z++)
            {
                if (frame[z] == 0)
                {
                    frame[z] = 0x01;
                }
            }

            MdnMessage.S<System.Array, System.Array>(input, 0, frame, keyLength - input.Length, input.Length, 432, 424);
            byte[] ret = this.PublicKeyOperation(frame);
            return ret;
        }

        /// <summary>
        /// Encrypts the data with PKCS#1 OAEP or v1.5 padding.
        /// </summary>
        /// <param name="rgb">
        /// The raw bytes to encrypt.
        /// </param>
        /// <param name="fOAEP">
        /// True to use OAEP padding, false otherwise.
        /// </param>
        /// <returns>
        /// The encrypted bytes.
        /// </returns>
        public byte[] Encrypt(byte[] rgb, bool fOAEP)
        {
            byte[] result =
                EncryptPadded(rgb, fOAEP, null, null, null);
            return result;
        }

        /// <summary>
        /// Implements the PKCS#1 OAEP and v1.5 padding operations. Supports string-based
        /// hash algorithm names or HashAlgorithm objects.
        /// </summary>
        /// <param name="rgb">
        /// The raw bytes to encrypt.
        /// </param>
        /// <param name="fOAEP">
        /// True to use OAEP padding, false otherwise.
        /// </param>
        /// <param name="label">
        /// Optional label used in OAEP padding.
        /// </param>
        /// <param name="halg">
        /// Optional hash algorithm to use in OAEP padding.
        /// </param>
        /// <param name="mgf1HashAlg">
        /// The mask generatation method hash algorithm to use in OAEP padding.
        /// </param>
        /// <returns>
        /// The encrypted bytes.
        /// </returns>
        public byte[] EncryptPadded(byte[] rgb, bool fOAEP, byte[] label, object halg, string mgf1HashAlg)
        {
            if (fOAEP)
            {
                return EncodeOaep(rgb, null, new System.Security.Cryptography.RNGCryptoServiceProvider(), label, halg, mgf1HashAlg);
            }
            else
            {
                return EncodePkcs1(rgb, new System.Security.Cryptography.RNGCryptoServiceProvider());
            }
        }

        /// <summary>
        /// Public API entry point for encryption. Implements the PKCS#1 v1.5 padding type.
        /// </summary>
        /// <param name="rgb">
        /// The data to encrypt.
        /// </param>
        /// <returns>
        /// A byte array containing the encrypted bytes of the parameter array. The length
        /// of the returned array is always the same as the key size.
        /// </returns>
        public override byte[] EncryptValue(byte[] rgb)
        {
            return EncodePkcs1(rgb, new System.Security.Cryptography.RNGCryptoServiceProvider());
        }

        /// <summary>
        /// Exports the key as a System.Security.Cryptography.RSAParameters structure.
        /// If no key is present, a new key pair is generated. The private exponent is
        /// exported only when includePrivateParameters is true.
        /// </summary>
        /// <param name="includePrivateParameters"></param>
        /// <returns>
        /// RSAParameters structure containing the key's parameters.
        /// </returns>
        public override System.Security.Cryptography.RSAParameters ExportParameters(bool includePrivateParameters)
        {
            // Exporting with no key present generates a new key pair of KeySizeValue bits.
            if (keyParts.PrimaryHandle == null)
            {
				GenerateKeyPair();
            }

            System.Security.Cryptography.RSAParameters ret = new System.Security.Cryptography.RSAParameters();
            ret.Modulus = CryptoHelper.Q(keyParts.PrimaryHandle);
            ret.Exponent = CryptoHelper.Q(publicExponent);
			// The private parts are added only when requested.
			if (includePrivateParameters)
            {
                ret.P = CryptoHelper.Q(primeP);
                ret.Q = CryptoHelper.Q(keyParts.SecondaryHandle);
                ret.DP = CryptoHelper.Q(keyParts.ContextHandle);
                ret.DQ = CryptoHelper.Q(keyParts.ReferenceHandle);
                ret.InverseQ = CryptoHelper.Q(inverseQ);
                ret.D = CryptoHelper.Q(keyParts.AcnHandle);
            }

            return ret;
        }

        /// <summary>
        /// Import a key from a System.Security.Cryptography.RSAParameters structure. If one
        /// of the private parameters is missing, we cannot use the key to do decryption or
        /// signing.
        /// </summary>
        /// <param name="parameters">
        /// The RSAParameters structure to import.
        /// </param>
		public override void ImportParameters(System.Security.Cryptography.RSAParameters parameters)
        {
            object modulus = null;
            object exponent = null;
            object privateExponent = null;
            if (parameters.Modulus == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Missing RSA parameter: Modulus.");
            }
            modulus = new BigNumber(1, parameters.Modulus);
            // A zero modulus, public exponent or D is rejected before any state is changed.
            if (RemoteFileInfo.AreEqual<object, object>(modulus as BigNumber, BigNumber.e, 'ǻ', 467))
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid RSA parameter: Modulus cannot be zero.");
            }
            // At least one exponent is needed. A key with only D can sign and decrypt, but the
            // public key operations throw.
            if (parameters.Exponent == null && parameters.D == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Missing RSA parameters: Public or Private exponent must be present.");
            }
            if (parameters.Exponent != null)
            {
                exponent = new BigNumber(1, parameters.Exponent);
                if (RemoteFileInfo.AreEqual<object, object>(exponent as BigNumber, BigNumber.e, 'ͮ', 838))
                {
                    throw new System.Security.Cryptography.CryptographicException("Invalid RSA parameter: Exponent cannot be zero.");
                }
            }
            if (parameters.D != null)
            {
                privateExponent = new BigNumber(1, parameters.D);
                if (RemoteFileInfo.AreEqual<object, object>(privateExponent as BigNumber, BigNumber.e, '\u0019', 49))
                {
                    throw new System.Security.Cryptography.CryptographicException("Invalid RSA paramete: D cannot be zero.");
                }
            }

            // IsActive holds the validateKeySize flag from the constructor. Only when it is set is
            // a modulus size outside LegalKeySizesValue passed to CryptoHelper.t.
            if (keyParts.IsActive && !CryptoHelper.i(LegalKeySizesValue, (modulus as BigNumber).w()))
            {
                CryptoHelper.t(LegalKeySizesValue);
            }

            // KeySizeValue follows the imported modulus bit length. PublicKeyOperation pads to
            // KeySizeValue / 8, so the two must stay in step.
            KeySizeValue = (modulus as BigNumber).w();

            keyParts.PrimaryHandle = (modulus as BigNumber);
            publicExponent = (BigNumber)exponent;
            keyParts.AcnHandle = (privateExponent as BigNumber);
            primeP = (keyParts.SecondaryHandle = (keyParts.ContextHandle = (keyParts.ReferenceHandle = (inverseQ = null))));

            if (parameters.P != null && parameters.P.Length > 0)
            {
                primeP = new BigNumber(1, parameters.P);
            }
            if (parameters.Q != null && parameters.Q.Length > 0)
            {
                keyParts.SecondaryHandle = new BigNumber(1, parameters.Q);
            }
            // DP and DQ are derived from D and the matching prime when the caller omits them. With
            // only one prime present, only that half is filled, and the CRT path stays off.
            if (parameters.DP != null && parameters.DP.Length > 0)
            {
                keyParts.ContextHandle = new BigNumber(1, parameters.DP);
            }
            else if (keyParts.AcnHandle != null && primeP != null)
            {
                keyParts.ContextHandle = keyParts.AcnHandle.Q(primeP.x(BigNumber.g));
            }
            if (parameters.DQ != null && parameters.DQ.Length > 0)
            {
                keyParts.ReferenceHandle = new BigNumber(1, parameters.DQ);
            }
            else if (keyParts.AcnHandle != null && keyParts.SecondaryHandle != null)
            {
                keyParts.ReferenceHandle = keyParts.AcnHandle.Q(keyParts.SecondaryHandle.x(BigNumber.g));
            }
            // InverseQ is derived from P and Q when not supplied.
            if (parameters.InverseQ != null && parameters.InverseQ.Length > 0)
            {
                inverseQ = new BigNumber(1, parameters.InverseQ);
            }
            else if (primeP != null && keyParts.SecondaryHandle != null)
            {
                inverseQ = keyParts.SecondaryHandle.l(primeP);
            }
        }

        /// <summary>
        /// Performs the plain RSA encoding of the specified hashed data and its
        /// corresponding encoded hash algorithm OID.
        /// </summary>
        /// <param name="rgbHash">
        /// The hash to encode.
        /// </param>
        /// <param name="rgbHashOid">
        /// The encoded OID of the hash algorithm to use for encoding.
        /// </param>
        /// <returns>
        /// The encoded signature bytes.
        /// </returns>
        private byte[] EncodeSignature(byte[] rgbHash, byte[] rgbHashOid)
        {
            if (rgbHash == null)
            {
                throw new System.ArgumentNullException("rgbHash");
            }
            // The last byte of each DigestInfo prefix is the hash length it expects. The
            // single-byte MD5SHA1 marker holds that length too, so a hash of the wrong size is
            // rejected.
            if (rgbHash.Length != rgbHashOid[rgbHashOid.Length - 1])
            {
                throw new System.Security.Cryptography.CryptographicException("Hash size invalid.");
            }
            if (keyParts.PrimaryHandle == null)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA parameters not set.");
            }

            int keyLength = (keyParts.PrimaryHandle.w() + 7) / 8;
            // Reserves 00 01, at least eight 0xff bytes and a 00 separator, in addition to the
            // prefix and the hash.
            if (keyLength < rgbHashOid.Length + rgbHash.Length + 11)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA key too short to sign message.");
            }

            // The block is 00 01 FF..FF 00 DigestInfo hash. The zero before the DigestInfo comes
            // from allocation, because the 0xff loop stops one byte short.
            byte[] z = new byte[keyLength];
            z[1] = 0x01;
            // The reference comparison works because GetHashOid and GetHashOidByName return the
            // same static marker array. For MD5SHA1 no DigestInfo is written and the hash follows
            // the zero separator directly.
            if (rgbHashOid != md5Sha1Marker)
            {
                int index;
                for (index = 2; index < keyLength - rgbHashOid.Length - rgbHash.Length - 1; index++)
                    z[index] = 0xff;

                MdnMessage.S<System.Array, System.Array>(rgbHashOid, 0, z, keyLength - rgbHashOid.Length - rgbHash.Length, rgbHashOid.Length, 825, 801);
                MdnMessage.S<System.Array, System.Array>(rgbHash, 0, z, keyLength - rgbHashOid.Length - rgbHash.Length + rgbHashOid.Length, rgbHash.Length, 369, 361);
            }
            else
            {
                int index2;
                for (index2 = 2; index2 < keyLength - rgbHash.Length - 3 + 2; index2++)
                    z[index2] = 0xff;
                MdnMessage.S<System.Array, System.Array>(rgbHash, 0, z, keyLength - rgbHash.Length - 3 + 3, rgbHash.Length, 1000, 1008);
            }
            // Re-pads to the key length, since PrivateKeyOperation may drop a leading zero byte.
            byte[] result = PadToLength(PrivateKeyOperation(z), keyLength);
            return result;
        }

        /// <summary>
        /// Performss ASN.1 signature pre-padding to the specified array of bytes.
        /// </summary>
        /// <param name="sn">
        /// Array of bytes to pre-pad.
        /// </param>
        /// <param name="length">
        /// The key length scaled in bytes.
        /// </param>
        /// <returns>
        /// The pre-padded signature.
        /// </returns>
        private byte[] PadToLength(byte[] sn, int length)
        {
            if (sn.Length < length)
            {
                byte[] ret = new byte[length];
                MdnMessage.S<System.Array, System.Array>(sn, 0, ret, length - sn.Length, sn.Length, 115, 107);
                sn = ret;
            }
            return sn;
        }

        /// <summary>
        /// Signs the specific raw data with this key object.
        /// </summary>
        /// <param name="rgbData">
        /// The data to sign.
        /// </param>
        /// <param name="halg">
        /// The hash algorithm to use.
        /// </param>
        /// <returns>
        /// The signed data.
        /// </returns>
        public byte[] SignData(byte[] rgbData, object halg)
        {
            System.Security.Cryptography.ICryptoTransform u = CreateHashAlgorithm(halg);
            byte[] result = EncodeSignature(HostConfig.ComputeHash<System.Security.Cryptography.HashAlgorithm>(u as System.Security.Cryptography.HashAlgorithm, rgbData, 282, 327), GetHashOid(u as System.Security.Cryptography.HashAlgorithm));
            return result;
        }

        /// <summary>
        /// Performs a dsig RSA signature.
        /// </summary>
        /// <param name="rgbHash">
        /// The hashed data to sign.
        /// </param>
        /// <param name="str">
        /// The name of the hash algorithm to use.
        /// </param>
        /// <returns>
        /// The signed data.
        /// </returns>
        public byte[] SignHashByName(byte[] rgbHash, string str)
        {
            byte[] result = EncodeSignature(rgbHash, GetHashOidByName(str));
            return result;
        }

        /// <summary>
        /// Verifies a hashed value against an RSASSA-PSS signature.
        /// </summary>
        /// <param name="rgbHash">
        /// The computed hashed value.
        /// </param>
        /// <param name="halg">
        /// The hashing algorithm used to hash the original data.
        /// </param>
        /// <param name="mgf1HashAlg">
        /// The mask generatation method hash algorithm to use.
        /// </param>
        /// <param name="rgbSignature">
        /// An array of bytes containing the signatures to compare the
        /// computed hashed value against.
        /// </param>
        /// <param name="saltLength">
        /// The expected size of the salt.
        /// </param>
        /// <returns>
        /// True if the hashed data is verified, false otherwise.
        /// </returns>
        private bool VerifyPss(byte[] rgbHash, object halg, string mgf1HashAlg, byte[] rgbSignature, int saltLength)
        {
            if (rgbHash == null)
            {
                throw new System.ArgumentNullException("rgbHash");
            }
            if (rgbSignature == null)
            {
                throw new System.ArgumentNullException("rgbSignature");
            }
            // Unlike the encryption paths, PSS verification requires an explicit mask generation
            // hash name. Null or empty throws.
            if (mgf1HashAlg == null || HttpFileReceiver.GetStringLength<string>(mgf1HashAlg, 145, 'Ä') == 0)
            {
                throw new System.ArgumentNullException("mgf1HashAlg");
            }
            if (keyParts.PrimaryHandle == null)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA parameters not set.");
            }

            int key = (keyParts.PrimaryHandle.w() + 7) / 8;
            // A PSS signature must be exactly the key length in bytes. A shorter or longer array
            // is rejected before any key operation.
            if (rgbSignature.Length != key)
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid signature.");
            }
            byte[] snm = PublicKeyOperation(rgbSignature);
            // PSS works on emBits = modulus bits - 1. The decoded value is left-padded to the full
            // key length first.
            bool result = DecodePss(rgbHash, PadToLength(snm, key), halg, mgf1HashAlg, keyParts.PrimaryHandle.w() - 1, saltLength);
            return result;
        }

        /// <summary>
        /// Decodes and compares the hashed data.
        /// </summary>
        /// <param name="rgbHash">
        /// The calculated hashed data.
        /// </param>
        /// <param name="hashedMessage">
        /// The encoded message extracted from the signature.
        /// </param>
        /// <param name="halg">
        /// The calculated hash algorithm.
        /// </param>
        /// <param name="mgf1HashAlg">
        /// The mask generatation method hash algorithm to use.
        /// </param>
        /// <param name="modulusBitLength">
        /// The length of the modulus that created the signature.
        /// </param>
        /// <param name="saltLength">
        /// The expected size of the salt/nonce.
        /// </param>
        /// <returns>
        /// </returns>
        private bool DecodePss(byte[] rgbHash, byte[] hashedMessage, object halg, string mgf1HashAlg, int modulusBitLength, int saltLength)
        {
            object oh = CreateHashAlgorithm(halg);
            int hnLen = rgbHash.Length;
            int emLen = (modulusBitLength + 7) / 8;

            // A negative saltLength means the salt is as long as the hash output. For example,
            // SHA-256 gives 32.
            if (saltLength < 0)
            {
                saltLength = CryptoHelper.L(oh as System.Security.Cryptography.HashAlgorithm) / 8;
            }

            // The encoding needs room for the hash, the salt, the 0x01 separator and the 0xbc
            // trailer. Anything shorter cannot verify.
            if (emLen < rgbHash.Length + saltLength + 2)
            {
                return false;
            }

            // Every PSS encoding ends in the 0xbc trailer byte.
            if (hashedMessage[hashedMessage.Length - 1] != 0xbc)
            {
                return false;
            }

            // Only the top bits of the first byte beyond emBits must be zero. For a 2048-bit
            // modulus, bits = 2047 & 7 = 7 and the mask is 0xff << 7, so only the highest bit must
            // be clear.
            int bits = (keyParts.PrimaryHandle.w() - 1) & 7;
            if ((hashedMessage[0] & (0xff << bits)) != 0)
            {
                return false;
            }

            // The encoded message is maskedDB followed by the hash. maskedDB is emLen - hLen - 1
            // bytes long, and the last byte is the 0xbc trailer.
            int maskLen = emLen - hnLen - 1;
            byte[] maskedDB = new byte[maskLen];
            byte[] hashValue = new byte[hnLen];
            MdnMessage.S<System.Array, System.Array>(hashedMessage, 0, maskedDB, 0, maskedDB.Length, 479, 455);
            MdnMessage.S<System.Array, System.Array>(hashedMessage, maskedDB.Length, hashValue, 0, hnLen, 463, 471);

            Pkcs12KeyGenerator mgf = new Pkcs12KeyGenerator();
            try
            {
                mgf.SetHashName(mgf1HashAlg);
            }
            catch (System.Exception)
            {
            }

            byte[] dbmask = mgf.Transform(hashValue, maskLen);
            byte[] DB = new byte[maskLen];

            for (int j = 0; j < maskLen; j++)
            {
                DB[j] = (byte)(maskedDB[j] ^ dbmask[j]);
            }

            // Clears the same leading bits in the unmasked DB so they cannot affect the search for
            // the 0x01 separator.
            if (bits > 0)
            {
                DB[0] &= (byte)(0xff >> (8 - bits));
            }

            int DBOffset = 0;
            // Skips the zero padding up to the 0x01 separator. The bound keeps DBOffset inside DB
            // even when DB is all zeros.
            while (DB[DBOffset] == 0 && DBOffset < maskLen - 1)
            {
                DBOffset++;
            }

            if (DB[DBOffset++] != 0x01)
            {
                return false;
            }

            // The salt length is checked only when it is positive. With zero, any length of
            // remaining bytes is taken as the salt region.
            if (saltLength > 0 && maskLen - DBOffset != saltLength)
            {
                return false;
            }

            // The salt is the last saltLength bytes of DB, directly after the separator.
            byte[] salt = new byte[saltLength];
            MdnMessage.S<System.Array, System.Array>(DB, maskLen - saltLength, salt, 0, saltLength, 105, 113);

            byte[] Cp = new byte[8];

            //M' = (0x)00 00 00 00 00 00 00 00 || mHash || salt
            byte[] MPrime = new byte[hnLen];
            // The hash object is reset and then fed the three parts of M' in order. Changing that
            // order changes the digest.
            SftpConnectorException.InitializeHash<System.Security.Cryptography.HashAlgorithm>(oh as System.Security.Cryptography.HashAlgorithm, 'υ', 920);
            StreamBuffer.TransformHash<System.Security.Cryptography.HashAlgorithm>(oh as System.Security.Cryptography.HashAlgorithm, Cp, 0,
                Cp.Length, MPrime, 0, '\u0017', 'c');
            StreamBuffer.TransformHash<System.Security.Cryptography.HashAlgorithm>(oh as System.Security.Cryptography.HashAlgorithm, rgbHash, 0,
                rgbHash.Length, MPrime, 0, 'ͨ', '̜');
            HashBlockFinalizer.e<System.Security.Cryptography.HashAlgorithm>(oh as System.Security.Cryptography.HashAlgorithm, salt, 0, salt.Length, 10, 'u');
            MPrime = HashComputer.c<System.Security.Cryptography.HashAlgorithm>(oh as System.Security.Cryptography.HashAlgorithm, 404, 422);

            // The hash stored in the encoding must equal the hash recomputed over the eight zero
            // bytes, mHash and salt.
            for (int j = 0; j < hashValue.Length; j++)
            {
                if (hashValue[j] != MPrime[j])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Decodes and compares the hashed data.
        /// </summary>
        /// <param name="rgbHash">
        /// The calculated hashed data.
        /// </param>
        /// <param name="rgbHashOid">
        /// The expected encoded hash algorithm OID.
        /// </param>
        /// <param name="rgbSignature">
        /// The signature to verify against.
        /// </param>
        /// <returns>
        /// True if the hashed data matches, false otherwise.
        /// </returns>
        private bool VerifyPkcs1(byte[] rgbHash, byte[] rgbHashOid, byte[] rgbSignature)
        {
            if (rgbHash == null)
            {
                throw new System.ArgumentNullException("rgbHash");
            }
            if (rgbSignature == null)
            {
                throw new System.ArgumentNullException("rgbSignature");
            }
            if (rgbHash.Length != rgbHashOid[rgbHashOid.Length - 1])
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid hash size.");
            }
            if (keyParts.PrimaryHandle == null)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA parameters not set.");
            }

            int keyLength = (keyParts.PrimaryHandle.w() + 7) / 8;
            if (keyLength < rgbHashOid.Length + rgbHash.Length + 11)
            {
                throw new System.Security.Cryptography.CryptographicException("RSA key too short to decrypt message.");
            }
            byte[] rgbvalue = this.PublicKeyOperation(rgbSignature);
            // The public key operation result is padded to the key length so the fixed offsets
            // below line up.
            rgbvalue = PadToLength(rgbvalue, keyLength);

            if (rgbvalue[0] != 0x00 || rgbvalue[1] != 0x01)
            {
                return false;
            }

            // offset points at the zero separator just before the DigestInfo prefix. Every byte
            // from index 2 up to it must be 0xff.
            int offset = keyLength - rgbHashOid.Length - rgbHash.Length - 1;

            for (int z = 2; z < offset; z++)
            {
                if (rgbvalue[z] != 0xff)
                {
                    return false;
                }
            }
            if (rgbHashOid != md5Sha1Marker)
            {
                if (rgbvalue[offset++] != 0x00)
                {
                    return false;
                }
                for (int z = 0; z < rgbHashOid.Length; z++)
                {
                    if (rgbvalue[offset + z] != rgbHashOid[z])
                    {
                        return false;
                    }
                }
            }
            else
            {
                // For MD5SHA1 the separator position is stepped over and the marker length is
                // added below, so the hash is compared from the same position EncodeSignature
                // used.
                ++offset;
            }

            offset += rgbHashOid.Length;
            for (int z = 0; z < rgbHash.Length; z++)
            {
                if (rgbvalue[offset] != rgbHash[z])
                {
                    return false;
                }
                offset++;
            }
            return true;
        }

        /// <summary>
        /// Verifies the signature of the specified data.
        /// </summary>
        /// <param name="rgbData">
        /// The data to hash and verify.
        /// </param>
        /// <param name="halg">
        /// The hashing algorithm used to hash the original data.
        /// </param>
        /// <param name="rgbSignature">
        /// An array of bytes containing the signatures to compare the
        /// computed hashed value against.
        /// </param>
        /// <returns>
        /// True if the hashed data is verified, false otherwise.
        /// </returns>
        public bool VerifySignature(byte[] rgbData, object halg, byte[] rgbSignature)
        {
            object z = CreateHashAlgorithm(halg);
            bool result = VerifyPkcs1(HostConfig.ComputeHash<System.Security.Cryptography.HashAlgorithm>((System.Security.Cryptography.HashAlgorithm)z, rgbData, 811, 886), GetHashOid(z as System.Security.Cryptography.HashAlgorithm), rgbSignature);
            return result;
        }

        /// <summary>
        /// Verify the specified hash's signature.
        /// </summary>
        /// <param name="rgbHash">
        /// The hashed data to verify.
        /// </param>
        /// <param name="str">
        /// The name of the hash algorithm used.
        /// </param>
        /// <param name="rgbSignature">
        /// The signature to verify against.
        /// </param>
        /// <returns>
        /// True if the data is verified, false otherwise.
        /// </returns>
        public bool VerifySignatureByName(byte[] rgbHash, string str, byte[] rgbSignature)
        {
            // The hash name is also passed as the MGF name, but with usePss false it is never
            // used.
            bool z =
                VerifyDispatch(rgbHash, str, rgbSignature, false, str, 0);
            return z;
        }

        /// <summary>
        /// Verify the specified hash's signature.
        /// </summary>
        /// <param name="rgbHash">
        /// The hashed data to verify.
        /// </param>
        /// <param name="str">
        /// The name of the hash algorithm used.
        /// </param>
        /// <param name="rgbSignature">
        /// The signature to verify against.
        /// </param>
        /// <param name="usePss">
        /// True to verify a PSS signature, false for PKCS#1 v1.5.
        /// </param>
        /// <param name="mgf1HashAlg">
        /// The mask generatation method hash algorithm to use.
        /// </param>
        /// <param name="saltLength">
        /// The salt length to expect.
        /// </param>
        /// <returns>
        /// True if the data is verified, false otherwise.
        /// </returns>
        public bool VerifyDispatch(byte[] rgbHash, string str, byte[] rgbSignature, bool usePss, string mgf1HashAlg, int saltLength)
        {
            bool result;
            // For PSS the hash name goes to CreateHashAlgorithm. For v1.5 it selects the
            // DigestInfo prefix instead.
            if (usePss)
            {
                result = this.VerifyPss(rgbHash, str, mgf1HashAlg, rgbSignature, saltLength);
            }
            else
            {
                result = VerifyPkcs1(rgbHash, GetHashOidByName(str), rgbSignature);
            }
            return result;
        }

        /// <summary>
        /// Generates an RSA keypair.
        /// </summary>
        private void GenerateKeyPair()
        {
            publicExponent = new BigNumber("65537");
            System.Random random = new CryptoRandom();
            while (true)
            {
                // P and Q each get half the key size. The larger is kept as P, which InverseQ and
                // the CRT steps rely on.
                primeP = new BigNumber(KeySizeValue / 2, 100, random);
                object swap;
                keyParts.SecondaryHandle = new BigNumber(KeySizeValue / 2, 100, random);

                if (primeP.by(keyParts.SecondaryHandle) < 0)
                {
                    swap = primeP;
                    primeP = keyParts.SecondaryHandle;
                    keyParts.SecondaryHandle = (BigNumber)swap;
                }
                keyParts.PrimaryHandle = primeP.i(keyParts.SecondaryHandle);
                // Candidates whose modulus does not have exactly KeySizeValue bits are thrown away
                // and the loop draws new primes.
                if (keyParts.PrimaryHandle.w() == KeySizeValue)
                {
                    object pMinusOne = primeP.x(BigNumber.g);
                    object qMinusOne = keyParts.SecondaryHandle.x(BigNumber.g);
                    object phi = ((BigNumber)pMinusOne).i((BigNumber)qMinusOne);
                    keyParts.AcnHandle = (BigNumber)publicExponent.l(phi as BigNumber);
                    keyParts.ContextHandle = publicExponent.l(pMinusOne as BigNumber);
                    keyParts.ReferenceHandle = publicExponent.l(qMinusOne as BigNumber);
                    inverseQ = keyParts.SecondaryHandle.l(primeP);
                    // The pair is kept only if D is as many bytes long as the modulus. Otherwise
                    // the loop draws again.
                    if ((keyParts.AcnHandle.w() + 7) / 8 == KeySizeValue / 8)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the name of the signature algorithm.
        /// </summary>
        public override string SignatureAlgorithm
        {
            get
            {
                return "RSA-PKCS1-KeyEx";
            }
        }

        /// <summary>
        /// Returns the name of the key exchange algorithm.
        /// </summary>
        public override string KeyExchangeAlgorithm
        {
            get
            {
                return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            }
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~PaddedRsa()
        {
            // The finalizer calls Dispose(false), which does nothing here.
            Dispose(false);
        }

        /// <summary>
        /// Resource cleanup.
        /// </summary>
        /// <param name="disposing">
        /// True if we are disposing managed resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Random source backed by a cryptographic random number generator.
        /// </summary>
        private sealed class CryptoRandom : System.Random
        {
            private readonly System.Security.Cryptography.RandomNumberGenerator generator = new System.Security.Cryptography.RNGCryptoServiceProvider();

            protected override double Sample()
            {
                byte[] data = new byte[8];
                generator.GetBytes(data);
                // Takes the top 53 random bits and divides by 2^53, so Sample is in [0, 1) and
                // never reaches 1.
                return (System.BitConverter.ToUInt64(data, 0) >> 11) / 9007199254740992.0;
            }

            public override int Next()
            {
                // Because Sample is below 1, Next stays below int.MaxValue.
                return (int)(Sample() * int.MaxValue);
            }

            public override int Next(int minValue, int maxValue)
            {
                // Widened to long so that maxValue - minValue cannot overflow for extreme bounds.
                // The result is in [minValue, maxValue).
                return (int)(minValue + Sample() * ((long)maxValue - minValue));
            }

            public override void NextBytes(byte[] buffer)
            {
                generator.GetBytes(buffer);
            }
        }
    }
    #endregion
}
