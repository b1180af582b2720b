/*
 * Encodes and decodes an extension as a SEQUENCE of an object identifier, an optional BOOLEAN
 * critical flag and an octet-string value. Decoding can resume: each call advances through the
 * parts in order and returns early when a part is incomplete. Whether the critical flag is present
 * is decided once, by peeking at its tag.
 */
namespace QuadeRix
{
  internal sealed class Extension : BerElement
  {
    internal ObjectIdentifierDecoder Identifier = new ObjectIdentifierDecoder();
    internal BerElement Critical = new BerElement();
    internal OctetString2 Value = new OctetString2();
    /// <summary>
    /// Keeps the presence decision for Critical across resumed calls, so the tag peek happens only
    /// once.
    /// </summary>
    private bool criticalChecked = false;

    public Extension()
    {
      this.tag = 48;
      // Tag 1 is the universal BOOLEAN identifier, the byte CheckCritical compares against.
      this.Critical.SetTag(1);
    }

    public override void WriteTo(BerCodec encB)
    {
      BerCodec berCodec = new BerCodec();
      this.Identifier.WriteTo(berCodec);
      // For Critical, IsLengthKnown acts as a presence flag, so an absent flag is left out of the
      // output.
      if (this.Critical.IsLengthKnown())
      {
        this.Critical.WriteTo(berCodec);
      }
      this.Value.WriteTo(berCodec);
      berCodec.SetDepth(this.tag);
      encB.WriteEncodedValue(berCodec.BuildEncodedValue());
    }

    protected internal override int DecodeContent(byte[] b, int ofs)
    {
      ofs = this.Identifier.Decode(b, ofs);
      if (!this.Identifier.finished)
      {
        return ofs;
      }
      if (!this.criticalChecked)
      {
        // Out of bytes after the identifier, so return and peek on a later call.
        if (ofs >= b.Length)
        {
          return ofs;
        }
        this.CheckCritical(b, ofs);
      }
      if (this.Critical.IsLengthKnown())
      {
        ofs = this.Critical.Decode(b, ofs);
        if (!this.Critical.finished)
        {
          return ofs;
        }
      }
      ofs = this.Value.Decode(b, ofs);
      if (!this.Value.finished)
      {
        return ofs;
      }
      ofs = this.SkipEndOfContents(b, ofs);
      return ofs;
    }

    private void CheckCritical(byte[] b, int ofs)
    {
      // Example: a next byte of 4 (OCTET STRING) marks Critical absent, so Value decodes from this
      // same offset.
      if ((int) this.ReadByte(b, ofs) == 1)
      {
        this.Critical.SetLengthKnown(true);
      }
      else
      {
        this.Critical.SetLengthKnown(false);
      }
      this.criticalChecked = true;
    }
  }
}
