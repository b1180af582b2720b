namespace MelmeTro.help.mft
{
	/// <summary>
	/// The first commit names this help page only for the RSA key values that CustomRsaProvider
	/// keeps in it; the page itself is not among its files.
	/// </summary>
	internal sealed partial class pg_edifactintro_rst
	{
		/// <summary>The first prime (A) and its CRT exponent (x) of a CustomRsaProvider key.</summary>
		internal sealed class RsaKeyHolder
		{
			internal QuadeRix.BigIntegerValue A;
			internal QuadeRix.BigIntegerValue x;
		}
	}
}
