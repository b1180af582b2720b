namespace QuadeRix
{
	internal partial class ProtocolHandler
	{
		/// <summary>The size of a native pointer (4 or 8 bytes).</summary>
		internal static int ReadPointerSize(int key1, int key2)
		{
			return System.IntPtr.Size;
		}

		internal static long SelectLimit(long first, long second, int key1, int key2)
		{
			return System.Math.Min(first, second);
		}
	}
}
