/*
 * Gives the byte size of the block WsaStartup fills, computed once from a chain of static field
 * offsets.
 */
using nsoftware.Sys.Internal.Public;

namespace FormulaEngine {
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class WinsockDataLayout : StructBase {
		protected override int Size {
			get {
				int size = TotalSize;
				return size;
			}
		}
		public WinsockDataLayout() {
		}
		/// <summary>
		/// Static initializers run in declaration order, so each offset may use only offsets
		/// declared above it. With CHAR_WIDTH 1 and 4-byte pointers, SystemStatusOffset is 261,
		/// MaxSocketsOffset 390 and TotalSize 398.
		/// </summary>
		private static int VersionOffset = 0;
		private static int HighVersionOffset = VersionOffset + 2;
		private static int DescriptionOffset = HighVersionOffset + 2;
		/// <summary>
		/// The description field holds 257 characters and the status field 129, and their byte
		/// width depends on CHAR_WIDTH.
		/// </summary>
		private static int SystemStatusOffset = DescriptionOffset + CHAR_WIDTH * 257;
		private static int MaxSocketsOffset = SystemStatusOffset + CHAR_WIDTH * 129;
		private static int MaxUdpDatagramOffset = MaxSocketsOffset + 2;
		private static int VendorInfoOffset = MaxUdpDatagramOffset + 2;
		private static int TotalSize = VendorInfoOffset + PTR_SIZE;
	}
}
