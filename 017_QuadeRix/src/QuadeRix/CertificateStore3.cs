/*
 * Wraps a Windows certificate store and one selected certificate behind the KeyStore interface.
 * When keyFormat is 6 or more, every operation goes to the base class; otherwise it uses CryptoAPI
 * calls through WinSSL and helper classes. OpenStore or SetEncodedData opens a store after closing
 * any earlier one. StoreHandle, ownsHandle and slot.handle then hold the open store, whether its
 * PFX keys are deleted on close, and the selected certificate. Lookup fills slot.handle, and the
 * private-key, public-key, removal and key-container methods act on that selection, so Lookup must
 * run first. Creation and request signing build a CERT_INFO, sign it with a new key or with an
 * issuer found through subject and encodedKey, and import the result.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace QuadeRix
{
  /// <summary>
  /// Instances own native handles. CloseStore, reached through DisposeManaged, releases the
  /// selected certificate context and the store, and also the keys tied to a PFX store when
  /// ownsHandle is set.
  /// </summary>
  internal sealed class CertificateStore3 : KeyStore, IFileSession
  {
    /// <summary>
    /// Native store handle; zero means no store is open, which FindInStore and GetCertificateHandle
    /// handle as a separate case rather than an error.
    /// </summary>
    protected nint StoreHandle;
    /// <summary>
    /// Set after a PFX store is opened by OpenStoreInternal or ImportKeyIntoStore; CloseStore then
    /// calls PfxKeyCleaner.DeleteKeys on the store before closing it. ImportFromFile clears it on
    /// its temporary store.
    /// </summary>
    public bool ownsHandle;
    internal string StoreName;
    private ElementList certificateList;
    /// <summary>
    /// slot.handle is the selected certificate context, owned here and released by SetHandle and
    /// CloseStore; slot.issuerCertificate, set by ImportCertificate, tells SignWithIssuer where to
    /// look for the issuer.
    /// </summary>
    private LastKeyword.HandleSlot slot;

    /// <summary>
    /// Starts with no store, no selected certificate and no issuer, so handle-based methods take
    /// their zero-handle paths until a store is opened and a certificate selected.
    /// </summary>
    public CertificateStore3()
    {
      slot = new LastKeyword.HandleSlot();
      StoreHandle = IntPtr.Zero;
      ownsHandle = false;
      slot.handle = IntPtr.Zero;
      StoreName = "";
      certificateList = new ElementList();
      slot.issuerCertificate = null;
    }

    public override void DisposeManaged(bool disposing)
    {
      // Native handles are released only on the disposing path; base.DisposeManaged runs in both
      // cases afterwards.
      if (disposing)
      {
        CloseStore();
      }
      base.DisposeManaged(disposing);
    }

    public void SetStoreType(int storeType)
    {
      // Valid types are 0 through 17, so 18 or -1 raise code 202. The store is not reopened here;
      // SetEncodedData uses the new type on its next call.
      if (storeType < 0 || storeType >= 18)
      {
        throw new ConnectionException(202, "Invalid cert store type.");
      }
      keyFormat = storeType;
    }

    public int GetStoreType()
    {
      return keyFormat;
    }

    public void SetEncodedData(byte[] data)
    {
      SetEncodedData(data, 0, data.Length);
    }

    public void SetEncodedData(byte[] data, int offset, int length)
    {
      // The slice is cached before the open, so GetEncodedData still returns it if the open
      // throws.
      byte[] slice = EncodingHelper.SliceBytes(data, offset, length);
      cachedData = slice;
      // Null or empty input closes the current store instead of opening one. Otherwise the store
      // is reopened with the current keyFormat and the password in comment, so SetStoreType and
      // SetPassword must come before this call to take effect.
      if (slice == null || slice.Length == 0)
      {
        CloseStore();
      }
      else
      {
        OpenStore(keyFormat, slice, comment);
      }
    }

    public byte[] GetEncodedData()
    {
      return (byte[])cachedData;
    }

    public void SetPassword(string password)
    {
      // Only stored here; SetEncodedData uses it on its next open, and OpenStoreInternal
      // overwrites it with the password it receives.
      comment = password;
    }

    public string GetPassword()
    {
      // A null password reads back as an empty string.
      return comment != null ? comment : "";
    }

    public override int GetPosition()
    {
      // Types 6 and above use the base result. On the Windows path the result is -1 when a
      // certificate is selected and 0 when none is; GetKeyAlgorithm takes -1 as the cue to read
      // the algorithm from the certificate.
      if (keyFormat >= 6)
      {
        return base.GetPosition();
      }
      return LookupEntry.IsDifferent(slot.handle, IntPtr.Zero, 'ȍ', 540) ? -1 : 0;
    }

    public override CertificateRecord[] FindCertificates(string name)
    {
      // Collects CertificateRecord objects from the chain built for the certificate returned by
      // GetHandle; with no certificate the result is an empty array.
      System.Collections.ArrayList list = new System.Collections.ArrayList();
      nint handle = GetHandle();
      if (LookupEntry.IsDifferent(handle, IntPtr.Zero, 'ő', 320))
      {
        nint chain = IntPtr.Zero;
        try
        {
          // A failure to resolve the chain is reported as code 274 with the native message.
          chain = BreakOutsideLoopException.ResolveCertHandle(handle, 381, 'ń');
        }
        catch (NSSystemException ex)
        {
          throw new ConnectionException(ex, 274, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 569, 618));
        }
        try
        {
          nint simpleChain = MelmeTro.help.mft.pg_upgradeinstall_rst.BuildCertChain(chain, 'ȸ', 'Ȃ');
          // The outer loop runs chainCount times and advances simpleChain at its end. The inner
          // loop turns each element's context into a record and moves to the next element,
          // stopping at elementCount or when the context lookup gives a zero handle.
          int chainCount = MelmeTro.Formatters.pathmakerelative.CountChainCertificates(chain, 909, 906);
          for (int i = 0; i < chainCount; i++)
          {
            nint element = MelmeTro.help.mft.pg_upgradeinstall_rst.BuildCertChain(simpleChain, 'ͻ', '̀');
            int elementCount = BlockAdapter.ComputeCertChecksum(simpleChain, 'ũ', 325);
            for (int n = 0; n < elementCount && LookupEntry.IsDifferent(PrivateKeyAttributes2.FindCertContext(element, '̺', 840), IntPtr.Zero, '˾', 751); n++)
            {
              nint context = PrivateKeyAttributes2.FindCertContext(element, 'ǫ', 409);
              CertificateRecord record = new CertificateRecord(ReadCertificateInfo(context));
              SessionHandler.CollectState<System.Collections.ArrayList, object>(list, record, 839, 802);
              element = EdiNodeBase.GetNextChainElement(element, 'Ʈ', 435);
            }
            simpleChain = PrivateKeyAttributes2.FindCertContext(simpleChain, 'Φ', 981);
          }
        }
        finally
        {
          // The chain is freed whether or not the loops finish, but only when resolution produced
          // a non-zero chain.
          if (chain != IntPtr.Zero)
          {
            WinSSL.CertFreeCertificateChain(chain);
          }
        }
      }
      return (CertificateRecord[])list.ToArray(typeof(CertificateRecord));
    }

    internal nint GetHandle2()
    {
      return StoreHandle;
    }

    public override void OpenStore(int storeType, byte[] data, string password)
    {
      // Types 6 and above go to the base store; lower types open a Windows store with readOnly
      // false.
      if (storeType >= 6)
      {
        base.OpenStore(storeType, data, password);
        return;
      }
      OpenStoreInternal(storeType, data, password, false);
    }

    internal void OpenStoreInternal(int storeType, byte[] data, string password, bool readOnly)
    {
      // Any earlier store and selected certificate are released first, so an open that fails below
      // leaves no store open.
      CloseStore();
      // Types 4 and 5 are rejected with CodeAborted on this path, and the message includes the
      // type number.
      if (storeType == 4 || storeType == 5)
      {
        string message = Asn1BitString.JoinValues<object, object, object>("Functionality not available: cannot open certificate store type \"", (object)storeType, "\" in Windows.", 52, 84) as string;
        throw new ConnectionException(CodeAborted, message);
      }
      // With null data no store is opened, yet keyFormat, cachedData and comment are still updated
      // at the end.
      if (data != null)
      {
        switch (storeType)
        {
          case 0:
          case 1:
            // Types 0 and 1 treat data as text naming the store and differ only in one flag
            // (SessionBase.MaxBufferSize versus 131072). readOnly adds 32768, and 16384 is added
            // in every case.
            int flags = 0;
            if (storeType == 0)
            {
              flags |= SessionBase.MaxBufferSize;
            }
            else
            {
              flags |= 131072;
            }
            if (readOnly)
            {
              flags |= 32768;
            }
            flags |= 16384;
            StoreHandle = CertificateKeyHelper.OpenCertificateStore(flags, EncodingHelper.DecodeBytesToText(data));
            break;
          case 2:
          case 3:
            // Opening a PFX is refused on Windows CE when the major version is below 5.
            OperatingSystem os = ZipAesOutputStream.GetOperatingSystem(837, 888);
            if (RowMatcher.GetPlatform<OperatingSystem>(os, 'ĥ', 328) == PlatformID.WinCE && FieldInfoEncoder.GetMajor<Version>(SqlFunction.GetVersion<OperatingSystem>(os, 153, 224), 264, 334) < 5)
            {
              throw new ConnectionException(CodeAborted, "Functionality not available: PFX stores are not supported on Windows CE before version 5.0.");
            }
            byte[] pfxData = data;
            // Type 2 treats data as a file path whose contents are read; type 3 treats data as the
            // PFX bytes themselves.
            if (storeType == 2)
            {
              pfxData = CryptoKeyCodec.ReadFileBytes(EncodingHelper.DecodeBytesToText(data));
            }
            // Bytes that are not all ASCII go through EncodingHelper.TransformWithKey before
            // opening; ASCII input reaches the opener unchanged.
            if (!EncodingHelper.IsAsciiOnly(pfxData))
            {
              pfxData = EncodingHelper.TransformWithKey(1, pfxData);
            }
            try
            {
              // A failed open becomes code 271. ownsHandle is set only after success, so a failed
              // PFX open leaves nothing for CloseStore to delete.
              StoreHandle = MelmeTro.DatabaseOps.SetTemplate.OpenPfxStore<string>(pfxData, password, 245, '\u0099');
            }
            catch (NSSystemException ex)
            {
              throw new ConnectionException(ex, 271, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 514, 593));
            }
            ownsHandle = true;
            break;
          default:
            break;
        }
      }
      // Recorded for every type below 6 that reaches this point, including null data, so
      // GetStoreType, GetEncodedData and GetPassword reflect this open.
      keyFormat = storeType;
      cachedData = data;
      comment = password;
    }

    public override ConnectionSettings14 Lookup(string subjectName, byte[] encoded)
    {
      // Searches by subject name and encoded data; the empty issuer and serial send
      // FindCertificateHandle down its subject branch.
      return BuildCertificateInfo("", "", subjectName, encoded);
    }

    public override ConnectionSettings14 Lookup(string issuer, string serialNumber)
    {
      // Searches by issuer and serial number; that branch is taken only when both strings are
      // non-empty.
      return BuildCertificateInfo(issuer, serialNumber, "", null);
    }

    protected internal override ConnectionSettings14 BuildCertificateInfo(string issuer, string serialNumber, string subjectName, byte[] encoded)
    {
      // subject and a copy of encoded are kept in fields because SignWithIssuer and the base-entry
      // search in GetHandle read them later.
      subject = subjectName;
      encodedKey = EncodingHelper.CopyBytes(encoded);
      if (keyFormat >= 6)
      {
        return base.BuildCertificateInfo(issuer, serialNumber, subject, encodedKey);
      }
      // On the Windows path the found context becomes slot.handle, the selection later key
      // operations use; a zero result gives an empty ConnectionSettings14.
      slot.handle = FindCertificateHandle(issuer, serialNumber, subject, encodedKey);
      return ReadCertificateInfo(slot.handle);
    }

    public nint FindCertificateHandle(string issuer, string serialNumber, string subjectName, byte[] encoded)
    {
      nint result;
      try
      {
        // The issuer-and-serial search needs both strings non-empty; if either is missing, the
        // subject and encoded data are used instead.
        if (EncodeStream.GetStringLength<string>(issuer, 357, 338) > 0 && EncodeStream.GetStringLength<string>(serialNumber, 237, 218) > 0)
        {
          result = EncodingStream.FindIssuer<string, string>(StoreHandle, issuer, serialNumber, 545, 610);
        }
        else
        {
          if (encoded != null && encoded.Length > 0)
          {
            // Non-empty encoded data passes through CryptoKeyCodec.DecryptPrivateKeyBlob before
            // the search, as in DecodeCertificate. The boolean argument is true only for the PFX
            // types 2 and 3.
            encoded = CryptoKeyCodec.DecryptPrivateKeyBlob(encoded);
          }
          result = DocumentProperty.FindCertHandle<string>(StoreHandle, subjectName, encoded, keyFormat == 3 || keyFormat == 2, '\u0018', '\u0011');
        }
      }
      catch (NSSystemException ex)
      {
        // Native search failures become code 272 carrying the native message.
        throw new ConnectionException(ex, 272, ex.Message);
      }
      return result;
    }

    private static ConnectionSettings14 ReadCertificateInfo(nint context)
    {
      // A zero context returns an empty info object. Otherwise the fields are filled from the
      // context, and the MD5, SHA1 and SHA256 hex digests are all computed over the DER encoding
      // read first.
      ConnectionSettings14 info = new ConnectionSettings14();
      if (WhoisClient2.IsSameHandle(context, IntPtr.Zero, 117, 104))
      {
        return info;
      }
      byte[] encoded = PointerSupport.GetDerEncoded(context, 671, 'ʙ');
      info.SetData(encoded);
      info.SetLabel(PasswordDialog.GetNameString(context, 854, 891));
      info.SetUserName(PasswordDialog.GetNameString(context, 881, 863));
      info.SetItems(ReadExtensions(context));
      info.SetTitle(RemoteQueryClient.GetIssuerName(context, 324, 367));
      info.SetNote(MelmeTro.BeldeVio.DataServices.GetCertField(context, 431, 428));
      info.SetSequence(ConnectionInfo4.ComputePublicKeyLength(context, 965, 961));
      info.SetHost(PasswordDialog.GetNameString(context, 6, 41));
      info.SetPath(Font2.GetCertProperty(context, '\u0080', 247));
      info.SetUser(MelmeTro.BeldeVio.DataServices.GetCertField(context, 482, 486));
      info.SetPassword(CryptoKeyCodec.ComputeHashHex("MD5", encoded));
      info.SetDomain(CryptoKeyCodec.ComputeHashHex("SHA1", encoded));
      info.SetHint(CryptoKeyCodec.ComputeHashHex("SHA256", encoded));
      info.SetTag(CertLib.GetVersion(context));
      info.SetKey(CertLib.GetFriendlyName(context));
      return info;
    }

    public int GetKeyAlgorithmCode()
    {
      return GetKeyAlgorithm(slot.handle);
    }

    private int GetKeyAlgorithm(nint context)
    {
      // Types 6 and above take the base GetPosition value; below 6 the context itself is checked,
      // with -1 meaning present. Any value other than -1 is returned as is, so a missing
      // certificate gives 0 with no field read.
      int algorithm = keyFormat >= 6 ? GetPosition() : (LookupEntry.IsDifferent(context, IntPtr.Zero, 'ȍ', 540) ? -1 : 0);
      if (algorithm == -1)
      {
        // A field matching RSA_RSA gives 1 and X957_DSA gives 2; a null field gives 0 and any
        // other text 255. ReadPublicKey builds no key and the PEM exports add no label for 0 or
        // 255.
        string oid = MelmeTro.BeldeVio.DataServices.GetCertField(context, 1021, 1022);
        if (oid == null)
        {
          algorithm = 0;
        }
        else if (TextHelper2.Matches<string, string>(oid, "RSA_RSA", 1013, 962))
        {
          algorithm = 1;
        }
        else if (TextHelper2.Matches<string, string>(oid, "X957_DSA", 448, 503))
        {
          algorithm = 2;
        }
        else
        {
          algorithm = 255;
        }
      }
      return algorithm;
    }

    private byte[] ExportPublicKeyBlob(nint context)
    {
      // Starts from SessionBase.emptyBytes, so a context without a readable RSA or DSA key exports
      // that empty value.
      object payload = SessionBase.emptyBytes;
      CertificateResult key = ReadPublicKey(context);
      if (key != null)
      {
        payload = key.GetPayload();
      }
      return payload as byte[];
    }

    public CertificateResult GetPublicKey()
    {
      return ReadPublicKey(slot.handle);
    }

    private CertificateResult ReadPublicKey(nint context)
    {
      // Only algorithm codes 1 and 2 produce a key; codes 0 and 255, or a zero context, return
      // null.
      IPayloadSource key = null;
      if (LookupEntry.IsDifferent(context, IntPtr.Zero, 'ɿ', 622))
      {
        CERT_PUBLIC_KEY_INFO keyInfo = FormatParser.ReadPublicKeyInfo(context, 77, 'A');
        int algorithm = GetKeyAlgorithm(context);
        byte[] publicKey = CertificateOptions.ExtractPublicKey(keyInfo, 180, 253);
        if (algorithm == 1)
        {
          // RSA public key bytes are read by RsaPkcs8KeyReader with an empty password.
          key = new RsaPkcs8KeyReader(publicKey, "").GetProviderKey();
        }
        else if (algorithm == 2)
        {
          // For DSA the public key bytes hold y, while p, q and g are read in that order from the
          // algorithm parameters after TruncateToValue is applied to that reader.
          BerCodec reader = new BerCodec(publicKey);
          BigNumber y = new BigNumber(1, reader.ReadBytes());
          reader = new BerCodec(CursorFactory.ReadParamBytes(keyInfo, 786, 867));
          reader.TruncateToValue();
          BigNumber p = new BigNumber(1, reader.ReadBytes());
          BigNumber q = new BigNumber(1, reader.ReadBytes());
          BigNumber g = new BigNumber(1, reader.ReadBytes());
          DsaPublicKeySpec spec = new DsaPublicKeySpec(y, p, q, g);
          KeyFactory factory = KeyFactory.GetInstance("DSA");
          key = factory.GeneratePublic(spec);
        }
      }
      return key as CertificateResult;
    }

    public override string ExportPublicKeyPem(string subjectName, byte[] encoded)
    {
      if (keyFormat >= 6)
      {
        return base.ExportPublicKeyPem(subjectName, encoded);
      }
      // A fresh context is found by subject and encoded data instead of using slot.handle, so the
      // selection stays untouched; this context is freed in the finally block even if reading the
      // key throws.
      nint context = FindCertificateHandle("", "", subjectName, encoded);
      byte[] blob;
      int algorithm;
      try
      {
        blob = ExportPublicKeyBlob(context);
        algorithm = GetKeyAlgorithm(context);
      }
      finally
      {
        if (LookupEntry.IsDifferent(context, IntPtr.Zero, '̆', 791))
        {
          SearchRange.FreeCertificate(context, 'ŀ', 329);
        }
      }
      // RSA and DSA blobs get a PEM label; for other codes the raw blob is turned into text
      // without one.
      if (algorithm == 1)
      {
        blob = EncodingHelper.WrapWithLabel(blob, "RSA PUBLIC KEY");
      }
      else if (algorithm == 2)
      {
        blob = EncodingHelper.WrapWithLabel(blob, "DSA PUBLIC KEY");
      }
      return EncodingHelper.DecodeBytesToText(blob);
    }

    private static ElementList ReadExtensions(nint context)
    {
      ElementList list = new ElementList();
      nint extension = IntPtr.Zero;
      // Each NextExtension call gets the previous extension, starting from zero, so the loop walks
      // count extensions in order and turns each into a BinaryPayload of OID, value and critical
      // flag.
      int count = DbConnectorBase.ScanCertificateExtensions(context, 223, 139);
      for (int i = 0; i < count; i++)
      {
        extension = SignerInfo.NextExtension(context, extension, 880, 892);
        string oid = Font2.GetCertProperty(extension, 'ɓ', 555);
        byte[] value = MelmeTro.PortOps.SaveEvent.GetCertExtension(extension, 339, 327);
        bool critical = MailClient3.CheckHandleFlag(extension, 'ɷ', 524);
        SessionHandler.CollectState<System.Collections.ArrayList, object>(list, new BinaryPayload(oid, value, critical), 405, 496);
      }
      return list;
    }

    public override string ExportPrivateKeyPem(string subjectName, string password)
    {
      if (keyFormat >= 6)
      {
        return base.ExportPrivateKeyPem(subjectName, password);
      }
      // Below type 6 the arguments go to GetPrivateKey, which ignores them and uses slot.handle,
      // so Lookup must have selected the certificate first.
      object blob = SessionBase.emptyBytes;
      AsymmetricKey key = GetPrivateKey(subjectName, password);
      if (key != null)
      {
        blob = key.GetPayload();
      }
      // The label follows the selected certificate's algorithm; when no key is found, the empty
      // default blob is labelled or returned as text.
      int algorithm = GetKeyAlgorithm(slot.handle);
      if (algorithm == 1)
      {
        blob = EncodingHelper.WrapWithLabel(blob as byte[], "RSA PRIVATE KEY");
      }
      else if (algorithm == 2)
      {
        blob = EncodingHelper.WrapWithLabel(blob as byte[], "DSA PRIVATE KEY");
      }
      return EncodingHelper.DecodeBytesToText(blob as byte[]);
    }

    public override AsymmetricKey GetPrivateKey(string subjectName, string password)
    {
      if (keyFormat >= 6)
      {
        return base.GetPrivateKey(subjectName, password);
      }
      object key = null;
      // With no selected certificate the method returns null without any CryptoAPI call.
      if (LookupEntry.IsDifferent(slot.handle, IntPtr.Zero, '\u00AD', 188))
      {
        nint userKey = IntPtr.Zero;
        bool freeProvider = false;
        nint provider = IntPtr.Zero;
        int keySpec = 0;
        int blobLength = 0;
        int algorithm = GetKeyAlgorithm(slot.handle);
        try
        {
          // Each failed CryptoAPI step raises CryptoApiException with a resolved error code. The
          // private key is acquired from the certificate, then its user key is fetched, and the
          // finally block destroys that user key.
          if (!WinSSL.CryptAcquireCertificatePrivateKey(slot.handle, 1, ref provider, ref keySpec, ref freeProvider))
          {
            throw new CryptoApiException(MelmeTro.FeedOps.Range.ResolveErrorCode(248, 131), ConfigKeys4.GetTempFileNameOrDomain('4', 30));
          }
          if (!WinSSL.CryptGetUserKey.Invoke(provider, keySpec, ref userKey))
          {
            throw new CryptoApiException(MelmeTro.FeedOps.Range.ResolveErrorCode(188, 199), ConfigKeys4.GetTempFileNameOrDomain('\u0008', 34));
          }
          // The first export passes a null buffer to learn the size. It continues when the call
          // succeeds or reports a non-zero length; only a failure with length zero is treated as a
          // non-exportable key, and the native reason goes into the message.
          if (!(WinSSL.CryptExportKey.Invoke(userKey, IntPtr.Zero, 7, 0, null, ref blobLength) || blobLength != 0))
          {
            string reason = ConfigKeys4.GetTempFileNameOrDomain('ϩ', 963);
            if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(reason, HmacSha256.GetErrorText(845, 844), 381, 'Š'))
            {
              // A reason that ends with the text from HmacSha256.GetErrorText loses its last two
              // characters before being put inside the parentheses.
              reason = (string)MonthNameProvider.SubstringOf<string>(reason, 0, EncodeStream.GetStringLength<string>(reason, 336, 359) - 2, 703, 745);
            }
            throw new CryptoApiException(MelmeTro.FeedOps.Range.ResolveErrorCode(898, 1017), TransferPump.ReplaceText<string, string, string>("Failed to export private key: The private key must be marked as exportable (", reason, ").", 'Ȍ', 'ȇ'));
          }
          byte[] blob = new byte[blobLength];
          if (!WinSSL.CryptExportKey.Invoke(userKey, IntPtr.Zero, 7, 0, blob, ref blobLength))
          {
            throw new CryptoApiException(MelmeTro.FeedOps.Range.ResolveErrorCode(446, 453), ConfigKeys4.GetTempFileNameOrDomain('d', 78));
          }
          IKeyParameters keySpecification = null;
          KeyFactory factory = null;
          // The exported blob starts with an 8-byte header. Offset 8 holds a 4-character magic and
          // offset 12 the key length in bits, and every integer from offset 16 on is stored
          // little-endian, hence SliceReversed.
          string magic = EncodingHelper.DecodeRangeText(blob, 8, 4);
          int bitLength = DataStreamWrapper.ReadInt32(blob, 12, 820, 803);
          int byteLength = bitLength / 8;
          if (algorithm == 1)
          {
            if (!Extensions.MatchesValue<string, string>(magic, "RSA2", 709, 723))
            {
              throw new ConnectionException(280, "The certificate could not be decoded: corrupt RSA key blob.");
            }
            // RSA layout for a 2048-bit key: byteLength 256 and half 128. The exponent is at 16 (4
            // bytes) and the modulus at 20 (256 bytes). prime1, prime2, exponent1, exponent2 and
            // the coefficient are 128 bytes each at 276, 404, 532, 660 and 788. The private
            // exponent is at 916 (256 bytes), ending at 1172.
            int half = byteLength / 2;
            BigNumber publicExponent = new BigNumber(1, SliceReversed(blob, 16, 4));
            BigNumber modulus = new BigNumber(1, SliceReversed(blob, 20, half * 2));
            BigNumber prime1 = new BigNumber(1, SliceReversed(blob, 20 + half * 2, half));
            BigNumber prime2 = new BigNumber(1, SliceReversed(blob, 20 + half * 3, half));
            BigNumber exponent1 = new BigNumber(1, SliceReversed(blob, 20 + half * 4, half));
            BigNumber exponent2 = new BigNumber(1, SliceReversed(blob, 20 + half * 5, half));
            BigNumber coefficient = new BigNumber(1, SliceReversed(blob, 20 + half * 6, half));
            BigNumber privateExponent = new BigNumber(1, SliceReversed(blob, 20 + half * 7, half * 2));
            keySpecification = new RsaPrivateCrtKeySpec(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
            factory = KeyFactory.GetInstance("RSA");
          }
          else if (algorithm == 2)
          {
            if (!Extensions.MatchesValue<string, string>(magic, "DSS2", 823, 801))
            {
              throw new ConnectionException(280, "The certificate could not be decoded: corrupt DSA key blob.");
            }
            // DSA layout for a 1024-bit prime: p at 16 (128 bytes), q at 144 (20), g at 164 (128)
            // and x at 292 (20). q and x have a fixed 20-byte size, while p and g grow with the
            // bit length.
            BigNumber prime = new BigNumber(1, SliceReversed(blob, 16, bitLength / 8));
            BigNumber subPrime = new BigNumber(1, SliceReversed(blob, 16 + byteLength, 20));
            BigNumber generator = new BigNumber(1, SliceReversed(blob, 36 + byteLength, byteLength));
            BigNumber privateValue = new BigNumber(1, SliceReversed(blob, 36 + byteLength * 2, 20));
            keySpecification = new DsaPrivateKeySpec(privateValue, prime, subPrime, generator);
            factory = KeyFactory.GetInstance("DSA");
          }
          // For algorithm codes other than 1 and 2 no factory is set, so even an exported key
          // gives null.
          if (factory != null)
          {
            key = factory.GeneratePrivate(keySpecification);
          }
        }
        finally
        {
          if (userKey != IntPtr.Zero)
          {
            WinSSL.CryptDestroyKey.Invoke(userKey);
          }
        }
      }
      return (AsymmetricKey)key;
    }

    private byte[] SliceReversed(byte[] data, int offset, int length)
    {
      // Each blob integer is reversed after extraction so BigNumber receives it most significant
      // byte first.
      byte[] slice = EncodingHelper.SliceBytes(data, offset, length);
      System.Array.Reverse(slice);
      return slice;
    }

    public override bool HasPrivateKey(string name)
    {
      if (keyFormat >= 6)
      {
        return base.HasPrivateKey(name);
      }
      // No selected certificate means no private key. Otherwise only the size of property 6 is
      // queried with a null buffer; a size above zero counts as present, and the key itself is not
      // opened.
      if (WhoisClient2.IsSameHandle(slot.handle, IntPtr.Zero, 828, 801))
      {
        return false;
      }
      int size = 0;
      WinSSL.CertGetCertificateContextProperty(slot.handle, 6, IntPtr.Zero, ref size);
      return size > 0;
    }

    public override string GetKeyContainerName(string name)
    {
      if (keyFormat >= 6)
      {
        return base.GetKeyContainerName(name);
      }
      return FeedParser.GetKeyContainer(slot.handle, 1021, 1007);
    }

    internal void AddCertificateHandle(nint context, int disposition)
    {
      try
      {
        // Adds an existing context to this store with the given disposition; native failures
        // become code 282.
        MelmeTro.help.mft.pg_excelgenxml_rst.ImportCertificate(StoreHandle, context, disposition, '£', 225);
      }
      catch (NSSystemException ex)
      {
        throw new ConnectionException(ex, 282, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 116, 39));
      }
    }

    internal void ImportCertificateBlob(byte[] data, int disposition, ref nint context)
    {
      try
      {
        // The encoded certificate is added and the new context comes back through context, which
        // CreateCertificateInternal and InstallCertificate free in their finally blocks.
        MelmeTro.help.mft.pg_x12port_rst.AddCertificate(StoreHandle, data, disposition, ref context, 'ɪ', 558);
      }
      catch (NSSystemException ex)
      {
        throw new ConnectionException(ex, 282, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 915, 960));
      }
    }

    internal nint FindInStore(int encoding, int findType, nint previous)
    {
      // Without a store, enumeration covers only the selected certificate. A zero previous returns
      // slot.handle, and previous equal to slot.handle returns zero, so ExportCertificates stops
      // after one item. A zero slot.handle makes the first call return zero.
      if (WhoisClient2.IsSameHandle(StoreHandle, IntPtr.Zero, 413, 384))
      {
        return WhoisClient2.IsSameHandle(previous, slot.handle, 749, 752) ? IntPtr.Zero : slot.handle;
      }
      // With a store, CertFindCertificateInStore takes the previous context and releases it, which
      // is why ExportCertificates does not free the contexts it walks.
      return WinSSL.CertFindCertificateInStore(StoreHandle, encoding, 0, findType, IntPtr.Zero, previous);
    }

    internal void DeleteCertificate(nint context)
    {
      if (!WinSSL.CertDeleteCertificateFromStore(context))
      {
        throw new ConnectionException(287, "Can't delete certificate.");
      }
    }

    public override void RemoveCertificate(string name)
    {
      if (keyFormat >= 6)
      {
        base.RemoveCertificate(name);
        return;
      }
      // Deletes the selected certificate; a failed delete throws code 287 before the selection is
      // cleared, and otherwise the selection is cleared even when nothing was selected.
      if (LookupEntry.IsDifferent(slot.handle, IntPtr.Zero, 'ϖ', 967))
      {
        if (!WinSSL.CertDeleteCertificateFromStore(slot.handle))
        {
          throw new ConnectionException(287, "Can't delete certificate.");
        }
      }
      slot.handle = IntPtr.Zero;
    }

    public override void ExportCertificates(CertificateStore writer)
    {
      if (keyFormat >= 6)
      {
        base.ExportCertificates(writer);
        return;
      }
      // SetError(null) clears the error state, and ThrowPendingErrors runs on every pass, once
      // before and once after the search.
      SetError(null);
      int encoding = 65537;
      nint previous = IntPtr.Zero;
      while (true)
      {
        ThrowPendingErrors();
        nint context = FindInStore(encoding, 0, previous);
        previous = context;
        if (WhoisClient2.IsSameHandle(context, IntPtr.Zero, 588, 593))
        {
          break;
        }
        ThrowPendingErrors();
        // Each certificate is written as a PEM CERTIFICATE block with its algorithm field, issuer
        // and name, plus a flag for whether property 6 has a non-zero size, the same test
        // HasPrivateKey uses.
        string algorithm = MelmeTro.BeldeVio.DataServices.GetCertField(context, 528, 532);
        string issuer = RemoteQueryClient.GetIssuerName(context, 97, 74);
        string name = PasswordDialog.GetNameString(context, 133, 170);
        int keySize = 0;
        WinSSL.CertGetCertificateContextProperty(context, 6, IntPtr.Zero, ref keySize);
        byte[] pem = PointerSupport.GetDerEncoded(context, 824, '̾');
        pem = EncodingHelper.WrapWithLabel(pem, "CERTIFICATE");
        writer.WriteKeyLine(pem, algorithm, issuer, name, keySize > 0);
      }
    }

    public override void ExportToFile(string fileName, string password)
    {
      // The certificate from GetHandle is copied into a new memory store, exported as a
      // password-protected PFX and written to fileName; with no certificate the code is 272.
      nint memoryStore = GatewayConnection.OpenCertStore<string>(2, 0, IntPtr.Zero, 0, null, '/', 102);
      nint context = GetHandle();
      if (WhoisClient2.IsSameHandle(context, IntPtr.Zero, 528, 525))
      {
        throw new ConnectionException(272, "Cannot find certificate.");
      }
      if (!CsvWriter.AddCertificate(memoryStore, context, 3, 498, 'Ɠ'))
      {
        throw new ConnectionException(282, "Can't add certificate to store.");
      }
      FileWriteStream output = null;
      try
      {
        CRYPT_BLOB pfxBlob = default(CRYPT_BLOB);
        byte[] pfx = null;
        try
        {
          // A failed PFX export becomes code 288; failures to open or write the file keep their
          // error code but get a message about the certificate file.
          pfx = CryptoContext.ExportCertStore<string>(ConnectionInfo4.ComputePublicKeyLength(context, 437, 433) * 2, memoryStore, pfxBlob, password, 4u, 1013, 989);
        }
        catch (NSSystemException ex)
        {
          throw new ConnectionException(ex, 288, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 227, 176));
        }
        try
        {
          output = new FileWriteStream(fileName);
        }
        catch (ConnectionException ex)
        {
          throw new ConnectionException(ex.ReadErrorCode(), "Can't open certificate file.");
        }
        try
        {
          if (pfx != null)
          {
            output.WriteBlock(pfx, 0, pfx.Length);
          }
        }
        catch (ConnectionException ex)
        {
          throw new ConnectionException(ex.ReadErrorCode(), "Can't write to certificate file.");
        }
      }
      finally
      {
        // The output is flushed and the memory store closed whether or not writing succeeded.
        if (output != null)
        {
          output.Flush();
        }
        if (memoryStore != IntPtr.Zero)
        {
          WinSSL.CertCloseStore(memoryStore, 0);
        }
      }
    }

    public override void ImportFromFile(string fileName, string password, string subjectName, int disposition)
    {
      // The PFX store types 2 and 3 cannot receive imports.
      if (keyFormat == 2 || keyFormat == 3)
      {
        throw new ConnectionException(282, "Cannot import certificates into a PFX store.");
      }
      CertificateStore3 source = new CertificateStore3();
      nint context = IntPtr.Zero;
      try
      {
        // A temporary instance opens the file as a type 2 PFX store, with fileName encoded as the
        // path bytes.
        source.OpenStore(2, EncodingHelper.EncodeDefault(fileName), password);
        // Clearing ownsHandle makes source.CloseStore skip PfxKeyCleaner.DeleteKeys for the PFX
        // store whose certificate is copied into this one.
        source.ownsHandle = false;
        context = source.FindCertificateHandle("", "", subjectName, null);
        AddCertificateHandle(context, disposition);
      }
      finally
      {
        // The found context belongs to this method and is freed before the temporary store is
        // closed.
        if (LookupEntry.IsDifferent(context, IntPtr.Zero, '̆', 791))
        {
          WinSSL.CertFreeCertificateContext(context);
        }
        source.CloseStore();
      }
    }

    public override void ImportGenerated(string subjectName, int serialNumber, int validDays, CertificateRecord issuer, ConnectionSettings14 settings, ElementList extensions, string providerName, int keyFlags, string hashAlgorithm)
    {
      // Self-signed path: the issuer, settings and extensions arguments are not used.
      CreateCertificateInternal(subjectName, serialNumber, validDays, providerName, keyFlags, true, hashAlgorithm);
    }

    public override void ImportCertificate(string subjectName, int serialNumber, int validDays, CertificateRecord issuer, ConnectionSettings14 settings, ElementList extensions, string providerName, int keyFlags, string hashAlgorithm)
    {
      // Issuer details go into subject, encodedKey and slot.issuerCertificate before creation
      // because SignWithIssuer finds the issuer certificate through them.
      subject = issuer.GetSubjectName();
      encodedKey = issuer.GetRawData();
      slot.issuerCertificate = issuer;
      CreateCertificateInternal(subjectName, serialNumber, validDays, providerName, keyFlags, false, hashAlgorithm);
    }

    /// <summary>
    /// Creates a key in a container named from the current timestamp, then builds and signs a
    /// certificate for it. The certificate is imported into this store with disposition 3, and the
    /// container is recorded on the stored context.
    /// </summary>
    internal void CreateCertificateInternal(string subjectName, int serialNumber, int validDays, string providerName, int keyFlags, bool selfSigned, string hashAlgorithm)
    {
      nint context = IntPtr.Zero;
      CAPIBlob subjectBlob = new CAPIBlob();
      CryptoProviderHandle provider = new CryptoProviderHandle();
      int keySpec = 1;
      CERT_INFO certInfo = default(CERT_INFO);
      try
      {
        string prefix = "";
        DateTime now = OpmlReader.GetTimestamp(360, 366);
        string containerName = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(prefix, MimeEnvelope.GetTicks(ref now, 221, 196), 642, 655);
        // Flags start at 8, or 32 for a type 1 store; the same type decides the flag passed to
        // SetKeyProviderInfo later.
        uint flags = 8u;
        if (GetStoreType() == 1)
        {
          flags = 32u;
        }
        provider.AcquireContextCore(providerName, containerName, flags);
        provider.GenerateKey(keySpec, (uint)keyFlags);
        try
        {
          subjectBlob.EncodeName(subjectName);
        }
        catch (NSSystemException ex)
        {
          throw new ConnectionException(ex, 283, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 286, 333));
        }
        // BuildCertInfo allocates the serial number in native memory, and the finally block frees
        // it.
        certInfo = BuildCertInfo(subjectBlob.GetBlob(), serialNumber, validDays, CryptoKeyCodec.MapHashToSignatureOid(hashAlgorithm));
        // 3000 is passed in as the buffer size and the native calls report the length actually
        // used; on the self-signed path encoded is then resized to that length.
        int length = 3000;
        try
        {
          BorderSide.ExportPublicKey(length, provider.ProviderHandle(), keySpec, ref certInfo.SubjectPublicKeyInfo, 60, 116);
        }
        catch (NSSystemException ex)
        {
          throw new ConnectionException(ex, 283, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 771, 848));
        }
        byte[] encoded = new byte[length];
        if (selfSigned)
        {
          // Self-signing sets the issuer to the subject name and signs with the new key.
          certInfo.Issuer = subjectBlob.GetBlob();
          try
          {
            MelmeTro.help.mft.pg_x12port_rst.SignCertificate(provider.ProviderHandle(), keySpec, certInfo, certInfo.SignatureAlgorithm, encoded, ref length, 850, 841);
            Array.Resize(ref encoded, length);
          }
          catch (NSSystemException ex)
          {
            throw new ConnectionException(ex, 283, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 361, 314));
          }
        }
        else
        {
          // Otherwise the issuer's key signs the certificate, and the new key is only bound to it
          // in the store.
          encoded = SignWithIssuer(certInfo);
        }
        ImportCertificateBlob(encoded, 3, ref context);
        try
        {
          // Links the stored certificate context to the generated container so its private key can
          // be found later; failure is code 282.
          KeyProviderHelper.SetKeyProviderInfo<string, string>(containerName, providerName, (uint)(keyFormat == 1 ? 32 : 0), keySpec, context, '_', 27);
        }
        catch (NSSystemException ex)
        {
          throw new ConnectionException(ex, 282, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 67, 16));
        }
      }
      finally
      {
        if (context != IntPtr.Zero)
        {
          WinSSL.CertFreeCertificateContext(context);
        }
        if (certInfo.SerialNumber.pbData != IntPtr.Zero)
        {
          System.Runtime.InteropServices.Marshal.FreeHGlobal(certInfo.SerialNumber.pbData);
        }
      }
    }

    private CERT_INFO BuildCertInfo(CRYPT_BLOB subjectName, long serialNumber, int validDays, string signatureOid)
    {
      CERT_INFO info = default(CERT_INFO);
      // Version 2 marks an X.509 v3 certificate; no extensions are added.
      info.dwVersion = 2u;
      info.cExtension = 0u;
      info.Subject = subjectName;
      // A zero serial is replaced by the current timestamp ticks cast to int, keeping only their
      // low 32 bits, then widened back to long. BitConverter.GetBytes on a long gives 8 bytes in
      // the machine's byte order.
      if (serialNumber == 0L)
      {
        DateTime now = OpmlReader.GetTimestamp(626, 628);
        serialNumber = (int)MimeEnvelope.GetTicks(ref now, 377, 352);
      }
      byte[] serial = System.BitConverter.GetBytes(serialNumber);
      // The serial bytes are copied into native memory that the caller owns and must free through
      // SerialNumber.pbData.
      info.SerialNumber.pbData = HopRecord.AllocateNativeBlock(serial.Length, 403, 497);
      LocalFileService.CopyBuffer(serial, 0, info.SerialNumber.pbData, serial.Length, 363, 'Ń');
      info.SerialNumber.cbData = serial.Length;
      // The signature OID string is combined with a '\0' character before encoding, giving the
      // null-terminated form that native OID strings use.
      byte[] oid = EncodingHelper.EncodeDefault(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(signatureOid, '\0', 132, 137));
      SocketErrorCode.SetSignatureAlgorithm(oid, ref info, 308, 374);
      MYFILETIME fileTime = default(MYFILETIME);
      SYSTEMTIME systemTime = default(SYSTEMTIME);
      // NotBefore is the current system time.
      FormatItem.FetchSystemTime(ref systemTime, 613, 625);
      MelmeTro.help.mft.pg_advintro_rst.ConvertSystemTimeToFileTime(ref systemTime, ref fileTime, 691, 724);
      info.NotBefore = fileTime;
      DateTime today = OpmlReader.GetTimestamp(781, 778);
      // NotAfter reuses systemTime and replaces only the year, month and day, so it keeps
      // NotBefore's time of day. For example, validDays 365 gives the same clock time 365 days
      // after the date from OpmlReader.GetTimestamp.
      DateTime expiry = today.AddDays((double)validDays);
      systemTime.wYear = (short)expiry.Year;
      systemTime.wMonth = (short)expiry.Month;
      systemTime.wDay = (short)expiry.Day;
      RtlLib.SystemTimeToFileTime(ref systemTime, ref fileTime);
      info.NotAfter = fileTime;
      return info;
    }

    public override string CreateCertificateRequest(byte[] request, long serialNumber, int validDays, string hashAlgorithm)
    {
      byte[] der;
      try
      {
        // The PEM block is read with the NEW CERTIFICATE REQUEST label first and, if that throws,
        // with CERTIFICATE REQUEST.
        der = EncodingHelper.ParsePemBlock(request, "NEW CERTIFICATE REQUEST");
      }
      catch
      {
        der = EncodingHelper.ParsePemBlock(request, "CERTIFICATE REQUEST");
      }
      // Decoding uses a 2048-byte buffer, and a failed decode throws CSystemException.
      int length = 2048;
      byte[] decoded = new byte[length];
      if (!PgpSignatureV4.DecodeObject(65537, 4, der, decoded.Length, 0, decoded, ref length, 704, 704))
      {
        throw new CSystemException();
      }
      CERT_REQUEST_INFO requestInfo = ConnectionHandlerBase2.BuildCertRequest(decoded, 584, 'ɲ');
      // The default is sha1WithRSAEncryption. md2, md5, sha1, sha256, sha384 and sha512 select
      // their RSA signature OIDs, and any other name keeps the SHA-1 one.
      string signatureOid = "1.2.840.113549.1.1.5";
      if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(hashAlgorithm, 'ǿ', 484), "md2", 814, 793))
      {
        signatureOid = "1.2.840.113549.1.1.2";
      }
      else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(hashAlgorithm, 'L', 87), "md5", 570, 525))
      {
        signatureOid = "1.2.840.113549.1.1.4";
      }
      else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(hashAlgorithm, 'ɔ', 591), "sha1", 629, 578))
      {
        signatureOid = "1.2.840.113549.1.1.5";
      }
      else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(hashAlgorithm, '\u0015', 14), "sha256", 800, 791))
      {
        signatureOid = "1.2.840.113549.1.1.11";
      }
      else if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(hashAlgorithm, 'ɶ', 621), "sha384", 429, 410))
      {
        signatureOid = "1.2.840.113549.1.1.12";
      }
      else if (hashAlgorithm.ToLower().Equals("sha512"))
      {
        signatureOid = "1.2.840.113549.1.1.13";
      }
      // The request's subject and public key go into a new certificate signed by SignWithIssuer,
      // so the issuer must already be known through subject, encodedKey or slot.issuerCertificate;
      // the result is PEM text.
      CERT_INFO certInfo = BuildCertInfo(requestInfo.Subject, serialNumber, validDays, signatureOid);
      certInfo.SubjectPublicKeyInfo = requestInfo.SubjectPublicKeyInfo;
      byte[] certificate = SignWithIssuer(certInfo);
      byte[] pem = EncodingHelper.WrapWithLabel(certificate, "CERTIFICATE");
      return EncodingHelper.DecodeBytesToText(pem);
    }

    private byte[] SignWithIssuer(CERT_INFO certInfo)
    {
      int length = 3000;
      byte[] buffer = new byte[length];
      // The issuer store is the result of the issuer record's GetLookupText when that is a
      // CertificateStore3, or this store when no issuer record is set. A result of any other type
      // leaves issuerStore null and ends in code 144.
      CertificateStore3 issuerStore = slot.issuerCertificate != null ? (object)slot.issuerCertificate.GetLookupText() as CertificateStore3 : this;
      nint issuer = IntPtr.Zero;
      if (issuerStore != null)
      {
        issuer = issuerStore.FindCertificateHandle("", "", subject, encodedKey);
      }
      // A zero issuer context and one that ResolveCertHandle maps to zero both count as a missing
      // issuer.
      if (WhoisClient2.IsSameHandle(issuer, IntPtr.Zero, 510, 483) || WhoisClient2.IsSameHandle(BreakOutsideLoopException.ResolveCertHandle(issuer, 355, 'ř'), IntPtr.Zero, 859, 838))
      {
        throw new ConnectionException(144, "Can't find Issuer certificate.");
      }
      certInfo.Issuer = MelmeTro.help.mft.pg_RSBpush_rst.FindIssuerBlob(issuer, 947, 910);
      nint provider = IntPtr.Zero;
      int keySpec = 0;
      bool freeProvider = false;
      // The issuer's private key is acquired from its certificate; failing that gives code 286.
      if (!WinSSL.CryptAcquireCertificatePrivateKey(issuer, 1, ref provider, ref keySpec, ref freeProvider))
      {
        throw new ConnectionException(286, "Cannot acquire Issuer private key.");
      }
      try
      {
        MelmeTro.help.mft.pg_x12port_rst.SignCertificate(provider, keySpec, certInfo, certInfo.SignatureAlgorithm, buffer, ref length, 314, 289);
      }
      catch (NSSystemException ex)
      {
        throw new ConnectionException(ex, 283, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 98, 49));
      }
      // The 3000-byte buffer is trimmed to the length the signer reports.
      byte[] result = new byte[length];
      Array.Copy(buffer, 0, result, 0, length);
      return result;
    }

    public override void InstallCertificate(byte[] certificate, string containerName, string providerName, int keyType)
    {
      nint context = IntPtr.Zero;
      // keyType 2 selects key spec 2; every other value selects 1.
      int keySpec = keyType == 2 ? 2 : 1;
      CryptoProviderHandle provider = new CryptoProviderHandle();
      try
      {
        provider.AcquireContextWithContainer(providerName, containerName);
        byte[] der = EncodingHelper.ParsePemBlock(certificate, "CERTIFICATE");
        // With a container name, the provider's public key is compared with the certificate's and
        // a mismatch throws code 282. An NSSystemException during the comparison is ignored and
        // installation goes on.
        if (!EncodingHelper.IsNullOrEmpty(containerName))
        {
          try
          {
            int length = 3000;
            CERT_PUBLIC_KEY_INFO keyInfo = default(CERT_PUBLIC_KEY_INFO);
            BorderSide.ExportPublicKey(length, provider.ProviderHandle(), keySpec, ref keyInfo, 130, 202);
            byte[] providerKey = CertificateOptions.ExtractPublicKey(keyInfo, 1009, 952);
            CertificateChoice decoded = new CertificateChoice();
            decoded.Decode(der, 0);
            byte[] certificateKey = null;
            if (decoded.Certificate != null)
            {
              certificateKey = decoded.Certificate.SignedData.SubjectPublicKeyInfo.PublicKey;
            }
            if (certificateKey != null && !EncodingHelper.BytesEqual(providerKey, certificateKey))
            {
              throw new ConnectionException(282, "The public key doesn't match!");
            }
          }
          catch (NSSystemException)
          {
          }
        }
        // The certificate is added with disposition 3 and linked to the container and provider
        // with flags 0; the new context is freed in the finally block.
        ImportCertificateBlob(der, 3, ref context);
        try
        {
          KeyProviderHelper.SetKeyProviderInfo<string, string>(containerName, providerName, 0u, keySpec, context, '̧', 867);
        }
        catch (NSSystemException ex)
        {
          throw new ConnectionException(ex, 282, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 352, 307));
        }
      }
      finally
      {
        if (LookupEntry.IsDifferent(context, IntPtr.Zero, '̣', 818))
        {
          WinSSL.CertFreeCertificateContext(context);
        }
      }
    }

    public override CertificateResult GetPublicKey2(string subjectName, byte[] encoded)
    {
      if (keyFormat >= 6)
      {
        return base.GetPublicKey2(subjectName, encoded);
      }
      // Below type 6 the arguments are not used; the selected certificate's public key is
      // returned, or null.
      return ReadPublicKey(slot.handle);
    }

    protected internal static nint DecodeCertificateFile(string path)
    {
      // Reads the file bytes and decodes them as one certificate; the caller owns the returned
      // context.
      return DecodeCertificate(CryptoKeyCodec.ReadFileBytes(path));
    }

    protected internal static nint DecodeCertificate(byte[] data)
    {
      // Null or empty data raises code 280 before any native call. The data then passes through
      // DecryptPrivateKeyBlob, and a zero context raises 280 with the native error text.
      if (data == null || data.Length == 0)
      {
        throw new ConnectionException(280, "The certificate could not be decoded: certificate data is empty.");
      }
      data = CryptoKeyCodec.DecryptPrivateKeyBlob(data);
      nint context = PercentOperator.CreateContext(65537, data, data.Length, 262, 381);
      if (WhoisClient2.IsSameHandle(context, IntPtr.Zero, 127, 98))
      {
        string message = PathAndCryptoSupport.JoinPaths<string, string>("The certificate could not be decoded: ", HmacSha256.GetErrorText(861, 863), 102, 65) as string;
        throw new ConnectionException(280, message);
      }
      return context;
    }

    public override nint GetHandle()
    {
      // Only for types 6 and above with no selected certificate: the base entries are scanned for
      // the first one whose KeyStore.GetIssuerName matches the stored subject.
      if (WhoisClient2.IsSameHandle(slot.handle, IntPtr.Zero, 620, 625) && keyFormat >= 6)
      {
        CertificateInfo match = null;
        for (int i = 0; i < Pop3Connection.CountItems<System.Collections.ArrayList>(entries, 117, '9'); i++)
        {
          CertificateInfo entry = (CertificateInfo)entries.GetItem(i);
          if (TextHelper2.Matches<string, string>(KeyStore.GetIssuerName(entry.Certificate), subject, 356, 339))
          {
            match = entry;
            break;
          }
        }
        if (match != null)
        {
          // The match is decoded into slot.handle, then GetCertificateHandle may move it into a
          // PFX store built with keyObject. SetHandle swaps in that store's context and frees the
          // decoded one, or does nothing when the same handle comes back.
          slot.handle = DecodeCertificate(this.GetPublicKeyBytes(match.Certificate));
          SetHandle(GetCertificateHandle(KeyStore.GetIssuerName(match.Certificate)));
        }
      }
      return slot.handle;
    }

    public override void SetHandle(nint handle)
    {
      // Setting the current handle again does nothing. Otherwise the old context is freed and a
      // duplicate of the new one is kept, so the caller still owns, and must free, the handle it
      // passed.
      if (WhoisClient2.IsSameHandle(slot.handle, handle, 773, 792))
      {
        return;
      }
      if (LookupEntry.IsDifferent(slot.handle, IntPtr.Zero, '\u0382', 915))
      {
        WinSSL.CertFreeCertificateContext(slot.handle);
      }
      if (LookupEntry.IsDifferent(handle, IntPtr.Zero, '¢', 179))
      {
        handle = WinSSL.CertDuplicateCertificateContext(handle);
      }
      slot.handle = handle;
    }

    /// <summary>
    /// Writes keyObject as a CryptoAPI private key blob and imports it into a container named from
    /// a hash of that blob. It binds that container to slot.handle and runs the certificate through
    /// a PFX export, so StoreHandle ends up as a PFX store that carries the key.
    /// </summary>
    private void ImportKeyIntoStore()
    {
      CryptoProviderHandle provider = new CryptoProviderHandle();
      CryptoProviderHandle cleanup = new CryptoProviderHandle();
      nint memoryStore = IntPtr.Zero;
      CAPIBlob pfxBlob = new CAPIBlob();
      uint flags = 0u;
      int keySpec = 1;
      Version version = SqlFunction.GetVersion<OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(328, 373), 27, 98);
      // Windows 5.0 starts with flags 32; other versions start with 0 and switch to 32 only if
      // acquiring the container fails.
      if (FieldInfoEncoder.GetMajor<Version>(version, 1012, 946) == 5 && FindFunction.GetMinor<Version>(version, 'Ʈ', 'ǀ') == 0)
      {
        flags = 32u;
      }
      string providerName = null;
      byte[] keyBlob = null;
      if (keyObject is RsaKeyBase)
      {
        IRsaPrivateCrtKeyParts key = (IRsaPrivateCrtKeyParts)keyObject.NativeKey;
        // Bits are rounded up to whole bytes, so a 2047-bit value from GetReader gives
        // (2047+7)/8*8 = 2048. The layout matches what GetPrivateKey reads: a fixed 8-byte header,
        // magic RSA2, the bit length and public exponent. Then come the modulus and private
        // exponent at bits/8 bytes and the five CRT values at bits/16 bytes, all reversed to
        // little-endian.
        int bits = (key.GetReader().BitLength() + 7) / 8 * 8;
        ByteBuffer5 buffer = new ByteBuffer5();
        buffer.Append(new byte[] {7, 2, 0, 0, 0, 164, 0, 0});
        buffer.Append(EncodingHelper.EncodeDefault("RSA2"));
        buffer.Append(MelmeTro.help.mft.pg_serveriis7dot5_rst.IntToBytes(bits, 683, 695));
        buffer.Append(MelmeTro.help.mft.pg_serveriis7dot5_rst.IntToBytes(key.GetPublicExponent().IntValue(), 215, 203));
        buffer.AppendRange(Reverse(key.GetReader().ToByteArray()), 0, bits / 8);
        buffer.AppendRange(Reverse(key.GetPrime1().ToByteArray()), 0, bits / 16);
        buffer.AppendRange(Reverse(key.GetPrime2().ToByteArray()), 0, bits / 16);
        buffer.AppendRange(Reverse(key.GetExponent1().ToByteArray()), 0, bits / 16);
        buffer.AppendRange(Reverse(key.GetExponent2().ToByteArray()), 0, bits / 16);
        buffer.AppendRange(Reverse(key.GetCoefficient().ToByteArray()), 0, bits / 16);
        buffer.AppendRange(Reverse(key.GetPrivateExponent().ToByteArray()), 0, bits / 8);
        keyBlob = buffer.ToArray();
      }
      else if (keyObject is DsaKeyBase)
      {
        DsaKeyBase key = (DsaKeyBase)keyObject;
        // Leading zero bytes are stripped so the bit lengths written below count only significant
        // bytes; for example, a 129-byte prime with a leading zero becomes 128 bytes, recorded as
        // 1024 bits.
        byte[] prime = CryptoHelper.StripLeadingZero(key.Prime.ToByteArray());
        byte[] subPrime = CryptoHelper.StripLeadingZero(key.SubPrime.ToByteArray());
        byte[] generator = CryptoHelper.StripLeadingZero(key.Generator.ToByteArray());
        byte[] publicValue = CryptoHelper.StripLeadingZero(key.PublicValue.ToByteArray());
        byte[] privateValue = CryptoHelper.StripLeadingZero(key.PrivateValue.ToByteArray());
        ByteBuffer5 buffer = new ByteBuffer5();
        buffer.Append(new byte[] {7, 3, 0, 0, 0, 34, 0, 0});
        buffer.Append(EncodingHelper.EncodeDefault("DSS4"));
        buffer.Append(MelmeTro.help.mft.pg_serveriis7dot5_rst.IntToBytes(prime.Length * 8, 315, 295));
        buffer.Append(MelmeTro.help.mft.pg_serveriis7dot5_rst.IntToBytes(subPrime.Length * 8, 989, 961));
        buffer.Append(new byte[4]);
        buffer.Append(MelmeTro.help.mft.pg_serveriis7dot5_rst.IntToBytes(privateValue.Length * 8, 598, 586));
        buffer.Append(new byte[] {255, 255, 255, 255});
        buffer.Append(new byte[20]);
        buffer.AppendRange(Reverse(EncodingHelper.CopyBytes(prime)), 0, prime.Length);
        buffer.AppendRange(Reverse(EncodingHelper.CopyBytes(subPrime)), 0, subPrime.Length);
        buffer.AppendRange(Reverse(EncodingHelper.CopyBytes(generator)), 0, generator.Length);
        buffer.AppendRange(Reverse(EncodingHelper.CopyBytes(publicValue)), 0, publicValue.Length);
        buffer.AppendRange(Reverse(EncodingHelper.CopyBytes(privateValue)), 0, privateValue.Length);
        keyBlob = buffer.ToArray();
        // DSA keys use the named DSS provider and key spec 2. RSA keeps a null provider name and
        // key spec 1, and ProviderTypeFromName then adjusts the name by reference.
        providerName = "Microsoft Base DSS Cryptographic Provider";
        keySpec = 2;
      }
      // The container name is pem_key_ followed by a hash of the blob, so the same key maps to the
      // same container.
      string containerName = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("pem_key_", MelmeTro.help.mft.pg_RSBbreak_rst.ComputeHash<object>(keyBlob, 'ɻ', 616), 648, 645);
      CryptoProviderHandle.ProviderTypeFromName(ref providerName);
      try
      {
        try
        {
          provider.AcquireContextCore(providerName, containerName, flags);
        }
        catch
        {
          flags = 32u;
          provider.AcquireContextCore(providerName, containerName, flags);
        }
        // After the key is imported, slot.handle gets that container as its key provider and is
        // copied into a new memory store for export.
        provider.ImportKeyCore(keyBlob, 1u);
        KeyProviderHelper.SetKeyProviderInfo<string, string>(containerName, providerName, flags, keySpec, slot.handle, 'Ê', 142);
        memoryStore = GatewayConnection.OpenCertStore<string>(2, 0, IntPtr.Zero, 0, null, '1', 120);
        pfxBlob.Allocate(12000);
        if (!CsvWriter.AddCertificate(memoryStore, slot.handle, 3, 630, 'ȗ'))
        {
          throw new CryptoApiException(StringLiteral.ReadErrorCode(99, 49), "Can't add certificate to store.");
        }
        CRYPT_BLOB exported = pfxBlob.GetBlob();
        // The memory store is exported into a 12000-byte PFX blob with password "-", and
        // StoreHandle is reopened from it with the same password. ownsHandle is set so CloseStore
        // later deletes the keys tied to this PFX store.
        if (!MelmeTro.DatabaseOps.AutomationService.ExportPfxToStore<string>(memoryStore, exported, "-", 4u, '\u0088', 130))
        {
          throw new CryptoApiException(NSSystem.GetLastError(), "Can't export certificate.");
        }
        try
        {
          StoreHandle = CertLib.OpenPFXStore(exported, "-");
        }
        catch (NSSystemException ex)
        {
          throw new ConnectionException(ex, 271, ex.Message);
        }
        ownsHandle = true;
      }
      finally
      {
        if (memoryStore != IntPtr.Zero)
        {
          WinSSL.CertCloseStore(memoryStore, 0);
        }
        // Runs on success and failure alike: a separate provider object acquires the same
        // container with flag 16 added.
        cleanup.AcquireContextCore(providerName, containerName, flags | 16u);
      }
    }

    public nint GetCertificateHandle(string subjectName)
    {
      // With no store open, the selected certificate is returned as is when it is zero or no
      // keyObject is held; otherwise ImportKeyIntoStore builds a PFX store first. The subject
      // search then runs against StoreHandle, and failures become code 274.
      if (WhoisClient2.IsSameHandle(StoreHandle, IntPtr.Zero, 222, 195))
      {
        if (!LookupEntry.IsDifferent(slot.handle, IntPtr.Zero, 'ϣ', 1010) || keyObject == null)
        {
          return slot.handle;
        }
        ImportKeyIntoStore();
      }
      try
      {
        return ElGamalParameters.FindCertificateHandle<string>(StoreHandle, subjectName, null, 964, 958);
      }
      catch (NSSystemException ex)
      {
        throw new ConnectionException(ex, 274, ex.Message);
      }
    }

    private static byte[] Reverse(byte[] data)
    {
      // Reverses the array in place and returns the same instance, so callers pass arrays they no
      // longer need in their original order.
      System.Array.Reverse(data, 0, data.Length);
      return data;
    }

    public override void CloseStore()
    {
      // Releases in order the selected certificate, the PFX keys when owned, then the store.
      // DeleteKeys runs before the close because it takes the open store handle.
      if (LookupEntry.IsDifferent(slot.handle, IntPtr.Zero, 'ɷ', 614))
      {
        WinSSL.CertFreeCertificateContext(slot.handle);
      }
      if (ownsHandle)
      {
        PfxKeyCleaner.DeleteKeys(StoreHandle, 272, 260);
      }
      if (LookupEntry.IsDifferent(StoreHandle, IntPtr.Zero, 'ȓ', 514))
      {
        UploadOperation.CloseCertStore(StoreHandle, 0, 664, 642);
      }
      // All handles, the ownership flag and the name are reset, so a second call finds nothing to
      // release.
      StoreHandle = IntPtr.Zero;
      ownsHandle = false;
      slot.handle = IntPtr.Zero;
      StoreName = "";
    }
  }
}
