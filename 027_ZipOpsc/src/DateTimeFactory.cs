using System;
using System.IO;

namespace ZipOpsc
{
	/// <summary>Helpers the ZipOpsc classes call with two extra key arguments they do not use.</summary>
	internal sealed class DateTimeFactory
	{
		internal static DateTime l(char key1, int key2)
		{
			return DateTime.Now;
		}

		internal static void WriteStreamByte<T0>(T0 stream, byte value, char key1, char key2) where T0 : Stream
		{
			stream.WriteByte(value);
		}
	}
}
