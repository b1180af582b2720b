using System;
using System.Collections.Generic;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// A file or folder path that the file service, the ports and the archive classes test,
	/// list, rename and remove. Modified times are ticks (DateTime.Ticks, local time).
	/// </summary>
	public class FileInfoWrapper
	{
		public static readonly char DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;

		public static readonly string d = System.IO.Path.DirectorySeparatorChar.ToString();

		public static readonly string DirectorySeparator = d;

		private readonly string path;

		public FileInfoWrapper(string path)
		{
			this.path = path ?? "";
		}

		public FileInfoWrapper(string directory, string name) : this(string.IsNullOrEmpty(directory) ? name : System.IO.Path.Combine(directory, name))
		{
		}

		public FileInfoWrapper(FileInfoWrapper directory, string name) : this(directory == null ? null : directory.path, name)
		{
		}

		/// <summary>A new empty file in the temporary folder, named prefix, a number and suffix (".tmp" when null).</summary>
		public static FileInfoWrapper CreateTempFile(string prefix, string suffix)
		{
			string name = System.IO.Path.Combine(System.IO.Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + (suffix ?? ".tmp"));
			File.Create(name).Close();
			return new FileInfoWrapper(name);
		}

		public static Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(path, mode, access, share);
		}

		// Path and name

		public string GetPath()
		{
			return path;
		}

		public string Path()
		{
			return path;
		}

		public string GetFullPath()
		{
			return System.IO.Path.GetFullPath(path);
		}

		public string GetFullName()
		{
			return GetFullPath();
		}

		public string RealPath()
		{
			return GetFullPath();
		}

		public string Dir()
		{
			return GetFullPath();
		}

		public FileInfoWrapper GetAbsoluteFile()
		{
			return new FileInfoWrapper(GetFullPath());
		}

		public string GetName()
		{
			return System.IO.Path.GetFileName(path.TrimEnd(DirectorySeparatorChar));
		}

		public string GetParent()
		{
			return System.IO.Path.GetDirectoryName(GetFullPath());
		}

		public bool IsRooted()
		{
			return System.IO.Path.IsPathRooted(path);
		}

		// Tests

		public bool Exists()
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		public bool IsDirectory()
		{
			return Directory.Exists(path);
		}

		public bool IsFile()
		{
			return File.Exists(path);
		}

		public long R
		{
			get { return IsFile() ? new FileInfo(path).Length : 0L; }
		}

		public long Length
		{
			get { return R; }
		}

		public long Size
		{
			get { return R; }
		}

		public long GetLength()
		{
			return R;
		}

		/// <summary>The last write time in milliseconds since 1970-01-01 UTC, or 0 when the file does not exist.</summary>
		public long GetLastModified()
		{
			return Exists() ? UnixTime.ToUnixMillis(File.GetLastWriteTime(path).Ticks) : 0L;
		}

		/// <summary>Sets the last write time from milliseconds since 1970-01-01 UTC; false when there is no such file.</summary>
		public bool SetLastModified(long millis)
		{
			if (!File.Exists(path) && !Directory.Exists(path))
			{
				return false;
			}
			File.SetLastWriteTime(path, new DateTime(UnixTime.FromUnixMillis(millis)));
			return true;
		}

		// Listing

		public string[] List()
		{
			return List(null);
		}

		/// <summary>The names in the folder that the filter accepts (all when it is null), or null when this is no folder.</summary>
		internal string[] List(ICutoffChecker filter)
		{
			if (!IsDirectory())
			{
				return null;
			}
			List<string> names = new List<string>();
			foreach (string entry in Directory.GetFileSystemEntries(path))
			{
				string name = System.IO.Path.GetFileName(entry);
				if (filter == null || filter.IsBeforeCutoff(this, name))
				{
					names.Add(name);
				}
			}
			return names.ToArray();
		}

		// Changes

		public void Create()
		{
			File.Create(path).Close();
		}

		public bool TryCreate()
		{
			try
			{
				if (Exists())
				{
					return false;
				}
				new FileStream(path, FileMode.CreateNew).Close();
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		public bool CreateNewFile()
		{
			return TryCreate();
		}

		// Makes the folder and its parents; one that exists already is no failure (the file
		// service's "f" opens make the parent folder of the file they write).
		public bool MakeDirectories()
		{
			try
			{
				Directory.CreateDirectory(path);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool Delete()
		{
			if (IsDirectory())
			{
				Directory.Delete(path);
				return true;
			}
			if (IsFile())
			{
				File.Delete(path);
				return true;
			}
			return false;
		}

		public bool RenameTo(FileInfoWrapper target)
		{
			try
			{
				if (IsDirectory())
				{
					Directory.Move(path, target.path);
				}
				else
				{
					File.Move(path, target.path);
				}
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		public override string ToString()
		{
			return path;
		}
	}
}
