/*
 * Carries one key value plus the three DSA domain parameters (prime, subprime, generator), each
 * stored as given and read back through its own getter. The three parameters share one
 * AlgorithmTriple field: First holds the prime, Second the subprime and Third the generator.
 * Nothing is checked or copied, so a null argument is stored and later returned as null.
 */
namespace SyleNia
{
	internal sealed class DsaParameterKeySpec : KeySpec
	{
		private BigNumber key;

		private DigestAlgorithmSet.AlgorithmTriple parameters;

		public DsaParameterKeySpec(BigNumber keyValue, BigNumber prime, BigNumber subprime, BigNumber generator)
		{
			key = null;
			object emptyPrime = null;
			parameters.First = emptyPrime as BigNumber;
			object emptySubprime = null;
			parameters.Second = (BigNumber)emptySubprime;
			object emptyGenerator = null;
			parameters.Third = emptyGenerator as BigNumber;
			key = keyValue;
			object primeValue = prime;
			parameters.First = (BigNumber)primeValue;
			object subprimeValue = subprime;
			parameters.Second = subprimeValue as BigNumber;
			object generatorValue = generator;
			parameters.Third = generatorValue as BigNumber;
		}

		public BigNumber GetKey()
		{
			object value = key;
			return value as BigNumber;
		}

		public BigNumber GetPrime()
		{
			object value = parameters.First;
			return (BigNumber)value;
		}

		public BigNumber GetSubprime()
		{
			object value = parameters.Second;
			return (BigNumber)value;
		}

		public BigNumber GetGenerator()
		{
			object value = parameters.Third;
			return (BigNumber)value;
		}

		/// <summary>
		/// Runs once, before the first use of this type, and calls
		/// AsnResolverElement.RegisterResolver. Every class in these files except PpmdOptions has
		/// the same static constructor.
		/// </summary>
		static DsaParameterKeySpec()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
