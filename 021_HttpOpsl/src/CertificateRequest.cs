/*
 * Sequence of a CertificateUtils, a VersionField and a ContentInfoCodec, encoded in that order
 * into a buffer wrapped with th (48) and decoded in the same order. The second constructor builds
 * the ContentInfoCodec from a ChunkWriter.
 */
namespace HttpOpsl
{
	internal sealed class CertificateRequest : AsnElement
	{
		internal CertificateUtils Version = new CertificateUtils();

		internal VersionField Reserved = new VersionField();

		internal ContentInfoCodec Attributes = new ContentInfoCodec();

		public CertificateRequest()
		{
			th = 48;
		}

		public CertificateRequest(ChunkWriter writer)
		{
			th = 48;
			// Replaces the codec created by the field initializer, so the writer-based instance is
			// the one that gets encoded and decoded.
			Attributes = new ContentInfoCodec(writer);
		}

		public override void Encode(BerReader output)
		{
			BerReader inner = new BerReader();
			Version.Encode(inner);
			Reserved.Encode(inner);
			Attributes.Encode(inner);
			inner.SetLength(th);
			output.WriteEncodedChunk(inner.EncodeChunk());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			// Decoding stops at the first child whose a flag is false and returns the offset
			// reached so far. j runs only after all three children succeed.
			offset = Version.x(data, offset);
			if (!Version.a)
			{
				return offset;
			}
			offset = Reserved.x(data, offset);
			if (!Reserved.a)
			{
				return offset;
			}
			offset = Attributes.x(data, offset);
			if (!Attributes.a)
			{
				return offset;
			}
			offset = j(data, offset);
			return offset;
		}
	}
}
