using System;
using System.IO;

namespace AS2Connector34y
{
	internal sealed class TbsCertificateEncoder : Asn1Node
	{
		internal RdnSequenceEncoder Sequence = new RdnSequenceEncoder();

		public override void Encode(DerCodec encoder)
		{
			Sequence.WriteSegment(encoder);
		}

		public override int Decode(byte[] data, int offset)
		{
			int result;
			if (!ahk)
			{
				offset = Sequence.Decode(data, offset);
				ahk = Sequence.ahk;
				result = offset;
			}
			else
			{
				result = offset;
			}
			return result;
		}

		internal sealed class StreamState
		{
			internal System.IO.MemoryStream Buffer;
			internal ByteArrayStream Source;
			internal dt Target;
			internal int Position;
		}
	}
}
