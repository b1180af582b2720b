/*
 * Serializes two ASN.1 SEQUENCE elements (tag 48) whose children must all be one type:
 * ContentTypeSelector for the first and EncodingDecoder for the second. WriteTo encodes each child
 * into a separate Asn1Reader buffer, passes the tag to SetOffset, and writes the built result into
 * the caller's writer as one nested encoding. CreateChildElement gives the child type made during
 * decoding.
 */
using System;

namespace SFTPConnector10U {

	internal sealed class ContentInfosSerializer : AsnConstructedElement
	{
		public ContentInfosSerializer()
		{
			this.Tag = 48;
		}

		public override void WriteTo(Asn1Reader writer)
		{
			Asn1Reader inner = new Asn1Reader();
			for (int i = 0; i < this.Children.GetCount(); i++)
			{
				// A child of any other type stops the write with error 222 before anything reaches
				// the outer writer.
				if (!(this.Children.GetAt(i) is ContentTypeSelector))
					throw new SftpException2(222, "Type validation error in ContentInfos.");
				((ContentTypeSelector)this.Children.GetAt(i)).WriteTo(inner);
			}
			inner.SetOffset(this.Tag);
			writer.WriteEncoded(inner.BuildEncoded());
		}

		protected internal override AsnElement CreateChildElement()
		{
			return new ContentTypeSelector();
		}
	}

	internal sealed class SafeContentsSerializer : AsnConstructedElement
	{
		public SafeContentsSerializer()
		{
			this.Tag = 48;
		}

		public override void WriteTo(Asn1Reader writer)
		{
			Asn1Reader inner = new Asn1Reader();
			for (int i = 0; i < this.Children.GetCount(); i++)
			{
				if (!(this.Children.GetAt(i) is EncodingDecoder))
					throw new SftpException2(222, "Type validation error in SafeContents.");
				((EncodingDecoder)this.Children.GetAt(i)).WriteTo(inner);
			}
			inner.SetOffset(this.Tag);
			writer.WriteEncoded(inner.BuildEncoded());
		}

		protected internal override AsnElement CreateChildElement()
		{
			return new EncodingDecoder();
		}
	}
}
