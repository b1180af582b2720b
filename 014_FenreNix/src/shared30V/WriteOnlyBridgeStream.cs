/*
 * Write-only Stream adapter over the ByteChannel in C, the counterpart of ReadOnlyBridgeStream.
 * Write and WriteByte push into the channel through its B and Q members, and Close and Flush
 * forward to s and H as in the reading adapter. Reading, seeking, length and position all throw
 * NotSupportedException. Three static helpers forward to Encoding.Convert, FileSystemInfo.FullName
 * and ListViewItem.Tag.
 */
namespace shared30v
{
	internal partial class WriteOnlyBridgeStream : System.IO.Stream
	{
		internal WriteOnlyBridgeStream(ByteChannel channel)
		{
			this.C = channel;
		}

		static WriteOnlyBridgeStream()
		{
			RuntimeInitializer.O();
		}

		public override void Close()
		{
			this.C.s();
		}

		public override void Flush()
		{
			this.C.H();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException("Reading not supported.");
		}

		public override int ReadByte()
		{
			throw new System.NotSupportedException("Reading not supported.");
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new System.NotSupportedException("Seeking not supported.");
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException("SetLength not supported.");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			this.C.B(buffer, offset, count);
		}

		public override void WriteByte(byte value)
		{
			// The byte is widened to int before it reaches C.Q, so the values 0 to 255 arrive
			// unchanged.
			this.C.Q((int)value);
		}

		public override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override long Length
		{
			get
			{
				throw new System.NotSupportedException("Length property not supported.");
			}
		}

		public override long Position
		{
			get
			{
				throw new System.NotSupportedException("Position property not supported.");
			}
			set
			{
				throw new System.NotSupportedException("Length property not supported.");
			}
		}

		/// <summary>
		/// Encoding.Convert decodes count bytes starting at index with source and re-encodes them
		/// with destination. The result's length can differ from count: the three UTF-8 bytes of
		/// the euro sign become two UTF-16 bytes.
		/// </summary>
		internal static byte[] ConvertEncoding(System.Text.Encoding source, System.Text.Encoding destination, byte[] bytes, int index, int count, int check, int mask)
		{
			return System.Text.Encoding.Convert(source, destination, bytes, index, count);
		}

		internal static string GetFullName(System.IO.FileSystemInfo info, int check, int mask)
		{
			return info.FullName;
		}

		internal static object GetItemTag(System.Windows.Forms.ListViewItem item, int check, int mask)
		{
			return item.Tag;
		}
	}
}
