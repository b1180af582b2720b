/*
 * One alternative-name entry whose kind is given by the low four bits of th. Encode writes Name as
 * UTF-8 for kinds 1, 2 and 6, or as four address bytes for kind 7, and rejects every other kind.
 * The overridden x picks a child element from the low bits read at the offset and decodes it, then
 * turns the child's content into Name.
 */
using System;
using System.Globalization;

namespace HttpOpsl
{
	internal sealed class SubjectAltName : AsnElement
	{
		internal sealed class NameBuffer
		{
			internal byte[] Data;

			internal int Offset;

			internal int Length;

			internal NameBuffer()
			{
			}
		}

		internal string Name = "";

		internal int TagNumber = 0;

		public SubjectAltName()
		{
			th = 160;
		}

		public override void Encode(BerReader output)
		{
			BerReader inner = new BerReader();
			inner.SetLength(th);
			// Example: th 0xA7 gives TagNumber 7. The default th of 160 gives 0, which falls to
			// the default case and throws.
			TagNumber = th & 0xF;
			switch (th & 0xF)
			{
			case 1:
			case 2:
			case 6:
				inner.WriteRaw(CertificateCodec.EncodeUtf8(Name));
				break;
			case 7:
			{
				string[] parts = CertificateCodec.SplitStringSimple(Name, ".");
				if (parts.Length != 4)
				{
					throw new HttpOpsException(FeedbackTransformBase.JoinParts<string, string>(Name, " not supported", 'ů', 368));
				}
				byte[] address = new byte[4]
				{
					(byte)(StreamWrapper.ParseInt<string>(parts[0], 641, '˱') & 0xFF),
					(byte)(StreamWrapper.ParseInt<string>(parts[1], 132, 'ô') & 0xFF),
					(byte)(StreamWrapper.ParseInt<string>(parts[2], 297, 'ř') & 0xFF),
					(byte)(StreamWrapper.ParseInt<string>(parts[3], 902, '϶') & 0xFF)
				};
				inner.WriteRaw(address);
				break;
			}
			default:
				throw new HttpOpsException("SubjectAltName:" + th + " not supported.");
			}
			output.WriteEncodedChunk(inner.EncodeChunk());
		}

		public override int x(byte[] data, int offset)
		{
			// If the offset is already past the input, it is returned unchanged and Name is not
			// touched.
			if (offset >= data.Length)
			{
				return offset;
			}
			int start = offset;
			AsnElement element = null;
			int tag = k(data, offset) & 0xF;
			TagNumber = tag;
			switch (tag)
			{
			case 0:
				element = new ContentTypeEncoder();
				break;
			case 1:
			case 2:
			case 6:
				element = new be();
				break;
			case 7:
			default:
				element = new Asn1Container();
				break;
			}
			// th is rebuilt from the low bits with 0x80 set, so a value of 0xA7 read at the offset
			// leaves th as 0x87.
			th = tag | 0x80;
			element.G(k(data, offset));
			offset = element.x(data, offset);
			if (!element.a)
			{
				// On failure the starting offset is returned instead of the child's, so the caller
				// sees no progress.
				return start;
			}
			if (tag == 0 && CharsetComparer.y<string, string>(((ContentTypeEncoder)element).contentTypeInfo.h, "1.3.6.1.4.1.311.20.2.3", 'ʱ', 754))
			{
				byte[] value = ((ContentTypeEncoder)element).bodyEncoder.P.g;
				int length = 0;
				// Copying stops at the first zero byte, so trailing zero padding is left out of
				// Name. This path applies only to a kind-0 entry whose identifier matches the
				// fixed OID string.
				while (length < value.Length && value[length] != 0)
				{
					length++;
				}
				Name = CertificateCodec.DecodeUtf8Range(value, 0, length);
			}
			else if (tag == 7)
			{
				if (element.g.Length != 4)
				{
					throw new HttpOpsException(446, "Error decoding.");
				}
				Name = ErrorText.L(new object[]
				{
					element.g[0] & 0xFF,
					".",
					element.g[1] & 0xFF,
					".",
					element.g[2] & 0xFF,
					".",
					element.g[3] & 0xFF
				}, 476, 500);
			}
			else
			{
				Name = CertificateCodec.DecodeUtf8(element.g);
			}
			// Copies the child's tk and D values onto this element before j runs.
			tk = element.tk;
			D = element.D;
			offset = j(data, offset);
			return offset;
		}

		internal static bool MatchesName<T0, T1>(T0 name, T1 suffix, int keyA, char keyB) where T0 : class where T1 : class
		{
			return (name as string).EndsWith(suffix as string);
		}

		internal static DateTimeFormatInfo GetInvariantFormat(short keyA, int keyB)
		{
			return DateTimeFormatInfo.InvariantInfo;
		}
	}
}
