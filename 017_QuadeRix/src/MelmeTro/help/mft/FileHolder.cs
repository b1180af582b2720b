using QuadeRix;

namespace MelmeTro.help.mft.pg_scpintro_rst
{
	/// <summary>
	/// Holds the random-access file that RestorableZipSink writes through.
	/// </summary>
	internal sealed class FileHolder
	{
		internal RandomAccessFile File;

		internal FileHolder()
		{
		}
	}
}
