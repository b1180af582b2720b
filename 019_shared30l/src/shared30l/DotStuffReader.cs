using System.Web;
using System.Web.UI;
using System.Web.UI.Design;

namespace shared30l
{
	/// <summary>
	/// A filer capable of performing the MIME encoding rules, particularly
	/// those of MIME transparency.  In addition to normal encodings, if a line
	/// begins with a period, that line will be preceeded by an extra period.  
	/// This is because a standalone <code>\n.\r\n</code> represents the end of
	/// the readable data in MIME encodings.
	/// </summary>
	internal sealed class DotStuffReader : ByteStream
	{
		/// <summary>
		/// The period character.
		/// </summary>
		private const byte Period = (byte) 46;
		/// <summary>
		/// The newline character.
		/// </summary>
		private const byte Newline = (byte) 10;
		/// <summary>
		/// The lower data chain.
		/// </summary>
		internal ByteStream baseStream;
		/// <summary>
		/// The read buffer.
		/// </summary>
		private byte[] buffer = new byte[0];
		/// <summary>
		/// The offset to the remaining buffer.
		/// </summary>
		private int bufferOffset = 0;
		/// <summary>
		/// The number of data remaining in the read buffer.
		/// </summary>
		private int bufferCount = 0;
		/// <summary>
		/// Indicator of whether a new line is being read (lastRead==Newline).
		/// </summary>
		private bool atLineStart = true;
		
		/// <summary>
		/// Public constructor.
		/// </summary>
		/// <param name="stream">the stream from which the data should be read</param>
		internal DotStuffReader(ByteStream stream) { baseStream = stream; }

		/// <summary>
		/// Reads a single byte from the recipient.
		/// </summary>
		/// <returns>
		/// The next byte, or -1 if EOF.
		/// </returns>
		public override int ReadByte() 
		{
			byte[] b = new byte[1];
			// A single byte is returned as 0-255, so -1 stays distinct as end of data.
			int result = (this.ReadRange(b, 0, 1) == -1) ? -1 : b[0] & 0xFF;
			return result;
		}

		/// <summary>
		/// Reads a series of bytes from the recipient.
		/// </summary>
		/// <param name="data">
		/// The array in which the data are to be stored.
		/// </param>
		/// <param name="offset">
		/// The location in the array at which storage should begin.
		/// </param>
		/// <param name="length">
		/// The maximum number of characters to be read.
		/// </param>
		/// <returns>
		/// The actual number of bytes read from the data chain, or -1 if EOF.
		/// </returns>
		public override int ReadRange(byte[] data, int offset, int length)
		{
			// When the caller asks for more bytes than are buffered, the unread remainder is moved
			// to the front of a new buffer of the requested size. The buffer is then topped up
			// from the base stream.
			if (length > bufferCount) 
			{
				byte[] previous = buffer;
				buffer = new byte[length];
				ArrayCopier.c(previous, bufferOffset, buffer, 0, bufferCount);
				int read = baseStream.ReadRange(buffer, bufferCount, length - bufferCount);
				// End of data is reported only when nothing is left buffered. Otherwise the
				// leftover bytes are still returned.
				if (read == -1) 
				{
					if (bufferCount == 0) 
						return -1;
				}
				else bufferCount += read;
				bufferOffset = 0;
			}
			int want = 0;
			int limit = bufferOffset + bufferCount;
			while (want < length && bufferOffset < limit)
			{
				// A period at the start of a line is emitted twice. The first copy is written
				// without advancing bufferOffset, and because atLineStart is cleared, the next
				// pass writes the real period. For example, ".x" becomes "..x".
				if (buffer[bufferOffset] == Period) 
				{
					if (atLineStart) 
					{
						data[offset + want++] = Period;
						atLineStart = false;
						continue;
					}
				}
				// Only LF marks a line start, so a period after a lone CR is not doubled.
				atLineStart = buffer[bufferOffset] == Newline;
				data[offset + want++] = buffer[bufferOffset++];
			}
			// Whatever was not copied stays buffered for the next call. Doubling can leave bytes
			// over even when length bytes were requested.
			bufferCount = limit - bufferOffset;
			return want;
		}

		/// <summary>
		/// Closes the lower data chain.
		/// </summary>
		public override void Close() { baseStream.Close(); }

		/// <summary>
		/// Forwards its arguments to CryptDecodeObject and returns its result. decodedLength is
		/// passed through by reference.
		/// </summary>
		internal static bool DecodeObject(int encodingType, int structType, byte[] encoded, int encodedLength, int flags, byte[] decoded, ref int decodedLength, int tag1, int tag2)
		{
            return nsoftware.Sys.Internal.Public.WinSSL.CryptDecodeObject(encodingType, structType, encoded, encodedLength, flags, decoded, ref decodedLength);
		}
		internal static void AddTemplate(System.Web.UI.Design.TemplateGroup group, System.Web.UI.Design.TemplateDefinition definition, int tag1, int tag2)
		{
            group.AddTemplateDefinition(definition);
		}
	}
}
