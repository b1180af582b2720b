/*
 * Holds proxy connection values as plain public string fields with no checks or defaults, plus a
 * static helper that sets one boolean socket option and ignores its two integer keys.
 */
using System.Net.Sockets;

namespace MelmeTro.FeedOps {
   public class HttpProxySettings {
		public string server;
		public string port;
		public string user;
		public string password;
		public string type;
		public string auto;
		public string auth;
		public string ssl;

		internal static void ApplySocketOption(Socket socket, SocketOptionLevel level, SocketOptionName name, bool value, int key1, int key2) {
			socket.SetSocketOption(level, name, value);
		}
	}
}
