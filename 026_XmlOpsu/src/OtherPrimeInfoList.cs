/*
 * A collection element (base.x is 48) whose items are OtherPrimeInfo. CreateElement supplies new
 * instances, and Encode writes the items held in ip in index order.
 */
using System;

namespace XmlOpsu 
{
	internal sealed class OtherPrimeInfoList : Asn1Collection
	{
		public OtherPrimeInfoList() { base.x = 48; }
		public override void Encode(Asn1Writer writer) 
		{
			Asn1Writer content = new Asn1Writer();
			for (int index = 0; index < ip.hf(); index++) 
			{
				// An item of any other type throws AsnDecodeException with code 222 before
				// writer.I is called, so the outer writer receives nothing.
				bool valid = ip.MP(index) is OtherPrimeInfo;
				if (!valid) 
				{
					throw new AsnDecodeException(222, "Type validation error in OtherPrimeInfos.");
				}
				((AttributeValue)ip.MP(index)).Encode(content);
			}
			content.f(base.x);
			writer.I(content.we());
		}
		protected internal override AsnElement CreateElement() 
		{
			AsnElement element = new OtherPrimeInfo();
			return element;
		}
	}
}
