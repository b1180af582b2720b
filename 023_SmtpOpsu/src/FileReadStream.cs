/*
 * Reads one file, or a numbered series of files named by a '?' pattern, as a single byte stream.
 * OpenNext builds each name from the pattern and the counter Mark and opens it. Reads and length
 * queries go to the current file and call OpenNext again when it runs dry, until a later number
 * cannot be opened.
 */
using System;
using System.IO;

namespace SmtpOpsu
{
	internal sealed class FileReadStream : StreamWrapper2
	{
		public FileReadStream(string path) : base()
		{
			this.state = new DigestAlgorithmIdentifiers.ContentText();
			this.state.Text = "";
			this.multiFile = false;
			this.Mark = 0;
			this.state.Text = path;
			this.OpenNext(path);
		}

		private void OpenNext(string path)
		{
			try
			{
				if (this.source != null)
				{
					this.source.Flush();
				}
			}
			catch (IOException)
			{
				throw new SmtpException(304, "Error closing file \"" + path + "\".");
			}
			int startMark = this.Mark;
			// A '?' run counts only after the first character, and its length sets the zero
			// padding, so "part??.dat" with Mark 3 opens "part03.dat". A counter wider than the
			// run is not cut.
			if (path.IndexOf('?') > 0)
			{
				this.multiFile = true;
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
				string suffix = "" + this.Mark;
				while (num2 > suffix.Length)
				{
					suffix = "0" + suffix;
				}
				path = path.Substring(0, num) + suffix + path.Substring(num + num2);
				this.Mark++;
			}
			bool flag = new FileEntry(path).Exists();
			// Only the first file must exist; a missing later file falls through to the open
			// below.
			if (startMark == 0 && !flag)
			{
				throw new SmtpException(4, "File \"" + path + "\" does not exist.");
			}
			try
			{
				this.source = new BufferedReadStream(new CharTableSecond(path));
			}
			catch (IOException)
			{
				// Failing on a later number ends the series: Mark is undone so it counts only
				// files that opened, and reads then return -1.
				if (startMark > 0)
				{
					this.source = null;
					this.multiFile = false;
					this.Mark--;
				}
				else
				{
					throw new SmtpException(4, "Cannot open file \"" + path + "\" for reading.");
				}
			}
		}

		public override int ReadByte()
		{
			// GetRemainingLength may itself advance to the next file before answering.
			if (this.multiFile && this.GetRemainingLength() == 0)
			{
				this.OpenNext(this.state.Text);
			}
			return (this.source == null) ? -1 : this.source.ReadByte();
		}

		public override int Read(byte[] b)
		{
			int result = this.ReadRange(b, 0, b.Length);
			return result;
		}

		public override int ReadRange(byte[] B, int s, int l)
		{
			if (B == null)
			{
				throw new NullReferenceException();
			}
			if (s < 0 || s > B.Length || l < 0 || s + l > B.Length || s + l < 0)
			{
				throw new Exception();
			}
			if (l == 0)
			{
				return 0;
			}
			// End of data before any byte is stored returns -1, not 0.
			int num = this.ReadByte();
			if (num == -1)
			{
				return -1;
			}
			B[s] = (byte)num;
			int num2 = 1;
			// An IOException partway through stops the copy and returns the bytes already stored.
			try
			{
				while (num2 < l)
				{
					num = this.ReadByte();
					if (num == -1)
					{
						break;
					}
					if (B != null)
					{
						B[s + num2] = (byte)num;
					}
					num2++;
				}
			}
			catch (IOException)
			{
			}
			return num2;
		}

		public override long Seek(long p)
		{
			// Seeks within the current file only, not across the series.
			long result = this.source.Seek(p);
			return result;
		}

		public override int GetRemainingLength()
		{
			if (this.multiFile && this.source.GetRemainingLength() == 0)
			{
				this.OpenNext(this.state.Text);
			}
			return (this.source == null) ? 0 : this.source.GetRemainingLength();
		}

		public override void Flush()
		{
			if (this.source != null)
			{
				this.source.Flush();
			}
		}

		public override bool CanRead()
		{
			bool result = this.source != null && this.source.CanRead();
			return result;
		}

		public int GetAttemptCount()
		{
			return this.Mark;
		}

		private StreamWrapper2 source;

		private bool multiFile;

		private DigestAlgorithmIdentifiers.ContentText state;
	}
}
