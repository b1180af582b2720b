/*
 * Represents an ASN.1 OBJECT IDENTIFIER (tag 6) kept as a string in Oid; the stream's OID writer
 * and reader move between that string and the encoding, and decoding checks the tag.
 */
using System;

namespace shared30l
{

	/// <summary>
	/// This class implements an ASN Object Identifier
	/// </summary>
  internal class Asn1ObjectIdentifier : Asn1Object
  {
    internal string Oid;
    public Asn1ObjectIdentifier()
    {
      this.Tag = 6;
    }
    public override void Encode(AsnStream stream)
    {
      stream.WriteObjectIdentifierTagged(Oid, Tag);
    }
    public override void DecodeFrom(AsnStream stream)
    {
      Oid = stream.ReadOidString();
      CheckTagIgnoringClass(stream);
    }
	}
}
