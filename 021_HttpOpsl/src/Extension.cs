/*
 * Element made of a CharBuffer, an optional AsnElement and an Asn1Container, and the middle
 * element is encoded only when Critical.G() holds. During decoding, ReadCritical inspects the
 * value at the current offset once, guarded by criticalState, to decide whether that middle
 * element is read.
 */
namespace HttpOpsl
{
	internal sealed class Extension : AsnElement
	{
		internal CharBuffer KeyIdentifier;

		internal AsnElement Critical;

		internal Asn1Container Value;

		/// <summary>
		/// Set once ReadCritical has run, so later Decode calls keep the earlier presence decision
		/// and skip the check.
		/// </summary>
		private KeyDerivation.FlagHolder criticalState;

		public Extension()
		{
			criticalState = new KeyDerivation.FlagHolder
			{
				Enabled = false
			};
			KeyIdentifier = new CharBuffer();
			Critical = new AsnElement();
			Value = new Asn1Container();
			th = 48;
			Critical.G(1);
		}

		public override void Encode(BerReader output)
		{
			BerReader inner = new BerReader();
			KeyIdentifier.Encode(inner);
			if (Critical.G())
			{
				Critical.Encode(inner);
			}
			Value.Encode(inner);
			inner.SetLength(th);
			output.WriteEncodedChunk(inner.EncodeChunk());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = KeyIdentifier.x(data, offset);
			if (!KeyIdentifier.a)
			{
				return offset;
			}
			// If no bytes remain after the CharBuffer, decoding ends here: Value is not read and j
			// is not called.
			if (!criticalState.Enabled)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				ReadCritical(data, offset);
			}
			if (Critical.G())
			{
				offset = Critical.x(data, offset);
			}
			offset = Value.x(data, offset);
			if (!Value.a)
			{
				return offset;
			}
			offset = j(data, offset);
			return offset;
		}

		private void ReadCritical(byte[] data, int offset)
		{
			// k must return exactly 1 for the middle element to be marked present. Any other value
			// marks it absent and leaves the offset unchanged for Value.
			if (k(data, offset) == 1)
			{
				Critical.h(true);
			}
			else
			{
				Critical.h(false);
			}
			criticalState.Enabled = true;
		}
	}
}
