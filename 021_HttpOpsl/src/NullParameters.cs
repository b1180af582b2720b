/*
 * An Asn1Container subtype that adds no members of its own.
 */
namespace HttpOpsl
{
	internal sealed class NullParameters : Asn1Container
	{
		public NullParameters()
		{
		}
	}
}
