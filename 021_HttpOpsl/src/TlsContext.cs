/*
 * Holds the state of one TLS handshake: protocol version, randoms, secrets, own and peer
 * certificates, signature schemes, and two CacheItem parameter sets, pending and current. Methods
 * turn this state into derived values: version checks, handshake hashes, verify data, Finished
 * labels, PRF output, and RSA/DSA/EC key parameters taken from certificates for encryption,
 * signing and verification. Incoming key material is routed into the pending or current set
 * according to IsClient, so client and server store the same arguments in opposite sets.
 * SelectHashAlgorithm reads the pending Backend and must run before the hash, PRF and signing
 * methods, which branch on HashAlgorithmId. One RSA parameter set is generated on first use and
 * shared by every instance.
 */
using System;
using System.Security.Cryptography;
namespace HttpOpsl {
    internal sealed class TlsContext {
        /// <summary>
        /// Each predicate compares ProtocolVersion with a fixed code. The OrLater forms use &gt;=,
        /// so any larger value passes: for example, 771 passes both IsTls11OrLater and
        /// IsTls12OrLater.
        /// </summary>
        public bool IsTls10() {
            return this.ProtocolVersion == 768;
        }
        public bool IsTls11OrLater() {
            return this.ProtocolVersion >= 769;
        }
        public bool IsTls12OrLater() {
            return this.ProtocolVersion >= 770;
        }
        public bool IsTls12() {
            return this.ProtocolVersion == 771;
        }
        /// <summary>
        /// Delegates to the static list so that the instance check and the static helpers always
        /// agree.
        /// </summary>
        public bool IsTls13() {
            return IsTls13Version((int)this.ProtocolVersion);
        }
        /// <summary>
        /// The current flag picks which set's Backend is returned. The 'as' cast yields null,
        /// rather than throwing, when that Backend is not a CipherSuite.
        /// </summary>
        public CipherSuite GetAlgorithmProvider(bool current) {
            object provider = ((current) ? ((object)CurrentParameters.Backend) : ((object)this.PendingParameters.Backend));
            return (provider as CipherSuite);
        }
        public bool HasCurrentParameters()
        {
            return CurrentParameters.IsFlagged();
        }
        public bool HasPendingParameters() {
            return PendingParameters.IsFlagged();
        }
        /// <summary>
        /// Stores parameters that override certificate keys. Once rsaParametersSet is true,
        /// GetRsaPublicParameters returns this value for any RSA certificate instead of reading its
        /// key. Only CopyFrom can put the flag back to false.
        /// </summary>
        public void SetRsaParameters(System.Security.Cryptography.RSAParameters parameters) {
            TlsContext context = this;
            System.Security.Cryptography.RSAParameters newParameters = parameters;
            context.rsaKeyStore.E = newParameters;
            this.rsaParametersSet = true;
        }
        /// <summary>
        /// Uses three sources in priority order: an existing Session's key size; a fixed 512 when
        /// IsRsaKeyAllowed holds, matching the size passed in GenerateRsaParameters; otherwise the
        /// m() value of the modulus. That modulus comes from the peer certificate on a client and
        /// from the own certificate on a server. Any exception while reading the key yields 0
        /// instead of propagating.
        /// </summary>
        public int GetRsaKeyBits() {
            int result;
            if (this.Session != null) {
                result = this.Session.GetKeySize();
            } else if (this.IsRsaKeyAllowed()) {
                result = 512;
            } else {
                try {
                    System.Security.Cryptography.RSAParameters parameters = (this.IsClient ? this.GetRsaPublicParameters(this.PeerCertificate) : this.GetRsaPrivateParameters(this.Certificate));
                    result = new BigNumber(1, parameters.Modulus).m();
                } catch (System.Exception) {
                    result = 0;
                }
            }
            return result;
        }
        /// <summary>
        /// Keys are placed by role. On a client, the pair goes to CurrentParameters; on a server,
        /// it goes to PendingParameters. The same (first, second) call therefore fills opposite
        /// sets on the two sides.
        /// </summary>
        public void ApplyPrimaryKeys(byte[] first, byte[] second) {
            if (this.IsClient) {
                this.CurrentParameters.StorePair(first, second);
            } else {
                this.PendingParameters.StorePair(first, second);
            }
        }
        /// <summary>
        /// Mirrors ApplyPrimaryKeys: a client stores into PendingParameters and a server into
        /// CurrentParameters.
        /// </summary>
        public void ApplySecondaryKeys(byte[] first, byte[] second) {
            if (this.IsClient) {
                this.PendingParameters.StorePair(first, second);
            } else {
                this.CurrentParameters.StorePair(first, second);
            }
        }
        /// <summary>
        /// Each set gets one array. A client puts first into CurrentParameters and second into
        /// PendingParameters; a server does the reverse. SetIvs follows the same pattern using
        /// PutBytes.
        /// </summary>
        public void SetMacKeys(byte[] first, byte[] second) {
            if (this.IsClient) {
                this.PendingParameters.StoreBytes(second);
                this.CurrentParameters.StoreBytes(first);
            } else {
                this.PendingParameters.StoreBytes(first);
                this.CurrentParameters.StoreBytes(second);
            }
        }
        public void SetIvs(byte[] first, byte[] second) {
            if (this.IsClient) {
                this.PendingParameters.PutBytes(second);
                this.CurrentParameters.PutBytes(first);
            } else {
                this.PendingParameters.PutBytes(first);
                this.CurrentParameters.PutBytes(second);
            }
        }
        /// <summary>
        /// A membership test against seven fixed codes, not a range. A value just past the list,
        /// such as 32536, returns false.
        /// </summary>
        public static bool IsTls13Version(int version) {
            return version == 32530 || version == 32531 || version == 32532 || version == 32533 || version == 32534 || version == 32535 || version == 772;
        }
        /// <summary>
        /// Only version has to be on the list; other is not checked. The comparison is purely
        /// numeric: (772, 32530) gives true, and (32531, 32530) gives false.
        /// </summary>
        public static bool IsNewerTls13Version(int version, int other) {
            return TlsContext.IsTls13Version(version) && version < other;
        }
        /// <summary>
        /// The strict inverse of the ordering above. Equal values make both helpers return false.
        /// </summary>
        public static bool IsOlderTls13Version(int version, int other) {
            return TlsContext.IsTls13Version(version) && version > other;
        }
        /// <summary>
        /// The id is read from the pending Backend, not the current one. Calling this late leaves
        /// the hash, PRF and signing methods on the previous or default id.
        /// </summary>
        public void SelectHashAlgorithm() {
            this.HashAlgorithmId = this.PendingParameters.Backend.GetPriority(this.ProtocolVersion);
        }
        /// <summary>
        /// Ids 2, 1 and 0 each select a named hash. Any other id throws with code 276 before any
        /// hashing. The field default of 0 reaches the "MD5SHA1" branch when SelectHashAlgorithm
        /// was never called.
        /// </summary>
        public byte[] ComputeHandshakeHash(byte[] data) {
            object result;
            if (this.HashAlgorithmId == 2) {
                result = HashComputer.U<System.Security.Cryptography.HashAlgorithm>(CryptoHelpers.v("SHA384"), data, '\u01F0', '\u01E3');
            } else if (this.HashAlgorithmId == 1) {
                result = HashComputer.U<System.Security.Cryptography.HashAlgorithm>(CryptoHelpers.v("SHA256"), data, '\u0197', '\u0184');
            } else {
                if (this.HashAlgorithmId != 0) {
                    throw new HttpOpsException(276, "Unsupported TLS version.");
                }
                result = HashComputer.U<System.Security.Cryptography.HashAlgorithm>(CryptoHelpers.D("MD5SHA1"), data, '\u03AF', '\u03BC');
            }
            return (byte[])result;
        }
        /// <summary>
        /// Assembles 64 padding bytes, then the server or client label, a single zero separator,
        /// then the ComputeHandshakeHash output. The result has 64 + label length + 1 + hash length
        /// bytes. The final hash uses the algorithm named by the chosen signature scheme, which can
        /// differ from the one picked by HashAlgorithmId.
        /// </summary>
        public byte[] ComputeVerifyData(byte[] handshakeData, bool useServerScheme) {
            byte[] handshakeHash = this.ComputeHandshakeHash(handshakeData);
            ByteBuffer buffer = new ByteBuffer();
            int i;
            // The padding count and byte value are fixed; changing either changes every result.
            for (i = 0; i < 64; i++) {
                buffer.AppendByte(32);
            }
            if (useServerScheme) {
                buffer.AppendAll(TlsUtilities.ServerCertificateVerifyLabel);
            } else {
                buffer.AppendAll(TlsUtilities.ClientCertificateVerifyLabel);
            }
            buffer.AppendByte(0);
            buffer.AppendAll(handshakeHash);
            string hashName = TlsUtilities.GetHashAlgorithmName(useServerScheme ? this.ServerSignatureScheme : this.ClientSignatureScheme);
            object result = HashComputer.U<System.Security.Cryptography.HashAlgorithm>(CryptoHelpers.v(hashName), buffer.ToArray(), 'U', 'F');
            return (byte[])result;
        }
        /// <summary>
        /// local selects the label for this side's own Finished message, otherwise the peer's. When
        /// IsTls10 holds, the sender tags replace the finished labels. A client gets the client
        /// value for local and the server value for remote; a server gets the opposite in both
        /// cases.
        /// </summary>
        public byte[] GetFinishedLabel(bool local) {
            object result;
            if (local) {
                if (this.IsTls10()) {
                    if (this.IsClient) {
                        result = TlsUtilities.ClientSenderTag;
                    } else {
                        result = TlsUtilities.ServerSenderTag;
                    }
                } else if (this.IsClient) {
                    result = TlsUtilities.ClientFinishedLabel;
                } else {
                    result = TlsUtilities.ServerFinishedLabel;
                }
            } else if (this.IsTls10()) {
                if (this.IsClient) {
                    result = TlsUtilities.ServerSenderTag;
                } else {
                    result = TlsUtilities.ClientSenderTag;
                }
            } else if (this.IsClient) {
                result = TlsUtilities.ServerFinishedLabel;
            } else {
                result = TlsUtilities.ClientFinishedLabel;
            }
            return (byte[])result;
        }
        /// <summary>
        /// Passes the randoms in client-then-server order. Nothing here checks whether either is
        /// still null.
        /// </summary>
        public ExpiringEntry BuildKeyBlock() {
            ExpiringEntry keyBlock = new ExpiringEntry(this.ClientRandom, this.ServerRandom);
            return keyBlock;
        }
        /// <summary>
        /// Copies the negotiated values, including the RSA override and its flag. It leaves
        /// IsClient, Session, the signature schemes, both parameter sets, the key/IV arrays and
        /// HandshakeMessages as they were. Arrays and certificates are shared by reference, not
        /// cloned.
        /// </summary>
        public void CopyFrom(TlsContext other) {
            this.MasterSecret = other.MasterSecret;
            this.CipherSuite = other.CipherSuite;
            this.IsExport = other.IsExport;
            this.ServerRandom = other.ServerRandom;
            this.rsaKeyStore.E = other.rsaKeyStore.E;
            this.rsaParametersSet = other.rsaParametersSet;
            this.Certificate = other.Certificate;
            this.PeerCertificate = other.PeerCertificate;
            this.ProtocolVersion = other.ProtocolVersion;
            this.VerifyData = other.VerifyData;
            this.ClientRandom = other.ClientRandom;
            this.HashAlgorithmId = other.HashAlgorithmId;
        }
        /// <summary>
        /// Returns false unless the pending Backend reports IsFixedDhKeyExchange. In that case it
        /// returns true when there is no certificate or when reading the private key throws
        /// CryptographicException; otherwise it compares the modulus' m() value with 512. Other
        /// exception types propagate, unlike in GetRsaKeyBits.
        /// </summary>
        public bool IsRsaKeyAllowed() {
            bool result;
            if (this.PendingParameters.Backend.IsFixedDhKeyExchange()) {
                if (this.Certificate != null) {
                    try {
                        System.Security.Cryptography.RSAParameters parameters = this.GetRsaPrivateParameters(this.Certificate);
                        result = new BigNumber(1, parameters.Modulus).m() > 512;
                    } catch (System.Security.Cryptography.CryptographicException) {
                        result = true;
                    }
                } else {
                    result = true;
                }
            } else {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Creates one parameter set lazily for all instances. exportKeyGenerated is tested before
        /// LockObject and again after it, so later callers skip the locked section entirely. The
        /// flag is set only after exportRsaParameters is assigned. The finally block runs
        /// ReleaseLock even if creation throws; the flag then stays false and the next caller
        /// retries.
        /// </summary>
        public static System.Security.Cryptography.RSAParameters GenerateRsaParameters() {
            if (!exportKeyGenerated) {
                object lockObject = exportKeyLock;
                VersionInfoEncoder.LockObject<object>(lockObject, '\u021C', 634);
                try {
                    if (!exportKeyGenerated) {
                        System.Security.Cryptography.RSA rsa = (System.Security.Cryptography.RSA)CryptoHelpers.j("RSA");
                        CryptoHelpers.q(rsa, 512);
                        exportRsaParameters = Cookie.ExportRsaParameters<System.Security.Cryptography.RSA>(rsa, true, 68, 106);
                        exportKeyGenerated = true;
                    }
                } finally {
                    EcKeyBase.ReleaseLock<object>(lockObject, '\u0133', 273);
                }
            }
            return exportRsaParameters;
        }
        /// <summary>
        /// An empty label leaves seed unchanged; a non-empty label is placed in front of seed. A
        /// null label throws NullReferenceException at the Length check.
        /// </summary>
        public byte[] DeriveSecret(byte[] secret, byte[] label, byte[] seed, int length) {
            byte[] fullSeed;
            if (label.Length > 0) {
                fullSeed = TlsUtilities.ConcatBytes(label, seed);
            } else {
                fullSeed = seed;
            }
            return ComputePrfHash(secret, fullSeed, length);
        }
        /// <summary>
        /// Branch order matters: IsTls10 wins regardless of HashAlgorithmId. Otherwise, ids 1 and 2
        /// pick their own derivations, and every other id, including the default 0, goes to
        /// DeriveKeyXor.
        /// </summary>
        public byte[] ComputePrfHash(byte[] secret, byte[] seed, int length) {
            object result;
            if (this.IsTls10()) {
                result = KeyDerivation.DeriveKeyMd5Sha1(secret, seed, length);
            } else if (this.HashAlgorithmId == 1) {
                result = KeyDerivation.DeriveKeyHmacMd5(secret, seed, length);
            } else if (this.HashAlgorithmId == 2) {
                result = KeyDerivation.DeriveKeyHmacSha1(secret, seed, length);
            } else {
                result = KeyDerivation.DeriveKeyXor(secret, seed, length);
            }
            return (byte[])result;
        }
        /// <summary>
        /// Accepts only certificates whose GetKeyAlgorithm is 1, the code the RSA paths check. A
        /// 16-bit length prefix is written only when IsTls11OrLater holds. Because length equals
        /// encrypted.Length, the WriteRange offset is 0 and the whole array is written.
        /// </summary>
        public void EncryptPreMasterSecret(byte[] preMasterSecret, PacketBuffer output) {
            StoreCertificate peerCertificate = PeerCertificate;
            byte[] encrypted = null;
            if (peerCertificate.GetKeyAlgorithm() != 1) {
                throw new HttpOpsException(278, "Public Key Encryption only supported with RSA certificates");
            }
            encrypted = (byte[])CryptoHelpers.w(this.GetRsaPublicParameters(peerCertificate), preMasterSecret, false);
            int length = encrypted.Length;
            if (this.IsTls11OrLater()) {
                output.WriteInt16(length);
            }
            output.WriteRange(encrypted, encrypted.Length - length, length);
        }
        /// <summary>
        /// The certificate check runs first, so a non-RSA certificate throws even when the shared
        /// generated parameters would be used. One leading zero byte is removed from the output.
        /// </summary>
        public byte[] EncryptWithPublicKey(byte[] data) {
            StoreCertificate certificate = Certificate;
            if (certificate.GetKeyAlgorithm() != 1) {
                throw new HttpOpsException(278, "Public Key Encryption only supported with RSA certificates");
            }
            System.Security.Cryptography.RSAParameters parameters = (this.IsRsaKeyAllowed() ? TlsContext.GenerateRsaParameters() : this.GetRsaPrivateParameters(certificate));
            return TlsContext.StripLeadingZero((byte[])CryptoHelpers.G(parameters, data, false));
        }
        /// <summary>
        /// Always checks against PeerCertificate; VerifyCertificateSignature accepts any
        /// certificate.
        /// </summary>
        public bool VerifySignature(byte[] data, byte[] signature, string hashName) {
            return this.VerifyCertificateSignature(PeerCertificate, data, signature, hashName);
        }
        /// <summary>
        /// Dispatches on GetKeyAlgorithm: 1 uses RSA public parameters and 3 uses the KeyConverter
        /// key. Any other code goes to the DSA path, which throws unless the code is 2. For RSA,
        /// the PSS flag follows the peer's scheme: the server scheme on a client and the client
        /// scheme on a server.
        /// </summary>
        public bool VerifyCertificateSignature(StoreCertificate certificate, byte[] data, byte[] signature, string hashName) {
            bool result;
            if (certificate.GetKeyAlgorithm() == 1) {
                result = CryptoHelpers.O(this.GetRsaPublicParameters(certificate), signature, data, hashName, this.IsPssScheme(this.IsClient ? this.ServerSignatureScheme : this.ClientSignatureScheme), hashName, -1);
            } else if (certificate.GetKeyAlgorithm() == 3) {
                result = CryptoHelpers.V(this.GetEcKey(certificate), signature, data, hashName);
            } else {
                result = CryptoHelpers.V(this.GetDsaPublicParameters(certificate), signature, data, hashName);
            }
            return result;
        }
        /// <summary>
        /// The hash follows HashAlgorithmId: 0 or an unknown id gives "MD5SHA1", 1 gives SHA256 and
        /// 2 gives SHA384. When IsTls13 holds, the hash of ServerSignatureScheme replaces that
        /// choice. Both the RSA and EC paths read ServerSignatureScheme regardless of IsClient.
        /// </summary>
        public byte[] SignData(byte[] data) {
            StoreCertificate certificate = Certificate;
            string hashName;
            if (certificate.GetKeyAlgorithm() == 1) {
                hashName = "MD5SHA1";
                if (this.HashAlgorithmId == 1) {
                    hashName = "SHA256";
                }
                if (this.HashAlgorithmId == 2) {
                    hashName = "SHA384";
                }
                System.Security.Cryptography.RSAParameters parameters = this.GetRsaPrivateParameters(certificate);
                if (this.IsTls13()) {
                    hashName = TlsUtilities.GetHashAlgorithmName(this.ServerSignatureScheme);
                }
                object signature = CryptoHelpers.X(parameters, data, hashName, this.IsPssScheme(this.ServerSignatureScheme));
                return (byte[])signature;
            }
            if (certificate.GetKeyAlgorithm() == 3) {
                hashName = "MD5SHA1";
                if (this.HashAlgorithmId == 1) {
                    hashName = "SHA256";
                }
                if (this.HashAlgorithmId == 2) {
                    hashName = "SHA384";
                }
                if (this.IsTls13()) {
                    hashName = TlsUtilities.GetHashAlgorithmName(this.ServerSignatureScheme);
                }
                object signature = CryptoHelpers.v((object)this.GetEcKey(certificate), data, hashName, false, (string)null, 0, true);
                return (byte[])signature;
            }
            // Any key code other than 1 or 3 falls through to DSA with SHA1. The raw output is
            // split into a fixed 20-byte r and the remaining bytes as s, then encoded as a
            // sequence of two INTEGER (tag 2) items. A 40-byte output gives r = bytes 0–19 and s =
            // bytes 20–39. An output shorter than 20 bytes makes the array size negative and
            // throws.
            object dsaSignature = CryptoHelpers.Y(this.GetDsaPrivateParameters(certificate), data, "SHA1");
            byte[] rValue = new byte[20];
            byte[] sValue = new byte[((byte[])dsaSignature).Length - rValue.Length];
            DateTimeUtility.CopyArray((byte[])dsaSignature, 0, rValue, 0, rValue.Length);
            DateTimeUtility.CopyArray((byte[])dsaSignature, rValue.Length, sValue, 0, sValue.Length);
            BerReader encoder = new BerReader();
            encoder.WriteSequenceStart();
            encoder.WriteTaggedBytes(rValue, 2);
            encoder.WriteTaggedBytes(sValue, 2);
            return encoder.GetEncodedBytes();
        }
        /// <summary>
        /// Removes at most one leading zero, so {0,0,5} becomes {0,5}. An empty array throws at
        /// data[0]. With no leading zero, the same array instance is returned, not a copy.
        /// </summary>
        public static byte[] StripLeadingZero(byte[] data) {
            byte[] result;
            if (data[0] == 0) {
                result = new byte[data.Length - 1];
                DateTimeUtility.CopyArray(data, 1, result, 0, result.Length);
            } else {
                result = data;
            }
            return result;
        }
        /// <summary>
        /// Throws with code 278 when certificate is null. Modulus and D are always filled. The
        /// other fields are set only when the key also implements IRsaPrivateCrtKey; otherwise they
        /// stay null.
        /// </summary>
        private System.Security.Cryptography.RSAParameters GetRsaPrivateParameters(StoreCertificate certificate) {
            if (certificate == null) {
                throw new HttpOpsException(278, "Have no Certificate to get private keys from");
            }
            System.Security.Cryptography.RSAParameters parameters = default(System.Security.Cryptography.RSAParameters);
            IPrivateKeyParameters privateKey = (IPrivateKeyParameters)certificate.GetPrivateKeyHandle();
            parameters.Modulus = this.ToUnsignedBytes(privateKey.g());
            parameters.D = this.ToUnsignedBytes(privateKey.P());
            if (privateKey is IRsaPrivateCrtKey) {
                IRsaPrivateCrtKey crtKey = (IRsaPrivateCrtKey)privateKey;
                parameters.Exponent = this.ToUnsignedBytes(crtKey.O());
                parameters.P = this.ToUnsignedBytes(crtKey.U());
                parameters.Q = this.ToUnsignedBytes(crtKey.n());
                parameters.DP = this.ToUnsignedBytes(crtKey.Q());
                parameters.DQ = this.ToUnsignedBytes(crtKey.C());
                parameters.InverseQ = this.ToUnsignedBytes(crtKey.Y());
            }
            return parameters;
        }
        /// <summary>
        /// After SetRsaParameters, its stored value replaces every RSA certificate's own key.
        /// Otherwise, Modulus and Exponent come from the certificate's key info. A null or non-RSA
        /// certificate throws with code 278.
        /// </summary>
        private System.Security.Cryptography.RSAParameters GetRsaPublicParameters(StoreCertificate certificate) {
            if (certificate != null && certificate.GetKeyAlgorithm() == 1) {
                System.Security.Cryptography.RSAParameters result;
                if (this.rsaParametersSet) {
                    result = this.rsaKeyStore.E;
                } else {
                    IKey publicKey = (IRsaPublicKey)certificate.GetKeyInfo();
                    System.Security.Cryptography.RSAParameters parameters = default(System.Security.Cryptography.RSAParameters);
                    if (publicKey is IRsaPublicKey) {
                        parameters.Modulus = this.ToUnsignedBytes(((IRsaPublicKey)publicKey).g());
                        parameters.Exponent = this.ToUnsignedBytes(((IRsaPublicKey)publicKey).m());
                    }
                    result = parameters;
                }
                return result;
            }
            throw new HttpOpsException(278, "No RSA Public Key Available");
        }
        /// <summary>
        /// Fills X and the domain values P, G and Q; Y is left unset. A null key handle passes the
        /// cast and yields default parameters with every field null.
        /// </summary>
        private System.Security.Cryptography.DSAParameters GetDsaPrivateParameters(StoreCertificate certificate) {
            if (certificate == null) {
                throw new HttpOpsException(278, "Have no Certificate to get private keys from");
            }
            DsaKeyHolder keyHolder = (DsaPrivateKeyHolder)certificate.GetPrivateKeyHandle();
            System.Security.Cryptography.DSAParameters parameters = default(System.Security.Cryptography.DSAParameters);
            object domainParameters = null;
            if (keyHolder is DsaPrivateKeyHolder) {
                parameters.X = this.ToUnsignedBytes(((DsaPrivateKeyHolder)keyHolder).Hx());
                domainParameters = ((DsaPrivateKeyHolder)keyHolder).HH();
            }
            if (domainParameters is DsaParameterHolder) {
                parameters.P = this.ToUnsignedBytes(((DsaParameterHolder)domainParameters).T());
                parameters.G = this.ToUnsignedBytes(((DsaParameterHolder)domainParameters).Ha());
                parameters.Q = this.ToUnsignedBytes(((DsaParameterHolder)domainParameters).z());
            }
            return parameters;
        }
        /// <summary>
        /// Accepts only key code 2. It fills Y and the domain values, leaving X unset. A null key
        /// info fails the type test and falls to the code-278 throw.
        /// </summary>
        private System.Security.Cryptography.DSAParameters GetDsaPublicParameters(StoreCertificate certificate) {
            if (certificate != null && certificate.GetKeyAlgorithm() == 2) {
                DsaKeyHolder keyHolder = (DsaPublicKey)certificate.GetKeyInfo();
                if (keyHolder is DsaPublicKey) {
                    System.Security.Cryptography.DSAParameters parameters = default(System.Security.Cryptography.DSAParameters);
                    object domainParameters = null;
                    if (keyHolder is DsaPublicKey) {
                        parameters.Y = this.ToUnsignedBytes(((DsaPublicKey)keyHolder).Hb());
                        domainParameters = ((DsaPublicKey)keyHolder).HH();
                    }
                    if (domainParameters is DsaParameterHolder) {
                        parameters.P = this.ToUnsignedBytes(((DsaParameterHolder)domainParameters).T());
                        parameters.G = this.ToUnsignedBytes(((DsaParameterHolder)domainParameters).Ha());
                        parameters.Q = this.ToUnsignedBytes(((DsaParameterHolder)domainParameters).z());
                    }
                    return parameters;
                }
            }
            throw new HttpOpsException(278, "No DSA Public Key Available");
        }
        private DsaKeyBlob GetEcKey(StoreCertificate certificate) {
            DsaKeyBlob key = (DsaKeyBlob)KeyConverter.ExtractEcKey(certificate);
            return key;
        }
        /// <summary>
        /// Null passes through as null. Otherwise, the value's d() bytes are rebuilt with
        /// BigNumber(1, ...), read back with d(), and stripped of one leading zero.
        /// </summary>
        private byte[] ToUnsignedBytes(BigNumber value) {
            byte[] result;
            if (value == null) {
                result = null;
            } else {
                result = TlsContext.StripLeadingZero(new BigNumber(1, value.d()).d());
            }
            return result;
        }
        /// <summary>
        /// The three listed codes count as PSS only under IsTls13; for every other version this
        /// returns false.
        /// </summary>
        private bool IsPssScheme(int scheme) {
            return this.IsTls13() && (scheme == 2052 || scheme == 2053 || scheme == 2054);
        }
        /// <summary>
        /// Defaults to true. It decides which parameter set each key lands in, and which
        /// certificate and signature scheme the RSA and key-size paths read.
        /// </summary>
        public bool IsClient = true;
        public bool IsExport = false;
        public short ProtocolVersion = 0;
        public short CipherSuite = 0;
        public byte[] ClientRandom = null;
        public byte[] ServerRandom = null;
        public byte[] MasterSecret = null;
        public byte[] VerifyData = null;
        public StoreCertificate Certificate = null;
        public StoreCertificate PeerCertificate = null;
        /// <summary>
        /// Set by SelectHashAlgorithm. The default 0 selects the "MD5SHA1" paths, and DeriveKeyXor
        /// in ComputePrfHash unless IsTls10 holds.
        /// </summary>
        public int HashAlgorithmId = 0;
        public KeyExchange Session = null;
        public byte[] ClientMacKey = null;
        public byte[] ServerMacKey = null;
        public byte[] ClientWriteKey = null;
        public byte[] ServerWriteKey = null;
        public byte[] ClientIv = null;
        public byte[] ServerIv = null;
        public int ClientSignatureScheme = 0;
        public byte[] HandshakeMessages = null;
        public int ServerSignatureScheme = 0;
        public bool IsResumed = false;
        public int RecordCounter = 0;
        public byte[] Nonce = null;
        /// <summary>
        /// When true, rsaKeyStore.E replaces certificate RSA public keys. Set by SetRsaParameters
        /// and copied by CopyFrom.
        /// </summary>
        private bool rsaParametersSet = false;
        /// <summary>
        /// Static, so shared by every instance; filled only once, by GenerateRsaParameters.
        /// </summary>
        private static System.Security.Cryptography.RSAParameters exportRsaParameters;
        /// <summary>
        /// Both sets receive keys in role-dependent order. SelectHashAlgorithm and IsRsaKeyAllowed
        /// read only the pending Backend.
        /// </summary>
        public CacheItem PendingParameters = new CacheItem();
        public CacheItem CurrentParameters = new CacheItem();
        private SocketOptionWriter.RsaKeyStore rsaKeyStore;
        private static object exportKeyLock = new object();
        /// <summary>
        /// Written only inside the LockObject/ReleaseLock section, after exportRsaParameters has
        /// been assigned.
        /// </summary>
        private static bool exportKeyGenerated = false;
    }
}
