using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Reads another stream compressed as CMS compressed-data (ZLIB), the form the OFTP sessions
	/// send a compressed file in and read back as "application/pkcs7-mime; smime-type=compressed-data".
	/// The whole source is compressed when the stream is created.
	/// </summary>
	internal sealed class CompressingStream : StreamWrapper
	{
		private readonly StreamWrapper source;

		/// <param name="source">The data to compress.</param>
		/// <param name="contentType">Unused: the content is always the source's bytes.</param>
		internal CompressingStream(StreamWrapper source, string contentType) : base(Compress(source))
		{
			this.source = source;
		}

		public override void Flush()
		{
			source.Flush();
		}

		public override void Close()
		{
			source.Close();
		}

		private static Stream Compress(StreamWrapper source)
		{
			MemoryStream data = new MemoryStream();
			byte[] chunk = new byte[SessionBase.MaxBufferSize];
			int read;
			while ((read = source.ReadBlock(chunk, 0, chunk.Length)) > 0)
			{
				data.Write(chunk, 0, read);
			}
			Org.BouncyCastle.Cms.CmsCompressedData compressed = new Org.BouncyCastle.Cms.CmsCompressedDataGenerator().Generate(new Org.BouncyCastle.Cms.CmsProcessableByteArray(data.ToArray()), Org.BouncyCastle.Cms.CmsCompressedDataGenerator.ZLib);
			return new MemoryStream(compressed.GetEncoded());
		}
	}
}
