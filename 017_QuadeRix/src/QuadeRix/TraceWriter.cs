using MelmeTro;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
	internal sealed class TraceWriter : TraceWriterBase
	{
		public TraceWriter(RfcConnection2 sink, object context)
			: base(null, context)
		{
			Sink = sink;
			// Set so the base engine routes trace calls to this writer.
			hasListener = true;
		}

		public override void OnDataBlock(int direction, long length, byte[] data)
		{
			// Trace output is written only when the sink's GetTimeout returns true; otherwise the
			// data is dropped.
			if (Sink.GetTimeout())
			{
				string text = "";
				// Direction 0 is labelled as sent data; every other value is labelled as received.
				if (direction == 0)
				{
					text = "Send\t";
				}
				else
				{
					text = "Receive\t";
				}
				text = PathAndCryptoSupport.JoinPaths(text, EncodingHelper.DecodeBytesToText(data), 555, 524);
				Sink.WriteLog(text);
			}
		}

		public override void OnMessage(string message)
		{
			Sink.SetName(message);
		}

		public override void OnReceive(byte[] data, string name, string contentType, string value, bool[] flags)
		{
			Sink.SendBuffer(data, name, contentType, value, flags);
		}
	}
}
