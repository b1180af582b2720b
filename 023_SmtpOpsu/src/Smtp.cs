/*
 * Encodes and decodes nested ASN.1 DER structures for signed messages: a signed-data sequence with
 * version, digest algorithms, content, optional certificates and CRLs and a set of signer entries,
 * plus smaller sequences for certificates, certificate lists and content. Each Encode writes its
 * children in declaration order into a fresh Asn1Codec, tags the result with ExpectedTag (48 =
 * 0x30, SEQUENCE) and hands the finished block to the caller's writer, so nesting yields
 * tag-length-value blocks inside one another. Each Decode reads the same children in the same
 * order, advancing an offset and returning early when a child reports it is incomplete. Optional
 * context-tagged fields are found by peeking one byte and remembering that the peek was made.
 * Several classes also carry small static helpers that forward to NTLM, Windows certificate, RSA
 * and regex calls.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
  internal sealed class NtlmAuthenticator : KeyFrame
  {
    public NtlmAuthenticator()
    {
    }

    /// <summary>
    /// Each of the five class-typed arguments is passed on with an as string cast, so an argument
    /// of any other type reaches SystemNTLM as null; the three handles go by ref, so whatever the
    /// callee writes into them is visible to the caller afterwards.
    /// </summary>
    internal static byte[] GetAuthenticationToken<T0, T1, T2, T3, T4>(T4 value1, T3 value2, T1 value3, T0 value4, T2 value5, byte[] input, bool isFirst, ref SecHandle handle1, ref SecHandle handle2, ref SecHandle handle3, bool flag, int options, int seed, char key)
      where T0 : class where T1 : class where T2 : class where T3 : class where T4 : class
    {
      return SystemNTLM.GetAuthenticationToken(value1 as string, value2 as string, value3 as string, value4 as string, value5 as string, input, isFirst, ref handle1, ref handle2, ref handle3, flag, options);
    }

    internal sealed class WordBuffer
    {
      internal uint[] Words;

      internal WordBuffer()
      {
      }
    }
  }

  /// <summary>
  /// One signer entry: version, signer id, digest algorithm, optional [0] attributes, signature
  /// algorithm, the AuthHelper part and optional [1] unsigned attributes. The AllowEmpty setting of
  /// the two optional fields doubles as their presence flag: Encode writes them only when it is
  /// true, and Decode sets it from the next tag byte.
  /// </summary>
  internal sealed class SignerInfo2 : AsnElement
  {
    internal VersionNumber Version;
    internal SignedFieldSet Sid;
    internal DigestAlgorithmIdentifier2 DigestAlgorithm;
    internal SetOfAttributeValues Attributes;
    internal SignatureAlgorithm Signature;
    internal NtlmAuthenticator AuthHelper;
    internal FlagField UnsignedAttributes;
    /// <summary>
    /// Records that the [1] tag has already been peeked, so a repeated Decode on the same object
    /// does not test it again.
    /// </summary>
    private bool unsignedChecked;

    public SignerInfo2()
    {
      Version = new VersionNumber();
      Sid = new SignedFieldSet();
      DigestAlgorithm = new DigestAlgorithmIdentifier2();
      Attributes = new SetOfAttributeValues();
      Signature = new DigestAlgorithmIdentifier2();
      AuthHelper = new NtlmAuthenticator();
      UnsignedAttributes = new FlagField();
      HasMore = false;
      unsignedChecked = false;
      ExpectedTag = 48;
      // Both optional fields start absent; 160 (0xA0) and 161 (0xA1) are the context-specific
      // constructed tags [0] and [1].
      Attributes.SetAllowEmpty(false);
      UnsignedAttributes.SetAllowEmpty(false);
      Attributes.ExpectedTag = 160;
      UnsignedAttributes.ExpectedTag = 161;
    }

    public override void Encode(Asn1Codec writer)
    {
      // Children are written into a separate codec first so the outer SEQUENCE header can be built
      // around their combined length.
      Asn1Codec inner = new Asn1Codec();
      Version.Encode(inner);
      Sid.Encode(inner);
      DigestAlgorithm.Encode(inner);
      if (Attributes.IsAllowEmpty())
      {
        // The tag is reapplied on every encode so the field always goes out as [0], whatever tag
        // it held before.
        Attributes.SetTag(160);
        Attributes.Encode(inner);
      }
      Signature.Encode(inner);
      AuthHelper.Encode(inner);
      if (UnsignedAttributes.IsAllowEmpty())
      {
        UnsignedAttributes.SetTag(161);
        UnsignedAttributes.Encode(inner);
      }
      inner.SetIdentifier(ExpectedTag);
      writer.WriteEncoded(inner.BuildEncoding());
    }

    protected internal override int Decode(byte[] data, int offset)
    {
      // Each mandatory child returns the offset just past its bytes; if it reports incomplete,
      // decoding stops and that offset is returned without touching later fields.
      offset = Version.ReadFrom(data, offset);
      if (!Version.IsComplete)
        return offset;
      offset = Sid.ReadFrom(data, offset);
      if (!Sid.IsComplete)
        return offset;
      offset = DigestAlgorithm.ReadFrom(data, offset);
      if (!DigestAlgorithm.IsComplete)
        return offset;
      // The [0] presence test runs once per object (HasMore remembers it); if the data ends here,
      // the method returns before the signature algorithm is read.
      if (!HasMore)
      {
        if (offset >= data.Length)
          return offset;
        ReadAttributeFlag(data, offset);
      }
      if (Attributes.IsAllowEmpty())
        offset = Attributes.ReadFrom(data, offset);
      offset = Signature.ReadFrom(data, offset);
      if (!Signature.IsComplete)
        return offset;
      offset = AuthHelper.ReadFrom(data, offset);
      if (!AuthHelper.IsComplete)
        return offset;
      // Unsigned attributes are looked for only when bytes remain after the AuthHelper part; at
      // the end of the data they stay absent.
      if (offset < data.Length)
      {
        if (!unsignedChecked)
          ReadUnsignedFlag(data, offset);
        if (UnsignedAttributes.IsAllowEmpty())
          offset = UnsignedAttributes.ReadFrom(data, offset);
      }
      return SkipEndOfContent(data, offset);
    }

    protected internal void ReadAttributeFlag(byte[] data, int offset)
    {
      // Only an exact 0xA0 byte marks the attributes present; any other byte leaves them absent,
      // and those bytes are then read as the signature algorithm.
      Attributes.SetAllowEmpty(ReadByte(data, offset) == 160);
      HasMore = true;
    }

    protected internal void ReadUnsignedFlag(byte[] data, int offset)
    {
      // Unlike the [0] test this is a mask: 0xA1 & 0xA0 = 0xA0 marks the field present, as would
      // 0xA0 or any byte with both bits set, while 0x30 & 0xA0 = 0x20 does not.
      UnsignedAttributes.SetAllowEmpty((ReadByte(data, offset) & 160) == 160);
      unsignedChecked = true;
    }

    /// <summary>
    /// info is passed by ref, so any change SetCertInfoSignatureAlg makes to the structure reaches
    /// the caller.
    /// </summary>
    internal static void ApplyCertSignature(byte[] data, ref CERT_INFO info, short seed, int key)
    {
      CertMgrLib.SetCertInfoSignatureAlg(data, ref info);
    }
  }

  /// <summary>
  /// The SET (tag 49 = 0x31) of signer entries, each of which must be a SignerInfo2.
  /// </summary>
  internal sealed class SignerInfos : FrameStream
  {
    public SignerInfos()
    {
      ExpectedTag = 49;
    }

    public override void Encode(Asn1Codec writer)
    {
      Asn1Codec inner = new Asn1Codec();
      for (int i = 0; i < Frames.GetSize(); i++)
      {
        SignerInfo2 info = Frames.ItemAt(i) as SignerInfo2;
        // A frame of any other type aborts encoding with error 222 instead of being skipped, and
        // the writer receives nothing.
        if (info == null)
          throw new SmtpException(222, "Type validation error in SignerInfos.");
        info.Encode(inner);
      }
      inner.SetIdentifier(ExpectedTag);
      writer.WriteEncoded(inner.BuildEncoding());
    }

    /// <summary>
    /// Returns a new SignerInfo2, the one element type Encode accepts.
    /// </summary>
    protected internal override AsnElement CreateFrame()
    {
      return new SignerInfo2();
    }

    internal static Type ResolveType<T0>(T0 value, char seed, int key)
    {
      return value.GetType();
    }

    internal static Oid ExtractOid<T0>(T0 data, int seed, short key) where T0 : AsnEncodedData
    {
      return data.Oid;
    }
  }

  internal sealed class SignedData : AsnElement
  {
    internal VersionNumber Version;
    internal DigestAlgorithmIdentifiers DigestAlgorithms;
    internal ContentInfoDecoder Content;
    internal ExtendedCertificatesAndCertificates Certificates;
    internal FlagField Crls;
    internal SignerInfos SignerInfos;
    /// <summary>
    /// Together with IsNested, marks that the [1] and [0] tags have been peeked, so repeated Decode
    /// calls do not peek them again.
    /// </summary>
    private ContentTypeEncoder.FlagHolder crlsChecked;

    public SignedData()
    {
      crlsChecked = new ContentTypeEncoder.FlagHolder();
      Version = new VersionNumber();
      DigestAlgorithms = new DigestAlgorithmIdentifiers();
      Content = new ContentInfoDecoder();
      Certificates = new ExtendedCertificatesAndCertificates();
      Crls = new FlagField();
      SignerInfos = new SignerInfos();
      IsNested = false;
      crlsChecked.IsSet = false;
      ExpectedTag = 48;
      // Only Crls is forced absent here; both presence settings are later set from the data when
      // Decode peeks their tags.
      Certificates.ExpectedTag = 160;
      Crls.SetAllowEmpty(false);
    }

    public SignedData(ContextArgs args)
    {
      crlsChecked = new ContentTypeEncoder.FlagHolder();
      Version = new VersionNumber();
      DigestAlgorithms = new DigestAlgorithmIdentifiers();
      Content = new ContentInfoDecoder();
      Certificates = new ExtendedCertificatesAndCertificates();
      Crls = new FlagField();
      SignerInfos = new SignerInfos();
      IsNested = false;
      crlsChecked.IsSet = false;
      // The default ContentInfoDecoder made above is replaced by one built from args; every other
      // field matches the parameterless constructor.
      Content = new ContentInfoDecoder(args);
      ExpectedTag = 48;
      Certificates.ExpectedTag = 160;
      Crls.SetAllowEmpty(false);
    }

    public override void Encode(Asn1Codec writer)
    {
      Asn1Codec inner = new Asn1Codec();
      // Version is forced to 1 before writing, so any value decoded or set earlier is overwritten
      // both in the output and in the object.
      Version.Value = 1;
      Version.Encode(inner);
      DigestAlgorithms.Encode(inner);
      Content.Encode(inner);
      if (Certificates.IsAllowEmpty())
      {
        Certificates.SetTag(160);
        Certificates.Encode(inner);
      }
      if (Crls.IsAllowEmpty())
      {
        Crls.SetTag(161);
        Crls.Encode(inner);
      }
      SignerInfos.Encode(inner);
      inner.SetIdentifier(ExpectedTag);
      writer.WriteEncoded(inner.BuildEncoding());
    }

    protected internal override int Decode(byte[] data, int offset)
    {
      offset = Version.ReadFrom(data, offset);
      if (!Version.IsComplete)
        return offset;
      offset = DigestAlgorithms.ReadFrom(data, offset);
      if (!DigestAlgorithms.IsComplete)
        return offset;
      offset = Content.ReadFrom(data, offset);
      if (!Content.IsComplete)
        return offset;
      // Certificates need an exact 0xA0 tag, tested once per object; if the data ends after the
      // content, decoding returns here.
      if (!IsNested)
      {
        if (offset >= data.Length)
          return offset;
        ReadCertificatesFlag(data, offset);
      }
      if (Certificates.IsAllowEmpty())
        offset = Certificates.ReadFrom(data, offset);
      // CRLs likewise need an exact 0xA1; with no bytes left, SignerInfos is never read and the
      // current offset is returned.
      if (!crlsChecked.IsSet)
      {
        if (offset >= data.Length)
          return offset;
        ReadCrlsFlag(data, offset);
      }
      if (Crls.IsAllowEmpty())
        offset = Crls.ReadFrom(data, offset);
      // SignerInfos is mandatory and last, so its completion decides whether the trailing
      // end-of-content step runs.
      offset = SignerInfos.ReadFrom(data, offset);
      if (!SignerInfos.IsComplete)
        return offset;
      return SkipEndOfContent(data, offset);
    }

    private void ReadCertificatesFlag(byte[] data, int offset)
    {
      Certificates.SetAllowEmpty(ReadByte(data, offset) == 160);
      IsNested = true;
    }

    private void ReadCrlsFlag(byte[] data, int offset)
    {
      Crls.SetAllowEmpty(ReadByte(data, offset) == 161);
      crlsChecked.IsSet = true;
    }

    internal static void ImportRsaParameters<T0>(T0 rsa, RSAParameters parameters, int seed, int key) where T0 : RSA
    {
      rsa.ImportParameters(parameters);
    }

    /// <summary>
    /// Both type arguments are cast with as string, so a non-string input or pattern reaches
    /// Regex.Matches as null, which makes it throw ArgumentNullException.
    /// </summary>
    internal static MatchCollection MatchAll<T0, T1>(T1 input, T0 pattern, RegexOptions options, int seed, short key) where T0 : class where T1 : class
    {
      return Regex.Matches(input as string, pattern as string, options);
    }
  }

  internal sealed class CertContextLoader : KeyFrame
  {
    public CertContextLoader()
    {
    }

    /// <summary>
    /// Returns the native certificate-context handle that WinSSL creates from length bytes of data
    /// in the given encoding type.
    /// </summary>
    internal static nint CreateCertContext(int encodingType, byte[] data, int length, short seed, short key)
    {
      return WinSSL.CertCreateCertificateContext(encodingType, data, length);
    }
  }

  /// <summary>
  /// A SEQUENCE of the certificate body followed by the Loader part, written and read in that
  /// order.
  /// </summary>
  internal sealed class CertificateChoice : AsnElement
  {
    internal DigestAlgorithmIdentifier2 CertificateBody = new DigestAlgorithmIdentifier2();
    internal CertContextLoader Loader = new CertContextLoader();

    public CertificateChoice()
    {
      ExpectedTag = 48;
    }

    public override void Encode(Asn1Codec writer)
    {
      Asn1Codec inner = new Asn1Codec();
      CertificateBody.Encode(inner);
      Loader.Encode(inner);
      inner.SetIdentifier(ExpectedTag);
      writer.WriteEncoded(inner.BuildEncoding());
    }

    protected internal override int Decode(byte[] data, int offset)
    {
      offset = CertificateBody.ReadFrom(data, offset);
      if (!CertificateBody.IsComplete)
        return offset;
      offset = Loader.ReadFrom(data, offset);
      if (!Loader.IsComplete)
        return offset;
      return SkipEndOfContent(data, offset);
    }
  }

  internal sealed class CertificateWriter : SignatureAlgorithm
  {
    public CertificateWriter()
    {
    }

    internal static nint OpenCertStore<T0>(int provider, int encodingType, nint cryptProvider, int flags, T0 parameter, char seed, int key) where T0 : class
    {
      // parameter is cast with as string, so any non-string object is passed to CertOpenStore as
      // null.
      return WinSSL.CertOpenStore(provider, encodingType, cryptProvider, flags, parameter as string);
    }

    internal static DateTime ConvertToUtc(ref DateTime value, short seed, char key)
    {
      // ToUniversalTime treats a value of Unspecified kind as local time and returns a Utc value
      // unchanged.
      return value.ToUniversalTime();
    }

    internal static void WriteCertificate(nint provider, int encodingType, CERT_INFO info, CRYPT_ALGORITHM_IDENTIFIER algorithm, byte[] output, ref int length, short seed, int key)
    {
      // length is by ref, so any size CryptSignAndEncodeCertificate writes back is seen by the
      // caller.
      CertMgrLib.CryptSignAndEncodeCertificate(provider, encodingType, info, algorithm, output, ref length);
    }

    /// <summary>
    /// Holds authentication and connection fields only, with no logic of its own.
    /// </summary>
    internal sealed class AuthState
    {
      internal bool IsAuthenticated;
      internal bool IsComplete;
      internal bool IsServer;
      internal bool IsEncrypted;
      internal bool IsClosed;
      internal bool IsConnected;
      internal int Flags;
      internal int Status;
      internal int Port;
      internal int Timeout;
      internal int Length;
      internal string UserName;
      internal string Domain;
      internal string Password;
      internal byte[] Token;
      internal byte[] Challenge;
      internal SecurityHandleWrapper Context;
      internal SecHandle Handle;

      internal AuthState()
      {
      }
    }
  }

  /// <summary>
  /// A SEQUENCE of version, a CertificateWriter part and content; the args constructor differs only
  /// in building Content from args.
  /// </summary>
  internal sealed class CertificateList : AsnElement
  {
    internal VersionNumber Version = new VersionNumber();
    internal CertificateWriter Writer = new CertificateWriter();
    internal ContentInfoDecoder Content = new ContentInfoDecoder();

    public CertificateList()
    {
      ExpectedTag = 48;
    }

    public CertificateList(ContextArgs args)
    {
      ExpectedTag = 48;
      Content = new ContentInfoDecoder(args);
    }

    public override void Encode(Asn1Codec writer)
    {
      Asn1Codec inner = new Asn1Codec();
      Version.Encode(inner);
      Writer.Encode(inner);
      Content.Encode(inner);
      inner.SetIdentifier(ExpectedTag);
      writer.WriteEncoded(inner.BuildEncoding());
    }

    protected internal override int Decode(byte[] data, int offset)
    {
      offset = Version.ReadFrom(data, offset);
      if (!Version.IsComplete)
        return offset;
      offset = Writer.ReadFrom(data, offset);
      if (!Writer.IsComplete)
        return offset;
      offset = Content.ReadFrom(data, offset);
      if (!Content.IsComplete)
        return offset;
      return SkipEndOfContent(data, offset);
    }
  }

  /// <summary>
  /// A SEQUENCE of a version followed by a public key info payload.
  /// </summary>
  internal sealed class ContentInfo : AsnElement
  {
    internal VersionNumber Version = new VersionNumber();
    internal PublicKeyInfo2 Payload = new PublicKeyInfo2();

    public ContentInfo()
    {
      ExpectedTag = 48;
    }

    public override void Encode(Asn1Codec writer)
    {
      Asn1Codec inner = new Asn1Codec();
      Version.Encode(inner);
      Payload.Encode(inner);
      inner.SetIdentifier(ExpectedTag);
      writer.WriteEncoded(inner.BuildEncoding());
    }

    protected internal override int Decode(byte[] data, int offset)
    {
      offset = Version.ReadFrom(data, offset);
      if (!Version.IsComplete)
        return offset;
      offset = Payload.ReadFrom(data, offset);
      if (!Payload.IsComplete)
        return offset;
      return SkipEndOfContent(data, offset);
    }

    internal static X509Certificate2 GetCertificateAt<T0>(T0 certificates, int index, short seed, char key) where T0 : X509Certificate2Collection
    {
      // Indexes the collection directly, so an index outside 0 to Count - 1 throws
      // ArgumentOutOfRangeException.
      return certificates[index];
    }

    internal static void AllocateBlob<T0>(T0 blob, int size, short seed, char key) where T0 : CAPIBlob
    {
      blob.Allocate(size);
    }
  }
}
