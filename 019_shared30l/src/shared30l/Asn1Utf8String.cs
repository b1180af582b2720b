/*
 * Represents an ASN.1 UTF8String (tag 12) kept as bytes rather than text, so callers do any UTF-8
 * conversion; content is written and read raw and the tag is checked after decoding.
 */
using System;

namespace shared30l {
  /// <summary>
  /// This class implements a UTF 8 String
  /// </summary>
  internal sealed class Asn1Utf8String : Asn1Object {
    internal byte[] Bytes = new byte[0];
    public Asn1Utf8String() {
      this.Tag = 12;
    }
    public Asn1Utf8String(byte[] bytes) {
      this.Tag = 12;
      this.Bytes = bytes;
    }
    public override void Encode(AsnStream stream) {
      stream.WriteRawBytes(this.Bytes, Tag);
    }
    public override void DecodeFrom(AsnStream stream) {
      this.Bytes = stream.ReadContentBytes();
      CheckTagIgnoringClass(stream);
    }
    #region Misc Utilities
    internal static int ReadChars(System.IO.TextReader reader, char[] buffer, int index, int count, int key1, int key2) {
      // Returns how many characters were placed in buffer, which can be fewer than count, and 0 at
      // the end of input.
      int read = reader.Read(buffer, index, count);
      return read;
    }
    internal static void DisposeComponent(System.ComponentModel.Component component, int key1, int key2) {
      component.Dispose();
    }
    #endregion
  }
}
