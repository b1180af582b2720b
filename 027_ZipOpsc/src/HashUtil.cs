namespace ZipOpsc
{
	/// <summary>The hash helper Utilities calls with two extra key arguments it does not use.</summary>
	internal sealed class HashUtil
	{
		internal static int l<T0>(T0 value, int key1, int key2) where T0 : class
		{
			return value.GetHashCode();
		}
	}
}
