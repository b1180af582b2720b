using System.Text;

namespace ZipOpsc
{
	/// <summary>The remove helper TextBuilder calls with two extra key arguments it does not use.</summary>
	internal sealed class TextRemover
	{
		internal static void Remove<T0>(T0 builder, int start, int count, char key1, char key2) where T0 : class
		{
			((StringBuilder)(object)builder).Remove(start, count);
		}
	}
}
