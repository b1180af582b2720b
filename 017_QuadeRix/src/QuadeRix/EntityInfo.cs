namespace QuadeRix
{
	/// <summary>
	/// File helper that the engine calls with two unused key arguments.
	/// </summary>
	internal static class EntityInfo
	{
		internal static void CopyFile<T0, T1>(T0 source, T1 destination, char key1, int key2) where T0 : class where T1 : class
		{
			System.IO.File.Copy(source as string, destination as string);
		}
	}
}
