using System;

namespace FenreNix {
  internal sealed class SignerInfoHandler : AsnElement {
    internal ContentWrapper VersionTag = new ContentWrapper(160);
    internal NativeHelpers SerialNumber = new NativeHelpers();
    internal OptionalPartCodec SignatureAlgorithm = new OptionalPartCodec();
    internal CipherParamsCodec Issuer = new CipherParamsCodec();
    internal StreamHandler ValidityPeriod = new StreamHandler();
    internal CipherParamsCodec Subject = new CipherParamsCodec();
    internal PublicKeyInfoHandler PublicKeyInfo = new PublicKeyInfoHandler();
    internal UncheckedTagDecoder IssuerUniqueId = new UncheckedTagDecoder();
    internal UncheckedTagDecoder SubjectUniqueId = new UncheckedTagDecoder();
    internal UncheckedTagDecoder Extensions = new UncheckedTagDecoder();
    /// <summary>
    /// The trailing parts start absent and become present only when decoded or explicitly marked.
    /// </summary>
    public SignerInfoHandler() {
      Tag = 48;
      IssuerUniqueId.SetTag(161);
      SubjectUniqueId.SetTag(162);
      Extensions.SetTag(163);
      IssuerUniqueId.SetDefiniteLength(false);
      SubjectUniqueId.SetDefiniteLength(false);
      Extensions.SetDefiniteLength(false);
      VersionTag.Inner = new ThreadSignaling();
    }
    public override void EncodeTo(BerCodec b) {
      object writer = new BerCodec();
      bool absent = !VersionTag.DefiniteLength;
      if (!absent) {
        VersionTag.EncodeTo(writer as BerCodec);
      }
      SerialNumber.EncodeTo(writer as BerCodec);
      SignatureAlgorithm.EncodeTo((BerCodec)(writer));
      Issuer.EncodeTo(writer as BerCodec);
      ValidityPeriod.EncodeTo(writer as BerCodec);
      Subject.EncodeTo((BerCodec)(writer));
      PublicKeyInfo.EncodeTo(writer as BerCodec);
      (writer as BerCodec).SetCounter(Tag);
      // Tags are set again before writing so a tag changed elsewhere cannot alter the output
      // order.
      absent = !IssuerUniqueId.IsDefiniteLength();
      if (!absent) {
        IssuerUniqueId.SetTag(161);
        IssuerUniqueId.EncodeTo(writer as BerCodec);
      }
      absent = !SubjectUniqueId.IsDefiniteLength();
      if (!absent) {
        SubjectUniqueId.SetTag(162);
        SubjectUniqueId.EncodeTo(writer as BerCodec);
      }
      absent = !Extensions.IsDefiniteLength();
      if (!absent) {
        Extensions.SetTag(163);
        Extensions.EncodeTo((BerCodec)(writer));
      }
      b.WriteChunk((writer as BerCodec).ToEncodedBytes(), ((BerCodec)(writer)).GetIsPrimary(), (writer as BerCodec).GetWrittenCount(), ((BerCodec)(writer)).GetUseIndefinite());
    }
    /// <summary>
    /// Each optional tagged part is recognised by peeking its tag byte; a missing part leaves the
    /// flag as not present so it is skipped on encoding.
    /// </summary>
    public override void DecodeFrom(BerCodec b) {
      object reader = b.CloneReader();
      CheckExactTag((BerCodec)(reader));
      // A leading [0] (160) block is optional; without it the wrapper is marked absent so encoding
      // omits it.
      bool absent = !((reader as BerCodec).TryReadByte() == 160);
      if (!absent) {
        VersionTag.DecodeFrom(reader as BerCodec);
      }
      else {
        VersionTag.SetDefiniteLength(false);
      }
      SerialNumber.DecodeFrom(reader as BerCodec);
      SignatureAlgorithm.DecodeFrom(reader as BerCodec);
      Issuer.DecodeFrom((BerCodec)(reader));
      ValidityPeriod.DecodeFrom(reader as BerCodec);
      Subject.DecodeFrom(reader as BerCodec);
      PublicKeyInfo.DecodeFrom((BerCodec)(reader));
      // The three trailing parts must appear in tag order 161, 162, 163; a part out of that order
      // is left for end-of-contents handling.
      absent = !((reader as BerCodec).TryReadByte() == 161);
      if (!absent) {
        IssuerUniqueId.SetDefiniteLength(true);
        IssuerUniqueId.DecodeFrom(reader as BerCodec);
      }
      absent = !((reader as BerCodec).TryReadByte() == 162);
      if (!absent) {
        SubjectUniqueId.SetDefiniteLength(true);
        SubjectUniqueId.DecodeFrom((BerCodec)(reader));
      }
      absent = !(((BerCodec)(reader)).TryReadByte() == 163);
      if (!absent) {
        Extensions.SetDefiniteLength(true);
        Extensions.DecodeFrom(reader as BerCodec);
      }
      ((BerCodec)(reader)).ConsumeEndOfContents();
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
