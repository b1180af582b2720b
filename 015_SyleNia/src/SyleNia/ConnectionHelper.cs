using System;
using System.Net;
using System.Net.Sockets;

namespace SyleNia
{
	internal sealed class ConnectionHelper : BinaryValue
	{
		public ConnectionHelper()
		{
		}

		static ConnectionHelper()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static bool IsSeparator(char value, char key1, short key2)
		{
			if ((key1 ^ key2) == 92)
			{
				return char.IsWhiteSpace(value);
			}
			return true;
		}

		internal static void ConnectSocket<T0, T1>(T0 socket, T1 endPoint, int key1, int key2) where T0 : Socket where T1 : EndPoint
		{
			if ((key2 ^ key1) == 11)
			{
				socket.Connect((EndPoint)endPoint);
			}
		}
	}
}
