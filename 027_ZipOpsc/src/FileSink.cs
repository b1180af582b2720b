namespace ZipOpsc
{
	/// <summary>h gives the exception an error wraps (ArchiveException peels ZipException wrappers with it); Invoke calls a method found by reflection.</summary>
	internal sealed class FileSink
	{
		internal static object Invoke<T0, T1>(T0 method, T1 target, object[] args, int key1, int key2) where T0 : System.Reflection.MethodBase where T1 : class
		{
			return method.Invoke(target, args);
		}

		internal static System.Exception h<T0>(T0 error, int key1, int key2) where T0 : System.Exception
		{
			return error.InnerException;
		}
	}
}
