using System;
using System.Web;
using System.Collections;
using Microsoft.VisualBasic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using MelmeTro;


namespace SFTPConnector10U
{
    /// <summary>
    /// Represents an X.509 certificate or key loaded from a certificate store.
    /// </summary>
    internal sealed class Certificate : SessionBase, IPathProvider, System.IDisposable
    {
        string[] IPathProvider.GetBanner()
        {
            // These names give the order of the load parameters: store type, store, store
            // password, then subject.
            return (new string[] {
                "StoreType",
                "Store",
                "StorePassword",
                "Subject"
            });
        }

        bool IPathProvider.IsAvailable()
        {
            return true;
        }
        public void Dispose()
        {
            // Certificates that were never loaded have no store, so there is nothing to
            // disconnect.
            if (certStore != null)
                certStore.Disconnect();
        }
         ///<summary>
        /// Creates a new, empty certificate object.
        ///</summary>
        public Certificate() : base()
        {
            // Both constructors reset every field the same way. The empty constructor then becomes
            // editable (IsSecure true), while the record constructor stays read-only.
            storeParameters = new CipherDecryptor2.ParameterSet();
            Certificate2 = ProtocolConstants.EmptyBytes;
            // The default store name is "MY", given as UTF-8 bytes, used when no store is passed.
            storeParameters.KeyBytes = PemCodec.EncodeUtf8("MY");
            keyPassword = "";
            loadedSubject = "";
            storeParameters.Label = "";
            Domain = "";
            // -1 means the key algorithm code has not been worked out yet. GetKeyAlgorithmCode
            // fills it in on first use.
            Retries = -1;
            certStoreType = 0;
            Auth = null;
            storeParameters.Source = null;
            certStore = null;
            IsSecure = false;
            IsClosed = false;
            IsSecure = true;
            Auth = new HostConfig();
        }

        /// <summary>
        /// Creates a certificate object around an existing certificate record.
        /// </summary>
        /// <param name="certificate">The certificate record this object should represent</param>
        public Certificate(HostConfig certificate) : base()
        {
            storeParameters = new CipherDecryptor2.ParameterSet();
            Certificate2 = ProtocolConstants.EmptyBytes;
            storeParameters.KeyBytes = PemCodec.EncodeUtf8("MY");
            keyPassword = "";
            loadedSubject = "";
            storeParameters.Label = "";
            Domain = "";
            Retries = -1;
            certStoreType = 0;
            Auth = null;
            storeParameters.Source = null;
            certStore = null;
            IsSecure = false;
            IsClosed = false;
            Auth = certificate;
            IsSecure = false;
        }

        /// <summary>
        /// Retrieves an X.509 certificate from a certificate store.
        /// </summary>
        /// <param name="storeType">The type of the certificate store being accessed.</param>
        /// <param name="store">The certificate store.</param>
        /// <param name="storePassword">The password to unlock the certificate store.</param>
        /// <param name="subject">The subject of the certificate to retrieve.</param>
        /// <param name="cryptKey">Encryption key</param>
        public Certificate(int storeType, byte[] store, string storePassword, string subject, byte[] cryptKey) : this()
        {
            // The chained empty constructor left the object editable. A loaded certificate must be
            // read-only, so IsSecure is cleared again before loading.
            IsSecure = false;
            this.Load(storeType, store, storePassword, subject, cryptKey);
        }


        /// <summary>
        /// Retrieves an X.509 certificate from a certificate store.
        /// </summary>
        /// <param name="storeType">The type of the certificate store being accessed.</param>
        /// <param name="store">The certificate store.</param>
        /// <param name="storePassword">The password to unlock the certificate store.</param>
        /// <param name="subject">The subject of the certificate to retrieve.</param>
        public Certificate(int storeType, byte[] store, string storePassword, string subject) : this(storeType, store, storePassword, subject, ProtocolConstants.EmptyBytes)
        {
        }

        /// <summary>
        /// Retrieves an X.509 certificate from a certificate store.
        /// </summary>
        /// <param name="storeType">The type of the certificate store being accessed.</param>
        /// <param name="store">The name of the certificate store.</param>
        /// <param name="storePassword">The password to unlock the certificate store.</param>
        /// <param name="subject">The subject of the certificate to retrieve.</param>
        public Certificate(int storeType, string store, string storePassword, string subject) : this(storeType, PemCodec.EncodeUtf8(store), storePassword, subject, ProtocolConstants.EmptyBytes)
        {
        }

        /// <summary>
        /// Loads a certificate from a store of type 9 with the given store bytes.
        /// </summary>
        /// <param name="cryptKey">The store bytes</param>
        public Certificate(byte[] cryptKey) : this(9, cryptKey, "", "*", ProtocolConstants.EmptyBytes)
        {
        }

        /// <summary>
        /// Loads a certificate from a store of type 8 with the given store name.
        /// </summary>
        public Certificate(string machine) : this(8, PemCodec.EncodeUtf8(machine), "", "*", ProtocolConstants.EmptyBytes)
        {
        }

        private void Load(int storeType, byte[] store, string storePassword, string subject, byte[] cryptKey)
        {
            certStoreType = storeType;
            storeParameters.KeyBytes = PemCodec.CopyBytes(store);
            storeParameters.Label = storePassword;
            Domain = subject;
            Certificate2 = PemCodec.CopyBytes(cryptKey);
            // The store password is also kept as the key password, and GetPrivateKeyInfo later
            // uses it to open the private key.
            keyPassword = storePassword;
            this.CreateStore();
            // CreateStore must run first, because ReadRecord is called on the store it creates.
            Auth = certStore.ReadRecord(subject, cryptKey);
            loadedSubject = subject;
            IsClosed = true;
        }

        private void CreateStore()
        {
            // Types 11 and 12 are tested before UsePlatformSecurity, so they always use
            // Pkcs7Loader even when platform security is on. Types 4 and 5 and negative types are
            // rejected unless platform security is on.
            if (certStoreType == 11 || certStoreType == 12)
            {
                certStore = new Pkcs7Loader();
            }
            else if (SftpConnectionBase.UsePlatformSecurity)
            {
                certStore = new CertStore();
            }
            else if (certStoreType == 0 || certStoreType == 1)
            {
                certStore = new CertificateStore();
            }
            else if (certStoreType >= 6)
            {
                certStore = new CertificateStore3();
                // Store types 6 and 8 pass a store name, so their store bytes are never copied in
                // as certificate data. Any other type of 6 or higher treats the store bytes as the
                // certificate itself.
                if (storeParameters.KeyBytes.Length > 0 && certStoreType != 6 && certStoreType != 8)
                {
                    Certificate2 = PemCodec.CopyBytes(storeParameters.KeyBytes);
                }
            }
            else if (certStoreType == 3 || certStoreType == 2)
            {
                certStore = new Pkcs12Store();
            }
            else
            {
                throw (new SftpException2(271, "Store type not supported."));
            }
            // The store is opened with the bytes and password in storeParameters, so those must be
            // set before CreateStore runs.
            certStore.SendPacket(certStoreType, storeParameters.KeyBytes, storeParameters.Label);
        }

        /// <summary>
        /// Loads a certificate from the already opened certificate store.
        /// </summary>
        /// <param name="subject">The subject of the certificate to load.</param>
        /// <param name="cryptKey">Encryption key</param>
        public void LoadFromStore(string subject, string cryptKey)
        {
            Auth = certStore.ReadRecordText(subject, cryptKey);
        }

        /// <summary>
        /// Returns the certificate record this class represents.
        /// </summary>
        public HostConfig GetHandle()
        {
            return (HostConfig)Auth;
        }

        /// <summary>
        /// Returns the certificate store object this certificate was loaded from.
        /// </summary>
        public ISessionClient GetStoreProvider()
        {
            return (ISessionClient)certStore;
        }

        /// <summary>
        /// Returns whether extensions and key usage of the certificate may be changed.
        /// </summary>
        public bool IsReadOnly()
        {
            return IsSecure;
        }

        /// <summary>
        /// Sets whether extensions and key usage of the certificate may be changed.
        /// </summary>
        public void SetReadOnly(bool val)
        {
            IsSecure = val;
        }

        /// <summary>
        /// The certificate store the certificate was loaded from.
        /// </summary>
        public byte[] GetStoreBytes()
        {
            return (byte[])storeParameters.KeyBytes;
        }

        /// <summary>
        /// The password used to access the certificate store.
        /// </summary>
        public string GetStorePassword()
        {
            return (string)storeParameters.Label;
        }

        /// <summary>
        /// The kind of certificate store being used.
        /// </summary>
        public int GetStoreType()
        {
            return certStoreType;
        }

        /// <summary>
        /// Returns the certificates of the chain held by the certificate store.
        /// </summary>
        /// <returns>An array of certificate objects, or null if no certificate store is open</returns>
        public Certificate[] GetChain()
        {
            System.Array certificateList;
            if ((certStore == null))
            {
                certificateList = null;
            }
            else
            {
                try
                {
                    certificateList = certStore.ListItems(Auth.GetComment());
                }
                catch (System.Exception ex)
                {
                    System.Exception ex2 = ex;
                    throw (new SftpException2(274, "Unable to retrieve certificate chain: " + SftpException2.i(ex2)));
                }
            }
            // A null list is returned when no store is open. Callers must check for it before
            // reading Length.
            return (Certificate[])certificateList;
        }

        public byte[] GetRawData()
        {
            if (KeyCodec.adf == 1)
                return this.GetBanner();
            else
                return GetCertificateBytes();
        }

        public byte[] GetCertificateBytes()
        {
            // The certificate bytes are filled in lazily from the record payload. If the payload
            // is empty, Certificate2 stays empty and is rebuilt on the next call.
            if (Certificate2 == null || Certificate2.Length == 0)
            {
                byte[] data = this.GetProductTag();
                // Store types 13 and 10 hold the payload as-is. All other types extract the
                // "CERTIFICATE" PEM block from it.
                if (certStoreType == 13 || certStoreType == 10)
                {
                    Certificate2 = data;
                }
                else if (data.Length > 0)
                {
                    Certificate2 = PemCodec.ExtractPem(data, "CERTIFICATE");
                }
            }
            return Certificate2;
        }

        public byte[] GetPkcs7Bytes()
        {
            // GetChain returns null when no store is open, so this method requires an open store.
            Certificate[] chain = GetChain();
            object signedData = Pkcs7Loader.CreateSignedData();
            int i = 0;
            while (i < chain.Length)
            {
                Pkcs7Loader.AddCertificate((ContentTypeSelector)signedData, chain[i].GetProductTag());
                i += 1;
            }
            return ((ContentTypeSelector)signedData).n() as byte[];
        }

        public byte[] GetBanner()
        {
            return GetDataWithFallback(true);
        }

        public byte[] GetDataWithFallback(bool includePrivateKey)
        {
            if (Auth == null)
                return ProtocolConstants.EmptyBytes;

            byte[] data = this.GetProductTag();
            string text = "";
            // When there is no payload, or the record is enabled, this falls back to an XML key.
            // The private key is tried first when requested, and the public key is used if that
            // gives empty text.
            if (Auth.IsEnabled() || data == null || data.Length == 0)
            {
                if (includePrivateKey)
                {
                    text = GetXmlPrivateKey();
                }
                if (PemCodec.IsNullOrEmpty(text))
                {
                    text = GetXmlPublicKey();
                }
            }
            else
            {
                // Otherwise the payload is encoded as text with a width argument of 72 and wrapped
                // in an X509Data/X509Certificate element.
                text = "<X509Data><X509Certificate>";
                text = text + PemCodec.BytesToUtf8Text(PemCodec.TransformWithRetry(data, 0, data.Length, true, 72));
                text = text + "</X509Certificate></X509Data>";
            }
            return PemCodec.EncodeUtf8(text);
        }

        public byte[] GetProductTag()
        {
            if (Auth == null)
                return ProtocolConstants.EmptyBytes;
            else
                return Auth.GetPayload() as byte[];
        }

        /// <summary>
        /// Returns the current SubjectAltName (OID 2.5.29.17) extension as a string.
        /// </summary>
        /// <returns>The SubjectAltName extension in its string representation, or an empty string if the certificate has none.</returns>
        public string GetSubjectAltNameText()
        {
            System.Array sanBytes = GetExtensionValue("2.5.29.17");
            object myValue;
            if (sanBytes == null || ((byte[])sanBytes).Length <= 0)
            {
                myValue = "";
            }
            else
            {
                myValue = KeyCodec.Jr((byte[])sanBytes);
            }
            return (string)myValue;
        }

        /// <summary>
        /// Sets the SubjectAltName (OID 2.5.29.17) extension on the certificate.
        /// </summary>
        /// <param name="sanValue">The SubjectAltName extension value in its string representation.</param>
        public void SetAlternativeNames(string sanValue)
        {
            AsnConstructedElement seq = KeyCodec.Ji(sanValue);
            this.SetExtensionValue("2.5.29.17", ((SubjectAltNameList)(object)seq).GetValueBytes());
        }

        /// <summary>
        /// Returns the raw value of the X509v3 extension with the given object ID.
        /// </summary>
        /// <param name="oid">The object ID of the extension, such as 2.5.29.15.</param>
        /// <returns>The raw binary extension value, or an empty array if the extension can not be found.</returns>
        public byte[] GetExtensionValue(string oid)
        {
            System.Array retVal = ProtocolConstants.EmptyBytes;


            // The extension list is loaded from the record on first access and cached in
            // storeParameters.Source. It stays null when there is no record.
            if ((storeParameters.Source == null))
            {
                this.GetExtensionCollection();
            }

            if (storeParameters.Source != null)
            {

                int i = 0;

                while (i < storeParameters.Source.GetCount())
                {
                    // OIDs are compared ordinally, and the first matching entry wins.
                    if (string.Compare(oid, ((NamedBytes)storeParameters.Source.GetItemAt(i)).GetName(), System.StringComparison.Ordinal) == 0)
                    {
                        retVal = ((NamedBytes)storeParameters.Source.GetItemAt(i)).GetData();
                        break;
                    }

                    i += 1;
                }
            }

            return (byte[])retVal;
        }

        public void SetExtensionValue(string oid, byte[] value)
        {
            // Only editable certificates (IsSecure true) can be changed. Loaded certificates throw
            // error 202.
            if (!IsSecure)
            {
                throw (new SftpException2(202, "This property may not be set when a certificate is loaded."));
            }

            if (storeParameters.Source == null)
            {
                this.GetExtensionCollection();
            }
            if (storeParameters.Source != null)
            {
                int i = 0;
                while (i < storeParameters.Source.GetCount())
                {
                    if (string.Compare(oid, ((NamedBytes)storeParameters.Source.GetItemAt(i)).GetName(), System.StringComparison.Ordinal) == 0)
                    {
                        ((NamedBytes)storeParameters.Source.GetItemAt(i)).SetData(value);
                        return;
                    }

                    i += 1;
                }

                ((ArrayList)storeParameters.Source).Add(new NamedBytes(oid, PemCodec.CopyBytes(value), false));
            }
        }

        public ObjectList GetExtensionCollection()
        {
            if (storeParameters.Source == null && Auth != null)
            {
                storeParameters.Source = (ObjectList)Auth.GetEntries();
            }
            return (ObjectList)storeParameters.Source;
        }

        public string GetSerialNumber()
        {
            if (Auth == null)
                return "";
            else
                return (string)(Auth.GetKey());
        }

        public string GetNotBefore()
        {
            if (Auth == null)
                return "";
            else
                return (string)(Auth.GetPrimaryName());
        }

        public string GetNotAfter()
        {
            if (Auth == null)
                return "";
            else
                return (string)(Auth.GetSecondaryName());
        }

        public int CheckValidity()
        {
            // The current time is formatted and parsed with the same parser as the validity dates,
            // so all three values share one precision and format.
            System.DateTime startDateCur = HttpDateTime.ParseDate(HttpDateTime.FormatDefault("dd-MMM-yyyy HH:mm:ss"));
            System.DateTime startDate = HttpDateTime.ParseDate(this.GetNotBefore());
            System.DateTime endDate = HttpDateTime.ParseDate(this.GetNotAfter());
            int myRetVal;
            // Returns -1 if the certificate is not yet valid and 1 if it has expired. Returns 0
            // inside the range, and both bounds count as valid.
            if (startDateCur.CompareTo(startDate) < 0)
                myRetVal = -1;
            else if (startDateCur.CompareTo(endDate) > 0)
                myRetVal = 1;
            else
                myRetVal = 0;

            return myRetVal;
        }

        public string GetSubjectName()
        {
            if (Auth == null)
                return Domain;
            else
                return (string)(Auth.GetMode());
        }

        public string GetFriendlyName()
        {
            return (string)(loadedSubject);
        }

        public string GetIssuerName()
        {
            if (Auth == null)
                return "";
            else
                return (string)(Auth.GetHost());
        }

        public bool HasPrivateKey()
        {
            if (certStore == null)
                return false;
            else
                return certStore.Exists(Auth.GetComment());
        }

        public string GetCertificateHash()
        {
            if (certStore == null)
                return "";
            else
                return (string)certStore.ComputeHash(Domain, Certificate2);
        }

        /// <summary>
        /// Gets the private key of the certificate in XML format.
        /// </summary>
        /// <returns>The private key in XML format, or an empty string if the certificate has no private key.</returns>
        public string GetXmlPrivateKey()
        {
            // HasPrivateKey reads Auth, so a store that is open without a record would fail here
            // rather than return empty text.
            return ((certStore == null || (!this.HasPrivateKey())) ? "" : (string)(KeyCodec.x(this, true)));
        }

        /// <summary>
        /// Gets the public key of the certificate in XML format.
        /// </summary>
        /// <returns>The public key in XML format, or an empty string if no certificate store is open.</returns>
        public string GetXmlPublicKey()
        {
            if (certStore == null)
                return "";
            else
                return (string)(KeyCodec.x(this, false));
        }

        public int GetKeyAlgorithmCode()
        {
            if (((certStore == null)))
            {
                return 0;
            }

            // The result is cached in Retries, so the store and the name lookup run only once per
            // object. The store's own code takes priority, and the name is checked only when the
            // store returns -1.
            if (((Retries == -1)))
            {
                Retries = certStore.GetErrorCode();
                if (((Retries == -1)))
                {
                    string myValue = this.GetKeyAlgorithmName();

                    if ((string.IsNullOrEmpty(myValue)))
                    {
                        Retries = 0;
                    }
                    else
                    {
                        if (((string.Compare(myValue, "RSA_RSA" , System.StringComparison.Ordinal) == 0)))
                        {
                            Retries = 1;
                        }
                        else if (((string.Compare(myValue, "X957_DSA" , System.StringComparison.Ordinal) == 0)))
                        {
                            Retries = 2;
                        }
                        else
                        {
                            // An algorithm name that is present but not recognised maps to 255. A
                            // missing name maps to 0.
                            Retries = (int)255;
                        }
                    }
                }
            }
            return Retries;
        }

        public string GetKeyAlgorithmName()
        {
            return (Auth == null) ? "" : (string)Auth.GetTag();
        }

        public string GetSignatureAlgorithm()
        {
            if (Auth == null)
                return "";
            else
                return (string)(Auth.GetOwner());
        }

        public string GetThumbprint()
        {
            if (Auth == null)
                return "";
            else
                return (string)(Auth.GetRoot());
        }

        public string GetPublicKeyData()
        {
            // Unlike the other getters, this one does not check Auth for null.
            return (Auth.GetAlias());
        }

        public string GetKeyUsageText()
        {
            int keyUsage = GetKeyUsageByte();
            string retVal = "";
            if (keyUsage != 0)
            {
                int i = 0;
                while (i < KeyUsageValues.Length)
                {
                    // Each bit is checked against the parallel name table. For example, 160 (128 |
                    // 32) gives "Digital Signatures, Key Encryption".
                    if ((keyUsage & KeyUsageValues[i]) == (int)(KeyUsageValues[i]))
                    {
                        if (retVal.Length > 0)
                        {
                            retVal += ", ";
                        }

                        retVal += KeyUsageNames[i];
                    }

                    // Known bits are cleared as they are named, so whatever remains is reported as
                    // "Other Purposes" in hex.
                    keyUsage = keyUsage & ~((int)KeyUsageValues[i]);
                    i += 1;
                }

            }

            if (keyUsage != 0)
            {
                if (retVal.Length > 0)
                {
                    retVal += ", ";
                }
                retVal = retVal + "Other Purposes: " + PemCodec.LongToHexText(keyUsage, 4);
            }

            return (string)retVal;
        }

        public void SetKeyUsageFromText(string keyUsage)
        {
            if (!(IsSecure))
                throw (new SftpException2(202, "This property may not be set when a certificate is loaded."));

            int code = 0;
            System.Array purposes = PemCodec.SplitLines(keyUsage, ",");

            int i = 0;
            while (i < ((string[])purposes).Length)
            {
                // Names are trimmed and matched without regard to case. Unknown names add no bits,
                // so an empty or fully unknown string gives 0, which removes the extension.
                string purpose = ((string[])purposes)[i].Trim();
                int j = 0;
                while (j < KeyUsageNames.Length)
                {
                    if (PemCodec.EqualsIgnoreCase(purpose, KeyUsageNames[j]))
                    {
                        code = code | KeyUsageValues[j];
                    }

                    j += 1;
                }

                i += 1;
            }

            this.SetKeyUsageBits(code);
        }

        public int GetKeyUsageByte()
        {
            object keyUsageBytes = GetExtensionValue("2.5.29.15");
            int keyUsage;
            if (!(((keyUsageBytes is byte[] && ((byte[])keyUsageBytes).Length != 0))))
            {
                keyUsage = 0;
            }
            else
            {
                AsnElement seq = new AsnBitStringElement();
                ((AsnBitStringElement)seq).DecodeOrThrow((byte[])keyUsageBytes);
                // The bit string content is read big-endian and only the low byte is kept.
                // SetKeyUsageBits writes two bytes, so 160 is stored as 00 A0 and reads back as
                // 160.
                int baLen = PemCodec.ReadUnsignedBigEndian(((AsnBitStringElement)seq).Content, 0, ((AsnBitStringElement)seq).Content.Length);
                int erg = baLen & 255;
                keyUsage = erg;
            }
            return keyUsage;
        }

        public void SetKeyUsageBits(int keyUsage)
        {
            if (!IsSecure)
                throw (new SftpException2(202, "This property may not be set when a certificate is loaded."));

            // A value of zero or less does not write an empty extension. Instead it removes any
            // existing key usage entry.
            if (keyUsage > 0)
            {
                AsnElement seq = new AsnBitStringElement();

                ((AsnBitStringElement)seq).Content = PemCodec.EncodeFixedBytes(keyUsage, 2);

                this.SetExtensionValue("2.5.29.15", seq.GetValueBytes());
            }
            else
            {
                if (storeParameters.Source == null)
                {
                    this.GetExtensionCollection();
                }

                if (storeParameters.Source != null)
                {
                    int i = 0;

                    while (i < storeParameters.Source.GetCount())
                    {
                        SessionBase tmpExtension = (NamedBytes)storeParameters.Source.GetItemAt(i);

                        if (string.Compare("2.5.29.15", ((NamedBytes)tmpExtension).GetName(), System.StringComparison.Ordinal) == 0)
                        {
                            // At most one entry is removed, which matches the one-entry-per-OID
                            // rule kept by SetExtensionValue.
                            storeParameters.Source.RemoveItemAt(i);
                            break;
                        }

                        i += 1;
                    }

                }
            }
        }

        public KeyInfoBase GetPrivateKeyInfo()
        {
            if (certStore == null)
                return null;
            else
                return (certStore.OpenItem(Auth.GetComment(), keyPassword) as KeyInfoBase);
        }

        public PublicKeyInfo GetPublicKeyInfo()
        {
            if (certStore == null)
                return null;
            else
                return (PublicKeyInfo)certStore.ExportItem(Domain, Certificate2);
        }

        private IChannelBase GetRsaPrivateKey()
        {
            KeyInfoBase key = GetPrivateKeyInfo();
            // Only RSA keys are accepted. A missing key (null) also fails this test and throws.
            if (!(key is IChannelBase))
            {
                throw (new SftpException2(0, "Private key found with algorithm other than RSA."));
            }

            IChannelBase rsaK = (IChannelBase)key;
            return (IChannelBase)rsaK;
        }

        public byte[] GetRsaModulus()
        {
            object n = GetRsaPrivateKey().GetSecond().f();
            return (byte[])n;
        }

        public byte[] GetRsaExponent()
        {
            object n = GetRsaPrivateKey().N().f();
            return (byte[])n;
        }


        public System.IntPtr GetNativeHandle()
        {
            if (certStore == null)
                return System.IntPtr.Zero;
            else
                return (System.IntPtr)(certStore.GetHandleValue());
        }

        /// <summary>
        /// Links the certificate with its native object in the certificate store.
        /// </summary>
        /// <param name="ptr">Native pointer.</param>
        public void SetNativeHandle(System.IntPtr ptr)
        {
            // A handle can be attached before any store exists. In that case a platform CertStore
            // is created to hold it.
            if (certStore == null)
            {
                certStore = new CertStore();
            }

            certStore.SetTimeout(ptr);
        }

        /// <summary>
        /// Creates a shallow copy of this object.
        /// </summary>
        /// <returns>A copy of this object</returns>
        public override object Clone()
        {
            // The copy shares certStore and storeParameters with the original. Disposing either
            // one disconnects the shared store, and extension edits show up in both.
            return (object)MemberwiseClone();
        }

        static Certificate()
        {
            // The values and names are index-aligned, from the highest bit (128) to the lowest
            // (1). Reordering one array without the other breaks both text conversions.
            KeyUsageValues = new int[] { 128, 64, 32, 16, 8, 4, 2, 1 };
            KeyUsageNames = new string[] { "Digital Signatures", "Key Authentication", "Key Encryption", "Data Encryption", "Key Agreement", "Certificate Signing", "Key Signing", "Encryption Only" };
        }
        protected internal static int[] KeyUsageValues;

        protected internal static string[] KeyUsageNames;


        private string keyPassword;

        private string loadedSubject;


        private int certStoreType;

        private ISessionClient certStore;


        private CipherDecryptor2.ParameterSet storeParameters;

    }
}
