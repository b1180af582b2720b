using System;
using System.IO;
using Microsoft.Win32;
using System.Management;
using nsoftware.Sys.Internal.Public;
using System.Security.Cryptography;

namespace QuadeRix
{
  internal sealed class CertificateManager : CipherRunner
  {
    private const string SystemCertificatesKeyPath = "Software\\Microsoft\\SystemCertificates";
    public const int DefaultKeyLength = 1024;
    private WinSSL.StoreEnumCallbackDelegate storeEnumCallback;
    private Certificate certificate;
    private UntypedList certificateList;
    private int keyLength;
    private int importCertAction;
    private int publicExponent;
    private MelmeTro.api.certificates_rsd.CertificateWorkState certificatesResourceRecord;
    internal CertificateManager(object resource, object index) : base(index)
    {
      certificatesResourceRecord = new MelmeTro.api.certificates_rsd.CertificateWorkState();

      certificate = new Certificate();
      certificateList = new UntypedList();

      keyLength = 1024;
      importCertAction = 3;

      certificatesResourceRecord.Index = 0;
      publicExponent = 0;
      base.q = 0;
      this.J = 365;
      base.L = 1024;
      base.P = "";
      certificatesResourceRecord.Name = "";
      certificatesResourceRecord.Data = "";
      base.E = "";
      certificatesResourceRecord.Subject = "";
      X = "";
      certificatesResourceRecord.StoreType = "";
      certificatesResourceRecord.ExpirationDate = "Microsoft Base Cryptographic Provider v1.0";
      certificatesResourceRecord.Contents = DataCodec.EncodeDefault("MY");
      certificatesResourceRecord.Values = new string[] {""};
      certificatesResourceRecord.Output = null;
      certificatesResourceRecord.Context = null;
      if (resource is IFileWriter) certificatesResourceRecord.Context = (IFileWriter)resource;
      storeEnumCallback = new WinSSL.StoreEnumCallbackDelegate(OnStoreEnumerated);

      ResetState();
    }

    internal UntypedList GetCertificateList()
    {
      return certificateList;
    }

    internal new Certificate GetStringSetting()
    {
      return certificate;
    }
    internal void SetCertificate(Certificate newValue)
    {
      certificate = newValue;
      if (newValue != null)
      {
        certificateList = newValue.LoadExtensions();
      }
    }


    internal void SetStoreType(int newValue)
    {
      base.q = newValue;
    }

    internal new int GetLastError()
    {
      return base.q;
    }

    internal void SetCertificateBytes(byte[] value)
    {
      SetCertificateBytesRange(value, 0, value.Length);
    }

    internal void SetCertificateBytesRange(byte[] value, int startPos, int length)
    {
      certificatesResourceRecord.Contents = DataCodec.SliceBytes(value, startPos, length);
    }

    internal byte[] GetCertificateBytes()
    {
      return certificatesResourceRecord.Contents as byte[];
    }

    internal void SetSubjectName(string value)
    {
      certificatesResourceRecord.Subject = value;
    }

    internal new string GetCodePageFlag()
    {
      return (string)certificatesResourceRecord.Subject;
    }

    internal int GetValidityDays()
    {
      return this.J;
    }

    internal void SetValidityDays(int newValue)
    {
      this.J = newValue;
    }

    internal new int IsMono()
    {
      return keyLength;
    }

    internal void SetKeyLength(int newValue)
    {
      keyLength = newValue;
    }

    internal int GetKeyType()
    {
      return (int)certificatesResourceRecord.Index;
    }

    internal void SetKeyType(int newValue)
    {
      if (!(newValue == 2 || newValue == 1))
      {
        throw new ProtocolException((int)202, "KeyType must be either 1 or 2.");
      }
      certificatesResourceRecord.Index = newValue;
    }

    internal new string GetSyncRoot()
    {
      return (string)certificatesResourceRecord.ExpirationDate;
    }

    internal void SetProviderName(string value)
    {
      certificatesResourceRecord.ExpirationDate = value;
    }

    internal int GetPublicExponent()
    {
      return publicExponent;
    }

    internal void SetPublicExponent(int newValue)
    {
      publicExponent = newValue;
    }

    internal void SetFriendlyName(string value)
    {
      certificatesResourceRecord.Name = value == null ? "" : value;
    }

    internal void SetKeyBits(int newValue)
    {
      base.L = newValue;
    }

    internal void SetContainerName(string r)
    {
      certificatesResourceRecord.Data = DataCodec.TransformToText((int)8, r != null ? r : "");
    }

    internal void SetComment(string newValue)
    {
      base.E = newValue != null ? newValue : "";
    }

    internal string GetComment()
    {
      return (string)base.E;
    }

    protected internal override string ParseConfigProperty(ConfigReader managedConfig)
    {
      if (managedConfig.q("CertValidityTime"))
      {
        if (managedConfig.q())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetValidityDays(), 433, 444);
        }
        SetValidityDays(managedConfig.D());
      }
      else if (managedConfig.q("CertKeyLength"))
      {
        if (managedConfig.q())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", IsMono(), 974, 963);
        }
        SetKeyLength(managedConfig.D());
      }
      else if (managedConfig.q("CSP"))
      {
        if (managedConfig.q())
        {
          return GetSyncRoot();
        }
        SetProviderName(managedConfig.T());
      }
      else if (managedConfig.q("CertKeyType"))
      {
        if (managedConfig.q())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetKeyType(), 741, 744);
        }
        SetKeyType(managedConfig.D());
      }
      else if (managedConfig.q("CertFriendlyName"))
      {
        if (managedConfig.q() && certificate != null)
        {
          return certificate.GetFriendlyName();
        }
      }
      else if (managedConfig.q("CertificateOutputFormat"))
      {
        if (managedConfig.q())
        {
          return DataCodec.JoinWithSeparator(certificatesResourceRecord.Values, "|");
        }
        certificatesResourceRecord.Values = (string[])DataCodec.SplitStringChecked(managedConfig.T(), "|", true);
      }
      else if (managedConfig.q("CertComment"))
      {
        if (managedConfig.q())
        {
          return base.P;
        }
        base.P = managedConfig.T();
      }
      else if (managedConfig.q("ImportCertAction"))
      {
        if (managedConfig.q())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", importCertAction, 304, 317);
        }
        importCertAction = managedConfig.D();
      }
      else if (managedConfig.q("CertSignatureAlgorithm"))
      {
        if (managedConfig.q())
        {
          return this.GetComment();
        }
        SetComment(managedConfig.T());
      }
      else
      {
        return base.ParseConfigProperty(managedConfig);
      }
      return "";
    }

    internal void SetCertificateFromText(string base64Certificate)
    {
      this.SetCertificate(new Certificate(base64Certificate));
    }

    internal void WriteCertificateFile(string path)
    {
      if (this.certificate == null)
      {
        throw new ProtocolException((int)272, "A certificate must be specified prior to this operation.");
      }
      string outputFormat = "";
      if (certificatesResourceRecord.Values.Length > 0)
      {
        outputFormat = certificatesResourceRecord.Values[0];
      }

      object certificateData = ProviderBase.EmptyBytes;

      if (outputFormat != null
          && (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(outputFormat, "OpenSSHPublicKey", 'Ɋ', 'ɷ')
              || MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(outputFormat, "SSH2PublicKey", 'Ɉ', 'ɵ')))
      {
        PacketBuffer3 keyBlob = new PacketBuffer3();

        if (this.certificate.GetKeyUsage() == 1)
        {
          keyBlob.WriteString("ssh-rsa");
          IEntryAccessor rsaKey = (IEntryAccessor)this.certificate.GetKeyAlgorithmInfo();
          keyBlob.WriteArray(rsaKey.GetPublicExponent().ToByteArray());
          keyBlob.WriteArray(rsaKey.GetModulus().ToByteArray());
        }
        else if (this.certificate.GetKeyUsage() == 2)
        {
          keyBlob.WriteString("");
          IEntryUpdater dsaKey = (IEntryUpdater)this.certificate.GetKeyAlgorithmInfo();
          keyBlob.WriteArray(dsaKey.GetParameters().GetPrimeP().ToByteArray());
          keyBlob.WriteArray(dsaKey.GetParameters().GetSubprimeQ().ToByteArray());
          keyBlob.WriteArray(dsaKey.GetParameters().GetGeneratorG().ToByteArray());
          keyBlob.WriteArray(dsaKey.GetPublicValue().ToByteArray());
        }
        if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(outputFormat, "SSH2PublicKey", 'Ĳ', 'ď'))
        {
          int lineLength = 72;
          if (certificatesResourceRecord.Values.Length > 1)
          {
            lineLength = NumberParser.ParseIntValue<string>(certificatesResourceRecord.Values[1], 283, 330);
          }
          certificateData = DataCodec.BuildPemBlock(keyBlob.ToArray(), "SSH2 PUBLIC KEY", 4, lineLength, base.P);
        }
        else
        {
          string publicKeyLine = "";
          if (this.certificate.GetKeyUsage() == 1)
          {
            publicKeyLine = "ssh-rsa ";
          }
          else if (this.certificate.GetKeyUsage() == 2)
          {
            publicKeyLine = "ssh-dsa ";
          }
          publicKeyLine = PathAndCryptoSupport.JoinPaths<string, string>(publicKeyLine, TransferPump.ReplaceText<string, string, string>(DataCodec.DecodeDefault(DataCodec.ReadAllBytes(keyBlob.ToArray())), "\r\n", "", 'Ļ', 'ķ'), 760, 735);
          if (EncodeStream.GetStringLength<string>(base.P, 238, 217) > 0)
          {
            publicKeyLine = TransferPump.ReplaceText<string, string, string>(publicKeyLine, " ", base.P, 'ȱ', 'Ⱥ');
          }
          certificateData = DataCodec.EncodeDefault(publicKeyLine);
        }
      }
      else if (outputFormat != null
               && (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(outputFormat, "PEM", '-', '\u0010')
                   || MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(outputFormat, "", 'Ɣ', 'Ʃ')))
      {
        certificateData = this.certificate.GetRawBytes();
      }
      else
      {
        throw new ProtocolException((int)202, FormatEncoder.FormatString<string>("CertificateOutputFormat \"{0}\" not supported.", this.certificatesResourceRecord.Values, 334, 379));
      }

      ArchiveWriter2 writer = null;
      try
      {
        try
        {
          writer = new ArchiveWriter2(path);
          writer.uOW((byte[])certificateData);
        }
        catch (ProtocolException)
        {
          if (writer == null)
          {
            throw new ProtocolException(ErrorInvalidParameter, "Can't open certificate file.");
          }
          throw new ProtocolException(ErrorAuthFailed, "Can't read from certificate file.");
        }
      }
      finally
      {
        if (writer != null)
        {
          writer.CloseStream();
        }
      }
    }

    internal void ImportCertificate(string store, int storeType)
    {
      IFileSessionWriter certificateStore = CreateStore();
      try
      {
        certificateStore.ImportCertificate(store, storeType, this.J, null, this.certificate == null ? null : this.certificate.GetNativeCertificate(), this.GetCertificateList(), certificatesResourceRecord.ExpirationDate, this.keyLength, base.E);
      }
      finally
      {
        certificateStore.CloseStore();
      }
      this.certificate = new Certificate(base.q, certificatesResourceRecord.Contents, certificatesResourceRecord.Subject, store);
    }

    internal void ExportCertificate(string store, int storeType)
    {
      IFileSessionWriter certificateStore = CreateStore();
      try
      {
        certificateStore.ImportRawCertificate(store, storeType, this.J, this.certificate, null, this.GetCertificateList(), certificatesResourceRecord.ExpirationDate, this.keyLength, base.E);
      }
      finally
      {
        certificateStore.CloseStore();
      }
      this.certificate = new Certificate(base.q, certificatesResourceRecord.Contents, certificatesResourceRecord.Subject, store);
    }

    internal void ReleaseCertificate()
    {
      if (this.certificate == null)
      {
        throw new ProtocolException(272, "A certificate must be specified prior to this operation.");
      }
      this.certificate.RemoveFromStore();
      this.SetCertificate(null);
    }

    internal void ImportCertificateFile(string store, string storeName, string url)
    {
      IFileSessionWriter certificateStore = CreateStore();
      try
      {
        certificateStore.ImportPfxFile(store, storeName, url, this.importCertAction);
      }
      finally
      {
        certificateStore.CloseStore();
      }
    }

    internal void ImportCertificateData(string store, string storeName)
    {
      ((IFileSessionWriter)this.certificate.GetStore()).ExportPfx(store, storeName);
    }

    internal void CreateKeyContainer(string name)
    {
      if (ProviderBase.UsePlatformSecurityApi)
      {
        IntPtr provider = IntPtr.Zero;
        IntPtr key = IntPtr.Zero;
        try
        {
          if (!WinSSL.CryptAcquireContext.Invoke(ref provider, name, this.certificatesResourceRecord.ExpirationDate, 1u, 0u))
          {
            if (!WinSSL.CryptAcquireContext.Invoke(ref provider, name, this.certificatesResourceRecord.ExpirationDate, 1u, 8u))
            {
              string message = DictionaryLookup.i<object, string>("Could not create new keyset: {0}", HmacSha256.GetErrorText(493, 495), '˧', 716);
              throw new ProtocolException((int)221, message);
            }
          }
          if (WinSSL.CryptGetUserKey.Invoke(provider, this.certificatesResourceRecord.Index, ref key))
          {
            string message = "Could not generate key: a key with that name already exists.";
            throw new ProtocolException((int)221, message);
          }
          if (!WinSSL.CryptGenKey.Invoke(provider, this.certificatesResourceRecord.Index, (uint)(base.L << 16 | 1), ref key))
          {
            string message = HmacSha256.GetErrorText(689, 691);
            throw new ProtocolException((int)222, PathAndCryptoSupport.JoinPaths<string, string>("Could not generate key: ", message, 941, 906));
          }
        }
        finally
        {
          if (LookupEntry.IsDifferent(provider, IntPtr.Zero, '»', 170))
          {
            WinSSL.CryptReleaseContext.Invoke(provider, 0u);
          }
          if (LookupEntry.IsDifferent(key, IntPtr.Zero, 'μ', 941))
          {
            WinSSL.CryptDestroyKey.Invoke(key);
          }
        }
      }
      else
      {
        CspKeyContainerInfo containerInfo = new CspKeyContainerInfo(new CspParameters(1, this.certificatesResourceRecord.ExpirationDate, name));
        if (PlainInsertStatement.y<CspKeyContainerInfo>(containerInfo, 900, 'Κ'))
        {
          string message = "Could not generate key: a key with that name already exists.";
          throw new ProtocolException((int)221, message);
        }
        CspParameters cspParams = new CspParameters(1, this.certificatesResourceRecord.ExpirationDate, name);
        cspParams.KeyNumber = this.certificatesResourceRecord.Index;
        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams);
      }
    }
    internal void DeleteKeyContainer(string name)
    {
      if (ProviderBase.UsePlatformSecurityApi)
      {
        IntPtr provider = IntPtr.Zero;
        try
        {
          if (!WinSSL.CryptAcquireContext.Invoke(ref provider, name, this.certificatesResourceRecord.ExpirationDate, 1u, 16u))
          {
            throw new ProtocolException((int)221, "Could not delete keyset.");
          }
        }
        finally
        {
          if (LookupEntry.IsDifferent(provider, IntPtr.Zero, 'Ǎ', 476))
          {
            WinSSL.CryptReleaseContext.Invoke(provider, 0u);
          }
        }
      }
      else
      {
        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters(1, this.certificatesResourceRecord.ExpirationDate, name));
        SshClient.a<RSACryptoServiceProvider>(rsa, false, 472, 411);
        rsa.Clear();
      }
    }

    internal string CreateCertificateRequest(string subj, string cspName)
    {
      string request;
      if (ProviderBase.UsePlatformSecurityApi)
      {
        ByteBuffer6 buffer = new ByteBuffer6();
        CAPIBlob subjectBlob = new CAPIBlob();
        CryptoKeyContext keyContext = new CryptoKeyContext();
        try
        {
          keyContext.AcquireContextWithContainer(this.certificatesResourceRecord.ExpirationDate, cspName);
          keyContext.GetUserKey(this.certificatesResourceRecord.Index);
        }
        catch
        {
          this.CreateKeyContainer(cspName);
          keyContext.AcquireContextWithContainer(this.certificatesResourceRecord.ExpirationDate, cspName);
          keyContext.GetUserKey(this.certificatesResourceRecord.Index);
        }
        try
        {
          subjectBlob.EncodeName(subj);
        }
        catch (NSSystemException nativeError)
        {
          throw new ProtocolException((Exception)nativeError, (int)283, ExceptionMessageReader.GetExceptionMessage<Exception>(nativeError, 646, 725));
        }
        CERT_REQUEST_INFO requestInfo = default(CERT_REQUEST_INFO);
        requestInfo.Subject = subjectBlob.GetBlob();
        requestInfo.cAttribute = 0;
        requestInfo.dwVersion = 0;
        int infoLength = 1000;
        try
        {
          BorderSide.ExportPublicKey(infoLength, keyContext.GetCspHandle(), this.certificatesResourceRecord.Index, ref requestInfo.SubjectPublicKeyInfo, 60, 116);
        }
        catch (NSSystemException nativeError)
        {
          throw new ProtocolException((Exception)nativeError, (int)283, ExceptionMessageReader.GetExceptionMessage<Exception>(nativeError, 524, 607));
        }
        byte[] objectIdBytes = DataCodec.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("1.2.840.113549.1.1.5", '\0', 716, 705));
        int cbEncoded = 2000;
        byte[] encoded = new byte[cbEncoded];
        try
        {
          MelmeTro.ScriptportOps.SaveTranslationScript.SignCertificate(keyContext.GetCspHandle(), this.certificatesResourceRecord.Index, objectIdBytes, requestInfo, encoded, ref cbEncoded, 921, 1013);
        }
        catch (NSSystemException nativeError)
        {
          throw new ProtocolException((Exception)nativeError, ErrorUnknownOption, ExceptionMessageReader.GetExceptionMessage<Exception>(nativeError, 980, 903));
        }
        encoded = DataCodec.SliceBytes(encoded, 0, cbEncoded);
        buffer.Append(DataCodec.WrapPem(encoded, "NEW CERTIFICATE REQUEST"));
        request = DataCodec.DecodeDefault(buffer.ToArray());
      }
      else
      {
        CspKeyContainerInfo cspKeyContainerInfo = new CspKeyContainerInfo(new CspParameters(1, this.certificatesResourceRecord.ExpirationDate, cspName));
        if (!PlainInsertStatement.y<CspKeyContainerInfo>(cspKeyContainerInfo, 180, 'ª'))
        {
          string text = "Could not find key: a key with that name does not exist.";
          throw new ProtocolException((int)221, text);
        }
        CspParameters cspParams = new CspParameters(1, this.certificatesResourceRecord.ExpirationDate, cspName);
        cspParams.KeyNumber = this.certificatesResourceRecord.Index;
        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams);
        RSAParameters rsaParameters = RsaKeyExporter.ExportRsaParameters<RSA>(rsa, false, '˒', 744);
        RsaPublicKeyInfo publicKeyInfo = new RsaPublicKeyInfo();
        publicKeyInfo.ModulusField.Magnitude = new BigIntegerValue(1, rsaParameters.Modulus).ToByteArray();
        publicKeyInfo.ExponentField.Magnitude = new BigIntegerValue(1, rsaParameters.Exponent).ToByteArray();
        byte[] source = publicKeyInfo.Encode2();
        byte[] array = new byte[source.Length + 1];
        ArrayCopier.o<Array, Array>(source, 0, array, 1, source.Length, 235, '\u008E');
        SignatureInfo requestInfo = new SignatureInfo();
        requestInfo.Algorithm.j.Value = CertificateCodec.ParseRdnSequence(subj);
        requestInfo.Algorithm.l.Algorithm.ObjectId.Oid = "1.2.840.113549.1.1.1";
        requestInfo.Algorithm.l.PublicKey.Bits = array;
        requestInfo.Signature.ObjectId.Oid = "1.2.840.113549.1.1.5";
        source = rsa.SignData(requestInfo.Algorithm.Encode2(), new Sha1HashAlgorithm());
        byte[] array2 = new byte[source.Length + 1];
        System.Array.Copy(source, 0, array2, 1, source.Length);
        requestInfo.Extra.Bits = array2;
        byte[] encodedRequest = requestInfo.Encode2();
        request = DataCodec.DecodeDefault(DataCodec.WrapPem(encodedRequest, "NEW CERTIFICATE REQUEST"));
      }
      return request;
    }

    internal string SignBytes(byte[] data, long dataLen)
    {
      return ((IFileSessionWriter)this.certificate.GetStore()).CreateCertificateRequest(data, dataLen, this.J);
    }

    internal void ImportPrivateKey(byte[] data, string password)
    {
      IFileSessionWriter certificateStore = this.CreateStore();
      try
      {
        certificateStore.ImportWithKeyContainer(data, password, certificatesResourceRecord.ExpirationDate, certificatesResourceRecord.Index);
      }
      finally
      {
        certificateStore.CloseStore();
      }
    }

    internal string ListKeyContainers()
    {
      if (ProviderBase.UsePlatformSecurityApi)
      {
        uint contextFlags = 0xf0000000u;
        uint enumFlags = 1u;
        byte[] array = new byte[1000];
        int bufferLength = array.Length - 1;
        this.certificatesResourceRecord.Output = new StringWriter();
        CryptoKeyContext providerContext = new CryptoKeyContext();
        providerContext.AcquireContextInternal(this.certificatesResourceRecord.ExpirationDate, null, contextFlags);
        string container = "";
        while (WinSSL.CryptGetProvParam.Invoke(providerContext.GetCspHandle(), 2u, array, ref bufferLength, enumFlags))
        {
          this.ThrowPendingErrors();
          enumFlags = 0u;
          container = this.ReadNullTerminated(array);
          bufferLength = array.Length - 1;

          CryptoKeyContext containerContext = new CryptoKeyContext();
          try
          {
            containerContext.AcquireContextInternal(this.certificatesResourceRecord.ExpirationDate, container, 0u);
            this.WriteKeyParameter(containerContext, 1, container);
            this.WriteKeyParameter(containerContext, 2, container);
          }
          catch
          {
            this.LogStoreEntry(container, 0, "", 0);
          }
        }
        return EdiHelpers.FormatAsString<object>(this.certificatesResourceRecord.Output, 'ɛ', 541);
      }
      throw new ProtocolException(ProviderBase.ErrorProtocol, TransferPump.ReplaceText<string, string, string>("Functionality not available on ", CodecBase.GetPort(), ".", 'j', 'a'));
    }

    private string ReadNullTerminated(byte[] r)
    {
      int length = ByteBuffer6.IndexOfFirst(r, new byte[1]);
      return (string)DataCodec.DecodeDefaultRange(r, 0, length);
    }

    internal void WriteKeyParameter(CryptoKeyContext r, int t, string container)
    {
      if (r.TryGetUserKey(t) && LookupEntry.IsDifferent(r.GetKeyHandle(), IntPtr.Zero, 'Ƿ', 486))
      {
        int keyBits = 0;
        byte[] array = new byte[1000];
        int bufferLength = array.Length;
        string text = "";
        if (WinSSL.CryptGetKeyParam.Invoke(r.GetKeyHandle(), 7u, array, ref bufferLength, 0u))
        {
          text = StructuralElement.ResolveValue<string>(ProxySettings3.FindOidName(3u, array, 0, 291, 'ď'), 48, 80);
        }
        if (WinSSL.CryptGetKeyParam.Invoke(r.GetKeyHandle(), 9u, array, ref bufferLength, 0u))
        {
          keyBits = DataStreamWrapper.ReadInt32(array, 0, 176, 167);
        }
        LogStoreEntry(container, t, text, keyBits);
      }
    }

    internal void Reset()
    {
      ResetState();
    }
    private void ResetState()
    {
      certificatesResourceRecord.StoreType = "";
      publicExponent = 65537;
      certificatesResourceRecord.Index = 1;
      SetCertificate(null);
      base.q = 0;
      certificatesResourceRecord.Contents = DataCodec.EncodeDefault("MY");
      certificatesResourceRecord.Subject = "";
      X = "";
      certificatesResourceRecord.Name = "";
      base.L = 1024;

      DateTime now = OpmlReader.GetTimestamp(529, 535);
      SetContainerName(string.Concat("CN=LibPortDOTNETPortAdvancedForm", MimeEnvelope.GetTicks(ref now, 1014, 1007)));
    }

    internal string ListCurrentUserStores()
    {
      this.certificatesResourceRecord.Output = new StringWriter();
      if (ProviderBase.UsePlatformSecurityApi)
      {
        if (!MelmeTro.includes.openpgpPortAdvancedForm_rst.EnumCertSystemStores<WinSSL.StoreEnumCallbackDelegate>(ProviderBase.MaxBufferSize, IntPtr.Zero, IntPtr.Zero, this.storeEnumCallback, 32, '\u001B'))
        {
          this.ThrowPendingErrors();
          string message = DictionaryLookup.i<object, string>("Error enumerating certificate stores: {0}", HmacSha256.GetErrorText(132, 134), 'ʠ', 651);
          throw new ProtocolException((int)279, message);
        }
      }
      else
      {
        this.EnumerateRegistryStores(Registry.CurrentUser);
      }
      return this.certificatesResourceRecord.Output.ToString();
    }

    internal string ListLocalMachineStores()
    {
      this.certificatesResourceRecord.Output = new StringWriter();
      if (ProviderBase.UsePlatformSecurityApi)
      {
        if (!MelmeTro.includes.openpgpPortAdvancedForm_rst.EnumCertSystemStores<WinSSL.StoreEnumCallbackDelegate>(131072, IntPtr.Zero, IntPtr.Zero, this.storeEnumCallback, 902, 'ν'))
        {
          this.ThrowPendingErrors();
          string message = DictionaryLookup.i<object, string>("Error enumerating certificate stores: {0}", HmacSha256.GetErrorText(598, 596), 'ˠ', 715);
          throw new ProtocolException((int)279, message);
        }
      }
      else
      {
        this.EnumerateRegistryStores(Registry.LocalMachine);
      }
      return this.certificatesResourceRecord.Output.ToString();
    }
    private void EnumerateRegistryStores(RegistryKey hive)
    {
      RegistryKey certificatesKey = RegistrySubKeyOpener.j<string, RegistryKey>(hive, SystemCertificatesKeyPath, '!', 17) as RegistryKey;
      if (certificatesKey == null)
      {
        return;
      }
      string[] storeNames = SecretKeyPacket.c<RegistryKey>(certificatesKey, '˾', 'ʗ') as string[];
      for (int j = 0; j < storeNames.Length; j++)
      {
        this.AppendOutput(DataCodec.CapitalizeFirst(storeNames[j]) as string);
      }
    }

    internal string ExportCertificateText()
    {
      this.certificatesResourceRecord.Output = new StringWriter();
      IFileSessionWriter certificateStore = this.CreateStore();
      try
      {
        certificateStore.ExportChain(this);
      }
      finally
      {
        certificateStore.CloseStore();
      }
      return EdiHelpers.FormatAsString<object>(this.certificatesResourceRecord.Output, 'ͮ', 808);
    }

    private IFileSessionWriter CreateStore()
    {
      object certificateStore = null;
      if (ProviderBase.UsePlatformSecurityApi)
      {
        certificateStore = new WindowsStore();
      }
      else if (base.q == 0 || base.q == 1)
      {
        certificateStore = new CertificateStore5();
      }
      else if (base.q >= 6)
      {
        certificateStore = new CertificateStore6();
      }
      else if (base.q == 3 || base.q == 2)
      {
        certificateStore = new Pkcs12CertificateStore();
      }
      else
      {
        throw new ProtocolException((int)271, "Store type not supported.");
      }
      ((IFileSessionWriter)certificateStore).OpenStore(base.q, this.certificatesResourceRecord.Contents, this.certificatesResourceRecord.Subject);
      return (IFileSessionWriter)certificateStore;
    }

    internal string GetCertificateStatus()
    {
      if (this.certificate == null)
      {
        throw new ProtocolException((int)272, "A certificate must be specified prior to this operation.");
      }
      this.certificatesResourceRecord.Output = new StringWriter();
      int dwErrorStatus = 0;
      int dwInfoStatus = 0;
      if (ProviderBase.UsePlatformSecurityApi)
      {
        IntPtr chainContext = IntPtr.Zero;
        IntPtr certificateContext = this.certificate.GetStoreHandle();
        if (LookupEntry.IsDifferent(certificateContext, IntPtr.Zero, 'ň', 345))
        {
          try
          {
            try
            {
              chainContext = BreakOutsideLoopException.ResolveCertHandle(certificateContext, 619, 'ɒ');
              CERT_TRUST_STATUS trustStatus = ConnectionSettings7.GetCertificateTrustStatus(chainContext, '˖', 'ˋ');
              dwErrorStatus = trustStatus.dwErrorStatus;
              dwInfoStatus = trustStatus.dwInfoStatus;
            }
            catch (NSSystemException nativeError)
            {
              throw new ProtocolException((Exception)nativeError, 274, ExceptionMessageReader.GetExceptionMessage<Exception>(nativeError, 625, 546));
            }
          }
          finally
          {
            if (LookupEntry.IsDifferent(chainContext, IntPtr.Zero, 'Ƿ', 486))
            {
              Sha3224Hash.i(chainContext, 271, 270);
            }
          }
        }
      }
      Certificate[] chain = (Certificate[])this.certificate.GetChain();
      for (int j = 0; j < chain.Length; j++)
      {
        Certificate chainCertificate = chain[j];

        LogCertificateEntry(chainCertificate.GetRawBytes(), chainCertificate.GetSubject(), chainCertificate.GetIssuer(), chainCertificate.GetSignatureAlgorithm(), dwErrorStatus, dwInfoStatus);
      }
      return this.certificatesResourceRecord.Output.ToString();
    }
    private bool OnStoreEnumerated(IntPtr storeName, uint flags, IntPtr storeInfo, IntPtr reserved, IntPtr argument)
    {
      this.AppendOutput(WorkbookReader.ReadUnicodeString(storeName, 65, 'a'));
      return lastError4 == null;
    }

    internal void LogCertificateEntry(byte[] encoded, string subject, string issuer, string algorithm, int dwErrorStatus, int dwInfoStatus)
    {
      if (this.certificatesResourceRecord.Context != null)
      {
        this.certificatesResourceRecord.Context.SetChainStatus(encoded, subject, issuer, algorithm, dwErrorStatus, dwInfoStatus);
      }
      BinaryPayload2.WriteLogLine<TextWriter, string>(this.certificatesResourceRecord.Output, "{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[] { subject, issuer, algorithm, dwErrorStatus, dwInfoStatus }, 'ϒ', 929);
    }

    internal void LogKeyEntry(byte[] keyid, string storName, string subject, string issuer, bool hasAcc)
    {
      if (this.certificatesResourceRecord.Context != null)
      {
        this.certificatesResourceRecord.Context.AddCertificateName(keyid, storName, subject, issuer, hasAcc);
      }
      BinaryPayload2.WriteLogLine<TextWriter, string>(this.certificatesResourceRecord.Output, "{0}\t{1}\t{2}\t{3}", new object[] { storName, subject, issuer, hasAcc }, 'ı', 322);
    }


    internal void LogStoreEntry(string container, int t, string providerName, int providerType)
    {
      if (this.certificatesResourceRecord.Context != null)
      {
        this.certificatesResourceRecord.Context.OnChainItem(container, t, providerName, providerType);
      }
      BinaryPayload2.WriteLogLine<TextWriter, string>(this.certificatesResourceRecord.Output, "{0}\t{1}\t{2}\t{3}", new object[] { container, t, providerName, providerType }, 'ϯ', 924);
    }

    public override void OnError(int errCode, string errMsg)
    {
      if (this.certificatesResourceRecord.Context != null)
      {
        this.certificatesResourceRecord.Context.OnCertificateStart(errCode, errMsg);
      }
    }

    internal void AppendOutput(string store)
    {
      if (this.certificatesResourceRecord.Context != null)
      {
        this.certificatesResourceRecord.Context.OnChainEnd(store);
      }
      EdiHelpers.WriteLineTo<TextWriter, string>(this.certificatesResourceRecord.Output, store, '͊', 780);
    }
  }
}
