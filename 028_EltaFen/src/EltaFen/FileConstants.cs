/*
 * Holds fixed string tokens used by other code: entry-type names, single-letter open-mode flags,
 * an empty value and the UTF-8 encoding name. The class has no state or logic.
 */
using MelmeTro;
using EltaFen;

namespace EltaFen
{
	internal sealed class FileConstants
	{
		public FileConstants()
		{
		}

		public const string FileType = "file";

		public const string DirectoryType = "dir";

		public const string AllType = "all";

		public const string UnknownType = "unknown";

		public const string ReadMode = "r";

		public const string WriteMode = "w";

		public const string ReadWriteMode = "+";

		public const string FileKind = "f";

		public const string BinaryMode = "b";

		public const string EmptyValue = "";

		public const string Utf8Encoding = "utf-8";
	}
}
