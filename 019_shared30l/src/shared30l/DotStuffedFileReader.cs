namespace shared30l
{
	/// <summary>
	/// A file reader capable of performing the MIME encoding rules, particularly
	/// those of MIME transparency.  In addition to normal encodings, if a line
	/// begins with a period, that line will be preceeded by an extra period.  
	/// This is because a standalone <code>\n.\r\n</code> represents the end of
	/// the readable data in MIME encodings.
	/// </summary>
	internal sealed class DotStuffedFileReader : RandomAccessFile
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
		/// <param name="path">the file from which the data should be read</param>
		internal DotStuffedFileReader(string path) : base(path, "r") {}
		
		/// <summary>
		/// Reads a series of bytes from the file.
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
		public override int Read(byte[] data, int offset, int length)
		{
			// Same dot-doubling logic as DotStuffReader, but the file is the source. base.Read
			// returns -1 at end of file.
			if (length > bufferCount) 
			{
				byte[] previous = buffer;
				buffer = new byte[length];
				ArrayCopier.c(previous, bufferOffset, buffer, 0, bufferCount);
				int read = base.Read(buffer, bufferCount, length - bufferCount);
				// -1 is returned only when nothing remains buffered. Buffered leftovers are still
				// drained first.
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
				// A leading period is written once here without consuming input. The next
				// iteration copies the original, doubling it.
				if (buffer[bufferOffset] == Period) 
				{
					if (atLineStart) 
					{
						data[offset + want++] = Period;
						atLineStart = false;
						continue;
					}
				}
				// atLineStart is set only after LF, so a CR on its own does not start a new line.
				atLineStart = buffer[bufferOffset] == Newline;
				data[offset + want++] = buffer[bufferOffset++];
			}
			// Unconsumed bytes carry over to the next call. A doubled period can leave one byte
			// over when the output fills up.
			bufferCount = limit - bufferOffset;
			return want;
		}

		internal static byte[] ComputeHash(System.Security.Cryptography.HashAlgorithm algorithm, byte[] data, int tag1, int tag2)
		{
            return algorithm.ComputeHash(data);
		}
		internal static int TransformBlock(System.Security.Cryptography.HashAlgorithm algorithm, byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, int tag1, int tag2)
		{
            return algorithm.TransformBlock(input, inputOffset, inputCount, output, outputOffset);
		}
	}
}
