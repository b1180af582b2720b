namespace QuadeRix
{
	/// <summary>
	/// A CMS recipient of an enveloped message (key transport): version, the recipient
	/// certificate's issuer and serial number, the key encryption algorithm and the encrypted
	/// content key.
	/// </summary>
	internal sealed class SignedInfoCodec : BerElement
	{
		internal IntegerDecoder Version;
		internal TbsCodec SignedAlgorithm;
		internal SignatureCodec SignedSignature;
		internal BerElement SignedExtra;

		public SignedInfoCodec()
		{
			Version = new IntegerDecoder();
			SignedAlgorithm = new TbsCodec();
			SignedSignature = new SignatureCodec();
			SignedExtra = new BerElement();
			SignedExtra.SetTag(4);
			tag = 48;
		}

		public override void WriteTo(BerCodec writer)
		{
			BerCodec encoder = new BerCodec();
			Version.WriteTo(encoder);
			SignedAlgorithm.WriteTo(encoder);
			SignedSignature.WriteTo(encoder);
			SignedExtra.WriteTo(encoder);
			encoder.SetDepth(tag);
			writer.WriteEncodedValue(encoder.BuildEncodedValue());
		}

		/// <summary>Each field must finish before the next starts; an unfinished one returns the position for a later retry.</summary>
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			BerElement[] fields = new BerElement[] { Version, SignedAlgorithm, SignedSignature, SignedExtra };
			for (int index = 0; index < fields.Length; index++)
			{
				position = fields[index].Decode(buffer, position);
				if (!fields[index].finished)
				{
					return position;
				}
			}
			return SkipEndOfContents(buffer, position);
		}

		/// <summary>SdbRequest's settings: its items, the domain name (Suffix), prefix, the owner that hears its status (Marker) and a flag.</summary>
		internal sealed class SignedBlockState
		{
			internal ElementList Body;
			internal bool IsOptional;
			internal IFileStatusReporter Marker;
			internal TextBuffer2 Prefix;
			internal TextBuffer2 Suffix;
		}
	}
}
