/*
 * ASN.1 SEQUENCE (tag 48) made of three fields that are always written and read in the same order:
 * SignedData, Certificates, SignerInfos. Writing encodes them into a scratch buffer and emits the
 * result under this element's tag. Decoding goes through them one by one and can be resumed on a
 * later call. Two static wrappers over System.Web and regex calls come along.
 */
namespace SFTPConnector10U {
internal sealed class ExtendedCertificateData : AsnElement {
  internal SignedDataContent SignedData = new SignedDataContent();
  internal TypeHelpers Certificates = new TypeHelpers();
  internal AsnBitStringElement SignerInfos = new AsnBitStringElement();
  public ExtendedCertificateData() {
    this.Tag = 48;
  }

  public override void WriteTo(Asn1Reader writer) {
    object buffer = new Asn1Reader();
    SignedData.WriteTo(buffer as Asn1Reader);
    Certificates.WriteTo(buffer as Asn1Reader);
    this.SignerInfos.WriteTo((Asn1Reader)buffer);
    (buffer as Asn1Reader).SetOffset(this.Tag);
    writer.WriteEncoded((buffer as Asn1Reader).BuildEncoded());
  }

  /// <summary>
  /// Stops at the first field that is still incomplete and returns its offset, so a later call
  /// continues from that field. DecodeEndOfContent runs only after all three fields are complete.
  /// </summary>
  protected internal override int DecodeContent(byte[] data, int offset) {
    offset = SignedData.Decode(data, offset);
    if ( !SignedData.IsComplete ) {
      return offset;
    }
    offset = Certificates.Decode(data, offset);
    if ( !Certificates.IsComplete ) {
      return offset;
    }
    offset = this.SignerInfos.Decode(data, offset);
    if ( !this.SignerInfos.IsComplete ) {
      return offset;
    }
    offset = DecodeEndOfContent(data, offset);
    return offset;
  }

  internal static System.Web.HttpContext GetHttpContext(int key1, short key2) {
    return System.Web.HttpContext.Current;
  }

  /// <summary>
  /// The replacement argument is cast to string, so it must be a string or null at run time.
  /// </summary>
  internal static string GetResult<T0, T1>(T1 match, T0 replacement, int key1, short key2) where T0 : class where T1 : System.Text.RegularExpressions.Match {
    return match.Result((string)(object)replacement);
  }
}
}
