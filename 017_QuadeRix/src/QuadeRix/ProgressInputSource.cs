namespace QuadeRix
{
	/// <summary>
	/// The input of a PgpProcessor whose data comes through its Progress event
	/// (ReadFromProgressEvent): each read asks the processor for the next piece, and an empty piece
	/// ends the data.
	/// </summary>
	internal sealed class ProgressInputSource : StreamWrapper
	{
		private PgpProcessor owner;
		private TextBuffer2 pending;

		public ProgressInputSource(PgpProcessor owner) : base()
		{
			this.owner = owner;
			pending = new TextBuffer2();
		}

		public override int ReadBlock(byte[] data, int start, int length)
		{
			if (pending.GetLength() <= 0)
			{
				owner.OnReadProgress(pending);
				if (pending.GetLength() <= 0)
				{
					return -1;
				}
			}
			int count = PgpUtil.MinOf(length, pending.GetLength());
			PgpUtil.CopyBytes(pending.ToArray(), 0, data, start, count);
			pending.bg(count);
			return count;
		}

		public override int ReadByte()
		{
			byte[] one = new byte[1];
			return ReadBlock(one, 0, 1) == 1 ? one[0] & 255 : -1;
		}

		/// <summary>The PgpProcessor and the clear-signature flag of a PgpClearSignProcessor.</summary>
		internal sealed class ClearSignState
		{
			internal PgpProcessor Processor;
			internal bool ClearSignature;
		}
	}
}
