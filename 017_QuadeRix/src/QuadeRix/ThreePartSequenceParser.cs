/*
 * Decodes and encodes a SEQUENCE of an integer, a ContentSequenceParser and a trailing
 * NoValidationDecoder, read strictly in that order. Each call returns at the first part that has
 * not finished, so a later call with more data can continue. The closing marker is skipped only
 * after all three parts finish.
 */
using QuadeRix;
using System;
using System.Runtime.InteropServices;
namespace QuadeRix
{
	internal sealed class ThreePartSequenceParser : BerElement
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct CredentialInfo
		{
			internal bool HasPrivateKey;
			internal bool IsDefault;
			internal string Subject;
			internal string Issuer;
			internal IntPtr Handle;
		}
		internal IntegerDecoder Header;
		internal ContentSequenceParser ContentSequence;
		internal NoValidationDecoder OptionalTail;
		public ThreePartSequenceParser()
		{
			Header = new IntegerDecoder();
			ContentSequence = new ContentSequenceParser();
			OptionalTail = new NoValidationDecoder();
			tag = 48;
		}
		public override void WriteTo(BerCodec writer)
		{
			BerCodec encoder = new BerCodec();
			Header.WriteTo(encoder);
			ContentSequence.WriteTo(encoder);
			// The tail is always written, unlike the optional fields in SignedDataStructParser,
			// which are written only when present.
			this.OptionalTail.WriteTo(encoder);
			encoder.SetDepth(tag);
			writer.WriteEncodedValue(encoder.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			position = Header.Decode(buffer, position);
			bool done = Header.finished;
			int result;
			if (!done)
			{
				result = position;
			}
			else
			{
				position = ContentSequence.Decode(buffer, position);
				done = ContentSequence.finished;
				if (!done)
				{
					result = position;
				}
				else
				{
					position = OptionalTail.Decode(buffer, position);
					done = OptionalTail.finished;
					if (!done)
					{
						result = position;
					}
					else
					{
						position = SkipEndOfContents(buffer, position);
						result = position;
					}
				}
			}
			return result;
		}
	}
}
