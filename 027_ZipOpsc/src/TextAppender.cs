using System.Text;

namespace ZipOpsc
{
	/// <summary>The append helper TextBuilder calls with two extra key arguments it does not use.</summary>
	internal sealed class TextAppender
	{
		internal static void AppendText<T0>(T0 builder, char[] chars, int key1, int key2) where T0 : class
		{
			((StringBuilder)(object)builder).Append(chars);
		}
	}
}
