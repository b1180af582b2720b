using System;

namespace App.Operations
{
	/// <summary>
	/// Class that allows file/path manipulation.
	/// </summary>
	internal class FileEntry
	{
		/// <summary>
		/// Holds this entry's reference to an internal file representation.
		/// </summary>
		private System.IO.FileInfo file;

		/// <summary>
		/// Holds the filename provided in the Constructor.
		/// </summary>
		private string originalPath;

		/// <summary>
		/// Stores the exception to throw if there is no file and
		/// its full path is requested.
		/// </summary>
		private System.IO.FileNotFoundException notFoundException = null;
		
		/// <summary>
		/// Initializes this instance given one path.
		/// </summary>
		/// <param name="path">The path of the file or folder.</param>
		internal FileEntry(string path)
		{
			originalPath = path;
			
			if (path.Equals(""))
			{
				file = null;
			}
			else
			{
				try 
				{
					file = new System.IO.FileInfo(path);
				}
				catch(System.Exception)
				{
					file = null;
				}
			}
			this.notFoundException = new System.IO.FileNotFoundException("File " + path + " not found.");
		}
		

		/// <summary>
		/// Initializes this instance given two paths.
		/// </summary>
		/// <param name="parent">Usually the parent path.</param>
		/// <param name="child">The "child" path. Appended to end of first argument.</param>
		internal FileEntry(string parent, string child) 
			: this (CombinePaths(parent, child))
		{}
		
		private static string CombinePaths(string parent, string child)
		{			
			string combined;			
			if (parent.Equals("") && child.Equals(""))
				combined = "";
			else
				combined = System.IO.Path.Combine(parent, child);
				
			return combined;
		}
		/// <summary>
		/// Returns the directory this file is in, or
		/// an empty string if there is no file.
		/// </summary>
		/// <returns></returns>
		internal string GetDirectory()
		{
			string directory = file == null ? "" : file.DirectoryName;
			return directory;
		}

		/// <summary>
		/// Returns this file's name.
		/// </summary>
		/// <returns>The string that represents this file's name.</returns>
		internal string GetName()
		{
			string name;
			if (file == null)
			{
				name = "";
			}
			else
			{
			    name = file.Name;
			}
			return name;
		}
		
		/// <summary>
		/// Returns a boolean indicating whether this file exists or not.
		/// </summary>
		/// <returns></returns>

		internal bool Exists()
		{
			bool exists;
			if (file == null)
			{
				exists = false;
			}
			else
			{
				exists = file.Exists || this.IsDirectory();
			}
			return exists;
		}
		
		/// <summary>
		/// Attempts to delete this file. May fail.
		/// </summary>
		/// <returns>Wether the deletion was successful or not.</returns>
		internal bool Delete()
		{
			bool deleted;

			try
			{
				if (this.IsDirectory())
				{
					// It is a folder.
					System.IO.Directory.Delete(file.FullName);
				}
				else
				{
					file.Delete();
				}

				deleted = true;
			}
			catch(System.Exception)
			{
				deleted = false;
			}			
			return deleted;			
		}
		
		/// <summary>
		/// Returns (actual) file length, in bytes.
		/// </summary>
		/// <remarks>
		/// <para>If this file is a folder or cannot be read, 0 is returned.</para>
		/// </remarks>		
		[System.Runtime.CompilerServices.SpecialName]
		internal long Size()
		{
			try 
			{
				return file.Length;
			}
			catch(System.Exception) 
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns the time that this file was last modified.
		/// </summary>
		internal long GetLastWriteUnixMillis()
		{						
			long millis = UnixTimeConverter.ToUtcUnixMillis(file.LastWriteTime.Ticks);
			return millis;
		}
		

		/// <summary>
		/// The system dependent path delimiter, as a string.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public static string DirectorySeparatorString()
		{
			string separator = String.Concat( System.IO.Path.DirectorySeparatorChar);
			return separator;
		}

		/// <summary>
		/// Renames file <i>denoted by this file</i>
		/// to location denoted by <i>given file</i>.
		/// </summary>
		/// <param name="target">File denoting new location</param>
		internal bool MoveTo(FileEntry target)
		{
			bool moved;
			try
			{
				file.MoveTo(target.GetFullPath());
				moved = true;
			}
			catch(System.Exception)
			{
				moved = false;
			}
			return moved;
		}
		
		/// <summary>
		/// Gets the full path to the denoted file
		/// </summary>
		/// <returns>Full path</returns>
		internal string GetFullPath()
		{
			string fullPath;

			if (file == null)
			{
				throw notFoundException;
			}
			
			fullPath = (file.FullName);

			return fullPath;
		}

		/// <summary>
		/// Returns path of the file as constructed thorugh the use of the 
		/// Constructor.
		/// </summary>
		/// <returns>The file's path</returns>
		internal string GetDisplayPath()
		{
			string displayPath;
			if (file != null)
				displayPath = (file.FullName);
			else
				displayPath = originalPath;
			
			return displayPath;
		}

		/// <summary>
		/// Returns wether file is a directory
		/// </summary>
		/// <returns>True if is a folder</returns>
		internal bool IsDirectory()
		{
			bool isDirectory;
			if (file == null)
			{
				isDirectory = false;
			}
			else
			{
				isDirectory = System.IO.Directory.Exists(file.FullName);
			}
				
			return isDirectory;
		}
		
		/// <summary>
		/// Returns whether this denotes an existing file. Default return value for a null file
		/// is false.
		/// </summary>
		/// <returns>True if is a file.</returns>
		internal bool IsFile()
		{
			bool isFile;
			if (file == null)
			{
				isFile = false;
			}
			else
			{
				isFile = System.IO.File.Exists(file.FullName);				
			}
			return isFile;
		}

		/// <summary>
		/// Creates a folder based on this instances file path.
		/// </summary>
		/// <returns>True if the folder was created.</returns>
		internal bool CreateDirectory()
		{
			bool created;
			try
			{
				System.IO.Directory.CreateDirectory(System.IO.Path.GetFullPath( file.FullName));
				created = true;
			}
			catch(System.Exception)
			{
				created = false;
			}
			return created;
		}
		
		/// <summary>
		/// If this File denotes a folder, returns
		/// the names of all the files and subfolders in that folder.
		/// This operation is not recursive!
		/// </summary>
		/// <returns>The names of the entries that are contained in the given folder.</returns>
		internal string[] ListEntryNames() 
		{
			
			string[] entries;
		
			try
			{
				entries = System.IO.Directory.GetFileSystemEntries(file.FullName);
			
				string[] names = new string[entries.Length];
				for (int index = 0; index < names.Length; index++)
				{
					names[index] = StringHelper.sj(entries[index]);
					
					int slash = names[index].LastIndexOf('/');
					names[index] = names[index].Substring(slash + 1);
					int backslash  = names[index].LastIndexOf('\\');
					names[index] = names[index].Substring(backslash + 1);
				}
				return names;
			}
			catch(System.Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Uses a file acceptor to return the files in this folder.
		/// </summary>
		/// <param name="filter">The acceptor to attempt an acceptance on.</param>
		/// <returns>A list of Files in this folder.</returns>
		internal string[] ListFilteredNames(IItemFilter filter)
		{
			string[] entries;
			
			try
			{
				entries = System.IO.Directory.GetFileSystemEntries(file.FullName);
				
				System.Collections.ArrayList accepted = new System.Collections.ArrayList();
			
				for (int index = 0; index < entries.Length; index++)
				{
					string name = StringHelper.sj(entries[index]);
					int slash = name.LastIndexOf('/');
					name = name.Substring(slash + 1);
					int backslash  = name.LastIndexOf('\\');
					name = name.Substring(backslash + 1);
					if (filter.X(this, name))
						accepted.Add(name);				
				}
			
				// Need to convert to an actual array.
				string[] names = new String[accepted.Count];
				for (int index = 0; index < names.Length; index++)
				{
					names[index] = (string)accepted[index];
				}
			
				return names;
			}
			catch(System.Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// The system dependent directory separator character.
		/// </summary>
		/// <returns></returns>
		[System.Runtime.CompilerServices.SpecialName]
		internal static char DirectorySeparatorChar()
		{
			char separator = System.IO.Path.DirectorySeparatorChar;	// Need a character for tokenizing.
			return separator;
		}


		/// <summary>
		/// Opens a file stream.
		/// </summary>
		/// <param name="path">The path of the file.</param>
		/// <param name="mode">The file mode.</param>
		/// <param name="access">The file access.</param>
		/// <param name="share">The file share.</param>
		/// <returns>The opened stream.</returns>
		internal static System.IO.Stream OpenStream(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share)
		{
			System.IO.Stream stream = new System.IO.FileStream(path, mode, access, share);
			return stream;
		}
	}
}
