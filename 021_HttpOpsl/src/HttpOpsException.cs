using System;

namespace HttpOpsl
{
	/// <summary>
	/// The error the HTTP component raises internally: a numeric code with its message.
	/// SessionException and EncodingException wrap it for callers; -1 marks one without a code.
	/// </summary>
	internal class HttpOpsException : Exception
	{
		private int code = -1;

		public HttpOpsException(string message) : base(message)
		{
		}

		public HttpOpsException(int code, string message) : base(message)
		{
			this.code = code;
		}

		public HttpOpsException(Exception inner) : base(inner.Message, inner)
		{
		}

		public HttpOpsException(Exception inner, int code, string message) : base(message, inner)
		{
			this.code = code;
		}

		public string ReadMessage()
		{
			return this.Message;
		}

		public int ReadErrorCode()
		{
			return this.code;
		}

		/// <summary>The error code of a socket error.</summary>
		internal static int GetErrorCode(Exception e)
		{
			return ((System.Net.Sockets.SocketException)e).ErrorCode;
		}

		/// <summary>Writes one byte to the stream.</summary>
		internal static void WriteEncodedBytes<T0>(T0 stream, byte value, int key1, int key2) where T0 : System.IO.Stream
		{
			stream.WriteByte(value);
		}

		/// <summary>Whether the table holds the key.</summary>
		internal static bool HasKey<T0, T1>(T1 table, T0 key, int key1, int key2) where T1 : System.Collections.Hashtable
		{
			return table.ContainsKey(key);
		}

		public static string GetMessage(Exception e)
		{
			return e.Message;
		}

		/// <summary>The values of one MIME part that CertificateInfo keeps: file name, content type parameters, encoding, body, body length, disposition parameters.</summary>
		internal sealed class HeaderPart
		{
			internal string FileName;
			internal string TypeParameters;
			internal int Encoding;
			internal byte[] Data;
			internal int Length;
			internal string DispositionParameters;
		}
	}
}
