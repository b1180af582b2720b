/*
 * Holds one mutable bool that starts false until a caller sets it.
 */
namespace EltaFen
{
	internal sealed class BooleanFlag
	{
		public bool Value = false;
		public BooleanFlag()
		{
		}
	}
}
