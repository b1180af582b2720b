using System.IO;

namespace SmtpOpsu
{
	/// <summary>
	/// A file opened for reading, as the input of the buffered reader, the certificate loader and
	/// the MIME codec.
	/// </summary>
	internal sealed class CharTableSecond : StreamWrapper2
	{
		internal CharTableSecond(FileEntry file) : this(file.GetParentPath())
		{
		}

		internal CharTableSecond(string path) : base(FileEntry.OpenStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
		}
	}
}
