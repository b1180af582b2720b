namespace QuadeRix
{
	/// <summary>
	/// The header of a dynamic Huffman block of a deflate stream, as the inflater (DecoderBase in
	/// SolviTia160.cs) keeps it between calls; it is read by the inflater's bit input.
	/// </summary>
	internal sealed class DynamicBlock
	{
	}
}
