/*
 * Holds an RSA modulus and public exponent in readonly fields, plus three internal mutable fields
 * that RsaPrivateCrtKeySpec2 fills in.
 */
namespace QuadeRix
{
	internal class RsaPublicKeySpec2: KeySpec
	{
		/// <summary>
		/// These stay null for a plain RsaPublicKeySpec2; RsaPrivateCrtKeySpec2 assigns them in its
		/// constructor and returns them from its getters.
		/// </summary>
		internal BigIntegerValue PrivateExponent;

		internal BigIntegerValue PrimeP;

		internal BigIntegerValue InverseQ;

		private readonly BigIntegerValue modulus = null;

		private readonly BigIntegerValue publicExponent = null;

		/// <summary>
		/// A plain spec of this type passed to CreateKeyAgreement becomes an RsaPrivateKeyInfo
		/// holding just these two values.
		/// </summary>
		public RsaPublicKeySpec2(BigIntegerValue localModulus, BigIntegerValue localPublicExponent)
		{
			this.modulus = localModulus;
			this.publicExponent = localPublicExponent;
		}

		public BigIntegerValue GetModulus()
		{
			object @object = this.modulus;
			return (BigIntegerValue)@object;
		}

		public BigIntegerValue GetPublicExponent()
		{
			object @object = this.publicExponent;
			return (BigIntegerValue)@object;
		}
	}
}
