using System;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// [rss:attr | div([value])], the divide formatter under its short name; also holds the text
	/// comparison that Formattersu.EncodingHelper calls.
	/// </summary>
	public class div : divide
	{
		internal static int V<T0, T1>(T0 first, T1 second, StringComparison comparison, int key, int check) where T0 : class where T1 : class
		{
			return string.Compare((string)(object)first, (string)(object)second, comparison);
		}
	}
}
