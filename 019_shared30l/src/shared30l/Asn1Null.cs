/*
 * Represents ASN.1 NULL (tag 5): Encode writes only through WriteLengthPrefix with no content of
 * its own, and DecodeFrom reads through ReadNull and then checks the tag.
 */
namespace shared30l {
  /// <summary>
  /// This class implements ASN Null
  /// </summary>
  internal sealed class Asn1Null : Asn1Object {
    public Asn1Null() {
      this.Tag = 5;
    }
    public override void Encode(AsnStream stream) {
      stream.WriteLengthPrefix(Tag);
    }
    public override void DecodeFrom(AsnStream stream) {
      stream.ReadNull();
      CheckTagIgnoringClass(stream);
    }
    #region Misc Utilities
    internal static bool ReadNode(System.Xml.XmlReader reader, int key1, int key2) {
      bool read = reader.Read();
      return read;
    }
    #endregion
  }
}
