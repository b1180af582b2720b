using System;
using System.IO;

namespace FormulaEngine
{

	
	/// <summary> An InputStream which reads from a file.
	/// 
	/// </summary>
	internal sealed class FileReadStream:StreamWrapper2
	{
		/// <summary> 
		/// 
		/// </summary>
		/// <param name="path">The file to draw from.
		/// </param>
		internal FileReadStream(System.String path):base()
		{
			try
			{
				// ReadWrite sharing lets other handles still write the file while it is read.
				this.BaseStream = FileHandle.OpenStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, 
                    FileShare.ReadWrite);
			}
			catch (System.IO.IOException)
			{
				// IOException passes through as-is; any other failure is wrapped in an IOException
				// below.
				throw ;
			}
			catch (System.Exception e)
			{
				throw new System.IO.IOException(e.Message, e);
			}
		}
	}
}
