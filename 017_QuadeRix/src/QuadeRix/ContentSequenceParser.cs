/*
 * Decodes and writes a SEQUENCE of three parts in a fixed order: a to-be-signed body, an algorithm
 * identifier and a bit string. Each DecodeContent call stops at the first part that has not
 * finished and returns the position, so repeated calls with more data resume where they left off.
 */
using QuadeRix;
namespace QuadeRix
{
	internal sealed class ContentSequenceParser : BerElement
	{
		internal sealed class ParseContext
		{
			internal string Text;
			internal ChannelInfo Source;
			internal string Detail;
			internal MelmeTro.RSBException LastError;
			internal XPathNode Handler;
			internal ParseContext()
			{
			}
		}
		internal SignedDataStructParser SignedData;
		internal SignatureCodec DigestAlgorithm;
		internal BitString SignatureValue;
		// The certificate's to-be-signed part and signature algorithm under the names KeyStore and CertificateStore3 read.
		internal SignedDataStructParser ToBeSigned { get { return SignedData; } set { SignedData = value; } }
		public ContentSequenceParser()
		{
			SignedData = new SignedDataStructParser();
			DigestAlgorithm = new SignatureCodec();
			SignatureValue = new BitString();
			tag = 48;
		}
		public override void WriteTo(BerCodec writer)
		{
			BerCodec encoder = new BerCodec();
			SignedData.WriteTo(encoder);
			DigestAlgorithm.WriteTo(encoder);
			SignatureValue.WriteTo(encoder);
			encoder.SetDepth(tag);
			writer.WriteEncodedValue(encoder.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			position = SignedData.Decode(buffer, position);
			bool done = SignedData.finished;
			int result;
			if (!done)
			{
				result = position;
			}
			else
			{
				position = DigestAlgorithm.Decode(buffer, position);
				done = DigestAlgorithm.finished;
				if (!done)
				{
					result = position;
				}
				else
				{
					position = SignatureValue.Decode(buffer, position);
					done = SignatureValue.finished;
					if (!done)
					{
						result = position;
					}
					else
					{
						// The sequence is closed only after all three parts finish.
						position = SkipEndOfContents(buffer, position);
						result = position;
					}
				}
			}
			return result;
		}
	}
}
