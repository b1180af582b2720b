namespace QuadeRix
{
internal sealed class FieldFormat : EdiNodeBase
{
	/// <summary>
	/// Set only by the constructors; this class has no setters, so every value is fixed once the
	/// object is built.
	/// </summary>
	private int limit;
	/// <summary>
	/// Holds the delimiter, the quote character and three integer positions; limit is the only
	/// value kept outside it.
	/// </summary>
	private OptionalParameterCodec.ParseState state = new OptionalParameterCodec.ParseState();
	/// <summary>
	/// Default form: both characters are '\0' and every integer is zero.
	/// </summary>
	public FieldFormat()
	{
		FieldFormat af = this;
		char z = '\0';
		af.state.Delimiter = z;
		FieldFormat ag = this;
		char aa = '\0';
		ag.state.Quote = aa;
		this.limit = 0;
		FieldFormat ah = this;
		int ac = 0;
		ah.state.StartIndex = ac;
		FieldFormat ai = this;
		int ad = 0;
		ai.state.Length = ad;
		FieldFormat aj = this;
		int ae = 0;
		aj.state.EndIndex = ae;
	}
	/// <summary>
	/// Arguments in order: delimiter, quote, limit, then the StartIndex, Length and EndIndex of
	/// state.
	/// </summary>
	public FieldFormat(char z, char aa, int ac, int ad, int ae, int af)
	{
		FieldFormat an = this;
		char ag = z;
		an.state.Delimiter = ag;
		FieldFormat ao = this;
		char ah = aa;
		ao.state.Quote = ah;
		this.limit = ac;
		FieldFormat ap = this;
		int ai = ad;
		ap.state.StartIndex = ai;
		FieldFormat aq = this;
		int aj = ae;
		aq.state.Length = aj;
		FieldFormat @as = this;
		int al = af;
		@as.state.EndIndex = al;
	}
	/// <summary>
	/// Returns the first constructor argument (state.Delimiter).
	/// </summary>
	public char GetQuoteChar()
	{
		char z = this.state.Delimiter;
		return z;
	}
	/// <summary>
	/// Returns the second constructor argument (state.Quote).
	/// </summary>
	public char GetOsMajorVersion()
	{
		char z = this.state.Quote;
		return z;
	}
	public int GetLimit()
	{
		int z = this.limit;
		return z;
	}
	/// <summary>
	/// This getter and the next two return the fourth, fifth and sixth constructor arguments.
	/// </summary>
	public int GetPadding()
	{
		int z = this.state.StartIndex;
		return z;
	}
	public int GetWidth()
	{
		int z = this.state.Length;
		return z;
	}
	public int GetAlignment()
	{
		int z = this.state.EndIndex;
		return z;
	}
}
}
