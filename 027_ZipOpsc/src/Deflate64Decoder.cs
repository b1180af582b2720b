using System.IO;
using System.Security.Cryptography;

namespace ZipOpsc
{
	/// <summary>Helpers the ZipOpsc classes call with two extra key arguments they do not use.</summary>
	internal sealed class Deflate64Decoder
	{
		internal static int ReadStreamByte<T0>(T0 stream, int key1, int key2) where T0 : Stream
		{
			return stream.ReadByte();
		}

		internal static byte[] F<T0>(T0 algorithm, byte[] data, char key1, char key2) where T0 : HashAlgorithm
		{
			return algorithm.ComputeHash(data);
		}
	}
}
