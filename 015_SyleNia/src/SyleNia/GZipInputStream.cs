/*
 * Reads a gzip member on top of the inflating base stream. ReadGzipHeader reads and checks the
 * header straight from source and then starts a CRC-32. After that, the base Read inflates the
 * body and feeds that CRC. VerifyChecksum compares the footer's CRC with the running value.
 * RewindInput gives unconsumed input back to the source and resets the inflater so another member
 * can be read.
 */
namespace SyleNia
{
	internal sealed class GZipInputStream : InflateStream
	{
		private long skipLength;
		private string storedFileName;
		private const int DefaultBufferSize = 4096;
		private static int footerLength;

		internal string GetCommentText()
		{
			return fileName;
		}

		internal string GetFileNameText()
		{
			return storedFileName;
		}

		internal new long SkipHeaderByte()
		{
			// Scales the four-byte header value held in mode by 1000; for example, 1,234 becomes
			// 1,234,000.
			long h = mode * 1000L;
			return h;
		}

		private static EntryNameHelper WrapStream(ByteStream h, int m)
		{
			return (h is EntryNameHelper) ? (EntryNameHelper) h : new EntryNameHelper(h, m);
		}

		private string ReadZeroTerminatedString()
		{
			string h = "";
			int m;
			int q = 0;
			// Stops at the zero terminator, at end of input (-1), or once q passes 500.
			while ((m = source.ReadByte()) > 0 && q++ < 500)
			{
				h = Deflate64Inflater.D<object, object>(h, (char) (byte) m, 1014, 1004);
			}
			// One extra byte is counted when the loop ended on the terminator or at end of input;
			// "ab" plus its zero adds 3.
			position += q + ( ( (m > 0) ? 0 : 1 ) );
			// End of source or going past the 500-character limit rejects the header.
			if (m == - 1 || (q > 500))
			{
				throw new SslChainException(102, "File name unreadable.");
			}
			return h;
		}

		public bool CanReadHeader()
		{
			try
			{
				return (source.Available() > 0);
			}
			catch (System.IO.IOException)
			{
				return false;
			}
		}

		private void SkipBytes()
		{
			source.Skip(skipLength);
		}

		public void ReadGzipHeader()
		{
			int h;
			int m, q, s;
			byte[] u;
			int v;
			if (source.ReadByte() != 31)
			{
				throw new SslChainException(102, "The GZIP header is invalid.");
			}
			if (source.ReadByte() != 139)
			{
				throw new SslChainException(102, "The GZIP header is invalid.");
			}
			if (source.ReadByte() != 8)
			{
				throw new SslChainException(102, "The GZIP header is invalid.");
			}
			h = source.ReadByte();
			// Flag bits 0xe0 are reserved and must be clear.
			if ((h & 0xe0) != 0)
			{
				throw new SslChainException(102, "The GZIP header is invalid.");
			}
			position += 4;
			// These four bytes are read little-endian into mode, and the two calls that follow
			// step over the next two header bytes.
			mode = ReadInt32();
			base.SkipHeaderByte();
			base.SkipHeaderByte();
			// Flag 4 gives a two-byte little-endian length, and that many bytes are then skipped
			// one at a time; 0x10 0x01 skips 272 bytes.
			if ((h & 4) != 0)
			{
				m = source.ReadByte();
				position++;
				if (m == - 1)
				{
					throw new SslChainException(102, "The GZIP header is invalid.");
				}
				q = (byte) (m & 0xff);
				m = source.ReadByte();
				position++;
				if (m == - 1)
				{
					throw new SslChainException(102, "The GZIP header is invalid.");
				}
				s = (byte) (m & 0xff);
				u = new byte[q + (s << 8)];
				v = 0;
				while (v < u.Length)
				{
					base.SkipHeaderByte();
					v++;
				}
			}
			// Text behind flag 8 is returned by GetFileNameText, and text behind flag 16 by
			// GetCommentText.
			if ((h & 8) != 0)
			{
				storedFileName = ReadZeroTerminatedString();
			}
			if ((h & 16) != 0)
			{
				fileName = ReadZeroTerminatedString();
			}
			if ((h & 2) != 0)
			{
				base.SkipHeaderByte();
				base.SkipHeaderByte();
			}
			// Starting a fresh CRC-32 here keeps header bytes out of it.
			checksum = new Crc32();
		}

		public void RewindInput()
		{
			byte[] h = window.GetRemainingInput();
			((EntryNameHelper) source).V(h, 0, h.Length);
			position -= h.Length;
			window = new Inflater();
		}

		protected internal override void VerifyChecksum()
		{
			byte[] h = ReadFooter(footerLength);
			// The first four footer bytes are read little-endian and masked so they compare as an
			// unsigned 32-bit value.
			long m = (ToLittleEndianInt(h, 0, 4) & 0xFFFFFFFFL);
			if (m != checksum.GetValue())
			{
				throw new SslChainException(127, "The CRC-32 checksum is incorrect.");
			}
		}

		public override void Close()
		{
			if (!(closed))
			{
				if (expectedCrc != 0)
				{
					if (checksum != null)
					{
						if ((expectedCrc & 0xFFFFFFFFL) != checksum.GetValue())
						{
							throw new SslChainException(127, "The CRC checksum is incorrect.");
						}
					}
				}
				if (passThrough)
				{
					source.Close();
				}
				closed = true;
			}
		}

		static GZipInputStream()
		{
			AsnResolverElement.RegisterResolver();
			footerLength = 8;
		}
	}
}
