using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace FenreNix
{
    internal sealed class CertificateStore3 : SocketConnection, IBusGateway
    {
        private ConfigurationRecord certificateInfo;
        private CertificateStore2.StoreContext context;

        public CertificateStore3() : base(new object())
        {
        }

        public override void Release(bool disposing)
        {
            bool bKeep = !disposing;

            if (!bKeep)
            {
                Reset();
            }

            base.Release(disposing);
        }

        public void Emit(int storeIndex, byte[] storeb, string password)
        {
            context.location = password;
            string resultStr = PemConverter.DecodeDefault(storeb);
            context.store = new X509Store(resultStr, storeIndex == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
            context.store.Open(OpenFlags.ReadWrite);
        }

        public void Reset()
        {
            if (context.store != null)
            {
                context.store.Close();
                context.store = null;
            }
        }

        public ConfigurationRecord FetchPayload(string subject, byte[] rawdata)
        {
            context.storeName = subject;
            context.rawData = PemConverter.CopyBytes(rawdata);
            X509Certificate2Enumerator certs = (X509Certificate2Enumerator)context.store.Certificates.GetEnumerator();
            X509Certificate2 validCert = null;
            while (certs.MoveNext())
            {
                if (subject.Length > 0 && string.Equals(subject, certs.Current.Subject))
                {
                    validCert = certs.Current;
                }
                else if (validCert == null && subject.Length > 0 && CertificateCodec.ContainsListItem(subject, certs.Current.Subject))
                {
                    validCert = certs.Current;
                }
                else if (PemConverter.BytesEqual(CertificateCodec.ParseSshKeyBlob(rawdata), certs.Current.Export(X509ContentType.Cert)))
                {
                    validCert = certs.Current;
                }
            }
            certificateInfo = new ConfigurationRecord();
            if (validCert == null)
            {
                return certificateInfo;
            }
            else
            {
                certificateInfo.SetPayload(PemConverter.CopyBytes(validCert.RawData));
                certificateInfo.SetTitle(FormatValidFrom(validCert));
                certificateInfo.SetContentType(FormatValidTo(validCert));
                certificateInfo.SetItems(GetExtensions(validCert));
                certificateInfo.SetLabel(EncodeOid(validCert.Issuer));
                certificateInfo.SetSubject(GetFriendlyName(validCert));
                certificateInfo.SetSummary(GetKeyAlgorithm(validCert));
                certificateInfo.SetCount(validCert.PublicKey.Key.KeySize);
                certificateInfo.SetKeywords(validCert.SerialNumber);
                certificateInfo.SetComment(GetSignatureAlgorithm(validCert));
                certificateInfo.SetCategory(EncodeOid(validCert.Subject));
                certificateInfo.SetOwner(CertificateCodec.ComputeHashBase64("MD5", validCert.RawData));
                certificateInfo.SetAuthor(CertificateCodec.ComputeHashBase64("SHA1", validCert.RawData));
                certificateInfo.SetVersion(GetVersion(validCert));
            }
            return certificateInfo;
        }

        private string EncodeOid(string oid)
        {
            string[] arr;
            string ans = "";
            arr = oid.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in arr)
            {
                if (ans.Length == 0)
                {
                    ans = s.TrimStart(new Char[] { ',' });
                    continue;
                }
                ans = s.TrimStart(new char[] { ',' }) + ", " + ans;
            }
            return ans;
        }

        public void Detach(string certname)
        {
            X509Certificate2Enumerator certs = (X509Certificate2Enumerator)context.store.Certificates.GetEnumerator();
            while (certs.MoveNext())
            {
                if (string.Equals(certname, certs.Current.FriendlyName) || string.Equals(certname, certs.Current.Subject))
                {
                    context.store.Remove(certs.Current);
                }
            }
        }

        protected internal string FormatValidFrom(X509Certificate2 cert)
        {
            return DateHelper.FormatDateString(cert.NotBefore, "dd-MMM-yyyy HH:mm:ss");
        }

        protected internal string FormatValidTo(X509Certificate2 cert)
        {
            return DateHelper.FormatDateString(cert.NotAfter, "dd-MMM-yyyy HH:mm:ss");
        }

        protected internal TrackedArrayList GetExtensions(X509Certificate2 cert)
        {
            TrackedArrayList csrSeq = new TrackedArrayList();
            X509ExtensionEnumerator enumerator = (X509ExtensionEnumerator)cert.Extensions.GetEnumerator();
            while (enumerator.MoveNext())
            {
                AsnEncodedData asnEncodedData = ((AsnEncodedData)enumerator.Current);
                csrSeq.Add(new NamedBlob(((X509Extension)asnEncodedData).Oid.Value, (((X509Extension)asnEncodedData).RawData)));
            }
            return csrSeq;
        }

        protected internal string GetFriendlyName(X509Certificate2 cert)
        {
            return cert.FriendlyName.Length > 0 ? cert.FriendlyName : cert.Subject;
        }

        public string BuildKey(string certname, string password)
        {
            X509Certificate2Enumerator certs = (X509Certificate2Enumerator)context.store.Certificates.GetEnumerator();
            X509Certificate2 validCert = null;
            while (certs.MoveNext())
            {
                if (string.Equals(certname, certs.Current.FriendlyName) || string.Equals(certname, certs.Current.Subject))
                {
                    validCert = certs.Current;
                }
            }
            if (validCert != null)
            {
                if (validCert.PrivateKey is RSA)
                {
                    RSAParameters parameters = ((RSA)validCert.PrivateKey).ExportParameters(true);

                    RsaPrivateKey RSA = new RsaPrivateKey();
                    RSA.Version.Value = 0;
                    RSA.Modulus.payload = new BigIntegerWrapper(1, parameters.Modulus).ToByteArray();
                    RSA.PublicExponent.payload = new BigIntegerWrapper(1, parameters.Exponent).ToByteArray();
                    RSA.PrivateExponent.payload = new BigIntegerWrapper(1, parameters.D).ToByteArray();
                    RSA.Prime1.payload = new BigIntegerWrapper(1, parameters.P).ToByteArray();
                    RSA.Prime2.payload = new BigIntegerWrapper(1, parameters.Q).ToByteArray();
                    RSA.Exponent1.payload = new BigIntegerWrapper(1, parameters.DP).ToByteArray();
                    RSA.Exponent2.payload = new BigIntegerWrapper(1, parameters.DQ).ToByteArray();
                    RSA.Coefficient.payload = new BigIntegerWrapper(1, parameters.InverseQ).ToByteArray();
                    RSA.OtherPrimeInfos.DefiniteLength = false;

                    ComposedContent PKI = new ComposedContent();
                    PKI.Version.Value = 0;
                    PKI.Validity.Algorithm.Value = "1.2.840.113549.1.1.1";
                    PKI.Algorithm.Data = RSA.Encode();
                    PKI.Optional.DefiniteLength = false;

                    byte[] pkibytes = PKI.Encode();
                    return PemConverter.DecodeDefault(PemConverter.ExtractPemSection(pkibytes, "RSA PRIVATE KEY"));
                }
                else if (validCert.PrivateKey is DSA)
                {
                    DSAParameters parameters = ((DSACryptoServiceProvider)validCert.PrivateKey).ExportParameters(true);

                    FrameCodec param = new FrameCodec();
                    param.Prefix.payload = new BigIntegerWrapper(1, parameters.P).ToByteArray();
                    param.Suffix.payload = new BigIntegerWrapper(1, parameters.Q).ToByteArray();
                    param.Trailer.payload = new BigIntegerWrapper(1, parameters.G).ToByteArray();

                    TypeHelpers DSA = new TypeHelpers();
                    ((ByteArrayPacket)DSA).payload = new BigIntegerWrapper(1, parameters.X).ToByteArray();

                    ComposedContent PK = new ComposedContent();
                    PK.Version.Value = 0;
                    PK.Validity.Algorithm.Value = "1.2.840.10040.4.1";
                    PK.Validity.Parameters.SetDefiniteLength(true);
                    PK.Validity.Parameters = param;
                    PK.Algorithm.Data = DSA.Encode();
                    PK.Optional.DefiniteLength = false;

                    byte[] privBytes = PK.Encode();
                    return PemConverter.DecodeDefault(PemConverter.ExtractPemSection(privBytes, "DSA PRIVATE KEY"));
                }
            }
            return "";
        }

        public bool HasRoute(string certname)
        {
            X509Certificate2Enumerator certs = (X509Certificate2Enumerator)context.store.Certificates.GetEnumerator();
            X509Certificate2 validCert = null;
            while (certs.MoveNext())
            {
                if (string.Equals(certname, certs.Current.FriendlyName) || string.Equals(certname, certs.Current.Subject))
                {
                    validCert = certs.Current;
                }
            }
            if (validCert != null)
            {
                return validCert.HasPrivateKey;
            }
            return false;
        }

        public string ResolveName(string certname)
        {
            X509Certificate2Enumerator certs = (X509Certificate2Enumerator)context.store.Certificates.GetEnumerator();
            X509Certificate2 validCert = null;
            while (certs.MoveNext())
            {
                if (string.Equals(certname, certs.Current.FriendlyName) || string.Equals(certname, certs.Current.Subject))
                {
                    validCert = certs.Current;
                }
            }
            if (validCert != null)
            {
                ICspAsymmetricAlgorithm key = (ICspAsymmetricAlgorithm)(validCert.HasPrivateKey ? validCert.PrivateKey : validCert.PublicKey.Key);
                return key.CspKeyContainerInfo.KeyContainerName;
            }
            return "";
        }

        public string Encode(string keyName, byte[] rawdata)
        {
            X509Certificate2Enumerator certs = (X509Certificate2Enumerator)context.store.Certificates.GetEnumerator();
            X509Certificate2 validCert = null;
            while (certs.MoveNext())
            {
                if (string.Equals(keyName, certs.Current.Subject))
                {
                    validCert = certs.Current;
                }
                else if (validCert == null && CertificateCodec.ContainsListItem(keyName, certs.Current.Subject))
                {
                    validCert = certs.Current;
                }
                else if (PemConverter.BytesEqual(rawdata, certs.Current.PublicKey.EncodedKeyValue.RawData))
                {
                    validCert = certs.Current;
                }
            }
            if (validCert != null)
            {
                if (string.Equals(validCert.PublicKey.Oid.Value, "1.2.840.113549.1.1.1"))
                {
                    byte[] paramArr = validCert.GetPublicKey();

                    byte[] paramArrNew = new byte[paramArr.Length + 1];
                    System.Array.Copy(paramArr, 0, paramArrNew, 1, paramArr.Length);
                    PublicKeyInfoHandler rsaOpenCertificate = new PublicKeyInfoHandler();
                    rsaOpenCertificate.AlgorithmIdentifier.Algorithm.Value = "1.2.840.113549.1.1.1";
                    rsaOpenCertificate.PublicKey.Bits = paramArrNew;
                    return PemConverter.DecodeDefault(PemConverter.ExtractPemSection(rsaOpenCertificate.Encode(), "RSA PUBLIC KEY"));
                }
                else if (string.Equals(validCert.PublicKey.Oid.Value, "1.2.840.10040.4.1"))
                {
                    AsnElement param = new AsnElement();
                    param.SetTag(48);
                    param.Decode(validCert.PublicKey.EncodedParameters.RawData);
                    byte[] temparr = validCert.GetPublicKey();
                    byte[] temparr2 = new byte[temparr.Length + 1];
                    Array.Copy(temparr, 0, temparr2, 1, temparr.Length);
                    PublicKeyInfoHandler dsaOpenCertificate = new PublicKeyInfoHandler();
                    dsaOpenCertificate.AlgorithmIdentifier.Algorithm.Value = "1.2.840.10040.4.1";
                    dsaOpenCertificate.AlgorithmIdentifier.Parameters.DefiniteLength = true;
                    dsaOpenCertificate.AlgorithmIdentifier.Parameters.Tag = 48;
                    dsaOpenCertificate.AlgorithmIdentifier.Parameters = param;
                    dsaOpenCertificate.PublicKey.Bits = temparr2;
                    return PemConverter.DecodeDefault(PemConverter.ExtractPemSection(dsaOpenCertificate.Encode(), "DSA PUBLIC KEY"));
                }
            }
            return "";
        }

        protected internal string GetKeyAlgorithm(X509Certificate2 cert)
        {
            string perm = cert.GetKeyAlgorithm();
            if (string.Equals(perm, "1.2.840.113549.1.1.1"))
            {
                return "RSA_RSA";
            }
            else if (string.Equals(perm, "1.2.840.10040.4.1"))
            {
                return "X957_DSA";
            }
            return "";
        }

        protected internal string GetSignatureAlgorithm(X509Certificate2 cert)
        {
            if (string.Equals(cert.SignatureAlgorithm.Value, "1.3.14.3.2.29"))
            {
                return "sha1RSA";
            }

            else if (string.Equals(cert.SignatureAlgorithm.Value, "1.2.840.113549.1.1.5"))
            {
                return "RSA_SHA1RSA";
            }

            else if (cert.SignatureAlgorithm.Value.Equals("1.2.840.10040.4.3"))
            {
                return "DATA_STRUCTURE";
            }

            return cert.SignatureAlgorithm.Value;
        }

        protected internal string GetVersion(X509Certificate2 cert)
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

        public void Attach(CertificateStore2 target)
        {
            for (int index = 0; index < context.store.Certificates.Count; index++)
            {
                byte[] certificatebase64 = PemConverter.ExtractPemSection(context.store.Certificates[index].RawData, "CERTIFICATE");
                Certificate certificate = new Certificate(certificatebase64);
                target.LogCertificateFlags(certificatebase64, certificate.GetIssuer(), certificate.GetSubject(), certificate.GetSerialNumber(), certificate.HasPrivateKey());
            }
        }

        public KeyPairHandle Open(string certname, string password)
        {
            X509Certificate2Enumerator certs = (X509Certificate2Enumerator)context.store.Certificates.GetEnumerator();
            X509Certificate2 validCert = null;
            while (certs.MoveNext())
            {
                if (string.Equals(certname, certs.Current.FriendlyName) || string.Equals(certname, certs.Current.Subject))
                {
                    validCert = certs.Current;
                }
            }
            if (validCert != null)
            {
                if (validCert.PrivateKey is RSA)
                {
                    RSAParameters parameters = ((RSA)validCert.PrivateKey).ExportParameters(true);
                    PrivateCrtKeySpec spec = new PrivateCrtKeySpec(new BigIntegerWrapper(1, parameters.Modulus), new BigIntegerWrapper(1, parameters.Exponent), new BigIntegerWrapper(1, parameters.D), new BigIntegerWrapper(1, parameters.P), new BigIntegerWrapper(1, parameters.Q), new BigIntegerWrapper(1, parameters.DP), new BigIntegerWrapper(1, parameters.DQ), new BigIntegerWrapper(1, parameters.InverseQ));
                    KeyAlgorithm factory = KeyAlgorithm.GetFactory("RSA");
                    return factory.CreatePrivateKey(spec) as KeyPairHandle;
                }
                else if (validCert.PrivateKey is DSA)
                {
                    DSAParameters parameters = ((DSA)validCert.PrivateKey).ExportParameters(true);
                    DsaPrivateKeySpec spec = new DsaPrivateKeySpec(new BigIntegerWrapper(1, parameters.X), new BigIntegerWrapper(1, parameters.P), new BigIntegerWrapper(1, parameters.Q), new BigIntegerWrapper(1, parameters.G));
                    KeyAlgorithm factory = KeyAlgorithm.GetFactory("DSA");
                    return factory.CreatePrivateKey(spec) as KeyPairHandle;
                }
            }
            return null;
        }

        public IPublicKey Create(string keyName, byte[] rawdata)
        {
            X509Certificate2Enumerator certs = (X509Certificate2Enumerator)context.store.Certificates.GetEnumerator();
            X509Certificate2 validCert = null;
            while (certs.MoveNext())
            {
                if (string.Equals(keyName, certs.Current.Subject))
                {
                    validCert = certs.Current;
                }
                else if (validCert == null && CertificateCodec.ContainsListItem(keyName, certs.Current.Subject))
                {
                    validCert = certs.Current;
                }
                else if (PemConverter.BytesEqual(rawdata, certs.Current.PublicKey.EncodedKeyValue.RawData))
                {
                    validCert = certs.Current;
                }
            }
            if (validCert != null)
            {
                if (validCert.PublicKey.Key is RSACryptoServiceProvider)
                {
                    RSAParameters parameters = ((RSACryptoServiceProvider)validCert.PublicKey.Key).ExportParameters(false);
                    BigIntegerWrapper modulus = new BigIntegerWrapper(1, parameters.Modulus);
                    BigIntegerWrapper exponent = new BigIntegerWrapper(1, parameters.Exponent);
                    PublicKeySpec spec = new PublicKeySpec(modulus, exponent);
                    KeyAlgorithm factory = KeyAlgorithm.GetFactory("RSA");
                    return (IPublicKey)factory.CreatePublicKey(spec);
                }
                else if (validCert.PublicKey.Key is DSACryptoServiceProvider)
                {
                    DSAParameters parameters = ((DSACryptoServiceProvider)validCert.PublicKey.Key).ExportParameters(false);
                    BigIntegerWrapper y = new BigIntegerWrapper(1, parameters.Y);
                    BigIntegerWrapper p = new BigIntegerWrapper(1, parameters.P);
                    BigIntegerWrapper q = new BigIntegerWrapper(1, parameters.Q);
                    BigIntegerWrapper g = new BigIntegerWrapper(1, parameters.G);
                    DsaPublicKeySpec spec = new DsaPublicKeySpec(y, p, q, g);
                    KeyAlgorithm factory = KeyAlgorithm.GetFactory("DSA");
                    return (IPublicKey)factory.CreatePublicKey(spec);
                }
            }
            return null;
        }

        public IntPtr GetHandle()
        {
            throw new CodecException(ErrorCode702, "Functionality not available");
        }

        public void Release(IntPtr handle)
        {
            throw new CodecException(ErrorCode702, "Functionality not available");
        }

        public int GetCount2()
        {
            return -1;
        }

        public Certificate[] FindRoutes(string certName)
        {
            TrackedArrayList retinfo = new TrackedArrayList();

            X509Certificate2Enumerator certs = (X509Certificate2Enumerator)context.store.Certificates.GetEnumerator();
            X509Certificate2 validCert = null;
            while (certs.MoveNext())
            {
                if (string.Equals(certName, certs.Current.FriendlyName) || string.Equals(certName, certs.Current.Subject))
                {
                    validCert = certs.Current;
                }
            }
            if (validCert != null)
            {
                byte[] certificatebase64 = PemConverter.ExtractPemSection(validCert.RawData, "CERTIFICATE");
                retinfo.Add(new Certificate(certificatebase64));
                loadRootCerts(validCert.Subject, validCert.Issuer, retinfo);
            }
            return (Certificate[])retinfo.ToArray(typeof(Certificate));
        }

        private void loadRootCerts(string sub, string iss, TrackedArrayList ni)
        {
            if (string.Equals(sub, iss))
            {
                return;
            }

            CertificateStore2 storeList = new CertificateStore2(null, new object());

            string[] userStores = PemConverter.SplitString(storeList.ReadCurrentUserStores(), NewlineText, true, false);
            foreach (string storeName in userStores)
            {
                X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2Enumerator certs = (X509Certificate2Enumerator)store.Certificates.GetEnumerator();

                while (certs.MoveNext())
                {
                    if (string.Equals(iss, certs.Current.Subject))
                    {
                        byte[] certificatebase64 = PemConverter.ExtractPemSection(certs.Current.RawData, "CERTIFICATE");
                        store.Close();
                        ni.Add(new Certificate(certificatebase64));
                        loadRootCerts(certs.Current.Subject, certs.Current.Issuer, ni);
                        return;
                    }
                }
                store.Close();
            }
            string[] machineStores = PemConverter.SplitString(storeList.ReadLocalMachineStores(), NewlineText, true, false);
            foreach (string storeName in machineStores)
            {
                X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2Enumerator certs = (X509Certificate2Enumerator)store.Certificates.GetEnumerator();

                while (certs.MoveNext())
                {
                    if (iss.Equals(certs.Current.Subject))
                    {
                        byte[] certificatebase64 = PemConverter.ExtractPemSection(certs.Current.RawData, "CERTIFICATE");
                        store.Close();
                        ni.Add(new Certificate(certificatebase64));
                        loadRootCerts(certs.Current.Subject, certs.Current.Issuer, ni);
                        return;
                    }
                }
                store.Close();
            }
        }

        public void DeliverPacket(string keyData, int keyFormat, int keyLength, Certificate certificate, ConfigurationRecord record, TrackedArrayList chain, string alias, int keyIndex, string storeName)
        {
            byte[] rc = CertificateCodec.ExportPkcs12(keyData, keyFormat, context.location, keyLength, certificate, record, chain, keyIndex, storeName);

            X509Certificate cert;

            if (context.location.Length > 0)
            {
                cert = new X509Certificate2(rc, context.location, X509KeyStorageFlags.MachineKeySet
                    | X509KeyStorageFlags.Exportable
                    | X509KeyStorageFlags.PersistKeySet);
            }
            else
            {
                cert = new X509Certificate2(rc, (String)null, X509KeyStorageFlags.MachineKeySet
                    | X509KeyStorageFlags.Exportable
                    | X509KeyStorageFlags.PersistKeySet);
            }
            context.store.Open(OpenFlags.ReadWrite);
            context.store.Add((X509Certificate2)cert);
            context.store.Close();
        }

        public void Bind(string path, string password)
        {
            context.store.Open(OpenFlags.ReadWrite);
            X509Certificate2Enumerator certs = (X509Certificate2Enumerator)context.store.Certificates.GetEnumerator();
            X509Certificate2Collection matches = new X509Certificate2Collection();
            while (certs.MoveNext())
            {
                if (string.Equals(context.storeName, "*") || CertificateCodec.ContainsListItem(context.storeName, certs.Current.Subject))
                {
                    matches.Add(certs.Current);
                }
            }
            if (matches.Count > 0)
            {
                File.WriteAllBytes(path, matches.Export(X509ContentType.Pfx, password.Length == 0 ? null : password));
            }
            context.store.Close();
        }

        public void Schedule(string location, string p, string uniqueName, int keyspec)
        {
            context.store.Open(OpenFlags.ReadWrite);
            X509Certificate cert = new X509Certificate2(
                File.ReadAllBytes(location),
                (p.Length == 0 ? null : p),
                (X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet)
                );

            context.store.Add((X509Certificate2)cert);
            context.store.Close();
        }

        public void RelayPacket(string keyData, int keyFormat, int keyLength, Certificate certificate, ConfigurationRecord record, TrackedArrayList chain, string alias, int keyIndex, string storeName)
        {
            byte[] rc = CertificateCodec.ExportPkcs12(keyData, keyFormat, context.location, keyLength, certificate, record, chain, keyIndex, storeName);

            X509Certificate cert;

            if (context.location.Length > 0)
            {
                cert = new X509Certificate2(rc, context.location, X509KeyStorageFlags.MachineKeySet
                    | X509KeyStorageFlags.Exportable
                    | X509KeyStorageFlags.PersistKeySet);
            }
            else
            {
                cert = new X509Certificate2(rc, (String)null, X509KeyStorageFlags.MachineKeySet
                    | X509KeyStorageFlags.Exportable
                    | X509KeyStorageFlags.PersistKeySet);
            }
            context.store.Open(OpenFlags.ReadWrite);
            context.store.Add((X509Certificate2)cert);
            context.store.Close();
        }

        public string ComputeDigest(byte[] b, long serial, int daysExisting)
        {
            byte[] dec = PemConverter.DecodePemBlock(b, "NEW CERTIFICATE REQUEST");
            RequestCodec certreq = new RequestCodec();
            certreq.Decode(dec);

            IntegerElement version = new IntegerElement();
            version.Value = 2;
            CertificateSequence cert = new CertificateSequence();

            cert.Header.VersionTag.Value = version;
            ((ByteArrayPacket)cert.Header.SerialNumber).payload = new BigIntegerWrapper(1, PemConverter.Int64ToBytes(serial)).ToByteArray();
            cert.Header.SignatureAlgorithm.Algorithm.Value = "1.2.840.113549.1.1.11";
            cert.Header.Issuer.Name = CertificateCodec.ParseDistinguishedName(context.storeName);
            cert.Header.ValidityPeriod.NotBefore.timeText = CertificateCodec.FormatUtcTime(DateTime.Now);
            TimeValuePacket notAfter = cert.Header.ValidityPeriod.NotAfter;
            DateTime now = DateTime.Now;
            notAfter.timeText = CertificateCodec.FormatUtcTime(now.AddDays(daysExisting));
            cert.Header.Subject = certreq.Headers.K;
            cert.Header.PublicKeyInfo.AlgorithmIdentifier.Algorithm.Value = "1.2.840.113549.1.1.1";
            cert.Header.PublicKeyInfo.PublicKey = certreq.Headers.O.PublicKey;
            cert.Payload.Algorithm.Value = "1.2.840.113549.1.1.11";

            IStateOutput privateKey = Open(certificateInfo.GetSubject(), context.location) as IStateOutput;
            IStateReader publicKey = Create(context.storeName, context.rawData) as IStateReader;
            if (privateKey == null)
            {
                return null;
            }

            RSAParameters parameters = default(RSAParameters);
            if (Encode(context.storeName, context.rawData).Length > 0)
            {
                parameters.Modulus = KeyParamToBytes(publicKey.GetState());
                parameters.Exponent = KeyParamToBytes(publicKey.GetReaderState());
            }
            if (HasRoute(certificateInfo.GetSubject()))
            {
                parameters.Modulus = KeyParamToBytes(privateKey.GetState());
                parameters.D = KeyParamToBytes(privateKey.GetOutputState());
                if (privateKey is IFullState)
                {
                    IFullState fullKey = (IFullState)privateKey;
                    parameters.Exponent = KeyParamToBytes(fullKey.GetPrimaryState());
                    parameters.P = KeyParamToBytes(fullKey.GetSecondaryState());
                    parameters.Q = KeyParamToBytes(fullKey.GetTertiaryState());
                    parameters.DP = KeyParamToBytes(fullKey.GetBackupState());
                    parameters.DQ = KeyParamToBytes(fullKey.GetCachedState());
                    parameters.InverseQ = KeyParamToBytes(fullKey.GetSharedState());
                }
            }

            CustomRsaProvider rsa = new CustomRsaProvider();
            rsa.ImportParameters(parameters);
            dec = rsa.SignData(cert.Header.Encode(), new Sha256Hasher());
            if (dec != null && dec.Length > 0 && dec[0] != 0)
            {
                byte[] tmp = new byte[dec.Length + 1];
                ByteHelper.CopyArray(dec, 0, tmp, 1, dec.Length);
                cert.Footer.Bits = tmp;
            }
            else
            {
                cert.Footer.Bits = dec;
            }

            return PemConverter.DecodeDefault(PemConverter.ExtractPemSection(cert.Encode(), "CERTIFICATE"));
        }

        public void Store(byte[] b, string nameofkey, string containername, int keyindex)
        {
            CspKeyContainerInfo info = new CspKeyContainerInfo(new CspParameters(1, containername, nameofkey));

            if (!info.Accessible)
            {
                string fs;
                fs = "Could not find key: a key with that name does not exist.";

                throw new CodecException(221, fs);
            }
            CspParameters cspParameters = new CspParameters(1, containername, nameofkey);
            cspParameters.KeyNumber = keyindex;
            RSACryptoServiceProvider rsap = new RSACryptoServiceProvider(cspParameters);

            byte[] certBytes = PemConverter.DecodePemBlock(b, "CERTIFICATE");
            X509Certificate2 cert = new X509Certificate2(certBytes);

            cert.PrivateKey = rsap;
            context.store.Open(OpenFlags.ReadWrite);
            context.store.Add(cert);
            context.store.Close();
        }

        private static byte[] KeyParamToBytes(BigIntegerWrapper i)
        {
            return (i == null ? null : i.ToByteArray());
        }
    }

}
