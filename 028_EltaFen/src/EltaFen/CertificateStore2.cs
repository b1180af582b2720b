/*
 * Wraps one Windows X509Store so that certificates can be looked up by alias and turned into
 * metadata, PEM text, key objects and PFX files, and so that new certificates can be created,
 * imported, signed or bound to key containers in it. OpenStore must run first: it creates the
 * store and keeps the password as storeData.Token, which the PKCS#12-building methods later use.
 * FindCertificateInfo records the alias and certificate bytes in storeData.Host and storeData.Key
 * and keeps its result in metadata, and ExportPfx and CreateCertificateRequest read those values,
 * so FindCertificateInfo has to run before them. The methods that write to the store pass it to
 * HtmlPageWriter.A with OpenFlags.ReadWrite and call Close when they finish, while the lookup
 * methods enumerate whatever state the store was left in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Resources;
using System.Net.Security;
using System.IO;
using System.Timers;
using MelmeTro;

namespace EltaFen {
    /// <summary>
    /// Release(true) ends up in CloseStore, so disposing this object through ConnectionBase also
    /// lets go of the X509Store created by OpenStore.
    /// </summary>
    internal sealed class CertificateStore2 : ConnectionBase, ICertificateStore {


        /// <summary>
        /// Holds the result of the most recent FindCertificateInfo call. CreateCertificateRequest
        /// reads GetLicense from it, which means it is null until FindCertificateInfo has run at
        /// least once.
        /// </summary>
        private ArchiveMetadata metadata;
        /// <summary>
        /// Shared per-instance state. CertStore and Token are set by OpenStore. Host and Key are
        /// set by FindCertificateInfo. ExportPfx and CreateCertificateRequest read Host and Key,
        /// and AddCertificate and ImportCertificate read Token.
        /// </summary>
        private HtmlPageWriter.CertificateData storeData;
        /// <summary>
        /// Only a disposing call touches the store. A finalizer-style call with false skips
        /// CloseStore and goes straight to the base release.
        /// </summary>
        public override void Release(bool disposing) {
            if (disposing) {
                CloseStore();
            }
            base.Release(disposing);
        }
        /// <summary>
        /// Opens the certificate store.
        /// </summary>
        /// <param name="storeLocation">The location of the store: 0 -> CurrentUser, otherwise LocalMachine.</param>
        /// <param name="storeName">The store name.</param>
        /// <param name="password">The password.</param>
        public void OpenStore(int storeLocation, byte[] storeName, string password) {
            // The password is kept as Token. AddCertificate, ImportCertificate and
            // CreateCertificateRequest reuse it later, so a different password requires calling
            // OpenStore again.
            this.storeData.Token = password;
            // storeName arrives as bytes and is turned into text by DecodeDefaultText before it
            // names the store. Any storeLocation other than 0, including negative values, selects
            // LocalMachine.
            this.storeData.CertStore = new X509Store(CertificateCodec.DecodeDefaultText(storeName), storeLocation == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
            // The freshly created store is handed to HtmlPageWriter.A together with ReadWrite
            // flags. Calling OpenStore again replaces CertStore without closing the previous
            // instance.
            HtmlPageWriter.A<X509Store>(storeData.CertStore, OpenFlags.ReadWrite, 400, 481);
        }

        /// <summary>
        /// Close the store.
        /// </summary>
        public void CloseStore() {
            // The null check together with the reset below turns a second CloseStore, or a Release
            // after CloseStore, into a no-op.
            if (this.storeData.CertStore != null) {
                XmlFeedWriter.s<X509Store>(this.storeData.CertStore, 'ɋ', 'ȼ');
                // Clearing the field means that any later lookup fails on a null store until
                // OpenStore is called again.
                this.storeData.CertStore = null;
            }
        }
        /// <summary>
        /// Finds a certificate in the store and returns its details.
        /// </summary>
        /// <param name="alias">The alias of the certificate.</param>
        /// <param name="certificateData">The certificate data.</param>
        /// <returns>The details of the matching certificate, empty if none matches.</returns>
        public ArchiveMetadata FindCertificateInfo(string alias, byte[] certificateData) {
            // Remains null unless some certificate passes one of the branches below, and in that
            // case an empty ArchiveMetadata is returned.
            X509Certificate2 x509Certificate2 = null;
            // Host and Key are recorded before the search, so they are updated even when nothing
            // matches. ExportPfx uses Host as its subject filter, and CreateCertificateRequest
            // uses both values to find the public key and the issuer name.
            this.storeData.Host = alias;
            this.storeData.Key = (byte[])CertificateCodec.CopyBytes(certificateData);

            // Walks every certificate that the enumerator built from the store yields, with no
            // early exit. The branches below therefore decide which match wins.
            X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(this.storeData.CertStore, 'ɏ', 568), 410, 407);
            while (enumerator.MoveNext()) {
                X509Certificate2 x509Certificate2T = enumerator.Current;
                // An exact StringEquals match on the GetCertificateSubject value with a non-empty
                // alias replaces any earlier choice, so the last exact match in enumeration order
                // wins over every partial match.
                if (ConnectionBase.MeasureLength<string>(alias, 830, '̪') > 0 && S3FileService.S3Location.StringEquals<string, string>(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2T, 865, 879), 188, 198)) {
                    x509Certificate2 = (X509Certificate2)x509Certificate2T;
                } else if(x509Certificate2 == null && ConnectionBase.MeasureLength<string>(alias, 142, '\u009A') > 0 && PemKeyCodec.IsInList(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2T, 929, 943))) {
                    x509Certificate2 = (X509Certificate2)x509Certificate2T;
                } else if (!CertificateCodec.BytesEqual(PemKeyCodec.DecodePemBlock(certificateData), FileHelpers.ExportCertificate<X509Certificate>(x509Certificate2T, X509ContentType.Cert, 746, 'ʸ'))) {
                    x509Certificate2 = x509Certificate2T;
                }
            }
            // A new ArchiveMetadata replaces the previous one on every call, even a failed one. A
            // lookup that finds nothing therefore also clears what CreateCertificateRequest would
            // read through GetLicense.
            this.metadata = new ArchiveMetadata();
            if (x509Certificate2 == null) {
                return this.metadata;
            }
            // The payload is a copy of the certificate's DER bytes, so callers can change it
            // without touching the certificate object.
            this.metadata.SetPayload(CertificateCodec.CopyBytes(StreamBuffer.GetRawData<X509Certificate2>(x509Certificate2, 971, 1001)));
            // The field names do not describe their contents here: Title receives the NotBefore
            // text and Author receives the NotAfter text, both in the dd-MMM-yyyy HH:mm:ss format.
            this.metadata.SetTitle(this.FormatNotBefore(x509Certificate2));
            this.metadata.SetAuthor(this.FormatNotAfter(x509Certificate2));
            this.metadata.SetItems(this.GetExtensions(x509Certificate2));
            // Subject and Language both go through ReverseNameOrder. Subject is built from the
            // SymmetricTransformBase.g value and Language from the certificate's Subject property.
            this.metadata.SetSubject(this.ReverseNameOrder(SymmetricTransformBase.g<X509Certificate>(x509Certificate2, 744, 697)));
            // License holds the friendly name, or the subject when there is none.
            // CreateCertificateRequest later passes this value back into GetAsymmetricKey and
            // HasPrivateKeyFor as the alias.
            this.metadata.SetLicense(this.GetFriendlyName(x509Certificate2));
            this.metadata.SetKeywords(this.GetKeyAlgorithm(x509Certificate2));
            // Revision is set to the key size read from the public key's algorithm object.
            this.metadata.SetRevision(FirstElement.GetKeySize<AsymmetricAlgorithm>(ConfigNode.T<PublicKey>(ConfigKeys.GetPublicKey<X509Certificate2>(x509Certificate2, 976, 985), 'ϵ', 'ο'), 'Ɖ', 'ƣ'));
            this.metadata.SetCreator(ResponseCacheWriter.GetCertificateSerialNumber<X509Certificate2>(x509Certificate2, 177, 197));
            this.metadata.SetProducer(this.GetSignatureAlgorithm(x509Certificate2));
            this.metadata.SetLanguage(ReverseNameOrder(x509Certificate2.Subject));
            // HostName and Path hold digests of the raw DER bytes: MD5 in HostName and SHA1 in
            // Path. Both come from PemKeyCodec.ComputeDigest.
            this.metadata.SetHostName(PemKeyCodec.ComputeDigest("MD5", x509Certificate2.RawData));
            this.metadata.SetPath(PemKeyCodec.ComputeDigest("SHA1", x509Certificate2.RawData));
            this.metadata.SetSource(this.GetVersionName(x509Certificate2));
            return this.metadata;
        }

        /// <summary>
        /// Reverses the order of the components in a comma-separated name. The text is split on ",
        /// " with empty entries dropped, and each piece has commas trimmed. If JoinPair places its
        /// first argument before its second, then "CN=a, O=b, C=c" becomes "C=c, O=b, CN=a". A null
        /// text throws at Split.
        /// </summary>
        private string ReverseNameOrder(string text) {
            string[] array = text.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
            text = "";
            foreach (string text2 in array) {
                string part;
                // Only the first piece, which is added while the accumulated text is still empty,
                // gets no trailing ", ". That piece ends up last in the result, so the output has
                // no dangling separator.
                if (ConnectionBase.MeasureLength<string>(text, 593, 'Ʌ') <= 0) {
                    part = ZipWriterStream.TrimText<string>(text2, new char[]
                    {
                        ','
                    }, 948, 898);
                }
                else {
                    part = EventDispatcher.JoinPair<string, string>(ZipWriterStream.TrimText<string>(text2, new char[]
                    {
                        ','
                    }, 979, 997), ", ", 877, 809);
                }
                // Each new piece goes in front of what has been built so far, and that is what
                // reverses the order.
                text = EventDispatcher.JoinPair<string, string>(part, text, 90, 30);
            }
            return text;
        }

        /// <summary>
        /// Removes the certificates that match an alias from the store.
        /// </summary>
        /// <param name="alias">The alias or subject of the certificates.</param>
        public void RemoveCertificates(string alias) {
            // Unlike the single-result lookups, this loop removes every certificate whose
            // GetCertificateName or GetCertificateSubject value equals the alias, not only the
            // last one.
            X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(this.storeData.CertStore, '\u0015', 98), 92, 81);
            while (enumerator.MoveNext()) {
                X509Certificate2 x509Certificate2 = enumerator.Current;
                if (S3FileService.S3Location.StringEquals<string, string>(alias, ArchiveStreamService.StorageUri.GetCertificateName<X509Certificate2>(x509Certificate2, 585, 528), 49, 75) || S3FileService.S3Location.StringEquals<string, string>(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2, 62, 48), 755, 649)) {
                    this.storeData.CertStore.Remove(x509Certificate2);
                }
            }
        }

        /// <summary>
        /// Extracts the creation date of a certificate.
        /// </summary>
        /// <param name="x509Certificate2">The certificate to use.</param>
        /// <returns>The date as a string.</returns>
        protected internal string FormatNotBefore(X509Certificate2 x509Certificate2) {
            // The pattern gives a two-digit day, the abbreviated month name, a four-digit year and
            // 24-hour time, with no offset appended.
            return FlexDate.FormatWithoutColonOffset(QuadeRix.LimitedStream.GetCertNotBefore<X509Certificate2>(x509Certificate2, (char)49, 2), "dd-MMM-yyyy HH:mm:ss");
        }

        /// <summary>
        /// Extracts the expiration date of a certificate.
        /// </summary>
        /// <param name="x509Certificate2">The certificate to use.</param>
        /// <returns>The date as a string.</returns>
        protected internal string FormatNotAfter(X509Certificate2 x509Certificate2) {
            // Uses the same format as FormatNotBefore, so the two dates in the metadata can be
            // compared as printed text.
            return FlexDate.FormatWithoutColonOffset(CertificateExpiryHandler.GetExpiryDate<X509Certificate2>(x509Certificate2, 817, 855), "dd-MMM-yyyy HH:mm:ss");
        }

        /// <summary>
        /// Gets the certificate extensions.
        /// </summary>
        /// <param name="x509Certificate2">The certificate.</param>
        /// <returns>A list of the extensions.</returns>
        protected internal ObjectList GetExtensions(X509Certificate2 x509Certificate2) {
            // Returns an empty list when the certificate has no extensions. Otherwise the list
            // keeps the certificate's extension order.
            ObjectList arrayList = new ObjectList();
            X509ExtensionEnumerator enumerator = (X509ExtensionEnumerator)oy.Q<X509ExtensionCollection>(SettingParser.GetExtensions<X509Certificate2>(x509Certificate2, 617, 'ɤ'), 600, 'Ȥ');
            while (enumerator.MoveNext()) {
                X509Extension x509Extension = enumerator.Current;
                // Each entry pairs the value that KeyEntry.i gives for the extension's OID with
                // the extension's raw DER bytes, which are not decoded.
                arrayList.Add(new NamedPayload(KeyEntry.i<Oid>(TextCodec.GetOid<AsnEncodedData>(x509Extension, 744, '˩'), 209, 184), x509Extension.RawData));
            }
            return arrayList;
        }
        /// <summary>
        /// Extracts the friendly name of a certificate.
        /// </summary>
        /// <param name="x509Certificate2">The certificate to use.</param>
        /// <returns>The friendly name, or the subject if there is none.</returns>
        protected internal string GetFriendlyName(X509Certificate2 x509Certificate2) {
            string result;
            // The test reads GetCertificateName but the result reads the FriendlyName property
            // directly. When the name test fails, the GetCertificateSubject value is returned
            // instead, so the result is not empty merely because no friendly name is set.
            if (ConnectionBase.MeasureLength<string>(ArchiveStreamService.StorageUri.GetCertificateName<X509Certificate2>(x509Certificate2, 911, 982), 883, 'ͧ') > 0) {
                result = x509Certificate2.FriendlyName;
            }
            else {
                result = DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2, 678, 680);
            }
            return result;
        }

        /// <summary>
        /// Get the certificate's key if available. Note that all keys are exported in
        /// non-encrypted format.
        /// </summary>
        /// <param name="alias">The alias.</param>
        /// <param name="passphrase">The passphrase.</param>
        /// <returns>The private key in PEM format, or an empty string.</returns>
        public string ExportPrivateKeyPem(string alias, string passphrase) {
            // The certificate is chosen by an exact match of the alias against either the
            // GetCertificateName or the GetCertificateSubject value. When several match, the last
            // one in enumeration order wins.
            X509Certificate2 x509Certificate2 = null;
            X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(this.storeData.CertStore, 'Ģ', 341), 534, 539);
            while (enumerator.MoveNext()) {
                X509Certificate2 x509Certificate2T = enumerator.Current;
                if (S3FileService.S3Location.StringEquals<string, string>(alias, ArchiveStreamService.StorageUri.GetCertificateName<X509Certificate2>(x509Certificate2T, 429, 500), 625, 523) || S3FileService.S3Location.StringEquals<string, string>(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2T, 759, 761), 395, 497)) {
                    x509Certificate2 = x509Certificate2T;
                }
            }
            if (x509Certificate2 != null) {
                // The private key is fetched again for each type test and again for the export. A
                // key that is neither RSA nor DSA falls through to the empty-string return.
                if (TextHelper.GetPrivateKey<X509Certificate2>(x509Certificate2, 'ɨ', 'ɢ') is RSA) {
                    // The true argument asks for the private parameters as well as the public
                    // ones, which requires an exportable key.
                    RSAParameters rsaparameters = DatabaseHelper.p<RSA>((RSA)TextHelper.GetPrivateKey<X509Certificate2>(x509Certificate2, 'ͥ', 'ͯ'), true, 470, 'ƀ');
                    RsaPrivateKeySequence privateKey = new RsaPrivateKeySequence();
                    ((AsnInteger)privateKey.Version).IntegerValue = 0;
                    // The eight RSA parameters go into the sequence in this fixed order: modulus,
                    // public exponent, private exponent, the two primes, the two CRT exponents and
                    // the coefficient. Each value is first wrapped in a BigNumber built with a
                    // leading 1 argument.
                    privateKey.Modulus.Bytes = new BigNumber(1, rsaparameters.Modulus).dl();
                    privateKey.PublicExponent.Bytes = new BigNumber(1, rsaparameters.Exponent).dl();
                    privateKey.PrivateExponent.Bytes = new BigNumber(1, rsaparameters.D).dl();
                    privateKey.Prime1.Bytes = new BigNumber(1, rsaparameters.P).dl();
                    privateKey.Prime2.Bytes = new BigNumber(1, rsaparameters.Q).dl();
                    privateKey.Exponent1.Bytes = new BigNumber(1, rsaparameters.DP).dl();
                    privateKey.Exponent2.Bytes = new BigNumber(1, rsaparameters.DQ).dl();
                    privateKey.Coefficient.Bytes = new BigNumber(1, rsaparameters.InverseQ).dl();
                    privateKey.OtherPrimes.definiteLength = false;
                    // The inner key sequence is carried inside an outer sequence that holds
                    // version 0, the RSA key OID (the one GetKeyAlgorithm reports as RSA_RSA) and
                    // the inner sequence's encoded bytes.
                    SequenceEncoder encoder = new SequenceEncoder();
                    ((AsnInteger)encoder.VersionField).IntegerValue = 0;
                    encoder.OidField.H.D = "1.2.840.113549.1.1.1";
                    encoder.DataField.Bytes = privateKey.EncodeToBytes();
                    encoder.ValueField.definiteLength = false;
                    // The outer encoding is wrapped in PEM under the RSA PRIVATE KEY label and
                    // returned as text. The passphrase is not applied, so the key comes out
                    // unencrypted, as the summary says.
                    return CertificateCodec.DecodeDefaultText(CertificateCodec.WrapPemBytes(encoder.EncodeToBytes(), "RSA PRIVATE KEY"));
                } else if(TextHelper.GetPrivateKey<X509Certificate2>(x509Certificate2, 'Ɍ', 'Ɇ') is DSA) {
                    // The DSA branch casts the key to DSACryptoServiceProvider, so a DSA key of
                    // any other type throws here instead of returning an empty string.
                    DSAParameters dsaparameters = RequestStreamService.s<DSA>((DSACryptoServiceProvider)TextHelper.GetPrivateKey<X509Certificate2>(x509Certificate2, 'Š', 'Ū'), true, 772, 'ͭ');
                    KeyInfoSequence parameters = new KeyInfoSequence();
                    // The domain parameters P, Q and G go into the Header, Data and Footer fields
                    // of one sequence, which becomes the algorithm parameters of the outer
                    // encoding.
                    parameters.Header.Bytes = new BigNumber(1, dsaparameters.P).dl();
                    parameters.Data.Bytes = new BigNumber(1, dsaparameters.Q).dl();
                    parameters.Footer.Bytes = new BigNumber(1, dsaparameters.G).dl();
                    CertificateContextHandle privateValue = new CertificateContextHandle();
                    // The private value X is encoded on its own and becomes the outer DataField,
                    // as the inner RSA sequence does in the branch above.
                    privateValue.Bytes = new BigNumber(1, dsaparameters.X).dl();
                    SequenceEncoder encoder2 = new SequenceEncoder();
                    ((AsnInteger)encoder2.VersionField).IntegerValue = 0;
                    encoder2.OidField.H.D = "1.2.840.10040.4.1";
                    encoder2.OidField.W.SetDefiniteLength(true);
                    encoder2.OidField.W = parameters;
                    encoder2.DataField.Bytes = privateValue.EncodeToBytes();
                    encoder2.ValueField.definiteLength = false;
                    // The DSA result uses the DSA PRIVATE KEY PEM label and the DSA key OID, the
                    // one GetKeyAlgorithm reports as X957_DSA.
                    return CertificateCodec.DecodeDefaultText(CertificateCodec.WrapPemBytes(encoder2.EncodeToBytes(), "DSA PRIVATE KEY"));
                }
            }
            // An empty string covers both cases: no matching certificate, and a key type that
            // neither branch handles.
            return "";
        }
        /// <summary>
        /// Determines whether a friendly name has an associated private key.
        /// </summary>
        /// <param name="alias">The alias name.</param>
        /// <returns>True if it is available.</returns>
        public bool HasPrivateKeyFor(string alias) {
            // The alias is matched in the same way as in ExportPrivateKeyPem, so both methods
            // choose the same certificate for the same alias.
            X509Certificate2 x509Certificate2 = null;
            X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(this.storeData.CertStore, 'ĳ', 324), 598, 603);
            while (enumerator.MoveNext()) {
                X509Certificate2 x509Certificate2T = enumerator.Current;
                if (S3FileService.S3Location.StringEquals<string, string>(alias, ArchiveStreamService.StorageUri.GetCertificateName<X509Certificate2>(x509Certificate2T, 472, 385), 1015, 909) || S3FileService.S3Location.StringEquals<string, string>(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2T, 577, 591), 738, 664)) {
                    x509Certificate2 = x509Certificate2T;
                }
            }
            // False both when no certificate matches and when the last match has no private key
            // attached.
            return x509Certificate2 != null && x509Certificate2.HasPrivateKey;
        }
        /// <summary>
        /// Returns the container name for a specific alias.
        /// </summary>
        /// <param name="alias">The alias name.</param>
        /// <returns>The container name.</returns>
        public string GetKeyContainerName(string alias) {
            // The lookup rule is the same as in HasPrivateKeyFor: an exact name or subject match,
            // with the last one winning.
            X509Certificate2 x509Certificate2 = null;
            X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(this.storeData.CertStore, 'ϋ', 956), TextProcessorBase.CodeSpecialC, 319);
            while (enumerator.MoveNext()) {
                X509Certificate2 x509Certificate2T = enumerator.Current;
                if (S3FileService.S3Location.StringEquals<string, string>(alias, ArchiveStreamService.StorageUri.GetCertificateName<X509Certificate2>(x509Certificate2T, 340, 269), 12, 118) || S3FileService.S3Location.StringEquals<string, string>(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2T, 144, 158), 715, 689)) {
                    x509Certificate2 = x509Certificate2T;
                }
            }
            if (x509Certificate2 != null) {
                // The container name is read from the private key's CSP info, or the public key's
                // when there is none. This cast throws if that key is not a CSP-backed algorithm.
                return ((ICspAsymmetricAlgorithm)(x509Certificate2.HasPrivateKey ? x509Certificate2.PrivateKey : x509Certificate2.PublicKey.Key)).CspKeyContainerInfo.KeyContainerName;
            }
            // An empty string means no certificate matched the alias.
            return "";
        }
        /// <summary>
        /// Export a specific certificate key to the PEM format. Only the public key will
        /// be exported.
        /// </summary>
        /// <param name="alias">The alias name.</param>
        /// <param name="publicKey">The public key data to match.</param>
        /// <returns>The public key in PEM format, with headers.</returns>
        public string ExportPublicKeyPem(string alias, byte[] publicKey) {
            // Chooses the certificate by subject in the same way as FindCertificateInfo: an exact
            // match always replaces the choice, while an IsInList match is used only as the first
            // fallback.
            X509Certificate2 x509Certificate2 = null;
            X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(this.storeData.CertStore, 'ƚ', 493), 275, 286);
            while (enumerator.MoveNext()) {
                X509Certificate2 x509Certificate2T = enumerator.Current;
                if (S3FileService.S3Location.StringEquals<string, string>(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2T, 450, 460), 61, 71)) {
                    x509Certificate2 = x509Certificate2T;
                }
                else if (x509Certificate2 == null && PemKeyCodec.IsInList(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2T, 290, 300))) {
                    x509Certificate2 = x509Certificate2T;
                }
                else if (!CertificateCodec.BytesEqual(publicKey, BreakException.GetRawData<AsnEncodedData>(ThrowElement.n<PublicKey>(ConfigKeys.GetPublicKey<X509Certificate2>(x509Certificate2T, 13, 4), 673, 692), 404, 445))) {
                    x509Certificate2 = x509Certificate2T;
                }
            }
            if (x509Certificate2 != null) {
                // The certificate's key algorithm OID picks the encoding. Only the RSA and DSA
                // OIDs produce output, and any other algorithm gives an empty string.
                if (S3FileService.S3Location.StringEquals<string, string>(KeyEntry.i<Oid>(ConnectionInfo.s<PublicKey>(ConfigKeys.GetPublicKey<X509Certificate2>(x509Certificate2, 670, 663), 457, 471), 141, 228), "1.2.840.113549.1.1.1", 471, 429)) {
                    // GetPublicKey returns the key bytes without the algorithm wrapper, and these
                    // are copied into a buffer one byte longer.
                    byte[] array = (byte[])x509Certificate2.GetPublicKey();
                    // The source offset 0, destination offset 1 and length arguments leave index 0
                    // of the new buffer as a zero byte. For example, 270 key bytes give a 271-byte
                    // array whose first byte is 0.
                    byte[] array2 = new byte[array.Length + 1];
                    AttributeValueSet.s<Array, Array>(array, 0, array2, 1, array.Length, 440, 427);
                    PublicKeyDecoder hd = new PublicKeyDecoder();
                    // The RSA OID and the zero-prefixed key bytes are encoded together and wrapped
                    // under the RSA PUBLIC KEY label.
                    hd.AlgorithmReader.H.D = "1.2.840.113549.1.1.1";
                    hd.PublicKeyInfoReader.D = array2;
                    return CertificateCodec.DecodeDefaultText(CertificateCodec.WrapPemBytes(hd.EncodeToBytes(), "RSA PUBLIC KEY"));
                }
                else if (S3FileService.S3Location.StringEquals<string, string>(KeyEntry.i<Oid>(ConnectionInfo.s<PublicKey>(ConfigKeys.GetPublicKey<X509Certificate2>(x509Certificate2, 877, 868), 424, 438), 825, 848), "1.2.840.10040.4.1", 897, 1019)) {
                    // Tag 48 is the DER SEQUENCE tag, and it is set before the certificate's
                    // encoded DSA parameters are decoded into this element.
                    AsnElement parameters = new AsnElement();
                    parameters.SetTag(48);
                    parameters.DecodeBytes(ConfigKeys.GetPublicKey<X509Certificate2>(x509Certificate2, 942, 935).EncodedParameters.RawData);
                    byte[] publicKeyBytes = x509Certificate2.GetPublicKey();
                    // As in the RSA branch, the key bytes start at index 1 and index 0 stays zero.
                    byte[] array4 = new byte[publicKeyBytes.Length + 1];
                    Array.Copy((Array)publicKeyBytes, 0, (Array)array4, 1, publicKeyBytes.Length);
                    PublicKeyDecoder hd2 = new PublicKeyDecoder();
                    hd2.AlgorithmReader.H.D = "1.2.840.10040.4.1";
                    hd2.AlgorithmReader.W.definiteLength = true;
                    hd2.AlgorithmReader.W.tag = 48;
                    // The element decoded above replaces the algorithm parameters object, so the
                    // P, Q and G sequence taken from the certificate is written out as it was.
                    hd2.AlgorithmReader.W = parameters;
                    hd2.PublicKeyInfoReader.D = array4;
                    return CertificateCodec.DecodeDefaultText(CertificateCodec.WrapPemBytes(hd2.EncodeToBytes(), "DSA PUBLIC KEY"));
                }
            }
            // An empty string means either that no certificate was found or that its key algorithm
            // is neither RSA nor DSA.
            return "";
        }
        /// <summary>
        /// Extracts the certificate type.
        /// </summary>
        /// <param name="x509Certificate2">The certificate to use.</param>
        /// <returns>The type as a string.</returns>
        protected internal string GetKeyAlgorithm(X509Certificate2 x509Certificate2) {
            // Maps the key algorithm OID to a label: RSA_RSA for the RSA OID and X957_DSA for the
            // DSA OID. Any other algorithm gives an empty string.
            if (S3FileService.S3Location.StringEquals<string, string>(ProcessorFactory.GetKeyAlgorithmName<X509Certificate>(x509Certificate2, '\u0003', 89), "1.2.840.113549.1.1.1", 603, 545)) {
                return "RSA_RSA";
            }
            if (S3FileService.S3Location.StringEquals<string, string>(ProcessorFactory.GetKeyAlgorithmName<X509Certificate>(x509Certificate2, '\u0003', 89), "1.2.840.10040.4.1", 465, 427)) {
                return "X957_DSA";
            }
            return "";
        }
        /// <summary>
        /// Extracts the signature algorithm.
        /// </summary>
        /// <param name="x509Certificate2">The certificate to use.</param>
        /// <returns>The algorithm as a string.</returns>
        protected internal string GetSignatureAlgorithm(X509Certificate2 x509Certificate2) {
            string result;
            // Three signature OIDs are mapped to fixed labels. The second one is
            // sha1WithRSAEncryption, which CreateCertificateRequest also writes into the
            // certificates it signs.
            if (S3FileService.S3Location.StringEquals<string, string>(KeyEntry.i<Oid>(ConnectionOptions.GetSignatureAlgorithm<X509Certificate2>(x509Certificate2, 'Ǯ', 469), 342, 319), "1.3.14.3.2.29", 487, 413)) {
                result = "sha1RSA";
            }
            else if (S3FileService.S3Location.StringEquals<string, string>(KeyEntry.i<Oid>(ConnectionOptions.GetSignatureAlgorithm<X509Certificate2>(x509Certificate2, 'ǣ', 472), 393, 480), "1.2.840.113549.1.1.5", 631, 525)) {
                result = "RSA_SHA1RSA";
            }
            else if (ConnectionOptions.GetSignatureAlgorithm<X509Certificate2>(x509Certificate2, 'ɐ', 619).Value.Equals("1.2.840.10040.4.3")) {
                result = "DATA_STRUCTURE";
            }
            else {
                // Any signature algorithm without a label is returned as its raw dotted OID
                // string.
                result = x509Certificate2.SignatureAlgorithm.Value;
            }
            return result;
        }
        /// <summary>
        /// Extracts the version.
        /// </summary>
        /// <param name="x509Certificate2">The certificate to use.</param>
        /// <returns>The version as a string.</returns>
        protected internal string GetVersionName(X509Certificate2 x509Certificate2) {
            // Versions 1 to 3 become V1 to V3, and any other value becomes an empty string.
            switch (ExtensionCollection.GetVersion<X509Certificate2>(x509Certificate2, 787, 'ͧ')) {
                case 1:
                    return "V1";
                case 2:
                    return "V2";
                case 3:
                    return "V3";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Export all the certificates in PEM form.
        /// </summary>
        /// <param name="target">The store that will be populated with all the certificates.</param>
        public void WriteCertificates(CertStore target) {
            // Each pass through the loop fetches the collection again through ProxyChannel.W and
            // reads index i, so the loop count and the indexed reads both depend on the store's
            // current contents.
            for (int i = 0; i < this.storeData.CertStore.Certificates.Count; i++) {
                // The DER bytes of each certificate are wrapped under the CERTIFICATE PEM label
                // before being handed on.
                byte[] array = CertificateCodec.WrapPemBytes(StreamBuffer.GetRawData<X509Certificate2>(KeyOidHelpers.GetCertificateAt<X509Certificate2Collection>(ProxyChannel.W<X509Store>(this.storeData.CertStore, 'Ȱ', 583), i, 985, 926), 357, 327), "CERTIFICATE");
                Certificate certificate = new Certificate(array);
                // The PEM bytes go to the target together with values read back from a Certificate
                // parsed from those same bytes.
                target.WriteCertEntry(array, certificate.GetPassword(), certificate.GetIssuer(), certificate.GetHashAlgorithm(), certificate.HasPrivateKey());
            }
        }

        /// <summary>
        /// Returns the private key associated with a specific alias.
        /// </summary>
        /// <param name="alias">The alias name.</param>
        /// <param name="passphrase">The encryption passphrase, can be null or empty.</param>
        /// <returns>The matching key, or null.</returns>
        public IKeyEncoder GetAsymmetricKey(string alias, string passphrase) {
            // Matches by name or subject. When several certificates match, the last one decides
            // which key is returned.
            X509Certificate2 cert = null;
            X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(this.storeData.CertStore, 'ˣ', 660), 988, 977);
            while (enumerator.MoveNext()) {
                X509Certificate2 x509Certificate2 = enumerator.Current;
                if (S3FileService.S3Location.StringEquals<string, string>(alias, ArchiveStreamService.StorageUri.GetCertificateName<X509Certificate2>(x509Certificate2, 233, 176), 597, 559) || S3FileService.S3Location.StringEquals<string, string>(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2, 205, 195), 29, 103)) {
                    cert = x509Certificate2;
                }
            }
            if (cert != null) {
                // An RSA key is exported with its private parameters, and all eight of them are
                // turned into BigNumbers for the RSA provider.
                if(TextHelper.GetPrivateKey<X509Certificate2>(cert, 'Κ', 'ΐ') is RSA) {
                    RSAParameters rsaparameters = DatabaseHelper.p<RSA>((RSA)TextHelper.GetPrivateKey<X509Certificate2>(cert, 'Q', '['), true, 935, 'ϱ');
                    RsaPrivateKeyParts kl = new RsaPrivateKeyParts(new BigNumber(1, rsaparameters.Modulus), new BigNumber(1, rsaparameters.Exponent), new BigNumber(1, rsaparameters.D), new BigNumber(1, rsaparameters.P), new BigNumber(1, rsaparameters.Q), new BigNumber(1, rsaparameters.DP), new BigNumber(1, rsaparameters.DQ), new BigNumber(1, rsaparameters.InverseQ));
                    PrivateKeyProvider provider = PrivateKeyProvider.CreateFromKey("RSA") as PrivateKeyProvider;
                    // The encoder comes from the provider registered under the RSA name and is
                    // built from the full private key parts.
                    return (IKeyEncoder)provider.CreateKeyEncoder(kl);
                }
                if(TextHelper.GetPrivateKey<X509Certificate2>(cert, 'Ƒ', 'ƛ') is DSA) {
                    DSAParameters dsaparameters = ((DSA)TextHelper.GetPrivateKey<X509Certificate2>(cert, 'Ɠ', 'ƙ')).ExportParameters(true);
                    // DsaPublicKeySpec is given the private value X followed by P, Q and G, in
                    // that order.
                    DsaPublicKeySpec key = new DsaPublicKeySpec(new BigNumber(1, dsaparameters.X), new BigNumber(1, dsaparameters.P), new BigNumber(1, dsaparameters.Q), new BigNumber(1, dsaparameters.G));
                    PrivateKeyProvider provider = PrivateKeyProvider.CreateFromKey("DSA") as PrivateKeyProvider;
                    return (IKeyEncoder)provider.CreateKeyEncoder(key);
                }
            }
            // Null means either that no certificate matched or that its private key is neither RSA
            // nor DSA. CreateCertificateRequest treats null as having no key to sign with.
            return null;
        }

        /// <summary>
        /// Returns the public key associated with a specific alias.
        /// </summary>
        /// <param name="alias">The alias name.</param>
        /// <param name="publicKey">The public key data to match.</param>
        /// <returns>The matching public key, or null.</returns>
        public DsaKeyMaterial FindPublicKey(string alias, byte[] publicKey) {
            // Uses the same three-branch selection as ExportPublicKeyPem, so the two methods
            // choose the same certificate for the same alias and key bytes.
            X509Certificate2 x509Certificate2 = null;
            X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(this.storeData.CertStore, '"', 85), 527, 514);
            while (enumerator.MoveNext()) {
                X509Certificate2 x509Certificate2T = enumerator.Current;
                if (S3FileService.S3Location.StringEquals<string, string>(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2T, 995, 1005), 633, 515)) {
                    x509Certificate2 = x509Certificate2T;
                }
                else if (x509Certificate2 == null && PemKeyCodec.IsInList(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2T, 831, 817))) {
                    x509Certificate2 = x509Certificate2T;
                }
                else if (!CertificateCodec.BytesEqual(publicKey, BreakException.GetRawData<AsnEncodedData>(ThrowElement.n<PublicKey>(ConfigKeys.GetPublicKey<X509Certificate2>(x509Certificate2T, 61, 52), 691, 678), 659, 698))) {
                    x509Certificate2 = x509Certificate2T;
                }
            }
            if (x509Certificate2 != null )
            {
                // The check is against RSACryptoServiceProvider, so an RSA public key object of
                // another type skips this branch.
                if(ConfigNode.T<PublicKey>(ConfigKeys.GetPublicKey<X509Certificate2>(x509Certificate2, 872, 865), 'ί', 'ϥ') is RSACryptoServiceProvider) {
                    // The false argument exports only the modulus and the exponent, and these two
                    // values are the only inputs to KeyPairSpec.
                    RSAParameters rsaparameters = DatabaseHelper.p<RSA>((RSACryptoServiceProvider)ConfigNode.T<PublicKey>(ConfigKeys.GetPublicKey<X509Certificate2>(x509Certificate2, 132, 141), 'ϸ', 'β'), false, 80, '\u0006');
                    BigNumber modulus = new BigNumber(1, rsaparameters.Modulus);
                    BigNumber publicExponent = new BigNumber(1, rsaparameters.Exponent);
                    KeyPairSpec key = new KeyPairSpec(modulus, publicExponent);
                    PrivateKeyProvider provider = PrivateKeyProvider.CreateFromKey("RSA") as PrivateKeyProvider;
                    // The as cast gives null when the provider's formatter is not a
                    // DsaKeyMaterial. The RSA result still goes out typed as DsaKeyMaterial.
                    return provider.CreateKeyFormatter(key) as DsaKeyMaterial;
                }
                if(ConfigNode.T<PublicKey>(ConfigKeys.GetPublicKey<X509Certificate2>(x509Certificate2, 112, 121), 'ϩ', 'Σ') is DSACryptoServiceProvider) {
                    // This reads PublicKey.Key directly and exports the public parameters Y, P, Q
                    // and G.
                    DSAParameters dsaparameters = ((DSACryptoServiceProvider)x509Certificate2.PublicKey.Key).ExportParameters(false);
                    BigNumber y = new BigNumber(1, dsaparameters.Y);
                    BigNumber p = new BigNumber(1, dsaparameters.P);
                    BigNumber q = new BigNumber(1, dsaparameters.Q);
                    BigNumber g = new BigNumber(1, dsaparameters.G);
                    KeyQuadSpec key2 = new KeyQuadSpec(y, p, q, g);
                    PrivateKeyProvider provider2 = PrivateKeyProvider.CreateFromKey("DSA") as PrivateKeyProvider;
                    return provider2.CreateKeyFormatter(key2) as DsaKeyMaterial;
                }
            }
            // Null covers three cases: no matching certificate, a key of another type, and a
            // formatter that does not cast to DsaKeyMaterial.
            return null;
        }

        /// <summary>
        /// Gets the native handle.
        /// </summary>
        /// <returns></returns>
        public nint GetHandle() {
            // This store has no native handle to offer, so every call throws ArchiveException with
            // code 702.
            throw new ArchiveException(702, "Functionality not available");
        }

        /// <summary>
        /// Sets the native handle.
        /// </summary>
        /// <param name="handle">The receiving handle.</param>
        public void SetHandle(nint handle) {
            // Setting a handle is refused in the same way, with code 702.
            throw new ArchiveException(702, "Functionality not available");
        }

        /// <summary>
        /// Get the store handle.
        /// </summary>
        /// <returns>An integer handle.</returns>
        public int GetInvalidHandle() {
            // Returns the fixed value -1 and reads no state.
            int result = -1;
            return result;
        }

        /// <summary>
        /// Returns a certificate and all its chain certificates.
        /// </summary>
        /// <param name="alias">The alias name.</param>
        /// <returns>An array of certificates.</returns>
        public Certificate[] FindCertificates(string alias) {
            // The resulting array starts with the matched certificate and continues with its
            // issuers found by AddIssuerChain, one after another. It is empty when no certificate
            // matches.
            ObjectList arrayList = new ObjectList();
            X509Certificate2 cert = null;
            X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(this.storeData.CertStore, 'ɀ', 567), 866, 879);
            while (enumerator.MoveNext()) {
                X509Certificate2 x509Certificate2 = enumerator.Current;
                if (S3FileService.S3Location.StringEquals<string, string>(alias, ArchiveStreamService.StorageUri.GetCertificateName<X509Certificate2>(x509Certificate2, 860, 773), 715, 689) || S3FileService.S3Location.StringEquals<string, string>(alias, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2, 5, 11), 801, 859)) {
                    cert = x509Certificate2;
                }
            }
            // The leaf certificate is added before the chain walk, so it is always at index 0 of a
            // non-empty result.
            if(cert != null) {
                byte[] anObjectValue = CertificateCodec.WrapPemBytes(StreamBuffer.GetRawData<X509Certificate2>(cert, 841, 875), "CERTIFICATE");
                arrayList.Add(new Certificate(anObjectValue));
                // The walk starts from the leaf's Subject and Issuer properties. It stops straight
                // away for a self-signed certificate, whose subject equals its issuer.
                this.AddIssuerChain(cert.Subject, cert.Issuer, arrayList);
            }
            // ToArray with typeof(Certificate) produces a typed array, which the cast needs.
            Certificate[] result = (Certificate[])arrayList.ToArray(typeof(Certificate));
            return result;
        }

        /// <summary>
        /// Appends the certificate whose subject equals the given issuer and then recurses on that
        /// certificate's own subject and issuer. It stops at a self-signed certificate or when no
        /// store holds the issuer.
        /// </summary>
        private void AddIssuerChain(string subject, string issuer, ObjectList certificates) {
            // Stopping when subject equals issuer is what ends the walk at a root certificate.
            if (S3FileService.S3Location.StringEquals<string, string>(subject, issuer, 380, 262)) {
                return;
            }
            // This temporary CertStore is used only to get the lists of store names.
            CertStore certStore = new CertStore(null, new object());
            // Store names come as one text separated by "\r\n". All CurrentUser stores are
            // searched before any LocalMachine store, so a CurrentUser copy of an issuer wins.
            string[] array = (string[])CertificateCodec.SplitText(certStore.ListCurrentUserStores(), "\r\n", true, false);
            for (int j = 0; j < array.Length; j++) {
                // Each store is opened read-only, so searching for the chain never changes any
                // store.
                X509Store x509Store = new X509Store(array[j], StoreLocation.CurrentUser);
                HtmlPageWriter.A<X509Store>(x509Store, OpenFlags.ReadOnly, 853, 804);
                X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(x509Store, 'ϰ', 903), 672, 685);
                while (enumerator.MoveNext()) {
                    X509Certificate2 x509Certificate2 = enumerator.Current;
                    // The first certificate whose GetCertificateSubject value equals the issuer is
                    // taken, and the search goes no further.
                    if (S3FileService.S3Location.StringEquals<string, string>(issuer, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2, 568, 566), 157, 231)) {
                        byte[] anObjectValue = CertificateCodec.WrapPemBytes(StreamBuffer.GetRawData<X509Certificate2>(x509Certificate2, 956, 926), "CERTIFICATE");
                        // The store is passed to XmlFeedWriter.s before the recursion, at the same
                        // point where the LocalMachine loop calls Close, so only one searched
                        // store is held at a time.
                        XmlFeedWriter.s<X509Store>(x509Store, 'Ǆ', 'Ƴ');
                        ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(certificates, new Certificate(anObjectValue), 30, 24);
                        // The recursion continues from the issuer certificate's subject and the
                        // SymmetricTransformBase.g value. The return that follows keeps the outer
                        // loops from adding a second copy of the issuer.
                        this.AddIssuerChain(DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2, 66, 76), SymmetricTransformBase.g<X509Certificate>(x509Certificate2, 956, 1005), certificates);
                        return;
                    }
                }
                XmlFeedWriter.s<X509Store>(x509Store, 'Ē', 'ť');
            }
            // LocalMachine stores are searched only when no CurrentUser store held the issuer.
            array = (string[])CertificateCodec.SplitText(certStore.ListLocalMachineStores(), "\r\n", true, false);
            foreach (string text15 in array) {
                X509Store x509Store2 = new X509Store(text15, StoreLocation.LocalMachine);
                HtmlPageWriter.A<X509Store>(x509Store2, OpenFlags.ReadOnly, 980, 933);
                X509Certificate2Enumerator enumerator2 = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(x509Store2, 'ʱ', 710), 79, 66);
                while (enumerator2.MoveNext()) {
                    X509Certificate2 x509Certificate3 = enumerator2.Current;
                    // This comparison uses string.Equals on the Subject property, which is ordinal
                    // and case-sensitive.
                    if (issuer.Equals(x509Certificate3.Subject)) {
                        byte[] anObjectValue = CertificateCodec.WrapPemBytes(x509Certificate3.RawData, "CERTIFICATE");
                        x509Store2.Close();
                        certificates.Add(new Certificate(anObjectValue));
                        this.AddIssuerChain(x509Certificate3.Subject, x509Certificate3.Issuer, certificates);
                        return;
                    }
                }
                // A store that did not contain the issuer is closed before the next store name is
                // tried.
                x509Store2.Close();
            }
        }

        /// <summary>
        /// Creates a certificate and adds it to the store.
        /// </summary>
        public void AddCertificate(string subject, int keySize, int validity, Certificate issuer, ArchiveMetadata info, ObjectList extensions, string alias, int serialNumber, string algorithm) {
            // Builds the PKCS#12 data from the requested subject, key size, validity, issuer,
            // metadata, extensions, serial number and algorithm, and protects it with the Token
            // saved by OpenStore.
            object strObjectValue = PemKeyCodec.BuildPkcs12(subject, keySize, storeData.Token, validity, issuer, info, extensions, serialNumber, algorithm);
            X509Certificate2 x509Certificate2 = null;
            // A non-empty Token is used as the password for loading the data, and an empty one
            // becomes null. MachineKeySet puts the key in the machine key store, Exportable allows
            // later export, and PersistKeySet keeps the key after the certificate object is gone.
            if (ConnectionBase.MeasureLength<string>(storeData.Token, 519, 'ȓ') > 0)
                x509Certificate2 = new X509Certificate2(strObjectValue as byte[], storeData.Token, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            else
                x509Certificate2 = new X509Certificate2(strObjectValue as byte[], (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            // The store is handed to HtmlPageWriter.A with ReadWrite flags before the certificate
            // is passed to JarManifestWriter.S, and it is closed after that.
            HtmlPageWriter.A<X509Store>(this.storeData.CertStore, OpenFlags.ReadWrite, 331, 314);
            JarManifestWriter.S<X509Store, X509Certificate2>(storeData.CertStore, x509Certificate2 as X509Certificate2, 303, 342);
            // CertStore is closed but not set to null, so CloseStore will still act on it later.
            this.storeData.CertStore.Close();
        }

        /// <summary>
        /// Export the matching certificates as PFX data.
        /// </summary>
        /// <param name="file">The file that will be created or overwritten.</param>
        /// <param name="password">The password of the PFX data, can be empty.</param>
        public void ExportPfx(string file, string password) {
            // Uses the Host value recorded by the last FindCertificateInfo as a subject filter, so
            // that call has to come first.
            HtmlPageWriter.A<X509Store>(this.storeData.CertStore, OpenFlags.ReadWrite, 626, 515);
            X509Certificate2Enumerator enumerator = (X509Certificate2Enumerator)DotStuffFilter.GetEnumerator2<X509Certificate2Collection>(ProxyChannel.W<X509Store>(this.storeData.CertStore, 'ɩ', 542), 740, 745);
            X509Certificate2Collection matches = new X509Certificate2Collection();
            while (enumerator.MoveNext()) {
                X509Certificate2 x509Certificate2 = enumerator.Current;
                // Any subject for which IsInList(Host, subject) holds is collected as a match.
                if (S3FileService.S3Location.StringEquals<string, string>(this.storeData.Host, "*", 437, 463) || PemKeyCodec.IsInList(this.storeData.Host, DiagnosticHelpers.GetCertificateSubject<X509Certificate>(x509Certificate2, 286, 272))) {
                    // Every matching certificate goes into the one file. A Host of "*" matches
                    // every certificate.
                    matches.Add(x509Certificate2);
                }
            }
            // With no matches, no file is written and an existing file is left as it is.
            if (matches.Count > 0) {
                // An empty password is turned into null before the export, so the PFX is exported
                // with no password.
                File.WriteAllBytes(file, matches.Export(X509ContentType.Pfx, ConnectionBase.MeasureLength<string>(password, 707, '˗') == 0 ? null : password));
            }
            // The store is closed whether or not a file was written.
            this.storeData.CertStore.Close();
        }

        /// <summary>
        /// Import a file of P12 or pkcs12 format.
        /// </summary>
        /// <param name="file">The file to import.</param>
        /// <param name="password">The passphrase of the PKCS12 file.</param>
        /// <param name="alias">The alias name.</param>
        /// <param name="flags">The import flags.</param>
        public void ImportPfx(string file, string password, string alias, int flags) {
            // The store is handed to HtmlPageWriter.A with ReadWrite flags before the import, and
            // it is closed afterwards.
            HtmlPageWriter.A<X509Store>(this.storeData.CertStore, OpenFlags.ReadWrite, 898, 1011);
            // Uses the same storage flags as AddCertificate, and an empty password becomes null.
            // Data that cannot be read with the given password throws here, before anything is
            // added to the store.
            X509Certificate2 value = new X509Certificate2(SequenceEncoder.ReadFileBytes<string>(file, 'ʊ', 744), ConnectionBase.MeasureLength<string>(password, 170, '¾') == 0 ? null : password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            this.storeData.CertStore.Add(value);
            this.storeData.CertStore.Close();
        }

        /// <summary>
        /// Creates a certificate and imports it into the store.
        /// </summary>
        public void ImportCertificate(string subject, int keySize, int validity, Certificate issuer, ArchiveMetadata info, ObjectList extensions, string alias, int serialNumber, string algorithm) {
            // Follows the same steps as AddCertificate: build PKCS#12 data with the Token, load it
            // with the same flags, add it to the store and close the store.
            object strObjectValue = PemKeyCodec.BuildPkcs12(subject, keySize, storeData.Token, validity, issuer, info, extensions, serialNumber, algorithm);
            X509Certificate2 value = null;
            if (ConnectionBase.MeasureLength<string>(storeData.Token, 636, 'ɨ') > 0)
                value = new X509Certificate2(strObjectValue as byte[], storeData.Token, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            else
                value = new X509Certificate2(strObjectValue as byte[], (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            HtmlPageWriter.A<X509Store>(storeData.CertStore, OpenFlags.ReadWrite, 596, 549);
            JarManifestWriter.S<X509Store, X509Certificate2>(storeData.CertStore, value, 355, 282);
            this.storeData.CertStore.Close();
        }

        /// <summary>
        /// Signs a certificate request with the key of the store.
        /// </summary>
        /// <param name="request">The certificate request in PEM format.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="validityDays">The number of days that the certificate will be valid for.</param>
        /// <returns>The certificate in PEM format, or null if no key is available.</returns>
        public string CreateCertificateRequest(byte[] request, long serialNumber, int validityDays) {
            // Parses the PEM request under the NEW CERTIFICATE REQUEST label, then builds and
            // signs a certificate from it. The request supplies the public key and the extensions,
            // and the store supplies the issuer name and the signing key.
            TlsConnectionInfo requestInfo = new TlsConnectionInfo();
            requestInfo.X(CertificateCodec.w(request, "NEW CERTIFICATE REQUEST") as byte[]);
            AsnInteger version = new AsnInteger();
            // The version field is set to 2, which is how X.509 encodes a version 3 certificate.
            version.IntegerValue = 2;
            CertificateCodec2 certificateCodec = new CertificateCodec2();
            certificateCodec.SettingsCodec.t.L = version;
            // The serial number is turned into bytes by WriteLong and then wrapped in a BigNumber
            // built with a leading 1 argument.
            certificateCodec.SettingsCodec.D.Bytes = new BigNumber(1, CertificateCodec.WriteLong(serialNumber)).dl();
            // The signature algorithm is sha1WithRSAEncryption, set here and again in ValueCodec
            // below, to match the SHA1 RSA signature made later.
            certificateCodec.SettingsCodec.L.H.D = "1.2.840.113549.1.1.5";
            // The issuer distinguished name is parsed from Host, which FindCertificateInfo
            // recorded from its alias.
            certificateCodec.SettingsCodec.bfo.T = PemKeyCodec.ParseDistinguishedName(this.storeData.Host);
            certificateCodec.SettingsCodec.bfp.H.D = PemKeyCodec.FormatAsn1Time(Tokenizer.A(973, 'ώ'));
            UtcTimeValue notAfter = certificateCodec.SettingsCodec.bfp.n;
            DateTime now = Tokenizer.A(387, 'ƀ');
            // NotAfter is the value in now moved forward by validityDays through AddDaysOffset.
            // NotBefore is set from a separate Tokenizer.A call, so the two values come from
            // different calls.
            notAfter.Timestamp = PemKeyCodec.FormatAsn1Time(ResourceNode.AddDaysOffset(ref now, validityDays, 216, 177));
            // The extensions and the subject public key info are copied over from the parsed
            // request, while the algorithm OID is set to the RSA OID.
            certificateCodec.SettingsCodec.o = requestInfo.Extensions.Y;
            certificateCodec.SettingsCodec.T.AlgorithmReader.H.D = "1.2.840.113549.1.1.1";
            certificateCodec.SettingsCodec.T.PublicKeyInfoReader = requestInfo.Extensions.i.PublicKeyInfoReader;
            certificateCodec.ValueCodec.H.D = "1.2.840.113549.1.1.5";
            // Requires an earlier FindCertificateInfo, because the signing key is looked up by the
            // friendly name stored in metadata. A null or empty metadata leads to a failure or to
            // no key.
            IRsaPublicKeyInfo privateKey = this.GetAsymmetricKey(this.metadata.GetLicense(), this.storeData.Token) as IRsaPublicKeyInfo;
            // The public key is looked up with the Host and Key pair recorded by
            // FindCertificateInfo.
            IRsaPublicKey publicKey = this.FindPublicKey(this.storeData.Host, this.storeData.Key) as IRsaPublicKey;
            // Without a private key that casts to IRsaPublicKeyInfo, the method returns null and
            // signs nothing.
            if (privateKey != null) {
                RSAParameters rsaparameters = default(RSAParameters);
                // The public key's modulus and exponent are used only when ExportPublicKeyPem
                // gives a non-empty result for the same Host and Key.
                if (ConnectionBase.MeasureLength<string>(this.ExportPublicKeyPem(this.storeData.Host, this.storeData.Key), 855, '̓') > 0) {
                    rsaparameters.Modulus = ToNativeBytes(publicKey.lA());
                    rsaparameters.Exponent = ToNativeBytes(publicKey.lI());
                }
                // When the alias has a private key, its modulus replaces the one set above, and D
                // is added. The CRT values are added only if the key also implements
                // IRsaPrivateKey.
                if (HasPrivateKeyFor(this.metadata.GetLicense())) {
                    rsaparameters.Modulus = ToNativeBytes(privateKey.lA());
                    rsaparameters.D = ToNativeBytes(privateKey.lh());
                    if (privateKey is IRsaPrivateKey) {
                        IRsaPrivateKey rsaPrivateKey = (IRsaPrivateKey)privateKey;
                        rsaparameters.Exponent = ToNativeBytes(rsaPrivateKey.lU());
                        rsaparameters.P = ToNativeBytes(rsaPrivateKey.lr());
                        rsaparameters.Q = ToNativeBytes(rsaPrivateKey.lB());
                        rsaparameters.DP = ToNativeBytes(rsaPrivateKey.le());
                        rsaparameters.DQ = ToNativeBytes(rsaPrivateKey.lK());
                        rsaparameters.InverseQ = ToNativeBytes(rsaPrivateKey.lg());
                    }
                }
                // The collected parameters are imported into a Pkcs1Rsa, which then signs the
                // encoded certificate body with SHA1.
                RSA rsa = new Pkcs1Rsa();
                OperationContext.ImportKey<RSA>(rsa as Pkcs1Rsa, rsaparameters, 170, 242);
                byte[] array9 = ((Pkcs1Rsa)rsa).SignData(certificateCodec.SettingsCodec.EncodeToBytes(), new Sha1Algorithm()) as byte[];
                // A non-empty signature whose first byte is not zero gets a zero byte put in
                // front. For example, a 128-byte signature starting with 0x9F becomes 129 bytes.
                // Otherwise the signature is stored as it is.
                if (array9 != null && array9.Length > 0 && array9[0] != 0) {
                    byte[] array10 = new byte[array9.Length + 1];
                    ArrayCopier.w(array9, 0, array10, 1, array9.Length);
                    certificateCodec.KeyInfoCodec.D = array10;
                }
                else {
                    certificateCodec.KeyInfoCodec.D = array9;
                }
                // The whole certificate is encoded, wrapped under the CERTIFICATE label and
                // returned as PEM text.
                return CertificateCodec.DecodeDefaultText(CertificateCodec.WrapPemBytes(certificateCodec.EncodeToBytes(), "CERTIFICATE"));
            }
            // Null means that no private key was found for the alias in metadata.
            return null;
        }
        /// <summary>
        /// Binds a certificate to an existing key container and adds it to the store.
        /// </summary>
        /// <param name="certificate">The certificate in PEM format.</param>
        /// <param name="containerName">The key container name.</param>
        /// <param name="providerName">The cryptographic provider name.</param>
        /// <param name="keyNumber">The key number.</param>
        public void InstallKeyContainer(byte[] certificate, string containerName, string providerName, int keyNumber)
        {
            // The container is looked up with provider type 1 and the given provider and container
            // names. CachedFeedSource.Q returning false throws ArchiveException 221 before any
            // store work begins.
            CspKeyContainerInfo container = new CspKeyContainerInfo(new CspParameters(1, providerName, containerName));
            if (!CachedFeedSource.Q<CspKeyContainerInfo>(container, 647, 761))
            {
                string text = "Could not find key: a key with that name does not exist.";
                throw new ArchiveException(221, text);
            }
            // The actual key object is built with the same type and names plus the given
            // KeyNumber.
            CspParameters obj = new CspParameters(1, providerName, containerName)
            {
                KeyNumber = keyNumber
            };
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider(obj);
            object value = CertificateCodec.w(certificate, "CERTIFICATE");
            // The certificate is taken from PEM data under the CERTIFICATE label.
            X509Certificate2 obj2 = new X509Certificate2((byte[])value);
            // The RSA provider for the container is passed to AttachPrivateKey with the
            // certificate before the certificate is added, so the stored entry refers to the key
            // in that container.
            ProxyServer.AttachPrivateKey<X509Certificate2, AsymmetricAlgorithm>(obj2, provider, 991, 'Ϯ');
            // As in the other writing methods, the store is handed to HtmlPageWriter.A with
            // ReadWrite flags before Add and closed afterwards.
            HtmlPageWriter.A<X509Store>(this.storeData.CertStore, OpenFlags.ReadWrite, 45, 92);
            this.storeData.CertStore.Add(obj2);
            this.storeData.CertStore.Close();
        }
        /// <summary>
        /// Convert a big number to a native array.
        /// </summary>
        /// <param name="value">The big number.</param>
        /// <returns>A byte[] array.</returns>
        private static byte[] ToNativeBytes(BigNumber value) {
            // Returns null for a null value. This lets CreateCertificateRequest leave an
            // RSAParameters field null when a key part is missing.
            byte[] result;
            if (value == null) {
                result = null;
            }
            else {
                result = value.dl();
            }
            return result;
        }
        internal sealed class StoreHolder {

            internal EventDispatcher target;

            internal StoreHolder() {
            }
        }
    }
}
