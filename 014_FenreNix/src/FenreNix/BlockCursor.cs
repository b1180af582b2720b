using System;

namespace FenreNix
{
	/// <summary>
	/// A cursor over a MemoryBuffer, starting at an address.
	/// </summary>
	internal sealed class BlockCursor
	{
		private MemoryBuffer buffer;
		private int address;

		public BlockCursor(MemoryBuffer buffer, int address) {
			this.buffer = buffer;
			this.address = address;
		}

		/// <summary>
		/// The hour when key1 XOR key2 is 110, the minute when it is 111.
		/// </summary>
		internal static int Y(ref DateTime time, int key1, int key2) {
			return (key1 ^ key2) == 110 ? time.Hour : time.Minute;
		}

		internal static DateTime b(ref DateTime time, int milliseconds, char key1, int key2) {
			return time.AddMilliseconds(milliseconds);
		}
	}
}
