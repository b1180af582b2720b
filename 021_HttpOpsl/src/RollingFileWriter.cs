/*
 * Writes bytes to a file, and when the path has a run of '?' after its first character, rolls over
 * to a new numbered file each time maxSize bytes have been written. OpenFile closes the current
 * inner stream, resets lengthHint, puts the zero-padded rolloverCount in place of the run and
 * opens the file through StreamProxy. WriteRange and WriteByte both add to lengthHint and call
 * OpenFile with the template path kept in settings.b.
 */
using System;
using System.IO;

namespace HttpOpsl
{
	internal sealed class RollingFileWriter : StreamAdapter
	{
		internal StreamAdapter innerStream;
		private int rolloverCount;
		private Rc4RandomGenerator.EntryMeta settings;

		public RollingFileWriter(string path, long maxSize, bool overwrite)
		{
			this.settings = new Rc4RandomGenerator.EntryMeta();
			this.innerStream = null;
			this.isAsync = false;
			this.settings.b = "";
			this.settings.C = 0L;
			this.lengthHint = 0L;
			this.rolloverCount = 0;
			// Rollover is on only when the path has a placeholder. Otherwise settings.C stays 0,
			// every write goes to one file, and no size check is made.
			this.settings.C = path.IndexOf('?') > 0 ? maxSize : 0L;
			this.settings.b = path;
			this.isAsync = overwrite;
			this.OpenFile(path);
		}

		private void OpenFile(string path)
		{
			try
			{
				if (this.innerStream != null)
				{
					this.innerStream.CloseStream();
				}
			}
			catch (IOException)
			{
				throw new HttpOpsException(304, "Error closing file \"" + path + "\".");
			}
			this.lengthHint = 0L;
			if (this.settings.C > 0L && path.IndexOf('?') > 0)
			{
				int num2 = path.IndexOf('?');
				int num3 = 0;
				for (int i = num2; i < path.Length; i++)
				{
					if (path[i] == '?')
					{
						num3++;
					}
					else
					{
						break;
					}
				}
				// For example, "out???.log" with rolloverCount 7 becomes "out007.log".
				string number = this.rolloverCount.ToString();
				while (num3 > number.Length)
				{
					number = "0" + number;
				}
				path = path.Substring(0, num2) + number + path.Substring(num2 + num3);
				this.rolloverCount++;
			}
			bool flag2 = new FileHandle(path).Exists();
			// isAsync holds the overwrite flag. When it is false, any target that already exists,
			// including a later numbered file, stops the write with error 8.
			bool flag3 = !this.isAsync && flag2;
			if (flag3)
			{
				throw new HttpOpsException(8, "File \"" + path + "\" exists and Overwrite is set to false.");
			}
			try
			{
				this.innerStream = new StreamProxy(new FileWriteStream(path));
			}
			catch (IOException)
			{
				throw new HttpOpsException(3, "Cannot create file \"" + path + "\".");
			}
		}

		public override void WriteText(string text)
		{
			this.WriteBytes(CertificateCodec.GetUtf8Encoding().GetBytes(text));
		}

		public override void WriteLongByte(long value)
		{
			this.WriteByte((int)value);
		}

		public override void WriteCharByte(char value)
		{
			this.WriteByte((int)value);
		}

		public override void WriteBytes(byte[] buffer)
		{
			this.WriteRange(buffer, 0, buffer.Length);
		}

		public override void WriteRange(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new NullReferenceException();
			}
			if (offset < 0 || offset > buffer.Length || count < 0 || offset + count > buffer.Length || offset + count < 0)
			{
				throw new Exception();
			}
			if (count == 0)
			{
				return;
			}
			while (count > 0)
			{
				int num = count;
				if (this.settings.C > 0L)
				{
					// Splits each write so that no file goes past the limit. With settings.C 100,
					// lengthHint 90 and count 25, 10 bytes go to the current file, OpenFile starts
					// the next file, and the remaining 15 bytes go there.
					num = (int)Math.Min((long)count, this.settings.C - this.lengthHint);
				}
				this.innerStream.WriteRange(buffer, offset, num);
				offset += num;
				count -= num;
				this.lengthHint += (long)num;
				if (this.settings.C > 0L && this.lengthHint >= this.settings.C)
				{
					this.OpenFile(this.settings.b);
				}
			}
		}

		public override void FlushStream()
		{
			this.innerStream.FlushStream();
		}

		public override void CloseStream()
		{
			this.innerStream.CloseStream();
		}

		public override void WriteByte(int value)
		{
			// A file filled by earlier single-byte writes is replaced here, just before the next
			// byte is written, rather than right after the last one.
			if (this.settings.C > 0L && this.lengthHint >= this.settings.C)
			{
				this.OpenFile(this.settings.b);
			}
			try
			{
				this.innerStream.WriteByte(value);
			}
			catch (IOException)
			{
				throw new HttpOpsException(3, "Cannot create file \"" + this.settings.b + "\".");
			}
			this.lengthHint += 1L;
		}

		public int GetRolloverCount()
		{
			return this.rolloverCount;
		}

		internal static double Power(double value, double exponent, int unused1, short unused2)
		{
			return Math.Pow(value, exponent);
		}
	}
}
