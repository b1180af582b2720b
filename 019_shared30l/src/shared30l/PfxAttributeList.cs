/*
 * Adds nothing to PfxAttribute and handles the same two-part sequence.
 */
namespace shared30l
{
	internal sealed class PfxAttributeList : PfxAttribute
	{
		public PfxAttributeList()
		{
		}
	}
}
