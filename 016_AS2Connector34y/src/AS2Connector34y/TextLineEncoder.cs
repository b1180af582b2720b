using System.IO;

namespace AS2Connector34y
{
	internal sealed class TextLineEncoder : CipherBase
	{
		public TextLineEncoder()
		{
		}

		internal static string ReadTextLine<T0>(T0 reader, short key, short salt) where T0 : System.IO.TextReader
		{
			return reader.ReadLine();
		}
	}
}
