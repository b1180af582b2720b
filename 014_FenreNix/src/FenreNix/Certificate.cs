/*
 * Wraps one certificate that lives in a store or in encoded bytes, and answers questions about it
 * (subject, issuer, dates, key usage, extensions, keys, fingerprint) by reading from a
 * ConfigurationRecord and an IBusGateway store backend. The backend is picked from a numeric store
 * type. Emit opens the store, and FetchPayload then returns the record that most getters read. A
 * certificate built with the default constructor must be configured in order: store type, then
 * store, then SetStorePassword (which creates the backend), then SetSubject or SetEncoded. Once
 * storeState.HasData is set, the store setters throw. The extension, usage and algorithm setters
 * work only on a default-constructed instance, because isEditable is false for every other
 * constructor.
 */
using System;

namespace FenreNix
{
    internal sealed class Certificate
    : NodeBase
    , IKeyListing
    {
        /// <summary>
        /// Format pattern with six slots: two-digit day, month text, four-digit year, then
        /// two-digit hours, minutes and seconds.
        /// </summary>
        public const string DateFormat = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";
        /// <summary>
        /// Compared with the record's algorithm name in GetPublicKeyAlgorithmType to map it to type
        /// 1. DsaAlgorithmName maps to type 2 the same way.
        /// </summary>
        public const string RsaAlgorithmName = "RSA_RSA";
        public const string DsaAlgorithmName = "X957_DSA";
        public const int StoreTypeNone = 0;
        public const int StoreTypeFile = 1;
        public const int StoreTypeSystem = 2;
        /// <summary>
        /// Parallel to KeyUsageNames index by index: bit 128 is "Digital Signatures" and bit 1 is
        /// "Encryption Only". GetUsageText and SetUsage depend on the two arrays staying the same
        /// length and order.
        /// </summary>
        protected internal static int[] KeyUsageBits = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };
        protected internal static string[] KeyUsageNames = new string[] { "Digital Signatures", "Key Authentication", "Key Encryption", "Data Encryption", "Key Agreement", "Certificate Signing", "Key Signing", "Encryption Only" };
        /// <summary>
        /// Cached encoded certificate. It is filled by the constructors, by SetEncoded, or lazily
        /// by GetEncoded from the record payload.
        /// </summary>
        private byte[] encoded;
        /// <summary>
        /// Password used when opening the private key. It starts equal to the store password and
        /// can be changed on its own through SetKeyPassword.
        /// </summary>
        private string keyPassword;
        private string storePassword;
        private ConfigurationRecord record;
        /// <summary>
        /// Extension list taken from the record on first use by GetExtensions. Later reads and
        /// edits go through this same list object.
        /// </summary>
        private TrackedArrayList extensions;
        private IBusGateway certStore;
        /// <summary>
        /// True only after the default constructor. The other constructors clear it, so
        /// SetExtension, SetExtendedKeyUsage, SetUsage, SetUsageFlags and SetPublicKeyAlgorithm
        /// throw code 202 on those instances.
        /// </summary>
        private bool isEditable;
        /// <summary>
        /// Data holds the store name bytes. HasData marks that a certificate has been loaded, after
        /// which every store setter refuses changes.
        /// </summary>
        private SignedDataStep.BytesState storeState;

        /// <summary>
        /// Property names exposed through IKeyListing, in the order StoreType, Store,
        /// StorePassword, Subject.
        /// </summary>
        string[] IKeyListing.ListKeys() {
            return new string[] { "StoreType", "Store", "StorePassword", "Subject" };
        }

        bool IKeyListing.HasKeys() {
            return true;
        }

        /// <summary>
        /// Sets the unloaded defaults: store name "MY", store type 0 in endIndex, and -1 in
        /// startIndex to mean "algorithm type not yet computed". It also creates an empty record
        /// but leaves certStore null, so a backend must be created through SetStorePassword or
        /// SetHandle before SetSubject or SetEncoded can call it.
        /// </summary>
        public Certificate() {
            this.storeState = new SignedDataStep.BytesState();
            this.encoded = EnvironmentInfo.EmptyBytes;
            this.storeState.Data = PemConverter.EncodeDefault("MY");
            this.keyPassword = "";
            this.storePassword = "";
            this.nameText = "";
            base.startIndex = -1;
            base.endIndex = 0;
            this.record = null;
            this.extensions = null;
            this.certStore = null;
            this.isEditable = false;
            this.storeState.HasData = false;
            this.isEditable = true;
            this.record = new ConfigurationRecord();
        }

        public Certificate(int storeType, byte[] store, string password, string subject, byte[] encodedData)
            : this() {
            // Overrides the editable flag set by the chained default constructor, so a certificate
            // loaded this way is read-only for extensions and usage.
            this.isEditable = false;
            Initialize(storeType, store, password, subject, encodedData);
        }

        public Certificate(int storeType, byte[] store, string password, string subject)
            : this(storeType, store, password, subject, EnvironmentInfo.EmptyBytes) {
        }

        public Certificate(int storeType, string store, string password, string subject)
            : this(storeType, PemConverter.EncodeDefault(store), password, subject, EnvironmentInfo.EmptyBytes) {
        }

        public Certificate(int storeType, string store, string password, byte[] encodedData)
            : this(storeType, PemConverter.EncodeDefault(store), password, "", encodedData) {
        }

        public Certificate(int storeType, byte[] store, string password, byte[] encodedData)
            : this(storeType, store, password, "", encodedData) {
        }

        /// <summary>
        /// Treats the bytes as the store itself under store type 9. Initialize then copies them
        /// into encoded, because type 9 is 6 or above but is neither 6 nor 8. The subject "*" is
        /// passed to FetchPayload.
        /// </summary>
        public Certificate(byte[] encodedData)
            : this(9, encodedData, "", "*", EnvironmentInfo.EmptyBytes) {
        }

        /// <summary>
        /// Uses store type 8, which also selects CertificateStore. Because 8 is excluded from the
        /// copy step, the text stays only in the store bytes and encoded stays empty.
        /// </summary>
        public Certificate(string encodedData)
            : this(8, PemConverter.EncodeDefault(encodedData), "", "*", EnvironmentInfo.EmptyBytes) {
        }

        /// <summary>
        /// Picks the backend by checking in this order. Types 11 and 12 use Pkcs7SignatureBuilder.
        /// Next, ConnectionBase.useManagedSecurity selects CharTableC for any type. Types 0 and 1
        /// use CertificateStore3, 6 and above use CertificateStore, and 2 and 3 use
        /// FileCertificateStore. Anything else, such as 4 or 5, throws code 271. The backend is
        /// then opened with Emit, and the record is fetched with the original encodedData argument.
        /// </summary>
        private void Initialize(int storeType, byte[] store, string password, string subject, byte[] encodedData) {
            base.endIndex = storeType;
            this.storeState.Data = PemConverter.CopyBytes(store);
            this.storePassword = password;
            this.nameText = subject;
            this.encoded = PemConverter.CopyBytes(encodedData);
            this.keyPassword = password;
            if (storeType == 11 || storeType == 12) {
                this.certStore = new Pkcs7SignatureBuilder();
            }
            else if (ConnectionBase.useManagedSecurity) {
                this.certStore = new CharTableC();
            }
            else if (storeType == 0 || storeType == 1) {
                this.certStore = new CertificateStore3();
            }
            else {
                if (storeType >= 6) {
                    this.certStore = new CertificateStore();
                    // For store-backed types other than 6 and 8, a non-empty store byte array is
                    // the certificate itself, so it replaces the encoded copy.
                    if (store.Length > 0 && storeType != 6 && storeType != 8) {
                        this.encoded = PemConverter.CopyBytes(store);
                    }
                } else {
                    if (storeType == 3 || storeType == 2) {
                        this.certStore = new FileCertificateStore();
                    }
                    else {
                        throw new CodecException(271, "Store type not supported.");
                    }
                }
            }
            this.certStore.Emit(storeType, store, password);
            this.record = this.certStore.FetchPayload(subject, encodedData);
            // Marks the instance as loaded. From here on, SetStoreType, SetStore,
            // SetStorePassword, SetSubject and SetEncoded all throw code 290.
            this.storeState.HasData = true;
        }

        public ConfigurationRecord GetRecord() {
            return this.record;
        }

        /// <summary>
        /// Asks the backend to detach the record's subject. It does nothing when no record exists.
        /// </summary>
        public void Detach() {
            if (this.record != null) {
                this.certStore.Detach(this.record.GetSubject());
            }
        }

        public IBusGateway GetGateway() {
            return this.certStore;
        }

        public byte[] GetStoreName() {
            return this.storeState.Data;
        }

        public string GetStorePassword() {
            return this.storePassword;
        }

        /// <summary>
        /// The store type is kept in the inherited endIndex field.
        /// </summary>
        public int GetStoreType() {
            return base.endIndex;
        }

        public void SetStoreType(int storeType) {
            if (this.storeState.HasData) {
                throw new CodecException(290, "This field cannot be set if a certificate is already loaded.");
            }
            base.endIndex = storeType;
        }

        public void SetStore(byte[] store) {
            if (this.storeState.HasData) {
                throw new CodecException(290, "This field cannot be set if a certificate is already loaded.");
            }
            this.storeState.Data = PemConverter.CopyBytes(store);
        }

        /// <summary>
        /// Takes only length bytes starting at offset, through PemConverter.SafeSubArray.
        /// </summary>
        public void SetStore(byte[] store, int offset, int length) {
            if (this.storeState.HasData) {
                throw new CodecException(290, "This field cannot be set if a certificate is already loaded.");
            }
            this.storeState.Data = PemConverter.SafeSubArray(store, offset, length);
        }

        /// <summary>
        /// Sets the key password as well as the store password. It then rebuilds the backend with
        /// the same type rules as Initialize, minus the 11/12 case, and opens the store with Emit.
        /// It does not load a record or set HasData, so it must come after SetStoreType and
        /// SetStore and before SetSubject or SetEncoded.
        /// </summary>
        public void SetStorePassword(string password) {
            if (this.storeState.HasData) {
                throw new CodecException(290, "This field cannot be set if a certificate is already loaded.");
            }
            this.storePassword = password;
            this.keyPassword = password;
            if (ConnectionBase.useManagedSecurity) {
                this.certStore = new CharTableC();
            }
            else if (base.endIndex == 0 || base.endIndex == 1) {
                this.certStore = new CertificateStore3();
            }
            else {
                if (base.endIndex >= 6) {
                    this.certStore = new CertificateStore();
                    if (this.storeState.Data.Length > 0 && base.endIndex != 6 && base.endIndex != 8) {
                        this.encoded = PemConverter.CopyBytes(this.storeState.Data);
                    }
                } else {
                    if (base.endIndex == 3 || base.endIndex == 2) {
                        this.certStore = new FileCertificateStore();
                    }
                    else {
                        throw new CodecException(271, "Store type not supported.");
                    }
                }
            }
            this.certStore.Emit(base.endIndex, this.storeState.Data, password);
        }

        /// <summary>
        /// Looks the certificate up by subject in the already-opened backend, passing the current
        /// encoded bytes, and marks the instance loaded.
        /// </summary>
        public void SetSubject(string subject) {
            if (this.storeState.HasData) {
                throw new CodecException(290, "This field cannot be set if a certificate is already loaded.");
            }
            this.nameText = subject;
            this.record = this.certStore.FetchPayload(subject, this.encoded);
            this.storeState.HasData = true;
        }

        public void SetEncoded(byte[] encodedData) {
            if (this.storeState.HasData) {
                throw new CodecException(290, "This field cannot be set if a certificate is already loaded.");
            }
            this.encoded = PemConverter.CopyBytes(encodedData);
            // FetchPayload receives the caller's array here, while the overload below passes the
            // copied slice.
            this.record = this.certStore.FetchPayload(this.nameText, encodedData);
            this.storeState.HasData = true;
        }

        public void SetEncoded(byte[] encodedData, int offset, int length) {
            if (this.storeState.HasData) {
                throw new CodecException(290, "This field cannot be set if a certificate is already loaded.");
            }
            this.encoded = PemConverter.SafeSubArray(encodedData, offset, length);
            this.record = this.certStore.FetchPayload(this.nameText, this.encoded);
            this.storeState.HasData = true;
        }

        /// <summary>
        /// Returns the certificate chain from the backend's FindRoutes for the record's subject, or
        /// null when no backend exists. Any exception from the lookup is rethrown as code 274 with
        /// the inner message appended.
        /// </summary>
        public Certificate[] HasKeys() {
            Certificate[] chain;
            if (this.certStore == null) {
                chain = null;
            }
            else {
                try {
                    chain = (Certificate[])this.certStore.FindRoutes(this.record.GetSubject());
                }
                catch (Exception exception) {
                    throw new CodecException(274, "Unable to retrieve certificate chain: " + CodecException.GetMessage(exception));
                }
            }
            return chain;
        }

        public void SetKeyPassword(string password) {
            this.keyPassword = password;
        }

        /// <summary>
        /// A null key password is reported as an empty string.
        /// </summary>
        public string GetKeyPassword() {
            return this.keyPassword != null ? this.keyPassword : "";
        }

        /// <summary>
        /// Fills the encoded cache on first call if it is null or empty. For store type 10, the
        /// record payload is used as is. Otherwise the "CERTIFICATE" section is extracted from a
        /// non-empty payload. An empty payload leaves the cache empty, so the next call tries
        /// again.
        /// </summary>
        public byte[] GetEncoded() {
            if (this.encoded == null || this.encoded.Length == 0) {
                byte[] raw = this.GetRawData();
                if (base.endIndex == 10) {
                    this.encoded = raw;
                }
                else {
                    if (raw.Length > 0) {
                        this.encoded = PemConverter.ExtractPemSection(raw, "CERTIFICATE");
                    }
                }
            }
            return this.encoded;
        }

        /// <summary>
        /// Returns the record payload, or an empty array when no record is loaded.
        /// </summary>
        public byte[] GetRawData() {
            byte[] raw;
            if (this.record == null) {
                raw = EnvironmentInfo.EmptyBytes;
            }
            else {
                raw = this.record.GetPayload();
            }
            return raw;
        }

        public string GetSubjectAltNames() {
            string names = "";
            byte[] data = this.GetExtension("2.5.29.17");
            if (data != null && data.Length > 0) {
                ExtensionList list = new ExtensionList();
                list.Decode(data);
                for (int i = 0; i < list.Items.CountItems(); i++) {
                    StringExtension item = (StringExtension)list.Items.ValueAt(i);
                    if (item.Value != null) {
                        if (ConfigurationRecord.GetHeaderIndex<string>(names, 166, 172) > 0) {
                            names = names + ", ";
                        }
                        names = names + item.Value;
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// Loads the extension list if needed, then returns the content of the first entry whose
        /// name matches the OID. An empty array means either no match or no list.
        /// </summary>
        public byte[] GetExtension(string oid) {
            byte[] value = EnvironmentInfo.EmptyBytes;
            if (this.extensions == null) {
                this.GetExtensions();
            }
            if (this.extensions != null) {
                for (int i = 0; i < this.extensions.CountItems(); i++) {
                    NamedBlob blob = (NamedBlob)this.extensions.ItemAt(i);
                    if (StringMatcher.StringEquals<string, string>(oid, blob.GetName(), 'ÿ', 'ë')) {
                        value = blob.GetContent();
                        break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Replaces the content of the first entry with a matching OID. Otherwise it appends a new
        /// entry holding a copy of the value. When no extension list can be obtained, nothing is
        /// stored and no error is raised.
        /// </summary>
        public void SetExtension(string oid, byte[] value) {
            if (!this.isEditable) {
                throw new CodecException(202, "This property may not be set when a certificate is loaded.");
            }
            if (this.extensions == null) {
                this.GetExtensions();
            }
            if (this.extensions != null) {
                for (int i = 0; i < this.extensions.CountItems(); i++) {
                    NamedBlob blob = (NamedBlob)this.extensions.ItemAt(i);
                    if (StringMatcher.StringEquals<string, string>(oid, blob.GetName(), 'Ϣ', '϶')) {
                        blob.SetContent(value);
                        return;
                    }
                }
                this.extensions.Add(new NamedBlob(oid, PemConverter.CopyBytes(value)));
            }
        }

        /// <summary>
        /// Takes the list from the record only once. Later calls return the same cached list, so
        /// edits made through SetExtension persist across calls.
        /// </summary>
        public TrackedArrayList GetExtensions() {
            if (this.extensions == null && this.record != null) {
                this.extensions = this.record.GetItems();
            }
            return this.extensions;
        }

        public string GetOsMajorVersion() {
            byte[] data = this.GetExtension("2.5.29.37");
            if (data != null && data.Length > 0) {
                string usages = "";
                ExtendedKeyUsage usage = new ExtendedKeyUsage();
                usage.Decode(data);
                for (int i = 0; i < usage.Usages.CountItems(); i++) {
                    usages = usages + (ConfigurationRecord.GetHeaderIndex<string>(usages, 522, 512) > 0 ? ", " : "") + ((StringPacket)usage.Usages.ValueAt(i)).text;
                }
                return usages;
            }
            return "";
        }

        public void SetExtendedKeyUsage(string value) {
            if (!this.isEditable) {
                throw new CodecException(202, "This property may not be set when a certificate is loaded.");
            }
            ExtendedKeyUsage usage = new ExtendedKeyUsage();
            string[] parts = PemConverter.SplitStringSimple(value, ",");
            for (int i = 0; i < parts.Length; i++) {
                string name = SignerInfoHandler.NormalizeText<string>(parts[i], 500, 431);
                StringPacket packet = new StringPacket();
                packet.text = name;
                usage.AddUsage(packet);
            }
            this.SetExtension("2.5.29.37", usage.Encode());
        }

        public string GetAuthorityIssuerName() {
            byte[] data = this.GetExtension("2.5.29.35");
            if (data != null && data.Length > 0) {
                BerCodec reader = new BerCodec(data);
                reader.TrimToContent();
                reader.ReadContentBytes();
                reader.TrimToContent();
                reader.TrimToContent();
                reader.TrimToContent();
                while (!reader.IsAtEnd()) {
                    BerCodec entry = new BerCodec(reader.ReadContentBytes());
                    entry.TrimToContent();
                    if (StringMatcher.StringEquals<string, string>(entry.ReadObjectIdentifierString(), "2.5.4.3", '¢', '¶')) {
                        return PemConverter.DecodeDefault(entry.ReadContentBytes());
                    }
                }
            }
            return "";
        }

        public string GetEffectiveDate() {
            string value;
            if (this.record == null) {
                value = "";
            }
            else {
                // The effective date is taken from the record's title field, and the expiration
                // date below from its content type field.
                value = this.record.GetTitle();
            }
            return value;
        }

        public string GetExpirationDate() {
            string value;
            if (this.record == null) {
                value = "";
            }
            else {
                value = this.record.GetContentType();
            }
            return value;
        }

        /// <summary>
        /// Returns -1 before the effective date, 0 from effective through expiration inclusive, and
        /// 1 after expiration. The current time is formatted and parsed again so that it is
        /// compared at the same whole-second precision as the parsed certificate dates. For
        /// example, a certificate valid until 10:00:00 still gives 0 at 10:00:00 and 1 at 10:00:01.
        /// </summary>
        public int GetValidityStatus() {
            DateTime now = DateHelper.ParseDate(DateHelper.FormatDefault("dd-MMM-yyyy HH:mm:ss"));
            DateTime validFrom = DateHelper.ParseDate(this.GetEffectiveDate());
            DateTime validTo = DateHelper.ParseDate(this.GetExpirationDate());
            int status;
            if (now.CompareTo(validFrom) >= 0) {
                if (now.CompareTo(validTo) <= 0) {
                    status = 0;
                }
                else {
                    status = 1;
                }
            }
            else {
                status = -1;
            }
            return status;
        }

        /// <summary>
        /// Before a record exists, this returns the subject that was set or passed in. Afterwards
        /// it returns the record's own value.
        /// </summary>
        public string GetSubject() {
            if (this.record == null) {
                return this.nameText;
            }
            return this.record.GetCategory();
        }

        public string GetIssuer() {
            string value;
            if (this.record == null) {
                value = "";
            }
            else {
                value = this.record.GetLabel();
            }
            return value;
        }

        /// <summary>
        /// This and the key accessors below check only for a backend. They then call
        /// record.GetSubject(), so they also need a loaded record.
        /// </summary>
        public string GetFriendlyName() {
            string value;
            if (this.certStore == null) {
                value = "";
            }
            else {
                value = this.certStore.ResolveName(this.record.GetSubject());
            }
            return value;
        }

        public bool HasPrivateKey() {
            if (this.certStore == null) {
                return false;
            }
            return this.certStore.HasRoute(this.record.GetSubject());
        }

        public string GetPrivateKey() {
            string value;
            if (this.certStore == null) {
                value = "";
            }
            else {
                value = this.certStore.BuildKey(this.record.GetSubject(), this.keyPassword);
            }
            return value;
        }

        /// <summary>
        /// Builds the public key text from the stored subject and encoded bytes, not from the
        /// record.
        /// </summary>
        public string GetPublicKey() {
            string value;
            if (this.certStore == null) {
                value = "";
            }
            else {
                value = this.certStore.Encode(this.nameText, this.encoded);
            }
            return value;
        }

        /// <summary>
        /// Computes the value once and caches it in startIndex, so later changes are not seen. The
        /// backend's answer is used unless it is -1. In that case the algorithm name decides: 0 for
        /// null or when GetHeaderIndex returns 0, 1 for RSA_RSA, 2 for X957_DSA, and 255 for any
        /// other name. With no backend it returns 0 without caching.
        /// </summary>
        public int GetPublicKeyAlgorithmType() {
            if (this.certStore == null) {
                return 0;
            }
            if (base.startIndex == -1) {
                base.startIndex = this.certStore.GetCount2();
                if (base.startIndex == -1) {
                    string algorithm = this.GetPublicKeyAlgorithm();
                    if (algorithm == null || ConfigurationRecord.GetHeaderIndex<string>(algorithm, 7, 13) == 0) {
                        base.startIndex = 0;
                    }
                    else {
                        if (StringMatcher.StringEquals<string, string>(algorithm, RsaAlgorithmName, 'Ī', 'ľ')) {
                            base.startIndex = 1;
                        }
                        else {
                            if (StringMatcher.StringEquals<string, string>(algorithm, DsaAlgorithmName, 'Ǭ', 'Ǹ')) {
                                base.startIndex = 2;
                            }
                            else {
                                base.startIndex = 255;
                            }
                        }
                    }
                }
            }
            return base.startIndex;
        }

        public string GetPublicKeyAlgorithm() {
            string value;
            if (this.record == null) {
                value = "";
            }
            else {
                value = this.record.GetSummary();
            }
            return value;
        }

        public void SetPublicKeyAlgorithm(string algorithm) {
            if (!this.isEditable) {
                throw new CodecException(202, "This property may not be set when a certificate is loaded.");
            }
            if (this.record != null) {
                this.record.SetSummary(algorithm);
            }
        }

        /// <summary>
        /// Key length comes from the record's count, and is 0 when no record is loaded.
        /// </summary>
        public int GetPublicKeyLength() {
            if (this.record == null) {
                return 0;
            }
            return this.record.GetCount();
        }

        public string GetSignatureAlgorithm() {
            string value;
            if (this.record == null) {
                value = "";
            }
            else {
                value = this.record.GetKeywords();
            }
            return value;
        }

        public string GetSerialNumber() {
            string value;
            if (this.record == null) {
                value = "";
            }
            else {
                value = this.record.GetComment();
            }
            return value;
        }

        /// <summary>
        /// Unlike the neighbouring getters, this and GetThumbprintMd5 have no null check, so they
        /// require a loaded record.
        /// </summary>
        public string GetThumbprintSha1() {
            string value = this.record.GetOwner();
            return value;
        }

        public string GetThumbprintMd5() {
            string value = this.record.GetAuthor();
            return value;
        }

        /// <summary>
        /// Walks the eight bits in table order and appends the name of each set bit, clearing every
        /// bit as it goes. Any bits left afterwards are reported as "Other Purposes" in hex. For
        /// example, flags 160 (128 + 32) give "Digital Signatures, Key Encryption".
        /// </summary>
        public string GetUsageText() {
            int flags = this.GetUsageFlags();
            string text = "";
            if (flags != 0) {
                for (int i = 0; i < KeyUsageBits.Length; i++) {
                    if ((flags & KeyUsageBits[i]) == KeyUsageBits[i]) {
                        if (ConfigurationRecord.GetHeaderIndex<string>(text, 38, 44) > 0) {
                            text = text + ", ";
                        }
                        text = text + KeyUsageNames[i];
                    }
                    flags &= ~KeyUsageBits[i];
                }
            }
            if (flags != 0) {
                if (ConfigurationRecord.GetHeaderIndex<string>(text, 670, 660) > 0) {
                    text = text + ", ";
                }
                text = text + "Other Purposes: " + PemConverter.LongToHexString(flags, 4);
            }
            return text;
        }

        /// <summary>
        /// Names are matched without regard to case, and unknown names are silently dropped.
        /// "Digital Signatures, Key Signing" gives 128 | 2 = 130. An empty or all-unknown value
        /// gives 0, which removes the key usage extension.
        /// </summary>
        public void SetUsage(string value) {
            if (!this.isEditable) {
                throw new CodecException(202, "This property may not be set when a certificate is loaded.");
            }
            int flags = 0;
            string[] parts = PemConverter.SplitStringSimple(value, ",");
            for (int i = 0; i < parts.Length; i++) {
                string name = SignerInfoHandler.NormalizeText<string>(parts[i], 147, 200);
                for (int j = 0; j < KeyUsageNames.Length; j++) {
                    if (PemConverter.EqualsIgnoreCase(name, KeyUsageNames[j])) {
                        flags |= KeyUsageBits[j];
                    }
                }
            }
            this.SetUsageFlags(flags);
        }

        public int GetUsageFlags() {
            byte[] data = this.GetExtension("2.5.29.15");
            if (data != null && data.Length != 0) {
                BufferPacket packet = new BufferPacket();
                packet.Decode(data);
                int value = PemConverter.ReadInt(packet.data, 0, packet.data.Length);
                return value & 255;
            }
            return 0;
        }

        public void SetUsageFlags(int flags) {
            if (!this.isEditable) {
                throw new CodecException(202, "This property may not be set when a certificate is loaded.");
            }
            if (flags > 0) {
                BufferPacket packet = new BufferPacket();
                packet.data = PemConverter.IntToBigEndianBytes(flags, 2);
                this.SetExtension("2.5.29.15", packet.Encode());
            }
            else {
                if (this.extensions == null) {
                    this.GetExtensions();
                }
                if (this.extensions != null) {
                    for (int i = 0; i < this.extensions.CountItems(); i++) {
                        NamedBlob blob = (NamedBlob)this.extensions.ItemAt(i);
                        if (StringMatcher.StringEquals<string, string>("2.5.29.15", blob.GetName(), '2', '&')) {
                            this.extensions.RemoveIndex(i);
                            break;
                        }
                    }
                }
            }
        }

        public string GetVersion() {
            if (this.record == null) {
                return "";
            }
            return this.record.GetVersion();
        }

        /// <summary>
        /// The direct cast throws InvalidCastException if the backend returns something other than
        /// a KeyPairHandle. GetPublicKeyObject below uses "as" and returns null in that case.
        /// </summary>
        public KeyPairHandle GetPrivateKeyObject() {
            object key;
            if (this.certStore == null) {
                key = null;
            }
            else {
                key = this.certStore.Open(this.record.GetSubject(), this.keyPassword);
            }
            return (KeyPairHandle)key;
        }

        public IPublicKey GetPublicKeyObject() {
            object key;
            if (this.certStore == null) {
                key = null;
            }
            else {
                key = this.certStore.Create(this.nameText, this.encoded);
            }
            return key as IPublicKey;
        }

        /// <summary>
        /// Throws code 0 both when the key is not an IStateOutput and when no key is returned at
        /// all.
        /// </summary>
        private IStateOutput GetRsaPrivateKey() {
            object key = this.GetPrivateKeyObject();
            IStateOutput rsaKey = key as IStateOutput;
            if (rsaKey == null) {
                throw new CodecException(0, "Private key found with algorithm other than RSA.");
            }
            return rsaKey;
        }

        public byte[] GetPrivateKeyOutputBytes() {
            return this.GetRsaPrivateKey().GetOutputState().ToByteArray();
        }

        public byte[] GetPrivateKeyStateBytes() {
            return this.GetRsaPrivateKey().GetState().ToByteArray();
        }

        public IntPtr GetHandle() {
            if (this.certStore == null) {
                return IntPtr.Zero;
            }
            return this.certStore.GetHandle();
        }

        /// <summary>
        /// Creates a CharTableC backend when none exists, then hands it the handle through Release.
        /// </summary>
        public void SetHandle(IntPtr handle) {
            if (this.certStore == null) {
                this.certStore = new CharTableC();
            }
            this.certStore.Release(handle);
        }

        /// <summary>
        /// Builds an SSH-style public key blob. For type 1 the blob is "ssh-rsa" followed by two
        /// length-prefixed values. For type 2 it is an empty name followed by four values. If no
        /// usable key object exists, the public key text may be parsed as a new certificate to get
        /// one. The blob goes through two PemConverter encodings, and the result is read two
        /// characters at a time with ":" between pairs. Any CodecException gives an empty string.
        /// </summary>
        public string GetSshFingerprint() {
            string fingerprint = "";
            try {
                PacketBuffer buffer = new PacketBuffer();
                IPublicKey publicKey = this.GetPublicKeyObject();
                if (publicKey == null && ConfigurationRecord.GetHeaderIndex<string>(this.GetPublicKey(), 576, 586) > 0) {
                    Certificate keyCertificate = new Certificate(PemConverter.EncodePlatformDefault(this.GetPublicKey()));
                    publicKey = keyCertificate.GetPublicKeyObject();
                }
                if (publicKey != null) {
                    if (this.GetPublicKeyAlgorithmType() == 1) {
                        IStateReader rsaKey = publicKey as IStateReader;
                        if (rsaKey == null && ConfigurationRecord.GetHeaderIndex<string>(this.GetPublicKey(), 697, 691) > 0) {
                            Certificate keyCertificate = new Certificate(PemConverter.EncodePlatformDefault(this.GetPublicKey()));
                            rsaKey = keyCertificate.GetPublicKeyObject() as IStateReader;
                        }
                        if (rsaKey != null) {
                            buffer.WriteString("ssh-rsa");
                            buffer.WritePrefixedBytes(rsaKey.GetReaderState().ToByteArray());
                            buffer.WritePrefixedBytes(rsaKey.GetState().ToByteArray());
                        }
                    }
                    else {
                        if (this.GetPublicKeyAlgorithmType() == 2) {
                            IDuplexChannel dsaKey = publicKey as IDuplexChannel;
                            if (dsaKey != null) {
                                buffer.WriteString("");
                                buffer.WritePrefixedBytes(dsaKey.GetStates().GetReadState().ToByteArray());
                                buffer.WritePrefixedBytes(dsaKey.GetStates().GetWriteState().ToByteArray());
                                buffer.WritePrefixedBytes(dsaKey.GetStates().GetSyncState().ToByteArray());
                                buffer.WritePrefixedBytes(dsaKey.GetChannelState().ToByteArray());
                            }
                        }
                    }
                }
                // An empty buffer means no RSA or DSA key was written, and the fingerprint stays
                // "".
                if (buffer.GetLength() > 0) {
                    byte[] blob = buffer.ToArray();
                    byte[] hex = PemConverter.EncodeToBytes(8, PemConverter.EncodeToBytes(6, blob));
                    int index = 0;
                    // Assumes an even length, since each pass reads two bytes. For example,
                    // "a1b2c3" becomes "a1:b2:c3".
                    while (index < hex.Length) {
                        fingerprint = fingerprint + (char)hex[index++];
                        fingerprint = fingerprint + (char)hex[index++];
                        if (index < hex.Length) {
                            fingerprint = fingerprint + ":";
                        }
                    }
                }
            }
            catch (CodecException) {
            }
            return fingerprint;
        }

        /// <summary>
        /// Checks at most the first 5000 bytes. If any byte is outside 43..122 and is not space,
        /// CR, LF or tab, the input is returned unchanged. If all checked bytes pass, the data is
        /// passed through PemConverter.EncodeBase64. An empty array skips the loop and goes
        /// straight to that call.
        /// </summary>
        internal static byte[] ConvertIfText(byte[] data) {
            int limit = 5000;
            if (data.Length < 5000) {
                limit = data.Length;
            }
            for (int i = 0; i < limit; i++) {
                if ((data[i] >= 43 || data[i] == 32 || data[i] == 13 || data[i] == 10 || data[i] == 9) && data[i] <= 122) {
                    continue;
                }
                return data;
            }
            return PemConverter.EncodeBase64(data);
        }

        /// <summary>
        /// MemberwiseClone is shallow. The clone shares the byte arrays, record, extension list,
        /// backend and storeState with the original, so changes through one are visible through the
        /// other.
        /// </summary>
        public override object Clone() {
            return this.MemberwiseClone();
        }
    }
}
