using MelmeTro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net.Security;

namespace QuadeRix
{
    internal sealed class CertificateStore5 : CipherRunner, IFileSessionWriter
    {
        public CertificateStore5() : base(new object())
        {
        }

        public override void Dispose4(bool disposing)
        {
            if (disposing)
            {
                CloseStore();
            }
            base.Dispose4(disposing);
        }

        X509Store store;
        byte[] keyData;
        string storePassword;
        string certificateFilter;
        CertificateInfo2 certificateInfo;

        /// <summary>
        /// An i of 0 selects the current user location, and any other value selects the local
        /// machine. The store is opened for read-write because other methods add and remove
        /// certificates.
        /// </summary>
        public void OpenStore(int i, byte[] certStore, string storePassword)
        {
            this.storePassword = storePassword;
            if (i == 0)
                store = new X509Store(DataCodec.DecodeDefault(certStore), StoreLocation.CurrentUser);
            else
                store = new X509Store(DataCodec.DecodeDefault(certStore), StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
        }

        public void CloseStore()
        {
            // Setting store to null afterwards makes a repeated close, for example from Dispose,
            // do nothing.
            if (store != null) //only if the store isn't closed
            {
                store.Close();
                store = null;
            }
        }

        /// <summary>
        /// Remembers the filter and key bytes for later calls such as ExportPfx and
        /// CreateCertificateRequest. A certificate matches on an exact subject, on a
        /// comma-separated subject match if nothing has matched yet, or on its key bytes. An
        /// exact-subject or key match made later in the loop replaces an earlier one. With no
        /// match, an empty CertificateInfo2 is returned.
        /// </summary>
        public CertificateInfo2 GetCertificateInfo(string serial, byte[] publicKey)
        {
            certificateFilter = serial;
            keyData = DataCodec.CopyBytes(publicKey);
            X509Certificate2 cert = null;
            foreach (X509Certificate2 c in store.Certificates)
            {
                // An empty serial skips both subject tests, so only the key comparison can select
                // a certificate.
                if (serial.Length > 0 && serial == c.Subject)
                    cert = c;
                else if (cert == null && serial.Length > 0 && CertificateCodec.ContainsCommaSeparated(serial, c.Subject))
                    cert = c;
                else if (DataCodec.BytesEqual(CertificateCodec.ReadPrivateKeyInfo(publicKey), c.Export(X509ContentType.Cert)))
                    cert = c;
            }

            certificateInfo = new CertificateInfo2();
            if (cert == null)
                return certificateInfo;

            certificateInfo.SetRawData(DataCodec.CopyBytes(cert.RawData));
            certificateInfo.SetNotBefore(FormatNotBefore(cert));
            certificateInfo.SetNotAfter(FormatNotAfter(cert));
            certificateInfo.SetExtensions(GetExtensions(cert));
            certificateInfo.SetIssuer(ReverseNameOrder(cert.Issuer));
            certificateInfo.SetFriendlyName(GetFriendlyName(cert));
            certificateInfo.SetKeyAlgorithm(GetKeyAlgorithm(cert));
            certificateInfo.SetKeySize(cert.PublicKey.Key.KeySize);
            certificateInfo.SetSerialNumber(cert.SerialNumber);
            certificateInfo.SetSignatureAlgorithm(GetSignatureAlgorithm(cert));
            certificateInfo.SetSubject(ReverseNameOrder(cert.Subject));
            certificateInfo.SetMd5Thumbprint(CertificateCodec.ComputeHashString("MD5", cert.RawData));
            certificateInfo.SetSha1Thumbprint(CertificateCodec.ComputeHashString("SHA1", cert.RawData));
            certificateInfo.SetVersion(GetVersionString(cert));
            return certificateInfo;
        }

        /// <summary>
        /// Reverses the order of the name components. "CN=a, O=b, C=c" becomes "C=c, O=b, CN=a".
        /// Stray commas are trimmed from each part, and only the part that ends up last gets no
        /// trailing ", ".
        /// </summary>
        private string ReverseNameOrder(string name)
        {
            string[] parts = name.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
            name = "";
            for (int i = 0; i < parts.Length; i++)
            {
                string part;
                if (name.Length <= 0)
                    part = parts[i].Trim(new char[] { ',' });
                else
                    part = parts[i].Trim(new char[] { ',' }) + ", ";
                name = part + name;
            }
            return name;
        }

        /// <summary>
        /// Removes every certificate whose friendly name or subject equals the name, so duplicates
        /// are all removed.
        /// </summary>
        public void DeleteCertificate(string name)
        {
            foreach (X509Certificate2 cert in store.Certificates)
            {
                if (name == cert.FriendlyName || name == cert.Subject)
                    store.Remove(cert);
            }
        }

        protected internal string FormatNotBefore(X509Certificate2 cert)
        {
            return RssDate.FormatDate(cert.NotBefore, "dd-MMM-yyyy HH:mm:ss");
        }

        protected internal string FormatNotAfter(X509Certificate2 cert)
        {
            return RssDate.FormatDate(cert.NotAfter, "dd-MMM-yyyy HH:mm:ss");
        }

        protected internal UntypedList GetExtensions(X509Certificate2 cert)
        {
            UntypedList list = new UntypedList();
            IEnumerator enumerator = cert.Extensions.GetEnumerator();

            while (enumerator.MoveNext())
            {
                X509Extension ext = (X509Extension)enumerator.Current;
                list.Add(new BinaryPayload2(ext.Oid.Value, ext.RawData));
            }
            return list;
        }

        /// <summary>
        /// Falls back to the subject when there is no friendly name, so the caller never gets an
        /// empty name for a found certificate.
        /// </summary>
        protected internal string GetFriendlyName(X509Certificate2 cert)
        {
            if (cert.FriendlyName.Length > 0)
                return cert.FriendlyName;
            else return cert.Subject;
        }

        /// <summary>
        /// Returns the private key as PEM for RSA or DSA keys, or an empty string when there is no
        /// match or the key type is something else. Reading PrivateKey needs the key to be present
        /// in the store.
        /// </summary>
        public string ExportPrivateKey(string name, string password)
        {
            X509Certificate2 cert = null;
            // As in the other lookups by name, a match on friendly name or subject is accepted,
            // and the last match in the store wins.
            foreach (X509Certificate2 c in store.Certificates)
            {
                if (name == c.FriendlyName || name == c.Subject)
                {
                    cert = c;
                }
            }

            if (cert != null)
            {
                if (cert.PrivateKey is RSA)
                {
                    RSAParameters rp = ((RSA)cert.PrivateKey).ExportParameters(true);
                    RsaPrivateKey3 pub = new RsaPrivateKey3();
                    // Version 0 marks the two-prime RSA private key form.
                    pub.Version.Value = 0;
                    pub.Modulus.Magnitude = new BigIntegerValue(1, rp.Modulus).ToByteArray();
                    pub.PublicExponent.Magnitude = new BigIntegerValue(1, rp.Exponent).ToByteArray();
                    pub.PrivateExponent.Magnitude = new BigIntegerValue(1, rp.D).ToByteArray();
                    pub.Prime1.Magnitude = new BigIntegerValue(1, rp.P).ToByteArray();
                    pub.Prime2.Magnitude = new BigIntegerValue(1, rp.Q).ToByteArray();
                    pub.Exponent1.Magnitude = new BigIntegerValue(1, rp.DP).ToByteArray();
                    pub.Exponent2.Magnitude = new BigIntegerValue(1, rp.DQ).ToByteArray();
                    pub.Coefficient.Magnitude = new BigIntegerValue(1, rp.InverseQ).ToByteArray();
                    pub.OtherPrimes.DefiniteLength = false;

                    BagAttributesSequence info = new BagAttributesSequence();
                    info.header.Value = 0;
                    info.localAttributes.Algorithm.Value = "1.2.840.113549.1.1.1";
                    info.extraAttributes.Content = pub.Encode2();
                    info.defaultValue.DefiniteLength = false;
                    return DataCodec.DecodeDefault(DataCodec.WrapPem(info.Encode2(), "RSA PRIVATE KEY"));
                }
                else if (cert.PrivateKey is DSA)
                {
                    DSAParameters rp = ((DSA)cert.PrivateKey).ExportParameters(true);
                    PublicKeyInfo dsapub = new PublicKeyInfo();
                    dsapub.Algorithm.Magnitude = new BigIntegerValue(1, rp.P).ToByteArray();
                    dsapub.Parameters.Magnitude = new BigIntegerValue(1, rp.Q).ToByteArray();
                    dsapub.PublicKey.Magnitude = new BigIntegerValue(1, rp.G).ToByteArray();
                    Utf8Counter intx = new Utf8Counter();
                    intx.Magnitude = new BigIntegerValue(1, rp.X).ToByteArray();
                    BagAttributesSequence info = new BagAttributesSequence();
                    info.header.Value = 0;
                    info.localAttributes.Algorithm.Value = "1.2.840.10040.4.1";
                    info.localAttributes.Parameters.SetDefiniteLength(true);
                    info.localAttributes.Parameters = dsapub;
                    info.extraAttributes.Content = intx.Encode2();
                    info.defaultValue.DefiniteLength = false;
                    return DataCodec.DecodeDefault(DataCodec.WrapPem(info.Encode2(), "DSA PRIVATE KEY"));
                }
            }
            return "";
        }

        public bool HasPrivateKey(string name)
        {
            X509Certificate2 cert = null;
            foreach (X509Certificate2 c in store.Certificates)
            {
                if (name == c.FriendlyName || name == c.Subject)
                {
                    cert = c;
                }
            }

            if (cert != null)
                return cert.HasPrivateKey;
            return false;
        }

        /// <summary>
        /// Casts the private key, or the public key when there is none, to ICspAsymmetricAlgorithm,
        /// so the key must come from a CSP-based provider.
        /// </summary>
        public string GetKeyContainerName(string name)
        {
            X509Certificate2 cert = null;
            foreach (X509Certificate2 c in store.Certificates)
            {
                if (name == c.FriendlyName || name == c.Subject)
                {
                    cert = c;
                }
            }

            if (cert != null)
                return ((ICspAsymmetricAlgorithm)(cert.HasPrivateKey ? cert.PrivateKey : cert.PublicKey.Key)).CspKeyContainerInfo.KeyContainerName;
            return "";
        }

        /// <summary>
        /// Uses the same matching rules as GetCertificateInfo, except that it compares the raw
        /// public key bytes directly. Returns an empty string when nothing matches or the key is
        /// neither RSA nor DSA.
        /// </summary>
        public string ExportPublicKey(string serial, byte[] publicKey)
        {
            X509Certificate2 cert = null;
            foreach (X509Certificate2 c in store.Certificates)
            {
                if (serial == c.Subject)
                    cert = c;
                else if (cert == null && CertificateCodec.ContainsCommaSeparated(serial, c.Subject))
                    cert = c;
                else if (DataCodec.BytesEqual(publicKey, c.PublicKey.EncodedKeyValue.RawData))
                    cert = c;
            }

            if (cert != null)
            {
                if (cert.PublicKey.Oid.Value == "1.2.840.113549.1.1.1")
                {
                    byte[] key = cert.GetPublicKey();
                    // The extra leading zero byte is the BIT STRING unused-bits count, so the key
                    // bytes are shifted one place to the right.
                    byte[] bits = new byte[key.Length + 1];
                    Array.Copy(key, 0, bits, 1, key.Length);

                    PublicKeyBody info = new PublicKeyBody();
                    info.AlgorithmField.Algorithm.Value = "1.2.840.113549.1.1.1";
                    info.PublicKeyBits.Value = bits;
                    return DataCodec.DecodeDefault(DataCodec.WrapPem(info.Encode2(), "RSA PUBLIC KEY"));
                }
                else if (cert.PublicKey.Oid.Value == "1.2.840.10040.4.1")
                {
                    Asn1Element dsaParams = new Asn1Element();
                    dsaParams.SetTag(48);
                    // The DSA parameters (p, q, g) come from the certificate and are carried as a
                    // SEQUENCE, which is tag 48.
                    dsaParams.ReadFrom(cert.PublicKey.EncodedParameters.RawData);
                    byte[] key = cert.GetPublicKey();
                    byte[] bits = new byte[key.Length + 1];
                    Array.Copy(key, 0, bits, 1, key.Length);

                    PublicKeyBody info = new PublicKeyBody();
                    info.AlgorithmField.Algorithm.Value = "1.2.840.10040.4.1";
                    info.AlgorithmField.Parameters.DefiniteLength = true;
                    info.AlgorithmField.Parameters.Tag = 48;
                    info.AlgorithmField.Parameters = dsaParams;
                    info.PublicKeyBits.Value = bits;
                    return DataCodec.DecodeDefault(DataCodec.WrapPem(info.Encode2(), "DSA PUBLIC KEY"));
                }
            }
            return "";
        }

        /// <summary>
        /// Only the RSA and DSA key OIDs are mapped; any other algorithm gives an empty string.
        /// </summary>
        protected internal string GetKeyAlgorithm(X509Certificate2 cert)
        {
            string pKAlgorithm = cert.GetKeyAlgorithm();
            if (pKAlgorithm == "1.2.840.113549.1.1.1")
            {
                return "RSA_RSA";
            }
            else if (pKAlgorithm == "1.2.840.10040.4.1")
            {
                return "X957_DSA";
            }
            return "";
        }

        /// <summary>
        /// SHA-1 RSA and DSA OIDs map to fixed labels, and any other OID is returned as it is.
        /// </summary>
        protected internal string GetSignatureAlgorithm(X509Certificate2 cert)
        {
            if (cert.SignatureAlgorithm.Value == "1.3.14.3.2.29")
            {
                return "sha1RSA";
            }
            else if (cert.SignatureAlgorithm.Value == "1.2.840.113549.1.1.5")
            {
                return "RSA_SHA1RSA";
            }
            else if (cert.SignatureAlgorithm.Value.Equals("1.2.840.10040.4.3"))
            {
                return "DATA_STRUCTURE";
            }

            return cert.SignatureAlgorithm.Value;
        }

        /// <summary>
        /// Versions outside 1 to 3 give an empty string.
        /// </summary>
        protected internal string GetVersionString(X509Certificate2 cert)
        {
            switch (cert.Version)
            {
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
        /// Logs every certificate in the open store as PEM, along with its subject, issuer,
        /// signature algorithm and whether it has a private key.
        /// </summary>
        public void ExportChain(CertificateManager manager)
        {
            for (int i = 0; i < store.Certificates.Count; i++)
            {
                byte[] bcert = DataCodec.WrapPem(store.Certificates[i].RawData, "CERTIFICATE");

                Certificate reader = new Certificate(bcert);
                manager.LogKeyEntry(bcert, reader.GetSubject(), reader.GetIssuer(), reader.GetSignatureAlgorithm(), reader.HasPrivateKey());
            }
        }

        /// <summary>
        /// Builds a private key object from the exported RSA or DSA parameters. Returns null when
        /// there is no match or the key type is something else.
        /// </summary>
        public IPrivateKey GetPrivateKeyInfo(string name, string password)
        {
            X509Certificate2 cert = null;
            foreach (X509Certificate2 c in store.Certificates)
            {
                if (name == c.FriendlyName || name == c.Subject)
                {
                    cert = c;
                }
            }

            if (cert != null)
            {
                if (cert.PrivateKey is RSA)
                {
                    RSAParameters rp = ((RSA)cert.PrivateKey).ExportParameters(true);

                    object cryptoInfo = new RsaPrivateCrtKeySpec2(new BigIntegerValue(1, rp.Modulus), new BigIntegerValue(1, rp.Exponent), new BigIntegerValue(1, rp.D), new BigIntegerValue(1, rp.P), new BigIntegerValue(1, rp.Q),
                        new BigIntegerValue(1, rp.DP), new BigIntegerValue(1, rp.DQ), new BigIntegerValue(1, rp.InverseQ));

                    AsymmetricKey2 certProvider = AsymmetricKey2.Create("RSA") as AsymmetricKey2;
                    return (object)certProvider.CreateKeyAgreement((KeySpec)cryptoInfo) as IPrivateKey;
                }
                else if (cert.PrivateKey is DSA)
                {
                    DSAParameters rp = ((DSA)cert.PrivateKey).ExportParameters(true);

                    object cryptoInfo = new DsaPrivateKeySpec2(new BigIntegerValue(1, rp.X), new BigIntegerValue(1, rp.P), new BigIntegerValue(1, rp.Q),
                        new BigIntegerValue(1, rp.G));

                    AsymmetricKey2 certProvider = AsymmetricKey2.Create("DSA") as AsymmetricKey2;
                    return (object)certProvider.CreateKeyAgreement((KeySpec)cryptoInfo) as IPrivateKey;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a public key object for RSA or DSA keys held by a CryptoServiceProvider. Any
        /// other key type, or no match, gives null.
        /// </summary>
        public ICertificate GetPublicKeyInfo(string serial, byte[] publicKey)
        {
            X509Certificate2 cert = null;

            foreach (X509Certificate2 c in store.Certificates)
            {
                if (serial == c.Subject)
                    cert = c;
                else if (cert == null && CertificateCodec.ContainsCommaSeparated(serial, c.Subject))
                    cert = c;
                else if (DataCodec.BytesEqual(publicKey, c.PublicKey.EncodedKeyValue.RawData))
                    cert = c;
            }

            if (cert != null)
            {
                if (cert.PublicKey.Key is RSACryptoServiceProvider)
                {
                    RSAParameters rp = ((RSA)((X509Certificate2)cert).PublicKey.Key).ExportParameters(false);
                    BigIntegerValue m = new BigIntegerValue(1, rp.Modulus);
                    BigIntegerValue e = new BigIntegerValue(1, rp.Exponent);
                    object kParams = new KeyPair(m, e);
                    AsymmetricKey2 certProvider = AsymmetricKey2.Create("RSA") as AsymmetricKey2;
                    object provider = certProvider.CreateSignature((KeySpec)kParams);
                    return (ICertificate)provider;
                }
                else if (cert.PublicKey.Key is DSACryptoServiceProvider)
                {
                    DSAParameters rp = ((DSACryptoServiceProvider)((X509Certificate2)cert).PublicKey.Key).ExportParameters(false);

                    BigIntegerValue y = new BigIntegerValue(1, rp.Y);
                    BigIntegerValue p = new BigIntegerValue(1, rp.P);
                    BigIntegerValue q = new BigIntegerValue(1, rp.Q);
                    BigIntegerValue g = new BigIntegerValue(1, rp.G);
                    object kParams = new DsaPublicKeySpec2(y, p, q, g);
                    AsymmetricKey2 certProvider = AsymmetricKey2.Create("DSA") as AsymmetricKey2;
                    object provider = certProvider.CreateSignature((KeySpec)kParams);
                    return (ICertificate)provider;
                }
            }
            return null;
        }

        /// <summary>
        /// There is no native handle for this store type, so both the getter and the setter throw.
        /// </summary>
        public IntPtr GetHandle()
        {
            throw new ProtocolException(ProviderBase.ErrorProtocol, "Functionality not available");
        }

        public void SetHandle(IntPtr handle)
        {
            throw new ProtocolException(ProviderBase.ErrorProtocol, "Functionality not available");
        }

        /// <summary>
        /// The value -1 means there is no hardware slot.
        /// </summary>
        public int GetSlotIndex()
        {
            return -1;
        }

        /// <summary>
        /// The result starts with the matched certificate, followed by its issuers in order. It is
        /// empty when no certificate matches.
        /// </summary>
        public Certificate[] FindCertificates(string name)
        {
            UntypedList cList = new UntypedList();
            X509Certificate2 cert = null;
            foreach (X509Certificate2 c in store.Certificates)
            {
                if (name == c.FriendlyName || name == c.Subject)
                {
                    cert = c;
                }
            }

            if (cert != null)
            {
                byte[] der = DataCodec.WrapPem(cert.RawData, "CERTIFICATE");
                cList.Add(new Certificate(der));
                BuildChain(cert.Subject, cert.Issuer, cList);
            }

            return cList.ToArray(typeof(Certificate)) as Certificate[];
        }

        /// <summary>
        /// Walks up the issuer chain one level for each call and stops at a self-signed
        /// certificate, where subject equals issuer. Current-user stores are searched before
        /// local-machine stores, and the first certificate whose subject equals the issuer wins.
        /// Nothing is added when no issuer is found.
        /// </summary>
        void BuildChain(string subject, string issuer, UntypedList list)
        {
            if (subject != issuer)
            {
                CertificateManager manager = new CertificateManager(null, new object());
                string[] stores = DataCodec.SplitString(manager.ListCurrentUserStores(), "\r\n", true, false);
                //search in current user store
                for (int i = 0; i < stores.Length; i++)
                {
                    string s = stores[i];
                    X509Store st = new X509Store(s, StoreLocation.CurrentUser);
                    st.Open(OpenFlags.ReadOnly);
                    foreach (X509Certificate2 cert in st.Certificates)
                    {
                        if (issuer == cert.Subject)
                        {
                            byte[] der = DataCodec.WrapPem(cert.RawData, "CERTIFICATE");
                            // The store is closed before recursing, so each level of the chain
                            // holds at most one store open at a time.
                            st.Close();
                            list.Add(new Certificate(der));
                            BuildChain(cert.Subject, cert.Issuer, list);
                            return;
                        }
                    }
                    st.Close();
                }

                stores = DataCodec.SplitString(manager.ListLocalMachineStores(), "\r\n", true, false);
                //search in local machine store
                for (int i = 0; i < stores.Length; i++)
                {
                    string s = stores[i];
                    X509Store st = new X509Store(s, StoreLocation.LocalMachine);
                    st.Open(OpenFlags.ReadOnly);
                    foreach (X509Certificate2 cert in st.Certificates)
                    {
                        if (issuer.Equals(cert.Subject))
                        {
                            byte[] der = DataCodec.WrapPem(cert.RawData, "CERTIFICATE");
                            st.Close();
                            list.Add(new Certificate(der));
                            BuildChain(cert.Subject, cert.Issuer, list);
                            return;
                        }
                    }
                    st.Close();
                }

            }
        }

        /// <summary>
        /// The PKCS#12 data is built with the store password. An empty store password is passed as
        /// null so that the data can be opened without one. MachineKeySet, Exportable and
        /// PersistKeySet keep the key in the machine key store, leave it exportable and keep it
        /// after this object is gone.
        /// </summary>
        public void ImportCertificate(string subject, int validLength, int signatureSize, Certificate signer, CertificateInfo2 pubKey, UntypedList extensions,
            string sigAlg, int certVersion, string password)
        {
            byte[] cert = CertificateCodec.BuildPkcs12(subject, validLength, storePassword, signatureSize, signer, pubKey, extensions, certVersion, password);
            X509Certificate2 newCert;
            if (storePassword.Length > 0)
                newCert = new X509Certificate2(cert, storePassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            else
                newCert = new X509Certificate2(cert, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            // The store is opened and closed again around the add.
            store.Open(OpenFlags.ReadWrite);
            store.Add(newCert);
            store.Close();
        }

        /// <summary>
        /// Writes every certificate whose subject matches the filter saved by GetCertificateInfo,
        /// or every certificate when the filter is "*". All of them go together into the one file.
        /// An empty password is passed as null.
        /// </summary>
        public void ExportPfx(string filePath, string password)
        {
            store.Open(OpenFlags.ReadWrite);
            X509Certificate2Collection matches = new X509Certificate2Collection();
            foreach (X509Certificate2 cert in store.Certificates)
            {
                if (certificateFilter == "*" || CertificateCodec.ContainsCommaSeparated(certificateFilter, cert.Subject))
                    matches.Add(cert);
            }
            if (matches.Count > 0)
                File.WriteAllBytes(filePath, matches.Export(X509ContentType.Pfx,
                    password.Length == 0 ? null : password));
            store.Close();
        }

        /// <summary>
        /// An empty password is passed as null. The key flags are the same as in ImportCertificate.
        /// </summary>
        public void ImportPfxFile(string strCerPath, string password, string rootPath, int masterkey_number)
        {
            store.Open(OpenFlags.ReadWrite);
            X509Certificate2 newCert = new X509Certificate2(strCerPath, password.Length == 0 ? null : password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            store.Add(newCert);
            store.Close();
        }

        public void ImportRawCertificate(string subject, int validLength, int signatureSize, Certificate signer, CertificateInfo2 pubKey, UntypedList extensions,
            string sigAlg, int certVersion, string password)
        {
            byte[] der = CertificateCodec.BuildPkcs12(subject, validLength, storePassword, signatureSize, signer, pubKey, extensions, certVersion, password);

            X509Certificate2 newCert = null;
            if (storePassword.Length > 0)
                newCert = new X509Certificate2(der, storePassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            else
                newCert = new X509Certificate2(der, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            store.Open(OpenFlags.ReadWrite);
            store.Add(newCert);
            store.Close();
        }

        /// <summary>
        /// Signs the request's subject and public key as an X.509 certificate, using the key of the
        /// certificate last looked up by GetCertificateInfo. GetCertificateInfo must run first,
        /// because the issuer, the private key lookup and the public key lookup all read
        /// certificateFilter, keyData and certificateInfo.
        /// </summary>
        public string CreateCertificateRequest(byte[] certificate, long serialNumber, int validDays)
        {
            byte[] received = DataCodec.DecodePem(certificate, "NEW CERTIFICATE REQUEST");
            SignatureInfo req = new SignatureInfo();
            req.ReadFrom(received);
            Asn1Integer version = new Asn1Integer();
            // A version value of 2 is how X.509 encodes a version 3 certificate.
            version.Value = 2;
            CertificateBody cert_Req = new CertificateBody();
            cert_Req.CertificateField.Version.Inner = version;
            // The int64 serial number is turned into bytes and stored as a positive integer.
            cert_Req.CertificateField.SerialNumber.Magnitude = new BigIntegerValue(1, DataCodec.ToBytesInt64(serialNumber)).ToByteArray();
            cert_Req.CertificateField.Signature.Algorithm.Value = "1.2.840.113549.1.1.11";
            // The issuer name is built from the filter saved by GetCertificateInfo, not from the
            // request.
            cert_Req.CertificateField.Issuer.Value = CertificateCodec.ParseRdnSequence(certificateFilter);
            cert_Req.CertificateField.Validity.NotBefore.Text = CertificateCodec.FormatAsn1Time(DateTime.Now);
            Asn1Time notAfter = cert_Req.CertificateField.Validity.NotAfter;
            DateTime now = DateTime.Now;
            // The validity runs from now until validDays later. With validDays 365, a request
            // signed on 1 March is valid until 1 March of the next year.
            notAfter.Text = CertificateCodec.FormatAsn1Time(now.AddDays(validDays)); //how long from now the cert stays
            cert_Req.CertificateField.Subject = req.Algorithm.Subject;
            cert_Req.CertificateField.SubjectPublicKeyInfo.AlgorithmField.Algorithm.Value = "1.2.840.113549.1.1.1";
            cert_Req.CertificateField.SubjectPublicKeyInfo.PublicKeyBits = req.Algorithm.PublicKey.PublicKeyBits;
            cert_Req.AlgorithmField.Algorithm.Value = "1.2.840.113549.1.1.11";

            IEntryReader privKey = (IEntryReader)GetPrivateKeyInfo(certificateInfo.GetSubject(), storePassword);
            IEntryAccessor pubKey = (IEntryAccessor)GetPublicKeyInfo(certificateFilter, keyData);
            // Returns null when the private key to sign with cannot be found.
            if (privKey == null)
                return null;

            RSAParameters rsa2 = default(RSAParameters);
            if (ExportPublicKey(certificateFilter, keyData).Length > 0)
            {
                rsa2.Modulus = ToBytes(pubKey.GetModulus());
                rsa2.Exponent = ToBytes(pubKey.GetPublicExponent());
            }
            // Private key values are set after the public ones, so when both exist the modulus
            // from the private key is the one used.
            if (HasPrivateKey(certificateInfo.GetSubject()))
            {
                rsa2.Modulus = ToBytes(privKey.GetModulus());
                rsa2.D = ToBytes(privKey.GetPublicExponent());
                if (privKey is IEntryBuilder)
                {
                    IEntryBuilder rp = (IEntryBuilder)privKey;
                    rsa2.Exponent = ToBytes(rp.GetPrivateExponent());
                    rsa2.P = ToBytes(rp.GetPrimeP());
                    rsa2.Q = ToBytes(rp.GetPrimeQ());
                    rsa2.DP = ToBytes(rp.GetPrimeExponentP());
                    rsa2.DQ = ToBytes(rp.GetPrimeExponentQ());
                    rsa2.InverseQ = ToBytes(rp.GetCrtCoefficient());
                }
            }

            CustomRsaProvider certProvider = new CustomRsaProvider();
            certProvider.ImportParameters(rsa2);
            byte[] signature = certProvider.ComputeSignature(cert_Req.CertificateField.Encode2(), new Sha256HashAlgorithm());
            // A zero byte is put in front, as in ExportPublicKey, so the value starts with a BIT
            // STRING unused-bits count of 0. A 128-byte signature becomes 129 bytes.
            if (signature != null && signature.Length > 0)
            {
                byte[] newSig = new byte[signature.Length + 1];
                Array.Copy(signature, 0, newSig, 1, signature.Length);
                cert_Req.ValueField.Value = newSig;
            }
            else
                cert_Req.ValueField.Value = signature;

            return DataCodec.DecodeDefault(DataCodec.WrapPem(cert_Req.Encode2(), "CERTIFICATE"));
        }

        /// <summary>
        /// Binds the certificate to an existing key container of provider type 1 (RSA full). The
        /// check comes first because constructing RSACryptoServiceProvider with these parameters
        /// would otherwise create a new key under that name.
        /// </summary>
        public void ImportWithKeyContainer(byte[] certificate, string container, string providerName, int key)
        {
            CspKeyContainerInfo cont = new CspKeyContainerInfo(new CspParameters(1, providerName, container));
            if (!cont.Accessible)
            {
                throw new ProtocolException(221, "Could not find key: a key with that name does not exist.");
            }
            CspParameters param = new CspParameters(1, providerName, container);
            // KeyNumber chooses which key pair in the container to use, such as the exchange or
            // signature key.
            param.KeyNumber = key;

            RSACryptoServiceProvider cert = new RSACryptoServiceProvider(param);
            byte[] received = DataCodec.DecodePem(certificate, "CERTIFICATE");
            X509Certificate2 cert2 = new X509Certificate2(received);
            cert2.PrivateKey = cert;

            store.Open(OpenFlags.ReadWrite);
            store.Add(cert2);
            store.Close();
        }

        /// <summary>
        /// A null value passes through as null, so RSAParameters fields with no value stay unset.
        /// </summary>
        static byte[] ToBytes(BigIntegerValue value)
        {
            if (value == null)
                return null;

            else
                return value.ToByteArray();

        }
    }
}
