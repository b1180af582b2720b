/*
 * Holds a flat set of descriptive strings, flags, two Branch and two Tree references, a FormatBase
 * policy, two lists and a byte payload for other code to fill in. Its static helpers are thin
 * wrappers around framework calls.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using nsoftware.Sys.Internal.Public;
using System.Collections;
using System.Text;
using System.Web;

namespace SFTPConnector10U
{
		internal sealed class ProtocolConfig
		{
			public ProtocolConfig()
			{
			}

			public string Name;

			public string Subject;

			public string Issuer;

			public string Thumbprint;

			public string Serial;

			public string Algorithm;

			public string Purpose;

			public string Alias;

			public bool IsValid;

			public bool IsEnabled;

			public bool IsLocked;

			public bool IsTrusted;

			public string Comment;

			public string Url;

			public string Host;

			public string Password;

			public string Token;

			public bool IsHidden;

			public bool IsCached;

			public bool IsSigned;

			public bool IsRevoked;

			public Branch Primary;

			public Branch Secondary;

			public Tree Chain;

			public Tree Store;

			public FormatBase Policy;

			public bool IsDirty;

			public bool IsArchived;

			/// <summary>
			/// Both lists exist from construction, so they are empty rather than null, while
			/// Payload starts null.
			/// </summary>
			public ArrayList Items = new ArrayList();

			public ArrayList Records = new ArrayList();

			public byte[] Payload = null;

			internal static byte[] GetBytes(int value, short key1, int key2)
			{
				// Always yields 4 bytes in machine byte order. For example, 1 gives 01 00 00 00 on
				// a little-endian machine.
				return System.BitConverter.GetBytes(value);
			}

			internal static int IndexOf2<T0, T1>(T1 text, T0 value, int startIndex, short key1, int key2) where T0 : class where T1 : class
			{
				// Both arguments must be strings at runtime. The search compares using the current
				// culture, returns -1 when nothing is found, and throws if startIndex is past the
				// end.
				return ((string)(object)text).IndexOf((string)(object)value, startIndex);
			}

			internal static void SetSocketOption<T0>(T0 socket, System.Net.Sockets.SocketOptionLevel level, System.Net.Sockets.SocketOptionName name, int value, int key1, short key2) where T0 : System.Net.Sockets.Socket
			{
				socket.SetSocketOption(level, name, value);
			}

			internal static string GetFriendlyName<T0>(T0 certificate, int key1, int key2) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2
			{
				return certificate.FriendlyName;
			}
		}
}
