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
		/// The signed part (TBSCertificate): version ([0], optional), serial number, signature
		/// algorithm, issuer, validity, subject, subject public key info and extensions ([3], optional).
		/// </summary>
		internal sealed class ToBeSigned : AsnElement
		{
			internal OptionalTaggedValue version = new OptionalTaggedValue(160);
			internal AsnElement serialNumber = new AsnElement();
			internal SignatureAlgorithm signature = new SignatureAlgorithm();
			internal OptionalRdnSequence issuer = new OptionalRdnSequence();
			internal Validity validity = new Validity();
			internal OptionalRdnSequence subject = new OptionalRdnSequence();
			internal PublicKeyInfo subjectPublicKeyInfo = new PublicKeyInfo();
			internal Extensions extensions = new Extensions();

			public ToBeSigned()
			{
				ExpectedTag = 48;
				serialNumber.SetTag(2);
			}

			public override void Encode(Asn1Codec output)
			{
				Asn1Codec sequence = new Asn1Codec();
				if (version.Wrapped != null)
				{
					version.Encode(sequence);
				}
				serialNumber.Encode(sequence);
				signature.Encode(sequence);
				issuer.Encode(sequence);
				validity.Encode(sequence);
				subject.Encode(sequence);
				subjectPublicKeyInfo.Encode(sequence);
				if (extensions.IsPresent)
				{
					extensions.Encode(sequence);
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
				if (!version.IsComplete && offset < data.Length && this.ReadByte(data, offset) == 160)
				{
					offset = version.ParseWithField(data, offset, new VersionNumber());
					if (!version.IsComplete)
					{
						return offset;
					}
				}
				AsnElement[] parts = { serialNumber, signature, issuer, validity, subject, subjectPublicKeyInfo };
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
					AsnElement field = tag == 163 ? extensions : new AsnElement();
					field.SetCheckLength(false);
					offset = field.ReadFrom(data, offset);
					if (!field.IsComplete)
					{
						return offset;
					}
					extensions.IsPresent |= tag == 163;
				}
				return this.SkipEndOfContent(data, offset);
			}
		}

		/// <summary>Validity: notBefore and notAfter, each a UTCTime or GeneralizedTime.</summary>
		internal sealed class Validity : AsnElement
		{
			internal ListHelper notBefore = new ListHelper();
			internal ListHelper notAfter = new ListHelper();

			public Validity()
			{
				ExpectedTag = 48;
			}

			public override void Encode(Asn1Codec output)
			{
				Asn1Codec sequence = new Asn1Codec();
				notBefore.Encode(sequence);
				notAfter.Encode(sequence);
				sequence.SetIdentifier(ExpectedTag);
				output.WriteEncoded(sequence.BuildEncoding());
			}

			protected internal override int Decode(byte[] data, int offset)
			{
				offset = notBefore.ReadFrom(data, offset);
				if (!notBefore.IsComplete)
				{
					return offset;
				}
				offset = notAfter.ReadFrom(data, offset);
				if (!notAfter.IsComplete)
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
