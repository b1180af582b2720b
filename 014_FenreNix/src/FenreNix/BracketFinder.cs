using System.Text.RegularExpressions;

namespace FenreNix
{
	/// <summary>
	/// The search helpers that the path and header parsers call.
	/// </summary>
	internal static class BracketFinder
	{
		internal static int v<T0>(T0 text, char value, int startIndex, int key1, char key2) where T0 : class {
			return ((string) (object) text).IndexOf(value, startIndex);
		}

		internal static int GetLength<T0>(T0 capture, char key1, int key2) where T0 : Capture {
			return capture.Length;
		}
	}
}
