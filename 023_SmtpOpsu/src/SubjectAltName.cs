/*
 * Reads and writes one ASN.1 general-name entry, keeping its value in Text and the low four bits
 * of its tag in TagNumber. Encode turns Text back into bytes for tag numbers 1, 2, 6 and 7; for
 * tag 7 it converts from dotted IPv4 form. ReadFrom chooses a frame type from the tag number,
 * reads that frame, and then fills Text from the frame's content.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Timers;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys;

namespace SmtpOpsu {
internal sealed class SubjectAltName : AsnElement {
  internal string Text = "";
  internal int TagNumber = 0;

  public SubjectAltName() : base () {
    base.ActualTag = 160;
  }

  public override void Encode(Asn1Codec data) {
    Asn1Codec vData = new Asn1Codec();
    vData.SetIdentifier(ExpectedTag);
    // For example, ExpectedTag 130 (0x82) gives tag number 2, which is written as encoded text.
    // Tag number 0 falls to the default case and is rejected.
    TagNumber = ExpectedTag & 15;
    switch ((ExpectedTag & 15)) {
      case 1:
      case 2:
      case 6:
        vData.WriteRaw(CertificateCodec.EncodeDefault(Text));
        break;
      case 7:
        string[] octets = CertificateCodec.SplitTextSimple(Text, ".");
        if (octets.Length != 4) {
          throw new SmtpException(Text + " not supported");
        }
        byte[] vIP = new byte[4];
        vIP[0] = (byte)(ParameterSequence.ParseInt<string>(octets[0], 367, 359) & 0xFF);
        vIP[1] = (byte)(ParameterSequence.ParseInt<string>(octets[1], 341, 349) & 0xFF);
        vIP[2] = (byte)(ParameterSequence.ParseInt<string>(octets[2], 838, 846) & 0xFF);
        vIP[3] = (byte)(ParameterSequence.ParseInt<string>(octets[3], 544, 552) & 0xFF);
        vData.WriteRaw(vIP);
        break;
      default:
        throw new SmtpException("SubjectAltName:" + Convert.ToString(ExpectedTag) + " not supported.");
    }

    data.WriteEncoded(vData.BuildEncoding());
  }

#pragma warning disable
  public override int ReadFrom(byte[] data, int count) {

    if (count >= data.Length) {
      return count;
    }
    // Saved so that an incomplete entry reports no progress and can be read again from its first
    // byte.
    int startCount = count;
    AsnElement tempObj = null;
    int newTagType = ReadByte(data, count) & 15;
    TagNumber = newTagType;
    switch (newTagType) {
      case 0:  // other name
        tempObj = new OtherName();
        break;
      case 1:  // rfc822name
        tempObj = new BufferFrame();
        break;
      case 2:  // DNSName
        tempObj = new BufferFrame();
        break;
      case 6:  // URI
        tempObj = new BufferFrame();
        break;
      case 7:  // IP Address
      default:  // other kinds are read as raw bytes
        tempObj = new KeyFrame();
        break;
    }
    // Rebuilt as a context-specific primitive tag. For example, a first byte of 0xA0 (160) gives
    // tag number 0 and ExpectedTag 128.
    ExpectedTag = newTagType | 128;

    tempObj.SetTag(ReadByte(data, count));
    count = tempObj.ReadFrom(data, count);

    if (!tempObj.IsComplete) {
      return startCount;
    }
    // Text is taken from the wrapped content only when ActualTag is 128 and the nested identifier
    // matches. It runs up to the first zero byte, so the bytes 'a','b',0 stop the loop at index 2
    // and decode the first two bytes.
    if (this.ActualTag == 128 && NodeLocation.MatchesText<string, string>(((OtherName)tempObj).ObjectId.Oid, "1.3.6.1.4.1.311.20.2.3", 457, '\u01F6')) {
      byte[] OID = ((OtherName)tempObj).Content.Wrapped.Content;
      int index = 0;
      for (index = 0; index < OID.Length && OID[index] != 0 ; index++) {
      }
      Text = CertificateCodec.DecodeRangeDefault(OID, 0, index);
    }
    else {
      if (newTagType == 7) {
        if (tempObj.Content.Length != 4) {
          throw new SmtpException(446, "Error decoding.");
        }
        Text = (Convert.ToString(tempObj.Content[0] & 0xFF) + "." + Convert.ToString(tempObj.Content[1] & 0xFF) + "." + Convert.ToString(tempObj.Content[2] & 0xFF) + "." + Convert.ToString(tempObj.Content[3] & 0xFF));
      }
      else {
        Text = CertificateCodec.DecodeDefault(tempObj.Content);
      }
    }

    // Copied from the inner frame, so this entry reports the constructed and tagged form that was
    // actually read.
    IsConstructed = tempObj.IsConstructed;
    IsTagged = tempObj.IsTagged;

    count = this.SkipEndOfContent(data, count);
    return count;
  }

  /// <summary>
  /// Sets FeedbackSize on any SymmetricAlgorithm; key1 and key2 are ignored.
  /// </summary>
  internal static void SetFeedbackSize<T0>(T0 algorithm, int feedbackSize, int key1, int key2) where T0 : SymmetricAlgorithm {
    algorithm.FeedbackSize = feedbackSize;
  }
#pragma warning restore
}
}
