/*
 * Models one OpenPGP key ring entry: a user ID with its self-signature and certifications
 * (PgpKey2), a subkey with its binding and extra signatures (PgpSubkey), a user attribute packet
 * with its signatures (PgpUserId), and a revocation signature with the key packet it covers
 * (PgpRevocation). Each class copies packets it is given by feeding their bytes (ToByteArray,
 * GetLength) into objects it owns. Three of the classes track a verification status: 1 unchecked,
 * 2 verified, 4 when KeyRingIo.H is true for the signature; PgpRevocation adds 0. Their verify
 * methods return at once for 2 or 4. CollectSignatures methods append into a caller's ElementList.
 * PgpConstants2 supplies the tag and algorithm numbers and the default preference tables that
 * PgpKey2 falls back to.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using lCP;

namespace QuadeRix
{
    /// <summary>
    /// Numeric codes for packets, subpackets, signature types, algorithms and flags, plus the
    /// default preference tables. The Preferred* arrays are public static fields without readonly,
    /// so any write to them changes the defaults that every PgpKey2 hands out afterwards.
    /// </summary>
    internal sealed class PgpConstants2
    {
        /// <summary>
        /// Forty-two codes, 100 through 141, each equal to the number in its own name.
        /// </summary>
        public const int ErrorCode100 = 100;
        public const int ErrorCode101 = 101;
        public const int ErrorCode102 = 102;
        public const int ErrorCode103 = 103;
        public const int ErrorCode104 = 104;
        public const int ErrorCode105 = 105;
        public const int ErrorCode106 = 106;
        public const int ErrorCode107 = 107;
        public const int ErrorCode108 = 108;
        public const int ErrorCode109 = 109;
        public const int ErrorCode110 = 110;
        public const int ErrorCode111 = 111;
        public const int ErrorCode112 = 112;
        public const int ErrorCode113 = 113;
        public const int ErrorCode114 = 114;
        public const int ErrorCode115 = 115;
        public const int ErrorCode116 = 116;
        public const int ErrorCode117 = 117;
        public const int ErrorCode118 = 118;
        public const int ErrorCode119 = 119;
        public const int ErrorCode120 = 120;
        public const int ErrorCode121 = 121;
        public const int ErrorCode122 = 122;
        public const int ErrorCode123 = 123;
        public const int ErrorCode124 = 124;
        public const int ErrorCode125 = 125;
        public const int ErrorCode126 = 126;
        public const int ErrorCode127 = 127;
        public const int ErrorCode128 = 128;
        public const int ErrorCode129 = 129;
        public const int ErrorCode130 = 130;
        public const int ErrorCode131 = 131;
        public const int ErrorCode132 = 132;
        public const int ErrorCode133 = 133;
        public const int ErrorCode134 = 134;
        public const int ErrorCode135 = 135;
        public const int ErrorCode136 = 136;
        public const int ErrorCode137 = 137;
        public const int ErrorCode138 = 138;
        public const int ErrorCode139 = 139;
        public const int ErrorCode140 = 140;
        public const int ErrorCode141 = 141;
        public const string ProductName = "BribeNex! OpenPGP v9.0";
        public const int DefaultOptions = 0;
        /// <summary>
        /// .NET custom format: two-digit day, abbreviated month name, four-digit year, then 24-hour
        /// hours, minutes and seconds, separated by dashes and a space.
        /// </summary>
        public const string DateFormat = "dd-MMM-yyyy HH:mm:ss";
        public const string Wildcard = "*";
        /// <summary>
        /// Default file names for the public and the secret keyring.
        /// </summary>
        public const string PublicKeyringFile = "pubring.gpg";
        public const string SecretKeyringFile = "secring.gpg";
        /// <summary>
        /// Packet tag numbers. PgpSubkey.SetKeyPacket and CopyTo test GetTag() against 7, the value
        /// of TagSecretSubkey, to tell secret subkeys from public ones.
        /// </summary>
        public const int TagReserved = 0;
        public const int TagPublicKeyEncryptedSessionKey = 1;
        public const int TagSignature = 2;
        public const int TagSymmetricKeyEncryptedSessionKey = 3;
        public const int TagOnePassSignature = 4;
        public const int TagSecretKey = 5;
        public const int TagPublicKey = 6;
        public const int TagSecretSubkey = 7;
        public const int TagCompressedData = 8;
        public const int TagSymmetricallyEncryptedData = 9;
        public const int TagMarker = 10;
        public const int TagLiteralData = 11;
        public const int TagTrust = 12;
        public const int TagUserId = 13;
        public const int TagPublicSubkey = 14;
        public const int TagUserAttribute = 17;
        public const int TagIntegrityProtectedData = 18;
        public const int TagModificationDetectionCode = 19;
        public const int TagAeadEncryptedData = 20;
        /// <summary>
        /// Signature subpacket type numbers; values such as 1, 8, 13 to 15 and 17 to 19 have no
        /// constant here.
        /// </summary>
        public const int SubpacketReserved = 0;
        public const int SubpacketCreationTime = 2;
        public const int SubpacketExpirationTime = 3;
        public const int SubpacketExportable = 4;
        public const int SubpacketTrustSignature = 5;
        public const int SubpacketRegularExpression = 6;
        public const int SubpacketRevocable = 7;
        public const int SubpacketKeyExpirationTime = 9;
        public const int SubpacketPlaceholder = 10;
        public const int SubpacketPreferredSymmetric = 11;
        public const int SubpacketRevocationKey = 12;
        public const int SubpacketIssuer = 16;
        public const int SubpacketNotationData = 20;
        public const int SubpacketPreferredHash = 21;
        public const int SubpacketPreferredCompression = 22;
        public const int SubpacketKeyServerPreferences = 23;
        public const int SubpacketPreferredKeyServer = 24;
        public const int SubpacketPrimaryUserId = 25;
        public const int SubpacketPolicyUri = 26;
        public const int SubpacketKeyFlags = 27;
        public const int SubpacketSignerUserId = 28;
        public const int SubpacketRevocationReason = 29;
        public const int SubpacketFeatures = 30;
        public const int SubpacketSignatureTarget = 31;
        public const int SubpacketEmbeddedSignature = 32;
        /// <summary>
        /// Signature type numbers. SignUserId writes 19, PgpRevocation.IsKeyRevocation tests 32,
        /// PgpSubkey.IsRevoked tests 40, and PgpRevocation.GetSignatureType falls back to 31.
        /// </summary>
        public const int SignatureBinary = 0;
        public const int SignatureText = 1;
        public const int SignatureStandalone = 2;
        public const int SignatureGenericCertification = 16;
        public const int SignaturePersonaCertification = 17;
        public const int SignatureCasualCertification = 18;
        public const int SignaturePositiveCertification = 19;
        public const int SignatureSubkeyBinding = 24;
        public const int SignaturePrimaryKeyBinding = 25;
        public const int SignatureDirectKey = 31;
        public const int SignatureKeyRevocation = 32;
        public const int SignatureSubkeyRevocation = 40;
        public const int SignatureCertificationRevocation = 48;
        public const int SignatureTimestamp = 64;
        public const int SignatureThirdPartyConfirmation = 80;
        /// <summary>
        /// Hash algorithm ids. The value 2 is also the fallback that PgpKey2.GetHashAlgorithm and
        /// PgpRevocation.GetHashAlgorithm return.
        /// </summary>
        public const byte HashMd5 = 1;
        public const byte HashSha1 = 2;
        public const byte HashRipemd160 = 3;
        public const byte HashSha256 = 8;
        public const byte HashSha384 = 9;
        public const byte HashSha512 = 10;
        public const byte HashSha224 = 11;
        /// <summary>
        /// Equals the seven entries of PreferredHashAlgorithms; GetPreferredHashAlgorithms passes
        /// the literal 7, so both must change together.
        /// </summary>
        public const int HashAlgorithmCount = 7;
        /// <summary>
        /// Public-key algorithm ids; 1 is the fallback the GetOsMajorVersion and
        /// GetPublicKeyAlgorithm getters return.
        /// </summary>
        public const byte PublicKeyRsa = 1;
        public const byte PublicKeyRsaEncryptOnly = 2;
        public const byte PublicKeyRsaSignOnly = 3;
        public const byte PublicKeyElGamal = 16;
        public const byte PublicKeyDsa = 17;
        public const byte PublicKeyUnknown = 255;
        /// <summary>
        /// Equals the three entries of PreferredAeadAlgorithms.
        /// </summary>
        public const int PublicKeyAlgorithmCount = 3;
        public const byte SymmetricPlaintext = 0;
        public const byte SymmetricIdea = 1;
        public const byte SymmetricTripleDes = 2;
        public const byte SymmetricCast5 = 3;
        public const byte SymmetricBlowfish = 4;
        public const byte SymmetricAes128 = 7;
        public const byte SymmetricAes192 = 8;
        public const byte SymmetricAes256 = 9;
        public const byte SymmetricTwofish = 10;
        /// <summary>
        /// Equals the eight entries of PreferredSymmetricAlgorithms and the literal 8 passed in
        /// GetPreferredSymmetricAlgorithms.
        /// </summary>
        public const int SymmetricAlgorithmCount = 8;
        public const byte CompressionNone = 0;
        public const byte CompressionZip = 1;
        public const byte CompressionZlib = 2;
        public const byte CompressionBzip2 = 3;
        /// <summary>
        /// Equals the four entries of PreferredCompressionAlgorithms and the literal 4 passed in
        /// GetPreferredCompressionAlgorithms.
        /// </summary>
        public const int CompressionAlgorithmCount = 4;
        /// <summary>
        /// Key flags are single bits, so they combine with OR. SignUserId sets 15 = 1 + 2 + 4 + 8,
        /// which is Certify, Sign and both encrypt bits.
        /// </summary>
        public const int KeyFlagCertify = 1;
        public const int KeyFlagSign = 2;
        public const int KeyFlagEncryptCommunications = 4;
        public const int KeyFlagEncryptStorage = 8;
        /// <summary>
        /// A combined mask: 4 | 8 = 12, covering both encryption bits.
        /// </summary>
        public const int KeyFlagEncrypt = 12;
        public const int KeyFlagSplit = 16;
        public const int KeyFlagAuthenticate = 32;
        /// <summary>
        /// Bit 7; bit 6 (64) has no constant.
        /// </summary>
        public const int KeyFlagGroup = 128;
        public const int LiteralBinary = 98;
        public const int LiteralText = 116;
        public const int LiteralUtf8 = 117;
        public const int LiteralLocal = 108;
        /// <summary>
        /// KeyIdLength matches the literal 8 that the issuer key ID comparisons and conversions
        /// below pass.
        /// </summary>
        public const int ShortKeyIdLength = 4;
        public const int KeyIdLength = 8;
        public const int FingerprintLength = 20;
        /// <summary>
        /// 131072 is 1 &lt;&lt; 17, matching BufferSizeShift. MaxBufferSize is 12 × 131072 =
        /// 1572864, and ChunkSize equals BufferSize.
        /// </summary>
        public const int BufferSize = 131072;
        public const int MaxBufferSize = 1572864;
        public const int BufferSizeShift = 17;
        public const int ChunkSize = 131072;
        public const int Option0 = 0;
        public const int Option1 = 1;
        public const int Option2 = 2;
        public const int Option3 = 3;
        public const int Option4 = 4;
        public const int Crc24Init = 11994318;
        public const int SwitchOff = 0;
        public const int SwitchOn = 1;
        public const int ModeA0 = 0;
        public const int ModeA1 = 1;
        public const int ModeA2 = 2;
        public const int ModeA3 = 3;
        /// <summary>
        /// Revocation reason codes; PgpRevocation.GetFrameworkLabel returns the code a revocation
        /// signature carries.
        /// </summary>
        public const int RevocationNoReason = 0;
        public const int RevocationKeySuperseded = 1;
        public const int RevocationKeyCompromised = 2;
        public const int RevocationKeyRetired = 3;
        public const int RevocationUserIdInvalid = 32;
        public const int ModeB0 = 0;
        public const int ModeB1 = 1;
        public const int ModeB2 = 2;
        public const int ModeB3 = 3;
        public const int ModeC0 = 0;
        public const int ModeC1 = 1;
        public const int ModeC2 = 2;

        /// <summary>
        /// Fallback hash list that PgpKey2 hands out when KeyRingIo.H is true for its
        /// self-signature. Entry 0 is also the hash algorithm SignUserId sets on a fresh
        /// self-signature, so reordering this table changes what new signatures use.
        /// </summary>
        public static byte[] PreferredHashAlgorithms = new byte[]
        {
            2,
            8,
            9,
            10,
            11,
            1,
            3
        };

        public static byte[] PreferredAeadAlgorithms = new byte[]
        {
            1,
            16,
            17
        };

        /// <summary>
        /// Fallback symmetric list for GetPreferredSymmetricAlgorithms; its length must stay at the
        /// 8 passed there.
        /// </summary>
        public static byte[] PreferredSymmetricAlgorithms = new byte[]
        {
            3,
            2,
            9,
            8,
            7,
            4,
            10,
            1
        };

        /// <summary>
        /// Fallback compression list for GetPreferredCompressionAlgorithms; its length must stay at
        /// the 4 passed there.
        /// </summary>
        public static byte[] PreferredCompressionAlgorithms = new byte[]
        {
            1,
            2,
            3,
            0
        };
    }

    /// <summary>
    /// One user ID of a key. It holds the user ID packet, its self-signature (signature), and
    /// third-party certifications. Certifications are kept in three parallel lists: packets in
    /// state.Certifications, trust bytes in trustLevels, and texts in state.CertificationTexts. An index is valid only while all
    /// three stay the same length. state.Status is a verification status: 1 is unchecked, 2 is verified
    /// or newly signed, and 4 means there was no self-signature to check.
    /// </summary>
    internal sealed class PgpKey2 : EdiNodeBase, ICloneable
    {
        /// <summary>
        /// Self-signature over the user ID. It is created in the constructor and never replaced,
        /// only refilled by SetSignature. The getters below ask KeyRingIo.H before reading it.
        /// </summary>
        private PgpVerifierKey signature;
        /// <summary>
        /// One trust byte per certification, at the same index as state.Certifications.
        /// </summary>
        private TextBuffer2 trustLevels;
        /// <summary>
        /// Holds the user ID packet, the certification and text lists, the reusable key ID text
        /// buffer and the status.
        /// </summary>
        private UserIdState state;
        /// <summary>
        /// A new user ID starts with status 1 and a reset self-signature, so the getters use their
        /// fallback values until a signature is fed in.
        /// </summary>
        public PgpKey2()
        {
            this.state = new UserIdState();
            KeyInfo2 userId = new KeyMaterial();
            this.state.Packet = (KeyMaterial)userId;
            this.signature = new PgpVerifierKey();
            this.state.Certifications = new ElementList();
            this.trustLevels = new TextBuffer2();
            this.state.CertificationTexts = new StringList();
            this.state.KeyIdBuffer = new TextBuffer2();
            this.state.Status = 1;
            this.signature.Reset();
        }

        /// <summary>
        /// Copies the bytes into the packet this object already owns rather than keeping the
        /// caller's object. The status returns to 1 so the next VerifySignature checks the new
        /// packet again.
        /// </summary>
        public void SetUserIdPacket(KeyMaterial packet)
        {
            this.state.Packet.Feed(packet.ToByteArray(), packet.GetLength());
            this.state.Status = 1;
        }

        /// <summary>
        /// Returns the packet field itself, so a caller that feeds into it changes this user ID
        /// directly.
        /// </summary>
        public KeyMaterial GetFrameworkLabel()
        {
            KeyInfo2 packet = this.state.Packet;
            return packet as KeyMaterial;
        }

        /// <summary>
        /// The as-cast yields null when b() returns something other than a string.
        /// </summary>
        public string GetUserId()
        {
            IComparable value = this.state.Packet.b();
            return value as string;
        }

        /// <summary>
        /// Returns 0 when KeyRingIo.H is true for the self-signature.
        /// </summary>
        public int GetKeyFlags()
        {
            int value = !KeyRingIo.H(this.signature) ? this.signature.GetKeyFlags() : 0;
            return value;
        }

        /// <summary>
        /// When KeyRingIo.H is false, the self-signature fills the buffer. Otherwise F receives the
        /// eight-entry default table.
        /// </summary>
        public void GetPreferredSymmetricAlgorithms(TextBuffer2 buffer)
        {
            bool flag = KeyRingIo.H(this.signature);
            if (!flag)
            {
                this.signature.GetPreferredSymmetric(buffer);
            }
            else
            {
                buffer.F(PgpConstants2.PreferredSymmetricAlgorithms, 8);
            }
        }

        /// <summary>
        /// Same choice as above, with the seven-entry default hash table as the fallback.
        /// </summary>
        public void GetPreferredHashAlgorithms(TextBuffer2 buffer)
        {
            bool flag = KeyRingIo.H(this.signature);
            if (!flag)
            {
                this.signature.GetPreferredHash(buffer);
            }
            else
            {
                buffer.F(PgpConstants2.PreferredHashAlgorithms, 7);
            }
        }

        /// <summary>
        /// Same choice, with the four-entry default compression table as the fallback.
        /// </summary>
        public void GetPreferredCompressionAlgorithms(TextBuffer2 buffer)
        {
            bool flag = KeyRingIo.H(this.signature);
            if (!flag)
            {
                this.signature.GetPreferredCompression(buffer);
            }
            else
            {
                buffer.F(PgpConstants2.PreferredCompressionAlgorithms, 4);
            }
        }

        /// <summary>
        /// Returns 0 when KeyRingIo.H is true for the self-signature.
        /// </summary>
        public int GetKeyExpirationTime()
        {
            int value = !KeyRingIo.H(this.signature) ? this.signature.GetKeyExpiration() : 0;
            return value;
        }

        /// <summary>
        /// Returns 0 when KeyRingIo.H is true for the self-signature.
        /// </summary>
        public int GetFeatures()
        {
            int value = !KeyRingIo.H(this.signature) ? this.signature.GetFeatures() : 0;
            return value;
        }

        /// <summary>
        /// Like the other getters, this one reads IsPrimaryUserId() only when KeyRingIo.H is false for the
        /// signature. Otherwise it returns false.
        /// </summary>
        public bool IsSignatureFlagSet()
        {
            bool value = !KeyRingIo.H(this.signature) && this.signature.IsPrimaryUserId();
            return value;
        }

        /// <summary>
        /// The status comes from the caller and is not reset, so passing 2 marks the new signature
        /// as verified without VerifySignature ever checking it. Clone relies on this to carry the
        /// status over.
        /// </summary>
        public void SetSignature(PgpVerifierKey source, int status)
        {
            this.state.Status = status;
            this.signature.Feed(source.ToByteArray(), source.GetLength());
        }

        /// <summary>
        /// Appends exactly one entry to each of the three parallel lists, which keeps their indices
        /// aligned. The certification is stored as a new object fed with the source bytes. The
        /// trust is masked to one byte, for example 300 becomes 44 and -1 becomes 255. The text
        /// starts empty.
        /// </summary>
        public void AddCertification(PgpVerifierKey source, int trust)
        {
            PgpVerifierKey copy = new PgpVerifierKey();
            copy.Feed(source.ToByteArray(), source.GetLength());
            SessionHandler.CollectState<System.Collections.ArrayList, object>(this.state.Certifications, copy, 570, 607);
            this.trustLevels.@do((byte)(trust & 255));
            this.state.CertificationTexts.q("");
        }

        /// <summary>
        /// Returns false whenever KeyRingIo.H is true for this signature, even if it is also true
        /// for the other one. Returns true when only the other one matches. Otherwise it compares
        /// creation times strictly, so equal times give false.
        /// </summary>
        public bool IsNewerThan(PgpKey2 other)
        {
            bool result;
            bool flag = KeyRingIo.H(this.signature);
            if (flag)
            {
                result = false;
            }else
            {
                flag = KeyRingIo.H(other.signature);
                if (flag)
                {
                    result = true;
                }else
                {
                    result = ((this.signature.GetCreationTime() > other.signature.GetCreationTime()) ? true : false);
                }
            }
            return result;
        }

        /// <summary>
        /// Appends without clearing the list: the self-signature first (when KeyRingIo.H is false),
        /// then the certifications in the order they were added.
        /// </summary>
        public void CollectSignatures(ElementList list)
        {
            bool flag = KeyRingIo.H(this.signature);
            if (!flag)
            {
                SessionHandler.CollectState<System.Collections.ArrayList, object>(list, this.signature, 50, 87);
            }
            for (int i = 0; i < this.state.Certifications.GetCount(); i++)
            {
                PgpPacket certification = (PgpPacket)this.state.Certifications.GetItem(i);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(list, certification, 446, 475);
            }
        }

        /// <summary>
        /// When KeyRingIo.H is true for the self-signature, it first becomes a type 19 signature
        /// with key flags 15 and hash entry 0 of the default table, and the status is set to 2. An
        /// existing self-signature keeps its type, flags, hash and status. In both cases it is then
        /// re-signed over the user ID packet.
        /// </summary>
        public void SignUserId(SecretKeyPacket secretKey, string passphrase, int flags)
        {
            bool flag = !KeyRingIo.H(this.signature);
            if (!flag)
            {
                this.signature.SetSignatureType(19);
                this.signature.UseSignatureType(19);
                this.signature.SetKeyFlags(15);
                this.signature.SetHashAlgorithm(PgpConstants2.PreferredHashAlgorithms[0]);
                this.state.Status = 2;
            }
            // The parameter named flags is passed as the key expiration value.
            this.signature.SetKeyExpiration(flags);
            this.signature.Certify(secretKey, passphrase, this.state.Packet);
        }

        public bool HasSignature()
        {
            bool value = !KeyRingIo.H(this.signature);
            return value;
        }

        public long GetCreationTime()
        {
            // Falls back to PgpUtil.UnixTimeNow() when there is no self-signature.
            long value = !KeyRingIo.H(this.signature) ? this.signature.GetCreationTime() : PgpUtil.UnixTimeNow();
            return value;
        }

        /// <summary>
        /// Returns the self-signature's public-key algorithm, or 1 when KeyRingIo.H is true for it.
        /// </summary>
        public int GetOsMajorVersion()
        {
            int value = !KeyRingIo.H(this.signature) ? this.signature.GetPublicKeyAlgorithm() : 1;
            return value;
        }

        /// <summary>
        /// Returns the self-signature's hash algorithm, or 2 when KeyRingIo.H is true for it.
        /// </summary>
        public int GetHashAlgorithm()
        {
            int value = !KeyRingIo.H(this.signature) ? this.signature.GetHashAlgorithm() : 2;
            return value;
        }

        /// <summary>
        /// Returns the certification count, which is the exclusive upper bound for every
        /// index-taking method below.
        /// </summary>
        public int GetLookupText()
        {
            int value = this.state.Certifications.GetCount();
            return value;
        }

        /// <summary>
        /// Checks the index against the certification list and throws code 508 for negative or
        /// too-large values. The certification getters below rely on this check.
        /// </summary>
        public PgpVerifierKey GetCertification(int index)
        {
            bool flag = index < 0 || index >= this.state.Certifications.GetCount();
            if (flag)
            {
                throw new ConnectionException(508, "Invalid index, should not happen!");
            }
            PgpPacket certification = (PgpVerifierKey)this.state.Certifications.GetItem(index);
            return certification as PgpVerifierKey;
        }

        /// <summary>
        /// Checks the index against the trust buffer rather than the certification list;
        /// AddCertification keeps the two lengths equal. The result is always 0 to 255 because a
        /// byte is stored.
        /// </summary>
        public int GetCertificationTrust(int index)
        {
            bool flag = index < 0 || index >= this.trustLevels.GetLength();
            if (flag)
            {
                throw new ConnectionException(508, "Invalid index, should not happen!");
            }
            int result = (int)this.trustLevels.ToArray()[index];
            return result;
        }

        /// <summary>
        /// Masks like AddCertification does, so 256 is stored as 0.
        /// </summary>
        public void SetCertificationTrust(int index, int trust)
        {
            bool flag = index < 0 || index >= this.trustLevels.GetLength();
            if (flag)
            {
                throw new ConnectionException(508, "Invalid index, should not happen!");
            }
            this.trustLevels.I(index, (byte)(trust & 255));
        }

        /// <summary>
        /// Formats the issuer ID as 8 bytes, matching KeyIdLength. The result is built in the
        /// shared state.KeyIdBuffer buffer, which is cleared first.
        /// </summary>
        public string GetCertificationKeyId(int index)
        {
            this.state.KeyIdBuffer.Reset();
            // The shared buffer is already cleared when an invalid index throws code 508 here.
            PgpVerifierKey certification = this.GetCertification(index);
            PgpUtil.AddBase64(certification.GetIssuerKeyId(), 8, this.state.KeyIdBuffer);
            IEnumerable<char> enumerable = this.state.KeyIdBuffer.GetText();
            return enumerable as string;
        }

        /// <summary>
        /// Checks the index against the text list, which AddCertification keeps the same length as
        /// the certifications.
        /// </summary>
        public string GetCertificationText(int index)
        {
            bool flag = index < 0 || index >= this.state.CertificationTexts.S();
            if (flag)
            {
                throw new ConnectionException(508, "Invalid index, should not happen!");
            }
            IComparable comparable = this.state.CertificationTexts.G(index);
            return comparable as string;
        }

        public void SetCertificationText(int index, string text)
        {
            bool flag = index < 0 || index >= this.state.CertificationTexts.S();
            if (flag)
            {
                throw new ConnectionException(508, "Invalid index, should not happen!");
            }
            this.state.CertificationTexts.H(index, text);
        }

        /// <summary>
        /// This and the next three getters read from GetCertification and inherit its 508 check for
        /// bad indices.
        /// </summary>
        public long GetCertificationTime(int index)
        {
            PgpVerifierKey certification = this.GetCertification(index);
            long result = certification.GetCreationTime();
            return result;
        }

        public int GetCertificationType(int index)
        {
            PgpVerifierKey certification = this.GetCertification(index);
            int result = certification.GetSignatureType();
            return result;
        }

        public int GetCertificationPublicKeyAlgorithm(int index)
        {
            PgpVerifierKey certification = this.GetCertification(index);
            int result = certification.GetPublicKeyAlgorithm();
            return result;
        }

        public int GetCertificationHashAlgorithm(int index)
        {
            PgpVerifierKey certification = this.GetCertification(index);
            int result = certification.GetHashAlgorithm();
            return result;
        }

        /// <summary>
        /// Statuses 2 and 4 make this a no-op until SetUserIdPacket or SetSignature changes the
        /// status. The given key checks the self-signature over the user ID packet. A failed check
        /// throws code 119 and leaves the status as it was, so a later call tries again.
        /// </summary>
        public void VerifySignature(KeyPacketBase key)
        {
            bool flag = this.state.Status == 2 || this.state.Status == 4;
            if (!flag)
            {
                flag = KeyRingIo.H(this.signature);
                if (flag)
                {
                    this.state.Status = 4;
                }
                else
                {
                    flag = !this.signature.VerifyCertification(key, this.state.Packet);
                    if (flag)
                    {
                        throw new ConnectionException(119, "UserId signature is not valid!");
                    }
                    this.state.Status = 2;
                }
            }
        }

        /// <summary>
        /// Order matters: SetUserIdPacket sets the status to 1, then SetSignature restores this
        /// object's status. Certifications are refed into new objects, while trust bytes, texts and
        /// the key ID buffer are copied through S and o.
        /// </summary>
        public override object Clone()
        {
            EdiNodeBase clone = new PgpKey2();
            (clone as PgpKey2).SetUserIdPacket(this.state.Packet);
            (clone as PgpKey2).SetSignature(this.signature, this.state.Status);
            for (int i = 0; i < this.state.Certifications.GetCount(); i++)
            {
                PgpVerifierKey copy = new PgpVerifierKey();
                PgpVerifierKey source = (PgpVerifierKey)this.state.Certifications.GetItem(i);
                copy.Feed(source.ToByteArray(), source.GetLength());
                SessionHandler.CollectState<System.Collections.ArrayList, object>((clone as PgpKey2).state.Certifications, copy, 1003, 910);
            }
            (clone as PgpKey2).trustLevels.S(this.trustLevels.ToArray(), this.trustLevels.GetLength());
            for (int i = 0; i < this.state.CertificationTexts.S(); i++)
            {
                (clone as PgpKey2).state.CertificationTexts.o(this.state.CertificationTexts.G(i), this.state.CertificationTexts.T(i));
            }
            (clone as PgpKey2).state.KeyIdBuffer.S(this.state.KeyIdBuffer.ToArray(), this.state.KeyIdBuffer.GetLength());
            object result = clone as PgpKey2;
            return result;
        }
    }

    /// <summary>
    /// Holds one subkey packet, its binding signature in state.channel, further signatures in a
    /// list, and a verification status in state.index that follows the same 1, 2 and 4 scheme as
    /// PgpKey2.
    /// </summary>
    internal sealed class PgpSubkey : EdiNodeBase, ICloneable
    {
        /// <summary>
        /// Null until SetKeyPacket or CopyTo supplies a packet. GetKeyId, GetFingerprint and the
        /// packet getters dereference it, so calling them earlier raises a NullReferenceException.
        /// </summary>
        private KeyPacketBase keyPacket;
        /// <summary>
        /// Signatures besides the binding one. IsRevoked and VerifyBinding scan them.
        /// </summary>
        private ElementList signatures;
        private TextBuffer2 keyIdBuffer;
        /// <summary>
        /// The channel field holds the binding signature, handle is the fingerprint text buffer,
        /// and index is the verification status.
        /// </summary>
        private DbSchemaLoaderBase.ChannelState state;
        public PgpSubkey()
        {
            object binding = new PgpVerifierKey();
            this.state.channel = (PgpVerifierKey)binding;
            this.signatures = new ElementList();
            this.keyIdBuffer = new TextBuffer2();
            this.state.handle = new TextBuffer2();
            this.state.index = 1;
            this.state.channel.Reset();
            this.keyPacket = null;
        }

        /// <summary>
        /// Tag 7 produces a SecretSubkeyPacket; any other tag produces a PgpSignatureV4. Either way
        /// the bytes go into a new object, and the status is not reset.
        /// </summary>
        public void SetKeyPacket(KeyPacketBase packet)
        {
            bool flag = packet.GetTag() == 7;
            if (!flag)
            {
                this.keyPacket = new PgpSignatureV4();
            }else
            {
                this.keyPacket = new SecretSubkeyPacket();
            }
            this.keyPacket.Feed(packet.ToByteArray(), packet.GetLength());
        }

        public KeyPacketBase GetSubkeyPacket()
        {
            PgpPacket packet = this.keyPacket;
            return (KeyPacketBase)packet;
        }

        /// <summary>
        /// Copies the bytes but leaves state.index alone, so after a status of 2 or 4 VerifyBinding
        /// keeps skipping the new signature.
        /// </summary>
        public void SetBindingSignature(PgpVerifierKey source)
        {
            this.state.channel.Feed(source.ToByteArray(), source.GetLength());
        }

        /// <summary>
        /// Reads IsPrimaryUserId from the binding signature without consulting KeyRingIo.H, unlike
        /// PgpKey2.
        /// </summary>
        public bool GetOsMajorVersion()
        {
            bool value = this.state.channel.IsPrimaryUserId();
            return value;
        }

        /// <summary>
        /// Reads the binding signature directly, with no fallback for KeyRingIo.H.
        /// </summary>
        public int GetKeyExpirationTime()
        {
            int value = this.state.channel.GetKeyExpiration();
            return value;
        }

        /// <summary>
        /// Stores the given object without feeding it into a new one, unlike CopyTo and Clone.
        /// </summary>
        public void AddSignature(PgpVerifierKey signature)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(this.signatures, signature, 865, 772);
        }

        /// <summary>
        /// Appends the binding signature first (when KeyRingIo.H is false), then the other
        /// signatures in stored order.
        /// </summary>
        public void CollectSignatures(ElementList list)
        {
            bool flag = KeyRingIo.H(this.state.channel);
            if (!flag)
            {
                SessionHandler.CollectState<System.Collections.ArrayList, object>(list, this.state.channel, 35, 70);
            }
            for (int i = 0; i < this.signatures.GetCount(); i++)
            {
                PgpPacket signature = (PgpVerifierKey)this.signatures.GetItem(i);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(list, signature, 290, 327);
            }
        }

        /// <summary>
        /// Re-signs the binding signature over the subkey packet with the flags argument as its
        /// expiration. Unlike SignUserId, it sets no type, key flags, hash or status.
        /// </summary>
        public void Sign(SecretKeyPacket secretKey, string passphrase, int flags)
        {
            this.state.channel.SetKeyExpiration(flags);
            this.state.channel.Certify(secretKey, passphrase, this.GetSubkeyPacket());
        }

        /// <summary>
        /// The key ID is written into a temporary buffer, then its whole length is passed through
        /// PgpUtil.AddBase64 into keyIdBuffer, which is cleared first.
        /// </summary>
        public string GetKeyId()
        {
            this.keyIdBuffer.Reset();
            object buffer = new TextBuffer2();
            this.keyPacket.WriteKeyId(buffer as TextBuffer2);
            PgpUtil.AddBase64((buffer as TextBuffer2).ToArray(), (buffer as TextBuffer2).GetLength(), this.keyIdBuffer);
            ICloneable cloneable = this.keyIdBuffer.GetText();
            return cloneable as string;
        }

        /// <summary>
        /// Works like GetKeyId, but uses the fingerprint and the state.handle buffer.
        /// </summary>
        public string GetFingerprint()
        {
            this.state.handle.Reset();
            object buffer = new TextBuffer2();
            this.keyPacket.WriteFingerprint(buffer as TextBuffer2);
            PgpUtil.AddBase64((buffer as TextBuffer2).ToArray(), (buffer as TextBuffer2).GetLength(), this.state.handle);
            object obj = this.state.handle.GetText();
            return obj as string;
        }

        public int GetKeyVersion()
        {
            int value = this.keyPacket.GetAlgorithmId();
            return value;
        }

        public int GetKeyAlgorithm()
        {
            int value = this.keyPacket.GetVersionNumber();
            return value;
        }

        /// <summary>
        /// This is the subkey packet's creation time, not the binding signature's.
        /// </summary>
        public long GetDotNetLabelText()
        {
            long value = this.keyPacket.GetCreationTime();
            return value;
        }

        /// <summary>
        /// Returns the binding signature's key flags.
        /// </summary>
        public int GetLookupText()
        {
            int value = this.state.channel.GetKeyFlags();
            return value;
        }

        /// <summary>
        /// Statuses 2 and 4 return at once. When KeyRingIo.H is true for the binding signature, the
        /// status becomes 4. Otherwise each signature whose issuer ID passes D against the given
        /// key's ID is checked over the subkey packet. The first failure throws code 119 and leaves
        /// the status unchanged.
        /// </summary>
        public void VerifyBinding(KeyPacketBase key)
        {
            bool flag = this.state.index == 2 || this.state.index == 4;
            if (!flag)
            {
                flag = KeyRingIo.H(this.state.channel);
                if (flag)
                {
                    this.state.index = 4;
                }else
                {
                    object obj = new TextBuffer2();
                    key.WriteKeyId((TextBuffer2)obj);
                    // The binding signature is verified only when D returns true for its 8-byte
                    // issuer ID; otherwise it is skipped without error.
                    flag = (obj as TextBuffer2).D(this.state.channel.GetIssuerKeyId(), 8);
                    if (flag)
                    {
                        flag = this.state.channel.VerifyCertification(key, this.keyPacket);
                        if (!flag)
                        {
                            throw new ConnectionException(119, "Subkey signature is not valid!");
                        }
                    }
                    for (int i = 0; i < this.signatures.GetCount(); i++)
                    {
                        PgpPacket signature = (PgpVerifierKey)this.signatures.GetItem(i);
                        flag = (obj as TextBuffer2).D((signature as PgpVerifierKey).GetIssuerKeyId(), 8);
                        if (flag)
                        {
                            flag = ((signature as PgpVerifierKey).VerifyCertification(key, this.keyPacket) ? true : false);
                            if (!flag)
                            {
                                throw new ConnectionException(119, "Subkey signature is not valid!");
                            }
                        }
                    }
                    // Reached after the loop finishes, including when D was false for every
                    // signature and none was actually checked.
                    this.state.index = 2;
                }
            }
        }

        /// <summary>
        /// Looks for type 40 among the extra signatures only; the binding signature is not
        /// inspected and nothing is verified. An empty list gives false.
        /// </summary>
        public bool IsRevoked()
        {
            for (int i = 0; i < this.signatures.GetCount(); i++)
            {
                PgpVerifierKey signature = (PgpVerifierKey)this.signatures.GetItem(i);
                bool result = signature.GetSignatureType() == 40;
                if (result)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the target's list first, then appends this object's stored signature objects
        /// themselves, without the Feed copy that CopyTo makes.
        /// </summary>
        public void CopySignaturesTo(PgpSubkey target)
        {
            ElementList targetSignatures = target.signatures;
            ElementList sourceSignatures = this.signatures;
            ListClearer.ClearList<System.Collections.ArrayList>(targetSignatures as ElementList, 'Ǜ', 'ƈ');
            for (int i = 0; i < sourceSignatures.GetCount(); i++)
            {
                SessionHandler.CollectState<System.Collections.ArrayList, object>(targetSignatures as ElementList, (PgpPacket)sourceSignatures.GetItem(i), 181, 208);
            }
        }

        /// <summary>
        /// Passes publicOnly false, so a secret subkey packet stays secret in the clone.
        /// </summary>
        public override object Clone()
        {
            EdiNodeBase clone = new PgpSubkey();
            this.CopyTo(clone as PgpSubkey, false);
            object result = clone as PgpSubkey;
            return result;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct HandleHolder
        {
            internal OlapCubeCommand q;
        }

        /// <summary>
        /// The status is copied first. A null packet leaves the target's packet untouched. The
        /// binding signature is always copied. The extra signatures are refed and appended without
        /// clearing the target's list, so copying into a non-empty target adds to it.
        /// </summary>
        public void CopyTo(PgpSubkey target, bool publicOnly)
        {
            target.state.index = this.state.index;
            bool flag = this.keyPacket == null;
            if (!flag)
            {
                // True only for a secret subkey (tag 7) with publicOnly false. Publishing a tag 7
                // packet, or any other tag, takes the public branch.
                flag = (!publicOnly && this.keyPacket.GetTag() == 7) ? true : false;
                if (!flag)
                {
                    object obj = new PgpSignatureV4();
                    (obj as PgpSignatureV4).Feed(this.keyPacket.ToByteArray(), this.keyPacket.GetPublicLength());
                    target.SetKeyPacket((KeyPacketBase)(obj as PgpSignatureV4));
                }else
                {
                    target.SetKeyPacket(this.keyPacket);
                }
            }
            target.SetBindingSignature(this.state.channel);
            for (int i = 0; i < this.signatures.GetCount(); i++)
            {
                PgpVerifierKey copy = new PgpVerifierKey();
                PgpVerifierKey source = (PgpVerifierKey)this.signatures.GetItem(i);
                copy.Feed(source.ToByteArray(), source.GetLength());
                SessionHandler.CollectState<System.Collections.ArrayList, object>(target.signatures, copy, 170, 207);
            }
        }
    }


    /// <summary>
    /// Holds one AttributeData packet in context.Handler and the signatures over it. It has no
    /// status or verification of its own.
    /// </summary>
    internal sealed class PgpUserId : EdiNodeBase, ICloneable
    {
        private ElementList signatures;
        private RecordTypes.RecordContext context;
        public PgpUserId()
        {
            this.context = new RecordTypes.RecordContext();
            object packet = new AttributeData();
            this.context.Handler = (AttributeData)packet;
            this.signatures = new ElementList();
            this.context.Handler.Reset();
        }

        /// <summary>
        /// Copies the bytes into the packet this object owns.
        /// </summary>
        internal void SetUserIdPacket(AttributeData packet)
        {
            ((PgpPacket)this.context.Handler).Feed(packet.ToByteArray(), packet.GetLength());
        }

        /// <summary>
        /// Returns the internal packet field.
        /// </summary>
        public AttributeData GetUserIdPacket()
        {
            PgpPacket packet = this.context.Handler;
            return (AttributeData)packet;
        }

        /// <summary>
        /// Stores the given object without feeding it into a new one; Clone is where copies are
        /// made.
        /// </summary>
        public void AddSignature(PgpVerifierKey signature)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(this.signatures, signature, 208, 181);
        }

        /// <summary>
        /// Appends every stored signature in order, without clearing the caller's list.
        /// </summary>
        public void CollectSignatures(ElementList list)
        {
            for (int i = 0; i < this.signatures.GetCount(); i++)
            {
                PgpPacket signature = (PgpPacket)this.signatures.GetItem(i);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(list, signature, 803, 838);
            }
        }

        /// <summary>
        /// Copies the packet bytes and feeds each signature into a new PgpVerifierKey.
        /// </summary>
        public override object Clone()
        {
            object clone = new PgpUserId();
            (clone as PgpUserId).SetUserIdPacket(this.context.Handler);
            for (int i = 0; i < this.signatures.GetCount(); i++)
            {
                PgpVerifierKey copy = new PgpVerifierKey();
                PgpVerifierKey source = (PgpVerifierKey)this.signatures.GetItem(i);
                copy.Feed(source.ToByteArray(), source.GetLength());
                SessionHandler.CollectState<System.Collections.ArrayList, object>((clone as PgpUserId).signatures, copy, 806, 835);
            }
            object result = clone as PgpUserId;
            return result;
        }
    }


    /// <summary>
    /// Holds a revocation signature and, in attributes.Attribute, the key packet it is checked
    /// over.
    /// </summary>
    internal sealed class PgpRevocation : EdiNodeBase, ICloneable
    {
        private PgpVerifierKey signature;
        /// <summary>
        /// 1 means unchecked, 2 verified, 4 when KeyRingIo.H was true for the signature, and 0 when
        /// D did not match the issuer of the key tried.
        /// </summary>
        private int status;
        private TextBuffer2 issuerBuffer;
        /// <summary>
        /// Attribute is the key packet that Verify checks the signature over; Values is the text
        /// buffer that GetDotNetLabelText reuses.
        /// </summary>
        private Pkcs12AttributeSet.AttributeState attributes;
        /// <summary>
        /// Attribute starts as a reset base packet and stays that way until Initialize receives a
        /// non-null key.
        /// </summary>
        public PgpRevocation()
        {
            this.attributes = new Pkcs12AttributeSet.AttributeState();
            this.attributes.Attribute = new KeyPacketBase();
            this.signature = new PgpVerifierKey();
            this.attributes.Values = new TextBuffer2();
            this.issuerBuffer = new TextBuffer2();
            this.status = 1;
            this.signature.Reset();
            this.attributes.Attribute.Reset();
        }

        /// <summary>
        /// A null key keeps the current Attribute bytes. The signature bytes are always copied, and
        /// the status goes back to 1.
        /// </summary>
        internal void Initialize(KeyPacketBase key, PgpVerifierKey source)
        {
            bool flag = key != null;
            if (flag)
            {
                this.attributes.Attribute.Feed(key.ToByteArray(), key.GetLength());
            }
            this.signature.Feed(source.ToByteArray(), source.GetLength());
            this.status = 1;
        }

        /// <summary>
        /// Tests for type 32 without consulting KeyRingIo.H; the int is widened to long for the
        /// comparison.
        /// </summary>
        public bool IsKeyRevocation()
        {
            bool value = this.signature.GetSignatureType() == 32L;
            return value;
        }

        public PgpVerifierKey GetSignature()
        {
            object value = this.signature;
            return (PgpVerifierKey)value;
        }

        public KeyPacketBase GetRevocationKey()
        {
            object value = this.attributes.Attribute;
            return value as KeyPacketBase;
        }

        /// <summary>
        /// Falls back to the current time when KeyRingIo.H is true for the signature.
        /// </summary>
        public long GetCreationTime()
        {
            long value = !KeyRingIo.H(this.signature) ? this.signature.GetCreationTime() : PgpUtil.UnixTimeNow();
            return value;
        }

        public int GetPublicKeyAlgorithm()
        {
            int value = !KeyRingIo.H(this.signature) ? this.signature.GetPublicKeyAlgorithm() : 1;
            return value;
        }

        public int GetHashAlgorithm()
        {
            int value = !KeyRingIo.H(this.signature) ? this.signature.GetHashAlgorithm() : 2;
            return value;
        }

        /// <summary>
        /// Falls back to 31 when KeyRingIo.H is true for the signature.
        /// </summary>
        public int GetSignatureType()
        {
            int value = !KeyRingIo.H(this.signature) ? this.signature.GetSignatureType() : 31;
            return value;
        }

        /// <summary>
        /// The signature's revocation key goes into a temporary buffer through P, then through
        /// PgpUtil.AddBase64 into attributes.Values, which is cleared first.
        /// </summary>
        public string GetDotNetLabelText()
        {
            this.attributes.Values.Reset();
            object buffer = new TextBuffer2();
            (buffer as TextBuffer2).P(this.signature.GetRevocationKey());
            PgpUtil.AddBase64((buffer as TextBuffer2).ToArray(), (buffer as TextBuffer2).GetLength(), this.attributes.Values);
            IComparable comparable = this.attributes.Values.GetText();
            return comparable as string;
        }

        public int GetRevocationState()
        {
            int value = this.status;
            return value;
        }

        /// <summary>
        /// Lets the caller set any status; Clone uses it after Initialize has reset the status to
        /// 1.
        /// </summary>
        public void SetRevocationState(int value)
        {
            this.status = value;
        }

        /// <summary>
        /// Clears issuerBuffer and converts the signature's 8-byte issuer ID into it.
        /// </summary>
        public string GetIssuerKeyId()
        {
            this.issuerBuffer.Reset();
            PgpUtil.AddBase64(this.signature.GetIssuerKeyId(), 8, this.issuerBuffer);
            object obj = this.issuerBuffer.GetText();
            return obj as string;
        }

        /// <summary>
        /// Returns the signature's revocation code, one of the Revocation* values.
        /// </summary>
        public int GetFrameworkLabel()
        {
            int value = this.signature.GetRevocationCode();
            return value;
        }

        /// <summary>
        /// Appends to the caller's buffer without clearing it.
        /// </summary>
        public void GetRevocationReason(TextBuffer2 buffer)
        {
            buffer.Append(this.signature.GetRevocationReason());
        }

        /// <summary>
        /// Strictly later only; equal times give false. KeyRingIo.H is not consulted.
        /// </summary>
        public bool IsCreatedAfter(long time)
        {
            bool flag = this.signature.GetCreationTime() > time;
            return flag;
        }

        /// <summary>
        /// Statuses 2 and 4 return at once. When KeyRingIo.H is true, the status becomes 4.
        /// Otherwise the signature is checked over Attribute, but only when D matches its issuer ID
        /// with the given key's ID.
        /// </summary>
        public void Verify(KeyPacketBase key)
        {
            bool flag = this.status == 2 || this.status == 4;
            if (!flag)
            {
                flag = KeyRingIo.H(this.signature);
                if (flag)
                {
                    this.status = 4;
                }else
                {
                    object obj = new TextBuffer2();
                    key.WriteKeyId((TextBuffer2)obj);
                    // Flag is true when D fails. That case sets status 0 rather than throwing, and
                    // since 0 is not skipped, a later call with another key tries again.
                    flag = !(obj as TextBuffer2).D(this.signature.GetIssuerKeyId(), 8);
                    if (!flag)
                    {
                        flag = this.signature.VerifyCertification(key, this.attributes.Attribute);
                        if (!flag)
                        {
                            throw new ConnectionException(119, "Revocation signature is not valid!");
                        }
                        this.status = 2;
                    }else
                    {
                        this.status = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Initialize resets the status to 1, so SetRevocationState must follow it. The text
        /// buffers are not copied, but their getters clear and refill them on demand.
        /// </summary>
        public override object Clone()
        {
            EdiNodeBase clone = new PgpRevocation();
            (clone as PgpRevocation).Initialize(this.attributes.Attribute, this.signature);
            (clone as PgpRevocation).SetRevocationState(this.status);
            object result = clone as PgpRevocation;
            return result;
        }
    }
}
