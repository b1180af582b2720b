namespace SFTPConnector10U
{
	internal sealed class CharDecoder
	{
		/// <summary>
		/// The numbers of a private key spec that its base spec does not hold: PublicExponent, Prime1 and Exponent2.
		/// </summary>
		internal sealed class KeySpecParts
		{
			internal BigNumber PublicExponent;
			internal BigNumber Prime1;
			internal BigNumber Exponent2;
		}
	}
}
