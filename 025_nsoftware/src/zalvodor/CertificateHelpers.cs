namespace zalvodor {
    using nsoftware.Sys.Internal.Public;
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// The certificate, store and Schannel credential calls of CertLib (crypt32.dll and
    /// secur32.dll, reached only on Windows).
    /// </summary>
    internal sealed partial class CertificateHelpers
    {
        private const int EncodingType = 65537;

        [DllImport("crypt32.dll", CharSet = CharSet.Unicode)]
        private static extern unsafe int CertGetNameString(CERT_CONTEXT* certContext, int type, int flags, void* typePara, StringBuilder name, int length);

        [DllImport("crypt32.dll")]
        private static extern unsafe CERT_CONTEXT* CertEnumCertificatesInStore(IntPtr store, CERT_CONTEXT* previous);

        /// <summary>
        /// SCHANNEL_CRED: the certificate, protocols, algorithms and flags of an Schannel
        /// credentials handle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private unsafe struct SchannelCred
        {
            public int dwVersion;
            public int cCreds;
            public CERT_CONTEXT** paCred;
            public IntPtr hRootStore;
            public int cMappers;
            public IntPtr aphMappers;
            public int cSupportedAlgs;
            public uint* palgSupportedAlgs;
            public int grbitEnabledProtocols;
            public int dwMinimumCipherStrength;
            public int dwMaximumCipherStrength;
            public int dwSessionLifespan;
            public int dwFlags;
            public int dwCredFormat;
        }

        /// <summary>
        /// Acquires Schannel credentials for a client (outbound) or a server (inbound): with the
        /// given certificate, or the default one when asked, restricted to the enabled protocols,
        /// the listed CALG_ cipher suites and the minimum cipher strength.
        /// </summary>
        internal static unsafe SecHandle AcquireCredentials(int enabledProtocols, bool clientMode, bool authenticateClients, bool useDefaultCredentials, int cipherStrength, string enabledCipherSuites, string provider, IntPtr certificate, SecHandle credentials)
        {
            SchannelCred cred = default(SchannelCred);
            cred.dwVersion = 4;
            CERT_CONTEXT* certContext = (CERT_CONTEXT*)certificate;
            if (certContext != null)
            {
                cred.cCreds = 1;
                cred.paCred = &certContext;
            }
            cred.grbitEnabledProtocols = enabledProtocols;
            cred.dwMinimumCipherStrength = cipherStrength;
            // SCH_CRED_MANUAL_CRED_VALIDATION, then SCH_CRED_USE_DEFAULT_CREDS or
            // SCH_CRED_NO_DEFAULT_CREDS.
            cred.dwFlags = 8 | (useDefaultCredentials ? 64 : 16);
            ArrayList algorithms = new ArrayList();
            if (enabledCipherSuites != null)
            {
                foreach (string suite in enabledCipherSuites.Split(','))
                {
                    uint algorithmId = 0;
                    if (TryGetAlgorithmId(suite, ref algorithmId)) algorithms.Add(algorithmId);
                }
            }
            uint[] supported = (uint[])algorithms.ToArray(typeof(uint));
            if (credentials == null) credentials = new SecHandle();
            ulong expiry = 0;
            fixed (uint* supportedPointer = supported)
            {
                cred.cSupportedAlgs = supported.Length;
                cred.palgSupportedAlgs = supported.Length == 0 ? null : supportedPointer;
                // SECPKG_CRED_OUTBOUND for a client, SECPKG_CRED_INBOUND for a server.
                int status = SecurityBase.AcquireCredentialsHandle(null, provider, clientMode ? 2u : 1u, null, &cred, 0, 0, credentials, &expiry);
                if (status != SecurityBase.SEC_E_OK)
                {
                    throw new NSSystemException(string.Format("Could not acquire security credentials ({0:X8}): {1}", status, NativeMethods.FormatErrorMessage(status)));
                }
            }
            return credentials;
        }

        internal static unsafe void AddEncodedToStore(IntPtr store, byte[] encoded, int dispositionMode, ref IntPtr certHandle)
        {
            CERT_CONTEXT* added = null;
            fixed (byte* encodedPointer = encoded)
            {
                if (!NativeSecurityApi.CertAddEncodedCertificateToStore(store, EncodingType, encodedPointer, encoded.Length, dispositionMode, ref added))
                {
                    throw new NSSystemException("Can't add certificate to store: " + NativeMethods.GetLastErrorMessage());
                }
            }
            certHandle = (IntPtr)added;
        }

        /// <summary>
        /// The first certificate of the store whose encoding equals encoded, or (when encoded is
        /// null) whose subject contains subject (every certificate for "" or "*"); with
        /// preferPrivateKey a match that has a private key wins over one that has none.
        /// </summary>
        internal static unsafe IntPtr FindCertificate(IntPtr store, string subject, byte[] encoded, bool preferPrivateKey)
        {
            IntPtr found = IntPtr.Zero;
            CERT_CONTEXT* current = null;
            while ((current = CertEnumCertificatesInStore(store, current)) != null)
            {
                IntPtr handle = (IntPtr)current;
                bool matches = encoded != null ? EncodingEquals(current, encoded) : (subject == null || subject == "" || subject == "*" || ListContainsValue(subject, GetSubject(handle)));
                if (!matches) continue;
                if (!preferPrivateKey || GetPrivateKeyContainer(handle) != "")
                {
                    if (found != IntPtr.Zero) NativeSecurityApi.CertFreeCertificateContext((CERT_CONTEXT*)found);
                    return (IntPtr)NativeSecurityApi.CertDuplicateCertificateContext(current);
                }
                if (found == IntPtr.Zero) found = (IntPtr)NativeSecurityApi.CertDuplicateCertificateContext(current);
            }
            return found;
        }

        private static unsafe bool EncodingEquals(CERT_CONTEXT* certContext, byte[] encoded)
        {
            if (certContext->cbCertEncoded != encoded.Length) return false;
            for (int index = 0; index < encoded.Length; index++)
            {
                if (certContext->pbCertEncoded[index] != encoded[index]) return false;
            }
            return true;
        }

        /// <summary>
        /// The certificate of the store with the issuer (its name=value pairs in any order) and
        /// the serial number (hexadecimal, spaces ignored).
        /// </summary>
        internal static unsafe IntPtr FindCertificateByIssuer(IntPtr store, string issuer, string serialNumber)
        {
            CERT_CONTEXT* current = null;
            while ((current = CertEnumCertificatesInStore(store, current)) != null)
            {
                IntPtr handle = (IntPtr)current;
                if (ParseNameValuePairs(GetIssuer(handle)) == ParseNameValuePairs(issuer) && string.Compare(GetSerialNumber(handle), serialNumber.Replace(" ", ""), true) == 0)
                {
                    return (IntPtr)NativeSecurityApi.CertDuplicateCertificateContext(current);
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The subjects of the certificate's chain, the certificate itself first.
        /// </summary>
        internal static unsafe ArrayList GetChainSubjects(IntPtr certHandle)
        {
            ArrayList subjects = new ArrayList();
            IntPtr chainContext = CryptoHelper.GetChainContext(certHandle, 0);
            if (chainContext == IntPtr.Zero) return subjects;
            try
            {
                IntPtr chainSlot = CryptoHelper.GetFirstChain(chainContext);
                for (int chain = 0; chain < CryptoHelper.GetChainCount(chainContext); chain++, chainSlot = CryptoHelper.GetKeyBlobPayload(chainSlot))
                {
                    IntPtr elementSlot = CryptoHelper.GetFirstChainElement(chainSlot);
                    for (int element = 0; element < CryptoHelper.GetChainElementCount(chainSlot); element++, elementSlot = CryptoHelper.GetKeyBlobHeaderPointer(elementSlot))
                    {
                        subjects.Add(GetSubject(CryptoHelper.GetElementCertContext(elementSlot)));
                    }
                }
            }
            finally
            {
                NativeSecurityApi.CertFreeCertificateChain(chainContext);
            }
            return subjects;
        }

        internal static unsafe byte[] GetDerEncoded(IntPtr certHandle)
        {
            CERT_CONTEXT* certContext = (CERT_CONTEXT*)certHandle;
            byte[] encoded = new byte[certContext->cbCertEncoded];
            Marshal.Copy((IntPtr)certContext->pbCertEncoded, encoded, 0, encoded.Length);
            return encoded;
        }

        internal static unsafe byte[] GetExtensionValue(IntPtr extensionHandle)
        {
            CERT_EXTENSION* extension = (CERT_EXTENSION*)extensionHandle;
            byte[] value = new byte[extension->Value.cbData];
            Marshal.Copy(extension->Value.pbData, value, 0, value.Length);
            return value;
        }

        internal static unsafe string GetSubject(IntPtr certHandle)
        {
            return NameToString((CERT_CONTEXT*)certHandle, ((CERT_CONTEXT*)certHandle)->pCertInfo->Subject);
        }

        internal static unsafe string GetIssuer(IntPtr certHandle)
        {
            return NameToString((CERT_CONTEXT*)certHandle, ((CERT_CONTEXT*)certHandle)->pCertInfo->Issuer);
        }

        /// <summary>
        /// The name as "CN=..., O=..." (CERT_X500_NAME_STR with CERT_NAME_STR_REVERSE_FLAG).
        /// </summary>
        private static unsafe string NameToString(CERT_CONTEXT* certContext, CRYPT_BLOB name)
        {
            uint type = 3 | 0x02000000;
            int length = NativeSecurityApi.CertNameToStr(certContext->dwCertEncodingType, ref name, type, null, 0);
            char[] text = new char[length];
            fixed (char* textPointer = text)
            {
                NativeSecurityApi.CertNameToStr(certContext->dwCertEncodingType, ref name, type, textPointer, length);
            }
            return new string(text, 0, Math.Max(0, length - 1));
        }

        /// <summary>
        /// The extension after extensionHandle (the first one when it is zero), or zero after the
        /// last one.
        /// </summary>
        internal static unsafe IntPtr GetNextExtension(IntPtr certHandle, IntPtr extensionHandle)
        {
            CERT_INFO* info = ((CERT_CONTEXT*)certHandle)->pCertInfo;
            CERT_EXTENSION* next = extensionHandle == IntPtr.Zero ? info->rgExtension : (CERT_EXTENSION*)extensionHandle + 1;
            return next < info->rgExtension + info->cExtension ? (IntPtr)next : IntPtr.Zero;
        }

        internal static byte[] GetParamBuffer(CERT_PUBLIC_KEY_INFO publicKeyInfo)
        {
            byte[] parameters = new byte[publicKeyInfo.Algorithm.Parameters.cbData];
            if (parameters.Length > 0) Marshal.Copy(publicKeyInfo.Algorithm.Parameters.pbData, parameters, 0, parameters.Length);
            return parameters;
        }

        internal static unsafe byte[] GetPublicKeyBlob(CERT_PUBLIC_KEY_INFO publicKeyInfo)
        {
            byte[] key = new byte[publicKeyInfo.PublicKey.cbData];
            Marshal.Copy((IntPtr)publicKeyInfo.PublicKey.pbData, key, 0, key.Length);
            return key;
        }

        /// <summary>
        /// The name of the key container linked to the certificate, or "" when it has none.
        /// </summary>
        internal static unsafe string GetPrivateKeyContainer(IntPtr certHandle)
        {
            PropertyBuffer keyInfo;
            int size = sizeof(PropertyBuffer);
            if (!NativeSecurityApi.CertGetCertificateContextPropertyBuffer((CERT_CONTEXT*)certHandle, 2, &keyInfo, ref size) || keyInfo.J == null)
            {
                return "";
            }
            return new string(keyInfo.J);
        }

        internal static unsafe int GetPublicKeyLength(IntPtr certHandle)
        {
            CERT_CONTEXT* certContext = (CERT_CONTEXT*)certHandle;
            return NativeSecurityApi.CertGetPublicKeyLength(certContext->dwCertEncodingType, (IntPtr)(&certContext->pCertInfo->SubjectPublicKeyInfo));
        }

        /// <summary>
        /// The serial number in hexadecimal, most significant byte first.
        /// </summary>
        internal static unsafe string GetSerialNumber(IntPtr certHandle)
        {
            CRYPT_BLOB serial = ((CERT_CONTEXT*)certHandle)->pCertInfo->SerialNumber;
            StringBuilder text = new StringBuilder();
            for (int index = serial.cbData - 1; index >= 0; index--)
            {
                text.Append(Marshal.ReadByte(serial.pbData, index).ToString("X2"));
            }
            return text.ToString();
        }

        internal static unsafe CERT_PUBLIC_KEY_INFO GetSubjectPublicKeyInfo(IntPtr certHandle)
        {
            return ((CERT_CONTEXT*)certHandle)->pCertInfo->SubjectPublicKeyInfo;
        }

        internal static unsafe IntPtr OpenPfxStore(byte[] pfx, string password)
        {
            fixed (byte* pfxPointer = pfx)
            {
                CRYPT_BLOB blob = default(CRYPT_BLOB);
                blob.cbData = pfx.Length;
                blob.pbData = (IntPtr)pfxPointer;
                return OpenCertificateStore(blob, password);
            }
        }

        /// <summary>
        /// The friendly name of the certificate (CERT_NAME_FRIENDLY_DISPLAY_TYPE).
        /// </summary>
        internal static unsafe string GetFriendlyName(IntPtr certHandle)
        {
            StringBuilder name = new StringBuilder(512);
            CertGetNameString((CERT_CONTEXT*)certHandle, 5, 0, null, name, name.Capacity);
            return name.ToString();
        }
    }
}
