/*
 * Decodes and encodes an ASN.1 SEQUENCE that holds an object identifier and a content tagged 160.
 * The type of that content depends on the identifier. Two identifiers are recognised; for any
 * other, Content is not parsed. Static pass-throughs to Environment.OSVersion,
 * NSSystem.FormatMessage and TimeSpan.Ticks ignore their extra integer arguments.
 */
using System;
using System.Net.Sockets;
using System.Timers;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys;

namespace SmtpOpsu {
internal sealed class OtherName : AsnElement {
  internal AsnBase ObjectId = new AsnBase();
  internal OptionalTaggedValue Content = new OptionalTaggedValue(160);

  public OtherName() : base () {
    base.ActualTag = 48;
  }

  public override void Encode(Asn1Codec data) {
    Asn1Codec vData = new Asn1Codec();
    ObjectId.Encode(vData);
    Content.Encode(vData);
    vData.SetIdentifier(ExpectedTag);
    data.WriteEncoded(vData.BuildEncoding());
  }

#pragma warning disable
  protected internal override int Decode(byte[] data, int count) {
    count = ObjectId.ReadFrom(data, count);
    if (!ObjectId.IsComplete) {
      return count;
    }
    object valueElement;
    valueElement = null;

    // For this identifier the tagged content is parsed as a HeaderFrame. The other recognised
    // identifier uses a KeyFrame. If the content is incomplete, the offset reached so far is
    // returned.
    if (NodeLocation.MatchesText<string, string>(ObjectId.Oid, "1.3.6.1.4.1.311.20.2.3", 740, '\u02DB')) {
      count = Content.ParseWithField(data, count, new HeaderFrame());
      if (!Content.IsComplete) {
        return count;
      }
    } 
    else if (NodeLocation.MatchesText<string, string>(ObjectId.Oid, "1.3.6.1.4.1.311.25.1", 676, '\u029B')) {
      count = Content.ParseWithField(data, count, new KeyFrame());
      if (!Content.IsComplete) {
        return count;
      }
    }
    else {
      valueElement = new SmtpException(224, "Unrecognized Content-Type object identifier " + ObjectId.Oid);
    }
    // Reached after a recognised content has been read completely, or straight away for an
    // unrecognised identifier, where no content parsing is done.
    count = this.SkipEndOfContent(data, count);
    return count;
  }

  internal static OperatingSystem GetOperatingSystem(int key1, short key2) {
    return Environment.OSVersion;
  }

  internal static string FormatErrorMessage(int errorCode, int key1, short key2) {
    return NSSystem.FormatMessage(errorCode);
  }

  internal static long GetTimeSpanTicks(ref TimeSpan span, int key1, short key2) {
    return span.Ticks;
  }
#pragma warning restore
}
}
