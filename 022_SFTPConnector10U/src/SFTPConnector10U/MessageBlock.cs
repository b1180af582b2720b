/*
 * Holds a nonce, sequence number, body, flags and signature as public fields, and Serialize
 * flattens them into one byte array. Each byte array is written as a 32-bit length followed by its
 * bytes.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MelmeTro;
using SFTPConnector10U;
using ExtendedPacketBuffer = QuadeRix.ExtendedPacketBuffer;

namespace SFTPConnector10U {
  internal sealed class MessageBlock  {

    public byte[] Nonce = null;
    public int Sequence = 0;
    public byte[] Body = null;
    public int Flags = 0;
    public byte[] Signature = null;

    public MessageBlock() {
    }

    /// <summary>
    /// The output order is Sequence, nonce length and nonce, Flags, body length and body, then
    /// signature length and signature. A reader must take the fields back in this same order.
    /// </summary>
    public byte[] Serialize() {
      ExtendedPacketBuffer buffer = new ExtendedPacketBuffer();
      buffer.WriteUInt32(Sequence);
      // A null array and an empty one both give length 0 and write no bytes, so the output cannot
      // tell them apart.
      int nonceLength = Nonce == null ? 0 : Nonce.Length;
      buffer.WriteUInt32(nonceLength);
      if (nonceLength > 0) {
        buffer.WriteAll(Nonce);
      }
      buffer.WriteUInt32(Flags);
      int bodyLength = Body == null ? 0 : Body.Length;
      buffer.WriteUInt32(bodyLength);
      if (bodyLength > 0) {
        buffer.WriteAll(Body);
      }
      int signatureLength = Signature == null ? 0 : Signature.Length;
      buffer.WriteUInt32(signatureLength);
      if (signatureLength > 0) {
        buffer.WriteAll(Signature);
      }
      var result = buffer.ToArray();
      return (byte[])result;
    }

    internal static bool MatchesPattern<T0, T1>(T1 pattern, T0 input, char first, char second) where T0 : class where T1 : System.Text.RegularExpressions.Regex {
      // Input is passed through `as string`, so any object that is not a string reaches IsMatch as
      // null.
      return pattern.IsMatch(input as string);
    }

    internal static string[] GetKeys<T0>(T0 collection, char first, char second) where T0 : System.Collections.Specialized.NameValueCollection {
      return collection.AllKeys;
    }

    internal static byte[] GetCertificateBytes<T0>(T0 certificate, short first, int second) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate {
      return certificate.GetRawCertData();
    }
  }
}
