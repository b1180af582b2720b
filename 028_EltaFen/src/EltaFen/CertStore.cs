using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Microsoft.Win32;
using og;
using MelmeTro;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys.Internal.Public.WinSSL;

namespace EltaFen {
    internal sealed class CertStore:ConnectionBase {

        private const string SystemCertificatesPath = "Software\\Microsoft\\SystemCertificates";

        public const int BufferSize = 1024;

        private StoreEnumCallbackDelegate storeEnumCallback;

        private int importCertAction;

        private int keySize;

        private string signatureAlgorithm;

        private StringWriter output;

        private t settings;

        private event StoreEnumCallbackDelegate StoreEnumerated {
            [MethodImpl(MethodImplOptions.Synchronized)] add {
                storeEnumCallback = (StoreEnumCallbackDelegate) Utf8StringValue.CombineDelegates<Delegate, Delegate>(storeEnumCallback, value, 'ʐ', 696);
            }
            [MethodImpl(MethodImplOptions.Synchronized)] remove {
                storeEnumCallback = (StoreEnumCallbackDelegate) RssWriter.RemoveDelegate<Delegate, Delegate>(storeEnumCallback, value, 403, 401);
            }
        }

        internal CertStore(object y, object z):base(z) {
            settings = new t();
            settings.adz = new Certificate();
            base.ReceiveQueue = new ObjectList();
            settings.Q = 1024;
            importCertAction = 3;
            settings.F = 0;
            base.RetryCount = 0;
            settings.E = 0;
            DataLength = 365;
            keySize = 1024;
            UserName = "";
            base.Password = "";
            settings.h = "";
            this.signatureAlgorithm = "";
            Domain = "";
            settings.C = "";
            base.Label2 = "";
            Payload = "Microsoft Base Cryptographic Provider v1.0";
            settings.S = CertificateCodec.EncodeDefaultBytes("MY");
            settings.b = new string[1] { "" };
            output = null;
            Transport = null;
            if (y is X509NameBase) {
                Transport = (X509NameBase)y;
            }
            storeEnumCallback = OnStoreEnumerated;
            ResetDefaults();
        }

        private string DecodeValue(byte[] y) {
            return CertificateCodec.DecodeDefaultText(CertificateCodec.TransformBytesDefault(8, y)) as string;
        }

        internal ObjectList GetCertificates() {
            return (ObjectList)base.ReceiveQueue;
        }

        internal Certificate GetCertificate() {
            return settings.adz;
        }

        internal void SetCertificate(Certificate y) {
            settings.adz = y;
            if (y == null == false) {
                base.ReceiveQueue = y.GetExtensionList();
            }
        }

        internal void SetStoreType(int y) {
            settings.E = y;
        }

        internal int GetStoredInt() {
            return settings.E;
        }

        internal void SetCertData(byte[] y) {
            SetDataRange(y, 0, y.Length);
        }

        internal void SetDataRange(byte[] y, int z, int ab) {
            settings.S = CertificateCodec.CopyBytesRange(y, z, ab);
        }

        internal byte[] GetCertData() {
            return settings.S;
        }

        internal void IndexOfEquals(string y) {
            Domain = y;
        }

        internal string GetStoreName() {
            object y = Domain;
            return y as string;
        }

        internal int GetValidityDays() {
            return DataLength;
        }

        internal void SetValidityDays(int y) {
            DataLength = y;
        }

        internal int GetKeyLength() {
            return settings.Q;
        }

        internal void SetKeyLength(int y) {
            settings.Q = y;
        }

        internal int GetKeyType() {
            return settings.F;
        }

        internal void SetKeyType(int y) {
            if (y != 2 && y != 1) {
                throw new ArchiveException(202, "KeyType must be either 1 or 2.");
            }
            settings.F = y;
        }

        internal string GetStoredString() {
            return Payload;
        }

        internal void SetProviderName(string y) {
            Payload = y;
        }

        internal int GetExponent() {
            return base.RetryCount;
        }

        internal void SetExponent(int y) {
            base.RetryCount = y;
        }

        internal void SetFriendlyName(string y) {
            base.Password = y != null?y:"";
        }

        internal void SetKeySize(int y) {
            keySize = y;
        }

        internal void SetEncodedValue(string y) {
            if (y == null) {
                y = "";
            }
            settings.h = (string) CertificateCodec.TransformTextComparable(8, y);
        }

        internal void SetSignatureAlgorithm(string y) {
            this.signatureAlgorithm = y != null?y:"";
        }

        internal string GetSignatureAlgorithm() {
            return (string) this.signatureAlgorithm;
        }

        protected internal override string ParseConfigProperty(SettingParser y) {
            if (y.MatchesName("CertValidityTime")) {
                if (y.IsEnabled()) {
                    return (string) RandomAccessFile.ConcatStrings<object, object>("", GetValidityDays(), 'Ǯ', 448);
                }
                SetValidityDays(y.GetInt32());
            } else {
                if (y.MatchesName("CertKeyLength")) {
                    if (y.IsEnabled()) {
                        return (string) RandomAccessFile.ConcatStrings<object, object>("", GetKeyLength(), '̚', 820);
                    }
                    SetKeyLength(y.GetInt32());
                } else {
                    if (y.MatchesName("CSP")) {
                        if (y.IsEnabled()) {
                            return GetStoredString();
                        }
                        SetProviderName(y.GetValue());
                    } else {
                        if (y.MatchesName("CertKeyType")) {
                            if (y.IsEnabled()) {
                                return (string) RandomAccessFile.ConcatStrings<object, object>("", GetKeyType(), 'Ͻ', 979);
                            }
                            SetKeyType(y.GetInt32());
                        } else {
                            if (y.MatchesName("CertFriendlyName")) {
                                if (y.IsEnabled() && settings.adz == null == false) {
                                    return settings.adz.GetAuthorityCommonName();
                                }
                            } else {
                                if (y.MatchesName("CertificateOutputFormat")) {
                                    if (y.IsEnabled()) {
                                        return CertificateCodec.JoinWithSeparator(settings.b, "|");
                                    }
                                    settings.b = CertificateCodec.SplitTextTrimmed(y.GetValue(), "|", true) as string[];
                                } else {
                                    if (y.MatchesName("CertComment")) {
                                        if (y.IsEnabled()) {
                                            return UserName;
                                        }
                                        UserName = y.GetValue();
                                    } else {
                                        if (y.MatchesName("ImportCertAction")) {
                                            if (y.IsEnabled()) {
                                                return (string) RandomAccessFile.ConcatStrings<object, object>("", importCertAction, 'Ǩ', 454);
                                            }
                                            importCertAction = y.GetInt32();
                                        } else {
                                            if (y.MatchesName("CertSignatureAlgorithm")) {
                                                if (y.IsEnabled()) {
                                                    return GetSignatureAlgorithm();
                                                }
                                                SetSignatureAlgorithm(y.GetValue());
                                            } else {
                                                return base.ParseConfigProperty(y);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return "";
        }

        internal void LoadCertificate(string y) {
            SetCertificate(new Certificate(y));
        }

        internal void ExportCertificate(string y) {
            if (settings.adz == null) {
                string obj = "A certificate must be specified prior to this operation.";
                throw new ArchiveException(272,(string) obj);
            }
            string x = "";
            if (settings.b.Length > 0) {
                x = settings.b[0];
            }
            byte[] array = TextProcessorBase.EmptyBytes;
            object obj2 = x as string;
            if (obj2 is string) {
                if (LockHolder.AreEqual<string, string>((string)obj2, "OpenSSHPublicKey", 'Ǿ', 461) || LockHolder.AreEqual<string, string>(obj2 as string, "SSH2PublicKey", 'ε', 902)) {
                    PacketBuffer buffer = new PacketBuffer();
                    if (settings.adz.GetKeyType() == 1) {
                        buffer.WriteString("ssh-rsa");
                        IRsaPublicKey rsaKey = (IRsaPublicKey)(object) settings.adz.GetKeyContainer();
                        buffer.WriteBlock(rsaKey.lI().dl());
                        buffer.WriteBlock(rsaKey.lA().dl());
                    } else {
                        if (settings.adz.GetKeyType() == 2) {
                            buffer.WriteString("");
                            DsaKey dsaKey = (DsaKey)(object) settings.adz.GetKeyContainer();
                            buffer.WriteBlock(dsaKey.lP().lw().dl());
                            buffer.WriteBlock((dsaKey as DsaKey).lP().lC().dl());
                            buffer.WriteBlock(dsaKey.lP().lF().dl());
                            buffer.WriteBlock((dsaKey as DsaKey).lV().dl());
                        }
                    }
                    if (LockHolder.AreEqual<string, string>(x as string, "SSH2PublicKey", 'ŷ', 324)) {
                        int num = 72;
                        if (1 < settings.b.Length) {
                            num = PacketHandler.ParseInt<string>(settings.b[1], 740, 721);
                        }
                        array = CertificateCodec.WrapPemBlock(buffer.ToArray(), "SSH2 PUBLIC KEY", 4, num, UserName);
                    } else {
                        string text = "";
                        if (settings.adz.GetKeyType() == 1) {
                            text = "ssh-rsa ";
                        } else {
                            if (settings.adz.GetKeyType() == 2) {
                                text = "ssh-dsa ";
                            }
                        }
                        text = EventDispatcher.JoinPair<string, string>(text, MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(CertificateCodec.DecodeDefaultText(CertificateCodec.ApplyDefaultFormat(buffer.ToArray())), "\r\n", "", 982, 'Ζ'), 722, 662);
                        if (ConnectionBase.MeasureLength<string>(UserName, 984, 'ό') > 0) {
                            text = AttributeEncoder.JoinText<string, string, string>((string)text, " ", UserName, 'ɱ', 551);
                        }
                        array = CertificateCodec.EncodeDefaultBytes(text);
                    }
                } else {
                    if (LockHolder.AreEqual<string, string>(x as string, "PEM", 'į', 284) || LockHolder.AreEqual<string, string>(x as string, "", 'π', 1011)) {
                        array = settings.adz.GetEncodedCertificate();
                    } else {
                        string obj3 = RsaKeyParts.FormatMessage<string>("CertificateOutputFormat \"{0}\" not supported.", settings.b, 783, 854);
                        throw new ArchiveException(202,(string) obj3);
                    }
                }
            } else {
                string obj3 = RsaKeyParts.FormatMessage<string>("CertificateOutputFormat \"{0}\" not supported.", settings.b, 783, 854);
                throw new ArchiveException(202,(string) obj3);
            }
            ArchiveWriter writer = null;
            try {
                writer = new ArchiveWriter(y);
                writer.e(array);
            } catch (ArchiveException) {
                if (writer == null) {
                    throw new ArchiveException(303, "Can't open certificate file.");
                }
                throw new ArchiveException(305, "Can't read from certificate file.");
            } finally {
                if (writer == null == false) {
                    writer.h();
                }
            }
        }

        internal void CreateCertificate(string y, int z) {
            ICertificateStore ek = CreateStoreProvider();
            try {
                ek.CreateEntry(y, z, DataLength, null, (settings.adz == null)?null:settings.adz.GetCertificate(), GetCertificates(), Payload, settings.Q, signatureAlgorithm);
            } finally {
                ek.Reset();
            }
            settings.adz = new Certificate(settings.E, settings.S, Domain, y);
        }

        internal void InstallCertificate(string y, int z) {
            ICertificateStore ek = CreateStoreProvider();
            try {
                (ek as ICertificateStore).UpdateEntry(y, z, DataLength, settings.adz, null, GetCertificates(), Payload, settings.Q, signatureAlgorithm);
            } finally {
                ek.Reset();
            }
            settings.adz = (Certificate) new Certificate(settings.E, settings.S, Domain, y);
        }

        internal void ClearCertificate() {
            if (settings.adz == null) {
                string obj = "A certificate must be specified prior to this operation.";
                throw new ArchiveException(272,(string) obj);
            }
            settings.adz.ReleaseCertificate();
            SetCertificate((Certificate) null);
        }

        internal void AddCertificate(string y, string z, string ab) {
            ICertificateStore ek = CreateStoreProvider();
            try {
                (ek as ICertificateStore).ModifyEntry(y, z, ab, importCertAction);
            } finally {
                (ek as ICertificateStore).Reset();
            }
        }

        internal void ApplyStoreAction(string y, string z) {
            ICertificateStore ek = settings.adz.GetStoreProvider();
            ek.DeleteEntry(y, z);
        }

        internal void CreateKeyContainer(string y) {
            if (TextProcessorBase.PlatformSecurity) {
                IntPtr intPtr = IntPtr.Zero;
                IntPtr intPtr2 = IntPtr.Zero;
                try {
                    if (CryptAcquireContext.Invoke(ref intPtr, y, Payload, 1u, 0u) == false && CryptAcquireContext.Invoke(ref intPtr, y, Payload, 1u, 8u) == false) {
                        string obj = CacheWriteStream.FormatMessage<string, object>("Could not create new keyset: {0}", MelmeTro.BeldeVio.AuthenticateUser.k(185, '©'), 882, 854);
                        throw new ArchiveException(221,(string) obj);
                    }
                    if (CryptGetUserKey.Invoke(intPtr, settings.F, ref intPtr2)) {
                        string obj = "Could not generate key: a key with that name already exists.";
                        throw new ArchiveException(221,(string) obj);
                    }
                    if (!CryptGenKey.Invoke(intPtr, settings.F, (uint) (keySize << 16 | 1), ref intPtr2)) {
                        string obj = MelmeTro.BeldeVio.AuthenticateUser.k(867, 'ͳ');
                        throw new ArchiveException(222, EventDispatcher.JoinPair<string, string>("Could not generate key: ",(string) obj, 426, 494));
                    }
                } finally {
                    if (JsonpWriter.HandlesDiffer(intPtr, IntPtr.Zero, 174, 129)) {
                        CryptReleaseContext.Invoke(intPtr, 0u);
                    }
                    if (JsonpWriter.HandlesDiffer(intPtr2, IntPtr.Zero, 612, 587)) {
                        CryptDestroyKey.Invoke(intPtr2);
                    }
                }
            } else {
                CspKeyContainerInfo cspKeyContainerInfo = new CspKeyContainerInfo(new CspParameters(1, Payload, y));
                if (CachedFeedSource.Q<CspKeyContainerInfo>(cspKeyContainerInfo, 591, 561)) {
                    string obj = "Could not generate key: a key with that name already exists.";
                    throw new ArchiveException(221,(string) obj);
                }
                CspParameters cspParameters = new CspParameters(1, Payload, y);
                cspParameters.KeyNumber = settings.F;
                RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider(cspParameters);
            }
        }

        internal void DeleteKeyContainer(string y) {
            if (TextProcessorBase.PlatformSecurity) {
                IntPtr intPtr = IntPtr.Zero;
                try {
                    if (CryptAcquireContext.Invoke(ref intPtr, y, Payload, 1u, 16u) == false) {
                        throw new ArchiveException(221, "Could not delete keyset.");
                    }
                } finally {
                    if (JsonpWriter.HandlesDiffer(intPtr, IntPtr.Zero, 38, 9)) {
                        CryptReleaseContext.Invoke(intPtr, 0u);
                    }
                }
            } else {
                RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider(new CspParameters(1, Payload, y));
                ResourcePath.S<RSACryptoServiceProvider>((RSACryptoServiceProvider) rSACryptoServiceProvider, false, 'Ǧ', 405);
                ((RSACryptoServiceProvider)rSACryptoServiceProvider).Clear();
            }
        }

        internal string CreateCertRequest(string y, string z) {
            if (TextProcessorBase.PlatformSecurity == false) {
                if (CachedFeedSource.Q<CspKeyContainerInfo>(new CspKeyContainerInfo(new CspParameters(1, Payload, z)), 508, 386) == false) {
                    string obj = "Could not find key: a key with that name does not exist.";
                    throw new ArchiveException(221,(string) obj);
                }
                CspParameters cspParameters = new CspParameters(1, Payload, z);
                (cspParameters).KeyNumber = settings.F;
                RSACryptoServiceProvider rSACryptoServiceProvider2 = new RSACryptoServiceProvider(cspParameters);
                RSAParameters rSAParameters = DatabaseHelper.p<RSA>(rSACryptoServiceProvider2, false, 582, 'Ȑ');
                RsaKeyCodec keyCodec = new RsaKeyCodec();
                keyCodec.PrimaryEncoder.L = new BigNumber(1, rSAParameters.Modulus).dl();
                keyCodec.SecondaryEncoder.L = new BigNumber(1, rSAParameters.Exponent).dl();
                byte[] array = (byte[]) keyCodec.b();
                byte[] array2 = new byte[array.Length + 1];
                AttributeValueSet.s<Array, Array>((Array) array, 0, (Array) array2, 1, array.Length, 543, 524);
                TlsConnectionInfo request = new TlsConnectionInfo();
                request.Extensions.Y.T = PemKeyCodec.ParseDistinguishedName(y);
                request.Extensions.i.bfm.H.D = "1.2.840.113549.1.1.1";
                request.Extensions.i.k.D = array2;
                request.Attributes.H.D = "1.2.840.113549.1.1.5";
                byte[] array3 = (byte[]) rSACryptoServiceProvider2.SignData(request.Extensions.b(), (object) new Sha1Algorithm());
                byte[] array4 = new byte[array3.Length + 1];
                Array.Copy((Array) array3, 0, (Array) array4, 1, array3.Length);
                request.Identifiers.D = array4;
                byte[] y2 = (byte[]) request.b();
                return CertificateCodec.DecodeDefaultText(CertificateCodec.WrapPemBytes((byte[]) y2, "NEW CERTIFICATE REQUEST")) as string;
            }
            ByteBuffer3 buffer = new ByteBuffer3();
            CAPIBlob subject = new CAPIBlob();
            CryptKeyContainer container = new CryptKeyContainer();
            try {
                container.OpenContextWithContainer(Payload, z);
                container.GetUserKey(settings.F);
            } catch {
                CreateKeyContainer(z);
                container.OpenContextWithContainer(Payload, z);
                container.GetUserKey(settings.F);
            }
            try {
                RsaKeyFromCapi.WriteEncodedName<string, CAPIBlob>((CAPIBlob) subject, y, '/', 'M');
            } catch (NSSystemException ex) {
                throw new ArchiveException((Exception)((NSSystemException) ex), 283, ErrorText.l<Exception>((NSSystemException) ex, 'Ʃ', 422));
            }
            CERT_REQUEST_INFO requestInfo = default(CERT_REQUEST_INFO);
            requestInfo.Subject = SocketConnection.ToCryptBlob<CAPIBlob>((CAPIBlob) subject, 354, 'Ų');
            requestInfo.cAttribute = 0;
            requestInfo.dwVersion = 0;
            int num = 1000;
            try {
                PasswordKeyDeriver.ExportPublicKeyInfo(num, container.GetContextHandle(), settings.F, ref requestInfo.SubjectPublicKeyInfo, 536, 'Ȳ');
            } catch (NSSystemException ex) {
                throw new ArchiveException((Exception)ex, 283, ErrorText.l<Exception>(ex, 'Ą', 267));
            }
            byte[] array5 = (byte[]) CertificateCodec.EncodeDefaultBytes(RandomAccessFile.ConcatStrings<object, object>("1.2.840.113549.1.1.5", '\0', 'ǭ', 451));
            int num2 = 2000;
            byte[] array6 = new byte[num2];
            try {
                RsaPublicKeyReader.SignRequest(container.GetContextHandle(), settings.F, array5, requestInfo, array6, ref num2, 464, 397);
            } catch (NSSystemException ex) {
                throw new ArchiveException((Exception)ex, 285, ErrorText.l<Exception>(ex, 'Ȩ', 551));
            }
            array6 = CertificateCodec.CopyBytesRange(array6, 0, num2) as byte[];
            buffer.Append(CertificateCodec.WrapPemBytes((byte[]) array6, "NEW CERTIFICATE REQUEST"));
            return CertificateCodec.DecodeDefaultText(buffer.ToArray()) as string;
        }

        internal string ComputeSignature(byte[] y, long z) {
            ICertificateStore ek = settings.adz.GetStoreProvider();
            return (string) ek.ReadBlock(y, z, DataLength);
        }

        internal void SetKeyBlob(byte[] y, string z) {
            ICertificateStore ek = CreateStoreProvider();
            try {
                ek.ImportKey(y, z, Payload, settings.F);
            } finally {
                ek.Reset();
            }
        }

        internal string GetProviderInfo() {
            if (TextProcessorBase.PlatformSecurity) {
                uint dwParam = 4026531840u;
                uint num = 1u;
                Array array = new byte[1000];
                int num2 = array.Length - 1;
                output = new StringWriter();
                CryptKeyContainer container = new CryptKeyContainer();
                container.AcquireContextCore(Payload, null, dwParam);
                string text = "";
                while (CryptGetProvParam.Invoke(container.GetContextHandle(), 2u, (byte[]) array, ref num2, num)) {
                    ThrowPendingErrors();
                    num = 0u;
                    text = ReadNullTerminated((byte[]) array);
                    num2 = array.Length - 1;
                    CryptKeyContainer container2 = new CryptKeyContainer();
                    try {
                        container2.AcquireContextCore(Payload, (string) text, 0u);
                        WriteKeyInfo(container2, 1, (string) text);
                        WriteKeyInfo(container2,  2, (string) text);
                    } catch {
                        WriteRecord((string) text, 0, "", 0);
                    }
                }
                return AesCounter.FormatValue<object>(output, 205, 136) as string;
            }
            throw new ArchiveException(702, AttributeEncoder.JoinText<string, string, string>("Functionality not available on ", ProtocolConstants2.GetRuntimeName(), ".", 'ǀ', 406));
        }

        private string ReadNullTerminated(byte[] y) {
            int length = ByteBuffer3.IndexOfBytes(y,(byte[]) new byte[1]);
            return CertificateCodec.DecodeDefaultRange(y, 0, length) as string;
        }

        internal void WriteKeyInfo(CryptKeyContainer y, int z, string ab) {
            if (y.TryGetUserKey(z) && JsonpWriter.HandlesDiffer(y.GetKeyHandle(), IntPtr.Zero, 158, 177)) {
                int num = 0;
                Array array = new byte[1000];
                int num2 = array.Length;
                string text = "";
                if (CryptGetKeyParam.Invoke(y.GetKeyHandle(), 7u, (byte[]) array, ref num2, 0u)) {
                    text = LockHolder.NormalizeAlgorithm<string>(ConstantExpression.FindOidInfo(3u, (byte[]) array, 0, 120, 109), 831, 'ͦ');
                }
                if (CryptGetKeyParam.Invoke(y.GetKeyHandle(), 9u, (byte[]) array, ref num2, 0u)) {
                    num = OctetStringValue.ReadInt32At((byte[]) array, 0, 1006, 990);
                }
                WriteRecord(ab, z, (string) text,(int) num);
            }
        }

        internal void Reset() {
            ResetDefaults();
        }

        private void ResetDefaults() {
            base.Label2 = "";
            base.RetryCount = 65537;
            settings.F = 1;
            SetCertificate(null);
            settings.E = 0;
            settings.S = CertificateCodec.EncodeDefaultBytes("MY");
            Domain = "";
            settings.C = "";
            base.Password = "";
            keySize = 1024;
            string obj = "";
            DateTime now = ListCursor.GetNow(318, 'Ń');
            this.SetEncodedValue(string.Concat((object) obj, (object) DeflaterBase.GetTimestamp(ref now, 500, 419)));
        }

        internal string ListCurrentUserStores() {
            output = new StringWriter();
            if (TextProcessorBase.PlatformSecurity) {
                if (!AsnBinary.EnumerateCertStores<StoreEnumCallbackDelegate>(65536, IntPtr.Zero, IntPtr.Zero, storeEnumCallback, 363, 'Ũ')) {
                    ThrowPendingErrors();
                    string obj = CacheWriteStream.FormatMessage<string, object>("Error enumerating certificate stores: {0}", MelmeTro.BeldeVio.AuthenticateUser.k(177, '¡'), 515, 551);
                    throw new ArchiveException(279,(string) obj);
                }
            } else {
                ListRegistryStores(Registry.CurrentUser);
            }
            return output.ToString() as string;
        }

        internal string ListLocalMachineStores() {
            output = new StringWriter();
            if (TextProcessorBase.PlatformSecurity) {
                if (!AsnBinary.EnumerateCertStores<StoreEnumCallbackDelegate>(131072, IntPtr.Zero, IntPtr.Zero, storeEnumCallback, 960, 'σ')) {
                    ThrowPendingErrors();
                    string obj = CacheWriteStream.FormatMessage<string, object>("Error enumerating certificate stores: {0}", MelmeTro.BeldeVio.AuthenticateUser.k(810, '̺'), 275, 311);
                    throw new ArchiveException(279,(string) obj);
                }
            } else {
                ListRegistryStores(Registry.LocalMachine);
            }
            return output.ToString() as string;
        }

        private void ListRegistryStores(RegistryKey y) {
            object obj = TripleDesFeedbackTransform.k<string, RegistryKey>(y, "Software\\Microsoft\\SystemCertificates", 402, 'ǣ');
            if (obj as RegistryKey == null) {
                return;
            }
            string[] array = TemplatePage.X<RegistryKey>((obj) as RegistryKey, 230, 132) as string[];
            for (int i = 0; i < array.Length; i++) {
                WriteStoreLine((string) CertificateCodec.FirstCharAndRest(array[i]));
            }
        }

        private string NormalizeList(string y) {
            object obj = CertificateCodec.JoinWithSeparator(CertificateCodec.SplitText(y, ",", true, false) as string[], ",");
            return obj as string;
        }

        internal string DescribeCertificate() {
            output = new StringWriter();
            ICertificateStore ek = CreateStoreProvider();
            try {
                (ek as ICertificateStore).ExportTo(this);
            } finally {
                (ek as ICertificateStore).Reset();
            }
            return AesCounter.FormatValue<object>(output, 74, 15) as string;
        }

        private ICertificateStore CreateStoreProvider() {
            ICertificateStore ek = null;
            if (TextProcessorBase.PlatformSecurity) {
                ek = new WindowsStoreProvider();
            } else {
                if (settings.E == 0 || settings.E == 1) {
                    ek = new CertificateStore2();
                } else {
                    if (settings.E >= 6) {
                        ek = new CertificateStore();
                    } else {
                        if (settings.E == 3 || settings.E == 2) {
                            ek = new PrivateKeyStore();
                        } else {
                            throw new ArchiveException(271, "Store type not supported.");
                        }
                    }
                }
            }
            ek.Load(settings.E, settings.S, Domain);
            return (ICertificateStore) ek;
        }

        internal string GetTrustStatus() {
            if (settings.adz == null) {
                string obj = "A certificate must be specified prior to this operation.";
                throw new ArchiveException(272,(string) obj);
            }
            output = new StringWriter();
            int num = 0;
            int num2 = 0;
            if (TextProcessorBase.PlatformSecurity) {
                IntPtr intPtr = IntPtr.Zero;
                IntPtr storeHandle = settings.adz.GetStoreHandle();
                if (JsonpWriter.HandlesDiffer(storeHandle, IntPtr.Zero, 361, 326)) {
                    try {
                        try {
                            intPtr = CatchKeyWord.ResolveHandle(storeHandle, 'ϴ', 'Σ');
                            CERT_TRUST_STATUS trustStatus = XmlTextHandler.GetCertTrustStatus(intPtr, 974, 960);
                            num = trustStatus.dwErrorStatus;
                            num2 = trustStatus.dwInfoStatus;
                        } catch (NSSystemException ex) {
                            throw new ArchiveException((Exception)((NSSystemException) ex), 274, ErrorText.l<Exception>((NSSystemException) ex, '\r', 2));
                        }
                    } finally {
                        if (JsonpWriter.HandlesDiffer(intPtr, IntPtr.Zero, 757, 730)) {
                            TryElement.FreeCertificateChain(intPtr, 34, 69);
                        }
                    }
                }
            }
            Certificate[] array = (Certificate[]) settings.adz.GetChain();
            int num3 = 0;
            while (num3 < array.Length) {
                Certificate certificate = array[num3];
                WriteLogEntry(certificate.GetEncodedCertificate(), certificate.GetPassword(), certificate.GetIssuer(), certificate.GetHashAlgorithm(), num, num2);
                num3++;
            }
            return output.ToString() as string;
        }

        private bool OnStoreEnumerated(IntPtr y, uint z, IntPtr ab, IntPtr af, IntPtr aw) {
            WriteStoreLine(CertificateHelper.GetSubjectName(y, 'ə', 'ȹ'));
            return PrimaryError == null;
        }

        internal void WriteLogEntry(byte[] y, string z, string ab, string af, int aw, int ba) {
            if (Transport == null == false) {
                Transport.S(y, z, ab, af, aw, ba);
            }
            RsaKeyParts.WriteFormattedLine<string, TextWriter>(output, "{0}\t{1}\t{2}\t{3:x}\t{4:x}", (object[]) new object[5] {
                z,
                ab,
                af,
                aw,
                ba
            }, 351, 318);
        }

        internal void WriteCertEntry(byte[] y, string z, string ab, string af, bool aw) {
            if (Transport == null == false) {
                Transport.D(y, z, ab, af, aw);
            }
            RsaKeyParts.WriteFormattedLine<string, TextWriter>(output, "{0}\t{1}\t{2}\t{3}", (object[]) new object[4] {
                z,
                ab,
                af,
                aw
            }, 468, 437);
        }

        internal void WriteRecord(string y, int z, string ab, int af) {
            if (Transport == null == false) {
                Transport.x(y, z, ab, af);
            }
            RsaKeyParts.WriteFormattedLine<string, TextWriter>(output, "{0}\t{1}\t{2}\t{3}", (object[]) new object[4] {
                y,
                z,
                ab,
                af
            }, 903, 998);
        }

        public override void OnErrorReported(int y, string z) {
            if (Transport == null == false) {
                Transport.B(y, z);
            }
        }

        internal void WriteStoreLine(string y) {
            if (Transport == null == false) {
                Transport.lj(y);
            }
            BlockCipher64.WriteText<TextWriter, string>(output, y, 140, 251);
        }
    }
}
