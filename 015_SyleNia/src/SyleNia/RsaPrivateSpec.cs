/*
 * Holds an RSA modulus and private exponent in a TransformPair, with Primary as the modulus and
 * Secondary as the exponent, and returns them unchanged.
 */
namespace SyleNia
{
	internal class RsaPrivateSpec : KeySpec
	{
		private SymmetricBase.TransformPair values;

		/// <summary>
		/// RsaPrivateKeySpec fills these four internal fields; this class's own constructor leaves
		/// them null.
		/// </summary>
		internal BigNumber publicExponent;

		internal BigNumber primeP;

		internal BigNumber primeExponentQ;

		internal BigNumber crtCoefficient;

		public RsaPrivateSpec(BigNumber modulus, BigNumber privateExponent)
		{
			values = new SymmetricBase.TransformPair();
			object emptyModulus = null;
			values.Primary = (BigNumber)emptyModulus;
			object emptyExponent = null;
			values.Secondary = emptyExponent as BigNumber;
			object modulusValue = modulus;
			values.Primary = (BigNumber)modulusValue;
			object exponentValue = privateExponent;
			values.Secondary = exponentValue as BigNumber;
		}

		public BigNumber GetModulus()
		{
			object value = values.Primary;
			return value as BigNumber;
		}

		public BigNumber GetPrivateExponent()
		{
			object value = values.Secondary;
			return value as BigNumber;
		}

		static RsaPrivateSpec()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
