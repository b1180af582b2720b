namespace SmtpOpsu
{
	/// <summary>
	/// A PKCS#7 content info: the content type identifier followed by the content wrapped in
	/// context tag 160, decoded as data, signed data or encrypted data by its type. Given a sink,
	/// the bytes of data content are handed to it as well.
	/// </summary>
	internal sealed class ContentInfoDecoder : AsnElement
	{
		internal AsnBase ContentType = new AsnBase();
		internal OptionalTaggedValue decoders = new OptionalTaggedValue(160);
		private ContextArgs sink;

		public ContentInfoDecoder()
		{
			ExpectedTag = 48;
			decoders.SetAllowEmpty(false);
		}

		public ContentInfoDecoder(ContextArgs args) : this()
		{
			this.sink = args;
		}

		public override void Encode(Asn1Codec writer)
		{
			Asn1Codec inner = new Asn1Codec();
			ContentType.Encode(inner);
			if (decoders.Wrapped != null)
			{
				decoders.Encode(inner);
			}
			inner.SetIdentifier(ExpectedTag);
			writer.WriteEncoded(inner.BuildEncoding());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			int end = offset + ContentLength;
			offset = ContentType.ReadFrom(data, offset);
			if (!ContentType.IsComplete)
			{
				return offset;
			}
			// The content is optional: a content info that ends after its type has none.
			if (IsIndefinite ? offset < data.Length && ReadByte(data, offset) != 0 : offset < end)
			{
				decoders.SetAllowEmpty(true);
				if (ContentType.Oid == "1.2.840.113549.1.7.1")
				{
					offset = decoders.ParseWithField(data, offset, new DataContentInfo(sink));
				}
				else if (ContentType.Oid == "1.2.840.113549.1.7.2")
				{
					offset = decoders.ParseWithField(data, offset, new SignedData(sink));
				}
				else if (ContentType.Oid == "1.2.840.113549.1.7.6")
				{
					offset = decoders.ParseWithField(data, offset, new ContentInfo());
				}
				else
				{
					offset = decoders.ReadFrom(data, offset);
				}
				if (!decoders.IsComplete)
				{
					return offset;
				}
			}
			return SkipEndOfContent(data, offset);
		}
	}

	/// <summary>
	/// The octet string of data content; once read, its bytes go to the sink, when there is one.
	/// </summary>
	internal sealed class DataContentInfo : KeyFrame
	{
		private readonly ContextArgs sink;

		public DataContentInfo()
		{
		}

		public DataContentInfo(ContextArgs args)
		{
			this.sink = args;
		}

		protected internal override void OnComplete()
		{
			if (this.sink != null)
			{
				this.sink.Write(Content, 0, Content.Length);
			}
		}
	}
}
