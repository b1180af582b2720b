using MelmeTro.IdocportOps;

namespace QuadeRix {
	/// <summary>
	/// Describes an RSA public key.
	/// </summary>
	/// <seealso cref="RsaKeyFactory"/>
	internal sealed class RsaPublicKeySpec : IKeyParameters
	{
		private BigIntegerValue exponent;
        private StartServer.ServerHolder modulusHolder;

		/// <param name="modulus">The modulus.</param>
		/// <param name="exponent">The public exponent.</param>
		public RsaPublicKeySpec(BigIntegerValue modulus, BigIntegerValue exponent)
		{
            modulusHolder = new StartServer.ServerHolder();
            modulusHolder.Server = null;
            this.exponent = null;

            modulusHolder.Server = modulus;
            this.exponent = exponent;
		}

		/// <summary>
		/// The modulus.
		/// </summary>
		public BigIntegerValue GetModulus()
		{
			BigIntegerValue modulus = modulusHolder.Server;
			return modulus;
		}

		/// <summary>
		/// The public exponent.
		/// </summary>
		public BigIntegerValue GetExponent()
		{
			BigIntegerValue value = exponent;
			return value;
		}

	}
}
