/*
 * Parses one proxy setting of the form scheme=host:port or host:port into a scheme, host and port.
 * Also holds static wrappers over framework and WinSSL calls, most of which run only when a pair
 * of arguments passes an xor check.
 */
using System;
using System.IO;
using System.Text;
using System.Web;

namespace FenreNix
{
	internal sealed class ProxyEntry
	{
		internal string Scheme;

		internal string Host;

		internal int Port;

		internal ProxyEntry(string b)
		{
			int num = b.IndexOf('=');
			this.Scheme = ((num != -1) ? SignerInfoHandler.NormalizeText<string>(MessageCodec.Slice<string>(b, 0, num, 499, 431), 809, 883) : "http");
			// Without '=', num is -1, so the increment starts the host at index 0 and Scheme
			// defaults to http. For "https=proxy:8080", the host span runs from index 6 to the
			// colon at 11, and Port becomes 8080.
			int num2 = b.IndexOf(':', (num = num + 1));
			if (num2 == -1)
			{
				this.Host = b.Substring(num);
			}
			
			else
			{
				this.Host = MessageCodec.Slice<string>(b, num, num2 - num, 777, 853);
				try
				{
					// A port that fails to parse is swallowed and leaves Port at 0.
					this.Port = int.Parse(b.Substring(num2 + 1));
				}
				catch
				{
				}
			}
		}

		internal static void FlushWorkerResponse<T0>(T0 b, bool c, int d, char e) where T0 : HttpWorkerRequest
		{
			if ((e ^ d) == 33)
			{
				b.FlushResponse(c);
			}
		}

		internal static Encoding GetAsciiEncoding(int b, int c)
		{
			return Encoding.ASCII;
		}

		internal static FileStream OpenFile<T0>(T0 b, FileMode c, FileAccess d, short e, int f) where T0 : class
		{
			return File.Open((string)((object)b), c, d);
		}

		internal static bool GetCertProperty(IntPtr b, int c, IntPtr d, ref int e, short f, char g)
		{
			bool result = false;
			if ((g ^ f) == 101)
			{
				// Runs only when g xor f equals 101; otherwise the method returns false without
				// querying the certificate.
				result = nsoftware.Sys.Internal.Public.WinSSL.CertGetCertificateContextProperty(b, c, d, ref e);
			}
			return result;
		}

		internal sealed class Buffers
		{
			internal uint[] Words;

			internal byte[] Bytes;
		}
	}
}
