/*
 * Wraps a byte stream to check entry data against an expected CRC-32. Read feeds each block it
 * passes through into a Crc32, and Close compares the total with the expected value. When checkCrc
 * is false, no calculator is made and the stream only passes reads and skips through.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace SyleNia
{
	internal sealed class CrcCheckStream : ByteStream
	{
		public CrcCheckStream(ByteStream source, int crc, bool checkCrc)
		{
			baseStream = source;
			if (checkCrc)
			{
				crcCalculator = new Crc32();
				expectedCrc = crc;
			}
		}

		public override int Available()
		{
			throw new IOException("Method not supported");
		}

		public override int ReadByte()
		{
			throw new IOException("Method not supported");
		}

		public override long Skip(long nPos)
		{
			return baseStream.Skip(nPos);
		}

		public override int Read(byte[] outBuf, int bufOffset, int bufSize)
		{
			int resultSize = baseStream.Read(outBuf, bufOffset, bufSize);
			if (crcCalculator != null)
			{
				crcCalculator.UpdateCRC(outBuf, bufOffset, resultSize);
			}
			return resultSize;
		}

		public override void Close()
		{
			baseStream.Close();
			// The check happens only at Close, after the entry has been read. expectedCrc is cast
			// to uint so that a negative int compares equal to the same 32 bits from GetValue.
			if (crcCalculator != null && (uint)expectedCrc != crcCalculator.GetValue())
			{
				throw new SslChainException(127, "The CRC checksum is incorrect.");
			}
		}

		internal ByteStream baseStream;

		internal Crc32 crcCalculator;

		internal int expectedCrc;

		[StructLayout(LayoutKind.Auto)]
		internal struct ZipLocalHeader
		{
			internal int VersionNeeded;
			internal int CompressedSize;
			internal int UncompressedSize;
			internal int NameLength;
			internal bool IsEncrypted;
			internal int ExtraLength;
			internal bool HasDataDescriptor;
			internal byte[] nameBytes;
			internal byte[] extraBytes;
			internal int CompressionMethod;
		}
	}
}
