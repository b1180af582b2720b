/*
 * Adds no members, so all encoding and decoding comes from Asn1Tagged.
 */
namespace HttpOpsl
{
	internal sealed class EmptyNameField
		: Asn1Tagged
	{
		public EmptyNameField()
		{
		}
	}
}
