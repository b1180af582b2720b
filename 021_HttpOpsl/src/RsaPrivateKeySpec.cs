/*
 * Holds an RSA modulus and public exponent as passed. The internal PrivateExponent and
 * CrtCoefficient fields are assigned here only by the RsaPrivateCrtKeySpec subclass constructor.
 */
namespace HttpOpsl
{
	internal class RsaPrivateKeySpec : IKeyParameters
	{
		private XxteaCore.RoundState exponentState;
		private BigNumber modulusValue;
		internal BigNumber PrivateExponent;
		internal BigNumber CrtCoefficient;

		public RsaPrivateKeySpec(BigNumber modulus, BigNumber pubexp)
		{
			exponentState = new XxteaCore.RoundState();
			modulusValue = null;
			exponentState.RoundKeys = null;
			modulusValue = modulus;
			exponentState.RoundKeys = pubexp;
		}

		public BigNumber GetModulus()
		{
			return modulusValue;
		}

		public BigNumber GetPublicExponent()
		{
			return exponentState.RoundKeys;
		}
	}
}
