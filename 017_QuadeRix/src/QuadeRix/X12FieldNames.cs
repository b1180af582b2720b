namespace QuadeRix
{
	/// <summary>
	/// File time helper the local file listing calls for an entry's last access time.
	/// </summary>
	internal static class X12FieldNames
	{
		internal static System.DateTime GetLastAccessTime<T0>(T0 info, int key1, int key2) where T0 : System.IO.FileSystemInfo
		{
			return info.LastAccessTime;
		}
	}
}
