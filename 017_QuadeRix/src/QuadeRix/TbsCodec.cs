namespace QuadeRix
{
	/// <summary>
	/// A certificate's issuer and serial number (a sequence of the issuer's name and the serial
	/// number): how a CMS signer or recipient names its certificate.
	/// </summary>
	internal sealed class TbsCodec : BerElement
	{
		internal OctetString HeaderCodec;
		internal DataReaderHelper BodyCodec;

		public TbsCodec()
		{
			HeaderCodec = new OctetString();
			BodyCodec = new DataReaderHelper();
			tag = 48;
		}

		// The issuer and the serial number under the names some callers give them.
		internal OctetString I { get { return HeaderCodec; } set { HeaderCodec = value; } }
		internal DataReaderHelper l { get { return BodyCodec; } set { BodyCodec = value; } }

		public override void WriteTo(BerCodec writer)
		{
			BerCodec encoder = new BerCodec();
			HeaderCodec.WriteTo(encoder);
			BodyCodec.WriteTo(encoder);
			encoder.SetDepth(tag);
			writer.WriteEncodedValue(encoder.BuildEncodedValue());
		}

		/// <summary>The issuer must finish before the serial number starts; an unfinished one returns the position for a later retry.</summary>
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			position = HeaderCodec.Decode(buffer, position);
			if (!HeaderCodec.finished)
			{
				return position;
			}
			position = BodyCodec.Decode(buffer, position);
			if (!BodyCodec.finished)
			{
				return position;
			}
			return SkipEndOfContents(buffer, position);
		}
	}
}
