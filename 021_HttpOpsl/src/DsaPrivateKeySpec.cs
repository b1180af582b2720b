/*
 * Holds the DSA private value x with p, q and g exactly as passed, with no checks.
 * DsaKeyFactory.GeneratePrivate reads them back through these getters.
 */
namespace HttpOpsl
{
	internal sealed class DsaPrivateKeySpec : IKeyParameters
	{
		private BigNumber privateValue = null;
		private BigNumber prime = null;
		private BigNumber subPrime = null;
		private BigNumber generator = null;

		public DsaPrivateKeySpec(BigNumber x, BigNumber p, BigNumber q, BigNumber g)
		{
			privateValue = x;
			prime = p;
			subPrime = q;
			generator = g;
		}

		public BigNumber GetPrivateValue()
		{
			return privateValue;
		}

		public BigNumber GetPrime()
		{
			return prime;
		}

		public BigNumber GetSubprime()
		{
			return subPrime;
		}

		public BigNumber GetGenerator()
		{
			return generator;
		}
	}
}
