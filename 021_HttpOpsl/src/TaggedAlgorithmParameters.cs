/*
 * Decodes and encodes a SEQUENCE of three context-tagged fields: [0] Algorithm, [1] Parameters and
 * [2] OptionalParameters. The constructor presets Algorithm's OID to the SHA-1 OID 1.3.14.3.2.26,
 * so Decode keeps that value when [0] is absent. Encode omits [0] and [1] whenever
 * CharsetComparer.y returns true for their OID against that same string.
 */
namespace HttpOpsl
{
	internal sealed class TaggedAlgorithmParameters
		: CharBuffer
	{
		internal SignatureAlgorithmCodec Algorithm = new SignatureAlgorithmCodec();
		internal MaskGenAlgorithm Parameters = new MaskGenAlgorithm();
		internal SignatureAlgorithmCodec OptionalParameters = new SignatureAlgorithmCodec();

		public TaggedAlgorithmParameters()
		{
			   this.th = 48;
			   this.Algorithm.Identifier.h = "1.3.14.3.2.26";
		}

		protected internal override void OnReset()
		{
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			// Each tag is tested once, at the current offset and in the order 160, 161, 162 ([0],
			// [1], [2]), so an element that appears out of order is not read. Each field that is
			// present gets a fresh instance, filled through v from the tagged element's g.
			if (this.k(data, offset) == 160)
			{
				AsnElement tagged = new AsnElement();
				tagged.G(160);
				offset = (tagged as AsnElement).Decode(data, offset);
				this.Algorithm = new SignatureAlgorithmCodec();
				this.Algorithm.v(tagged.g);
			}
			if (this.k(data, offset) == 161)
			{
				AsnElement tagged = new AsnElement();
				tagged.G(161);
				offset = tagged.Decode(data, offset);
				this.Parameters = new MaskGenAlgorithm();
				this.Parameters.v((tagged as AsnElement).g);
			}
			if (this.k(data, offset) == 162)
			{
				AsnElement tagged = new AsnElement();
				tagged.G(162);
				offset = (tagged as AsnElement).Decode(data, offset);
				this.OptionalParameters = new SignatureAlgorithmCodec();
				this.OptionalParameters.v((tagged as AsnElement).g);
			}
			// a is set even when no tag matched, and in that case the offset comes back unchanged.
			this.a = true;
			return offset;
		}

		public override void Encode(BerReader writer)
		{
			object content = new BerReader();
			if (!CharsetComparer.y<string, string>(this.Algorithm.Identifier.h, "1.3.14.3.2.26", 'Ɨ', 468))
			{
				object tagged0 = new BerReader();
				this.Algorithm.Encode((BerReader)tagged0);
				((BerReader)tagged0).SetLength(160);
				(content as BerReader).WriteEncodedChunk(((BerReader)tagged0).EncodeChunk());
			}
			if (!CharsetComparer.y<string, string>(this.Parameters.Digest.Identifier.h, "1.3.14.3.2.26", 'ί', 1004))
			{
				object tagged1 = new BerReader();
				this.Parameters.Encode(tagged1 as BerReader);
				((BerReader)tagged1).SetLength(161);
				((BerReader)content).WriteEncodedChunk((tagged1 as BerReader).EncodeChunk());
			}
			// [2] is written on every call, with no test against a default.
			object tagged2 = new BerReader();
			this.OptionalParameters.Encode((BerReader)tagged2);
			((BerReader)tagged2).SetLength(162);
			((BerReader)content).WriteEncodedChunk(((BerReader)tagged2).EncodeChunk());
			(content as BerReader).SetLength(th);
			writer.WriteEncodedChunk(((BerReader)content).EncodeChunk());
		}

		internal static nint GetCertificateChain(nint certificate, short selector, char seed)
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainContext(certificate);
		}

		internal static string[] SplitString<T0>(T0 text, char[] separators, int selector, short seed) where T0: class
		{
			return ((string)(object)text).Split(separators);
		}

		internal static bool ExportPfx<T0>(nint store, nsoftware.Sys.Internal.Public.CRYPT_BLOB blob, T0 password, uint flags, char selector, char seed) where T0: class
		{
			// Casts password to string and forwards every argument to PFXExportCertStore,
			// returning its result.
			return nsoftware.Sys.Internal.Public.WinSSL.PFXExportCertStore(store, blob, (string)(object)password, flags);
		}
	}
}
