using System.IO;

namespace QuadeRix
{
	/// <summary>Reads a file's bytes from its start.</summary>
	internal sealed class FileReader : InputStream
	{
		public FileReader(string path) : base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
		}
	}
}
