/*
 * Wraps native Windows certificate handling and certificate-related string matching for the
 * connector. Native handles arrive as IntPtr and are turned into CERT_CONTEXT or CERT_EXTENSION
 * pointers through CSystemCrypto.ToCertContextPointer before fields are read or native calls are
 * made. OpenCertStore imports a PFX blob into a store handle, retrying once with altered arguments
 * before it throws. AcquireProviderContexts then drains a store, passing any provider information
 * found for each certificate to CryptAcquireContext, while AddCertificate puts a single context
 * into a store. OidToName and IsInCommaList are string helpers that touch no native state, and
 * every member is static with no fields kept on the class.
 */
using System;
using System.Text;

using MelmeTro.As2connectorOps;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
    internal sealed class CertificateHelper
    {
        /// <summary>
        /// Adds the certificate behind the certificate handle to the store handle; disposition is
        /// passed straight through to the native add call, and the final null argument means the
        /// added context is not handed back to the caller.
        /// </summary>
        unsafe internal static void AddCertificate(IntPtr store, IntPtr certificate, int disposition)
        {
            CERT_CONTEXT* context = (CERT_CONTEXT*)CSystemCrypto.ToCertContextPointer(certificate, 'ɹ', 596);
            bool added = NativeSecurity.CertAddCertificateContextToStore(store, context, disposition, null);
            // The error code is read right after the failed add, before any other native call can
            // replace it, and its formatted text is joined onto the message of the thrown
            // NSSystemException; on success nothing is thrown and nothing is returned.
            if(!added) {
                throw new NSSystemException(ContextHelper.JoinStrings<string, string>("Can't add certificate to store: ", NativeInterop.FormatErrorMessage(NativeInterop.GetLastErrorCode()), 'Ʋ', 'ǻ'));
            }
        }

        /// <summary>
        /// Reads the object identifier of a native certificate extension and copies it into a
        /// managed string.
        /// </summary>
        unsafe internal static string GetExtensionOid(IntPtr extensionHandle)
        {
            CERT_EXTENSION* extension = (CERT_EXTENSION*)CSystemCrypto.ToCertContextPointer(extensionHandle, 'ͻ', 854);
            // new string(sbyte*) copies bytes up to the first zero byte using the system default
            // code page, so pszObjId must point to a zero-terminated ANSI string that stays valid
            // for the duration of this call.
            return new string((sbyte*)(void*)extension->pszObjId);
        }

        unsafe internal static bool IsExtensionCritical(IntPtr extensionHandle)
        {
            // fCritical is read directly from the native structure; no managed copy of the
            // extension is made.
            CERT_EXTENSION* extension = (CERT_EXTENSION*)CSystemCrypto.ToCertContextPointer(extensionHandle, 'ˉ', 740);
            return extension->fCritical;
        }

        /// <summary>
        /// Empties the store one certificate at a time, calling CryptAcquireContext for each
        /// certificate whose provider information can be read; providerInfo is declared once and
        /// reused across passes.
        /// </summary>
        unsafe internal static void AcquireProviderContexts(IntPtr store)
        {
            NativeBuffer providerInfo;
            CERT_CONTEXT* context = null;
            int encoding = 65537;
            // The find call is always made with a null previous context, so each pass starts again
            // from the first remaining certificate; the loop ends only when nothing is left to
            // return, which depends on the delete at the bottom of the body.
            while((context = NativeSecurity.CertFindCertificateInStore(store, encoding, 0, 0, IntPtr.Zero, null)) != null) {
                // size is reset each pass because the property call takes it by reference and can
                // change it, so every certificate is offered the same starting size of 512.
                int size = 512;
                IntPtr provider = IntPtr.Zero;
                // providerInfo is refreshed only when this lookup succeeds; otherwise it still
                // holds data from an earlier certificate, which is why it is read only inside the
                // found branch.
                bool found = NativeSecurity.CertGetCertificateContextPropertyBlob(context, 2, &providerInfo, ref size);
                if(found) {
                    // Head and Tail become managed strings, StateFlags goes through unchanged, and
                    // Reserved has the bit with value 16 OR'd in before the call; provider starts
                    // as a zero handle on every pass.
                    WinSSL.CryptAcquireContext.Invoke(ref provider, new string(providerInfo.Head), new string(providerInfo.Tail), providerInfo.StateFlags, providerInfo.Reserved | 16u);
                }
                // Deleting the found context removes the certificate from the store, which is what
                // lets the next find call reach a different certificate; it runs whether or not
                // provider information was found.
                NativeSecurity.CertDeleteCertificateFromStoreByContext(context);
            }
        }

        /// <summary>
        /// Imports a PFX blob into a certificate store handle with at most two import calls,
        /// throwing NSSystemException if both return a zero handle.
        /// </summary>
        unsafe internal static IntPtr OpenCertStore(CRYPT_BLOB pfxBlob, string password)
        {
            uint flags = 1u;
            // pfxBlob is a by-value parameter, so it lives in this method's frame and its address
            // can be taken for the native call without pinning.
            IntPtr store = NativeSecurity.PFXImportCertStore(&pfxBlob, password, flags);
            // A zero handle means the first import failed, and exactly one retry follows, chosen
            // by the password.
            if(As2Message.HandlesEqual(store, IntPtr.Zero, 111, 62)) {
                // A non-null empty password is retried as null with the same flags, e.g. password
                // "" gives a second call with null and flags 1; a null password or a non-empty one
                // such as "secret" is retried unchanged but with bit 32 added, so flags goes from
                // 1 to 33.
                if(password != null && HashDeriveBytes.GetStringLength<string>(password, 'Ϛ', 'ω') == 0) {
                    store = NativeSecurity.PFXImportCertStore(&pfxBlob, (string)null, flags);
                } else {
                    store = NativeSecurity.PFXImportCertStore(&pfxBlob, password, 32u | flags);
                }
            }
            // Only the result of the retry decides the outcome here; the first call's handle has
            // already been overwritten.
            if(As2Message.HandlesEqual(store, IntPtr.Zero, 52, 101)) {
                // The error text is fetched after the last import attempt, so it describes the
                // retry rather than the first call.
                object obj = ContextHelper.JoinStrings<string, string>("Cannot open certificate store: ", NativeInterop.GetLastErrorText(), 'ʂ', 'ˋ');
                throw new NSSystemException(obj as string);
            }
            return store;
        }

        internal static string OidToName(string oid)
        {
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549", 489, 'ǐ')) {
                return "RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1", 6, '?')) {
                return "PKCS";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.2", 776, '̱')) {
                return "RSA_HASH";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.3", 669, 'ʤ')) {
                return "RSA_ENCRYPT";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.1", 677, 'ʜ')) {
                return "PKCS_1";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.2", 503, 'ǎ')) {
                return "PKCS_2";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.3", 394, 'Ƴ')) {
                return "PKCS_3";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.4", 982, 'ϯ')) {
                return "PKCS_4";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.5", 727, 'ˮ')) {
                return "PKCS_5";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.6", 925, 'Τ')) {
                return "PKCS_6";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.7", 216, 'á')) {
                return "PKCS_7";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.8", 794, '̣')) {
                return "PKCS_8";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9", 791, '̮')) {
                return "PKCS_9";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.10", 808, '̑')) {
                return "PKCS_10";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.12", 794, '̣')) {
                return "PKCS_12";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.2.2", 513, 'ȸ')) {
                return "RSA_MD2";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.2.4", 261, 'ļ')) {
                return "RSA_MD4";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.2.5", 675, 'ʚ')) {
                return "RSA_MD5";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.1.1", 500, 'Ǎ')) {
                return "RSA_RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.1.2", 135, '¾')) {
                return "RSA_MD2RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.1.3", 554, 'ȓ')) {
                return "RSA_MD4RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.1.4", 456, 'Ǳ')) {
                return "RSA_MD5RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.1.5", 241, 'È')) {
                return "RSA_SHA1RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.1.6", 391, 'ƾ')) {
                return "RSA_SETOAEP_RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.1.11", 90, 'c')) {
                return "RSA_SHA256RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.1.12", 136, '±')) {
                return "RSA_SHA384RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.1.13", 796, '̥')) {
                return "RSA_SHA512RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.1.14", 941, 'Δ')) {
                return "RSA_SHA224RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.3.1", 789, '̬')) {
                return "RSA_DH";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.7.1", 243, 'Ê')) {
                return "RSA_data";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.7.2", 154, '£')) {
                return "RSA_signedData";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.7.3", 408, 'ơ')) {
                return "RSA_envelopedData";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.7.4", 672, 'ʙ')) {
                return "RSA_signEnvData";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.7.5", 887, '͎')) {
                return "RSA_digestedData";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.7.6", 596, 'ɭ')) {
                return "RSA_encryptedData";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9.1", 592, 'ɩ')) {
                return "RSA_emailAddr";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9.2", 417, 'Ƙ')) {
                return "RSA_unstructName";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9.3", 419, 'ƚ')) {
                return "RSA_contentType";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9.4", 371, 'Ŋ')) {
                return "RSA_messageDigest";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9.5", 516, 'Ƚ')) {
                return "RSA_signingTime";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9.6", 746, '˓')) {
                return "RSA_counterSign";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9.7", 316, 'ą')) {
                return "RSA_challengePwd";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9.8", 739, '˚')) {
                return "RSA_unstructAddr";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9.9", 206, '÷')) {
                return "RSA_extCertAttrs";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9.15", 751, '˖')) {
                return "RSA_SMIMECapabilities";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.1.9.15.1", 222, 'ç')) {
                return "RSA_preferSignedData";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.3.2", 541, 'Ȥ')) {
                return "RSA_RC2CBC";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.3.4", 1008, 'ω')) {
                return "RSA_RC4";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.3.7", 1007, 'ϖ')) {
                return "RSA_DES_EDE3_CBC";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.113549.3.9", 435, 'Ɗ')) {
                return "RSA_RC5_CBCPad";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.10046", 697, 'ʀ')) {
                return "ANSI_x942";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.10046.2.1", 502, 'Ǐ')) {
                return "ANSI_x942_DH";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.10040", 512, 'ȹ')) {
                return "X957";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.10040.4.1", 953, '\u0380')) {
                return "X957_DSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.2.840.10040.4.3", 32, '\u0019')) {
                return "DATA_STRUCTURE";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "2.5", 789, '̬')) {
                return "DS";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "2.5.8", 384, 'ƹ')) {
                return "DSALG";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "2.5.8.1", 578, 'ɻ')) {
                return "DSALG_CRPT";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "2.5.8.2", 540, 'ȥ')) {
                return "DSALG_HASH";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "2.5.8.3", 730, 'ˣ')) {
                return "DSALG_SIGN";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "2.5.8.1.1", 477, 'Ǥ')) {
                return "DSALG_RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14", 193, 'ø')) {
                return "OIW";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2", 483, 'ǚ')) {
                return "OIWSEC";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.2", 771, '̺')) {
                return "OIWSEC_md4RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.3", 831, '̆')) {
                return "OIWSEC_md5RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.4", 122, 'C')) {
                return "OIWSEC_md4RSA2";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.6", 928, 'Ι')) {
                return "OIWSEC_desECB";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.7", 865, '͘')) {
                return "OIWSEC_desCBC";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.8", 197, 'ü')) {
                return "OIWSEC_desOFB";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.9", 944, 'Ή')) {
                return "OIWSEC_desCFB";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.10", 868, '͝')) {
                return "OIWSEC_desMAC";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.11", 255, 'Æ')) {
                return "OIWSEC_rsaSign";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.12", 129, '¸')) {
                return "OIWSEC_dsa";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.13", 642, 'ʻ')) {
                return "OIWSEC_shaDSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.14", 832, '\u0379')) {
                return "OIWSEC_mdc2RSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.15", 139, '²')) {
                return "OIWSEC_shaRSA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.16", 525, 'ȴ')) {
                return "OIWSEC_dhCommMod";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.17", 184, '\u0081')) {
                return "OIWSEC_desEDE";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.18", 363, 'Œ')) {
                return "OIWSEC_sha";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.19", 937, 'ΐ')) {
                return "OIWSEC_mdc2";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.20", 255, 'Æ')) {
                return "OIWSEC_dsaComm";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.21", 956, '΅')) {
                return "OIWSEC_dsaCommSHA";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.22", 805, '̜')) {
                return "OIWSEC_rsaXchg";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.23", 832, '\u0379')) {
                return "OIWSEC_keyHashSeal";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.24", 480, 'Ǚ')) {
                return "OIWSEC_md2RSASign";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.25", 930, 'Λ')) {
                return "OIWSEC_md5RSASign";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.26", 159, '¦')) {
                return "OIWSEC_sha1";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.27", 957, '΄')) {
                return "OIWSEC_dsaSHA1";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.28", 934, 'Ο')) {
                return "OIWSEC_dsaCommSHA1";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.3.2.29", 831, '̆')) {
                return "OIWSEC_sha1RSASign";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.7.2", 208, 'é')) {
                return "OIWDIR";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.7.2.1", 863, 'ͦ')) {
                return "OIWDIR_CRPT";
            }
            if(ConnectorBase.AreEqual<string, string>(oid, "1.3.14.7.2.2", 902, 'ο')) {
                return "OIWDIR_HASH";
            }
            // From here comparisons are ordinal, case-sensitive string.Equals calls, so
            // "1.3.14.7.2.2.1" maps to OIWDIR_md2 and is not caught by its parent arc
            // "1.3.14.7.2.2"; a null oid that reaches these calls throws NullReferenceException.
            if(oid.Equals("1.3.14.7.2.3")) {
                return "OIWDIR_SIGN";
            }
            if(oid.Equals("1.3.14.7.2.2.1")) {
                return "OIWDIR_md2";
            }
            if(oid.Equals("1.3.14.7.2.3.1")) {
                return "OIWDIR_md2RSA";
            }
            if(oid.Equals("2.16.840.1.101.2.1")) {
                return "INFOSEC";
            }
            // The INFOSEC entries share the 2.16.840.1.101.2.1.1 arc and differ only in the last
            // number, which runs from 1 to 21 with each value mapped once.
            if(oid.Equals("2.16.840.1.101.2.1.1.1")) {
                return "INFOSEC_sdnsSignature";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.2")) {
                return "INFOSEC_mosaicSignature";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.3")) {
                return "INFOSEC_sdnsConfidentiality";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.4")) {
                return "INFOSEC_mosaicConfidentiality";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.5")) {
                return "INFOSEC_sdnsIntegrity";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.6")) {
                return "INFOSEC_mosaicIntegrity";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.7")) {
                return "INFOSEC_sdnsTokenProtection";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.8")) {
                return "INFOSEC_mosaicTokenProtection";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.9")) {
                return "INFOSEC_sdnsKeyManagement";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.10")) {
                return "INFOSEC_mosaicKeyManagement";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.11")) {
                return "INFOSEC_sdnsKMandSig";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.12")) {
                return "INFOSEC_mosaicKMandSig";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.13")) {
                return "INFOSEC_SuiteASignature";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.14")) {
                return "INFOSEC_SuiteAConfidentiality";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.15")) {
                return "INFOSEC_SuiteAIntegrity";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.16")) {
                return "INFOSEC_SuiteATokenProtection";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.17")) {
                return "INFOSEC_SuiteAKeyManagement";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.18")) {
                return "INFOSEC_SuiteAKMandSig";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.19")) {
                return "INFOSEC_mosaicUpdatedSig";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.20")) {
                return "INFOSEC_mosaicKMandUpdSig";
            }
            if(oid.Equals("2.16.840.1.101.2.1.1.21")) {
                return "INFOSEC_mosaicUpdatedInteg";
            }
            // The result is therefore either one of the names above or the caller's own string, so
            // a caller sees an unrecognized identifier as the identifier itself.
            return oid;
        }

        /// <summary>
        /// Decides whether value occurs in list, first by a direct lookup and, if that fails, by
        /// rebuilding value item by item around its commas and searching list for the rebuilt text.
        /// </summary>
        internal static bool IsInCommaList(string value, string list)
        {
            // A non-negative result from this first lookup returns true at once, so value is
            // rebuilt only when that lookup gives a negative result.
            if(StringIndexer.b<string, string>(list, value, 703, 664) >= 0) {
                return true;
            }
            StringBuilder builder = new StringBuilder();
            // position counts the characters handed on for the current item and is reset to zero
            // at every unquoted comma; quoted flips at each double quote so commas inside quotes
            // stay part of an item.
            int position = 0;
            bool quoted = false;
            int index = 0;
            // Walks value one character at a time, from index 0 to the length reported for value.
            while(index < HashDeriveBytes.GetStringLength<string>(value, 'ƈ', 'ƛ')) {
                char current = CheckLicense.CharAt<string>(value, index, '\'', 19);
                // Spaces are skipped only while position is zero, that is, at the start of value
                // and right after an unquoted comma, while spaces inside an item are kept; for
                // value "a,  b", a goes to CertMgrLib.A at position 0, the comma resets position
                // and passes ", " to As2profileGetSelf.u, both spaces are skipped, and b goes in
                // at position 0 again.
                if(position != 0 || current != ' ') {
                    if(!quoted && current == ',') {
                        position = 0;
                        As2profileGetSelf.u<string, StringBuilder>(builder, 0, ", ", 590, 562);
                    } else {
                        // The quote character is still handed on after toggling; quoted is not
                        // reset at commas, so an unmatched quote turns every later comma into part
                        // of the item.
                        if(current == '"') {
                            quoted = !quoted;
                        }
                        // position++ passes the count before incrementing it, so the first
                        // character of each item is handed over with position 0.
                        CertMgrLib.A<StringBuilder>(builder, position++, current, 'ɏ', 544);
                    }
                }
                index++;
            }
            // string.IndexOf(string) is a culture-sensitive, case-sensitive substring search, so a
            // match anywhere in list counts; if every character was skipped, as with a value of
            // only spaces, the builder is empty, IndexOf returns 0 and the result is true.
            return list.IndexOf(builder.ToString()) >= 0;
        }
    }
}
