/*
 * Stream classes for compressing and decompressing data: two encoders, a bit packer, an inflating
 * reader, and a GZIP reader and writer built on the inflating reader and an output base class.
 * Both encoders are driven by repeated ReadBytes calls that act on State: 0 sets up the encoder
 * and moves to 3, 3 keeps feeding input, 1 finishes and moves to 2, and any other value returns 0.
 * InflateStream pulls raw bytes from an inner StreamWrapper into a buffer and hands them to an
 * Inflater. It counts consumed bytes in totalRead and can keep a CRC over the bytes it hands out.
 * GzipReaderStream needs ToArray to parse the header before data is read, while GzipWriterStream
 * writes its header in OnFirstWrite and its CRC and length in OnBeforeClose.
 */
using System;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Feeds input bytes one ReadByte at a time into a BlockState created on first use, passing
	/// itself as that BlockState's IChunkWriter2 argument; WriteChunk forwards whatever it receives
	/// to the optional downstream writer.
	/// </summary>
	internal sealed class EncodeStream : CompressionStreamBase, IChainedSink, IChunkWriter2
	{
		private int blockSize;

		private IChunkWriter2 output;

		/// <summary>
		/// blockSize ends up as a, replacing the 16. State starts at 0, so the first ReadBytes call
		/// builds the BlockState.
		/// </summary>
		public EncodeStream(int a)
		{
			blockSize = 16;
			HuffmanTable = null;
			output = null;
			blockSize = a;
			State = 0;
			BitReader = new OutputBuffer();
			Reset();
		}

		/// <summary>
		/// The return value is 0 on every path, so encoded data leaves only through WriteChunk.
		/// Argument i doubles as the BlockState size argument, with 4096 used when i is zero or
		/// negative.
		/// </summary>
		public override int ReadBytes(byte[] a, int b, int i)
		{
			try
			{
				switch (State)
				{
					case 0:
						State = 3;
						HuffmanTable = new BlockState(null, blockSize, this, (i > 0) ? i : 4096);
						break;
					case 3:
						break;
					// Finishing builds the BlockState if no data call ever ran, so Finish still
					// runs once; State 2 then makes later calls return 0 at once.
					case 1:
						if (HuffmanTable == null)
						{
							HuffmanTable = new BlockState(null, blockSize, this, (i > 0) ? i : 4096);
						}
						HuffmanTable.Finish();
						State = 2;
						return 0;
					default:
						return 0;
				}

				// Pumps until ReadByte reports -1, handing each byte to the BlockState on its own.
				if (!IsInputExhausted())
				{
					int value;
					while ((value = ReadByte()) != -1)
					{
						HuffmanTable.WriteByte(value);
					}
				}
				return 0;
			}
			catch (Exception)
			{
				// Any failure, including one from the downstream writer, is rethrown as code 104
				// and the original exception is dropped.
				throw new ConnectionException(104, "Error encoding data.");
			}
		}

		/// <summary>
		/// May be set or replaced at any time; with null, WriteChunk only counts bytes.
		/// </summary>
		public void SetOutput(IChunkWriter2 a)
		{
			this.output = a;
		}

		public void WriteChunk(byte[] a, int b, int i)
		{
			bool gate0;
			gate0 = output != null;
			if (gate0)
			{
				// Errors from the downstream writer are passed on to the caller.
				output.WriteChunk(a, b, i);
			}
			// TotalBytes grows by every chunk length, even when no writer receives it.
			TotalBytes += i;
		}

		/// <summary>
		/// Throws InvalidCastException if a is not a string and NullReferenceException if it is
		/// null.
		/// </summary>
		internal static int GetStringLength<T0>(T0 a, short b, int i) where T0 : class
		{
			return ((string)(object)a).Length;
		}

		internal static System.Security.Cryptography.CipherMode GetCipherMode<T0>(T0 a, short b, int i) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return a.Mode;
		}

		internal static int GetLength<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Length;
		}
	}

	/// <summary>
	/// Packs variable-width bit fields, least significant bit first, into a growable byte array
	/// that callers drain with ReadBytes. Bits collect in bitBuffer, and each full 16-bit group
	/// moves into buffer as two bytes, low byte first.
	/// </summary>
	internal sealed class BitBuffer
	{
		public const int InitialCapacity = 33068;

		protected internal byte[] buffer;

		internal int readIndex;

		internal int writeIndex;

		internal int bitBuffer;

		internal int bitCount;

		/// <summary>
		/// Kept 20 bytes below the array length, so after WriteBits passes its grow test the two
		/// byte stores always fit.
		/// </summary>
		internal int growThreshold;

		public BitBuffer()
		{
			buffer = new byte[33068];
			growThreshold = 33048;
		}

		public void Reset()
		{
			this.readIndex = 0;
			this.writeIndex = 0;
			this.bitCount = 0;
		}

		/// <summary>
		/// Doubles capacity and copies all existing bytes, so indexes stay valid; e.g. 33068
		/// becomes 66136 with a threshold of 66116.
		/// </summary>
		public void Grow()
		{
			byte[] grown = new byte[buffer.Length * 2];
			UtilityHelpers.CopyArray(buffer, 0, grown, 0, buffer.Length);
			this.buffer = grown;
			growThreshold = this.buffer.Length - 20;
		}

		/// <summary>
		/// Pads pending bits out to whole bytes: 1 to 8 pending bits store one byte, 9 to 15 store
		/// two, then the accumulator is cleared. The grow test fires only when the array is
		/// completely full.
		/// </summary>
		public void FlushBits()
		{
			bool flag = writeIndex == buffer.Length;
			if (flag)
			{
				Grow();
			}
			flag = bitCount > 0;
			if (flag)
			{
				buffer[writeIndex++] = (byte)bitBuffer;
			}
			flag = bitCount > 8;
			if (flag)
			{
				buffer[writeIndex++] = (byte)(bitBuffer >> 8);
			}
			bitBuffer = 0;
			bitCount = 0;
		}

		/// <summary>
		/// Adds a at the current bit position without masking it, so a must fit in b bits. Example:
		/// WriteBits(5, 3) then WriteBits(0x1FFF, 13) gives bitBuffer 0xFFFD with 16 bits, so 0xFD
		/// then 0xFF are stored and the count drops back to 0.
		/// </summary>
		public void WriteBits(int a, int b)
		{
			bitBuffer |= a << bitCount;
			bitCount += b;
			bool flag = bitCount >= 16;
			if (flag)
			{
				flag = writeIndex > growThreshold;
				if (flag)
				{
					Grow();
				}
				buffer[writeIndex++] = (byte)bitBuffer;
				buffer[writeIndex++] = (byte)(bitBuffer >> 8);
				// Keeps any bits above the 16 just stored for the next write.
				bitBuffer >>= 16;
				bitCount -= 16;
			}
		}

		/// <summary>
		/// Looks only at stored bytes; bits still waiting in bitBuffer are not counted.
		/// </summary>
		public bool IsEmpty()
		{
			bool result = writeIndex == 0;
			return result;
		}

		/// <summary>
		/// First moves one full byte out of the accumulator when eight or more bits are waiting, so
		/// callers get bytes as soon as they are complete. Once everything stored has been read,
		/// both indexes go back to 0 and the array is reused from the start.
		/// </summary>
		public int ReadBytes(byte[] a, int b, int c)
		{
			int result;
			bool flag = bitCount >= 8;
			if (flag)
			{
				buffer[writeIndex++] = (byte)bitBuffer;
				bitBuffer >>= 8;
				bitCount -= 8;
			}
			// c goes through ComputeMinimum together with the unread count writeIndex - readIndex;
			// the result is both the copy length and the return value.
			c = MathHelper.ComputeMinimum(c, writeIndex - this.readIndex, 396, 394);
			UtilityHelpers.CopyArray(buffer, this.readIndex, a, b, c);
			this.readIndex += c;
			flag = this.readIndex == writeIndex;
			if (flag)
			{
				writeIndex = (this.readIndex = 0);
			}
			result = c;
			return result;
		}

		internal static void WriteIntToPointer(IntPtr a, int b, short c, short d)
		{
			System.Runtime.InteropServices.Marshal.WriteInt32(a, b);
		}
	}

	/// <summary>
	/// PPMd encoder with the same State steps as EncodeStream, but ReadBytes hands back encoded
	/// bytes drained from BitReader through ReadCounted. A two-byte header carrying order and Level
	/// goes out before any encoded data.
	/// </summary>
	internal sealed class PpmdEncodeStream : CompressionStreamBase
	{
		private int order;

		/// <summary>
		/// IsTrusted serves as a flag that the header has been written and the data path has run;
		/// the finishing step checks it so the header is not written twice.
		/// </summary>
		private ConnectionSettings7.TrustRecord model;

		/// <summary>
		/// order and Level end up as a and b, replacing 16 and 64. Window gets MaxUInt16 bytes.
		/// </summary>
		public PpmdEncodeStream(int a, int b)
		{
			model.IsTrusted = false;
			order = 16;
			Level = 64;
			order = a;
			Level = b;
			BitReader = new OutputBuffer();
			State = 0;
			TotalBytes = 0L;
			Window = new byte[MaxUInt16];
			HeaderState = 0;
			Phase = 0;
			Reset();
		}

		public override int ReadBytes(byte[] a, int b, int k)
		{
			try
			{
				int header;
				switch (State)
				{
					case 0:
						// Packs order - 1 into the low bits and Level - 1 from bit 4 upward, since
						// - binds tighter than << and << tighter than |, then masks with
						// MaxUInt16. Example: order 6 and Level 16 give 5 | (15 << 4) = 245 before
						// masking, sent low byte first.
						header = MaxUInt16 & (order - 1 | Level - 1 << 4);
						BitReader.WriteBits(header & 255, 8);
						BitReader.WriteBits(header >> 8 & 255, 8);
						model.Payload = new PpmdModel(order, Level);
						// Inside this try block the code 153 error is replaced by code 101 in the
						// catch below.
						if (!model.Payload.Allocate(0L))
						{
							throw new ConnectionException(153, "Memory allocation for PPMd failed!");
						}
						State = 3;
						break;
					case 3:
						break;
					case 1:
					{
						if (!model.IsTrusted)
						{
							header = MaxUInt16 & (order - 1 | Level - 1 << 4);
							BitReader.WriteBits(header & 255, 8);
							BitReader.WriteBits(header >> 8 & 255, 8);
						}
						if (model.Payload == null)
						{
							model.Payload = new PpmdModel(order, Level);
							if (!model.Payload.Allocate(0L))
							{
								throw new ConnectionException(153, "Memory allocation for PPMd failed!");
							}
						}
						// Encoding with an empty ModelContext is the closing step; its output is
						// drained into a right away, and State 2 ends the stream.
						model.Payload.Encode(new PpmdModel.ModelContext(), BitReader);
						int count = ReadCounted(a, b, k);
						State = 2;
						model.IsTrusted = false;
						return count;
					}
					default:
						return 0;
				}

				model.IsTrusted = true;
				// The context built from this stream supplies the input; a status of 1 moves to
				// State 2, so the bytes drained now are the last ones.
				int status = model.Payload.Encode(new PpmdModel.ModelContext(this), BitReader);
				int result = ReadCounted(a, b, k);
				if (status == 1)
				{
					State = 2;
				}
				return result;
			}
			catch (Exception)
			{
				// Every failure, including the allocation error, comes back as code 101 with the
				// cause dropped.
				throw new ConnectionException(101, "Error encoding data.");
			}
		}

		/// <summary>
		/// Fills b with random bytes, none of them zero.
		/// </summary>
		internal static void FillNonZeroRandom<T0>(T0 a, byte[] b, short k, short o) where T0 : System.Security.Cryptography.RandomNumberGenerator
		{
			a.GetNonZeroBytes(b);
		}
	}

	/// <summary>
	/// Decompressing reader: ReadBlock asks the Inflater for output and, when it needs more,
	/// refills it from innerStream in readBuffer-sized chunks. totalRead counts raw bytes taken
	/// from innerStream, and crc, when present, is updated with the decompressed bytes handed out.
	/// </summary>
	internal class InflateStream : StreamWrapper, ISequenceNumberSource
	{
		protected internal bool isClosed;

		protected internal FenreNix.Inflater window;

		protected internal byte[] readBuffer;

		protected internal int readCount2;

		protected internal long totalRead;

		protected internal IByteSource crc;

		/// <summary>
		/// Zero means no expected checksum, so Flush skips the comparison.
		/// </summary>
		internal int expectedCrc;

		protected internal bool leaveOpen;

		protected internal StreamWrapper innerStream;

		/// <summary>
		/// Data is the one-byte buffer used by ReadByte; IsValid is the flag set by SetVerifyCrc
		/// and read by ReadBlock.
		/// </summary>
		private RsaPrivateKeySpec.KeyBlob scratch;

		public void SetLeaveOpen(bool m)
		{
			this.leaveOpen = m;
		}

		public InflateStream(StreamWrapper m)
		{
			totalRead = 0L;
			crc = null;
			expectedCrc = 0;
			scratch.Data = new byte[1];
			this.leaveOpen = false;
			scratch.IsValid = false;
			innerStream = m;
			window = new FenreNix.Inflater();
			readCount2 = 0;
			readBuffer = new byte[4096];
			this.isClosed = false;
		}

		public InflateStream(StreamWrapper m, bool leaveOpen) : this(m)
		{
			this.leaveOpen = leaveOpen;
		}

		public InflateStream(StreamWrapper m, FenreNix.Inflater r, int v)
		{
			totalRead = 0L;
			crc = null;
			expectedCrc = 0;
			scratch.Data = new byte[1];
			this.leaveOpen = false;
			scratch.IsValid = false;
			innerStream = m;
			window = r;
			readCount2 = 0;
			readBuffer = new byte[v];
			expectedCrc = 0;
			this.isClosed = false;
		}

		/// <summary>
		/// With aa true, a Crc32 is attached and z becomes the value Flush compares against; with
		/// aa false no checksum is kept.
		/// </summary>
		public InflateStream(StreamWrapper m, FenreNix.Inflater r, int v, int z, bool aa)
		{
			totalRead = 0L;
			crc = null;
			expectedCrc = 0;
			scratch.Data = new byte[1];
			this.leaveOpen = false;
			scratch.IsValid = false;
			innerStream = m;
			window = r;
			readCount2 = 0;
			readBuffer = new byte[v];
			bool flag = aa;
			if (flag)
			{
				crc = new Crc32();
				expectedCrc = z;
			}
			this.isClosed = false;
		}

		/// <summary>
		/// Not a byte count: 1 while the Inflater has not finished and 0 after, so 1 does not
		/// promise that a read will return data.
		/// </summary>
		public override int GetAvailable()
		{
			int result;
			bool flag = isClosed;
			if (flag)
			{
				throw new IOException("Input stream was already closed.");
			}
			flag = window.IsFinished();
			if (flag)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}
			return result;
		}

		/// <summary>
		/// Acts as close. A checksum mismatch or a failing footer check throws before isClosed is
		/// set, leaving the stream open; after success, reads throw IOException.
		/// </summary>
		public override void Flush()
		{
			bool flag = isClosed;
			if (!flag)
			{
				flag = (expectedCrc != 0);
				if (flag)
				{
					flag = (crc != null);
					if (flag)
					{
						// Widening through uint makes a negative expectedCrc compare as its
						// unsigned 32-bit value.
						flag = ((long)(uint)expectedCrc != crc.GetChecksumValue());
						if (flag)
						{
							throw new ConnectionException(127, "The CRC checksum is incorrect.");
						}
					}
				}
				flag = window.IsFinished();
				if (flag)
				{
					VerifyFooter();
				}
				flag = leaveOpen;
				if (flag)
				{
					innerStream.Flush();
				}
				this.isClosed = true;
			}
		}

		/// <summary>
		/// Only non-negative counts are appended to the Inflater; a negative count calls
		/// ThrowEndedEarly first and is still returned.
		/// </summary>
		protected internal int FillInput()
		{
			readCount2 = innerStream.ReadBlock(readBuffer, 0, readBuffer.Length);
			totalRead += readCount2;
			int result;
			bool flag = readCount2 < 0;
			if (flag)
			{
				window.ThrowEndedEarly();
				result = readCount2;
			}
			else
			{
				flag = readCount2 > -1;
				if (flag)
				{
					window.AppendInput(readBuffer, 0, readCount2);
				}
				result = readCount2;
			}
			return result;
		}

		/// <summary>
		/// Maps both 0 and -1 from ReadBlock to -1; otherwise the byte is masked to 0 to 255.
		/// </summary>
		public override int ReadByte()
		{
			int num = ReadBlock(scratch.Data, 0, 1);
			int result;
			bool flag = num > 0;
			if (flag)
			{
				result = (scratch.Data[0] & 255);
			}
			else
			{
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// Loops until the Inflater produces at least one byte and returns -1 once it has finished.
		/// An empty round is allowed only when the Inflater needs input, otherwise error 199. After
		/// SetVerifyCrc(true), a refill that brings nothing returns 0 instead of looping.
		/// </summary>
		public override int ReadBlock(byte[] m, int r, int v)
		{
			if (this.isClosed)
			{
				throw new IOException("Input stream was already closed.");
			}
			if (r < 0 || r + v > m.Length)
			{
				throw new Exception("Array index out of bounds.");
			}
			while (true)
			{
				int num = window.Inflate(m, r, v);
				if (crc != null)
				{
					// Runs before the return checks, so the checksum covers exactly the bytes
					// placed in m.
					crc.Update(m, r, num);
				}
				if (num > 0)
				{
					return num;
				}
				if (window.IsFinished())
				{
					return -1;
				}
				if (!window.NeedsInput())
				{
					throw new ConnectionException(199, "Internal error.");
				}
				try
				{
					int filled = FillInput();
					if (filled == 0 && scratch.IsValid)
					{
						return 0;
					}
				}
				catch (ConnectionException)
				{
					if (num > 0)
					{
						return num;
					}
					throw;
				}
			}
		}

		/// <summary>
		/// Skips by reading and discarding up to 1000 bytes per step and returns how many were
		/// skipped. Example: skipping 2500 with only 2000 left reads 1000 and 1000, gets an empty
		/// read with m at 500, and returns 2500 - 500 = 2000.
		/// </summary>
		public override long SeekTo(long m)
		{
			byte[] skipBuffer = new byte[1000];
			int num;
			long num2 = m;
			while (true)
			{
				num = ReadBlock(skipBuffer, 0, (int)((m > 1000L) ? 1000L : m));
				if (num <= 0)
				{
					return num2 - m;
				}
				m -= num;
				if (m == 0L)
				{
					return num2;
				}
			}
		}

		public long GetTotalRead()
		{
			return this.totalRead;
		}

		/// <summary>
		/// Sets scratch.IsValid, which lets ReadBlock return 0 when a refill brings no bytes.
		/// </summary>
		public void SetVerifyCrc(bool m)
		{
			this.scratch.IsValid = m;
		}

		/// <summary>
		/// Reads four raw bytes straight from innerStream, bypassing the Inflater, and combines
		/// them with ReadBigEndian; end of stream throws IOException.
		/// </summary>
		protected internal int ReadUInt32()
		{
			byte[] array = new byte[4];
			int r = 0;
			while (r < 4)
			{
				int num = innerStream.ReadByte();
				totalRead += 1L;
				bool flag = num == -1;
				if (flag)
				{
					throw new IOException("Could not read from underlying input stream.");
				}
				array[r] = (byte)num;
				r++;
			}
			int result = ReadBigEndian(array, 0, 4);
			return result;
		}

		/// <summary>
		/// Starts at the last index and shifts each earlier byte in below, so the first byte ends
		/// up least significant. Example: bytes 01 02 03 04 give 0x04030201.
		/// </summary>
		protected internal int ReadBigEndian(byte[] m, int r, int v)
		{
			int num = 0;
			int num2 = v - 1;
			while (num2 >= 0)
			{
				num = (num << 8) + (m[r + num2] & 255);
				num2--;
			}
			int result = num;
			return result;
		}

		/// <summary>
		/// Hook run by Flush once the Inflater has finished; this version checks nothing.
		/// </summary>
		protected internal virtual void VerifyFooter()
		{
		}

		protected internal void SkipHeaderByte()
		{
			bool flag = innerStream.ReadByte() == -1;
			if (flag)
			{
				throw new ConnectionException(102, "The header is invalid.");
			}
			totalRead += 1L;
		}

		/// <summary>
		/// Collects m footer bytes: first those returned by GetOutput(m), then single bytes from
		/// innerStream for the rest. Running out, or an IOException, becomes code 127.
		/// </summary>
		protected internal byte[] ReadFooterBytes(int m)
		{
			byte[] array = new byte[m];
			byte[] array2 = window.GetOutput(m);
			UtilityHelpers.CopyArray(array2, 0, array, 0, array2.Length);
			bool flag = array2.Length < m;
			if (flag)
			{
				try
				{
					int i = array2.Length;
					int num;
					while (i < m)
					{
						num = innerStream.ReadByte();
						totalRead += 1L;
						bool flag2 = num == -1;
						if (flag2)
						{
							throw new ConnectionException(127, "The footer is truncated or absent.");
						}
						array[i] = (byte)num;
						i++;
					}
				}
				catch (IOException)
				{
					throw new ConnectionException(127, "The footer is truncated or absent.");
				}
			}
			return array;
		}
	}

	/// <summary>
	/// GZIP reader: ToArray consumes the header and starts a fresh Crc32, ReadBlock then inflates
	/// the body, and VerifyFooter compares the trailing CRC. The constructor makes innerStream a
	/// BufferedReadStream, which RewindBuffer casts to.
	/// </summary>
	internal sealed class GzipReaderStream : InflateStream
	{
		private const int DefaultBufferSize = 4096;

		private string fileName;

		private string comment;

		private int modificationTime;

		private long startOffset;

		/// <summary>
		/// Client keeps the unwrapped stream given to the constructor, so ReadUInt32 can seek its
		/// baseStream directly.
		/// </summary>
		private MelmeTro.AppOps.DeleteAllowedIP.AllowedIpState trailerState;

		/// <summary>Reads the GZIP data of the stream; the trailer is read from its end (ReadUInt32).</summary>
		public GzipReaderStream(StreamWrapper m) : base(AsBufferedStream(m, DefaultBufferSize), new FenreNix.Inflater(), DefaultBufferSize)
		{
			trailerState = new MelmeTro.AppOps.DeleteAllowedIP.AllowedIpState();
			trailerState.Client = m;
		}

		internal string GetFileName()
		{
			return fileName;
		}

		internal string GetComment()
		{
			return comment;
		}

		/// <summary>
		/// Hides the base SkipHeaderByte, which is why ToArray calls base.SkipHeaderByte. Turns the
		/// header's seconds into milliseconds, e.g. 1000 becomes 1000000.
		/// </summary>
		internal long SkipHeaderByte()
		{
			long result = modificationTime * 1000L;
			return result;
		}

		/// <summary>
		/// Reuses an existing BufferedReadStream instead of wrapping it again.
		/// </summary>
		private static BufferedReadStream AsBufferedStream(StreamWrapper m, int r)
		{
			return (m is BufferedReadStream) ? (BufferedReadStream)m : new BufferedReadStream(m, r);
		}

		private string ReadZeroTerminatedText()
		{
			string text = "";
			int r;
			int num = 0;
			// Reads at most 500 bytes. Both end of stream and going past the cap throw, and the
			// terminating zero byte is counted in totalRead.
			while ((r = innerStream.ReadByte()) > 0 && num++ < 500)
			{
				// Each byte becomes the char with the same value, 0 to 255, with no multi-byte
				// decoding.
				text += (char)(byte)r;
			}
			// Example: "ab" then a zero byte leaves num at 2, plus one for the terminator, so
			// totalRead grows by 3.
			totalRead += num + ((r > 0) ? 0 : 1);
			if (r == -1 || num > 500)
			{
				throw new ConnectionException(102, "File name unreadable.");
			}
			return text;
		}

		/// <summary>
		/// An IOException from GetAvailable counts as no data left.
		/// </summary>
		public bool HasRemaining()
		{
			bool result;
			try
			{
				result = innerStream.GetAvailable() > 0;
			}
			catch (IOException)
			{
				result = false;
			}
			return result;
		}

		private void SkipToOffset()
		{
			innerStream.SeekTo(startOffset);
		}

		internal long GetTrailerCrc()
		{
			return trailerState.Ticks;
		}

		/// <summary>
		/// Hides the base ReadUInt32. Saves the base stream position, seeks four bytes before the
		/// end, reads them through Client, stores them least significant first as an unsigned value
		/// in Ticks, and restores the position. Any failure is ignored, leaving Ticks unchanged.
		/// </summary>
		public void ReadUInt32()
		{
			try
			{
				long position = trailerState.Client.baseStream.Position;
				trailerState.Client.baseStream.Seek(-4L, SeekOrigin.End);
				byte[] array = new byte[4];
				trailerState.Client.ReadBlock(array, 0, 4);
				trailerState.Ticks = ReadBigEndian(array, 0, 4) & 4294967295L;
				trailerState.Client.baseStream.Seek(position, SeekOrigin.Begin);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Must run before data is read. Checks bytes 31 and 139 and method 8, rejects any flag bit
		/// within 224, reads the four-byte modification time and skips two bytes. Then handles
		/// optional parts by flag: 4 extra field, 8 comment, 16 file name, 2 header CRC.
		/// </summary>
		public void ToArray()
		{
			bool flag = innerStream.ReadByte() != 31;
			if (flag)
			{
				throw new ConnectionException(102, "The GZIP header is invalid.");
			}
			flag = innerStream.ReadByte() != 139;
			if (flag)
			{
				throw new ConnectionException(102, "The GZIP header is invalid.");
			}
			flag = innerStream.ReadByte() != 8;
			if (flag)
			{
				throw new ConnectionException(102, "The GZIP header is invalid.");
			}
			int flags = innerStream.ReadByte();
			flag = (flags & 224) != 0;
			if (flag)
			{
				throw new ConnectionException(102, "The GZIP header is invalid.");
			}
			// The four bytes just checked were read directly, so they are counted here by hand.
			totalRead += 4L;
			modificationTime = base.ReadUInt32();
			base.SkipHeaderByte();
			base.SkipHeaderByte();
			flag = (flags & 4) != 0;
			if (flag)
			{
				int value = innerStream.ReadByte();
				totalRead += 1L;
				if (value == -1)
				{
					throw new ConnectionException(102, "The GZIP header is invalid.");
				}
				int low = (byte)(value & 255);
				value = innerStream.ReadByte();
				totalRead += 1L;
				if (value == -1)
				{
					throw new ConnectionException(102, "The GZIP header is invalid.");
				}
				int high = (byte)(value & 255);
				// The length is two bytes, low first: low 6 and high 1 give 262 bytes to skip; the
				// array only supplies the count.
				byte[] extra = new byte[low + (high << 8)];
				for (int index = 0; index < extra.Length; index++)
				{
					base.SkipHeaderByte();
				}
			}
			flag = (flags & 8) != 0;
			if (flag)
			{
				comment = ReadZeroTerminatedText();
			}
			flag = (flags & 16) != 0;
			if (flag)
			{
				fileName = ReadZeroTerminatedText();
			}
			flag = (flags & 2) != 0;
			if (flag)
			{
				base.SkipHeaderByte();
				base.SkipHeaderByte();
			}
			// A new Crc32 starts after the header, so only inflated data is checked.
			crc = new Crc32();
		}

		/// <summary>
		/// Pushes the bytes the Inflater took but did not use back into the buffered stream, takes
		/// them off totalRead, and starts a new Inflater for what follows.
		/// </summary>
		public void RewindBuffer()
		{
			byte[] remaining = window.GetRemainingBytes();
			BufferedReadStream buffered = (BufferedReadStream)innerStream;
			buffered.WriteBlock2(remaining, 0, remaining.Length);
			totalRead -= remaining.Length;
			window = new FenreNix.Inflater();
		}

		protected internal override void VerifyFooter()
		{
			// FooterSize is 8, but only the first four bytes, least significant first, are
			// compared to the computed CRC.
			byte[] footer = ReadFooterBytes(FooterSize);
			long num = ReadBigEndian(footer, 0, 4) & 4294967295L;
			bool flag = num != crc.GetChecksumValue();
			if (flag)
			{
				throw new ConnectionException(127, "The CRC-32 checksum is incorrect.");
			}
		}

		/// <summary>
		/// Same as the base Flush except that VerifyFooter is not called.
		/// </summary>
		public override void Flush()
		{
			bool flag = isClosed;
			if (!flag)
			{
				flag = (expectedCrc != 0);
				if (flag)
				{
					flag = (crc != null);
					if (flag)
					{
						flag = ((long)(uint)expectedCrc != crc.GetChecksumValue());
						if (flag)
						{
							throw new ConnectionException(127, "The CRC checksum is incorrect.");
						}
					}
				}
				flag = leaveOpen;
				if (flag)
				{
					innerStream.Flush();
				}
				this.isClosed = true;
			}
		}

		private static int FooterSize = 8;
	}

	/// <summary>
	/// GZIP writer: OnFirstWrite emits the header, WriteBlock keeps a CRC-32 and byte count of the
	/// uncompressed input, and OnBeforeClose writes both through SetFrameCount.
	/// </summary>
	internal sealed class GzipWriterStream : OutputStreamBase
	{
		private static byte[] GzipMagic;

		internal long bytesWritten;

		internal long modificationTime;

		private Crc32 checksum;

		/// <summary>
		/// Takes milliseconds and keeps whole seconds, e.g. 1500 becomes 1.
		/// </summary>
		internal void SetModificationTime(long r)
		{
			modificationTime = r / 1000L;
		}

		/// <summary>
		/// Label is written as the zero-terminated file name; null would make the length checks in
		/// OnFirstWrite throw.
		/// </summary>
		public void SetFileName(string r)
		{
			Label = r;
		}

		public string GetFileName()
		{
			return Label;
		}

		/// <summary>
		/// Caption is written as the zero-terminated comment; null would make the length checks in
		/// OnFirstWrite throw.
		/// </summary>
		public void SetComment(string r)
		{
			Caption = r;
		}

		public string ToArray()
		{
			return Caption;
		}

		/// <summary>
		/// The sink wraps r with the optional chunk writer z, and writer is built on that same
		/// sink.
		/// </summary>
		internal GzipWriterStream(StreamWrapper r, string v, IChunkWriter2 z)
		{
			modificationTime = 0L;
			Label = "";
			Caption = "";
			checksum = new Crc32();
			sink = new BufferedZipSink(r, z);
			writer = new ZipOutputBase(sink);
			headerWritten = false;
			bytesWritten = 0L;
		}

		public GzipWriterStream(StreamWrapper r) : this(r, "", (IChunkWriter2)null)
		{
		}

		protected internal override void OnFirstWrite()
		{
			sink.Write(GzipMagic, 0, 2);
			sink.WriteByte(8);
			int r = 0;
			byte[] v;
			byte[] z;
			// Flag byte gets 16 for a file name and 8 for a comment; with both it is 24.
			bool aa = EncodeStream.GetStringLength<string>(Label, 833, 886) > 0;
			if (aa)
			{
				r |= 16;
			}
			aa = (EncodeStream.GetStringLength<string>(Caption, 558, 537) > 0);
			if (aa)
			{
				r |= 8;
			}
			sink.WriteByte(r);
			// Without a set time, a timestamp from OpmlReader.GetTimestamp is converted to Unix
			// milliseconds and reduced to seconds by SetModificationTime.
			aa = (modificationTime == 0L);
			if (aa)
			{
				DateTime time = OpmlReader.GetTimestamp(117, 115);
				SetModificationTime(UnixTime.ToUnixMillis(MimeEnvelope.GetTicks(ref time, 373, 364)));
			}
			// Only the low 32 bits of the seconds value go into the header.
			this.SetFrameCount((int)(modificationTime & 4294967295L));
			// Extra-flags byte 0, then operating-system byte 255, which GZIP defines as unknown.
			sink.WriteByte(0);
			sink.WriteByte(255);
			aa = (EncodeStream.GetStringLength<string>(Caption, 876, 859) > 0);
			if (aa)
			{
				// Encoded with EncodingHelper.EncodeDefault and ended with a zero byte, which
				// ReadZeroTerminatedText stops on.
				v = EncodingHelper.EncodeDefault(Caption);
				sink.Write(v, 0, v.Length);
				sink.WriteByte(0);
			}
			aa = (EncodeStream.GetStringLength<string>(Label, 795, 812) > 0);
			if (aa)
			{
				z = EncodingHelper.EncodeDefault(Label);
				sink.Write(z, 0, z.Length);
				sink.WriteByte(0);
			}
		}

		/// <summary>
		/// CRC and length cover the caller's uncompressed bytes, updated after the base class has
		/// taken them.
		/// </summary>
		public override void WriteBlock(byte[] r, int v, int z)
		{
			base.WriteBlock(r, v, z);
			checksum.Update(r, v, z);
			this.bytesWritten += z;
		}

		/// <summary>
		/// Trailer order is CRC, then length modulo 2^32; e.g. 5,000,000,000 bytes are recorded as
		/// 705,032,704.
		/// </summary>
		protected internal override void OnBeforeClose()
		{
			this.SetFrameCount((int)(this.checksum.GetChecksumValue() & 4294967295L));
			this.SetFrameCount((int)(this.bytesWritten & 4294967295L));
		}

		static GzipWriterStream()
		{
			GzipMagic = new byte[] { 31, 139 };
		}
	}
}
