/*
 * Writes a byte stream to one file, or splits it across numbered files once a size limit is
 * reached. state.Offset holds the split size, state.Length the bytes in the current file and
 * state.Label the '?' pattern. Every write path adds to state.Length and calls OpenNext at the
 * limit, which flushes the old file and creates the next name.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace SmtpOpsu
{
	internal sealed class OverwriteFileWriter : StreamWrapper2
	{
		internal static string CreateTempFileName(int guard1, char guard2) { return new System.ComponentModel.Win32Exception().Message; }

		public OverwriteFileWriter(string path, long mSplitSize, bool overwrite) : base()
		{
			this.state = new RsaSplitKey.KeyHeader();
			this.InnerStream = null;
			this.overwrite = false;
			this.state.Label = "";
			this.state.Offset = 0L;
			this.state.Length = 0L;
			this.fileCount = 0;
			this.state.Offset = mSplitSize;
			this.state.Label = path;
			this.overwrite = overwrite;
			this.OpenNext(path);
		}

		private void OpenNext(string path)
		{
			try
			{
				if (this.InnerStream != null)
				{
					this.InnerStream.Flush();
				}
			}
			catch (IOException)
			{
				throw new SmtpException(304, "Error closing file \"" + path + "\".");
			}
			this.state.Length = 0L;
			// Numbering needs both a positive split size and a '?' after the first character, so
			// "out???.eml" with fileCount 2 becomes "out002.eml".
			if (this.state.Offset > 0L && path.IndexOf('?') > 0)
			{
				int num = path.IndexOf('?');
				int num2 = 0;
				for (int i = num; i < path.Length; i++)
				{
					if (path[i] == '?')
					{
						num2++;
					}
					else
					{
						break;
					}
				}
				string suffix = "" + this.fileCount;
				while (num2 > suffix.Length)
				{
					suffix = "0" + suffix;
				}
				path = path.Substring(0, num) + suffix + path.Substring(num + num2);
				this.fileCount++;
			}
			bool flag = new FileEntry(path).Exists();
			// With overwrite off, any existing target, including a later split file, stops writing
			// with code 8.
			if (!this.overwrite && flag)
			{
				throw new SmtpException(8, "File \"" + path + "\" exists and Overwrite is set to false.");
			}
			try
			{
				this.InnerStream = new BufferedWriteStream(new FileWriteStream(path));
			}
			catch (IOException)
			{
				throw new SmtpException(3, "Cannot create file \"" + path + "\".");
			}
		}

		public override void Write(string s)
		{
			this.Write(CertificateCodec.DefaultEncoding().GetBytes(s));
		}

		public override void Write(long b)
		{
			this.Write((int)b);
		}

		public override void Write(int b)
		{
			// Write(int) switches lazily, just before the first byte past the limit, so a file
			// holding exactly the limit gets no follow-on file until more data arrives.
			if (this.state.Offset > 0L && this.state.Length >= this.state.Offset)
			{
				this.OpenNext(this.state.Label);
			}
			try
			{
				this.InnerStream.Write(b);
			}
			catch (IOException)
			{
				// The failure is reported against the pattern, not the numbered name.
				throw new SmtpException(3, "Cannot create file \"" + this.state.Label + "\".");
			}
			this.state.Length += 1L;
		}

		public override void Write(char b)
		{
			this.Write((int)b);
		}

		public override void Write(byte[] a)
		{
			this.WriteBuffer(a, 0, a.Length);
		}

		public override void WriteBuffer(byte[] a, int start, int length)
		{
			if (a == null)
			{
				throw new NullReferenceException();
			}
			if (start < 0 || start > a.Length || length < 0 || start + length > a.Length || start + length < 0)
			{
				throw new Exception();
			}
			if (length == 0)
			{
				return;
			}
			while (length > 0)
			{
				int num = length;
				// The chunk is what still fits in the current file: with a limit of 1000, 900
				// written and 250 to write, 100 go here, the next file opens, and the remaining
				// 150 follow.
				if (this.state.Offset > 0L)
				{
					num = (int)Math.Min(length, this.state.Offset - this.state.Length);
				}
				this.InnerStream.WriteBuffer(a, start, num);
				start += num;
				length -= num;
				this.state.Length += num;
				// Unlike Write(int), buffers switch as soon as the limit is hit, so a buffer
				// ending exactly at it still opens the next file.
				if (this.state.Offset > 0L && this.state.Length >= this.state.Offset)
				{
					this.OpenNext(this.state.Label);
				}
			}
		}

		public override void Close()
		{
			// Only the current file is closed; earlier split files were flushed when OpenNext
			// moved on.
			this.InnerStream.Close();
		}

		public override void Flush()
		{
			this.InnerStream.Flush();
		}

		/// <summary>
		/// Counts the numbered files opened so far, and stays 0 without splitting.
		/// </summary>
		public int GetUniqueSuffix()
		{
			return this.fileCount;
		}

		internal static DateTime GetNotBefore<T0>(T0 certificate, char key, int seed) where T0 : X509Certificate2
		{
			return certificate.NotBefore;
		}

		internal StreamWrapper2 InnerStream;

		private bool overwrite;

		private int fileCount;

		private RsaSplitKey.KeyHeader state;

		internal sealed class NativeHandles
		{
			internal IntPtr FirstHandle;

			internal IntPtr SecondHandle;
		}
	}
}
