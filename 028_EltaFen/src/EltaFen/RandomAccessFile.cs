/*
 * Gives file access by path over a System.IO.Stream opened in mode "r", "w" or "rw". Reads report
 * end of file as -1, and a line reader accepts CR, LF or CRLF endings. Seek, length and write
 * calls go straight to the stream. The parameterless constructor leaves the stream null, so
 * instance methods need one of the constructors that take a mode.
 */
namespace EltaFen
{
	using System;
	using System.IO;

	internal class RandomAccessFile
	{
		private System.IO.Stream stream;
        internal int mode;

		internal RandomAccessFile()
		{
		}

		internal RandomAccessFile(EntryInfo file, string mode)
		{
				InitRandomAccessFile(file.GetPath(), mode);
		}

		internal RandomAccessFile(string name, string mode)
		{
				InitRandomAccessFile(name, mode);
		}

		/// <summary>
		/// Any other mode text throws IOException, and access denial is rethrown as IOException
		/// with the same message, so callers catch one exception type. "w" uses File.OpenWrite,
		/// which does not truncate an existing file.
		/// </summary>
		private void InitRandomAccessFile(string name, string mode)
		{
			try
			{
				if (string.Equals(mode, "r"))
				{
					this.stream = File.OpenRead(name);
				}
				else if (string.Equals(mode, "w"))
				{
					this.stream = File.OpenWrite(name);
				}
				else if (string.Equals(mode, "rw"))
				   {
					this.stream = File.Open(name, FileMode.OpenOrCreate, FileAccess.ReadWrite);
				}
				else
				{
					throw new IOException("Invalid argument to RandomAccessFile constructor.");
				}
			}
			catch (UnauthorizedAccessException e)
			{
				throw new IOException(e.Message);
			}
		}

        public void Close()
       	{
             this.stream.Close();
       	}

        public long GetFilePointer()
      	{
          long v = this.stream.Position;
          return v;
      	}

        internal long Length
       	{
           get
           {
               long v = this.stream.Length;
               return v;
           }
       	}

		public int ReadByte()
       	{
        	int u = this.stream.ReadByte();
           return u;
    	}

		public int ReadBytes(byte[] b)
       	{
           int u = Read(b, 0, b.Length);
           return u;
    	}

		public virtual int Read(byte[] b, int off, int len)
      	{
           int read;
           int result;
           if (len == 0)
           {
               result = 0;
           }
           else
           {
               read = this.stream.Read(b, off, len);
               // Stream.Read gives 0 at end of stream, and this turns it into -1; a request for 0
               // bytes returns 0 without touching the stream.
               result = read == 0 ? -1 : read;
           }

           return result;
		}

		public virtual string ReadLine()
       	{
           ByteBuffer2 input = new ByteBuffer2();
           int c = -1;
           while ((c = this.stream.ReadByte()) != -1)
           {
               // After a CR the next byte is read to check for LF. If it is neither LF nor end of
               // file, the position steps back one byte so that byte starts the next line: "a\rb"
               // returns "a" and leaves the position at 'b'.
               if (c == 13)
               {
                   int next = this.stream.ReadByte();
                   c = next;
                   if (next != 10 && c != -1)
                   {
                       this.stream.Position = this.stream.Position - 1L;
                   }

                   break;
               }
               else if (c == 10)
               {
                   break;
               }

               input.AppendByte((byte) c);
           }

           return ByteConverter.DecodeUtf8(input.ToArray());
    	}

        public byte ReadUnsignedByte()
      	{
           int b = this.stream.ReadByte();
           if (b == -1)
           {
               throw new IOException("EOF");
           }
           byte v = (byte) b;
           return v;
        }

        public void Seek(long pos)
      	{
          this.stream.Seek(pos, SeekOrigin.Begin);
        }

		public void SetLength(long newLength)
      	{
          this.stream.SetLength(newLength);
      	}

        public void WriteByte(int b)
		{
           this.stream.WriteByte((byte) b);
		}

        public void WriteBytes(byte[] b)
      	{
          WriteRange(b, 0, b.Length);
      	}

        public void WriteRange(byte[] b, int off, int len)
     	{
          this.stream.Write(b, off, len);
     	}

        /// <summary>
        /// Skipping is one Read into a scratch array of n bytes. It returns the count actually
        /// read, possibly fewer than n, and 0 at end of file or when n is below 1.
        /// </summary>
        public int SkipBytes(int n)
       	{
           byte[] b;
           int read;
           int skipped;

           if (n < 1)
           {
               skipped = 0;
           }
           else
           {
               b = new byte[n];
               read = Read(b, 0, n);
               skipped = read > 0 ? read : 0;
           }

           return skipped;
    	}

		/// <summary>
		/// The console's output stream: standard output.
		/// </summary>
		internal static Stream CreateOutputStream(char tag1, char tag2)
		{
			// Both tag arguments are ignored.
			return Console.OpenStandardOutput();
		}

		internal sealed class KeyBuffer
		{
			internal uint[] words;

			internal KeyBuffer()
			{
			}
		}
	}
}
