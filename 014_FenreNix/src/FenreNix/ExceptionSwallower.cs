namespace FenreNix
{
	/// <summary>
	/// The file, time and address helpers that this part's files and connections call.
	/// </summary>
	internal static class ExceptionSwallower
	{
		internal static bool y<T0>(T0 path, int key1, int key2) where T0 : class {
			// 110 asks for a folder, 109 for a file.
			return (key1 ^ key2) == 110 ? System.IO.Directory.Exists((string) (object) path) : System.IO.File.Exists((string) (object) path);
		}

		internal static void w<T0>(T0 info, System.DateTime time, char key1, char key2) where T0 : System.IO.FileSystemInfo {
			info.LastWriteTime = time;
		}

		internal static bool IsValidAddress<T0>(T0 address, int key1, int key2) where T0 : class {
			System.Net.IPAddress parsed;
			return System.Net.IPAddress.TryParse((string) (object) address, out parsed);
		}

		/// <summary>
		/// Resolves a host name; ConnectionBase calls it with "" once, to load the resolver.
		/// </summary>
		internal static System.Net.IPAddress[] Invoke<T0>(T0 host, char key1, char key2) where T0 : class {
			return System.Net.Dns.GetHostAddresses((string) (object) host);
		}
	}
}
