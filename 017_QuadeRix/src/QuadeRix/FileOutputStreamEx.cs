using System;

namespace QuadeRix
{
	//----------------------------------------------------------------------------
	//
	// class FileOutputStreamEx    -    Custom FileOutputStream class.
	//
	// Wraps the FileOutputStream so that the count of written bytes can be tracked separately.
	//
	//----------------------------------------------------------------------------
	internal sealed class OutputWriter2
	{
		//private objects
		private StreamWrapper FileOutputStream = null;

		//member variables
		private long countWriteBytes = 0;

		/// <summary>
		/// Create a FileOutputStreamEx from an existing instance of a
		/// FileOutputStream.  Note: This class wraps the FileOutputstream (and
		/// does not necessarily extend it in any way.
		/// </summary>
		/// <param name="fos">The FileOutputStream to use for Write operations.</param>
		public OutputWriter2(StreamWrapper fos)
		{
			// Rejecting null here means the write methods never need to check the stream.
			if (fos == null)
			{
				throw new ConnectionException(3001, "OutputStream should not be null.");
			}

			this.FileOutputStream = fos;
			this.countWriteBytes = 0;
		}

		/// <summary>
		/// returns the number of the bytes written.
		/// </summary>
		/// <returns>number of bytes written.</returns>
		public long GetBytesWritten()
		{
			long retVal = this.countWriteBytes;

			return retVal;
		}

		//----------------------------------------------------------------------------
		//
		// Write methods. (for writing content to the stream) 
		//
		// The raw data is written to the underlying stream - also count is recorded
		//	as well.
		//
		//----------------------------------------------------------------------------

		/// <summary>
		/// Write a String to the OutputStream.
		/// </summary>
		/// <param name="s">The String to write.</param>
		/// <returns>The current FileOutputStreamEx.</returns>
		public OutputWriter2 WriteString(string s)
		{
			// Null or empty strings write nothing and leave the count unchanged.
			if (!EncodingHelper.IsNullOrEmpty(s))
			{
				this.WriteBytes(EncodingHelper.EncodeAsciiText(s));
			}

			return this;
		}

		/// <summary>
		/// Write an integer value to an OutputStream.  This method will convert an int
		/// to a string and then call writeString.
		/// </summary>
		/// <param name="i">integer to be written.</param>
		/// <returns>The current FileOutputStreamEx.</returns>
		public OutputWriter2 WriteInt(int i)
		{
			return this.WriteString(ValueConverter.IntToString(i));
		}

		/// <summary>
		/// Write an double to the OutputStream. This writes a decimal format using
		/// a double.
		/// </summary>
		/// <param name="d">double to be written.</param>
		/// <returns>The current FileOutputStreamEx.</returns>
		public OutputWriter2 WriteDouble(double d)
		{
			return this.WriteString(ValueConverter.DoubleToString(d));
		}

		/// <summary>
		/// Write an long to the OutputStream. This writes a decimal format using
		/// a long.
		/// </summary>
		/// <param name="l">long to be written.</param>
		/// <returns>The current FileOutputStreamEx.</returns>
		public OutputWriter2 WriteLong(long l)
		{
			return this.WriteString(ValueConverter.LongToString(l));
		}

		/// <summary>
		/// Writes a CRLF line ending.
		/// </summary>
		/// <returns>The current FileOutputStreamEx.</returns>
		public OutputWriter2 WriteNewLine()
		{
			// Always two bytes, carriage return then line feed, counted like any other write.
			byte[] crlf = new byte[2];

			crlf[0] = 13;
			crlf[1] = 10;

			this.WriteBytes(crlf);
			
			return this;
		}

		/// <summary>
		/// Write the byte[] to the stream as single unit.
		/// </summary>
		/// <param name="a_writeBytes">The byte[] to write.</param>
		/// <returns>The current FileOutputStreamEx.</returns>
		public OutputWriter2 WriteBytes(byte[] a_writeBytes)
		{
			// Null or empty arrays are skipped, so WriteRange is never called with a zero length
			// from here.
			if (a_writeBytes != null && a_writeBytes.Length > 0)
			{
				this.WriteRange(a_writeBytes, 0, a_writeBytes.Length);
			}

			return this;
		}

		/// <summary>
		/// Write the chunk[offSet] to chunk[offset + count] of the byte[].
		/// </summary>
		/// <param name="a_writeBytes">The byte[] to access.</param>
		/// <param name="offSet">The starting point in the byte[].</param>
		/// <param name="count">The number of bytes to use from the byte[].</param>
		/// <returns>The current FileOutputStreamEx.</returns>
		public OutputWriter2 WriteRange(byte[] a_writeBytes, int offSet, int count)
		{
			FileOutputStream.WriteBlock(a_writeBytes, offSet, count);
			// The count grows by the requested length as soon as WriteBlock returns; nothing here
			// checks how many bytes were written.
			this.countWriteBytes += count;

			return this;
		}

		/// <summary>
		/// Write a space to the output stream.
		/// </summary>
		/// <returns>The current FileOutputStreamEx.</returns>
		public OutputWriter2 WriteSpace()
		{
			// 32 is the ASCII space; it is written as a single byte, so the count goes up by one.
			FileOutputStream.Write(32);
			this.countWriteBytes++;

			return this;
		}
	}
}
