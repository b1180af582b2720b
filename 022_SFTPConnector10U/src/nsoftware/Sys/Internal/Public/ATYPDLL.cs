/*
 * Defines RAS size limits as character counts multiplied by CHAR_WIDTH, so every byte length
 * follows the character width that StructBase supplies. It also lays out one small RAS structure
 * as static field offsets plus a total size, which Size reports to StructBase. RasBase passes true
 * to StructBase, together with whether the current platform is Win32Windows.
 */
namespace nsoftware.Sys.Internal.Public {
  using System;
  using System.ComponentModel;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public class RasBase : StructBase {
      internal RasBase() : base(true, (StructBase.osPlatform == PlatformID.Win32Windows)) 
      {
      }

      #region Defines
      /// <summary>
      /// With a CHAR_WIDTH of 2, RAS_MaxEntryName is 256 × 2 = 512 bytes. With a CHAR_WIDTH of 1 it
      /// is 256 bytes.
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
      #endregion
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  sealed class RASEAPINFO : RasBase {
    internal static int posSizeofEapInfo = 0;
    internal static int posPBEapInfo = posSizeofEapInfo + 4;
    /// <summary>
    /// Static initializers run in textual order, so each offset builds on the one above it. With a
    /// PTR_SIZE of 8 the size is 0 + 4 + 8 = 12, and with 4 it is 8. Moving a declaration above the
    /// one it depends on would make it read 0.
    /// </summary>
    internal static int structSize = posPBEapInfo + PTR_SIZE;
    /// <summary>
    /// StructBase gets this class's byte size through this override.
    /// </summary>
    protected override int Size { get { return structSize; } }
  }
}
