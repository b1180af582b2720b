namespace QuadeRix
{
	using System.Globalization;

	/// <summary>
	/// The output of a PgpProcessor that hands its data out through its Progress event
	/// (WriteToProgressEvent): each write raises the event with the bytes, and Flush, called when
	/// the output is finished, raises it once more with none.
	/// </summary>
	internal sealed class ProgressOutputSink : StreamWrapper
	{
		private PgpProcessor owner;

		public ProgressOutputSink(PgpProcessor owner) : base()
		{
			this.owner = owner;
		}

		public override void WriteBlock(byte[] data, int start, int length)
		{
			if (length <= 0)
			{
				return;
			}
			TextBuffer2 chunk = new TextBuffer2();
			chunk.Append(EncodingHelper.SliceBytes(data, start, length), length);
			owner.OnWriteProgress(chunk);
		}

		public override void Write(int value)
		{
			WriteBlock(new byte[] { (byte)value }, 0, 1);
		}

		public override void Flush()
		{
			owner.OnWriteProgress(new TextBuffer2());
		}

		/// <summary>Parses an invariant long; the last two arguments are not used.</summary>
		internal static bool TryParseLong<T0>(T0 text, ref long value, int key1, int key2) where T0 : class
		{
			return long.TryParse((string)(object)text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		}
	}
}
