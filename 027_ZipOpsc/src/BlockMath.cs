using System.Text;

namespace ZipOpsc
{
	/// <summary>Small helpers the ZipOpsc classes call with two extra key arguments they do not use.</summary>
	internal sealed class BlockMath
	{
		internal static int Min(int first, int second, char key1, char key2)
		{
			return System.Math.Min(first, second);
		}

		internal static int U(int first, int second, char key1, char key2)
		{
			return System.Math.Min(first, second);
		}

		internal static string Concat(string[] parts, int key1, char key2)
		{
			return string.Concat(parts);
		}

		internal static string K(string[] parts, int key1, char key2)
		{
			return string.Concat(parts);
		}

		internal static byte[] J<T0, T1>(T0 source, T1 target, byte[] data, int offset, int count, char key1, int key2) where T0 : Encoding where T1 : Encoding
		{
			return Encoding.Convert(source, target, data, offset, count);
		}
	}
}
