using System;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace XmlOpsu
{
	/// <summary>A packet buffer that reads and writes integers with the
	/// certificate transport codec.</summary>
	internal sealed class WebPacketBuffer : PacketBuffer
	{
		internal WebPacketBuffer() : base()
		{
		}

		internal WebPacketBuffer(byte[] data, int offset, int count) : this()
		{
			this.LoadData(data, offset, count);
		}

		internal WebPacketBuffer(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// Creates the codec that reads and writes integers in the buffer.
		/// </summary>
		protected internal override ByteTransport CreateCodec()
		{
			// Only the integer codec differs from the base buffer; all other reading and writing
			// is inherited unchanged.
			ByteTransport codec = new CertTransport();
			return codec;
		}

		internal static IAsyncResult BeginWebRequest(WebRequest request, AsyncCallback callback, object state, int key1, int key2)
		{
			// Only the key pair whose XOR equals 7 starts a response request; any other pair
			// starts a request-stream request.
			bool forResponse = (key2 ^ key1) == 7;
			if (forResponse)
			{
				return request.BeginGetResponse(callback, state);
			}
			return request.BeginGetRequestStream(callback, state);
		}

		internal static MatchCollection MatchPattern(string input, string pattern, RegexOptions options, int key1, int key2)
		{
			// Only the first three arguments are used; key1 and key2 have no effect.
			return Regex.Matches(input, pattern, options);
		}

		internal static int CountMatches(MatchCollection matches, int key1, int key2)
		{
			return matches.Count;
		}
	}
}
