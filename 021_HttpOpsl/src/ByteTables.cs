using System.IO;

namespace HttpOpsl
{
	/// <summary>
	/// A file opened for reading, shared with other readers; CertificateInfo loads a certificate's
	/// bytes through it.
	/// </summary>
	internal sealed class ByteTables : FileStream
	{
		internal ByteTables(string path) : base(path, FileMode.Open, FileAccess.Read, FileShare.Read)
		{
		}
	}
}
