using System;

namespace FenreNix {
  internal sealed class SignerInfoHandler : AsnElement {
    internal ContentWrapper ContentWrapper = new ContentWrapper(160);
    internal NativeHelpers Version = new NativeHelpers();
    internal OptionalPartCodec Digest = new OptionalPartCodec();
    internal CipherParamsCodec CertificateHandler = new CipherParamsCodec();
    internal StreamHandler SignerHandler = new StreamHandler();
    internal CipherParamsCodec TimestampHandler = new CipherParamsCodec();
    internal PublicKeyInfoHandler PublicKeyHandler = new PublicKeyInfoHandler();
    internal UncheckedTagDecoder FirstFlag = new UncheckedTagDecoder();
    internal UncheckedTagDecoder SecondFlag = new UncheckedTagDecoder();
    internal UncheckedTagDecoder ThirdFlag = new UncheckedTagDecoder();
    // The names its callers use for the parts of the certificate body.
    internal ContentWrapper O { get { return ContentWrapper; } }
    internal ContentWrapper VersionTag { get { return ContentWrapper; } }
    internal NativeHelpers w { get { return Version; } }
    internal NativeHelpers SerialNumber { get { return Version; } }
    internal OptionalPartCodec SignatureAlgorithm { get { return Digest; } }
    internal OptionalPartCodec j { get { return Digest; } }
    internal CipherParamsCodec a { get { return TimestampHandler; } set { TimestampHandler = value; } }
    internal CipherParamsCodec Issuer { get { return CertificateHandler; } }
    internal StreamHandler K { get { return SignerHandler; } }
    internal StreamHandler ValidityPeriod { get { return SignerHandler; } }
    internal CipherParamsCodec k { get { return CertificateHandler; } }
    internal CipherParamsCodec Subject { get { return TimestampHandler; } }
    internal PublicKeyInfoHandler E { get { return PublicKeyHandler; } }
    internal PublicKeyInfoHandler PublicKeyInfo { get { return PublicKeyHandler; } }
    internal UncheckedTagDecoder v { get { return ThirdFlag; } }
    internal UncheckedTagDecoder Extensions { get { return ThirdFlag; } }
    /// <summary>
    /// The trailing parts start absent and become present only when decoded or explicitly marked.
    /// </summary>
    public SignerInfoHandler() {
      Tag = 48;
      FirstFlag.SetTag(161);
      SecondFlag.SetTag(162);
      ThirdFlag.SetTag(163);
      FirstFlag.SetDefiniteLength(false);
      SecondFlag.SetDefiniteLength(false);
      ThirdFlag.SetDefiniteLength(false);
      ContentWrapper.Inner = new ThreadSignaling();
    }
    public override void EncodeTo(BerCodec b) {
      object c = new BerCodec();
      bool f = !ContentWrapper.DefiniteLength;
      if (!f) {
        ContentWrapper.EncodeTo(c as BerCodec);
      }
      Version.EncodeTo(c as BerCodec);
      Digest.EncodeTo((BerCodec)(c));
      CertificateHandler.EncodeTo(c as BerCodec);
      SignerHandler.EncodeTo(c as BerCodec);
      TimestampHandler.EncodeTo((BerCodec)(c));
      PublicKeyHandler.EncodeTo(c as BerCodec);
      (c as BerCodec).SetCounter(Tag);
      // Tags are set again before writing so a tag changed elsewhere cannot alter the output
      // order.
      f = !FirstFlag.IsDefiniteLength();
      if (!f) {
        FirstFlag.SetTag(161);
        FirstFlag.EncodeTo(c as BerCodec);
      }
      f = !SecondFlag.IsDefiniteLength();
      if (!f) {
        SecondFlag.SetTag(162);
        SecondFlag.EncodeTo(c as BerCodec);
      }
      f = !ThirdFlag.IsDefiniteLength();
      if (!f) {
        ThirdFlag.SetTag(163);
        ThirdFlag.EncodeTo((BerCodec)(c));
      }
      b.WriteChunk((c as BerCodec).ToEncodedBytes(), ((BerCodec)(c)).GetIsPrimary(), (c as BerCodec).GetWrittenCount(), ((BerCodec)(c)).GetUseIndefinite());
    }
    /// <summary>
    /// Each optional tagged part is recognised by peeking its tag byte; a missing part leaves the
    /// flag as not present so it is skipped on encoding.
    /// </summary>
    public override void DecodeFrom(BerCodec b) {
      object c = b.CloneReader();
      CheckExactTag((BerCodec)(c));
      // A leading [0] (160) block is optional; without it the wrapper is marked absent so encoding
      // omits it.
      bool f = !((c as BerCodec).TryReadByte() == 160);
      if (!f) {
        ContentWrapper.DecodeFrom(c as BerCodec);
      }
      else {
        ContentWrapper.SetDefiniteLength(false);
      }
      Version.DecodeFrom(c as BerCodec);
      Digest.DecodeFrom(c as BerCodec);
      CertificateHandler.DecodeFrom((BerCodec)(c));
      SignerHandler.DecodeFrom(c as BerCodec);
      TimestampHandler.DecodeFrom(c as BerCodec);
      PublicKeyHandler.DecodeFrom((BerCodec)(c));
      // The three trailing parts must appear in tag order 161, 162, 163; a part out of that order
      // is left for end-of-contents handling.
      f = !((c as BerCodec).TryReadByte() == 161);
      if (!f) {
        FirstFlag.SetDefiniteLength(true);
        FirstFlag.DecodeFrom(c as BerCodec);
      }
      f = !((c as BerCodec).TryReadByte() == 162);
      if (!f) {
        SecondFlag.SetDefiniteLength(true);
        SecondFlag.DecodeFrom((BerCodec)(c));
      }
      f = !(((BerCodec)(c)).TryReadByte() == 163);
      if (!f) {
        ThirdFlag.SetDefiniteLength(true);
        ThirdFlag.DecodeFrom(c as BerCodec);
      }
      ((BerCodec)(c)).ConsumeEndOfContents();
    }
    internal static string NormalizeText<T0>(T0 b, short c, int f) where T0 : class
       {
      // The operation is chosen by c xor f minus 90: 0 lowercases, 1 trims, anything else returns
      // null.
      switch ((c ^ f) - 90) {
        case 0:
          return ((string)(object)b).ToLower();
        case 1:
          return ((string)(object)b).Trim();
        default:
          return null;
      }
    }
    internal static long SeekStreamPosition<T0>(T0 b, long c, System.IO.SeekOrigin f, char g, int h) where T0 : System.IO.Stream
       {
      return b.Seek(c, f);
    }
    internal static int GetMaxCharByteCount<T0>(T0 b, int c, int f, int g) where T0 : System.Text.Encoding
       {
      return b.GetMaxCharCount(c);
    }
    internal static System.IO.DirectoryInfo CreateDirectoryInfo<T0>(T0 b, short c, char f) where T0 : class
       {
      return System.IO.Directory.CreateDirectory((string)(object)b);
    }
    internal static IntPtr GetChainContextHandle(IntPtr b, int c, int f) {
      return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainContext(b);
    }
    internal static byte[] ReadFileBytes<T0>(T0 b, int c, short f) where T0 : class
       {
      return System.IO.File.ReadAllBytes((string)(object)b);
    }
    internal sealed class UintBuffer {
      internal uint[] Values;
      internal int Length;
      internal UintBuffer() {
      }
    }
  }
}
