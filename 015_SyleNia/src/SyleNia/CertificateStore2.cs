/*
 * Manages certificates and key containers for one session. It holds the current certificate and
 * store settings, opens a store backend to import, export, list and enumerate entries, creates and
 * deletes key containers, and builds certificate signing requests. When
 * SessionBase.UsePlatformSecurity is set, operations go through Windows CryptoAPI handles;
 * otherwise they use .NET CSP classes, the registry, or a store class chosen from the store type.
 * Listing operations first replace record.Writer with a fresh StringWriter; the Log and WriteLog
 * methods then forward each entry to the optional IFileOperations sink and append a line, and the
 * listing method returns the collected text. Every store opened through OpenStore is closed in a
 * finally block by the method that opened it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys.Internal.Public.WinSSL;

namespace SyleNia {
    internal sealed class CertificateStore2 : SocketSession {
        /// <summary>
        /// Default value used both for the key length held in ErrorCount and for keySize.
        /// </summary>
        public const int BufferSize = 1024;
        /// <summary>
        /// Held in a field so the delegate handed to native store enumeration stays referenced for
        /// the object's lifetime; it is created once in the constructor.
        /// </summary>
        private StoreEnumCallbackDelegate storeEnumCallback;
        /// <summary>
        /// Extensions of the current certificate. SetCertificate refreshes them only for a non-null
        /// certificate, so clearing the certificate leaves the previous list here.
        /// </summary>
        private ObjectList extensions;
        /// <summary>
        /// Selects the store backend in OpenStore: 0–1, 2–3 and 6 or more map to different classes,
        /// and any other value is rejected there.
        /// </summary>
        private int storeType;
        /// <summary>
        /// Days of validity passed to imports and to request creation; 365 unless changed through
        /// CertValidityTime.
        /// </summary>
        private int validityDays;
        /// <summary>
        /// Key size used only by CreateKeyset's CryptoAPI path, where it fills the upper 16 bits of
        /// the key generation flags.
        /// </summary>
        private int keySize;
        private string certComment;
        /// <summary>
        /// Set only through SetPassword; ResetDefaults seeds it from a tick count.
        /// </summary>
        private string password;
        private string description;
        private string providerName;
        /// <summary>
        /// Holds the CertificateOutputFormat setting: element 0 is read as the format name and
        /// element 1, if present, as the width for SSH2 output.
        /// </summary>
        private string[] outputFormat;
        /// <summary>
        /// Carries the import action (Code), the export flag value (Index), the store password
        /// (Message) and the writer that listing methods fill (Writer).
        /// </summary>
        private NetworkHelper.TraceRecord record;

        /// <summary>
        /// Assigns initial values, then ResetDefaults runs last and overwrites several of them:
        /// export flags become 65537, key type becomes 1 and the certificate is cleared. The values
        /// set here that survive are validity days, key length, provider name, output format,
        /// comment and import action. A sink that does not implement IFileOperations is ignored, so
        /// no events are forwarded.
        /// </summary>
        internal CertificateStore2(object sink, object settings) : base(settings) {
            ReadState = new X509Certificate3();
            extensions = new ObjectList();
            ErrorCount = BufferSize;
            record.Code = 3;
            RetryCount = 0;
            record.Index = 0;
            storeType = 0;
            this.validityDays = 365;
            keySize = BufferSize;
            certComment = "";
            ServerBanner = "";
            password = "";
            UserName = "";
            record.Message = "";
            PassPhrase = "";
            description = "";
            this.providerName = "Microsoft Base Cryptographic Provider v1.0";
            PendingBytes = ByteArrayHelper.xE("MY");
            outputFormat = new string[1]
            {
                ""
            };
            record.Writer = null;
            Reader = null;
            if (sink is IFileOperations) {
                Reader = (IFileOperations)sink;
            }
            storeEnumCallback = new StoreEnumCallbackDelegate(this.OnStoreFound);
            this.ResetDefaults();
        }

        /// <summary>
        /// Returns the extension list of the current certificate; AddToStore and UpdateInStore pass
        /// it to the store.
        /// </summary>
        internal ObjectList RethrowPending() {
            return extensions;
        }

        /// <summary>
        /// Returns the current certificate, or null when none is set or ReadState holds another
        /// type.
        /// </summary>
        internal X509Certificate3 GetSyncObject() {
            object certificate = ReadState;
            return certificate as X509Certificate3;
        }

        /// <summary>
        /// Passing null clears the certificate but keeps the previous extension list.
        /// </summary>
        internal void SetCertificate(X509Certificate3 certificate) {
            ReadState = certificate;
            if (certificate != null) {
                extensions = certificate.GetExtensions();
            }
        }

        internal void SetStoreType(int value) {
            storeType = value;
        }

        /// <summary>
        /// Returns the store type.
        /// </summary>
        internal int GetStringValue() {
            return storeType;
        }

        /// <summary>
        /// Replaces PendingBytes, the store name bytes that OpenStore hands to CreateStore (default
        /// "MY"); a null array throws from data.Length.
        /// </summary>
        internal void SetData(byte[] data) {
            SetBytes(data, 0, data.Length);
        }

        internal void SetBytes(byte[] data, int offset, int count) {
            PendingBytes = ByteArrayHelper.y(data, offset, count);
        }

        internal byte[] GetBytes() {
            object data = PendingBytes;
            return (byte[])data;
        }

        /// <summary>
        /// The store password lives in record.Message and is passed to CreateStore and to the
        /// certificate rebuilt after imports.
        /// </summary>
        internal void SetStorePassword(string value) {
            record.Message = value;
        }

        internal string GetStorePassword() {
            return record.Message;
        }

        internal int GetValidityDays() {
            return validityDays;
        }

        internal void SetValidityDays(int value) {
            validityDays = value;
        }

        /// <summary>
        /// ErrorCount holds the key length set through CertKeyLength and passed to the store on
        /// import.
        /// </summary>
        internal int GetOutputLength() {
            return ErrorCount;
        }

        internal void SetOutputLength(int value) {
            ErrorCount = value;
        }

        /// <summary>
        /// RetryCount holds the key specification, 1 or 2, used for key generation, lookup,
        /// installation and request signing.
        /// </summary>
        internal int GetKeyType() {
            return RetryCount;
        }

        /// <summary>
        /// Only 1 and 2 are accepted; a value such as 0 or 3 throws code 202 and leaves the current
        /// value unchanged.
        /// </summary>
        internal void SetKeyType(int value) {
            bool valid = value == 2 || value == 1;
            if (!valid) {
                throw new SslChainException(202, "KeyType must be either 1 or 2.");
            }
            RetryCount = value;
        }

        internal string GetProviderName() {
            return providerName;
        }

        internal void SetProviderName(string value) {
            providerName = value;
        }

        /// <summary>
        /// Export flag value stored in record.Index; ResetDefaults sets it to 65537.
        /// </summary>
        internal int GetExportFlags() {
            return record.Index;
        }

        internal void SetExportFlags(int value) {
            record.Index = value;
        }

        /// <summary>
        /// Null becomes an empty string, as in SetSignatureAlgorithm.
        /// </summary>
        internal void SetFriendlyName(string value) {
            ServerBanner = value != null ? value : "";
        }

        internal void SetKeySize(int value) {
            keySize = value;
        }

        /// <summary>
        /// Null is treated as an empty string before the value is transformed and stored.
        /// </summary>
        internal void SetPassword(string value) {
            if (value == null) {
                value = "";
            }
            password = ByteArrayHelper.O(8, value);
        }

        internal void SetSignatureAlgorithm(string value) {
            UserName = value != null ? value : "";
        }

        internal string GetSignatureAlgorithm() {
            return UserName;
        }

        /// <summary>
        /// Each branch handles one configuration name. One path returns the current value as a
        /// string; the other stores a new value through the matching setter or field and then
        /// returns an empty string. CertFriendlyName can only be read and yields "" when no
        /// certificate is set. Names not handled here go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ISettingsReader settings) {
            if (settings.Q("CertValidityTime")) {
                if (settings.Q()) {
                    return (string)Deflate64Inflater.D<object, object>("", (object)GetValidityDays(), 939, 945);
                }
                SetValidityDays(settings.II());
            } else if (settings.Q("CertKeyLength")) {
                if (settings.Q()) {
                    return (string)Deflate64Inflater.D<object, object>("", (object)GetOutputLength(), 63, 37);
                }
                SetOutputLength(settings.II());
            } else if (settings.Q("CSP")) {
                if (settings.Q()) {
                    return GetProviderName();
                }
                SetProviderName(settings.V());
            } else if (settings.Q("CertKeyType")) {
                if (settings.Q()) {
                    return (string)Deflate64Inflater.D<object, object>("", (object)GetKeyType(), SessionBase.Code700, 678);
                }
                // Goes through SetKeyType, so a value other than 1 or 2 throws here.
                SetKeyType(settings.II());
            } else if (settings.Q("CertFriendlyName")) {
                if (settings.Q() && ReadState != null) {
                    return ReadState.GetFriendlyName();
                }
            } else if (settings.Q("CertificateOutputFormat")) {
                if (settings.Q()) {
                    return ByteArrayHelper.KH(outputFormat, "|");
                }
                // The value is stored with "|" as the separator argument; for "SSH2PublicKey|64",
                // ExportCertificate expects element 0 to be "SSH2PublicKey" and element 1 to be
                // "64".
                outputFormat = ByteArrayHelper.T(settings.V(), "|", true);
            } else if (settings.Q("CertComment")) {
                if (settings.Q()) {
                    return certComment;
                }
                certComment = settings.V();
            } else if (settings.Q("ImportCertAction")) {
                if (settings.Q()) {
                    return (string)Deflate64Inflater.D<object, object>("", (object)record.Code, 39, 61);
                }
                record.Code = settings.II();
            } else if (settings.Q("CertSignatureAlgorithm")) {
                if (settings.Q()) {
                    return GetSignatureAlgorithm();
                }
                SetSignatureAlgorithm(settings.V());
            } else {
                return base.ApplyConfigProperty(settings);
            }
            return "";
        }

        /// <summary>
        /// Replaces the current certificate with one built from the given string and loads its
        /// extensions.
        /// </summary>
        internal void LoadCertificate(string certificate) {
            SetCertificate(new X509Certificate3(certificate));
        }

        /// <summary>
        /// Requires a current certificate. The format comes from the first outputFormat element.
        /// OpenSSHPublicKey and SSH2PublicKey build an SSH public key blob from the certificate's
        /// RSA or DSA key. PEM or an empty name writes the certificate's DER bytes. Any other name
        /// throws code 202. The chosen bytes are then written to fileName.
        /// </summary>
        internal void ExportCertificate(string fileName) {
            if (ReadState == null) {
                throw new SslChainException(272, "A certificate must be specified prior to this operation.");
            }
            string format = "";
            if (outputFormat.Length > 0) {
                format = outputFormat[0];
            }
            byte[] data = SessionBase.EmptyBytes;
            if (format != null && (OidMatcher.E<string, string>(format, "OpenSSHPublicKey", 289, 323) || OidMatcher.E<string, string>(format, "SSH2PublicKey", 374, 276))) {
                // The blob is the algorithm name followed by one block per key value: two values
                // for RSA, three domain parameters and then the public value for DSA. A key type
                // other than 1 or 2 leaves the blob empty.
                PacketBuffer item = new PacketBuffer();
                if (ReadState.GetKeyAlgorithmType() == 1) {
                    item.WriteString("ssh-rsa");
                    IChainFeeder rsaKey = (IChainFeeder)ReadState.GetPublicKey();
                    item.WriteBlock(rsaKey.Cf().Qy());
                    item.WriteBlock(rsaKey.Cv().Qy());
                } else if (ReadState.GetKeyAlgorithmType() == 2) {
                    item.WriteString("ssh-dss");
                    IChainReader dsaKey = (IChainReader)ReadState.GetPublicKey();
                    item.WriteBlock(dsaKey.GetParameters().Ms().Qy());
                    item.WriteBlock(dsaKey.GetParameters().MO().Qy());
                    item.WriteBlock(dsaKey.GetParameters().Mw().Qy());
                    item.WriteBlock(dsaKey.GetPublicValue().Qy());
                }
                if (OidMatcher.E<string, string>(format, "SSH2PublicKey", 722, 688)) {
                    // Default width for SSH2 output unless the second format element gives another
                    // number; for example, "SSH2PublicKey|64" uses 64.
                    int commentLength = 72;
                    if (outputFormat.Length > 1) {
                        commentLength = Guard.a<string>(outputFormat[1], 958, 'ϫ');
                    }
                    // SSH2 output is framed with the "SSH2 PUBLIC KEY" label, the width and the
                    // CertComment text.
                    data = ByteArrayHelper.H(item.ToArray(), "SSH2 PUBLIC KEY", 4, commentLength, certComment);
                } else {
                    // OpenSSH output is one line: the prefix "ssh-rsa " or "ssh-dss ", the encoded
                    // blob with CR/LF pairs removed, and then a space and the comment when
                    // CertComment is non-empty.
                    string str = "";
                    if (ReadState.GetKeyAlgorithmType() == 1) {
                        str = "ssh-rsa ";
                    } else if (ReadState.GetKeyAlgorithmType() == 2) {
                        str = "ssh-dss ";
                    }
                    str = DsaKeyBase.JoinStrings<string, string>(str, ReplaceWriter.ReplaceText<string, string, string>(ByteArrayHelper.xc(ByteArrayHelper.xt(item.ToArray())), "\r\n", "", 262, 292), 533, 'ȡ');
                    if (CharReader.GetStringLength<string>(certComment, 760, 'ʹ') > 0) {
                        str = WideKeyCipher.ConcatThree<string, string, string>(str, " ", certComment, 918, 'ϙ');
                    }
                    data = ByteArrayHelper.xE(str);
                }
            } else if (format != null && (OidMatcher.E<string, string>(format, "PEM", 636, 542) || OidMatcher.E<string, string>(format, "", 716, 686))) {
                data = ReadState.GetDerBytes();
            } else {
                object message = qw.u<string>("CertificateOutputFormat \"{0}\" not supported.", outputFormat, '\u035C', 799);
                throw new SslChainException(202, message as string);
            }

            // A failure while constructing the stream leaves file null and reports code 303; a
            // failure after the stream exists reports code 305. Only SslChainException is
            // translated, and other exceptions pass through unchanged.
            ArchiveFileStream file = null;
            try {
                try {
                    file = new ArchiveFileStream(fileName);
                    file.eC(data);
                } catch (SslChainException) {
                    if (file == null) {
                        throw new SslChainException(303, "Can't open certificate file.");
                    }
                    throw new SslChainException(305, "Can't read from certificate file.");
                }
            } finally {
                // Runs whenever the stream was created, whether or not the write succeeded.
                if (file != null) {
                    file.b();
                }
            }
        }

        /// <summary>
        /// Opens the store for the current type and hands it the subject, serial number, validity,
        /// the current certificate's underlying certificate (or null), extensions, provider, key
        /// length and signature algorithm. It then closes the store and replaces the current
        /// certificate with one built from the same store type, store name, store password and
        /// subject.
        /// </summary>
        internal void AddToStore(string subject, int serialNumber) {
            IFileSystemGateway store = OpenStore();
            try {
                store.ImportPkcs12(subject, serialNumber, validityDays, null, ReadState == null ? null : ReadState.GetCertificate(), RethrowPending(), providerName, ErrorCount, UserName);
            } finally {
                store.CloseStore();
            }
            // Runs only if the import did not throw. It assigns ReadState directly rather than
            // through SetCertificate, so the extension list keeps its previous contents.
            ReadState = new X509Certificate3(storeType, PendingBytes, record.Message, subject);
        }

        /// <summary>
        /// Same sequence as AddToStore, but it calls ImportPkcs12Direct and passes the current
        /// certificate object itself where AddToStore passes null, and null where AddToStore passes
        /// the underlying certificate.
        /// </summary>
        internal void UpdateInStore(string subject, int serialNumber) {
            IFileSystemGateway store = OpenStore();
            try {
                store.ImportPkcs12Direct(subject, serialNumber, validityDays, ReadState, null, RethrowPending(), providerName, ErrorCount, UserName);
            } finally {
                store.CloseStore();
            }
            ReadState = new X509Certificate3(storeType, PendingBytes, record.Message, subject);
        }

        /// <summary>
        /// Requires a current certificate. It releases the certificate's key before clearing the
        /// certificate; the cleared state keeps the old extensions.
        /// </summary>
        internal void RemoveCertificate() {
            if (ReadState == null) {
                throw new SslChainException(272, "A certificate must be specified prior to this operation.");
            }
            ReadState.ReleaseKey();
            SetCertificate((X509Certificate3)null);
        }

        /// <summary>
        /// Passes the file, password, subject and the ImportCertAction value (record.Code, 3 by
        /// default) to the store's AddCertificate.
        /// </summary>
        internal void ExportToFile(string fileName, string password, string subject) {
            IFileSystemGateway store = OpenStore();
            try {
                store.AddCertificate(fileName, password, subject, record.Code);
            } finally {
                store.CloseStore();
            }
        }

        /// <summary>
        /// Uses the store the current certificate came from rather than OpenStore, and that store
        /// is not closed here. With no certificate set, GetStore is called on null and throws.
        /// </summary>
        internal void ChangeKeyName(string fileName, string password) {
            object store = ReadState.GetStore();
            ((IFileSystemGateway)store).ExportCertificates(fileName, password);
        }

        /// <summary>
        /// Creates a key container named keyName in the configured provider and generates a key of
        /// spec RetryCount in it. An existing key of that spec throws code 221.
        /// </summary>
        internal void CreateKeyset(string keyName) {
            if (SessionBase.UsePlatformSecurity) {
                IntPtr context = IntPtr.Zero;
                IntPtr key = IntPtr.Zero;
                try {
                    // Flags 0 open an existing container; on failure, flag 8 requests a new one,
                    // so an existing container is reused and a missing one is created.
                    if (!CryptAcquireContext.Invoke(ref context, keyName, providerName, 1u, 0u)) {
                        if (!CryptAcquireContext.Invoke(ref context, keyName, providerName, 1u, 8u)) {
                            object message = SerializerList.FormatMessage<string, object>("Could not create new keyset: {0}", CacheManager.GetLastErrorText(230, 163), 562, 'ȯ');
                            throw new SslChainException(221, (string)message);
                        }
                    }
                    // Success here means the container already holds a key of this spec, which is
                    // treated as an error.
                    if (CryptGetUserKey.Invoke(context, RetryCount, ref key)) {
                        throw new SslChainException(221, "Could not generate key: a key with that name already exists.");
                    }
                    // The key length goes in the upper 16 bits and 1 marks the key exportable; for
                    // keySize 1024 the flags are 0x04000001.
                    if (!CryptGenKey.Invoke(context, RetryCount, (uint)(keySize << 16 | 1), ref key)) {
                        object error = CacheManager.GetLastErrorText(245, 176);
                        throw new SslChainException(222, DsaKeyBase.JoinStrings<string, string>("Could not generate key: ", error as string, 677, 'ʑ'));
                    }
                } finally {
                    // Handles are compared with IntPtr.Zero and released in finally, so a failure
                    // at any step still frees whatever was acquired.
                    if (Transcoder.MatchChars(context, IntPtr.Zero, '·', 'é')) {
                        CryptReleaseContext.Invoke(context, 0u);
                    }
                    if (Transcoder.MatchChars(key, IntPtr.Zero, 'Ϸ', 'Ω')) {
                        CryptDestroyKey.Invoke(key);
                    }
                }
            } else {
                // Without platform security, the container's existence is checked first.
                // Constructing RSACryptoServiceProvider with a named container then creates the
                // key there.
                CspKeyContainerInfo info = new CspKeyContainerInfo(new CspParameters(1, providerName, keyName));
                if (NoMoreElementsException.s<CspKeyContainerInfo>(info, 168, 225)) {
                    throw new SslChainException(221, "Could not generate key: a key with that name already exists.");
                }
                CspParameters parameters = new CspParameters(1, providerName, keyName);
                parameters.KeyNumber = RetryCount;
                RSA rsa = new RSACryptoServiceProvider(parameters);
            }
        }

        internal void DeleteKeyset(string keyName) {
            if (SessionBase.UsePlatformSecurity) {
                IntPtr context = IntPtr.Zero;
                try {
                    // Flag 16 asks CryptoAPI to delete the named container; failure throws code
                    // 221.
                    if (!CryptAcquireContext.Invoke(ref context, keyName, providerName, 1u, 16u)) {
                        throw new SslChainException(221, "Could not delete keyset.");
                    }
                } finally {
                    if (Transcoder.MatchChars(context, IntPtr.Zero, '\u0326', '\u0378')) {
                        CryptReleaseContext.Invoke(context, 0u);
                    }
                }
            } else {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters(1, providerName, keyName));
                XmlAttribute2.T<RSACryptoServiceProvider>(rsa, false, 48, 20);
                rsa.Clear();
            }
        }

        /// <summary>
        /// Builds a certificate request for subject, signed by the key of spec RetryCount in
        /// container keyName, and returns it as text under the "NEW CERTIFICATE REQUEST" label. On
        /// the CryptoAPI path, a container that cannot be opened is created first. On the managed
        /// path, a missing container throws code 221.
        /// </summary>
        internal string CreateCertRequest(string subject, string keyName) {
            object result;
            if (SessionBase.UsePlatformSecurity) {
                ByteBuffer output = new ByteBuffer();
                CAPIBlob blob = new CAPIBlob();
                fC context = new fC();
                try {
                    context.x(providerName, keyName);
                    context.P(RetryCount);
                } catch {
                    this.CreateKeyset(keyName);
                    context.x(providerName, keyName);
                    context.P(RetryCount);
                }
                try {
                    RsaPublicKeySpec.C<string, CAPIBlob>(blob, subject, 'ð', 'þ');
                } catch (NSSystemException ex) {
                    throw new SslChainException(ex, 283, ExceptionCodec.GetExceptionMessage<Exception>(ex, 'Υ', 918));
                }

                // Request info with version 0, no attributes and the subject name taken from the
                // blob.
                CERT_REQUEST_INFO request = default(CERT_REQUEST_INFO);
                request.Subject = NameValuePair.GetBlobValue<CAPIBlob>(blob, 652, 705);
                request.cAttribute = 0;
                request.dwVersion = 0;

                // Size hint for exporting the public key info of the key of spec RetryCount.
                int infoSize = 1000;
                try {
                    FileHandle.ExportPublicKeyInfo(infoSize, context.g(), RetryCount, ref request.SubjectPublicKeyInfo, 56, 70);
                } catch (NSSystemException ex) {
                    throw new SslChainException(ex, 283, ExceptionCodec.GetExceptionMessage<Exception>(ex, 'ˣ', 720));
                }

                // OID of SHA-1 with RSA, used as the request's signature algorithm.
                byte[] algorithm = ByteArrayHelper.xE(Deflate64Inflater.D<object, object>("1.2.840.113549.1.1.5", (object)'\0', 255, 229));

                // The signing call writes into a 2000-byte buffer and updates length to the bytes
                // used; the buffer is then trimmed to that length.
                int length = 2000;
                byte[] encoded = new byte[length];
                try {
                    DateStringConverter.SignCertificate(context.g(), RetryCount, algorithm, request, encoded, ref length, 292, 350);
                } catch (NSSystemException ex) {
                    throw new SslChainException(ex, 285, ExceptionCodec.GetExceptionMessage<Exception>(ex, 'ă', 304));
                }
                encoded = ByteArrayHelper.y(encoded, 0, length);
                output.AppendAll(ByteArrayHelper.f(encoded, "NEW CERTIFICATE REQUEST"));
                result = ByteArrayHelper.xc(output.ToArray());
            } else {
                // The container must already exist, the reverse of CreateKeyset's check.
                CspKeyContainerInfo info = new CspKeyContainerInfo(new CspParameters(1, providerName, keyName));
                if (!NoMoreElementsException.s<CspKeyContainerInfo>(info, 109, 36)) {
                    throw new SslChainException(221, "Could not find key: a key with that name does not exist.");
                }
                CspParameters parameters = new CspParameters(1, providerName, keyName);
                parameters.KeyNumber = RetryCount;
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parameters);
                RSAParameters key = DigestAlgorithmSet.ExportRsaParameters<RSA>(rsa, false, 691, 'ʝ');
                RsaKeyCodec publicKey = new RsaKeyCodec();
                // The modulus and exponent become the two values of the encoded RSA public key.
                publicKey.FirstSegment.W = new BigNumber(1, key.Modulus).Qy();
                publicKey.SecondSegment.W = new BigNumber(1, key.Exponent).Qy();
                byte[] encodedKey = publicKey.EncodeToBytes();
                // A DER BIT STRING starts with an unused-bits count, so one leading byte is
                // reserved and left at 0 because the key is whole bytes.
                byte[] keyBits = new byte[encodedKey.Length + 1];
                Cookie.O<Array, Array>(encodedKey, 0, keyBits, 1, encodedKey.Length, 587, 556);
                NetworkListNode certRequest = new NetworkListNode();
                certRequest.FirstSection.w.W = PemCodec.ParseDistinguishedName(subject);
                // rsaEncryption OID for the subject public key; the signature algorithm below is
                // SHA-1 with RSA, which matches the hash used for signing.
                certRequest.FirstSection.O.k.t.u = "1.2.840.113549.1.1.1";
                certRequest.FirstSection.O.n.c = keyBits;
                certRequest.SecondSection.t.u = "1.2.840.113549.1.1.5";
                // Signs only the encoding of the first section, the part the request signature
                // covers.
                byte[] signature = rsa.SignData(certRequest.FirstSection.EncodeToBytes(), (object)new Sha1Hash());
                // The same leading zero unused-bits byte is added to the signature bit string.
                byte[] signatureBits = new byte[signature.Length + 1];
                Array.Copy(signature, 0, signatureBits, 1, signature.Length);
                certRequest.ThirdSection.c = signatureBits;
                byte[] requestBytes = certRequest.EncodeToBytes();
                result = ByteArrayHelper.xc(ByteArrayHelper.f(requestBytes, "NEW CERTIFICATE REQUEST"));
            }
            return result as string;
        }

        /// <summary>
        /// Asks the current certificate's store to produce text from data, the serial number and
        /// the validity days; with no certificate set, the call on null throws.
        /// </summary>
        internal string GetCertificateData(byte[] data, long serialNumber) {
            object store = ReadState.GetStore();
            object text = ((IFileSystemGateway)store).CreateCertificateRequest(data, serialNumber, validityDays);
            return text as string;
        }

        /// <summary>
        /// Installs the certificate bytes together with the key of spec RetryCount from keyName in
        /// the configured provider.
        /// </summary>
        internal void WriteCertificate(byte[] data, string keyName) {
            IFileSystemGateway store = OpenStore();
            try {
                store.InstallCertificateWithKey(data, keyName, providerName, RetryCount);
            } finally {
                store.CloseStore();
            }
        }

        /// <summary>
        /// Enumerates the key containers of the configured provider and writes one line per
        /// container and key spec found. This is available only with platform security; otherwise
        /// it throws code 702.
        /// </summary>
        internal string GetProviderNames() {
            object names;
            if (SessionBase.UsePlatformSecurity) {
                uint contextFlags = 0xF0000000u;
                // The first enumeration call uses flag 1 and every later call 0, so enumeration
                // starts at the first container and then moves on to the next.
                uint enumFlags = 1u;
                byte[] buffer = new byte[1000];
                int length = buffer.Length - 1;
                record.Writer = new StringWriter();
                fC provider = new fC();
                provider.m(providerName, (string)null, contextFlags);
                while (CryptGetProvParam.Invoke(provider.g(), 2u, buffer, ref length, enumFlags)) {
                    base.RethrowPending();
                    enumFlags = 0u;
                    string container = ReadNullTerminated(buffer);
                    fC keyContext = new fC();
                    try {
                        keyContext.m(providerName, container, 0u);
                        AppendKeyInfo(keyContext, 1, container);
                        AppendKeyInfo(keyContext, 2, container);
                    } catch {
                        LogMessage(container, 0, "", 0);
                    }
                    // The call overwrites length with the returned size, so it is restored before
                    // the next pass. The last byte is never written, so a zero byte always follows
                    // the name.
                    length = buffer.Length - 1;
                }
                names = OtherPrimeInfo.ToText<object>(record.Writer, 'ˊ', 698);
            } else {
                throw new SslChainException(702, WideKeyCipher.ConcatThree<string, string, string>("Functionality not available on ", PlatformInfo.GetRuntimeName(), ".", 613, 'Ȫ'));
            }
            return names as string;
        }

        /// <summary>
        /// Returns the text before the first zero byte in the buffer.
        /// </summary>
        private string ReadNullTerminated(byte[] data) {
            int end = ByteBuffer.FirstIndexOf(data, new byte[1]);
            object text = ByteArrayHelper.G(data, 0, end);
            return text as string;
        }

        /// <summary>
        /// Writes one line for the given key spec when the container yields such a key. The
        /// algorithm and key length come from key parameters 7 and 9 and stay "" and 0 when a query
        /// fails.
        /// </summary>
        internal void AppendKeyInfo(fC context, int keySpec, string container) {
            if (!context.m(keySpec) || !Transcoder.MatchChars(context.V(), IntPtr.Zero, 'ʋ', '˕')) {
                return;
            }
            int keyLength = 0;
            byte[] buffer = new byte[1000];
            int size = buffer.Length;
            string algorithm = "";
            if (CryptGetKeyParam.Invoke(context.V(), 7u, buffer, ref size, 0u)) {
                algorithm = EntryNameHelper.x<string>(HostResolver.FindOidName(3u, buffer, 0, 951, 1003), 453, 389);
            }
            if (CryptGetKeyParam.Invoke(context.V(), 9u, buffer, ref size, 0u)) {
                keyLength = AsnElementBase.ReadInt32(buffer, 0, '\u0318', 857);
            }
            LogMessage(container, keySpec, algorithm, keyLength);
        }

        /// <summary>
        /// Restores the values ResetDefaults sets; validity days, key length, provider, output
        /// format, comment and import action keep their current values.
        /// </summary>
        internal void Reset() {
            ResetDefaults();
        }

        private void ResetDefaults() {
            description = "";
            DateTime now;
            record.Index = 65537;
            RetryCount = 1;
            SetCertificate((X509Certificate3)null);
            storeType = 0;
            PendingBytes = ByteArrayHelper.xE("MY");
            record.Message = "";
            PassPhrase = "";
            ServerBanner = "";
            keySize = BufferSize;
            string prefix = "";
            now = TraceHelper.H('~', 118);
            // The password is set to the text of a tick count joined to an empty prefix.
            SetPassword(string.Concat((object)prefix, (object)TimeRecord.GetTicks(ref now, '\u0090', 161)));
        }

        /// <summary>
        /// Lists the current user's system stores. CryptoAPI enumeration calls OnStoreFound for
        /// each store, while the managed path reads subkey names from the registry. Returns the
        /// collected lines.
        /// </summary>
        internal string ListCurrentUserStores() {
            record.Writer = new StringWriter();
            if (SessionBase.UsePlatformSecurity) {
                bool found = CertificateCodec.EnumerateSystemStores<StoreEnumCallbackDelegate>(
                    0x00010000,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    storeEnumCallback,
                    820,
                    '\u0344'
                );

                // A false result from the enumeration throws code 279 with the last system error
                // text.
                if (!found) {
                    base.RethrowPending();
                    object message = SerializerList.FormatMessage<string, object>("Error enumerating certificate stores: {0}", CacheManager.GetLastErrorText(540, 601), 787, '\u030E');
                    throw new SslChainException(279, (string)message);
                }
            } else {
                ListRegistryStores(Registry.CurrentUser);
            }

            return record.Writer.ToString();
        }

        /// <summary>
        /// Same as ListCurrentUserStores, using the local machine location and registry root.
        /// </summary>
        internal string ListLocalMachineStores() {
            record.Writer = new StringWriter();
            if (SessionBase.UsePlatformSecurity) {
                bool found = CertificateCodec.EnumerateSystemStores<StoreEnumCallbackDelegate>(0x00020000, IntPtr.Zero, IntPtr.Zero, storeEnumCallback, 604, 'Ȭ');
                if (!found) {
                    base.RethrowPending();
                    object message = SerializerList.FormatMessage<string, object>("Error enumerating certificate stores: {0}", CacheManager.GetLastErrorText(294, 355), 560, 'ȭ');
                    throw new SslChainException(279, (string)message);
                }
            } else {
                ListRegistryStores(Registry.LocalMachine);
            }
            return record.Writer.ToString();
        }

        /// <summary>
        /// Opens Software\Microsoft\SystemCertificates under root and writes each subkey name; a
        /// missing key returns without output.
        /// </summary>
        private void ListRegistryStores(RegistryKey root) {
            RegistryKey key = WrapperCodec.I<string, RegistryKey>(root, "Software\\Microsoft\\SystemCertificates", 481, 407) as RegistryKey;

            if (key == null) {
                return;
            }
            string[] names = (string[])StringTokenizer.o<RegistryKey>(key, 62, 'E');

            for (int index = 0; index < names.Length; index++)
            {
                object name = ByteArrayHelper.xs(names[index]);
                WriteLog(name as string);
            }
        }

        /// <summary>
        /// Opens the configured store, passes this instance to its certificate enumeration, closes
        /// the store, and returns whatever was written to record.Writer meanwhile.
        /// </summary>
        internal string DumpStore() {
            record.Writer = new StringWriter();
            IFileSystemGateway store = OpenStore();
            try {
                store.EnumerateCertificates(this);
            } finally {
                store.CloseStore();
            }

            object text = OtherPrimeInfo.ToText<object>(record.Writer, 'ʅ', 757);
            return text as string;
        }

        /// <summary>
        /// Platform security always selects CapiStore, whatever storeType is. Otherwise 0–1, 2–3
        /// and 6 or more map to three store classes, and 4, 5 or a negative value throws code 271.
        /// The store is created from storeType, the store name bytes and the store password; the
        /// caller must close it.
        /// </summary>
        private IFileSystemGateway OpenStore() {
            IFileSystemGateway result = null;

            if (SessionBase.UsePlatformSecurity) {
                result = new CapiStore();
            } else if (storeType == 0 || storeType == 1) {
                result = new CertificateStore();
            } else if (storeType >= 6) {
                result = new CertificateStore3();
            } else if (storeType == 3 || storeType == 2) {
                result = new Pkcs12KeyStore();
            } else {
                throw new SslChainException(271, "Store type not supported.");
            }

            result.CreateStore(storeType, PendingBytes, record.Message);

            return result;
        }

        /// <summary>
        /// Requires a current certificate. Trust status is queried only on the platform path with a
        /// usable native handle; otherwise both codes stay 0. One line is written per certificate
        /// in the chain, each with the same error and info status.
        /// </summary>
        internal string GetTrustStatus() {
            if (ReadState == null) {
                throw new SslChainException(272, "A certificate must be specified prior to this operation.");
            }
            record.Writer = new StringWriter();
            int errorStatus = 0;
            int infoStatus = 0;
            if (SessionBase.UsePlatformSecurity) {
                IntPtr chain = IntPtr.Zero;
                IntPtr handle = ReadState.GetNativeHandle();
                if (Transcoder.MatchChars(handle, IntPtr.Zero, '\u0085', 'Û')) {
                    try {
                        try {
                            chain = ProxyCredential.GetCertChain(handle, 531, 'Ȫ');
                            CERT_TRUST_STATUS status = CharReader.QueryTrustStatus(chain, '\u0084', 173);
                            errorStatus = status.dwErrorStatus;
                            infoStatus = status.dwInfoStatus;
                        } catch (NSSystemException ex) {
                            throw new SslChainException(ex, 274, ExceptionCodec.GetExceptionMessage<Exception>(ex, 'ǽ', 462));
                        }
                    } finally {
                        // The chain is freed in finally even when the status query throws.
                        if (Transcoder.MatchChars(chain, IntPtr.Zero, 'ż', 'Ģ')) {
                            Impersonator.ReleaseCertificates(chain, '\u033B', 784);
                        }
                    }
                }
            }

            X509Certificate3[] certificates = (X509Certificate3[])ReadState.GetChain();
            for (int index = 0; index < certificates.Length; index++)
            {
                X509Certificate3 certificate = certificates[index];
                LogEntry(
                    certificate.GetDerBytes(),
                    certificate.GetFriendlyName(),
                    certificate.GetThumbprint(),
                    certificate.GetIssuerName(),
                    errorStatus,
                    infoStatus
                );
            }

            return record.Writer.ToString();
        }

        /// <summary>
        /// Callback for system store enumeration: it writes the store name and returns true, so
        /// enumeration continues, only while PendingError is null.
        /// </summary>
        private bool OnStoreFound(IntPtr systemStore, uint flags, IntPtr storeInfo, IntPtr reserved, IntPtr argument) {
            WriteLog(ArchiveReader.e(systemStore, '\u0086', 'Î'));
            return PendingError == null;
        }

        /// <summary>
        /// Forwards the entry to the sink, then writes name, thumbprint, issuer and the two
        /// statuses separated by tabs, with the statuses in hex, so 0x20 prints as "20". The
        /// encoded bytes reach only the sink. record.Writer must already be set by the calling
        /// operation.
        /// </summary>
        internal void LogEntry(byte[] encoded, string name, string thumbprint, string issuer, int errorStatus, int infoStatus) {
            if (Reader != null) {
                Reader.LogEntry(encoded, name, thumbprint, issuer, errorStatus, infoStatus);
            }
            StringWriter writer = record.Writer;
            string format = "{0}\t{1}\t{2}\t{3:x}\t{4:x}";
            object[] args = new object[5];
            args[0] = name;
            args[1] = thumbprint;
            args[2] = issuer;
            args[3] = errorStatus;
            args[4] = infoStatus;
            PpmdEncodingStream.WriteLineFormatted<string, TextWriter>(writer, format, args, 233, 193);
        }

        /// <summary>
        /// Same as LogEntry, with a boolean in place of the two statuses.
        /// </summary>
        internal void LogEntryWithFlag(byte[] encoded, string name, string thumbprint, string issuer, bool flag) {
            if (Reader != null) {
                Reader.LogEntryWithFlag(encoded, name, thumbprint, issuer, flag);
            }
            StringWriter writer = record.Writer;
            string format = "{0}\t{1}\t{2}\t{3}";
            object[] args = new object[4];
            args[0] = name;
            args[1] = thumbprint;
            args[2] = issuer;
            args[3] = flag;
            PpmdEncodingStream.WriteLineFormatted<string, TextWriter>(writer, format, args, 569, 529);
        }

        /// <summary>
        /// Line format used by the key container listing: container, key spec, algorithm and key
        /// length.
        /// </summary>
        internal void LogMessage(string container, int keySpec, string algorithm, int keyLength) {
            if (Reader != null) {
                Reader.LogMessage(container, keySpec, algorithm, keyLength);
            }
            StringWriter writer = record.Writer;
            string format = "{0}\t{1}\t{2}\t{3}";
            object[] args = new object[4];
            args[0] = container;
            args[1] = keySpec;
            args[2] = algorithm;
            args[3] = keyLength;
            PpmdEncodingStream.WriteLineFormatted<string, TextWriter>(writer, format, args, 855, 895);
        }

        /// <summary>
        /// The status is only forwarded; nothing is written to record.Writer.
        /// </summary>
        public override void OnStatus(int code, string message) {
            if (Reader != null) {
                Reader.OnStatus(code, message);
            }
        }

        /// <summary>
        /// Forwards the text to the sink, then appends it as its own line.
        /// </summary>
        internal void WriteLog(string text) {
            if (Reader != null) {
                Reader.OnText(text);
            }
            WrapperCodec.WriteLineTo<string, TextWriter>(record.Writer, text, 141, 144);
        }

        /// <summary>
        /// Runs once before the type is first used, so the resolver is registered before any
        /// instance exists.
        /// </summary>
        static CertificateStore2() {
            AsnResolverElement.RegisterResolver();
        }
    }
}
