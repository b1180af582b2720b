namespace QuadeRix
{
	/// <summary>
	/// The unmanaged size of a structure, by which the key blob readers move past each header.
	/// </summary>
	internal static class lRJ
	{
		internal static int o<T0>(T0 structure, char key1, int key2)
		{
			return System.Runtime.InteropServices.Marshal.SizeOf(structure);
		}
	}
}
