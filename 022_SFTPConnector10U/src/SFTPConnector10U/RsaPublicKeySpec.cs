namespace SFTPConnector10U
{
	
	/// <summary>
	/// Holds an RSA modulus and public exponent as given; no validation is done.
	/// </summary>
	internal sealed class RsaPublicKeySpec : KeySpec
	{
		private HashBlockFinalizer.BigNumberPair b;
		
		public RsaPublicKeySpec(BigNumber modulus, BigNumber exponent)
		{
			b = new HashBlockFinalizer.BigNumberPair();
			b.D = null;
			b.g = null;
			b.D = modulus;
			b.g = exponent;
		}
		
		public BigNumber GetModulus()
		{
			object tmp = b.D;
			return tmp as BigNumber;
		}
		
		public BigNumber GetExponent()
		{
			object tmp = b.g;
			return tmp as BigNumber;
		}
		
		/// <summary>
		/// Returns null unless the two keys XOR to 82.
		/// </summary>
		internal static string[] ListFiles<T0>(T0 path, short key1, int key2) where T0 : class
		{
			if ((key1 ^ key2) != 82)
				return null;
			return System.IO.Directory.GetFiles((string)(object)path);
		}
	}
}
