/*
 * Wraps an RdnSequenceEncoder. Encode writes it straight to the caller's writer with no tag of its
 * own, and Decode copies its a flag. The static helpers test a character for whitespace and read a
 * finished hash.
 */
namespace HttpOpsl
{
	internal sealed class NameSequenceCodec
		: AsnElement
	{
		internal RdnSequenceEncoder RdnSequence = new RdnSequenceEncoder();

		public NameSequenceCodec()
		{
		}

		public override void Encode(BerReader writer)
		{
			this.RdnSequence.Encode(writer);
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			// Once a is set, a repeated Decode returns the offset unchanged without reading
			// anything.
			if (this.a)
			{
				return offset;
			}
			offset = this.RdnSequence.Decode(data, offset);
			this.a = this.RdnSequence.a;
			return offset;
		}

		internal static bool IsWhiteSpaceFlag(char value, short selector, int seed)
		{
			return char.IsWhiteSpace(value);
		}

		/// <summary>
		/// This only reads the Hash property and hashes nothing itself.
		/// </summary>
		internal static byte[] ComputeHash<T0>(T0 algorithm, int selector, int seed) where T0: System.Security.Cryptography.HashAlgorithm
		{
			return algorithm.Hash;
		}
	}
}
