/*
 * Encodes a SET (tag 49) whose items must all be CertificateDecoder instances. The items are
 * gathered in a scratch buffer and reach the caller's writer only after every one passes the type
 * check. CreateChild supplies CertificateDecoder for new children.
 */
namespace HttpOpsl
{
	internal sealed class RelativeDistinguishedNameEncoder
		: Asn1Collection
	{
		public RelativeDistinguishedNameEncoder()
		{
			   this.th = 49;
		}

		public override void Encode(BerReader writer)
		{
			object content = new BerReader();
			for (int index = 0; index < this.x.G(); ++index)
			{
				if (!(this.x.N(index) is CertificateDecoder))
					throw new HttpOpsException(222, "Type validation error in RDNSequence.");

				((CertificateDecoder)this.x.N(index)).Encode(content as BerReader);
			}
			((BerReader)content).SetLength(th);
			writer.WriteEncodedChunk((content as BerReader).EncodeChunk());
		}

		protected internal override AsnElement CreateChild()
		{
			object child = new CertificateDecoder();
			return child as AsnElement;
		}

		internal static void ApplyTimeout<T0>(T0 request, int timeout, short selector, int seed) where T0: System.Net.WebRequest
		{
			// WebRequest.Timeout is given in milliseconds.
			request.Timeout = timeout;
		}

	}
}
