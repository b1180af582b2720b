using System;
namespace QuadeRix
{
	/// <summary>
	/// A bag has an OID, [0] explicit content and an optional SET of attributes. The OID decides
	/// how the content is decoded.
	/// </summary>
	internal sealed class ContentTypeInfo : Asn1Element
	{
		internal ObjectIdentifierType contentType = new ObjectIdentifierType();
		internal WrapperEncoder content = new WrapperEncoder(160);
		internal Pkcs12AttributeSet2 attributes = new Pkcs12AttributeSet2();
		public ContentTypeInfo()
		{
			this.Tag = 48;
		}

		public override void Write(BerCodec2 a)
		{
			BerCodec2 encoder = new BerCodec2();
			this.contentType.Write(encoder);
			this.content.Write(encoder);
			if (this.attributes.IsDefinite())
			{
				this.attributes.SetTag(49);
				this.attributes.Write(encoder);
			}
			encoder.SetTagValue(this.Tag);
			a.WriteRawBytes(encoder.BuildEncodedValue(), encoder.GetUseDefiniteLength(), encoder.GetWrittenCount(), encoder.GetUseIndefinite());
		}

		public override void Read(BerCodec2 a)
		{
			BerCodec2 reader = a.CreateChildReader();
			this.CheckClass(reader);
			this.contentType.Read(reader);
			ProtocolException error = null;
			if (TextHelper2.Matches<string, string>(this.contentType.Oid, "1.2.840.113549.1.12.10.1.2", 228, 211))
			{
				// Bag OID ending 10.1.2 is decoded as a two-field sequence, and 10.1.3 as
				// encrypted content.
				this.content.SetInner(reader, new ContentTypeSequence());
			}
			else if (TextHelper2.Matches<string, string>(this.contentType.Oid, "1.2.840.113549.1.12.10.1.3", 276, 291))
			{
				this.content.SetInner(reader, new EncryptedContentInfo());
			}
			else
			{
				// The error is only recorded here, so the attributes and end-of-contents are still
				// consumed before it is thrown.
				error = new ProtocolException(224, PathAndCryptoSupport.JoinPaths<string, string>("Unrecognized Content-Type object identifier ", this.contentType.Oid, 1007, 968));
			}
			// Tag 49 is SET, which marks the optional attributes.
			if (reader.TryReadUnsignedByte() == 49)
			{
				this.attributes.SetDefiniteLength(true);
				this.attributes.Read(reader);
			}
			else
			{
				this.attributes.SetDefiniteLength(false);
			}
			reader.SkipEndOfContents();
			if (error != null)
			{
				throw error;
			}
		}
	}
}
