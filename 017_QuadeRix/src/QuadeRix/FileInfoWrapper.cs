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
		public static readonly char o = System.IO.Path.DirectorySeparatorChar;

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
		public static FileInfoWrapper w(string prefix, string suffix)
		{
			string name = System.IO.Path.Combine(System.IO.Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + (suffix ?? ".tmp"));
			File.Create(name).Close();
			return new FileInfoWrapper(name);
		}

		public static FileInfoWrapper CreateTempFile(string prefix, string suffix)
		{
			return w(prefix, suffix);
		}

		public static Stream P(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(path, mode, access, share);
		}

		// Path and name

		public string Rf()
		{
			return path;
		}

		public string GetPath()
		{
			return path;
		}

		public string Path()
		{
			return path;
		}

		public string Rx()
		{
			return System.IO.Path.GetFullPath(path);
		}

		public string GetFullPath()
		{
			return Rx();
		}

		public string GetFullName()
		{
			return Rx();
		}

		public string RealPath()
		{
			return Rx();
		}

		public string Dir()
		{
			return Rx();
		}

		public FileInfoWrapper RR()
		{
			return new FileInfoWrapper(Rx());
		}

		public string RN()
		{
			return System.IO.Path.GetFileName(path.TrimEnd(o));
		}

		public string GetName()
		{
			return RN();
		}

		public string RC()
		{
			return System.IO.Path.GetDirectoryName(Rx());
		}

		public string GetParent()
		{
			return RC();
		}

		public bool fi()
		{
			return System.IO.Path.IsPathRooted(path);
		}

		public bool IsRooted()
		{
			return fi();
		}

		// Tests

		public bool Re()
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		public bool Exists()
		{
			return Re();
		}

		public bool RV()
		{
			return Directory.Exists(path);
		}

		public bool IsDirectory()
		{
			return RV();
		}

		public bool RZ()
		{
			return File.Exists(path);
		}

		public bool IsFile()
		{
			return RZ();
		}

		public long R
		{
			get { return RZ() ? new FileInfo(path).Length : 0L; }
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
		public long Ra()
		{
			return Re() ? UnixTime.ToUnixMillis(File.GetLastWriteTime(path).Ticks) : 0L;
		}

		public long GetLastModified()
		{
			return Ra();
		}

		/// <summary>Sets the last write time from milliseconds since 1970-01-01 UTC; false when there is no such file.</summary>
		public bool y(long millis)
		{
			if (!File.Exists(path) && !Directory.Exists(path))
			{
				return false;
			}
			File.SetLastWriteTime(path, new DateTime(UnixTime.FromUnixMillis(millis)));
			return true;
		}

		// Listing

		public string[] fQ()
		{
			return L(null);
		}

		/// <summary>The names in the folder that the filter accepts (all when it is null), or null when this is no folder.</summary>
		internal string[] L(ICutoffChecker filter)
		{
			if (!RV())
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

		internal string[] List(ICutoffChecker filter)
		{
			return L(filter);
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
				if (Re())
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
		public bool fu()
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

		public bool MakeDirectories()
		{
			return fu();
		}

		public bool Rg()
		{
			if (RV())
			{
				Directory.Delete(path);
				return true;
			}
			if (RZ())
			{
				File.Delete(path);
				return true;
			}
			return false;
		}

		public bool Delete()
		{
			return Rg();
		}

		public bool q(FileInfoWrapper target)
		{
			try
			{
				if (RV())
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

		public bool RenameTo(FileInfoWrapper target)
		{
			return q(target);
		}

		public override string ToString()
		{
			return path;
		}
	}
}
