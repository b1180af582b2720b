using System;
namespace QuadeRix
{
	/// <summary>
	/// A SEQUENCE of an OID and [0] explicit content. Only OID 1.2.840.113549.1.9.22.1 is decoded.
	/// </summary>
	internal sealed class EncryptedContentInfo : Asn1Element
	{
		internal ObjectIdentifierValue header = new ObjectIdentifierValue();
		internal WrapperEncoder content = new WrapperEncoder(160);
		public EncryptedContentInfo()
		{
			this.Tag = 48;
		}

		public override void Write(BerCodec2 a)
		{
			BerCodec2 encoder = new BerCodec2();
			this.header.Write(encoder);
			this.content.Write(encoder);
			encoder.SetTagValue(this.Tag);
			a.WriteRawBytes(encoder.BuildEncodedValue(), encoder.GetUseDefiniteLength(), encoder.GetWrittenCount(), encoder.GetUseIndefinite());
		}

		public override void Read(BerCodec2 a)
		{
			BerCodec2 reader = a.CreateChildReader();
			this.CheckClass(reader);
			this.header.Read(reader);
			ProtocolException error = null;
			if (TextHelper2.Matches<string, string>(this.header.Oid, "1.2.840.113549.1.9.22.1", 598, 609))
			{
				this.content.SetInner(reader, new ContentTypeValue());
			}
			else
			{
				// The error is deferred until after the end-of-contents is skipped, which keeps
				// the reader aligned.
				error = new ProtocolException(224, PathAndCryptoSupport.JoinPaths<string, string>("Unrecognized Content-Type object identifier ", this.header.Oid, 736, 711));
			}
			reader.SkipEndOfContents();
			if (error != null)
			{
				throw error;
			}
		}

		internal sealed class OidContext
		{
			internal string oid;
			internal int length;
			internal OidContext()
			{
			}
		}
	}
}
