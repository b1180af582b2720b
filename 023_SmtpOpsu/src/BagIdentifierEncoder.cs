/*
 * Adds nothing to AsnBase; Pkcs12Bag reads its Oid to pick a payload parser.
 */
namespace SmtpOpsu
{
	internal sealed class BagIdentifierEncoder : AsnBase
	{
		public BagIdentifierEncoder()
		{
		}
	}
}
