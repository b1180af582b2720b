/*
 * Walks a ByteBuffer5 one tag at a time. SeekTagEnd marks where the step began and advances past
 * the next '>' (byte 62), and ReadText and ReadBytes return the span between that start and the
 * new position.
 */
namespace QuadeRix
{
	internal sealed class TagReader
	{
		private ByteBuffer5 buffer;

		private int position;

		private int start;

		public TagReader(ByteBuffer5 buffer)
		{
			this.position = 0;
			this.start = 0;
			this.buffer = buffer;
		}

		public bool SeekTagEnd()
		{
			int length = this.buffer.Length();
			if (this.position >= length)
			{
				return false;
			}
			this.start = this.position;
			byte current = 0;
			while (this.position < length)
			{
				current = this.buffer.ByteAt(this.position);
				this.position++;
				if (current == 62)
				{
					break;
				}
			}
			// This returns false when the buffer ends before a '>' is found; start and position
			// still mark the partial span.
			return current == 62;
		}

		public string ReadText()
		{
			return EncodingHelper.DecodeAsciiText(this.buffer.GetRange(this.start, this.position));
		}

		public byte[] ReadBytes()
		{
			// ReadBytes returns null when the buffer is empty or its last byte is '>'.
			if (this.buffer.Length() <= 0 || this.buffer.ByteAt(this.buffer.Length() - 1) == 62)
			{
				return null;
			}
			return this.buffer.GetRange(this.start, this.position);
		}

		internal sealed class NodeSet
		{
			internal StringList primary;
			internal StringList secondary;
			internal StringList tertiary;
			internal TextBuffer2 extra;
		}
	}
}
