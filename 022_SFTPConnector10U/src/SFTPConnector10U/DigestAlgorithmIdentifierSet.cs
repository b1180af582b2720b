/*
 * Encodes an ASN.1 SET (tag 49, 0x31) of digest algorithm identifiers. Each child is encoded into
 * a scratch buffer in index order, and the buffer is then finished with this element's tag and
 * written to the caller's writer as one encoded value. The class also carries two small static
 * wrappers over framework calls.
 */
using System;

namespace SFTPConnector10U {

internal sealed class DigestAlgorithmIdentifierSet : AsnConstructedElement {
  public DigestAlgorithmIdentifierSet() {
    this.Tag = 49;
  }

  public override void WriteTo(Asn1Reader writer) {
    object buffer = new Asn1Reader();
    // Any child that is not a DigestAlgorithmIdentifier aborts the whole write with error 222, so
    // nothing from this set reaches the writer.
    for ( int i = 0; i < this.Children.GetCount(); i++ ) {
      bool d = this.Children.GetElementAt(i) is DigestAlgorithmIdentifier;
      if ( !d ) {
        throw new SftpException2(222, "Type validation error in DigestAlgorithmIdentifiers.");
      }
      ((DigestAlgorithmIdentifier)this.Children.GetElementAt(i)).WriteTo(buffer as Asn1Reader);
    }
    (buffer as Asn1Reader).SetOffset(this.Tag);
    writer.WriteEncoded((buffer as Asn1Reader).BuildEncoded());
  }

  /// <summary>
  /// New children of this set are created as DigestAlgorithmIdentifier instances, which matches the
  /// type check in WriteTo.
  /// </summary>
  protected internal override AsnElement CreateChildElement() {
    object child = new DigestAlgorithmIdentifier();
    return child as AsnElement;
  }

  /// <summary>
  /// Returns TimeSpan.FromSeconds; the two key arguments are ignored.
  /// </summary>
  internal static System.TimeSpan ToTimeSpan(double seconds, char key1, int key2) {
    return System.TimeSpan.FromSeconds(seconds);
  }

  internal static bool IsWritable<T0>(T0 stream, char key1, int key2) where T0 : System.IO.Stream {
    return stream.CanWrite;
  }
}
}
