/*
 * Reads decompressed bytes from a wrapped StreamWrapper2 by driving an Inflater. ReadBytes asks
 * the inflater for output, and when the inflater needs input, FillBuffer reads a buffer's worth
 * from InputStream and feeds it in. An optional CRC32 is updated with every decoded byte and
 * compared against ExpectedCrc on close. TotalRead counts the compressed bytes taken from
 * InputStream, including those ReadFooter fetches one at a time after the compressed data.
 */
using System;
using System.IO;
namespace FormulaEngine
{
	internal class DecompressionStream : StreamWrapper2, IStreamCounter
	{
		protected internal bool IsClosed;
		protected internal Inflater InflaterCore;
		protected internal byte[] InputBuffer;
		protected internal int LastReadCount;
		protected internal StreamWrapper2 InputStream;
		protected internal long TotalRead = 0L;
		protected internal IChecksum Crc = null;
		internal int ExpectedCrc = 0;
		private byte[] singleByte = new byte[1];
		protected internal bool CloseInput = false;
		private bool stopOnEmptyRead = false;
		public DecompressionStream(StreamWrapper2 input, Inflater inflater, int bufferSize, int expectedCrc, bool checkCrc)
		{
			this.InputStream = input;
			this.InflaterCore = inflater;
			this.LastReadCount = 0;
			this.InputBuffer = new byte[bufferSize];
			if (checkCrc)
			{
				this.Crc = new Crc32();
				this.ExpectedCrc = expectedCrc;
			}
			this.IsClosed = false;
		}
		/// <summary>
		/// Returns a flag rather than a byte count: 0 once the inflater is finished, 1 otherwise.
		/// </summary>
		public override int GetRemainingLength()
		{
			if (this.IsClosed)
			{
				throw new IOException("Input stream was already closed.");
			}
			if (this.InflaterCore.IsFinished())
			{
				return 0;
			}
			return 1;
		}
		public override void CloseStream()
		{
			if (this.IsClosed)
			{
				return;
			}
			// The expected value is widened as an unsigned 32-bit number, so an int of -1 compares
			// as 4294967295. An expected value of 0 skips the check.
			if (this.ExpectedCrc != 0 && this.Crc != null && (long)((ulong)((uint)this.ExpectedCrc)) != this.Crc.wM())
			{
				throw new ProcessingException(127, "The CRC checksum is incorrect.");
			}
			if (this.InflaterCore.IsFinished())
			{
				this.OnFinished();
			}
			if (this.CloseInput)
			{
				this.InputStream.CloseStream();
			}
			// Set only after the checks, so a CRC mismatch leaves the stream open and a second
			// close throws again.
			this.IsClosed = true;
		}
		protected internal int FillBuffer()
		{
			this.LastReadCount = this.InputStream.ReadBytes(this.InputBuffer, 0, this.InputBuffer.Length);
			this.TotalRead += (long)this.LastReadCount;
			// A negative read goes to OnUnexpectedEnd, which throws in the base Inflater but marks
			// the end of data in EmbeddedInflater.
			if (this.LastReadCount < 0)
			{
				this.InflaterCore.OnUnexpectedEnd();
			}
			else
			{
				if (this.LastReadCount > -1)
				{
					this.InflaterCore.CopyOutput(this.InputBuffer, 0, this.LastReadCount);
				}
			}
			int result = this.LastReadCount;
			return result;
		}
		public override int ReadNextByte()
		{
			int count = this.ReadBytes(this.singleByte, 0, 1);
			int result;
			if (count > 0)
			{
				result = (this.singleByte[0] & 255);
			}
			else
			{
				result = -1;
			}
			return result;
		}
		public override int ReadBytes(byte[] buffer, int offset, int count)
		{
			if (this.IsClosed)
			{
				throw new IOException("Input stream was already closed.");
			}
			// A zero or negative count passes this check but then reaches Inflate, which throws
			// for lengths of 0 or less.
			if (offset < 0 || offset + count > buffer.Length)
			{
				throw new Exception("Array index out of bounds.");
			}
			int result;
			while (true)
			{
				int num = this.InflaterCore.Inflate(buffer, offset, count);
				if (this.Crc != null)
				{
					this.Crc.j(buffer, offset, num);
				}
				// When Inflate gives no output, the loop returns -1 if the inflater is finished,
				// refills and retries if it needs input, and otherwise throws.
				if (num <= 0)
				{
					if (this.InflaterCore.IsFinished())
					{
						result = -1;
						break;
					}
					if (this.InflaterCore.NeedsInput())
					{
						try
						{
							int num2 = this.FillBuffer();
							if (num2 == 0 && this.stopOnEmptyRead)
							{
								result = 0;
								break;
							}
							continue;
						}
						catch (ProcessingException ex)
						{
							if (num > 0)
							{
								result = num;
								break;
							}
							throw ex;
						}
					}
					throw new ProcessingException(199, "Internal error.");
				}
				result = num;
				break;
			}
			return result;
		}
		public override long SeekRelative(long count)
		{
			long num = count;
			byte[] array = new byte[1000];
			int num2 = 0;
			// Reads in chunks of at most 1000 and returns how many bytes were skipped. Example:
			// asking for 2500 when 1200 remain reads 1000 and 200, then gets -1 and returns 2500 -
			// 1300 = 1200.
			while ((num2 = this.ReadBytes(array, 0, (int)((count > 1000L) ? 1000L : count))) > 0)
			{
				count -= (long)num2;
				if (count == 0L)
				{
					return num;
				}
			}
			return num - count;
		}
		public long GetTotalBytesRead()
		{
			return this.TotalRead;
		}
		/// <summary>
		/// The byte at offset is the least significant: bytes 01 02 with length 2 give 0x0201 =
		/// 513.
		/// </summary>
		protected internal int ReadBigEndianInt(byte[] data, int offset, int length)
		{
			int num = 0;
			for (int i = length - 1; i >= 0; i--)
			{
				num = (num << 8) + (int)(data[offset + i] & 255);
			}
			return num;
		}
		protected internal virtual void OnFinished()
		{
		}
		/// <summary>
		/// Bytes the inflater already pulled in past the compressed data are used first. Only the
		/// shortfall is read one byte at a time from InputStream, and an end of stream or an
		/// IOException there becomes code 127.
		/// </summary>
		protected internal byte[] ReadFooter(int length)
		{
			byte[] array = new byte[length];
			byte[] array2 = this.InflaterCore.ReadInputBytes(length);
			SystemHelper.CopyIfAny(array2, 0, array, 0, array2.Length);
			if (array2.Length < length)
			{
				try
				{
					for (int i = array2.Length; i < length; i++)
					{
						int num = this.InputStream.ReadNextByte();
						this.TotalRead += 1L;
						if (num == -1)
						{
							throw new ProcessingException(127, "The footer is truncated or absent.");
						}
						array[i] = (byte)num;
					}
				}
				catch (IOException)
				{
					throw new ProcessingException(127, "The footer is truncated or absent.");
				}
			}
			return array;
		}
	}
}
