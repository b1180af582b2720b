namespace ZipOpsc
{
	/// <summary>The minimum helper DeflateCompressor calls with two extra key arguments it does not use.</summary>
	internal sealed class MathUtil
	{
		internal static int U(int first, int second, char key1, char key2)
		{
			return System.Math.Min(first, second);
		}
	}
}
