/*
 * Implements RSA encryption, decryption, signing and verification over BigNumber arithmetic, as a
 * subclass of the framework RSA type. ApplyPublicKey and ApplyPrivateKey do the raw key
 * operations. The encode and decode methods around them build or parse a fixed-width block: OAEP
 * or block type 2 for encryption, and block type 1 with a per-hash prefix table, or PSS, for
 * signatures. Key material sits in the BigNumber fields and the state pair, whose first element is
 * the modulus. Every operation except ExportParameters throws until ImportParameters has set a
 * modulus; ExportParameters instead generates a key pair on first use. GetHashAlgorithm,
 * GetDigestPrefix and GetDigestPrefixByName turn the caller's hash choice into the objects and
 * tables those paths need.
 */
using System;
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal sealed class PkcsRsaProvider : RSA
    {
        /// <summary>
        /// OaepDecode and OaepEncode use this table as the label hash when the label is null or
        /// empty and the digest length is 20 bytes. They also use it for any digest length that
        /// matches none of the other four tables.
        /// </summary>
        private static readonly byte[] EmptySha1Hash = new byte[]
        {
            218,
            57,
            163,
            238,
            94,
            107,
            75,
            13,
            50,
            85,
            191,
            239,
            149,
            96,
            24,
            144,
            175,
            216,
            7,
            9
        };

        /// <summary>
        /// Label hash used for an empty label when the digest length is 28 bytes.
        /// </summary>
        private static readonly byte[] EmptySha224Hash = new byte[]
        {
            209,
            74,
            2,
            140,
            42,
            58,
            43,
            201,
            71,
            97,
            2,
            187,
            40,
            130,
            52,
            196,
            21,
            162,
            176,
            31,
            130,
            142,
            166,
            42,
            197,
            179,
            228,
            47
        };

        /// <summary>
        /// Label hash used for an empty label when the digest length is 32 bytes.
        /// </summary>
        private static readonly byte[] EmptySha256Hash = new byte[]
        {
            227,
            176,
            196,
            66,
            152,
            252,
            28,
            20,
            154,
            251,
            244,
            200,
            153,
            111,
            185,
            36,
            39,
            174,
            65,
            228,
            100,
            155,
            147,
            76,
            164,
            149,
            153,
            27,
            120,
            82,
            184,
            85
        };

        /// <summary>
        /// Label hash used for an empty label when the digest length is 48 bytes.
        /// </summary>
        private static readonly byte[] EmptySha384Hash = new byte[]
        {
            56,
            176,
            96,
            167,
            81,
            172,
            150,
            56,
            76,
            217,
            50,
            126,
            177,
            177,
            227,
            106,
            33,
            253,
            183,
            17,
            20,
            190,
            7,
            67,
            76,
            12,
            199,
            191,
            99,
            246,
            225,
            218,
            39,
            78,
            222,
            191,
            231,
            111,
            101,
            251,
            213,
            26,
            210,
            241,
            72,
            152,
            185,
            91
        };

        /// <summary>
        /// Label hash used for an empty label when the digest length is 64 bytes.
        /// </summary>
        private static readonly byte[] EmptySha512Hash = new byte[]
        {
            207,
            131,
            225,
            53,
            126,
            239,
            184,
            189,
            241,
            84,
            40,
            80,
            214,
            109,
            128,
            7,
            214,
            32,
            228,
            5,
            11,
            87,
            21,
            220,
            131,
            244,
            169,
            33,
            211,
            108,
            233,
            206,
            71,
            208,
            209,
            60,
            93,
            133,
            242,
            176,
            255,
            131,
            24,
            210,
            135,
            126,
            236,
            47,
            99,
            185,
            49,
            189,
            71,
            65,
            122,
            129,
            165,
            56,
            50,
            122,
            249,
            39,
            218,
            62
        };

        /// <summary>
        /// SignDigest copies a prefix table in front of the hash and VerifyPkcs1 compares it byte
        /// by byte. Both read the table's last byte as the only hash length they accept, so a
        /// prefix and a hash of another size are refused before any key work.
        /// </summary>
        private static readonly byte[] Md2Prefix = new byte[]
        {
            48,
            32,
            48,
            12,
            6,
            8,
            42,
            134,
            72,
            134,
            247,
            13,
            2,
            2,
            5,
            0,
            4,
            16
        };

        private static readonly byte[] Md5Prefix = new byte[]
        {
            48,
            32,
            48,
            12,
            6,
            8,
            42,
            134,
            72,
            134,
            247,
            13,
            2,
            5,
            5,
            0,
            4,
            16
        };

        private static readonly byte[] Sha1Prefix = new byte[]
        {
            48,
            33,
            48,
            9,
            6,
            5,
            43,
            14,
            3,
            2,
            26,
            5,
            0,
            4,
            20
        };

        private static readonly byte[] Sha256Prefix = new byte[]
        {
            48,
            49,
            48,
            13,
            6,
            9,
            96,
            134,
            72,
            1,
            101,
            3,
            4,
            2,
            1,
            5,
            0,
            4,
            32
        };

        private static readonly byte[] Sha384Prefix = new byte[]
        {
            48,
            65,
            48,
            13,
            6,
            9,
            96,
            134,
            72,
            1,
            101,
            3,
            4,
            2,
            2,
            5,
            0,
            4,
            48
        };

        private static readonly byte[] Sha512Prefix = new byte[]
        {
            48,
            81,
            48,
            13,
            6,
            9,
            96,
            134,
            72,
            1,
            101,
            3,
            4,
            2,
            3,
            5,
            0,
            4,
            64
        };

        private static readonly byte[] Sha224Prefix = new byte[]
        {
            48,
            45,
            48,
            13,
            6,
            9,
            96,
            134,
            72,
            1,
            101,
            3,
            4,
            2,
            4,
            5,
            0,
            4,
            28
        };

        private static readonly byte[] RipeMd160Prefix = new byte[]
        {
            48,
            33,
            48,
            9,
            6,
            5,
            43,
            36,
            3,
            2,
            1,
            5,
            0,
            4,
            20
        };

        /// <summary>
        /// SignDigest and VerifyPkcs1 recognise this one-byte table by reference and then lay the
        /// hash out with no prefix at all. Its single byte only sets the required hash length, 36.
        /// </summary>
        private static readonly byte[] Md5Sha1Prefix = new byte[]
        {
            36
        };

        /// <summary>
        /// Exported as Exponent. ApplyPublicKey needs it together with the modulus.
        /// </summary>
        private BigNumber publicExponent;

        /// <summary>
        /// Exported as D. ApplyPrivateKey uses it with the modulus only when the per-prime values
        /// are incomplete.
        /// </summary>
        private BigNumber privateExponent;

        private BigNumber primeP;

        private BigNumber primeQ;

        /// <summary>
        /// Exported as InverseQ. If it is not imported, it is derived from primeQ and primeP.
        /// </summary>
        private BigNumber inverseQ;

        /// <summary>
        /// Exported as DP. Its partner for primeQ lives in state.second, not in a field of its own.
        /// </summary>
        private BigNumber exponentP;

        /// <summary>
        /// first holds the modulus, second holds the value exported as DQ, and isEnabled holds the
        /// constructor's checkKeySize flag. Every padding and signing method tests first before
        /// doing any work.
        /// </summary>
        private PartnerContext.Pair state;

        /// <summary>
        /// Selects the prefix by the runtime type of the hash object, so a subclass of a listed
        /// type gets that type's table. Any other type throws CryptographicException.
        /// </summary>
        private static byte[] GetDigestPrefix(HashAlgorithm hash)
        {
            byte[] result;
            if (hash is Md5Hash)
            {
                result = PkcsRsaProvider.Md5Prefix;
            }
            else
            {
                if (hash is Md2Hash)
                {
                    result = PkcsRsaProvider.Md2Prefix;
                }
                else
                {
                    if (hash is Sha1Hash)
                    {
                        result = PkcsRsaProvider.Sha1Prefix;
                    }
                    else
                    {
                        if (hash is Sha224Hash)
                        {
                            result = PkcsRsaProvider.Sha224Prefix;
                        }
                        else
                        {
                            if (hash is Sha256Hash)
                            {
                                result = PkcsRsaProvider.Sha256Prefix;
                            }
                            else
                            {
                                if (hash is Sha384Hash)
                                {
                                    result = PkcsRsaProvider.Sha384Prefix;
                                }
                                else
                                {
                                    if (hash is Sha512Hash)
                                    {
                                        result = PkcsRsaProvider.Sha512Prefix;
                                    }
                                    else
                                    {
                                        if (hash is Md5Sha1Hash)
                                        {
                                            result = PkcsRsaProvider.Md5Sha1Prefix;
                                        }
                                        else
                                        {
                                            if (!(hash is RipeMd160Hash))
                                            {
                                                throw new CryptographicException("Unsupported hash.");
                                            }
                                            result = PkcsRsaProvider.RipeMd160Prefix;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A null name selects Sha1Prefix, so callers that give no name get the SHA1 layout. A
        /// non-null name is first passed through TransformString and then compared with AreEqual.
        /// RIPEMD160 is accepted with or without the hyphen, while MD5SHA1 is tested with plain
        /// string.Equals, which is ordinal and case-sensitive. Any unmatched name throws.
        /// </summary>
        private static byte[] GetDigestPrefixByName(string hashName)
        {
            if (hashName != null)
            {
                hashName = GetTaskCommand.TransformString<string>(hashName, 'ė', 'ĭ');
            }
            byte[] result;
            if (hashName == null || ConnectorBase.AreEqual<string, string>(hashName, "SHA1", 472, 'ǡ'))
            {
                result = PkcsRsaProvider.Sha1Prefix;
            }
            else
            {
                if (ConnectorBase.AreEqual<string, string>(hashName, "MD5", 864, '͙'))
                {
                    result = PkcsRsaProvider.Md5Prefix;
                }
                else
                {
                    if (ConnectorBase.AreEqual<string, string>(hashName, "MD2", 458, 'ǳ'))
                    {
                        result = PkcsRsaProvider.Md2Prefix;
                    }
                    else
                    {
                        if (ConnectorBase.AreEqual<string, string>(hashName, "SHA256", 627, 'Ɋ'))
                        {
                            result = PkcsRsaProvider.Sha256Prefix;
                        }
                        else
                        {
                            if (ConnectorBase.AreEqual<string, string>(hashName, "SHA384", 147, 'ª'))
                            {
                                result = PkcsRsaProvider.Sha384Prefix;
                            }
                            else
                            {
                                if (ConnectorBase.AreEqual<string, string>(hashName, "SHA512", 424, 'Ƒ'))
                                {
                                    result = PkcsRsaProvider.Sha512Prefix;
                                }
                                else
                                {
                                    if (ConnectorBase.AreEqual<string, string>(hashName, "SHA224", 496, 'ǉ'))
                                    {
                                        result = PkcsRsaProvider.Sha224Prefix;
                                    }
                                    else
                                    {
                                        if (!ConnectorBase.AreEqual<string, string>(hashName, "RIPEMD160", 463, 'Ƕ') && !ConnectorBase.AreEqual<string, string>(hashName, "RIPEMD-160", 679, 'ʞ'))
                                        {
                                            if (hashName.Equals("MD5SHA1"))
                                            {
                                                result = PkcsRsaProvider.Md5Sha1Prefix;
                                            }
                                            else
                                            {
                                                throw new CryptographicException("Unsupported hash.");
                                            }
                                        }
                                        else
                                        {
                                            result = PkcsRsaProvider.RipeMd160Prefix;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Accepts either a hash name or a HashAlgorithm instance. A string is handed to BitMath.d
        /// and the result is cast to HashAlgorithm. Null throws ArgumentNullException, and any
        /// other type throws ArgumentException.
        /// </summary>
        private static HashAlgorithm GetHashAlgorithm(object hashAlgorithm)
        {
            if (hashAlgorithm == null)
            {
                throw new ArgumentNullException("halg");
            }
            IDisposable disposable;
            if (hashAlgorithm is string)
            {
                disposable = BitMath.d((string)hashAlgorithm);
            }
            else
            {
                if (!(hashAlgorithm is HashAlgorithm))
                {
                    throw new ArgumentException("RSA requires a hash.");
                }
                disposable = (HashAlgorithm)hashAlgorithm;
            }
            return (HashAlgorithm)disposable;
        }

        /// <summary>
        /// The parameterless constructor turns key-size checking off on import.
        /// </summary>
        public PkcsRsaProvider() : this(false)
        {
        }

        public PkcsRsaProvider(bool checkKeySize) : base()
        {
            this.state = new PartnerContext.Pair();
            this.state.first = null;
            // All key parts start null. Encryption, decryption and signing therefore throw until
            // ImportParameters runs, while ExportParameters generates a fresh pair instead.
            this.publicExponent = (this.privateExponent = (this.primeP = (this.primeQ = (this.inverseQ = (this.exponentP = null)))));
            this.state.second = null;
            this.state.isEnabled = false;
            this.state.isEnabled = checkKeySize;
            // Accepts sizes from 384 to 4096 bits in steps of 8. The default of 1024 is the size
            // GenerateKeyPair targets when no other key size has been set.
            this.LegalKeySizesValue = new KeySizes[]
            {
                new KeySizes(384, 4096, 8)
            };
            this.KeySizeValue = 1024;
        }

        /// <summary>
        /// Raw public-key step. It needs both the modulus and publicExponent. The input is turned
        /// into a BigNumber, combined through i with publicExponent and the modulus, and converted
        /// back through BitMath.l.
        /// </summary>
        private byte[] ApplyPublicKey(byte[] data)
        {
            if (this.state.first == null || this.publicExponent == null)
            {
                throw new CryptographicException("RSA parameters not set (public key data missing).");
            }
            BigNumber input = new BigNumber(1, data);
            byte[] result = BitMath.l(input.i(this.publicExponent, this.state.first));
            // Short results are left-padded with zeros to KeySizeValue / 8 bytes, so callers get a
            // fixed-width block. For example, with KeySizeValue 1024 a 126-byte result gets two
            // leading zero bytes. Longer results are returned unchanged.
            if (result.Length < this.KeySizeValue / 8)
            {
                byte[] padded = new byte[this.KeySizeValue / 8];
                NetworkHelper.CopyBytes(result, 0, padded, padded.Length - result.Length, result.Length);
                result = padded;
            }
            return result;
        }

        /// <summary>
        /// Raw private-key step. The first guard passes when either the D-plus-modulus pair or the
        /// P, Q and InverseQ set is present. If only the second is present but exponentP or
        /// state.second is missing, the inner else still throws.
        /// </summary>
        private byte[] ApplyPrivateKey(byte[] data)
        {
            if ((this.privateExponent == null || this.state.first == null) && (this.primeP == null || this.primeQ == null || this.inverseQ == null))
            {
                throw new CryptographicException("RSA parameters not set (private key data missing).");
            }
            BigNumber input = new BigNumber(1, data);
            byte[] result = null;
            // Per-prime path, taken only when all five values are set. A partial result is formed
            // over primeP with exponentP and another over primeQ with state.second. Their
            // difference is combined with inverseQ and reduced by primeP, multiplied by primeQ,
            // and added to the second partial result.
            if (this.exponentP != null && this.state.second != null && this.primeP != null && this.primeQ != null && this.inverseQ != null)
            {
                BigNumber residueP = input.i(this.exponentP, this.primeP);
                BigNumber residueQ = input.i(this.state.second, this.primeQ);
                BigNumber difference = residueP.D(residueQ);
                BigNumber coefficient = (difference.L(this.inverseQ)).K(this.primeP);
                BigNumber product = this.primeQ.L(coefficient);
                BigNumber sum = residueQ.W(product);
                result = sum.F();
            }
            else
            {
                // Fallback path that uses the single exponent D with the modulus.
                if (this.privateExponent != null && this.state.first != null)
                {
                    result = input.i(this.privateExponent, this.state.first).F();
                }
                else
                {
                    throw new CryptographicException("RSA parameters not set (private key data missing).");
                }
            }
            // Only one leading zero byte is dropped. UnpadPkcs1Type2 therefore sees the type byte
            // at index 0, while OaepDecode and the signing path right-align the output into a full
            // keyLength buffer themselves.
            if (result[0] == 0)
            {
                byte[] trimmed = new byte[result.Length - 1];
                Buffer.BlockCopy(result, 1, trimmed, 0, trimmed.Length);
                result = trimmed;
            }
            return result;
        }

        /// <summary>
        /// Reverses OaepEncode. It applies the private key, right-aligns the output into keyLength
        /// bytes, unmasks the seed and then the data block, and checks the leading byte, the label
        /// hash and the 1 separator together. It returns the bytes after the separator.
        /// </summary>
        internal byte[] OaepDecode(byte[] rgb, byte[] label, object hashAlgorithm, string mgfHashName)
        {
            if (rgb == null)
            {
                throw new ArgumentNullException("rgb");
            }
            if (this.state.first == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            // With no hash argument the digest length is 20 bytes, and a non-empty label is hashed
            // with SHA1 below.
            int hashLength = 20;
            HashAlgorithm hash = null;
            if (hashAlgorithm != null)
            {
                hash = PkcsRsaProvider.GetHashAlgorithm(hashAlgorithm);
                hashLength = Convert.ToInt32(hash.HashSize) / 8;
            }
            // keyLength is (J of the modulus + 7) / 8 and serves as the byte width of the whole
            // encoded block.
            int keyLength = (this.state.first.J() + 7) / 8;
            // The block must hold a zero byte, the seed, the label hash and the separator. For
            // example, with hashLength 20 the block needs at least 42 bytes.
            if (keyLength < 2 * hashLength + 2)
            {
                throw new CryptographicException("RSA key too short.");
            }
            byte[] decrypted = this.ApplyPrivateKey(rgb);
            if (decrypted.Length > keyLength)
            {
                throw new CryptographicException("Invalid cipher text length.");
            }
            // Right-aligning restores any leading zero bytes that ApplyPrivateKey trimmed or that
            // the number never had.
            byte[] encoded = new byte[keyLength];
            Buffer.BlockCopy(decrypted, 0, encoded, keyLength - decrypted.Length, decrypted.Length);
            CipherTransform mgf = new HashDeriveBytes();
            // If SetHashName throws for the given name, the exception is swallowed and mgf keeps
            // its prior hash setting.
            if (!CertificateCodec.IsNullOrEmpty(mgfHashName))
            {
                try
                {
                    ((HashDeriveBytes)mgf).SetHashName(mgfHashName);
                }
                catch (Exception)
                {
                }
            }
            // Layout of the block: byte 0, then the masked seed in bytes 1 to hashLength, then the
            // masked data block in the remaining keyLength - hashLength - 1 bytes.
            byte[] db = new byte[keyLength - hashLength - 1];
            Buffer.BlockCopy(encoded, hashLength + 1, db, 0, keyLength - hashLength - 1);
            // The unmasking order mirrors OaepEncode in reverse. The seed mask is derived from the
            // still-masked data block, and only the recovered seed then yields the data-block
            // mask.
            byte[] seedMask = ((HashDeriveBytes)mgf).Transform(db, hashLength);
            byte[] seed = new byte[hashLength];
            for (int i = 0; i < hashLength; i++)
            {
                seed[i] = (byte)(encoded[i + 1] ^ seedMask[i]);
            }
            byte[] dbMask = ((HashDeriveBytes)mgf).Transform(seed, db.Length);
            for (int i = 0; i < db.Length; i++)
            {
                db[i] ^= dbMask[i];
            }
            // check starts as the first block byte, which must be zero. Every later test is ORed
            // into it, so all failures end in the same single exception after every test has run.
            int check = (int)encoded[0];
            byte[] labelHash = null;
            // An empty label means that one of the fixed tables is picked by digest length, not
            // computed.
            if (label == null || label.Length == 0)
            {
                if (hashLength == 20)
                {
                    labelHash = PkcsRsaProvider.EmptySha1Hash;
                }
                else
                {
                    if (hashLength == 28)
                    {
                        labelHash = PkcsRsaProvider.EmptySha224Hash;
                    }
                    else
                    {
                        if (hashLength == 32)
                        {
                            labelHash = PkcsRsaProvider.EmptySha256Hash;
                        }
                        else
                        {
                            if (hashLength == 48)
                            {
                                labelHash = PkcsRsaProvider.EmptySha384Hash;
                            }
                            else
                            {
                                if (hashLength == 64)
                                {
                                    labelHash = PkcsRsaProvider.EmptySha512Hash;
                                }
                                else
                                {
                                    labelHash = PkcsRsaProvider.EmptySha1Hash;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (hash != null)
                {
                    labelHash = HashComputer.T<HashAlgorithm>(hash, label, 778, 847);
                }
                else
                {
                    using (HashAlgorithm sha1 = SHA1.Create())
                    {
                        labelHash = sha1.ComputeHash(label);
                    }
                }
            }
            // The first hashLength bytes of the unmasked block must equal the label hash.
            for (int i = 0; i < hashLength; i++)
            {
                check |= db[i] ^ labelHash[i];
            }
            int index;
            // Skips the zero run after the label hash, stopping at the first non-zero byte or at
            // the last allowed index. For example, with keyLength 128 and hashLength 20 the scan
            // covers indices 20 to 105 of the 107-byte block.
            for (index = hashLength; index < keyLength - hashLength - 2; index++)
            {
                if (db[index] != 0)
                {
                    break;
                }
            }
            // The byte where the scan stopped must be exactly 1. A block that is zero all the way
            // to the limit fails here.
            check |= (db[index] ^ 1);
            if (check != 0)
            {
                throw new CryptographicException("Invalid cipher text length.");
            }
            // The message is everything after the separator and may be empty.
            index++;
            byte[] message = new byte[db.Length - index];
            Array.Copy(db, index, message, 0, db.Length - index);
            return message;
        }

        /// <summary>
        /// Decrypts and strips block type 2 padding. After the private-key step the first byte is
        /// the type byte, because ApplyPrivateKey trimmed the leading zero. It is followed by
        /// non-zero filler, a zero separator and the message.
        /// </summary>
        internal byte[] UnpadPkcs1Type2(byte[] rgb)
        {
            if (rgb == null)
            {
                throw new ArgumentNullException("rgb");
            }
            if (this.state.first == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int keyLength = (this.state.first.J() + 7) / 8;
            // Anything under 11 bytes cannot hold the type byte, eight filler bytes, the separator
            // and a message.
            if (keyLength < 11)
            {
                throw new CryptographicException("RSA key too short to decrypt message.");
            }
            byte[] decrypted = this.ApplyPrivateKey(rgb);
            if (decrypted.Length > keyLength)
            {
                throw new CryptographicException("Invalid cipher text length.");
            }
            // Values 0, 1 and 2 pass this check; only a larger first byte is rejected here.
            if (decrypted[0] > 2)
            {
                string message = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
                throw new CryptographicException(message);
            }
            int i;
            // Finds the first zero byte after index 0, which ends the filler.
            for (i = 1; i < decrypted.Length; i++)
            {
                if (decrypted[i] == 0)
                {
                    break;
                }
            }
            // The separator must be at index 9 or later, which means at least eight filler bytes.
            if (i < 9)
            {
                throw new CryptographicException("Inadequate amount of padding in encrypted message.");
            }
            // No zero byte at all means there is no message boundary.
            if (i == decrypted.Length)
            {
                throw new CryptographicException("No delimiter between padding and encrypted data found.");
            }
            // The message is everything after the separator. A separator in the last byte gives an
            // empty array.
            byte[] result = new byte[decrypted.Length - i - 1];
            Buffer.BlockCopy(decrypted, i + 1, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Runs OAEP with no label, a default 20-byte digest and the default mask hash, or block
        /// type 2 when useOaep is false.
        /// </summary>
        public byte[] DecryptWithPadding(byte[] rgb, bool useOaep)
        {
            byte[] result = this.Decrypt(rgb, useOaep, null, null, null);
            return result;
        }

        /// <summary>
        /// Dispatches on useOaep. The label, hash and mask-hash arguments are used only on the OAEP
        /// path.
        /// </summary>
        public byte[] Decrypt(byte[] rgb, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashName)
        {
            byte[] result;
            if (useOaep)
            {
                result = this.OaepDecode(rgb, label, hashAlgorithm, mgfHashName);
            }
            else
            {
                result = this.UnpadPkcs1Type2(rgb);
            }
            return result;
        }

        /// <summary>
        /// The RSA base-class hook always uses block type 2 padding.
        /// </summary>
        public override byte[] DecryptValue(byte[] rgb)
        {
            byte[] result = this.UnpadPkcs1Type2(rgb);
            return result;
        }

        /// <summary>
        /// Builds the OAEP block and applies the public key. The data block holds the label hash, a
        /// padding run, a 1 byte and the message. It is masked with a mask derived from a random
        /// seed, and the seed is then masked with a mask derived from the masked block.
        /// </summary>
        internal byte[] OaepEncode(byte[] rgb, byte[] padding, RandomNumberGenerator random, byte[] label, object hashAlgorithm, string mgfHashName)
        {
            if (rgb == null)
            {
                throw new ArgumentNullException("rgb");
            }
            if (this.state.first == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int hashLength = 20;
            HashAlgorithm hash = null;
            if (hashAlgorithm != null)
            {
                hash = PkcsRsaProvider.GetHashAlgorithm(hashAlgorithm);
                hashLength = Convert.ToInt32(hash.HashSize) / 8;
            }
            int keyLength = (this.state.first.J() + 7) / 8;
            // Room for the message is keyLength minus two digests minus two bytes. For example, a
            // 128-byte key with a 20-byte digest allows at most 86 message bytes.
            if (rgb.Length > keyLength - 2 * hashLength - 2)
            {
                throw new CryptographicException("Message too long.");
            }
            byte[] db = new byte[keyLength - hashLength - 1];
            byte[] labelHash;
            if (label == null || label.Length == 0)
            {
                if (hashLength == 20)
                {
                    labelHash = PkcsRsaProvider.EmptySha1Hash;
                }
                else
                {
                    if (hashLength == 28)
                    {
                        labelHash = PkcsRsaProvider.EmptySha224Hash;
                    }
                    else
                    {
                        if (hashLength == 32)
                        {
                            labelHash = PkcsRsaProvider.EmptySha256Hash;
                        }
                        else
                        {
                            if (hashLength == 48)
                            {
                                labelHash = PkcsRsaProvider.EmptySha384Hash;
                            }
                            else
                            {
                                if (hashLength == 64)
                                {
                                    labelHash = PkcsRsaProvider.EmptySha512Hash;
                                }
                                else
                                {
                                    labelHash = PkcsRsaProvider.EmptySha1Hash;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (hash != null)
                {
                    labelHash = HashComputer.T<HashAlgorithm>(hash, label, 664, 733);
                }
                else
                {
                    using (HashAlgorithm sha1 = SHA1.Create())
                    {
                        labelHash = sha1.ComputeHash(label);
                    }
                }
            }
            // Worked example with keyLength 128, hashLength 20 and a 10-byte message. The 107-byte
            // block gets the label hash at 0–19, a padding run of 76 bytes at 20–95, the 1 byte at
            // 96 and the message at 97–106.
            int offset = 0;
            Buffer.BlockCopy(labelHash, 0, db, offset, labelHash.Length);
            offset += hashLength;
            int paddingLength = keyLength - rgb.Length - 2 * hashLength - 2;
            // Caller padding bytes fill the run, cut to fit if too long. If padding is null, as
            // Encrypt passes it, the run stays zero, which OaepDecode's zero scan requires.
            if (paddingLength > 0 && padding != null)
            {
                if (padding.Length <= paddingLength)
                {
                    Buffer.BlockCopy(padding, 0, db, offset, padding.Length);
                }
                else
                {
                    Buffer.BlockCopy(padding, 0, db, offset, paddingLength);
                }
            }
            // offset advances by the full run length even when fewer padding bytes were copied, so
            // the separator position depends only on the message length.
            offset += paddingLength;
            db[offset++] = 1;
            Buffer.BlockCopy(rgb, 0, db, offset, rgb.Length);
            CipherTransform mgf = new HashDeriveBytes();
            // If SetHashName throws for the given name, the exception is swallowed and mgf keeps
            // its prior hash setting. This matches OaepDecode, so both sides fall back the same
            // way.
            if (!CertificateCodec.IsNullOrEmpty(mgfHashName))
            {
                try
                {
                    ((HashDeriveBytes)mgf).SetHashName(mgfHashName);
                }
                catch (Exception)
                {
                }
            }
            // The seed is drawn from the caller's generator through BitMath.V and is indexed up to
            // hashLength below.
            byte[] seed = BitMath.V(random, hashLength);
            // The order matters. The block is masked first, and the seed mask is then derived from
            // that masked block, which is the order OaepDecode reverses.
            byte[] dbMask = ((HashDeriveBytes)mgf).Transform(seed, db.Length);
            for (int i = 0; i < db.Length; i++)
            {
                db[i] ^= dbMask[i];
            }
            byte[] seedMask = ((HashDeriveBytes)mgf).Transform(db, hashLength);
            for (int i = 0; i < hashLength; i++)
            {
                seed[i] ^= seedMask[i];
            }
            // Byte 0 stays zero, followed by the masked seed and the masked block. This fills
            // exactly keyLength bytes.
            byte[] encoded = new byte[keyLength];
            Buffer.BlockCopy(seed, 0, encoded, 1, hashLength);
            Buffer.BlockCopy(db, 0, encoded, hashLength + 1, db.Length);
            byte[] result = this.ApplyPublicKey(encoded);
            return result;
        }

        /// <summary>
        /// Builds a block type 2 layout: a zero byte, the type byte 2, non-zero filler, a zero
        /// separator and then the message, before applying the public key.
        /// </summary>
        internal byte[] PadPkcs1Type2(byte[] rgb, RandomNumberGenerator random)
        {
            if (rgb == null)
            {
                throw new ArgumentNullException("rgb");
            }
            if (this.state.first == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int keyLength = (this.state.first.J() + 7) / 8;
            // At most keyLength - 11 message bytes, which leaves at least eight filler bytes. For
            // example, a 128-byte key allows 117.
            if (rgb.Length > keyLength - 11)
            {
                throw new CryptographicException("Message too long.");
            }
            byte[] encoded = new byte[keyLength];
            encoded[1] = 2;
            // BitMath.w is given the filler area from index 2, keyLength - rgb.Length - 3 bytes
            // long. With keyLength 128 and a 20-byte message that is indices 2 to 106.
            BitMath.w(encoded, 2, keyLength - rgb.Length - 3);
            // Zero bytes in the filler are replaced with 1, so the only zero after index 1 is the
            // separator at keyLength - rgb.Length - 1 (107 in the example). UnpadPkcs1Type2 relies
            // on this when it searches for the first zero.
            for (int i = 2; i < keyLength - rgb.Length - 1; i++)
            {
                if (encoded[i] == 0)
                {
                    encoded[i] = 1;
                }
            }
            Buffer.BlockCopy(rgb, 0, encoded, keyLength - rgb.Length, rgb.Length);
            byte[] result = this.ApplyPublicKey(encoded);
            return result;
        }

        public byte[] Encrypt(byte[] rgb, bool useOaep)
        {
            // Uses the defaults: no label, a 20-byte digest and the default mask hash, or block
            // type 2.
            byte[] result = this.EncryptWithOptions(rgb, useOaep, null, null, null);
            return result;
        }

        /// <summary>
        /// Each call creates its own RNGCryptoServiceProvider for the seed or the filler. The OAEP
        /// path always passes null padding, so its padding run is zero.
        /// </summary>
        public byte[] EncryptWithOptions(byte[] rgb, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashName)
        {
            byte[] result;
            if (useOaep)
            {
                result = this.OaepEncode(rgb, null, new RNGCryptoServiceProvider(), label, hashAlgorithm, mgfHashName);
            }
            else
            {
                result = this.PadPkcs1Type2(rgb, new RNGCryptoServiceProvider());
            }
            return result;
        }

        public override byte[] EncryptValue(byte[] rgb)
        {
            // The RSA base-class hook always uses block type 2 padding.
            byte[] result = this.PadPkcs1Type2(rgb, new RNGCryptoServiceProvider());
            return result;
        }

        /// <summary>
        /// Calling this with no modulus set generates a new key pair of KeySizeValue bits, so
        /// exporting from a fresh instance creates a key. The private values come straight from the
        /// fields, including any that ImportParameters left null.
        /// </summary>
        public override RSAParameters ExportParameters(bool includePrivateParameters)
        {
            if (this.state.first == null)
            {
                this.GenerateKeyPair();
            }
            RSAParameters rsaparameters = default(RSAParameters);
            rsaparameters.Modulus = this.state.first.F();
            rsaparameters.Exponent = BitMath.l(this.publicExponent);
            if (includePrivateParameters)
            {
                rsaparameters.P = BitMath.l(this.primeP);
                rsaparameters.Q = BitMath.l(this.primeQ);
                rsaparameters.DP = BitMath.l(this.exponentP);
                rsaparameters.DQ = BitMath.l(this.state.second);
                rsaparameters.InverseQ = BitMath.l(this.inverseQ);
                rsaparameters.D = BitMath.l(this.privateExponent);
            }
            return rsaparameters;
        }

        /// <summary>
        /// Replaces the whole key. It validates Modulus, Exponent and D, stores them, clears every
        /// per-prime value, and then loads or derives P, Q, DP, DQ and InverseQ. A public-only
        /// import keeps no private parts from an earlier key.
        /// </summary>
        public override void ImportParameters(RSAParameters parameters)
        {
            BigNumber exponent = null;
            BigNumber privateExponentValue = null;
            if (parameters.Modulus == null)
            {
                throw new CryptographicException("Missing RSA parameter: Modulus.");
            }
            BigNumber modulus = new BigNumber(1, parameters.Modulus);
            // Modulus, Exponent and D are each checked against BigNumber.it, and a match is
            // rejected.
            if (TrustMessage.ObjectsEqual<object, object>(modulus, BigNumber.it, 'ī', 'ţ'))
            {
                throw new CryptographicException("Invalid RSA parameter: Modulus cannot be zero.");
            }
            // At least one of the two exponents is required. A key with only D can still decrypt
            // and sign through ApplyPrivateKey's fallback path, but ApplyPublicKey will throw.
            if (parameters.Exponent == null && parameters.D == null)
            {
                throw new CryptographicException("Missing RSA parameters: Public or Private exponent must be present.");
            }
            if (parameters.Exponent != null)
            {
                exponent = new BigNumber(1, parameters.Exponent);
                if (TrustMessage.ObjectsEqual<object, object>(exponent, BigNumber.it, '̊', '͂'))
                {
                    throw new CryptographicException("Invalid RSA parameter: Exponent cannot be zero.");
                }
            }
            if (parameters.D != null)
            {
                privateExponentValue = new BigNumber(1, parameters.D);
                if (TrustMessage.ObjectsEqual<object, object>(privateExponentValue, BigNumber.it, 'ϋ', '\u0383'))
                {
                    throw new CryptographicException("Invalid RSA paramete: D cannot be zero.");
                }
            }
            // This check runs only when the constructor was given checkKeySize true. The modulus's
            // J value is tested against LegalKeySizesValue, and BitMath.V is called with the legal
            // sizes when the test fails.
            if (this.state.isEnabled && !BitMath.f(this.LegalKeySizesValue, modulus.J()))
            {
                BitMath.V(this.LegalKeySizesValue);
            }
            // KeySizeValue follows the imported modulus, which sets the width that ApplyPublicKey
            // pads its output to.
            this.KeySizeValue = modulus.J();
            this.state.first = modulus;
            this.publicExponent = exponent;
            this.privateExponent = privateExponentValue;
            // Cleared before the optional parts are read, so values from a previous import never
            // mix with the new key.
            this.primeP = (this.primeQ = (this.inverseQ = (this.exponentP = null)));
            this.state.second = null;
            if (parameters.P != null && parameters.P.Length > 0)
            {
                this.primeP = new BigNumber(1, parameters.P);
            }
            if (parameters.Q != null && parameters.Q.Length > 0)
            {
                this.primeQ = new BigNumber(1, parameters.Q);
            }
            // The derivations below need P and Q already loaded, which is why P and Q are read
            // first. A missing or empty DP is derived from D and primeP when both exist, and DQ
            // likewise from D and primeQ.
            if (parameters.DP != null && parameters.DP.Length > 0)
            {
                this.exponentP = new BigNumber(1, parameters.DP);
            }
            else
            {
                if (this.privateExponent != null && this.primeP != null)
                {
                    this.exponentP = this.privateExponent.K(this.primeP.D(BigNumber.d));
                }
            }
            if (parameters.DQ != null && parameters.DQ.Length > 0)
            {
                this.state.second = new BigNumber(1, parameters.DQ);
            }
            else
            {
                if (this.privateExponent != null && this.primeQ != null)
                {
                    this.state.second = this.privateExponent.K(this.primeQ.D(BigNumber.d));
                }
            }
            // A missing InverseQ is derived from primeQ and primeP through x. Without both primes
            // it stays null, and only the D path of ApplyPrivateKey remains usable.
            if (parameters.InverseQ != null && parameters.InverseQ.Length > 0)
            {
                this.inverseQ = new BigNumber(1, parameters.InverseQ);
            }
            else
            {
                if (this.primeP != null && this.primeQ != null)
                {
                    this.inverseQ = this.primeQ.x(this.primeP);
                }
            }
        }

        /// <summary>
        /// Builds a block type 1 layout (0, 1, then 0xFF filler, a zero byte, the prefix and the
        /// hash) and applies the private key. The result is left-padded to keyLength so signatures
        /// always have the full width.
        /// </summary>
        private byte[] SignDigest(byte[] hash, byte[] prefix)
        {
            if (hash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (hash.Length != (int)prefix[prefix.Length - 1])
            {
                throw new CryptographicException("Hash size invalid.");
            }
            if (this.state.first == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int keyLength = (this.state.first.J() + 7) / 8;
            // The key must fit the prefix, the hash and 11 bytes of framing. For example, the
            // 19-byte Sha256Prefix plus a 32-byte hash needs at least a 62-byte key.
            if (keyLength < prefix.Length + hash.Length + 11)
            {
                throw new CryptographicException("RSA key too short to sign message.");
            }
            byte[] encoded = new byte[keyLength];
            encoded[1] = 1;
            if (prefix != PkcsRsaProvider.Md5Sha1Prefix)
            {
                // Example with keyLength 128, a 19-byte prefix and a 32-byte hash: start is 77.
                // The 0xFF filler covers indices 2–75, index 76 stays zero, the prefix fills 77–95
                // and the hash fills 96–127.
                int start = keyLength - prefix.Length - hash.Length;
                for (int index = 2; index < start - 1; ++index)
                    encoded[index] = byte.MaxValue;
                Buffer.BlockCopy(prefix, 0, encoded, start, prefix.Length);
                Buffer.BlockCopy(hash, 0, encoded, start + prefix.Length, hash.Length);
            }
            else
            {
                // The prefix-less case, for example keyLength 128 with a 36-byte hash: start is
                // 89. The 0xFF filler covers indices 2–90, index 91 stays zero and the hash fills
                // 92–127. This is the layout VerifyPkcs1 checks for.
                int start = keyLength - hash.Length - 3;
                for (int index = 2; index < start + 2; ++index)
                    encoded[index] = byte.MaxValue;
                Buffer.BlockCopy(hash, 0, encoded, start + 3, hash.Length);
            }
            byte[] signature = this.ApplyPrivateKey(encoded);
            byte[] result = this.PadLeft(signature, keyLength);
            return result;
        }

        /// <summary>
        /// Left-pads data with zeros to length. Longer or equal input is returned as the same
        /// array.
        /// </summary>
        private byte[] PadLeft(byte[] data, int length)
        {
            if (data.Length < length)
            {
                byte[] padded = new byte[length];
                Buffer.BlockCopy(data, 0, padded, length - data.Length, data.Length);
                data = padded;
            }
            return data;
        }

        /// <summary>
        /// Hashes data with the given algorithm through HashComputer.T, then signs the digest with
        /// the prefix chosen by the hash object's type.
        /// </summary>
        public byte[] SignHash(byte[] data, object hashAlgorithm)
        {
            HashAlgorithm hash = PkcsRsaProvider.GetHashAlgorithm(hashAlgorithm);
            byte[] result = this.SignDigest(HashComputer.T<HashAlgorithm>(hash, data, 714, 655), PkcsRsaProvider.GetDigestPrefix(hash));
            return result;
        }

        /// <summary>
        /// Expects an already computed hash. Its length must match the last byte of the prefix that
        /// hashName selects.
        /// </summary>
        public byte[] SignHashByName(byte[] hash, string hashName)
        {
            byte[] result = this.SignDigest(hash, PkcsRsaProvider.GetDigestPrefixByName(hashName));
            return result;
        }

        /// <summary>
        /// PSS verification. The signature must be exactly keyLength bytes. After the public-key
        /// step it is right-aligned to that width and handed to VerifyPssEncoded, together with an
        /// encoded bit length one less than the modulus's J value.
        /// </summary>
        private bool VerifyPss(byte[] hash, object hashAlgorithm, string mgfHashName, byte[] signature, int saltLength)
        {
            if (hash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (signature == null)
            {
                throw new ArgumentNullException("rgbSignature");
            }
            // A mask hash name is required here, unlike the OAEP paths, where a missing name just
            // means the default.
            if (mgfHashName == null || HashDeriveBytes.GetStringLength<string>(mgfHashName, '\u009D', '\u008E') == 0)
            {
                throw new ArgumentNullException("mgf1HashAlg");
            }
            if (this.state.first == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int keyLength = (this.state.first.J() + 7) / 8;
            if (signature.Length != keyLength)
            {
                throw new CryptographicException("Invalid signature.");
            }
            byte[] decrypted = this.ApplyPublicKey(signature);
            byte[] encoded = this.PadLeft(decrypted, keyLength);
            bool result = this.VerifyPssEncoded(hash, encoded, hashAlgorithm, mgfHashName, this.state.first.J() - 1, saltLength);
            return result;
        }

        /// <summary>
        /// Checks a PSS-encoded block. The block must end in the trailer value and have its unused
        /// top bits clear. After unmasking, the data block must be zero bytes, a 1, then the salt.
        /// Finally the digest of eight zero bytes, the hash and the salt must equal the hash stored
        /// in the block.
        /// </summary>
        private bool VerifyPssEncoded(byte[] hash, byte[] encoded, object hashAlgorithm, string mgfHashName, int encodedBits, int saltLength)
        {
            HashAlgorithm digest = PkcsRsaProvider.GetHashAlgorithm(hashAlgorithm);
            int hashLength = hash.Length;
            int encodedLength = (encodedBits + 7) / 8;
            // A negative saltLength means the salt is as long as the digest. Zero disables the
            // length check further down.
            if (saltLength < 0)
            {
                saltLength = Convert.ToInt32(digest.HashSize) / 8;
            }
            // Too little room for the hash, the salt and two framing bytes means the signature is
            // rejected rather than an exception thrown.
            if (encodedLength < hash.Length + saltLength + 2)
            {
                return false;
            }
            if (encoded[encoded.Length - 1] != 188)
            {
                return false;
            }
            // topBits is (J of the modulus - 1) & 7. For example, 1023 gives 7, and 255 << 7 then
            // tests only bit 7 of the first byte. When topBits is 0, the whole first byte must be
            // zero.
            int topBits = this.state.first.J() - 1 & 7;
            if ((int)(encoded[0] & 255 << topBits) != 0)
            {
                return false;
            }
            // The masked data block is everything before the final hashLength + 1 bytes. The
            // stored hash sits between it and the trailer byte.
            int dbLength = encodedLength - hashLength - 1;
            byte[] maskedDb = new byte[dbLength];
            byte[] expectedHash = new byte[hashLength];
            Buffer.BlockCopy(encoded, 0, maskedDb, 0, maskedDb.Length);
            Buffer.BlockCopy(encoded, maskedDb.Length, expectedHash, 0, hashLength);
            CipherTransform mgf = new HashDeriveBytes();
            // If SetHashName throws for the name, the exception is swallowed and the mask hash
            // stays at mgf's prior setting.
            try
            {
                ((HashDeriveBytes)mgf).SetHashName(mgfHashName);
            }
            catch (Exception)
            {
            }
            byte[] dbMask = ((HashDeriveBytes)mgf).Transform(expectedHash, dbLength);
            byte[] db = new byte[dbLength];
            for (int i = 0; i < dbLength; i++)
            {
                db[i] = (byte)(maskedDb[i] ^ dbMask[i]);
            }
            // Clears the same unused top bits in the unmasked block, so a set bit there cannot
            // hide the separator. For example, topBits 7 masks with 0x7F.
            if (topBits > 0)
            {
                db[0] = (byte)((int)db[0] & 255 >> 8 - topBits);
            }
            int index;
            // Skips leading zeros but stops at the last byte, so index stays in range even for an
            // all-zero block.
            for (index = 0; index < dbLength - 1 && db[index] == 0; index++)
            {
            }
            if (db[index++] != 1)
            {
                return false;
            }
            // With saltLength 0 any salt length is accepted, and salt below is then empty.
            if (saltLength > 0 && dbLength - index != saltLength)
            {
                return false;
            }
            byte[] salt = new byte[saltLength];
            Buffer.BlockCopy(db, dbLength - saltLength, salt, 0, saltLength);
            byte[] zeros = new byte[8];
            byte[] output = new byte[hashLength];
            // The digest is reset, fed the eight zero bytes and the hash through ComputeHashBlock,
            // and given the salt through HashFeeder.v. ComputeDigest then produces the value
            // compared against the stored hash.
            CryptoContext.ResetHash<HashAlgorithm>(digest, 88, 103);
            SetTaskCommand.ComputeHashBlock<HashAlgorithm>(digest, zeros, 0, zeros.Length, output, 0, 343, 290);
            SetTaskCommand.ComputeHashBlock<HashAlgorithm>(digest, hash, 0, hash.Length, output, 0, 449, 436);
            HashFeeder.v<HashAlgorithm>(digest, salt, 0, salt.Length, 869, 773);
            byte[] computedHash = EdifactSyntaxBase.ComputeDigest<HashAlgorithm>(digest, 165, '¸');
            for (int i = 0; i < expectedHash.Length; i++)
            {
                if (expectedHash[i] != computedHash[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Verifies a block type 1 signature. The block must start with 0 and 1, then carry 0xFF
        /// filler up to position, then a zero byte and the prefix, then the hash. In the
        /// prefix-less case a 0xFF and a zero byte come before the hash instead, mirroring
        /// SignDigest.
        /// </summary>
        private bool VerifyPkcs1(byte[] hash, byte[] prefix, byte[] signature)
        {
            if (hash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (signature == null)
            {
                throw new ArgumentNullException("rgbSignature");
            }
            if (hash.Length != prefix[prefix.Length - 1])
            {
                throw new CryptographicException("Invalid hash size.");
            }
            if (this.state.first == null)
            {
                throw new CryptographicException("RSA parameters not set.");
            }
            int keyLength = (this.state.first.J() + 7) / 8;
            if (keyLength < prefix.Length + hash.Length + 11)
            {
                throw new CryptographicException("RSA key too short to decrypt message.");
            }
            byte[] decrypted = this.ApplyPublicKey(signature);
            decrypted = this.PadLeft(decrypted, keyLength);
            if (decrypted[0] == 0 && decrypted[1] == 1)
            {
                // position marks the first byte after the required 0xFF run. For example,
                // keyLength 128 with a 19-byte prefix and a 32-byte hash gives 76. The 36-byte
                // prefix-less case gives 90, where one more 0xFF is then expected at 90 and a zero
                // at 91.
                int position = keyLength - prefix.Length - hash.Length - 1;
                for (int i = 2; i < position; i++)
                {
                    if (decrypted[i] != 255)
                    {
                        return false;
                    }
                }
                if (prefix != PkcsRsaProvider.Md5Sha1Prefix)
                {
                    if (decrypted[position++] != 0)
                    {
                        return false;
                    }
                    for (int i = 0; i < prefix.Length; i++)
                    {
                        if (decrypted[position] != prefix[i])
                        {
                            return false;
                        }
                        position++;
                    }
                }
                else
                {
                    if (decrypted[position++] != 255)
                    {
                        return false;
                    }
                    if (decrypted[position++] != 0)
                    {
                        return false;
                    }
                }
                // The hash must fill the rest of the block exactly up to keyLength. Any mismatch
                // returns false rather than throwing.
                for (int i = 0; i < hash.Length; i++)
                {
                    if (decrypted[position] != hash[i])
                    {
                        return false;
                    }
                    position++;
                }
                return true;
            }
            return false;
        }

        public bool VerifyHash(byte[] data, object hashAlgorithm, byte[] signature)
        {
            HashAlgorithm hash = PkcsRsaProvider.GetHashAlgorithm(hashAlgorithm);
            // Hashes data with the given algorithm and checks the signature against that digest,
            // with the prefix chosen by the hash object's type.
            bool result = this.VerifyPkcs1(HashComputer.T<HashAlgorithm>(hash, data, 184, 253), PkcsRsaProvider.GetDigestPrefix(hash), signature);
            return result;
        }

        public bool VerifyHashByName(byte[] hash, string hashName, byte[] signature)
        {
            // Always takes the block type 1 path. hashName is also passed as the mask-hash name,
            // but that argument is unused on this path.
            bool result = this.VerifyData(hash, hashName, signature, false, hashName, 0);
            return result;
        }

        /// <summary>
        /// Switches between PSS and block type 1. On the PSS path hashName goes through
        /// GetHashAlgorithm to a hash object; otherwise it selects a prefix table through
        /// GetDigestPrefixByName.
        /// </summary>
        public bool VerifyData(byte[] hash, string hashName, byte[] signature, bool usePss, string mgfHashName, int saltLength)
        {
            bool result;
            if (usePss)
            {
                result = this.VerifyPss(hash, hashName, mgfHashName, signature, saltLength);
            }
            else
            {
                result = this.VerifyPkcs1(hash, PkcsRsaProvider.GetDigestPrefixByName(hashName), signature);
            }
            return result;
        }

        /// <summary>
        /// Sets the public exponent from the decimal string 65537, then draws candidate pairs with
        /// CryptoRandom until the product has the target J value and D has KeySizeValue / 8 bytes.
        /// Every derived value is set together, so both ApplyPrivateKey paths work afterwards.
        /// </summary>
        private void GenerateKeyPair()
        {
            this.publicExponent = new BigNumber("65537");
            Random random = new CryptoRandom();
            while (true)
            {
                this.primeP = new BigNumber(this.KeySizeValue / 2, 100, random);
                this.primeQ = new BigNumber(this.KeySizeValue / 2, 100, random);
                // The pair is swapped when Us returns a negative value, so the same ordering holds
                // for every generated key.
                if (this.primeP.Us(this.primeQ) < 0)
                {
                    BigNumber temp = this.primeP;
                    this.primeP = this.primeQ;
                    this.primeQ = temp;
                }
                this.state.first = this.primeP.L(this.primeQ);
                // If the product's J value misses KeySizeValue, the pair is discarded and the loop
                // draws again.
                if (this.state.first.J() == this.KeySizeValue)
                {
                    BigNumber primePMinusOne = this.primeP.D(BigNumber.d);
                    BigNumber primeQMinusOne = this.primeQ.D(BigNumber.d);
                    BigNumber totient = primePMinusOne.L(primeQMinusOne);
                    // D, DP, DQ and InverseQ come from x applied to the public exponent against
                    // the totient, each prime minus one, and primeP respectively.
                    this.privateExponent = this.publicExponent.x(totient);
                    this.exponentP = this.publicExponent.x(primePMinusOne);
                    this.state.second = this.publicExponent.x(primeQMinusOne);
                    this.inverseQ = this.primeQ.x(this.primeP);
                    if ((this.privateExponent.J() + 7) / 8 == this.KeySizeValue / 8)
                    {
                        break;
                    }
                }
            }
        }

        public override string SignatureAlgorithm
        {
            get
            {
                return "RSA-PKCS1-KeyEx";
            }
        }

        public override string KeyExchangeAlgorithm
        {
            get
            {
                return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            }
        }

        ~PkcsRsaProvider()
        {
            this.Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Adapts RNGCryptoServiceProvider to System.Random so BigNumber's generation constructor
        /// draws its bytes and samples from the cryptographic generator.
        /// </summary>
        private sealed class CryptoRandom : Random
        {
            private readonly RandomNumberGenerator generator = new RNGCryptoServiceProvider();

            public override int Next()
            {
                return this.Next(0, int.MaxValue);
            }

            public override int Next(int maxValue)
            {
                return this.Next(0, maxValue);
            }

            /// <summary>
            /// Returns minValue when the range is empty or inverted, and otherwise a value from
            /// minValue up to but not including maxValue. The range is computed as a long, so
            /// Next(int.MinValue, int.MaxValue) does not overflow.
            /// </summary>
            public override int Next(int minValue, int maxValue)
            {
                if (minValue >= maxValue)
                {
                    return minValue;
                }
                long range = (long)maxValue - minValue;
                return (int)(minValue + (long)(this.Sample() * range));
            }

            public override double NextDouble()
            {
                return this.Sample();
            }

            /// <summary>
            /// Fills the buffer straight from the generator, without going through Sample.
            /// </summary>
            public override void NextBytes(byte[] buffer)
            {
                this.generator.GetBytes(buffer);
            }

            /// <summary>
            /// Turns 8 random bytes into a double in [0, 1). Shifting right by 11 keeps 53 bits,
            /// which divided by 2^53 gives evenly spaced values from 0 up to 1 - 2^-53.
            /// </summary>
            protected override double Sample()
            {
                byte[] bytes = new byte[8];
                this.generator.GetBytes(bytes);
                return (BitConverter.ToUInt64(bytes, 0) >> 11) / (double)(1UL << 53);
            }
        }
    }
}
