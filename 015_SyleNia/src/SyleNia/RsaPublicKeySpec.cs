/*
 * Holds an RSA modulus and public exponent in a TransformPair, with Primary for the modulus and
 * Secondary for the exponent, and hands them back unchanged. RsaKeyFactory.CreatePublicKey accepts
 * only this spec type.
 */
namespace SyleNia
{
	internal sealed class RsaPublicKeySpec : KeySpec
	{
		private SymmetricBase.TransformPair values;

		public RsaPublicKeySpec(BigNumber modulus, BigNumber publicExponent)
		{
			values = new SymmetricBase.TransformPair();
			object emptyModulus = null;
			values.Primary = emptyModulus as BigNumber;
			object emptyExponent = null;
			values.Secondary = emptyExponent as BigNumber;
			object modulusValue = modulus;
			values.Primary = modulusValue as BigNumber;
			object exponentValue = publicExponent;
			values.Secondary = (BigNumber)exponentValue;
		}

		public BigNumber GetModulus()
		{
			object value = values.Primary;
			return value as BigNumber;
		}

		public BigNumber GetPublicExponent()
		{
			object value = values.Secondary;
			return (BigNumber)value;
		}

		static RsaPublicKeySpec()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
