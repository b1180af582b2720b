/*
 * Reads and writes one ASN.1 extension entry inside a SEQUENCE: an identifier, an optional BOOLEAN
 * critical flag and a value. Decoding is incremental: each part's ReadFrom returns the new offset.
 * When a part is incomplete, decoding stops and returns how far it got. Whether the flag is
 * present is decided once, by peeking at the byte that follows the identifier.
 */
using System;
using System.Net.Sockets;
using System.Timers;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys;

namespace SmtpOpsu {
internal sealed class ExtensionSequence : AsnElement {
  internal AsnBase Identifier;
  internal AsnElement CriticalFlag;
  internal KeyFrame Value;
  /// <summary>
  /// Records that the critical-flag check has already run, so later Decode calls reuse the first
  /// decision.
  /// </summary>
  private ContentTypeEncoder.FlagHolder criticalChecked;

  public ExtensionSequence() : base () {
    criticalChecked = new ContentTypeEncoder.FlagHolder();
    Identifier = new AsnBase();
    CriticalFlag = new AsnElement();
    Value = new KeyFrame();
    criticalChecked.IsSet = false;
    base.ActualTag = 48;
    CriticalFlag.SetTag(1);
  }

  public override void Encode(Asn1Codec data) {
    Asn1Codec vData = new Asn1Codec();
    Identifier.Encode(vData);
      // The flag is written only when it is marked present, which happens when decoding found it.
      if (CriticalFlag.IsAllowEmpty()) {
        CriticalFlag.Encode(vData);
      }
    Value.Encode(vData);
    vData.SetIdentifier(ExpectedTag);
    data.WriteEncoded(vData.BuildEncoding());
  }
#pragma warning disable
  protected internal override int Decode(byte[] data, int count) {

    count = Identifier.ReadFrom(data, count);
    if (!Identifier.IsComplete) {
      return count;
    }
    if (!criticalChecked.IsSet) {
      // With no byte left after the identifier, the check waits for a later call instead of
      // reading past the end of the array.
      if (count >= data.Length) {
        return count;
      }
      CheckCriticalFlag(data, count);
    }

    if (CriticalFlag.IsAllowEmpty()) {
      count = CriticalFlag.ReadFrom(data, count);
      if (!CriticalFlag.IsComplete) {
        return count;
      }
    }
    count = Value.ReadFrom(data, count);
    if (!Value.IsComplete) {
      return count;
    }

    count = this.SkipEndOfContent(data, count);

    return count;
  }

  private void CheckCriticalFlag(byte[] data, int count) {
    // Byte 1 matches the BOOLEAN tag set on CriticalFlag in the constructor. Any other byte means
    // the flag is absent and the value starts right away.
    if (ReadByte(data, count) == 1) {
      CriticalFlag.SetAllowEmpty(true);
    }
    else {
      CriticalFlag.SetAllowEmpty(false);
    }
    criticalChecked.IsSet = true;
  }

  /// <summary>
  /// Pass-through to CertMgrLib.GetTrustStatus; key1 and key2 are ignored.
  /// </summary>
  internal static CERT_TRUST_STATUS QueryTrustStatus(IntPtr certContext, short key1, char key2) {
    return CertMgrLib.GetTrustStatus(certContext);
  }
#pragma warning restore
}
}
