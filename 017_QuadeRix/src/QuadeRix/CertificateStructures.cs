/*
 * Encodes and decodes a family of ASN.1 structures in BER: a content-type wrapper, RSA and DSA
 * public keys, a certificate body with its signed wrapper, certificate sets, digest algorithm sets
 * and signer records. Each Asn1Element subclass follows one pattern: Write encodes its fields in
 * declaration order into a fresh child BerCodec2, sets the outer tag, and hands the finished bytes
 * to the parent codec through WriteRawBytes. Read opens a child reader, checks the class, reads
 * the same fields in the same order, and skips any end-of-contents marker. Nesting works by
 * composition, so a certificate set reads each choice, which reads a certificate, which reads its
 * body, validity and key. Optional context-tagged fields are emitted only when their
 * definite-length flag is set, and are detected on read by testing the next tag byte. Several
 * static helpers run a library call only when two integer arguments XOR to a fixed constant, and
 * return a fixed value otherwise.
 */
using System;
using System.Collections;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace QuadeRix
{
  /// <summary>
  /// ContentInfo-style SEQUENCE (tag 48): an object identifier string followed by an optional
  /// explicit [0] content whose concrete decoder is chosen from that identifier while reading.
  /// </summary>
  internal sealed class ContentInfo3 : Asn1Element {
    /// <summary>
    /// Error code carried by the ProtocolException raised when the content type identifier is not
    /// one of the recognised ones.
    /// </summary>
    public const int ContentInfoErrorCode = 224;
    internal EmptyEncoder ContentTypeField = new EmptyEncoder();
    /// <summary>
    /// Wrapper constructed with 160, the context-specific constructed [0] tag byte; its
    /// definite-length flag records whether the content is present.
    /// </summary>
    internal WrapperEncoder ExplicitContent = new WrapperEncoder(160);
    internal bool IsStrict = false;

    public ContentInfo3() {
      this.Tag = 48;
    }

    public ContentInfo3(bool strict) {
      this.Tag = 48;
      IsStrict = strict;
    }

    /// <summary>
    /// The content-type identifier is always written, but the [0] content only when its definite
    /// flag is set, so a ContentInfo read with no content writes back without one.
    /// </summary>
    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      ContentTypeField.Write(content);
      if (ExplicitContent.IsDefinite()) {
        ExplicitContent.Write(content);
      }
      content.SetTagValue(this.Tag);
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      ContentTypeField.Read(content);
      // Content is optional: if the child reader still has data after the identifier, the [0] part
      // is present; otherwise the flag is cleared and Read stops after skipping the
      // end-of-contents marker.
      ExplicitContent.SetDefiniteLength(!content.IsEndOfData());
      if (!ExplicitContent.IsDefinite()) {
        content.SkipEndOfContents();
        return;
      }
      ProtocolException error = null;
      // The identifier picks the inner decoder: 1.2.840.113549.1.7.3, .7.2, .7.1, .9.16.1.9 and
      // .7.6 are the PKCS #7/CMS envelopedData, signedData, data, compressedData and encryptedData
      // types, each mapped to the class named in its branch.
      if (TextHelper2.Matches<string, string>(ContentTypeField.Value, "1.2.840.113549.1.7.3", 878, 857)) {
        ExplicitContent.SetInner(content, new TbsEncoder());
      } else if (TextHelper2.Matches<string, string>(ContentTypeField.Value, "1.2.840.113549.1.7.2", 345, 366)) {
        ExplicitContent.SetInner(content, new CertificateExtensionSet());
      } else if (TextHelper2.Matches<string, string>(ContentTypeField.Value, "1.2.840.113549.1.7.1", 594, 613)) {
        ExplicitContent.SetInner(content, new EmptyOptionalEncoder());
      } else if (TextHelper2.Matches<string, string>(ContentTypeField.Value, "1.2.840.113549.1.9.16.1.9", 715, 764)) {
        ExplicitContent.SetInner(content, new PasswordExtension());
      } else if (TextHelper2.Matches<string, string>(ContentTypeField.Value, "1.2.840.113549.1.7.6", 546, 533)) {
        ExplicitContent.SetInner(content, new NamedExtension());
      } else {
        // An unknown identifier is not thrown at once; the error is held so the child reader can
        // first be moved past its end-of-contents marker.
        error = new ProtocolException(ContentInfoErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Unrecognized Content-Type object identifier ", ContentTypeField.Value, 486, 449));
      }
      content.SkipEndOfContents();
      if (error != null) {
        throw error;
      }
    }

    /// <summary>
    /// Returns null unless key1 XOR key2 equals 46; otherwise reads the current element's text
    /// content with XmlReader.ReadElementContentAsString, which also moves the reader past that
    /// element.
    /// </summary>
    internal static string ReadContentString<T0>(T0 reader, int key1, int key2) where T0 : XmlReader {
      if (((key2 ^ key1) - 46) != 0) {
        return null;
      }
      return reader.ReadElementContentAsString();
    }
  }

  /// <summary>
  /// RSA public key SEQUENCE: modulus, then public exponent, both as ASN.1 INTEGERs, in that fixed
  /// order on both read and write.
  /// </summary>
  internal sealed class RsaPublicKeyInfo : Asn1Element {
    internal Asn1BigInteger ModulusField = new Asn1BigInteger();
    internal Asn1BigInteger ExponentField = new Asn1BigInteger();

    public RsaPublicKeyInfo() {
      this.Tag = 48;
    }

    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      ModulusField.Write(content);
      ExponentField.Write(content);
      content.SetTagValue(this.Tag);
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      ModulusField.Read(content);
      ExponentField.Read(content);
      content.SkipEndOfContents();
    }

    /// <summary>
    /// Returns null unless key1 XOR key2 equals 75; otherwise returns the system default proxy from
    /// WebProxy.GetDefaultProxy.
    /// </summary>
    internal static WebProxy GetDefaultProxy(short key1, int key2) {
      if (((key2 ^ key1) - 75) != 0) {
        return null;
      }
      return WebProxy.GetDefaultProxy();
    }
  }

  /// <summary>
  /// SEQUENCE of two time values, read and written in order: IssuerField first, SerialField second.
  /// </summary>
  internal sealed class EncapsulatedContentInfo : Asn1Element {
    internal Asn1Time IssuerField = new Asn1Time();
    internal Asn1Time SerialField = new Asn1Time();
    // The validity's start and end under the names the certificate builders call.
    internal Asn1Time NotBefore { get { return IssuerField; } set { IssuerField = value; } }
    internal Asn1Time NotAfter { get { return SerialField; } set { SerialField = value; } }

    public EncapsulatedContentInfo() {
      this.Tag = 48;
    }

    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      IssuerField.Write(content);
      SerialField.Write(content);
      content.SetTagValue(this.Tag);
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      IssuerField.Read(content);
      SerialField.Read(content);
      content.SkipEndOfContents();
    }

    /// <summary>
    /// Auto layout lets the runtime reorder these fields, so the struct has no fixed memory layout
    /// for interop.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct FileRecordData {
      internal string Name;
      internal string Issuer;
      internal string Algorithm;
      internal byte[] Signature;
      internal byte[] Key;
      internal string Hash;
      internal int Length;
      internal bool IsValid;
    }
  }

  /// <summary>
  /// SubjectPublicKeyInfo-shaped SEQUENCE: an algorithm identifier and a BIT STRING whose bytes are
  /// themselves an encoded key, which Read decodes into PublicKeyCodec.
  /// </summary>
  internal sealed class PublicKeyBody : Asn1Element {
    public const int PublicKeyErrorCode = 225;
    internal OptionalEncoder AlgorithmField = new OptionalEncoder();
    internal Asn1BitString PublicKeyBits = new Asn1BitString();
    /// <summary>
    /// Holds the decoded key after Read: an RsaPublicKeyInfo for RSA or an Asn1BigInteger for DSA.
    /// It is null until then, and Write never uses it.
    /// </summary>
    internal Asn1Element PublicKeyCodec = null;
    // The key's algorithm and bits under the names the certificate builders call.
    internal OptionalEncoder Algorithm { get { return AlgorithmField; } set { AlgorithmField = value; } }
    internal Asn1BitString PublicKey { get { return PublicKeyBits; } set { PublicKeyBits = value; } }

    public PublicKeyBody() {
      this.Tag = 48;
    }

    /// <summary>
    /// Only the algorithm and the raw bit string are encoded, so a changed key has to go into
    /// PublicKeyBits, not PublicKeyCodec.
    /// </summary>
    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      AlgorithmField.Write(content);
      PublicKeyBits.Write(content);
      content.SetTagValue(this.Tag);
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      AlgorithmField.Read(content);
      PublicKeyBits.Read(content);
      byte[] bits = PublicKeyBits.Bits;
      // The first byte of Bits must be zero; it is stripped, and the remaining bytes form the key.
      // For example, Bits of 00 30 0D ... leaves a 0x30 SEQUENCE that the RSA branch parses.
      if (bits[0] != 0) {
        throw new ProtocolException(PublicKeyErrorCode, "Unrecognized public key format.");
      }
      byte[] keyBytes = new byte[bits.Length - 1];
      ArrayUtil.Copy(bits, 1, keyBytes, 0, keyBytes.Length);
      BerCodec2 keyCodec = new BerCodec2(keyBytes);
      // rsaEncryption (1.2.840.113549.1.1.1) keys are a modulus/exponent SEQUENCE, and id-dsa
      // (1.2.840.10040.4.1) keys are a single INTEGER. Any other algorithm throws with the same
      // code as a bad leading byte.
      if (TextHelper2.Matches<string, string>(AlgorithmField.Primary.Value, "1.2.840.113549.1.1.1", 687, 664)) {
        PublicKeyCodec = new RsaPublicKeyInfo();
        PublicKeyCodec.Read(keyCodec);
      } else if (TextHelper2.Matches<string, string>(AlgorithmField.Primary.Value, "1.2.840.10040.4.1", 360, 351)) {
        PublicKeyCodec = new Asn1BigInteger();
        PublicKeyCodec.Read(keyCodec);
      } else {
        throw new ProtocolException(PublicKeyErrorCode, "Unrecognized public key format.");
      }
      content.SkipEndOfContents();
    }
  }

  /// <summary>
  /// TBSCertificate-shaped SEQUENCE: optional [0] version, serial number, signature algorithm,
  /// issuer, validity, subject and public key info, then optional [1], [2] and [3] parts, the last
  /// exposed as Extensions.
  /// </summary>
  internal sealed class HashKeySetter : Asn1Element {
    internal WrapperEncoder CertificatesTag = new WrapperEncoder(160);
    internal FormatEncoder ListField = new FormatEncoder();
    internal OptionalEncoder DigestAlgorithms = new OptionalEncoder();
    internal IdentityEncoder BodyField = new IdentityEncoder();
    internal EncapsulatedContentInfo IssuerField = new EncapsulatedContentInfo();
    internal IdentityEncoder SignatureField = new IdentityEncoder();
    internal PublicKeyBody PublicKeyField = new PublicKeyBody();
    /// <summary>
    /// The three trailing optional parts use their definite-length flag as a presence flag: the
    /// constructor clears it, Read sets it when the matching tag byte appears, and Write checks it.
    /// </summary>
    internal Asn1ConstructedElement CertificateChoice0 = new Asn1ConstructedElement();
    internal Asn1ConstructedElement CertificateChoice1 = new Asn1ConstructedElement();
    internal Asn1ConstructedElement CertificateChoice2 = new Asn1ConstructedElement();
    // The fields of the certificate body under the names CertificateCodec and CertificateStore5 call.
    internal WrapperEncoder Version { get { return CertificatesTag; } set { CertificatesTag = value; } }
    internal FormatEncoder SerialNumber { get { return ListField; } set { ListField = value; } }
    internal OptionalEncoder Signature { get { return DigestAlgorithms; } set { DigestAlgorithms = value; } }
    internal IdentityEncoder Issuer { get { return BodyField; } set { BodyField = value; } }
    internal EncapsulatedContentInfo Validity { get { return IssuerField; } set { IssuerField = value; } }
    internal IdentityEncoder Subject { get { return SignatureField; } set { SignatureField = value; } }
    internal PublicKeyBody SubjectPublicKeyInfo { get { return PublicKeyField; } set { PublicKeyField = value; } }
    internal Asn1ConstructedElement Extensions { get { return CertificateChoice2; } set { CertificateChoice2 = value; } }

    public HashKeySetter() {
      this.Tag = 48;
      CertificateChoice0.SetTag(161);
      CertificateChoice1.SetTag(162);
      CertificateChoice2.SetTag(163);
      CertificateChoice0.SetDefiniteLength(false);
      CertificateChoice1.SetDefiniteLength(false);
      CertificateChoice2.SetDefiniteLength(false);
      // The [0] wrapper gets a FieldInfoEncoder inside from the start, so a version can be read or
      // set without the caller supplying one.
      CertificatesTag.Inner = new FieldInfoEncoder();
    }

    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      // The [0] version is written only when its DefiniteLength is true. Read clears it when the
      // first byte is not 160, so a body without a version round-trips without one.
      if (CertificatesTag.DefiniteLength) {
        CertificatesTag.Write(content);
      }
      ListField.Write(content);
      DigestAlgorithms.Write(content);
      BodyField.Write(content);
      IssuerField.Write(content);
      SignatureField.Write(content);
      PublicKeyField.Write(content);
      // The outer tag is set before the optional parts are appended; those parts still land in the
      // same content buffer that WriteRawBytes emits.
      content.SetTagValue(this.Tag);
      if (CertificateChoice0.IsDefinite()) {
        // The tag is reapplied before each write, so a choice replaced through the Extensions
        // setter still carries its context tag.
        CertificateChoice0.SetTag(161);
        CertificateChoice0.Write(content);
      }
      if (CertificateChoice1.IsDefinite()) {
        CertificateChoice1.SetTag(162);
        CertificateChoice1.Write(content);
      }
      if (CertificateChoice2.IsDefinite()) {
        CertificateChoice2.SetTag(163);
        CertificateChoice2.Write(content);
      }
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      // 160, 161, 162 and 163 are the context-specific constructed tags [0] to [3]. Each optional
      // part is read only if TryReadUnsignedByte reports its tag next; the fixed-order fields
      // between them must all be present.
      if (content.TryReadUnsignedByte() == 160) {
        CertificatesTag.Read(content);
      } else {
        CertificatesTag.SetDefiniteLength(false);
      }
      ListField.Read(content);
      DigestAlgorithms.Read(content);
      BodyField.Read(content);
      IssuerField.Read(content);
      SignatureField.Read(content);
      PublicKeyField.Read(content);
      if (content.TryReadUnsignedByte() == 161) {
        CertificateChoice0.SetDefiniteLength(true);
        CertificateChoice0.Read(content);
      }
      if (content.TryReadUnsignedByte() == 162) {
        CertificateChoice1.SetDefiniteLength(true);
        CertificateChoice1.Read(content);
      }
      if (content.TryReadUnsignedByte() == 163) {
        CertificateChoice2.SetDefiniteLength(true);
        CertificateChoice2.Read(content);
      }
      content.SkipEndOfContents();
    }

    /// <summary>
    /// Assigns key to the algorithm's Key only when key1 XOR key2 equals 44; otherwise the call
    /// does nothing.
    /// </summary>
    internal static void ApplyHmacKey<T0>(T0 algorithm, byte[] key, int key1, char key2) where T0 : KeyedHashAlgorithm {
      if (((key2 ^ key1) - 44) == 0) {
        algorithm.Key = key;
      }
    }

    /// <summary>
    /// Returns 6 unless key1 XOR key2 equals 106. Otherwise it casts both arguments to string and
    /// returns String.LastIndexOf searching backward from startIndex, or -1 when there is no match;
    /// a non-string argument makes the cast throw.
    /// </summary>
    internal static int FindLastIndex<T0, T1>(T0 text, T1 value, int startIndex, short key1, int key2) where T0 : class where T1 : class {
      if (((key1 ^ key2) - 106) != 0) {
        return 6;
      }
      return ((string)(object)text).LastIndexOf((string)(object)value, startIndex);
    }

    internal sealed class KeyStoreHolder {
      internal CertificateStore b;
      internal KeyStoreHolder() {
      }
    }
  }

  /// <summary>
  /// Certificate-shaped SEQUENCE: the HashKeySetter body, a signature algorithm identifier and a
  /// signature bit string, in that order.
  /// </summary>
  internal sealed class CertificateBody : Asn1Element {
    internal HashKeySetter CertificateField = new HashKeySetter();
    internal OptionalEncoder AlgorithmField = new OptionalEncoder();
    internal Asn1BitString ValueField = new Asn1BitString();

    public CertificateBody() {
      this.Tag = 48;
    }

    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      CertificateField.Write(content);
      AlgorithmField.Write(content);
      ValueField.Write(content);
      content.SetTagValue(this.Tag);
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      CertificateField.Read(content);
      AlgorithmField.Read(content);
      ValueField.Read(content);
      content.SkipEndOfContents();
    }

    [StructLayout(LayoutKind.Auto)]
    internal struct BorderHolder {
      internal ElementList h;
    }
  }

  /// <summary>
  /// OptionalEncoder subtype used as Certificate2's algorithm field; it adds no encoding behaviour
  /// of its own.
  /// </summary>
  internal sealed class MathHelper : OptionalEncoder {
    public MathHelper() {
    }

    /// <summary>
    /// Returns key1 unless key1 XOR key2 equals 6, otherwise the smaller of first and second; for
    /// example, first 3 and second 8 give 3.
    /// </summary>
    internal static int ComputeMinimum(int first, int second, int key1, short key2) {
      if (((key1 ^ key2) - 6) != 0) {
        return key1;
      }
      return Math.Min(first, second);
    }

    [StructLayout(LayoutKind.Auto)]
    internal struct ByteBuffer {
      internal byte[] Data;
      internal int Length;
    }
  }

  /// <summary>
  /// SEQUENCE of a FieldInfoEncoder, a full CertificateBody and a constructed element, all
  /// required: Read reads all three in order with no presence checks.
  /// </summary>
  internal sealed class TbsCertificateBody : Asn1Element {
    internal FieldInfoEncoder VersionField = new FieldInfoEncoder();
    internal CertificateBody CertificateChoiceField = new CertificateBody();
    internal Asn1ConstructedElement ExplicitSetField = new Asn1ConstructedElement();

    public TbsCertificateBody() {
      this.Tag = 48;
    }

    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      VersionField.Write(content);
      CertificateChoiceField.Write(content);
      ExplicitSetField.Write(content);
      content.SetTagValue(this.Tag);
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      VersionField.Read(content);
      CertificateChoiceField.Read(content);
      ExplicitSetField.Read(content);
      content.SkipEndOfContents();
    }
  }

  /// <summary>
  /// Outer SEQUENCE wrapping a TbsCertificateBody, an algorithm field and a signature bit string;
  /// X509Certificate3 retags it to 160 when it appears as the [0] choice.
  /// </summary>
  internal sealed class Certificate2 : Asn1Element {
    internal TbsCertificateBody CertificateField = new TbsCertificateBody();
    internal MathHelper VersionCodecField = new MathHelper();
    internal Asn1BitString ValueField = new Asn1BitString();

    public Certificate2() {
      this.Tag = 48;
    }

    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      CertificateField.Write(content);
      VersionCodecField.Write(content);
      ValueField.Write(content);
      content.SetTagValue(this.Tag);
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      CertificateField.Read(content);
      VersionCodecField.Read(content);
      ValueField.Read(content);
      content.SkipEndOfContents();
    }
  }

  /// <summary>
  /// CHOICE with no tag of its own: after Read exactly one of the two fields is set, and Write
  /// emits whichever is set, preferring ExtendedCertificateField if both are.
  /// </summary>
  internal sealed class X509Certificate3 : Asn1GenericElement {
    public const int ChoiceErrorCode = 226;
    internal CertificateBody ExtendedCertificateField = null;
    internal Certificate2 CertificateField = null;

    public X509Certificate3() {
    }

    public override void Write(BerCodec2 codec) {
      // Write throws when neither field is set. There is no wrapper, so the chosen element writes
      // straight into the caller's codec.
      if (ExtendedCertificateField == null && CertificateField == null) {
        throw new ProtocolException(ChoiceErrorCode, "None of the choices were specified in ExtendedCertificateOrCertificate.");
      }
      if (ExtendedCertificateField != null) {
        ExtendedCertificateField.Write(codec);
      } else if (CertificateField != null) {
        CertificateField.Write(codec);
      }
    }

    public override void Read(BerCodec2 codec) {
      // Both fields are cleared first, so a reused object never keeps a choice from an earlier
      // read.
      ExtendedCertificateField = null;
      CertificateField = null;
      // A leading 160 selects Certificate2, whose tag is changed to 160 so it reads and writes as
      // the [0] form. A leading 48 (SEQUENCE) selects CertificateBody, and any other byte throws
      // code 222.
      if (codec.TryReadUnsignedByte() == 160) {
        CertificateField = new Certificate2();
        CertificateField.Tag = 160;
        CertificateField.Read(codec);
      } else if (codec.TryReadUnsignedByte() == 48) {
        ExtendedCertificateField = new CertificateBody();
        ExtendedCertificateField.Read(codec);
      } else {
        throw new ProtocolException(222, "Unrecognized ASN type found in ExtendedCertificateOrCertificate.");
      }
    }

    /// <summary>
    /// Shows form modally with owner and returns the result, unless key1 XOR key2 differs from 58,
    /// in which case it returns DialogResult.None without showing anything.
    /// </summary>
    internal static DialogResult ShowModalDialog<T0, T1>(T0 form, T1 owner, char key1, char key2) where T0 : Form where T1 : IWin32Window {
      if (((key2 ^ key1) - 58) != 0) {
        return DialogResult.None;
      }
      return form.ShowDialog(owner);
    }
  }

  /// <summary>
  /// SET (tag 49) of X509Certificate3 choices kept in an untyped list; Write emits the elements in
  /// list order, without sorting.
  /// </summary>
  internal sealed class ExtendedCertificatesAndCertificates : Asn1Element {
    internal UntypedList ChoiceList = new UntypedList();

    public ExtendedCertificatesAndCertificates() {
      this.Tag = 49;
    }

    public void AddChoice(X509Certificate3 choice) {
      SessionHandler.CollectState<ArrayList, object>(ChoiceList, choice, 897, 996);
    }

    public int GetCount() {
      return ChoiceList.CountItems();
    }

    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      for (int i = 0; i < ChoiceList.CountItems(); i++) {
        // Items that are not an Asn1Element fail with code 222; each item is then cast to
        // X509Certificate3 for writing.
        if (!(ChoiceList.PeekAt(i) is Asn1Element)) {
          throw new ProtocolException(222, "Type validation error in ExtendedCertificatesAndCertificates.");
        }
        ((X509Certificate3)ChoiceList.PeekAt(i)).Write(content);
      }
      content.SetTagValue(this.Tag);
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      // Read replaces the list, so earlier entries are dropped. Elements are read until the child
      // reader has no data left, so an empty set gives an empty list.
      ChoiceList = new UntypedList();
      while (!content.IsEndOfData()) {
        X509Certificate3 choice = new X509Certificate3();
        choice.Read(content);
        SessionHandler.CollectState<ArrayList, object>(ChoiceList, choice, 972, 937);
      }
      content.SkipEndOfContents();
    }

    /// <summary>
    /// Returns true unless key1 XOR key2 equals 75; otherwise compares the two delegates with the
    /// Delegate equality operator.
    /// </summary>
    internal static bool AreDelegatesEqual<T0, T1>(T1 first, T0 second, int key1, char key2) where T0 : Delegate where T1 : Delegate {
      if (((key2 ^ key1) - 75) != 0) {
        return true;
      }
      return (Delegate)first == (Delegate)second;
    }
  }

  /// <summary>
  /// OptionalEncoder subtype used for each entry of the digest algorithm set and for a signer's
  /// digest algorithm.
  /// </summary>
  internal sealed class DigestAlgorithmIdentifier : OptionalEncoder {
    public DigestAlgorithmIdentifier() {
    }

    internal sealed class AlgorithmState {
      internal KeyMaterial Algorithm;
      internal int Index;
      internal ElementList Parameters;
      internal StringList Tag;
      internal TextBuffer2 Content;
      internal AlgorithmState() {
      }
    }
  }

  /// <summary>
  /// SET (tag 49) of DigestAlgorithmIdentifier items with add, count and indexed access; Write
  /// requires every item to be a DigestAlgorithmIdentifier and fails with code 222 otherwise.
  /// </summary>
  internal sealed class RegistrySubKeyOpener : Asn1Element {
    internal UntypedList AlgorithmList = new UntypedList();

    public RegistrySubKeyOpener() {
      this.Tag = 49;
    }

    public void AddAlgorithm(DigestAlgorithmIdentifier algorithm) {
      SessionHandler.CollectState<ArrayList, object>(this.AlgorithmList, algorithm, 375, 274);
    }

    public int Count() {
      return this.AlgorithmList.CountItems();
    }

    public DigestAlgorithmIdentifier GetAlgorithm(int index) {
      // The result is cast without a check, so an item of another type makes the cast throw.
      return (DigestAlgorithmIdentifier)this.AlgorithmList.PeekAt(index);
    }

    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      for (int i = 0; i < this.AlgorithmList.CountItems(); i++) {
        if (!(this.AlgorithmList.PeekAt(i) is DigestAlgorithmIdentifier)) {
          throw new ProtocolException(222, "Type validation error in DigestAlgorithmIdentifiers.");
        }
        ((DigestAlgorithmIdentifier)this.AlgorithmList.PeekAt(i)).Write(content);
      }
      content.SetTagValue(this.Tag);
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      // The list is replaced on each Read, and entries are read until the child reader reports end
      // of data.
      this.AlgorithmList = new UntypedList();
      while (!content.IsEndOfData()) {
        DigestAlgorithmIdentifier algorithm = new DigestAlgorithmIdentifier();
        algorithm.Read(content);
        SessionHandler.CollectState<ArrayList, object>(this.AlgorithmList, algorithm, 40, 77);
      }
      content.SkipEndOfContents();
    }

    internal sealed class ProtocolSession {
      internal MessageSender Sender;
      internal ProtocolSession() {
      }
    }
    /// <summary>
    /// Casts root to RegistryKey and path to string and opens that subkey read-only; key1 and key2
    /// are not used, and a root of another type makes the cast throw.
    /// </summary>
    internal static Microsoft.Win32.RegistryKey j<T0, T1>(T1 root, T0 path, char key1, int key2) where T0 : class where T1 : class { return ((Microsoft.Win32.RegistryKey)(object)root).OpenSubKey((string)(object)path); }
  }

  /// <summary>
  /// Signature value as an OCTET STRING, with no behaviour beyond Asn1OctetString.
  /// </summary>
  internal sealed class NullParameters : Asn1OctetString {
    public NullParameters() {
    }
  }

  /// <summary>
  /// Signature algorithm identifier of a signer record; it adds nothing to OptionalEncoder.
  /// </summary>
  internal sealed class EmptyAlgorithmIdentifier2 : OptionalEncoder {
    public EmptyAlgorithmIdentifier2() {
    }
  }

  /// <summary>
  /// SignerInfo-shaped SEQUENCE: version, issuer identification, digest algorithm, optional [0]
  /// signed attributes, signature algorithm, signature octets and optional [1] unsigned attributes.
  /// </summary>
  internal sealed class EncodingHelper2 : Asn1Element {
    internal FieldInfoEncoder VersionField = new FieldInfoEncoder();
    internal IdentityFormatEncoder IssuerField = new IdentityFormatEncoder();
    internal DigestAlgorithmIdentifier DigestAlgorithmField = new DigestAlgorithmIdentifier();
    internal ExtensionSetEncoder SignedAttributesField = new ExtensionSetEncoder();
    internal EmptyAlgorithmIdentifier2 SignatureAlgorithmField = new EmptyAlgorithmIdentifier2();
    internal NullParameters SignatureField = new NullParameters();
    internal Asn1ConstructedElement UnsignedAttributesField = new Asn1ConstructedElement();

    public EncodingHelper2() {
      this.Tag = 48;
      // Both attribute blocks start absent. Their definite-length flag is the presence flag, and
      // their tags are fixed at [0] (160) and [1] (161).
      this.SignedAttributesField.SetDefiniteLength(false);
      UnsignedAttributesField.SetDefiniteLength(false);
      this.SignedAttributesField.Tag = 160;
      UnsignedAttributesField.Tag = 161;
    }

    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      VersionField.Write(content);
      IssuerField.Write(content);
      DigestAlgorithmField.Write(content);
      // Signed attributes go between the digest algorithm and the signature algorithm, and
      // unsigned attributes go last; moving either breaks the field order Read expects.
      if (this.SignedAttributesField.IsDefinite()) {
        this.SignedAttributesField.SetTag(160);
        this.SignedAttributesField.Write(content);
      }
      this.SignatureAlgorithmField.Write(content);
      SignatureField.Write(content);
      if (UnsignedAttributesField.IsDefinite()) {
        UnsignedAttributesField.SetTag(161);
        UnsignedAttributesField.Write(content);
      }
      content.SetTagValue(this.Tag);
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      VersionField.Read(content);
      IssuerField.Read(content);
      DigestAlgorithmField.Read(content);
      // Read clears each attribute flag when its tag is not next, so a reused object does not
      // write stale attributes back.
      if (content.TryReadUnsignedByte() == 160) {
        this.SignedAttributesField.SetDefiniteLength(true);
        this.SignedAttributesField.Read(content);
      } else {
        this.SignedAttributesField.SetDefiniteLength(false);
      }
      this.SignatureAlgorithmField.Read(content);
      SignatureField.Read(content);
      if (content.TryReadUnsignedByte() == 161) {
        UnsignedAttributesField.SetDefiniteLength(true);
        UnsignedAttributesField.Read(content);
      } else {
        UnsignedAttributesField.SetDefiniteLength(false);
      }
      content.SkipEndOfContents();
    }

    /// <summary>
    /// Returns null unless key1 XOR key2 equals 123; otherwise returns the encoding's WebName, such
    /// as utf-8.
    /// </summary>
    internal static string GetEncodingName<T0>(T0 encoding, int key1, short key2) where T0 : Encoding {
      if (((key1 ^ key2) - 123) != 0) {
        return null;
      }
      return encoding.WebName;
    }
  }

  /// <summary>
  /// SET (tag 49) of EncodingHelper2 signer records, filled by AddSigner or by Read.
  /// </summary>
  internal sealed class ParserState : Asn1Element {
    internal UntypedList SignerList = new UntypedList();

    public ParserState() {
      this.Tag = 49;
    }

    public void AddSigner(EncodingHelper2 signer) {
      SessionHandler.CollectState<ArrayList, object>(SignerList, signer, 418, 455);
    }

    public int GetCount() {
      return SignerList.CountItems();
    }

    public EncodingHelper2 GetSigner(int index) {
      return (EncodingHelper2)SignerList.PeekAt(index);
    }

    public override void Write(BerCodec2 codec) {
      BerCodec2 content = new BerCodec2();
      for (int i = 0; i < SignerList.CountItems(); i++) {
        // Each entry must be an EncodingHelper2, or Write throws code 222; the local child buffer
        // holding earlier entries is then discarded, so nothing reaches the caller's codec.
        if (!(SignerList.PeekAt(i) is EncodingHelper2)) {
          throw new ProtocolException(222, "Type validation error in SignerInfos.");
        }
        ((EncodingHelper2)SignerList.PeekAt(i)).Write(content);
      }
      content.SetTagValue(this.Tag);
      codec.WriteRawBytes(content.BuildEncodedValue(), content.GetUseDefiniteLength(), content.GetWrittenCount(), content.GetUseIndefinite());
    }

    public override void Read(BerCodec2 codec) {
      BerCodec2 content = codec.CreateChildReader();
      CheckClass(content);
      // Read discards the old list and collects signers until the child reader runs out of data.
      SignerList = new UntypedList();
      while (!content.IsEndOfData()) {
        EncodingHelper2 signer = new EncodingHelper2();
        signer.Read(content);
        SessionHandler.CollectState<ArrayList, object>(SignerList, signer, 722, 695);
      }
      content.SkipEndOfContents();
    }

    internal sealed class ParserOptions {
      internal int Position;
      internal ScopeStack Payload;
      internal CharBuilder Source;
      internal bool IsBuffered;
      internal bool IsComplete;
      internal string Label;
      internal char Marker;
      internal bool IsRecording;
      internal bool IsClosed;
      internal ParserOptions() {
      }
    }
  }
}
