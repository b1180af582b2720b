/*
 * Represents an ASN.1 BIT STRING (tag 3) whose Bytes go through the stream's bit-string writer and
 * reader, not the raw content path, with the tag checked after decoding; Bytes is empty, not null,
 * until set.
 */
using System;

namespace shared30l
{

	/// <summary>
	/// This class implements a Bit String
	/// </summary>
  internal sealed class Asn1BitString : Asn1Object
  {
    internal byte[] Bytes = new byte[0];
    public Asn1BitString()
    {
      this.Tag = 3;
    }
    public Asn1BitString(byte[] bytes)
    {
      this.Tag = 3;
      this.Bytes = bytes;
    }
    public override void Encode(AsnStream stream)
    {
      stream.WriteBitStringBytes(this.Bytes, Tag);
    }
    public override void DecodeFrom(AsnStream stream)
    {
      this.Bytes = stream.ReadBitString();
      CheckTagIgnoringClass(stream);
    }
	}
}
