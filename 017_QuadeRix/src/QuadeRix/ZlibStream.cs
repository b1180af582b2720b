namespace QuadeRix
{
	/// <summary>
	/// The zlib writer of the InputStream codecs (DataTransformer): deflated data behind the 2-byte
	/// zlib header, written before the first data, and followed by the Adler-32 checksum of the
	/// data, as ZlibOutputStream does for StreamWrapper.
	/// </summary>
	internal sealed class ZlibStream : DeflateOutputStream
	{
		private static readonly byte[] Header = { 120, 156 };
		private readonly Adler32Checksum checksum = new Adler32Checksum();

		public ZlibStream(InputStream stream) : base(stream)
		{
		}

		protected internal override void WriteHeader()
		{
			Engine.WriteBlocks(Header, 0, 2);
		}

		public override void Write(byte[] b, int off, int len)
		{
			base.Write(b, off, len);
			checksum.Update(b, off, len);
		}

		protected internal override void WriteTrailer()
		{
			byte[] value = checksum.GetChecksumBytes();
			Engine.WriteBlocks(value, 0, value.Length);
		}
	}
}
