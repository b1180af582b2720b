/*
 * Wraps Windows certificate-store and Schannel calls behind IntPtr-based helpers. They read a
 * certificate's subject, issuer, encoding, public key and extensions from native CERT_CONTEXT and
 * CERT_EXTENSION pointers, add certificates to a store, open a store from a byte blob, find a
 * certificate, and build the structure passed to AcquireCredentialsHandle. A certificate can be
 * found by subject, by encoded bytes or by issuer plus serial. Each method casts the handles it
 * receives back to native structure pointers, so callers must pass live stores and contexts.
 * Managed buffers are pinned only around the native calls that use them. FindCertificate falls
 * back on MatchSubjectName for loose subject matching, and both find methods throw
 * NSSystemException instead of returning a zero handle.
 */
using nsoftware.Sys.Internal.Public;

namespace App.Feeds
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Access to the Windows certificate store and security credential functions. Native structures
    /// are allocated and released for the caller.
    /// </summary>
    internal sealed class CertificateUtils
    {
        /// <summary>
        /// NC_MAX_NAME sizes the char buffers that receive subject and issuer names; each buffer
        /// gets one extra slot, so 1001 chars are allocated and that full length is passed as the
        /// capacity.
        /// </summary>
        private const int NC_MAX_NAME = 1000;
        /// <summary>
        /// NC_MAX_BINARY is the byte count set in the name blob in FindCertificate, whose backing
        /// char array holds 2001 chars and so has room to spare.
        /// </summary>
        private const int NC_MAX_BINARY = 2000;
        private const int CERT_ENCODING_TYPE = 0x00010001;
        private const uint CERT_X500_NAME_STR = 3u;
        private const uint CERT_NAME_STR_NO_PLUS_FLAG = 0x20000000u;
        private const int CRYPT_STRING_BINARY = 2;
        private const int CERT_FIND_SUBJECT_NAME = 0x00020007;
        private const int CERT_FIND_SUBJECT_STR = 0x00080007;
        private const int CERT_KEY_PROV_INFO_PROP_ID = 2;
        private const int CERT_KEY_SPEC_PROP_ID = 6;
        private const uint CRYPT_DELETEKEYSET = 0x10u;
        /// <summary>
        /// The SCH_CRED flags below are combined in AcquireCredentials: exactly one of the
        /// default-credential flags, plus manual validation for outbound-only use.
        /// </summary>
        private const uint SCHANNEL_CRED_VERSION = 4u;
        private const int SECPKG_CRED_INBOUND = 1;
        private const int SECPKG_CRED_OUTBOUND = 2;
        private const int SECPKG_CRED_BOTH = 3;
        private const uint SCH_CRED_MANUAL_CRED_VALIDATION = 0x8u;
        private const uint SCH_CRED_NO_DEFAULT_CREDS = 0x10u;
        private const uint SCH_CRED_USE_DEFAULT_CREDS = 0x40u;
        private const int SEC_E_OK = 0;

        /// <summary>
        /// Returns the subject of the certificate behind hCertContext as a string, or an empty
        /// string when the native call returns zero; the handle must point to a live CERT_CONTEXT.
        /// </summary>
        internal static unsafe string GetSubjectName(IntPtr hCertContext)
        {
            CERT_CONTEXT* pCertContext = (CERT_CONTEXT*)hCertContext;

            string subject = "";
            // The array is zero-filled, so the string read back stops at the first null char the
            // native call leaves in it.
            var subjBuf = new char[NC_MAX_NAME + 1];
            fixed (char *pSubjBuf = subjBuf)
            {
                bool bool1 = CertApi.a(pCertContext->dwCertEncodingType, ref pCertContext->pCertInfo->Subject, CERT_X500_NAME_STR | CERT_NAME_STR_NO_PLUS_FLAG, pSubjBuf, subjBuf.Length) == 0;
                if (bool1) { }
                else
                {
                    // new string(char*) reads up to the first '\0', so only the written name is
                    // kept, not the whole 1001-char buffer.
                    subject = new string(pSubjBuf);
                }
            }
            return subject;
        }

        /// <summary>
        /// Same steps as GetSubjectName, but reads the Issuer field; both must keep the same flags
        /// so their strings compare equal with FindCertificateByIssuerAndSerial.
        /// </summary>
        internal static unsafe string GetIssuerName(IntPtr hCertContext)
        {
            CERT_CONTEXT* pCertContext = (CERT_CONTEXT*)hCertContext;

            string issuer = "";
            var issuerBuf = new char[NC_MAX_NAME + 1];
            fixed (char* pIssuerBuf = issuerBuf)
            {
                bool bool1 = CertApi.a(pCertContext->dwCertEncodingType, ref pCertContext->pCertInfo->Issuer, CERT_X500_NAME_STR | CERT_NAME_STR_NO_PLUS_FLAG, pIssuerBuf, issuerBuf.Length) == 0;
                if (bool1) { }
                else
                {
                    issuer = new string(pIssuerBuf);
                }
            }

            return issuer;
        }

        /// <summary>
        /// Returns a managed copy of the certificate's encoded bytes; a zero handle yields an empty
        /// array instead of throwing.
        /// </summary>
        internal static unsafe byte[] GetEncodedCertificate(IntPtr hCertContext)
        {
            CERT_CONTEXT* pCertContext = (CERT_CONTEXT*)hCertContext;
            byte[] data = new byte[0];
            bool bool1 = pCertContext == null;
            byte[] result;

            if (bool1)
            {
                result = data;
            }
            else
            {
                // The array length is cbCertEncoded, and the same length is passed along with
                // pbCertEncoded, so the copy covers exactly the encoded certificate.
                data = new byte[(long)pCertContext->cbCertEncoded];
                fixed (byte* pData = data)
                {
                    MemoryUtils.w(pData, pCertContext->pbCertEncoded, data.Length);
                }

                result = data;
            }
            return result;
        }

        /// <summary>
        /// Adds an existing certificate context to the store with the caller's disposition value
        /// passed through unchanged; a false return becomes an NSSystemException carrying an error
        /// text.
        /// </summary>
        internal static unsafe void AddCertificateToStore(IntPtr hCertStore, IntPtr hCertContext, int addDisposition)
        {
            CERT_CONTEXT* ptrCertContext = (CERT_CONTEXT*) hCertContext;

            bool bool1 = !CertApi.J(hCertStore, ptrCertContext, addDisposition, null);
            if (bool1)
            {
                throw new NSSystemException("Can't add certificate to store: " + ErrorMessages.HZ(ErrorMessages.Hk()));
            }
        }

        /// <summary>
        /// The incoming hCertContext is passed in by ref and replaced with whatever the native call
        /// writes back, so callers get the new context through the same variable.
        /// </summary>
        internal static unsafe void AddEncodedCertificateToStore(IntPtr hCertStore, byte[] data, int addDisposition, ref IntPtr hCertContext)
        {
            CERT_CONTEXT* pCertContext = (CERT_CONTEXT*)hCertContext;
            fixed (byte* pData = data)
            {
                // data must not be null: its Length is read for the call, and a null array would
                // throw before anything reaches the store.
                bool bool1 = !CertApi.n(hCertStore, CERT_ENCODING_TYPE, pData, data.Length, addDisposition, ref pCertContext);
                if (bool1)
                {
                    throw new NSSystemException("Can't add certificate to store.");
                }
            }

            hCertContext = (IntPtr)pCertContext;
        }

        /// <summary>
        /// Gets a certificate within a certificate store, given a subject string or an encoded certificate.
        /// </summary>
        /// <param name="hCertStore">The certificate store in which to search.</param>
        /// <param name="subject">The subject string to match, or "*" for any certificate.</param>
        /// <param name="binaryData">An encoded certificate to match when no subject is given.</param>
        /// <param name="validOnly">Whether "*" only matches certificates with a key specification.</param>
        /// <returns>A handle to a certificate context that matches the provided search parameters.</returns>
        internal static unsafe IntPtr FindCertificate(IntPtr hCertStore, string subject, byte[] binaryData, bool validOnly)
        {
            // Starts as null so the first enumeration call in each loop below begins from the
            // start of the store.
            CERT_CONTEXT* pCertContext = null;

            // The subject path is tried first; binaryData is only looked at when subject is null
            // or empty.
            bool bool1 = subject != null && subject.Length > 0;
            if (bool1)
            {
                // Sized 2001 chars, while the blob advertises NC_MAX_BINARY (2000) bytes, so the
                // advertised size fits well inside the pinned buffer.
                var charBuf = new char[NC_MAX_BINARY + 1];
                charBuf[0] = '\0';
                fixed (char* ptrCharBuf = charBuf)
                {
                    CRYPT_BLOB nameBlob;
                    // cbData is passed by ref to the first call below, which can change it before
                    // the blob's address is handed to the CERT_FIND_SUBJECT_NAME search.
                    nameBlob.cbData = NC_MAX_BINARY;
                    nameBlob.pbData = (IntPtr)ptrCharBuf;
                    CertApi.b(CERT_ENCODING_TYPE, subject, CRYPT_STRING_BINARY, IntPtr.Zero, nameBlob.pbData, ref nameBlob.cbData, IntPtr.Zero);
                    pCertContext = CertApi.m(hCertStore, CERT_ENCODING_TYPE, 0, CERT_FIND_SUBJECT_NAME, (IntPtr)(&nameBlob), null);
                }
                bool1 = !((IntPtr)pCertContext == IntPtr.Zero);
                if (bool1) { }
                else
                {
                    // Fallback when the exact search found nothing: walk every certificate and
                    // compare lowercased subjects, so matching here ignores case.
                    string lowerSubject = subject.ToLower();
                    var prevCertContext = pCertContext;
                    // Each pass hands the previous context back to continue the enumeration; the
                    // loop ends with pCertContext null when the store runs out without a break.
                    while ((pCertContext = CertApi.m(hCertStore, CERT_ENCODING_TYPE, 0, 0, IntPtr.Zero, prevCertContext)) != null)
                    {
                        var certSubjectBuf = new char[NC_MAX_NAME + 1];
                        certSubjectBuf[0] = '\0';
                        fixed (char* ptrCertSubjectBuf = certSubjectBuf)
                        {
                            // A zero return from the name call gives an empty subject, which can
                            // only match when MatchSubjectName finds the requested text in an
                            // empty string.
                            string certSubject = CertApi.a(pCertContext->dwCertEncodingType, ref pCertContext->pCertInfo->Subject, CERT_X500_NAME_STR | CERT_NAME_STR_NO_PLUS_FLAG, ptrCertSubjectBuf, certSubjectBuf.Length) != 0
                            ? new string(ptrCertSubjectBuf) : "";
                            certSubject = certSubject.ToLower();
                            // The break keeps pCertContext on the matching certificate, which is
                            // what the checks below and the return rely on.
                            bool bool2 = MatchSubjectName(lowerSubject, certSubject);
                            if (bool2)
                            {
                                break;
                            }
                        }
                        prevCertContext = pCertContext;
                    }
                }

                // Reached only when both the exact search and the loose walk found nothing; the
                // subject is then tried as a plain search string or as the "*" wildcard.
                bool1 = !((IntPtr)pCertContext == IntPtr.Zero);
                if (bool1) { }
                else
                {
                    IntPtr ptrValBlob = IntPtr.Zero;

                    // subject is known non-empty here, so this branch is taken for every subject
                    // except exactly "*".
                    bool1 = subject.Length > 0 && (!subject.Equals("*"));
                    if (bool1)
                    {
                        // A null-terminated copy is pinned so the CERT_FIND_SUBJECT_STR search
                        // gets a '\0'-ended char string.
                        fixed (char* ptrStr = (subject + "\0").ToCharArray())
                        {
                            ptrValBlob = (IntPtr)ptrStr;
                            bool1 = !((IntPtr)pCertContext == IntPtr.Zero);
                            if (bool1) { }
                            else
                            {
                                pCertContext = CertApi.m(hCertStore, CERT_ENCODING_TYPE, 0, CERT_FIND_SUBJECT_STR, ptrValBlob, null);
                            }
                        }
                    }
                    else
                    {
                        // "*" takes the first certificate in the store, or with validOnly the
                        // first one carrying a key-spec property.
                        bool1 = subject.Equals("*");
                        if (bool1)
                        {
                            bool1 = !((IntPtr)pCertContext == IntPtr.Zero);
                            if (bool1) { }
                            else
                            {
                                var prevCertContext = pCertContext;
                                while ((pCertContext = CertApi.m(hCertStore, CERT_ENCODING_TYPE, 0, 0, ptrValBlob, prevCertContext)) != null)
                                {
                                    bool bool3 = validOnly;
                                    if (bool3)
                                    {
                                        int limits = 0;
                                        // Called with a null buffer so only the size comes back in
                                        // limits; a size above zero is taken to mean the key-spec
                                        // property exists.
                                        WinSSL.CertGetCertificateContextProperty((IntPtr)pCertContext, CERT_KEY_SPEC_PROP_ID, IntPtr.Zero, ref limits);
                                        bool bool2 = limits > 0;
                                        if (bool2)
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                    prevCertContext = pCertContext;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no subject and no bytes, pCertContext stays null and the method ends in the
                // not-found exception.
                bool1 = binaryData != null && binaryData.Length > 0;
                if (bool1)
                {
                    // A temporary context is built from the caller's bytes only to get its length
                    // and encoded bytes for the comparison below.
                    CERT_CONTEXT* pCertToMatchContext = (CERT_CONTEXT*)(void*)WinSSL.CertCreateCertificateContext(CERT_ENCODING_TYPE, binaryData, binaryData.Length);
                    var prevCertContext = pCertContext;
                    while ((pCertContext = CertApi.m(hCertStore, CERT_ENCODING_TYPE, 0, 0, IntPtr.Zero, prevCertContext)) != null)
                    {
                        // Lengths are compared first so the byte loop never reads past the shorter
                        // encoding; equal length and equal bytes mean the same encoded
                        // certificate.
                        bool bool4 = pCertToMatchContext->cbCertEncoded == pCertContext->cbCertEncoded;
                        if (bool4)
                        {
                            bool allBytesMatch = true;
                            int i = 0;
                            // Stops at the first differing byte; for two 3-byte encodings
                            // differing at index 1, the loop runs twice and leaves allBytesMatch
                            // false.
                            while (allBytesMatch && i < (long)pCertToMatchContext->cbCertEncoded)
                            {
                                allBytesMatch = pCertToMatchContext->pbCertEncoded[i] == pCertContext->pbCertEncoded[i];
                                i += 1;
                            }

                            bool bool5 = allBytesMatch;
                            if (bool5)
                            {
                                break;
                            }
                        }
                        prevCertContext = pCertContext;
                    }
                }
            }

            // Every path that finds nothing arrives here with a null pointer, so callers never get
            // a zero handle back.
            bool1 = !((IntPtr)pCertContext == IntPtr.Zero);
            if (bool1) { }
            else
            {
                throw new NSSystemException("Cannot find specified certificate.");
            }

            return (IntPtr)pCertContext;
        }

        /// <summary>
        /// Gets a certificate within a certificate store, given the issuer and serial number of the certificate.
        /// </summary>
        /// <param name="hCertStore">The certificate store in which to search.</param>
        /// <param name="issuerSubject">The issuer string to match.</param>
        /// <param name="serialNumber">The serial number to be matched.</param>
        /// <returns>A handle to a certificate context that matches the provided search parameters.</returns>
        unsafe internal static IntPtr FindCertificateByIssuerAndSerial(IntPtr hCertStore, string issuerSubject, string serialNumber)
        {
            // Walks the whole store and returns the first certificate whose issuer string and hex
            // serial both match exactly, with case and spacing significant.
            CERT_CONTEXT* pCertContext = null;

            bool bool1 = pCertContext == null;
            if (bool1)
            {
                var prevCertContext = pCertContext;
                while ((pCertContext = CertApi.m(hCertStore, CERT_ENCODING_TYPE, 0, 0, IntPtr.Zero, prevCertContext)) != null)
                {
                    string certIssuerSubject = "";
                    var issuerBuf = new char[NC_MAX_NAME + 1];
                    fixed (char* pIssuerBuf = issuerBuf)
                    {
                        // An issuer that can't be read becomes an empty string, so it matches only
                        // when issuerSubject is also empty.
                        bool1 = 0 == CertApi.a(pCertContext->dwCertEncodingType, ref pCertContext->pCertInfo->Issuer, CERT_X500_NAME_STR | CERT_NAME_STR_NO_PLUS_FLAG, pIssuerBuf, issuerBuf.Length);
                        if (bool1) { }
                        else
                        {
                            certIssuerSubject = new string(pIssuerBuf);
                        }
                    }
                    string certSerialNumber = "";
                    // The serial is read straight from the certificate info; its bytes are walked
                    // from the last to the first.
                    byte *pSerBytes = (byte*)(void*)pCertContext->pCertInfo->SerialNumber.pbData;
                    
                    // Reversing the byte order builds the hex string most significant byte first:
                    // bytes {0x01, 0xAB} give "AB01", and a zero-length serial gives "".
                    for (int i = pCertContext->pCertInfo->SerialNumber.cbData - 1; i >= 0; i -= 1)
                    {
                        certSerialNumber += ((int)pSerBytes[i]).ToString("X2");
                    }

                    // ToString("X2") yields uppercase digits, so serialNumber must be uppercase
                    // hex with leading zeros kept to match.
                    bool bool2 = certIssuerSubject.Equals(issuerSubject) && certSerialNumber.Equals(serialNumber);
                    if (bool2)
                    {
                        break;
                    }
                    prevCertContext = pCertContext;
                }
            }

            bool1 = !((IntPtr)pCertContext == IntPtr.Zero);
            if (bool1) { }
            else
            {
                throw new NSSystemException("Cannot find specified certificate.");
            }

            return (IntPtr)pCertContext;
        }

        /// <summary>
        /// Gets the raw public key data from a certificate's public key information.
        /// </summary>
        /// <param name="pk">A structure containing the public key data.</param>
        /// <returns>A byte array containing the raw public key data itself (for instance, for RSA this
        /// would be the modulus and exponent).</returns>
        internal static unsafe byte[] GetPublicKeyBytes(CERT_PUBLIC_KEY_INFO pk)
        {
            // A zero cbData gives an empty array; otherwise exactly cbData bytes from pbData are
            // passed to be copied into the pinned array.
            byte[] pubKeyData = new byte[pk.PublicKey.cbData];
            fixed (byte* pKeyData = pubKeyData)
            {
                MemoryUtils.w(pKeyData, pk.PublicKey.pbData, pubKeyData.Length);
            }
            return pubKeyData;
        }

        /// <summary>
        /// Gets the algorithm parameters of a public key from a certificate. Their format depends on
        /// the algorithm of the key.
        /// </summary>
        /// <param name="pk">A structure containing the raw public key information</param>
        /// <returns>A byte array containing the raw public key parameter data.</returns>
        internal static unsafe byte[] GetAlgorithmParameters(CERT_PUBLIC_KEY_INFO pk)
        {
            // Same pattern as GetPublicKeyBytes, but over the algorithm's Parameters blob, which
            // can be empty for algorithms without parameters.
            byte[] pubKeyParams = new byte[pk.Algorithm.Parameters.cbData];
            fixed (byte* pKeyParams = pubKeyParams)
            {
                MemoryUtils.w(pKeyParams, (byte*)(void*)pk.Algorithm.Parameters.pbData, pubKeyParams.Length);
            }
            return pubKeyParams;
        }

        /// <summary>
        /// Reads the extension's object identifier as a null-terminated byte string; new
        /// string(sbyte*) decodes it with the system default encoding.
        /// </summary>
        internal static unsafe string GetExtensionObjectId(IntPtr hExtension)
        {
            CERT_EXTENSION *pExtension = (CERT_EXTENSION*)hExtension;
            var s = new string((sbyte*) pExtension->pszObjId);
            return s;
        }

        /// <summary>
        /// Copies the extension's value blob into a new array of cbData bytes; the pointer must
        /// refer to a live CERT_EXTENSION.
        /// </summary>
        internal static unsafe byte[] GetExtensionValue(IntPtr hExtension)
        {
            CERT_EXTENSION* pExtension = (CERT_EXTENSION*)hExtension;
            CRYPT_BLOB ch = pExtension->Value;
            byte[] data = new byte[ch.cbData];
            fixed (byte* pData = data)
            {
                MemoryUtils.w(pData, (byte*)(void*) ch.pbData, ch.cbData);
            }
            return data;
        }

        /// <summary>
        /// Returns the critical flag read straight from the native extension structure.
        /// </summary>
        internal static unsafe bool IsExtensionCritical(IntPtr hExtension)
        {
            CERT_EXTENSION* pExtension = (CERT_EXTENSION*)hExtension;
            return pExtension->fCritical;
        }

        /// <summary>
        /// Loops over certificates in the store and, for each one whose key provider info property
        /// can be read, asks for its key container to be deleted.
        /// </summary>
        internal static unsafe void ReleaseKeyContainers(IntPtr hCertStore)
        {
            KeyContainerInfo profInfo;
            CERT_CONTEXT* pCertContext = null;
            int encodingType = CERT_ENCODING_TYPE;

            while ((pCertContext = CertApi.m(hCertStore, encodingType, 0, 0, IntPtr.Zero, null)) != null)
            {
                // 512 is the buffer size offered for the property; it goes in and out by ref with
                // the address of a stack KeyContainerInfo.
                int bufSize = 512;
                IntPtr hProv = IntPtr.Zero;
                bool bool1 = !CertApi.r(pCertContext, CERT_KEY_PROV_INFO_PROP_ID, &profInfo, ref bufSize);
                if (bool1) { }
                else
                {
                    // CRYPT_DELETEKEYSET is ORed into the stored flags, which makes
                    // CryptAcquireContext delete the named key container instead of opening it.
                    WinSSL.CryptAcquireContext.Invoke(ref hProv, new string(profInfo.b),
                        new string(profInfo.c), profInfo.dle, profInfo.dlf | CRYPT_DELETEKEYSET);
                }
                CertApi.p(pCertContext);
            }
        }

        /// <summary>
        /// Pins the caller's bytes only while the store is being opened; systemStore must be
        /// non-null, as its Length is read first.
        /// </summary>
        internal static unsafe IntPtr OpenStoreFromBytes(byte[] systemStore, string storeLocation)
        {
            IntPtr hCertStore = IntPtr.Zero;

            fixed (byte* pSystemStore = systemStore)
            {
                CRYPT_BLOB blobSystemStore;
                blobSystemStore.cbData = systemStore.Length;
                blobSystemStore.pbData = (IntPtr)pSystemStore;
                hCertStore = OpenCertificateStore(blobSystemStore, storeLocation);
            }

            return hCertStore;
        }

        /// <summary>
        /// Opens a store with up to two attempts and throws NSSystemException when both give a zero
        /// handle.
        /// </summary>
        internal static unsafe IntPtr OpenCertificateStore(CRYPT_BLOB systemStore, string storeLocation)
        {
            // The first attempt uses flags 1; the retry below either adds 32 or drops the
            // location, depending on storeLocation.
            uint dwFlags = 1u;
            IntPtr hCertStore = CertApi.E(&systemStore, storeLocation, dwFlags);

            bool bool1 = hCertStore == IntPtr.Zero;
            if (bool1)
            {
                // A null or non-empty location retries with flags 33 (32 | 1); an empty string
                // retries with a null location and the same flags 1.
                bool bool2 = storeLocation == null || storeLocation.Length != 0;
                if (bool2)
                {
                    hCertStore = CertApi.E(&systemStore, storeLocation, 32u | dwFlags);
                }
                else
                {
                    hCertStore = CertApi.E(&systemStore, (string)null, dwFlags);
                }
            }

            bool bool3 = hCertStore == IntPtr.Zero;
            if (bool3)
            {
                string msg = "Cannot open certificate store: " + ErrorMessages.Fb();
                throw new NSSystemException(msg);
            }

            return hCertStore;
        }

        /// <summary>
        /// Builds the credential structure from the arguments, frees any handle passed in, and
        /// returns a new handle from AcquireCredentialsHandle; failure frees it and throws.
        /// </summary>
        internal static unsafe SecHandle AcquireCredentials(int protocols, bool clientSide, bool inboundAndOutbound, bool useDefaultCredentials, int cipherStrength, string algorithmList, string packageName, IntPtr hCertContext, SecHandle phCredential)
        {
            CredentialData SchannelCred = default(CredentialData);
            SchannelCred.dlw = null;
            SchannelCred.c = 0u;
            SchannelCred.H = 0u;
            SchannelCred.F = 0u;
            SchannelCred.dma = 0;
            SchannelCred.m = 0u;
            SchannelCred.dlv = null;
            SchannelCred.dlu = null;
            SchannelCred.dlx = null;
            SchannelCred.P = 0u;
            // Every field not set from the arguments stays zero or null, so only the version,
            // protocols, flags, cipher strength, certificate and algorithm list reach the call.
            SchannelCred.b = SCHANNEL_CRED_VERSION;
            SchannelCred.dly = protocols;

            ulong ptsExpiry;
            int status;
            // Client side always means outbound; the server side is inbound, or both directions
            // when inboundAndOutbound is set.
            int credUse = SECPKG_CRED_OUTBOUND;


            if (!clientSide)
            {
                if (inboundAndOutbound)
                {
                    credUse = SECPKG_CRED_BOTH;
                }
                else
                {
                    credUse = SECPKG_CRED_INBOUND;
                }

            }

            // The two default-credential flags are mutually exclusive; one of them is always set.
            if (useDefaultCredentials)
            {
                SchannelCred.G = SCH_CRED_USE_DEFAULT_CREDS;
            }
            else
            {
                SchannelCred.G = SCH_CRED_NO_DEFAULT_CREDS;
            }

            // Manual validation is added only for outbound-only use, which here means clientSide;
            // a client without default credentials gets 0x10 | 0x8 = 0x18.
            if (credUse == SECPKG_CRED_OUTBOUND)
            {
                SchannelCred.G = SchannelCred.G | SCH_CRED_MANUAL_CRED_VALIDATION;
            }

            SchannelCred.dlz = cipherStrength;

            // Any handle passed in is freed before the new one is acquired, so callers must not
            // keep using the handle they passed.
            if (phCredential != null)
            {
                SecurityBase.FreeCredentialsHandle(phCredential);
                phCredential = null;
            }

            // A zero hCertContext leaves the certificate fields at zero and null, so no
            // certificate is placed in the structure.
            if (hCertContext != IntPtr.Zero)
            {
                CERT_CONTEXT* phCred = (CERT_CONTEXT*)hCertContext;
                // The structure stores the address of a local pointer; that local stays valid
                // until this method returns, which covers the call below.
                CERT_CONTEXT** pphCred = &phCred;
                bool bool1 = *(IntPtr*)pphCred != IntPtr.Zero;
                if (bool1)
                {
                    SchannelCred.c = 1u;
                    SchannelCred.dlu = pphCred;
                }
            }

            // algorithmList must not be null, since its Length is read directly; an empty string
            // or "*" leaves the algorithm count at 0 and the list null.
            string safeAggAlgs = algorithmList;
            bool bool2 = safeAggAlgs.Length > 0 && !safeAggAlgs.Equals("*");
            if (bool2)
            {
                string[] names = safeAggAlgs.Split(';');
                var algIDs = new System.Collections.ArrayList();
                // One "CALG_" anywhere, in any case, switches every entry to name lookup:
                // "CALG_AES;6610" yields only 0x6611, as "6610" matches no name.
                bool useNames = safeAggAlgs.ToUpper().IndexOf("CALG_") >= 0;

                foreach (var name in names)
                {
                    if (!useNames)
                    {
                        // Hex mode: each entry is parsed as hex, with a lowercase "0x" prefix
                        // stripped, so "6610;0x660E" gives 0x6610 and 0x660E; an empty or non-hex
                        // entry throws FormatException.
                        algIDs.Add(uint.Parse(name.StartsWith("0x") ? name.Substring(2) : name, NumberStyles.HexNumber));
                    }
                    else
                    {
                        // Names are trimmed and uppercased before lookup, and a name not in the
                        // chain below is dropped without error.
                        string normalizedName = name.Trim().ToUpper();
                        if (normalizedName.Equals("CALG_3DES"))
                            algIDs.Add(0x6603u);
                        else if (normalizedName.Equals("CALG_3DES_112"))
                            algIDs.Add(0x6609u);
                        else if (normalizedName.Equals("CALG_AES"))
                            algIDs.Add(0x6611u);
                        else if (normalizedName.Equals("CALG_AES_128"))
                            algIDs.Add(0x660Eu);
                        else if (normalizedName.Equals("CALG_AES_192"))
                            algIDs.Add(0x660Fu);
                        else if (normalizedName.Equals("CALG_AES_256"))
                            algIDs.Add(0x6610u);
                        else if (normalizedName.Equals("CALG_AGREEDKEY_ANY"))
                            algIDs.Add(0xAA03u);
                        else if (normalizedName.Equals("CALG_CYLINK_MEK"))
                            algIDs.Add(0x660Cu);
                        else if (normalizedName.Equals("CALG_DES"))
                            algIDs.Add(0x6601u);
                        else if (normalizedName.Equals("CALG_DESX"))
                            algIDs.Add(0x6604u);
                        else if (normalizedName.Equals("CALG_DH_EPHEM"))
                            algIDs.Add(0xAA02u);
                        else if (normalizedName.Equals("CALG_DH_SF"))
                            algIDs.Add(0xAA01u);
                        else if (normalizedName.Equals("CALG_DSS_SIGN"))
                            algIDs.Add(0x2200u);
                        else if (normalizedName.Equals("CALG_ECDH"))
                            algIDs.Add(0xAA05u);
                        else if (normalizedName.Equals("CALG_ECDSA"))
                            algIDs.Add(0x2203u);
                        else if (normalizedName.Equals("CALG_ECMQV"))
                            algIDs.Add(0xA001u);
                        else if (normalizedName.Equals("CALG_HASH_REPLACE_OWF"))
                            algIDs.Add(0x800Bu);
                        else if (normalizedName.Equals("CALG_HUGHES_MD5"))
                            algIDs.Add(0xA003u);
                        else if (normalizedName.Equals("CALG_HMAC"))
                            algIDs.Add(0x8009u);
                        else if (normalizedName.Equals("CALG_KEA_KEYX"))
                            algIDs.Add(0xAA04u);
                        else if (normalizedName.Equals("CALG_MAC"))
                            algIDs.Add(0x8005u);
                        else if (normalizedName.Equals("CALG_MD2"))
                            algIDs.Add(0x8001u);
                        else if (normalizedName.Equals("CALG_MD4"))
                            algIDs.Add(0x8002u);
                        else if (normalizedName.Equals("CALG_MD5"))
                            algIDs.Add(0x8003u);
                        else if (normalizedName.Equals("CALG_NO_SIGN"))
                            algIDs.Add(0x2000u);
                        else if (normalizedName.Equals("CALG_OID_INFO_CNG_ONLY"))
                            algIDs.Add(0xFFFFFFFFu);
                        else if (normalizedName.Equals("CALG_OID_INFO_PARAMETERS"))
                            algIDs.Add(0xFFFFFFFEu);
                        else if (normalizedName.Equals("CALG_PCT1_MASTER"))
                            algIDs.Add(0x4C04u);
                        else if (normalizedName.Equals("CALG_RC2"))
                            algIDs.Add(0x6602u);
                        else if (normalizedName.Equals("CALG_RC4"))
                            algIDs.Add(0x6801u);
                        else if (normalizedName.Equals("CALG_RC5"))
                            algIDs.Add(0x660Du);
                        else if (normalizedName.Equals("CALG_RSA_KEYX"))
                            algIDs.Add(0xA400u);
                        else if (normalizedName.Equals("CALG_RSA_SIGN"))
                            algIDs.Add(0x2400u);
                        else if (normalizedName.Equals("CALG_SCHANNEL_ENC_KEY"))
                            algIDs.Add(0x4C07u);
                        else if (normalizedName.Equals("CALG_SCHANNEL_MAC_KEY"))
                            algIDs.Add(0x4C03u);
                        else if (normalizedName.Equals("CALG_SCHANNEL_MASTER_HASH"))
                            algIDs.Add(0x4C02u);
                        else if (normalizedName.Equals("CALG_SEAL"))
                            algIDs.Add(0x6802u);
                        else if (normalizedName.Equals("CALG_SHA"))
                            algIDs.Add(0x8004u);
                        else if (normalizedName.Equals("CALG_SHA1"))
                            algIDs.Add(0x8004u);
                        else if (normalizedName.Equals("CALG_SHA_256"))
                            algIDs.Add(0x800Cu);
                        else if (normalizedName.Equals("CALG_SHA_384"))
                            algIDs.Add(0x800Du);
                        else if (normalizedName.Equals("CALG_SHA_512"))
                            algIDs.Add(0x800Eu);
                        else if (normalizedName.Equals("CALG_SKIPJACK"))
                            algIDs.Add(0x660Au);
                        else if (normalizedName.Equals("CALG_SSL2_MASTER"))
                            algIDs.Add(0x4C05u);
                        else if (normalizedName.Equals("CALG_SSL3_MASTER"))
                            algIDs.Add(0x4C01u);
                        else if (normalizedName.Equals("CALG_SSL3_SHAMD5"))
                            algIDs.Add(0x8008u);
                        else if (normalizedName.Equals("CALG_TEK"))
                            algIDs.Add(0x660Bu);
                        else if (normalizedName.Equals("CALG_TLS1_MASTER"))
                            algIDs.Add(0x4C06u);
                        else if (normalizedName.Equals("CALG_TLS1PRF"))
                            algIDs.Add(0x800Au);
                    }
                }
                // The count and pointer set next must agree, since the credential structure
                // carries both.
                uint[] aAlgs = (uint[])algIDs.ToArray(typeof(uint));
                SchannelCred.F = (uint)aAlgs.Length;
                // Copied to stack memory that stays valid until this method returns, so the
                // credential call below still reads it.
                uint* pAlgs = stackalloc uint[aAlgs.Length];
                for (int i = 0; i < aAlgs.Length; i++)
                    pAlgs[i] = aAlgs[i];
                SchannelCred.dlx = pAlgs;
            }


            // A fresh handle object is created for the call to fill; the structure and expiry are
            // passed by address from this stack frame.
            phCredential = new SecHandle();
            //! Call AcquireCredentialsHandle to set the schannel credentials.
            status = SecurityBase.AcquireCredentialsHandle(null, packageName, credUse, null, (void*)(&SchannelCred), 0u, 0u, phCredential, (void*)(&ptsExpiry));
            // Any status other than SEC_E_OK is a failure; the half-made handle is freed first so
            // the exception path leaves nothing allocated.
            bool bool3 = status != SEC_E_OK;
            SecHandle result;

            if (bool3)
            {
                bool bool1 = phCredential != null;
                if (bool1)
                {
                    SecurityBase.FreeCredentialsHandle(phCredential);
                    phCredential = null;
                }
                string msg = "Could not acquire security credentials: " + ErrorMessages.HZ(status);
                throw new NSSystemException(msg);
            }

            result = phCredential;
            return result;
        }

        /// <summary>
        /// Maps an OID string to a short name by exact comparison, checking branches top to bottom
        /// so the first match wins; an unknown OID comes back unchanged.
        /// </summary>
        internal static string GetAlgorithmName(string aOid)
        {
            string result;

            // For example "1.2.840.113549.1.1.11" gives "RSA_SHA256RSA", while "1.2.3" is returned
            // as "1.2.3"; a null aOid throws on the first Equals call.
            if (aOid.Equals("1.2.840.113549"))
                result = "RSA";
            else if (aOid.Equals("1.2.840.113549.1"))
                result = "PKCS";
            else if (aOid.Equals("1.2.840.113549.2"))
                result = "RSA_HASH";
            else if (aOid.Equals("1.2.840.113549.3"))
                result = "RSA_ENCRYPT";
            else if (aOid.Equals("1.2.840.113549.1.1"))
                result = "PKCS_1";
            else if (aOid.Equals("1.2.840.113549.1.2"))
                result = "PKCS_2";
            else if (aOid.Equals("1.2.840.113549.1.3"))
                result = "PKCS_3";
            else if (aOid.Equals("1.2.840.113549.1.4"))
                result = "PKCS_4";
            else if (aOid.Equals("1.2.840.113549.1.5"))
                result = "PKCS_5";
            else if (aOid.Equals("1.2.840.113549.1.6"))
                result = "PKCS_6";
            else if (aOid.Equals("1.2.840.113549.1.7"))
                result = "PKCS_7";
            else if (aOid.Equals("1.2.840.113549.1.8"))
                result = "PKCS_8";
            else if (aOid.Equals("1.2.840.113549.1.9"))
                result = "PKCS_9";
            else if (aOid.Equals("1.2.840.113549.1.10"))
                result = "PKCS_10";
            else if (aOid.Equals("1.2.840.113549.1.12"))
                result = "PKCS_12";
            else if (aOid.Equals("1.2.840.113549.1.1.2"))
                result = "RSA_MD2";
            else if (aOid.Equals("1.2.840.113549.1.1.3"))
                result = "RSA_MD4";
            else if (aOid.Equals("1.2.840.113549.1.1.4"))
                result = "RSA_MD5";
            else if (aOid.Equals("1.2.840.113549.1.1.1"))
                result = "RSA_RSA";
            else if (aOid.Equals("1.2.840.113549.1.1.2"))
                result = "RSA_MD2RSA";
            else if (aOid.Equals("1.2.840.113549.1.1.3"))
                result = "RSA_MD4RSA";
            else if (aOid.Equals("1.2.840.113549.1.1.4"))
                result = "RSA_MD5RSA";
            else if (aOid.Equals("1.2.840.113549.1.1.5"))
                result = "RSA_SHA1RSA";
            else if (aOid.Equals("1.2.840.113549.1.1.6"))
                result = "RSA_SETOAEP_RSA";
            else if (aOid.Equals("1.2.840.113549.1.1.11"))
                result = "RSA_SHA256RSA";
            else if (aOid.Equals("1.2.840.113549.1.1.12"))
                result = "RSA_SHA384RSA";
            else if (aOid.Equals("1.2.840.113549.1.1.13"))
                result = "RSA_SHA512RSA";
            else if (aOid.Equals("1.2.840.113549.1.1.14"))
                result = "RSA_SHA224RSA";
            else if (aOid.Equals("1.2.840.113549.1.3.1"))
                result = "RSA_DH";
            else if (aOid.Equals("1.2.840.113549.1.7.1"))
                result = "RSA_data";
            else if (aOid.Equals("1.2.840.113549.1.7.2"))
                result = "RSA_signedData";
            else if (aOid.Equals("1.2.840.113549.1.7.3"))
                result = "RSA_envelopedData";
            else if (aOid.Equals("1.2.840.113549.1.7.4"))
                result = "RSA_signEnvData";
            else if (aOid.Equals("1.2.840.113549.1.7.5"))
                result = "RSA_digestedData";
            else if (aOid.Equals("1.2.840.113549.1.7.5"))
                result = "RSA_hashedData";
            else if (aOid.Equals("1.2.840.113549.1.7.6"))
                result = "RSA_encryptedData";
            else if (aOid.Equals("1.2.840.113549.1.9.1"))
                result = "RSA_emailAddr";
            else if (aOid.Equals("1.2.840.113549.1.9.2"))
                result = "RSA_unstructName";
            else if (aOid.Equals("1.2.840.113549.1.9.3"))
                result = "RSA_contentType";
            else if (aOid.Equals("1.2.840.113549.1.9.4"))
                result = "RSA_messageDigest";
            else if (aOid.Equals("1.2.840.113549.1.9.5"))
                result = "RSA_signingTime";
            else if (aOid.Equals("1.2.840.113549.1.9.6"))
                result = "RSA_counterSign";
            else if (aOid.Equals("1.2.840.113549.1.9.7"))
                result = "RSA_challengePwd";
            else if (aOid.Equals("1.2.840.113549.1.9.8"))
                result = "RSA_unstructAddr";
            else if (aOid.Equals("1.2.840.113549.1.9.9"))
                result = "RSA_extCertAttrs";
            else if (aOid.Equals("1.2.840.113549.1.9.15"))
                result = "RSA_SMIMECapabilities";
            else if (aOid.Equals("1.2.840.113549.1.9.15.1"))
                result = "RSA_preferSignedData";
            else if (aOid.Equals("1.2.840.113549.3.2"))
                result = "RSA_RC2CBC";
            else if (aOid.Equals("1.2.840.113549.3.4"))
                result = "RSA_RC4";
            else if (aOid.Equals("1.2.840.113549.3.7"))
                result = "RSA_DES_EDE3_CBC";
            else if (aOid.Equals("1.2.840.113549.3.9"))
                result = "RSA_RC5_CBCPad";
            else if (aOid.Equals("1.2.840.10046"))
                result = "ANSI_x942";
            else if (aOid.Equals("1.2.840.10046.2.1"))
                result = "ANSI_x942_DH";
            else if (aOid.Equals("1.2.840.10040"))
                result = "X957";
            else if (aOid.Equals("1.2.840.10040.4.1"))
                result = "X957_DSA";
            else if (aOid.Equals("1.2.840.10040.4.3"))
                result = "DATA_STRUCTURE";
            else if (aOid.Equals("2.5"))
                result = "DS";
            else if (aOid.Equals("2.5.8"))
                result = "DSALG";
            else if (aOid.Equals("2.5.8.1"))
                result = "DSALG_CRPT";
            else if (aOid.Equals("2.5.8.2"))
                result = "DSALG_HASH";
            else if (aOid.Equals("2.5.8.3"))
                result = "DSALG_SIGN";
            else if (aOid.Equals("2.5.8.1.1"))
                result = "DSALG_RSA";
            else if (aOid.Equals("1.3.14"))
                result = "OIW";
            else if (aOid.Equals("1.3.14.3.2"))
                result = "OIWSEC";
            else if (aOid.Equals("1.3.14.3.2.2"))
                result = "OIWSEC_md4RSA";
            else if (aOid.Equals("1.3.14.3.2.3"))
                result = "OIWSEC_md5RSA";
            else if (aOid.Equals("1.3.14.3.2.4"))
                result = "OIWSEC_md4RSA2";
            else if (aOid.Equals("1.3.14.3.2.6"))
                result = "OIWSEC_desECB";
            else if (aOid.Equals("1.3.14.3.2.7"))
                result = "OIWSEC_desCBC";
            else if (aOid.Equals("1.3.14.3.2.8"))
                result = "OIWSEC_desOFB";
            else if (aOid.Equals("1.3.14.3.2.9"))
                result = "OIWSEC_desCFB";
            else if (aOid.Equals("1.3.14.3.2.10"))
                result = "OIWSEC_desMAC";
            else if (aOid.Equals("1.3.14.3.2.11"))
                result = "OIWSEC_rsaSign";
            else if (aOid.Equals("1.3.14.3.2.12"))
                result = "OIWSEC_dsa";
            else if (aOid.Equals("1.3.14.3.2.13"))
                result = "OIWSEC_shaDSA";
            else if (aOid.Equals("1.3.14.3.2.14"))
                result = "OIWSEC_mdc2RSA";
            else if (aOid.Equals("1.3.14.3.2.15"))
                result = "OIWSEC_shaRSA";
            else if (aOid.Equals("1.3.14.3.2.16"))
                result = "OIWSEC_dhCommMod";
            else if (aOid.Equals("1.3.14.3.2.17"))
                result = "OIWSEC_desEDE";
            else if (aOid.Equals("1.3.14.3.2.18"))
                result = "OIWSEC_sha";
            else if (aOid.Equals("1.3.14.3.2.19"))
                result = "OIWSEC_mdc2";
            else if (aOid.Equals("1.3.14.3.2.20"))
                result = "OIWSEC_dsaComm";
            else if (aOid.Equals("1.3.14.3.2.21"))
                result = "OIWSEC_dsaCommSHA";
            else if (aOid.Equals("1.3.14.3.2.22"))
                result = "OIWSEC_rsaXchg";
            else if (aOid.Equals("1.3.14.3.2.23"))
                result = "OIWSEC_keyHashSeal";
            else if (aOid.Equals("1.3.14.3.2.24"))
                result = "OIWSEC_md2RSASign";
            else if (aOid.Equals("1.3.14.3.2.25"))
                result = "OIWSEC_md5RSASign";
            else if (aOid.Equals("1.3.14.3.2.26"))
                result = "OIWSEC_sha1";
            else if (aOid.Equals("1.3.14.3.2.27"))
                result = "OIWSEC_dsaSHA1";
            else if (aOid.Equals("1.3.14.3.2.28"))
                result = "OIWSEC_dsaCommSHA1";
            else if (aOid.Equals("1.3.14.3.2.29"))
                result = "OIWSEC_sha1RSASign";
            else if (aOid.Equals("1.3.14.7.2"))
                result = "OIWDIR";
            else if (aOid.Equals("1.3.14.7.2.1"))
                result = "OIWDIR_CRPT";
            else if (aOid.Equals("1.3.14.7.2.2"))
                result = "OIWDIR_HASH";
            else if (aOid.Equals("1.3.14.7.2.3"))
                result = "OIWDIR_SIGN";
            else if (aOid.Equals("1.3.14.7.2.2.1"))
                result = "OIWDIR_md2";
            else if (aOid.Equals("1.3.14.7.2.3.1"))
                result = "OIWDIR_md2RSA";
            else if (aOid.Equals("2.16.840.1.101.2.1"))
                result = "INFOSEC";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.1"))
                result = "INFOSEC_sdnsSignature";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.2"))
                result = "INFOSEC_mosaicSignature";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.3"))
                result = "INFOSEC_sdnsConfidentiality";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.4"))
                result = "INFOSEC_mosaicConfidentiality";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.5"))
                result = "INFOSEC_sdnsIntegrity";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.6"))
                result = "INFOSEC_mosaicIntegrity";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.7"))
                result = "INFOSEC_sdnsTokenProtection";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.8"))
                result = "INFOSEC_mosaicTokenProtection";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.9"))
                result = "INFOSEC_sdnsKeyManagement";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.10"))
                result = "INFOSEC_mosaicKeyManagement";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.11"))
                result = "INFOSEC_sdnsKMandSig";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.12"))
                result = "INFOSEC_mosaicKMandSig";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.13"))
                result = "INFOSEC_SuiteASignature";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.14"))
                result = "INFOSEC_SuiteAConfidentiality";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.15"))
                result = "INFOSEC_SuiteAIntegrity";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.16"))
                result = "INFOSEC_SuiteATokenProtection";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.17"))
                result = "INFOSEC_SuiteAKeyManagement";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.18"))
                result = "INFOSEC_SuiteAKMandSig";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.19"))
                result = "INFOSEC_mosaicUpdatedSig";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.20"))
                result = "INFOSEC_mosaicKMandUpdSig";
            else if (aOid.Equals("2.16.840.1.101.2.1.1.21"))
                result = "INFOSEC_mosaicUpdatedInteg";
            else
                result = aOid;
            // The fallback to aOid means callers always get a non-null string for a non-null
            // input.
            return result;
        }

        /// <summary>
        /// Tests whether requestedSubject occurs in foundSubject, either as given or after its
        /// comma-separated parts are reordered; FindCertificate lowercases both before calling.
        /// </summary>
        internal static bool MatchSubjectName(string requestedSubject, string foundSubject)
        {
            bool result;

            // Plain substring test first; when it fails, the requested subject is rebuilt and
            // tested again.
            bool bool1 = foundSubject.IndexOf(requestedSubject) >= 0;
            if (bool1)
            {
                result = true;
            }
            else
            {
                var normalizedSubject = new StringBuilder();
                // quoted counts the characters placed in the current part, which is also the
                // insert position; it is not a quote flag, inQuote is.
                int quoted = 0;
                bool inQuote = false;
                int reqSubjectIndex = 0;

                while (reqSubjectIndex < requestedSubject.Length)
                {
                    char reqSubjectChar = requestedSubject[reqSubjectIndex];
                    // A space is dropped only while quoted is 0, which strips leading spaces from
                    // each part but keeps spaces inside it.
                    bool keepChar = quoted != 0 || reqSubjectChar != ' ';
                    if (keepChar)
                    {
                        // Only a comma outside double quotes splits parts, so a quoted value like
                        // "a, b" stays in one part.
                        bool bool2 = !inQuote && reqSubjectChar == ',';

                        if (bool2)
                        {
                            quoted = 0;
                            // The separator goes to the front and the next part is written at
                            // positions 0, 1, 2 and so on before it, reversing part order: "cn=a,
                            // o=b" becomes "o=b, cn=a".
                            normalizedSubject.Insert(0, ", ");
                        }
                        else
                        {
                            // The quote char toggles inQuote but is still copied into the part.
                            bool bool3 = reqSubjectChar == '\"';
                            if (bool3)
                            {
                                inQuote = !inQuote;
                            }
                            normalizedSubject.Insert(quoted++, reqSubjectChar);
                        }
                    }
                    reqSubjectIndex += 1;
                }

                // The rebuilt string only has to occur somewhere in foundSubject, so a subject
                // given in the reverse part order still matches.
                result = (foundSubject.IndexOf(normalizedSubject.ToString()) >= 0);
            }
            return result;
        }
    }
}
