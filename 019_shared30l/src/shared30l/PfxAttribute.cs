/*
 * Encodes and decodes a two-part ASN.1 SEQUENCE of a ValueHelpers header followed by an
 * AttributeValueSet payload, both required and handled in that order. Encode tags its output
 * through SetSequenceTag rather than with Tag.
 */
using System;

namespace shared30l
{
	internal class PfxAttribute : Asn1Object
	{
		internal ValueHelpers Header = new ValueHelpers();

		internal AttributeValueSet Payload = new AttributeValueSet();

		public PfxAttribute()
		{
			base.Tag = 48;
		}

		public override void Encode(AsnStream output)
		{
			AsnStream stream = new AsnStream();
			this.Header.Encode(stream);
			this.Payload.Encode(stream);
			stream.SetSequenceTag();
			output.WriteRaw(stream.BuildBytes(), stream.GetDefiniteMode(), stream.GetBytesWritten(), stream.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream stream = input.Duplicate();
			this.CheckTagExact(stream);
			this.Header.DecodeFrom(stream);
			this.Payload.DecodeFrom(stream);
			stream.ReadEndOfContents();
		}

		internal static int FindLastIndexOf(string text, string value, int keyA, int keyB)
		{
			return text.LastIndexOf(value);
		}
	}
}
