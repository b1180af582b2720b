/*
 * A SignatureAlgorithmCodec subtype whose only addition is the shared static char array Table.
 */
namespace HttpOpsl
{
	internal sealed class CharTable : SignatureAlgorithmCodec
	{
		internal static char[] Table;

		public CharTable()
		{
		}
	}
}
