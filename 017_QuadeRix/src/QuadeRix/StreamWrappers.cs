/*
 * Provides readers that dot-stuff their output: LineEndingStream wraps an InputStream, and
 * LineReader2 reads a file opened through DataFile. Both insert an extra '.' before any '.' that
 * starts a line. Each keeps unread source bytes buffered between calls, because a doubled dot can
 * fill the caller's array before all fetched bytes are used. DataFile holds a Stream chosen by a
 * mode string and offers byte, block and line reads, seeking and writing. LineReader2 overrides
 * only ReadBlock, so Read and SkipBytes go through the stuffing, while ReadSingleByte, ReadLine
 * and ReadRequiredByte do not.
 */
using System.IO;
using System;

namespace QuadeRix
{
	internal sealed class LineEndingStream : InputStream
	{
		private const byte DOT = 0x2e;
		private const byte LF = 0x0a;
		/// <summary>
		/// Count of unread bytes in state.Bytes, starting at state.Position.
		/// </summary>
		private int buffend;
		internal InputStream innerStream;
		private ObjectStack.ScanState state;
		internal LineEndingStream(InputStream stream) 
		{
			state = new ObjectStack.ScanState();
			state.Bytes = new byte[0];
			state.Position = 0;
			buffend = 0;
			// Starts true, so a '.' as the very first byte counts as starting a line.
			state.Completed = true;
			innerStream = stream;
		}
		public override int ReadByte()
		{  
			byte[] chBuf = new byte[1];
			int ch = Read(chBuf, 0, 1) == -1 ? -1 : chBuf[0] & 0xff;  
			return ch;
		}
		public override int Read(byte[] b, int off, int len)
		{
			// Tops up only when fewer than len bytes are buffered: leftovers move to the front of
			// a new len-sized array, and the inner stream fills the rest.
			if(len > buffend)
			{
				byte[] oldbuf = state.Bytes; 
				state.Bytes = new byte[len];
				System.Array.Copy(oldbuf, state.Position, state.Bytes, 0, buffend);
				int numread = innerStream.Read(state.Bytes, buffend, len - buffend);
				if(numread == -1)
				{
					// End of the inner stream gives -1 only when nothing is left; any leftovers
					// are still returned.
					if (buffend == 0) return -1;
				}
				else
				{
				buffend += numread;       
				}
				state.Position = 0;
			}
			int j = 0;
			int max = (state.Position + buffend);
			while(j < len && state.Position < max)
			{
				// At a line start the '.' is emitted once without advancing, and Completed turns
				// false, so the next pass copies the same '.' normally; e.g. ".a\n.b" comes out as
				// "..a\n..b".
				if(state.Bytes[state.Position] == DOT)
					if(state.Completed) 
					{
					b[j++] = DOT;
					state.Completed = false;
					continue;
					}
				state.Completed = (state.Bytes[state.Position] == LF);
				b[j++] = state.Bytes[state.Position++];  
			}
			// Unconsumed bytes stay for the next call; e.g. with len 2 and ".a", only ".." fits,
			// leaving "a" buffered.
			buffend = max - state.Position;
			return j;
		}
		public override void Flush()
		{
  			innerStream.Flush();
		}
	}
	internal class DataFile
	{
		internal byte[] buffer;
		private ValueAsyncResult.StreamHolder holder = new ValueAsyncResult.StreamHolder();
		private void Construct(String name,String mode)
		{
			try
			{
				// "r", "w" and "rw" each pick a different open helper; only "rw" passes
				// OpenOrCreate with ReadWrite access, and any other mode throws IOException.
				if (TextHelper2.Matches<string, string>(mode, "r", 784, 807))
				{
					holder.InnerStream = FileOpener.OpenFile<string>(name, 437, 447);
				}
				else if (TextHelper2.Matches<string, string>(mode, "w", 555, 540))
				{
					holder.InnerStream = FileTransfer.OpenFileStream<string>(name, 182, 150);
				}
				else if (TextHelper2.Matches<string, string>(mode, "rw", 16, 39))
				{
					holder.InnerStream = FileOpener2.OpenFile<string>(name, FileMode.OpenOrCreate, FileAccess.ReadWrite, 955, 915);
				}
				else throw new IOException("Invalid argument to RandomAccessFile constructor.");
			}  
			catch(UnauthorizedAccessException uae)
			{
				// Access denial surfaces as IOException with the same message, so callers only
				// have to catch one exception type.
				throw new IOException(uae.Message);
			}
		}
		internal DataFile()
		{
		}
		internal DataFile(FileInfoWrapper part, String mode)
		{
			this.Construct(part.GetFullPath(), mode);
		}
		internal DataFile(String name,String mode)
		{
			this.Construct(name, mode);
		}
		public void Close()
		{
			IoHelper.CloseStream<Stream>(holder.InnerStream, 'ƃ', 392);
		}
		public long GetLength()
		{
			return AtanFunction.StreamPosition<Stream>(holder.InnerStream, 992, 'Ή');
		}
		internal long Position
		{
			get 
			{
				return MelmeTro.help.mft.pg_idocconnect_rst.GetStreamLength<Stream>(holder.InnerStream, 738, 'ˌ');
			}
		}
		public int ReadSingleByte()
		{
			return ConnectionEventsBase4.ReadDecoded<Stream>(holder.InnerStream, 916, 'Ω');
		}
		public int Read(byte[] b)
		{
			return this.ReadBlock(b, 0, b.Length);
		}
		public virtual int ReadBlock(byte[] b, int off, int len)
		{
			if (len == 0)
			{
				return 0;
			}
			int result = MelmeTro.XmlOps.Put.ReadBlock<Stream>(holder.InnerStream, b, off, len, 'Ƙ', 'ǖ');
			// A 0 from the helper is reported as -1, the end-of-data value that LineReader2 and
			// SkipBytes test for.
			return (result == 0) ? -1 : result;
		}
		/// <summary>
		/// Reads byte by byte up to LF, CR or end of data, without keeping the terminator; a blank
		/// line and end of data both pass an empty array to the decoder.
		/// </summary>
		public virtual string ReadLine()
		{
			ByteBuffer3 input = new ByteBuffer3();
			int c = -1;
			while (-1 != (c = ConnectionEventsBase4.ReadDecoded<Stream>(holder.InnerStream, 403, 'Ʈ'))) 
			{    
				if (c == '\r') 
				{
					c = ConnectionEventsBase4.ReadDecoded<Stream>(holder.InnerStream, 440, 'ƅ');
					// A CR followed by any byte other than LF ends the line without adding that
					// byte; a CR LF pair is consumed whole.
					if ((c != '\n') && (c != -1))
					{
						Stream stream = holder.InnerStream;
						BoundsHelper.x<Stream>(stream, AtanFunction.StreamPosition<Stream>(stream, 870, '̏') - 1L, 'ȗ', 554);
					} 
					break;
				}
				else if (c == '\n') 
				{
					break;
				} 
				else 
				{      
					input.AppendByte((byte)c);
				}
			}
			return TextCodec.DecodeDefault(input.ToArray());
		}
		public byte ReadRequiredByte()
		{
			int result = ConnectionEventsBase4.ReadDecoded<Stream>(holder.InnerStream, 81, 'l');
			if(result == -1)
			{
				// End of data raises IOException here instead of returning -1.
				throw new IOException("EOF");
			}
			byte val;
			val = (byte)result;
			return val;
		}
		public void Seek(long pos)
		{
			ItemSequenceEncoder.SeekStream<Stream>(holder.InnerStream, pos, SeekOrigin.Begin, 999, 961);
		}
		public void SetLength(long length)
		{
			FileStreamProcessorBase.SetStreamLength<Stream>(holder.InnerStream, length, 266, 283);
		}
		public void WriteByte(int vl)
		{
			Relationship.WriteByteToStream<Stream>(holder.InnerStream, (byte)vl, 320, 320);
		}
		public void Write(byte[] b)
		{
			this.WriteRange(b, 0, b.Length);
		}
		public void WriteRange(byte[] b, int off, int len)
		{
			RsaPublicKeyDecoder.WriteToStream<Stream>(holder.InnerStream, b, off, len, 268, 313);
		}
		/// <summary>
		/// Reads once into a scratch array through the virtual ReadBlock, so it may skip fewer than
		/// size bytes. In LineReader2 it counts stuffed output bytes rather than file bytes; -1
		/// becomes 0.
		/// </summary>
		public int SkipBytes(int size)
		{
			if(size < 1)
			{
				return 0;
			}
			byte[] temp = new byte[size];
			int result = this.ReadBlock(temp, 0, size);
			return result > 0 ? result : 0;
		}
	}
	internal sealed class LineReader2 : DataFile
	{
		private const byte DOT = 0x2e;
		private const byte LF = 0x0a;
		private int buffpos;
		private int buffend;
		/// <summary>
		/// True when the next buffered byte starts a line; it starts out true.
		/// </summary>
		private bool startOfLine;
		internal LineReader2(String fileName) : base(fileName, "r")
		{
			buffer = new byte[0];
			buffpos = 0;
			buffend = 0;
			startOfLine = true;
		}
		public override int ReadBlock(byte[] b, int off, int len)
		{
			if(len > buffend)
			{
				byte[] oldbuf = buffer; 
				buffer = new byte[len];
				System.Array.Copy(oldbuf, buffpos, buffer, 0, buffend);
				// base.ReadBlock turns end of data into -1, which is returned only if nothing is
				// buffered.
				int numread = base.ReadBlock(buffer, buffend, len - buffend);
				if(numread == -1)
				{
					if (buffend == 0) return -1;
				}
				else
				{
					buffend += numread;       
				}
				buffpos = 0;                       
			}
			int j = 0; 
			int max = (buffpos + buffend); // end position
			while(j < len && buffpos < max)
			{
				if(buffer[buffpos] == DOT)
					if(startOfLine) 
					{
						b[j++] = DOT;
						startOfLine = false;
						continue;
					}

				startOfLine = (buffer[buffpos] == LF);
				b[j++] = buffer[buffpos++];          
			}
			buffend = max - buffpos;
			return j;
		}
	}
}
