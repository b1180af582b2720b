namespace ZipOpsc
{
	/// <summary>h gives the exception an error wraps (ArchiveException peels ZipException wrappers with it).</summary>
	internal sealed class FileSink
	{
		internal static System.Exception h<T0>(T0 error, int key1, int key2) where T0 : System.Exception
		{
			return error.InnerException;
		}
	}
}
