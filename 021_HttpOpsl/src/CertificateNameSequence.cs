/*
 * Writes and reads a NameSequenceCodec followed by an EmptyNameField as one constructed element.
 * Decode reads the two parts in the same order, and it returns early once a part's a flag is
 * false, so nothing after that part is read.
 */
namespace HttpOpsl
{
	internal sealed class CertificateNameSequence
		: AsnElement
	{
		internal NameSequenceCodec NameSequence = new NameSequenceCodec();
		internal EmptyNameField EmptyField = new EmptyNameField();

		public CertificateNameSequence()
		{
			   // 48 is the BER SEQUENCE tag, and Encode passes it to SetLength after both parts
			   // are in the scratch buffer.
			   this.th = 48;
		}

		public override void Encode(BerReader writer)
		{
			object content = new BerReader();
			NameSequence.Encode((BerReader)content);
			EmptyField.Encode((BerReader)content);
			(content as BerReader).SetLength(th);
			writer.WriteEncodedChunk((content as BerReader).EncodeChunk());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = NameSequence.Decode(data, offset);
			if (!NameSequence.a)
			{
				return offset;
			}
			offset = EmptyField.Decode(data, offset);
			if (!EmptyField.a)
			{
				return offset;
			}
			offset = this.j(data, offset);
			return offset;
		}
	}
}
