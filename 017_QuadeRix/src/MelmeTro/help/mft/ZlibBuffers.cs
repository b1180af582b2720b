using QuadeRix;

namespace MelmeTro.help.mft.pg_zip_writer_rst
{
	/// <summary>
	/// The working state of ZlibDeflater.
	/// </summary>
	internal sealed class ZlibBuffers
	{
		/// <summary>
		/// The deflater's output buffer, whether the zlib header is written yet, and the Adler-32
		/// checksum of the data written so far.
		/// </summary>
		internal struct State
		{
			internal byte[] Buffer;
			internal bool HeaderWritten;
			internal Adler32Checksum Checksum;
		}
	}
}
