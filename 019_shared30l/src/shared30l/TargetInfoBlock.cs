/*
 * Reads one NTLM target information entry from a packet: a 16-bit type, a 16-bit length, then that
 * many data bytes, so consecutive constructions walk the list entry by entry. Type 0 marks the end
 * of the list.
 */
using Packet = FenreNix.PacketBuffer;
using RuntimeInfo = FenreNix.EnvironmentInfo;

namespace shared30l
{
	internal sealed class TargetInfoBlock
	{
		public const int AvEndOfList = 0;
		public const int AvNetbiosComputerName = 1;
		public const int AvNetbiosDomainName = 2;
		public const int AvDnsComputerName = 3;
		public const int AvDnsDomainName = 4;
		public const int AvDnsTreeName = 5;
		public const int AvFlags = 6;
		public const int AvTimestamp = 7;
		public const int AvSingleHost = 8;

		public int ItemType = 0;
		public byte[] ItemData = RuntimeInfo.EmptyBytes;
		
		internal TargetInfoBlock(Packet packet)
        {
			this.ItemType = packet.ReadInt16();
			int length = packet.ReadInt16();
			ItemData = packet.ReadBytes(length);
		}
	}
}
