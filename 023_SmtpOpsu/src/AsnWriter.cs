using System;
using System.IO;

namespace SmtpOpsu
{
	/// <summary>
	/// A growing in-memory output: the ASN.1 encoder writes its elements into it and the MIME codec
	/// its decoded or encoded parts, and both take the bytes back out.
	/// </summary>
	internal sealed class AsnWriter : StreamWrapper2
	{
		internal AsnWriter() : base(new MemoryStream())
		{
		}

		/// <summary>
		/// The bytes written so far.
		/// </summary>
		internal byte[] X()
		{
			return ((MemoryStream)this.BaseStream).ToArray();
		}

		/// <summary>
		/// The count of bytes written so far.
		/// </summary>
		internal long t()
		{
			return this.BaseStream.Length;
		}

		/// <summary>
		/// Empties the output for the next chunk.
		/// </summary>
		internal void D()
		{
			this.BaseStream.SetLength(0);
		}

		internal static DateTime GetNow(char guard1, char guard2)
		{
			return DateTime.Now;
		}

		internal static DateTime v(char guard1, char guard2)
		{
			return DateTime.Now;
		}
	}
}
