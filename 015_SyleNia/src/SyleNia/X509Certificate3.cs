/*
 * Wraps one certificate taken from a certificate store or from encoded data. It picks a store
 * backend (Parser) from a numeric store type, then reads the certificate's fields, extensions and
 * keys through that backend and through the metadata object kept in m_args.Source. There are two
 * ways to fill it. The loading constructors call LoadCertificateFromHandle at once and switch
 * editing off. The parameterless constructor leaves the object editable and expects SetStoreType,
 * SetRawData and SetStoreName, followed by LoadByName or LoadFromBytes. A load sets IsReady, which
 * then makes the store setters throw, and extensions are read lazily into Headers, where the
 * extension setters edit them.
 */
using System;
using System.Text;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SyleNia;

namespace SyleNia
{
    /// <summary>
    /// The base class holds the state used here: BodyBytes holds the encoded certificate,
    /// TrailerBytes the store handle, Method the subject, Headers the extension list, Parser the
    /// backend and StatusCode the cached key algorithm type.
    /// </summary>
    internal sealed class X509Certificate3 : RequestState, IFileListing
    {
        #region Constants stuff
        /// <summary>
        /// Day, hour, minute and second are zero-padded to two digits and the year to four;
        /// argument 1 is inserted as given.
        /// </summary>
        public const string DateFormatPattern = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";
        /// <summary>
        /// GetKeyAlgorithmType compares GetKeyAlgorithmOid against this name and caches type 1 on a
        /// match, and GetSshPublicKey writes the RSA form for that type.
        /// </summary>
        public const string RsaAlgorithmName = "RSA_RSA";
        /// <summary>
        /// A match on this name makes GetKeyAlgorithmType cache type 2, which selects the
        /// parameter-block form in GetSshPublicKey.
        /// </summary>
        public const string DsaAlgorithmName = "X957_DSA";

        /// <summary>
        /// Parallel to KeyUsageNames, so the bit at index i is named by KeyUsageNames[i].
        /// GetKeyUsageText and SetKeyUsageText walk both arrays by the same index, so they must
        /// keep the same length and order.
        /// </summary>
        protected internal static int[] KeyUsageValues = new int[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };
        protected internal static string[] KeyUsageNames = { "Digital Signatures", "Key Authentication", "Key Encryption", "Data Encryption", "Key Agreement", "Certificate Signing", "Key Signing", "Encryption Only" };
        #endregion

        #region Parameters
        /// <summary>
        /// Store type values; KindNone is the type the parameterless constructor stores before any
        /// SetStoreType call.
        /// </summary>
        public const int KindNone = 0;
        public const int KindFile = 1;
        public const int KindStore = 2;
        #endregion

        /// <summary>
        /// Passed to the backend when a private key is read. SetPassword sets it, and SetStoreName
        /// and LoadCertificateFromHandle also assign it.
        /// </summary>
        private string mStorePassword;
        private string mStoreName;
        /// <summary>
        /// Gates SetExtensionValue, the key usage setters and SetFriendlyName, which throw error
        /// 202 while it is false.
        /// </summary>
        private bool mEditable;

        /// <summary>
        /// Index holds the numeric store type that drives backend selection, and Source holds the
        /// loaded certificate metadata that most getters read.
        /// </summary>
        private StringBuilderWrapper.PendingState m_args;

        /// <summary>
        /// Runs once before the type is first used, so the resolver registration is in place before
        /// any certificate is decoded.
        /// </summary>
        static X509Certificate3()
        {
            AsnResolverElement.RegisterResolver();
        }

        /// <summary>
        /// Lists the four setting names in a fresh array on each call.
        /// </summary>
        string[] IFileListing.E()
        {
            string[] sSubjects = { "StoreType", "Store", "StorePassword", "Subject" };
            return (string[])sSubjects.Clone();
        }

        /// <summary>
        /// Unconditionally reports true.
        /// </summary>
        bool IFileListing.I()
        {
            bool fRet = true;
            return fRet;
        }

        // constructors
        public X509Certificate3() : base()
        {
            m_args = new StringBuilderWrapper.PendingState();
            // The encoded certificate starts empty and the store handle starts as
            // ByteArrayHelper.xE applied to a fixed default, until a load or SetRawData replaces
            // them.
            base.BodyBytes = SyleNia.PlatformInfo.EmptyBytes;
            base.TrailerBytes = ByteArrayHelper.xE("MY");
            mStorePassword = "";
            mStoreName = "";
            Method = "";
            // A value of -1 means the key algorithm type has not been worked out yet;
            // GetKeyAlgorithmType computes it on first use and caches it here.
            StatusCode = -1;

            int iStore = KindNone;
            m_args.Index = iStore;

            object x = null;
            m_args.Source = x as EntryMetadata;

            // Headers stays null until GetExtensions first reads extensions from Source. Parser
            // stays null until SetStoreName or LoadCertificateFromHandle picks a backend, so one
            // of those must run before the Load methods, which call through Parser.
            base.Headers = null;
            Parser = null;
            mEditable = false;
            base.IsReady = false;

            // Only this constructor path leaves the object editable; the loading constructors
            // clear the flag again after chaining here.
            mEditable = true;

            // Source gets an empty metadata object, so getters that dereference it have an object
            // before any load.
            object m_MyCertStore = new EntryMetadata();
            m_args.Source = (EntryMetadata)m_MyCertStore;
        }

        /// <summary>
        /// The main loading constructor, which the other overloads reach. After the defaults are
        /// set it disables editing and loads at once, so the new object is already ready and its
        /// store setters throw.
        /// </summary>
        public X509Certificate3(int argStoreType, byte[] argStoreHandle, string argStoreName, string argSubject, byte[] argEncoded) : this()
        {
            mEditable = false;
            LoadCertificateFromHandle(argStoreType, argStoreHandle, argStoreName, argSubject, argEncoded);
        }

        // constructors for loading certificates
        public X509Certificate3(int argStoreType, byte[] argStoreHandle, string argStoreName, string argSubject)
            : this(argStoreType, argStoreHandle, argStoreName, argSubject, SyleNia.PlatformInfo.EmptyBytes)
        { }

        public X509Certificate3(int argStoreType, string argStoreHandle, string argStoreName, string argSubject)
            : this(argStoreType, ByteArrayHelper.xE(argStoreHandle), argStoreName, argSubject, SyleNia.PlatformInfo.EmptyBytes)
        { }
        public X509Certificate3(int argStoreType, string argStoreHandle, string argStoreName, byte[] argEncoded)
            : this(argStoreType, ByteArrayHelper.xE(argStoreHandle), argStoreName, "", argEncoded)
        { }
        public X509Certificate3(int argStoreType, byte[] argStoreHandle, string argStoreName, byte[] argEncoded)
            : this(argStoreType, argStoreHandle, argStoreName, "", argEncoded)
        { }

        /// <summary>
        /// Store type 9 is at least 6 and is neither 6 nor 8, so when UsePlatformSecurity is off
        /// LoadCertificateFromHandle also stores certBytes as BodyBytes. The subject "*" is handed
        /// to GetCertificateInfo as given.
        /// </summary>
        public X509Certificate3(byte[] certBytes) : this(9, certBytes, "", "*", SyleNia.PlatformInfo.EmptyBytes)
        { }

        /// <summary>
        /// Store type 8 reaches the CertificateStore3 branch but is left out of the copy into
        /// BodyBytes. The text, turned into bytes by ByteArrayHelper.xE, therefore stays only in
        /// TrailerBytes.
        /// </summary>
        public X509Certificate3(string pemData) : this(8, ByteArrayHelper.xE(pemData), "", "*", SyleNia.PlatformInfo.EmptyBytes)
        { }

        /// <summary>
        /// Records the store settings and picks a backend. It then opens the store and reads one
        /// certificate, chosen by subject or given by argEncoded, into Source.
        /// </summary>
        private void LoadCertificateFromHandle(int argStoreType, byte[] argStoreHandle, string argStoreName, string argSubject, byte[] argEncoded)
        {
            bool fErrCon;
            m_args.Index = argStoreType;
            base.TrailerBytes = ByteArrayHelper.I(argStoreHandle);
            mStoreName = argStoreName;
            Method = argSubject;
            base.BodyBytes = ByteArrayHelper.I(argEncoded);
            mStorePassword = argStoreName;

            // Backend choice works by precedence. Types 11 and 12 take FileCertificateLoader even
            // when UsePlatformSecurity is on. Otherwise the platform flag selects CapiStore, and
            // then types 0 and 1, 6 and above, and 2 and 3 each have their own store. For example,
            // type 3 with the flag off skips the first three tests and gets Pkcs12KeyStore.
            fErrCon = ((argStoreType == 11) || (argStoreType == 12));
            if (fErrCon)
            {
                Parser = new FileCertificateLoader();
            }
            else if (SessionBase.UsePlatformSecurity)
            {
                Parser = new CapiStore();
            }
            else if ((argStoreType == 0) || (argStoreType == 1))
            {
                Parser = new CertificateStore();
            }
            else if (argStoreType >= 6)
            {
                Parser = new CertificateStore3();
                // For types 7 and 9 and above with a non-empty handle, the handle bytes also
                // become BodyBytes, so the handle doubles as the encoded certificate.
                fErrCon = ((argStoreHandle.Length > 0) && (argStoreType != 6) && (argStoreType != 8));
                if (fErrCon)
                {
                    base.BodyBytes = ByteArrayHelper.I(argStoreHandle);
                }
            }
            else if ((argStoreType == 3) || (argStoreType == 2))
            {
                Parser = new Pkcs12KeyStore();
            }
            else
            {
                // Reached for types 4 and 5 and for negative types when the platform flag is off.
                throw new SslChainException(271, "Store type not supported.");
            }
            // CreateStore must run before GetCertificateInfo reads from the store. IsReady is set
            // last, so if either call throws, the setters stay usable; the store type and handle
            // have already been replaced by then.
            Parser.CreateStore(argStoreType, argStoreHandle, argStoreName);
            m_args.Source = (EntryMetadata)Parser.GetCertificateInfo(argSubject, argEncoded);
            base.IsReady = true;
        }

        public EntryMetadata GetCertificate()
        {
            object m_args_m_MyCertStore = m_args.Source;
            return (EntryMetadata)m_args_m_MyCertStore;
        }

        /// <summary>
        /// Asks the backend to remove the entries keyed by the loaded certificate's keyword;
        /// nothing happens when Source is null.
        /// </summary>
        public void ReleaseKey()
        {
            if ((m_args.Source != null))
            {
                Parser.RemoveCertificates(m_args.Source.GetKeyword());
            }
            return;
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException when the backend does not implement
        /// IFileSystemGateway.
        /// </summary>
        public IFileSystemGateway GetStore() { return (IFileSystemGateway)Parser; }

        public byte[] GetRuntimeName()
        {
            object ro = base.TrailerBytes;
            return (byte[])(ro);
        }

        public string GetStoreName()
        {
            string ro = mStoreName;
            return ro;
        }

        public int GetStoreType()
        {
            int ro = m_args.Index;
            return ro;
        }

        /// <summary>
        /// Only usable before a load, because the store type is read again when SetStoreName or a
        /// later load picks the backend.
        /// </summary>
        public void SetStoreType(int argStoreType)
        {
            if (base.IsReady)
            {
                throw new SslChainException(290, "This field cannot be set if a certificate is already loaded.");
            }

            int args_StoreType = argStoreType;
            m_args.Index = args_StoreType;
        }

        public void SetRawData(byte[] argStoreHandle)
        {
            if (base.IsReady)
            {
                throw new SslChainException(290, "This field cannot be set if a certificate is already loaded.");
            }
            base.TrailerBytes = ByteArrayHelper.I(argStoreHandle);
        }

        /// <summary>
        /// Stores the slice taken by ByteArrayHelper.y(startIndex, length) as the store handle,
        /// under the same before-load rule as the other setters.
        /// </summary>
        public void SetRawData(byte[] argStoreHandle, int startIndex, int length)
        {
            if (base.IsReady)
            {
                throw new SslChainException(290, "This field cannot be set if a certificate is already loaded.");
            }
            base.TrailerBytes = ByteArrayHelper.y(argStoreHandle, startIndex, length);
        }

        /// <summary>
        /// Sets the name, assigns it to the password field as well, and picks and opens the backend
        /// from the current store type and handle. It must run after SetStoreType and SetRawData
        /// and before LoadByName or LoadFromBytes.
        /// </summary>
        public void SetStoreName(string argStore)
        {
            bool fErrCon;
            if (base.IsReady)
            {
                throw new SslChainException(290, "This field cannot be set if a certificate is already loaded.");
            }
            mStoreName = argStore;
            mStorePassword = argStore;
            // Unlike LoadCertificateFromHandle, there is no test for types 11 and 12 here, so with
            // the platform flag off they reach the CertificateStore3 branch.
            if (SessionBase.UsePlatformSecurity)
            {
                Parser = new CapiStore();
            }
            else if ((m_args.Index == 0) || (m_args.Index == 1))
            {
                Parser = new CertificateStore();
            }
            else if (m_args.Index >= 6)
            {
                Parser = new CertificateStore3();
                fErrCon = ((base.TrailerBytes.Length > 0) && (m_args.Index != 6) && (m_args.Index != 8));
                if (fErrCon)
                {
                    base.BodyBytes = ByteArrayHelper.I(base.TrailerBytes);
                }
            }
            else if ((m_args.Index == 3) || (m_args.Index == 2))
            {
                Parser = new Pkcs12KeyStore();
            }
            else
            {
                throw new SslChainException(271, "Store type not supported.");
            }
            Parser.CreateStore(m_args.Index, base.TrailerBytes, argStore);
        }

        /// <summary>
        /// Looks up the certificate by subject and passes the current BodyBytes as encoded input.
        /// The as-cast leaves Source null if the backend returns another type, and the getters then
        /// fall back to empty values.
        /// </summary>
        public void LoadByName(string argSubject)
        {
            if (base.IsReady)
            {
                throw new SslChainException(290, "This field cannot be set if a certificate is already loaded.");
            }
            Method = argSubject;
            m_args.Source = Parser.GetCertificateInfo(argSubject, base.BodyBytes) as EntryMetadata;
            base.IsReady = true;
        }

        /// <summary>
        /// Uses the subject already held in Method, which is empty unless a constructor set it.
        /// </summary>
        public void LoadFromBytes(byte[] argEncoded)
        {
            if (base.IsReady)
            {
                throw new SslChainException(290, "This field cannot be set if a certificate is already loaded.");
            }
            base.BodyBytes = ByteArrayHelper.I(argEncoded);
            m_args.Source = (EntryMetadata)Parser.GetCertificateInfo(Method, argEncoded);
            base.IsReady = true;
        }

        public void LoadFromBytes(byte[] argEncoded, int startIndex, int length)
        {
            if (base.IsReady)
            {
                throw new SslChainException(290, "This field cannot be set if a certificate is already loaded.");
            }
            base.BodyBytes = ByteArrayHelper.y(argEncoded, startIndex, length);
            // Passes the sliced BodyBytes, not the full input array, so only the chosen range is
            // parsed.
            m_args.Source = (EntryMetadata)Parser.GetCertificateInfo(Method, base.BodyBytes);
            base.IsReady = true;
        }

        /// <summary>
        /// Returns null when no backend is set. Any exception from the lookup, including one from a
        /// null Source, is rethrown as SslChainException 274 with the original message appended.
        /// </summary>
        public X509Certificate3[] GetChain()
        {
            object ArrRet;
            bool fErrCon = (Parser == null);
            if (fErrCon)
            {
                ArrRet = null;
            }
            else
            {
                try
                {
                    ArrRet = Parser.FindCertificates(m_args.Source.GetKeyword());
                }
                catch (Exception e)
                {
                    throw new SslChainException(274, DsaKeyBase.JoinStrings<string, string>("Unable to retrieve certificate chain: ", SslChainException.GetMessage((System.Exception)e), 26, '.'));
                }
            }
            return ((X509Certificate3[])ArrRet);
        }

        public void SetPassword(string argPassword)
        {
            mStorePassword = argPassword;
        }

        /// <summary>
        /// A null password is reported as the empty string.
        /// </summary>
        public string GetPassword()
        {
            object ro = (mStorePassword == null) ? "" : mStorePassword;
            return ro as string;
        }

        /// <summary>
        /// Builds the encoded form lazily and caches it in BodyBytes, so later calls return the
        /// same array. Store type 10 keeps the raw payload as it is; other types pass a non-empty
        /// payload through ByteArrayHelper.f with the "CERTIFICATE" label.
        /// </summary>
        public byte[] GetDerBytes()
        {
            bool fErrCon = ((base.BodyBytes != null) && (base.BodyBytes.Length != 0));
            if (!fErrCon)
            {
                byte[] raw = GetRawCertificate();
                if (m_args.Index == 10)
                {
                    base.BodyBytes = raw;
                }
                else if (raw.Length > 0)
                {
                    base.BodyBytes = ByteArrayHelper.f(raw, "CERTIFICATE");
                }
            }
            object ro = base.BodyBytes;
            return (byte[])ro;
        }

        /// <summary>
        /// Returns the shared empty array instead of null when nothing is loaded.
        /// </summary>
        public byte[] GetRawCertificate()
        {
            object ArrRet;
            bool fErrCon = (m_args.Source == null);
            if (fErrCon)
            {
                ArrRet = SyleNia.PlatformInfo.EmptyBytes;
            }
            else
            {
                ArrRet = m_args.Source.GetPayload();
            }
            return (byte[])ArrRet;
        }

        public string GetSubjectAlternativeNames()
        {
            string ro = "";

            object X509Ext = GetExtensionValue("2.5.29.17");
            bool fErrCon = ((byte[])X509Ext == null || (((byte[])X509Ext).Length <= 0));
            if (!fErrCon)
            {
                AsnElementBase AltNameInfo = new ItemListSerializer();
                ((ItemListSerializer)AltNameInfo).DecodeBytes(X509Ext as byte[]);

                for (int i = 0; i < ((ItemListSerializer)AltNameInfo).Items.GetCount(); i++)
                {
                    object entry = (CertificateTemplateSerializer)((ItemListSerializer)AltNameInfo).Items.GetValue(i);
                    fErrCon = (((CertificateTemplateSerializer)entry).TemplateName == null);
                    if (!fErrCon)
                    {
                        fErrCon = (CharReader.GetStringLength<string>(ro, 515, 'ɂ') > 0);
                        if (fErrCon)
                        {
                            ro = DsaKeyBase.JoinStrings<string, string>(ro, ", ", 305, 'ą');
                        }
                        ro = DsaKeyBase.JoinStrings<string, string>(ro, ((CertificateTemplateSerializer)entry).TemplateName, 194, 'ö');
                    }
                }
            }

            return ro;
        }

        /// <summary>
        /// Fills Headers on first use and returns the bytes of the first entry whose text matches
        /// the OID. It returns the shared empty array, not null, when there is no match or no
        /// extension list.
        /// </summary>
        public byte[] GetExtensionValue(string oid)
        {
            object extVal = SyleNia.PlatformInfo.EmptyBytes;
            if ((base.Headers == null))
            {
                GetExtensions();
            }
            bool fErrCon;
            fErrCon = ((base.Headers != null));
            if (fErrCon)
            {
                for (int i = 0; i < base.Headers.GetCount(); i++)
                {
                    NamedBlob ex = (NamedBlob)base.Headers.GetItem(i);
                    fErrCon = (OidMatcher.E<string, string>(oid, ex.GetText(), 335, 302));
                    if (fErrCon)
                    {
                        extVal = ex.GetBytes();
                        break;
                    }
                }
            }
            object ArrRet;
            ArrRet = (byte[])extVal;
            return (byte[])ArrRet;
        }

        /// <summary>
        /// Editable objects only. It replaces the bytes of the first entry with a matching OID or
        /// appends a new entry, so an OID is stored at most once through this path; if Headers
        /// stays null, the value is dropped without error.
        /// </summary>
        public void SetExtensionValue(string oid, byte[] data)
        {
            bool fErrCon;
            fErrCon = (mEditable == false);
            if (fErrCon)
            {
                throw new SslChainException(202, "This property may not be set when a certificate is loaded.");
            }
            fErrCon = ((base.Headers == null));
            if (fErrCon)
            {
                GetExtensions();
            }
            fErrCon = (base.Headers != null);
            if (fErrCon)
            {
                for (int i = 0; i < base.Headers.GetCount(); i++)
                {
                    NamedBlob x = (NamedBlob)base.Headers.GetItem(i);
                    fErrCon = (OidMatcher.E<string, string>(oid, x.GetText(), 594, 563));
                    if (fErrCon)
                    {
                        x.SetBytes(data);
                        return;
                    }
                }
                Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(base.Headers, new NamedBlob(oid, ByteArrayHelper.I(data)), 1001, 972);
            }
            return;
        }

        /// <summary>
        /// Reads the extension list from Source once and keeps it in Headers, so later edits to
        /// Headers are what every reader sees.
        /// </summary>
        public ObjectList GetExtensions()
        {
            bool fErrCon = ((base.Headers == null) && (m_args.Source != null));
            if (fErrCon)
            {
                base.Headers = m_args.Source.GetExtras();
            }
            return base.Headers;
        }

        public string GetEnhancedKeyUsage()
        {
            byte[] extKeyUsages = GetExtensionValue("2.5.29.37");
            if ((extKeyUsages != null))
            {
                if (extKeyUsages.Length > 0)
                {
                    string str;
                    str = "";
                    AsnElementBase list;
                    list = new ExtKeyUsage();
                    (list as ExtKeyUsage).DecodeBytes(extKeyUsages);
                    for (int i = 0; i < (list as ExtKeyUsage).Entries.GetCount(); i++)
                    {
                        str = WideKeyCipher.ConcatThree<string, string, string>(str, CharReader.GetStringLength<string>(str, 221, '\u009C') > 0 ? ", " : "", ((AsnTextElement)(list as ExtKeyUsage).Entries.GetValue(i)).text, 1003, 'Τ');
                    }
                    return str;
                }
            }

            return "";
        }

        /// <summary>
        /// Splits the text on commas and passes each piece through ToStringValue.f. Each piece
        /// becomes one text entry, and the encoded list replaces any existing extended key usage
        /// extension.
        /// </summary>
        public void SetEnhancedKeyUsage(string value)
        {
            bool fErrCon;
            fErrCon = (mEditable == false);
            if (fErrCon)
            {
                throw new SslChainException(202, "This property may not be set when a certificate is loaded.");
            }

            AsnElementBase list = new ExtKeyUsage();

            string[] sKeyUsages = (string[])(object)ByteArrayHelper.Z(value, ",");
            foreach (string sKeyUsage in sKeyUsages)
            {
                string x = ToStringValue.f<string>(sKeyUsage, 'ʪ', 682);
                AsnTextElement vc = new AsnTextElement();
                vc.text = x;
                (list as ExtKeyUsage).AddEntry(vc);
            }

            SetExtensionValue("2.5.29.37", (list as ExtKeyUsage).EncodeToBytes());
        }

        public string GetIssuerCommonName()
        {
            object X509Values;
            X509Values = GetExtensionValue("2.5.29.35");
            bool fErrCon;
            fErrCon = ((byte[])X509Values == null) || ((((byte[])X509Values).Length <= 0));
            if (!fErrCon)
            {
                BerStream asnIssuer = new BerStream((byte[])X509Values);
                asnIssuer.ExtractContent();
                asnIssuer.ReadContent();
                asnIssuer.ExtractContent();
                asnIssuer.ExtractContent();
                asnIssuer.ExtractContent();

                while (!asnIssuer.AtEnd())
                {
                    BerStream aSubjectItem = new BerStream(asnIssuer.ReadContent());
                    aSubjectItem.ExtractContent();

                    if (OidMatcher.E<string, string>(aSubjectItem.ReadOidString(), "2.5.4.3", 710, 679))
                    {
                        System.IEquatable<string> co = ByteArrayHelper.xc(aSubjectItem.ReadContent());
                        return (string)(object)co;
                    }
                }
            }

            return "";
        }

        public string GetIssuer()
        {
            string co;
            bool fErrCon = (m_args.Source == null);
            if (fErrCon)
            {
                co = "";
            }
            else
            {
                co = m_args.Source.GetTitle();
            }
            return co;
        }

        public string GetExpiration()
        {
            string co;
            bool fErrCon;
            fErrCon = (m_args.Source == null);
            if (fErrCon)
            {
                co = "";
            }
            else
            {
                co = m_args.Source.GetComment();
            }
            return co;
        }

        /// <summary>
        /// Formats the current time and parses it back, then parses the texts from GetIssuer and
        /// GetExpiration as the lower and upper bounds. The result is -1 before the lower bound, 1
        /// after the upper bound and 0 in between, so both bounds count as inside.
        /// </summary>
        public int CompareValidity()
        {
            DateTime now = DateValue.ParseDate(DateValue.FormatCurrent("dd-MMM-yyyy HH:mm:ss"));
            DateTime dEffective = DateValue.ParseDate(GetIssuer());
            DateTime dExpiration = DateValue.ParseDate(GetExpiration());

            int result;
            if (now.CompareTo(dEffective) < 0)
            {
                result = -1;
            }
            else if (now.CompareTo(dExpiration) > 0)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// When nothing is loaded, it falls back to the subject text in Method.
        /// </summary>
        public string GetFriendlyName()
        {
            bool fErrCon;
            fErrCon = (m_args.Source == null);
            string co;
            if (fErrCon)
            {
                co = Method;
            }
            else
            {
                co = m_args.Source.GetDetail();
            }
            return co;
        }

        public string GetThumbprint()
        {
            bool fErrCon;
            fErrCon = (m_args.Source == null);
            string co;
            if (fErrCon)
            {
                co = "";
            }
            else
            {
                co = m_args.Source.GetName();
            }
            return co;
        }

        /// <summary>
        /// Checks only the backend, so it relies on Source being set; the parameterless constructor
        /// guarantees that, but a failed as-cast in LoadByName can leave it null.
        /// </summary>
        public string GetKeyAlgorithm()
        {
            bool fErrCon = (Parser == null);
            string co;
            if (fErrCon)
            {
                co = "";
            }
            else
            {
                co = Parser.GetKeyContainerName(m_args.Source.GetKeyword());
            }
            return co;
        }

        public bool HasPrivateKey()
        {
            bool fRet;
            bool fErrCon = (Parser == null);
            if (fErrCon)
            {
                fRet = false;
            }
            else
            {
                fRet = Parser.HasPrivateKey(m_args.Source.GetKeyword());
            }
            return fRet;
        }

        public string GetPrivateKeyContainer()
        {
            string co;
            bool fErrCon = (Parser == null);
            if (fErrCon)
            {
                co = "";
            }
            else
            {
                co = Parser.GetPrivateKeyPem(m_args.Source.GetKeyword(), mStorePassword);
            }
            return co;
        }

        public string GetContainerName()
        {
            object co = null;
            bool fErrCon;
            fErrCon = (Parser == null);
            if (fErrCon)
            {
                co = "";
            }
            else
            {
                co = Parser.GetPublicKeyPem(Method, base.BodyBytes);
            }
            return co as string;
        }

        /// <summary>
        /// Returns 0 without a backend. Otherwise it returns the cached StatusCode, first filling
        /// it from Parser.GetStatus. If that is still -1, the algorithm name decides: empty gives
        /// 0, the RSA name 1, the DSA name 2, and anything else 255. The cache means a later change
        /// of backend or certificate does not change the answer.
        /// </summary>
        public int GetKeyAlgorithmType()
        {
            string alg;
            int keyAlgorithm;

            if (Parser == null)
            {
                keyAlgorithm = 0;
            }
            else
            {
                if (StatusCode == -1)
                {
                    StatusCode = Parser.GetStatus();
                    if (StatusCode == -1)
                    {
                        alg = this.GetKeyAlgorithmOid();
                        if ((alg == null) || (CharReader.GetStringLength<string>(alg, 495, 'Ʈ') == 0))
                        {
                            StatusCode = 0;
                        }
                        else if (OidMatcher.E<string, string>(alg, RsaAlgorithmName, 109, 12))
                        {
                            StatusCode = 1;
                        }
                        else if (OidMatcher.E<string, string>(alg, DsaAlgorithmName, 388, 485))
                        {
                            StatusCode = 2;
                        }
                        else
                        {
                            StatusCode = 255;
                        }
                    }
                }
                keyAlgorithm = StatusCode;
            }

            return keyAlgorithm;
        }

        public string GetKeyAlgorithmOid()
        {
            string co;
            bool fErrCon;
            fErrCon = (m_args.Source == null);
            if (fErrCon)
            {
                co = "";
            }
            else
            {
                co = m_args.Source.GetLabel();
            }
            return co;
        }

        /// <summary>
        /// Editable objects only; it does nothing when Source is null.
        /// </summary>
        public void SetFriendlyName(string value)
        {
            bool fErrCon;
            fErrCon = (mEditable == false);
            if (fErrCon)
            {
                throw new SslChainException(202, "This property may not be set when a certificate is loaded.");
            }

            fErrCon = (m_args.Source == null);
            if (fErrCon)
            {
                return;
            }

            m_args.Source.SetLabel(value);
        }

        public int GetVersion()
        {
            int version;
            bool fErrCon = (m_args.Source == null);
            if (fErrCon)
            {
                version = 0;
            }
            else
            {
                version = m_args.Source.GetRevision();
            }
            return version;
        }

        public string GetIssuerName()
        {
            bool fErrCon = (m_args.Source == null);
            object co;
            if (fErrCon)
            {
                co = "";
            }
            else
            {
                co = m_args.Source.GetSubject();
            }
            return (string)co;
        }

        public string GetSubjectName()
        {
            bool fErrCon = (m_args.Source == null);
            object co;
            if (fErrCon)
            {
                co = "";
            }
            else
            {
                co = m_args.Source.GetAlias();
            }
            return (string)co;
        }

        public string GetIssuerDisplayName()
        {
            string ro = m_args.Source.GetTag();
            return ro;
        }

        public string GetSerialHex()
        {
            string ro = m_args.Source.GetSource();
            return ro;
        }

        /// <summary>
        /// Names every set bit in table order, joined with ", ". For example, flags 0xA0 match 0x80
        /// at index 0 and 0x20 at index 2, giving "Digital Signatures, Key Encryption". Zero flags
        /// give "".
        /// </summary>
        public string GetKeyUsageText()
        {
            int ku = this.GetKeyUsageFlags();
            string s = "";
            bool fErrCon;

            fErrCon = (ku != 0);
            if (fErrCon)
            {
                for (int i = 0; i < KeyUsageValues.Length; i++)
                {
                    fErrCon = ((ku & KeyUsageValues[i]) == KeyUsageValues[i]);
                    if (fErrCon)
                    {
                        fErrCon = (CharReader.GetStringLength<string>(s, 184, 'ù') > 0);
                        if (fErrCon)
                        {
                            s = DsaKeyBase.JoinStrings<string, string>(s, ", ", 980, 'Ϡ');
                        }
                        s = DsaKeyBase.JoinStrings<string, string>(s, KeyUsageNames[i], 110, 'Z');
                    }
                    // Clears each table bit as it is visited, so whatever is left after the loop
                    // is outside the table and is shown in hex after "Other Purposes: ".
                    ku &= ~(KeyUsageValues[i]);
                }
            }

            if (ku != 0)
            {
                fErrCon = (CharReader.GetStringLength<string>(s, 284, 'ŝ') > 0);
                if (fErrCon)
                {
                    s = DsaKeyBase.JoinStrings<string, string>(s, ", ", 262, 'Ĳ');
                }
                s = s + "Other Purposes: " + ByteArrayHelper.Kp(ku, 4);
            }

            return s;
        }

        /// <summary>
        /// Turns a comma-separated list of names back into flags by ORing the bit of every name
        /// ByteArrayHelper.KO matches. For example, "Digital Signatures, Certificate Signing" gives
        /// 0x80 | 0x04 = 0x84. Text matching nothing gives 0, which removes the extension.
        /// </summary>
        public void SetKeyUsageText(string value)
        {
            int keyUsage = 0;
            bool fErrCon;

            fErrCon = (mEditable == false);
            if (fErrCon)
            {
                throw new SslChainException(202, "This property may not be set when a certificate is loaded.");
            }

            string[] sPurposes = (string[])(object)ByteArrayHelper.Z(value, ",");
            foreach (string sPurpose in sPurposes)
            {
                string s = ToStringValue.f<string>(sPurpose, 'Ĕ', 276);
                for (int i = 0; i < KeyUsageNames.Length; i++)
                {
                    fErrCon = ((ByteArrayHelper.KO(s, KeyUsageNames[i])));
                    if (fErrCon)
                    {
                        keyUsage |= KeyUsageValues[i];
                    }
                }
            }

            this.SetKeyUsageFlags(keyUsage);

            return;
        }

        public int GetKeyUsageFlags()
        {
            int keyUsageFlags;

            object value = GetExtensionValue("2.5.29.15");
            bool fErrCon = ((value is byte[]) && (((byte[])value).Length > 0));
            if (fErrCon)
            {
                AsnElementBase dec = new ParsedDateValue();
                ((ParsedDateValue)(object)dec).DecodeBytes(value as byte[]);

                int int_value = ByteArrayHelper.p(((object)dec as ParsedDateValue).Content, 0, ((object)dec as ParsedDateValue).Content.Length);
                keyUsageFlags = int_value & 0xFF;
            }
            else
            {
                keyUsageFlags = 0;
            }

            return keyUsageFlags;
        }

        public void SetKeyUsageFlags(int value)
        {
            bool fErrCon = (mEditable == false);
            if (fErrCon)
            {
                throw new SslChainException(202, "This property may not be set when a certificate is loaded.");
            }

            // A positive value is written as two bytes via ByteArrayHelper.W and stored through
            // SetExtensionValue, which also enforces the editable rule.
            if (value > 0)
            {
                AsnElementBase e = new ParsedDateValue();

                ((ParsedDateValue)(object)e).Content = ByteArrayHelper.W(value, 2);

                SetExtensionValue("2.5.29.15", ((object)e as ParsedDateValue).EncodeToBytes());
            }
            else
            {
                // Zero or a negative value removes the first key usage entry instead of storing
                // it; the loop stops right after RemoveAtIndex, so the shifted indexes are never
                // used.
                if ((base.Headers == null))
                {
                    GetExtensions();
                }
                fErrCon = (base.Headers != null);
                if (fErrCon)
                {
                    for (int i = 0; i < base.Headers.GetCount(); i++)
                    {
                        NamedBlob x = (NamedBlob)base.Headers.GetItem(i);
                        fErrCon = (OidMatcher.E<string, string>("2.5.29.15", x.GetText(), 614, 519));
                        if (fErrCon)
                        {
                            base.Headers.RemoveAtIndex(i);
                            break;
                        }
                    }
                }
            }

            return;
        }

        public string GetSignatureHash()
        {
            string co;
            bool fErrCon;
            fErrCon = (m_args.Source == null);
            if (fErrCon)
            {
                co = "";
            }
            else
            {
                co = m_args.Source.GetOwner();
            }
            return co;
        }

        /// <summary>
        /// Reads the private key from the backend using the keyword and the password field. The
        /// as-cast gives null when the key is not an IPrivateKey.
        /// </summary>
        public IPrivateKey CertificateDefaults()
        {
            IByteSource key;
            bool fErrCon = (Parser == null);
            if (fErrCon)
            {
                key = null;
            }
            else
            {
                key = Parser.GetCryptoKey(m_args.Source.GetKeyword(), mStorePassword);
            }
            return (object)key as IPrivateKey;
        }

        /// <summary>
        /// Uses a direct cast, so a backend key that is neither null nor a PublicKey2 throws
        /// InvalidCastException.
        /// </summary>
        public PublicKey2 GetPublicKey()
        {
            IByteSource key;
            bool fErrCon = (Parser == null);
            if (fErrCon)
            {
                key = null;
            }
            else
            {
                key = Parser.GetPublicCryptoKey(Method, base.BodyBytes);
            }
            return (PublicKey2)(object)key;
        }

        /// <summary>
        /// Throws SslChainException 0 when the private key is missing or is not an IChainSource;
        /// GetRsaModulus and GetRsaPublicExponent depend on that check.
        /// </summary>
        private IChainSource PrivateRSAKey()
        {
            object key = CertificateDefaults();

            bool fErrCon = !(key is IChainSource);
            if (fErrCon)
            {
                throw new SslChainException(0, "Private key found with algorithm other than RSA.");
            }
            object rsaPrivate = key;
            return (IChainSource)rsaPrivate;
        }

        public byte[] GetRsaModulus()
        {
            object mod = PrivateRSAKey().Cp().Qy();
            return (byte[])mod;
        }

        public byte[] GetRsaPublicExponent()
        {
            object exponent = PrivateRSAKey().Cv().Qy();
            return (byte[])exponent;
        }

        public nint GetNativeHandle()
        {
            nint value;
            bool fErrCon = (Parser == null);
            if (fErrCon)
            {
                value = IntPtr.Zero;
            }
            else
            {
                value = Parser.GetHandle();
            }
            return value;
        }

        /// <summary>
        /// A CapiStore is created on demand when no backend exists, so setting a handle always has
        /// somewhere to go.
        /// </summary>
        public void SetNativeHandle(nint value)
        {
            bool fErrCon = (Parser == null);
            if (fErrCon)
            {
                Parser = new CapiStore();
            }
            Parser.SetHandle(value);
        }

        /// <summary>
        /// Builds a key blob: "ssh-rsa" followed by two RSA blocks for type 1, or four DSA blocks
        /// after an empty name for type 2. It then renders the transformed bytes as colon-separated
        /// pairs. An SslChainException anywhere returns whatever text was built so far, usually "".
        /// </summary>
        public string GetSshPublicKey()
        {
            object temp = "";
            bool fErrCon;
            try
            {
                PacketBuffer ms = new PacketBuffer();

                object key;
                key = this.GetPublicKey();

                // If the direct public key is unusable but GetContainerName yields text, a
                // temporary certificate is built from that text and its key is used instead.
                fErrCon = (!(key is PublicKey2) && CharReader.GetStringLength<string>(this.GetContainerName(), 44, 'm') > 0);
                if (fErrCon)
                {
                    object tmpcert = new X509Certificate3(ByteArrayHelper.xR(this.GetContainerName()));
                    key = (tmpcert as X509Certificate3).GetPublicKey();
                }

                fErrCon = ((PublicKey2)key != null);
                if (fErrCon)
                {
                    if (this.GetKeyAlgorithmType() == 1)
                    {
                        object rsaPublic = (IChainFeeder)(object)(PublicKey2)key;
                        fErrCon = !(rsaPublic is IChainFeeder) && (CharReader.GetStringLength<string>(this.GetContainerName(), 829, 'ͼ') > 0);
                        if (fErrCon)
                        {
                            object tmpcert = new X509Certificate3(ByteArrayHelper.xR(this.GetContainerName()));
                            rsaPublic = (IChainFeeder)(object)(tmpcert as X509Certificate3).GetPublicKey();
                        }

                        fErrCon = (rsaPublic as IChainFeeder != null);
                        if (fErrCon)
                        {
                            ms.WriteString("ssh-rsa");
                            ms.WriteBlock(((IChainFeeder)rsaPublic).Cf().Qy());
                            ms.WriteBlock(((IChainFeeder)rsaPublic).Cv().Qy());
                        }
                    }
                    else if (this.GetKeyAlgorithmType() == 2)
                    {
                        object dsaPublic = (IChainReader)(object)(PublicKey2)key;

                        fErrCon = (dsaPublic as IChainReader != null);
                        if (fErrCon)
                        {
                            ms.WriteString("");
                            ms.WriteBlock(((IChainReader)dsaPublic).GetParameters().Ms().Qy());
                            ms.WriteBlock(((IChainReader)dsaPublic).GetParameters().MO().Qy());
                            ms.WriteBlock(((IChainReader)dsaPublic).GetParameters().Mw().Qy());
                            ms.WriteBlock(((IChainReader)dsaPublic).GetPublicValue().Qy());
                        }
                    }
                }

                // Nothing is rendered when no algorithm branch wrote data.
                fErrCon = (ms.GetLength() > 0);
                if (fErrCon)
                {
                    byte[] arr = (byte[])(object)ms.ToArray();
                    byte[] arr2 = (byte[])(object)ByteArrayHelper.D(8, ByteArrayHelper.D(6, arr));
                    // Consumes two bytes per pass and adds ":" only when bytes remain. For
                    // example, bytes a, b, c, d become "ab:cd".
                    for (int i = 0; i < arr2.Length;)
                    {
                        temp = Deflate64Inflater.D<object, object>((string)temp, (object)(char)arr2[i++], 813, 823);
                        temp = Deflate64Inflater.D<object, object>((string)temp, (object)(char)arr2[i++], 28, 6);

                        fErrCon = (i >= arr2.Length);
                        if (!fErrCon)
                        {
                            temp = DsaKeyBase.JoinStrings<string, string>((string)temp, ":", 800, '̔');
                        }
                    }
                }
            }
            catch (SslChainException) { }
            return (string)temp;
        }

        /// <summary>
        /// Inspects at most the first 5000 bytes. If any of them lies outside ASCII 43 to 122 and
        /// is not space, CR, LF or tab, the input is returned unchanged; otherwise the whole array
        /// is converted by ByteArrayHelper.xK. For example, a byte 0x82 stops the scan and returns
        /// data as given.
        /// </summary>
        internal static byte[] NormalizeEncoding(byte[] data)
        {
            bool fErrCon;
            int len = 5000;
            if (data.Length < 5000)
            {
                len = data.Length;
            }

            for (int i = 0; i < len; i++)
            {
                fErrCon = ((data[i] < 43 || data[i] > 122) &&
                        (data[i] != 32 && data[i] != 13 && data[i] != 10 && data[i] != 9));
                if (fErrCon)
                {
                    return data;
                }
            }

            object ro = ByteArrayHelper.xK(data);
            return (byte[])ro;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so reference-typed state such as the byte arrays
        /// is shared with the original.
        /// </summary>
        public override object Clone()
        {
            object item = this.MemberwiseClone();
            return item;
        }
    }
}
