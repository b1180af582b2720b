/*
 * Represents an ASN.1 INTEGER (tag 2) held in a 32-bit int, written by WriteIntegerValue and read
 * by ReadInt with the tag checked afterwards.
 */
namespace shared30l {
  /// <summary>
  /// This class implements BER Integer
  /// </summary>
  internal class Asn1Int : Asn1Object {
    internal int IntValue;
    public Asn1Int() {
      this.Tag = 2;
    }
    public override void Encode(AsnStream stream) {
      stream.WriteIntegerValue(IntValue, Tag);
    }
    public override void DecodeFrom(AsnStream stream) {
      this.IntValue = stream.ReadInt();
      CheckTagIgnoringClass(stream);
    }
  }
}
