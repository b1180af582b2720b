using System;
using System.Collections.Generic;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// A file or folder path that the archive, EDI, transfer and port classes test, list, copy and
	/// remove. The Try members return false instead of throwing.
	/// </summary>
	internal class FileWrapper
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static readonly char SeparatorChar = Path.DirectorySeparatorChar;

		public static readonly string DirectorySeparator = Path.DirectorySeparatorChar.ToString();

		private readonly string path;

		public FileWrapper(string path)
		{
			this.path = path ?? "";
		}

		public FileWrapper(string directory, string name) : this(string.IsNullOrEmpty(directory) ? name : Path.Combine(directory, name))
		{
		}

		public FileWrapper(FileWrapper directory, string name) : this(directory == null ? null : directory.path, name)
		{
		}

		/// <summary>A new empty file in the temporary folder, named prefix, a number and suffix (".tmp" when null).</summary>
		public static FileWrapper CreateFromDefault(string prefix, string suffix)
		{
			return CreateChild(prefix, suffix, Path.GetTempPath());
		}

		public static FileWrapper CreateChild(string prefix, string suffix, string directory)
		{
			string name = Path.Combine(directory, prefix + Guid.NewGuid().ToString("N") + (suffix ?? ".tmp"));
			File.Create(name).Close();
			return new FileWrapper(name);
		}

		public static FileWrapper CreateChild(string prefix, string suffix, FileWrapper directory)
		{
			return CreateChild(prefix, suffix, directory.GetPath());
		}

		public static FileWrapper CreateForPath(string path)
		{
			return new FileWrapper(path);
		}

		public static Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(path, mode, access, share);
		}

		public string GetPath()
		{
			return path;
		}

		/// <summary>The full path, or the path as given when it cannot be resolved.</summary>
		public string GetPathOrFallback()
		{
			try
			{
				return Path.GetFullPath(path);
			}
			catch (Exception)
			{
				return path;
			}
		}

		public string GetFullPath()
		{
			return Path.GetFullPath(path);
		}

		public string GetName()
		{
			return Path.GetFileName(path.TrimEnd(SeparatorChar));
		}

		public string GetDirectory()
		{
			return Path.GetDirectoryName(GetFullPath());
		}

		public FileWrapper Duplicate()
		{
			return new FileWrapper(path);
		}

		public bool Exists()
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		public bool IsDirectory()
		{
			return Directory.Exists(path);
		}

		public bool IsReadOnly()
		{
			return File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0;
		}

		public long Length
		{
			get { return File.Exists(path) ? new FileInfo(path).Length : 0L; }
		}

		public long LastModifiedMillis()
		{
			return Exists() ? (long)(File.GetLastWriteTimeUtc(path) - Epoch).TotalMilliseconds : 0L;
		}

		public void SetLastModified(long millis)
		{
			File.SetLastWriteTimeUtc(path, Epoch.AddMilliseconds(millis));
		}

		public void SetLastModified(DateTime time)
		{
			File.SetLastWriteTime(path, time);
		}

		public string[] GetFileNames()
		{
			if (!IsDirectory())
			{
				return null;
			}
			List<string> names = new List<string>();
			foreach (string entry in Directory.GetFileSystemEntries(path))
			{
				names.Add(Path.GetFileName(entry));
			}
			return names.ToArray();
		}

		public string[] GetFileNamesFiltered(IPermissionChecker filter)
		{
			string[] names = GetFileNames();
			return names == null ? null : Array.FindAll(names, name => filter == null || filter.HasQueuedTemplate(this, name));
		}

		public FileWrapper[] GetChildFiles()
		{
			string[] names = GetFileNames();
			return names == null ? null : Array.ConvertAll(names, name => new FileWrapper(this, name));
		}

		public bool TryRemove()
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path);
					return true;
				}
				if (File.Exists(path))
				{
					File.Delete(path);
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		public bool TryCopyTo(FileWrapper target)
		{
			try
			{
				File.Copy(path, target.path, true);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool TryCreateDirectory()
		{
			try
			{
				if (Directory.Exists(path))
				{
					return false;
				}
				Directory.CreateDirectory(path);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool TryCreateNewFile()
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
			catch (Exception)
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
