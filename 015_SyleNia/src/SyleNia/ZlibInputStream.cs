/*
 * Reads a zlib-wrapped deflate stream: the first Read checks the two-byte header, each Read feeds
 * its returned bytes into a running hash, and VerifyChecksum compares that hash with the four-byte
 * footer.
 */
using System;
using System.IO;

namespace SyleNia
{
	internal sealed partial class ZlibInputStream : InflateStream
	{
		private static int footerLength;

		private AltPacketBuffer.PendingItem state;

		public ZlibInputStream(ByteStream stream) : this(stream, true)
		{
		}

		private void ReadHeader()
		{
			int cmf = source.ReadByte();
			bool flag = (cmf == -1);
			if (flag)
			{
				throw new IOException("The ZLIB header is invalid.");
			}
			int flg = source.ReadByte();
			flag = (flg == -1);
			if (flag)
			{
				throw new IOException("The ZLIB header is invalid.");
			}
			// The low four bits of CMF must be 8, the deflate method.
			flag = ((cmf & 15) != 8);
			if (flag)
			{
				throw new IOException("Unsupported compression algorithm, or stream is not in zlib format.");
			}
			// CMF above 127 means CINFO exceeds 7, a window larger than 32 KB.
			flag = (cmf > 127);
			if (flag)
			{
				throw new IOException("Unsupported LZ77 window size.");
			}
			flag = ((flg & 32) == 32);
			if (flag)
			{
				throw new IOException("Dictionaries are not supported.");
			}
			// Both bytes read as a big-endian number must divide by 31; 0x78 0x9C gives 30876 = 31
			// × 996.
			flag = (((cmf << 8) + flg) % 31 != 0);
			if (flag)
			{
				throw new IOException("FCHECK value is incorrect.");
			}
			position += 2L;
			this.state.IsSet = true;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			bool flag = !(this.state.IsSet);
			if (flag)
			{
				this.ReadHeader();
			}
			int num = base.Read(buffer, offset, count);
			// Only the num bytes actually produced are hashed.
			this.state.Payload.Update(buffer, offset, num);
			return num;
		}

		protected internal override void VerifyChecksum()
		{
			Array footer = this.ReadFooter(ZlibInputStream.footerLength);
			byte[] expected = (byte[])footer;
			object obj = this.state.Payload.GetHash();
			// The first byte that differs from the hash throws.
			for (int i = 0; i < expected.Length; i++)
			{
				bool flag = expected[i] != ((byte[])obj)[i];
				if (flag)
				{
					throw new SslChainException(127, "The Adler-32 checksum is incorrect.");
				}
			}
		}

		static ZlibInputStream()
		{
			AsnResolverElement.RegisterResolver();
			ZlibInputStream.footerLength = 4;
		}
	}
}
