namespace MelmeTro.help.mft
{
	/// <summary>
	/// Holds the RSA key values that CustomRsaProvider keeps in this help page's class.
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
