/*
 * Gives a distinct type for a set element; it overrides nothing, so it keeps base tag 5 and
 * raw-content encoding.
 */
namespace shared30l {
  internal class Asn1Set : Asn1Object {
    public Asn1Set() {
    }
  }
}
