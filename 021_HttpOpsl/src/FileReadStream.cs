/*
 * Reads bytes from a file, and when the path has a run of '?' after its first character, reads a
 * numbered series of files one after another. OpenFile closes any earlier source, replaces the run
 * with the zero-padded cursor.index and opens the result. ReadByteValue and GetLength32 call it
 * again whenever the current source reports a length of zero. ReadBlock is built on ReadByteValue
 * one byte at a time.
 */
using System;
using System.IO;

namespace HttpOpsl
{
	internal sealed class FileReadStream : StreamAdapter
	{
		private StreamAdapter source;
		private bool isSequence;
		/// <summary>
		/// Series counter: it starts at 0 and goes up by one for each placeholder substitution.
		/// </summary>
		private ListCursor.CursorState cursor;

		public FileReadStream(string path)
		{
			this.label = "";
			this.isSequence = false;
			int value = 0;
			this.cursor.index = value;
			this.label = path;
			this.OpenFile(path);
		}

		private void OpenFile(string path)
		{
			try
			{
				if (this.source != null)
				{
					this.source.CloseStream();
				}
			}
			catch (IOException)
			{
				throw new HttpOpsException(304, "Error closing file \"" + path + "\".");
			}
			// This value is taken before the counter moves on. As a result, only a plain path or
			// the first file of a series must exist. A later file that cannot be opened ends the
			// series instead of throwing.
			int startIndex = this.cursor.index;
			if (path.IndexOf('?') > 0)
			{
				this.isSequence = true;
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
				// The counter is padded with zeros to the length of the run: "data??.bin" with
				// index 3 becomes "data03.bin". A counter with more digits than the run is not
				// shortened.
				string number = this.cursor.index.ToString();
				while (num3 > number.Length)
				{
					number = "0" + number;
				}
				path = path.Substring(0, num2) + number + path.Substring(num2 + num3);
				this.cursor.index = this.cursor.index + 1;
			}
			bool flag2 = new FileHandle(path).Exists();
			bool flag3 = startIndex == 0 && !flag2;
			if (flag3)
			{
				throw new HttpOpsException(4, "File \"" + path + "\" does not exist.");
			}
			try
			{
				this.source = new StreamWrapper(new FileBackedStream(path));
			}
			catch (IOException)
			{
				bool flag4 = startIndex > 0;
				if (flag4)
				{
					this.source = null;
					// Clearing isSequence keeps GetLength32 from calling source.GetLength32 on the
					// now null source. Undoing the increment leaves GetReadCount equal to the
					// number of series files actually opened.
					this.isSequence = false;
					this.cursor.index = this.cursor.index - 1;
				}
				else
				{
					throw new HttpOpsException(4, "Cannot open file \"" + path + "\" for reading.");
				}
			}
		}

		public override int ReadByteValue()
		{
			bool flag = this.isSequence && this.GetLength32() == 0;
			if (flag)
			{
				this.OpenFile(this.label);
			}
			return (this.source != null) ? this.source.ReadByteValue() : -1;
		}

		public override int ReadInto(byte[] buffer)
		{
			return this.ReadBlock(buffer, 0, buffer.Length);
		}

		public override int ReadBlock(byte[] buffer, int offset, int count)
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
				return 0;
			}
			// Returns -1 only when no byte is available at the start. Otherwise it returns the
			// number of bytes read, which is less than count when the data ends partway.
			int num = this.ReadByteValue();
			if (num == -1)
			{
				return -1;
			}
			buffer[offset] = (byte)num;
			int num2 = 1;
			try
			{
				while (num2 < count)
				{
					num = this.ReadByteValue();
					if (num == -1)
					{
						break;
					}
					if (buffer != null)
					{
						buffer[offset + num2] = (byte)num;
					}
					num2++;
				}
			}
			catch (IOException)
			{
			}
			return num2;
		}

		public override long SeekTo(long position)
		{
			return this.source.SeekTo(position);
		}

		public override int GetLength32()
		{
			bool flag = this.isSequence && this.source.GetLength32() == 0;
			if (flag)
			{
				this.OpenFile(this.label);
			}
			return (this.source != null) ? this.source.GetLength32() : 0;
		}

		public override void CloseStream()
		{
			bool flag = this.source != null;
			if (flag)
			{
				this.source.CloseStream();
			}
		}

		public override bool IsReady()
		{
			return this.source != null && this.source.IsReady();
		}

		public int GetReadCount()
		{
			return this.cursor.index;
		}

		internal static int GetStringLength<T0>(T0 text, short unused1, char unused2) where T0 : class
		{
			return (text as string).Length;
		}
	}
}
