namespace ZipOpsc
{
	/// <summary>The text conversions that TextBuilder, the key classes and the operations call with extra key arguments they do not use.</summary>
	internal sealed class BuilderHelper
	{
		internal static string ConvertToString<T0>(T0 value, int key1, int key2) where T0 : class
		{
			return value.ToString();
		}

		internal static string A<T0>(T0 value, int key1, int key2) where T0 : class
		{
			return value.ToString();
		}

		internal static string b(uint value, int radix, int key1, int key2)
		{
			return System.Convert.ToString((long)value, radix);
		}
	}
}
