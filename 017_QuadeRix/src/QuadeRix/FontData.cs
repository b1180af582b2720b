namespace QuadeRix
{
	/// <summary>
	/// The font and fill values FontStyle2 keeps together: size (huh), font color (x), font
	/// effect (K), fill background (p), fill foreground (T) and fill pattern (Y).
	/// </summary>
	internal sealed class FontData
	{
		internal double huh;
		internal string x;
		internal int K;
		internal string p;
		internal string T;
		internal string Y;
	}
}
