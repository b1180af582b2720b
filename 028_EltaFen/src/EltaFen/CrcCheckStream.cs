/*
 * Passes reads through to an inner stream and, when enabled, keeps a checksum over the bytes
 * returned by Read, then checks it against an expected value on Close.
 */
using System.IO;

namespace EltaFen
{
	internal sealed class CrcCheckStream : StreamAdapter2
	{
		internal StreamAdapter2 InnerStream;

		internal uu Crc32State;

		internal int ExpectedCrc;

		public CrcCheckStream(StreamAdapter2 d, int f, bool i)
		{
			this.InnerStream = d;
			if (i)
			{
				this.Crc32State = new uu();
				this.ExpectedCrc = f;
			}
		}

		public override int Length()
		{
			throw new IOException("Method not supported");
		}

		public override int ReadByte()
		{
			throw new IOException("Method not supported");
		}

		public override long Seek(long d)
		{
			long result = this.InnerStream.Seek(d);
			return result;
		}

		public override int Read(byte[] d, int f, int i)
		{
			int num = this.InnerStream.Read(d, f, i);
			if (this.Crc32State != null)
			{
				this.Crc32State.l(d, f, num);
			}
			return num;
		}

		public override void Close()
		{
			this.InnerStream.Close();
			// The expected int is widened as unsigned, so -1 compares as 4294967295. The check
			// runs after the inner stream is closed, and only data read through Read counts toward
			// it.
			if (this.Crc32State != null && this.Crc32State.B() != (long)(uint)this.ExpectedCrc)
			{
				throw new ArchiveException(127, "The CRC checksum is incorrect.");
			}
		}
	}
}
