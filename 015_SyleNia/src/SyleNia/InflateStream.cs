/*
 * Decompresses deflate data read from source. Raw input is buffered in buffer and passed to the
 * Inflater in window whenever it asks for more. Read drives that loop and can keep a CRC-32 of the
 * bytes it produces; Close checks that CRC against expectedCrc and, once inflation has finished,
 * calls the VerifyChecksum hook for subclasses. position counts raw bytes taken from source. That
 * includes header and footer bytes read through ReadInt32, SkipHeaderByte and ReadFooter, which
 * bypass the inflater.
 */
using System;

namespace SyleNia
{
	internal class InflateStream : ByteStream, IPositionSource
	{
		protected internal bool closed;
		protected internal Inflater window;
		protected internal byte[] buffer;
		protected internal int bytesRead;
		protected internal ByteStream source;
		internal string fileName;
		internal int mode;

		protected internal long position = 0;
		protected internal IBlockReader checksum = null;

		internal int expectedCrc = 0;
		private byte[] singleByte = new byte[1];
		protected internal bool passThrough = false;
		private bool allowTrailing = false;

		public void SetPassThrough(bool f)
		{
			this.passThrough = f;
		}

		public InflateStream(ByteStream f)
		{
			source = f;
			window = new Inflater();
			bytesRead = 0;
			buffer = new byte[4096];
			expectedCrc = 0;
			closed = false;
		}

		public InflateStream(ByteStream f, Inflater h, int m)
		{
			source = f;
			window = h;
			bytesRead = 0;
			buffer = new byte[m];
			expectedCrc = 0;
			closed = false;
		}

		/// <summary>
		/// The CRC is kept only when s is true, and q then becomes the value Close expects.
		/// </summary>
		public InflateStream(ByteStream f, Inflater h, int m, int q, bool s)
		{
			source = f;
			window = h;
			bytesRead = 0;
			buffer = new byte[m];
			if (s)
			{
				checksum = new Crc32();
				expectedCrc = q;
			}
			closed = false;
		}

		public override int Available()
		{
			int f;
			if (closed)
			{
				throw new System.IO.IOException("Input stream was already closed.");
			}
			// Returns 1 until the inflater finishes; it is not a count of bytes.
			if (window.IsFinished())
			{
				f = 0;
			}
			else
			{
				f = 1;
			}
			return f;
		}

		public override void Close()
		{
			if (!(closed))
			{
				// An expectedCrc of 0 turns this check off.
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
				// The subclass footer check runs only after inflation has finished.
				if (window.IsFinished())
				{
					this.VerifyChecksum();
				}
				if (passThrough)
				{
					source.Close();
				}
				closed = true;
			}
		}

		protected internal int FillBuffer()
		{
			bytesRead = source.Read(buffer, 0, buffer.Length);
			position += (long) bytesRead;
			// A negative count means the source ended before the deflate data did; the base
			// Inflater throws in that case.
			if (bytesRead < 0)
			{
				window.OnStreamEndedEarly();
			}
			else if (bytesRead > - 1)
			{
				window.AppendInput(buffer, 0, bytesRead);
			}
			return bytesRead;
		}

		public override int ReadByte()
		{
			int f = Read(singleByte, 0, 1);
			int h;
			// A 0 from Read, possible when trailing input is allowed, is reported as -1 too.
			if (f <= 0)
			{
				h = - 1;
			}
			else
			{
				h = (singleByte[0] & 0xFF);
			}
			return h;
		}

		public override int Read(byte[] f, int h, int m)
		{
			int q, s;
			int v;
			if (closed)
			{
				throw new System.IO.IOException("Input stream was already closed.");
			}
			// The range from h through h plus m must fit inside f.
			if (!((h >= 0) && (h + m) <= f.Length))
			{
				throw new System.Exception("Array index out of bounds.");
			}
			while (true)
			{
				q = window.Inflate(f, h, m);
				if (checksum != null)
				{
					// Only the q bytes just produced are added to the CRC.
					checksum.Update(f, h, q);
				}
				if (q > 0)
				{
					v = q;
					break;
				}
				if (window.IsFinished())
				{
					v = - 1;
					break;
				}
				if (window.NeedsInput())
				{
					try
					{
						s = FillBuffer();
						// When trailing input is allowed, a refill that reads nothing returns 0
						// instead of looping again.
						if ((s == 0) && allowTrailing)
						{
							v = 0;
							break;
						}
					}
					catch (SslChainException)
					{
						if (q > 0)
						{
							v = q;
							break;
						}
						throw;
					}
				}
				else
				{
					// If the inflater produced no output, is not finished and needs no input, it
					// cannot make progress.
					throw new SslChainException(199, "Internal error.");
				}
			}
			return v;
		}

		public override long Skip(long f)
		{
			byte[] h = new byte[1000];
			int m = 0;
			long q = f;
			// Reads at most 1000 bytes per pass and returns the number skipped. If the stream ends
			// after 1,200 bytes of a requested 2,500, the result is 1,200.
			while (f > 0 && (m = Read(h, 0, (int) ((f > 1000 ? 1000 : f)))) > 0)
			{
				f -= m;
				if (f == 0)
				{
					return q;
				}
			}
			return q - f;
		}

		public long GetPosition()
		{
			long f = position;
			return f;
		}

		public void SetAllowTrailing(bool f)
		{
			allowTrailing = f;
		}

		protected internal int ReadInt32()
		{
			byte[] f = new byte[4];
			int h = 0;
			while (h < 4)
			{
				int m = source.ReadByte();
				position++;
				if (m == - 1)
				{
					throw new System.IO.IOException("Could not read from underlying input stream.");
				}
				f[h] = (byte) m;
				h++;
			}
			int q = ToLittleEndianInt(f, 0, 4);
			return q;
		}

		protected internal int ToLittleEndianInt(byte[] f, int h, int m)
		{
			int q = 0;
			int s = m - 1;
			while (s >= 0)
			{
				// Works from the last byte to the first, so bytes 01 02 03 04 give 0x04030201.
				q = (q << 8) + (f[h + s] & 0xFF);
				s--;
			}
			return q;
		}

		protected internal virtual void VerifyChecksum()
		{
		}

		protected internal void SkipHeaderByte()
		{
			if (source.ReadByte() == - 1)
			{
				throw new SslChainException(102, "The header is invalid.");
			}
			position++;
		}

		protected internal byte[] ReadFooter(int f)
		{
			byte[] h = new byte[f];
			// Bytes the inflater already holds come first, and the rest are read straight from
			// source; with 3 held and an 8-byte footer, 5 are read.
			byte[] m = window.ReadRemaining(f);
			ArrayUtil.p(m, 0, h, 0, m.Length);
			if (m.Length < f)
			{
				int q;
				try
				{
					q = m.Length;
					while (q < f)
					{
						int s = source.ReadByte();
						position++;
						if (s == - 1)
						{
							throw new SslChainException(127, "The footer is truncated or absent.");
						}
						h[q] = (byte) s;
						q++;
					}
				}
				catch (System.IO.IOException)
				{
					throw new SslChainException(127, "The footer is truncated or absent.");
				}
			}
			return h;
		}

		static InflateStream()
		{
			AsnResolverElement.RegisterResolver();
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct BufferState
		{
			internal CompressionBase Owner;
			internal bool Flag;
		}
	}
}
