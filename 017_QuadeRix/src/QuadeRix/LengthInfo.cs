namespace QuadeRix
{
	/// <summary>
	/// The decoded length of the BER element a parse state (Asn1Time.ParseState) is inside; its
	/// tag is the TagHeader beside it.
	/// </summary>
	internal sealed class LengthInfo
	{
	}
}
