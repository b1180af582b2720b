/*
 * Holds an ASN.1 INTEGER (tag 2) as its raw content bytes, which Encode and DecodeFrom write and
 * read without conversion. IsEnabled builds a BigNumber from Value with 1 as the first argument;
 * Value stays null until it is decoded or assigned.
 */
using System;

namespace shared30l {

  /// <summary>
  /// This class implements BER Integer
  /// </summary>
  internal class Asn1BigInteger : Asn1Object {
    internal byte[] Value = null;
    public Asn1BigInteger() {
      base.Tag = 2;
    }
    public BigNumber IsEnabled() {
      BigNumber number = new BigNumber(1, this.Value);
      return number;
    }
    public override void Encode(AsnStream stream) {
      stream.WriteRawBytes(Value, this.Tag);
    }
    public override void DecodeFrom(AsnStream stream) {
      Value = stream.ReadContentBytes();
      CheckTagIgnoringClass(stream);
    }
    #region Misc Utilities
    internal static System.Collections.IEnumerator GetListEnumerator(System.Collections.ArrayList list, int key1, int key2) {
      System.Collections.IEnumerator enumerator = list.GetEnumerator();
      return enumerator;
    }
    internal static double BitsToDouble(long bits, int key1, int key2) {
      // Reinterprets the bit pattern rather than converting the number: 0x3FF0000000000000 gives
      // 1.0.
      double value = BitConverter.Int64BitsToDouble(bits);
      return value;
    }
    #endregion
  }
}
