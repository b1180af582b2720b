namespace Formattersu
{
	using System;
    using System.Runtime.CompilerServices;
	using System.IO;

	/// <summary>
	/// Wraps a path string in a FileInfo. The FileInfo is left null when the string is empty or
	/// when constructing it throws. A FileNotFoundException naming the path is prepared up front.
	/// Exists, IsAccessible and ReadPath each check for a null FileInfo first: the first two then
	/// return false, and ReadPath throws the stored exception. The static helpers run a string
	/// operation only when two key arguments pass an XOR test.
	/// </summary>
	public class FileReference
	{
        private FileInfo m_file;
		private string m_fileName;
		private FileNotFoundException m_void = null;

		internal FileReference(string str1)
		{
			this.m_fileName = str1;
			if ( MelmeTro.Formatters.base64decode.AreEqual<string, string>(str1, "", 991, 941) )
			{
				this.m_file = null;
			}
			else
			{
				try { this.m_file = new FileInfo(str1); }
				catch (System.Exception ex2) { this.m_file = null; }
			}
			// The exception is created for every path, valid or not, so ReadPath can throw it
			// later without building it then.
			this.m_void = new FileNotFoundException("File "+str1+" not found.");
		}

		internal bool Exists()
		{
			bool flag;
			if (this.m_file == null)
				flag = false;
			else
				flag = MelmeTro.Formatters.fileexists.o<System.IO.FileSystemInfo>(this.m_file, 594, 513) || this.IsAccessible();
			return flag;
		}

		[SpecialName]
		public static string SeparatorString()
		{
			string str;
			// Appending the char to an empty string turns it into a one-character string, for
			// example "/" on Unix or "\" on Windows.
			str = ("")+ Path.DirectorySeparatorChar;
			return str;
		}

		internal string ReadPath()
		{
			string str;
			if (this.m_file == null)
			{
				throw  m_void;
			}
			str = MelmeTro.Formatters.yuibutton.FullNameOf<System.IO.FileSystemInfo>(this.m_file, 302, 366);
			return str;
		}

		internal bool IsAccessible()
		{
			bool flag;
			if (this.m_file == null)
			{
				flag = false;
			}
			else
			{
				flag = MelmeTro.Formatters.s3link.u<string>(MelmeTro.Formatters.yuibutton.FullNameOf<System.IO.FileSystemInfo>(this.m_file, 726, 662), 442, 442);
			}
			return flag;
		}

		internal static string ExtractSubstring<T0>(T0 ob, int index1, int length, int key1, char key2) where T0 : class
		{
			string s1;
			// Substring runs only when key2 XOR key1 equals 16; otherwise the result is null, even
			// for valid arguments.
			switch ((key2 ^ key1) - 16)
			{
				case 0:
					s1 = ((string)(object)ob).Substring(index1, length);
					break;
				default:
					s1 = null;
					break;
			}
			return s1;
		}

		internal static bool IsEmptyText<T0>(T0 o8as, int key1, short key2) where T0 : class
		{
			bool s;
			// IsNullOrEmpty is checked only when key1 XOR key2 equals 67; any other pair returns
			// false.
			switch ((key1 ^ key2) - 67)
			{
				case 0:
					s = System.String.IsNullOrEmpty((string)(object)o8as);
					break;
				default:
					s = false;
					break;
			}
			return s;
		}
	}
}
