/*
 * Pairs a type element (AttributeTypeValue) with a value element inside a constructed element
 * tagged 48 (universal SEQUENCE); RdnSequence holds these pairs. Decode and Encode both handle the
 * type first and then the value.
 */
using System;

namespace SyleNia
{
	internal sealed class RelativeDistinguishedName : AsnElementBase
	{
		public RelativeDistinguishedName()
		{
			this.Tag = 48;
			// The value element is created with strict off, as SetOfAttributes and SetOfValues do
			// for the items they decode.
			this.Attribute.SetStrict(false);
		}

		static RelativeDistinguishedName()
		{
			AsnResolverElement.RegisterResolver();
		}

		public override void Decode(BerStream A_0)
		{
			object obj = A_0.CreateChildReader();
			this.CheckTagStrict(((BerStream)obj));
			// The type must be read before the value, matching the order Encode writes them in.
			this.AttributeTypeValue.Decode(((BerStream)obj));
			this.Attribute.Decode(((BerStream)obj));
			// After decoding, the value element takes its tag from the reader through ReadTag.
			this.Attribute.ReadTag(((BerStream)obj));
			((BerStream)obj).SkipEndOfContents();
		}

		public override void Encode(BerStream A_0)
		{
			object obj = new BerStream();
			this.AttributeTypeValue.Encode((BerStream)obj);
			this.Attribute.Encode((BerStream)obj);
			((BerStream)obj).BeginSequence();
			A_0.WriteRaw(((BerStream)obj).FinishEncoding(), ((BerStream)obj).IsDefiniteLength(), ((BerStream)obj).GetBytesWritten(), ((BerStream)obj).IsNoPadding());
		}

		internal AttributeTypeValue AttributeTypeValue = new AttributeTypeValue();

		internal AsnElementBase Attribute = new AsnElementBase();
	}
}
