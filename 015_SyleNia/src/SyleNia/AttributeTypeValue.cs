/*
 * ASN.1 text element type whose only added behaviour is registering the resolver on first use.
 */
using SyleNia;

namespace SyleNia
{
	internal sealed class AttributeTypeValue : AsnTextElement
	{
		public AttributeTypeValue()
		{
		}

		static AttributeTypeValue()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
