using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using MelmeTro.SftpconnectorOps;

namespace SFTPConnector10U
{
	/// <summary>
	/// A helper class allowing easy management file system objects. 
	/// </summary>
	internal sealed class RemoteFile
	{

		#region Private Members

		/// <summary>
		/// This file as a System.IO FileSystemInfo object.
		/// </summary>
		private FileSystemInfo _file;
		private string m_strPath;

		/// <summary>
		/// An exception to throw on nulls.
		/// </summary>
		private FileNotFoundException _fileNotFound;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs and initializes a new instance of the File class for the specified path.
		/// </summary>
		internal RemoteFile(string path)
		{
			// The exception is built once here so GetFullPath can throw it later when no FileInfo
			// could be made.
			this._fileNotFound = new FileNotFoundException("File " + path + " not found.");

			this.m_strPath = path;

			// An empty path leaves _file null, so Exists, IsDirectory and IsValidPath return false
			// and GetName returns "".
			if (path == "")
			{
				_file = null;
			}
			else
			{
				// Any path FileInfo rejects is swallowed, leaving _file null in place of a
				// constructor exception.
				try
				{
					_file = new FileInfo(path);
				}
				catch(Exception)
				{
					_file = null;
				}
			}
		}

		

		/// <summary>
		/// Constructs and initializes a new instance of the FileInfo class for the specified directory/file combination.
		/// </summary>
		internal RemoteFile (string dir, string file)
			: this( Combine(dir,file) )
		{
		}

		private static string Combine(string dir, string file)
		{
			// Two empty parts keep the empty-path meaning instead of going through Path.Combine.
			return (dir == "" && file == "") ? "" : Path.Combine(dir, file);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the name of the file or directory.
		/// </summary>
		/// <remarks>
		/// Unlike the FullName property, this file name only returns the name of the file or directory, not the entire path.  For example, for the path "C:\MyTest\test.txt" this would return "test.txt"
		/// </remarks>
		internal string GetName()
		{
			return (_file == null) ? "" : GetEntryName(_file, 175, 'é');
		}

		/// <summary>
		/// Determines if the object exists.
		/// </summary>
		internal bool Exists()
		{
			// A directory path wrapped in FileInfo reports Exists as false, so directories are
			// checked separately.
			return (_file == null) ? false : (_file.Exists || IsDirectory());
		}

		/// <summary>
		/// Deletes the object, if it exists.
		/// </summary>
		internal bool TryCreate()
		{
			// Despite its name this deletes the object; any failure, including a missing or
			// non-empty directory, gives false.
			try
			{			
				if (IsDirectory())
				{
					// Directory.Delete without the recursive flag fails on a non-empty directory,
					// which lands in the catch.
					Directory.Delete(_file.FullName);
				}
				else
				{
					_file.Delete();
				}
				
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the length of a file. (Read-only)
		/// </summary>
		internal long Size()
		{
			// A directory (the cast fails), a missing file or a null _file all yield 0 rather than
			// throwing.
			try
			{
				return ((FileInfo)_file).Length;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Creates a file object for a temporary file name, inside the given directory where one is given.
		/// </summary>
		internal static RemoteFile FromPath(string file)
		{
			string path;
			if (VerifyCert.IsEmptyOrMissing(file, 211, 'û'))
			{
				path = SftpConnection.GetTempFileOrMachine('\u0380', 1000);
			}
			else
			{
				path = Path.Combine(file, As2profileDeletePartner.CreateTempName(19, '\u001E'));
			}
			return new RemoteFile(path);
		}

		/// <summary>
		/// Returns the directory separator as a string.
		/// </summary>
		public static string SeparatorText()
		{
			return "" + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Returns the directory separator character.
		/// </summary>
		internal static char SeparatorChar()
		{
			return Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Creates the file if it does not exist yet.
		/// </summary>
		internal bool TryCreateFile()
		{
			// This dereferences _file with no null check, so an empty or invalid path throws here.
			if (this._file.Exists)
			{
				return false;
			}
			
			try
			{
				// FileMode.CreateNew makes the existence check and the creation a single step, so
				// a file made meanwhile raises IOException.
				System.IO.Stream stream = new System.IO.FileStream(this._file.FullName, System.IO.FileMode.CreateNew);
				stream.Close();
			}
			catch (System.IO.IOException)
			{
				// After an IOException the cached state is refreshed; a file created concurrently
				// counts as "already exists" (false), any other I/O failure is rethrown.
				this._file.Refresh();

				if (this._file.Exists)
				{
					return false;
				}
				throw;
			}

			return true;
		}

		internal static System.IO.Stream OpenStream(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share)
		{
			System.IO.Stream stream = new System.IO.FileStream(path, mode, access, share);
			return stream;
		}

		/// <summary>
		/// Copies the file to the path of the given file without overwriting; returns false if that fails.
		/// </summary>
		internal bool TryCopyTo(RemoteFile file)
		{
			// CopyTo without the overwrite flag fails if the target exists, and that failure
			// becomes false.
			try
			{
				((FileInfo)this._file).CopyTo(file.GetFullPath());
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the full path of the directory or file.
		/// </summary>
		internal string GetFullPath()
		{
			if (this._file == null)
				throw this._fileNotFound;

            return _file.FullName;
		}

		internal string GetPath()
		{
			// Unlike GetFullPath this never throws; with no FileInfo it returns the path as given.
			return this._file == null ? this.m_strPath : this._file.FullName;
		}

		internal static string GetEntryName<T0>(T0 fileInfo, int code, char mark) where T0 : FileSystemInfo
		{
			return fileInfo.Name;
		}

		internal static string GetSerialNumber<T0>(T0 certificate, char code, char mark) where T0 : X509Certificate2
		{
			return certificate.SerialNumber;
		}

		/// <summary>
		/// Indicates if the path names a directory.
		/// </summary>
		internal bool IsDirectory()
		{
			if (this._file == null)
			{
				return false;
			}

		    return VerifyCert.IsEmptyOrMissing(_file.FullName, 955, 'Β');
		}

		internal bool IsValidPath()
		{
			return this._file == null ? false : NetworkNode.d(m_strPath, 623, 617);
		}

		/// <summary>
		/// Creates the directories along the path.
		/// </summary>
		internal bool CreateDirectories()
		{
			// Any failure, including a null _file, is reported as false.
			try
			{
				String fullName = this._file.FullName;
				
				if (NetworkNode.d(fullName, 968, 975))
				{
					DirectoryHelper.CreateDirectory(nsoftware.Sys.Internal.Public.NetworkParameters.L(fullName, 441, 457), 542, 555);
				}
				else
				{
					// Path.GetFullPath resolves a relative path against the current directory
					// before creating it.
					Directory.CreateDirectory(Path.GetFullPath(fullName));
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns an array full of strings that have a list of all the files and directories in a folder.
		/// </summary>
		internal string[] GetNames()
		{
			// Any failure returns null, not an empty array, so callers must check for null.
			try
			{
                System.Array array = SubjectAltNameList.ListEntries(_file.FullName, 879, 770);
				
				String[] strArray = new String[array.Length];
				// Each entry is reduced to its last segment after both '/' and '\\', so separators
				// of either style are stripped.
				for (int i = 0; i < strArray.Length; i++)
				{
					strArray[i] = PemCodec.NullToEmptyString(((String[]) array)[i]);
                    int lastIndexOf = CharFinder.v(strArray[i], '/', 663, 668);
                    strArray[i] = ConfigEntry.g(strArray[i], lastIndexOf + 1, '̛', '͖');
                    int lastIndexOf2 = CharFinder.v(strArray[i], '\\', 722, 729);
                    strArray[i] = ConfigEntry.g(strArray[i], lastIndexOf2 + 1, '\u007F', '2');
				}
				return strArray;
			}
			catch (Exception)
			{
				return null;
			}
		}

		#endregion
	}
}
