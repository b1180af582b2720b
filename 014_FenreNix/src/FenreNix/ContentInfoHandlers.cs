using System;

namespace FenreNix {
  internal sealed class SignedDataStep : AsnElement {
    internal ThreadSignaling Header = new ThreadSignaling();
    internal RdnSequenceCodec Body = new RdnSequenceCodec();
    internal ProtocolCodec Footer = new ProtocolCodec();
    public SignedDataStep() {
      Tag = 48;
    }
    /// <summary>
    /// Members are encoded into a scratch codec first so the outer tag and length can wrap the
    /// finished content; the outer writer receives one chunk.
    /// </summary>
    public override void EncodeTo(BerCodec b) {
      object c = new BerCodec();
      Header.EncodeTo(c as BerCodec);
      Body.EncodeTo((BerCodec)(c));
      Footer.EncodeTo((BerCodec)(c));
      (c as BerCodec).SetCounter(Tag);
      b.WriteChunk((c as BerCodec).ToEncodedBytes(), ((BerCodec)(c)).GetIsPrimary(), ((BerCodec)(c)).GetWrittenCount(), ((BerCodec)(c)).GetUseIndefinite());
    }
    /// <summary>
    /// Decodes a SEQUENCE whose three members must appear in order Header, Body, Footer; trailing
    /// end-of-contents is consumed only after all three succeed.
    /// </summary>
    public override void DecodeFrom(BerCodec b) {
      object c = b.CloneReader();
      CheckExactTag(c as BerCodec);
      Header.DecodeFrom(c as BerCodec);
      Body.DecodeFrom(c as BerCodec);
      Footer.DecodeFrom((BerCodec)(c));
      ((BerCodec)(c)).ConsumeEndOfContents();
    }
    /// <summary>
    /// The char and int arguments are ignored; only the path string decides the result.
    /// </summary>
    internal static bool IsRootedPath<T0>(T0 b, char c, int f) where T0 : class
       {
      return System.IO.Path.IsPathRooted((string)(object)b);
    }
    internal sealed class TextState {
      internal System.Text.StringBuilder Text;
      internal TextState() {
      }
    }
    internal sealed class ChainState {
      internal BigIntegerWrapper First;
      internal BigIntegerWrapper Second;
      internal BigIntegerWrapper Third;
      internal BigIntegerWrapper Fourth;
      internal ChainState() {
      }
    }
    internal sealed class BytesState {
      internal byte[] Data;
      internal bool HasData;
      internal BytesState() {
      }
    }
  }

  internal sealed class ContentWrapper : AsnElement {
    internal AsnElement Inner = new AsnElement();
    // The names its callers read the content by.
    internal AsnElement Value { get { return Inner; } set { Inner = value; } }
    public ContentWrapper() {
      Tag = 0;
    }
    public ContentWrapper(int b) {
      Tag = b;
    }
    public override void EncodeTo(BerCodec b) {
      object c = new BerCodec();
      Inner.EncodeTo(c as BerCodec);
      (c as BerCodec).SetCounter(Tag);
      b.WriteChunk((c as BerCodec).ToEncodedBytes(), (c as BerCodec).GetIsPrimary(), ((BerCodec)(c)).GetWrittenCount(), (c as BerCodec).GetUseIndefinite());
    }
    public override void DecodeFrom(BerCodec b) {
      object c = b.OpenSubReader();
      CheckExactTag(c as BerCodec);
      Inner.DecodeFrom(c as BerCodec);
    }
    /// <summary>
    /// Swaps in a type-specific element before decoding, so the wrapper's content is parsed by the
    /// handler chosen from the content type rather than the generic element.
    /// </summary>
    public void ReplaceInner(BerCodec b, AsnElement c) {
      object f = b.CloneReader();
      CheckExactTag(f as BerCodec);
      Inner = c;
      Inner.DecodeFrom((BerCodec)(f));
      ((BerCodec)(f)).ConsumeEndOfContents();
    }
  }

  internal sealed class DataContentHandler : DigestPacket {
    public DataContentHandler() {
    }
  }

  internal sealed class ContentInfoHandler : AsnElement {
    public const int UnrecognizedCode = 224;
    internal BasicCodec ContentType = new BasicCodec();
    internal ContentWrapper Wrapper = new ContentWrapper(160);
    internal bool Strict = false;
    public ContentInfoHandler() {
      Tag = 48;
    }
    public ContentInfoHandler(bool b) {
      Tag = 48;
      Strict = b;
    }
    /// <summary>
    /// The wrapper is written only when marked definite-length, so an info decoded without content
    /// re-encodes without it.
    /// </summary>
    public override void EncodeTo(BerCodec b) {
      object c = new BerCodec();
      ContentType.EncodeTo(c as BerCodec);
      bool f = !Wrapper.IsDefiniteLength();
      if (!f) {
        Wrapper.EncodeTo(c as BerCodec);
      }
      (c as BerCodec).SetCounter(Tag);
      b.WriteChunk((c as BerCodec).ToEncodedBytes(), ((BerCodec)(c)).GetIsPrimary(), (c as BerCodec).GetWrittenCount(), ((BerCodec)(c)).GetUseIndefinite());
    }
    /// <summary>
    /// Content is optional: when the reader is already at the end after the content type, the
    /// wrapper is marked absent and nothing more is decoded.
    /// </summary>
    public override void DecodeFrom(BerCodec b) {
      object c = b.CloneReader();
      CheckExactTag(c as BerCodec);
      ContentType.DecodeFrom((BerCodec)(c));
      Wrapper.SetDefiniteLength(!((BerCodec)(c)).IsAtEnd());
      System.Exception f;
      bool g = Wrapper.IsDefiniteLength();
      if (!g) {
        ((BerCodec)(c)).ConsumeEndOfContents();
      }
      else {
        f = null;
        // The content type object identifier picks the handler for the explicit [0] content; each
        // match replaces the wrapper's inner element before decoding it.
        g = !StringMatcher.StringEquals<string, string>(ContentType.text, "1.2.840.113549.1.7.3", '\u0093', '\u0087');
        if (!g) {
          Wrapper.ReplaceInner(c as BerCodec, new SignedDataStep());
        }
        else {
          g = !StringMatcher.StringEquals<string, string>(ContentType.text, "1.2.840.113549.1.7.2", '̶', '̢');
          if (!g) {
            Wrapper.ReplaceInner((BerCodec)(c), new SignedDataSettings());
          }
          else {
            g = !StringMatcher.StringEquals<string, string>(ContentType.text, "1.2.840.113549.1.7.1", '́', '͕');
            if (!g) {
              Wrapper.ReplaceInner((BerCodec)(c), new DataContentHandler());
            }
            else {
              g = !StringMatcher.StringEquals<string, string>(ContentType.text, "1.2.840.113549.1.9.16.1.9", 'Ǚ', 'Ǎ');
              if (!g) {
                Wrapper.ReplaceInner(c as BerCodec, new TransformSettings());
              }
              else {
                g = !StringMatcher.StringEquals<string, string>(ContentType.text, "1.2.840.113549.1.7.6", 'ǿ', 'ǫ');
                if (!g) {
                  Wrapper.ReplaceInner(c as BerCodec, new EqualitySettings());
                }
                else {
                  // An unknown identifier is recorded rather than thrown at once, so
                  // end-of-contents is still consumed before the error surfaces with code 224.
                  f = new CodecException(UnrecognizedCode, MessageFormat.x<string, string>("Unrecognized Content-Type object identifier ", ContentType.text, 'Ͽ', 'ϫ'));
                }
              }
            }
          }
        }
        ((BerCodec)(c)).ConsumeEndOfContents();
        g = (CodecException)(object)f == null;
        if (!g) {
          throw (object)f as CodecException;
        }
      }
    }
    /// <summary>
    /// The two char arguments are ignored; the result follows the current culture's long time
    /// pattern.
    /// </summary>
    internal static string FormatTime(ref System.DateTime b, char c, char f) {
      return b.ToLongTimeString();
    }
    internal static int GetCertificateVersion<T0>(T0 b, int c, char f) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2
       {
      return b.Version;
    }

      internal static object L<T0, T1>(T1 key, T0 name, char key1, char key2) where T0 : class where T1 : class {
      	return ((Microsoft.Win32.RegistryKey) (object) key).GetValue((string) (object) name);
      }
  }

  internal sealed class RsaPublicKeyHandler : AsnElement {
    internal ByteArrayPacket ModulusHandler = new ByteArrayPacket();
    internal ByteArrayPacket ExponentHandler = new ByteArrayPacket();
    public RsaPublicKeyHandler() {
      Tag = 48;
    }
    public override void EncodeTo(BerCodec b) {
      object c = new BerCodec();
      ModulusHandler.EncodeTo((BerCodec)(c));
      ExponentHandler.EncodeTo(c as BerCodec);
      ((BerCodec)(c)).SetCounter(Tag);
      b.WriteChunk(((BerCodec)(c)).ToEncodedBytes(), ((BerCodec)(c)).GetIsPrimary(), (c as BerCodec).GetWrittenCount(), ((BerCodec)(c)).GetUseIndefinite());
    }
    public override void DecodeFrom(BerCodec b) {
      object c = b.CloneReader();
      CheckExactTag(c as BerCodec);
      ModulusHandler.DecodeFrom((BerCodec)(c));
      ExponentHandler.DecodeFrom((BerCodec)(c));
      (c as BerCodec).ConsumeEndOfContents();
    }
    internal static int ReadChunk<T0>(T0 b, char[] c, int f, int g, short h, int i) where T0 : System.IO.TextReader
       {
      return b.Read(c, f, g);
    }
  }

  internal sealed class StreamHandler : AsnElement {
    internal TimeValuePacket NotBefore = new TimeValuePacket();
    internal TimeValuePacket NotAfter = new TimeValuePacket();
    public StreamHandler() {
      Tag = 48;
    }
    public override void EncodeTo(BerCodec b) {
      object c = new BerCodec();
      NotBefore.EncodeTo((BerCodec)(c));
      NotAfter.EncodeTo((BerCodec)(c));
      ((BerCodec)(c)).SetCounter(Tag);
      b.WriteChunk(((BerCodec)(c)).ToEncodedBytes(), ((BerCodec)(c)).GetIsPrimary(), (c as BerCodec).GetWrittenCount(), ((BerCodec)(c)).GetUseIndefinite());
    }
    public override void DecodeFrom(BerCodec b) {
      object c = b.CloneReader();
      CheckExactTag(c as BerCodec);
      NotBefore.DecodeFrom(c as BerCodec);
      NotAfter.DecodeFrom(c as BerCodec);
      (c as BerCodec).ConsumeEndOfContents();
    }
    internal static void SetStreamPosition<T0>(T0 b, long c, char f, short g) where T0 : System.IO.Stream
       {
      b.Position = c;
    }
  }

  internal sealed class PublicKeyInfoHandler : AsnElement {
    public const int KeyFormatErrorCode = 225;
    internal OptionalPartCodec AlgorithmIdentifier = new OptionalPartCodec();
    internal BufferPacket PublicKey = new BufferPacket();
    internal AsnElement KeyParser = null;
    // The names its callers use for its parts.
    internal OptionalPartCodec Algorithm { get { return AlgorithmIdentifier; } set { AlgorithmIdentifier = value; } }
    public PublicKeyInfoHandler() {
      Tag = 48;
    }
    public override void EncodeTo(BerCodec b) {
      object c = new BerCodec();
      AlgorithmIdentifier.EncodeTo(c as BerCodec);
      PublicKey.EncodeTo((BerCodec)(c));
      ((BerCodec)(c)).SetCounter(Tag);
      b.WriteChunk(((BerCodec)(c)).ToEncodedBytes(), (c as BerCodec).GetIsPrimary(), (c as BerCodec).GetWrittenCount(), (c as BerCodec).GetUseIndefinite());
    }
    /// <summary>
    /// The public key bit string starts with an unused-bits byte; only zero is accepted, and the
    /// remaining bytes are parsed as a nested encoding.
    /// </summary>
    public override void DecodeFrom(BerCodec b) {
      Array k = default(Array);
      object c = b.CloneReader();
      CheckExactTag((BerCodec)(c));
      AlgorithmIdentifier.DecodeFrom(c as BerCodec);
      PublicKey.DecodeFrom((BerCodec)(c));
      object f = PublicKey.data;
      bool g;
      // An empty key buffer fails here with an index error before the format check runs.
      g = ((byte[])(f))[0] == 0;
      if (!g) {
        throw new CodecException(KeyFormatErrorCode, "Unrecognized public key format.");
      }
      // Drops the unused-bits byte, for example 271 key bytes become a 270-byte nested structure.
      k = new byte[((byte[])(f)).Length - 1];
      ByteHelper.CopyArray(f as byte[], 1, (byte[])(k), 0, ((byte[])(k)).Length);
      object h = new BerCodec((byte[])(k));
      // RSA keys parse as a modulus and exponent sequence; the DSA identifier parses as a single
      // byte-array value; any other algorithm throws code 225.
      g = !StringMatcher.StringEquals<string, string>(AlgorithmIdentifier.Body.text, "1.2.840.113549.1.1.1", '\u000B', '\u001F');
      if (!g) {
        KeyParser = new RsaPublicKeyHandler();
        KeyParser.DecodeFrom(h as BerCodec);
      }
      else {
        g = !StringMatcher.StringEquals<string, string>(AlgorithmIdentifier.Body.text, "1.2.840.10040.4.1", 'ʝ', 'ʉ');
        if (!g) {
          KeyParser = new ByteArrayPacket();
          KeyParser.DecodeFrom((BerCodec)(h));
        }
        else {
          throw new CodecException(KeyFormatErrorCode, "Unrecognized public key format.");
        }
      }
      ((BerCodec)(c)).ConsumeEndOfContents();
    }
    internal static bool GetSystemTimeInfo(ref nsoftware.Sys.Internal.Public.SYSTEMTIME b, char c, short f) {
      return nsoftware.Sys.Internal.Public.RtlLib.GetSystemTime(ref b);
    }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal struct TimeFields {
      internal bool IsValid;
      internal int Index;
      internal long Ticks;
      internal int Offset;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal struct ParsedName {
      internal string Name;
      internal string Value;
      internal bool IsEmpty;
    }
  }
}
