namespace QuadeRix {
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// Signature Packet (Tag 2).
    /// <br/><br/>
    /// Reference: [RFC 4880] - 5.2.  Signature Packet <br/>
    /// A version 3 body holds the hashed length 5, the signature type and creation time, the
    /// signer's key id, the public-key and hash algorithms, the left 16 bits of the hash and the
    /// signature MPIs. A version 4 body holds the signature type, the algorithms, the hashed and
    /// the unhashed subpacket areas, the left 16 bits and the MPIs; the hash runs over the signed
    /// data, the body up to the end of the hashed area, 0x04 0xFF and that length in 4 bytes.
    /// Keys and subkeys are hashed as 0x99, a 2-byte length and the public body, user ids as
    /// 0xB4 and user attributes as 0xD1, each with a 4-byte length and the body.
    /// </summary>
    internal class PgpVerifierKey : PgpPacket {
        private const int RsaGeneral = 1;
        private const int RsaEncrypt = 2;
        private const int RsaSign = 3;
        private const int Dsa = 17;

        private int version;
        private int signatureType;
        private int publicKeyAlgorithm;
        private int hashAlgorithm;
        private long creationTime;
        private TextBuffer2 issuer;
        private int keyFlags;
        private int keyExpiration;
        private int features;
        private bool primaryUserId;
        private bool exportable;
        private bool sensitive;
        private int revocationCode;
        private string revocationReason;
        private TextBuffer2 revocationKey;
        private TextBuffer2 preferredSymmetric;
        private TextBuffer2 preferredHash;
        private TextBuffer2 preferredCompression;
        /// <summary>The hashed subpacket area as read, or as made when signing; null once a field changes.</summary>
        private TextBuffer2 hashedArea;
        private TextBuffer2 leftBits;
        private TextBuffer2 firstMpi;
        private TextBuffer2 secondMpi;

        public PgpVerifierKey() : base() {
            issuer = new TextBuffer2();
            revocationKey = new TextBuffer2();
            preferredSymmetric = new TextBuffer2();
            preferredHash = new TextBuffer2();
            preferredCompression = new TextBuffer2();
            leftBits = new TextBuffer2();
            firstMpi = new TextBuffer2();
            secondMpi = new TextBuffer2();
            hashedArea = null;
            BeginTag(2);
            version = 4;
            signatureType = 0;
            publicKeyAlgorithm = RsaGeneral;
            hashAlgorithm = 2;
            creationTime = PgpUtil.GetUnixTimeSeconds();
            keyFlags = 0;
            keyExpiration = 0;
            features = 0;
            exportable = true;
            sensitive = false;
            revocationCode = -1;
            revocationReason = null;
        }

        #region Fields

        private void Changed() {
            hashedArea = null;
            BeginEncode();
        }

        /// <summary>The signature type (0 binary document, 19 positive certification, 24 subkey binding, 32 key revocation ...).</summary>
        public int GetSignatureType() {
            Parse();
            return signatureType;
        }
        public void SetSignatureType(int value) {
            Parse();
            signatureType = value;
            Changed();
        }
        public void UseSignatureType(int value) {
            SetSignatureType(value);
        }

        public int GetHashAlgorithm() {
            Parse();
            return hashAlgorithm;
        }
        public void SetHashAlgorithm(byte value) {
            Parse();
            hashAlgorithm = value;
            Changed();
        }

        public int GetPublicKeyAlgorithm() {
            Parse();
            return publicKeyAlgorithm;
        }
        public void SetPublicKeyAlgorithm(int value) {
            Parse();
            publicKeyAlgorithm = value;
            Changed();
        }

        /// <summary>The creation time in milliseconds.</summary>
        public long GetCreationTime() {
            Parse();
            return creationTime;
        }

        /// <summary>The signer's 8-byte key id.</summary>
        public byte[] GetIssuerKeyId() {
            Parse();
            return issuer.ToArray();
        }

        public int GetKeyFlags() {
            Parse();
            return keyFlags;
        }
        public void SetKeyFlags(int value) {
            Parse();
            keyFlags = value;
            Changed();
        }

        /// <summary>The key expiration time, in seconds after the key's creation (0 is none).</summary>
        public int GetKeyExpiration() {
            Parse();
            return keyExpiration;
        }
        public void SetKeyExpiration(int value) {
            Parse();
            keyExpiration = value;
            Changed();
        }

        public int GetFeatures() {
            Parse();
            return features;
        }

        public bool IsPrimaryUserId() {
            Parse();
            return primaryUserId;
        }

        public void SetSensitive(bool value) {
            Parse();
            sensitive = value;
            Changed();
        }

        public void SetExportable(bool value) {
            Parse();
            exportable = value;
            Changed();
        }

        public int GetRevocationCode() {
            Parse();
            return revocationCode;
        }
        public void SetRevocationCode(int value) {
            Parse();
            revocationCode = value;
            Changed();
        }

        public string GetRevocationReason() {
            Parse();
            return revocationReason != null ? revocationReason : "";
        }
        public void SetRevocationReason(string value) {
            Parse();
            revocationReason = value;
            Changed();
        }

        /// <summary>The designated revoker: its public-key algorithm and fingerprint.</summary>
        public byte[] GetRevocationKey() {
            Parse();
            return revocationKey.ToArray();
        }
        public void SetRevocationKey(byte[] value, int length) {
            Parse();
            revocationKey.Assign(value, length);
            Changed();
        }

        public void GetPreferredSymmetric(TextBuffer2 output) {
            Parse();
            output.Append(preferredSymmetric.ToArray(), preferredSymmetric.GetLength());
        }

        public void GetPreferredHash(TextBuffer2 output) {
            Parse();
            output.Append(preferredHash.ToArray(), preferredHash.GetLength());
        }

        public void GetPreferredCompression(TextBuffer2 output) {
            Parse();
            output.Append(preferredCompression.ToArray(), preferredCompression.GetLength());
        }

        #endregion

        #region Signing and verifying

        /// <summary>True until the signature has been made or read.</summary>
        internal bool IsEmpty() {
            Parse();
            return firstMpi.GetLength() == 0;
        }

        /// <summary>Signs target (a user id, a subkey or the key itself) as certified by the signing key.</summary>
        public void Certify(SecretKeyPacket key, string passphrase, PgpPacket target) {
            CertifyBound(key, key, passphrase, target);
        }

        /// <summary>Signs target as bound to the primary key, with the signing key's secret.</summary>
        public void CertifyBound(SecretKeyPacket key, PgpPacket primary, string passphrase, PgpPacket target) {
            HashAlgorithm hash = PgpUtil.CreateHashAlgorithm(hashAlgorithm);
            HashCertified(hash, primary, target);
            SignHash(key, passphrase, hash);
        }

        /// <summary>Finishes a hash that already holds the signed data, and signs it.</summary>
        public void SignHash(SecretKeyPacket key, string passphrase, HashAlgorithm hash) {
            Parse();
            creationTime = PgpUtil.GetUnixTimeSeconds();
            issuer.Clear();
            key.WriteKeyId(issuer);
            publicKeyAlgorithm = key.GetAlgorithmId();
            hashedArea = null;
            TextBuffer2 digest = new TextBuffer2();
            FinishHash(hash, digest);
            leftBits.Assign(digest.ToArray(), 2);
            object parameters = key.GetKeyParameters(passphrase);
            TextBuffer2 signature = new TextBuffer2();
            PgpUtil.CreateDsaSignature(parameters, digest.ToArray(), digest.GetLength(), PgpUtil.GetHashAlgorithmName(hashAlgorithm), signature);
            firstMpi.Clear();
            secondMpi.Clear();
            if (publicKeyAlgorithm == Dsa) {
                // A DSA signature comes back as r followed by s, each half of it.
                int half = signature.GetLength() / 2;
                firstMpi.Assign(signature.ToArray(), half);
                secondMpi.Assign(signature.BytesFrom(half), half);
            } else {
                firstMpi.Assign(signature.ToArray(), signature.GetLength());
            }
            BeginEncode();
        }

        /// <summary>Checks a document signature against a hash that holds the signed data.</summary>
        public bool VerifyHash(KeyPacketBase key, HashAlgorithm hash) {
            Parse();
            TextBuffer2 digest = new TextBuffer2();
            FinishHash(hash, digest);
            if (leftBits.GetLength() == 2 && !leftBits.ContentEquals(digest.ToArray(), 2)) {
                return false;
            }
            return PgpUtil.VerifyDsaSignature(key.GetPublicKeyParameters(), firstMpi.ToArray(), firstMpi.GetLength(), secondMpi.ToArray(), secondMpi.GetLength(), digest.ToArray(), digest.GetLength(), PgpUtil.GetHashAlgorithmName(hashAlgorithm));
        }

        /// <summary>Checks a certification of target made by key, which is also the primary key.</summary>
        public bool VerifyCertification(KeyPacketBase key, PgpPacket target) {
            return VerifyBoundCertification(key, key, target);
        }

        /// <summary>Checks a certification of target bound to primary, made by signer.</summary>
        public bool VerifyBoundCertification(PgpPacket signer, PgpPacket primary, PgpPacket target) {
            Parse();
            HashAlgorithm hash = PgpUtil.CreateHashAlgorithm(hashAlgorithm);
            HashCertified(hash, primary, target);
            return VerifyHash((KeyPacketBase)signer, hash);
        }

        /// <summary>
        /// Hashes the primary key, then target unless it is the primary key itself (a direct-key
        /// signature or a key revocation).
        /// </summary>
        private void HashCertified(HashAlgorithm hash, PgpPacket primary, PgpPacket target) {
            TextBuffer2 data = new TextBuffer2();
            AppendHashed(data, primary);
            TextBuffer2 targetData = new TextBuffer2();
            if (target != null && target != primary) {
                AppendHashed(targetData, target);
            }
            // A key packet read separately from the primary (a revocation's copy) is the same key
            // when its public body is.
            if (targetData.GetLength() > 0 && !(target is KeyPacketBase && targetData.GetLength() == data.GetLength() && targetData.ContentEquals(data.ToArray(), data.GetLength()))) {
                data.Append(targetData.ToArray(), targetData.GetLength());
            }
            PgpUtil.HashBlock(hash, data.ToArray(), data.GetLength());
        }

        private static void AppendHashed(TextBuffer2 data, PgpPacket packet) {
            TextBuffer2 body = new TextBuffer2();
            if (packet is KeyPacketBase) {
                ((KeyPacketBase)packet).WritePublicBody(body);
                data.Append(new byte[] { 0x99 }, 1);
                PgpPacket.WriteLength(data, body.GetLength(), 2);
            } else {
                body.Assign(packet.ToByteArray(), packet.GetLength());
                data.Append(new byte[] { (byte)(packet.GetTag() == 17 ? 0xD1 : 0xB4) }, 1);
                PgpPacket.WriteLength(data, body.GetLength(), 4);
            }
            data.Append(body.ToArray(), body.GetLength());
        }

        /// <summary>Adds the signature's own trailer to the hash and appends the digest.</summary>
        private void FinishHash(HashAlgorithm hash, TextBuffer2 digest) {
            TextBuffer2 trailer = new TextBuffer2();
            if (version < 4) {
                PgpPacket.WriteLength(trailer, signatureType, 1);
                PgpPacket.WriteTimestamp(trailer, creationTime);
            } else {
                TextBuffer2 area = GetHashedArea();
                PgpPacket.WriteLength(trailer, version, 1);
                PgpPacket.WriteLength(trailer, signatureType, 1);
                PgpPacket.WriteLength(trailer, publicKeyAlgorithm, 1);
                PgpPacket.WriteLength(trailer, hashAlgorithm, 1);
                PgpPacket.WriteLength(trailer, area.GetLength(), 2);
                trailer.Append(area.ToArray(), area.GetLength());
                int length = trailer.GetLength();
                PgpPacket.WriteLength(trailer, version, 1);
                PgpPacket.WriteLength(trailer, 255, 1);
                PgpPacket.WriteLength(trailer, length, 4);
            }
            PgpUtil.HashBlock(hash, trailer.ToArray(), trailer.GetLength());
            PgpUtil.AppendHashResult(hash, digest);
        }

        #endregion

        #region Subpackets

        private TextBuffer2 GetHashedArea() {
            if (hashedArea == null) {
                hashedArea = new TextBuffer2();
                TextBuffer2 value = new TextBuffer2();
                PgpPacket.WriteTimestamp(value, creationTime);
                WriteSubpacket(hashedArea, 2, value);
                if (!exportable) {
                    value.Clear();
                    PgpPacket.WriteLength(value, 0, 1);
                    WriteSubpacket(hashedArea, 4, value);
                }
                if (keyExpiration > 0) {
                    value.Clear();
                    PgpPacket.WriteLength(value, keyExpiration, 4);
                    WriteSubpacket(hashedArea, 9, value);
                }
                bool selfCertification = signatureType >= 16 && signatureType <= 19 || signatureType == 31;
                if (selfCertification) {
                    WritePreferences(hashedArea, 11, preferredSymmetric, PgpUtil.GetKeyBytes(), PgpUtil.GetKeyBytesLength());
                }
                if (revocationKey.GetLength() > 0) {
                    value.Clear();
                    PgpPacket.WriteLength(value, sensitive ? 0xC0 : 0x80, 1);
                    value.Append(revocationKey.ToArray(), revocationKey.GetLength());
                    WriteSubpacket(hashedArea, 12, value);
                }
                if (selfCertification) {
                    WritePreferences(hashedArea, 21, preferredHash, PgpUtil.GetIvBytes(), PgpUtil.GetIvBytesLength());
                    WritePreferences(hashedArea, 22, preferredCompression, PgpUtil.GetDataBytes(), PgpUtil.GetDataBytesLength());
                }
                if (primaryUserId) {
                    value.Clear();
                    PgpPacket.WriteLength(value, 1, 1);
                    WriteSubpacket(hashedArea, 25, value);
                }
                if (keyFlags != 0) {
                    value.Clear();
                    PgpPacket.WriteLength(value, keyFlags, 1);
                    WriteSubpacket(hashedArea, 27, value);
                }
                if (revocationCode >= 0 || revocationReason != null) {
                    value.Clear();
                    PgpPacket.WriteLength(value, revocationCode >= 0 ? revocationCode : 0, 1);
                    PgpUtil.AppendDecodedString(value, revocationReason != null ? revocationReason : "");
                    WriteSubpacket(hashedArea, 29, value);
                }
                if (features != 0) {
                    value.Clear();
                    PgpPacket.WriteLength(value, features, 1);
                    WriteSubpacket(hashedArea, 30, value);
                }
            }
            return hashedArea;
        }

        private static void WritePreferences(TextBuffer2 area, int type, TextBuffer2 own, byte[] defaults, int length) {
            TextBuffer2 value = new TextBuffer2();
            if (own.GetLength() > 0) {
                value.CopyFrom(own);
            } else {
                value.Assign(defaults, length);
            }
            WriteSubpacket(area, type, value);
        }

        private static void WriteSubpacket(TextBuffer2 area, int type, TextBuffer2 value) {
            int length = value.GetLength() + 1;
            if (length < 192) {
                PgpPacket.WriteLength(area, length, 1);
            } else if (length < 8384) {
                PgpPacket.WriteLength(area, ((length - 192) >> 8) + 192, 1);
                PgpPacket.WriteLength(area, (length - 192) & 255, 1);
            } else {
                PgpPacket.WriteLength(area, 255, 1);
                PgpPacket.WriteLength(area, length, 4);
            }
            PgpPacket.WriteLength(area, type, 1);
            area.Append(value.ToArray(), value.GetLength());
        }

        private void ReadSubpackets(byte[] area, int length) {
            int index = 0;
            while (index < length) {
                int size = area[index++] & 255;
                if (size >= 192 && size < 255) {
                    size = ((size - 192) << 8) + (area[index++] & 255) + 192;
                } else if (size == 255) {
                    size = PgpUtil.ComputeCrc(area, index, 4);
                    index += 4;
                }
                if (size < 1 || index + size > length) {
                    throw new ConnectionException(105, PgpUtil.GetPacketErrorMessage(105));
                }
                int type = area[index] & 127;
                int start = index + 1;
                int count = size - 1;
                switch (type) {
                case 2:
                    creationTime = (long)PgpUtil.ComputeCrc(area, start, 4) * 1000L;
                    break;
                case 4:
                    exportable = area[start] != 0;
                    break;
                case 9:
                    keyExpiration = PgpUtil.ComputeCrc(area, start, 4);
                    break;
                case 11:
                    preferredSymmetric.Assign(EncodingHelper.SliceBytes(area, start, count), count);
                    break;
                case 12:
                    sensitive = (area[start] & 0x40) != 0;
                    revocationKey.Assign(EncodingHelper.SliceBytes(area, start + 1, count - 1), count - 1);
                    break;
                case 16:
                    issuer.Assign(EncodingHelper.SliceBytes(area, start, 8), 8);
                    break;
                case 21:
                    preferredHash.Assign(EncodingHelper.SliceBytes(area, start, count), count);
                    break;
                case 22:
                    preferredCompression.Assign(EncodingHelper.SliceBytes(area, start, count), count);
                    break;
                case 25:
                    primaryUserId = area[start] != 0;
                    break;
                case 27:
                    keyFlags = count > 0 ? area[start] & 255 : 0;
                    break;
                case 29:
                    revocationCode = area[start] & 255;
                    revocationReason = EncodingHelper.DecodeAsciiRange(area, start + 1, count - 1);
                    break;
                case 30:
                    features = count > 0 ? area[start] & 255 : 0;
                    break;
                }
                index += size;
            }
        }

        #endregion

        #region Read and write

        protected internal override void WriteBody(TextBuffer2 output) {
            if (version < 4) {
                PgpPacket.WriteLength(output, version, 1);
                PgpPacket.WriteLength(output, 5, 1);
                PgpPacket.WriteLength(output, signatureType, 1);
                PgpPacket.WriteTimestamp(output, creationTime);
                PgpPacket.WriteFixed8(output, issuer.ToArray(), issuer.GetLength());
                PgpPacket.WriteLength(output, publicKeyAlgorithm, 1);
                PgpPacket.WriteLength(output, hashAlgorithm, 1);
            } else {
                TextBuffer2 area = GetHashedArea();
                PgpPacket.WriteLength(output, version, 1);
                PgpPacket.WriteLength(output, signatureType, 1);
                PgpPacket.WriteLength(output, publicKeyAlgorithm, 1);
                PgpPacket.WriteLength(output, hashAlgorithm, 1);
                PgpPacket.WriteLength(output, area.GetLength(), 2);
                output.Append(area.ToArray(), area.GetLength());
                TextBuffer2 unhashed = new TextBuffer2();
                if (issuer.GetLength() == 8) {
                    WriteSubpacket(unhashed, 16, issuer);
                }
                PgpPacket.WriteLength(output, unhashed.GetLength(), 2);
                output.Append(unhashed.ToArray(), unhashed.GetLength());
            }
            if (leftBits.GetLength() != 2) {
                throw new ConnectionException(120, PgpUtil.GetPacketErrorMessage(120));
            }
            output.Append(leftBits.ToArray(), 2);
            PgpPacket.WriteMpiSigned(output, firstMpi.ToArray(), firstMpi.GetLength());
            if (publicKeyAlgorithm == Dsa) {
                PgpPacket.WriteMpiSigned(output, secondMpi.ToArray(), secondMpi.GetLength());
            }
        }

        protected internal override void ParseBody() {
            version = ReadLength(1);
            issuer.Clear();
            revocationKey.Clear();
            preferredSymmetric.Clear();
            preferredHash.Clear();
            preferredCompression.Clear();
            keyFlags = 0;
            keyExpiration = 0;
            features = 0;
            primaryUserId = false;
            exportable = true;
            sensitive = false;
            revocationCode = -1;
            revocationReason = null;
            if (version < 4) {
                if (ReadLength(1) != 5) {
                    throw new ConnectionException(105, PgpUtil.GetPacketErrorMessage(105));
                }
                signatureType = ReadLength(1);
                creationTime = ReadTimestamp();
                ReadEightBytes(issuer);
                publicKeyAlgorithm = ReadLength(1);
                hashAlgorithm = ReadLength(1);
                hashedArea = null;
            } else {
                signatureType = ReadLength(1);
                publicKeyAlgorithm = ReadLength(1);
                hashAlgorithm = ReadLength(1);
                hashedArea = new TextBuffer2();
                ReadInto(hashedArea, ReadLength(2));
                ReadSubpackets(hashedArea.ToArray(), hashedArea.GetLength());
                TextBuffer2 unhashed = new TextBuffer2();
                ReadInto(unhashed, ReadLength(2));
                ReadSubpackets(unhashed.ToArray(), unhashed.GetLength());
            }
            leftBits.Clear();
            ReadInto(leftBits, 2);
            firstMpi.Clear();
            secondMpi.Clear();
            WriteNew(firstMpi);
            if (publicKeyAlgorithm == Dsa) {
                WriteNew(secondMpi);
            }
        }

        public override string ToString() {
            base.ToString();
            Builder.Append("\r\n\tversion: ");
            Builder.Append(version.ToString());
            Builder.Append("\r\n\tsignature type: ");
            Builder.Append(PgpUtil.GetSignatureTypeName(GetSignatureType()));
            Builder.Append("\r\n\tpublic-key algorithm: ");
            Builder.Append(PgpUtil.GetPublicKeyAlgorithmName(GetPublicKeyAlgorithm()));
            Builder.Append("\r\n\thash algorithm: ");
            Builder.Append(PgpUtil.GetHashAlgorithmName(GetHashAlgorithm()));
            Builder.Append("\r\n\tissuer: ");
            PgpUtil.AppendBase64(issuer.ToArray(), issuer.GetLength(), Builder);
            string ret = Builder.GetText();
            return ret;
        }

        #endregion
    }
}
