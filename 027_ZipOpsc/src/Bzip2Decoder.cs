namespace ZipOpsc
{
	/// <summary>The text length helpers the ZipOpsc classes call with two extra key arguments they do not use.</summary>
	internal sealed class Bzip2Decoder
	{
		internal static int l<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Length;
		}

		internal static int GetTextLength<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Length;
		}
	}
}
