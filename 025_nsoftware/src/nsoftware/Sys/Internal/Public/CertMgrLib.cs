/*
 * Provides a stateless static facade for certificate work: choosing a signature algorithm,
 * exporting public key info, binding a key container to a certificate context, signing
 * certificates and certificate requests, exporting PFX data, decoding requests and inspecting
 * certificate chains. Every method forwards its arguments unchanged to zalvodor.CryptoHelper and
 * returns that helper's result. Native objects such as providers, certificate contexts, stores and
 * chain contexts arrive as IntPtr, and the caller keeps ownership of them. Chain inspection is a
 * sequence: get a chain context from a certificate context, then pass the pointer each step
 * returns into the next chain, element or certificate accessor.
 */
namespace nsoftware.Sys.Internal.Public
{
    using System;
    using DWORD = System.UInt32;
    using LPVOID = System.IntPtr;
    using LPDWORD = System.UInt32;
    using HANDLE = System.IntPtr;
    using HCRYPTPROV = System.IntPtr;

    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal class CertMgrLib
    {
        /// <summary>
        /// The OID arrives as a byte array rather than a string, and certInfo is passed by ref, so
        /// any change the helper makes to it is visible to the caller.
        /// </summary>
        public static void SetCertInfoSignatureAlg(byte[] szOID, ref CERT_INFO certInfo)
        {
            zalvodor.CryptoHelper.SetSignatureAlgorithm(szOID, ref certInfo);
        }

        /// <summary>
        /// certPubKeyInfo is passed by ref and receives the result; cbPKInfo, the provider handle
        /// and dwKeyType are forwarded exactly as given.
        /// </summary>
        public static void CryptExportPublicKeyInfo(int cbPKInfo, IntPtr hCryptProv, int dwKeyType, 
			ref CERT_PUBLIC_KEY_INFO certPubKeyInfo)
        {
            zalvodor.CryptoHelper.ExportPublicKeyInfo(cbPKInfo, hCryptProv, dwKeyType, ref certPubKeyInfo);
        }

		/// <summary>
		/// This overload has no provider type and calls InitCryptProvider. The overload below adds
		/// provType and calls a separate helper, InitCryptProviderWithType.
		/// </summary>
		public static void CertSetCertificateContextProperty(string container, string CSP, uint flags, int keyType, IntPtr pcc)
        {
            zalvodor.CryptoHelper.InitCryptProvider(container, CSP, flags, keyType, pcc);
        }

		public static void CertSetCertificateContextProperty(string container, string CSP, uint flags, int keyType, uint provType, IntPtr pcc)
        {
            zalvodor.CryptoHelper.InitCryptProviderWithType(container, CSP, flags, keyType, provType, pcc);
        }

        /// <summary>
        /// This is the certificate form of the signing call, and it uses the explicit sigAlg.
        /// dwCertLen is passed by ref, so its value after the call comes from the helper.
        /// </summary>
        public static void CryptSignAndEncodeCertificate(IntPtr provider, int keyType, 
			CERT_INFO certInfo, CRYPT_ALGORITHM_IDENTIFIER sigAlg, 
			byte[] certBuf, ref int dwCertLen)
        {
            zalvodor.CryptoHelper.SignCertificate(provider, keyType, certInfo, sigAlg, certBuf, ref dwCertLen);
        }

        public static CRYPT_ALGORITHM_IDENTIFIER GetSignatureAlgorithm(IntPtr pcc)
        {
            return zalvodor.CryptoHelper.GetSignatureAlgorithm(pcc);
        }

        public static CRYPT_BLOB GetIssuerBlob(IntPtr pcc)
        {
            return zalvodor.CryptoHelper.GetIssuerBlob(pcc);
        }

        /// <summary>
        /// This request form shares its name with the certificate signer but takes an OID and a
        /// CERT_REQUEST_INFO. It passes null for both altNames and objID, so it is the plain case
        /// of the overload below.
        /// </summary>
        public static void CryptSignAndEncodeCertificate(IntPtr provider, int keyType,  
			byte[] szOID, CERT_REQUEST_INFO CertReqInfo, byte[] certBuf, ref int cbCSR)
        {
            zalvodor.CryptoHelper.SignRequest(provider, keyType, szOID, CertReqInfo, certBuf, null, null, ref cbCSR);
        }

        public static void CryptSignAndEncodeCertificate(IntPtr provider, int keyType,
            byte[] szOID, CERT_REQUEST_INFO CertReqInfo, byte[] certBuf, byte[] altNames, byte[] objID, ref int cbCSR)
        {
            zalvodor.CryptoHelper.SignRequest(provider, keyType, szOID, CertReqInfo, certBuf, altNames, objID, ref cbCSR);
        }

        /// <summary>
        /// The PFX bytes come back as the return value rather than through a ref buffer.
        /// </summary>
        public static byte[] GetPFXExportCertStore(int pubKeyLen, IntPtr hCertStore, 
			CRYPT_BLOB blob, string password, uint flags)
        {
            return zalvodor.CryptoHelper.ExportPfx(pubKeyLen, hCertStore, blob, password, flags);
        }

        /// <summary>
        /// Despite the name, nothing is stored: toBeSigned is decoded by DecodeRequest and the
        /// request info is returned.
        /// </summary>
        public static CERT_REQUEST_INFO SetCSR(byte[] toBeSigned)
        {
            return zalvodor.CryptoHelper.DecodeRequest(toBeSigned);
        }

        /// <summary>
        /// Uses flags 0, so GetChainContext(pcc) and GetChainContext(pcc, 0) behave identically.
        /// </summary>
        public static IntPtr GetChainContext(IntPtr pcc)
        {
            return GetChainContext(pcc, 0);
        }
        
		public static IntPtr GetChainContext(IntPtr pcc, int flags)
        {
            return zalvodor.CryptoHelper.GetChainContext(pcc, flags);
        }
        
		public static IntPtr GetChain(IntPtr pChainContext)
        {
            return zalvodor.CryptoHelper.GetFirstChain(pChainContext);
        }
        
		public static int GetChainCount(IntPtr pChainContext)
        {
            return zalvodor.CryptoHelper.GetChainCount(pChainContext);
        }
        
		/// <summary>
		/// Forwards chain to CryptoHelper.GetKeyBlobPayload and returns that pointer as is.
		/// </summary>
		public static IntPtr GetNextChain(IntPtr chain)
        {
            return zalvodor.CryptoHelper.GetKeyBlobPayload(chain);
        }
        
		public static IntPtr GetChainElem(IntPtr pChain)
        {
            return zalvodor.CryptoHelper.GetFirstChainElement(pChain);
        }
        
		public static int GetChainElemCount(IntPtr pChain)
        {
            return zalvodor.CryptoHelper.GetChainElementCount(pChain);
        }
        
		public static IntPtr GetCertContext(IntPtr pElem)
        {
            return zalvodor.CryptoHelper.GetElementCertContext(pElem);
        }
        
		public static IntPtr GetNextChainElem(IntPtr elem)
        {
            return zalvodor.CryptoHelper.GetKeyBlobHeaderPointer(elem);
        }
        
		/// <summary>
		/// Reads trust status from the chain context pointer, not from a single chain or element.
		/// </summary>
		public static CERT_TRUST_STATUS GetTrustStatus(IntPtr pChainContext)
        {
            return zalvodor.CryptoHelper.GetTrustStatus(pChainContext);
        }
        
		public static IntPtr GetCertInfo(IntPtr cert)
        {
            return zalvodor.CryptoHelper.GetCertInfo(cert);
        }
    }
}
