/*
 * Wraps an X509Store opened by Load to find certificates and report their details, export keys as
 * PEM text or PFX bytes, build issuer chains, add or remove certificates, and sign certificate
 * requests. Load must run before any other member, because nearly every method enumerates
 * certStore; Reset closes the store again. LookupCertificate records its subject, a copy of its
 * hash and its result in the selection and keyHash fields. LoadRawKey and ExportEncrypted read
 * that state, so a lookup has to come first. Most lookups by name use the last matching
 * certificate in store order. The password given to Load is kept in base.n and reused when
 * certificates are created or signed.
 */
namespace SmtpOpsu {
    using System;
    using System.Collections;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    internal sealed class RegistryStoreHandler : CodecBase, ICertificateStore {

    internal struct FileState { internal string Path; internal System.IO.FileInfo Info; }

    /// <summary>
    /// Holds the state left by the last LookupCertificate call: T is the subject it was given and D
    /// is the MessageData it returned. LoadRawKey and ExportEncrypted read both.
    /// </summary>
    private static class ValueHolder { internal struct m { internal string T; internal MessageData D; } }

    internal RegistryStoreHandler() : base(new object()) {
    }

    /// <summary>
    /// Opened read-write by Load and set back to null by Reset; lookups, exports and imports all
    /// use it, so they need Load first. SaveCertificate, LoadRawKey, ImportPassword,
    /// SaveCertificateAs and ImportKeyBlob open it again themselves and close it before returning.
    /// </summary>
    private X509Store certStore;

    /// <summary>
    /// Copy of the hash given to the last LookupCertificate call; ExportEncrypted passes it on to
    /// match the signing certificate's encoded public key.
    /// </summary>
    private Byte [] keyHash;

    /// <summary>
    /// Starts as a default struct with both fields null until the first LookupCertificate call
    /// fills it.
    /// </summary>
    private ValueHolder.m selection;

    /// <summary>
    /// Releases the certificate store.
    /// </summary>
    ///
    /// <param name="disposing">
    /// If set to true the store is closed
    /// </param>
    ///
    public override void DisposeResources(bool disposing)
    {
        // Only a disposing call closes the store; the base class cleanup runs in both cases, after
        // the store is closed.
        if (disposing)
            Reset();

        base.DisposeResources(disposing);

    } // DisposeResources

#region Methods

    /// <summary>
    /// Opens the named store of the current user or the local machine.
    /// </summary>
    ///
    public void Load(int local_user, byte[] storeName, string password)
    {
        // Keeps the password in base.n, where SaveCertificate and SaveCertificateAs use it as the
        // PFX password and ExportEncrypted passes it as the key pin.
        base.n = password;

        // Open the specified store
        certStore = new X509Store(CertificateCodec.DecodeTrimmedNulString(storeName),
            (local_user == 0) ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);

        // A local_user of 0 selects the current user's store and any other value selects the local
        // machine's. The store name arrives as bytes and is decoded by
        // CertificateCodec.DecodeTrimmedNulString. The store is opened read-write because
        // SetComment and the import methods add or remove certificates.
        certStore.Open(OpenFlags.ReadWrite);

    } // Load

    /// <summary>
    /// Closes the store.
    /// </summary>
    ///
    public void Reset()
    {
        // Check if the store is open
        if (certStore != null)
        {
            // If so close it
            certStore.Close();

            // Clearing the field makes a second Reset, or the one run by DisposeResources, do
            // nothing.
            certStore = null;
        }

    } // Reset

    /// <summary>
    /// Finds a certificate by subject or by hash.
    /// </summary>
    ///
    public MessageData FindCertificateByKey(string subject, byte[] hash)
    {
        // Empty issuer and friendly name skip the issuer branch of LookupCertificate, so the match
        // is by exact subject, loose subject, or certificate bytes derived from hash.
        object r = LookupCertificate("", "", subject, hash);

        // LookupCertificate always returns a new MessageData, which is empty when nothing matched,
        // so the cast never sees null.
        return (MessageData) r;

    } // FindCertificateByKey

    /// <summary>
    /// Finds a certificate by issuer and friendly name.
    /// </summary>
    ///
    public MessageData FindCertificate(string issuer, string friendlyName)
    {
        // With both issuer and friendlyName non-empty, only certificates whose issuer and friendly
        // name both match exactly are chosen.
        object r = LookupCertificate(issuer, friendlyName, "", null);

        return r as MessageData;

    } // FindCertificate

    /// <summary>
    /// Searches the store and describes the certificate that was found.
    /// </summary>
    ///
    public MessageData LookupCertificate(string issuer, string friendlyName,
        string subject, byte[] hash)
    {
        X509Certificate2 c = null;

        // Stored before the search, so LoadRawKey and ExportEncrypted see this subject even when
        // no certificate matches.
        selection.T = subject;

        keyHash = CertificateCodec.CopyBytesOrEmpty(hash);

        X509Certificate2Enumerator e = certStore.Certificates.GetEnumerator();

        // Every certificate is checked and later matches replace earlier ones, so the last match
        // in store order wins. The loose subject test only fills an empty slot, so a later
        // exact-subject or byte match still replaces it.
        while (e.MoveNext())
        {
            X509Certificate2 ct = e.Current;

            // When both issuer and friendly name are given, this branch is taken for every
            // certificate, matching or not, so the subject and hash tests never run in that mode.
            if (issuer.Length > 0 && friendlyName.Length > 0)
            {
                if (issuer == ct.Issuer && friendlyName == ct.FriendlyName)
                {
                    c = ct;
                }
            }
            else if (subject.Length > 0 && subject == ct.Subject)
            {
                c = ct;
            }
            else if (c == null && subject.Length > 0 &&
                CertificateFormatter.SubjectMatches(subject, ct.Subject))
            {
                c = ct;
            }
            else if (CertificateCodec.BytesEqual(CertificateFormatter.GetPemBody(hash),
                ct.Export(X509ContentType.Cert)))
            {
                // Reached when what CertificateFormatter.GetPemBody derives from hash equals the
                // certificate's full DER export, so a match here compares whole certificates, not
                // digests.
                c = ct;
            }
        }

        // A fresh MessageData is made on each call and also stored in selection.D, so
        // ExportEncrypted later sees the result of the latest lookup, even an empty one.
        selection.D = new MessageData();

        if (c == null)
        {
            return selection.D;
        }

        // Fields are filled in a fixed mapping: raw DER as payload, validity start and end as
        // sender and reply-to, extensions as attachments, issuer and subject in reversed order as
        // recipient and name, display name as host, key algorithm name as user name, key size as
        // state, friendly name as organization and subject line, and signature algorithm name as
        // password.
        selection.D.SetPayload(CertificateCodec.CopyBytesOrEmpty(c.RawData));
        selection.D.SetSender(FormatEffectiveDate(c));
        selection.D.SetReplyTo(FormatExpirationDate(c));
        selection.D.SetAttachments(GetExtensionList(c));
        selection.D.SetRecipient(ReverseName(c.Issuer));
        selection.D.SetHost(GetDisplayName(c));
        selection.D.SetUserName(GetKeyAlgorithmName(c));
        // KeySize is the key length in bits, for example 2048 for a 2048-bit RSA key.
        selection.D.SetState(c.PublicKey.Key.KeySize);
        selection.D.SetOrganization(c.FriendlyName);
        selection.D.SetPassword(GetSignatureAlgorithmName(c));
        selection.D.SetName(ReverseName(c.Subject));
        // The MD5, SHA1 and SHA256 digests are all taken over the raw DER certificate, so they
        // match fingerprints computed over the encoded certificate.
        selection.D.SetFromAddress(CertificateFormatter.ComputeDigest("MD5", c.RawData));
        selection.D.SetToAddress(CertificateFormatter.ComputeDigest("SHA1", c.RawData));
        selection.D.SetCopyAddress(CertificateFormatter.ComputeDigest("SHA256", c.RawData));
        selection.D.SetSubject(GetVersionText(c));
        selection.D.SetSubjectLine(c.FriendlyName);

        return selection.D;

    } // LookupCertificate

    /// <summary>
    /// Reverses the order of the parts of a distinguished name
    /// </summary>
    ///
    /// <param name="IStr">
    /// The string to convert
    /// </param>
    ///
    private string ReverseName(string IStr)
    {
        string OStr = IStr;
        
        // Splits only on a comma followed by a space, the separator X509Certificate2 uses in
        // Subject and Issuer text. A comma followed by a space inside an attribute value also
        // splits.
        string[] arr = OStr.Split(new string[] { ", " },
             StringSplitOptions.RemoveEmptyEntries);
	
        OStr = "";

        // For "CN=host, O=Org, C=US" each part is put in front of the others in turn: "CN=host",
        // then "O=Org, CN=host", then "C=US, O=Org, CN=host". An empty input gives an empty
        // string.
        foreach (var i in arr)
        {
            // Trim(',') drops commas left at either end of a part.
            OStr = (OStr.Length > 0) 
                ? (i.ToString().Trim(',') + ", " + OStr) 
                : (i.ToString().Trim(','));
        }

        return OStr;
    } // ReverseName

    /// <summary>
    /// Removes the certificates whose friendly name or subject matches.
    /// </summary>
    ///
    /// <param name="certname">
    /// The friendly name or subject
    /// </param>
    ///
    public void SetComment(string certname)
    {
        // Removes every certificate whose friendly name or subject equals certname exactly, not
        // only the first; with no match the store is unchanged.
        IEnumerator g = certStore.Certificates.GetEnumerator();

        while (g.MoveNext())
        {
            X509Certificate2 g2 = (X509Certificate2)g.Current;

            if (certname == g2.FriendlyName || certname == g2.Subject)
                certStore.Remove(g2);
        }

    } // SetComment

    /// <summary>
    /// Formats the start of the validity period.
    /// </summary>
    ///
    protected internal string FormatEffectiveDate(X509Certificate2 c)
    {
        // Formats NotBefore with a pattern of two-digit day, three-letter month, four-digit year
        // and 24-hour time, then passes it to RfcDateTime.FormatWithOffset.
        return RfcDateTime.FormatWithOffset(c.NotBefore, "dd-MMM-yyyy HH:mm:ss");
    } // FormatEffectiveDate

    /// <summary>
    /// Formats the end of the validity period.
    /// </summary>
    ///
    protected internal string FormatExpirationDate(X509Certificate2 c)
    {
        // Uses the same pattern as FormatEffectiveDate, applied to NotAfter.
        return RfcDateTime.FormatWithOffset(c.NotAfter, "dd-MMM-yyyy HH:mm:ss");
    } // FormatExpirationDate

    /// <summary>
    /// Lists the extensions of the certificate.
    /// </summary>
    ///
    protected internal ExtendedArrayList GetExtensionList(X509Certificate2 c) {
        ExtendedArrayList v = new ExtendedArrayList ();

        X509ExtensionEnumerator s2 = c.Extensions.GetEnumerator ();

        while (s2.MoveNext())
        {
            X509Extension s = s2.Current;
            // Each extension becomes an Attachment holding its dotted OID, its raw DER value and
            // its critical flag, kept in certificate order; a certificate without extensions gives
            // an empty list.
            v.Add (new Attachment (s.Oid.Value, s.RawData, s.Critical));
        }

        return v;
    } // GetExtensionList

    /// <summary>
    /// Returns the friendly name, or the subject if there is none.
    /// </summary>
    ///
    protected internal string GetDisplayName(X509Certificate2 c)
    {
        // An empty friendly name falls back to the subject. LookupCertificate stores this as host,
        // and ExportEncrypted uses that host to find the signing private key again through the
        // friendly-name-or-subject match.
        return ((c.FriendlyName.Length > 0) 
            ? c.FriendlyName 
            : c.Subject);
    } // GetDisplayName

    /// <summary>
    /// Exports the private key of a certificate as PEM text.
    /// </summary>
    ///
    /// <param name="certname">
    /// The friendly name or subject
    /// </param>
    ///
    /// <param name="pin">
    /// The password for the key, if any
    /// </param>
    public string ExportPrivateKeyText(string certname, string pin)
    {
        X509Certificate2 c = null;
        IEnumerator g = certStore.Certificates.GetEnumerator();

        while (g.MoveNext())
        {
            X509Certificate2 g2 = (X509Certificate2)g.Current;

            if (certname == g2.FriendlyName || certname == g2.Subject)
            {
                c = g2;
            }
        }

        if (c != null)
        {
            // ExportParameters(true) includes the private values, which the platform gives only
            // for keys marked exportable, as SaveCertificate and ImportPassword mark them.
            if (c.PrivateKey is RSA)
            {
                RSAParameters rsp = ((RSA) c.PrivateKey).ExportParameters(true);
                SessionMessage key = new SessionMessage();
                // Version 0 followed by modulus, public exponent, private exponent, the two
                // primes, the two CRT exponents and the CRT coefficient is the PKCS#1
                // RSAPrivateKey field order.
                key.Version.Value = 0;
                key.Flags.Content = new BigNum(1, rsp.Modulus).ToByteArray();
                key.Sender.Content = new BigNum(1, rsp.Exponent).ToByteArray();
                key.Recipient.Content = new BigNum(1, rsp.D).ToByteArray();
                key.Subject.Content = new BigNum(1, rsp.P).ToByteArray();
                key.Body.Content = new BigNum(1, rsp.Q).ToByteArray();
                key.Timestamp.Content = new BigNum(1, rsp.DP).ToByteArray();
                key.Priority.Content = new BigNum(1, rsp.DQ).ToByteArray();
                key.Extension.Content = new BigNum(1, rsp.InverseQ).ToByteArray();
                key.Options.AllowEmpty = false;

                // The RSA structure is wrapped with version 0 and the rsaEncryption OID as the
                // payload of an outer structure, the PKCS#8 PrivateKeyInfo layout.
                SettingsEncoder info = new SettingsEncoder();
                info.Identifier.Value = 0;
                info.Parameters.Identifier.Oid = "1.2.840.113549.1.1.1";
                info.Payload.Content = key.GetContentBytes();
                info.Padding.AllowEmpty = false;

                // ExtractPemBlock receives the DER bytes and a label, and DecodeDefault turns its
                // resulting bytes into the returned string.
                return CertificateCodec.DecodeDefault(
                    CertificateCodec.ExtractPemBlock(info.GetContentBytes(), "RSA PRIVATE KEY"));
            }
            else if (c.PrivateKey is DSA)
            {
                // For DSA, the domain parameters P, Q and G go into the algorithm parameters, and
                // only the private value X goes into the payload, under the id-dsa OID.
                DSAParameters dp = 
                    ((DSACryptoServiceProvider) c.PrivateKey).
                    ExportParameters(true);
                TripleMessage domain = new TripleMessage();
                domain.FirstItem.Content = new BigNum(1, dp.P).ToByteArray();
                domain.SecondItem.Content = new BigNum(1, dp.Q).ToByteArray();
                domain.ThirdItem.Content = new BigNum(1, dp.G).ToByteArray();

                ContextHelper value = new ContextHelper();
                value.Content = new BigNum(1, dp.X).ToByteArray();

                SettingsEncoder info = new SettingsEncoder();
                info.Identifier.Value = 0;
                info.Parameters.Identifier.Oid = "1.2.840.10040.4.1";
                info.Parameters.Parameters.SetAllowEmpty(true);
                info.Parameters.Parameters = domain;
                info.Payload.Content = value.GetContentBytes();
                info.Padding.AllowEmpty = false;

                return CertificateCodec.DecodeDefault(
                    CertificateCodec.ExtractPemBlock(info.GetContentBytes(), "DSA PRIVATE KEY"));
            }
        }

        // Returns an empty string when no certificate matched or its key is neither RSA nor DSA.
        return "";
    } // ExportPrivateKeyText

    /// <summary>
    /// Tells whether the certificate has a private key.
    /// </summary>
    ///
    /// <param name="certname">
    /// The friendly name or subject
    /// </param>
    ///
    public bool HasPrivateKey(string certname)
    {
        X509Certificate2 c = null;
        IEnumerator g = certStore.Certificates.GetEnumerator();

        while (g.MoveNext())
        {
            X509Certificate2 g2 = (X509Certificate2)g.Current;

            if (certname == g2.FriendlyName || certname == g2.Subject)
            {
                c = g2;
            }
        }

        // Returns false both when no certificate matches and when the matched one has no private
        // key, so callers cannot tell the two apart.
        return ((c != null) ? c.HasPrivateKey : false);

    } // HasPrivateKey

    /// <summary>
    /// Returns the key container name of the certificate's public key.
    /// </summary>
    ///
    /// <param name="certname">
    /// The friendly name or subject
    /// </param>
    ///
    public string GetCommentText(string certname)
    {
        X509Certificate2 c = null;
        IEnumerator g = certStore.Certificates.GetEnumerator();

        while (g.MoveNext())
        {
            X509Certificate2 g2 = (X509Certificate2)g.Current;

            if (certname == g2.FriendlyName || certname == g2.Subject)
            {
                c = g2;
            }
        }
        
        // The public key object is cast to ICspAsymmetricAlgorithm to reach its CSP container
        // information; an empty string means no certificate matched.
        return ((c != null) ? ((ICspAsymmetricAlgorithm)c.PublicKey.Key).
                              CspKeyContainerInfo.KeyContainerName : "");

    } // GetCommentText

    /// <summary>
    /// Exports the public key of a certificate as PEM text.
    /// </summary>
    ///
    /// <param name="certname">
    /// The subject of the certificate
    /// </param>
    ///
    /// <param name="tbhash">
    /// The encoded public key to match
    /// </param>
    ///
    public string ExportPublicKeyText(string certname, Byte[] tbhash)
    {
        X509Certificate2 c = null;
        IEnumerator g = certStore.Certificates.GetEnumerator();

        while (g.MoveNext())
        {
            X509Certificate2 g2 = (X509Certificate2)g.Current;

            // The exact subject match wins over the looser CertificateFormatter.SubjectMatches match, which
            // only applies while nothing is chosen yet.
            if (certname == g2.Subject)
            {
                c = g2;
            }
            else if (c == null && CertificateFormatter.SubjectMatches(certname, g2.Subject))
            {
                c = g2;
            }
            else if (CertificateCodec.BytesEqual(tbhash, g2.PublicKey.EncodedKeyValue.RawData))
            {
                // A certificate whose encoded public key bytes equal tbhash is chosen regardless
                // of earlier matches; a later exact-subject or byte match still replaces it.
                c = g2;
            }
        }

        if (c == null)
        {
            return "";
        }
        // Match RSA
        else if (c.PublicKey.Oid.Value == "1.2.840.113549.1.1.1")
        {
            Byte[] keyBytes = c.GetPublicKey();
            // The raw key is copied one byte to the right into a buffer one byte longer. The
            // leading 0 is the DER BIT STRING unused-bits count, so a 270-byte RSA key becomes 271
            // bytes.
            Byte[] r = new Byte[keyBytes.Length + 1];
            Array.Copy(keyBytes, 0, r, 1, keyBytes.Length);

            // Builds a SubjectPublicKeyInfo with the rsaEncryption OID and the padded key as its
            // key bits.
            PublicKeyInfo f = new PublicKeyInfo();
            f.algorithmId.Identifier.Oid = "1.2.840.113549.1.1.1";
            f.keyBits.Content = r;
            return CertificateCodec.DecodeDefault(
                CertificateCodec.ExtractPemBlock(f.GetContentBytes(), "RSA PUBLIC KEY"));
        }
        // Match DSA
        else if (c.PublicKey.Oid.Value == "1.2.840.10040.4.1")
        {
            AsnElement pm = new AsnElement();
            pm.SetTag(48);
            // Tag 48 is the DER SEQUENCE tag. The certificate's encoded DSA parameters are decoded
            // as that sequence so they can be placed again as algorithm parameters.
            pm.DecodeExact(c.PublicKey.EncodedParameters.RawData);

            Byte[] keyBytes = c.GetPublicKey();
            Byte[] r = new Byte[keyBytes.Length + 1];
            Array.Copy(keyBytes, 0, r, 1, keyBytes.Length);

            PublicKeyInfo f = new PublicKeyInfo();
            f.algorithmId.Identifier.Oid = "1.2.840.10040.4.1";
            f.algorithmId.Parameters.SetAllowEmpty(true);
            f.algorithmId.Parameters.ExpectedTag = 48;
            f.algorithmId.Parameters = pm;
            f.keyBits.Content = r;
            return CertificateCodec.DecodeDefault(
                CertificateCodec.ExtractPemBlock(f.GetContentBytes(), "DSA PUBLIC KEY"));
        }
        else return "";

    } // ExportPublicKeyText

    /// <summary>
    /// Names the public key algorithm of the certificate
    /// </summary>
    ///
    /// <param name="d">
    /// The certificate to fetch the algorithm from
    /// </param>
    ///
    protected internal string GetKeyAlgorithmName(X509Certificate2 d) {
        // GetKeyAlgorithm returns the public key OID as text. Only rsaEncryption and id-dsa get a
        // name; any other OID, such as an elliptic-curve key's, gives an empty string.
        string oid = d.GetKeyAlgorithm();

        if (oid == "1.2.840.113549.1.1.1")
            return "RSA_RSA";
        else if (oid == "1.2.840.10040.4.1")
            return "X957_DSA";
        else
            return "";
    } // GetKeyAlgorithmName

    /// <summary>
    /// Names the signature algorithm of the certificate
    /// </summary>
    ///
    /// <param name="d">
    /// The certificate to fetch the algorithm from
    /// </param>
    ///
    protected internal string GetSignatureAlgorithmName(X509Certificate2 d) {
        return CertificateFormatter.GetOidFriendlyName(d.SignatureAlgorithm.Value);
    } // GetSignatureAlgorithmName

    /// <summary>
    /// Convert the version to a string
    /// </summary>
    ///
    /// <param name="d">
    /// The certificate to fetch the version from
    /// </param>
    ///
    protected internal string GetVersionText(X509Certificate2 d) {
            // Versions 1 to 3 map to "V1" to "V3"; any other value gives an empty string.
            return 
                (d.Version==1)?
                "V1":
                    (d.Version==2)?
                        "V2":
                            (d.Version==3)?
                            "V3":"";
    } // GetVersionText
    
    /// <summary>
    /// Writes every certificate of the store to the target
    /// </summary>
    ///
    /// <param name="target">
    /// The receiver of the entries
    /// </param>
    ///
    public void WriteCertificates(CertificateStore target) {
        int j = 0;

        // Count is read again on each pass, and each certificate is reached by index in store
        // order.
        while (j < certStore.Certificates.Count)
        {
            // The raw DER bytes go through ExtractPemBlock with the CERTIFICATE label. The same
            // result builds the Certificate that supplies the name, algorithm, key parameters and
            // private key flag, and it is also what the target receives.
            byte [] cert_raw = CertificateCodec.ExtractPemBlock(
                certStore.Certificates[j].RawData, "CERTIFICATE");

            Certificate a = new Certificate(cert_raw);
            target.WriteCertificateEntry(cert_raw,
                       a.GetFriendlyName(),
                       a.GetSignatureAlgorithm(),
                       a.GetPublicKeyParameters(),
                       a.HasPrivateKey());

            j++;
        }
    } // WriteCertificates

    /// <summary>
    /// Returns the private key of a certificate.
    /// </summary>
    ///
    /// <param name="certname">
    /// The friendly name or subject
    /// </param>
    ///
    public IPrivateKey GetKeyHandle(string certname, string pin)
    {
        X509Certificate2 c = null;
        IEnumerator g = certStore.Certificates.GetEnumerator();

        while (g.MoveNext())
        {
            X509Certificate2 g2 = (X509Certificate2)g.Current;

            if (certname == g2.FriendlyName || certname == g2.Subject)
            {
                c = g2;
            }
        }

        if (c != null)
        {
            if (c.PrivateKey is RSA)
            {
                RSAParameters rsp = ((RSA) c.PrivateKey).ExportParameters(true);
                // All eight RSA private values go into a CRT key spec in PKCS#1 order, and the
                // factory from PrivateKey.CreateFromName("RSA") builds the key object from it.
                RsaCrtKeySpec x = new RsaCrtKeySpec(new BigNum(1, rsp.Modulus), new BigNum(1, rsp.Exponent), new BigNum(1, rsp.D), new BigNum(1, rsp.P), new BigNum(1, rsp.Q), new BigNum(1, rsp.DP), new BigNum(1, rsp.DQ), new BigNum(1, rsp.InverseQ));
                PrivateKey d = PrivateKey.CreateFromName("RSA");
                return (IPrivateKey) d.CreatePrivateKey(x);
            }
            else if (c.PrivateKey is DSA)
            {
                DSAParameters dp = ((DSA) c.PrivateKey).ExportParameters(true);
                // The DSA private value X and the domain parameters P, Q and G are passed to an
                // EcKeySpec in that order and turned into a key by the DSA factory.
                EcKeySpec x = new EcKeySpec(new BigNum(1, dp.X), new BigNum(1, dp.P), new BigNum(1, dp.Q), new BigNum(1, dp.G));
                PrivateKey d = PrivateKey.CreateFromName("DSA");
                return (IPrivateKey) d.CreatePrivateKey(x);
            }
        }

        // Returns null when no certificate matches or the key is neither RSA nor DSA;
        // ExportEncrypted relies on this null to skip the private part.
        return null;
    } // GetKeyHandle

    /// <summary>
    /// Returns the public key of a certificate
    /// </summary>
    ///
    /// <param name="certname">
    /// The subject of the certificate
    /// </param>
    ///
    /// <param name="tbhash">
    /// The encoded public key to match
    /// </param>
    ///
    public IKeyHandle FindCertificateForKey(string certname, Byte[] tbhash)
    {
        X509Certificate2 c = null;
        IEnumerator g = certStore.Certificates.GetEnumerator();

        while (g.MoveNext())
        {
            X509Certificate2 g2 = (X509Certificate2)g.Current;

            if (certname == g2.Subject)
            {
                c = g2;
            }
            else if (c == null && CertificateFormatter.SubjectMatches(certname, g2.Subject))
            {
                c = g2;
            }
            else if (CertificateCodec.BytesEqual(tbhash, g2.PublicKey.EncodedKeyValue.RawData))
            {
                c = g2;
            }
        }

        if (c != null)
        {
            // Only keys exposed as the CryptoServiceProvider classes are handled; any other key
            // object falls through to null.
            if (c.PublicKey.Key is RSACryptoServiceProvider)
            {
                // ExportParameters(false) gives only the public values, so this also works for
                // certificates without a private key.
                RSAParameters rsp = ((RSACryptoServiceProvider)c.PublicKey.Key).ExportParameters(false);
                BigNum m = new BigNum(1, rsp.Modulus);
                BigNum e = new BigNum(1, rsp.Exponent);
                RsaPublicKeySpec x = new RsaPublicKeySpec(m, e);
                PrivateKey d = PrivateKey.CreateFromName("RSA");
                return d.CreatePublicKey(x) as IKeyHandle;
            }
            else if (c.PublicKey.Key is DSACryptoServiceProvider)
            {
                DSAParameters dp = ((DSACryptoServiceProvider)c.PublicKey.Key).ExportParameters(false);
                BigNum y = new BigNum(1, dp.Y);
                BigNum p = new BigNum(1, dp.P);
                BigNum q = new BigNum(1, dp.Q);
                BigNum g1 = new BigNum(1, dp.G);
                // Y, P, Q and G are passed to the DSA spec in that order.
                DsaKeySpec x = new DsaKeySpec(y, p, q, g1);
                PrivateKey d = PrivateKey.CreateFromName("DSA");
                return d.CreatePublicKey(x) as IKeyHandle;
            }
        }
        return null;
    } // FindCertificateForKey

    /// <summary>
    /// Not supported for this store
    /// </summary>
    ///
    public nint GetNativeHandle()
    {
        // Error code 702 signals that native handle access is not offered by this store;
        // SetNativeHandle raises the same error.
        throw new SmtpException(702, "Functionality not available");
    } // GetNativeHandle
    
    /// <summary>
    /// Not supported for this store
    /// </summary>
    ///
    public void SetNativeHandle(nint cert) {
        throw new SmtpException(702, "Functionality not available");
    } // SetNativeHandle
    
    /// <summary>
    /// Returns the key type, which is not known for this store
    /// </summary>
    ///
    public int GetKeyType()
    {
        // Returns -1 on every call.
        int Count = -1;
        return Count;
    } // GetKeyType


    /// <summary>
    /// Get the certificate and its issuers
    /// </summary>
    ///
    /// <param name="certname">
    /// The friendly name or subject of the certificate
    /// </param>
    ///
    public Certificate[] GetCertificateChain(string certname)
    {
        ExtendedArrayList info_arr = new ExtendedArrayList();
        X509Certificate2 cert = null;
        IEnumerator g = certStore.Certificates.GetEnumerator();

        while (g.MoveNext())
        {
            X509Certificate2 g2 = (X509Certificate2)g.Current;

            // The last certificate whose friendly name or subject equals certname becomes the leaf
            // of the chain.
            if (certname == g2.FriendlyName || certname == g2.Subject)
            {
                cert = g2;
            }
        }

        if (cert != null)
        {
            byte[] bcert = CertificateCodec.ExtractPemBlock(cert.RawData, "CERTIFICATE");
            
            info_arr.Add(new Certificate(bcert));

            // Add the issuers
            AddIssuerChain(cert, info_arr);
        }

        // The leaf comes first, followed by each issuer in order; with no match the array is
        // empty.
        Certificate[] info =
             ((Certificate[]) info_arr.ToArray(typeof (Certificate)));

        return info;
    } // GetCertificateChain

    /// <summary>
    /// Adds the issuers of a certificate found in the system stores
    /// </summary>
    ///
    /// <param name="cert">
    /// The certificate to work with
    /// </param>
    ///
    /// <param name="null_info">
    /// The list to populate
    /// </param>
    ///
    private void AddIssuerChain(X509Certificate2 cert, ExtendedArrayList null_info)
    {
        string certname = cert.Subject;
        string issuername = cert.Issuer;
        X509Store ca_store = null;
        Byte[] binaryCert = null;

        // A self-issued certificate, whose subject equals its issuer, ends the recursion. For a
        // chain of leaf, intermediate and root, the list grows to leaf, intermediate, root, and
        // the call for the root stops here.
        if (certname == issuername)
        {
            return;
        }

        CertificateStore stores = new CertificateStore((object) null, new object());

        // Store names arrive as one text with CRLF-separated entries and are split into an array.
        // Current-user stores are searched before local-machine ones.
        string[] NameArray = CertificateCodec.SplitText(
            stores.EnumerateCurrentUserStores(), "\r\n", true, false);

        int i = 0;

        while (i < NameArray.Length)
        {
            ca_store = new X509Store(NameArray[i], StoreLocation.CurrentUser);

            // Each store is opened read-only because the search only reads certificates.
            ca_store.Open(OpenFlags.ReadOnly);

            X509Certificate2Enumerator e = ca_store.Certificates.GetEnumerator();

            while (e.MoveNext())
            {
                X509Certificate2 ce = e.Current;

                // Issuer candidates are found by exact equality between their subject text and
                // this certificate's issuer text.
                if (issuername == ce.Subject)
                {
                    binaryCert = CertificateCodec.ExtractPemBlock(ce.RawData, "CERTIFICATE");

                    ca_store.Close();

                    // A subject match alone is not enough; CertificateFormatter.VerifySignature must also accept
                    // the pair before the issuer is added.
                    if (CertificateFormatter.VerifySignature(cert.RawData, binaryCert))
                    {
                        null_info.Add(new Certificate(binaryCert));

                        // Recursing with the found issuer extends the chain one level at a time.
                        // The return stops the search after the first verified issuer, so at most
                        // one certificate is added per level.
                        AddIssuerChain(ce, null_info);

                        return;
                    }
                }
            }

            ca_store.Close();

            i++;
        }

        // Reached only when no current-user store gave a verified issuer; the local-machine stores
        // are then searched the same way, and if none matches the chain simply ends.
        NameArray = CertificateCodec.SplitText(
            stores.EnumerateLocalMachineStores(), "\r\n", true, false);

        i = 0;

        while (i < NameArray.Length)
        {
            ca_store = new X509Store(NameArray[i], StoreLocation.LocalMachine);

            ca_store.Open(OpenFlags.ReadOnly);

            X509Certificate2Enumerator e2 = ca_store.Certificates.GetEnumerator();

            while (e2.MoveNext())
            {
                X509Certificate2 ce = e2.Current;

                if (issuername == ce.Subject)
                {
                    binaryCert = CertificateCodec.ExtractPemBlock(ce.RawData, "CERTIFICATE");

                    ca_store.Close();

                    if (CertificateFormatter.VerifySignature(cert.RawData, binaryCert))
                    {
                        null_info.Add(new Certificate(binaryCert));

                        AddIssuerChain(ce, null_info);

                        return;
                    }
                }
            }

            ca_store.Close();

            i++;
        }
        
    } // AddIssuerChain

    /// <summary>
    /// Creates a certificate and adds it to the store
    /// </summary>
    ///
    public void SaveCertificate(string name, int serial, int validFrom, int validTo,
                                Certificate issuer, MessageData info,
                                ExtendedArrayList extensions, string algorithm,
                                int keyLength, string keyName)
    {
        // base.n, set by Load, is the PFX password; the resulting bytes are loaded back into an
        // X509Certificate2 so the store can add it.
        byte[] pfx = CertificateFormatter.CreatePkcs12(name, serial, base.n, validFrom, validTo,
                                            issuer, info, extensions, keyLength, keyName);

        X509Certificate2 cert = null;

        // An empty password is passed as null rather than as an empty string.
        if (base.n.Length > 0)
        {
            // MachineKeySet stores the key in the machine key store. Exportable lets
            // ExportPrivateKeyText and GetKeyHandle export its private values later. PersistKeySet
            // keeps the key after the certificate object is released.
            cert = new X509Certificate2(pfx, base.n,
                X509KeyStorageFlags.MachineKeySet |
                X509KeyStorageFlags.Exportable    |
                X509KeyStorageFlags.PersistKeySet);
        }
        else
        {
            cert = new X509Certificate2(pfx, (string) null,
                X509KeyStorageFlags.MachineKeySet |
                X509KeyStorageFlags.Exportable    |
                X509KeyStorageFlags.PersistKeySet);
        }

        // The store is opened, the certificate added and the store closed again, so the store is
        // closed when the method returns even though the field stays set.
        certStore.Open(OpenFlags.ReadWrite);
        certStore.Add(cert);
        certStore.Close();
    } // SaveCertificate

    /// <summary>
    /// Exports the selected certificates as PFX
    /// </summary>
    ///
    /// <param name="certname">
    /// The password for the PFX data
    /// </param>
    ///
    public byte[] LoadRawKey(string certname)
    {
        byte[] v = CodecBase.EmptyBytes;

        certStore.Open(OpenFlags.ReadWrite);

        IEnumerator g = certStore.Certificates.GetEnumerator();

        while (g.MoveNext())
        {
            X509Certificate2 g2 = (X509Certificate2)g.Current;

            // selection.T from the last LookupCertificate decides which certificates qualify: "*"
            // takes every certificate, and any other text goes through the loose subject match.
            // Each hit overwrites v, so the last qualifying certificate's PFX is returned, and
            // CodecBase.EmptyBytes is returned when none qualifies.
            if (selection.T == "*" || CertificateFormatter.SubjectMatches(selection.T, g2.Subject))
            {
                // An empty certname exports without a password by passing null.
                v = g2.Export(X509ContentType.Pfx,
                    (certname.Length == 0) ? null : certname);
            }
        }

        certStore.Close();

        return v;
    } // LoadRawKey

    /// <summary>
    /// Imports a .pfx file into the store
    /// </summary>
    ///
    public void ImportPassword(string fileName, string certname, string reserved, int options)
    {
        certStore.Open(OpenFlags.ReadWrite);
        
        // certname is the PFX password, with empty meaning none. The same storage flags as
        // SaveCertificate keep the key exportable and persisted in the machine key set.
        X509Certificate2 cert = new X509Certificate2(File.ReadAllBytes(fileName),
            certname.Length == 0 ? null : certname,
             X509KeyStorageFlags.MachineKeySet |
             X509KeyStorageFlags.Exportable    |
             X509KeyStorageFlags.PersistKeySet );
		 
        certStore.Add(cert);
        certStore.Close();
    } // ImportPassword

    /// <summary>
    /// Creates a certificate and adds it to the store
    /// </summary>
    ///
    public void SaveCertificateAs(string name, int serial, int validFrom, int validTo,
                                  Certificate issuer, MessageData info,
                                  ExtendedArrayList extensions, string algorithm,
                                  int keyLength, string keyName)
    {
        // Same steps as SaveCertificate: the PFX is built with base.n as password, loaded with
        // machine, exportable and persisted key flags, and added to a store that is opened and
        // closed here.
        byte[] pfx = CertificateFormatter.CreatePkcs12(name, serial, base.n, validFrom, validTo,
                                            issuer, info, extensions, keyLength, keyName);

        X509Certificate2 cert = null;

        if (base.n.Length > 0)
        {
            cert = new X509Certificate2(pfx, base.n,
                X509KeyStorageFlags.MachineKeySet |
                X509KeyStorageFlags.Exportable    |
                X509KeyStorageFlags.PersistKeySet);
        }
        else
        {
            cert = new X509Certificate2(pfx, (string) null,
                X509KeyStorageFlags.MachineKeySet |
                X509KeyStorageFlags.Exportable    |
                X509KeyStorageFlags.PersistKeySet);
        }

        certStore.Open(OpenFlags.ReadWrite);
        certStore.Add(cert);
        certStore.Close();
    } // SaveCertificateAs

    /// <summary>
    /// Signs a certificate request and returns the certificate as PEM text
    /// </summary>
    ///
    public string ExportEncrypted(byte[] cert, long serial, int t_p, int x_p,
                                  string sigalg)
    {
        // Takes the DER payload out of the request PEM under the NEW CERTIFICATE REQUEST label and
        // decodes it into the request structure.
        Byte[] raw =
             CertificateCodec.ExtractPemPayload(cert, "NEW CERTIFICATE REQUEST");

        EnvelopeMessage info = new EnvelopeMessage();
        info.DecodeExact(raw);

        IntegerField version = new IntegerField();
        // A version value of 2 is how an X.509 v3 certificate encodes its version.
        version.Value = 2;

        CertificateSet cert_x = new CertificateSet();
        cert_x.certificate.version.Wrapped = version;
        cert_x.certificate.serialNumber.Content = new BigNum(1, CertificateCodec.LongToBytes8(serial)).ToByteArray();
        cert_x.certificate.signature.Identifier.Oid = QuadeRix.CertificateCodec.GetSignatureOid(sigalg);
        // The issuer name is parsed from selection.D's name, which LookupCertificate filled with
        // the reversed subject of the certificate it found. That lookup must therefore run first
        // and pick the signing certificate.
        cert_x.certificate.issuer.Rdns = CertificateFormatter.ParseName(selection.D.GetName());

        // Validity period
        ListHelper startDate = cert_x.certificate.validity.notBefore;
        DateTime now = DateTime.UtcNow;
        // Both ends of the validity period are counted from the current UTC time through
        // ExtendedMailClient.AddTime: the start adds t_p, and the end adds t_p and then x_p.
        startDate.TimeText = CertificateFormatter.FormatAsn1Time(ExtendedMailClient.AddTime(ref now, t_p, 60, 9));

        ListHelper endDate = cert_x.certificate.validity.notAfter;
        // now is reset to the current time before the end date is computed, because AddTime
        // receives it by reference.
        now = DateTime.UtcNow;
        now = ExtendedMailClient.AddTime(ref now, t_p, 663, 674);
        endDate.TimeText = CertificateFormatter.FormatAsn1Time(ExtendedMailClient.AddTime(ref now, x_p, 988, 1001));

        // The subject and public key bits are copied from the request, while the key algorithm is
        // always set to rsaEncryption.
        cert_x.certificate.subject = info.Header.Domain;
        cert_x.certificate.subjectPublicKeyInfo.algorithmId.Identifier.Oid = "1.2.840.113549.1.1.1";
        cert_x.certificate.subjectPublicKeyInfo.keyBits = info.Header.Scope.keyBits;
        // The outer algorithm identifier repeats the inner signature OID, since X.509 requires the
        // two to be equal.
        cert_x.algorithmId.Identifier.Oid = cert_x.certificate.signature.Identifier.Oid;

        // Copy the requested extensions
        object attributes = info.Header.Token;

        // Extensions are written only when the request carries a non-empty attribute set;
        // otherwise the extensions field stays absent.
        if (attributes is SetOfAttributeValues &&
            ((SetOfAttributeValues) attributes).FrameCount() > 0)
        {
            cert_x.certificate.extensions.IsPresent = true;
            FrameStream extensions = CertificateFormatter.GetRequestedExtensions((SetOfAttributeValues) attributes);
            cert_x.certificate.extensions.Content = ((ExtensionListEncoder)(object) extensions).GetContentBytes();
        }

        // The private key is looked up by selection.D's host, the display name stored by
        // LookupCertificate, with base.n as pin. The public key is looked up by selection.T and
        // keyHash from the same lookup.
        EcPublicParams cert_req = (EcPublicParams) GetKeyHandle(selection.D.GetHost(), base.n);
        EcParamsSet cert_signed = (EcParamsSet) FindCertificateForKey(selection.T, keyHash);

        // Runs when either handle is found; each is used only when it was found.
        if (cert_req != null || cert_signed != null)
        {
            RSAParameters RS = new RSAParameters();
                
            // Public values come from the certificate matched by subject or key bytes, but only
            // when ExportPublicKeyText also finds an RSA or DSA key for it.
            if (cert_signed != null && ExportPublicKeyText(selection.T, keyHash).Length > 0)
            {
                RS.Modulus = ToBytes(cert_signed.FirstPart());
                RS.Exponent = ToBytes(cert_signed.PublicExponent());
            }

            // When a private key is found, its modulus replaces the one set above and its private
            // values are added; the CRT values are set only when the key object offers them.
            if (cert_req != null && HasPrivateKey(selection.D.GetHost()))
            {
                RS.Modulus = ToBytes(cert_req.FirstPart());
                RS.D = ToBytes(cert_req.SecondPart());

                if (cert_req is IRsaPrivateCrtParams)
                {
                    IRsaPrivateCrtParams xPira =
                        (IRsaPrivateCrtParams) cert_req;
                    RS.Exponent = ToBytes(xPira.PrivateExponent());
                    RS.P = ToBytes(xPira.Prime1());
                    RS.Q = ToBytes(xPira.Prime2());
                    RS.DP = ToBytes(xPira.Exponent1());
                    RS.DQ = ToBytes(xPira.Exponent2());
                    RS.InverseQ = ToBytes(xPira.Coefficient());
                }
            }

            // The assembled parameters are imported into PaddedRsa, which signs the encoded
            // to-be-signed certificate with the hash algorithm named by sigalg.
            PaddedRsa rx = new PaddedRsa();
            rx.ImportParameters(RS);

            Byte[] bitmap = rx.SignData(cert_x.certificate.GetContentBytes(), (object) QuadeRix.CryptoProvider.GetActiveProvider().CreateHashAlgorithm(sigalg));

            // A signature whose first byte is non-zero is copied one byte to the right behind a
            // leading 0; for example, 256 bytes starting with 0x8F become 257 bytes starting with
            // 0x00. A null, empty or zero-led signature is stored unchanged.
            if (bitmap != null && bitmap.Length > 0 &&
                bitmap[0] != 0)
            {
                Byte[] bitmap2 =
                    new Byte[bitmap.Length + 1];

                Array.Copy(bitmap, 0, bitmap2, 1, bitmap.Length);
                cert_x.signatureValue.Content = bitmap2;
            }
            else
            {
                cert_x.signatureValue.Content = bitmap;
            }

            return CertificateCodec.DecodeDefault(
                CertificateCodec.ExtractPemBlock(cert_x.GetContentBytes(), "CERTIFICATE"));
        }
        // Returns null when neither key handle was found.
        return null;
    } // ExportEncrypted

    /// <summary>
    /// Imports a certificate and binds it to an existing key container
    /// </summary>
    ///
    public void ImportKeyBlob(byte [] importstring, string container, string location, int p)
    {
        // ProviderTypeFromName may change location, so the changed value is used for both CspParameters below.
        uint spec = QuadeRix.CryptoProviderHandle.ProviderTypeFromName(ref location);

        CspKeyContainerInfo k1 =  new
             CspKeyContainerInfo(
            
            // Select the key location
            new CspParameters((int)spec, location, container));

        // Checks that the named container exists before it is used. A missing container raises
        // error 221 instead of letting RSACryptoServiceProvider create a new key under that name.
        if (!k1.Accessible)
        {
            string x = "Could not find key: a key with that name does not exist.";
            throw new SmtpException(221, (string)x);
        }

        CspParameters cp = new CspParameters((int)spec, location, container);

        // p selects which key pair of the container the provider uses.
        cp.KeyNumber = p;

        RSACryptoServiceProvider pz = new RSACryptoServiceProvider(cp);

        // The certificate is taken from the PEM text under the CERTIFICATE label.
        Byte[] bRawCert = CertificateCodec.ExtractPemPayload(importstring, "CERTIFICATE");
        
        X509Certificate2 rawCert =  new X509Certificate2((Byte[]) bRawCert);

        // With a non-empty container name, the certificate's public key blob must equal the
        // container's, otherwise error 282 is raised; an empty name skips this check.
        if (!CertificateCodec.IsEmptyText(container))
        {
            if (!CertificateCodec.BytesEqual(
                (rawCert.PublicKey.Key as RSACryptoServiceProvider).ExportCspBlob(false),
                pz.ExportCspBlob(false)))
            {
                throw new SmtpException(282, "The public key doesn't match!");
            }

        } // Empty
   
        // Setting the container key as PrivateKey links the stored certificate to that container;
        // the store is then opened, added to and closed here.
        rawCert.PrivateKey = pz;
        certStore.Open(OpenFlags.ReadWrite);
        certStore.Add(rawCert);
        certStore.Close();
    } // ImportKeyBlob

    /// <summary>
    /// Returns the bytes of a number, or null
    /// </summary>
    ///
    /// <param name="d">
    /// The number
    /// </param>
    ///
    private static Byte[] ToBytes(BigNum d)
    {
        // A null number gives null, so unset key parts leave the matching RSAParameters field
        // null.
        return (d?.ToByteArray());
    } // ToBytes

    internal sealed class DerivationSettings
    {
        internal string Label;

        internal Byte[] Primary;

        internal Byte[] Secondary;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal struct FileEntry
    {
        internal System.IO.FileInfo File;

        internal string Name;
    }
#endregion

    } // class RegistryStoreHandler
} // namespace SmtpOpsu
