using System;
using System.IO;
using System.Collections;

using System.Net;

namespace shared30l
{
	/// <summary>
	/// A file that can be read and written at any position, byte by byte or
	/// as a sequence of bytes.
	/// </summary>
	public class RandomAccessFile
	{
		private System.IO.Stream stream;
		private void Open(string path, string mode)
		{	
			try
			{
				// Modes are checked in order "r", "w", "rw". Any other value throws IOException.
				if (StringHelper.p(mode, "r", 887, 788))
					this.stream = BitOutput.T(path, 818, 857);
				else if (StringHelper.p(mode, "w", 294, 325))
					this.stream = SetDirective.OpenForWrite(path, 161, 186);
				else if (StringHelper.p(mode, "rw", 942, 973))
					this.stream = MelmeTro.TimerOps.Get.OpenFile(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, 237, 190);
				else
					throw new System.IO.IOException("Invalid argument to RandomAccessFile constructor.");
			}
			catch (System.UnauthorizedAccessException ex) 
			{
				throw new System.IO.IOException(ex.Message);
			}
		}

		internal RandomAccessFile() { }

		/// <summary>
		/// Opens a random access file.
		/// </summary>
		/// <param name="file">The file to be read or written to.</param>
		/// <param name="mode">"r" to read, "w" to write, "rw" to read and write.</param>
		internal RandomAccessFile(StringSearch file, string mode)
		{
			Open(file.I(), mode);
		}

		/// <summary>
		/// Opens a random access file.
		/// </summary>
		/// <param name="name">The name of the file to be read or written to.</param>
		/// <param name="mode">"r" to read, "w" to write, "rw" to read and write.</param>
		internal RandomAccessFile(string name, string mode)
		{
			Open(name, mode);
		}

		/// <summary>
		/// Forces any written data to the recipient and writes it.
		/// </summary>
		public void Flush() { SocketForwarder.FlushOrClose(stream, 514, 541); }

		public long GetLength()
		{
			// This returns the current position of the stream, not its size.
			long result = EventBridge.GetPosition(this.stream, 988, 990);
			return result;
		}

		internal long Length
		{
			get
			{
				long result = DsaKeySpec.l(this.stream, 233, 141);
				return result;
			}
		}

		/// <summary>
		/// Reads a single byte from the Random Access File.
		/// </summary>
		/// <returns>
		/// The next byte in the Stream, or -1 if the end has been reached.
		/// </returns>
		public int ReadInt()
		{
			int result = ConnectorBlock.ReadStreamByte(this.stream, 886, 846);
			return result;
		}

		/// <summary>
		/// Reads bytes into the given byte array.
		/// </summary>
		/// <param name="buffer">
		/// The destination for the read byte chain.
		/// </param>
		/// <returns>
		/// The actual number of bytes read.
		/// </returns>
		public int ReadBuffer(byte[] buffer)
		{
			// Returns -1 at end of data, as Read does.
			int result = this.Read(buffer, 0, buffer.Length);
			return result;
		}
		
		/// <summary>
		/// Reads a certain number of bytes into the given byte array from the
		/// storage source.
		/// </summary>
		/// <param name="buffer">
		/// The destination for the read byte chain, unmodified.
		/// </param>
		/// <param name="offset">
		/// The offset in the buffer at which to place the read data.
		/// </param>
		/// <param name="count">
		/// The maximum number of bytes to be read into the array.
		/// </param>
		/// <returns>
		/// The actual number of bytes read, or -1 if the end has been reached.
		/// </returns>
		public virtual int Read(byte[] buffer, int offset, int count)
		{
			// A zero count returns 0 rather than -1, so "nothing requested" is not confused with
			// end of file.
			if (count == 0)
			{
				int result = 0;
				return result;
			}
			int read = StreamHelpers.ReadStream(this.stream, buffer, offset, count, 255, 254);
			// A zero-byte read from the stream is mapped to -1 to signal end of file.
			int result2 = (read == 0) ? -1 : read;
			return result2;
		}

		/// <summary>
		/// Reads from the datasource's stream until a carriage return or a
		/// newline character are encountered.
		/// </summary>
		/// <returns>
		/// The String without trailing \r or \n appendages at the end of each
		/// line, unmodified.
		/// </returns>
		public virtual string ReadLine()
		{
			ByteBuffer sb = new ByteBuffer();
			int c = -1;
		    while ((c = ConnectorBlock.ReadStreamByte(this.stream, 901, 957)) != -1)
			{
				// CR ends the line. If the next byte is not LF, the stream is moved back one byte
				// so that byte is read again. CRLF, CR and LF each end a line, and the terminator
				// is never included.
				if (c == 13)
				{
					int d = ConnectorBlock.ReadStreamByte(this.stream, 291, 283);
					c = d;
					if (d != 10 && c != -1)
					{
						System.IO.Stream strm = this.stream;
						DeflateEncoder.SeekStream(strm, EventBridge.GetPosition(strm, 870, 868) - 1, 953, 909);
					}
					break;
				}
				if (c == 10) break;
				sb.I((byte) c);
			}
			// At end of file this returns whatever was collected, which may be an empty string.
			string line = StringSlicer.rK(sb.r());
			return line;
		}

		/// <summary>
		/// Reads a single byte from the datasource's stream.
		/// </summary>
		/// <returns>
		/// The retrieved byte, unmodified, as the byte following the last read
		/// byte.
		/// </returns>
		public byte ReadByte()
		{
			int c = ConnectorBlock.ReadStreamByte(this.stream, 889, 833);
			// Unlike ReadInt, end of file is an error here.
			if (c == -1) throw new System.IO.IOException("EOF");
			byte by = (byte) c;
			return by;
		}

		/// <summary>
		/// Sets the location at which the next Read or Write should occur.
		/// </summary>
		/// <param name="position">
		/// The byte offset at which the next operation should be performed.
		/// </param>
		public void SeekTo(long position)
		{
			XPathNode.SeekStream(this.stream, position, System.IO.SeekOrigin.Begin, 375, 284);
		}

		public void SetLength(long length)
		{
			DebugStateHandler.TruncateStream(this.stream, length, 409, 385);
		}
		
		/// <summary>
		/// Writes a single byte to the datasource stream.
		/// </summary>
		/// <param name="value">
		/// The byte to write, unmodified, at the location after the last written
		/// byte.
		/// </param>
		public void WriteByte(int value)
		{
			// Only the low 8 bits of value are written.
			StreamByteWriter.m(this.stream, (byte) value, 333, 330);
		}

		/// <summary>
		/// Writes a byte array to the datasource's stream.
		/// </summary>
		/// <param name="buffer">
		/// The byte chain to write, unmodified.
		/// </param>
		public void WriteAll(byte[] buffer)
		{
			this.Write(buffer, 0, buffer.Length);
		}
		
		/// <summary>
		/// Writes a sequence of bytes to the datasource's stream.
		/// </summary>
		/// <param name="buffer">
		/// The data to write, unmodified.
		/// </param>
		/// <param name="offset">
		/// The offset in the byte array at which to start writing.
		/// </param>
		/// <param name="count">
		/// The maximum number of bytes to write.
		/// </param>
		public void Write(byte[] buffer, int offset, int count)
		{
			DsaAlgorithm.WriteToStream(this.stream, buffer, offset, count, 165, 255);
		}

		/// <summary>
		/// Reads up to the given number of bytes.
		/// </summary>
		/// <param name="length">The amount of bytes to read.</param>
		/// <returns>The number of bytes read, or 0 if none.</returns>
		public int ReadBytes(int length) 
		{
			// Counts below 1 return 0 without reading anything.
			if (length < 1)
				return 0;

			byte[] buffer = new byte[length];

			int readChunk = this.Read(buffer, 0, length);

			// End of file (-1) is reported as 0. The bytes that were read are discarded, so this
			// only advances the position.
			int result = readChunk > 0 ? readChunk : 0;
			return result;
		}

		internal static void SetKeepAlive(System.Net.HttpWebRequest request, bool keepAlive, int tag1, int tag2)
		{
            request.KeepAlive = keepAlive;
		}
		internal static System.IO.Stream EndGetRequestStream(System.Net.WebRequest request, System.IAsyncResult result, int tag1, int tag2)
		{
            return request.EndGetRequestStream(result);
		}
		internal static void ClearList(System.Collections.SortedList list, int tag1, int tag2)
		{
            list.Clear();
		}
	}
}
