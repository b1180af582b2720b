namespace QuadeRix
{
	/// <summary>
	/// Adds nothing to the base structure apart from the static Defaults field.
	/// </summary>
	internal sealed class DefaultBagAttributes : BagAttributesSequence
	{
		internal static byte[] Defaults;

		public DefaultBagAttributes()
		{
		}
	}
}
