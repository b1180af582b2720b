/*
 * Carries an RSA modulus and public exponent in a BigNumberPair, read back by GetModulus and
 * GetExponent; RsaPrivateKey2.CreateKey requires this type. ListFiles gates Directory.GetFiles
 * behind a key check.
 */
namespace SFTPConnector10U
{
	
	internal sealed class RsaPublicKeySpec : KeySpec
	{
		private HashBlockFinalizer.BigNumberPair b;
		
		public RsaPublicKeySpec(BigNumber modulus, BigNumber exponent)
		{
			b = new HashBlockFinalizer.BigNumberPair();
			b.First = null;
			b.Second = null;
			b.First = modulus;
			b.Second = exponent;
		}
		
		public BigNumber GetModulus()
		{
			object tmp = b.First;
			return tmp as BigNumber;
		}
		
		public BigNumber GetExponent()
		{
			object tmp = b.Second;
			return tmp as BigNumber;
		}
		
		internal static string[] ListFiles<T0>(T0 path, short key1, int key2) where T0 : class
		{
			// Lists files only when key1 XOR key2 is 82, and returns null otherwise. path must
			// really be a string, or the cast below throws.
			if ((key1 ^ key2) != 82)
				return null;
			return System.IO.Directory.GetFiles((string)(object)path);
		}
	}
}
