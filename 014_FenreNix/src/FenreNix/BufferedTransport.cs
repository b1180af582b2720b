/*
 * Collects single bytes in a 1000-byte array and writes them, along with whole spans, to a
 * ByteSink, an IBlockWriter or both. Pending bytes are always drained before new ones, so output
 * order is kept. When the only target is a sink with a seekable stream, it can record named stream
 * positions. It can then jump back to one of them by name and later return to where writing
 * stopped.
 */
namespace FenreNix
{
	internal sealed class BufferedTransport : IBufferStream
	{
		internal TrackedArrayList names;
		internal TrackedArrayList positions;
		internal long savedPosition;
		FenreNix.ByteSink sink;
		FenreNix.IBlockWriter writer;
		/// <summary>
		/// Holds bytes appended one at a time by SetTimeout; bufferedCount says how many are
		/// pending.
		/// </summary>
		internal byte[] buffer = new byte[1000];
		internal int bufferedCount = 0;

		KeyAlgorithm.OperationState state;

		public void SetBuffered(bool b)
		{
			FenreNix.BufferedTransport transport = this;
			bool d = b;
			transport.state.IsSet = d;
		}

		public BufferedTransport(FenreNix.ByteSink b, FenreNix.IBlockWriter d)
		{
			state = new FenreNix.KeyAlgorithm.OperationState();
			names = new TrackedArrayList();
			positions = new TrackedArrayList();
			savedPosition = 0L;
			bool e = false;
			state.IsSet = e;
			sink = b;
			writer = d;
		}

		public void WriteSpan(byte[] b, int d, int e)
		{
			// Pending buffered bytes go out first so they precede the span. A call with length 0,
			// as in (null, 0, 0), only flushes, and the span itself is never buffered.
			bool f = this.bufferedCount == 0;
			if (!f)
			{
				f = sink == null;
				if (!f)
				{
					sink.WriteData(buffer, 0, bufferedCount);
				}
				f = writer == null;
				if (!f)
				{
					writer.WriteBlock(buffer, 0, bufferedCount);
				}
				bufferedCount = 0;
			}
			f = e == 0;
			if (!f)
			{
				f = sink == null;
				if (!f)
				{
					sink.WriteData(b, d, e);
				}
				f = writer == null;
				if (!f)
				{
					writer.WriteBlock(b, d, e);
				}
			}
		}

		public void SetTimeout(int b)
		{
			// Appends the low byte of b. If the buffer is already full, all 1000 bytes are written
			// first and the count is reset, so the 1001st byte lands at index 0.
			bool d = !(bufferedCount == buffer.Length);
			if (!d)
			{
				d = sink == null;
				if (!d)
				{
					sink.WriteData(buffer, 0, buffer.Length);
				}
				d = writer == null;
				if (!d)
				{
					writer.WriteBlock(buffer, 0, buffer.Length);
				}
				bufferedCount = 0;
			}
			int e;
			buffer[e = bufferedCount] = (byte)b;
			++bufferedCount;
		}

		public void Start()
		{
			WriteSpan(null, 0, 0);
			bool b = sink == null;
			if (!b)
			{
				sink.Flush();
			}
		}

		public void Stop()
		{
			WriteSpan(null, 0, 0);
			bool b = sink == null;
			if (!b)
			{
				// The sink is closed only after SetBuffered(true); otherwise it stays open for its
				// owner.
				b = !(state.IsSet);
				if (!b)
				{
					sink.Close2();
				}
			}
		}

		public void SetLabel(string b)
		{
			// Labels are kept only when writing to a sink alone. Flushing first makes the stream
			// length include every byte written so far, and that length is stored as the label's
			// position.
			bool d = sink == null || writer != null;
			if (!d)
			{
				WriteSpan(null, 0, 0);//flush out existing messages
				FenreNix.CollectionHelper.AddItem<System.Collections.ArrayList, object>(names, b, 418, 465);
				positions.Add(FenreNix.PrivateKeySpec.GetStreamLength<System.IO.Stream>(sink.BaseStream, 796, 814));
			}
		}

		public bool HasLabel(string b)
		{
			int d;
			bool e;
			bool f = writer == null && sink != null && FenreNix.MessageFormat.CanSeek<System.IO.Stream>(sink.BaseStream, 641, '˾');
			if (!f)
			{
				e = false;
			}
			else
			{
				WriteSpan(null, 0, 0);//flush out existing messages
				// Remembers the current end of the stream so Release can seek back to it after
				// writing at the label.
				savedPosition = FenreNix.PrivateKeySpec.GetStreamLength<System.IO.Stream>(sink.BaseStream, 475, 489);
				// Searches from newest to oldest, so a duplicate label resolves to its latest
				// position.
				d = names.CountItems() - 1;
				while (d >= 0)
				{
					f = !FenreNix.StringMatcher.StringEquals<string, string>((string)names.ValueAt(d), b, '̸', '̬');
					if (!f)
					{
						FenreNix.SignerInfoHandler.SeekStreamPosition<System.IO.Stream>(sink.BaseStream, (long)positions.ValueAt(d), System.IO.SeekOrigin.Begin, 'Η', 994);
						e = true;
						return e;
					}
					d--;
				}
				e = false;
			}
			return e;
		}

		public void Release()
		{
			bool b = writer == null && sink != null && FenreNix.MessageFormat.CanSeek<System.IO.Stream>(sink.BaseStream, 681, '˖');
			if (!b)
			{
				return;
			}
			WriteSpan(null, 0, 0);//flush out existing messages
			sink.BaseStream.Seek(savedPosition, System.IO.SeekOrigin.Begin);
		}

		public bool IsOpen()
		{
			bool b;
			// True when labels are unsupported: a writer is present, there is no sink, or the
			// stream cannot seek. It is false exactly in the case where HasLabel and Release act.
			bool d = writer != null || sink == null || !FenreNix.MessageFormat.CanSeek<System.IO.Stream>(sink.BaseStream, 871, '̘');
			if (!d)
			{
				b = false;
			}
			else
			{
				b = true;
			}
			return b;
		}

		internal static int GetBlockSize<T0>(T0 b, short d, char e)
			where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			// Returns 2 when the guard arguments fail the check.
			int h = 2;
			if (((d ^ e) - 86) == 0)
			{
				h = b.BlockSize;
			}
			return h;
		}
	}
}
