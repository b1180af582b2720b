/*
 * Encodes and decodes two nested ASN.1 SEQUENCE elements, each a header and body followed by one
 * optional part: ContentWriter ends with an optional TrailerWriter, and TrailerWriter ends with an
 * optional integer. Decoding goes part by part and returns the offset reached as soon as a part is
 * incomplete. The optional part is detected once by peeking at its tag byte, and WriteTo emits it
 * only when that detection enabled it.
 */
using System.Text;

namespace SFTPConnector10U {
	internal sealed class ContentWriter : AsnElement
	{
		internal PreAuthenticationHelper HeaderWriter;
		internal ContentTypeSelector BodyWriter;
		internal TrailerWriter FooterWriter;

		public ContentWriter()
		{
			this.HeaderWriter = new PreAuthenticationHelper();
			BodyWriter = new ContentTypeSelector();
			FooterWriter = new TrailerWriter();
			WasEncoded = false;
			this.Tag = 48;
		}

		public override void WriteTo(Asn1Reader writer)
		{
			Asn1Reader inner = new Asn1Reader();
			this.HeaderWriter.WriteTo(inner);
			BodyWriter.WriteTo(inner);
			if (FooterWriter.GetAcceptsInput())
				FooterWriter.WriteTo(inner);
			inner.SetOffset(this.Tag);
			writer.WriteEncoded(inner.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = this.HeaderWriter.Decode(data, offset);
			if (!this.HeaderWriter.IsComplete)
				return offset;
			offset = BodyWriter.Decode(data, offset);
			if (!BodyWriter.IsComplete)
				return offset;
			// If the input ends right after the body, decoding returns here with the trailer check
			// still pending.
			if (!WasEncoded)
			{
				if (offset >= data.Length)
					return offset;
				CheckOptionalTrailer(data, offset);
			}
			if (FooterWriter.GetAcceptsInput())
				offset = FooterWriter.Decode(data, offset);
			offset = DecodeEndOfContent(data, offset);
			return offset;
		}

		private void CheckOptionalTrailer(byte[] data, int offset)
		{
			// Only a SEQUENCE tag (48) switches the trailer on; any other byte leaves it as it
			// was, so decoding goes straight to the end-of-content step.
			if (this.ReadByteAt(data, offset) == 48)
				FooterWriter.SetAcceptsInput(true);
			WasEncoded = true;
		}
	}

	internal sealed class TrailerWriter : AsnElement
	{
		internal RsaKeyEncoder HeaderWriter = new RsaKeyEncoder();
		internal AsnOctetStringElement BodyWriter = new AsnOctetStringElement();
		internal AsnIntegerElement FooterWriter = new AsnIntegerElement();
		private bool footerChecked = false;

		public TrailerWriter()
		{
			this.Tag = 48;
		}

		public override void WriteTo(Asn1Reader writer)
		{
			Asn1Reader inner = new Asn1Reader();
			this.HeaderWriter.WriteTo(inner);
			BodyWriter.WriteTo(inner);
			if (FooterWriter.GetAcceptsInput())
				FooterWriter.WriteTo(inner);
			inner.SetOffset(this.Tag);
			writer.WriteEncoded(inner.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = this.HeaderWriter.Decode(data, offset);
			if (!this.HeaderWriter.IsComplete)
				return offset;
			offset = BodyWriter.Decode(data, offset);
			if (!BodyWriter.IsComplete)
				return offset;
			if (!footerChecked)
			{
				if (offset >= data.Length)
					return offset;
				CheckOptionalFooter(data, offset);
			}
			if (FooterWriter.GetAcceptsInput())
				offset = FooterWriter.Decode(data, offset);
			offset = DecodeEndOfContent(data, offset);
			return offset;
		}

		private void CheckOptionalFooter(byte[] data, int offset)
		{
			// Unlike CheckOptionalTrailer, this sets the flag either way: true only when the next
			// byte is the INTEGER tag 2, false otherwise.
			FooterWriter.SetAcceptsInput(this.ReadByteAt(data, offset) == 2);
			footerChecked = true;
		}

		internal sealed class StringBuilderHolder
		{
			internal StringBuilder Builder;

			internal StringBuilderHolder()
			{
			}
		}

		internal sealed class ContextHolder
		{
			internal MelmeTro.RSBContext Context;
			internal string Name;

			internal ContextHolder()
			{
			}
		}
	}
}
