/*
 * Encodes and decodes a DER SET (tag 49) whose elements are generic Asn1Object values held in
 * AttributeValues. Encode writes each element into a fresh inner stream, tags that stream and
 * copies its built bytes into the caller's output. DecodeFrom works on a duplicate of the input
 * and starts from an empty list, so earlier contents are discarded. It then reads elements until
 * the stream is exhausted and checks the end of contents.
 */
using System;

namespace shared30l
{
	internal sealed class AttributeValueSet : Asn1Object
	{
		internal StringList AttributeValues = new StringList();
		public AttributeValueSet() : base()
		{
			Tag = 49;
		}
		public void AddValue(Asn1Object value)
		{
			Asn1Object.AddOrIndexOf(AttributeValues, value, 997, 1001);
		}

		public override void Encode(AsnStream output)
		{
			AsnStream inner = new AsnStream();
			for (int index = 0; index < AttributeValues.nU(); index++)
			{
				if (!(AttributeValues.N(index) is Asn1Object))
				{
					throw new ServiceException(222, "Type validation error in SetOfAttributeValues.");
				}
				((Asn1Object) (AttributeValues.N(index))).Encode(inner);
			}
			inner.SetTag(Tag);
			output.WriteRaw(inner.BuildBytes(), inner.GetDefiniteMode(), inner.GetBytesWritten(), inner.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream inner = input.Duplicate();
			CheckTagExact(inner);
			AttributeValues = new StringList();
			for (; !(inner.IsAtEnd()); )
			{
				Asn1Object value = new Asn1Object();
				// Elements may carry any tag, so tag validation is switched off. The header just
				// read is then stored as the element's tag so a later Encode writes the same tag
				// back.
				value.SetValidateTag(false);
				value.DecodeFrom(inner);
				value.SetTag(inner.GetHeader());
				Asn1Object.AddOrIndexOf(AttributeValues, value, 514, 526);
			}
			inner.ReadEndOfContents();
		}

		internal static bool IsInfiniteValue(double value, int key, int check)
		{
			while ((check ^ key) != 99)
			{
			}
			return double.IsInfinity(value);
		}
	}
}
