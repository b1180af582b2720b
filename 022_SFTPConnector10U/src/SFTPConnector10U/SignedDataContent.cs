/*
 * ASN.1 SEQUENCE (tag 48) of Version, Digests and Content4, which are encoded and decoded in that
 * fixed order. Writing uses a scratch buffer emitted under this element's tag. Decoding can be
 * resumed across calls. Several static wrappers over framework properties and formatting sit
 * alongside.
 */
using System;

namespace SFTPConnector10U {

internal sealed class SignedDataContent : AsnElement {
  internal PreAuthenticationHelper Version = new PreAuthenticationHelper();
  internal CertificateList Digests = new CertificateList();
  internal AsnUncheckedElement Content4 = new AsnUncheckedElement();
  public SignedDataContent() {
    this.Tag = 48;
  }

  public override void WriteTo(Asn1Reader writer) {
    object buffer = new Asn1Reader();
    Version.WriteTo( (Asn1Reader)buffer );
    Digests.WriteTo(buffer as Asn1Reader);
    Content4.WriteTo(buffer as Asn1Reader);
    (buffer as Asn1Reader).SetOffset(this.Tag);
    writer.WriteEncoded((buffer as Asn1Reader).BuildEncoded());
  }

  /// <summary>
  /// Returns as soon as one field is still incomplete, leaving its offset for the next call. The
  /// end-of-content step runs only once Version, Digests and Content4 are all complete.
  /// </summary>
  protected internal override int DecodeContent(byte[] data, int offset) {
    offset = Version.Decode(data, offset);
    if ( !Version.IsComplete ) {
      return offset;
    }
    offset = Digests.Decode(data, offset);
    if ( !Digests.IsComplete ) {
      return offset;
    }
    offset = Content4.Decode(data, offset);
    if ( !Content4.IsComplete ) {
      return offset;
    }
    offset = DecodeEndOfContent(data, offset);
    return offset;
  }

  internal static void SetIfModifiedSince<T0>(T0 request, System.DateTime since, char key1, char key2) where T0 : System.Net.HttpWebRequest {
    request.IfModifiedSince = since;
  }

  /// <summary>
  /// KeySize is reported in bits.
  /// </summary>
  internal static int GetKeySize<T0>(T0 algorithm, short key1, char key2) where T0 : System.Security.Cryptography.AsymmetricAlgorithm {
    return algorithm.KeySize;
  }

  internal static System.Security.Cryptography.AsymmetricAlgorithm GetPrivateKey<T0>(T0 certificate, short key1, short key2) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2 {
    return certificate.PrivateKey;
  }

  /// <summary>
  /// The value is passed by ref but only read. For example, format "X8" with value 255 gives
  /// "000000FF".
  /// </summary>
  internal static string FormatValue<T0>(ref uint value, T0 format, int key1, int key2) where T0 : class {
    return value.ToString((string)(object)format);
  }
}
}
