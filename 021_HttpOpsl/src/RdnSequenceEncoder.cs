/*
 * Encodes a SEQUENCE (tag 48) whose items must all be RelativeDistinguishedNameEncoder instances,
 * and CreateChild supplies that same type for new children. A static helper sets the Method of a
 * WebRequest.
 */
namespace HttpOpsl
{
	internal sealed class RdnSequenceEncoder
		: Asn1Collection
	{
		public RdnSequenceEncoder()
		{
			   this.th = 48;
		}

		public override void Encode(BerReader writer)
		{
			object content = new BerReader();
			for (int index = 0; index < this.x.G(); ++index)
			{
				// Throwing here leaves writer untouched, because items are gathered in the scratch
				// buffer and written only after the whole loop succeeds.
				if (!(this.x.N(index) is RelativeDistinguishedNameEncoder))
					throw new HttpOpsException(222, "Type validation error in RDNSequence.");

				((RelativeDistinguishedNameEncoder)this.x.N(index)).Encode(content as BerReader);
			}
			((BerReader)content).SetLength(th);
			writer.WriteEncodedChunk((content as BerReader).EncodeChunk());
		}

		protected internal override AsnElement CreateChild()
		{
			object child = new RelativeDistinguishedNameEncoder();
			return (AsnElement)child;

		}

		internal static void ApplyMethod<T0, T1>(T1 request, T0 method, char selector, int seed) where T0: class where T1: System.Net.WebRequest
		{
			request.Method = (string)(object)method;
		}
	}
}
