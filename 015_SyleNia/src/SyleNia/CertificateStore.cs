using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SyleNia
{
  internal sealed class CertificateStore : SocketSession, IFileSystemGateway
  {
    private X509Store certstore = null;
    private string sphandle = null;
    private CertificateContext.State settings;

    static CertificateStore() {
      AsnResolverElement.RegisterResolver();
    }

    public override void OnDispose(bool priv) { 
      // Close the open store
      if (priv) {
        this.CloseStore();
      }
      // Call Base
      base.OnDispose(priv);
    }

    public void CreateStore(int share, byte[] database, string machine) {
      // The machine string is kept as the PFX password for the later imports and for the
      // private-key lookup in CreateCertificateRequest.
      this.settings.DbPassword = machine;
      // share 0 selects the current user's store and any other value the machine store. The store
      // stays open read-write until CloseStore or disposal.
      certstore = new X509Store(ByteArrayHelper.GetString(database), share == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
      certstore.Open(OpenFlags.ReadWrite);
    }

    public void CloseStore() {
      if (certstore != null) {
        certstore.Close();
        certstore = null;
      }
    }

    public EntryMetadata GetCertificateInfo(string server, byte[] machine) {
      X509Certificate2 target = null;
      // The server name and key bytes are remembered here. ExportCertificates and
      // CreateCertificateRequest read them later, so this method must run first.
      this.sphandle = server;
      this.settings.KeyData = ByteArrayHelper.Copy(machine);

      // Matching rules, checked in order for each certificate. An exact subject match always takes
      // the certificate, and a later exact match replaces an earlier one. A partial subject-list
      // match is taken only while nothing is selected yet. A match of the decrypted key bytes
      // against the DER certificate replaces any earlier choice. An empty server name skips both
      // subject rules.
      IEnumerator certenum = certstore.Certificates.GetEnumerator();
      while(certenum.MoveNext()){
        X509Certificate2 current = (X509Certificate2)certenum.Current;
        if (server.Length > 0 && server.Equals(current.Subject)) {
          target = current;
          continue;
        }
        if (!(target is X509Certificate2) && server.Length > 0 && PemCodec.ContainsListItem(server, current.Subject)) {
          target = current;
          continue;
        }
        if (ByteArrayHelper.AreEqual(PemCodec.DecryptPemPayload(machine), current.Export(X509ContentType.Cert))) {
          target = current;
        }
      }

      // Metadata is always replaced, even when nothing matched. Callers then get an empty entry,
      // and GetKeyword on it feeds CreateCertificateRequest.
      this.settings.Metadata = new EntryMetadata();
      if (target is X509Certificate2) {
        this.settings.Metadata.SetPayload(ByteArrayHelper.Copy(target.RawData));
        this.settings.Metadata.SetTitle(this.FormatNotBefore(target));
        this.settings.Metadata.SetComment(this.FormatNotAfter(target));
        this.settings.Metadata.SetExtras(this.GetExtensions(target));
        this.settings.Metadata.SetName(this.SetReadableString(target.Issuer));
        this.settings.Metadata.SetKeyword(this.GetFriendlyName(target));
        this.settings.Metadata.SetLabel(this.GetKeyAlgorithm(target));
        this.settings.Metadata.SetRevision(target.PublicKey.Key.KeySize);
        this.settings.Metadata.SetSubject(target.SerialNumber);
        this.settings.Metadata.SetAlias(this.GetSignatureAlgorithm(target));
        this.settings.Metadata.SetDetail(this.SetReadableString(target.Subject));
        // The first argument selects the digest, so Tag holds the MD5 fingerprint and Source holds
        // the SHA-1 fingerprint of the raw DER bytes.
        this.settings.Metadata.SetTag(PemCodec.ComputeSha1Hex("MD5", target.RawData));
        this.settings.Metadata.SetSource(PemCodec.ComputeSha1Hex("SHA1", target.RawData));
        this.settings.Metadata.SetOwner(this.GetVersion(target));
      }
      return this.settings.Metadata;
    }

    /// <summary>
    /// This reverses the order of the RDNs, so "CN=a, O=b, C=c" becomes "C=c, O=b, CN=a". The split
    /// is on ", " only, so a comma inside a value without a following space stays in one piece. An
    /// empty input returns "".
    /// </summary>
    private string SetReadableString(string oid) {
      string format = "";
      string items;
      foreach(string oLine in oid.Split(new string[] { ", " },StringSplitOptions.RemoveEmptyEntries)) {
        if (format.Length > 0) items = oLine.Trim(new char[]{','}) + ", "+ format;
        else items = oLine.Trim(new char[]{','});
        format = items;
      }//foreach
      return format;
    }

    public void RemoveCertificates(string certname) {
      // Every certificate whose friendly name or subject equals certname exactly is removed, not
      // just the first.
      IEnumerator certenum = certstore.Certificates.GetEnumerator();
      while(certenum.MoveNext()){
        X509Certificate2 current = (X509Certificate2)certenum.Current;
        if (certname.Equals(current.FriendlyName) || certname.Equals(current.Subject)) {
          certstore.Remove(current);
        }
      }
    }

    //Valid From
    protected internal string FormatNotBefore(X509Certificate2 target) {
      return DateValue.FormatOffsetCompact(target.NotBefore, "dd-MMM-yyyy HH:mm:ss");
    }

    //Valid To
    protected internal string FormatNotAfter(X509Certificate2 target) {
      return DateValue.FormatOffsetCompact(target.NotAfter, "dd-MMM-yyyy HH:mm:ss");
    }

    //Extensions
    protected internal ObjectList GetExtensions(X509Certificate2 target) {
      ObjectList list = new ObjectList();
      IEnumerator exten = target.Extensions.GetEnumerator();
      while(exten.MoveNext()){
        X509Extension extension = (X509Extension)exten.Current;
        list.Add(new NamedBlob(extension.Oid.Value, extension.RawData));
      }
      return list;
    }

    //Friendly Name
    protected internal string GetFriendlyName(X509Certificate2 target) {
      return target.FriendlyName.Length > 0 ? target.FriendlyName : target.Subject;
    }

    public string GetPrivateKeyPem(string IssuedTo, string machine) {
      X509Certificate2 target = null;

      // Here and in the lookups below, the last certificate matching friendly name or subject
      // wins, and a miss leaves target null.
      IEnumerator certenum = certstore.Certificates.GetEnumerator();
      while(certenum.MoveNext()){
        X509Certificate2 current = (X509Certificate2)certenum.Current;
        if (IssuedTo.Equals(current.FriendlyName) || IssuedTo.Equals(current.Subject)) {
          target = current;
        }
      }

      if (target is X509Certificate2) {
        if(target.PrivateKey is RSA) {
          // Passing true exports the private parameters. This throws if the key was not imported
          // as exportable.
          RSAParameters temp = ((RSA)target.PrivateKey).ExportParameters(true);
          CertificateSequence key = new CertificateSequence();
          // The fields are reused in order as the RSA private-key sequence: version 0, n, e, d, p,
          // q, dp, dq, qinv. BigNumber with sign 1 keeps each value positive.
          key.Version.length = 0;
          key.SerialNumber.content = new BigNumber(1, temp.Modulus).ToByteArray();
          key.Issuer.content = new BigNumber(1, temp.Exponent).ToByteArray();
          key.Validity.content = new BigNumber(1, temp.D).ToByteArray();
          key.Subject.content = new BigNumber(1, temp.P).ToByteArray();
          key.SubjectPublicKey.content = new BigNumber(1, temp.Q).ToByteArray();
          key.Extensions.content = new BigNumber(1, temp.DP).ToByteArray();
          key.Signature.content = new BigNumber(1, temp.DQ).ToByteArray();
          key.Trailer.content = new BigNumber(1, temp.InverseQ).ToByteArray();
          key.OtherPrimes.Implicit = false;
          PrivateKeyInfo info = new PrivateKeyInfo();
          info.Version.length = 0;
          // rsaEncryption OID. The inner RSA key is wrapped in a PKCS#8-style PrivateKeyInfo even
          // though the PEM label says RSA PRIVATE KEY.
          info.PrivateKeyAlgorithm.ObjectId.Value = "1.2.840.113549.1.1.1";
          info.PrivateKey.Payload2 = key.EncodeToBytes();
          info.Attributes.Implicit = false;
          return ByteArrayHelper.GetString(ByteArrayHelper.ToPem(info.EncodeToBytes(), "RSA PRIVATE KEY"));
        }
        else if(target.PrivateKey is DSA) {
          DSAParameters temp = ((DSA)target.PrivateKey).ExportParameters(true);
          FileInfoNode parameters = new FileInfoNode();
          parameters.HeaderPart.content = new BigNumber(1, temp.P).ToByteArray();
          parameters.BodyPart.content = new BigNumber(1, temp.Q).ToByteArray();
          parameters.FooterPart.content = new BigNumber(1, temp.G).ToByteArray();
          StreamControlHelper key = new StreamControlHelper();
          key.content = new BigNumber(1, temp.X).ToByteArray();
          PrivateKeyInfo info = new PrivateKeyInfo();
          info.Version.length = 0;
          // DSA OID. The p, q, g parameters ride in the algorithm identifier and only x goes in
          // the key octets.
          info.PrivateKeyAlgorithm.ObjectId.Value = "1.2.840.10040.4.1";
          info.PrivateKeyAlgorithm.Parameters.SetImplicit(true);
          info.PrivateKeyAlgorithm.Parameters = parameters;
          info.PrivateKey.Payload2 = key.EncodeToBytes();
          info.Attributes.Implicit = false;
          return ByteArrayHelper.GetString(ByteArrayHelper.ToPem(info.EncodeToBytes(), "DSA PRIVATE KEY"));
        }
      }
      // "" means no match or a key type other than RSA or DSA.
      return "";
    }

    //Has Private Key
    public bool HasPrivateKey(string certname) {
      X509Certificate2 target = null;

      IEnumerator certenum = certstore.Certificates.GetEnumerator();
      while(certenum.MoveNext()){
        X509Certificate2 current = (X509Certificate2)certenum.Current;
        if (certname.Equals(current.FriendlyName) || certname.Equals(current.Subject)) {
          target = current;
        }
      }

      // An unmatched name reports false instead of throwing.
      return target is X509Certificate2 ? target.HasPrivateKey : false;
    }

    //key container name
    public string GetKeyContainerName(string server) {
      X509Certificate2 target = null;

      IEnumerator certenum = certstore.Certificates.GetEnumerator();
      while(certenum.MoveNext()){
        X509Certificate2 current = (X509Certificate2)certenum.Current;
        if (server.Equals(current.FriendlyName) || server.Equals(current.Subject)) {
          target = current;
        }
      }

      // The cast assumes a CSP-backed key: the private one, or the public one when there is none.
      // Returns "" when nothing matched.
      return target is X509Certificate2 ? ((ICspAsymmetricAlgorithm)(target.HasPrivateKey ? target.PrivateKey : target.PublicKey.Key)).CspKeyContainerInfo.KeyContainerName : "";
    }

    public string GetPublicKeyPem(string Issuedto, byte[] machine) {
      X509Certificate2 target = null;
      // Select Certificate
      IEnumerator certenum = certstore.Certificates.GetEnumerator();
      while(certenum.MoveNext()){
        X509Certificate2 current = (X509Certificate2)certenum.Current;
        // Same selection order as GetCertificateInfo, except the raw key bytes are compared with
        // the encoded public key value and are not decrypted first.
        if (Issuedto.Equals(current.Subject)) {
          target = current;
          continue;
        }
        if (target == null && PemCodec.ContainsListItem(Issuedto, current.Subject)) {
          target = current;
          continue;
        }
        if (ByteArrayHelper.AreEqual(machine, current.PublicKey.EncodedKeyValue.RawData)) {
          target = current;
        }
      }
      if (target is X509Certificate2) {
        // Check the Public Key for Valid Types 
        if (target.PublicKey.Oid.Value.Equals("1.2.840.113549.1.1.1")){
          byte[] tempBuffer = target.GetPublicKey();
          // The key bytes are shifted right by one, leaving a leading zero byte. In a DER BIT
          // STRING that first byte counts unused bits, so 0 means all bits are used.
          byte[] buffer = new Byte[tempBuffer.Length+1];
          Array.Copy(tempBuffer, 0, buffer, 1, tempBuffer.Length);
          PublicKeyDecoder key = new PublicKeyDecoder();
          key.CertificateInfo.ObjectId.Value = "1.2.840.113549.1.1.1";
          key.PublicKeyInfo.Content = buffer;
          return ByteArrayHelper.GetString(ByteArrayHelper.ToPem(key.EncodeToBytes(), "RSA PUBLIC KEY"));
        }
        else if(target.PublicKey.Oid.Value.Equals("1.2.840.10040.4.1")){
          AsnElementBase encoded = new AsnElementBase();
          // Tag 48 is 0x30, a SEQUENCE, which holds the DSA p, q, g parameters decoded from the
          // certificate.
          encoded.SetTag(48);
          encoded.DecodeBytes(target.PublicKey.EncodedParameters.RawData);
          byte[] tempBuffer = target.GetPublicKey();
          byte[] buffer = new Byte[tempBuffer.Length+1];
          Array.Copy(tempBuffer, 0, buffer, 1, tempBuffer.Length);
          PublicKeyDecoder key = new PublicKeyDecoder();
          key.CertificateInfo.ObjectId.Value = "1.2.840.10040.4.1";
          key.CertificateInfo.Parameters.Implicit = true;
          key.CertificateInfo.Parameters.Tag = 48;
          key.CertificateInfo.Parameters = encoded;
          key.PublicKeyInfo.Content = buffer;
          return ByteArrayHelper.GetString(ByteArrayHelper.ToPem(key.EncodeToBytes(), "DSA PUBLIC KEY"));
        }
      }
      // "" means no match or an unsupported key algorithm. CreateCertificateRequest tests the
      // length of this result.
      return "";
    }

    //Public Key Type
    protected internal string GetKeyAlgorithm(X509Certificate2 target) {
      string algorithm = target.GetKeyAlgorithm();
      if (algorithm.Equals("1.2.840.113549.1.1.1")) {
        return "RSA_RSA";
      }
      else if (algorithm.Equals("1.2.840.10040.4.1")) {
        return "X957_DSA";
      }
      return "";
    }

    //Signature Algorithm
    protected internal string GetSignatureAlgorithm(X509Certificate2 target) {
      if (target.SignatureAlgorithm.Value.Equals("1.3.14.3.2.29")) {
        return "sha1RSA";
      }
      else if (target.SignatureAlgorithm.Value.Equals("1.2.840.113549.1.1.5")) {
        return "RSA_SHA1RSA";
      }
      else if (target.SignatureAlgorithm.Value.Equals("1.2.840.10040.4.3")) {
        return "DATA_STRUCTURE";
      }
      // Unknown signature OIDs are returned as the raw dotted string.
      return target.SignatureAlgorithm.Value;
    }

    //Version
    protected internal string GetVersion(X509Certificate2 target) {
      // Values 1 to 3 map to "V1" to "V3". Anything else yields "".
      switch ( target.Version ) {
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

    //Certificate Blob
    public void EnumerateCertificates(CertificateStore2 certs) {
      for (int x = 0; x < certstore.Certificates.Count; x++) {
        // Each entry is passed on as PEM text, not raw DER.
        byte[] cert = ByteArrayHelper.ToPem(certstore.Certificates[x].RawData, "CERTIFICATE");
        X509Certificate3 ex = new X509Certificate3(cert);
        certs.LogEntryWithFlag(cert, ex.GetFriendlyName(), ex.GetThumbprint(), ex.GetIssuerName(), ex.HasPrivateKey());
      }
    }

    public IPrivateKey GetCryptoKey(string certname, string machine) {
      X509Certificate2 target = null;
      IEnumerator certenum = certstore.Certificates.GetEnumerator();
      while(certenum.MoveNext()){
        X509Certificate2 current = (X509Certificate2)certenum.Current;
        if (certname.Equals(current.FriendlyName) || certname.Equals(current.Subject)) {
          target = current;
        }
      }
      if (target is X509Certificate2) {
        if(target.PrivateKey is RSA) {
          RSAParameters temp = ((RSA)target.PrivateKey).ExportParameters(true);
          KeySpec privK = new RsaPrivateKeySpec(
            new BigNumber(1, temp.Modulus),
            new BigNumber(1, temp.Exponent),
            new BigNumber(1, temp.D),
            new BigNumber(1, temp.P),
            new BigNumber(1, temp.Q),
            new BigNumber(1, temp.DP),
            new BigNumber(1, temp.DQ),
            new BigNumber(1, temp.InverseQ));
          KeyAlgorithmFactory factory = KeyAlgorithmFactory.GetInstance("RSA");
          return factory.CreatePrivateKey(privK) as IPrivateKey;
        }
        else if(target.PrivateKey is DSA) {
          DSAParameters temp = ((DSA)target.PrivateKey).ExportParameters(true);
          // The DSA spec is filled x, p, q, g in that order.
          KeySpec privK = new DsaPublicKeySpec(
            new BigNumber(1, temp.X),
            new BigNumber(1, temp.P),
            new BigNumber(1, temp.Q),
            new BigNumber(1, temp.G));
          KeyAlgorithmFactory factory = KeyAlgorithmFactory.GetInstance("DSA");
          return factory.CreatePrivateKey(privK) as IPrivateKey;
        }
      }
      // null means no match or an unsupported key type.
      return null;    
    }

    public PublicKey2 GetPublicCryptoKey(string certname, byte[] machine) {
      X509Certificate2 target = null;

      IEnumerator certenum = certstore.Certificates.GetEnumerator();
      while(certenum.MoveNext()){
        X509Certificate2 current = (X509Certificate2)certenum.Current;
        if (certname.Equals(current.Subject)) {
          target = current;
          continue;
        }
        // A partial subject match is used only while no certificate is selected yet.
        if (!(target is X509Certificate2) && PemCodec.ContainsListItem(certname, current.Subject)) {
          target = current;
          continue;
        }
        if (ByteArrayHelper.AreEqual(machine, current.PublicKey.EncodedKeyValue.RawData)) {
          target = current;
        }
      }
      if (target is X509Certificate2) {
        if(target.PublicKey.Key is RSACryptoServiceProvider) {
          RSAParameters temp = ((RSA)target.PublicKey.Key).ExportParameters(false);
          BigNumber modulus = new BigNumber(1, temp.Modulus);
          BigNumber exponent = new BigNumber(1, temp.Exponent);
          KeySpec pubK = new RsaPublicKeySpec(modulus, exponent);
          KeyAlgorithmFactory factory = KeyAlgorithmFactory.GetInstance("RSA");
          return factory.CreatePublicKey(pubK) as PublicKey2;
        }
        else if(target.PublicKey.Key is DSACryptoServiceProvider) {
          DSAParameters temp = ((DSACryptoServiceProvider)target.PublicKey.Key).ExportParameters(false);
          BigNumber y = new BigNumber(1, temp.Y);
          BigNumber p = new BigNumber(1, temp.P);
          BigNumber q = new BigNumber(1, temp.Q);
          BigNumber g = new BigNumber(1, temp.G);
          KeySpec pubK = new DsaParameterKeySpec(y, p, q, g);
          KeyAlgorithmFactory factory = KeyAlgorithmFactory.GetInstance("DSA");
          return factory.CreatePublicKey(pubK) as PublicKey2;
        }
      }
      return null;
    }

    public IntPtr GetHandle( ) {
      throw new SslChainException(702, "Functionality not available" );
    }

    public void SetHandle( IntPtr certs ) {
      throw new SslChainException(702, "Functionality not available" );
    }

    public int GetStatus( ) 
    {
      // This always returns -1.
      int error = -1;
      return error;
    }

    public X509Certificate3[] FindCertificates(string certname)
    {
      ObjectList list = new ObjectList();
      // Get the Certificate
      X509Certificate2 target = null;
      IEnumerator certenum = certstore.Certificates.GetEnumerator();
      while(certenum.MoveNext()){
        X509Certificate2 current = (X509Certificate2)certenum.Current;
        if (certname.Equals(current.FriendlyName) || certname.Equals(current.Subject)) {
          target = current;
        }
      }
      if (target is X509Certificate2) {
        byte[] cert = ByteArrayHelper.ToPem(target.RawData, "CERTIFICATE");
        list.Add(new X509Certificate3(cert));
        // The chain follows the matched certificate, so index 0 is the leaf and the issuers come
        // after it in order.
        GetCertDetail(target.Subject, target.Issuer, list);
      }
      return (X509Certificate3[])list.ToArray(typeof(X509Certificate3));
    }

    /// <summary>
    /// This recurses upward by issuer name. It stops at a self-signed certificate, where subject
    /// equals issuer, or when no issuer is found in any store. The current-user stores are searched
    /// before the local-machine stores, and the first subject match wins. A cycle of distinct names
    /// with no self-signed root never ends.
    /// </summary>
    private void GetCertDetail(string Subject, string Issuer, ObjectList list) 
    {
      if (Subject.Equals(Issuer)) 
      {
      }
      else 
      {
        CertificateStore2 closeca = new CertificateStore2(null, new object());
        string[] machines = ByteArrayHelper.Split(closeca.ListCurrentUserStores(), "\r\n", true, false);
        for (int i = 0; i < machines.Length; i++) 
        {
          X509Store scaname = new X509Store(machines[i], StoreLocation.CurrentUser);
          scaname.Open(OpenFlags.ReadOnly);
          foreach(X509Certificate2 cert in scaname.Certificates) 
          {
            if (Issuer.Equals(cert.Subject)) 
            {
              byte[] ncert = ByteArrayHelper.ToPem(cert.RawData, "CERTIFICATE");
              // The store is closed before recursing, because the return below skips the Close
              // after the loop.
              scaname.Close();
              list.Add(new X509Certificate3(ncert));
              GetCertDetail(cert.Subject, cert.Issuer, list);
              return;
            }
          }
          scaname.Close();
        }
        string[] lmachines = ByteArrayHelper.Split(closeca.ListLocalMachineStores(), "\r\n", true, false);
        for (int i = 0; i < lmachines.Length; i++) 
        {
          X509Store scaname = new X509Store(lmachines[i], StoreLocation.LocalMachine);
          scaname.Open(OpenFlags.ReadOnly);
          foreach(X509Certificate2 cert in scaname.Certificates) 
          {
            if (Issuer.Equals(cert.Subject)) 
            {
              byte[] ncert = ByteArrayHelper.ToPem(cert.RawData, "CERTIFICATE");
              scaname.Close();
              list.Add(new X509Certificate3(ncert));
              GetCertDetail(cert.Subject, cert.Issuer, list);
              return;
            }
          }
          scaname.Close();
        }
      }
    }

    public void ImportPkcs12( 
      string targetmachine
      , int importlenght
      , int targetmachinelength
      , X509Certificate3 CertificateBlob
      , EntryMetadata blob
      , ObjectList Extensionlist
      , string pemCertificate
      , int pemlength
      , string privatekeyHandle) {
      byte[] pfx = PemCodec.ExportPkcs12(targetmachine, importlenght, this.settings.DbPassword, targetmachinelength, CertificateBlob, blob, Extensionlist, pemlength, privatekeyHandle);
      X509Certificate2 ccert;
      // An empty password is passed as null, not "", when loading the PFX.
      if (this.settings.DbPassword.Length > 0) {
        // MachineKeySet and PersistKeySet keep the private key in the machine key store after this
        // object is gone. Exportable allows later PEM export.
        ccert = new X509Certificate2(pfx, this.settings.DbPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
      }
      else {
        ccert = new X509Certificate2(pfx, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
      }
      // The store is reopened read-write and closed afterwards. Calls that need certstore open
      // again require CreateStore first.
      certstore.Open(OpenFlags.ReadWrite);
      certstore.Add(ccert);
      certstore.Close();
    }

    public void ExportCertificates(string filename, string password) {
      certstore.Open(OpenFlags.ReadWrite);
      IEnumerator certenum = certstore.Certificates.GetEnumerator();
      X509Certificate2Collection matches = new X509Certificate2Collection();
      while(certenum.MoveNext()){
        X509Certificate2 current = (X509Certificate2)certenum.Current;
        if (this.sphandle.Equals("*") || PemCodec.ContainsListItem(this.sphandle, current.Subject)) {
          matches.Add(current);
        }
      }
      //create a pfx file and save it to where ever the path says
      if (matches.Count > 0) {
        // An empty password exports with a null password.
        File.WriteAllBytes(filename, matches.Export(X509ContentType.Pfx, password.Length == 0 ? null : password));
      }
      certstore.Close();
    }

    public void AddCertificate(
      string filename
      , string password
      , string certname
      , int filelength) {
      certstore.Open(OpenFlags.ReadWrite);
      X509Certificate2 ccert = new X509Certificate2(File.ReadAllBytes(filename), (password.Length == 0 ? null : password), X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
      certstore.Add(ccert);
      certstore.Close();
    }

    public void ImportPkcs12Direct( 
      string targetmachine
      , int importlenght
      , int targetmachinelength
      , X509Certificate3 CertificateBlob
      , EntryMetadata blob
      , ObjectList Extensionlist
      , string pemCertificate
      , int pemlength
      , string privatekeyHandle) {
      byte[] pfx = PemCodec.ExportPkcs12(targetmachine, importlenght, this.settings.DbPassword, targetmachinelength, CertificateBlob, blob, Extensionlist, pemlength, privatekeyHandle);
      X509Certificate2 ccert;
      if (this.settings.DbPassword.Length > 0) {
        ccert = new X509Certificate2(pfx, this.settings.DbPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
      }
      else {
        ccert = new X509Certificate2(pfx, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
      }
      certstore.Open(OpenFlags.ReadWrite);
      certstore.Add(ccert);
      certstore.Close();
    }

    public string CreateCertificateRequest(byte[] request, long serialNumber, int validDays) {
      byte[] der = ByteArrayHelper.FromPem(request, "NEW CERTIFICATE REQUEST");
      NetworkListNode csr = new NetworkListNode();
      csr.DecodeBytes(der);
      AsnLengthElement version = new AsnLengthElement();
      // The version value 2 encodes an X.509 v3 certificate.
      version.length = 2;
      ContainerCodec cert = new ContainerCodec();
      cert.Body.Version.Value = version;
      // The signed long is taken as a positive magnitude.
      cert.Body.SerialNumber.content = new BigNumber(1, ByteArrayHelper.GetBytes(serialNumber)).ToByteArray();
      cert.Body.SignatureAlgorithm.ObjectId.Value = "1.2.840.113549.1.1.5";
      // The issuer DN is parsed from the subject of the certificate whose key signs below.
      string issuerName = this.sphandle;
      foreach (X509Certificate2 current in certstore.Certificates) {
        if (this.settings.Metadata.GetKeyword().Equals(current.FriendlyName) || this.settings.Metadata.GetKeyword().Equals(current.Subject)) {
          issuerName = current.Subject;
        }
      }
      cert.Body.Issuer.NameSequence = PemCodec.ParseDistinguishedName(issuerName);
      cert.Body.Validity.NotBefore.Timestamp = PemCodec.FormatUtcTime(DateTime.UtcNow);
      // UtcNow is read a second time here, so NotAfter is validDays after a moment slightly later
      // than NotBefore.
      DateTime expires = DateTime.UtcNow;
      cert.Body.Validity.NotAfter.Timestamp = PemCodec.FormatUtcTime(expires.AddDays(validDays));
      cert.Body.Subject = csr.FirstSection.Subject;
      // Both the key algorithm and the signature OID are fixed to RSA with SHA-1, whatever the
      // request contained.
      cert.Body.SubjectPublicKeyInfo.CertificateInfo.ObjectId.Value = "1.2.840.113549.1.1.1";
      cert.Body.SubjectPublicKeyInfo.PublicKeyInfo = csr.FirstSection.SubjectPublicKeyInfo.PublicKeyInfo;
      cert.Identity.ObjectId.Value = "1.2.840.113549.1.1.5";

      // The signing key is looked up by the keyword from the last GetCertificateInfo, which is the
      // friendly name or else the subject.
      IChainSource privateKey = (IChainSource)this.GetCryptoKey(this.settings.Metadata.GetKeyword(), this.settings.DbPassword);
      IChainFeeder publicKey = (IChainFeeder)this.GetPublicCryptoKey(this.sphandle, this.settings.KeyData);
      // This returns null when the private key is missing.
      if (!(privateKey is IChainSource)) {
        return null;
      }

      RSAParameters parameters = default(RSAParameters);
      // Public values are set first. When a private key exists, its modulus overwrites them.
      if (this.GetPublicKeyPem(this.sphandle, this.settings.KeyData).Length > 0) {
        parameters.Modulus = ToBytes(publicKey.GetModulus());
        parameters.Exponent = ToBytes(publicKey.GetPublicExponent());
      }
      if (this.HasPrivateKey(this.settings.Metadata.GetKeyword())) {
        parameters.Modulus = ToBytes(privateKey.GetModulus());
        parameters.D = ToBytes(privateKey.GetPrivateExponent());
        if (privateKey is IChainManager) {
          IChainManager crtKey = (IChainManager)privateKey;
          parameters.Exponent = ToBytes(crtKey.GetPublicExponent());
          parameters.P = ToBytes(crtKey.GetPrimeP());
          parameters.Q = ToBytes(crtKey.GetPrimeQ());
          parameters.DP = ToBytes(crtKey.GetPrimeExponentP());
          parameters.DQ = ToBytes(crtKey.GetPrimeExponentQ());
          parameters.InverseQ = ToBytes(crtKey.GetCrtCoefficient());
        }
      }
      PaddedRsaProvider rsa = new PaddedRsaProvider();
      rsa.ImportParameters(parameters);
      object signature = rsa.SignHash(cert.Body.EncodeToBytes(), new Sha1Hash());
      // A leading zero byte is always added, so the stored
      // value begins with 0. An example is a 128-byte signature becoming 129 bytes.
      if (signature is byte[] && ((byte[])signature).Length > 0) {
        byte[] padded = new byte[((byte[])signature).Length + 1];
        ArrayUtil.Copy((byte[])signature, 0, padded, 1, ((byte[])signature).Length);
        cert.Payload4.Content = padded;
      }
      else {
        cert.Payload4.Content = signature as byte[];
      }
      return ByteArrayHelper.GetString(ByteArrayHelper.ToPem(cert.EncodeToBytes(), "CERTIFICATE"));
    }

    public void InstallCertificateWithKey(byte[] certificate, string containerName, string providerName, int keyNumber) {
      // Provider type 1 is PROV_RSA_FULL. The key is checked first because constructing
      // RSACryptoServiceProvider with these parameters would otherwise create an empty container.
      CspKeyContainerInfo info = new CspKeyContainerInfo(new CspParameters(1, providerName, containerName));
      if (!info.Accessible) {
        string message = "Could not find key: a key with that name does not exist.";
        throw new SslChainException(221, message);
      }
      CspParameters cspParams = new CspParameters(1, providerName, containerName);
      cspParams.KeyNumber = keyNumber;
      RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams);
      X509Certificate2 x509cert = new X509Certificate2(ByteArrayHelper.FromPem(certificate, "CERTIFICATE"));
      x509cert.PrivateKey = rsa;
      certstore.Open(OpenFlags.ReadWrite);
      certstore.Add(x509cert);
      certstore.Close();
    }

    /// <summary>
    /// null stays null, so RSAParameters fields for missing values remain unset.
    /// </summary>
    private static byte[] ToBytes(BigNumber value) {
      if (value == null) {
        return null;
      }
      return value.ToByteArray();
    }
  }
}
