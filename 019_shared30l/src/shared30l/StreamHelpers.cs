/*
 * Derives from KeyedDigestContent and adds static forwarders to Monitor.Enter, Stream.Read,
 * Type.GetProperty, Socket.Blocking and MemoryStream.ToArray. Each forwarder waits for key XOR
 * check to match its constant.
 */
using System;
using System.IO;

namespace shared30l
{
	internal sealed class StreamHelpers : KeyedDigestContent
	{
		public StreamHelpers() : base()
		{
		}

		/// <summary>
		/// Monitor.Enter takes the lock without releasing it, so the same thread must later call
		/// Monitor.Exit on the same object.
		/// </summary>
		internal static void LockObject(object target, int key, int check)
		{
			while ((check ^ key) != 1)
			{
			}
			System.Threading.Monitor.Enter(target);
		}

		/// <summary>
		/// Stream.Read may return fewer than count bytes, and 0 at end of stream, so a caller that
		/// needs exactly count bytes has to repeat the call.
		/// </summary>
		internal static int ReadStream(System.IO.Stream stream, byte[] buffer, int offset, int count, int key, int check)
		{
			while ((check ^ key) != 1)
			{
			}
			return stream.Read(buffer, offset, count);
		}

		internal static System.Reflection.PropertyInfo FindProperty(System.Type type, string name, int key, int check)
		{
			while ((check ^ key) != 1)
			{
			}
			return type.GetProperty(name);
		}

		internal static bool IsBlocking(System.Net.Sockets.Socket socket, int key, int check)
		{
			while ((check ^ key) != 53)
			{
			}
			return socket.Blocking;
		}

		internal static byte[] ToByteArray(System.IO.MemoryStream stream, int key, int check)
		{
			while ((check ^ key) != 64)
			{
			}
			// ToArray copies only the data written, not the whole internal buffer.
			return stream.ToArray();
		}
	}
}
