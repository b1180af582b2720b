/*
 * Holds raw content bytes under tag 4 by default. Decoding reads the content and checks the tag,
 * while Encode only calls SetDefiniteMode(false) on the stream. Its utility region wraps date
 * parsing, finishing an asynchronous web request and disposing a stream.
 */
using System;
using System.Security.Cryptography;
using System.Net;
using System.IO;
namespace shared30l {
  /// <summary>
  /// This class implements raw ASN content
  /// </summary>
  internal sealed class Asn1Raw : Asn1Object
  {
    internal byte[] Bytes = new byte[0];
    public Asn1Raw()
    {
      Tag = 4;
    }
    public Asn1Raw(byte[] bytes)
    {
      Tag = 4;
      this.Bytes = bytes;
    }
    public override void Encode(AsnStream stream)
    {
      stream.SetDefiniteMode(false);
    }
    public override void DecodeFrom(AsnStream stream)
    {
      this.Bytes = stream.ReadContentBytes();
      CheckTagIgnoringClass(stream);
    }
    #region Misc Utilities
    internal static System.DateTime ParseDateTime(string text, int key1, int key2) {
      // DateTime.Parse uses the current culture and throws FormatException on text it cannot read.
      System.DateTime value = DateTime.Parse(text);
      return value;
    }
    internal static System.Net.WebResponse GetResponseEnd(System.Net.WebRequest request, System.IAsyncResult result, int key1, int key2) {
      // EndGetResponse blocks until the response arrives and needs the IAsyncResult from
      // BeginGetResponse on the same request.
      System.Net.WebResponse response = request.EndGetResponse(result);
      return response;
    }
    internal static void DisposeStream(System.IO.Stream stream, int key1, int key2) {
      stream.Dispose();
    }
    #endregion
  }
}
