/*
 * Implements RSA encryption, decryption, signing and verification with big-integer arithmetic, as
 * a subclass of the framework's RSA class. Key material lives in eight big-integer fields.
 * ImportParameters fills them through UpdateKey; if no modulus is set, the first ExportParameters
 * call generates a key. Encryption and verification build or check a padded block around
 * ConvertFromPublicKey (x^e mod n). Decryption and signing go through ConvertFromPrivateKey, which
 * uses d or the CRT values. Signatures take a DigestInfo prefix chosen by hash object type or hash
 * name, and the prefix's last byte also serves as the required hash length.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Md2Hash = QuadeRix.Md2Hash;
using Md5Hash = System.Security.Cryptography.MD5;


namespace FenreNix
{
    /// <summary>
    /// Holds one key pair at a time in its fields. Every public operation first checks that the
    /// modulus is set, so an instance with no imported key fails until ExportParameters generates
    /// one or ImportParameters supplies one.
    /// </summary>
    internal sealed class CustomRsaProvider : System.Security.Cryptography.RSA
    {
        // DigestInfo prefixes used for PKCS#1 v1.5 signatures.
        private static byte[] s_PaddingPkcs1_MD2 = new byte[]
        {
            0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86,
            0x48, 0x86, 0xf7, 0x0d, 0x02, 0x02, 0x05, 0x00,
            0x04, 0x10,
        };
        private static byte[] s_PaddingPkcs1_SHA1 = new byte[]
        {
            0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e,
            0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14,
        };
        private static byte[] s_PaddingPkcs1_MD5 = new byte[]
        {
            0x30, 0x20, 0x30, 0x0C, 0x06, 0x08, 0x2a, 0x86,
            0x48, 0x86, 0xF7, 0x0d, 0x02, 0x05, 0x05, 0x00,
            0x04, 0x10
        };

        private static byte[] s_PaddingPkcs1_SHA256 = new byte[]
        {
            0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86,
            0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05,
            0x00, 0x04, 0x20
        };
        private static byte[] s_PaddingPkcs1_SHA384 = new byte[]
        {
            0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86,
            0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05,
            0x00, 0x04, 0x30
        };
        private static byte[] s_PaddingPkcs1_SHA512 = new byte[]
        {
            0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86,
            0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05,
            0x00, 0x04, 0x40
        };
        /// <summary>
        /// This one-byte entry is never copied into a block. Sign and Verify use it only for its
        /// last byte as the expected hash length, and compare it by reference to switch to the
        /// layout that has no DigestInfo.
        /// </summary>
        private static byte[] s_PaddingPkcs1_MD5SHA1 = new byte[]
        {
            0x24,
        };

        // SHA-1 hash of the empty OAEP label.
        private static byte[] s_PaddingPkcs1OeapSha1_Seed = new byte[]
        {
            0xda, 0x39, 0xa3, 0xee, 0x5e, 0x6b, 0x4b, 0x0d,
            0x32, 0x55, 0xbf, 0xef, 0x95, 0x60, 0x18, 0x90,
            0xaf, 0xd8, 0x07, 0x09,
        };


        /// <summary>
        /// Maps a hash object to its prefix by runtime type, checked in order. Only the five listed
        /// types resolve, so the SHA-384 and SHA-512 prefixes can be reached only through
        /// MDByHashName; any other type throws.
        /// </summary>
        private static byte[] GetMD(HashAlgorithm halg)
        {
            if (halg is Md5Hash)
            {
                return s_PaddingPkcs1_MD5;
            }
            else if (halg is Md2Hash)
            {
                return s_PaddingPkcs1_MD2;
            }
            else if (halg is Sha1Hasher)
            {
                return s_PaddingPkcs1_SHA1;
            }
            else if (halg is Sha256Hasher)
            {
                return s_PaddingPkcs1_SHA256;
            }
            else if (halg is IntParser)
            {
                return s_PaddingPkcs1_MD5SHA1;
            }
            else
            {
                throw new CryptographicException("Unsupported hash.");
            }
        }


        /// <summary>
        /// Resolves a prefix from a hash name after normalizing it through AesCipher.ToUpperText,
        /// then matching it against each known name in turn; an unknown name throws.
        /// </summary>
        private static byte[] MDByHashName(string name)
        {
            if (name != null)
            {
                name = AesCipher.ToUpperText(name, 1005, 966);
            }
            // A null name skips normalization and falls through to the SHA-1 prefix, so SignHash
            // and VerifyDataByName default to SHA-1 when given no name.
            if ((name == null) || StringMatcher.StringEquals(name, "SHA1", '¾', 'ª'))
            {
                return s_PaddingPkcs1_SHA1;
            }
            if (StringMatcher.StringEquals(name, "MD5", '\u0357', '\u0313'))
            {
                return s_PaddingPkcs1_MD5;
            }
            if (StringMatcher.StringEquals(name, "SHA256", 'Ɨ', 'ƃ'))
            {
                return s_PaddingPkcs1_SHA256;
            }
            if (StringMatcher.StringEquals(name, "SHA384", 'Ʋ', 'Ʀ'))
            {
                return s_PaddingPkcs1_SHA384;
            }
            if (StringMatcher.StringEquals(name, "SHA512", 'Å', 'Ñ'))
            {
                return s_PaddingPkcs1_SHA512;
            }
            // This check uses plain string equality on the already normalized name rather than
            // StringMatcher, and is reached only for non-null names.
            if (name.Equals("MD5SHA1"))
            {
                return s_PaddingPkcs1_MD5SHA1;
            }
            throw new CryptographicException("Unsupported hash.");
        }


        /// <summary>
        /// Accepts a name, which is turned into an algorithm by
        /// ServiceSettings.CreateHashAlgorithm, or an existing HashAlgorithm instance. A null
        /// argument throws ArgumentNullException; any other type throws ArgumentException.
        /// </summary>
        private static HashAlgorithm ValidateHashAlgorithm(object halg)
        {
            IDisposable disposable;
            if (halg == null)
            {
                throw new ArgumentNullException("halg");
            }
            if (halg is string)
            {
                disposable = ServiceSettings.CreateHashAlgorithm((string)halg, 320, 'ĸ');
            }
            else
            {
                if (!(halg is HashAlgorithm))
                {
                    throw new ArgumentException("RSA requires a hash.");
                }
                disposable = (HashAlgorithm)halg;
            }

            HashAlgorithm algorithm2 = (HashAlgorithm)disposable;
            return algorithm2;
        }


        public CustomRsaProvider() : this(false) { }

        /// <summary>
        /// Starts with no key. verifyOnly only affects whether UpdateKey enforces the legal key
        /// sizes on import.
        /// </summary>
        public CustomRsaProvider(bool verifyOnly)
        {
            this.modulus = null;
            this.exponent = null;
            this.privateExponent = null;
            this.primeP = null;
            this.primeQ = null;
            this.coefficient = null;
            this.exponentP = null;
            this.exponentQ = null;
            this.verifyOnly = false;
            this.verifyOnly = verifyOnly;
            // Legal sizes run from 384 to 2048 bits in steps of 8. The default size of 1024 bits
            // is what ExportParameters uses when it has to generate a key.
            base.LegalKeySizesValue = new KeySizes[] { new KeySizes(0x180, 0x800, 8) };

            base.KeySizeValue = 0x400;
        }


        /// <summary>
        /// Key values as non-negative big integers: modulus n, primes p and q, CRT exponents dP and
        /// dQ, coefficient qInv (q^-1 mod p), public exponent e and private exponent d. Each stays
        /// null until imported, derived or generated.
        /// </summary>
        private BigIntegerWrapper modulus;
        private BigIntegerWrapper primeP;
        private BigIntegerWrapper primeQ;
        private BigIntegerWrapper exponentP;
        private BigIntegerWrapper exponentQ;
        private BigIntegerWrapper coefficient;
        private BigIntegerWrapper exponent;
        private BigIntegerWrapper privateExponent;
        /// <summary>
        /// When true, UpdateKey rejects moduli whose bit count falls outside LegalKeySizesValue;
        /// when false, any nonzero modulus is accepted.
        /// </summary>
        private bool verifyOnly;


        /// <summary>
        /// Treats the input bytes as a positive integer and raises it to e mod n. Callers that need
        /// a fixed-length result pad it themselves, as Verify does.
        /// </summary>
        private byte[] ConvertFromPublicKey(byte[] input)
        {
            if ((this.modulus == null) || (this.exponent == null))
            {
                throw new CryptographicException("RSA parameters not set (public key data missing).");
            }
            BigIntegerWrapper integer1 = new BigIntegerWrapper(1, input);
            byte[] buffer = integer1.ModPow(this.exponent, this.modulus).ToByteArrayUnsigned();

            return buffer;
        }

        /// <summary>
        /// Needs either d with n, or p, q and qInv. The plain d path is preferred whenever both d
        /// and n are present.
        /// </summary>
        private byte[] ConvertFromPrivateKey(byte[] input)
        {
            if (!(((this.privateExponent != null) && (this.modulus != null)) || ((this.primeP != null) && (this.primeQ != null) && (this.coefficient != null))))
            {
                throw new CryptographicException("RSA parameters not set (private key data missing).");
            }
            BigIntegerWrapper integer1 = new BigIntegerWrapper(1, input);
            byte[] buffer1 = null;
            if ((this.privateExponent != null) && (this.modulus != null))
            {
                buffer1 = integer1.ModPow(this.privateExponent, this.modulus).ToByteArrayUnsigned();
            }
            else
            {
                // Chinese remainder recombination: m1 = c^dP mod p, m2 = c^dQ mod q, h = (m1 - m2)
                // * qInv mod p, and the result is m2 + q*h. This path also reads dP and dQ, which
                // the guard above does not check.
                BigIntegerWrapper integer2 = integer1.ModPow(this.exponentP, this.primeP);
                BigIntegerWrapper integer3 = integer1.ModPow(this.exponentQ, this.primeQ);
                BigIntegerWrapper integer4 = integer2.Subtract(integer3).Multiply(this.coefficient).Mod(this.primeP);
                BigIntegerWrapper integer5 = this.primeQ.Multiply(integer4);
                BigIntegerWrapper integer6 = integer3.Add(integer5);
                buffer1 = integer6.ToByteArrayUnsigned();
            }
            // Drops a single leading zero byte. Callers therefore see a decrypted PKCS#1 block
            // starting at its second byte, and Sign re-pads the result to full length.
            if (buffer1[0] == 0)
            {
                byte[] buffer2 = new byte[buffer1.Length - 1];
                ByteHelper.CopyArray(buffer1, 1, buffer2, 0, buffer2.Length);
                buffer1 = buffer2;
            }
            return buffer1;
        }

        #region Shared Code


        /// <summary>
        /// OAEP (SHA-1) decryption with the private key.
        /// </summary>
        internal byte[] DecryptOaep(byte[] input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("rgb");
            }

            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }

            // Byte length of the modulus, rounded up. For example, a 1024-bit modulus gives 128
            // and a 1025-bit modulus gives 129.
            int wholeSize = (modulus.BitLength + 7) >> 3;

            // OAEP with a 20-byte hash needs the leading zero, the 20-byte seed, the 20-byte label
            // hash and the 0x01 separator, so anything under 2*20+2 bytes cannot hold a message.
            if (wholeSize < 42)
            {
                throw new CryptographicException("RSA key too short.");
            }


            // The private-key result has its leading zero stripped and may be shorter still.
            // Copying it right-aligned into a wholeSize buffer restores the encoded block with
            // toProcess[0] as the leading byte.
            byte[] inputt = ConvertFromPrivateKey(input);

            if (inputt.Length > wholeSize)
            {
                throw new CryptographicException("Invalid cipher text length.");
            }

            byte[] toProcess = new byte[wholeSize];
            ByteHelper.CopyArray(inputt, 0, toProcess, wholeSize - inputt.Length, inputt.Length);

            TransformBase mgf = new Pbkdf1KeyDerivation();

            byte[] firstPart = new byte[wholeSize - 20 - 1];

            // The masked data block follows the leading zero byte and the masked seed
            ByteHelper.CopyArray(toProcess, 21, firstPart, 0, wholeSize - 20 - 1);


            // The seed mask is derived from the masked data block, so the seed is unmasked first
            // and is then used to regenerate the data-block mask, reversing the order in
            // EncryptOaep.
            byte[] firstMask = mgf.Transform(firstPart, 20);

            byte[] seed = new byte[20];
            for (int i = 0; i < 20; i++)
            {
                seed[i] = (byte)(toProcess[i + 1] ^ firstMask[i]);
            }

            byte[] dbMask = mgf.Transform(seed, firstPart.Length);


            for (int i = 0; i < firstPart.Length; i++)
            {
                firstPart[i] ^= dbMask[i];
            }

            // The leading byte must be zero and the label hash must match
            int mustBeZeroTotal = toProcess[0];
            // Failures are ORed into one value rather than returned early. The leading byte and
            // every label-hash byte contribute, and a single check below decides the outcome.
            for (int i = 0; i < 20; i++)
            {
                mustBeZeroTotal |= firstPart[i] ^ s_PaddingPkcs1OeapSha1_Seed[i];
            }

            // Skip the zero padding after the label hash
            int counter = 20;

            // Scans the zero padding after the label hash. The bound stops one short of the last
            // index so that counter always stays inside firstPart, even when the padding is all
            // zeros.
            while (counter < (wholeSize - 20 - 2) && firstPart[counter] == 0)
            {
                ++counter;
            }

            // The next byte must be one to serve as separator
            mustBeZeroTotal |= firstPart[counter] ^ 0x01;

            // Any nonzero leading byte, label-hash mismatch or missing 0x01 separator lands here
            // with the same message.
            if (mustBeZeroTotal != 0)
            {
                throw new CryptographicException("Invalid cipher text length.");
            }
            ++counter;

            // Now put the remaining bytes to result
            byte[] result = new byte[firstPart.Length - counter];
            // For a 128-byte key whose separator sits at index 96 of the 107-byte data block,
            // counter becomes 97 and the 10 bytes from 97 to 106 are returned.
            ByteHelper.CopyArray(firstPart, counter, result, 0, result.Length);
            return result;

        }

        /// <summary>
        /// PKCS#1 v1.5 decryption with the private key.
        /// </summary>
        internal byte[] DecryptPkcs1(byte[] input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("rgb");
            }

            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int wholeSize = (modulus.BitLength + 7) >> 3;


            // PKCS#1 v1.5 needs at least 11 bytes: the leading zero, the block type, 8 padding
            // bytes and the separator.
            if (wholeSize < 11)
            {
                throw new CryptographicException("RSA key too short to decrypt message.");
            }

            byte[] inputt = ConvertFromPrivateKey(input);

            if (inputt.Length > wholeSize)
            {
                throw new CryptographicException("Invalid cipher text length.");
            }

            // ConvertFromPrivateKey has already removed the leading zero, so index 0 holds the
            // block type; a value above 2 is rejected here.
            if (inputt[0] > 2)
            {
                const string x = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
                throw new CryptographicException(x);
            }

            int index = 1;

            // Finds the first zero byte after the block type, which separates the random padding
            // from the message.
            while (index < inputt.Length && inputt[index] != 0)
            {
                index++;
            }

            // Indices 1 to 8 must be nonzero padding. For example, a block type followed by 8
            // nonzero bytes puts the zero at index 9 and passes, while a zero at index 5 fails.
            if (index < 9)
            {
                throw new CryptographicException("Inadequate amount of padding in encrypted message.");
            }

            // No zero byte was found anywhere after the block type, so the message start cannot be
            // located.
            if (index == inputt.Length)
            {
                throw new CryptographicException("No delimiter between padding and encrypted data found.");
            }

            // Everything after the separator is the message; a separator in the last byte yields
            // an empty array.
            byte[] output = new byte[inputt.Length - index - 1];
            ByteHelper.CopyArray(inputt, index + 1, output, 0, output.Length);
            return output;
        }

        /// <summary>
        /// Selects OAEP with SHA-1 when fOAEP is true and PKCS#1 v1.5 otherwise, matching the
        /// RSACryptoServiceProvider-style flag.
        /// </summary>
        public byte[] Decrypt(byte[] input, bool fOAEP)
        {
            if (!fOAEP)
            {
                return DecryptPkcs1(input);
            }
            else
            {
                return DecryptOaep(input);
            }
        }

        /// <summary>
        /// The RSA base-class raw hook is routed to PKCS#1 v1.5 decryption, so callers get the
        /// unpadded message rather than the raw integer.
        /// </summary>
        public override byte[] DecryptValue(byte[] input)
        {

            var result = DecryptPkcs1(input);

            return result;
        }


        /// <summary>
        /// OAEP (SHA-1) encryption with the public key.
        /// </summary>
        internal byte[] EncryptOaep(byte[] input, byte[] optionalParameters, RandomNumberGenerator random)
        {
            if (input == null)
            {
                throw new ArgumentNullException("rgb");
            }

            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }

            // The message limit is wholeSize - 42. For a 128-byte key that allows 86 bytes.
            int wholeSize = (modulus.BitLength + 7) >> 3;

            // Message too long?
            if (input.Length > wholeSize - 40 - 2)
            {
                throw new CryptographicException("Message too long.");
            }

            // Padding described in RFC 3447 chapter 7.1.1
            // EM = 0x00 || maskedSeed || maskedDB
            byte[] maskedDB = new byte[wholeSize - 20 - 1];
            int index = 0;

            ByteHelper.CopyArray(s_PaddingPkcs1OeapSha1_Seed, 0, maskedDB, index, 20);
            index += 20;

            // Length of the zero padding string between the label hash and the 0x01 separator. For
            // a 128-byte key and a 10-byte message it is 128 - 10 - 42 = 76, putting 0x01 at index
            // 96 of the 107-byte block.
            int maxMessageLength = wholeSize - input.Length - 40 - 2;
            // When supplied, optionalParameters are written into the start of that padding region
            // and truncated to its length; they are not hashed into the label.
            if (maxMessageLength > 0 && optionalParameters != null)
            {
                if (optionalParameters.Length <= maxMessageLength)
                {
                    ByteHelper.CopyArray(optionalParameters, 0, maskedDB, index, optionalParameters.Length);
                }
                else
                {
                    ByteHelper.CopyArray(optionalParameters, 0, maskedDB, index, maxMessageLength);
                }
            }
            // index advances by the full padding length whether or not anything was copied, so the
            // separator and message positions depend only on the message length.
            index += maxMessageLength;
            maskedDB[index++] = 0x01;
            ByteHelper.CopyArray(input, 0, maskedDB, index, input.Length);

            // Mask the data block with a mask generated from the seed
            TransformBase mgf = new Pbkdf1KeyDerivation();
            // A fresh 20-byte random seed per call makes repeated encryptions of the same message
            // differ.
            byte[] seed = CryptoHelper.GetRandomBytes(random, 20);
            byte[] dbMask = mgf.Transform(seed, maskedDB.Length);
            for (index = 0; index < maskedDB.Length; index++)
            {
                maskedDB[index] ^= dbMask[index];
            }

            // Mask the seed with a mask generated from the masked data block
            byte[] seedMask = mgf.Transform(maskedDB, 20);
            // Masking the seed with a mask derived from the already masked data block is what
            // DecryptOaep reverses first.
            for (index = 0; index < 20; index++)
            {
                seed[index] ^= seedMask[index];
            }

            // Now combine all pieces
            byte[] toProcess = new byte[wholeSize];
            // Byte 0 of toProcess is left at zero so that the encoded integer is smaller than the
            // modulus.
            ByteHelper.CopyArray(seed, 0, toProcess, 1, 20);
            ByteHelper.CopyArray(maskedDB, 0, toProcess, 21, maskedDB.Length);

            byte[] realOutput = ConvertFromPublicKey(toProcess);


            return realOutput;
        }


        internal byte[] EncryptPkcs1(byte[] input, RandomNumberGenerator random)
        {
            if (input == null)
            {
                throw new ArgumentNullException("rgb");
            }

            if (this.modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }


            int wholeSize = (modulus.BitLength + 7) >> 3;


            // Reserves 11 bytes for the leading zero, block type 2, at least 8 padding bytes and
            // the zero separator.
            if (input.Length > wholeSize - 11)
            {
                throw new CryptographicException("Message too long.");
            }

            // Index 0 and the separator at wholeSize - input.Length - 1 keep their default zero;
            // only the block type and padding are written.
            byte[] toProcess = new byte[wholeSize];


            // Block type 2
            toProcess[1] = 0x02;

            // Non-zero random padding string
            CryptoHelper.SetNonZeroBytes(toProcess, 2, (wholeSize - input.Length) - 3);


            // The message is right-aligned. For a 128-byte key and a 20-byte message it occupies
            // 108 to 127, with padding at 2 to 106 and the separator at 107.
            ByteHelper.CopyArray(input, 0, toProcess, wholeSize - input.Length, input.Length);

            byte[] realOutput = ConvertFromPublicKey(toProcess);

            return realOutput;
        }

        /// <summary>
        /// Each call creates a new RNGCryptoServiceProvider for the padding randomness.
        /// </summary>
        public byte[] Encrypt(byte[] input, bool fOAEP)
        {
            if (!fOAEP)
            {
                return EncryptPkcs1(input, new RNGCryptoServiceProvider());
            }
            else
            {
                return EncryptOaep(input, null, new RNGCryptoServiceProvider());
            }
        }

        /// <summary>
        /// Raw-value encryption through the base-class hook applies PKCS#1 v1.5 padding, mirroring
        /// DecryptValue.
        /// </summary>
        public override byte[] EncryptValue(byte[] input)
        {
            var result = EncryptPkcs1(input, new RNGCryptoServiceProvider());

            return result;
        }

        #endregion

        /// <summary>
        /// Initialize private fields from arguments
        /// </summary>
        /// <param name="parameters"></param>
        private void
        UpdateKey
        (RSAParameters parameters)
        {
            // All checks run before any field is assigned, so a rejected import leaves the
            // previously held key untouched.
            if (parameters.Modulus == null)
            {
                throw new CryptographicException("Missing RSA parameter: Modulus.");
            }
            BigIntegerWrapper newModulus = new BigIntegerWrapper(1, parameters.Modulus);

            if (EqualitySettings.AreEqual<object, object>(newModulus, BigIntegerWrapper.Zero, 795, '\u036C'))
            {
                throw new CryptographicException("Invalid RSA parameter: Modulus cannot be zero.");
            }

            if (parameters.Exponent == null && parameters.D == null)
            {
                throw new CryptographicException("Missing RSA parameters: Public or Private exponent must be present.");
            }

            BigIntegerWrapper newExponent = null;
            if (parameters.Exponent != null)
            {
                newExponent = new BigIntegerWrapper(1, parameters.Exponent);
                if (EqualitySettings.AreEqual<object, object>(newExponent, BigIntegerWrapper.Zero, 171, 'Ü'))
                {
                    throw new CryptographicException("Invalid RSA parameter: Exponent cannot be zero.");
                }
            }

            BigIntegerWrapper newD = null;
            if (parameters.D != null)
            {
                newD = new BigIntegerWrapper(1, parameters.D);
                if (EqualitySettings.AreEqual<object, object>(newD, BigIntegerWrapper.Zero, 903, 'ϰ'))
                {
                    throw new CryptographicException("Invalid RSA paramete: D cannot be zero.");
                }
            }


            // This size check only runs in verifyOnly mode; otherwise any nonzero modulus is
            // accepted regardless of LegalKeySizesValue.
            if (verifyOnly && !CryptoHelper.IsLegalKeySize(LegalKeySizesValue, newModulus.GetNonSignBitCount()))
            {
                CryptoHelper.ThrowInvalidKeySize(LegalKeySizesValue);
            }

            this.modulus = newModulus;
            this.exponent = newExponent;
            this.privateExponent = newD;
            // Clears the CRT values so that a new key never mixes with primes or exponents left
            // over from the previous one.
            this.primeP = (this.primeQ = (this.exponentP = (this.exponentQ = (this.coefficient = null))));

            if (parameters.P != null)
            {
                this.primeP = new BigIntegerWrapper(1, parameters.P);
            }

            if (parameters.Q != null)
            {
                this.primeQ = new BigIntegerWrapper(1, parameters.Q);
            }

            // Missing CRT exponents are derived as d mod (p-1) and d mod (q-1) when d and the
            // matching prime are known; otherwise they stay null.
            if (parameters.DP != null)
            {
                this.exponentP = new BigIntegerWrapper(1, parameters.DP);
            }
            else if (privateExponent != null && primeP != null)
            {
                this.exponentP = privateExponent.Mod(primeP.Subtract(BigIntegerWrapper.One));
            }

            if (parameters.DQ != null)
            {
                this.exponentQ = new BigIntegerWrapper(1, parameters.DQ);
            }
            else if (privateExponent != null && primeQ != null)
            {
                this.exponentQ = privateExponent.Mod(primeQ.Subtract(BigIntegerWrapper.One));
            }

            // When InverseQ is absent but both primes are known, the coefficient is computed as
            // q^-1 mod p, the value the CRT path in ConvertFromPrivateKey multiplies by.
            if (parameters.InverseQ != null)
            {
                this.coefficient = new BigIntegerWrapper(1, parameters.InverseQ);
            }
            else if (primeP != null && primeQ != null)
            {
                this.coefficient = primeQ.ModInverse(primeP);
            }
        }

        #region Public or Private key blob

        /// <summary>
        /// Adapts the cryptographic generator to the Random API that the big-integer prime
        /// constructor takes.
        /// </summary>
        private sealed class CryptoRandom : Random
        {
            private readonly RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

            protected override double Sample()
            {
                byte[] buffer = new byte[8];
                rng.GetBytes(buffer);
                // Keeps the top 53 of 64 random bits and scales them by 2^-53, giving a double in
                // [0, 1) with every value representable exactly.
                return (BitConverter.ToUInt64(buffer, 0) >> 11) * (1.0 / (1UL << 53));
            }

            public override int Next()
            {
                // Because Sample stays below 1, the result lies in [0, int.MaxValue).
                return (int)(Sample() * int.MaxValue);
            }

            public override void NextBytes(byte[] buffer)
            {
                rng.GetBytes(buffer);
            }
        }

        /// <summary>
        /// Returns the held key or, if no modulus is set, generates and stores one first, so later
        /// exports and operations use that same key.
        /// </summary>
        public override RSAParameters ExportParameters(bool includePrivateParameters)
        {

            if (modulus == null)
            {
                // We do not have a key, so we generate one.
                exponent = new BigIntegerWrapper("65537");
                Random random = new CryptoRandom();

                // Each prime has half of KeySizeValue bits. For the 1024-bit default that is two
                // 512-bit primes, whose product has 1023 or 1024 bits.
                this.primeP = new BigIntegerWrapper(KeySizeValue / 2, 100, random);
                this.primeQ = new BigIntegerWrapper(KeySizeValue / 2, 100, random);

                modulus = this.primeP.Multiply(this.primeQ);


                // Ensure n is the correct length
                while (this.modulus.BitLength != KeySizeValue)
                {
                    // Until the product reaches exactly KeySizeValue bits, the larger prime is
                    // kept as p and a new q is drawn, so each retry can only raise the product.
                    if (this.primeP.CompareTo(this.primeQ) < 0)
                    {
                        this.primeP = this.primeQ;
                    }

                    this.primeQ = new BigIntegerWrapper(KeySizeValue / 2, 100, random);

                    this.modulus = this.primeP.Multiply(this.primeQ);
                }

                BigIntegerWrapper bigInteger1 = this.primeP.Subtract(BigIntegerWrapper.One);
                BigIntegerWrapper bigInteger2 = this.primeQ.Subtract(BigIntegerWrapper.One);
                BigIntegerWrapper value = bigInteger1.Multiply(bigInteger2);

                // d is e^-1 modulo (p-1)(q-1). It throws if e shares a factor with that product.
                this.privateExponent = this.exponent.ModInverse(value);

                // e^-1 mod (p-1) equals d mod (p-1) because d*e is 1 modulo (p-1)(q-1), so these
                // match the CRT exponents that UpdateKey derives.
                exponentP = this.exponent.ModInverse(bigInteger1);
                exponentQ = this.exponent.ModInverse(bigInteger2);
                coefficient = this.primeQ.ModInverse(this.primeP);
            }


            RSAParameters parameters = new RSAParameters();

            parameters.Modulus = CryptoHelper.ToUnsignedByteArray(modulus);
            parameters.Exponent = CryptoHelper.ToUnsignedByteArray(exponent);

            // Without private parameters only the modulus and public exponent are filled.
            if (includePrivateParameters)
            {
                parameters.P = CryptoHelper.ToUnsignedByteArray(this.primeP);
                parameters.Q = CryptoHelper.ToUnsignedByteArray(this.primeQ);
                parameters.DP = CryptoHelper.ToUnsignedByteArray(this.exponentP);
                parameters.DQ = CryptoHelper.ToUnsignedByteArray(this.exponentQ);
                parameters.InverseQ = CryptoHelper.ToUnsignedByteArray(this.coefficient);
                parameters.D = CryptoHelper.ToUnsignedByteArray(this.privateExponent);
            }

            return parameters;
        }

        /// <summary>
        /// Delegates to UpdateKey; nothing is generated here, so missing CRT values are derived
        /// only where UpdateKey can compute them.
        /// </summary>
        public override void ImportParameters(RSAParameters parameters)
        {
            UpdateKey(parameters);

            return;
        }

        #endregion

        #region Signing
        /// <summary>
        /// Builds the block 00 01 FF..FF 00 prefix hash and applies the private key. The prefix's
        /// last byte is the only hash-length check, so the hash must already be computed with the
        /// matching algorithm.
        /// </summary>
        private byte[] Sign(byte[] hash, byte[] oid)
        {
            if (hash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }

            if (hash.Length != oid[oid.Length - 1])
            {
                throw new CryptographicException("Hash size invalid.");
            }

            if (modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }

            // The block is the modulus byte length; the size check leaves room for the prefix, the
            // hash and 11 bytes of framing and padding.
            int blockSize = (modulus.BitLength + 7) >> 3;

            // Need at least 11 bytes for PKCS1 padding.
            if (blockSize < oid.Length + hash.Length + 11)
            {
                throw new CryptographicException("RSA key too short to sign message.");
            }

            // EM = 0x00 || 0x01 || PS || 0x00 || ID || HASH
            byte[] data = new byte[blockSize];

            data[1] = 0x01;

            if (oid != s_PaddingPkcs1_MD5SHA1)
            {
                // For a 128-byte block, a 15-byte prefix and a 20-byte hash: padding is 93, FF
                // fills 2 to 91, byte 92 stays zero as the separator, the prefix is at 93 to 107
                // and the hash at 108 to 127.
                int padding = blockSize - oid.Length - hash.Length;
                for (int i = 2; i < padding - 1; i++)
                {
                    data[i] = 0xff;
                }

                ByteHelper.CopyArray(oid, 0, data, padding, oid.Length);
                ByteHelper.CopyArray(hash, 0, data, padding + oid.Length, hash.Length);
            }
            else
            {
                // Without a DigestInfo, FF fills indices 2 through padding+1, byte padding+2 stays
                // zero, and the hash fills the last hash.Length bytes.
                int padding = blockSize - hash.Length - 3;
                for (int i = 2; i < padding + 2; i++)
                {
                    data[i] = 0xff;
                }

                ByteHelper.CopyArray(hash, 0, data, padding + 3, hash.Length);
            }


            byte[] result1 = ConvertFromPrivateKey(data);

            // ConvertFromPrivateKey strips a leading zero and may return fewer bytes, so the
            // signature is right-aligned into a full block, giving every signature the modulus
            // length.
            if (result1.Length < blockSize)
            {
                byte[] result2 = new byte[blockSize];
                ByteHelper.CopyArray(result1, 0, result2, blockSize - result1.Length, result1.Length);
                result1 = result2;
            }


            return result1;
        }


        /// <summary>
        /// Hashes the whole buffer with the resolved algorithm, then signs that hash with the
        /// prefix matching the algorithm's type.
        /// </summary>
        public byte[] SignData(byte[] buffer, object halg)
        {
            HashAlgorithm alg = ValidateHashAlgorithm(halg);

            byte[] ret = Sign(PacketBuffer.ComputeHash(alg, buffer, 741, 704), GetMD(alg));

            return ret;
        }

        /// <summary>
        /// Like SignData but hashes only count bytes starting at offset.
        /// </summary>
        public byte[] SignBuffer(byte[] buffer, int offset, int count, object halg)
        {
            HashAlgorithm alg = ValidateHashAlgorithm(halg);
            byte[] ret = Sign(Rc2Cipher.ComputeDigest(alg, buffer, offset, count, 344, 'ĥ'), GetMD(alg));

            return ret;
        }

        /// <summary>
        /// Hashes the stream by reading it through, so the stream is left at its end. Read failures
        /// surface as CryptographicException instead of IOException.
        /// </summary>
        public byte[] SignStream(ByteSink input, object halg)
        {
            HashAlgorithm alg = ValidateHashAlgorithm(halg);

            byte[] t;
            try
            {
                t = Sign(ArrayCastHelper.ComputeStreamHash<Stream, HashAlgorithm>(alg, (Stream)input, 'Φ', 945), GetMD(alg));
            }
            catch (IOException)
            {
                throw new CryptographicException("Cannot read from input stream.");
            }

            return t;
        }

        /// <summary>
        /// Signs a precomputed hash; the prefix comes from the name, and a null name means SHA-1.
        /// </summary>
        public byte[] SignHash(byte[] rgbHash, string hashAlgorithm)
        {
            byte[] ret = Sign(rgbHash, MDByHashName(hashAlgorithm));
            return ret;
        }
        #endregion

        #region Verifying

        /// <summary>
        /// Applies the public key, then checks the same layout Sign writes. Wrong arguments or
        /// sizes throw, while any mismatch in the recovered block returns false.
        /// </summary>
        private bool Verify(byte[] hash, byte[] oid, byte[] signature)
        {
            if (hash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (signature == null)
            {
                throw new ArgumentNullException("rgbSignature");
            }
            if (hash.Length != oid[oid.Length - 1])
            {
                throw new CryptographicException("Invalid hash size.");
            }


            if (modulus == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }


            int blockSize = (modulus.BitLength + 7) >> 3;

            // Need at least 11 bytes for PKCS1 padding.
            if (blockSize < oid.Length + hash.Length + 11)
            {
                throw new CryptographicException("RSA key too short to decrypt message.");
            }

            // Restores the full block length because the public-key result can come back shorter
            // than the modulus when its leading bytes are zero.
            byte[] data = ConvertFromPublicKey(signature);

            if (data.Length < blockSize)
            {
                byte[] ad = new byte[blockSize];
                ByteHelper.CopyArray(data, 0, ad, blockSize - data.Length, data.Length);
                data = ad;
            }

            // PKCS1 padding check
            if (data[0] != 0 || data[1] != 0x01)
            {
                return false;
            }

            // padding points at the byte just before the prefix. For 128 bytes, a 15-byte prefix
            // and a 20-byte hash, that is index 92, and FF is required at 2 to 91.
            int padding = blockSize - oid.Length - hash.Length - 1;
            for (int i = 2; i < padding; i++)
            {
                if (data[i] != 0xff)
                {
                    return false;
                }
            }

            // The DigestInfo path expects the zero separator at padding, then the prefix bytes;
            // the hash check below starts after them.
            if (oid != s_PaddingPkcs1_MD5SHA1)
            {
                if (data[padding++] != 0)
                {
                    return false;
                }

                for (int i = 0; i < oid.Length; ++i)
                {
                    if (data[padding + i] != oid[i])
                    {
                        return false;
                    }
                }

                padding += oid.Length;
            }
            else
            {
                // For the one-byte entry, data[padding] is the last FF that Sign wrote and the
                // next byte is the separator, so the hash again starts hash.Length bytes from the
                // end.
                if (data[padding++] != 0xff)
                {
                    return false;
                }

                if (data[padding++] != 0)
                {
                    return false;
                }
            }

            // Every hash byte must match; the comparison returns on the first difference.
            for (int i = 0; i < hash.Length; ++i)
            {
                if (data[padding] != hash[i])
                {
                    return false;
                }

                padding++;
            }

            return true;
        }

        /// <summary>
        /// Hashes the buffer with the resolved algorithm and verifies the signature against that
        /// hash using the type-based prefix.
        /// </summary>
        public bool VerifyData(byte[] buffer, object halg, byte[] rgbSignature)
        {
            HashAlgorithm alg = ValidateHashAlgorithm(halg);
            bool ret = Verify(PacketBuffer.ComputeHash(alg, buffer, 637, 600), GetMD(alg), rgbSignature);
            return ret;
        }

        /// <summary>
        /// Despite taking a hash rather than data, this verifies a precomputed hash with the prefix
        /// chosen by name; a null name means SHA-1.
        /// </summary>
        public bool VerifyDataByName(byte[] rgbHash, string hashAlgorithm, byte[] signature)
        {
            bool ret = Verify(rgbHash, MDByHashName(hashAlgorithm), signature);
            return ret;
        }
        #endregion

        public override string KeyExchangeAlgorithm
        {
            get
            {
                // Fixed identifier reported to callers of the RSA base class; it does not change
                // how encryption pads.
                return "RSA-PKCS1-KeyEx";
            }
        }


        public override string SignatureAlgorithm
        {
            get
            {
                // Fixed XML signature identifier; signing itself uses whichever prefix the
                // caller's hash selects, not only SHA-1.
                return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            }
        }


        ~CustomRsaProvider()
        {
            // The finalizer passes false, so Dispose is told that it is running from finalization.
            Dispose(false);
        }


        /// <summary>
        /// Releases nothing and clears no fields, so the key values stay in memory until the object
        /// is collected.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
