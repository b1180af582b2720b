/*
 * Encodes a list of ExtensionSequence frames inside one ASN.1 SEQUENCE (tag 48). While decoding,
 * it tells the base FrameStream to create ExtensionSequence objects for the list items.
 */
using System;
using System.Net.Sockets;
using System.Timers;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys;

namespace SmtpOpsu {
internal sealed class ExtensionListEncoder : FrameStream {
  public ExtensionListEncoder() : base () {
    base.ExpectedTag = 48;
  }

#pragma warning disable
  public override void Encode(Asn1Codec data) {
    Asn1Codec vData = new Asn1Codec();
    int i;
    for (i = 0; i < Frames.GetSize(); i++) {
      // A frame of any other type stops encoding with error 222 before the outer SEQUENCE is
      // written to data.
      if (!(Frames.ItemAt(i) is ExtensionSequence)) {
        throw new SmtpException(222, "Type validation error in Extensions.");
      }
      ((ExtensionSequence)Frames.ItemAt(i)).Encode(vData);
    }
    vData.SetIdentifier(ExpectedTag);
    data.WriteEncoded(vData.BuildEncoding());
  }

  protected internal override AsnElement CreateFrame() {
    AsnElement result = new ExtensionSequence();
    return result;
  }
}
}
