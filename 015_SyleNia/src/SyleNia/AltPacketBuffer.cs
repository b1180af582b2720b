/*
 * Supplies a PacketBuffer whose integer reads and writes go through a ControlCodec instead of the
 * base SocketCodec. It also carries static helpers that forward to an installer run, float parsing
 * and buffer decryption with a security handle.
 */
namespace SyleNia
{
	internal sealed class AltPacketBuffer : PacketBuffer
	{
		internal static void RunInstall(string[] args, short check, int seed)
		{
			System.Configuration.Install.ManagedInstallerClass.InstallHelper(args);
		}

		internal static float ParseFloat<T0>(T0 value, int check, int seed) where T0 : class
		{
			// The value is cast to string, so any other class type throws InvalidCastException.
			// Parsing follows the current culture.
			return float.Parse((string)(object)value);
		}

		internal static int DecryptPayload<T0>(nsoftware.Sys.Internal.Public.SecBuffer[] buffers, T0 handle, byte[] data, int offset, int count, short check, char seed) where T0 : nsoftware.Sys.Internal.Public.SecHandle
		{
			return nsoftware.Sys.Internal.Public.SSLSockFilter.DecryptData(buffers, handle, data, offset, count);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct PendingItem
		{
			internal bool IsSet;
			internal Adler32Checksum Payload;
		}

		internal AltPacketBuffer()
		{
		}
		internal AltPacketBuffer(byte[] data, int offset, int count) : this() {
			SetSegment(data, offset, count);
		}
		internal AltPacketBuffer(byte[] data) : this(data, 0, data.Length) {
		}
		internal AltPacketBuffer(int size) : this(new byte[size])
		{
		}

		/// <summary>
		/// This is called from the base constructor before any AltPacketBuffer constructor body
		/// runs, so it must not rely on instance state.
		/// </summary>
		protected internal override ByteCodec CreateCodec()
		{
			object codec;
			codec = new ControlCodec();
			return (ByteCodec)codec;
		}

		static AltPacketBuffer()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
