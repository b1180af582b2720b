/*
 * Static helpers that build a message identifier and join two address strings. CreateId adds
 * TimeUtilities.UnixTimeMilliseconds to two values read through ContentTypeAttribute and runs the
 * text through CertificateCodec.TransformStringToText twice.
 */
using System.Net;
using System.Web;

namespace AS2Connector34y
{
	internal sealed class MessageUtility
	{
		public static string CreateId(ComponentBase a, int b)
		{
			long seed = TimeUtilities.UnixTimeMilliseconds() + ContentTypeAttribute.ReadContentTypeValue<object>(a, 666, 738) + ContentTypeAttribute.ReadContentTypeValue<object>(new object(), 669, 741);
			return CertificateCodec.TransformStringToText(8, CertificateCodec.TransformStringToText(b, string.Concat((object)"", (object)ContentTypeAttribute.ReadContentTypeValue<object>(a, 214, 174), (object)seed)));
		}

		public static string NormalizeAddress(string a, string b)
		{
			if (StringIndexer.b<string, string>(b, "<", 927, 952) >= 0)
			{
				// Adding 1 makes num positive only when the lookup returned zero or more.
				int num = StringIndexer.b<string, string>(b, "<", 505, 478) + 1;
				if (num > 0)
				{
					int num2 = SspiNative.IndexOfText<string, string>(b, ">", num, '\u0331', 798);
					// SliceString gets both bounds only when the second lookup lies past num;
					// otherwise SkipChars gets only the start.
					if (num2 > num)
					{
						b = CertificateCodec.SliceString(b, num, num2);
					}
					else
					{
						b = CertificateCodec.SkipChars(b, num);
					}
				}
			}
			if (StringIndexer.b<string, string>(a, "@", 401, 438) < 0)
			{
				int num3 = StringIndexer.b<string, string>(b, "@", 66, 101);
				if (num3 > 0)
				{
					b = CertificateCodec.SkipChars(b, num3);
				}
				else
				{
					b = ContextHelper.JoinStrings<string, string>("@", b, '\u0256', '\u021F');
				}
				// b is appended only when its lookup within a returns a negative value.
				if (StringIndexer.b<string, string>(a, b, 209, 246) < 0)
				{
					a += b;
				}
			}
			return a;
		}

		internal static byte[] GetRequestBody<T0>(T0 a, int b, char d) where T0 : HttpWorkerRequest
		{
			// Only the already-preloaded part of the request body is returned, not any remainder
			// still to be read.
			return a.GetPreloadedEntityBody();
		}

		internal static short ToNetworkShort(short a, int b, char d)
		{
			// On a little-endian host the bytes are swapped, so 0x0102 becomes 0x0201.
			return IPAddress.HostToNetworkOrder(a);
		}
	}
}
