/*
 * Forwards to KeySizes.MinSize and Socket.SetSocketOption, ignoring the two int arguments, and
 * passes both constructor arguments to the HttpRequestClient base.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
namespace shared30l
{
	internal sealed class SocketHelper : HttpRequestClient
	{
		internal static int GetMinimumKeySize(KeySizes keySizes, int tokenA, int tokenB)
		{
			return keySizes.MinSize;
		}
		internal static void ApplySocketOption(Socket socket, SocketOptionLevel level, SocketOptionName optionName, object optionValue, int tokenA, int tokenB)
		{
			socket.SetSocketOption(level, optionName, optionValue);
		}
		public SocketHelper(object first, object second) : base(first, second)
		{
		}
	}
}
