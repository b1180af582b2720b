/*
 * Builds a reading or writing stream whose reader or writer is picked by Mode (Plain 0, Deflate 1,
 * Encrypted 2), then wraps it. The leave-open flag goes to each reader and writer, and the level
 * goes to writers only. Compress and Decompress use these factories to run a whole byte array
 * through a MemoryStream. IOExceptions from decoding and from the array methods come out as
 * ServiceException. Set Mode, level and leave-open before creating streams, because each factory
 * reads them when it is called.
 */
using System;

using System.IO;



namespace shared30l

{

	/// <summary> Creates reading and writing streams for the selected mode (plain, deflate or
	/// encrypted) and compresses or decompresses whole byte arrays.
	/// </summary>
	internal sealed class CompressionCodec : ExpectSession
	{
		public static int Plain = 0;
		public static int Deflate = 1;
		public static int Encrypted = 2;
		/// <summary>
		/// Chooses among Plain, Deflate and Encrypted and starts as Plain.
		/// </summary>
		public int Mode = 0;
		/// <summary>
		/// Passed to the writer in CreateEncodingStream; it starts at 4 and is not range-checked
		/// here.
		/// </summary>
		private int level = 4;
		/// <summary>
		/// Passed to each reader and writer; when false, Compress and Decompress also pass their
		/// MemoryStream to FlushOrClose.
		/// </summary>
		private bool leaveOpen = false;
		/// <summary>
		/// The state argument is ignored; only context reaches the base class.
		/// </summary>
		public CompressionCodec(System.Object state, System.Object context):base(context)
		{
		}
		public int GetLevel()
		{
			
			return (level);
		}
		
		public void SetLevel(int value)
		{
			this.level = value;
		}
		
		public bool IsLeaveOpen()
		{
			
			return (leaveOpen);
		}
		
		public void SetLeaveOpen(bool value)
		{
			leaveOpen = value;
		}
		
		public int GetMode()
		{
			
			return (Mode);
		}

		public void SetMode(int value)
		{
			this.Mode = value;
		}
		
		public void Reset()
		{
        }
		
		public void Finish2()
		{
        }
		
		/// <summary>
		/// Wraps source, picks the reader that matches Mode and wraps it in RequestUtils; an
		/// IOException during setup becomes a ServiceException.
		/// </summary>
		public  System.IO.Stream CreateDecodingStream(System.IO.Stream source)
		{
			ByteStream byteStream = new ByteStream(source);
			PlainReader reader = null;
			
			try
			{
				reader = null;
				if (this.Mode == Encrypted)
				{
					// Only the encrypted reader gets a C() call here.
					reader = new DecryptingReader(byteStream);
					((DecryptingReader) reader).C();
				}
				else if (this.Mode == Deflate)
				{
					reader = new InflatingReader(byteStream);
				}
				else if (this.Mode == Plain)
				{
					reader = new PlainReader(byteStream);
				}
				
				if (reader != null)
				{
					reader.m(leaveOpen);
				}
				System.IO.Stream stream = new RequestUtils(reader);
				return stream;
			}
			catch (System.IO.IOException ex)
			{
				throw new ServiceException(ex);
			}
		}
		
		/// <summary>
		/// Mirrors CreateDecodingStream for writing and also applies the level, but it catches no
		/// IOException.
		/// </summary>
		public  System.IO.Stream CreateEncodingStream(System.IO.Stream target)
		{
			ByteStream byteStream = new ByteStream(target);
			DeflateStreamBase writer = null;
			
			if (this.Mode == Encrypted)
			{
				writer = new EncryptingWriter(byteStream);
			}
			else if (this.Mode == Deflate)
			{
				writer = new ZlibWriter(byteStream);
			}
			else if (this.Mode == Plain)
			{
				writer = new DeflateStreamBase(byteStream);
			}
			
			if (writer != null)
			{
				writer.m(leaveOpen);
				writer.r(this.level);
			}
			System.IO.Stream stream = new TransformWriteStream(writer);
			return stream;
		}
		
		public  byte[] Compress(byte[] data)
		{
			
			try
			{
				System.IO.MemoryStream memory = new System.IO.MemoryStream();
				System.IO.Stream stream = CreateEncodingStream(memory);
				DsaAlgorithm.WriteToStream(stream, data, 0, data.Length, 797, 839);
				// This is done before the bytes are taken out of memory, so any output the
				// encoding stream still holds can reach it first.
				SocketForwarder.FlushOrClose(stream, 415, 384);
				
				if (!leaveOpen)
				{
					SocketForwarder.FlushOrClose(memory, CryptoProviderBase.ErrorBadPadding, CryptoProviderBase.ErrorBadKeySize);
				}
				byte[] result = MelmeTro.BeldeVio.Profile.ToByteArray(memory, 296, 373);
				return result;
			}
			catch (System.IO.IOException ex)
			{
				throw new ServiceException(ex);
			}
		}
		
		public  byte[] Decompress(byte[] data)
		{
			
			try
			{
				System.IO.MemoryStream memory = new System.IO.MemoryStream(data);
				System.IO.Stream stream = CreateDecodingStream(memory);
				
				// Chunks of up to 2000 bytes are appended to the ByteBuffer until a read returns
				// 0; only positive counts are copied.
				byte[] buffer = new byte[2000]; // quick buffer
				int bytesRead;
				ByteBuffer output = new ByteBuffer();
				while ((bytesRead = StreamHelpers.ReadStream(stream, buffer, 0, buffer.Length, 248, 249)) != 0)
				{
					if (bytesRead > 0)
					{
						output.AppendRange(buffer, 0, bytesRead);
					}
				}
				
				// The decoding stream is handled before the optional handling of memory, the same
				// order Compress uses.
				SocketForwarder.FlushOrClose(stream, 351, 320);
				
				if (!leaveOpen)
				{
					SocketForwarder.FlushOrClose(memory, 91, 68);
				}
				return output.ToArray();
			}
			catch (System.IO.IOException ex)
			{
				throw new ServiceException(ex);
			}
		}
	}
}
