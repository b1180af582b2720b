/*
 * Stores four BigNumbers and returns them in constructor order through GetFirst to GetFourth; the
 * second and fourth are kept in a BigNumberPair. HasEntry is a Hashtable lookup gated by two key
 * arguments.
 */
namespace SFTPConnector10U
{
	
	internal sealed class DiffieHellmanKeySpec : KeySpec
	{
		private BigNumber first, third;
		private HashBlockFinalizer.BigNumberPair m;
		
		public DiffieHellmanKeySpec(BigNumber modulus, BigNumber exponent, BigNumber p1, BigNumber p2)
		{
			m = new HashBlockFinalizer.BigNumberPair();
			first = null;
			m.First = null;
			third = null;
			m.Second = null;
			first = modulus;
			m.First = exponent;
			third = p1;
			m.Second = p2;
		}
		
		public BigNumber GetFirst()
		{
			object tmp = first;
			return tmp as BigNumber;
		}
		
		public BigNumber GetSecond()
		{
			object tmp = m.First;
			return tmp as BigNumber;
		}
		
		public BigNumber GetThird()
		{
			object tmp = third;
			return tmp as BigNumber;
		}
		
		public BigNumber GetFourth()
		{
			object tmp = m.Second;
			return tmp as BigNumber;
		}
		
		internal static bool HasEntry<T0, T1>(T0 table, T1 entry, char key1, int key2) where T0 : System.Collections.Hashtable
		{
			// selector is (key2 XOR key1) minus 127. A value of 0 searches the table's values with
			// ContainsValue, 1 searches its keys with Contains, and any other value returns false
			// without touching the table.
			int selector = (key2 ^ key1) - 127;
			if (selector == 0)
				return table.ContainsValue((object)entry);
			if (selector == 1)
				return table.Contains((object)entry);
			return false;
		}
	}
}
