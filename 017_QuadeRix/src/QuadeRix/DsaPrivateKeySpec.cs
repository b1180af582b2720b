namespace QuadeRix {
	/// <summary>
	/// Describes a DSA private key specification (x, p, q, g).
	/// </summary>
	internal sealed class DsaPrivateKeySpec : IKeyParameters
	{
        private BigIntegerValue g;
        private ConnectionFacade7.ConfigHolder fields;

		/// <param name="x">The private key.</param>
		/// <param name="p">The prime modulus.</param>
		/// <param name="q">The subprime.</param>
		/// <param name="g">The generator.</param>
		public DsaPrivateKeySpec(BigIntegerValue x, BigIntegerValue p, BigIntegerValue q, BigIntegerValue g)
		{
            fields = new ConnectionFacade7.ConfigHolder();

            fields.InsertCommand = null;
            fields.UpdateCommand = null;
            fields.DeleteCommand = null;

			this.g = null;

            // The field names carry no meaning here: Insert holds x, Update holds p and Delete
            // holds q.
            fields.InsertCommand = x;
            fields.UpdateCommand = p;
            fields.DeleteCommand = q;

			this.g = g;
		}

		/// <summary>
		/// The private key.
		/// </summary>
		public BigIntegerValue GetX()
		{
			BigIntegerValue value = fields.InsertCommand;
			return value;
		}

		/// <summary>
		/// The prime modulus.
		/// </summary>
		public BigIntegerValue GetP()
		{
			BigIntegerValue value = fields.UpdateCommand;
			return value;
		}

		/// <summary>
		/// The subprime.
		/// </summary>
		public BigIntegerValue GetQ()
		{
			BigIntegerValue value = fields.DeleteCommand;
			return value;
		}

		/// <summary>
		/// The generator.
		/// </summary>
		public BigIntegerValue GetG()
		{
			BigIntegerValue value = g;
			return value;
		}
	}
}
