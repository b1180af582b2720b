/*
 * Thin wrappers over ByteConverter's named-encoding routines. A null encoding name encodes as
 * UTF-8, while decoding without a name falls back to ByteConverter.DefaultCharset.
 */
namespace EltaFen
{
	internal sealed class TextCodec
	{
		public static byte[] GetBytesDefault(string text)
		{
			return ByteConverter.EncodeWithEncoding(text, null);
		}

		public static byte[] GetBytesWithEncoding(string text, string encoding)
		{
			return ByteConverter.EncodeWithEncoding(text, encoding);
		}

		public static string GetStringWithEncoding(byte[] data, string encoding)
		{
			return ByteConverter.DecodeNamed(data, encoding);
		}

		public TextCodec()
		{
		}
	}

}
