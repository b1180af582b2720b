/*
 * Compresses bytes through a CompressorBase into one reused 4 KiB buffer, optionally encrypts each
 * chunk with a ZipCrypto keystream, and hands the result to an IReadBuffer. Write feeds input in
 * slices and drains compressed output until the compressor asks for more input. Flush and
 * FinishArchive drain whatever remains and then signal the output finished. The little-endian
 * integer helpers write straight to the output, skipping both the compressor and the cipher.
 */
namespace QuadeRix
{
	using System.IO;

	internal sealed class BusConnection10 : TarEntry
	{
		public BusConnection10(): base() {}
		public BusConnection10(string name): base(name) {}
		public BusConnection10(string name, string value): base(name, value) {}
		public BusConnection10(string name, InputStream stream): base(name, stream) {}
	}

	internal class ZipWriterCore 
	{

		#region Constructors

		public ZipWriterCore(IReadBuffer output , CompressorBase deflater) 
		{
			Output = output;
			// Every drain reuses this 4096-byte buffer and fills it from offset 0, so each chunk
			// must be written out before the next compress call.
			f_arrgnOutputBufData = new byte[ 1024*4 ];
			Deflater = deflater;
		}
        

		/// <summary>
		/// The default compressor is a DeflateEncoder, which is the only type SetLevel acts on.
		/// </summary>
		public ZipWriterCore(IReadBuffer output) :this(output, new DeflateEncoder())
		{           
		}
        #endregion

        #region Member Functions

		public void SetLevel(int level)
		{
			bool f=false;

			// Any compressor that is not a DeflateEncoder leaves the level request silently
			// ignored.
			f = !(Deflater is DeflateEncoder);
			
			if (!f)
			{
				((DeflateEncoder) Deflater).SetLevel(level);
			}
		}
        
		private int PrintOutputBuffer()
		{
			//将流内部的缓冲区域的内容全部发送到数据池中。           
			int bufSize;
			// Returns how many bytes were produced, which can be 0 when the compressor has nothing
			// ready.
			bufSize = Deflater.CompressChunk( f_arrgnOutputBufData,0 ,f_arrgnOutputBufData.GetLength( 0 ) );

			this.EncryptAndWrite( f_arrgnOutputBufData, bufSize );

			return bufSize;
		}

		/// <summary>
		/// Encrypts in place, so the caller's array is overwritten with ciphertext.
		/// </summary>
		public void EncryptAndWrite(byte[] data, int count)
		{
			int i;

			bool f = Cipher != null;

			//--------------------------
			//是否加密								
			//--------------------------
			if (f)
			{
				for (i = 0; i < count; i++)
				{
					var buffer = (byte) (data[i] ^ Cipher.GetKeyStreamByte());
					// The key update must use the plaintext byte, so it runs before data[i] is
					// replaced.
					Cipher.UpdateKeys(data[i]);
					data[i] = buffer;
				}
			}
			//--------------------------            
			//将数据送入到缓冲区中
			//--------------------------
			f = count > 0;

			// A count of zero sends nothing to the output.
			if (f)
			{
				Output.WriteBlocks(data, 0 , count );                
			}
		}        
        
		public virtual void Write(byte[] data, int offset, int len)
		{
			//将数据写入到部件中
			int writeCount=0;
			while (len > 0)
			{
				// Slices are at most 1000 bytes, so a len of 2500 is fed as 1000, 1000 and then
				// 500.
				writeCount = (len < 1000) ? len : 1000;

				Deflater.SetInputRange(data,offset ,writeCount);
				while (!Deflater.NeedsInput())
				{
					//--------------------------
					//从缓冲区中得到需要的数据
					//--------------------------
					bool f = PrintOutputBuffer() > 0;

					// An empty drain while the compressor still holds input means no progress was
					// made, and throwing here keeps the loop from spinning forever.
					if (!f)
					{
						//如果没有数据的话要判断是否是由于这个阶段已经完成了
						f = Deflater.NeedsInput();						
						if (!f)
						{
							throw new IOException("Failed to deflate input.");
						}
					}
				}

				offset += writeCount;
				len = len - writeCount;
			}
		}

		public virtual void Flush()
		{
			// Drains until the compressor reports the block finished, then marks the output
			// finished without ending the stream.
			Deflater.StartNewBlock();

			while (!Deflater.IsFinished())
			{
				PrintOutputBuffer();
			}

			Output.FinishOutput();
		}

		public virtual void FinishArchive()
		{
			//通知部件数据输入完毕                        
			Deflater.Finish();

			while (!Deflater.IsIdle())
			{
				//--------------------------
				//从流中取
				//--------------------------
				bool f = PrintOutputBuffer() > 0;

				// print out all data in the stream
				if (!f)
				{
					f = Deflater.IsIdle();
					if (!f)
					{
						// This plays the same guard role as in Write: an empty drain before the
						// compressor is idle is treated as a failure.
						throw new ProtocolException(199, "Unable to deflate all input.");
					}
				}
			}

			// print out all remain data
			int bufSize = Deflater.WriteStoredBlock( f_arrgnOutputBufData, 0, f_arrgnOutputBufData.GetLength( 0 ) );
			// Trailing bytes from the final stored block go through the cipher like any other
			// chunk.
			if (bufSize > 0)
			{
				this.EncryptAndWrite( f_arrgnOutputBufData, bufSize );
			}
            
			// 通知缓冲区数据读取完毕。
			Output.FinishOutput();
		}

		public void Finish() { FinishArchive(); }

		public virtual void Close()
		{
			//通知缓冲区流输入完毕                          
			Output.FlushInner();
		}

		protected internal void WriteInt16(int value)
		{
			//将2字节的内容写入到缓冲区内
			Output.WriteByteValue((byte)value);
			Output.WriteByteValue((byte)(value >> 8));
		}

		protected internal void WriteInt32(int value)
		{
			//将4字节的内容写入到缓冲区内
			WriteInt16(value);
			// Writes the low half first, so 0x12345678 is written as the bytes 78 56 34 12.
			WriteInt16(value >> 16);
		}

		protected internal void WriteInt64(long value)
		{
			WriteInt32((int)value);
			WriteInt32((int)(value >> 32));
		}
        #endregion

        #region Member Variables

		internal string t;
		internal ZipEntry x;
		internal UntypedList P;
        protected internal ZipCrypto Cipher = null;
		private byte[] f_arrgnOutputBufData = null;
        protected internal CompressorBase Deflater = null;
        protected internal IReadBuffer Output  = null;

		// The entry writer calls the members above by these names.
		protected internal ZipCrypto q { get { return Cipher; } set { Cipher = value; } }
		protected internal CompressorBase I { get { return Deflater; } }
		protected internal IReadBuffer jyh { get { return Output; } set { Output = value; } }
		protected internal void T(int value) { WriteInt16(value); }
		protected internal void H(int value) { WriteInt32(value); }
		protected internal void w(long value) { WriteInt64(value); }
		protected internal void A(byte[] data, int count) { EncryptAndWrite(data, count); }
        #endregion
        
		internal sealed class Options
		{
			internal string Title;
			internal bool Enabled;
			internal InsertionSortList Handler;
			internal InSituTestRequestParser Context;

			internal Options()
			{
			}
		}

		/// <summary>
		/// This works only for an HttpRequest, because `as` returns null for any other type and
		/// reading Cookies on that null throws.
		/// </summary>
		internal static System.Web.HttpCookieCollection y<T0>(T0 request, int key1, int key2) where T0 : class
		{
			return (request as System.Web.HttpRequest).Cookies;
		}
	}
}
