/*
 * Holds four BigNumber values from the constructor and returns each one through a getter. p, q, g
 * and y come back from GetModulus, GetPublicExponent, GetPrivateExponent and GetCoefficient, in
 * that order. NextRandom is a gated wrapper over Random.Next.
 */
namespace SFTPConnector10U
{
	
	internal sealed class DhParameterSpec : KeySpec
	{
		private BigNumber modulus;
		private BigNumber privateExponent;
		private HashBlockFinalizer.BigNumberPair b2;
		
		public DhParameterSpec(BigNumber p, BigNumber q, BigNumber g, BigNumber y)
		{
			b2 = new HashBlockFinalizer.BigNumberPair();
			modulus = null;
			b2.First = null;
			privateExponent = null;
			b2.Second = null;
			modulus = p;
			b2.First = q;
			privateExponent = g;
			b2.Second = y;
		}
		
		public BigNumber GetModulus()
		{
			object tmp = modulus;
			return tmp as BigNumber;
		}
		
		public BigNumber GetPublicExponent()
		{
			object tmp = b2.First;
			return tmp as BigNumber;
		}
		
		public BigNumber GetPrivateExponent()
		{
			object tmp = privateExponent;
			return tmp as BigNumber;
		}
		
		public BigNumber GetCoefficient()
		{
			object tmp = b2.Second;
			return tmp as BigNumber;
		}
		
		/// <summary>
		/// Calls random.Next(minValue, maxValue) only when key1 XOR key2 equals 99. Any other pair
		/// returns maxValue, which Next itself returns only when minValue equals maxValue.
		/// </summary>
		internal static int NextRandom<T0>(T0 random, int minValue, int maxValue, char key1, char key2) where T0 : System.Random
		{
			if ((key1 ^ key2) != 99)
				return maxValue;
			return random.Next(minValue, maxValue);
		}
	}
}
