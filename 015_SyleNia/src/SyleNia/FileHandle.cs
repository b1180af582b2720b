using System;
using System.IO;
using System.Collections;
namespace SyleNia
{
	/// <summary>
	/// A representation of a file or directory path.
	/// </summary>
	/// <remarks>
	/// A representation of a file or directory path.
	/// <p/>This class provides a representation of the file/directory path specified in the constructor arguments.
	/// </remarks>
	internal class FileHandle
	{
		private FileInfo file;
		private string path;
		private FileNotFoundException notFound;

		/// <summary>
		/// The exception is built up front and thrown later by RequirePath, so its message always
		/// names the path given here.
		/// </summary>
		internal FileHandle(string path)
		{
			notFound = new FileNotFoundException("File " + path + " not found.");
			this.path = path;
			// An empty path leaves file null; every member that checks for null then reports it as
			// missing, empty or not a directory.
			if ("".Equals(path))
			{
				file = null;
				return;
			}
			// FileInfo rejects malformed paths by throwing; such a path is kept as text only and
			// file stays null.
			try
			{
				file = new FileInfo(path);
			}
			catch (Exception)
			{
				file = null;
			}
		}

		internal FileHandle(string path, string fileName)
			: this(getPath(path, fileName))
		{
		}

		private static string getPath(string path, string fileName)
		{
			string stringValue;
			// Only when both parts are empty does the result stay empty and take the null-file
			// branch; one empty part still goes through Path.Combine.
			if("".Equals(path) && "".Equals(fileName))
			{
				stringValue = "";
			}
			else stringValue = Path.Combine(path, fileName);
			return stringValue;
		}

		internal string GetName()
		{
			string s;
			if (file != null)
				s = file.DirectoryName;
			else s = "";
			return s;
		}

		internal string GetParentPath()
		{
			string text;
			if (file == null)
			{
				text = "";
			}
			else text = file.Name;
			return text;
		}

		internal string GetSourcePath()
		{
			return path;
		}

		public string GetFullName()
		{
			string s;
			s = file.FullName;
			return s;
		}

		internal bool Exists()
		{
			bool flag;
			if (file == null)
			{
				flag = false;
			}
			else flag = file.Exists || IsDirectory();
			return flag;
		}

		internal bool TryRemove()
		{
			bool flag;
			try
			{
				bool s;
				// Directories need Directory.Delete, which fails on a non-empty folder; any
				// failure, including a null file, comes back as false.
				s = !IsDirectory();
				if(!s) {
					Directory.Delete(file.FullName);
				}
				else file.Delete();
				flag = true;
			}
			catch (Exception)
			{
				flag = false;
			}
			return flag;
		}

		internal long Length
		{
			get
			{
				try
				{
					// A missing file or a directory reports 0 rather than throwing.
					return file.Exists ? file.Length : 0L;
				}
				catch (Exception)
				{
					return 0L;
				}
			}
		}

		internal long GetLastWriteTicks()
		{
			long ticks;
			DateTime lastWriteTimeUtc = file.LastWriteTimeUtc;
			// Ticks pass through AttributeConverter.D here and back through Q in
			// TrySetLastWriteTime, so the two must stay paired.
			ticks = AttributeConverter.D(lastWriteTimeUtc.Ticks);
			return ticks;
		}

		internal bool TrySetLastWriteTime(long a)
		{
			bool flag;
			try
			{
				bool s;
				s = !IsDirectory();
				if(!s) {
					Directory.SetLastWriteTimeUtc(file.FullName, new DateTime(AttributeConverter.Q(a)));
				}
				else file.LastWriteTimeUtc = new DateTime(AttributeConverter.Q(a));
				flag = true;
			}
			catch (IOException)
			{
				flag = false;
			}
			return flag;
		}

		private static string CreateTempPath()
		{
			string stringValue = Path.GetTempFileName();
			return stringValue;
		}

		/// <summary>
		/// prefix and suffix are not used; the name comes from Path.GetTempFileName, which also
		/// creates an empty file on disk.
		/// </summary>
		internal static FileHandle Create(string prefix, string suffix)
		{
			FileHandle stringValue = new FileHandle(CreateTempPath());
			return stringValue;
		}

		internal static FileHandle CreateDefault()
		{
			return new FileHandle(CreateTempPath());
		}

		internal static FileHandle FromFolder(string folder)
		{
			string bn;
			if (string.IsNullOrEmpty(folder))
			{
				bn = Path.GetTempFileName();
			}
			else bn = Path.Combine(folder, Path.GetRandomFileName());
			return new FileHandle(bn);
		}

		public static string SeparatorText
		{
			get
			{
				string stringValue = "" + Path.DirectorySeparatorChar;
				return stringValue;
			}
		}

		internal bool CanCreate()
		{
			bool created;
			// An existing file returns false without touching it.
			bool missing = !file.Exists;
			if (!missing)
			{
				created = false;
			}
			else
			{
				try
				{
					new FileStream(file.FullName, FileMode.CreateNew).Close();
					created = true;
				}
				catch (IOException)
				{
					// If creation failed because another writer made the file first, that counts
					// as false; any other IO failure is rethrown.
					file.Refresh();
					if (file.Exists)
					{
						created = false;
					}
					else throw;
				}
			}
			return created;
		}

		internal bool TryCopyTo(FileHandle target)
		{
			try
			{
				// The source is moved, not copied, so afterwards it no longer exists at its old
				// path.
				file.MoveTo(target.RequirePath());
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		internal string RequirePath()
		{
			if (file == null)
			{
				throw notFound;
			}
			return file.FullName;
		}

		internal FileHandle Duplicate()
		{
			return new FileHandle(RequirePath());
		}

		internal string GetDisplayPath()
		{
			string text;
			if (file != null)
			{
				text = file.FullName;
			}
			else text = path;
			return text;
		}

		internal bool IsDirectory()
		{
			bool flag;
			if (file == null)
			{
				flag = false;
			}
			else flag = Directory.Exists(file.FullName);
			return flag;
		}

		internal bool IsHidden()
		{
			bool flag;
			if (file == null)
			{
				flag = false;
			}
			else flag = File.Exists(file.FullName);
			return flag;
		}

		internal bool IsValidPath()
		{
			bool flag;
			if (file == null)
			{
				flag = false;
			}
			else flag = Path.IsPathRooted(path);
			return flag;
		}

		internal bool TryAccess()
		{
			try
			{
				Directory.CreateDirectory(Path.GetFullPath(file.FullName));
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		internal string[] GetEntryNames()
		{
			try
			{
				string[] filePaths = Directory.GetFileSystemEntries(file.FullName);
				string[] names = new string[filePaths.Length];
				for (int fileIndex = 0; fileIndex < names.Length; fileIndex++)
				{
					// Both separators are stripped in turn so only the bare entry name remains,
					// whichever form the system returned.
					names[fileIndex] = TextCodec.AsCharSequence(filePaths[fileIndex]);
					int lastIndex = names[fileIndex].LastIndexOf('/');
					names[fileIndex] = names[fileIndex].Substring(lastIndex + 1);
					lastIndex = names[fileIndex].LastIndexOf('\\');
					names[fileIndex] = names[fileIndex].Substring(lastIndex + 1);
				}
				return names;
			}
			catch (Exception)
			{
				// Any failure, including a missing folder, gives null rather than an empty array.
				return null;
			}
		}

		internal string[] GetFilteredEntryNames(IFilter filter)
		{
			try
			{
				string[] fileNames = Directory.GetFileSystemEntries(file.FullName);
				System.Collections.ArrayList _files = new System.Collections.ArrayList();
				for (int fileIndex = 0; fileIndex < fileNames.Length; fileIndex++)
				{
					string filename = TextCodec.AsCharSequence(fileNames[fileIndex]);
					int lastIndex = filename.LastIndexOf('/');
					filename = filename.Substring(lastIndex + 1);
					lastIndex = filename.LastIndexOf('\\');
					filename = filename.Substring(lastIndex + 1);
					// Entries are kept in listing order, and only those the filter accepts.
					if(filter.i(this, filename)) {
						_files.Add(filename);
					}
				}
				string[] files = new string[_files.Count];
				for (int i = 0; i < files.Length; i++) {
					files[i] = (string)_files[i];
				}
				return files;
			}
			catch (Exception)
			{
				return null;
			}
		}

		internal static char Separator
		{
			get
			{
				char directorySeparatorChar = Path.DirectorySeparatorChar;
				return directorySeparatorChar;
			}
		}

		internal static Stream OpenStream(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
		{
			return new FileStream(path, fileMode, fileAccess, fileShare);
		}

		static FileHandle()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static string[] FindFiles<T0, T1>(T1 path, T0 searchPattern, SearchOption searchOption, short d, short searchPattern_42f) where T0 : class where T1 : class
		{
			string[] files = Directory.GetFiles((string)(object)path, (string)(object)searchPattern, searchOption);
			return files;
		}

		internal static void ExportPublicKeyInfo(int handle, nint outBuf, int outLen, ref nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO x, int length, short value)
		{
			nsoftware.Sys.Internal.Public.CertMgrLib.CryptExportPublicKeyInfo(handle, outBuf, outLen, ref x);
		}
	}
}
