using System;
using System.IO;

namespace FormulaEngine
{
	/// <summary> This class represents a "file system".
	/// </summary>
	internal sealed class FileHandle
	{
		private System.IO.FileInfo fileInfo;
		private System.String originalPath;
		private System.IO.FileNotFoundException notFoundException = null;

		internal FileHandle(System.String path) 
		{
			// Kept so PathOrOriginal still has a value when the path is empty or FileInfo rejected
			// it.
			originalPath = path;
			if (path.Equals(""))
			{
				fileInfo = null;
			}
			else
			{
				// An invalid path leaves fileInfo null instead of throwing; later calls that need
				// it then throw or report failure.
				try
				{
					fileInfo = new System.IO.FileInfo(path);
				}
				catch (System.Exception)
				{
					fileInfo = null;
				}
			}
			// Built once here and rethrown by FullName whenever fileInfo is null.
			this.notFoundException = new System.IO.FileNotFoundException("File " + path + " not found.");
		}
		
		/// <summary>* Test whether or not the file exists. An empty path never exists.
		/// </summary>
		internal bool Exists()
		{
			// FileInfo.Exists is false for directories, so directories are checked separately.
			return fileInfo != null && (fileInfo.Exists || this.IsDirectory());
		}
		
		/// <summary>* Deletes the file or directory. *</summary>
		/// <remarks> A directory is deleted only by itself, without the children inside.
		/// </remarks>
		internal bool Delete()
		{
			try
			{
				if (this.IsDirectory())
				{
					// Directory.Delete without the recursive flag fails on a non-empty directory,
					// and that failure returns false.
					System.IO.Directory.Delete(fileInfo.FullName);
				}
				else
				{
					fileInfo.Delete();
				}
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}
		
		/// <summary>* Returns the length of the file, in bytes. *</summary>
		internal long Length()
		{
			try
			{
				// A missing file or null fileInfo makes Length report 0 rather than throw.
				return fileInfo.Length;
			}
			catch (System.Exception)
			{
				return 0;
			}
		}
		
		/// <summary>* Returns the time that the file was last modified. *</summary>
		internal long LastModifiedMillis()
		{
			// Throws when the path was empty or invalid, since fileInfo is then null.
			long millis = UnixTime.ToUnixMillis(fileInfo.LastWriteTime.Ticks);
			return millis;
		}

		/// <summary>* Sets the time that the file was last modified.  *</summary>
		/// <remarks> It should be Unix format of the time milleseconds since January 1, 1970, 00:00:00 GMT	
		/// </remarks> 
		internal bool SetLastModifiedMillis(long millis)
		{
			try
			{
				if (this.IsDirectory())
				{
					System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(fileInfo.FullName);
					directory.LastWriteTime = new System.DateTime(UnixTime.FromUnixMillis(millis));
				}
				else
				{
					fileInfo.LastWriteTime = new System.DateTime(UnixTime.FromUnixMillis(millis));
				}
				return true;
			}
			catch (System.IO.IOException)
			{
				return false;
			}
		}

		/// <summary>* Creates a temporary file in the system's temp folder and returns its path.
		/// </summary>
		private static System.String GetTempFilePath()
		{
            return System.IO.Path.GetTempFileName();
		}
		
		/// <summary>* Create a temporary file in the Temp folder *</summary>
		internal static FileHandle CreateTemp(System.String prefix, System.String suffix)
		{
			// Prefix and suffix are not used; the name comes from GetTempFileName, which also
			// creates the empty file.
			FileHandle handle = new FileHandle(FileHandle.GetTempFilePath());
			return handle;
		}

		/// <summary>*Renames the file or directory *</summary>
		internal bool MoveTo(FileHandle target)
		{
			try
			{
				fileInfo.MoveTo(target.FullName());
			}
			catch (System.Exception)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>* Gets the absolute path of the file or directory. also serves as file opening path.*</summary>
		internal System.String FullName()
		{
			if (fileInfo == null)
			{
				throw this.notFoundException;
			}
			return fileInfo.FullName;
		}
		
		/// <summary>* Returns the absolute path, or the path as originally passed to the constructor. *</summary>
		internal System.String PathOrOriginal()
		{
			return (fileInfo == null) ? originalPath : fileInfo.FullName;
		}
		
		/// <summary>* Determines whether the path names an existing directory. *</summary>	
		internal bool IsDirectory()
		{
			return fileInfo != null && System.IO.Directory.Exists(fileInfo.FullName);
		}
		
		/// <summary>* Creates the parent folder of a file, or the folder itself.*</summary>
		internal bool EnsureParentDirectory()
		{
			try
			{
				// A path with an extension is treated as a file, so its parent folder is created;
				// otherwise the path itself is created as a folder.
				if (System.IO.Path.HasExtension(fileInfo.FullName))
					System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileInfo.FullName));
				else
					System.IO.Directory.CreateDirectory(System.IO.Path.GetFullPath(fileInfo.FullName));
			}
			catch (System.Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>* Returns the system-dependent file-separator char.  *</summary>
		internal static char Separator()
		{
			return System.IO.Path.DirectorySeparatorChar;
		}

		internal static System.IO.Stream OpenStream(System.String path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share)
		{
			System.IO.Stream stream = new System.IO.FileStream(path, mode, access, share);
			return stream;
		}
	}
}
