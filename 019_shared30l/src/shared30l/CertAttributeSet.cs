/*
 * Uses the same SET (tag 49) layout as AttributeValueSet, but every element must be a
 * PfxAttribute. Encode throws ServiceException 222 on any other element, before anything reaches
 * the output. DecodeFrom empties the list and reads PfxAttribute elements, with their own tag
 * checks off, until the duplicated stream ends. GetNamespaceName returns type.Namespace once key
 * XOR check equals 86.
 */
using System;

namespace shared30l
{
	internal sealed class CertAttributeSet : Asn1Object
	{
		internal StringList AttributeValues = new StringList();
		public CertAttributeSet() : base()
		{
			Tag = 49;
		}
		public void AddValue(PfxAttribute value)
		{
			Asn1Object.AddOrIndexOf(AttributeValues, value, 997, 1001);
		}

		public override void Encode(AsnStream output)
		{
			AsnStream inner = new AsnStream();
			for (int index = 0; index < AttributeValues.nU(); index++)
			{
				if (!(AttributeValues.N(index) is PfxAttribute))
				{
					throw new ServiceException(222, "Type validation error in SetOfAttributeValues.");
				}
				((PfxAttribute) (AttributeValues.N(index))).Encode(inner);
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
				PfxAttribute value = new PfxAttribute();
				value.SetValidateTag(false);
				value.DecodeFrom(inner);
				Asn1Object.AddOrIndexOf(AttributeValues, value, 514, 526);
			}
			inner.ReadEndOfContents();
		}

		internal static string GetNamespaceName(System.Type type, int key, int check)
		{
			while ((check ^ key) != 86)
			{
			}
			return type.Namespace;
		}
	}
}
