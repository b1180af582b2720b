/*
 * Supplies derived structures with string field sizes in bytes, each a character count scaled by
 * the inherited CHAR_WIDTH.
 */
using System;

namespace nsoftware.Sys.Internal.Public {
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal class RasBase : StructBase {
		/// <summary>
		/// Passes true, and whether the platform is Win32Windows, to the StructBase constructor.
		/// </summary>
		internal RasBase() : base(true, osPlatform == System.PlatformID.Win32Windows) {
		}
		/// <summary>
		/// Each limit is computed once when the type initializes. With CHAR_WIDTH 2,
		/// RAS_MaxEntryName is 512 bytes and TERM, the width of one terminator character, is 2.
		/// </summary>
		protected static int RAS_MaxDeviceType = 16 * CHAR_WIDTH;
		protected static int RAS_MaxPhoneNumber = 128 * CHAR_WIDTH;
		protected static int RAS_MaxIpAddress = 15 * CHAR_WIDTH;
		protected static int RAS_MaxIpxAddress = 21 * CHAR_WIDTH;
		protected static int RAS_MaxEntryName = 256 * CHAR_WIDTH;
		protected static int RAS_MaxDeviceName = 128 * CHAR_WIDTH;
		protected static int RAS_MaxCallbackNumber = 128 * CHAR_WIDTH;
		protected static int RAS_MaxAreaCode = 10 * CHAR_WIDTH;
		protected static int RAS_MaxPadType = 32 * CHAR_WIDTH;
		protected static int RAS_MaxPath = 260 * CHAR_WIDTH;
		protected static int RAS_MaxX25Address = 200 * CHAR_WIDTH;
		protected static int RAS_MaxFacilities = 200 * CHAR_WIDTH;
		protected static int RAS_MaxUserData = 200 * CHAR_WIDTH;
		protected static int RAS_MaxReplyMessage = 1024 * CHAR_WIDTH;
		protected static int RAS_MaxDnsSuffix = 256 * CHAR_WIDTH;

		protected static int UNLEN = 256 * CHAR_WIDTH;
		protected static int PWLEN = 256 * CHAR_WIDTH;
		protected static int DNLEN = 15 * CHAR_WIDTH;
		protected static int TERM = CHAR_WIDTH;
	}
}
