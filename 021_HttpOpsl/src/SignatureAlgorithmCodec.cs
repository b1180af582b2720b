/*
 * Encodes and decodes a SEQUENCE (tag 48) holding an OID in Identifier and an optional Inner
 * element. During Decode the OID chooses the concrete type of Inner. UpdateState runs once per
 * instance and may call Inner.h(false) before Inner.G() is consulted.
 */
namespace HttpOpsl
{
	internal class SignatureAlgorithmCodec
		: AsnElement
	{
		/// <summary>
		/// Starts false and becomes true in UpdateState, so Decode calls UpdateState at most once
		/// per instance.
		/// </summary>
		private KeyDerivation.FlagHolder lengthChecked;
		internal CharBuffer Identifier;
		public AsnElement Inner;

		public SignatureAlgorithmCodec()
		{
			this.lengthChecked = new KeyDerivation.FlagHolder();
			Identifier = new CharBuffer();
			Inner = new AsnElement();
			bool initial = false;
			this.lengthChecked.Enabled = initial;
			this.th = 48;
			 Inner.k(false);
			 Inner.h(true);
		}

		public override void Encode(BerReader writer)
		{
			object content = new BerReader();
			Identifier.Encode((BerReader)content);
			if (Inner.G())
			{
				Inner.Encode(content as BerReader);
			}
			(content as BerReader).SetLength(th);
			writer.WriteEncodedChunk(((BerReader)content).EncodeChunk());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Identifier.Decode(data, offset);
			// Stops after the OID when Identifier.a is false, or when tq is set and fewer than two
			// bytes remain; for example, with data.Length 10 and offset 9, the test 10 < 10 fails.
			// The test also keeps offset + 1 inside data before UpdateState passes it to k.
			if (!(Identifier.a && (!tq || offset + 1 < data.Length)))
			{
				return offset;
			}
			if (!this.lengthChecked.Enabled)
			{
				this.UpdateState(Identifier.tk + Identifier.D, data, offset);
			}
			if (Inner.G())
			{
				// The four OID tests run in order, and the first one that CharsetComparer.y
				// accepts replaces Inner. With no match, Inner keeps its current object.
				if (CharsetComparer.y<string, string>(Identifier.h, "1.2.840.113549.1.1.10", 'ĕ', 342))
				{
					Inner = new AuthenticatedAttributes();
				}
				else if (CharsetComparer.y<string, string>(Identifier.h, "1.2.840.10045.2.1", 'ɟ', 540))
				{
					Inner = new CharBuffer();
				}
				else if (CharsetComparer.y<string, string>(Identifier.h, "1.2.840.113549.1.1.7", 'Ǘ', 404))
				{
					Inner = new TaggedAlgorithmParameters();
				}
				else if (CharsetComparer.y<string, string>(Identifier.h, "1.2.840.113549.1.1.9", '̢', 865))
				{
					Inner = new Asn1Container();
				}
				offset = Inner.Decode(data, offset);
				if (!Inner.a)
				{
					return offset;
				}
				Inner.d();
			}
			offset = this.j(data, offset);
			return offset;
		}

		/// <summary>
		/// Decode passes Identifier.tk + Identifier.D as end. With tq set, the test reads k at
		/// offset and offset + 1, and otherwise it compares end with this.D. Either way
		/// lengthChecked becomes true afterwards.
		/// </summary>
		protected internal void UpdateState(int end, byte[] data, int offset)
		{
			if (tq)
			{
				if (this.k(data, offset) == 0 && this.k(data, offset + 1) == 0)
				{
					Inner.h(false);
				}
			}
			else
			{
				if (end >= this.D)
				{
					Inner.h(false);
				}
			}
			this.lengthChecked.Enabled = true;
		}
	}
}
