/*
 * Reads PEM text, raw certificate bytes or SSH key data into a list of certificate entries plus at
 * most one key, then answers lookups against them. Load hands the data to ParseStoreData, which
 * fills entries, key and publicBlob; every later call only reads those fields, so Load must run
 * first. FindCertificate, GetPublicKey and ExportPublicKey pick an entry by name or exact encoding
 * and build metadata, key objects or PEM text from it, falling back to the stored key where the
 * code allows. The name-building, date, serial and algorithm helpers turn parsed certificate
 * fields into strings for these results. The members that create, change, delete or import
 * entries, or work with handles, each throw error 702.
 */
using System;
using System.Collections;

namespace EltaFen
{
    internal class CertificateStore : ConnectionBase, ICertificateStore
    {
        /// <summary>
        /// The last key parsed by ParseStoreData; each later key block replaces it. Null when the
        /// data held only certificates.
        /// </summary>
        protected internal KeyImportBase key = null;
        protected internal string storeName = "";
        protected internal string keyLabel = "";
        /// <summary>
        /// Every certificate parsed from the data, in the order its blocks appear; all name
        /// searches walk this list from the start.
        /// </summary>
        protected internal ObjectList entries = new ObjectList();
        /// <summary>
        /// Set by FindCertificate to the GetIssuer string of the certificate it returns.
        /// </summary>
        protected internal string subjectName = "";
        protected internal int encoding = 0;
        /// <summary>
        /// Holds the payload of the last metadata built by FindCertificate.
        /// </summary>
        protected internal byte[] output = TextProcessorBase.EmptyBytes;
        protected internal byte[] privateData = TextProcessorBase.EmptyBytes;
        /// <summary>
        /// Non-empty only when a public key was read: the whole PEM block text for a PUBLIC block,
        /// or the SSH key bytes in the unmatched format 10 path. Its presence makes FindCertificate
        /// describe the key instead of any certificate.
        /// </summary>
        protected internal byte[] publicBlob = TextProcessorBase.EmptyBytes;

        protected internal CertificateStore() : base(new Object()) { }
        /// <summary>
        /// A name of "*" is stored as an empty store name.
        /// </summary>
        public void SetStoreName(String name) {
            this.storeName = CertificateCodec.NullToEmptyText(name);
            if (S3FileService.S3Location.StringEquals(storeName, "*", 258, 376)) { this.storeName = ""; }
        }
        /// <summary>
        /// The label also serves as the password for decrypting keys, and whether it is empty
        /// decides whether an unlabeled block counts as PRIVATE or PUBLIC.
        /// </summary>
        public virtual void Load(int format, byte[] data, String label) {
            this.keyLabel = label;
            this.encoding = format;
            ParseStoreData(format, data);
        }
        public virtual void Reset() {}
        /// <summary>
        /// Format 6 and 8 data, and format 10 data for which FileHelper.Y accepts the text, pass
        /// through PemKeyCodec.Q first; the result replaces both the bytes and the text. The text
        /// is then searched for PEM blocks: each CERTIFICATE block becomes an entry and any other
        /// block becomes the key. With no block, format 8 or 9 data is parsed as one certificate
        /// and format 10 data as an SSH public key; every other format ends in an error.
        /// </summary>
        private void ParseStoreData(int format, byte[] rawData) {
            string text = CertificateCodec.DecodeDefaultText(rawData);
            bool needsDecode = format == 6 || format == 8 || (format == 10 && FileHelper.Y(text));
            if (needsDecode) {
                rawData = PemKeyCodec.Q(text);
                text = CertificateCodec.DecodeDefaultText(rawData);
            }
            MatchReader match = (MatchReader)PemKeyCodec.PemBlockRegex.X(text);
            if (match.HasMatch()) {
                // The do-while handles the first match before MoveNext, so a single block is
                // processed once; the continue below still runs MoveNext through the loop
                // condition.
                do {
                    string block = match.GetGroupValue(0);
                    string label = match.GetGroupValue(3);
                    string keyType = match.GetGroupValue(5);
                    string visibility = match.GetGroupValue(7);
                    string headers = match.GetGroupValue(8);
                    string body = match.GetGroupValue(9);
                    // With no label, formats 6 to 9 fail and format 10 builds its key type from
                    // "SSH2 " plus the visibility group. For example a format 10 block whose
                    // visibility group is "PUBLIC" gets key type "SSH2 PUBLIC". Visibility is then
                    // replaced by PRIVATE when a load label was given and by PUBLIC otherwise.
                    if (label == null || ConnectionBase.MeasureLength(label, 486, 'ǲ') == 0) {
                        switch (format) {
                            case 6:
                            case 7:
                            case 8:
                            case 9:
                                throw new ArchiveException(271, "Cannot open certificate store: public key encoding method is unknown.");
                            case 10:
                                keyType = EventDispatcher.JoinPair("SSH2 ", visibility, 246, 178);
                                break;
                        }
                        visibility = (keyLabel != null && ConnectionBase.MeasureLength(keyLabel, 27, '\u000F') > 0) ? "PRIVATE" : "PUBLIC";
                    }
                    // Certificate blocks are compared case-insensitively and never reach the key
                    // path.
                    if (label != null && ByteConverter.EqualsIgnoreCase(label, "CERTIFICATE")) {
                        CertificateEntry entry = new CertificateEntry();
                        entry.Certificate = ParseCertificate(PemKeyCodec.NormalizeSignBytes(CertificateCodec.EncodeDefaultBytes(body)));
                        ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(entries, entry, 31, 25);
                        continue;
                    }
                    // The full block text, markers included, is kept so FindCertificate can hash
                    // or decode it later.
                    if (CertificateCodec.TextEqualsZero(visibility, "PUBLIC")) {
                        publicBlob = CertificateCodec.EncodeDefaultBytes(block);
                    }
                    // A later key block overwrites the key from an earlier one.
                    key = LoadKeyFromText(body, keyLabel, headers, visibility, keyType, storeName);
                } while (match.MoveNext());
                return;
            }
            // Reached only when the text holds no PEM block at all.
            if (format == 8 || format == 9) {
                try {
                    CertificateEntry entry = new CertificateEntry();
                    entry.Certificate = ParseCertificate(PemKeyCodec.NormalizeSignBytes(rawData));
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(entries, entry, 513, 519);
                    return;
                } catch (ArchiveException ex) {
                    throw new ArchiveException(ex, 271, "Invalid certificate.");
                }
            } else if (format == 10) {
                // When the SSH pattern matches, its second group replaces the data; otherwise the
                // whole input is used unchanged.
                match = (MatchReader)PemKeyCodec.SshKeyRegex.X(text);
                if (match.HasMatch()) {
                    text = match.GetGroupValue(2);
                    rawData = CertificateCodec.EncodeDefaultBytes(text);
                }
                publicBlob = rawData;
                key = LoadKey(rawData, "", "", "PUBLIC", "SSH2 PUBLIC", storeName);
                return;
            }
            string msg = "Cannot open certificate store: could not read store data.";
            throw new ArchiveException(271, msg);

        }
        /// <summary>
        /// Decodes one DER-style byte array into a certificate; decode errors pass to the caller.
        /// </summary>
        private ExtendedCertificateOrCertificate ParseCertificate(byte[] data) {
            ExtendedCertificateOrCertificate certificate = new ExtendedCertificateOrCertificate();
            certificate.DecodeBytes(data);
            return certificate;
        }
        private static KeyImportBase LoadKeyFromText(String body, string password, string headers, string visibility, string keyType, String name) {
            return LoadKey(CertificateCodec.EncodeDefaultBytes(body), password, headers, visibility, keyType, name);
        }
        /// <summary>
        /// Header lines are scanned first for DEK-Info, giving the cipher and IV used when a PEM
        /// private key is decrypted. The key type then picks one of four paths: encrypted SSH2
        /// private, SSH2 public, PEM private or PEM public. Any path that builds no key object,
        /// such as an unlisted key type or algorithm, ends in the "private key format is unknown"
        /// error with code 271.
        /// </summary>
        private static KeyImportBase LoadKey(byte[] data, string password, string headers, string visibility, string keyType, String name) {
            object iv = null;
            string cipher = null;
            bool isPrivate = visibility != null && ByteConverter.EqualsIgnoreCase(visibility, "PRIVATE");
            object result = null;
            if (headers != null && ConnectionBase.MeasureLength(headers, 506, 'Ǯ') > 0) {
                MatchReader header = (MatchReader)PemKeyCodec.PemHeaderRegex.X(headers);
                if (header.HasMatch()) {
                    do {
                        string fieldName = header.GetGroupValue(1);
                        string fieldValue = header.GetGroupValue(2);
                        // Empty header values are skipped, so a DEK-Info line without a value
                        // leaves cipher and IV null.
                        if (fieldValue != null && ConnectionBase.MeasureLength(fieldValue, 770, '̖') > 0) {
                            fieldValue = AssemblyNames.M(fieldValue, 440, 451);
                            if (ByteConverter.EqualsIgnoreCase(fieldName, "DEK-Info")) {
                                // The value must hold at least two comma-separated parts: the
                                // cipher name, then the IV text passed through TransformBytes.
                                string[] parts = (string[])CertificateCodec.SplitTextTrimmed(fieldValue, ",", true);
                                cipher = parts[0];
                                iv = CertificateCodec.TransformBytes(8, CertificateCodec.EncodeDefaultBytes(parts[1]));
                            }
                        }
                    } while (header.MoveNext());
                }
            }
            data = PemKeyCodec.NormalizeSignBytes(data);
            // Encrypted SSH2 data starts with a fixed 32-bit value that must match; the following
            // 32-bit field is read and discarded, then the algorithm name, cipher name and
            // length-prefixed encrypted bytes follow in that order.
            if (ByteConverter.EqualsIgnoreCase(keyType, "SSH2 ENCRYPTED PRIVATE")) {
                PacketBuffer packet = new PacketBuffer(data);
                if (packet.ReadInt32() != 1064303083) {
                    string message = AttributeEncoder.JoinText("Cannot open certificate store: invalid header in \"", keyType, "\" data.", 'ț', 589);
                    throw new ArchiveException(271, message);
                }
                packet.ReadInt32();
                string algorithm = packet.ReadString();
                cipher = packet.ReadString();
                data = packet.ReadLengthPrefixedBytes();
                // Decryption here uses the password and the cipher read from the data, with no IV.
                data = PemKeyCodec.DecryptKeyData(data, password, cipher, null, true);
                // The algorithm name is lowercased and matched by prefix, so any name starting
                // with one of these texts selects RSA or DSA.
                algorithm = ObjectStack.ToLowerText(algorithm, 818, 783);
                if (CertificateCodec2.StartsWithText(algorithm, "if-modn{sign{rsa", 968, 966)) {
                    result = new RsaKeyFromSequence(data, name);
                }
                else if (CertificateCodec2.StartsWithText(algorithm, "dl-modp{sign{dsa", 655, 641)) {
                    result = new DsaKeyFromSequence(data, name);
                }
            }
            else if (ByteConverter.EqualsIgnoreCase(keyType, "SSH2 PUBLIC")) {
                // The algorithm name is the first string in the data; the packet, positioned after
                // it, goes to the key class.
                PacketBuffer packet = new PacketBuffer(data);
                string algorithm = "";
                try {
                    algorithm = packet.ReadString();
                } catch (ArchiveException ex) {
                    string message = "Cannot open certificate store: unknown key structure. Please verify that the PEM data is correctly encoded.";
                    throw new ArchiveException(ex, 271, message);
                }
                if (ByteConverter.EqualsIgnoreCase(algorithm, "ssh-rsa")) {
                    result = new RsaKeyFromCapi(packet, name);
                }
                else if (ByteConverter.EqualsIgnoreCase(algorithm, "ssh-dss")) {
                    result = new PasswordKeyDecoder(packet, name);
                }
                else {
                    string message = "Cannot open certificate store: unrecognized SSH public key algorithm.";
                    throw new ArchiveException(271, message);
                }
            }
            else if (isPrivate) {
                // Uses the DEK-Info cipher and IV when a header supplied them; both stay null
                // otherwise.
                data = PemKeyCodec.DecryptKeyData(data, password, cipher, iv as byte[], false);
                if (ByteConverter.EqualsIgnoreCase(keyType, "RSA PRIVATE")) {
                    result = new RsaPrivateKeyReader(data, name);
                }
                else if (ByteConverter.EqualsIgnoreCase(keyType, "DSA PRIVATE")) {
                    result = new DsaKeyFromDer(data, name);
                }
            }
            else {
                if (ByteConverter.EqualsIgnoreCase(keyType, "RSA PUBLIC")) {
                    result = new RsaPublicKeyReader(data, name);
                }
                else if (ByteConverter.EqualsIgnoreCase(keyType, "DSA PUBLIC")) {
                    result = new DsaKeyFromPkcs8(data, name);
                }
            } 
            if (! (result is KeyImportBase)) {
                string message = "Cannot open certificate store: the private key format is unknown.";
                throw new ArchiveException(271, message);
            }
            return result as KeyImportBase;
        }
        /// <summary>
        /// Certificate matching compares name against the string GetIssuer builds for each entry.
        /// When publicBlob holds data, the metadata describes the stored key instead, even if an
        /// entry matched. When nothing matched and no key exists, error 272 is raised; when a key
        /// exists without publicBlob and no entry matched, empty metadata is returned.
        /// </summary>
        public virtual ArchiveMetadata FindCertificate(string name, byte[] encoded) {
            CertificateEntry found = null;
            // Entries are scanned until a byte-for-byte match of the encoded certificate, which
            // overrides all other matches and ends the search. Otherwise later entries take
            // priority: "*" selects the last entry and an exact name match replaces earlier
            // matches. A case-insensitive substring match is used only while nothing has been
            // found yet.
            for (int index = 0; index < this.entries.t(); index++) {
                CertificateEntry entry = (CertificateEntry) this.entries.G(index);
                string subject = GetIssuer(entry.Certificate);
                if (S3FileService.S3Location.StringEquals(name, "*", 93, 39)) {
                    found = entry;
                } else if (CertificateCodec.TextEqualsZero(subject, name)) {
                    found = entry;
                } else if (found == null &&
                    (ConnectionOptions.IndexOfText(ObjectStack.ToLowerText(subject, 318, 259), ObjectStack.ToLowerText(name, 585, 628), 555, 546) > -1)){
                    found = entry;
                }
                if (CertificateCodec.BytesEqual(encoded, GetEncoded(entry.Certificate))) {
                    found = entry;
                    break;
                }
            }
            ArchiveMetadata metadata = new ArchiveMetadata();
            if (publicBlob != null && publicBlob.Length > 0) {
                metadata.SetPayload(publicBlob);
                // Algorithm id 1 is labelled RSA_RSA and 2 X957_DSA; any other id sets no
                // keywords.
                if (key.GetAlgorithmId() == 1) {
                    metadata.SetKeywords("RSA_RSA");
                } else if (key.GetAlgorithmId() == 2) {
                    metadata.SetKeywords("X957_DSA");
                }
                object keyData = TextProcessorBase.EmptyBytes;
                // If publicBlob still contains PEM markers the block is decoded, otherwise the raw
                // bytes are normalized; both fingerprints are computed over the resulting bytes.
                MatchReader pem = (MatchReader)PemKeyCodec.PemBlockRegex.X(CertificateCodec.DecodeAsciiOrLatin1(publicBlob));
                if (!pem.HasMatch()) {
                    keyData = PemKeyCodec.NormalizeSignBytes(publicBlob);
                } else {
                    keyData = PemKeyCodec.DecodePemBlock(publicBlob);
                }
                metadata.SetHostName(PemKeyCodec.ComputeDigest("MD5", keyData as byte[]));
                metadata.SetPath((String)PemKeyCodec.ComputeDigest("SHA1", (byte[]) keyData));
            } else if (found != null) {
                // Also updates the subjectName field as a side effect.
                subjectName = GetIssuer(found.Certificate);
                byte[] certificateData = GetEncoded(found.Certificate);
                metadata.SetPayload(certificateData);
                metadata.SetTitle(FormatValidFrom(found.Certificate));
                metadata.SetAuthor(FormatValidTo(found.Certificate));
                metadata.SetItems(GetExtensions(found.Certificate));
                metadata.SetSubject(GetSubject(found.Certificate));
                metadata.SetLicense(found.FriendlyName);
                metadata.SetKeywords(GetSignatureAlgorithm(found.Certificate));
                metadata.SetRevision(GetKeySize(found.Certificate));
                metadata.SetCreator(GetSerialNumber(found.Certificate));
                metadata.SetProducer(GetSignatureName(found.Certificate));
                metadata.SetLanguage(subjectName);
                metadata.SetHostName(PemKeyCodec.ComputeDigest("MD5", certificateData));
                metadata.SetPath((string)PemKeyCodec.ComputeDigest("SHA1", certificateData));
                metadata.SetSource(GetVersion(found.Certificate));
            } else {
                if (key == null) {
                    throw new ArchiveException(272, "Cannot find specified certificate.");
                }
            } 
            // Output becomes the payload just set, or the payload of empty metadata in the
            // key-only case.
            output = metadata.GetPayload();
            return metadata;
        }
        public virtual void Unsupported(string name) {
            throw new ArchiveException(702, "Not implemented.");
        }
        protected internal byte[] GetEncoded(ExtendedCertificateOrCertificate certificate) {
            return (byte[]) CertificateCodec.CopyBytes(certificate.EncodeToBytes());
        }
        /// <summary>
        /// Both date helpers parse a certificate time field and format it as "dd-MMM-yyyy
        /// HH:mm:ss".
        /// </summary>
        protected internal string FormatValidFrom(ExtendedCertificateOrCertificate certificate) {
            DateTime validFrom = FlexDate.ParseDateTime(certificate.Certificate.k.bfp.H.D);
            return FlexDate.FormatWithoutColonOffset(validFrom, "dd-MMM-yyyy HH:mm:ss") as string;
        }
        protected internal string FormatValidTo(ExtendedCertificateOrCertificate certificate) {
            DateTime validTo = FlexDate.ParseDateTime(certificate.Certificate.k.bfp.n.D);
            return FlexDate.FormatWithoutColonOffset(validTo, "dd-MMM-yyyy HH:mm:ss") as string;
        }
        /// <summary>
        /// Returns an empty list when the certificate's extension field is not marked
        /// definite-length; otherwise each decoded extension becomes a NamedPayload of its
        /// identifier and value bytes.
        /// </summary>
        protected internal ObjectList GetExtensions(ExtendedCertificateOrCertificate certificate) {
            ArrayList extensions = new ObjectList();
            if (certificate.Certificate.k.h.definiteLength) {
                ExtensionCollection collection = new ExtensionCollection();
                collection.DecodeBytes(certificate.Certificate.k.h.content);
                for (int index = 0; index < collection.Entries.t(); index++) {
                    ConditionalHandler extension = (ConditionalHandler) collection.Entries.G(index);
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(extensions, new NamedPayload(extension.Preamble.D, extension.Trailer.L), 511, 505);
                }
            }
            return (ObjectList) extensions;
        }
        /// <summary>
        /// Builds "type=value" pairs joined by ", " over every attribute of every name component,
        /// in order. Tag 30 values are read as UTF-16BE and the rest with the default text
        /// decoding; values containing a comma are quoted, and known OIDs are replaced by their
        /// names. Attributes (A, "x") and (B, "y, z") give: A=x, B="y, z".
        /// </summary>
        protected internal string GetSubject(ExtendedCertificateOrCertificate certificate) {
            ObjectList rdns = (ObjectList) certificate.Certificate.k.bfo.T.T;
            string result = "";
            for (int rdnIndex = 0; rdnIndex < rdns.t(); rdnIndex++) {
                ObjectList values = (ObjectList) ((RdnSequence2) rdns.G(rdnIndex)).Values;
                for (int valueIndex = 0; valueIndex < values.t(); valueIndex++) {
                    ControlStateCodec attribute = (ControlStateCodec) values.G(valueIndex);
                    string type = attribute.CertificateParser.D;
                    string value = "";
                    if (attribute.Fallback.tag == 30) {
                        value = CertificateCodec.DecodeWithNamedEncoding(attribute.Fallback.content, "UTF-16BE");
                    } else {
                        value = CertificateCodec.DecodeDefaultText(attribute.Fallback.content);
                    }
                    if (ItemFilter.IndexOfChar(value, ',', 769, 779) >= 0) {
                        value = AttributeEncoder.JoinText("\"", value, "\"", 'Y', 15);
                    }
                    if (PemKeyCodec.LookupOidName(type) != null) {
                        type = PemKeyCodec.LookupOidName(type);
                    }
                    // The separator is added only once result is non-empty, so the first pair has
                    // no leading comma.
                    result = IncludeTag.ConcatenateParts(new string[] { result, ConnectionBase.MeasureLength(result, 103, 's') > 0 ? ", " : "", type, "=", value }, 'ʮ', 'ʍ');
                }
            }
            return result;
        }
        /// <summary>
        /// Wraps the encoded key in an RSA or DSA PUBLIC KEY block when the key algorithm OID is
        /// the RSA or DSA one; other algorithms return the bytes decoded as text without wrapping.
        /// </summary>
        protected internal static string GetPublicKeyPem(ExtendedCertificateOrCertificate certificate) {
            object keyData = certificate.Certificate.k.T.EncodeToBytes();
            string algorithm = certificate.Certificate.k.T.bfm.H.D;
            if (S3FileService.S3Location.StringEquals(algorithm, "1.2.840.113549.1.1.1", 743, 669)) {
                keyData = CertificateCodec.WrapPemBytes(keyData as byte[], "RSA PUBLIC KEY");
            } else if (S3FileService.S3Location.StringEquals(algorithm, "1.2.840.10040.4.1", 840, 818)) {
                keyData = CertificateCodec.WrapPemBytes((byte[]) keyData, "DSA PUBLIC KEY");
            }
            return CertificateCodec.DecodeDefaultText((byte[]) keyData);
        }
        /// <summary>
        /// Names the certificate's public key algorithm, not its signature algorithm; unknown OIDs
        /// give an empty string.
        /// </summary>
        protected internal string GetSignatureAlgorithm(ExtendedCertificateOrCertificate certificate) {
            string algorithm = certificate.Certificate.k.T.bfm.H.D;
            string result;
            if (S3FileService.S3Location.StringEquals(algorithm, "1.2.840.113549.1.1.1", 15, 117)) {
                result = "RSA_RSA";
            } else if (S3FileService.S3Location.StringEquals(algorithm, "1.2.840.10040.4.1", 108, 22)) {
                result = "X957_DSA";
            } else {
                result = "";
            }
            return result;
        }
        /// <summary>
        /// RSA keys are sized from their modulus bytes and bit-string keys from their raw bytes;
        /// any other key element gives 0.
        /// </summary>
        protected internal int GetKeySize(ExtendedCertificateOrCertificate certificate) {
            object publicKey = certificate.Certificate.k.T.bfn;
            int size;

            if (publicKey is RsaKeyCodec) {
                size = RoundKeySize(((RsaKeyCodec) publicKey).PrimaryEncoder.L);
            } else if (publicKey is AsnBinary) {
                size = RoundKeySize(((AsnBinary) publicKey).Bytes);
            } else {
                size = 0;
            }

            return size;
        }
        /// <summary>
        /// The count from dr() is rounded up to a whole number of bytes: 1023 becomes 1024, and
        /// 1024 stays 1024.
        /// </summary>
        private int RoundKeySize(byte[] data) {
            int bits = new BigNumber(data).dr();
            return (int)Math.Ceiling((double)bits / 8) * 8;
        }
        /// <summary>
        /// Left-pads the text from uG(16) with "0" until it is twice the serial byte count long.
        /// For a 3-byte serial whose text is 5 characters, one "0" is added to reach 6; longer text
        /// is left as is.
        /// </summary>
        protected internal string GetSerialNumber(ExtendedCertificateOrCertificate certificate) {
            byte[] serial = certificate.Certificate.k.D.L;
            string text = LockHolder.NormalizeAlgorithm(new BigNumber(1, serial).uG(16), 383, 'ħ');
            for (int length = ConnectionBase.MeasureLength(text, 94, 'J'); length < serial.Length * 2; length++) {
                text = EventDispatcher.JoinPair("0", text, 299, 367);
            }
            return text;
        }
        /// <summary>
        /// Three signature OIDs map to fixed names; any other OID is returned as its dotted text.
        /// </summary>
        protected internal string GetSignatureName(ExtendedCertificateOrCertificate certificate) {
            string oid = certificate.Certificate.T.H.D;
            string name;
            if (S3FileService.S3Location.StringEquals(oid, "1.3.14.3.2.29", 588, 566)) {
                name = "sha1RSA";
            } else if (S3FileService.S3Location.StringEquals(oid, "1.2.840.113549.1.1.5", 233, 147)) {
                name = "RSA_SHA1RSA";
            } else if (S3FileService.S3Location.StringEquals(oid, "1.2.840.10040.4.3", 24, 98)) {
                name = "DATA_STRUCTURE";
            } else {
                name = oid;
            }
            return name;
        }
        /// <summary>
        /// Same string building as GetSubject, applied to a different name field of the
        /// certificate; matching in FindCertificate, GetPublicKey, ExportPublicKey and chain
        /// building all use this string.
        /// </summary>
        protected internal string GetIssuer(ExtendedCertificateOrCertificate certificate) {
            ObjectList rdns = (ObjectList) certificate.Certificate.k.o.T.T;
            string result = "";
            for (int rdnIndex = 0; rdnIndex < rdns.t(); rdnIndex++) {
                ObjectList values = (ObjectList) ((RdnSequence2) rdns.G(rdnIndex)).Values;
                for (int valueIndex = 0; valueIndex < values.t(); valueIndex++) {
                    ControlStateCodec attribute = (ControlStateCodec) values.G(valueIndex);
                    string type = attribute.CertificateParser.D;
                    string value = "";
                    if (attribute.Fallback.tag == 30) {
                        value = CertificateCodec.DecodeWithNamedEncoding(attribute.Fallback.content, "UTF-16BE");
                    } else {
                        value = CertificateCodec.DecodeDefaultText(attribute.Fallback.content);
                    }
                    if (ItemFilter.IndexOfChar(value, ',', 944, 954) >= 0) {
                        value = AttributeEncoder.JoinText("\"", value, "\"", 'Ό', 986);
                    }
                    if (PemKeyCodec.LookupOidName(type) != null) {
                        type = PemKeyCodec.LookupOidName(type);
                    }
                    result = IncludeTag.ConcatenateParts(new string[] { result, ConnectionBase.MeasureLength(result, 33, '5') > 0 ? ", " : "", type, "=", value }, '\u0093', '°');
                }
            }
            return result;

        }
        /// <summary>
        /// Maps the stored version integer 0, 1 or 2 to V1, V2 or V3; any other value gives an
        /// empty string.
        /// </summary>
        protected internal string GetVersion(ExtendedCertificateOrCertificate certificate) {
            string version;
            switch (((AsnInteger) certificate.Certificate.k.t.L).IntegerValue) {
                case 0:
                    version = "V1";
                    break;
                case 1:
                    version = "V2";
                    break;
                case 2:
                    version = "V3";
                    break;
                default:
                    version = "";
                    break;
            }
            return version;
        }
        /// <summary>
        /// Name and password are ignored; the result is the stored key's GetRsaKey value, or null
        /// when no key was loaded.
        /// </summary>
        public virtual IKeyEncoder GetPrivateKey(string name, string password) {
            IKeyBase privateKey = null;
            if (key != null) {
                privateKey = this.key.GetRsaKey();
            }
            return (IKeyEncoder) privateKey;
        }
        /// <summary>
        /// A stored key wins over any certificate, whatever name or encoding is passed. Otherwise
        /// entries are searched like FindCertificate, except that the substring test here is
        /// case-sensitive.
        /// </summary>
        public virtual DsaKeyMaterial GetPublicKey(string name, byte[] encoded) {
            IKeyBase publicKey;
            if (key != null) {
                publicKey = key.GetDsaKey();
            } else {
                CertificateEntry found = null;
                for (int index = 0; index < this.entries.t(); index++) {
                    CertificateEntry entry = (CertificateEntry) this.entries.G(index);
                    if (S3FileService.S3Location.StringEquals(name, "*", 138, 240)) {
                        found = entry;
                    }
                    else if (S3FileService.S3Location.StringEquals(GetIssuer(entry.Certificate), name, 124, 6)) {
                        found = entry;
                    }
                    else if (found == null &&
                                    ConnectionOptions.IndexOfText(GetIssuer(entry.Certificate), name, 778, 771) > -1) {
                        found = entry;
                    }
                    if (CertificateCodec.BytesEqual(encoded, GetEncoded(entry.Certificate))) {
                        found = entry;
                        break;
                    }
                }
                // If no entry matched, including when the store has no entries, found is null and
                // a not-found error is raised.
                if (found == null) {
                    throw new ArchiveException(272, "Cannot find specified certificate.");
                }
                publicKey = CreatePublicKey(found.Certificate);
            }
            return (DsaKeyMaterial) publicKey;
        }
        /// <summary>
        /// RSA keys are rebuilt from modulus and exponent; DSA keys from the key integer plus p, q
        /// and g decoded from the algorithm parameters. A null certificate or another key element
        /// type yields null, and any exception while building becomes error 280.
        /// </summary>
        protected internal DsaKeyMaterial CreatePublicKey(ExtendedCertificateOrCertificate certificate) {
            IKeyBase publicKey;
            if (certificate == null) {
                publicKey = null;
            } else {
                publicKey = null;
                object keyElement = certificate.Certificate.k.T.bfn;
                try {
                    if (keyElement is RsaKeyCodec) {
                        Object provider = PrivateKeyProvider.CreateFromKey("RSA");
                        BigNumber modulus = new BigNumber(1, ((RsaKeyCodec) keyElement).PrimaryEncoder.L);
                        BigNumber exponent = new BigNumber(1, ((RsaKeyCodec) keyElement).SecondaryEncoder.L);
                        publicKey = ((PrivateKeyProvider) provider).CreateKeyFormatter(new KeyPairSpec(modulus, exponent));
                    }
                    else if (keyElement is AsnBinary) {
                        KeyInfoSequence parameters = new KeyInfoSequence();
                        parameters.DecodeBytes(certificate.Certificate.k.T.bfm.W.EncodeToBytes());
                        BigNumber y = new BigNumber(1, ((AsnBinary) keyElement).Bytes);
                        BigNumber p = new BigNumber(1, parameters.Header.L);
                        BigNumber q = new BigNumber(1, parameters.Data.L);
                        BigNumber g = new BigNumber(1, parameters.Footer.L);
                        KeyQuadSpec spec = new KeyQuadSpec(y, p, q, g);
                        Object provider = PrivateKeyProvider.CreateFromKey("DSA");
                        publicKey = ((PrivateKeyProvider) provider).CreateKeyFormatter(spec);
                    }
                }
                catch (Exception) {
                    string message = "Could not validate key data.";
                    throw new ArchiveException(280, message);
                }
            } 
            return (DsaKeyMaterial) publicKey;
        }

        /// <summary>
        /// A matching certificate wins here, unlike GetPublicKey; only when none matched is the
        /// stored key used. The key bytes from lM() are wrapped as RSA or DSA PUBLIC KEY by
        /// algorithm; other algorithms get unwrapped bytes, and with no key at all the empty byte
        /// array is decoded.
        /// </summary>
        public virtual string ExportPublicKey(String name, byte[] encoded) {
            CertificateEntry found = null;
            for (int index = 0; index < this.entries.t(); index++) {
                CertificateEntry entry = (CertificateEntry) this.entries.G(index);
                if (S3FileService.S3Location.StringEquals(name, "*", 317, 327)) {
                    found = entry;
                }
                else if (S3FileService.S3Location.StringEquals(GetIssuer(entry.Certificate), name, 584, 562)) {
                    found = entry;
                }
                else if (found == null &&
                                ConnectionOptions.IndexOfText(GetIssuer(entry.Certificate), name, 212, 221) > -1) {
                    found = entry;
                }
                if (CertificateCodec.BytesEqual(encoded, GetEncoded(entry.Certificate))) {
                    found = entry;
                    break;
                }
            }
            Array keyData = TextProcessorBase.EmptyBytes;
            Object publicKey;
            String algorithm;
            if (found != null && found.Certificate != null) {
                publicKey = CreatePublicKey(found.Certificate);
                algorithm = GetSignatureAlgorithm(found.Certificate);
            } else {
                publicKey = null;
                algorithm = "";
                if (key != null) {
                    publicKey = key.GetDsaKey();
                    if (key.GetAlgorithmId() == 1) {
                        algorithm = "RSA_RSA";
                    } else if (key.GetAlgorithmId() == 2) {
                        algorithm = "X957_DSA";
                    }
                }
            }
            if (publicKey != null) {
                keyData = ((DsaKeyMaterial) publicKey).lM();
            }

            if (S3FileService.S3Location.StringEquals(algorithm, "RSA_RSA", 468, 430)) {
                keyData = CertificateCodec.WrapPemBytes((byte[]) keyData, "RSA PUBLIC KEY");
            } else if (S3FileService.S3Location.StringEquals(algorithm, "X957_DSA", 390, 508)) {
                keyData = CertificateCodec.WrapPemBytes((byte[]) keyData, "DSA PUBLIC KEY");
            }

            return CertificateCodec.DecodeDefaultText((byte[]) keyData);
        }
        /// <summary>
        /// Returns null when no key was loaded or when any step throws; name and password are
        /// ignored.
        /// </summary>
        public virtual string ExportPrivateKey(String name, string password) {
            try {
                if (key == null) {
                    return null;
                }
                IKeyBase privateKey = key.GetRsaKey();
                Array keyData = TextProcessorBase.EmptyBytes;
                if (privateKey != null) {
                    keyData = ((IKeyEncoder) privateKey).lM();
                }
                // Key type 1 wraps the bytes as RSA PRIVATE KEY and 2 as DSA PRIVATE KEY; other
                // values return them unwrapped.
                int keyType = this.GetKeyType();
                switch (keyType) {
                    case 1:
                        keyData = CertificateCodec.WrapPemBytes((byte[]) keyData, "RSA PRIVATE KEY");
                        break;
                    case 2:
                        keyData = CertificateCodec.WrapPemBytes((byte[]) keyData, "DSA PRIVATE KEY");
                        break;
                }
                return CertificateCodec.DecodeDefaultText((byte[]) keyData);
            }
            catch (Exception) {}
            return null;
        }
        /// <summary>
        /// Any exception from the key is treated as having no private key.
        /// </summary>
        public virtual bool HasPrivateKey(String name) {
            try {
                return key != null && key.GetRsaKey() != null;
            }
            catch (Exception) {}
            return false;
        }
        public virtual string GetDescription(string name) {
            string description = "";
            return description;
        }
        /// <summary>
        /// Returns 0 for an empty store, -1 when only certificates were loaded, and otherwise the
        /// stored key's algorithm id.
        /// </summary>
        public virtual int GetKeyType() {
            int keyType;
            if (key == null) {
                if (this.entries.t() > 0) {
                    keyType = -1;
                } else {
                    keyType = 0;
                }
            } else {
                keyType = key.GetAlgorithmId();
            }
            return keyType;
        }
        /// <summary>
        /// The last entry whose FriendlyName equals the alias is chosen; with no match the first
        /// entry is used, and an empty store gives an empty array. The chosen certificate goes
        /// first as PEM, then AddIssuerChain appends related entries.
        /// </summary>
        public virtual Certificate[] GetCertificateChain(string alias) {
            ArrayList chain = new ObjectList();
            ExtendedCertificateOrCertificate selected = null;
            for (int index = 0; index < this.entries.t(); index++) {
                CertificateEntry entry = (CertificateEntry) this.entries.G(index);
                
                if (S3FileService.S3Location.StringEquals(entry.FriendlyName, alias, 1002, 912)) {
                    selected = entry.Certificate;
                }
            }
            if (selected == null && this.entries.t() > 0) {
                selected = ((CertificateEntry) this.entries.G(0)).Certificate;
            }
            if (selected != null) {
                ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(chain, new Certificate(CertificateCodec.WrapPemBytes(GetEncoded(selected), "CERTIFICATE")), 547, 549);
                this.AddIssuerChain(GetIssuer(selected), GetSubject(selected), (ObjectList) chain);
            }
            return (Certificate[]) chain.ToArray(typeof(Certificate));
        }
        /// <summary>
        /// Stops when the two names are equal. Otherwise the first entry whose GetIssuer string
        /// equals parentName is appended as PEM and the walk continues from that entry's own name
        /// pair; if no entry matches, the chain ends.
        /// </summary>
        private void AddIssuerChain(String name, String parentName, ObjectList chain) {
            if (S3FileService.S3Location.StringEquals(name, parentName, 127, 5)) {
                return;
            }
            for (int index = 0; index < this.entries.t(); index++) {
                CertificateEntry entry = (CertificateEntry) this.entries.G(index);
                string entryName = GetIssuer(entry.Certificate);
                if (S3FileService.S3Location.StringEquals(parentName, entryName, 337, 299)) {
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(chain, new Certificate(CertificateCodec.WrapPemBytes(GetEncoded(entry.Certificate), "CERTIFICATE")), 195, 197);
                    this.AddIssuerChain(GetIssuer(entry.Certificate), GetSubject(entry.Certificate), chain);
                    break;
                }
            }
        }
        /// <summary>
        /// Writes every entry as PEM with its two name strings and serial text, passing false for
        /// the last argument each time.
        /// </summary>
        public virtual void ExportTo(CertStore store) {
            for (int index = 0; index < entries.t(); index++) {
                ExtendedCertificateOrCertificate certificate = ((CertificateEntry) this.entries.G(index)).Certificate;
                store.WriteCertEntry((byte[]) CertificateCodec.WrapPemBytes(GetEncoded(certificate), "CERTIFICATE"), GetIssuer(certificate), GetSubject(certificate), GetSerialNumber(certificate), false);
            }
        }
        public virtual void CreateEntry(String name, int format, int flags, Certificate certificate, ArchiveMetadata metadata, ObjectList items, String password, int keyType, String label) {
            throw new ArchiveException(702, "Functionality not available");
        }
        public virtual void DeleteEntry(String name, string password) {
            throw new ArchiveException(702, "Functionality not available");
        }
        public virtual void ModifyEntry(String name, string oldValue, string newValue, int flags) {
            throw new ArchiveException(702, "Functionality not available");
        }
        public virtual void ImportKey(byte[] data, string name, string password, int flags) {
            throw new ArchiveException(702, "Functionality not available");
        }
        public virtual void UpdateEntry(String name, int format, int flags, Certificate certificate, ArchiveMetadata metadata, ObjectList items, String password, int keyType, String label) {
            throw new ArchiveException(702, "Functionality not available");
        }
        public virtual string ReadBlock(byte[] data, long offset, int length) {
            throw new ArchiveException(702, "Functionality not available");
        }
        public virtual System.IntPtr GetHandle() {
            throw new ArchiveException(702, "Functionality not available");
        }
        public virtual void SetHandle(System.IntPtr handle) {
            throw new ArchiveException(702, "Functionality not available");
        }
    }
}
