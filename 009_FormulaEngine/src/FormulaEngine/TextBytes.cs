/*
 * Encodes text with the default encoding by passing no encoding name.
 */
namespace FormulaEngine
{
	internal sealed class TextBytes
	{

		public static byte[] GetBytes(string text)
		{
			byte[] result = TextHelper.GetBytesWithEncoding(text, null);
			return result;
		}
	}
}
