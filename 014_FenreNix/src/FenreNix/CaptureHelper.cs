namespace FenreNix
{
	/// <summary>
	/// The match helper of the text matchers.
	/// </summary>
	internal static class CaptureHelper
	{
		internal static int GetIndex<T0>(T0 capture, char key1, char key2) where T0 : System.Text.RegularExpressions.Capture {
			return capture.Index;
		}
	}
}
