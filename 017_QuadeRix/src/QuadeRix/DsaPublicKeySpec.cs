using MelmeTro.ScriptportOps;

namespace QuadeRix {
	/// <summary>
	/// Describes a DSA public key including all its parameters.
	/// </summary>
	internal sealed class DsaPublicKeySpec : IKeyParameters
	{
        private BigIntegerValue y;
		private BigIntegerValue q;
        private WebStart.DsaParamFields paramFields;

		/// <param name="y">The public key value.</param>
		/// <param name="p">The prime modulus.</param>
		/// <param name="q">The subprime.</param>
		/// <param name="g">The generator.</param>
        public DsaPublicKeySpec(BigIntegerValue y, BigIntegerValue p, BigIntegerValue q, BigIntegerValue g)
		{
            this.y = null;
            paramFields.g = null;
			this.q = null;
            paramFields.Y = null;

			this.y = y;
            // The field name g holds p, and Y holds the generator. GetP and GetG read them back
            // the same way.
            paramFields.g = p;
			this.q = q;
            paramFields.Y = g;
		}

		/// <summary>
		/// The public key value.
		/// </summary>
		public BigIntegerValue GetY()
		{
			BigIntegerValue value = y;
			return value;
		}

		/// <summary>
		/// The prime modulus.
		/// </summary>
		public BigIntegerValue GetP()
		{
            BigIntegerValue value = paramFields.g;
            return value;
		}

		/// <summary>
		/// The subprime.
		/// </summary>
		public BigIntegerValue GetQ()
		{
			BigIntegerValue value = q;
			return value;
		}

		/// <summary>
		/// The generator.
		/// </summary>
		public BigIntegerValue GetG()
		{
            BigIntegerValue value = paramFields.Y;
			return value;
		}
	}
}
