using System.IO;

namespace FenreNix
{
	/// <summary>
	/// The text, path and stream helpers that this part's codecs and archives call.
	/// </summary>
	internal static class MessageFormat
	{
		internal static string x<T0, T1>(T0 first, T1 second, char key1, char key2) {
			return string.Concat(first, second);
		}

		internal static string Concat<T0, T1>(T0 first, T1 second, char key1, char key2) {
			return string.Concat(first, second);
		}

		internal static bool CanSeek<T0>(T0 stream, int key1, char key2) where T0 : Stream {
			return stream.CanSeek;
		}

		internal static string Join<T0, T1>(T0 folder, T1 name, char key1, char key2) where T0 : class where T1 : class {
			return Path.Combine((string) (object) folder, (string) (object) name);
		}

		/// <summary>
		/// Lets the window handle its pending messages while a call waits.
		/// </summary>
		internal static void N(int key1, char key2) {
			System.Windows.Forms.Application.DoEvents();
		}
	}
}
