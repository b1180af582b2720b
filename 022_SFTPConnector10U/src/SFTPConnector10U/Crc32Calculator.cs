/*
 * Computes a standard CRC-32 with the reflected polynomial 0xEDB88320. The running value lives in
 * the context's Flags and starts at zero. Each instance update inverts it before and after, so the
 * stored value is the finished CRC and calls can be chained.
 */
using System;

namespace SFTPConnector10U {
	internal sealed class Crc32Calculator : IRawStream
	{
		internal static uint AllBitsMask;
		private static uint[] CrcTable;
		private MailMessageProcessor.CallbackContext state;

		private static void InitializeTable() {
			for (uint n = 0u; n < 256u; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					// Each of the eight steps shifts right and XORs in the polynomial when the
					// dropped low bit was 1.
					c = ((c & 1u) != 0u) ? (0xEDB88320u ^ (c >> 1)) : (c >> 1);
				}
				Crc32Calculator.CrcTable[n] = c;
			}
		}
		static Crc32Calculator()
		{
			Crc32Calculator.AllBitsMask = 4294967295u;
			Crc32Calculator.CrcTable = new uint[256];
			Crc32Calculator.InitializeTable();
		}
		public Crc32Calculator()
		{
			this.state = new MailMessageProcessor.CallbackContext();
			uint p = 0u;
			this.state.Flags = p;
			Crc32Calculator.InitializeTable();
		}
		public long GetRawPosition()
		{
			long result = (long)this.state.Flags;
			return result;
		}
		public void ProcessByte(int d)
		{
			uint p = this.state.Flags ^ Crc32Calculator.AllBitsMask;
			this.state.Flags = p;
			uint p2 = Crc32Calculator.CrcTable[(int)(((long)this.state.Flags ^ (long)d) & 255L)] ^ this.state.Flags >> 8;
			this.state.Flags = p2;
			uint p3 = this.state.Flags ^ Crc32Calculator.AllBitsMask;
			this.state.Flags = p3;
		}
		public static uint UpdateCrc(uint gK, byte V)
		{
			// No inversion happens here, so the caller must keep and invert the raw register.
			gK = (Crc32Calculator.CrcTable[(int)((gK ^ (uint)V) & 255u)] ^ (gK >> 8 & 16777215u));
			uint result = gK;
			return result;
		}
		public void WriteRaw(byte[] a, int b, int c)
		{
			uint p = this.state.Flags ^ Crc32Calculator.AllBitsMask;
			this.state.Flags = p;
			// A count of zero or less skips the loop, and the two inversions cancel, leaving the
			// CRC unchanged.
			while ((c -= 1) >= 0)
			{
				uint p2 = Crc32Calculator.CrcTable[(int)((this.state.Flags ^ (uint)a[b++]) & 255u)] ^ (this.state.Flags >> 8 & 16777215u);
				this.state.Flags = p2;
			}
			uint p3 = this.state.Flags ^ Crc32Calculator.AllBitsMask;
			this.state.Flags = p3;
		}
		public byte[] ReadRaw()
		{
			long v_0 = this.GetRawPosition();
			byte[] array = new byte[4];
			int num = 0;
			while (num < 4)
			{
				// Most significant byte first: 0x12345678 yields 12 34 56 78.
				array[num] = (byte)(v_0 >> 24 - 8 * num & 255L);
				num++;
			}
			byte[] result = array;
			return result;
		}
	}
}
