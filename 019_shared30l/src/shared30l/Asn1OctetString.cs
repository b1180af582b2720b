/*
 * Represents an ASN.1 OCTET STRING (tag 4) whose Bytes are written and read as raw content, with
 * the tag checked after decoding. Its utility region wraps framework calls for number parsing,
 * setting an HTTP Referer, queuing thread-pool work and fetching a certificate handle's DER bytes.
 */
using System;

namespace shared30l {
  /// <summary>
  /// This class implements an Octet String
  /// </summary>
  internal class Asn1OctetString : Asn1Object {
    internal byte[] Bytes = new byte[0];
    public Asn1OctetString() {
      Tag = 4;
    }
    public Asn1OctetString(byte[] bytes) {
      Tag = 4;
      Bytes = bytes;
    }
    public override void Encode(AsnStream stream) {
      stream.WriteRawBytes(this.Bytes, Tag);
    }
    public override void DecodeFrom(AsnStream stream) {
      this.Bytes = stream.ReadContentBytes();
      CheckTagIgnoringClass(stream);
    }
    #region Misc Utilities
    internal static int ParseInt(string text, System.Globalization.NumberStyles styles, int key1, int key2) {
      // int.Parse throws FormatException on text the given styles do not accept and
      // OverflowException outside the int range; ParseLong does the same for long.
      int value = int.Parse(text, styles);
      return value;
    }
    internal static long ParseLong(string text, System.Globalization.NumberStyles styles, int key1, int key2) {
      long value = Int64.Parse(text, styles);
      return value;
    }
    internal static void SetReferer(System.Net.HttpWebRequest request, string referer, int key1, int key2) {
      request.Referer = referer;
    }
    internal static bool QueueWorkItem(System.Threading.WaitCallback callback, object state, int key1, int key2) {
      // Returns whether the item was queued; callback later runs on a pool thread with state as
      // its argument.
      bool queued = System.Threading.ThreadPool.QueueUserWorkItem(callback, state);
      return queued;
    }
    internal static byte[] GetDerEncoded(System.IntPtr handle, int key1, int key2) {
      byte[] encoded = nsoftware.Sys.Internal.Public.CertLib.GetDEREncoded(handle);
      return encoded;
    }
    #endregion
  }
}
