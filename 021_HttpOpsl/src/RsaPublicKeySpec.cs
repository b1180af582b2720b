/*
 * Holds an RSA modulus and exponent exactly as passed, with no checks.
 * RsaKeyFactory.GeneratePublic reads both back to build its public key.
 */
namespace HttpOpsl
{
	internal sealed class RsaPublicKeySpec : IKeyParameters
	{
		private XxteaCore.RoundState exponentState;
		private BigNumber modulusValue;

		public RsaPublicKeySpec(BigNumber modulus, BigNumber exponent)
		{
			exponentState = new XxteaCore.RoundState();
			modulusValue = null;
			exponentState.RoundKeys = null;
			modulusValue = modulus;
			exponentState.RoundKeys = exponent;
		}

		public BigNumber GetModulus()
		{
			return modulusValue;
		}

		public BigNumber GetExponent()
		{
			return exponentState.RoundKeys;
		}
	}
}
