/*
 * Encodes and parses a constructed value made of a TextLineEncoder header, a ContentInfo body and
 * an optional SignedPayloadCodec trailer, tagged 48, the DER SEQUENCE tag. WriteTo encodes the
 * parts into a fresh DerCodec before wrapping them. Process reads the parts in order and returns
 * early whenever one is incomplete.
 */
#nullable disable
namespace AS2Connector34y;

internal sealed class ChainedEncoder : Asn1Node
{
	internal TextLineEncoder Header = new TextLineEncoder();

	internal ContentInfo Body = new ContentInfo();

	internal SignedPayloadCodec Trailer = new SignedPayloadCodec();

	private bool trailerChecked = false;

	public ChainedEncoder()
	{
		u = 48;
	}

	public override void WriteTo(DerCodec output)
	{
		object dst = new DerCodec();
		Header.mT(dst as DerCodec);
		Body.mT(dst as DerCodec);
		if (Trailer.Q())
		{
			Trailer.mT((DerCodec)dst);
		}
		(dst as DerCodec).SetMarker(u);
		output.WriteEncoded(((DerCodec)dst).EncodeResult());
	}

	protected internal override int Process(byte[] data, int offset)
	{
		offset = Header.oc(data, offset);
		if (!Header.ahk)
		{
			return offset;
		}
		offset = Body.oc(data, offset);
		if (!Body.ahk)
		{
			return offset;
		}
		// The trailer check runs once, and only after a byte past the body is available; a
		// following byte of 48 turns the trailer on.
		if (!trailerChecked)
		{
			if (offset >= data.Length)
			{
				return offset;
			}
			CheckTrailer(data, offset);
		}
		if (Trailer.Q())
		{
			offset = Trailer.oc(data, offset);
		}
		offset = t(data, offset);
		return offset;
	}

	private void CheckTrailer(byte[] data, int offset)
	{
		if (V(data, offset) == 48)
		{
			Trailer.F(true);
		}
		trailerChecked = true;
	}
}
