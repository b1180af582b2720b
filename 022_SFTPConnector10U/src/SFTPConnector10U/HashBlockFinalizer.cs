namespace SFTPConnector10U
{
	internal sealed class HashBlockFinalizer
	{
		/// <summary>
		/// Two numbers of a key spec: First (the modulus), Second (the exponent).
		/// </summary>
		internal sealed class BigNumberPair
		{
			internal BigNumber First;
			internal BigNumber Second;
		}
	}
}
