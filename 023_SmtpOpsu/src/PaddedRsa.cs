/*
 * Implements an RSA key object that encrypts, decrypts, signs and verifies with big-integer
 * arithmetic. Each operation builds or checks a padded block the size of the modulus: PKCS#1 v1.5
 * for encryption and signatures, OAEP for encryption and PSS for signatures. The block is then run
 * through PublicOperation (encrypt, verify) or PrivateOperation (decrypt, sign). Key values are
 * split between this class's own fields and the keyParts record. Before any operation the key must
 * come from ImportParameters, or from GenerateKeyPair, which ExportParameters calls when no
 * modulus is set.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SmtpOpsu {
    internal sealed class PaddedRsa : RSA {
        /// <summary>
        /// Constant hash values chosen by digest length, used as the OAEP label hash when the label
        /// is null or empty.
        /// </summary>
        private static byte[] EmptySha1Hash;
        private static byte[] EmptySha224Hash;
        private static byte[] EmptySha256Hash;
        private static byte[] EmptySha384Hash;
        private static byte[] EmptySha512Hash;
        /// <summary>
        /// Byte prefixes written in front of the hash in PKCS#1 v1.5 signatures. SignPkcs1 and
        /// VerifyPkcs1 read each table's last byte as the hash length it requires.
        /// </summary>
        private static byte[] Md2Prefix;
        private static byte[] Md5Prefix;
        private static byte[] Sha1Prefix;
        private static byte[] Sha256Prefix;
        private static byte[] Sha384Prefix;
        private static byte[] Sha512Prefix;
        private static byte[] Sha224Prefix;
        private static byte[] Ripemd160Prefix;
        private static byte[] Md5Sha1Prefix;
        private static byte[] EmptyPrefix;
        /// <summary>
        /// Shared message for every PKCS#1 v1.5 decryption padding failure.
        /// </summary>
        private static string InvalidCipherText;

        /// <summary>
        /// publicExponent, primeP and exponentP live here; the modulus, private exponent, q, its
        /// CRT exponent and inverse live in keyParts.
        /// </summary>
        private BigNum publicExponent;
        private BigNum primeP;
        private BigNum exponentP;
        /// <summary>
        /// Also carries checkKeySize, which only ImportParameters reads.
        /// </summary>
        FileStore.KeyParts keyParts;

        /// <summary>
        /// Chooses the signature prefix from the runtime type of a hash instance. Type tests run in
        /// order, so the first matching type decides. Any type not listed throws
        /// CryptographicException.
        /// </summary>
        private static byte[] GetHashPrefix (HashAlgorithm hash) {
            if (hash is Md5Algorithm)
                return Md5Prefix;
            else if (hash is QuadeRix.Md2Hash)
                return Md2Prefix;
            else if (hash is Hash160Algorithm)
                return Sha1Prefix;
            else if (hash is Hash224Algorithm)
                return Sha224Prefix;
            else if (hash is Hash256Algorithm)
                return Sha256Prefix;
            else if (hash is Hash384Algorithm)
                return Sha384Prefix;
            else if (hash is Hash512Algorithm)
                return Sha512Prefix;
            else if (hash is Md5Sha1Algorithm)
                return Md5Sha1Prefix;
            else if (hash is LineJoiner)
                return Ripemd160Prefix;
            else
                throw new CryptographicException ("Unsupported hash.");
        }

        /// <summary>
        /// Maps a hash name to its signature prefix after converting the name to upper case. A null
        /// name selects the SHA1 prefix. RIPEMD160 matches with or without the hyphen.
        /// </summary>
        private static byte[] GetHashPrefixByName (string name) {
            if (name != null) name = Rc5Cipher.NormalizeToUpper (name, '\u01A8', '\u01E4');
            if ((name == null) || NodeLocation.MatchesText (name, "SHA1", 848, '\u036F'))
                return Sha1Prefix;
            else if (NodeLocation.MatchesText (name, "MD5", 580, '\u027B'))
                return Md5Prefix;
            else if (NodeLocation.MatchesText (name, "MD2", 960, '\u03FF'))
                return Md2Prefix;
            else if (NodeLocation.MatchesText (name, "SHA256", 1020, '\u03C3'))
                return Sha256Prefix;
            else if (NodeLocation.MatchesText (name, "SHA384", 454, '\u01F9'))
                return Sha384Prefix;
            else if (NodeLocation.MatchesText (name, "SHA512", 354, '\u015D'))
                return Sha512Prefix;
            else if (NodeLocation.MatchesText (name, "SHA224", 973, '\u03F2'))
                return Sha224Prefix;
            else if (NodeLocation.MatchesText (name, "RIPEMD160", 15, '0') ||
                     NodeLocation.MatchesText (name, "RIPEMD-160", 61, '\u0002'))
                return Ripemd160Prefix;
            else if (name.Equals ("MD5SHA1"))
                return Md5Sha1Prefix;
            // The name matched none of the known hashes.
            throw new CryptographicException ("Unsupported hash.");
        }

        /// <summary>
        /// Turns the caller's hash argument into a HashAlgorithm. A string goes through
        /// ArrayZeroer.CreateHashAlgorithm and is cast with 'as', so a result that is not a
        /// HashAlgorithm comes back as null. An instance is returned as it is.
        /// </summary>
        private static HashAlgorithm CreateHashAlgorithm (object hashAlgorithm) {
            if (hashAlgorithm == null)
                throw new ArgumentNullException ("halg");
            if (hashAlgorithm is string)
                return ArrayZeroer.CreateHashAlgorithm ((string) hashAlgorithm) as HashAlgorithm;
            else if (hashAlgorithm is HashAlgorithm)
                return (HashAlgorithm) hashAlgorithm;
            // Any other type, such as a byte array, is rejected here.
            throw new ArgumentException ("RSA requires a hash.");
        }

        public PaddedRsa () : this (false) {}

        /// <summary>
        /// All key values start unset, so the first ExportParameters call generates a key unless
        /// ImportParameters ran first.
        /// </summary>
        public PaddedRsa (bool persistKey) {
            keyParts.modulus = null;
            publicExponent = null;
            keyParts.privateExponent = null;
            primeP = null;
            keyParts.primeQ = null;
            keyParts.inverseQ = null;
            exponentP = null;
            keyParts.exponentQ = null;
            keyParts.checkKeySize = false;
            // persistKey only controls whether ImportParameters enforces LegalKeySizesValue.
            keyParts.checkKeySize = persistKey;
            // Allowed sizes run from 384 to 4096 bits in steps of 8.
            LegalKeySizesValue = new KeySizes[] {new KeySizes (384, 4096, 8)};
            KeySizeValue = 1024;		// mimic Windows CryptoAPI
        }

        // Raw public key operation
        private byte[] PublicOperation (byte[] input) {
            // Computes input^e mod n. Both the modulus and the public exponent must be present.
            if ((keyParts.modulus == null) || (publicExponent == null))
                throw new CryptographicException ("RSA parameters not set (public key data missing).");
            // The input is read as a positive big-endian number.
            BigNum value = new BigNum (1, input);
            var output = ArrayZeroer.GetBytes (value.ModPow (publicExponent, keyParts.modulus));
            // ensure the output is as long as the key (= KeySize/8)
            if (output.Length < KeySizeValue / 8) {
                // Leading zeros are added on the left so the number keeps its value. Example: a
                // 1024-bit key gives 128 bytes, so a 126-byte result gets two zero bytes in front.
                byte[] padded = new byte[KeySizeValue / 8];
                Buffer.BlockCopy (output, 0, padded, padded.Length - output.Length, output.Length);
                output = padded;
            }
            return output;
        }

        /// <summary>
        /// Runs the private-key operation, using CRT when p, q, dP, dQ and qInv are all set,
        /// otherwise input^d mod n. It needs either d with n, or p, q and qInv. If only the last
        /// group is present but dP or dQ is missing, the inner else throws.
        /// </summary>
        private byte[] PrivateOperation (byte[] input) {
            // Passing this check is not enough on its own: the branches below need either the full
            // CRT set or d with n.
            if (((keyParts.privateExponent == null) || (keyParts.modulus == null)) && (primeP == null || keyParts.primeQ == null || keyParts.inverseQ == null))
                throw new CryptographicException ("RSA parameters not set (private key data missing).");
            BigNum value = new BigNum (1, input);
            byte[] output = null;
            // decryption using CRT (if possible)
            if (exponentP != null && keyParts.exponentQ != null && primeP != null && keyParts.primeQ != null && keyParts.inverseQ != null) {
                // Garner recombination: m1 = c^dP mod p and m2 = c^dQ mod q.
                BigNum m1 = value.ModPow (exponentP, primeP);
                BigNum m2 = value.ModPow (keyParts.exponentQ, keyParts.primeQ);
                BigNum difference = m1.Subtract (m2);
                // h = (m1 - m2) * qInv mod p, then m = m2 + q*h gives the value mod n without a
                // full-size exponentiation.
                BigNum h = difference.Multiply (keyParts.inverseQ).Mod (primeP);
                BigNum product = keyParts.primeQ.Multiply (h);
                BigNum result = m2.Add (product);
                output = result.ToByteArray ();
            } else if (keyParts.privateExponent != null && keyParts.modulus != null) {
                // decryption
                output = value.ModPow (keyParts.privateExponent, keyParts.modulus).ToByteArray ();
            } else {
                throw new CryptographicException ("RSA parameters not set (private key data missing).");
            }

            // drop a leading 0x00 byte
            if (output[0] == 0x00) {
                // Only one leading 0x00 is removed. DecryptOaep pads back to key length
                // afterwards, while DecryptPkcs1 then reads the block type at index 0.
                byte[] trimmed = new byte[output.Length - 1];
                Buffer.BlockCopy (output, 1, trimmed, 0, trimmed.Length);
                output = trimmed;
            }

            return output;
        }

        /// <summary>
        /// Decrypts an OAEP block laid out as 0x00 || maskedSeed || maskedDB. The seed is unmasked
        /// with MGF(maskedDB), and then the DB is unmasked with MGF(seed). The label hash, the zero
        /// run, the 0x01 marker and the leading zero are folded into one check value, so every
        /// format failure throws the same message.
        /// </summary>
        internal byte[] DecryptOaep (byte[] data, byte[] label, Object hashAlgorithm, String mgfHashName) {
            if (data == null)
                throw new ArgumentNullException ("rgb");
            if (keyParts.modulus == null)
                throw new CryptographicException ("RSA parameters not set.");
            // With no hash argument, lengths assume a 20-byte digest and the label hash defaults
            // to EmptySha1Hash.
            int hashLength = 20; // sha1 length
            HashAlgorithm hash = null;
            if (hashAlgorithm != null) {
                // Create the hash algorithm and get its length
                hash = CreateHashAlgorithm (hashAlgorithm);
                hashLength = ArrayZeroer.GetHashSize (hash) / 8;
            }

            // Extract the Key Modulus length in bytes
            int keyLength = (keyParts.modulus.BitLength () + 7) / 8;
            // Room is needed for the leading zero, the seed, the label hash and the 0x01 marker.
            // With a 20-byte hash the key must be at least 42 bytes.
            if (keyLength < (2 * hashLength + 2))
                throw new CryptographicException ("RSA key too short.");

            // PrivateOperation may drop the leading zero, so the result is left-padded back to
            // keyLength just below.
            var decrypted = PrivateOperation (data);
            if (decrypted.Length > keyLength)
                throw new CryptographicException ("Invalid cipher text length.");

            // After this copy, encoded[0] is the header byte that must be zero.
            var encoded = new byte[keyLength];
            Buffer.BlockCopy (decrypted, 0, encoded, keyLength - decrypted.Length, decrypted.Length);

            // A mask hash name that SetHashAlgorithm rejects is ignored, and the deriver keeps its
            // initial setting.
            var mgf = new PasswordDeriver ();
            if (!(CertificateCodec.IsEmptyText (mgfHashName))) {
                try {
                    mgf.SetHashAlgorithm (mgfHashName);
                } catch (Exception) {
                }
            }

            // ((0x00||) maskedSeed||maskedDb)
            var maskedDb = new byte[keyLength - hashLength - 1];
            // Example: keyLength 128 with a 20-byte hash gives maskedDB as bytes 21..127 (107
            // bytes) and the seed as bytes 1..20.
            Buffer.BlockCopy (encoded, hashLength + 1, maskedDb, 0, keyLength - hashLength - 1);
            // The seed mask is derived from the still-masked DB, so the seed must be recovered
            // before the DB.
            var seedMask = mgf.Transform (maskedDb, hashLength);
            var seed = new byte[hashLength];
            for (int index = 0; index < hashLength; index++)
                seed[index] = (byte)(encoded[index + 1] ^ seedMask[index]);
            // The DB mask comes from the recovered seed and covers the whole DB.
            var dbMask = mgf.Transform (seed, maskedDb.Length);
            for (int index = 0; index < maskedDb.Length; index++)
                maskedDb[index] ^= dbMask[index];

            // The header byte starts the OR-accumulated check, so a nonzero header makes the
            // result fail.
            int check = encoded[0]; // Should be 0x00
            // A non-empty label is hashed with the chosen algorithm. Otherwise the empty-label
            // constant whose length matches hashLength is used, with EmptySha1Hash as the
            // fallback.
            byte[] labelHash = null;
            if (label != null && label.Length > 0) labelHash = (hash != null) ? MacDataEncoder.ComputeMac (hash, label, 834, 878) : EmptySha1Hash;
            else if (hashLength == EmptySha1Hash.Length) labelHash = EmptySha1Hash;
            else if (hashLength == EmptySha224Hash.Length) labelHash = EmptySha224Hash;
            else if (hashLength == EmptySha256Hash.Length) labelHash = EmptySha256Hash;
            else if (hashLength == EmptySha384Hash.Length) labelHash = EmptySha384Hash;
            else if (hashLength == EmptySha512Hash.Length) labelHash = EmptySha512Hash;
            else labelHash = EmptySha1Hash;

            int position;
            // The first hashLength bytes of the DB must equal the label hash.
            for (position = 0; position < hashLength; position++)
                check |= (byte)(maskedDb[position] ^ labelHash[position]);
            // The scan skips the zero padding but stops at the last DB index, so position always
            // stays inside maskedDb.
            for (position = hashLength; position < keyLength - hashLength - 2; position++) {
                if (maskedDb[position] != 0x00) break;
            }
            // The first nonzero byte after the padding must be the 0x01 marker.
            check |= (byte)(maskedDb[position] ^ 0x01);
            // Any bad header, label hash or marker reaches this single throw.
            if (check != 0) {
                throw new CryptographicException ("Invalid cipher text length.");
            }
            // The message starts right after the marker and may be empty.
            position++;
            var message = new byte[maskedDb.Length - position];
            Array.Copy (maskedDb, position, message, 0, maskedDb.Length - position);
            return message;
        }

        /// <summary>
        /// Decrypts a PKCS#1 v1.5 type 2 block. Because PrivateOperation drops the leading zero,
        /// the block type is at index 0, followed by nonzero padding, a 0x00 separator and the
        /// message.
        /// </summary>
        internal byte[] DecryptPkcs1 (byte[] data) {
            if (data == null)
                throw new ArgumentNullException ("rgb");
            if (keyParts.modulus == null)
                throw new CryptographicException ("RSA parameters not set.");
            // Extract the Key Modulus length in bytes
            int keyLength = (keyParts.modulus.BitLength () + 7) / 8;
            // Eleven bytes is the fixed overhead of this padding format.
            if (keyLength < 11)
                throw new CryptographicException ("RSA key too short to decrypt message.");

            var decrypted = PrivateOperation (data);
            if (decrypted.Length > keyLength)
                throw new CryptographicException ("Invalid cipher text length.");

            // Block types above 2 are rejected.
            if ((decrypted[0] & 0xFF) > 0x02)
                throw new CryptographicException (InvalidCipherText);
            // Finds the first 0x00 after the type byte. Everything between them is padding.
            int separator = 1;
            while (separator < decrypted.Length && decrypted[separator] != 0x00)
                separator++;
            // At least 8 padding bytes before the 0x00 separator
            if (separator < 9)
                throw new CryptographicException (InvalidCipherText);
            // With no separator there is no message boundary.
            if (separator == decrypted.Length)
                throw new CryptographicException (InvalidCipherText);
            // Example: a 127-byte block with the separator at index 20 yields the 106 bytes at
            // 21..126.
            var message = new byte[decrypted.Length - separator - 1];
            Buffer.BlockCopy (decrypted, separator + 1, message, 0, message.Length);
            return message;
        }

        /// <summary>
        /// Chooses OAEP or PKCS#1 v1.5 decryption. label, hashAlgorithm and mgfHashName are used
        /// only by OAEP.
        /// </summary>
        public byte[] Decrypt (byte[] data, bool useOaep, byte[] label, Object hashAlgorithm, String mgfHashName) {
            if (useOaep) return DecryptOaep (data, label, hashAlgorithm, mgfHashName);
            else return DecryptPkcs1 (data);
        }

        /// <summary>
        /// Decryption through the RSA base-class entry point always uses PKCS#1 v1.5 padding.
        /// </summary>
        public override byte[] DecryptValue (byte[] rgb) {
            return DecryptPkcs1 (rgb);
        }

        /// <summary>
        /// Builds DB = lHash || PS || 0x01 || M and masks it with MGF(seed), where the seed is
        /// random. It then masks the seed with MGF(maskedDB) and encrypts 0x00 || maskedSeed ||
        /// maskedDB with the public key.
        /// </summary>
        internal byte[] EncryptOaep (byte[] data, byte[] padding, RandomNumberGenerator random, byte[] label, Object hashAlgorithm, String mgfHashName) {
            if (data == null)
                throw new ArgumentNullException ("rgb");
            if (keyParts.modulus == null)
                throw new CryptographicException ("RSA parameters not set.");

            // Lengths default to a 20-byte digest and EmptySha1Hash when no hash argument is
            // given.
            int hashLength = 20; // sha1 length
            HashAlgorithm hash = null;
            if (hashAlgorithm != null) {
                // Create the hash algorithm and get its length
                hash = CreateHashAlgorithm (hashAlgorithm);
                hashLength = ArrayZeroer.GetHashSize (hash) / 8;
            }

            // Extract the Key Modulus length in bytes
            int keyLength = (keyParts.modulus.BitLength () + 7) / 8;

            // If the key is shorter than 2*hashLength + 2 bytes, the limit is negative and even an
            // empty message is rejected.
            if (data.Length > keyLength - 2 * hashLength - 2)
                throw new CryptographicException ("Message too long.");

            // DB
            var db = new byte[keyLength - hashLength - 1];

            // Same label-hash choice as DecryptOaep, so both sides derive the same lHash.
            byte[] labelHash = null;
            if (label != null && label.Length > 0) labelHash = (hash != null) ? MacDataEncoder.ComputeMac (hash, label, 637, 593) : EmptySha1Hash;
            else if (hashLength == EmptySha1Hash.Length) labelHash = EmptySha1Hash;
            else if (hashLength == EmptySha224Hash.Length) labelHash = EmptySha224Hash;
            else if (hashLength == EmptySha256Hash.Length) labelHash = EmptySha256Hash;
            else if (hashLength == EmptySha384Hash.Length) labelHash = EmptySha384Hash;
            else if (hashLength == EmptySha512Hash.Length) labelHash = EmptySha512Hash;
            else labelHash = EmptySha1Hash;
            // The label hash fills the first hashLength bytes of the DB.
            int position = 0;
            Buffer.BlockCopy (labelHash, 0, db, position, labelHash.Length);
            position += hashLength;
            // Example: keyLength 128, a 20-byte hash and a 30-byte message give padLength 56. The
            // DB is 107 bytes: lHash 0..19, PS 20..75, 0x01 at 76 and the message at 77..106.
            int padLength = keyLength - data.Length - 2 * hashLength - 2;
            // Caller bytes, if given, fill the PS area up to padLength. Any rest of PS stays zero.
            // Encrypt passes null, so PS is all zeros there.
            if (padLength > 0 && padding != null) {
                if (padding.Length > padLength) {
                    Buffer.BlockCopy (padding, 0, db, position, padLength);
                } else {
                    Buffer.BlockCopy (padding, 0, db, position, padding.Length);
                }
            }
            // position is advanced by the full padLength whatever padding supplied, so the marker
            // always lands right before the message.
            position += padLength;
            db[position++] = 0x01;
            Buffer.BlockCopy (data, 0, db, position, data.Length);

            // Create our OAEP Encoding
            var mgf = new PasswordDeriver ();
            // A rejected mask hash name is ignored, as in DecryptOaep.
            if (!(CertificateCodec.IsEmptyText (mgfHashName))) {
                try {
                    mgf.SetHashAlgorithm (mgfHashName);
                } catch (Exception) {
                }
            }
            // The seed has hashLength bytes, to match the seed area of the block.
            var seed = ArrayZeroer.GetRandomBytes (random, hashLength);
            // The DB is masked first because the seed mask is derived from the masked DB. The
            // order is the reverse of decryption.
            var dbMask = mgf.Transform (seed, db.Length);
            for (int index = 0; index < db.Length; index++)
                db[index] = (byte)(db[index] ^ dbMask[index]);
            var seedMask = mgf.Transform (db, hashLength);
            for (int index = 0; index < hashLength; index++)
                seed[index] = (byte)(seed[index] ^ seedMask[index]);

            // Byte 0 of the block stays zero, which keeps the value below the modulus.
            var encoded = new byte[keyLength];
            Buffer.BlockCopy (seed, 0, encoded, 1, hashLength);
            Array.Copy (db, 0, encoded, hashLength + 1, db.Length);
            // PublicOperation pads the result to the key size.
            var encrypted = PublicOperation (encoded);
            return encrypted;
        }

        /// <summary>
        /// Builds a PKCS#1 v1.5 type 2 block: 0x00 || 0x02 || nonzero random padding || 0x00 ||
        /// message. The block is then encrypted with the public key.
        /// </summary>
        internal byte[] EncryptPkcs1 (byte[] data, RandomNumberGenerator random) {
            if (data == null)
                throw new ArgumentNullException ("rgb");
            if (keyParts.modulus == null)
                throw new CryptographicException ("RSA parameters not set.");

            // Extract the Key Modulus length in bytes
            int keyLength = (keyParts.modulus.BitLength () + 7) / 8;

            // This leaves at least 8 padding bytes after the two header bytes and the separator.
            if (data.Length > keyLength - 11)
                throw new CryptographicException ("Message too long.");

            // Example: keyLength 128 with a 20-byte message gives padding at 2..106 (105 bytes),
            // the separator at 107 and the message at 108..127.
            var encoded = new byte[keyLength];
            encoded[1] = 0x02;
            // Fills the padding area with random bytes. The count is keyLength - data.Length - 3,
            // which is 105 in the example above.
            ArrayZeroer.FillRandom (encoded, 0x02, (keyLength - data.Length - 3));

            // Zero bytes in the padding become 1 so that none can be read as the separator. The
            // loop stops before the separator index, which stays 0x00.
            for (int index = 2; index < keyLength - data.Length - 1; index++) {
                if (encoded[index] == 0) {
                    encoded[index] = (byte)(1);
                }
            }

            Buffer.BlockCopy (data, 0, encoded, keyLength - data.Length, data.Length);
            var encrypted = PublicOperation (encoded);
            return encrypted;
        }

        /// <summary>
        /// Chooses OAEP or PKCS#1 v1.5 and creates a fresh random generator for each call.
        /// </summary>
        public byte[] Encrypt (byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashName) {
            if (useOaep) return this.EncryptOaep (data, null, new RNGCryptoServiceProvider (), label, hashAlgorithm, mgfHashName);
            else return this.EncryptPkcs1 (data, new RNGCryptoServiceProvider ());
        }

        /// <summary>
        /// Encryption through the RSA base-class entry point always uses PKCS#1 v1.5 padding.
        /// </summary>
        public override byte[] EncryptValue (byte[] rgb) {
            return this.EncryptPkcs1 (rgb, new RNGCryptoServiceProvider ());
        }

        /// <summary>
        /// Exports the key in RSAParameters form. The private fields, including the CRT values, are
        /// filled only on request.
        /// </summary>
        public override RSAParameters ExportParameters (bool includePrivateParameters) {
            // Calling export on a fresh object creates a new key pair of KeySizeValue bits.
            if (keyParts.modulus == null)
                GenerateKeyPair ();

            var parameters = new RSAParameters ();
            parameters.Modulus = keyParts.modulus.ToByteArray ();
            parameters.Exponent = ArrayZeroer.GetBytes (publicExponent);
            if (includePrivateParameters) {
                parameters.P = ArrayZeroer.GetBytes (primeP);
                parameters.Q = ArrayZeroer.GetBytes (keyParts.primeQ);
                parameters.DP = ArrayZeroer.GetBytes (exponentP);
                parameters.DQ = ArrayZeroer.GetBytes (keyParts.exponentQ);
                parameters.InverseQ = ArrayZeroer.GetBytes (keyParts.inverseQ);
                parameters.D = ArrayZeroer.GetBytes (keyParts.privateExponent);
            }
            return parameters;
        }

        /// <summary>
        /// Loads a key and replaces all earlier key values, so CRT values from a previous key never
        /// mix with a new modulus. Missing CRT values are derived where possible: dP = d mod (p-1),
        /// dQ = d mod (q-1) and qInv = q^-1 mod p.
        /// </summary>
        public override void ImportParameters (RSAParameters parameters) {
            BigNum modulus = null;
            BigNum exponent = null;
            BigNum privateExponent = null;
            // The modulus is required, and it must not be zero.
            if (parameters.Modulus == null)
                throw new CryptographicException ("Missing RSA parameter: Modulus.");
            modulus = new BigNum (1, parameters.Modulus);
            if (ValueFrame.ValuesEqual<object, object> (modulus, BigNum.Zero, 654, 734))
                throw new CryptographicException ("Invalid RSA parameter: Modulus cannot be zero.");

            // A key needs at least one exponent: a public-only key can encrypt and verify, and a
            // key with only d can decrypt and sign.
            if (parameters.Exponent == null && parameters.D == null)
                throw new CryptographicException ("Missing RSA parameters: Public or Private exponent must be present.");

            if (parameters.Exponent != null) {
                exponent = new BigNum (1, parameters.Exponent);
                if (ValueFrame.ValuesEqual<object, object> (exponent, BigNum.Zero, 389, 469))
                    throw new CryptographicException ("Invalid RSA parameter: Exponent cannot be zero.");
            }

            if (parameters.D != null) {
                privateExponent = new BigNum (1, parameters.D);
                if (ValueFrame.ValuesEqual<object, object> (privateExponent, BigNum.Zero, 727, 647))
                    throw new CryptographicException ("Invalid RSA paramete: D cannot be zero.");
            }

            // The size is checked only when the object was built with persistKey set to true.
            if (keyParts.checkKeySize && !(ArrayZeroer.IsLegalKeySize (LegalKeySizesValue, modulus.BitLength ())))
                ArrayZeroer.ThrowIllegalKeySize (LegalKeySizesValue);

            // KeySizeValue follows the imported modulus and sets the output length of
            // PublicOperation.
            KeySizeValue = modulus.BitLength ();
            keyParts.modulus = modulus;
            publicExponent = exponent;
            keyParts.privateExponent = privateExponent;
            // All CRT values are cleared before the optional parameters are read.
            primeP = (keyParts.primeQ = (keyParts.inverseQ = (exponentP = null)));
            keyParts.exponentQ = null;

            // For P, Q, DP, DQ and InverseQ, a zero-length array counts as absent.
            if ((parameters.P != null) && (parameters.P.Length > 0))
                primeP = new BigNum (1, parameters.P);

            if ((parameters.Q != null) && (parameters.Q.Length > 0))
                keyParts.primeQ = new BigNum (1, parameters.Q);

            // dP is derived only when d and p are both known. Otherwise it stays null and
            // PrivateOperation falls back to d and n.
            if ((parameters.DP != null) && (parameters.DP.Length > 0))
                exponentP = new BigNum (1, parameters.DP);
            else if ((keyParts.privateExponent != null) && (primeP != null))
                exponentP = keyParts.privateExponent.Mod (primeP.Subtract (BigNum.One));

            if ((parameters.DQ != null) && (parameters.DQ.Length > 0))
                keyParts.exponentQ = new BigNum (1, parameters.DQ);
            else if ((keyParts.privateExponent != null) && (keyParts.primeQ != null))
                keyParts.exponentQ = keyParts.privateExponent.Mod (keyParts.primeQ.Subtract (BigNum.One));

            // qInv can be derived from p and q even without d.
            if ((parameters.InverseQ != null) && (parameters.InverseQ.Length > 0))
                keyParts.inverseQ = new BigNum (1, parameters.InverseQ);
            else if ((primeP != null) && (keyParts.primeQ != null))
                keyParts.inverseQ = keyParts.primeQ.ModInverse (primeP);
        }

        /// <summary>
        /// Builds and signs a PKCS#1 v1.5 type 1 block: 0x00 || 0x01 || 0xFF run || 0x00 || prefix
        /// || hash. With Md5Sha1Prefix, only the hash follows the separator.
        /// </summary>
        private byte[] SignPkcs1 (byte[] hashValue, byte[] prefix) {
            if (hashValue == null)
                throw new ArgumentNullException ("rgbHash");
            // A non-empty prefix must end with a byte equal to the hash length. EmptyPrefix skips
            // this check.
            if ((prefix.Length > 0) && (hashValue.Length != prefix[prefix.Length - 1]))
                throw new CryptographicException ("Hash size invalid.");
            if (keyParts.modulus == null)
                throw new CryptographicException ("RSA parameters not set.");

            // The eleven bytes of overhead cover the two header bytes, at least 8 bytes of 0xFF
            // and the separator.
            int keyLength = (keyParts.modulus.BitLength () + 7) / 8;
            // This will happen if someone tries to sign a hash that is bigger than the public key.
            if (keyLength < (prefix.Length + hashValue.Length + 11))
                throw new CryptographicException ("RSA key too short to sign message.");

            // Bytes 0 and the separator are left at zero by the array allocation.
            var encoded = new byte[keyLength];
            encoded[1] = 0x01;
            /*Type 1, padding and value; per PKCS#1*/
            if (prefix != Md5Sha1Prefix) {
                // Example: SHA-256 with a 128-byte key and a 19-byte prefix gives start 77. The
                // 0xFF run covers 2..75, the separator is at 76, the prefix at 77..95 and the hash
                // at 96..127.
                int start = keyLength - prefix.Length - hashValue.Length;
                for (int index = 2; index < (start - 1); index++)
                    encoded[index] = 0xFF;

                /* Set the end of padding ("0x00") */
                Buffer.BlockCopy (prefix, 0, encoded, start, prefix.Length);
                // The hash fills the block up to its last byte.
                Buffer.BlockCopy (hashValue, 0, encoded, start + prefix.Length, hashValue.Length);
            } else {
                // Example: keyLength 128 with a 36-byte hash gives padLength 89. The 0xFF run
                // covers 2..90, the separator is at 91 and the hash at 92..127.
                int padLength = (keyLength - hashValue.Length - 3);
                for (int index = 2; index < (padLength + 2); index++)
                    encoded[index] = 0xFF;

                /* Set the end of padding ("0x00") */
                Buffer.BlockCopy (hashValue, 0, encoded, padLength + 3, hashValue.Length);
            }

            // The block starts with 0x00 0x01, so it is below the modulus.
            var signed = PrivateOperation (encoded);
            // The signature is left-padded because the private operation can yield fewer bytes
            // than the key length.
            var signature = PadToLength (signed, keyLength);
            return signature;
        }

        /// <summary>
        /// Left-pads with zeros up to length. An array that is already long enough is returned as
        /// it is, not copied and not truncated.
        /// </summary>
        private byte[] PadToLength (byte[] data, int length) {
            if (data.Length < length) {
                var padded = new byte[length];
                Buffer.BlockCopy (data, 0, padded, (length - data.Length), data.Length);
                data = padded;
            }
            var result = data;
            return result;
        }

        /// <summary>
        /// Signs an already computed hash with PSS. The encoded message is one bit shorter than the
        /// modulus, so its integer value stays below n.
        /// </summary>
        private byte[] SignPss (byte[] hashValue, object hashAlgorithm, string mgfHashName, int saltLength, RandomNumberGenerator random) {
            // A PSS signature requires a named mask hash.
            if ((mgfHashName == null) || (LimitedStream.GetStringLength (mgfHashName, 314, 307) == 0))
                throw new ArgumentNullException ("mgf1HashAlg");
            if (hashValue == null)
                throw new ArgumentNullException ("rgbHash");
            if (keyParts.modulus == null)
                throw new CryptographicException ("RSA parameters not set.");

            // encodedBits is the modulus bit length minus 1.
            var encoded = EncodePss (hashValue, hashAlgorithm, mgfHashName, keyParts.modulus.BitLength () - 1, saltLength, random);
            var signed = PrivateOperation (encoded);
            var keyLength = (keyParts.modulus.BitLength () + 7) / 8;
            var signature = PadToLength (signed, keyLength);
            return signature;
        }

        /// <summary>
        /// Builds the PSS encoding: H = Hash(eight zero bytes || mHash || salt), DB = zero padding
        /// || 0x01 || salt masked with MGF(H), and EM = maskedDB || H || 0xbc.
        /// </summary>
        private byte[] EncodePss (byte[] hashValue, object hashAlgorithm, string mgfHashName, int encodedBits, int saltLength, RandomNumberGenerator random) {
            var hash = CreateHashAlgorithm (hashAlgorithm);
            // Example: a 1024-bit modulus gives encodedBits 1023 and encodedLength 128.
            var encodedLength = (encodedBits + 7) / 8;
            // A negative salt length means a salt as long as the hash output.
            if (saltLength < 0) saltLength = ArrayZeroer.GetHashSize (hash) / 8;
            // The block needs room for the hash, the salt, the 0x01 marker and the 0xbc trailer.
            if (encodedLength < (hashValue.Length + saltLength + 2))
                throw new CryptographicException ("RSA key too short to sign message.");

            // A zero salt length leaves the salt empty, which is deterministic.
            byte[] salt = new byte[0];
            if (saltLength > 0) salt = ArrayZeroer.GetRandomBytes (random, saltLength);

            // This buffer only receives output from the block calls. digest is replaced by the
            // final hash below.
            var digest = new byte[hashValue.Length];

            // M' = Eight 0x00 octets || mHash || salt
            var zeros = new byte[8];
            // The eight zero bytes and mHash are fed as blocks, and the salt is fed as the final
            // block. The full hash is then read back.
            DsaEncodedKey.TransformHashBlock (hash, zeros, 0, zeros.Length, digest, 0, '\u014F', 309);
            DsaEncodedKey.TransformHashBlock (hash, hashValue, 0, hashValue.Length, digest, 0, '\u0015', 111);
            BlockEncryptor2.TransformFinal (hash, salt, 0, salt.Length, 404, 493);

            // H = Hash(M') 
            digest = NativeHelpers.ComputeHash (hash, 205, 211);

            // DB = PS || 0x01 || salt
            var dbLength = encodedLength - hashValue.Length - 1;
            // Here too a rejected mask hash name is swallowed.
            var mgf = new PasswordDeriver ();
            try {
                mgf.SetHashAlgorithm (mgfHashName);
            } catch (Exception) {
            }
            // The mask length equals the DB length: encodedLength - hashValue.Length - 1, which is
            // 95 in the 128-byte example with a 32-byte hash.
            var dbMask = mgf.Transform (digest, dbLength);
            var db = new byte[dbLength];
            // In that example with a 32-byte salt, 0x01 goes at index 62, the salt fills 63..94
            // and bytes 0..61 stay zero.
            db[dbLength - saltLength - 1] = 0x01;
            Buffer.BlockCopy (salt, 0, db, dbLength - saltLength, saltLength);
            for (int index = 0; index < dbLength; index++)
                db[index] = (byte)(db[index] ^ dbMask[index]);

            // This counts the bits of the top byte that the modulus length allows, which is 1023 &
            // 7 = 7 for a 1024-bit key.
            var unusedBits = keyParts.modulus.BitLength () - 1 & 7;
            // Clearing the bits above that count keeps EM below the modulus. With 7 the mask is
            // 0x7F.
            if (unusedBits > 0) db[0] &= (byte)(0xFF >> 8 - unusedBits);

            // EM = maskedDB || H || 0xbc
            var encoded = new byte[dbLength + digest.Length + 1];
            // In the example, maskedDB takes 0..94, H takes 95..126 and the trailer is at 127.
            Buffer.BlockCopy (db, 0, encoded, 0, dbLength);
            Array.Copy (digest, 0, encoded, dbLength, digest.Length);
            encoded[encoded.Length - 1] = 0xbc;
            return encoded;
        }

        // PKCS1 VERSION
        public byte[] SignData (byte[] data, object hashAlgorithm) {
            // Hashes the data with the given algorithm and chooses the prefix from the hash
            // object's type, then signs it with PKCS#1 v1.5.
            HashAlgorithm hash = CreateHashAlgorithm (hashAlgorithm);
            var signature = SignPkcs1 (MacDataEncoder.ComputeMac (hash, data, 660, 696), GetHashPrefix (hash));
            return signature;
        }

        /// <summary>
        /// For PSS, the hash name string is passed on as the hash algorithm argument. For PKCS#1
        /// v1.5 it picks the prefix table.
        /// </summary>
        public byte[] SignHashBytes (byte[] hashValue, string hashName, bool usePss, string mgfHashName, int saltLength) {
            if (usePss) return this.SignPss (hashValue, hashName, mgfHashName, saltLength, new RNGCryptoServiceProvider ());
            else return SignPkcs1 (hashValue, GetHashPrefixByName (hashName));
        }

        /// <summary>
        /// In the non-PSS branch, data is signed with no prefix. It is placed after the 0x00
        /// separator as given.
        /// </summary>
        public byte[] SignDataPss (byte[] data, bool usePss, string mgfHashName, int saltLength) {
            if (usePss) return this.SignPss (data, EmptyPrefix, mgfHashName, saltLength, new RNGCryptoServiceProvider ());
            else return SignPkcs1 (data, EmptyPrefix);
        }

        /// <summary>
        /// Verifies a PSS signature on a hash. Null arguments, an empty mask name or a missing key
        /// throw. A malformed encoding returns false.
        /// </summary>
        private bool VerifyPss (byte[] hashValue, object hashAlgorithm, string mgfHashName, byte[] signature, int saltLength) {
            if (hashValue == null)
                throw new ArgumentNullException ("rgbHash");
            if (signature == null)
                throw new ArgumentNullException ("rgbSignature");
            if ((mgfHashName == null) || (LimitedStream.GetStringLength (mgfHashName, 716, 709) == 0))
                throw new ArgumentNullException ("mgf1HashAlg");
            if (keyParts.modulus == null)
                throw new CryptographicException ("RSA parameters not set.");

            // The signature must be exactly as long as the modulus in bytes.
            int keyLength = (keyParts.modulus.BitLength () + 7) / 8;
            if (signature.Length != keyLength)
                throw new CryptographicException ("Invalid signature.");

            // The recovered value is padded back to key length before decoding, so that a small
            // result still lines up.
            var decrypted = PublicOperation (signature);
            var valid = this.VerifyPssEncoding (hashValue, PadToLength (decrypted, keyLength), hashAlgorithm, mgfHashName, keyParts.modulus.BitLength () - 1, saltLength);
            return valid;
        }

        /// <summary>
        /// Checks a PSS encoding by reversing EncodePss. It tests the trailer and the top bits,
        /// unmasks the DB with MGF(H), finds the 0x01 marker, takes the salt and recomputes H' for
        /// comparison. Every format failure returns false instead of throwing.
        /// </summary>
        private bool VerifyPssEncoding (byte[] hashValue, byte[] encoded, object hashAlgorithm, string mgfHashName, int encodedBits, int saltLength) {
            var hash = CreateHashAlgorithm (hashAlgorithm);
            int hashLength = hashValue.Length;
            // When encodedBits is a multiple of 8, encodedLength is one byte less than the padded
            // array. The last byte, not byte encodedLength - 1, is read as the trailer.
            int encodedLength = (encodedBits + 7) / 8;
            // A negative salt length uses the hash output size, as in EncodePss.
            if (saltLength < 0) saltLength = ArrayZeroer.GetHashSize (hash) / 8;
            if (encodedLength < hashValue.Length + saltLength + 2)
                return false;

            // 0xbc is the fixed trailer written by EncodePss.
            if (encoded[encoded.Length - 1] != 0xbc)
                return false;

            // The top-byte bit count is computed the same way as in EncodePss.
            int unusedBits = keyParts.modulus.BitLength () - 1 & 7;
            if ((encoded[0] & (0xFF << unusedBits)) != 0)
                return false;

            // The split mirrors EncodePss: the first dbLength bytes are maskedDB, and the next
            // hashLength bytes are H.
            int dbLength = encodedLength - hashLength - 1;
            var maskedDb = new byte[dbLength];
            var storedHash = new byte[hashLength];
            Buffer.BlockCopy (encoded, 0, maskedDb /* maskedDB */, 0, maskedDb.Length);
            Buffer.BlockCopy (encoded, maskedDb.Length, storedHash /* H */, 0, hashLength);

            var mgf = new PasswordDeriver ();
            try {
                mgf.SetHashAlgorithm (mgfHashName);
            } catch (Exception) {
            }
            // The mask is derived from the stored H, as in EncodePss.
            var dbMask = mgf.Transform (storedHash, dbLength);
            var db = new byte[dbLength];
            for (int index = 0; index < dbLength; index++)
                db[index] = (byte)(maskedDb[index] ^ dbMask[index]);
            // The same top bits are cleared as when signing, before the padding is read.
            if (unusedBits > 0)
                db[0] &= (byte)(0xFF >> 8 - unusedBits);

            // Skips the zero padding but stops at the last DB byte, so the index below stays in
            // range.
            int position = 0;
            while (db[position] == 0 && position < dbLength - 1)
                position++;

            // Should be 0x1
            if (db[position++] != 0x01)
                return false;

            // With a positive salt length, the bytes after the marker must be exactly one salt.
            // With zero, the salt is taken as empty.
            if (saltLength > 0 && (dbLength - position) != saltLength)
                return false;

            // The salt is read from the end of the DB, where EncodePss placed it.
            var salt = new byte[saltLength];
            Buffer.BlockCopy (db, dbLength - saltLength, salt /* salt */, 0, saltLength);

            // M' = Eight 0x00 octets || mHash || salt
            var zeros = new byte[8];
            var computedHash = new byte[hashLength];
            // The hash is reset before M' is fed, so earlier use of the same object does not
            // affect H'.
            SetOfEncoder.InitializeHash (hash, 560, 533);
            DsaEncodedKey.TransformHashBlock (hash, zeros, 0, zeros.Length, computedHash, 0, '\u0185', 511);
            DsaEncodedKey.TransformHashBlock (hash, hashValue, 0, hashValue.Length, computedHash, 0, '\u03EF', 917);
            BlockEncryptor2.TransformFinal (hash, salt, 0, salt.Length, 877, 788);

            // H`
            computedHash = NativeHelpers.ComputeHash (hash, 525, 531);

            //  (H = H', or H != H', go to step 12);
            for (int index = 0; index < storedHash.Length; index++) {
                // The first differing byte ends the check.
                if (storedHash[index] != computedHash[index]) return false;
            }

            // Every byte of the stored H matched H'.
            return true;
        }

        // PKCS1 VERSION
        private bool VerifyPkcs1 (byte[] hashValue, byte[] prefix, byte[] signature, bool checkPrefix) {
            // Verifies a PKCS#1 v1.5 signature by rebuilding the block layout that SignPkcs1
            // produces. checkPrefix controls whether the separator and prefix bytes are compared
            // or only skipped. The hash is always compared.
            if (hashValue == null)
                throw new ArgumentNullException ("rgbHash");
            if (signature == null)
                throw new ArgumentNullException ("rgbSignature");
            // The hash length must equal the prefix's last byte. For Md5Sha1Prefix that means 36
            // bytes.
            if (hashValue.Length != prefix[prefix.Length - 1])
                throw new CryptographicException ("Invalid hash size.");
            if (keyParts.modulus == null)
                throw new CryptographicException ("RSA parameters not set.");

            // Extract the Key Modulus length in bytes
            int keyLength = (keyParts.modulus.BitLength () + 7) / 8;
            // This will happen if someone tries to sign a hash that is bigger than the public key.
            if (keyLength < (prefix.Length + hashValue.Length + 11))
                throw new CryptographicException ("RSA key too short to decrypt message.");

            // Short results are left-padded so that indexes match the layout built by SignPkcs1.
            var decrypted = PublicOperation (signature);
            decrypted = PadToLength (decrypted, keyLength);
            // Verify the pad of PKCS1-type 1 (all 0xffs to end of hash and oid)
            if ((decrypted[0] != 0x00) || (decrypted[1] != 0x01))
                return false;

            // position is the separator index. For SHA-256 with a 128-byte key and a 19-byte
            // prefix it is 128-19-32-1 = 76, so 0xFF is checked at 2..75.
            int position = keyLength - prefix.Length - hashValue.Length - 1;
            for (int index = 2; index < position; index++) {
                if (decrypted[index] != 0xFF)
                    return false;
            }

            // For Md5Sha1Prefix, nothing is compared here. The skip below adds one for the
            // separator and one for the one-byte marker, landing on keyLength - 36, where
            // SignPkcs1 placed the hash.
            if (checkPrefix && prefix != Md5Sha1Prefix) {
                if (decrypted[position++] != 0)
                    return false;
                for (int index = 0; index < prefix.Length; index++) {
                    if (prefix[index] != decrypted[position + index])
                        return false;
                }
            } else
                position++;
            // Whether or not the prefix was compared, position now points at the first hash byte.
            position += prefix.Length;

            // verify the hash
            for (int index = 0; index < hashValue.Length; index++) {
                if (decrypted[position] != hashValue[index])
                    return false;
                position++;
            }

            return true;
        }

        /// <summary>
        /// Chooses PSS or PKCS#1 v1.5 verification. For PKCS#1 v1.5 the hash name selects the
        /// expected prefix.
        /// </summary>
        public bool CheckHashSignature (byte[] hashValue, string hashName, byte[] signature, bool usePss, string mgfHashName, int saltLength, bool checkPrefix) {
            if (usePss) return VerifyPss (hashValue, hashName, mgfHashName, signature, saltLength);
            else return VerifyPkcs1 (hashValue, GetHashPrefixByName (hashName), signature, checkPrefix);
        }

        /// <summary>
        /// Generates a key of KeySizeValue bits with e = 65537. p and q are redrawn until the
        /// modulus has exactly that bit length and d fills KeySizeValue / 8 bytes. The CRT values
        /// are set from the same p and q.
        /// </summary>
        private void GenerateKeyPair () {
            publicExponent = new BigNum ("65537");
            var random = new KeySizeGetter ();
            // The loop runs until both length conditions hold. It has no other exit.
            while (true) {
                // Each factor is built from half the key size, the value 100 and the shared random
                // source.
                primeP = new BigNum (KeySizeValue / 2, 100, random);
                keyParts.primeQ = new BigNum (KeySizeValue / 2, 100, random);
                // The swap leaves p as the larger factor. qInv below is computed modulo p.
                if (primeP.CompareTo (keyParts.primeQ) < 0) {
                    var swap = primeP;
                    primeP = keyParts.primeQ;
                    keyParts.primeQ = swap;
                }
                keyParts.modulus = primeP.Multiply (keyParts.primeQ);
                // Two 512-bit factors can give a 1023-bit product, which fails this test and leads
                // to a new draw.
                if (keyParts.modulus.BitLength () == KeySizeValue) {
                    var pMinusOne = primeP.Subtract (BigNum.One);
                    var qMinusOne = keyParts.primeQ.Subtract (BigNum.One);
                    var phi = pMinusOne.Multiply (qMinusOne);
                    // d = e^-1 mod (p-1)(q-1).
                    keyParts.privateExponent = publicExponent.ModInverse (phi);
                    exponentP = publicExponent.ModInverse (pMinusOne);
                    keyParts.exponentQ = publicExponent.ModInverse (qMinusOne);
                    keyParts.inverseQ = keyParts.primeQ.ModInverse (primeP);
                    // A d shorter than the key in bytes also leads to a new draw.
                    if (((keyParts.privateExponent.BitLength () + 7) / 8) == (KeySizeValue / 8))
                        break;
                }
            }
        }

        /// <summary>
        /// Fixed name string reported through the RSA base class.
        /// </summary>
        public override string SignatureAlgorithm {
            get { return "RSA-PKCS1-KeyEx"; }
        }

        /// <summary>
        /// Fixed identifier string reported through the RSA base class.
        /// </summary>
        public override string KeyExchangeAlgorithm {
            get { return "http://www.w3.org/2000/09/xmldsig#rsa-sha1"; }
        }

        /// <summary>
        /// The finalizer calls Dispose(false). That does nothing, so key values stay in the fields
        /// until the object is collected.
        /// </summary>
        ~PaddedRsa () {
            Dispose (false);
        }

        /// <summary>
        /// Releases nothing. Key fields are neither cleared nor changed.
        /// </summary>
        protected override void Dispose (bool disposing) {
        }

        static PaddedRsa () {
  // Each empty-label table has the byte length of its hash. DecryptOaep and EncryptOaep match them
  // against hashLength in the order SHA-1, 224, 256, 384, 512.
  EmptySha1Hash = new byte[]{0xda, 0x39, 0xa3, 0xee, 0x5e, 0x6b, 0x4b, 0x0d, 0x32, 0x55, 0xbf, 0xef, 0x95, 0x60, 0x18, 0x90, 0xaf, 0xd8, 0x07, 0x09};
  EmptySha224Hash = new byte[]{0xd1, 0x4A, 0x02, 0x8C, 0x2A, 0x3A, 0x2B, 0xC9, 0x47, 0x61, 0x02, 0xBB, 0x28, 0x82, 0x34, 0xC4, 0x15, 0xA2, 0xB0, 0x1F, 0x82, 0x8E, 0xA6, 0x2A, 0xC5, 0xB3, 0xE4, 0x2F};
  EmptySha256Hash = new byte[]{0xE3, 0xB0, 0xC4, 0x42, 0x98, 0xFC, 0x1C, 0x14, 0x9A, 0xFB, 0xF4, 0xC8, 0x99, 0x6F, 0xB9, 0x24, 0x27, 0xAE, 0x41, 0xE4, 0x64, 0x9B, 0x93, 0x4C, 0xA4, 0x95, 0x99, 0x1B, 0x78, 0x52, 0xB8, 0x55};
  EmptySha384Hash = new byte[]{0x38, 0xB0, 0x60, 0xA7, 0x51, 0xAC, 0x96, 0x38, 0x4C, 0xD9, 0x32, 0x7E, 0xB1, 0xB1, 0xE3, 0x6A, 0x21, 0xFD, 0xB7, 0x11, 0x14, 0xBE, 0x07, 0x43, 0x4C, 0x0C, 0xC7, 0xBF, 0x63, 0xF6, 0xE1, 0xDA, 0x27, 0x4E, 0xDE, 0xBF, 0xE7, 0x6F, 0x65, 0xFB, 0xD5, 0x1A, 0xD2, 0xF1, 0x48, 0x98, 0xB9, 0x5B};
  EmptySha512Hash = new byte[]{0xCF, 0x83, 0xE1, 0x35, 0x7E, 0xEF, 0xB8, 0xBD, 0xF1, 0x54, 0x28, 0x50, 0xD6, 0x6D, 0x80, 0x07, 0xD6, 0x20, 0xE4, 0x05, 0x0B, 0x57, 0x15, 0xDC, 0x83, 0xF4, 0xA9, 0x21, 0xD3, 0x6C, 0xE9, 0xCE, 0x47, 0xD0, 0xD1, 0x3C, 0x5D, 0x85, 0xF2, 0xB0, 0xFF, 0x83, 0x18, 0xD2, 0x87, 0x7E, 0xEC, 0x2F, 0x63, 0xB9, 0x31, 0xBD, 0x47, 0x41, 0x7A, 0x81, 0xA5, 0x38, 0x32, 0x7A, 0xF9, 0x27, 0xDA, 0x3E};
            // SignPkcs1 and VerifyPkcs1 read each prefix's last byte as the required hash length.
            Md2Prefix = new byte[] { 0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x02, 0x05, 0x00, 0x04, 0x10 };
            Md5Prefix = new byte[] { 0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x02, 0x05, 0x05, 0x00, 0x04, 0x10 };
            Sha1Prefix = new byte[] { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 };
            Sha256Prefix = new byte[] { 0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
            Sha384Prefix = new byte[] { 0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30 };
            Sha512Prefix = new byte[] { 0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40 };
            Sha224Prefix = new byte[] { 0x30, 0x2d, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x04, 0x05, 0x00, 0x04, 0x1c };
            Ripemd160Prefix = new byte[] { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x24, 0x03, 0x02, 0x01, 0x05, 0x00, 0x04, 0x14 };

            // Md5Sha1Prefix is compared by reference, so only this instance selects the
            // prefix-free signature layout. Its single byte sets the 36-byte hash length required
            // by the length checks.
            object marker = new byte[1];
            ((byte[])marker)[0] = 36;
            Md5Sha1Prefix = marker as byte[];

            // EmptyPrefix has length 0, so SignPkcs1 skips the hash-length check and puts the data
            // right after the separator.
            EmptyPrefix = new byte[0];
            // One shared message is used for every padding failure found by DecryptPkcs1.
            InvalidCipherText = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
        }
    }
}
