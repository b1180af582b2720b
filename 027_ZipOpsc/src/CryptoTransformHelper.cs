using System.Security.Cryptography;

namespace ZipOpsc
{
	/// <summary>The hash update helper the ZipOpsc classes call with two extra key arguments they do not use.</summary>
	internal sealed class CryptoTransformHelper
	{
		internal static void s<T0>(T0 algorithm, byte[] input, int offset, int count, byte[] output, int outputOffset, int key1, int key2) where T0 : HashAlgorithm
		{
			algorithm.TransformBlock(input, offset, count, output, outputOffset);
		}
	}
}
