/*
 * Holds the DSA public value with p, q and g exactly as passed, with no checks.
 * DsaKeyFactory.GeneratePublic reads them back through these getters.
 */
namespace HttpOpsl
{
	internal sealed class DsaPublicKeySpec : IKeyParameters
	{
		/// <summary>
		/// The public value sits in Modulus, the prime in Exponent and the generator in Result. The
		/// getters below map each field back to its role.
		/// </summary>
		private DsaKeyBlob.KeyNumbers numbers;
		private BigNumber subPrime;

		public DsaPublicKeySpec(BigNumber publicValue, BigNumber prime, BigNumber subPrime, BigNumber generator)
		{
			numbers = new DsaKeyBlob.KeyNumbers();
			numbers.Modulus = null;
			numbers.Exponent = null;
			this.subPrime = null;
			numbers.Result = null;
			numbers.Modulus = publicValue;
			numbers.Exponent = prime;
			this.subPrime = subPrime;
			numbers.Result = generator;
		}

		public BigNumber GetPublicValue()
		{
			return numbers.Modulus;
		}

		public BigNumber GetPrime()
		{
			return numbers.Exponent;
		}

		public BigNumber GetSubprime()
		{
			return subPrime;
		}

		public BigNumber GetGenerator()
		{
			return numbers.Result;
		}
	}
}
