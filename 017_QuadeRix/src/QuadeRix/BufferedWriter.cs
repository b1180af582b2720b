using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// The output (IReadBuffer) that the deflating writers (ZipWriterCore, DeflateOutputStream,
	/// GzipOutputStream, ZipWriterAdapter2) write through: single bytes collect in a buffer, and
	/// each flushed block goes to the stream and the listener, whichever is present, in the same
	/// order. Named positions are kept, and returned to, only when writing to a seekable stream with
	/// no listener; otherwise CanRestore is true and the writers add data descriptors.
	/// </summary>
	internal sealed class BufferedWriter : IReadBuffer
	{
		private readonly InputStream output;
		private readonly IByteWriter listener;
		private bool closeInner;
		private readonly byte[] buffer = new byte[1000];
		private int used;
		private readonly ElementList names = new ElementList();
		private readonly ElementList offsets = new ElementList();
		private long restorePosition;

		public BufferedWriter(InputStream output, IByteWriter listener)
		{
			this.output = output;
			this.listener = listener;
		}

		public void SetCloseInner(bool closeInner)
		{
			this.closeInner = closeInner;
		}

		/// <summary>
		/// Buffered bytes go out before the block, so the output keeps the call order; a zero
		/// length only drains the buffer.
		/// </summary>
		public void WriteBlocks(byte[] b, int begin, int len)
		{
			if (used != 0)
			{
				Send(buffer, 0, used);
				used = 0;
			}
			if (len != 0)
			{
				Send(b, begin, len);
			}
		}

		public void WriteByteValue(int value)
		{
			if (used == buffer.Length)
			{
				WriteBlocks(null, 0, 0);
			}
			buffer[used++] = (byte)value;
		}

		/// <summary>Drains the buffer and flushes the stream, which stays open.</summary>
		public void FinishOutput()
		{
			WriteBlocks(null, 0, 0);
			if (output != null)
			{
				output.Flush();
			}
		}

		/// <summary>Drains the buffer; closes the stream only when SetCloseInner asked for it.</summary>
		public void FlushInner()
		{
			WriteBlocks(null, 0, 0);
			if (output != null && closeInner)
			{
				output.Close();
			}
		}

		public void MarkRestorePoint(string name)
		{
			if (Seekable())
			{
				WriteBlocks(null, 0, 0);
				names.Add(name);
				offsets.Add(((Stream)output).Position);
			}
		}

		/// <summary>
		/// Goes to the newest position marked with the name, keeping the current one for
		/// ResetUnsupported; false when there is none or the output cannot go back.
		/// </summary>
		public bool TryRestore(string name)
		{
			if (!Seekable())
			{
				return false;
			}
			WriteBlocks(null, 0, 0);
			Stream stream = output;
			restorePosition = stream.Position;
			for (int index = names.Count - 1; index >= 0; index--)
			{
				if (string.Equals((string)names[index], name))
				{
					stream.Seek((long)offsets[index], SeekOrigin.Begin);
					return true;
				}
			}
			return false;
		}

		public void ResetUnsupported()
		{
			if (Seekable())
			{
				WriteBlocks(null, 0, 0);
				((Stream)output).Seek(restorePosition, SeekOrigin.Begin);
			}
		}

		public bool CanRestore()
		{
			return !Seekable();
		}

		private bool Seekable()
		{
			return listener == null && output != null && ((Stream)output).CanSeek;
		}

		private void Send(byte[] b, int begin, int len)
		{
			if (output != null)
			{
				output.Write(b, begin, len);
			}
			if (listener != null)
			{
				listener.WriteQuietly(b, begin, len);
			}
		}
	}
}
