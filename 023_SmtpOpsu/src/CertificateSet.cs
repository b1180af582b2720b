namespace SmtpOpsu
{
	/// <summary>
	/// An X.509 certificate: SEQUENCE of the signed part (certificate), the signature algorithm
	/// and the signature (a BIT STRING), read and written in that order.
	/// </summary>
	internal sealed class CertificateSet : AsnElement
	{
		internal ToBeSigned certificate = new ToBeSigned();
		internal SignatureAlgorithm algorithmId = new SignatureAlgorithm();
		internal ValueFrame signatureValue = new ValueFrame();

		public CertificateSet()
		{
			ExpectedTag = 48;
		}

		public override void Encode(Asn1Codec output)
		{
			Asn1Codec sequence = new Asn1Codec();
			certificate.Encode(sequence);
			algorithmId.Encode(sequence);
			signatureValue.Encode(sequence);
			sequence.SetIdentifier(ExpectedTag);
			output.WriteEncoded(sequence.BuildEncoding());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = certificate.ReadFrom(data, offset);
			if (!certificate.IsComplete)
			{
				return offset;
			}
			offset = algorithmId.ReadFrom(data, offset);
			if (!algorithmId.IsComplete)
			{
				return offset;
			}
			offset = signatureValue.ReadFrom(data, offset);
			if (!signatureValue.IsComplete)
			{
				return offset;
			}
			return this.SkipEndOfContent(data, offset);
		}

		/// <summary>
		/// The signed part (TBSCertificate): version ([0], optional; F), serial number (o),
		/// signature algorithm (y), issuer (r), validity (H), subject (ahj), subject public key
		/// info (p) and extensions ([3], optional; ahk).
		/// </summary>
		internal sealed class ToBeSigned : AsnElement
		{
			internal OptionalTaggedValue F = new OptionalTaggedValue(160);
			internal AsnElement o = new AsnElement();
			internal SignatureAlgorithm y = new SignatureAlgorithm();
			internal OptionalRdnSequence r = new OptionalRdnSequence();
			internal Validity H = new Validity();
			internal OptionalRdnSequence ahj = new OptionalRdnSequence();
			internal PublicKeyInfo p = new PublicKeyInfo();
			internal Extensions ahk = new Extensions();

			public ToBeSigned()
			{
				ExpectedTag = 48;
				o.SetTag(2);
			}

			public override void Encode(Asn1Codec output)
			{
				Asn1Codec sequence = new Asn1Codec();
				if (F.Wrapped != null)
				{
					F.Encode(sequence);
				}
				o.Encode(sequence);
				y.Encode(sequence);
				r.Encode(sequence);
				H.Encode(sequence);
				ahj.Encode(sequence);
				p.Encode(sequence);
				if (ahk.IsPresent)
				{
					ahk.Encode(sequence);
				}
				sequence.SetIdentifier(ExpectedTag);
				output.WriteEncoded(sequence.BuildEncoding());
			}

			// Where the content ends, taken when decoding starts, so the loop below stops there.
			private int end;

			protected internal override int Decode(byte[] data, int offset)
			{
				if (end == 0)
				{
					end = offset + this.ContentLength;
				}
				// The version is there only when the next tag is [0] (a v1 certificate leaves it out).
				if (!F.IsComplete && offset < data.Length && this.ReadByte(data, offset) == 160)
				{
					offset = F.ParseWithField(data, offset, new VersionNumber());
					if (!F.IsComplete)
					{
						return offset;
					}
				}
				AsnElement[] parts = { o, y, r, H, ahj, p };
				foreach (AsnElement part in parts)
				{
					offset = part.ReadFrom(data, offset);
					if (!part.IsComplete)
					{
						return offset;
					}
				}
				// Unique identifiers ([1], [2]) are skipped; the extensions are read when [3] follows.
				while (offset < data.Length && offset < end)
				{
					int tag = this.ReadByte(data, offset);
					AsnElement field = tag == 163 ? ahk : new AsnElement();
					field.SetCheckLength(false);
					offset = field.ReadFrom(data, offset);
					if (!field.IsComplete)
					{
						return offset;
					}
					ahk.IsPresent |= tag == 163;
				}
				return this.SkipEndOfContent(data, offset);
			}
		}

		/// <summary>Validity: notBefore (g) and notAfter (n), each a UTCTime or GeneralizedTime.</summary>
		internal sealed class Validity : AsnElement
		{
			internal ListHelper g = new ListHelper();
			internal ListHelper n = new ListHelper();

			public Validity()
			{
				ExpectedTag = 48;
			}

			public override void Encode(Asn1Codec output)
			{
				Asn1Codec sequence = new Asn1Codec();
				g.Encode(sequence);
				n.Encode(sequence);
				sequence.SetIdentifier(ExpectedTag);
				output.WriteEncoded(sequence.BuildEncoding());
			}

			protected internal override int Decode(byte[] data, int offset)
			{
				offset = g.ReadFrom(data, offset);
				if (!g.IsComplete)
				{
					return offset;
				}
				offset = n.ReadFrom(data, offset);
				if (!n.IsComplete)
				{
					return offset;
				}
				return this.SkipEndOfContent(data, offset);
			}
		}

		/// <summary>The extensions field ([3]): Content holds the encoded Extensions SEQUENCE.</summary>
		internal sealed class Extensions : AsnElement
		{
			internal bool IsPresent;

			public Extensions()
			{
				ExpectedTag = 163;
			}
		}
	}
}
