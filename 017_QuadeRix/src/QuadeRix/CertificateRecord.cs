namespace QuadeRix {
    using System;



internal sealed class CertificateRecord : EdiNodeBase, IListReader, IDisposable{
    public const String DateTemplate = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";
    public const String RsaAlgorithmName = "RSA_RSA";
    public const String DsaAlgorithmName = "X957_DSA";
    public const Int32 UnknownKeyKind = 0;
    public const Int32 RsaKeyKind = 1;
    public const Int32 DsaKeyKind = 2;


    protected internal static Int32[] KeyUsageBits = new Int32[] {
    128,
    64,
    32,
    16,
    8,
    4,
    2,
    1};


    protected internal static String[] KeyUsageNames = new String[] {
    "Digital Signatures",
    "Key Authentication",
    "Key Encryption",
    "Data Encryption",
    "Key Agreement",
    "Certificate Signing",
    "Key Signing",
    "Encryption Only"};


    private Byte[] certData;


    private String keyPassword;


    private String loadedSubject;


    private String storePassword;


    private String subject;


    private Int32 storeType;


    private IFileSession store;


    private CertificateRecordState.StoreState edh;

    String[] IListReader.GetNames() {
        {
            Object names = (new String[] {
                        "StoreType",
                        "Store",
                        "StorePassword",
                        "Subject"});

            return (String[])names;
        }}
    Boolean IListReader.GetCertificate() {
        {
            Boolean result = true;
            return result;
        }}

    public void Dispose() {
        {
            bool flag = this.store != null;
            if (flag) {
                this.store.CloseStore();
            }
        }}


    public CertificateRecord ()
        : base() {
        {
            this.edh = new CertificateRecordState.StoreState();
            this.certData = EdiConstants2.EmptyBytes;
            Byte[] storeName = EncodingHelper.EncodeDefault("MY");
            this.edh.StoreName = (Byte[])storeName;
            this.keyPassword = "";
            this.loadedSubject = "";
            this.storePassword = "";
            this.subject = "";
            Int32 keyKind = -1;
            this.edh.KeyKind = keyKind;
            this.storeType = 0;
            object settings = null;
            this.edh.Settings = (ConnectionSettings14)settings;
            Object extensions = null;
            this.edh.Extensions = extensions as ElementList;
            this.store = null;
            bool editable = false;
            this.edh.Editable = editable;
            Boolean loaded = false;
            this.edh.Loaded = loaded;
            Boolean editableNew = true;
            this.edh.Editable = editableNew;
            Object newSettings = new ConnectionSettings14();
            this.edh.Settings = (ConnectionSettings14)newSettings;
        }
    }


    public CertificateRecord (ConnectionSettings14 accessKey)
        : base() {
        {
            this.edh = new CertificateRecordState.StoreState();
            this.certData = EdiConstants2.EmptyBytes;
            Object storeName = EncodingHelper.EncodeDefault("MY");
            this.edh.StoreName = (Byte[])storeName;
            this.keyPassword = "";
            this.loadedSubject = "";
            this.storePassword = "";
            this.subject = "";
            Int32 keyKind = -1;
            this.edh.KeyKind = keyKind;
            this.storeType = 0;
            object settings = null;
            this.edh.Settings = settings as ConnectionSettings14;
            object extensions = null;
            this.edh.Extensions = extensions as ElementList;
            this.store = null;
            bool editable = false;
            this.edh.Editable = editable;
            Boolean loaded = false;
            this.edh.Loaded = loaded;
            Object givenSettings = accessKey;
            this.edh.Settings = (ConnectionSettings14)givenSettings;
            Boolean editableFinal = false;
            this.edh.Editable = editableFinal;
        }
    }


    public CertificateRecord (Int32 store, Byte[] storeData, String storePassword, String subject, Byte[] certData)
        : this() {
        {
            CertificateRecord self = this;
            bool editable = false;
            self.edh.Editable = editable;
            this.Load(store, storeData, storePassword, subject, certData);
        }
    }


    public CertificateRecord (Int32 store, Byte[] storeData, String storePassword, String subject)
        : this(store, storeData, storePassword, subject, EdiConstants2.EmptyBytes) {
    }


    public CertificateRecord (Int32 store, String storePath, String storePassword, String subject)
        : this(store, EncodingHelper.EncodeDefault(storePath), storePassword, subject, EdiConstants2.EmptyBytes) {
    }


    public CertificateRecord (Int32 store, String storePath, String storePassword, Byte[] certData)
        : this(store, EncodingHelper.EncodeDefault(storePath), storePassword, "", certData) {
    }


    public CertificateRecord (Int32 store, Byte[] storeData, String storePassword, Byte[] certData)
        : this(store, storeData, storePassword, "", certData) {
    }


    public CertificateRecord (Byte[] encodedCert)
        : this(9, encodedCert, "", "*", EdiConstants2.EmptyBytes) {
    }


    public CertificateRecord (String encodedCert)
        : this(8, EncodingHelper.EncodeDefault(encodedCert), "", "*", EdiConstants2.EmptyBytes) {
    }

    private void Load (Int32 aStore, Byte[] aStoreData, String aStorePassword, String aSubject, Byte[] aCertData) {
        {
            this.storeType = aStore;
            CertificateRecord self = this;
            Array storeCopy = EncodingHelper.CopyBytes(aStoreData);
            self.edh.StoreName = (Byte[])storeCopy;
            this.storePassword = aStorePassword;
            this.subject = aSubject;
            this.certData = EncodingHelper.CopyBytes(aCertData);
            this.keyPassword = aStorePassword;
            this.CreateStore();
            CertificateRecord target = this;
            Object found = this.store.Lookup(aSubject, aCertData);
            target.edh.Settings = found as ConnectionSettings14;
            this.loadedSubject = aSubject;
            CertificateRecord loadedTarget = this;
            Boolean loaded = true;
            loadedTarget.edh.Loaded = loaded;
        }
    }

    private void CreateStore () {
        {
            bool flag = this.storeType == 11 || this.storeType == 12;
            if (flag) {
                this.store = new Pkcs7CertificateReader();
            } else {
                flag = SessionBase.usePlatformSecurity;
                if (flag) {
                    this.store = new CertificateStore3();
                } else {
                    flag = this.storeType == 0 || this.storeType == 1;
                    if (flag) {
                        this.store = new CertificateStore2();
                    } else {
                        flag = this.storeType >= 6;
                        if (flag) {
                            this.store = new KeyStore();
                            flag = this.edh.StoreName.Length > 0 && this.storeType != 6 && this.storeType != 8;
                            if (flag) {
                                this.certData = EncodingHelper.CopyBytes ((Byte[])this.edh.StoreName);
                            }
                        } else {
                            flag = this.storeType == 3 || this.storeType == 2;
                            if (flag) {
                                this.store = new CertificateStore4();
                            } else {
                                throw new ConnectionException(271, "Store type not supported.");
                            }
                        }
                    }
                }
            }
            this.store.OpenStore(this.storeType, (Byte[])this.edh.StoreName, this.storePassword);

        }
    }


    public void ImportCertificate (String privateKeyPassword, String certPassword) {
        {
            CertificateRecord self = this;
            Object found = this.store.Lookup(privateKeyPassword, certPassword);
            self.edh.Settings = found as ConnectionSettings14;
        }
    }


    public ConnectionSettings14 GetCertificate() {
        {
            object settings = this.edh.Settings;
            return (settings as ConnectionSettings14);
        }
    }


    public void SaveCertificate () {
        {
            bool flag = this.edh.Settings != null;
            if (flag) {
                this.store.RemoveCertificate(this.edh.Settings.GetOwner());
            }
        }
    }


    public IFileSession GetLookupText() {
        {
            object currentStore = this.store;
            return (currentStore as IFileSession);
        }
    }


    public Boolean IsReadOnly() {
        {
            bool editable = this.edh.Editable;
            return editable;
        }
    }


    public void SetReadOnly (Boolean value) {
        {
            CertificateRecord self = this;
            Boolean editable = value;
            self.edh.Editable = editable;
        }
    }


    public Byte[] GetStoreBytes() {
        {
            object storeData = this.edh.StoreName;
            return (storeData as Byte[]);
        }
    }


    public String GetDotNetLabelText() {
        {
            object password = this.storePassword;
            return (password as String);
        }
    }


    public Int32 GetStoreType() {
        {
            int type = this.storeType;
            return type;
        }
    }


    public void SetStoreType (Int32 value) {
        {
            bool flag = this.edh.Loaded;
            if (flag) {
                throw new ConnectionException(290, "This field cannot be set if a certificate is already loaded.");
            }
            this.storeType = value;
        }
    }


    public void SetStoreData (Byte[] value) {
        {
            bool flag = this.edh.Loaded;
            if (flag) {
                throw new ConnectionException(290, "This field cannot be set if a certificate is already loaded.");
            }
            CertificateRecord self = this;
            object storeCopy = EncodingHelper.CopyBytes(value);
            self.edh.StoreName = (Byte[])storeCopy;
        }
    }


    public void SetStoreDataRange (Byte[] value, Int32 offset, Int32 count) {
        {
            bool flag = this.edh.Loaded;
            if (flag) {
                throw new ConnectionException(290, "This field cannot be set if a certificate is already loaded.");
            }
            CertificateRecord self = this;
            object storeSlice = EncodingHelper.SliceBytes(value, offset, count);
            self.edh.StoreName = (Byte[])storeSlice;
        }
    }


    public void SetStorePath (String value) {
        {
            bool flag = this.edh.Loaded;
            if (flag) {
                throw new ConnectionException(290, "This field cannot be set if a certificate is already loaded.");
            }
            this.storePassword = value;
            this.keyPassword = value;
            this.CreateStore();
        }
    }


    public void LoadBySubject (String value) {
        {
            bool flag = this.edh.Loaded;
            if (flag) {
                throw new ConnectionException(290, "This field cannot be set if a certificate is already loaded.");
            }
            this.subject = value;
            flag = this.store == null;
            if (flag) {
                this.CreateStore();
            }
            CertificateRecord target = this;
            object found = this.store.Lookup(value, this.certData);
            target.edh.Settings = found as ConnectionSettings14;
            CertificateRecord loadedTarget = this;
            Boolean loaded = true;
            loadedTarget.edh.Loaded = loaded;
        }
    }


    public void LoadFromData (Byte[] value) {
        {
            bool flag = this.edh.Loaded;
            if (flag) {
                throw new ConnectionException(290, "This field cannot be set if a certificate is already loaded.");
            }
            this.certData = EncodingHelper.CopyBytes(value);
            CertificateRecord target = this;
            object found = this.store.Lookup(this.subject, value);
            target.edh.Settings = (ConnectionSettings14)found;
            CertificateRecord loadedTarget = this;
            Boolean loaded = true;
            loadedTarget.edh.Loaded = loaded;
        }
    }


    public void LoadFromDataRange (Byte[] value, Int32 offset, Int32 count) {
        {
            bool flag = this.edh.Loaded;
            if (flag) {
                throw new ConnectionException(290, "This field cannot be set if a certificate is already loaded.");
            }
            this.certData = EncodingHelper.SliceBytes(value, offset, count);
            CertificateRecord target = this;
            object found = this.store.Lookup(this.subject, this.certData);
            target.edh.Settings = found as ConnectionSettings14;
            CertificateRecord loadedTarget = this;
            Boolean loaded = true;
            loadedTarget.edh.Loaded = loaded;
        }
    }


    public CertificateRecord[] GetChain() {
        {
            Object chain;
            bool flag = this.store == null;
            if (flag) {
                chain = null;
            } else {
                try {
                    chain = this.store.FindCertificates(this.edh.Settings.GetOwner());
                }
                catch (Exception ex) {
                    Object error = ex;
                    throw new ConnectionException(274, "Unable to retrieve certificate chain: " + ConnectionException.GetExceptionText(error as Exception));
                }
            }
            return chain as CertificateRecord[];
        }
    }


    public void SetAlias (String data) {
        this.keyPassword = data;
    }


    public String GetAlias() {
        {
            Object alias = this.keyPassword != null ? this.keyPassword : "";
            return (alias as String);
        }
    }


    public Byte[] GetExportData () {
        {
            Object data;
            if (CryptoKeyCodec.Counter == 1) {
                data = this.GetXmlBytes();
            } else {
                data = this.GetRawData();
            }
            return data as Byte[];
        }
    }


    public Byte[] GetRawData () {
        {
            Object rawData;
            bool flag = this.certData == null || this.certData.Length == 0;
            if (flag) {
                Object certBytes = this.GetCertBytes();
                Object certArray = (Byte[])certBytes;
                flag = this.storeType == 13 || this.storeType == 10;
                if (flag) {
                    this.certData = (Byte[])certArray;
                } else {
                    flag = ((Byte[])certBytes).Length > 0;
                    if (flag) {
                        this.certData = EncodingHelper.WrapWithLabel((Byte[])certBytes, "CERTIFICATE");
                    }
                }
            }
            rawData = this.certData;
            return rawData as Byte[];
        }
    }


    public Byte[] GetChainBytes () {
        {
            Object chain = this.GetChain();
            Object signedData = Pkcs7CertificateReader.CreateSignedData();
            Int32 i = 0;
            while (i < (chain as CertificateRecord[]).Length) {
                EdiNodeBase node = (chain as CertificateRecord[])[i];
                Object certBytes = ((CertificateRecord)node).GetCertBytes();
                Pkcs7CertificateReader.AddContent((ContentInfoParser)signedData, (Byte[])certBytes);
                i++;
            }
            Object encoded = ((ContentInfoParser)signedData).Encode();
            return (Byte[])encoded;
        }
    }


    public Byte[] GetXmlBytes () {
        {
            Object xmlBytes = this.BuildXmlBytes(true);
            return xmlBytes as Byte[];
        }
    }


    public Byte[] BuildXmlBytes (Boolean newline) {
        {
            Object result;
            bool flag = this.edh.Settings == null;
            if (flag) {
                result = EdiConstants2.EmptyBytes;
            } else {
                Object certBytes = this.GetCertBytes();
                Object text = "";
                flag = this.edh.Settings.IsEnabled() || certBytes == null || (certBytes as Byte[]).Length <= 0;
                if (flag) {
                    flag = newline;
                    if (flag) {
                        text = this.GetPemText();
                    }
                    flag = EncodingHelper.IsNullOrEmpty(text as String);
                    if (flag) {
                        text = this.GetBase64Text();
                    }
                } else {
                    text = "<X509Data><X509Certificate>";
                    text = text as String + EncodingHelper.DecodeBytesToText(EncodingHelper.TransformBytes ((Byte[])certBytes, 0, (certBytes as Byte[]).Length, true, 72));
                    text = text as String + "</X509Certificate></X509Data>";
                }
                result = EncodingHelper.EncodeDefault(text as String);
            }
            return (Byte[])result;
        }
    }


    public Byte[] GetCertBytes () {
        {
            Object certBytes;
            bool flag = this.edh.Settings == null;
            if (flag) {
                certBytes = EdiConstants2.EmptyBytes;
            } else {
                certBytes = this.edh.Settings.GetData();
            }
            return (Byte[])certBytes;
        }
    }


    public String GetSubjectAltNameText () {
        {
            Object text = "";
            Object extension = this.GetExtension("2.5.29.17");
            bool flag = (extension as Byte[]) is Byte[] && (extension as Byte[]).Length > 0;
            if (flag) {
                Object names = (new MulticastInterfaceList());
                (names as MulticastInterfaceList).DecodeExact(extension as Byte[]);
                Int32 i = 0;
                while (i < (names as MulticastInterfaceList).GetChildCount()) {
                    Object name = (SubjectAltName)(names as MulticastInterfaceList).GetChild(i);
                    flag = (name as SubjectAltName).Text != null;
                    if (flag) {
                        flag = (text as String).Length > 0;
                        if (flag) {
                            text = text as String + ", ";
                        }
                        text = text as String + (name as SubjectAltName).Text;
                    }
                    i++;
                }
            }
            return (String)text;
        }
    }


    public String GetSubjectAltNameValue () {
        {
            Object extension = this.GetExtension("2.5.29.17");
            Object value;
            bool flag = (extension as Byte[]) is Byte[] && (extension as Byte[]).Length > 0;
            if (flag) {
                value = CryptoKeyCodec.FormatSubjectAltNames(extension as Byte[]);
            } else {
                value = "";
            }
            return value as String;
        }
    }


    public void SetSubjectAltName (String altNames) {
        {
            ConstructedValue names = CryptoKeyCodec.ParseSubjectAltNames(altNames);
            this.SetExtension("2.5.29.17", (names as MulticastInterfaceList).Encode());
        }
    }


    public Byte[] GetExtension (String oid) {
        {
            Object data = EdiConstants2.EmptyBytes;
            bool flag = this.edh.Extensions == null;
            if (flag) {
                this.EnsureExtensions();
            }
            flag = this.edh.Extensions != null;
            if (flag) {
                Int32 i = 0;
                while (i < this.edh.Extensions.GetCount()) {
                    Object item = (BinaryPayload)this.edh.Extensions.GetAt(i);
                    flag = oid == (item as BinaryPayload).GetName();
                    if (flag) {
                        data = (item as BinaryPayload).GetData();
                        break;
                    }
                    i++;
                }
            }
            Object result = (Byte[])data;
            return (Byte[])result;
        }
    }


    public void SetExtension (String oid, Byte[] value) {
        {
            bool flag = this.edh.Editable;
            if (!flag) {
                throw new ConnectionException(202, "This property may not be set when a certificate is loaded.");
            }
            flag = this.edh.Extensions == null;
            if (flag) {
                this.EnsureExtensions();
            }
            flag = this.edh.Extensions != null;
            if (flag) {
                Int32 i = 0;
                while (i < this.edh.Extensions.GetCount()) {
                    Object item = (BinaryPayload)this.edh.Extensions.GetAt(i);
                    flag = oid == (item as BinaryPayload).GetName();
                    if (flag) {
                        (item as BinaryPayload).SetData(value);
                        return;
                    }
                    i++;
                }
                this.edh.Extensions.Add(new BinaryPayload(oid, EncodingHelper.CopyBytes(value), false));
            }
        }
    }


    public ElementList EnsureExtensions () {
        {
            bool flag = this.edh.Extensions == null && this.edh.Settings != null;
            if (flag) {
                CertificateRecord self = this;
                Object items = this.edh.Settings.GetItems();
                self.edh.Extensions = items as ElementList;
            }
            Object extensions = this.edh.Extensions;
            return (ElementList)extensions;
        }
    }


    public String GetEnhancedKeyUsage () {
        {
            Object extension = this.GetExtension("2.5.29.37");
            Object usages;
            bool flag = extension is Byte[] && (extension as Byte[]).Length > 0;
            if (flag) {
                usages = "";
                Object decoded = new ExtendedKeyUsage();
                (decoded as ExtendedKeyUsage).DecodeExact(extension as Byte[]);
                Int32 i = 0;
                while (i < (decoded as ExtendedKeyUsage).GetChildCount()) {
                    usages = (usages as String) + ((usages as String).Length > 0 ? ", " : "") + ((ObjectIdentifierDecoder)(decoded as ExtendedKeyUsage).GetChild(i)).Oid;
                    i++;
                }
            } else {
                usages = "";
            }
            return usages as String;
        }
    }


    public void SetEnhancedKeyUsage (String eku) {
        {
            bool flag = this.edh.Editable;
            if (!flag) {
                throw new ConnectionException(202, "This property may not be set when a certificate is loaded.");
            }
            Object usages = new ExtendedKeyUsage();
            Object parts = EncodingHelper.SplitTextDefault(eku, ",");
            Int32 i = 0;
            while (i < (parts as String[]).Length) {
                ObjectIdentifierDecoder oid = new ObjectIdentifierDecoder();
                oid.Oid = (String)QuadeRix.EnumParser.I<String>((parts as String[])[i], 984, 978);
                (usages as ExtendedKeyUsage).AddChild(oid);
                i++;
            }
            this.SetExtension("2.5.29.37", (usages as ExtendedKeyUsage).Encode());
        }
    }


    public String GetDetailText () {
        {
            Object text;
            bool flag = this.edh.Settings == null;
            if (flag) {
                text = "";
            } else {
                text = this.edh.Settings.GetKey();
            }
            return (text as String);
        }
    }


    public String GetValidFromText () {
        {
            Object text;
            bool flag = this.edh.Settings == null;
            if (flag) {
                text = "";
            } else {
                text = this.edh.Settings.GetLabel();
            }
            return (text as String);
        }
    }


    public String GetValidToText () {
        {
            Object text;
            bool flag = this.edh.Settings == null;
            if (flag) {
                text = "";
            } else {
                text = this.edh.Settings.GetUserName();
            }
            return text as String;
        }
    }


    public Int32 CheckValidity () {
        {
            DateTime now = DateTimeHelper.ParseDate(DateTimeHelper.FormatDate("dd-MMM-yyyy HH:mm:ss"));
            DateTime validFrom = DateTimeHelper.ParseDate(this.GetValidFromText());
            DateTime validTo = DateTimeHelper.ParseDate(this.GetValidToText());
            Int32 result;
            bool flag = now.CompareTo(validFrom) >= 0;
            if (!flag) {
                result = -1;
            } else {
                flag = now.CompareTo(validTo) <= 0;
                if (!flag) {
                    result = 1;
                } else {
                    result = 0;
                }
            }
            return result;
        }
    }


    public String GetSubjectName () {
        {
            Object name;
            bool flag = this.edh.Settings == null;
            if (flag) {
                name = this.subject;
            } else {
                name = this.edh.Settings.GetUser();
            }
            return name as String;
        }
    }


    public String GetPasswordValue () {
        {
            Object value = this.loadedSubject;
            return (value as String);
        }
    }


    public String GetSerialNumber () {
        {
            Object serial;
            bool flag = this.edh.Settings == null;
            if (flag) {
                serial = "";
            } else {
                serial = this.edh.Settings.GetTitle();
            }
            return (serial as String);
        }
    }


    public String GetKeyContainer () {
        {
            Object container;
            bool flag = this.store == null;
            if (flag) {
                container = "";
            } else {
                container = this.store.GetKeyContainerName(this.edh.Settings.GetOwner());
            }
            return (container as String);
        }
    }


    public Boolean HasPrivateKey () {
        {
            bool hasKey;
            bool flag = this.store == null;
            if (flag) {
                hasKey = false;
            } else {
                hasKey = this.store.HasPrivateKey(this.edh.Settings.GetOwner());
            }
            return hasKey;
        }
    }


    public String GetTextData () {
        {
            Object text;
            if (CryptoKeyCodec.Counter == 1) {
                text = this.GetPemText();
            } else {
                text = this.GetPasswordText();
            }
            return text as String;
        }
    }


    public String GetCharData () {
        {
            Object text;
            if (CryptoKeyCodec.Counter == 1) {
                text = this.GetBase64Text();
            } else {
                text = this.GetStoreText();
            }
            return text as String;
        }
    }


    public String GetPasswordText () {
        {
            Object pem;
            bool flag = this.store == null;
            if (flag) {
                pem = "";
            } else {
                pem = this.store.ExportPrivateKeyPem(this.edh.Settings.GetOwner(), this.keyPassword);
            }
            return pem as String;
        }
    }


    public String GetStoreText () {
        {
            Object pem;
            bool flag = this.store == null;
            if (flag) {
                pem = "";
            } else {
                pem = this.store.ExportPublicKeyPem(this.subject, this.certData);
            }
            return pem as String;
        }
    }


    public String GetPemText () {
        {
            Object xml;
            bool flag = this.store == null || !this.HasPrivateKey();
            if (flag) {
                xml = "";
            } else {
                xml = CryptoKeyCodec.ExportPublicKeyXml(this, true);
            }
            return xml as String;
        }
    }


    public String GetBase64Text () {
        {
            Object xml;
            bool flag = this.store == null;
            if (flag) {
                xml = "";
            } else {
                xml = CryptoKeyCodec.ExportPublicKeyXml(this, false);
            }
            return xml as String;
        }
    }


    public Int32 GetKeyKind () {
        {
            Object algorithm;
            Int32 result;
            bool flag = this.store == null;
            if (flag) {
                result = 0;
            } else {
                flag = this.edh.KeyKind == -1;
                if (flag) {
                    CertificateRecord self = this;
                    Int32 position = this.store.GetPosition();
                    self.edh.KeyKind = position;
                    flag = this.edh.KeyKind == -1;
                    if (flag) {
                        algorithm = this.GetKeyAlgorithmName();
                        flag = !(algorithm is String) || (algorithm as String).Length == 0;
                        if (flag) {
                            CertificateRecord unknownTarget = this;
                            Int32 unknownKind = 0;
                            unknownTarget.edh.KeyKind = unknownKind;
                        } else {
                            flag = (algorithm as String).ToUpper() == RsaAlgorithmName;
                            if (flag) {
                                CertificateRecord rsaTarget = this;
                                Int32 rsaKind = 1;
                                rsaTarget.edh.KeyKind = rsaKind;
                            } else {
                                flag = (algorithm as String).ToUpper() == DsaAlgorithmName;
                                if (flag) {
                                    CertificateRecord dsaTarget = this;
                                    Int32 dsaKind = 2;
                                    dsaTarget.edh.KeyKind = dsaKind;
                                } else {
                                    CertificateRecord otherTarget = this;
                                    Int32 otherKind = 255;
                                    otherTarget.edh.KeyKind = otherKind;
                                }
                            }
                        }
                    }
                }
                result = this.edh.KeyKind;
            }
            return result;
        }
    }


    public String GetKeyAlgorithmName () {
        {
            Object name;
            bool flag = this.edh.Settings == null;
            if (flag) {
                name = "";
            } else {
                name = this.edh.Settings.GetNote();
            }
            return (name as String);
        }
    }


    public void SetKeyAlgorithm (String value) {
        {
            bool flag = this.edh.Editable;
            if (!flag) {
                throw new ConnectionException(202, "This property may not be set when a certificate is loaded.");
            }
            flag = this.edh.Settings != null;
            if (flag) {
                this.edh.Settings.SetNote(value);
            }
        }
    }


    public Int32 GetVersion () {
        {
            Int32 version;
            bool flag = this.edh.Settings == null;
            if (flag) {
                version = 0;
            } else {
                version = this.edh.Settings.GetSequence();
            }
            return version;
        }
    }


    public String GetFriendlyName () {
        {
            Object name;
            bool flag = this.edh.Settings == null;
            if (flag) {
                name = "";
            } else {
                name = this.edh.Settings.GetHost();
            }
            return name as String;
        }
    }


    public String GetSubjectSummary () {
        {
            Object summary;
            bool flag = this.edh.Settings == null;
            if (flag) {
                summary = "";
            } else {
                summary = this.edh.Settings.GetPath();
            }
            return (summary as String);
        }
    }


    public String GetThumbprintText () {
        {
            Object text = this.edh.Settings.GetPassword();
            return text as String;
        }
    }


    public String GetIssuerText () {
        {
            Object text = this.edh.Settings.GetDomain();
            return text as String;
        }
    }


    public String GetOidText () {
        {
            Object text = this.edh.Settings.GetHint();
            return text as String;
        }
    }


    public String GetKeyUsageText () {
        {
            Int32 flags = this.GetKeyUsageFlags();
            Object text = "";
            bool flag = flags != 0;
            if (flag) {
                Int32 i = 0;
                while (i < CertificateRecord.KeyUsageBits.Length) {
                    flag = (flags & CertificateRecord.KeyUsageBits[i]) == CertificateRecord.KeyUsageBits[i];
                    if (flag) {
                        flag = (text as String).Length > 0;
                        if (flag) {
                            text = text as String + ", ";
                        }
                        text = text as String + CertificateRecord.KeyUsageNames[i];
                    }
                    flags &= ~CertificateRecord.KeyUsageBits[i];
                    i++;
                }
            }
            flag = flags != 0;
            if (flag) {
                flag = (text as String).Length > 0;
                if (flag) {
                    text = text as String + ", ";
                }
                text = text as String + "Other Purposes: " + EncodingHelper.FormatLongAsText(flags, 4);
            }
            return (text as String);
        }
    }


    public void SetKeyUsageText (String value) {
        {
            bool flag = this.edh.Editable;
            if (!flag) {
                throw new ConnectionException(202, "This property may not be set when a certificate is loaded.");
            }
            Int32 flags = 0;
            Object parts = EncodingHelper.SplitTextDefault(value, ",");
            Int32 i = 0;
            while (i < (parts as String[]).Length) {
                Object name = QuadeRix.EnumParser.I<String>((parts as String[])[i], 455, 461);
                Int32 j = 0;
                while (j < CertificateRecord.KeyUsageNames.Length) {
                    flag = EncodingHelper.EqualsIgnoreCaseText((String)name, CertificateRecord.KeyUsageNames[j]);
                    if (flag) {
                        flags |= CertificateRecord.KeyUsageBits[j];
                        break;
                    }
                    j++;
                }
                i++;
            }
            this.SetKeyUsageFlags(flags);
        }
    }


    public Int32 GetKeyUsageFlags () {
        {
            Object extension = this.GetExtension("2.5.29.15");
            Int32 flags;
            bool flag = extension as Byte[] is Byte[] && (extension as Byte[]).Length > 0;
            if (flag) {
                Object bits = new BitString();
                (bits as BitString).DecodeExact(extension as Byte[]);
                Int32 value = EncodingHelper.ReadBigEndianInt((bits as BitString).content, 0, (bits as BitString).content.Length);
                flags = value & 255;
            } else {
                flags = 0;
            }
            return flags;
        }
    }


    public void SetKeyUsageFlags (Int32 value) {
        {
            bool flag = this.edh.Editable;
            if (!flag) {
                throw new ConnectionException(202, "This property may not be set when a certificate is loaded.");
            }
            flag = value > 0;
            if (flag) {
                Object bits = new BitString();
                (bits as BitString).content = EncodingHelper.EncodeIntBytes(value, 2);
                this.SetExtension("2.5.29.15", (bits as BitString).Encode());
            } else {
                flag = this.edh.Extensions == null;
                if (flag) {
                    this.EnsureExtensions();
                }
                flag = this.edh.Extensions != null;
                if (flag) {
                    Int32 i = 0;
                    while (i < this.edh.Extensions.GetCount()) {
                        Object item = (BinaryPayload)this.edh.Extensions.GetAt(i);
                        flag = "2.5.29.15" == (item as BinaryPayload).GetName();
                        if (flag) {
                            this.edh.Extensions.RemoveAtIndex(i);
                            break;
                        }
                        i++;
                    }
                }
            }
        }
    }


    public String GetPrivateKeyName () {
        {
            Object name;
            bool flag = this.edh.Settings == null;
            if (flag) {
                name = "";
            } else {
                name = this.edh.Settings.GetTag();
            }
            return (name as String);
        }
    }


    public AsymmetricKey GetPrivateKey () {
        {
            Object key;
            bool flag = this.store == null;
            if (flag) {
                key = null;
            } else {
                key = this.store.GetPrivateKey(this.edh.Settings.GetOwner(), this.keyPassword);
            }
            return key as AsymmetricKey;
        }
    }


    public CertificateResult GetPublicKey () {
        {
            Object key;
            bool flag = this.store == null;
            if (flag) {
                key = null;
            } else {
                key = this.store.GetPublicKey2(this.subject, this.certData);
            }
            return key as CertificateResult;
        }
    }


    private IRsaPrivateKeyParts GetRsaPrivateKey () {
        {
            Object key = this.GetPrivateKey();
            bool flag = key is IRsaPrivateKeyParts;
            if (!flag) {
                throw new ConnectionException(0, "Private key found with algorithm other than RSA.");
            }
            IRsaPrivateKeyParts rsaKey = (IRsaPrivateKeyParts)key;
            return rsaKey;
        }
    }


    public Byte[] GetRsaModulus () {
        {
            Object modulus = this.GetRsaPrivateKey().GetReader().ToByteArray();
            return modulus as Byte[];
        }
    }


    public Byte[] GetRsaExponent () {
        {
            Object exponent = this.GetRsaPrivateKey().GetPrivateExponent().ToByteArray();
            return exponent as Byte[];
        }
    }


    public nint GetNativeHandle () {
        {
            Object handle;
            bool flag = this.store == null;
            if (flag) {
                handle = IntPtr.Zero;
            } else {
                handle = this.store.GetHandle();
            }
            return (nint)handle;
        }
    }


    public void SetNativeHandle (nint value) {
        {
            bool flag = this.store == null;
            if (flag) {
                this.store = new CertificateStore3();
            }
            this.store.SetHandle(value);
        }
    }


    public String GetSshPublicKey () {
        {
            Object fingerprint = "";
            try {
                Object buffer = new PacketBuffer2();
                Object publicKey = this.GetPublicKey();
                bool flag = publicKey is CertificateResult || this.GetStoreText().Length <= 0;
                if (!flag) {
                    Object fromPem = new CertificateRecord(EncodingHelper.EncodePlatformText(this.GetStoreText()));
                    publicKey = ((CertificateRecord)fromPem).GetPublicKey();
                }
                flag = publicKey as CertificateResult != null;
                if (flag) {
                    flag = this.GetKeyKind() == 1;
                    if (flag) {
                        Object rsaKey = (IRsaPublicKeyParts)publicKey;
                        flag = rsaKey == null && this.GetStoreText().Length > 0;
                        if (flag) {
                            Object fromPem = new CertificateRecord(EncodingHelper.EncodePlatformText(this.GetStoreText()));
                            rsaKey = (IRsaPublicKeyParts)(Object)((CertificateRecord)fromPem).GetPublicKey();
                        }
                        flag = rsaKey is IRsaPublicKeyParts;
                        if (flag) {
                            (buffer as PacketBuffer2).WriteString("ssh-rsa");
                            (buffer as PacketBuffer2).WriteFrame(((IRsaPublicKeyParts)rsaKey).GetPublicExponent().ToByteArray());
                            (buffer as PacketBuffer2).WriteFrame(((IRsaPublicKeyParts)rsaKey).GetReader().ToByteArray());
                        }
                    } else {
                        flag = this.GetKeyKind() == 2;
                        if (flag) {
                            Object dsaKey = (IDsaPublicKeyParts)publicKey;
                            flag = dsaKey is IDsaPublicKeyParts;
                            if (flag) {
                                (buffer as PacketBuffer2).WriteString("");
                                (buffer as PacketBuffer2).WriteFrame(((IDsaPublicKeyParts)dsaKey).GetParameters().GetP().ToByteArray());
                                (buffer as PacketBuffer2).WriteFrame(((IDsaPublicKeyParts)dsaKey).GetParameters().GetQ().ToByteArray());
                                (buffer as PacketBuffer2).WriteFrame(((IDsaPublicKeyParts)dsaKey).GetParameters().GetG().ToByteArray());
                                (buffer as PacketBuffer2).WriteFrame(((IDsaPublicKeyParts)dsaKey).GetY().ToByteArray());
                            }
                        }
                    }
                }
                flag = (buffer as PacketBuffer2).GetLength() > 0;
                if (flag) {
                    Object keyBlob = ((PacketBuffer2)buffer).ToArray();
                    Object digest = EncodingHelper.ProcessWithMode(8, EncodingHelper.ProcessWithMode(6, (Byte[])keyBlob));
                    Int32 j = 0;
                    while (j < ((Byte[])digest).Length) {
                        fingerprint = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(fingerprint as String, (object)(char)(digest as Byte[])[j++], 299, 294);
                        fingerprint = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(fingerprint as String, (object)(char)(digest as Byte[])[j++], 169, 164);
                        flag = j < ((Byte[])digest).Length;
                        if (flag) {
                            fingerprint = fingerprint as String + ":";
                        }
                    }
                }
            }
            catch (ConnectionException) {
            }
            return fingerprint as String;
        }
    }


    public Boolean IsLinked () {
        {
            Boolean linked = this.edh.Settings != null && this.edh.Settings.IsEnabled();
            return linked;
        }
    }


    internal static Byte[] NormalizeBase64 (Byte[] data) {
        {
            Int32 limit = 5000;
            bool flag = data.Length < limit;
            if (flag) {
                limit = data.Length;
            }
            Int32 u = 0;
            while (u < limit) {
                flag = data[u] < 43 && data[u] != 32 && data[u] != 13 && data[u] != 10 && data[u] != 9 || data[u] > 122;
                if (flag) {
                    Object original = data;
                    return original as Byte[];
                }
                u++;
            }
            Object pem = EncodingHelper.ToPemBytes (data);
            return pem as Byte[];
        }
    }


    public override Object Clone () {
        {
            Object copy = base.MemberwiseClone();
            return copy;
        }
    }


}


}
