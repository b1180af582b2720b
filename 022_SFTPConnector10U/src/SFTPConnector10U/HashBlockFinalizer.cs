namespace SFTPConnector10U
{
	internal sealed class HashBlockFinalizer
	{
		/// <summary>
		/// Two numbers of a key spec: D the first (modulus), g the second (exponent).
		/// </summary>
		internal sealed class BigNumberPair
		{
			internal BigNumber D;
			internal BigNumber g;
		}
	}
}
