/*
 * Base key spec holding two BigNumbers, returned by GetPrime and GetSubprime. It also has three
 * internal fields that DsaPrivateKeySpec fills. Its static helpers each wrap one library call
 * behind a key check.
 */
namespace SFTPConnector10U
{
	
	internal class DsaPublicKeySpec : KeySpec
	{
		internal BigNumber Prime = null;
		internal BigNumber Subprime = null;
		internal BigNumber Generator = null;
		private BigNumber primeValue = null;
		private BigNumber subprimeValue = null;
		
		public DsaPublicKeySpec(BigNumber p, BigNumber p_1)
		{
			primeValue = p;
			subprimeValue = p_1;
		}
		
		public BigNumber GetPrime()
		{
			BigNumber t = primeValue;
			return t;
		}
		
		public BigNumber GetSubprime()
		{
			BigNumber t = subprimeValue;
			return t as BigNumber;
		}
		
		internal static void SetKeySize<T0>(T0 algorithm, int size, int key1, short key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			// For any other key pair the algorithm keeps its current key size.
			if ((key2 ^ key1) == 36)
				algorithm.KeySize = size;
		}
		
		internal static int ReadBody<T0>(T0 request, byte[] buffer, int size, char key1, short key2) where T0 : System.Web.HttpWorkerRequest
		{
			// The gate here runs the other way: the body is read only when key1 equals key2.
			// Otherwise size is returned unchanged and nothing is read.
			if ((key1 ^ key2) != 0)
				return size;
			return request.ReadEntityBody(buffer, size);
		}
		
		internal static string GetEnumName<T0, T1>(T0 enumType, T1 value, char key1, short key2) where T0 : System.Type
		{
			// Returns null unless the keys XOR to 8.
			if ((key1 ^ key2) != 8)
				return null;
			return System.Enum.GetName(enumType, (object)value);
		}
	}
}
