/*
 * Sequence of a CertificateUtils and an AsnSetField, encoded into a buffer wrapped with th (48).
 * Decode reads them in the same order and stops at the first child whose a flag is false.
 * TagBuffer is a plain holder of a length and a byte array.
 */
using System;

namespace HttpOpsl
{
	internal sealed class SubjectPublicKeyInfo2 : AsnElement
	{
		internal sealed class TagBuffer
		{
			internal int Length;

			internal byte[] Data;

			internal TagBuffer()
			{
			}
		}

		internal CertificateUtils Version = new CertificateUtils();

		internal AsnSetField PublicKey = new AsnSetField();

		public SubjectPublicKeyInfo2()
		{
			th = 48;
		}

		public override void Encode(BerReader output)
		{
			BerReader inner = new BerReader();
			Version.Encode(inner);
			PublicKey.Encode(inner);
			inner.SetLength(th);
			output.WriteEncodedChunk(inner.EncodeChunk());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Version.x(data, offset);
			if (!Version.a)
			{
				return offset;
			}
			offset = PublicKey.x(data, offset);
			if (!PublicKey.a)
			{
				return offset;
			}
			offset = j(data, offset);
			return offset;
		}
	}
}
