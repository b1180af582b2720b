/*
 * Decrypts a stream byte by byte with a key state that advances after each plaintext byte. The
 * constructor consumes a 12-byte encrypted header and rejects the password when its last byte
 * matches neither a byte of the modification time nor a byte of the CRC. After that, ReadByte and
 * Read return plaintext.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EltaFen
{
	internal sealed class DecryptingStream : StreamAdapter2
	{
		internal StreamAdapter2 BaseStream;

		internal KeyState Cipher2;

		internal long ModifiedTime;

		internal long Crc;

		public DecryptingStream(StreamAdapter2 d, byte[] f, long l, long m)
		{
			this.BaseStream = d;
			this.Cipher2 = new KeyState(f);
			this.ModifiedTime = l;
			this.Crc = m;
			this.VerifyHeader();
		}

		private void VerifyHeader()
		{
			for (int i = 0; i < 12; i++)
			{
				int num = this.BaseStream.ReadByte();
				// Only byte 11 is checked, against bits 24–31 of ModifiedTime or bits 8–15 of Crc.
				// All 12 bytes still update the keys, so the state lines up with the first data
				// byte.
				if (i == 11)
				{
					byte b = (byte)(num ^ (int)this.Cipher2.DecryptByte());
					byte b2 = (byte)(this.ModifiedTime >> 24);
					byte b3 = (byte)(this.Crc >> 8);
					if (b != b2 && b != b3)
					{
						throw new ArchiveException(105, "The password supplied is incorrect.");
					}
				}
				this.Cipher2.UpdateKeys((byte)(num ^ (int)this.Cipher2.DecryptByte()));
			}
		}

		public override int ReadByte()
		{
			int num = this.BaseStream.ReadByte();
			if (num == -1)
			{
				return -1;
			}
			int num2 = ((num & 255) ^ (int)this.Cipher2.DecryptByte());
			this.Cipher2.UpdateKeys((byte)num2);
			return num2 & 255;
		}

		public override int Read(byte[] d, int f, int l)
		{
			int num = this.BaseStream.Read(d, f, l);
			for (int i = 0; i < num; i++)
			{
				// The plaintext, not the ciphertext, is passed to UpdateKeys, the same as in
				// ReadByte and in the header loop.
				d[f + i] = (byte)((int)(d[f + i] & byte.MaxValue) ^ (int)this.Cipher2.DecryptByte());
				this.Cipher2.UpdateKeys(d[f + i]);
			}
			return num;
		}

		internal sealed class CollectionState
		{
			internal List<object[]> Rows;

			internal string[] Columns;

			internal string[] Functions;

			internal bool Enabled;

			internal int Count;

			internal string[] DateParts;

			internal CollectionState()
			{
			}
		}

		internal sealed class PatternState
		{
			internal int Index;

			internal Formatter Formatter;

			internal Regex Pattern;

			internal PatternState()
			{
			}
		}

		internal sealed class BufferHolder
		{
			internal byte[] Buffer;

			internal BufferHolder()
			{
			}
		}
	}
}
