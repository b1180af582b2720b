/*
 * Reads fields of native certificate contexts and turns them into display strings, manages
 * certificates in native stores, normalizes distinguished names, and maps object identifiers and
 * algorithm names to names or numbers. Each field getter takes a handle, gets a CERT_CONTEXT or
 * CERT_EXTENSION pointer from it and reads the native structure directly. Most certificate getters
 * return an empty string or zero when the context or its info block is missing. The signature and
 * public key getters pass the raw OID through MapOidToName, and the validity getters format
 * FILETIME values with the shared DateFormat. ParseNameValuePairs drives the private ReadToken
 * tokenizer and gives back its input whenever parsing fails, while the store helpers throw
 * NSSystemException carrying the last native error.
 */
namespace zalvodor {
    using nsoftware.Sys.Internal.Public;
    using System;
    using System.Collections;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Helpers for reading certificate fields and working with certificate stores.
    /// </summary>
    internal sealed partial class CertificateHelpers
    {
        /// <summary>
        /// Format string with six positional slots: a two-digit number, a free-form value, a
        /// four-digit number, then three two-digit numbers joined by colons. FormatFileTime fills
        /// the slots for both GetValidFrom and GetValidTo, so changing it changes the text of both
        /// dates.
        /// </summary>
        internal const string DateFormat = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";

        /// <summary>
        /// Gets the signature algorithm of the specified certificate.
        /// </summary>
        /// <param name="certHandle">Handle to the certificate context.</param>
        /// <returns>Signature algorithm name, or an empty string.</returns>
        internal static unsafe string GetSignatureAlgorithm(IntPtr certHandle)
        {
            // Both the context pointer and its pCertInfo are checked before any field is read; a
            // missing one yields "" instead of a null dereference.
            CERT_CONTEXT* certContext = (CERT_CONTEXT*)KEYBLOB.r(certHandle, 783, '̧');
            if (certContext == null || (*certContext).pCertInfo == null)
            {
                return "";
            }
            // pszObjId is read as a null-terminated 8-bit string and handed to MapOidToName, so
            // "1.2.840.113549.1.1.11" comes back as "RSA_SHA256RSA", while an identifier with no
            // entry comes back as the dotted text itself.
            return MapOidToName(new string((sbyte*)(*(*certContext).pCertInfo).SignatureAlgorithm.pszObjId));
        }

        /// <summary>
        /// Gets the certificate version, V1, V2 or V3.
        /// </summary>
        /// <param name="certHandle">Handle to the certificate context.</param>
        /// <returns>X509 certificate version</returns>
        internal static unsafe string GetVersion(IntPtr certHandle)
        {
            CERT_CONTEXT* certContext = (CERT_CONTEXT*)KEYBLOB.r(certHandle, 548, 'Ȍ');
            if (certContext == null || (*certContext).pCertInfo == null)
            {
                return "";
            }
            // dwVersion is zero-based: 0 gives "V1", 1 gives "V2" and 2 gives "V3".
            switch ((*(*certContext).pCertInfo).dwVersion)
            {
                case 0:
                    return "V1";

                case 1:
                    return "V2";

                case 2:
                    return "V3";
            }
            // Any other value falls through to its decimal text, for example 3 gives "3", so a
            // readable certificate never produces an empty version.
            return (*(*certContext).pCertInfo).dwVersion.ToString();
        }

        /// <summary>
        /// Return the specified certificate's public key algorithm.
        /// </summary>
        /// <param name="certHandle">Handle to the certificate context.</param>
        /// <returns>Public key algorithm</returns>
        internal static unsafe string GetPublicKeyAlgorithm(IntPtr certHandle)
        {
            CERT_CONTEXT* certContext = (CERT_CONTEXT*)KEYBLOB.r(certHandle, 206, 'æ');
            if (certContext == null || (*certContext).pCertInfo == null)
            {
                return "";
            }
            // Same mapping as GetSignatureAlgorithm, but applied to the algorithm inside
            // SubjectPublicKeyInfo; for "1.2.840.10045.2.1" the result is "IdEcPublicKey".
            return MapOidToName(new string((sbyte*)(*(*certContext).pCertInfo).SubjectPublicKeyInfo.Algorithm.pszObjId));
        }

        /// <summary>
        /// Returns the date from which the specified certificate is valid.
        /// </summary>
        /// <param name="certHandle">Handle to the certificate context.</param>
        /// <returns>The formatted start of the validity period</returns>
        internal static unsafe string GetValidFrom(IntPtr certHandle)
        {
            CERT_CONTEXT* certContext = (CERT_CONTEXT*)KEYBLOB.r(certHandle, 176, '\u0098');
            if (certContext == null || (*certContext).pCertInfo == null)
            {
                return "";
            }
            // NotBefore is passed as the raw FILETIME; the layout of the resulting text comes
            // entirely from DateFormat.
            return Win32Platform.FormatFileTime((*(*certContext).pCertInfo).NotBefore, DateFormat);
        }

        /// <summary>
        /// Returns the date on which the specified certificate expires.
        /// </summary>
        /// <param name="certHandle">Handle to the certificate context.</param>
        /// <returns>The formatted end of the validity period</returns>
        internal static unsafe string GetValidTo(IntPtr certHandle)
        {
            CERT_CONTEXT* certContext = (CERT_CONTEXT*)KEYBLOB.r(certHandle, 390, 'Ʈ');
            if (certContext == null || (*certContext).pCertInfo == null)
            {
                return "";
            }
            // Mirror of GetValidFrom using NotAfter; sharing DateFormat keeps both ends of the
            // validity period in the same layout.
            return Win32Platform.FormatFileTime((*(*certContext).pCertInfo).NotAfter, DateFormat);
        }

        /// <summary>
        /// Adds the specified certificate to the specified certificate store.
        /// </summary>
        /// <param name="store">Handle to the certificate store.</param>
        /// <param name="certHandle">Handle to the certificate context.</param>
        /// <param name="dispositionMode">Specifies what to do when a matching certificate is already in the store.</param>
        internal static unsafe void AddToStore(IntPtr store, IntPtr certHandle, int dispositionMode)
        {
            CERT_CONTEXT* certContext = (CERT_CONTEXT*)KEYBLOB.r(certHandle, 85, '}');
            // dispositionMode reaches the native call unchanged, so the handling of a certificate
            // already in the store is decided there; the final null means no pointer to the stored
            // copy is requested back.
            if (!NativeSecurityApi.CertAddCertificateContextToStore(store, certContext, dispositionMode, null))
            {
                // GetLastErrorCode is evaluated as the argument of FormatErrorMessage right after
                // the failed add, before any other native call can replace the last error.
                throw new NSSystemException("Can't add certificate to store: " + NativeMethods.FormatErrorMessage(NativeMethods.GetLastErrorCode()));
            }
        }

        /// <summary>
        /// Reads the next token of a distinguished name and removes it from the text.
        /// </summary>
        private static string ReadToken(ref string text)
        {
            string token;
            text = CryptBlobHolder.TrimString(text, 146, 164);
            // Empty remaining text returns null, which ParseNameValuePairs uses to detect the end
            // of input.
            if (CSystemCrypto.ComputeLength(text, 120, 91) == 0)
            {
                return null;
            }
            // '=' and ',' are returned as one-character tokens of their own, so the caller can
            // check the separator between a name and its value and between two pairs.
            if ((CSystemException.GetCharAt(text, 0, 952, 'ϝ') == '=') || (CSystemException.GetCharAt(text, 0, 951, 'ϒ') == ','))
            {
                token = CryptBlobHolder.SubstringOf(text, 0, 1, 833, '̯');
                text = IpAddressHelper.u(text, 1, 362, 313);
                return token;
            }
            // A token that starts with a quote runs to the closing quote, and the returned token
            // keeps both quote marks.
            if (CSystemException.GetCharAt(text, 0, 93, '8') == '"')
            {
                for (int index = 1; index < CSystemCrypto.ComputeLength(text, 896, 931); index++)
                {
                    // A backslash skips the character after it, so an escaped quote inside the
                    // quoted part does not end the token.
                    if (CSystemException.GetCharAt(text, index, 689, '˔') == '\\')
                    {
                        index++;
                        continue;
                    }
                    if (CSystemException.GetCharAt(text, index, 16, 'u') == '"')
                    {
                        token = CryptBlobHolder.SubstringOf(text, 0, index + 1, 173, 'Ã');
                        text = IpAddressHelper.u(text, index + 1, 72, 27);
                        return token;
                    }
                }
                // An unterminated quote returns null and leaves text as it was on entry to this
                // branch.
                return null;
            }
            // Plain tokens end just before the next unescaped ',' or '='; for "CN=host1" the token
            // is "CN" and text becomes "=host1".
            for (int index = 0; index < text.Length; index++)
            {
                // The escaped character stays in the token together with its backslash: "a\,b=c"
                // gives the token "a\,b" and leaves "=c".
                if (CSystemException.GetCharAt(text, index, 461, 'ƨ') == '\\')
                {
                    index++;
                    continue;
                }
                if ((CSystemException.GetCharAt(text, index, 324, 'ġ') == ',') || (CSystemException.GetCharAt(text, index, 832, '̥') == '='))
                {
                    token = text.Substring(0, index);
                    text = text.Substring(index);
                    return token;
                }
            }
            // With no separator left the whole rest is one token and text becomes empty, so the
            // next call returns null.
            token = text;
            text = "";
            return token;
        }

        /// <summary>
        /// Normalizes a distinguished name by sorting its name=value pairs.
        /// Returns the input unchanged when it cannot be parsed.
        /// </summary>
        /// <param name="value">Distinguished name to normalize.</param>
        /// <returns>The normalized distinguished name.</returns>
        internal static string ParseNameValuePairs(string value)
        {
            // The result is built only after the whole input has been parsed and sorted; every
            // early exit returns the original value instead.
            string result = "";
            try
            {
                ArrayList names = new ArrayList();
                ArrayList values = new ArrayList();
                string remaining = value;
                // Each pass expects a name, "=", a value, then "," or the end of input; "CN=host1,
                // O=Example" yields names [CN, O] and values [host1, Example].
                while (CSystemCrypto.ComputeLength(remaining, 769, 802) > 0)
                {
                    string name = ReadToken(ref remaining);
                    // The token after the name is checked against "="; when that check succeeds,
                    // parsing stops and the caller gets the input back unchanged.
                    if (AdapterInfo.p(ReadToken(ref remaining), "=", 'ß', '\u008A'))
                    {
                        return value;
                    }
                    string item = ReadToken(ref remaining);
                    // names and values are parallel lists: the same index in both always holds one
                    // pair, and every later write moves both entries together.
                    CSystemException.AddAndGetIndex(names, name, 391, 503);
                    CSystemException.AddAndGetIndex(values, item, 143, 255);
                    string separator = ReadToken(ref remaining);
                    // A null separator with empty remaining text means the last pair has been
                    // read, so the loop ends normally.
                    if ((separator == null) && (CSystemCrypto.ComputeLength(remaining, 719, 748) == 0))
                    {
                        break;
                    }
                    // The separator gets the same kind of check against ","; when it succeeds, the
                    // input is returned unparsed.
                    if (AdapterInfo.p(separator, ",", '˥', 'ʰ'))
                    {
                        return value;
                    }
                }
                // Every name "S" is rewritten to "ST" before sorting, so both spellings sort and
                // print as ST.
                for (int index = 0; index < ArrayLengthHelper.CountListItems(names, 206, '¥'); index++)
                {
                    if (SystemNTLM.StringsEqual((string)SystemNTLM.GetListItem(names, index, 'R', 82), "S", 817, '͟'))
                    {
                        NativeSecurityApi.StoreInArrayList(names, index, "ST", 857, 833);
                    }
                }
                // Bubble sort from the end toward outer: after each outer pass the smallest
                // remaining pair sits at index outer. Pairs order by name, and by value when the
                // names compare equal, as CompareInstance decides.
                for (int outer = 0; outer < ArrayLengthHelper.CountListItems(names, 581, 'Ȯ'); outer++)
                {
                    for (int inner = ArrayLengthHelper.CountListItems(names, 88, '3') - 1; inner > outer; inner--)
                    {
                        string previousName = (string)SystemNTLM.GetListItem(names, inner - 1, 'g', 103);
                        string currentName = (string)SystemNTLM.GetListItem(names, inner, '\u0344', 836);
                        string previousValue = (string)SystemNTLM.GetListItem(values, inner - 1, 'Ʈ', 430);
                        string currentValue = (string)SystemNTLM.GetListItem(values, inner, 'Μ', 924);
                        // Example: with names [O, CN] and CompareInstance placing CN before O, the
                        // pair at inner-1 compares greater, so both pairs swap and CN moves to the
                        // front.
                        if ((ContextRegistry.CompareInstance(previousName, currentName, 'ʈ', 741) > 0) || ((ContextRegistry.CompareInstance(previousName, currentName, 'ƚ', 503) == 0) && (ContextRegistry.CompareInstance(previousValue, currentValue, '̄', 873) > 0)))
                        {
                            // All four writes use the copies read above, so no entry is lost when
                            // its slot is overwritten.
                            NativeSecurityApi.StoreInArrayList(names, inner - 1, currentName, 985, 961);
                            NativeSecurityApi.StoreInArrayList(values, inner - 1, currentValue, 944, 936);
                            NativeSecurityApi.StoreInArrayList(names, inner, previousName, 999, 1023);
                            NativeSecurityApi.StoreInArrayList(values, inner, previousValue, 148, 140);
                        }
                    }
                }
                // Pairs are joined as name=value with bare commas and no spaces: the earlier
                // example becomes "CN=host1,O=Example", and quoted values keep their quotes.
                for (int index = 0; index < names.Count; index++)
                {
                    if (result.Length > 0)
                    {
                        result = result + ",";
                    }
                    result = string.Concat(new object[] { result, names[index], "=", values[index] });
                }
            }
            catch (Exception)
            {
                // Any exception during parsing or sorting gives back the original input, so the
                // method returns a string rather than throwing.
                result = value;
            }
            return result;
        }

        /// <summary>
        /// Returns the number of extensions of the specified certificate.
        /// </summary>
        /// <param name="certHandle">Handle to the certificate context.</param>
        /// <returns>Number of certificate extensions.</returns>
        internal static unsafe int GetExtensionCount(IntPtr certHandle)
        {
            CERT_CONTEXT* certContext = (CERT_CONTEXT*)KEYBLOB.r(certHandle, 412, 'ƴ');
            // A missing context or info block gives 0, letting callers loop over extensions
            // without their own null check.
            if ((certContext != null) && ((*certContext).pCertInfo != null))
            {
                // cExtension is an unsigned native count cast to int.
                return (int) (*(*certContext).pCertInfo).cExtension;
            }
            return 0;
        }

        /// <summary>
        /// Returns the object identifier of the specified certificate extension.
        /// </summary>
        /// <param name="extensionHandle">Handle to the certificate extension.</param>
        /// <returns>Returns the extension's object identifier.</returns>
        internal static unsafe string GetExtensionOid(IntPtr extensionHandle)
        {
            CERT_EXTENSION* extension = (CERT_EXTENSION*)KEYBLOB.r(extensionHandle, 981, 'Ͻ');
            // The raw dotted identifier is returned as read from pszObjId; unlike the certificate
            // getters, no MapOidToName step is applied.
            return new string((sbyte*)(*extension).pszObjId);
        }

        /// <summary>
        /// Returns whether the specified certificate extension is marked critical.
        /// </summary>
        /// <param name="extensionHandle">Handle to the certificate extension.</param>
        /// <returns>True if the extension is critical.</returns>
        internal static unsafe bool IsExtensionCritical(IntPtr extensionHandle)
        {
            CERT_EXTENSION* extension = (CERT_EXTENSION*)KEYBLOB.r(extensionHandle, 291, 'ċ');
            // fCritical is returned exactly as stored in the native extension structure.
            return (*extension).fCritical;
        }

        /// <summary>
        /// Deletes every certificate in the store together with its private key container.
        /// </summary>
        /// <param name="store">Handle to the certificate store.</param>
        internal static unsafe void ReleaseCertificates(IntPtr store)
        {
            PropertyBuffer keyInfo;
            CERT_CONTEXT* certContext = null;
            int encodingType = 65537;
            // Each search passes a null previous context, so every pass gets the first certificate
            // still in the store; the loop depends on the delete below removing it and ends when
            // the search returns null.
            while ((certContext = NativeSecurityApi.CertFindCertificateInStore(store, encodingType, 0, 0, IntPtr.Zero, null)) != null)
            {
                // size is reset on every pass because the property call takes it by ref and can
                // change it.
                int size = 512;
                IntPtr provider = IntPtr.Zero;
                // The property is written into the stack buffer keyInfo; only certificates that
                // have it get the CryptAcquireContext call, the rest are just deleted.
                if (NativeSecurityApi.CertGetCertificateContextPropertyBuffer(certContext, 2, &keyInfo, ref size))
                {
                    // keyInfo's fields supply the two strings, the type and the flags, with 16
                    // combined into the flags by bitwise OR.
                    WinSSL.CryptAcquireContext.Invoke(ref provider, new string(keyInfo.J), new string(keyInfo.b), keyInfo.B, keyInfo.N | 16);
                }
                // Deletion follows for every certificate found, whether or not the property step
                // ran.
                NativeSecurityApi.CertDeleteCertificateFromStoreByContext(certContext);
            }
        }

        /// <summary>
        /// Opens a certificate store from PFX data, retrying without a password when an empty one fails.
        /// </summary>
        /// <param name="pfxBlob">PFX data.</param>
        /// <param name="password">Password of the PFX data.</param>
        /// <returns>Handle to the certificate store.</returns>
        internal static unsafe IntPtr OpenCertificateStore(CRYPT_BLOB pfxBlob, string password)
        {
            // The two flag values are tried in array order; the second is used only when the first
            // gives no store.
            uint[] flags = new uint[] { 1, 33 };
            IntPtr store = IntPtr.Zero;
            // The loop stops as soon as a non-zero store handle is obtained or both flags have
            // been tried.
            for (int index = 0; SystemNTLM.CompareHandles(store, IntPtr.Zero, '˄', 699) && (index < flags.Length); index++)
            {
                // pfxBlob is a by-value parameter, so its address stays valid for the whole native
                // call.
                store = NativeSecurityApi.PfxImportCertStore(&pfxBlob, password, flags[index]);
                // A non-null but empty password that fails is retried with a null password under
                // the same flag: "" fails with flag 1, null is tried with flag 1, and only then
                // does flag 33 start again with "".
                if (((password != null) && (CSystemCrypto.ComputeLength(password, 81, 114) == 0)) && SystemNTLM.CompareHandles(store, IntPtr.Zero, 'ΐ', 1007))
                {
                    store = NativeSecurityApi.PfxImportCertStore(&pfxBlob, null, flags[index]);
                }
            }
            // A zero handle here means every attempt failed; the message reports the error left by
            // the last attempt.
            if (SystemNTLM.CompareHandles(store, IntPtr.Zero, '˳', 652))
            {
                throw new NSSystemException("Cannot open certificate store: " + NativeMethods.GetLastErrorMessage());
            }
            return store;
        }

        /// <summary>
        /// Maps an object identifier to its name, or returns the identifier when it is unknown.
        /// </summary>
        internal static string MapOidToName(string oid)
        {
            // Branches are checked in order and the first match returns, so where a literal
            // appears more than once only its first branch can produce the result.
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549", 558, 'Ɂ'))
            {
                return "RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1", 890, '̕'))
            {
                return "PKCS";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.2", 763, 'ʔ'))
            {
                return "RSA_HASH";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.3", 571, 'ɔ'))
            {
                return "RSA_ENCRYPT";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1", 11, 'd'))
            {
                return "PKCS_1";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.2", 753, 'ʞ'))
            {
                return "PKCS_2";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.3", 629, 'Ț'))
            {
                return "PKCS_3";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.4", 439, 'ǘ'))
            {
                return "PKCS_4";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.5", 599, 'ȸ'))
            {
                return "PKCS_5";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.6", 334, 'ġ'))
            {
                return "PKCS_6";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.7", 327, 'Ĩ'))
            {
                return "PKCS_7";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.8", 599, 'ȸ'))
            {
                return "PKCS_8";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9", 620, 'ȃ'))
            {
                return "PKCS_9";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.10", 930, 'ύ'))
            {
                return "PKCS_10";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.12", 199, '¨'))
            {
                return "PKCS_12";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.2", 381, 'Ē'))
            {
                return "RSA_MD2";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.3", 384, 'ǯ'))
            {
                return "RSA_MD4";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.4", 785, ';'))
            {
                return "RSA_MD5";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.1", 423, 'ǈ'))
            {
                return "RSA_RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.2", 583, 'Ȩ'))
            {
                return "RSA_MD2RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.3", 586, 'ȥ'))
            {
                return "RSA_MD4RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.4", 972, 'Σ'))
            {
                return "RSA_MD5RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.5", 280, 'ŷ'))
            {
                return "RSA_SHA1RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.6", 623, 'Ȁ'))
            {
                return "RSA_SETOAEP_RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.11", 271, 'Š'))
            {
                return "RSA_SHA256RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.12", 722, 'ʽ'))
            {
                return "RSA_SHA384RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.13", 58, 'U'))
            {
                return "RSA_SHA512RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.1.14", 392, 'ǧ'))
            {
                return "RSA_SHA224RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.3.1", 1022, 'Α'))
            {
                return "RSA_DH";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.7.1", 1023, 'ΐ'))
            {
                return "RSA_data";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.7.2", 385, 'Ǯ'))
            {
                return "RSA_signedData";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.7.3", 443, 'ǔ'))
            {
                return "RSA_envelopedData";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.7.4", 573, 'ɒ'))
            {
                return "RSA_signEnvData";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.7.5", 297, 'ņ'))
            {
                return "RSA_digestedData";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.7.5", 749, 'ʂ'))
            {
                return "RSA_hashedData";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.7.6", 177, 'Þ'))
            {
                return "RSA_encryptedData";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9.1", 993, 'Ύ'))
            {
                return "RSA_emailAddr";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9.2", 579, 'Ȭ'))
            {
                return "RSA_unstructName";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9.3", 475, 'ƴ'))
            {
                return "RSA_contentType";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9.4", 313, 'Ŗ'))
            {
                return "RSA_messageDigest";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9.5", 130, 'í'))
            {
                return "RSA_signingTime";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9.6", 190, 'Ñ'))
            {
                return "RSA_counterSign";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9.7", 671, '˰'))
            {
                return "RSA_challengePwd";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9.8", 819, '͜'))
            {
                return "RSA_unstructAddr";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9.9", 348, 'ĳ'))
            {
                return "RSA_extCertAttrs";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9.15", 233, '\u0086'))
            {
                return "RSA_SMIMECapabilities";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.1.9.15.1", 139, 'ä'))
            {
                return "RSA_preferSignedData";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.3.2", 478, 'Ʊ'))
            {
                return "RSA_RC2CBC";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.3.4", 703, 'ː'))
            {
                return "RSA_RC4";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.3.7", 409, 'Ƕ'))
            {
                return "RSA_DES_EDE3_CBC";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.113549.3.9", 951, 'Ϙ'))
            {
                return "RSA_RC5_CBCPad";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.10046", 90, '5'))
            {
                return "ANSI_x942";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.10046.2.1", 577, 'Ȯ'))
            {
                return "ANSI_x942_DH";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.10040", 203, '¤'))
            {
                return "X957";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.10040.4.1", 360, 'ć'))
            {
                return "X957_DSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.2.840.10040.4.3", 753, 'ʞ'))
            {
                return "DATA_STRUCTURE";
            }
            if (SystemNTLM.StringsEqual(oid, "2.5", 498, 'Ɲ'))
            {
                return "DS";
            }
            if (SystemNTLM.StringsEqual(oid, "2.5.8", 251, '\u0094'))
            {
                return "DSALG";
            }
            if (SystemNTLM.StringsEqual(oid, "2.5.8.1", 156, 'ó'))
            {
                return "DSALG_CRPT";
            }
            if (SystemNTLM.StringsEqual(oid, "2.5.8.2", 457, 'Ʀ'))
            {
                return "DSALG_HASH";
            }
            if (SystemNTLM.StringsEqual(oid, "2.5.8.3", 551, 'Ɉ'))
            {
                return "DSALG_SIGN";
            }
            if (SystemNTLM.StringsEqual(oid, "2.5.8.1.1", 92, '3'))
            {
                return "DSALG_RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14", 553, 'Ɇ'))
            {
                return "OIW";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2", 711, 'ʨ'))
            {
                return "OIWSEC";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.2", 860, '\u0333'))
            {
                return "OIWSEC_md4RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.3", 828, '\u0353'))
            {
                return "OIWSEC_md5RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.4", 906, 'ϥ'))
            {
                return "OIWSEC_md4RSA2";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.6", 210, '½'))
            {
                return "OIWSEC_desECB";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.7", 292, 'ŋ'))
            {
                return "OIWSEC_desCBC";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.8", 934, 'ω'))
            {
                return "OIWSEC_desOFB";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.9", 491, 'Ƅ'))
            {
                return "OIWSEC_desCFB";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.10", 940, 'σ'))
            {
                return "OIWSEC_desMAC";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.11", 421, 'Ǌ'))
            {
                return "OIWSEC_rsaSign";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.12", 30, 'q'))
            {
                return "OIWSEC_dsa";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.13", 341, 'ĺ'))
            {
                return "OIWSEC_shaDSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.14", 315, 'Ŕ'))
            {
                return "OIWSEC_mdc2RSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.15", 220, '³'))
            {
                return "OIWSEC_shaRSA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.16", 629, 'Ț'))
            {
                return "OIWSEC_dhCommMod";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.17", 163, 'Ì'))
            {
                return "OIWSEC_desEDE";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.18", 181, 'Ú'))
            {
                return "OIWSEC_sha";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.19", 438, 'Ǚ'))
            {
                return "OIWSEC_mdc2";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.20", 715, 'ʤ'))
            {
                return "OIWSEC_dsaComm";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.21", 888, '\u0317'))
            {
                return "OIWSEC_dsaCommSHA";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.22", 500, 'ƛ'))
            {
                return "OIWSEC_rsaXchg";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.23", 983, 'θ'))
            {
                return "OIWSEC_keyHashSeal";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.24", 470, 'ƹ'))
            {
                return "OIWSEC_md2RSASign";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.25", 969, 'Φ'))
            {
                return "OIWSEC_md5RSASign";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.26", 450, 'ƭ'))
            {
                return "OIWSEC_sha1";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.27", 81, '>'))
            {
                return "OIWSEC_dsaSHA1";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.28", 907, 'Ϥ'))
            {
                return "OIWSEC_dsaCommSHA1";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.3.2.29", 815, '\u0340'))
            {
                return "OIWSEC_sha1RSASign";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.7.2", 661, '˺'))
            {
                return "OIWDIR";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.7.2.1", 343, 'ĸ'))
            {
                return "OIWDIR_CRPT";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.7.2.2", 98, '\r'))
            {
                return "OIWDIR_HASH";
            }
            if (SystemNTLM.StringsEqual(oid, "1.3.14.7.2.3", 866, '\u030D'))
            {
                return "OIWDIR_SIGN";
            }
            // From here the comparisons use string.Equals, which is ordinal and case-sensitive and
            // throws NullReferenceException when oid is null.
            if (oid.Equals("1.3.14.7.2.2.1"))
            {
                return "OIWDIR_md2";
            }
            if (oid.Equals("1.3.14.7.2.3.1"))
            {
                return "OIWDIR_md2RSA";
            }
            if (oid.Equals("2.16.840.1.101.2.1"))
            {
                return "INFOSEC";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.1"))
            {
                return "INFOSEC_sdnsSignature";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.2"))
            {
                return "INFOSEC_mosaicSignature";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.3"))
            {
                return "INFOSEC_sdnsConfidentiality";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.4"))
            {
                return "INFOSEC_mosaicConfidentiality";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.5"))
            {
                return "INFOSEC_sdnsIntegrity";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.6"))
            {
                return "INFOSEC_mosaicIntegrity";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.7"))
            {
                return "INFOSEC_sdnsTokenProtection";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.8"))
            {
                return "INFOSEC_mosaicTokenProtection";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.9"))
            {
                return "INFOSEC_sdnsKeyManagement";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.10"))
            {
                return "INFOSEC_mosaicKeyManagement";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.11"))
            {
                return "INFOSEC_sdnsKMandSig";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.12"))
            {
                return "INFOSEC_mosaicKMandSig";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.13"))
            {
                return "INFOSEC_SuiteASignature";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.14"))
            {
                return "INFOSEC_SuiteAConfidentiality";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.15"))
            {
                return "INFOSEC_SuiteAIntegrity";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.16"))
            {
                return "INFOSEC_SuiteATokenProtection";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.17"))
            {
                return "INFOSEC_SuiteAKeyManagement";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.18"))
            {
                return "INFOSEC_SuiteAKMandSig";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.19"))
            {
                return "INFOSEC_mosaicUpdatedSig";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.20"))
            {
                return "INFOSEC_mosaicKMandUpdSig";
            }
            if (oid.Equals("2.16.840.1.101.2.1.1.21"))
            {
                return "INFOSEC_mosaicUpdatedInteg";
            }
            if (oid.Equals("1.2.840.10045.2.1"))
            {
                return "IdEcPublicKey";
            }
            // An identifier with no entry is returned unchanged, so callers always get either a
            // name or the dotted string they passed in.
            return oid;
        }

        /// <summary>
        /// Returns whether the list contains the value, also after the value's separating commas
        /// are normalized to ", " outside of quotes.
        /// </summary>
        /// <param name="value">Value to look for.</param>
        /// <param name="list">Text to search in.</param>
        /// <returns>True if the list contains the value; otherwise, false.</returns>
        internal static bool ListContainsValue(string value, string list)
        {
            char ch;
            // Direct hit first: when the value occurs as given, the method returns true without
            // rebuilding anything.
            if (RasNative.IndexOfString(list, value, 186, 199) >= 0)
            {
                return true;
            }
            StringBuilder builder = new StringBuilder();
            int position = 0;
            // inQuotes flips at each '"', so commas inside a quoted part are copied as ordinary
            // characters.
            bool inQuotes = false;
            for (int index = 0; index < CSystemCrypto.ComputeLength(value, 716, 751); index++)
            {
                ch = CSystemException.GetCharAt(value, index, 650, '˯');
                // position counts the characters written for the current component; while it is 0,
                // spaces are skipped, which drops blanks at the start of each component.
                if ((position == 0) && (ch == ' '))
                {
                    continue;
                }
                // An unquoted comma starts a new component: position goes back to 0 so that
                // component's leading spaces are skipped too.
                if (!inQuotes && (ch == ','))
                {
                    position = 0;
                    CICMPDLL.M(builder, 0, ", ", 'ͪ', '͑');
                    continue;
                }
                if (ch == '"')
                {
                    // The quote character itself is still written below, so quotes stay in the
                    // rebuilt text.
                    inQuotes = !inQuotes;
                }
                Kerberos.t(builder, position++, ch, 171, 'Û');
            }
            // The rebuilt text is searched with string.IndexOf(string), the culture-sensitive
            // overload; no match here returns false.
            return (list.IndexOf(builder.ToString()) >= 0);
        }

        /// <summary>
        /// Maps a CALG_ algorithm name to its numeric algorithm identifier.
        /// </summary>
        internal static bool TryGetAlgorithmId(string name, ref uint algorithmId)
        {
            // The name is passed through TrimString and then NSSystemException.P, and every branch
            // below tests that result, not the raw argument.
            string text = NSSystemException.P(CryptBlobHolder.TrimString(name, 377, 335), 941, 958);
            if (SystemNTLM.StringsEqual(text, "CALG_3DES", 600, 'ȷ'))
            {
                // The first matching name sets algorithmId and returns true; "CALG_AES_256" for
                // example sets 26128.
                algorithmId = 26115;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_3DES_112", 17, '~'))
            {
                algorithmId = 26121;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_AES", 264, 'ŧ'))
            {
                algorithmId = 26129;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_AES_128", 230, '\u0089'))
            {
                algorithmId = 26126;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_AES_192", 742, 'ʉ'))
            {
                algorithmId = 26127;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_AES_256", 741, 'ʊ'))
            {
                algorithmId = 26128;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_AGREEDKEY_ANY", 467, 'Ƽ'))
            {
                algorithmId = 43523;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_CYLINK_MEK", 268, 'ţ'))
            {
                algorithmId = 26124;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_DES", 16, '\u007F'))
            {
                algorithmId = 26113;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_DESX", 677, 'ˊ'))
            {
                algorithmId = 26116;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_DH_EPHEM", 5, 'j'))
            {
                algorithmId = 43522;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_DH_SF", 414, 'Ǳ'))
            {
                algorithmId = 43521;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_DSS_SIGN", 642, '˭'))
            {
                algorithmId = 8704;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_ECDH", 85, ':'))
            {
                algorithmId = 43525;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_ECDH_EPHEM", 477, 'Ʋ'))
            {
                algorithmId = 44550;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_ECDSA", 592, 'ȿ'))
            {
                algorithmId = 8707;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_ECMQV", 127, '\u0010'))
            {
                algorithmId = 40961;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_HASH_REPLACE_OWF", 326, 'ĩ'))
            {
                algorithmId = 32779;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_HUGHES_MD5", 973, '\u03A2'))
            {
                algorithmId = 40963;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_HMAC", 801, '͎'))
            {
                algorithmId = 32777;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_KEA_KEYX", 390, 'ǩ'))
            {
                algorithmId = 43524;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_MAC", 556, 'Ƀ'))
            {
                algorithmId = 32773;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_MD2", 228, '\u008B'))
            {
                algorithmId = 32769;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_MD4", 407, 'Ǹ'))
            {
                algorithmId = 32770;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_MD5", 978, 'ν'))
            {
                algorithmId = 32771;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_NO_SIGN", 860, '̳'))
            {
                algorithmId = 8192;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_OID_INFO_CNG_ONLY", 335, 'Ġ'))
            {
                // The two OID_INFO names map to the two largest uint values, 0xffffffff and
                // 0xfffffffe.
                algorithmId = 0xffffffffu;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_OID_INFO_PARAMETERS", 47, '@'))
            {
                algorithmId = 0xfffffffe;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_PCT1_MASTER", 773, 'ͪ'))
            {
                algorithmId = 19460;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_RC2", 1009, 'Ξ'))
            {
                algorithmId = 26114;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_RC4", 433, 'Ǟ'))
            {
                algorithmId = 26625;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_RC5", 311, 'Ř'))
            {
                algorithmId = 26125;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_RSA_KEYX", 704, 'ʯ'))
            {
                algorithmId = 41984;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_RSA_SIGN", 605, 'Ȳ'))
            {
                algorithmId = 9216;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_SCHANNEL_ENC_KEY", 518, 'ɩ'))
            {
                algorithmId = 19463;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_SCHANNEL_MAC_KEY", 967, 'Ψ'))
            {
                algorithmId = 19459;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_SCHANNEL_MASTER_HASH", 657, '˾'))
            {
                algorithmId = 19458;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_SEAL", 531, 'ɼ'))
            {
                algorithmId = 26626;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_SHA", 391, 'Ǩ'))
            {
                algorithmId = 32772;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_SHA1", 485, 'Ɗ'))
            {
                // CALG_SHA and CALG_SHA1 are aliases here: both set 32772.
                algorithmId = 32772;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_SHA_256", 194, '\u00AD'))
            {
                algorithmId = 32780;
                return true;
            }
            if (SystemNTLM.StringsEqual(text, "CALG_SHA_384", 55, 'X'))
            {
                algorithmId = 32781;
                return true;
            }
            // From here the comparisons use string.Equals, which is ordinal and case-sensitive.
            if (text.Equals("CALG_SHA_512"))
            {
                algorithmId = 32782;
                return true;
            }
            if (text.Equals("CALG_SKIPJACK"))
            {
                algorithmId = 26122;
                return true;
            }
            if (text.Equals("CALG_SSL2_MASTER"))
            {
                algorithmId = 19461;
                return true;
            }
            if (text.Equals("CALG_SSL3_MASTER"))
            {
                algorithmId = 19457;
                return true;
            }
            if (text.Equals("CALG_SSL3_SHAMD5"))
            {
                algorithmId = 32776;
                return true;
            }
            if (text.Equals("CALG_TEK"))
            {
                algorithmId = 26123;
                return true;
            }
            if (text.Equals("CALG_TLS1_MASTER"))
            {
                algorithmId = 19462;
                return true;
            }
            if (text.Equals("CALG_TLS1PRF"))
            {
                algorithmId = 32778;
                return true;
            }
            // No match returns false and leaves algorithmId as the caller passed it in.
            return false;
        }

        /// <summary>
        /// Joins two values into one string.
        /// </summary>
        internal static string JoinValues<T0, T1>(T0 first, T1 second, int check, short checkKey)
        {
            // Both arguments box to object and go through string.Concat(object, object), which
            // treats null as empty: ("a", 5) gives "a5" and (null, 5) gives "5".
            return string.Concat(first, second);
        }

        /// <summary>
        /// Converts a short value to network byte order.
        /// </summary>
        internal static short ToNetworkShort(short value, int check, int checkKey)
        {
            // On a little-endian host the two bytes swap, so 0x0102 becomes 0x0201; on a
            // big-endian host the value comes back unchanged.
            return IPAddress.HostToNetworkOrder(value);
        }
    }
}
