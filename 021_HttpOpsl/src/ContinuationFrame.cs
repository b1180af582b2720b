/*
 * Holds one CONTINUATION frame for the stream given to the constructor. Parse copies the payload
 * and decodes it into Children with HeadersFrame.DecodeHeaders, using the header table of that
 * stream's connection, and Http2Stream.HandleContinuation reads the result through GetHeaders.
 * ToBytes writes the stored payload back out.
 */
using System.Diagnostics.Contracts;

namespace HttpOpsl
{
	#region CONTINUATION
	internal sealed class ContinuationFrame : Http2Frame
	{
		private Http2Stream stream;
		public BracketList GetHeaders()
		{
			object headers = Children;
			return (headers as BracketList);
		}

		public ContinuationFrame(Http2Stream owner)
			: base()
		{
			Payload = null;
			Children = new BracketList();
			stream = null;
			stream = owner;
		}

		public bool HasEndHeaders()
		{ 
			// END_HEADERS is tested as bit 0x04 of the value GetFrameType() returns.
			bool endHeaders = (GetFrameType() & 0x04) == 0x04;
			return endHeaders;
		}

		public override byte[] ToBytes()
		{
			object buffer = new PacketBuffer();
			(buffer as PacketBuffer).WriteBytes(Payload);
			SetFlags(9);
			SetPayload((buffer as PacketBuffer).ToArray());
			var bytes = base.ToBytes();
			return (bytes as byte[]);
		}

		public override void Parse(byte[] data)
		{
			base.Parse(data);
			object reader = new PacketBuffer(GetPayload());
			Payload = (reader as PacketBuffer).ReadRemaining();
			Children = HeadersFrame.DecodeHeaders(Payload, 0, GetLength(), stream.GetConnection().GetOutboundHeaders());
		}

	}
	#endregion
}
