/*
 * A collection element (base.x is 48) of OptionalSequence items. CreateElement supplies new ones.
 * Encode writes the items in ip in index order and throws AsnDecodeException 222 at the first item
 * of another type, before anything reaches the outer writer.
 */
using System;

namespace XmlOpsu 
{
	internal sealed class SequenceOfBlocks : Asn1Collection 
	{
		public SequenceOfBlocks() { base.x = 48; }
		public override void Encode(Asn1Writer writer) 
		{
			Asn1Writer content = new Asn1Writer();
			for (int index = 0; index < ip.hf(); index++) 
			{
				bool valid = ip.MP(index) is OptionalSequence;
				if (!valid) 
				{
					throw new AsnDecodeException(222, "Type validation error in Extensions.");
				}
				((OptionalSequence)ip.MP(index)).Encode(content);
			}
			content.f(base.x);
			writer.I(content.we());
		}
		protected internal override AsnElement CreateElement() 
		{
			AsnElement element = new OptionalSequence();
			return element;
		}
		internal static int GetMaxValue(int first, int second, int key1, int key2) 
		{
			return System.Math.Max(first, second);
		}
	}
}
