namespace QuadeRix
{
	/// <summary> An input stream that computes the CRC of the data read from
	/// the stream as it is read and verifies it when the stream is closed.
	/// </summary>
	internal sealed class CrcCheckStream2 : InputStream
	{
		internal InputStream Source;
		
		/// <summary>Used to compute the CRC value.</summary>
		internal Crc32Calculator Checksum;
		
		/// <summary>Compare this CRC with this value when closing the stream.</summary>
		internal int ExpectedCrc;
		
		/// <summary> Construct a CRC checking stream.</summary>
		/// <param name="source"> The input stream to wrap.
		/// </param>
		/// <param name="expectedCrc"> The expected CRC value.
		/// </param>
		/// <param name="computeCrc"> True to compute and verify the CRC.
		/// </param>
		public CrcCheckStream2(InputStream source, int expectedCrc, bool computeCrc)
		{
			Source = source;
			// When computeCrc is false Checksum stays null, so reads pass through and Close checks
			// nothing.
			if (computeCrc)
			{
				Checksum = new Crc32Calculator();
				ExpectedCrc = expectedCrc;
			}
		}
		
		public override int Available()
		{
			throw new System.IO.IOException("Method not supported");
		}
		
		public override int ReadByte()
		{
			throw new System.IO.IOException("Method not supported");
		}

		public override long Seek(long count)
		{
			long skipped = Source.Seek(count);
			return skipped;
		}
		
		/// <summary> Read from the stream</summary>
		public override int Read(byte[] buffer, int offset, int length)
		{
			int count = Source.Read(buffer, offset, length);
			if (Checksum != null)
			{
				// Only the count actually read is added; a return of -1 or 0 would add nothing
				// useful, so callers should stop on those values.
				Checksum.MZ(buffer, offset, count);
			}
			return count;
		}
		
		/// <summary> Close the stream and verify the CRC.  
		/// </summary>
		public override void Close()
		{
			
			// The source is closed before the check, so a CRC failure still leaves it closed.
			Source.Close();
			if (Checksum != null)
			{
				// The expected value is widened as unsigned so a CRC with the top bit set compares
				// equal to the calculator's non-negative result.
				if ((long) (uint) ExpectedCrc != Checksum.ad())
				{
					throw new ProtocolException(127, "The CRC checksum is incorrect.");
				}
			}
		}
	}
}
