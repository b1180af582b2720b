namespace QuadeRix
{
	/// <summary>The OCTET STRING that holds a certificate in a certificate bag.</summary>
	internal sealed class OptionalParameterCodec : OctetString2
	{
		/// <summary>FieldFormat's settings: delimiter, quote, and the start, length and end of a field.</summary>
		internal sealed class ParseState
		{
			internal char Delimiter;
			internal char Quote;
			internal int StartIndex;
			internal int Length;
			internal int EndIndex;
		}
	}
}
