namespace QuadeRix
{
	/// <summary>
	/// A CMS enveloped message: version, its recipients (EncryptedAttributes, one SignedInfoCodec
	/// each) and its encrypted content (PrivateKeyInfo), whose encrypted bytes go to the output
	/// as they are read.
	/// </summary>
	internal sealed class EncryptedDataCodec : BerElement
	{
		internal IntegerDecoder Version;
		internal RecipientSet EncryptedAttributes;
		internal EncryptedContent PrivateKeyInfo;

		public EncryptedDataCodec(IBlockWriter2 output)
		{
			Version = new IntegerDecoder();
			EncryptedAttributes = new RecipientSet();
			PrivateKeyInfo = new EncryptedContent(output);
			tag = 48;
		}

		public override void WriteTo(BerCodec writer)
		{
			BerCodec encoder = new BerCodec();
			Version.WriteTo(encoder);
			EncryptedAttributes.WriteTo(encoder);
			PrivateKeyInfo.WriteTo(encoder);
			encoder.SetDepth(tag);
			writer.WriteEncodedValue(encoder.BuildEncodedValue());
		}

		/// <summary>Each field must finish before the next starts; an unfinished one returns the position for a later retry.</summary>
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			BerElement[] fields = new BerElement[] { Version, EncryptedAttributes, PrivateKeyInfo };
			for (int index = 0; index < fields.Length; index++)
			{
				position = fields[index].Decode(buffer, position);
				if (!fields[index].finished)
				{
					return position;
				}
			}
			return SkipEndOfContents(buffer, position);
		}

		/// <summary>The set of the message's recipients.</summary>
		internal sealed class RecipientSet : ConstructedValue
		{
			public override void WriteTo(BerCodec writer)
			{
				BerCodec encoder = new BerCodec();
				for (int index = 0; index < GetChildCount(); index++)
				{
					GetChild(index).WriteTo(encoder);
				}
				encoder.SetDepth(tag);
				writer.WriteEncodedValue(encoder.BuildEncodedValue());
			}

			protected internal override BerElement CreateChild()
			{
				return new SignedInfoCodec();
			}
		}

		/// <summary>
		/// The encrypted content: its content type (R), its encryption algorithm with the algorithm's
		/// parameters (G) and the encrypted bytes ([0]), handed to the output.
		/// </summary>
		internal sealed class EncryptedContent : BerElement
		{
			internal ObjectIdentifierDecoder R;
			internal SignatureCodec G;
			internal DataContentParser Content;

			public EncryptedContent(IBlockWriter2 output)
			{
				R = new ObjectIdentifierDecoder();
				G = new SignatureCodec();
				Content = new DataContentParser(output);
				Content.SetTag(128);
				// The encrypted bytes come as one primitive [0] or, streamed, as a constructed one.
				Content.SetValidateOnRead(false);
				tag = 48;
			}

			public override void WriteTo(BerCodec writer)
			{
				BerCodec encoder = new BerCodec();
				R.WriteTo(encoder);
				G.WriteTo(encoder);
				Content.WriteTo(encoder);
				encoder.SetDepth(tag);
				writer.WriteEncodedValue(encoder.BuildEncodedValue());
			}

			protected internal override int DecodeContent(byte[] buffer, int position)
			{
				BerElement[] fields = new BerElement[] { R, G, Content };
				for (int index = 0; index < fields.Length; index++)
				{
					position = fields[index].Decode(buffer, position);
					if (!fields[index].finished)
					{
						return position;
					}
				}
				return SkipEndOfContents(buffer, position);
			}
		}
	}
}
