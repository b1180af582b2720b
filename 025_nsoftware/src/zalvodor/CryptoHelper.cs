namespace zalvodor {
    using nsoftware.Sys.Internal.Public;
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The certificate making, request signing, PFX export and chain walking calls of CertMgrLib
    /// (crypt32.dll, reached only on Windows). A chain is walked through slots: the address of an
    /// entry of the array of chains, or of elements, of the chain context.
    /// </summary>
    internal sealed class CryptoHelper
    {
        private const int EncodingType = 65537;

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptDecodeObject(int encodingType, IntPtr structType, byte[] encoded, int encodedLength, int flags, IntPtr structInfo, ref int structInfoLength);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern unsafe bool CryptEncodeObject(int encodingType, IntPtr structType, void* structInfo, byte[] encoded, ref int encodedLength);

        [StructLayout(LayoutKind.Sequential)]
        private unsafe struct ChainParameters
        {
            public int cbSize;
            public int dwType;
            public int cUsageIdentifier;
            public IntPtr rgpszUsageIdentifier;
        }

        [StructLayout(LayoutKind.Sequential)]
        private unsafe struct Extensions
        {
            public int cExtension;
            public CERT_EXTENSION* rgExtension;
        }

        [StructLayout(LayoutKind.Sequential)]
        private unsafe struct Attribute
        {
            public byte* pszObjId;
            public int cValue;
            public CRYPT_BLOB* rgValue;
        }

        /// <summary>
        /// A NUL-terminated copy of the bytes in unmanaged memory that lives as long as the
        /// process, for the object identifiers native structures point at.
        /// </summary>
        private static unsafe byte* Persist(byte[] value)
        {
            IntPtr copy = nsoftware.Sys.Internal.Private.StaticStructBase.MALLOC(value.Length + 1);
            Marshal.Copy(value, 0, copy, value.Length);
            return (byte*)copy;
        }

        internal static unsafe void SetSignatureAlgorithm(byte[] oid, ref CERT_INFO certInfo)
        {
            certInfo.SignatureAlgorithm.pszObjId = Persist(oid);
            certInfo.SignatureAlgorithm.Parameters.cbData = 0;
            certInfo.SignatureAlgorithm.Parameters.pbData = IntPtr.Zero;
        }

        /// <summary>
        /// The public key of the provider's key of the given type, read into a buffer of size
        /// bytes that the returned structure points into.
        /// </summary>
        internal static unsafe void ExportPublicKeyInfo(int size, IntPtr provider, int keyType, ref CERT_PUBLIC_KEY_INFO publicKeyInfo)
        {
            CERT_PUBLIC_KEY_INFO* buffer = (CERT_PUBLIC_KEY_INFO*)nsoftware.Sys.Internal.Private.StaticStructBase.MALLOC(size);
            if (!NativeSecurityApi.CryptExportPublicKeyInfo(provider, keyType, EncodingType, buffer, ref size))
            {
                throw new NSSystemException("Could not export public key: " + NativeMethods.GetLastErrorMessage());
            }
            publicKeyInfo = *buffer;
        }

        internal static void InitCryptProvider(string container, string provider, uint flags, int keyType, IntPtr certHandle)
        {
            // PROV_RSA_FULL
            InitCryptProviderWithType(container, provider, flags, keyType, 1, certHandle);
        }

        /// <summary>
        /// Links the certificate to its private key: container, provider and key type as the
        /// CERT_KEY_PROV_INFO_PROP_ID property.
        /// </summary>
        internal static unsafe void InitCryptProviderWithType(string container, string provider, uint flags, int keyType, uint providerType, IntPtr certHandle)
        {
            fixed (char* containerPointer = container + "\0")
            {
                fixed (char* providerPointer = provider + "\0")
                {
                    PropertyBuffer keyInfo = default(PropertyBuffer);
                    keyInfo.J = containerPointer;
                    keyInfo.b = providerPointer;
                    keyInfo.B = providerType;
                    keyInfo.N = flags;
                    keyInfo.dwKeySpec = (uint)keyType;
                    if (!NativeSecurityApi.CertSetCertificateContextProperty((CERT_CONTEXT*)certHandle, 2, 0, &keyInfo))
                    {
                        throw new NSSystemException("Could not set key provider information: " + NativeMethods.GetLastErrorMessage());
                    }
                }
            }
        }

        /// <summary>
        /// Signs and encodes the certificate (X509_CERT_TO_BE_SIGNED) into buffer; a null buffer
        /// only asks for the length.
        /// </summary>
        internal static unsafe void SignCertificate(IntPtr provider, int keyType, CERT_INFO certInfo, CRYPT_ALGORITHM_IDENTIFIER signatureAlgorithm, byte[] buffer, ref int length)
        {
            fixed (byte* bufferPointer = buffer)
            {
                if (!NativeSecurityApi.CryptSignAndEncodeCertificate(provider, keyType, EncodingType, 2, &certInfo, &signatureAlgorithm, IntPtr.Zero, bufferPointer, ref length))
                {
                    throw new NSSystemException("Could not sign certificate: " + NativeMethods.GetLastErrorMessage());
                }
            }
        }

        internal static unsafe CRYPT_ALGORITHM_IDENTIFIER GetSignatureAlgorithm(IntPtr certHandle)
        {
            return ((CERT_CONTEXT*)certHandle)->pCertInfo->SignatureAlgorithm;
        }

        internal static unsafe CRYPT_BLOB GetIssuerBlob(IntPtr certHandle)
        {
            return ((CERT_CONTEXT*)certHandle)->pCertInfo->Issuer;
        }

        /// <summary>
        /// Signs and encodes the certificate request (X509_CERT_REQUEST_TO_BE_SIGNED); when
        /// alternative names are given they go in as an extension request attribute under the
        /// extension's object identifier.
        /// </summary>
        internal static unsafe void SignRequest(IntPtr provider, int keyType, byte[] signatureOid, CERT_REQUEST_INFO requestInfo, byte[] buffer, byte[] alternativeNames, byte[] extensionOid, ref int length)
        {
            CRYPT_ALGORITHM_IDENTIFIER signatureAlgorithm = default(CRYPT_ALGORITHM_IDENTIFIER);
            signatureAlgorithm.pszObjId = Persist(signatureOid);
            if (alternativeNames != null)
            {
                CERT_EXTENSION extension = default(CERT_EXTENSION);
                extension.pszObjId = Persist(extensionOid);
                extension.Value.cbData = alternativeNames.Length;
                extension.Value.pbData = (IntPtr)Persist(alternativeNames);
                Extensions extensions;
                extensions.cExtension = 1;
                extensions.rgExtension = &extension;
                // X509_EXTENSIONS
                int encodedLength = 0;
                CryptEncodeObject(EncodingType, (IntPtr)5, &extensions, null, ref encodedLength);
                byte[] encoded = new byte[encodedLength];
                CryptEncodeObject(EncodingType, (IntPtr)5, &extensions, encoded, ref encodedLength);
                CRYPT_BLOB value = default(CRYPT_BLOB);
                value.cbData = encodedLength;
                value.pbData = (IntPtr)Persist(encoded);
                Attribute attribute;
                // szOID_RSA_certExtensions
                attribute.pszObjId = Persist(System.Text.Encoding.ASCII.GetBytes("1.2.840.113549.1.9.14"));
                attribute.cValue = 1;
                attribute.rgValue = &value;
                requestInfo.cAttribute = 1;
                requestInfo.rgAttribute = &attribute;
                SignEncoded(provider, keyType, &requestInfo, &signatureAlgorithm, buffer, ref length);
            }
            else
            {
                SignEncoded(provider, keyType, &requestInfo, &signatureAlgorithm, buffer, ref length);
            }
        }

        private static unsafe void SignEncoded(IntPtr provider, int keyType, CERT_REQUEST_INFO* requestInfo, CRYPT_ALGORITHM_IDENTIFIER* signatureAlgorithm, byte[] buffer, ref int length)
        {
            fixed (byte* bufferPointer = buffer)
            {
                if (!NativeSecurityApi.CryptSignAndEncodeCertificate(provider, keyType, EncodingType, 4, requestInfo, signatureAlgorithm, IntPtr.Zero, bufferPointer, ref length))
                {
                    throw new NSSystemException("Could not sign certificate request: " + NativeMethods.GetLastErrorMessage());
                }
            }
        }

        /// <summary>
        /// The store's certificates and keys as PFX data protected by the password.
        /// </summary>
        internal static unsafe byte[] ExportPfx(int sizeHint, IntPtr store, CRYPT_BLOB blob, string password, uint flags)
        {
            blob.cbData = 0;
            blob.pbData = IntPtr.Zero;
            if (!NativeSecurityApi.PfxExportCertStoreEx(store, &blob, password, null, flags))
            {
                throw new NSSystemException("Could not export certificate store: " + NativeMethods.GetLastErrorMessage());
            }
            byte[] pfx = new byte[blob.cbData];
            fixed (byte* pfxPointer = pfx)
            {
                blob.pbData = (IntPtr)pfxPointer;
                if (!NativeSecurityApi.PfxExportCertStoreEx(store, &blob, password, null, flags))
                {
                    throw new NSSystemException("Could not export certificate store: " + NativeMethods.GetLastErrorMessage());
                }
            }
            return pfx;
        }

        /// <summary>
        /// Decodes the to-be-signed part of a certificate request; the structure points into
        /// memory that stays allocated.
        /// </summary>
        internal static unsafe CERT_REQUEST_INFO DecodeRequest(byte[] toBeSigned)
        {
            int size = 0;
            if (!CryptDecodeObject(EncodingType, (IntPtr)4, toBeSigned, toBeSigned.Length, 0, IntPtr.Zero, ref size))
            {
                throw new NSSystemException("Could not decode certificate request: " + NativeMethods.GetLastErrorMessage());
            }
            IntPtr decoded = nsoftware.Sys.Internal.Private.StaticStructBase.MALLOC(size);
            if (!CryptDecodeObject(EncodingType, (IntPtr)4, toBeSigned, toBeSigned.Length, 0, decoded, ref size))
            {
                throw new NSSystemException("Could not decode certificate request: " + NativeMethods.GetLastErrorMessage());
            }
            return *(CERT_REQUEST_INFO*)decoded;
        }

        internal static unsafe IntPtr GetChainContext(IntPtr certHandle, int flags)
        {
            ChainParameters parameters = default(ChainParameters);
            parameters.cbSize = sizeof(ChainParameters);
            ChainContextPointer* chainContext = null;
            if (NativeSecurityApi.CertGetCertificateChain(IntPtr.Zero, (CERT_CONTEXT*)certHandle, IntPtr.Zero, null, &parameters, flags, IntPtr.Zero, ref chainContext) == 0)
            {
                throw new NSSystemException("Could not build certificate chain: " + NativeMethods.GetLastErrorMessage());
            }
            return (IntPtr)chainContext;
        }

        internal static unsafe IntPtr GetFirstChain(IntPtr chainContext)
        {
            return ((ChainContextPointer*)chainContext)->rgpChain;
        }

        internal static unsafe int GetChainCount(IntPtr chainContext)
        {
            return ((ChainContextPointer*)chainContext)->cChain;
        }

        internal static unsafe CERT_TRUST_STATUS GetTrustStatus(IntPtr chainContext)
        {
            return ((ChainContextPointer*)chainContext)->TrustStatus;
        }

        /// <summary>
        /// The slot after the given one, chains and elements alike.
        /// </summary>
        internal static IntPtr GetKeyBlobPayload(IntPtr slot)
        {
            return IntPtr.Add(slot, IntPtr.Size);
        }

        internal static IntPtr GetKeyBlobHeaderPointer(IntPtr slot)
        {
            return IntPtr.Add(slot, IntPtr.Size);
        }

        internal static unsafe IntPtr GetFirstChainElement(IntPtr chainSlot)
        {
            return (*(SimpleChain**)chainSlot)->rgpElement;
        }

        internal static unsafe int GetChainElementCount(IntPtr chainSlot)
        {
            return (*(SimpleChain**)chainSlot)->cElement;
        }

        internal static unsafe IntPtr GetElementCertContext(IntPtr elementSlot)
        {
            return (*(ChainElement**)elementSlot)->pCertContext;
        }

        internal static unsafe IntPtr GetCertInfo(IntPtr certHandle)
        {
            return (IntPtr)((CERT_CONTEXT*)certHandle)->pCertInfo;
        }
    }
}
