/*
 * Passes writes straight to an EntryContext with no buffering. It also tracks named positions in
 * the context, so a caller can seek back to a label and then return. Stop and Shutdown cut the
 * context's length at the current position.
 */
namespace FenreNix
{
	internal sealed class PlainTransport : IBufferStream
	{
		internal long Position;
		internal TrackedArrayList names;
		internal TrackedArrayList positions;

		LocalArchiveStream.ContextHolder holder;

		public void SetBuffered(bool b)
		{
			FenreNix.PlainTransport transport = this;
			bool d = b;
			// Decides whether Stop also closes the context.
			transport.holder.IsActive = d;
		}

		public PlainTransport(FenreNix.EntryContext b)
		{
			holder = new FenreNix.LocalArchiveStream.ContextHolder();
			bool d = false;
			holder.IsActive = d;
			Position = 0L;
			names = new TrackedArrayList();
			positions = new TrackedArrayList();
			object e;
			e = b;
			holder.Context = e as FenreNix.EntryContext;
		}

		public void WriteSpan(byte[] b, int d, int e)
		{
			holder.Context.WriteBytes(b, d, e);
		}

		public void SetTimeout(int b)
		{
			holder.Context.Truncate(b);
		}

		public void Start()
		{
		}

		public void Stop()
		{
			try
			{
				// Drops any bytes past the current position, for example after rewriting at a
				// label. The finally block closes the context even if this throws.
				holder.Context.SetLength(holder.Context.GetPosition());
			}
			finally
			{
				bool b = !(holder.IsActive);
				if (!b)
				{
					holder.Context.Close();
				}
			}
		}

		public void SetLabel(string b)
		{
			FenreNix.CollectionHelper.AddItem<System.Collections.ArrayList, object>(names, b, 53, 70);
			positions.Add(holder.Context.GetPosition());
		}

		public bool HasLabel(string b)
		{
			// Saves the current position for Release before any seek; labels are then searched
			// newest first.
			Position = holder.Context.GetPosition();
			int d = names.CountItems() - 1;
			bool e;
			while (d >= 0)
			{
				bool f = !FenreNix.StringMatcher.StringEquals<string, string>((string)names.ValueAt(d), b, 'ĵ', 'ġ');
				if (!f)
				{
					holder.Context.Seek((long)positions.ValueAt(d));
					e = true;
					return e;
				}
				d--;
			}
			e = false;
			return e;
		}

		public void Shutdown()
		{
			holder.Context.SetLength(holder.Context.GetPosition());
		}

		public void Release()
		{
			holder.Context.Seek(Position);
		}

		public bool IsOpen()
		{
			// Always false, unlike BufferedTransport, whose label support depends on its stream.
			bool b = false;
			return b;
		}
	}
}
