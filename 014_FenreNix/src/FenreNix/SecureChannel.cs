/*
 * Adapts a ZipOutputStream to IStreamCodec, with each method forwarding to one call on the stream
 * kept in holder. The constructors pick the transport beneath it. An EntryContext gets a
 * PlainTransport. A ByteSink gets a BufferedTransport with no block writer, which keeps label
 * seeking available when that sink's stream can seek.
 */
namespace FenreNix
{
	internal sealed class SecureChannel : IStreamCodec
	{
		public void SendRecords(FenreNix.ZipEntryOptions2[] b)
		{
			holder.Value.AddEntries(b);
		}

		public void SetWritable(bool b)
		{
			holder.Value.SetUseZip64(b);
		}

		public void SetPosition(long b)
		{
			holder.Value.SetArchiveOffset(b);
		}

		public void SetCapacity(int b)
		{
			holder.Value.PassThroughByte(b);
		}

		public void SetReadable(bool b)
		{
			// Reaches the transport's SetBuffered, which decides whether stopping also closes the
			// underlying target.
			holder.Value.Output.SetBuffered(b);
		}

		FenreNix.EqualitySettings.ItemHolder holder = new FenreNix.EqualitySettings.ItemHolder();

		public SecureChannel(FenreNix.EntryContext b, FenreNix.CodecBase c, string d)
		{
			FenreNix.ZipOutputStream e;
			FenreNix.SecureChannel channel = this;
			FenreNix.IBufferStream f = new FenreNix.PlainTransport(b);
			e = new FenreNix.ZipOutputStream(f, c, d);
			channel.holder.Value = e;
		}

		public SecureChannel(FenreNix.ByteSink b, FenreNix.CodecBase c, string d)
		{
			FenreNix.ZipOutputStream e;
			FenreNix.SecureChannel channel = this;
			FenreNix.IBufferStream f = new FenreNix.BufferedTransport(b, null);
			e = new FenreNix.ZipOutputStream(f, c, d);
			channel.holder.Value = e;
		}

		public void SetTarget(FenreNix.ZipEntryOptions2 b)
		{
			holder.Value.PutNextEntry(b);
		}

		public void Open()
		{
			holder.Value.CloseEntry();
		}

		public void WriteData(byte[] b, int c, int d)
		{
			holder.Value.Write(b, c, d);
		}

		public void Skip(int b)
		{
			// Sends the low byte of b as a one-byte write.
			this.WriteData(new byte[]{((byte)b)}, 0, 1);
		}

		public void Close()
		{
			// Close writes the central directory, while Close2 closes the zip stream itself.
			holder.Value.WriteCentralDirectory();
		}

		public void Close2()
		{
			holder.Value.Close();
		}

		public void SetName(string b)
		{
			holder.Value.SetComment(b);
		}

		public void Connect()
		{
			holder.Value.Restore();
		}

		public void Dispose()
		{
			holder.Value.RestoreToMark();
		}
	}
}
