/*
 * Opens a file read-only as the InnerStream of an EdiStream, letting other handles read and write
 * it meanwhile. An IOException from the open passes through unchanged; any other exception is
 * rethrown as an IOException wrapping the original, so callers only need to handle IOException.
 * The generic helpers cast their arguments to string and call Regex.Matches or File.Open.
 */
using System;
using System.IO;

namespace AS2Connector34y
{
	internal sealed class FileBackedStream : EdiStream
	{
		internal FileBackedStream( SafeFile file ) : this( file.Path() )
		{
		}
		internal FileBackedStream( string path )
		{
			try
			{
				InnerStream = SafeFile.OpenStream( path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite );
			}
			catch(System.IO.IOException)
			{
				throw;
			}
			catch(System.Exception exception)
			{
				throw new System.IO.IOException( FeedItemCallback.GetExceptionMessage( exception, 'Ɩ', 480 ), exception );
			}
		}
		internal static System.Text.RegularExpressions.MatchCollection FindMatches<T0, T1>( T0 input, T1 pattern, System.Text.RegularExpressions.RegexOptions options, int marker1, char marker2)where T0 : class where T1 : class
		{
			return System.Text.RegularExpressions.Regex.Matches( (string)(object)input, (string)(object)pattern, options );
		}
		internal static System.IO.FileStream OpenFile<T0>( T0 path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share, short marker1, char marker2)where T0 : class
		{
			return System.IO.File.Open( (string)(object)path, mode, access, share );
		}
	}
}
