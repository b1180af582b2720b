/*
 * Pairs an AlgorithmIdentifier with a NullParameters element. Encode writes both into one buffer
 * wrapped with th (48), and Decode reads them back in the same order.
 */
namespace HttpOpsl
{
	internal sealed class AlgorithmIdentifier2 : AsnElement
	{
		internal AlgorithmIdentifier Algorithm = new AlgorithmIdentifier();

		internal NullParameters Parameters = new NullParameters();

		public AlgorithmIdentifier2()
		{
			th = 48;
		}

		public override void Encode(BerReader output)
		{
			BerReader inner = new BerReader();
			Algorithm.Encode(inner);
			Parameters.Encode(inner);
			inner.SetLength(th);
			output.WriteEncodedChunk(inner.EncodeChunk());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			// Each child's x advances the offset and sets its a flag. When a child fails, decoding
			// stops at the offset that child reached and j is not called.
			offset = Algorithm.x(data, offset);
			if (!Algorithm.a)
			{
				return offset;
			}
			offset = Parameters.x(data, offset);
			if (!Parameters.a)
			{
				return offset;
			}
			offset = j(data, offset);
			return offset;
		}
	}
}
