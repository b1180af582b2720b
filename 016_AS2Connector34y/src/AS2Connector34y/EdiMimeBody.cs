/*
 * Holds one EDI MIME body: the raw bytes, a content type string, a file name and a group of header
 * values kept in the parts struct. The constructor fills defaults: an X12 media type, an empty
 * transfer encoding, the file name "rfc1767.edi", and null charset and streams. ParseContentType
 * keeps the raw header in parts.B and pulls out its charset parameter; it leaves the contentType
 * field unchanged. SetContentType stores the value and also derives a file name from it, while
 * SetContentTypeRaw only stores it.
 */
using nsoftware.Sys.Internal.Public;
using MelmeTro.As2connectorOps;
namespace AS2Connector34y
{
	internal sealed class EdiMimeBody : EdiNodeBase
	{
		private byte[] body;

		private string contentType;

		private string fileName;

		private FileCopier.F parts;

		public EdiMimeBody()
		{
			body = ParserBase.EmptyBytes;
			parts.B = "application/edi-x12";
			contentType = "";
			fileName = "rfc1767.edi";
			parts.H = "";
			parts.N = null;
			parts.w = null;
			parts.R = null;
		}

		public byte[] GetBody()
		{
			return body;
		}

		public void SetBody(byte[] data)
		{
			body = data;
		}

		public string GetCharset()
		{
			return parts.N;
		}

		public void ParseContentType(string value)
		{
			parts.B = value;
			SegmentArrayList parameters = (object)HeaderParameter.ParseList(value) as SegmentArrayList;
			// Every parameter is checked, so when charset appears more than once the last one
			// wins; without any charset, the earlier charset value stays.
			for (int index = 0; index < parameters.CountItems(); index++)
			{
				HeaderParameter parameter = (HeaderParameter)parameters.GetAt(index);
				if (parameter.MatchesName("charset"))
				{
					parts.N = (object)parameter.GetValue() as string;
				}
			}
		}

		public string GetContentType()
		{
			return contentType;
		}

		public void SetContentType(string value)
		{
			contentType = value;
			// The value goes through SafeFile's GetParentDirectory, and that result, not the whole
			// value, is handed to ParseFileName.
			ParseFileName(new SafeFile(value).GetParentDirectory());
		}

		public void SetContentTypeRaw(string value)
		{
			contentType = value;
		}

		public void SetTransferEncoding(string value)
		{
			parts.H = value;
		}

		public EdiStream GetOsMajorVersion()
		{
			return parts.w;
		}

		public EdiStream GetLastPart()
		{
			return parts.R;
		}

		public string GetFileName()
		{
			return fileName;
		}

		/// <summary>
		/// Strips surrounding double quotes: for the input "\"order.edi\"", start moves to 1 and
		/// end moves from 11 to 10, giving order.edi. When the input is null or fails the AreEqual
		/// test, the current fileName is kept.
		/// </summary>
		public void ParseFileName(string value)
		{
			if (value != null && !ConnectorBase.AreEqual<string, string>(value, "", 45, '\u0014'))
			{
				int start = 0;
				int end = HashDeriveBytes.GetStringLength<string>(value, 'Ƌ', 'Ƙ');
				while (start < HashDeriveBytes.GetStringLength<string>(value, 'ʙ', 'ʊ') && CheckLicense.CharAt<string>(value, start, 'ë', 223) == '"')
				{
					start++;
				}
				// The end > start guard stops an all-quote input from crossing the start index, so
				// it yields an empty slice.
				while (end > start && CheckLicense.CharAt<string>(value, end - 1, 'ƛ', 431) == '"')
				{
					end--;
				}
				fileName = CertificateCodec.SliceString(value, start, end);
			}
		}

		public void SetCharset(string value)
		{
			parts.N = value;
		}

		/// <summary>
		/// The key text is the charset, so it is null until a charset is set or parsed.
		/// </summary>
		public override string GetKeyText()
		{
			return parts.N;
		}
	}
}
