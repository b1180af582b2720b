/*
 * Supplies byte-size limits and a structure layout for Remote Access Service data, together with
 * the native entry points that work on that data. RasBase derives from StructBase and turns RAS
 * character limits into byte counts through CHAR_WIDTH. RASEAPINFO lays out its fields at fixed
 * offsets on top of RasBase. RasNativeMethods pairs each RAS function with an NT import from
 * rasapi32.dll and a CF import from coredll.dll, so a caller picks the variant for its platform
 * and passes buffers built from these layouts.
 */
using nsoftware.Sys;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class RasBase : StructBase
    {
        /// <summary>
        /// The base receives true and a flag that is set only when the OS platform is Win32Windows.
        /// </summary>
        internal RasBase() :
            base(true, (osPlatform == System.PlatformID.Win32Windows))
        {
        }

        /// <summary>
        /// Each limit is a character count scaled by CHAR_WIDTH into bytes: with a width of 2,
        /// RAS_MaxEntryName is 512, and with a width of 1 it is 256.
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
        /// <summary>
        /// TERM is the byte width of one terminating character. The limits above leave that
        /// character out, matching native buffers declared as limit plus one.
        /// </summary>
        protected static int TERM = CHAR_WIDTH;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    sealed class RASEAPINFO : RasBase
    {

        /// <summary>
        /// The offsets are computed in declaration order because static initializers run top to
        /// bottom; moving structSize above posPBEapInfo would make it read 0 for that field.
        /// </summary>
        internal static int posSizeofEapInfo = 0;
        /// <summary>
        /// The size field is a 4-byte DWORD, so the data pointer starts at offset 4.
        /// </summary>
        internal static int posPBEapInfo = posSizeofEapInfo + 4;

        /// <summary>
        /// With a PTR_SIZE of 4 the structure is 8 bytes, and with 8 it is 12, because no padding
        /// is added after the 4-byte field.
        /// </summary>
        internal static int structSize = posPBEapInfo + PTR_SIZE;

        /// <summary>
        /// Exposes structSize through the Size property that StructBase subclasses override.
        /// </summary>
        protected override int Size
        {
            get
            {
                return structSize;
            }
        }

        public RASEAPINFO()
        {
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    sealed class RasNativeMethods
    {

        /// <summary>
        /// Desktop imports bind to rasapi32.dll and the CF ones bind to coredll.dll. CharSet.Auto
        /// marshals strings as Unicode on NT-based Windows and as ANSI on Win9x.
        /// </summary>
        internal const string RASDLL = "rasapi32.dll";
        internal const string COREDLL = "coredll.dll";

        /// <summary>
        /// The NT RasDial takes a managed delegate as its notifier, while the CF version takes a
        /// raw pointer. The helper methods below hide that difference behind an object parameter.
        /// </summary>
        [DllImport(RASDLL, EntryPoint = "RasDial", CharSet=CharSet.Auto)]
        internal static extern int RasDialNT(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, Delegate lpvNotifier, ref IntPtr lphRasConn);
        [DllImport(COREDLL, EntryPoint = "RasDial", CharSet=CharSet.Auto)]
        internal static extern int RasDialCF(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, IntPtr lpvNotifier, ref IntPtr lphRasConn);

        [DllImport(RASDLL, EntryPoint = "RasHangUp", CharSet=CharSet.Auto)]
        internal static extern int RasHangUpNT(IntPtr hrasconn);
        [DllImport(COREDLL, EntryPoint = "RasHangUp", CharSet=CharSet.Auto)]
        internal static extern int RasHangUpCF(IntPtr hrasconn);

        /// <summary>
        /// Fills lpszErrorString with the text for a RAS error code; cBufSize is the buffer length
        /// the native call may write into.
        /// </summary>
        [DllImport(RASDLL, EntryPoint = "RasGetErrorString", CharSet=CharSet.Auto)]
        internal static extern int RasGetErrorStringNT(int uErrorValue, char[] lpszErrorString, [In()] int cBufSize);
        [DllImport(COREDLL, EntryPoint = "RasGetErrorString", CharSet=CharSet.Auto)]
        internal static extern int RasGetErrorStringCF(int uErrorValue, char[] lpszErrorString, [In()] int cBufSize);

        /// <summary>
        /// The enumeration calls follow a size-in, size-out pattern. On entry lpcb holds the buffer
        /// size in bytes, and it is set to the required size when the buffer is too small; the out
        /// count gives how many entries were written.
        /// </summary>
        [DllImport(RASDLL, EntryPoint = "RasEnumConnections", CharSet=CharSet.Auto)]
        internal static extern int RasEnumConnectionsNT(IntPtr lprasconn, ref int lpcb, out int lpcConnections);
        [DllImport(COREDLL, EntryPoint = "RasEnumConnections", CharSet=CharSet.Auto)]
        internal static extern int RasEnumConnectionsCF(IntPtr lprasconn, ref int lpcb, out int lpcConnections);

        [DllImport(RASDLL, EntryPoint = "RasEnumDevices", CharSet=CharSet.Auto)]
        internal static extern int RasEnumDevicesNT(IntPtr lpRasDevInfo, ref int lpcb, out int lpcDevices);
        [DllImport(COREDLL, EntryPoint = "RasEnumDevices", CharSet=CharSet.Auto)]
        internal static extern int RasEnumDevicesCF(IntPtr lpRasDevInfo, ref int lpcb, out int lpcDevices);

        [DllImport(RASDLL, EntryPoint = "RasGetConnectStatus", CharSet=CharSet.Auto)]
        internal static extern int RasGetConnectStatusNT(IntPtr hrasconn, IntPtr lpRasConnStatus);
        [DllImport(COREDLL, EntryPoint = "RasGetConnectStatus", CharSet=CharSet.Auto)]
        internal static extern int RasGetConnectStatusCF(IntPtr hrasconn, IntPtr lpRasConnStatus);

        /// <summary>
        /// Two overloads bind the same export, one taking raw int flags and one taking
        /// RASNOTIFICATION, so callers can pass either form.
        /// </summary>
        [DllImport(RASDLL, EntryPoint = "RasConnectionNotification", CharSet=CharSet.Auto)]
        internal static extern int RasConnectionNotificationNT(IntPtr hrasconn, IntPtr hEvent, int dwFlags);
        [DllImport(COREDLL, EntryPoint = "RasConnectionNotification", CharSet=CharSet.Auto)]
        internal static extern int RasConnectionNotificationCF(IntPtr hrasconn, IntPtr hEvent, int dwFlags);
        [DllImport(RASDLL, EntryPoint = "RasConnectionNotification", CharSet=CharSet.Auto)]
        internal static extern int RasConnectionNotificationNT(IntPtr hrasconn, IntPtr hEvent, RASNOTIFICATION dwFlags);
        [DllImport(COREDLL, EntryPoint = "RasConnectionNotification", CharSet=CharSet.Auto)]
        internal static extern int RasConnectionNotificationCF(IntPtr hrasconn, IntPtr hEvent, RASNOTIFICATION dwFlags);

        [DllImport(RASDLL, EntryPoint = "RasGetCredentials", CharSet=CharSet.Auto)]
        internal static extern int RasGetCredentialsNT(string lpszPhonebook, string lpszEntry, IntPtr lpCredentials);
        [DllImport(COREDLL, EntryPoint = "RasGetCredentials", CharSet=CharSet.Auto)]
        internal static extern int RasGetCredentialsCF(string lpszPhonebook, string lpszEntry, IntPtr lpCredentials);

        [DllImport(RASDLL, EntryPoint = "RasGetAutodialAddress", CharSet=CharSet.Auto)]
        internal static extern int RasGetAutodialAddressNT(string lpszAddress, int lpdwReserved, IntPtr lpAutoDialEntries, ref int lpdwcbAutoDialEntries, out int lpdwcAutoDialEntries);
        [DllImport(COREDLL, EntryPoint = "RasGetAutodialAddress", CharSet=CharSet.Auto)]
        internal static extern int RasGetAutodialAddressCF(string lpszAddress, int lpdwReserved, IntPtr lpAutoDialEntries, ref int lpdwcbAutoDialEntries, out int lpdwcAutoDialEntries);

        /// <summary>
        /// lpfPassword reports whether a saved password was returned with the dial parameters.
        /// </summary>
        [DllImport(RASDLL, EntryPoint = "RasGetEntryDialParams", CharSet=CharSet.Auto)]
        internal static extern int RasGetEntryDialParamsNT(string lpszPhonebook, IntPtr lprasdialparams, ref bool lpfPassword);
        [DllImport(COREDLL, EntryPoint = "RasGetEntryDialParams", CharSet=CharSet.Auto)]
        internal static extern int RasGetEntryDialParamsCF(string lpszPhonebook, IntPtr lprasdialparams, ref bool lpfPassword);

        /// <summary>
        /// Setting fRemovePassword to true clears the saved password instead of storing the one in
        /// lpRasDialParams.
        /// </summary>
        [DllImport(RASDLL, EntryPoint = "RasSetEntryDialParams", CharSet=CharSet.Auto)]
        internal static extern int RasSetEntryDialParamsNT(string lpszPhoneBook, IntPtr lpRasDialParams, bool fRemovePassword);
        [DllImport(COREDLL, EntryPoint = "RasSetEntryDialParams", CharSet=CharSet.Auto)]
        internal static extern int RasSetEntryDialParamsCF(string lpszPhoneBook, IntPtr lpRasDialParams, bool fRemovePassword);

        [DllImport(RASDLL, EntryPoint = "RasGetConnectionStatistics", CharSet=CharSet.Auto)]
        internal static extern int RasGetConnectionStatisticsNT(IntPtr hRasConn, ref RasStats lpStatistics);
        [DllImport(COREDLL, EntryPoint = "RasGetConnectionStatistics", CharSet=CharSet.Auto)]
        internal static extern int RasGetConnectionStatisticsCF(IntPtr hRasConn, ref RasStats lpStatistics);

        [DllImport(RASDLL, EntryPoint = "RasEnumEntries", CharSet=CharSet.Auto)]
        internal static extern int RasEnumEntriesNT(string reserved, string lpszPhonebook, IntPtr lprasentryname, ref int lpcb, out int lpcEntries);
        [DllImport(COREDLL, EntryPoint = "RasEnumEntries", CharSet=CharSet.Auto)]
        internal static extern int RasEnumEntriesCF(string reserved, string lpszPhonebook, IntPtr lprasentryname, ref int lpcb, out int lpcEntries);

        [DllImport(RASDLL, EntryPoint = "RasGetEntryProperties", CharSet=CharSet.Auto)]
        internal static extern int RasGetEntryPropertiesNT(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, ref int lpdwEntryInfoSize, int lpbDeviceInfo, int lpdwDeviceInfoSize);
        [DllImport(COREDLL, EntryPoint = "RasGetEntryProperties", CharSet=CharSet.Auto)]
        internal static extern int RasGetEntryPropertiesCF(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, ref int lpdwEntryInfoSize, int lpbDeviceInfo, int lpdwDeviceInfoSize);

        [DllImport(RASDLL, EntryPoint = "RasSetEntryProperties", CharSet=CharSet.Auto)]
        internal static extern int RasSetEntryPropertiesNT(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, int dwEntryInfoSize, IntPtr lpbDeviceInfo, int dwDeviceInfoSize);
        [DllImport(COREDLL, EntryPoint = "RasSetEntryProperties", CharSet=CharSet.Auto)]
        internal static extern int RasSetEntryPropertiesCF(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, int dwEntryInfoSize, IntPtr lpbDeviceInfo, int dwDeviceInfoSize);

        /// <summary>
        /// Returns 0 when the entry name is valid and not already in the phonebook, or an error
        /// code otherwise.
        /// </summary>
        [DllImport(RASDLL, EntryPoint = "RasValidateEntryName", CharSet=CharSet.Auto)]
        internal static extern int RasValidateEntryNameNT(string lpszPhonebook, string lpszEntry);
        [DllImport(COREDLL, EntryPoint = "RasValidateEntryName", CharSet=CharSet.Auto)]
        internal static extern int RasValidateEntryNameCF(string lpszPhonebook, string lpszEntry);

        [DllImport(RASDLL, EntryPoint = "RasDeleteEntry", CharSet=CharSet.Auto)]
        internal static extern int RasDeleteEntryNT(string lpszPhonebook, string lpszEntry);
        [DllImport(COREDLL, EntryPoint = "RasDeleteEntry", CharSet=CharSet.Auto)]
        internal static extern int RasDeleteEntryCF(string lpszPhonebook, string lpszEntry);

        /// <summary>
        /// The dial dialog has only a desktop import, from rasdlg.dll, with no CF counterpart.
        /// </summary>
        [DllImport("rasdlg.dll", EntryPoint = "RasDialDlg", CharSet=CharSet.Auto)]
        internal static extern int RasDialDlgNT(string lpszPhonebook, string lpszEntry, string lpszPhoneNumber, ref MY_RASDIALDLG lpInfo);

        /// <summary>
        /// Casting lpvNotifier to Delegate lets a null pass through as a null notifier, while any
        /// object that is not a delegate throws InvalidCastException.
        /// </summary>
        internal static int RasDialHelperNT(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, object lpvNotifier, ref IntPtr lphRasConn)
        {
            int retVal = RasDialNT(lpRasDialExtensions, lpszPhonebook, lpRasDialParams, dwNotifierType, (Delegate)lpvNotifier, ref lphRasConn);

            return retVal;
        }

        /// <summary>
        /// Unboxing lpvNotifier to IntPtr needs a boxed IntPtr. A null object throws
        /// NullReferenceException and any other type throws InvalidCastException, so pass
        /// IntPtr.Zero when there is no notifier.
        /// </summary>
        internal static int RasDialHelperCF(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, object lpvNotifier, ref IntPtr lphRasConn)
        {
            int retVal = RasDialCF(lpRasDialExtensions, lpszPhonebook, lpRasDialParams, dwNotifierType, (IntPtr)lpvNotifier, ref lphRasConn);

            return retVal;
        }

    }
}
