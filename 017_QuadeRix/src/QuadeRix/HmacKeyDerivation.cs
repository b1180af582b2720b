namespace QuadeRix
{
	/// <summary>Holder of SefParser's document and the index of the text block it reads.</summary>
	internal sealed class HmacKeyDerivation
	{
		internal sealed class DerivationState
		{
			internal int blockIndex;
			internal SefDocument gW;
		}
	}
}
