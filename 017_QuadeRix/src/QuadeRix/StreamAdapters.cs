/*
 * Adapts several byte sources and sinks to System.IO.Stream, and supplies one block-cipher
 * decryption transform that runs XXTEA. The adapters fall into three shapes: forward-only readers
 * that build their output byte by byte (the request body, the multipart writer, the byte source),
 * write-only forwarders (the byte sink, the dual writer, the buffered writer), and pass-through
 * wrappers that hand each Stream member to a helper along with the wrapped stream. The two
 * 131072-byte buffered streams exchange data with an IKeyedWriter through TextBuffer2 objects:
 * writes pile up until the threshold, and reads refill from OnReadProgress whenever the buffer
 * runs dry. Members that a stream does not support throw NotSupportedException or
 * ConnectionException.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using System.Web.SessionState;
using System.IO;
namespace QuadeRix
{
	/// <summary>
	/// Decrypts through the DecryptionModeTransform base, which supplies mode, padding, the IV and
	/// workBlock, and calls DecryptBlock once for each block it places in workBlock.
	/// </summary>
	internal sealed class ModeCipherTransform : DecryptionModeTransform
	{
		/// <summary>
		/// Holds the 128-bit key as four 32-bit words, filled once by ReadKey and used for every
		/// block.
		/// </summary>
		private uint[] keyWords;

		/// <summary>
		/// The IV length is passed as both block sizes, so the IV decides the block size (an 8-byte
		/// IV gives 8-byte blocks).
		/// </summary>
		internal ModeCipherTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, iv.Length, iv.Length, mode, padding)
		{
			this.keyWords = new uint[4];
			XxteaAlgorithm.ReadKey(key, (uint[])this.keyWords);
			this.reusable = true;
			this.multiBlock = true;
		}

		protected override void DecryptBlock()
		{
			// CFB and OFB build a keystream by encrypting the feedback block, even when
			// decrypting, so those modes run the forward cipher. Every other mode inverts the
			// block directly.
			bool flag = this.mode != CipherMode.CFB && this.mode != CipherMode.OFB;
			if (flag)
			{
				XxteaAlgorithm.DecryptBlock(this.workBlock, (uint[])this.keyWords);
			}
			else
			{
				XxteaAlgorithm.EncryptBlock(this.workBlock, (uint[])this.keyWords);
			}
		}
	}

	internal partial class RequestStreamAdapter : Stream
	{
		private HmacMd5.RequestState state;

		/// <summary>
		/// Reads the private "_wr" field of HttpRequest to get the HttpWorkerRequest. That object
		/// serves both the bytes already loaded and the rest of the body. K is the read offset into
		/// state.o and is -1 while there is nothing preloaded.
		/// </summary>
		public RequestStreamAdapter(HttpRequest request)
		{
			object obj = null;
			this.state.o = (byte[])obj;
			this.state.K = -1;
			// Reads the non-public instance field "_wr" by reflection and casts the value to
			// HttpWorkerRequest. The cast throws if the field holds anything else.
			this.state.t = (HttpWorkerRequest)TempBackedStream.GetFieldValue<object, FieldInfo>(FieldInfoEncoder.FindField<Type, string>(typeof(HttpRequest), "_wr", BindingFlags.Instance | BindingFlags.NonPublic, 163, 229), request, 626, 565);
			// Keeps the result only when it is a byte[], because the "as" cast yields null
			// otherwise. K then stays -1 and ReadPreloaded returns 0 at once.
			this.state.o = (SinImplementation.A<HttpWorkerRequest>(this.state.t, 236, 208) as byte[]);
			bool flag = this.state.o != null;
			if (flag)
			{
				this.state.K = 0;
			}
		}

		/// <summary>
		/// Copies bytes from the preloaded array state.o starting at K. Offset and count are passed
		/// by ref, so Read continues with the live body from the exact point where this stops.
		/// Example: 100 preloaded bytes and count 30 copy 30 and leave K at 30. A later count of
		/// 100 copies the remaining 70, leaves count at 30 and clears the preloaded state.
		/// </summary>
		private int ReadPreloaded(byte[] buffer, ref int offset, ref int count)
		{
			bool flag = this.state.o == null;
			int result;
			if (flag)
			{
				result = 0;
			}
			else
			{
				byte[] array = null;
				try
				{
					// Fetches the array from the worker request again on every call and replaces
					// state.o with it, so the bytes are counted against the current array.
					array = (SinImplementation.A<HttpWorkerRequest>(this.state.t, 541, 545) as byte[]);
					this.state.o = array;
				}
				catch (Exception)
				{
					this.state.o = null;
				}
				int num = this.state.o.Length - this.state.K;
				bool flag2 = count < num;
				if (flag2)
				{
					ArrayCopyOps.i<byte[], byte[]>(this.state.o, this.state.K, buffer, offset, count, 862, 888);
					int copied = count;
					offset += copied;
					count -= copied;
					this.state.K += copied;
					result = copied;
				}
				else
				{
					// Also taken when count exactly equals the bytes left. The preloaded block is
					// then used up, and later calls return 0 at the first test.
					ArrayCopyOps.i<byte[], byte[]>(this.state.o, this.state.K, buffer, offset, num, 437, 403);
					offset += num;
					count -= num;
					this.state.K = -1;
					this.state.o = null;
					result = num;
				}
			}
			return result;
		}

		/// <summary>
		/// Serves preloaded bytes first. Only when count is still above zero does it read the rest
		/// from the worker request, so one call can return bytes from both sources.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int num = this.ReadPreloaded(buffer, ref offset, ref count);
			int num2 = 0;
			bool flag = count > 0;
			if (flag)
			{
				// Reads into a separate array of exactly the missing size, then copies only the
				// bytes reported, to buffer at the offset that ReadPreloaded advanced.
				byte[] chunk = new byte[count];
				num2 = SelectTag.o<HttpWorkerRequest>(this.state.t, chunk, count, 'Þ', 136);
				flag = (num2 > 0);
				if (flag)
				{
					ArrayCopyOps.i<byte[], byte[]>(chunk, 0, buffer, offset, num2, 921, 959);
				}
			}
			int result = num + num2;
			return result;
		}

		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		public override void Flush()
		{
			throw new NotSupportedException();
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
	}

	internal sealed partial class TempBackedStream
	{
		internal sealed partial class ByteSinkStream : Stream
		{
			/// <summary>
			/// The TempBackedStream that does the actual storage. This stream only forwards single
			/// bytes to it.
			/// </summary>
			private TempBackedStream owner;

			public ByteSinkStream(TempBackedStream owner)
			{
				this.owner = owner;
			}

			public void PutByte(int value)
			{
				this.owner.WriteByte(value);
			}

			/// <summary>
			/// Writes byte by byte, from offset up to offset + count - 1, through the owner's
			/// WriteByte. A count of 0 writes nothing.
			/// </summary>
			public override void Write(byte[] buffer, int offset, int count)
			{
				for (int i = offset; i < offset + count; i++)
				{
					this.PutByte((int)buffer[i]);
				}
			}

			public override bool CanRead
			{
				get
				{
					return false;
				}
			}

			public override bool CanSeek
			{
				get
				{
					return false;
				}
			}

			public override bool CanWrite
			{
				get
				{
					return true;
				}
			}

			public override void Flush()
			{
			}

			public override long Length
			{
				get
				{
					return this.owner.GetLength();
				}
			}

			/// <summary>
			/// Reports the owner's length, because writes only append and the position is always
			/// the end of the data.
			/// </summary>
			public override long Position
			{
				get
				{
					return this.owner.GetLength();
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}
		}

		internal sealed partial class ByteSourceStream : Stream
		{
			private TempBackedStream owner;

			public ByteSourceStream(TempBackedStream owner)
			{
				this.owner = owner;
			}

			public int ReadSourceByte()
			{
				return this.owner.ReadByte();
			}

			/// <summary>
			/// Pulls single bytes from the owner until count bytes are stored or the owner returns
			/// a negative value. It returns the number stored, which is 0 when the owner is already
			/// at its end.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count)
			{
				int num = 0;
				for (int i = offset; i < offset + count; i++)
				{
					int num2 = this.ReadSourceByte();
					bool flag = num2 < 0;
					if (flag)
					{
						break;
					}
					buffer[i] = (byte)num2;
					num++;
				}
				int result = num;
				return result;
			}

			public override bool CanRead
			{
				get
				{
					return true;
				}
			}

			public override bool CanSeek
			{
				get
				{
					return false;
				}
			}

			public override bool CanWrite
			{
				get
				{
					return false;
				}
			}

			public override void Flush()
			{
			}

			public override long Length
			{
				get
				{
					return this.owner.GetLength();
				}
			}

			/// <summary>
			/// Reflects the owner's readPosition, which moves forward as ReadSourceByte consumes
			/// bytes.
			/// </summary>
			public override long Position
			{
				get
				{
					return (long)this.owner.readPosition;
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}
		}
	}

	internal sealed partial class MultipartStream : Stream
	{
		// The encoder whose parts are written, the part being written (the SOAP part first), its
		// index in the part list, the state of NextByte, the boundary line and the offset in it.
		private SoapSecurityEncoder encoder;
		private MimeAttachment currentPart;
		private int partIndex;
		private int nextByteState;
		private string boundaryLine;
		private MacData.MacState boundaryOffset;

		/// <summary>
		/// Begins with the SOAP document part as currentPart and partIndex -1. After that part,
		/// state 5 moves the index to 0 and takes the first entry of the encoder's part list.
		/// </summary>
		public MultipartStream(SoapSecurityEncoder encoder)
		{
			this.boundaryOffset = new MacData.MacState();
			this.currentPart = null;
			this.partIndex = -1;
			this.nextByteState = 0;
			this.encoder = null;
			this.boundaryLine = null;
			this.boundaryOffset.Count = 0;
			this.encoder = encoder;
			this.currentPart = this.encoder.GetSoapDocumentPart();
			this.partIndex = -1;
			this.boundaryOffset.Count = 0;
			// Prefixes the boundary with "--". Each delimiter in the body is this string, and the
			// last one gets a further "--".
			this.boundaryLine = PathAndCryptoSupport.JoinPaths<string, string>("--", this.encoder.GetBoundary(), 729, 766);
		}

		/// <summary>
		/// Emits the multipart body one byte at a time as a state machine in nextByteState. State 0 writes boundaryLine
		/// ("--" plus the boundary). States 1 and 2 write CR LF when a part is pending, or "--" for
		/// the closing delimiter. State 3 streams the part. States 4 and 5 write CR LF and move to
		/// the next part. States 6 and 7 end the body with CR LF. State 8 returns -1 from then on.
		/// </summary>
		public int NextByte()
		{
			int result = -1;
			int num = this.nextByteState;
			// Trace with boundary "B" and one extra part: "--B" CR LF, SOAP bytes, CR LF, "--B" CR
			// LF, part bytes, CR LF, then "--B--" CR LF, and -1 after that.
			switch (num)
			{
			case 0:
				// An empty boundary string makes this test fail at once, so state 0 passes
				// straight to state 1.
				bool flag = this.boundaryOffset.Count >= 0 && this.boundaryOffset.Count < EncodeStream.GetStringLength<string>(this.boundaryLine, 113, 70);
				if (flag)
				{
					result = DotStuffedReader.CharAt<string>(this.boundaryLine, this.boundaryOffset.Count, 'ǽ', 493);
					this.boundaryOffset.Count++;
				}
				else
				{
					// Resets the offset for the next delimiter and recurses, so the call still
					// returns the first byte of state 1 rather than a gap.
					this.boundaryOffset.Count = 0;
					this.nextByteState++;
					result = this.NextByte();
				}
				break;
			case 1:
				result = ((this.currentPart != null) ? 13 : 45);
				this.nextByteState++;
				break;
			case 2:
				if (this.currentPart != null)
				{
					result = 10;
					this.nextByteState++;
				}
				else
				{
					result = 45;
					this.nextByteState = 6;
				}
				break;
			case 3:
				result = this.currentPart.ReadNextByte();
				bool flag2 = result < 0;
				if (flag2)
				{
					this.nextByteState = 4;
					// A part that has run out moves to state 4 and recurses. The caller gets the
					// CR at once, and an empty part yields CR LF directly after the delimiter
					// line.
					result = this.NextByte();
				}
				break;
			case 4:
				result = 13;
				this.nextByteState++;
				break;
			case 5:
				result = 10;
				this.nextByteState = 0;
				this.partIndex++;
				// When the index fails this bounds test, currentPart becomes null. The next pass
				// through states 1 and 2 then writes "--" instead of CR LF and ends the body.
				bool flag3 = this.partIndex >= 0 && this.partIndex < this.encoder.GetPartList().F();
				if (flag3)
				{
					this.currentPart = (MimeAttachment)this.encoder.GetPartList().k(this.partIndex);
				}
				else
				{
					this.currentPart = null;
				}
				break;
			case 6:
				result = 13;
				this.nextByteState++;
				break;
			case 7:
				result = 10;
				this.nextByteState = 8;
				break;
			default:
				result = -1;
				break;
			}
			return result;
		}

		/// <summary>
		/// Fills buffer from NextByte until count bytes are stored or NextByte returns -1. Once
		/// state 8 is reached, every call returns 0.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int num = 0;
			for (int i = offset; i < offset + count; i++)
			{
				int num2 = this.NextByte();
				bool flag = num2 < 0;
				if (flag)
				{
					break;
				}
				buffer[i] = (byte)num2;
				num++;
			}
			int result = num;
			return result;
		}

		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		public override void Flush()
		{
		}

		/// <summary>
		/// Length and Position report 0 because the total size is not worked out ahead of time.
		/// </summary>
		public override long Length
		{
			get
			{
				return 0L;
			}
		}

		public override long Position
		{
			get
			{
				return 0L;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Runs a switch-driven loop that unlocks a range of the given FileStream. Entry is at
		/// state 8, which resets counter and goes to state 5. The path through the other states
		/// depends on table entries and on seed and key, and the loop returns from state 4 or 7.
		/// </summary>
		internal static void UnlockRange<T0>(T0 stream, long position, long length, short key, int seed) where T0 : FileStream
		{
			int counter = 0;
			byte[] resourceBytes = MelmeTro.src.switchPort_rst.ResourceBytes;
			char[] scratchChars = MelmeTro.ExcelportOps.WebStart.ScratchChars;
			byte[] byteTable = ByteTable.XR;
			int state = 8;
			while (true)
			{
				switch (state)
				{
				case 0:
					// The only state that calls Unlock on the stream.
					stream.Unlock(position, length);
					counter++;
					// key*key + key equals key*(key+1), a product of consecutive integers, so it
					// is always even. The byte-table branch is the one taken here and in states 2,
					// 3 and 9.
					state = (((int)key * (int)key + (int)key) % 2 == 0) ? (int)byteTable[170] : 6;
					break;
				case 1:
					state = (int)scratchChars[213] - 60859;
					break;
				case 2:
				case 9:
					counter++;
					state = (((int)key * (int)key + (int)key) % 2 == 0) ? (int)byteTable[170] : 6;
					break;
				case 3:
					state = (((int)key * (int)key + (int)key) % 2 == 0) ? (int)byteTable[170] : 6;
					break;
				case 4:
				case 7:
					return;
				case 5:
					// The comparison needs ((seed ^ key) - 113) ^ counter to be zero. Otherwise
					// state 1 follows.
					state = ((((seed ^ (int)key) - 113) ^ counter) == 0) ? ((int)resourceBytes[219] - 230) : 1;
					break;
				case 6:
					state = 5;
					break;
				default:
					counter = 0;
					state = 5;
					break;
				}
			}
		}
	}

	internal sealed partial class DualWriteStream : Stream
	{
		/// <summary>
		/// Holds Target, which gets each write, and Source, which gets a copy of each write under
		/// entryName.
		/// </summary>
		private MelmeTro.help.mft.pg_exevents_rst.HelpPageState state;

		private string entryName;

		/// <summary>
		/// Every write goes to Target and is also copied to Source under the name entryName. The preamble
		/// is logged before any body bytes.
		/// </summary>
		public DualWriteStream(StreamWrapper target, IReader source, string name, string header)
		{
			this.state = new MelmeTro.help.mft.pg_exevents_rst.HelpPageState();
			this.entryName = "";
			object o = target;
			this.state.Target = (o as StreamWrapper);
			object o2 = source;
			this.state.Source = (o2 as IReader);
			this.entryName = name;
			this.WritePreamble(header);
		}

		/// <summary>
		/// Passes the int to Target unchanged but logs only its low 8 bits. For example, 0x1FF is
		/// logged as 0xFF.
		/// </summary>
		public void WriteSingleByte(int value)
		{
			this.state.Target.Write(value);
			byte[] data = new byte[1];
			data[0] = (byte)(value & 255);
			this.state.Source.WriteDataFile(this.entryName, data, 0, 1);
		}

		/// <summary>
		/// Target gets the bytes before Source. If the Target call throws, the copy is not logged.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			this.state.Target.WriteBlock(buffer, offset, count);
			this.state.Source.WriteDataFile(this.entryName, buffer, offset, count);
		}

		public override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override void Flush()
		{
		}

		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Logs the header only when Source is present and reports IsEnabled, and the header is
		/// neither null nor empty. An empty header therefore logs nothing.
		/// </summary>
		private void WritePreamble(string header)
		{
			bool flag = this.state.Source != null && this.state.Source.IsEnabled();
			if (flag)
			{
				flag = (header != null && EncodeStream.GetStringLength<string>(header, 875, 860) != 0);
				if (flag)
				{
					// Makes sure the logged header ends in a blank line. A header ending
					// "\r\n\r\n" is kept as is, one ending "\r\n" gets one more, and any other
					// gets "\r\n\r\n". For example, "A: 1" becomes "A: 1\r\n\r\n".
					bool endsWithBlankLine = MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(header, "\r\n\r\n", 725, 'ˈ');
					if (!endsWithBlankLine)
					{
						bool endsWithNewLine = MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(header, "\r\n", 983, 'ϊ');
						if (endsWithNewLine)
						{
							header = PathAndCryptoSupport.JoinPaths<string, string>(header, "\r\n", 933, 898);
						}
						else
						{
							header = PathAndCryptoSupport.JoinPaths<string, string>(header, "\r\n\r\n", 749, 714);
						}
					}
					// Only Source receives the header bytes, which come from
					// EncodingHelper.EncodeDefault. Target never sees the preamble.
					byte[] data = EncodingHelper.EncodeDefault(header);
					this.state.Source.WriteDataFile(this.entryName, data, 0, data.Length);
				}
			}
		}
	}

	internal sealed partial class BufferedReadStream2 : Stream
	{
		/// <summary>
		/// Carries the wrapped stream. Every member of this class passes it to a helper rather than
		/// holding data of its own.
		/// </summary>
		private ValueAsyncResult.StreamHolder state;

		public BufferedReadStream2(Stream stream)
		{
			this.state = new ValueAsyncResult.StreamHolder();
			MarshalByRefObject marshalByRefObject = stream;
			this.state.InnerStream = (marshalByRefObject as Stream);
		}

		public override bool CanRead
		{
			get
			{
				bool result = MelmeTro.src.importPGPKey_rsb.CheckStreamAccess<Stream>(this.state.InnerStream, 170, 166);
				return result;
			}
		}

		public override bool CanSeek
		{
			get
			{
				bool result = MelmeTro.help.mft.pg_op_filemakedir_rst.IsStreamSeekable<Stream>(this.state.InnerStream, 'ʁ', 705);
				return result;
			}
		}

		public override bool CanWrite
		{
			get
			{
				bool result = MelmeTro.src.importPGPKey_rsb.CheckStreamWriteAccess<Stream>(this.state.InnerStream, 408, 405);
				return result;
			}
		}

		public override void Flush()
		{
			StreamOps.k<Stream>(this.state.InnerStream, 47, 86);
		}

		public override long Length
		{
			get
			{
				long result = MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<Stream>(this.state.InnerStream, 111, 'A');
				return result;
			}
		}

		public override long Position
		{
			get
			{
				long result = AtanFunction.StreamPosition<Stream>(this.state.InnerStream, 194, '«');
				return result;
			}
			set
			{
				BoundsHelper.x<Stream>(this.state.InnerStream, value, 'ʜ', 673);
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int result = MelmeTro.XmlOps.Put.ReadBlock<Stream>(this.state.InnerStream, buffer, offset, count, 'Ÿ', 'Ķ');
			return result;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			long result = ItemSequenceEncoder.SeekStream<Stream>(this.state.InnerStream, offset, origin, 11, 45);
			return result;
		}

		public override void SetLength(long value)
		{
			FileStreamProcessorBase.SetStreamLength<Stream>(this.state.InnerStream, value, 608, 625);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			RsaPublicKeyDecoder.WriteToStream<Stream>(this.state.InnerStream, buffer, offset, count, 144, 165);
		}

		/// <summary>
		/// Runs base.Close first, and closes the wrapped stream through IoHelper only when one was
		/// supplied.
		/// </summary>
		public override void Close()
		{
			base.Close();
			bool flag = this.state.InnerStream != null;
			if (flag)
			{
				IoHelper.CloseStream<Stream>(this.state.InnerStream, 'K', 64);
			}
		}
	}

	internal sealed partial class BufferedStream : Stream
	{
		/// <summary>
		/// The wrapped stream. Each member passes it to a helper call, the same way
		/// BufferedReadStream2 does.
		/// </summary>
		private Stream inner;

		public BufferedStream(Stream stream)
		{
			this.inner = stream;
		}

		public override bool CanRead
		{
			get
			{
				bool result = MelmeTro.src.importPGPKey_rsb.CheckStreamAccess<Stream>(this.inner, 1017, 1013);
				return result;
			}
		}

		public override bool CanSeek
		{
			get
			{
				bool result = MelmeTro.help.mft.pg_op_filemakedir_rst.IsStreamSeekable<Stream>(this.inner, 'ȁ', 577);
				return result;
			}
		}

		public override bool CanWrite
		{
			get
			{
				bool result = MelmeTro.src.importPGPKey_rsb.CheckStreamWriteAccess<Stream>(this.inner, 947, 958);
				return result;
			}
		}

		public override void Flush()
		{
			StreamOps.k<Stream>(this.inner, 40, 81);
		}

		public override long Length
		{
			get
			{
				long result = MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<Stream>(this.inner, 369, 'ş');
				return result;
			}
		}

		public override long Position
		{
			get
			{
				long result = AtanFunction.StreamPosition<Stream>(this.inner, 560, 'ə');
				return result;
			}
			set
			{
				BoundsHelper.x<Stream>(this.inner, value, '\u008D', 176);
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int result = MelmeTro.XmlOps.Put.ReadBlock<Stream>(this.inner, buffer, offset, count, 'Ƀ', 'ȍ');
			return result;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			long result = ItemSequenceEncoder.SeekStream<Stream>(this.inner, offset, origin, 464, 502);
			return result;
		}

		public override void SetLength(long value)
		{
			FileStreamProcessorBase.SetStreamLength<Stream>(this.inner, value, 716, 733);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			RsaPublicKeyDecoder.WriteToStream<Stream>(this.inner, buffer, offset, count, 414, 427);
		}

		/// <summary>
		/// Closes this stream first, then the wrapped one when it is not null, so a null inner
		/// stream does not stop Close.
		/// </summary>
		public override void Close()
		{
			base.Close();
			bool flag = this.inner != null;
			if (flag)
			{
				IoHelper.CloseStream<Stream>(this.inner, 'ī', 288);
			}
		}
	}

	internal sealed partial class BufferedReadStream4 : Stream
	{
		private int readIndex;

		private int validCount;

		private ChartPart.FormulaReference.ReferenceState state;

		/// <summary>
		/// readIndex is the next read index into Buffer and validCount the number of valid bytes. The
		/// 131072-byte size matches the flush threshold of BufferedWriteStream.
		/// </summary>
		internal BufferedReadStream4(IKeyedWriter writer)
		{
			this.state = new ChartPart.FormulaReference.ReferenceState();
			this.state.Data = new TextBuffer2();
			this.state.Buffer = new byte[131072];
			this.readIndex = 0;
			this.validCount = 0;
			this.state.Options = writer;
		}

		/// <summary>
		/// Refills through FillBuffer once readIndex reaches validCount. It returns -1 only when a
		/// refill brings no bytes, and otherwise returns the next byte as 0 to 255.
		/// </summary>
		public int ReadBufferedByte()
		{
			bool flag = this.readIndex < this.validCount;
			if (!flag)
			{
				this.FillBuffer();
				bool flag2 = this.validCount == 0;
				if (flag2)
				{
					return -1;
				}
			}
			int num = (int)this.state.Buffer[this.readIndex++] & 255;
			return num;
		}

		/// <summary>
		/// Gets one byte through ReadBufferedByte, then copies whole runs from Buffer, refilling
		/// when it is exhausted, until count is met or a refill is empty.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int num = this.ReadBufferedByte();
			bool flag = num == -1;
			int result;
			if (flag)
			{
				// No byte was available, so the -1 from ReadBufferedByte is returned as the
				// result.
				result = num;
			}
			else
			{
				buffer[offset] = (byte)num;
				num = 1;
				count--;
				while (count > 0)
				{
					bool flag2 = this.readIndex >= this.validCount;
					if (flag2)
					{
						this.FillBuffer();
						bool flag3 = this.validCount == 0;
						if (flag3)
						{
							break;
						}
					}
					// Copies the smaller of the bytes requested and the bytes buffered. For
					// example, count 9 with readIndex 10 and validCount 14 copies 4 and loops to
					// refill for the other 5.
					int num2 = (count < this.validCount - this.readIndex) ? count : (this.validCount - this.readIndex);
					PgpUtil.CopyBytes(this.state.Buffer, this.readIndex, buffer, num + offset, num2);
					count -= num2;
					this.readIndex += num2;
					num += num2;
				}
				result = num;
			}
			return result;
		}

		/// <summary>
		/// Always 0, so Length also reports 0 whatever is buffered.
		/// </summary>
		public int AvailableCount()
		{
			return 0;
		}

		public override void Flush()
		{
			throw new ConnectionException(508, "Not implemented");
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new ConnectionException(508, "Not implemented");
		}

		public override void SetLength(long value)
		{
			throw new ConnectionException(508, "Not implemented");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new ConnectionException(508, "Not implemented");
		}

		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		public override long Length
		{
			get
			{
				return (long)this.AvailableCount();
			}
		}

		public override long Position
		{
			get
			{
				return 0L;
			}
			set
			{
			}
		}

		/// <summary>
		/// Clears the read window first, so a refill that finds no data leaves validCount at 0,
		/// which the readers treat as the end.
		/// </summary>
		internal void FillBuffer()
		{
			this.readIndex = 0;
			this.validCount = 0;
			bool flag = this.state.Data.GetLength() > 0;
			if (!flag)
			{
				// Asks the writer to refill Data only when Data is empty. Bytes left over from an
				// earlier refill are used first.
				this.state.Options.OnReadProgress(this.state.Data);
			}
			bool flag2 = this.state.Data.GetLength() > 0;
			if (flag2)
			{
				this.validCount = this.state.Data.GetLength();
				// Caps a refill at the buffer size. For example, 200000 bytes in Data give
				// validCount 131072.
				bool flag3 = this.validCount > 131072;
				if (flag3)
				{
					this.validCount = 131072;
				}
				PgpUtil.CopyBytes(this.state.Data.ToArray(), 0, this.state.Buffer, 0, this.validCount);
				// Passes the number of bytes just copied to Data's bg method.
				this.state.Data.bg(this.validCount);
			}
		}
	}

	internal sealed partial class BufferedWriteStream : Stream
	{
		/// <summary>
		/// Pairs the TextBuffer2 that gathers written bytes with the IKeyedWriter that gets each
		/// full batch.
		/// </summary>
		private ZipWriterAdapter2.DirectoryRecord state;

		internal BufferedWriteStream(IKeyedWriter writer)
		{
			object buffer = new TextBuffer2();
			this.state.buffer = (buffer as TextBuffer2);
			object target = writer;
			this.state.writer = (target as IKeyedWriter);
		}

		/// <summary>
		/// Adds the low byte of value. Once the buffer holds 131072 bytes or more, it passes this
		/// stream to StreamOps.k.
		/// </summary>
		public void WriteByteBuffered(int value)
		{
			this.state.buffer.@do((byte)value);
			bool flag = this.state.buffer.GetLength() >= 131072;
			if (flag)
			{
				StreamOps.k<Stream>(this, 369, 264);
			}
		}

		/// <summary>
		/// Adds the slice buffer[offset, offset + count) and then applies the same 131072-byte
		/// check as WriteByteBuffered.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			this.state.buffer.F(EncodingHelper.SliceBytes(buffer, offset, count), count);
			bool flag = this.state.buffer.GetLength() >= 131072;
			if (flag)
			{
				StreamOps.k<Stream>(this, 327, 318);
			}
		}

		/// <summary>
		/// Hands the gathered bytes to OnWriteProgress and then empties the buffer. With an empty
		/// buffer it does nothing, so repeated flushes send no empty batches.
		/// </summary>
		public override void Flush()
		{
			bool flag = this.state.buffer.GetLength() > 0;
			if (flag)
			{
				this.state.writer.OnWriteProgress(this.state.buffer);
				this.state.buffer.Reset();
			}
		}

		public override void Close()
		{
			StreamOps.k<Stream>(this, 194, 187);
			this.state.buffer.Reset();
			// Called after Reset, so the writer's last OnWriteProgress call receives a zero-length
			// buffer.
			this.state.writer.OnWriteProgress(this.state.buffer);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new ConnectionException(508, "Not implemented");
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new ConnectionException(508, "Not implemented");
		}

		public override void SetLength(long value)
		{
			throw new ConnectionException(508, "Not implemented");
		}

		public override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Length and Position report 0 and the Position setter is ignored, because bytes are
		/// passed on instead of being kept.
		/// </summary>
		public override long Length
		{
			get
			{
				return 0L;
			}
		}

		public override long Position
		{
			get
			{
				return 0L;
			}
			set
			{
			}
		}
	}
}
