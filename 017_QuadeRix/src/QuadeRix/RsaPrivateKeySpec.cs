/*
 * Holds the modulus and private exponent of an RSA private key, and gives a derived spec room for
 * more values. The modulus is kept in modulusHolder.Server. The internal PublicExponent, Prime1
 * and Coefficient fields stay null here and are filled by RsaPrivateCrtKeySpec.
 */
using System.Runtime.InteropServices;

namespace QuadeRix {
	/// <summary>
	/// Describes an RSA private key.
	/// </summary>
	/// <seealso cref="RsaKeyFactory"/>
	internal class RsaPrivateKeySpec : IKeyParameters
	{
		private BigIntegerValue privateExponent;
        private MelmeTro.IdocportOps.StartServer.ServerHolder modulusHolder;

        /// <summary>
        /// Auto layout lets the runtime order Data and IsValid as it chooses, so the struct has no
        /// fixed memory layout.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct KeyBlob
        {
            internal byte[] Data;
            internal bool IsValid;
        }

		/// <summary>
		/// Left null by this class and written only by a derived spec's constructor.
		/// </summary>
		internal BigIntegerValue PublicExponent;
		internal BigIntegerValue Prime1;
		internal BigIntegerValue Coefficient;

		/// <param name="modulus">The modulus.</param>
		/// <param name="privateExponent">The private exponent.</param>
		public RsaPrivateKeySpec(BigIntegerValue modulus, BigIntegerValue privateExponent)
		{
            modulusHolder = new MelmeTro.IdocportOps.StartServer.ServerHolder();
            modulusHolder.Server = null;
            this.privateExponent = null;

            modulusHolder.Server = modulus;
            this.privateExponent = privateExponent;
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
		/// The private exponent.
		/// </summary>
		public BigIntegerValue GetPrivateExponent()
		{
            // This method is not virtual, so a same-named method in a derived class hides it, and
            // which one runs depends on the static type of the reference.
            BigIntegerValue exponent = this.privateExponent;
            return exponent;
		}
	}
}
