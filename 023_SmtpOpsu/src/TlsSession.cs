/*
 * Holds the state of one TLS handshake and performs its cryptographic steps. These steps include
 * protocol-version tests, hashing the handshake transcript, building Finished and
 * certificate-verify inputs, choosing the key-derivation routine, RSA encryption and decryption of
 * the pre-master secret, and creating and checking signatures. Most results depend on IsClient,
 * ProtocolVersion and HashVariant. SelectHashVariant reads ReadState.connection, so it has to run
 * after that connection is set and before any hash, PRF or signature call. Key material is passed
 * to ReadState or WriteState according to the session's role. The RSA key pair that
 * DecryptPreMasterSecret falls back on is generated once and shared by every session in the
 * process.
 */
using System;
using System.Web;
using Microsoft.VisualBasic;
using MelmeTro;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Authentication;

namespace SmtpOpsu
{
    internal sealed class TlsSession
    {
        /// <summary>
        /// Role flag that decides which of ReadState or WriteState receives each key, and which
        /// label the Finished and verify methods choose. The constructor sets it to true.
        /// </summary>
        public bool IsClient;
        public bool IsResumed;
        public short ProtocolVersion;
        public short CipherSuite;
        public byte[] ClientRandom;
        public byte[] ServerRandom;
        public byte[] SessionId;
        public byte[] MasterSecret;
        public Certificate LocalCertificate;
        /// <summary>
        /// Takes only the values 0, 1 or 2. ComputeHandshakeHash throws on any other value.
        /// CreateSignature treats any other value like 0.
        /// </summary>
        public int HashVariant;
        public Certificate RemoteCertificate;
        /// <summary>
        /// Set by SetRsaKeys or CopyFrom. While it is true, GetRsaPublicParameters returns the
        /// stored parameters and does not read the certificate.
        /// </summary>
        private bool hasRsaParameters;
        public DiffieHellman RecordCipher;
        public SessionState ReadState;
        public SessionState WriteState;
        public byte[] HandshakeMessages;
        public byte[] ClientMacKey;
        public byte[] ServerMacKey;
        public byte[] ClientIv;
        public byte[] Verify;
        public byte[] ServerVerifyData;
        public int SignatureId;
        public byte[] ClientVerifyData;
        public int HashId;
        public bool IsRenegotiating;
        public int CompressionMethod;
        public byte[] ExchangeBuffer;
        /// <summary>
        /// Static, so one generated key pair serves every session. It is filled on the first call
        /// to GenerateRsaParameters and is never replaced.
        /// </summary>
        private static System.Security.Cryptography.RSAParameters exportRsaParameters;
        private StringInternPool.PoolBucket.RsaKeyHolder rsaKeyHolder;

        public bool IsTls10()
        {
            // Exact match only. Every other method that looks for this value goes through this
            // call.
            bool result = (this.ProtocolVersion == 0x300);
            return result;
        }

        public bool IsTls11OrLater()
        {
            // Any value of 0x301 or higher counts, so the value matched by IsTls10 falls outside
            // this range.
            bool result = this.ProtocolVersion >= 0x301;
            return result;
        }

        public bool IsTls12OrLater()
        {
            bool result = this.ProtocolVersion >= 0x302;
            return result;
        }

        public bool IsTls12()
        {
            bool result = this.ProtocolVersion == 0x303;
            return result;
        }

        public bool IsTls13Draft()
        {
            bool result = TlsSession.IsTls13DraftVersion(this.ProtocolVersion);
            return result;
        }

        public CipherSuite GetSecurityContext(bool write)
        {
            // The cast to CipherSuite throws InvalidCastException if the selected state's
            // connection holds some other type.
            object state = (!write) ? this.ReadState.connection : this.WriteState.connection;
            return (CipherSuite)state;
        }

        public bool IsWriteStateActive()
        {
            bool result = this.WriteState.IsEnabled();
            return result;
        }

        public bool IsReadStateActive()
        {
            bool result = this.ReadState.IsEnabled();
            return result;
        }

        public void SetRsaKeys(System.Security.Cryptography.RSAParameters parameters)
        {
            // After this call, GetRsaPublicParameters returns these parameters for any certificate
            // whose key algorithm id is 1.
            this.rsaKeyHolder.RsaParameters = parameters;
            this.hasRsaParameters = true;
        }

        /// <summary>
        /// Tries three sources in order. First, the RecordCipher key size if a RecordCipher exists.
        /// Second, the fixed value 0x200 when CanUseRemoteKey is true. Third, P() of a BigNum built
        /// from an RSA modulus.
        /// </summary>
        public int GetRsaKeySize()
        {
            int size;
            if (this.RecordCipher != null)
            {
                size = this.RecordCipher.GetKeySize();
            }
            else if (this.CanUseRemoteKey())
            {
                size = 0x200;
            }
            else
            {
                try
                {
                    // A server reads the modulus from RemoteCertificate's private key, and a
                    // client reads it from LocalCertificate's public key (or from the stored
                    // parameters, if SetRsaKeys was called).
                    System.Security.Cryptography.RSAParameters parameters = (!this.IsClient) ? this.GetRsaPrivateParameters(this.RemoteCertificate) : this.GetRsaPublicParameters(this.LocalCertificate);
                    size = new BigNum(1, parameters.Modulus).P();
                }
                catch (Exception)
                {
                    // Every exception is caught here, so a missing or non-RSA certificate gives a
                    // size of 0 and nothing is thrown.
                    size = 0;
                }
            }
            return size;
        }

        /// <summary>
        /// Mirrors ApplyDecryption. A server sends this pair to WriteState and a client sends it to
        /// ReadState, so for one role the two methods always reach different states.
        /// </summary>
        public void ApplyEncryption(byte[] key, byte[] iv)
        {
            if (!this.IsClient)
            {
                this.WriteState.Exchange(key, iv);
            }
            else
            {
                this.ReadState.Exchange(key, iv);
            }
        }

        public void ApplyDecryption(byte[] key, byte[] iv)
        {
            if (!this.IsClient)
            {
                this.ReadState.Exchange(key, iv);
            }
            else
            {
                this.WriteState.Exchange(key, iv);
            }
        }

        /// <summary>
        /// For a server, ReadState gets serverData and WriteState gets clientData. For a client the
        /// mapping is the other way round.
        /// </summary>
        public void ExchangeKeyMaterial(byte[] clientData, byte[] serverData)
        {
            if (!this.IsClient)
            {
                this.ReadState.Write(serverData);
                this.WriteState.Write(clientData);
            }
            else
            {
                this.ReadState.Write(clientData);
                this.WriteState.Write(serverData);
            }
        }

        /// <summary>
        /// Follows the same role-based mapping as ExchangeKeyMaterial, but passes the keys to Send
        /// instead of Write.
        /// </summary>
        public void ExchangeMacKeys(byte[] clientKey, byte[] serverKey)
        {
            if (!this.IsClient)
            {
                this.ReadState.Send(serverKey);
                this.WriteState.Send(clientKey);
            }
            else
            {
                this.ReadState.Send(clientKey);
                this.WriteState.Send(serverKey);
            }
        }

        /// <summary>
        /// Returns true for 0x304 and for each value from 0x7f12 to 0x7f17, and false for anything
        /// else.
        /// </summary>
        public static bool IsTls13DraftVersion(int version)
        {
            bool result;
            switch (version)
            {
                case 0x304:
                case 0x7f12:
                case 0x7f13:
                case 0x7f14:
                case 0x7f15:
                case 0x7f16:
                case 0x7f17:
                    result = true;
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }

        public static bool IsDraftVersionBelow(int version, int limit)
        {
            // Both conditions must hold. For example, IsDraftVersionBelow(0x7f14, 0x7f16) is true,
            // but IsDraftVersionBelow(0x303, 0x7f16) is false because 0x303 is not in the draft
            // set, even though it is smaller.
            bool result = TlsSession.IsTls13DraftVersion(version) && (version < limit);
            return result;
        }

        public static bool IsDraftVersionAbove(int version, int limit)
        {
            bool result = TlsSession.IsTls13DraftVersion(version) && (version > limit);
            return result;
        }

        public void SelectHashVariant()
        {
            // Needs ReadState.connection to be set. The value it stores controls
            // ComputeHandshakeHash, ComputePrfForVersion and the hash name in CreateSignature.
            this.HashVariant = this.ReadState.connection.GetKeyStrength(this.ProtocolVersion);
        }

        public byte[] ComputeHandshakeHash(byte[] data)
        {
            Array hash;
            // HashVariant 0 selects "MD5SHA1", 1 selects "SHA256" and 2 selects "SHA384". Any
            // other value throws SmtpException 0x114.
            switch (this.HashVariant)
            {
                case 0:
                    hash = (Array)MacDataEncoder.ComputeMac<HashAlgorithm>(ArrayZeroer.g("MD5SHA1"), data, 0x248, 0x264);
                    break;
                case 1:
                    hash = (Array)MacDataEncoder.ComputeMac<HashAlgorithm>(ArrayZeroer.i("SHA256"), data, 0x8f, 0xa3);
                    break;
                case 2:
                    hash = (Array)MacDataEncoder.ComputeMac<HashAlgorithm>(ArrayZeroer.i("SHA384"), data, 0xb0, 0x9c);
                    break;
                default:
                    throw new SmtpException(0x114, "Unsupported TLS version.");
            }
            return (byte[])hash;
        }

        /// <summary>
        /// Builds the signed content in this order: 64 bytes of 0x20, a label, one zero byte, then
        /// the transcript hash from ComputeHandshakeHash. It then hashes that buffer again.
        /// </summary>
        public byte[] ComputeFinishedVerify(byte[] data, bool outgoing)
        {
            byte[] handshakeHash = this.ComputeHandshakeHash(data);
            ByteBuffer buffer = new ByteBuffer();
            for (int i = 0; i < 0x40; i++)
            {
                buffer.Append((byte)0x20);
            }
            // The label always names the side that sent the message. Outgoing uses our own role's
            // label and incoming uses the peer's. For example, a server checking an incoming
            // message gets ClientCertificateVerifyLabel.
            if (!this.IsClient)
            {
                if (!outgoing)
                {
                    buffer.Append(TlsHelpers.ClientCertificateVerifyLabel);
                }
                else
                {
                    buffer.Append(TlsHelpers.ServerCertificateVerifyLabel);
                }
            }
            else if (!outgoing)
            {
                buffer.Append(TlsHelpers.ServerCertificateVerifyLabel);
            }
            else
            {
                buffer.Append(TlsHelpers.ClientCertificateVerifyLabel);
            }
            buffer.Append((byte)0);
            buffer.Append(handshakeHash);
            // The outer hash algorithm comes from HashId for outgoing messages and from
            // SignatureId for incoming ones.
            byte[] result = (byte[])MacDataEncoder.ComputeMac<HashAlgorithm>(ArrayZeroer.i(TlsHelpers.GetHashAlgorithmName((!outgoing) ? this.SignatureId : this.HashId)), buffer.ToArray(), 0x3b7, 0x39b);
            return result;
        }

        /// <summary>
        /// Like ComputeFinishedVerify, this returns the label of the sending side. IsTls10 chooses
        /// between the ClientTag/ServerTag pair and the ClientFinishedLabel/ServerFinishedLabel
        /// pair.
        /// </summary>
        public byte[] GetFinishedLabel(bool outgoing)
        {
            byte[] label;
            if (outgoing)
            {
                if (this.IsTls10())
                {
                    label = this.IsClient ? TlsHelpers.ClientTag : TlsHelpers.ServerTag;
                }
                else
                {
                    label = this.IsClient ? TlsHelpers.ClientFinishedLabel : TlsHelpers.ServerFinishedLabel;
                }
            }
            else if (this.IsTls10())
            {
                label = this.IsClient ? TlsHelpers.ServerTag : TlsHelpers.ClientTag;
            }
            else
            {
                label = this.IsClient ? TlsHelpers.ServerFinishedLabel : TlsHelpers.ClientFinishedLabel;
            }
            return label;
        }

        public CacheEntry GetKeyDerivation()
        {
            // Uses ClientRandom and ServerRandom as they are at the time of the call, so both
            // should be set before this runs.
            CacheEntry entry = new CacheEntry(this.ClientRandom, this.ServerRandom);
            return entry;
        }

        /// <summary>
        /// Copies only the fields needed to resume a session. IsClient, ReadState, WriteState,
        /// RecordCipher, the MAC keys, the IVs, the verify data and the handshake buffers are left
        /// alone. The arrays are assigned by reference, so both sessions share the same SessionId,
        /// MasterSecret and random byte arrays.
        /// </summary>
        public void CopyFrom(TlsSession other)
        {
            this.SessionId = other.SessionId;
            this.CipherSuite = other.CipherSuite;
            this.IsResumed = other.IsResumed;
            this.ServerRandom = other.ServerRandom;
            this.rsaKeyHolder.RsaParameters = other.rsaKeyHolder.RsaParameters;
            this.hasRsaParameters = other.hasRsaParameters;
            this.RemoteCertificate = other.RemoteCertificate;
            this.LocalCertificate = other.LocalCertificate;
            this.ProtocolVersion = other.ProtocolVersion;
            this.MasterSecret = other.MasterSecret;
            this.ClientRandom = other.ClientRandom;
            this.HashVariant = other.HashVariant;
        }

        /// <summary>
        /// Returns false whenever the read connection is not marked as export. Otherwise it returns
        /// true if there is no remote certificate, or if P() of that certificate's modulus is
        /// greater than 0x200.
        /// </summary>
        public bool CanUseRemoteKey()
        {
            bool result;
            if (!this.ReadState.connection.IsExport())
            {
                result = false;
            }
            else if (this.RemoteCertificate == null)
            {
                result = true;
            }
            else
            {
                try
                {
                    System.Security.Cryptography.RSAParameters parameters = this.GetRsaPrivateParameters(this.RemoteCertificate);
                    result = new BigNum(1, parameters.Modulus).P() > 0x200;
                }
                catch (CryptographicException)
                {
                    // Only CryptographicException maps to true here. Any other exception, such as
                    // a failed cast of the private key, reaches the caller.
                    result = true;
                }
            }
            return result;
        }

        public static System.Security.Cryptography.RSAParameters GenerateRsaParameters()
        {
            // Double-checked test. The outer check skips the lock once the key exists. The inner
            // check stops a second thread that was waiting on the lock from generating another
            // key.
            if (!TlsSession.rsaGenerated)
            {
                object guard = TlsSession.rsaLock;
                LockGuard.EnterLock<object>(guard, 313, 329);
                try
                {
                    if (!TlsSession.rsaGenerated)
                    {
                        System.Security.Cryptography.AsymmetricAlgorithm algorithm = ArrayZeroer.W("RSA");
                        ArrayZeroer.w((System.Security.Cryptography.RSA)algorithm, 0x200);
                        TlsSession.exportRsaParameters = Pkcs12CertificateStore.ExportRsaParameters<System.Security.Cryptography.RSA>((System.Security.Cryptography.RSA)algorithm, true, '\u01FA', 0x19c);
                        // The flag is set only after the parameters are stored. If generation
                        // throws, the flag stays false and the next call tries again.
                        TlsSession.rsaGenerated = true;
                    }
                }
                finally
                {
                    // Runs in finally, so the guard taken before the try is released even when
                    // generation fails.
                    Pkcs12CertificateStore.ReleaseResources<object>(guard, 54, 106);
                }
            }
            return TlsSession.exportRsaParameters;
        }

        /// <summary>
        /// An empty label leaves the seed unchanged. A non-empty label is placed in front of the
        /// seed before the PRF runs.
        /// </summary>
        public byte[] ComputeHmac(byte[] secret, byte[] label, byte[] seed, int length)
        {
            byte[] combined = seed;
            if (label.Length > 0)
            {
                combined = TlsHelpers.Concat(label, seed);
            }
            byte[] result = this.ComputePrfForVersion(secret, combined, length);
            return result;
        }

        public byte[] ComputePrfForVersion(byte[] secret, byte[] seed, int length)
        {
            byte[] result;
            // IsTls10 always uses DeriveKeyPkcs12 and never looks at HashVariant. Other versions
            // use DeriveKeyMd5 for variant 1, DeriveKeyHmacSha1 for variant 2, and DeriveKeyXor
            // for anything else, including the default 0.
            if (!this.IsTls10())
            {
                if (this.HashVariant != 1)
                {
                    if (this.HashVariant != 2)
                    {
                        result = (byte[])KeyDerivation.DeriveKeyXor(secret, seed, length);
                    }
                    else
                    {
                        result = (byte[])KeyDerivation.DeriveKeyHmacSha1(secret, seed, length);
                    }
                }
                else
                {
                    result = (byte[])KeyDerivation.DeriveKeyMd5(secret, seed, length);
                }
            }
            else
            {
                result = (byte[])KeyDerivation.DeriveKeyPkcs12(secret, seed, length);
            }
            return result;
        }

        public void EncryptPreMasterSecret(byte[] preMasterSecret, PacketBuffer packet)
        {
            // Only key algorithm id 1 is accepted. Any other id throws SmtpException 0x116 before
            // encryption starts.
            if (this.LocalCertificate.GetKeyAlgorithmId() != 1)
            {
                throw new SmtpException(0x116, "Public Key Encryption only supported with RSA certificates");
            }
            byte[] encrypted = (byte[])ArrayZeroer.U(this.GetRsaPublicParameters(this.LocalCertificate), preMasterSecret, false);
            int length = encrypted.Length;
            // The two-byte length prefix is written only when IsTls11OrLater is true. Because
            // length equals encrypted.Length, the WriteRange call below starts at offset 0 and
            // writes the whole ciphertext.
            if (this.IsTls11OrLater())
            {
                packet.WriteInt16Value(length);
            }
            packet.WriteRange(encrypted, encrypted.Length - length, length);
        }

        public byte[] DecryptPreMasterSecret(byte[] encrypted)
        {
            if (this.RemoteCertificate.GetKeyAlgorithmId() != 1)
            {
                throw new SmtpException(0x116, "Public Key Encryption only supported with RSA certificates");
            }
            // When CanUseRemoteKey is true, the shared generated key is used in place of the
            // certificate's private key.
            System.Security.Cryptography.RSAParameters parameters = (!this.CanUseRemoteKey()) ? this.GetRsaPrivateParameters(this.RemoteCertificate) : GenerateRsaParameters();
            // StripLeadingZero removes at most one leading zero byte from the decrypted value.
            byte[] result = TlsSession.StripLeadingZero((byte[])ArrayZeroer.r(parameters, encrypted, false));
            return result;
        }

        public bool VerifySignature(byte[] data, byte[] signature, string hashName)
        {
            // Checks the signature against LocalCertificate.
            bool result = this.VerifySignatureWith(this.LocalCertificate, data, signature, hashName);
            return result;
        }

        public bool VerifySignatureWith(Certificate certificate, byte[] data, byte[] signature, string hashName)
        {
            bool result;
            // Key algorithm id 1 takes the RSA path, with PSS chosen from SignatureId. Id 3 goes
            // to CryptoUtil.Y with the certificate's KeyData. Every other id goes to the DSA path,
            // which throws "No DSA Public Key Available" unless the id is 2.
            if (certificate.GetKeyAlgorithmId() != 1)
            {
                if (certificate.GetKeyAlgorithmId() != 3)
                {
                    result = ArrayZeroer.Y(this.GetDsaPublicParameters(certificate), signature, data, hashName);
                }
                else
                {
                    result = CryptoUtil.Y(this.GetKeyData(certificate), signature, data, hashName);
                }
            }
            else
            {
                result = ArrayZeroer.l(this.GetRsaPublicParameters(certificate), signature, data, hashName, this.UsesPssPadding(this.SignatureId), hashName, -1);
            }
            return result;
        }

        /// <summary>
        /// Signs with RemoteCertificate's private key, choosing among the same three key families
        /// that VerifySignatureWith handles.
        /// </summary>
        public byte[] CreateSignature(byte[] data)
        {
            object signature;
            if (this.RemoteCertificate.GetKeyAlgorithmId() != 1)
            {
                if (this.RemoteCertificate.GetKeyAlgorithmId() != 3)
                {
                    byte[] raw = (byte[])ArrayZeroer.S(this.GetDsaPrivateParameters(this.RemoteCertificate), data, "SHA1");
                    // Splits the raw output into a first part of 20 bytes and a remainder. For
                    // example, 40 bytes become r = bytes 0–19 and s = bytes 20–39. Each part is
                    // then written as a tag-2 element inside one sequence. Raw output shorter than
                    // 20 bytes makes the array for s have a negative length, which throws.
                    byte[] r = new byte[20];
                    byte[] s = new byte[raw.Length - r.Length];
                    SystemUtil.CopyArray(raw, 0, r, 0, r.Length);
                    SystemUtil.CopyArray(raw, r.Length, s, 0, s.Length);
                    Asn1Codec encoder = new Asn1Codec();
                    encoder.SetSequenceTag();
                    encoder.WriteTaggedBytes(r, 2);
                    encoder.WriteTaggedBytes(s, 2);
                    signature = encoder.GetEncodedBytes();
                }
                else
                {
                    // Any HashVariant other than 1 or 2 keeps "MD5SHA1". For draft versions,
                    // HashId overrides the name.
                    string hashName = "MD5SHA1";
                    if (this.HashVariant == 1)
                    {
                        hashName = "SHA256";
                    }
                    if (this.HashVariant == 2)
                    {
                        hashName = "SHA384";
                    }
                    if (this.IsTls13Draft())
                    {
                        hashName = TlsHelpers.GetHashAlgorithmName(this.HashId);
                    }
                    signature = CryptoUtil.P(this.GetKeyData(this.RemoteCertificate), data, hashName, false, null, 0, true);
                }
            }
            else
            {
                string hashName = "MD5SHA1";
                if (this.HashVariant == 1)
                {
                    hashName = "SHA256";
                }
                if (this.HashVariant == 2)
                {
                    hashName = "SHA384";
                }
                System.Security.Cryptography.RSAParameters parameters = this.GetRsaPrivateParameters(this.RemoteCertificate);
                if (this.IsTls13Draft())
                {
                    hashName = TlsHelpers.GetHashAlgorithmName(this.HashId);
                }
                // On this RSA path, PSS is decided from HashId, not from SignatureId.
                signature = ArrayZeroer.k(parameters, data, hashName, this.UsesPssPadding(this.HashId));
            }
            return (byte[])signature;
        }

        /// <summary>
        /// Throws IndexOutOfRangeException on an empty array. {0x00, 0x03, 0x01} becomes {0x03,
        /// 0x01}, and {0x00, 0x00, 0x05} becomes {0x00, 0x05}.
        /// </summary>
        public static byte[] StripLeadingZero(byte[] value)
        {
            byte[] result;
            if (value[0] == 0)
            {
                result = new byte[value.Length - 1];
                SystemUtil.CopyArray(value, 1, result, 0, result.Length);
            }
            else
            {
                result = value;
            }
            return result;
        }

        /// <summary>
        /// The private key must cast to EcPublicParams, or this throws InvalidCastException.
        /// FirstPart and SecondPart fill Modulus and D. The CRT fields are filled only when the key
        /// also implements IRsaPrivateCrtParams, and are otherwise left null.
        /// </summary>
        private System.Security.Cryptography.RSAParameters GetRsaPrivateParameters(Certificate certificate)
        {
            if (certificate == null)
            {
                throw new SmtpException(0x116, "Have no Certificate to get private keys from");
            }
            System.Security.Cryptography.RSAParameters parameters = new System.Security.Cryptography.RSAParameters();
            object privateKey = certificate.GetPrivateKey();
            EcPublicParams key = (EcPublicParams)privateKey;
            parameters.Modulus = this.ToUnsignedBytes(key.FirstPart());
            parameters.D = this.ToUnsignedBytes(key.SecondPart());
            IRsaPrivateCrtParams crt = privateKey as IRsaPrivateCrtParams;
            if (crt != null)
            {
                parameters.Exponent = this.ToUnsignedBytes(crt.PrivateExponent());
                parameters.P = this.ToUnsignedBytes(crt.Prime1());
                parameters.Q = this.ToUnsignedBytes(crt.Prime2());
                parameters.DP = this.ToUnsignedBytes(crt.Exponent1());
                parameters.DQ = this.ToUnsignedBytes(crt.Exponent2());
                parameters.InverseQ = this.ToUnsignedBytes(crt.Coefficient());
            }
            return parameters;
        }

        private System.Security.Cryptography.RSAParameters GetRsaPublicParameters(Certificate certificate)
        {
            if ((certificate == null) || (certificate.GetKeyAlgorithmId() != 1))
            {
                throw new SmtpException(0x116, "No RSA Public Key Available");
            }
            // Stored parameters take priority over the certificate, but only after the key
            // algorithm check above has passed.
            if (this.hasRsaParameters)
            {
                return this.rsaKeyHolder.RsaParameters;
            }
            EcParamsSet key = (EcParamsSet)certificate.GetKeyEntry();
            System.Security.Cryptography.RSAParameters parameters = new System.Security.Cryptography.RSAParameters();
            // A null key entry returns parameters whose fields are all null, and no exception is
            // thrown.
            if (key != null)
            {
                parameters.Modulus = this.ToUnsignedBytes(key.FirstPart());
                parameters.Exponent = this.ToUnsignedBytes(key.PublicExponent());
            }
            return parameters;
        }

        private System.Security.Cryptography.DSAParameters GetDsaPrivateParameters(Certificate certificate)
        {
            if (certificate == null)
            {
                throw new SmtpException(0x116, "Have no Certificate to get private keys from");
            }
            DsaKeyContainer key = (DsaKeyContainer)certificate.GetPrivateKey();
            System.Security.Cryptography.DSAParameters parameters = new System.Security.Cryptography.DSAParameters();
            object domain = null;
            // If the key is null, X and the domain stay unset. If the domain is not a
            // CertificateInfo, P, G and Q stay null.
            if (key != null)
            {
                parameters.X = this.ToUnsignedBytes(key.PrivateValue());
                domain = key.DomainParameters();
            }
            CertificateInfo info = domain as CertificateInfo;
            if (info != null)
            {
                parameters.P = this.ToUnsignedBytes(info.P());
                parameters.G = this.ToUnsignedBytes(info.G());
                parameters.Q = this.ToUnsignedBytes(info.Q());
            }
            return parameters;
        }

        private System.Security.Cryptography.DSAParameters GetDsaPublicParameters(Certificate certificate)
        {
            DsaPublicKeyInfo key = null;
            // Only key algorithm id 2 is read. A null certificate, another id, or a null key entry
            // all end in the exception below.
            if ((certificate != null) && (certificate.GetKeyAlgorithmId() == 2))
            {
                key = (DsaPublicKeyInfo)certificate.GetKeyEntry();
            }
            if (key == null)
            {
                throw new SmtpException(0x116, "No DSA Public Key Available");
            }
            System.Security.Cryptography.DSAParameters parameters = new System.Security.Cryptography.DSAParameters();
            parameters.Y = this.ToUnsignedBytes(key.PublicValue());
            object domain = key.DomainParameters();
            CertificateInfo info = domain as CertificateInfo;
            if (info != null)
            {
                parameters.P = this.ToUnsignedBytes(info.P());
                parameters.G = this.ToUnsignedBytes(info.G());
                parameters.Q = this.ToUnsignedBytes(info.Q());
            }
            return parameters;
        }

        private KeyData GetKeyData(Certificate certificate)
        {
            KeyData key = (KeyData)CertificateKeyFactory.i(certificate);
            return key;
        }

        /// <summary>
        /// A null input gives a null output. Otherwise the value is rebuilt as a new BigNum with
        /// first argument 1 from value.E(). E() is taken again on the result, and one leading zero
        /// byte is dropped.
        /// </summary>
        private byte[] ToUnsignedBytes(BigNum value)
        {
            byte[] result;
            if (value != null)
            {
                result = TlsSession.StripLeadingZero(new BigNum(1, value.E()).E());
            }
            else
            {
                result = null;
            }
            return result;
        }

        private bool UsesPssPadding(int scheme)
        {
            // True only for draft protocol versions and only for schemes 0x804, 0x805 and 0x806.
            bool result = this.IsTls13Draft() && (((scheme == 0x804) || (scheme == 0x805)) || (scheme == 0x806));
            return result;
        }

        public TlsSession()
        {
            // Created here so that SetRsaKeys and CopyFrom can assign into it without a null
            // check.
            this.rsaKeyHolder = new StringInternPool.PoolBucket.RsaKeyHolder();
            this.IsClient = true;
            this.IsResumed = false;
            this.LocalCertificate = null;
            this.HashVariant = 0;
            this.hasRsaParameters = false;
            this.ReadState = new SessionState();
            this.WriteState = new SessionState();
        }

        /// <summary>
        /// Guard object used by GenerateRsaParameters, together with rsaGenerated below. Both are
        /// static, so they cover every session.
        /// </summary>
        private static object rsaLock = new object();
        private static bool rsaGenerated = false;
    }
}
