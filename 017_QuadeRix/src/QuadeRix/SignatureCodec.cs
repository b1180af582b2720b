namespace QuadeRix
{
	/// <summary>
	/// An algorithm identifier: SEQUENCE { algorithm OID, optional parameters }. The parameters
	/// default to NULL, which RSA keys and digests write.
	/// </summary>
	internal class SignatureCodec : BerElement
	{
		internal ObjectIdentifierDecoder PrefixCodec = new ObjectIdentifierDecoder();
		internal BerElement Parameters = new NoValidationDecoder();

		public SignatureCodec()
		{
			this.tag = 48;
		}

		/// <summary>The algorithm OID, as some callers name it.</summary>
		internal ObjectIdentifierDecoder ObjectId
		{
			get { return this.PrefixCodec; }
			set { this.PrefixCodec = value; }
		}

		/// <summary>The algorithm OID, under another name some callers use.</summary>
		internal new ObjectIdentifierDecoder i
		{
			get { return this.PrefixCodec; }
			set { this.PrefixCodec = value; }
		}

		/// <summary>The parameters, as some callers name them.</summary>
		internal BerElement k
		{
			get { return this.Parameters; }
			set { this.Parameters = value; }
		}

		public override void WriteTo(BerCodec encoder)
		{
			BerCodec fields = new BerCodec();
			this.PrefixCodec.WriteTo(fields);
			if (this.Parameters.IsLengthKnown())
			{
				this.Parameters.WriteTo(fields);
			}
			fields.SetDepth(this.tag);
			encoder.WriteEncodedValue(fields.BuildEncodedValue());
		}

		/// <summary>
		/// The parameters are decoded when bytes follow the OID inside this element; otherwise they
		/// are marked absent.
		/// </summary>
		protected internal override int DecodeContent(byte[] buf, int pos)
		{
			if (!this.PrefixCodec.finished)
			{
				pos = this.PrefixCodec.Decode(buf, pos);
				if (!this.PrefixCodec.finished)
				{
					return pos;
				}
				bool absent;
				if (this.indefinite)
				{
					if (pos + 1 >= buf.Length)
					{
						return pos;
					}
					absent = this.ReadByte(buf, pos) == 0 && this.ReadByte(buf, pos + 1) == 0;
				}
				else
				{
					absent = this.PrefixCodec.length + this.PrefixCodec.contentLength >= this.contentLength;
				}
				if (absent)
				{
					this.Parameters.SetLengthKnown(false);
				}
			}
			if (this.Parameters.IsLengthKnown())
			{
				this.Parameters.SetValidateOnRead(false);
				pos = this.Parameters.Decode(buf, pos);
				if (!this.Parameters.finished)
				{
					return pos;
				}
			}
			return this.SkipEndOfContents(buf, pos);
		}

		/// <summary>The parts of a MIME entity that MimeEnvelope keeps.</summary>
		internal struct SignatureState
		{
			internal byte[] Data;
			internal string Name;
			internal string Label;
			internal string Description;
			internal string Locator;
		}
	}
}
