using System;
using System.IO;

namespace FormulaEngine
{

	/// <summary> An OutputStream which writes to a file.
	/// 
	/// </summary>
	internal sealed class FileWriteStream:StreamWrapper2
	{
		/// <summary> Construct an output stream which overwrites the given file
		/// with the default share privileges.
		/// </summary>
		internal FileWriteStream(FileHandle file):this(file.FullName(), false)
		{
		}
		
		/// <summary> Construct an output stream which overwrites the given file
		/// with the default share privileges.
		/// </summary>
		internal FileWriteStream(System.String path):this(path, false)
		{
		}
		
		/// <summary> Create an output stream which overwrites (if append == false) or 
		/// appends to (if append == true) the file with
		/// the default share mode NONE.
		/// </summary>
		internal FileWriteStream(System.String path, bool append):this(path, append, System.IO.FileShare.None)
		{
		}
		
		/// <summary> Create an output stream which overwrites or appends to the file with
		/// the specified share privileges.
		/// 
		/// </summary>
		internal FileWriteStream(System.String path, bool append, System.IO.FileShare share):base()
		{
			try
			{
				// Create truncates an existing file; Append only writes at the end of the file.
				this.BaseStream = FileHandle.OpenStream(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Create, System.IO.FileAccess.Write, share);
			}
			catch (System.Exception e)
			{
				throw new System.IO.IOException(e.Message, e);
			}
		}
	}
}
