/*
 * Decodes and encodes a SEQUENCE of a modulus and an exponent, both read with BitStringDecoder in
 * that order. SubjectPublicKeyInfo builds one for key bits whose algorithm identifier is
 * 1.2.840.113549.1.1.1.
 */
using QuadeRix;
using System.Net.Sockets;
using System.Net.Security;
using nsoftware.Sys.Internal.Public;
namespace QuadeRix
{
	internal sealed class RsaPublicKeyParser : BerElement
	{
		internal BitStringDecoder Modulus;
		internal BitStringDecoder Exponent;
		public RsaPublicKeyParser()
		{
			Modulus = new BitStringDecoder();
			Exponent = new BitStringDecoder();
			tag = 48;
		}
		public override void WriteTo(BerCodec writer)
		{
			BerCodec encoder = new BerCodec();
			this.Modulus.WriteTo(encoder);
			Exponent.WriteTo(encoder);
			encoder.SetDepth(tag);
			writer.WriteEncodedValue(encoder.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			position = this.Modulus.Decode(buffer, position);
			bool done = this.Modulus.finished;
			int result;
			if (!done)
			{
				result = position;
			}
			else
			{
				position = Exponent.Decode(buffer, position);
				done = Exponent.finished;
				if (!done)
				{
					result = position;
				}
				else
				{
					// The sequence is closed only once the exponent has finished.
					position = SkipEndOfContents(buffer, position);
					result = position;
				}
			}
			return result;
		}
	}
}
