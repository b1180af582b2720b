/*
 * Reads, writes and converts the body of an OpenPGP secret-key packet. The public fields come from
 * the base class and are followed by the string-to-key usage octet, the cipher octet, the S2K
 * specifier and the stored secret blob. The decoded secret values (d, p, q and u for RSA, x for
 * DSA and ElGamal) sit in separate buffers, and encryptedData holds their stored form.
 * EncryptSecretData builds encryptedData from the decoded values, and DecryptSecretData rebuilds
 * the values from it; version 3 keys take their own routines, which encrypt each value on its own.
 * Getters call Parse() first and setters call BeginEncode(), and WriteBody and ParseBody must keep
 * the same field order. The subclass changes only the tag, to 7.
 */
namespace QuadeRix {
    using System;
    using System.Numerics;
    using System.Security.Cryptography;

    /// <summary>
    /// Secret-Key Packet (Tag 5)
    /// <br/><br/>
    /// Reference: [RFC 2440] - 5.5.1.3.  Secret-Key Packet (Tag 5) <br/>
    /// A Secret-Key packet contains all the information that is found in a
    /// Public-Key packet, including the public-key material, but also
    /// includes the secret-key material after all the public-key fields.
    /// <br/>
    /// The Secret-Key packet has the following fields:
    /// <ul>
    /// 	<li>A Public-Key packet, as described above.</li>
    /// 	<li>One octet indicating string-to-key usage conventions.  Zero
    /// 	indicates that the secret-key data is not encrypted.  255 or 254
    /// 	indicates that a string-to-key specifier is being given.  Any
    /// 	other value is a symmetric-key encryption algorithm identifier.</li>
    /// 	<li>[Optional] If string-to-key usage octet was 255 or 254, a one-octet symmetric
    /// 	encryption algorithm.</li>
    /// 	<li>[Optional] If string-to-key usage octet was 255 or 254, a string-to-key
    /// 	specifier.  The length of the string-to-key specifier is implied
    /// 	by its type, as described above.</li>
    /// 	<li>[Optional] If secret data is encrypted (string-to-key usage octet not zero),
    /// 	an Initial Vector (IV) of the same length as the cipher's block
    /// 	size. </li>
    /// 	<li>Encrypted secret-key data.  This data is encrypted using a key
    /// 	obtained from the* passphrase.  If the cipher being used
    /// 	requires an IV, it is taken from the* preceding field.* Note
    /// 	that this data is not a string-to- key specifier.</li>
    /// </ul> 
    /// 
    /// The secret-key data contains secret key material forthe public-key
    /// algorithm.  The additional fields that are encrypted fora secret key
    /// are presented in Section 3.2.1, depending on the algorithm.  If the
    /// string-to-key usage octet is 255, one octet gives the string-to-key
    /// usage applied to the subsequent octets, and one octet gives the
    /// symmetric encryption algorithm used.
    /// </summary>
    internal class SecretKeyPacket : KeyPacketBase {
        internal sealed class SecretKeyState {
            internal ProfileManager Source;
            internal IRouteTableSink Target;
        }
        private const int RsaGeneral = 1;
        private const int RsaEncrypt = 2;
        private const int RsaSign = 3;
        private const int ElGamal = 16;
        private const int Dsa = 17;

        /// <summary>
        /// Offset in the serialised body where the secret part (the usage octet) begins; WriteBody
        /// and ParseBody set it.
        /// </summary>
        private int secretOffset;
        /// <summary>
        /// Settings holds the string-to-key specifier, which is written only when the usage octet
        /// is 254 or 255; Feed holds the RSA value u.
        /// </summary>
        private MelmeTro.DatabaseOps.GetTemplate.TemplateBinding secretFields;
        /// <summary>The secret fields as stored: encrypted (IV, then ciphertext) or in the clear with their sum.</summary>
        private TextBuffer2 encryptedData;
        /// <summary>The RSA secret exponent d.</summary>
        private new TextBuffer2 Limit2;
        /// <summary>The DSA or ElGamal secret exponent x.</summary>
        private TextBuffer2 xData;
        /// <summary>
        /// Cipher identifier for the secret data; ParseBody sets it to 0 when the usage octet is 0,
        /// and to the usage octet itself when that octet is neither 0, 254 nor 255.
        /// </summary>
        private int symmetricAlgorithm;

        #region Constructors

        public SecretKeyPacket() : base()
        {
            secretFields.Settings = new ConnectionSettings15();
            encryptedData = new TextBuffer2();
            Limit2 = new TextBuffer2();
            secretFields.Feed = new TextBuffer2();
            xData = new TextBuffer2();
            BeginTag(5);

            // New packets default to usage 254 (S2K specifier plus a hash check) with cipher 3.
            Kind3 = 254;
            symmetricAlgorithm = 3;

            this.secretOffset = 0;
        }

        #endregion

        #region Public Properties and Methods

        /// <summary>
        /// Get Secret Key Encryption Usage
        /// </summary>
        /// <returns></returns>
        public int GetUsage() {
            // Parse() runs before the read so that the value reflects the packet bytes; the other
            // getters follow the same pattern.
            Parse();
            return Kind3;
        }
        public void SetUsage(int value) {
            // The packet is re-encoded only when the value really changes, so setting the same
            // usage twice costs nothing.
            if (Kind3 != value) {
                Kind3 = value;
                BeginEncode();
            }
        }

        /// <summary>
        /// Get Symmetric Key Algorithm user for Secret Key Encryption
        /// </summary>
        /// <returns></returns>
        public int GetSymmetricAlgorithm() {
            Parse();
            return symmetricAlgorithm;
        }
        public void SetSymmetricAlgorithm(int value) {
            if (symmetricAlgorithm != value) {
                symmetricAlgorithm = value;
                BeginEncode();
            }
        }

        public ConnectionSettings15 GetS2k() {
            Parse();
            return secretFields.Settings;
        }

        public byte[] GetDData() {
            Parse();
            return Limit2.ToArray();
        }
        public int GetDLength() {
            Parse();
            return Limit2.GetLength();
        }
        /// <summary>
        /// Copies length bytes of value into d; like the other Set*Data methods, it changes only
        /// the decoded value and leaves encryptedData as it is until EncryptSecretData runs again.
        /// </summary>
        public void SetDData(byte[] value, int length) {
            Limit2.Assign(value, length);
            BeginEncode();
        }

        public byte[] GetUData() {
            Parse();
            return secretFields.Feed.ToArray();
        }
        public int GetULength() {
            Parse();
            return secretFields.Feed.GetLength();
        }
        public void SetUData(byte[] value, int length) {
            secretFields.Feed.Assign(value, length);
            BeginEncode();
        }

        public byte[] GetXData() {
            Parse();
            return xData.ToArray();
        }
        public int GetXLength() {
            Parse();
            return xData.GetLength();
        }
        public void SetXData(byte[] value, int length) {
            xData.Assign(value, length);
            BeginEncode();
        }

        /// <summary>
        /// Serialises and re-parses so that secretOffset is fresh, then returns that offset rather
        /// than a computed sum.
        /// </summary>
        public override int GetChecksum() {
            ToByteArray();
            Parse();
            return secretOffset;
        }

        public bool HasSecretData() {
            // The && binds tighter than ||, so this is (d and u present) or x present; an RSA key
            // with d set but u empty counts as having no secret data.
            return GetDLength() > 0 && GetULength() > 0 || GetXLength() > 0;
        }

        public object GetKeyParameters(string passphrase) {
            object parameters = GetPublicKeyParameters();
            // Decrypts lazily: the secret buffers are filled from encryptedData only when none of
            // them is set yet.
            if (!HasSecretData()) {
                DecryptSecretData(passphrase);
            }
            CheckVersion(GetVersion());
            switch (GetAlgorithm()) {
            case RsaGeneral:
            case RsaEncrypt:
            case RsaSign:
                RSAParameters rsaParams = (RSAParameters)parameters;
                rsaParams.D = GetDData();
                rsaParams.P = GetPData();
                rsaParams.Q = GetQData();
                // The .NET structure also needs DP, DQ and InverseQ, which the packet does not
                // store, so they are derived from d, p and q.
                FillCrtParameters(ref rsaParams);
                return rsaParams;
            case Dsa:
                DSAParameters dsaParams = (DSAParameters)parameters;
                dsaParams.X = GetXData();
                return dsaParams;
            case ElGamal:
                ElGamalParameters elGamalParams = (ElGamalParameters)parameters;
                elGamalParams.PrivateKey = GetXData();
                return elGamalParams;
            default:
                TextBuffer2 secretKeyBuffer = new TextBuffer2();
                secretKeyBuffer.SetText("Unsupport public-key algorithms: ");
                secretKeyBuffer.Append(PgpUtil.GetAlgorithmName(GetAlgorithm()));
                // Reaching this case means that the public-key algorithm has no secret-field
                // mapping here.
                throw new ConnectionException(109, secretKeyBuffer.GetText());
            }
        }

        /// <summary>
        /// The base class stores the public values; this method then stores the secret ones and
        /// sets the algorithm octet, always to 1 for any RSA key.
        /// </summary>
        public override void SetKeyParameters(object parameters) {
            base.SetKeyParameters(parameters);
            if (parameters is RSAParameters) {
                RSAParameters rsaParams = (RSAParameters)parameters;
                SetDData(rsaParams.D, rsaParams.D.Length);
                SetPData(rsaParams.P, rsaParams.P.Length);
                SetQData(rsaParams.Q, rsaParams.Q.Length);
                TextBuffer2 coefficient = new TextBuffer2();
                // u is p⁻¹ mod q. For example, p=11 and q=13 give u=6, because 11·6=66=5·13+1.
                coefficient.Assign(PgpUtil.ToUnsignedBytes(new BigNumber(1, GetPData()).ModInverse(new BigNumber(1, GetQData()))));
                SetUData(coefficient.ToArray(), coefficient.GetLength());
                base.SetAlgorithm((byte)RsaGeneral);
            } else if (parameters is DSAParameters) {
                DSAParameters dsaParams = (DSAParameters)parameters;
                SetXData(dsaParams.X, dsaParams.X.Length);
                base.SetAlgorithm((byte)Dsa);
            } else if (parameters is ElGamalParameters) {
                ElGamalParameters elGamalParams = (ElGamalParameters)parameters;
                SetXData(elGamalParams.PrivateKey, elGamalParams.PrivateKey.Length);
                base.SetAlgorithm((byte)ElGamal);
            } else {
                TextBuffer2 secretKeyBuffer = new TextBuffer2();
                secretKeyBuffer.SetText("Unsupport public-key algorithms: ");
                secretKeyBuffer.Append(PgpUtil.GetAlgorithmName(GetAlgorithm()));
                throw new ConnectionException(109, secretKeyBuffer.GetText());
            }
        }

        /// <summary>
        /// Builds encryptedData from the decoded secret values. On exit encryptedData holds the
        /// plain MPIs and their 2-byte sum when the usage is 0, and otherwise a random IV followed
        /// by the ciphertext of the MPIs and their check value.
        /// </summary>
        public void EncryptSecretData(string passphrase) {
            CheckVersion(GetVersion());
            // The check needs the decoded values; calling this on a packet that was only parsed
            // would find them empty.
            if (!HasSecretData()) {
                throw new ConnectionException(508, "Have not decrypted, should not happen!");
            }
            // A passphrase is needed only when the data is to be encrypted, that is, when the
            // usage is not 0.
            if (PgpUtil.IsNullOrEmpty(passphrase) && GetUsage() != 0) {
                throw new ConnectionException(122, PgpUtil.GetErrorMessage(122));
            }
            // Version 3 keys use a different layout, handled entirely by EncryptVersion3.
            if (GetVersion() == 3) {
                EncryptVersion3(passphrase);
                return;
            }
            // hashOut first collects the secret MPIs in signed form; the same MPI order is read
            // back in DecryptSecretData.
            TextBuffer2 hashOut = new TextBuffer2();
            try {
                switch (GetAlgorithm()) {
                case RsaGeneral:
                case RsaEncrypt:
                case RsaSign:
                    PgpPacket.WriteMpiSigned(hashOut, GetDData(), GetDLength());
                    PgpPacket.WriteMpiSigned(hashOut, GetPData(), GetPLength());
                    PgpPacket.WriteMpiSigned(hashOut, GetQData(), GetQLength());
                    PgpPacket.WriteMpiSigned(hashOut, GetUData(), GetULength());
                    break;
                case ElGamal:
                case Dsa:
                    PgpPacket.WriteMpiSigned(hashOut, GetXData(), GetXLength());
                    break;
                default:
                    TextBuffer2 secretKeyBuffer = new TextBuffer2();
                    secretKeyBuffer.SetText("Unsupport public-key algorithms: ");
                    secretKeyBuffer.Append(PgpUtil.GetAlgorithmName(GetAlgorithm()));
                    throw new ConnectionException(109, secretKeyBuffer.GetText());
                }

                // Usage 254 appends the digest of hash algorithm 2, which DecryptSecretData strips
                // as 20 bytes. All other usages append the 2-byte sum, which DecryptSecretData
                // strips as 2 bytes.
                if (GetUsage() == 254) {
                    HashAlgorithm digestProvider = (HashAlgorithm)PgpUtil.CreateHashAlgorithm(2);
                    PgpUtil.HashUpdate(digestProvider, hashOut.ToArray(), hashOut.GetLength());
                    PgpUtil.HashFinal(digestProvider, hashOut);
                } else {
                    PgpUtil.ComputeChecksum(hashOut.ToArray(), hashOut.GetLength(), hashOut);
                }

                // With usage 0, hashOut (MPIs plus sum) is stored unencrypted.
                if (GetUsage() != 0) {
                    SymmetricAlgorithm symmetricKey = (SymmetricAlgorithm)PgpUtil.CreateSymmetricAlgorithm(GetSymmetricAlgorithm());
                    TextBuffer2 encDataBuilder = new TextBuffer2();

                    // Usages 254 and 255 derive the key with the S2K specifier, sized for the
                    // cipher. Any other non-zero usage keys the cipher with the hash algorithm 1
                    // digest of the encoded passphrase.
                    if (GetUsage() == 254 || GetUsage() == 255) {
                        GetS2k().DeriveKey(encDataBuilder, passphrase, PgpUtil.GetKeySize(GetSymmetricAlgorithm()));
                    } else {
                        TextBuffer2 passPhraseByte = new TextBuffer2();
                        PgpUtil.EncodePassphrase(passPhraseByte, passphrase);
                        HashAlgorithm digestProvider = (HashAlgorithm)PgpUtil.CreateHashAlgorithm(1);
                        PgpUtil.HashUpdate(digestProvider, passPhraseByte.ToArray(), passPhraseByte.GetLength());
                        PgpUtil.HashFinal(digestProvider, encDataBuilder);
                    }

                    PgpUtil.SetMode(symmetricKey, CipherMode.CFB);
                    PgpUtil.SetPadding(symmetricKey, PaddingMode.None);
                    TextBuffer2 initialVector = new TextBuffer2();
                    // The IV is one cipher block long, for example 8 bytes for a 64-bit block and
                    // 16 bytes for a 128-bit block.
                    PgpUtil.FillRandom(initialVector, PgpUtil.GetBlockSize(symmetricKey) / 8);
                    ICryptoTransform cOut = (ICryptoTransform)BlockDigest128.CreateTransform<SymmetricAlgorithm>(symmetricKey, encDataBuilder.ToArray(), initialVector.ToArray(), '̱', 803);
                    TextBuffer2 tempData = new TextBuffer2();
                    // CFB with no padding gives ciphertext of the same length as hashOut.
                    tempData.Assign(cOut.TransformFinalBlock(hashOut.ToArray(), 0, hashOut.GetLength()));
                    // hashOut is reused for the output: the IV first, then the ciphertext, which
                    // is the layout that DecryptSecretData slices.
                    hashOut.Clear();
                    hashOut.Append(initialVector.ToArray(), initialVector.GetLength());
                    hashOut.Append(tempData.ToArray(), tempData.GetLength());
                }
                // Storing into encryptedData and calling BeginEncode makes the next serialisation
                // carry the new secret blob.
                encryptedData.Assign(hashOut.ToArray(), hashOut.GetLength());
                BeginEncode();
            } catch (Exception ex) {
                throw new ConnectionException(ex, 123, PgpUtil.GetErrorMessage(123));
            }
        }

        /// <summary>
        /// Reverses EncryptSecretData: it splits off the IV, decrypts, checks the trailing sum or
        /// digest, then reads the MPIs into the secret buffers. Every failure inside the try,
        /// including the unsupported-algorithm case, is rethrown as error 122.
        /// </summary>
        public void DecryptSecretData(string passphrase) {
            CheckVersion(GetVersion());
            // An empty blob means that nothing was parsed or encrypted, so there is nothing to
            // decode.
            if (encryptedData.GetLength() <= 0) {
                throw new ConnectionException(508, "No secret key data, should not happen!");
            }
            if (PgpUtil.IsNullOrEmpty(passphrase) && GetUsage() != 0) {
                throw new ConnectionException(122, PgpUtil.GetErrorMessage(122));
            }
            if (GetVersion() == 3) {
                DecryptVersion3(passphrase);
                return;
            }
            TextBuffer2 sumOut = new TextBuffer2();
            TextBuffer2 secretData = new TextBuffer2();
            try {
                if (GetUsage() == 0) {
                    // With usage 0 the blob is plain: every byte but the last two is MPI data, and
                    // the last two bytes are the sum.
                    secretData.Assign(encryptedData.ToArray(), encryptedData.GetLength() - 2);
                    sumOut.Assign(encryptedData.BytesFrom(encryptedData.GetLength() - 2), 2);
                } else {
                    SymmetricAlgorithm symmetricKey = (SymmetricAlgorithm)PgpUtil.CreateSymmetricAlgorithm(GetSymmetricAlgorithm());
                    TextBuffer2 passPhraseHash = new TextBuffer2();
                    if (GetUsage() == 254 || GetUsage() == 255) {
                        GetS2k().DeriveKey(passPhraseHash, passphrase, PgpUtil.GetKeySize(GetSymmetricAlgorithm()));
                    } else {
                        TextBuffer2 passPhraseByte = new TextBuffer2();
                        PgpUtil.EncodePassphrase(passPhraseByte, passphrase);
                        HashAlgorithm digestProvider = (HashAlgorithm)PgpUtil.CreateHashAlgorithm(1);
                        PgpUtil.HashUpdate(digestProvider, passPhraseByte.ToArray(), passPhraseByte.GetLength());
                        PgpUtil.HashFinal(digestProvider, passPhraseHash);
                    }
                    PgpUtil.SetMode(symmetricKey, CipherMode.CFB);
                    PgpUtil.SetPadding(symmetricKey, PaddingMode.None);
                    // The IV is taken from the first block-size bytes of encryptedData.
                    ICryptoTransform cOut = (ICryptoTransform)CipherRunner.CreateDecryptor<SymmetricAlgorithm>(symmetricKey, passPhraseHash.ToArray(), EncodingHelper.SliceBytes(encryptedData.ToArray(), 0, PgpUtil.GetBlockSize(symmetricKey) / 8), 'x', 54);
                    // Decrypts everything after the IV. For example, a 100-byte blob with an
                    // 8-byte IV yields 92 plaintext bytes.
                    secretData.Assign(cOut.TransformFinalBlock(encryptedData.ToArray(), PgpUtil.GetBlockSize(symmetricKey) / 8, encryptedData.GetLength() - PgpUtil.GetBlockSize(symmetricKey) / 8));
                    // Usage 254 ends with a 20-byte digest and every other usage with a 2-byte
                    // sum; in the 92-byte example with usage 254, 72 bytes of MPIs remain after
                    // the digest is removed.
                    sumOut.Assign(secretData.BytesFrom(secretData.GetLength() - (GetUsage() == 254 ? 20 : 2)), GetUsage() == 254 ? 20 : 2);
                    secretData.Truncate(secretData.GetLength() - sumOut.GetLength());
                }
                // The length of the stored check selects the method: 2 bytes means the additive
                // sum, and anything else means the hash algorithm 2 digest.
                if (sumOut.GetLength() == 2) {
                    TextBuffer2 secretKeyBuffer = new TextBuffer2();
                    PgpUtil.ComputeChecksum(secretData.ToArray(), secretData.GetLength(), secretKeyBuffer);
                    if (!sumOut.ContentEquals(secretKeyBuffer.ToArray(), secretKeyBuffer.GetLength())) {
                        throw new ConnectionException(122, PgpUtil.GetErrorMessage(122));
                    }
                } else {
                    HashAlgorithm digestProvider = (HashAlgorithm)PgpUtil.CreateHashAlgorithm(2);
                    PgpUtil.HashUpdate(digestProvider, secretData.ToArray(), secretData.GetLength());
                    TextBuffer2 secretKeyBuffer = new TextBuffer2();
                    PgpUtil.HashFinal(digestProvider, secretKeyBuffer);
                    if (!secretKeyBuffer.ContentEquals(sumOut.ToArray(), sumOut.GetLength())) {
                        throw new ConnectionException(122, PgpUtil.GetErrorMessage(122));
                    }
                }
                // The verified plaintext is read back as MPIs in the order that EncryptSecretData
                // wrote them.
                PgpPacket reader = new PgpPacket();
                reader.Feed(secretData.ToArray(), secretData.GetLength());
                switch (GetAlgorithm()) {
                case RsaGeneral:
                case RsaEncrypt:
                case RsaSign:
                    Limit2.Clear();
                    pData.Clear();
                    qData.Clear();
                    secretFields.Feed.Clear();
                    // The buffers are cleared first so that the read replaces any earlier values
                    // rather than adding to them.
                    reader.WriteNew(Limit2);
                    reader.WriteNew(pData);
                    reader.WriteNew(qData);
                    reader.WriteNew(secretFields.Feed);
                    break;
                case ElGamal:
                case Dsa:
                    xData.Clear();
                    reader.WriteNew(xData);
                    break;
                default:
                    TextBuffer2 secretKeyBuffer = new TextBuffer2();
                    secretKeyBuffer.SetText("Unsupport public-key algorithms: ");
                    secretKeyBuffer.Append(PgpUtil.GetAlgorithmName(GetAlgorithm()));
                    throw new ConnectionException(109, secretKeyBuffer.GetText());
                }
            } catch (Exception ex) {
                throw new ConnectionException(ex, 122, PgpUtil.GetErrorMessage(122));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Derives the CRT values for .NET RSA. For example, p=11, q=13 and d=103 give DP=103 mod
        /// 10=3, DQ=103 mod 12=7 and InverseQ=13⁹ mod 11=6, and 13·6=78≡1 (mod 11).
        /// </summary>
        private static void FillCrtParameters(ref RSAParameters rsaParams) {
            // Without d, p and q the CRT fields are left unset.
            if (rsaParams.D == null || rsaParams.P == null || rsaParams.Q == null || rsaParams.P.Length == 0 || rsaParams.Q.Length == 0) {
                return;
            }
            BigInteger d = FromUnsigned(rsaParams.D);
            BigInteger p = FromUnsigned(rsaParams.P);
            BigInteger q = FromUnsigned(rsaParams.Q);
            // All three values are padded or cut to the byte length of P.
            int length = rsaParams.P.Length;
            rsaParams.DP = ToUnsigned(d % (p - 1), length);
            rsaParams.DQ = ToUnsigned(d % (q - 1), length);
            // InverseQ is computed as q^(p−2) mod p, which is the inverse of q when p is prime.
            rsaParams.InverseQ = ToUnsigned(BigInteger.ModPow(q, p - 2, p), length);
        }

        /// <summary>
        /// Converts big-endian unsigned bytes into a non-negative BigInteger.
        /// </summary>
        private static BigInteger FromUnsigned(byte[] b) {
            // The extra zero byte at the top of the little-endian array keeps the value positive;
            // {0x80} becomes 128 rather than −128.
            byte[] le = new byte[b.Length + 1];
            for (int i = 0; i < b.Length; i++) {
                le[i] = b[b.Length - 1 - i];
            }
            return new BigInteger(le);
        }

        /// <summary>
        /// Converts to big-endian in exactly length bytes. A shorter value gets leading zeros, and
        /// little-endian bytes beyond length, such as BigInteger's sign byte, are dropped.
        /// </summary>
        private static byte[] ToUnsigned(BigInteger v, int length) {
            byte[] le = v.ToByteArray();
            byte[] be = new byte[length];
            for (int i = 0; i < length && i < le.Length; i++) {
                be[length - 1 - i] = le[i];
            }
            return be;
        }

        /// <summary>
        /// Decodes a version 3 RSA blob. The blob holds an IV, then the four values d, p, q and u,
        /// each read with a header and a body that is encrypted separately, then a 2-byte sum.
        /// </summary>
        private void DecryptVersion3(string passphrase) {
            if (GetAlgorithm() != RsaGeneral) {
                throw new ConnectionException(109, "Version 3 key packet only support RSA public-key algorithm.");
            }

            try {
                SymmetricAlgorithm symmetricKey = (SymmetricAlgorithm)PgpUtil.CreateSymmetricAlgorithm(GetSymmetricAlgorithm());
                TextBuffer2 initialVector = new TextBuffer2();
                TextBuffer2 encKSAndDes = new TextBuffer2();
                TextBuffer2 sum = new TextBuffer2();
                // The first block-size bytes of the blob are the IV, and the last two bytes are
                // the sum.
                initialVector.Assign(encryptedData.ToArray(), PgpUtil.GetBlockSize(symmetricKey) / 8);
                encKSAndDes.Assign(encryptedData.BytesFrom(initialVector.GetLength()), encryptedData.GetLength() - initialVector.GetLength() - 2);
                sum.Assign(encryptedData.BytesFrom(initialVector.GetLength() + encKSAndDes.GetLength()), 2);
                PgpPacket reader = new PgpPacket();
                reader.Feed(encKSAndDes.ToArray(), encKSAndDes.GetLength());
                TextBuffer2 d = new TextBuffer2();
                TextBuffer2 p = new TextBuffer2();
                TextBuffer2 q = new TextBuffer2();
                TextBuffer2 u = new TextBuffer2();
                TextBuffer2 plain = new TextBuffer2();
                // The four value bodies are read from the blob in the order d, p, q, u.
                reader.WriteHeader(d, false);
                reader.WriteHeader(p, false);
                reader.WriteHeader(q, false);
                reader.WriteHeader(u, false);
                TextBuffer2 passPhraseHash = new TextBuffer2();
                TextBuffer2 passPhraseByte = new TextBuffer2();
                PgpUtil.EncodePassphrase(passPhraseByte, passphrase);
                HashAlgorithm digestProvider = (HashAlgorithm)PgpUtil.CreateHashAlgorithm(1);
                PgpUtil.HashUpdate(digestProvider, passPhraseByte.ToArray(), passPhraseByte.GetLength());
                PgpUtil.HashFinal(digestProvider, passPhraseHash);
                PgpUtil.SetMode(symmetricKey, CipherMode.CFB);
                PgpUtil.SetPadding(symmetricKey, PaddingMode.None);
                // The key is the hash algorithm 1 digest of the passphrase, with no S2K.
                PgpUtil.SetKey(symmetricKey, passPhraseHash.ToArray(), passPhraseHash.GetLength());
                PgpUtil.SetIV(symmetricKey, initialVector.ToArray(), initialVector.GetLength());

                ICryptoTransform cOut = (ICryptoTransform)DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(symmetricKey, 571, 'ɼ');
                plain.Clear();
                plain.Assign(cOut.TransformFinalBlock(d.ToArray(), 0, d.GetLength()));
                // After each value, the IV for the next one becomes the last block-size bytes of
                // the ciphertext just processed, so the CFB chain continues across the separately
                // encrypted values.
                PgpUtil.SetIV(symmetricKey, d.BytesFrom(d.GetLength() - initialVector.GetLength()), initialVector.GetLength());
                d.CopyFrom(plain);

                cOut = (ICryptoTransform)DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(symmetricKey, 336, 'ė');
                plain.Clear();
                plain.Assign(cOut.TransformFinalBlock(p.ToArray(), 0, p.GetLength()));
                PgpUtil.SetIV(symmetricKey, p.BytesFrom(p.GetLength() - initialVector.GetLength()), initialVector.GetLength());
                p.CopyFrom(plain);

                cOut = (ICryptoTransform)DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(symmetricKey, 987, 'Μ');
                plain.Clear();
                plain.Assign(cOut.TransformFinalBlock(q.ToArray(), 0, q.GetLength()));
                PgpUtil.SetIV(symmetricKey, q.BytesFrom(q.GetLength() - initialVector.GetLength()), initialVector.GetLength());
                q.CopyFrom(plain);

                cOut = (ICryptoTransform)DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(symmetricKey, 903, 'π');
                plain.Clear();
                plain.Assign(cOut.TransformFinalBlock(u.ToArray(), 0, u.GetLength()));
                u.CopyFrom(plain);

                encKSAndDes.Clear();
                // The sum is computed over the decrypted values in signed MPI form, the same form
                // that EncryptVersion3 sums.
                PgpPacket.WriteMpiSigned(encKSAndDes, d.ToArray(), d.GetLength());
                PgpPacket.WriteMpiSigned(encKSAndDes, p.ToArray(), p.GetLength());
                PgpPacket.WriteMpiSigned(encKSAndDes, q.ToArray(), q.GetLength());
                PgpPacket.WriteMpiSigned(encKSAndDes, u.ToArray(), u.GetLength());
                TextBuffer2 hashout = new TextBuffer2();
                PgpUtil.ComputeChecksum(encKSAndDes.ToArray(), encKSAndDes.GetLength(), hashout);
                // If the sum does not match, the key is still accepted when d has a length that is
                // not a multiple of 8 and d works with the public key; in that case p, q and u are
                // cleared and only d is kept.
                if (!sum.ContentEquals(hashout.ToArray(), hashout.GetLength())) {
                    // in some cases the checksum is wrong and ignored
                    if (d.GetLength() % 8 != 0 && IsValidPrivateExponent(d.ToArray())) {
                        p.Clear();
                        q.Clear();
                        u.Clear();
                    } else {
                        throw new ConnectionException(122, PgpUtil.GetErrorMessage(122));
                    }
                }
                // The decoded values replace the packet's p, q, u and d only after the check
                // passes or the fallback applies.
                pData.CopyFrom(p);
                qData.CopyFrom(q);
                secretFields.Feed.CopyFrom(u);
                Limit2.CopyFrom(d);
            } catch (Exception ex) {
                throw new ConnectionException(ex, 122, PgpUtil.GetErrorMessage(122));
            }
        }

        /// <summary>
        /// Tests d against the public modulus and exponent by signing a fixed message and
        /// recovering it. A match means that d fits the key, and any cryptographic error counts as
        /// a mismatch.
        /// </summary>
        private bool IsValidPrivateExponent(byte[] b) {
            try {
                RSA rsa = (RSA)CryptoHelper.CreateAsymmetricAlgorithm("RSA");

                RSAParameters rsaParams = new RSAParameters();
                rsaParams.D = b;
                rsaParams.Exponent = GetPublicExponent();
                rsaParams.Modulus = GetModulus();
                MelmeTro.pub.Receive_rsb.ImportKeyParameters<RSA>(rsa, rsaParams, 'ˎ', 'ʖ');
                // hard-coded, but constant; any data will work as well
                TextBuffer2 tempLogger = new TextBuffer2();
                tempLogger.SetText("Hello Kitty");
                byte[] signature;
                byte[] recovered;
                if (rsa is RSACryptoServiceProvider) {
                    signature = (byte[])MelmeTro.help.mft.MasterHelpPage.SignData<RSACryptoServiceProvider>((RSACryptoServiceProvider)rsa, tempLogger.ToArray(), false, 'Π', 1009);
                    recovered = (byte[])DerivedPairSequenceCodec.RecoverData<RSACryptoServiceProvider>((RSACryptoServiceProvider)rsa, signature, false, 'ǚ', 390);
                } else {
                    signature = (byte[])MonthNameProvider.Q<RSA>(rsa, tempLogger.ToArray(), 409, 463);
                    recovered = (byte[])MelmeTro.help.mft.pg_serverwebspheremft_rst.DecryptValueBytes<RSA>(rsa, signature, 198, 217);
                }
                return tempLogger.ContentEquals(recovered, recovered.Length);
            } catch (CryptographicException) {
                return false;
            }
        }

        /// <summary>
        /// Builds a version 3 blob: an IV, then each value as WriteMpi output for the plain value
        /// followed by its CFB ciphertext, and finally a 2-byte sum.
        /// </summary>
        private void EncryptVersion3(string passphrase) {
            if (GetAlgorithm() != RsaGeneral) {
                throw new ConnectionException(109, "Version 3 key packet only support RSA public-key algorithm.");
            }
            // In version 3 the usage octet carries the cipher identifier itself, so WriteBody
            // writes only that octet and ParseBody sets the cipher from it.
            SetUsage(GetSymmetricAlgorithm());

            try {
                TextBuffer2 passPhraseHash = new TextBuffer2();
                TextBuffer2 passPhraseByte = new TextBuffer2();
                PgpUtil.EncodePassphrase(passPhraseByte, passphrase);
                HashAlgorithm digestProvider = (HashAlgorithm)PgpUtil.CreateHashAlgorithm(1);
                PgpUtil.HashUpdate(digestProvider, passPhraseByte.ToArray(), passPhraseByte.GetLength());
                PgpUtil.HashFinal(digestProvider, passPhraseHash);
                TextBuffer2 initialVector = new TextBuffer2();
                SymmetricAlgorithm symmetricKey = (SymmetricAlgorithm)PgpUtil.CreateSymmetricAlgorithm(GetSymmetricAlgorithm());
                // A fresh random IV, one cipher block long, is drawn for each encryption.
                PgpUtil.FillRandom(initialVector, PgpUtil.GetBlockSize(symmetricKey) / 8);
                PgpUtil.SetMode(symmetricKey, CipherMode.CFB);
                PgpUtil.SetPadding(symmetricKey, PaddingMode.None);
                PgpUtil.SetKey(symmetricKey, passPhraseHash.ToArray(), passPhraseHash.GetLength());
                PgpUtil.SetIV(symmetricKey, initialVector.ToArray(), initialVector.GetLength());

                TextBuffer2 encD = new TextBuffer2();
                ICryptoTransform cOut = (ICryptoTransform)DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(symmetricKey, 648, 'ˀ');
                encD.Assign(cOut.TransformFinalBlock(GetDData(), 0, GetDLength()));
                // The IV for the next value is the tail of this value's ciphertext, the same
                // chaining that DecryptVersion3 follows.
                PgpUtil.SetIV(symmetricKey, encD.BytesFrom(encD.GetLength() - initialVector.GetLength()), initialVector.GetLength());

                TextBuffer2 encP = new TextBuffer2();
                cOut = (ICryptoTransform)DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(symmetricKey, 732, 'ʔ');
                encP.Assign(cOut.TransformFinalBlock(GetPData(), 0, GetPLength()));
                PgpUtil.SetIV(symmetricKey, encP.BytesFrom(encP.GetLength() - initialVector.GetLength()), initialVector.GetLength());

                TextBuffer2 encQ = new TextBuffer2();
                cOut = (ICryptoTransform)DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(symmetricKey, 403, 'Ǜ');
                encQ.Assign(cOut.TransformFinalBlock(GetQData(), 0, GetQLength()));
                PgpUtil.SetIV(symmetricKey, encQ.BytesFrom(encQ.GetLength() - initialVector.GetLength()), initialVector.GetLength());

                TextBuffer2 encU = new TextBuffer2();
                cOut = (ICryptoTransform)DirectoryEntry.CreateCryptoTransform<SymmetricAlgorithm>(symmetricKey, 189, 'õ');
                encU.Assign(cOut.TransformFinalBlock(GetUData(), 0, GetULength()));

                // The blob starts with the IV, which DecryptVersion3 reads back as the first
                // block-size bytes.
                encryptedData.Clear();
                encryptedData.Append(initialVector.ToArray(), initialVector.GetLength());
                PgpPacket.WriteMpi(encryptedData, GetDData(), GetDLength());
                encryptedData.Append(encD.ToArray(), encD.GetLength());
                PgpPacket.WriteMpi(encryptedData, GetPData(), GetPLength());
                encryptedData.Append(encP.ToArray(), encP.GetLength());
                PgpPacket.WriteMpi(encryptedData, GetQData(), GetQLength());
                encryptedData.Append(encQ.ToArray(), encQ.GetLength());
                PgpPacket.WriteMpi(encryptedData, GetUData(), GetULength());
                encryptedData.Append(encU.ToArray(), encU.GetLength());

                // The sum covers the plaintext values in signed MPI form and is appended as the
                // final 2 bytes of the blob.
                TextBuffer2 sum = new TextBuffer2();
                PgpPacket.WriteMpiSigned(sum, GetDData(), GetDLength());
                PgpPacket.WriteMpiSigned(sum, GetPData(), GetPLength());
                PgpPacket.WriteMpiSigned(sum, GetQData(), GetQLength());
                PgpPacket.WriteMpiSigned(sum, GetUData(), GetULength());
                PgpUtil.ComputeChecksum(sum.ToArray(), sum.GetLength(), encryptedData);
                BeginEncode();
            } catch (Exception ex) {
                throw new ConnectionException(ex, 123, PgpUtil.GetErrorMessage(123));
            }
        }

        /// <summary>
        /// Only versions 3 and 4 are accepted; any other version raises error 108.
        /// </summary>
        private void CheckVersion(int version) {
            if (version != 3 && version != 4) {
                TextBuffer2 secretKeyBuffer = new TextBuffer2();
                secretKeyBuffer.SetText("Do not support version ");
                secretKeyBuffer.Append(version);
                secretKeyBuffer.Append(" secret key or secret-subkey packet");
                throw new ConnectionException(108, secretKeyBuffer.GetText());
            }
        }

        #endregion

        #region Implement Abstract Methods

        #region Write Object Data

        /// <summary>
        /// write packet contents
        /// </summary>
        /// <param name="output">output stream</param>
        protected internal override void WriteBody(TextBuffer2 output) {
            // The public-key fields are written first, and the secret part follows them.
            base.WriteBody(output);
            // Records where the secret fields begin in the output.
            secretOffset = output.GetLength();
            // The usage decides the header: 0 writes only the octet, 254 and 255 add the cipher
            // and the S2K specifier, and any other value is written as the cipher octet alone.
            if (Kind3 == 0) {
                PgpPacket.WriteLength(output, Kind3, 1);
            } else if (Kind3 == 254 || Kind3 == 255) {
                PgpPacket.WriteLength(output, Kind3, 1);
                PgpPacket.WriteLength(output, symmetricAlgorithm, 1);
                PgpPacket.WriteTo(output, secretFields.Settings);
            } else {
                PgpPacket.WriteLength(output, symmetricAlgorithm, 1);
            }

            // A packet without a stored blob cannot be written. After SetKeyParameters,
            // EncryptSecretData must run before serialisation.
            if (encryptedData.GetLength() <= 0) {
                throw new ConnectionException(113, PgpUtil.GetErrorMessage(113));
            }
            output.Append(encryptedData.ToArray(), encryptedData.GetLength());
        }
        #endregion

        #region Read Object Data

        /// <summary>
        /// read packet contents
        /// </summary>
        protected internal override void ParseBody() {
            base.ParseBody();
            // Mirrors WriteBody: the offset of the secret part is recorded at the point where the
            // public fields end.
            secretOffset = GetOffset();
            Kind3 = ReadLength(1);
            if (Kind3 == 0) {
                symmetricAlgorithm = 0;
            } else if (Kind3 == 254 || Kind3 == 255) {
                symmetricAlgorithm = ReadLength(1);
                ReadFrom(secretFields.Settings);
            } else {
                // Any usage octet other than 0, 254 or 255 is itself the cipher identifier.
                symmetricAlgorithm = Kind3;
            }
            encryptedData.Clear();
            // The blob is written last by WriteBody, so everything that remains of the body is
            // read into encryptedData.
            ReadInto(encryptedData, -1);
        }

        #endregion

        #region Other

        /// <summary>
        /// Called by the packet to string converter to provides info about itself. 
        /// </summary>
        public override string ToString() {
            // The base call fills Builder with the public-key fields, and the secret-key lines are
            // appended after them.
            base.ToString();
            Builder.Append("\r\n\tS2K Usage: ");
            Builder.Append(GetUsage());
            Builder.Append("\r\n\tSecret-Key Encryption: ");
            if (GetUsage() == 0) {
                Builder.Append("Unencrypted");
            } else if (GetUsage() == 254 || GetUsage() == 255) {
                Builder.Append("\r\n\t\tSymmetric Alg: ");
                Builder.Append(PgpUtil.GetSymmetricAlgorithmName(GetSymmetricAlgorithm()));
                Builder.Append("\r\n\t\tS2K: ");
                Builder.Append(EdiHelpers.FormatAsString<object>(secretFields.Settings, 'Ɯ', 474));
            } else {
                Builder.Append("\r\n\t\tSymmetric Alg: ");
                Builder.Append(PgpUtil.GetSymmetricAlgorithmName(GetSymmetricAlgorithm()));
            }
            // Decoded values are shown when present; otherwise only the length of the stored blob
            // is shown.
            if (GetDLength() > 0 || GetXLength() > 0) {
                switch (GetAlgorithm()) {
                case RsaGeneral:
                case RsaEncrypt:
                case RsaSign:
                    Builder.Append("\r\n\td: ");
                    PgpUtil.AppendMpi(GetDData(), GetDLength(), Builder);
                    Builder.Append("\r\n\tp: ");
                    PgpUtil.AppendMpi(GetPData(), GetPLength(), Builder);
                    Builder.Append("\r\n\tq: ");
                    PgpUtil.AppendMpi(GetQData(), GetQLength(), Builder);
                    Builder.Append("\r\n\tu: ");
                    PgpUtil.AppendMpi(GetUData(), GetULength(), Builder);
                    break;
                case ElGamal:
                case Dsa:
                    Builder.Append("\r\n\tx: ");
                    PgpUtil.AppendMpi(GetXData(), GetXLength(), Builder);
                    break;
                default:
                    Builder.Append("\r\n\tUnsupported public-key algorithm!!!");
                    break;
                }
            } else {
                Builder.Append("\r\n\t[Encrypted Data] len: ");
                Builder.Append(encryptedData.GetLength());
            }
            string ret = Builder.GetText();
            return ret;
        }
        #endregion
        #endregion
        /// <summary>The names of a registry key's subkeys; the last two arguments are not used.</summary>
        internal static string[] c<T0>(T0 key, char key1, char key2) where T0 : class { return ((Microsoft.Win32.RegistryKey)(object)key).GetSubKeyNames(); }
    }

    /// <summary>
    /// Secret-Subkey Packet (Tag 7) <br/>
    /// Reference: [RFC 2440] - 5.5.1.4.  Secret-Subkey Packet (Tag 7) <br/>
    /// A Secret-Subkey packet (tag 7) is the subkey analog of the Secret Key
    /// packet and has exactly the same format.
    /// </summary>
    internal sealed class SecretSubkeyPacket : SecretKeyPacket {
        internal sealed class SubkeyFields {
            internal ErrorCallback Buffer;
            internal ItemCallback Cursor, Frame, Window;
            internal ServiceSettings Header;
            internal string Label, Tag;
            internal FormatParser Mask, Pivot, Primary, Secondary;
        }
        #region Constructors

        /// <summary>
        /// The subkey packet uses the same body format and differs only in tag 7.
        /// </summary>
        public SecretSubkeyPacket() : base() {
            BeginTag(7);
        }

        #endregion
    }
}
