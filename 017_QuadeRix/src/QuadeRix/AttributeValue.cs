namespace QuadeRix
{
	internal partial class AttributeValue
	{
		/// <summary>
		/// The RC4 state: R is the 256-entry permutation, l the two indexes.
		/// </summary>
		internal sealed class Rc4State
		{
			internal int[] R;
			internal int[] l;
		}
	}
}
