namespace QuadeRix
{
	internal partial class AttributeValue
	{
		/// <summary>
		/// The RC4 state: the 256-entry permutation and the two indexes.
		/// </summary>
		internal sealed class Rc4State
		{
			internal int[] Permutation;
			internal int[] Indexes;
		}
	}
}
