/*
 * Encodes a SEQUENCE (tag 48) of the Algorithm octet string followed by the PublicKey integer.
 * GetKeyBlob forwards to CertLib.GetPublicKeyBlob once key XOR check equals 69.
 */
namespace shared30l
{
	internal sealed class PublicKeyInfoSequence : Asn1Object
	{
		internal Asn1OctetString Algorithm = new Asn1OctetString();
		internal Asn1Int PublicKey = new Asn1Int();
		public PublicKeyInfoSequence() : base()
		{
			Tag = 48;
		}
		public override void Encode(AsnStream output)
		{
			AsnStream inner = new AsnStream();
			Algorithm.Encode(inner);
			PublicKey.Encode(inner);
			inner.SetTag(Tag);
			output.WriteRaw(inner.BuildBytes(), inner.GetDefiniteMode(), inner.GetBytesWritten(), inner.GetNullTerminated());
		}

		public override void DecodeFrom(AsnStream input)
		{
			AsnStream inner = input.Duplicate();
			CheckTagExact(inner);
			// Both members are read from the same inner stream, so Algorithm must be decoded
			// before PublicKey.
			Algorithm.DecodeFrom(inner);
			PublicKey.DecodeFrom(inner);
			inner.ReadEndOfContents();
		}

		internal static byte[] GetKeyBlob(nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO info, int key, int check)
		{
			while ((check ^ key) != 69)
			{
			}
			return nsoftware.Sys.Internal.Public.CertLib.GetPublicKeyBlob(info);
		}
	}
}
