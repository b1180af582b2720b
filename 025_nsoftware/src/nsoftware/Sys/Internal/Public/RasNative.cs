/*
 * Declares Windows Remote Access Service entry points as P/Invoke stubs, then adds a few small
 * string and number helpers. Most native functions are declared twice under the same EntryPoint.
 * The NT variant binds rasapi32.dll, and the CF variant binds coredll.dll, the core library on
 * Windows CE. Callers pick one of each pair and pass the same arguments. Many of these functions
 * use a size-in/size-out pattern. The caller passes a buffer size by ref. If the buffer is too
 * small, the call fails with ERROR_BUFFER_TOO_SMALL and writes back the size it needs, so the
 * caller allocates that much and calls again.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
/// <summary>
/// EditorBrowsable(Never) hides the class from IntelliSense. Being internal, it is reachable only
/// from this assembly.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class RasNative
{
	/// <summary>
	/// DLL name shared by every NT-suffixed import that follows.
	/// </summary>
	internal const string RASDLL = "rasapi32.dll";
	/// <summary>
	/// DLL name shared by every CF-suffixed import. Each CF stub mirrors the NT stub just above it.
	/// </summary>
	internal const string COREDLL = "coredll.dll";

	#region Definitions
	/// <summary>
	/// The notifier is typed as Delegate here, so the marshaller passes a function pointer to it.
	/// The marshaller does not keep the delegate alive after the call returns. For an asynchronous
	/// dial, the caller must hold a reference until notifications stop. On success, the connection
	/// handle is written into lphRasConn.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasDial")]
	internal static extern int /*DWORD*/ RasDialNT(IntPtr lpRasDialExtensions /*LPVOID*/, string lpszPhonebook /*LPCTSTR*/, IntPtr lpRasDialParams /*LPRASDIALPARAMS*/, int /*DWORD*/ dwNotifierType, Delegate /*void CALLBACK*/ lpvNotifier, ref IntPtr /*HRASCONN*/ lphRasConn);
	/// <summary>
	/// The CF variant takes the notifier as a raw IntPtr instead of a delegate.
	/// </summary>
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasDial")]
	internal static extern int /*DWORD*/ RasDialCF(IntPtr lpRasDialExtensions /*LPVOID*/, string lpszPhonebook /*LPCTSTR*/, IntPtr lpRasDialParams /*LPRASDIALPARAMS*/, int /*DWORD*/ dwNotifierType, IntPtr /*void CALLBACK*/ lpvNotifier, ref IntPtr /*HRASCONN*/ lphRasConn);
	/// <summary>
	/// The notifier is taken as object so that one call signature serves both variants. A null
	/// notifier casts to a null Delegate. Any other non-delegate object throws
	/// InvalidCastException.
	/// </summary>
	internal static int RasDialHelperNT(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, object lpvNotifier, ref IntPtr lphRasConn)
	{
		return RasDialNT(lpRasDialExtensions, lpszPhonebook, lpRasDialParams, dwNotifierType, (Delegate) lpvNotifier, ref lphRasConn);
	}
	/// <summary>
	/// Unboxes the notifier to IntPtr. A null or a non-IntPtr object throws here, before the native
	/// call is made.
	/// </summary>
	internal static int RasDialHelperCF(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, object lpvNotifier, ref IntPtr lphRasConn)
	{
		return RasDialCF(lpRasDialExtensions, lpszPhonebook, lpRasDialParams, dwNotifierType, (IntPtr) lpvNotifier, ref lphRasConn);
	}
	/// <summary>
	/// Pass the handle that a successful RasDial wrote back.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasHangUp")]
	internal static extern int /*DWORD*/ RasHangUpNT(IntPtr hrasconn /*HRASCONN*/);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasHangUp")]
	internal static extern int /*DWORD*/ RasHangUpCF(IntPtr hrasconn /*HRASCONN*/);
	/// <summary>
	/// cBufSize is the length of the char array in characters. The message is written into the
	/// array, so the caller must trim it at the first null character.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasGetErrorString")]
	internal static extern int /*DWORD*/ RasGetErrorStringNT(int /*UINT*/ uErrorValue, char[] /*LPTSTR*/ lpszErrorString, [In /*DWORD*/] int cBufSize);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasGetErrorString")]
	internal static extern int /*DWORD*/ RasGetErrorStringCF(int /*UINT*/ uErrorValue, char[] /*LPTSTR*/ lpszErrorString, [In /*DWORD*/] int cBufSize);
	/// <summary>
	/// On input, lpcb is the buffer size in bytes. On return, lpcConnections holds the number of
	/// entries written.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasEnumConnections")]
	internal static extern int /*DWORD*/ RasEnumConnectionsNT(IntPtr /*LPRASCONN*/ lprasconn, ref int /*LPDWORD*/ lpcb, out int /*LPDWORD*/ lpcConnections);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasEnumConnections")]
	internal static extern int /*DWORD*/ RasEnumConnectionsCF(IntPtr /*LPRASCONN*/ lprasconn, ref int /*LPDWORD*/ lpcb, out int /*LPDWORD*/ lpcConnections);
	/// <summary>
	/// Uses the same two-call sizing as RasEnumConnections.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasEnumDevices")]
	internal static extern int /*DWORD*/ RasEnumDevicesNT(IntPtr /*LPRASDEVINFO*/ lpRasDevInfo, ref int /*LPDWORD*/ lpcb, out int /*LPDWORD*/ lpcDevices);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasEnumDevices")]
	internal static extern int /*DWORD*/ RasEnumDevicesCF(IntPtr /*LPRASDEVINFO*/ lpRasDevInfo, ref int /*LPDWORD*/ lpcb, out int /*LPDWORD*/ lpcDevices);
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasGetConnectStatus")]
	internal static extern int /*DWORD*/ RasGetConnectStatusNT(IntPtr /*HRASCONN*/ hrasconn, IntPtr /*LPRASCONNSTATUS*/ lpRasConnStatus);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasGetConnectStatus")]
	internal static extern int /*DWORD*/ RasGetConnectStatusCF(IntPtr /*HRASCONN*/ hrasconn, IntPtr /*LPRASCONNSTATUS*/ lpRasConnStatus);
	/// <summary>
	/// This overload takes the notification flags as a plain int.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasConnectionNotification")]
	internal static extern int /*DWORD*/ RasConnectionNotificationNT(IntPtr /*HRASCONN*/ hrasconn, IntPtr /*HANDLE*/ hEvent, int /*DWORD*/ dwFlags);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasConnectionNotification")]
	internal static extern int /*DWORD*/ RasConnectionNotificationCF(IntPtr /*HRASCONN*/ hrasconn, IntPtr /*HANDLE*/ hEvent, int /*DWORD*/ dwFlags);
	/// <summary>
	/// This overload binds the same native function but takes RASNOTIFICATION flags, so callers can
	/// pass the typed value directly.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasConnectionNotification")]
	internal static extern int /*DWORD*/ RasConnectionNotificationNT(IntPtr /*HRASCONN*/ hrasconn, IntPtr /*HANDLE*/ hEvent, RASNOTIFICATION dwFlags);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasConnectionNotification")]
	internal static extern int /*DWORD*/ RasConnectionNotificationCF(IntPtr /*HRASCONN*/ hrasconn, IntPtr /*HANDLE*/ hEvent, RASNOTIFICATION dwFlags);
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasGetCredentials")]
	internal static extern int /*DWORD*/ RasGetCredentialsNT(string /*LPCTSTR*/ lpszPhonebook, string /*LPCTSTR*/ lpszEntry, IntPtr /*RASCREDENTIALS*/ lpCredentials);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasGetCredentials")]
	internal static extern int /*DWORD*/ RasGetCredentialsCF(string /*LPCTSTR*/ lpszPhonebook, string /*LPCTSTR*/ lpszEntry, IntPtr /*RASCREDENTIALS*/ lpCredentials);
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasGetAutodialAddress")]
	internal static extern int /*DWORD*/ RasGetAutodialAddressNT(string /*LPCTSTR*/ lpszAddress, int /*LPDWORD*/ lpdwReserved, IntPtr /*LPRASAUTODIALENTRY*/ lpAutoDialEntries, ref int /*LPDWORD*/ lpdwcbAutoDialEntries, out int /*LPDWORD*/ lpdwcAutoDialEntries);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasGetAutodialAddress")]
	internal static extern int /*DWORD*/ RasGetAutodialAddressCF(string /*LPCTSTR*/ lpszAddress, int /*LPDWORD*/ lpdwReserved, IntPtr /*LPRASAUTODIALENTRY*/ lpAutoDialEntries, ref int /*LPDWORD*/ lpdwcbAutoDialEntries, out int /*LPDWORD*/ lpdwcAutoDialEntries);
	/// <summary>
	/// lpfPassword is a ref bool, which marshals as a 4-byte Win32 BOOL. On return, it reports
	/// whether a password was retrieved.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasGetEntryDialParams")]
	internal static extern int /*DWORD*/ RasGetEntryDialParamsNT(string /*LPCTSTR*/ lpszPhonebook, IntPtr /*RASDIALPARAMS*/ lprasdialparams, ref bool /*LPBOOL*/ lpfPassword);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasGetEntryDialParams")]
	internal static extern int /*DWORD*/ RasGetEntryDialParamsCF(string /*LPCTSTR*/ lpszPhonebook, IntPtr /*RASDIALPARAMS*/ lprasdialparams, ref bool /*LPBOOL*/ lpfPassword);
	/// <summary>
	/// When fRemovePassword is true, the stored password is cleared rather than set.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasSetEntryDialParams")]
	internal static extern int /*DWORD*/ RasSetEntryDialParamsNT(string /*LPCTSTR*/ lpszPhoneBook, IntPtr /*RASDIALPARAMS*/ lpRasDialParams, bool /*BOOL*/ fRemovePassword);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasSetEntryDialParams")]
	internal static extern int /*DWORD*/ RasSetEntryDialParamsCF(string /*LPCTSTR*/ lpszPhoneBook, IntPtr /*RASDIALPARAMS*/ lpRasDialParams, bool /*BOOL*/ fRemovePassword);
	/// <summary>
	/// The structure is passed by ref and filled in place. The native function expects its size
	/// field to be set before the call.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasGetConnectionStatistics")]
	internal static extern int /*DWORD*/ RasGetConnectionStatisticsNT(IntPtr /*HRASCONN*/ hRasConn, ref RasStats lpStatistics);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasGetConnectionStatistics")]
	internal static extern int /*DWORD*/ RasGetConnectionStatisticsCF(IntPtr /*HRASCONN*/ hRasConn, ref RasStats lpStatistics);
	/// <summary>
	/// The reserved argument must be null. The phonebook and size arguments follow the same
	/// two-call sizing as the other enumerations.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasEnumEntries")]
	internal static extern int /*DWORD*/ RasEnumEntriesNT(string /*LPCTSTR*/ reserved, string /*LPCTSTR*/ lpszPhonebook, IntPtr /*LPRASENTRYNAME*/ lprasentryname, ref int /*LPDWORD*/ lpcb, out int /*LPDWORD*/ lpcEntries);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasEnumEntries")]
	internal static extern int /*DWORD*/ RasEnumEntriesCF(string /*LPCTSTR*/ reserved, string /*LPCTSTR*/ lpszPhonebook, IntPtr /*LPRASENTRYNAME*/ lprasentryname, ref int /*LPDWORD*/ lpcb, out int /*LPDWORD*/ lpcEntries);
	/// <summary>
	/// The entry buffer is sized through lpdwEntryInfoSize, which is in/out. The two device-info
	/// arguments are plain int values.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasGetEntryProperties")]
	internal static extern int /*DWORD*/ RasGetEntryPropertiesNT(string /*LPCTSTR*/ lpszPhonebook, string /*LPCTSTR*/ lpszEntry, IntPtr /*LPRASENTRY*/ lpRasEntry, ref int /*LPDWORD*/ lpdwEntryInfoSize, int /*LPBYTE*/ lpbDeviceInfo, int /*LPDWORD*/ lpdwDeviceInfoSize);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasGetEntryProperties")]
	internal static extern int /*DWORD*/ RasGetEntryPropertiesCF(string /*LPCTSTR*/ lpszPhonebook, string /*LPCTSTR*/ lpszEntry, IntPtr /*LPRASENTRY*/ lpRasEntry, ref int /*LPDWORD*/ lpdwEntryInfoSize, int /*LPBYTE*/ lpbDeviceInfo, int /*LPDWORD*/ lpdwDeviceInfoSize);
	/// <summary>
	/// Unlike the Get call, the sizes here are passed by value, and the device-info buffer is a
	/// real pointer.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasSetEntryProperties")]
	internal static extern int /*DWORD*/ RasSetEntryPropertiesNT(string /*LPCTSTR*/ lpszPhonebook, string /*LPCTSTR*/ lpszEntry, IntPtr /*LPRASENTRY*/ lpRasEntry, int /*DWORD*/ dwEntryInfoSize, IntPtr /*LPBYTE*/ lpbDeviceInfo, int /*DWORD*/ dwDeviceInfoSize);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasSetEntryProperties")]
	internal static extern int /*DWORD*/ RasSetEntryPropertiesCF(string /*LPCTSTR*/ lpszPhonebook, string /*LPCTSTR*/ lpszEntry, IntPtr /*LPRASENTRY*/ lpRasEntry, int /*DWORD*/ dwEntryInfoSize, IntPtr /*LPBYTE*/ lpbDeviceInfo, int /*DWORD*/ dwDeviceInfoSize);
	/// <summary>
	/// The returned code reports whether the entry name is acceptable in the phonebook. Zero means
	/// success.
	/// </summary>
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasValidateEntryName")]
	internal static extern int /*DWORD*/ RasValidateEntryNameNT(string /*LPCTSTR*/ lpszPhonebook, string /*LPCTSTR*/ lpszEntry);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasValidateEntryName")]
	internal static extern int /*DWORD*/ RasValidateEntryNameCF(string /*LPCTSTR*/ lpszPhonebook, string /*LPCTSTR*/ lpszEntry);
	[DllImport(RASDLL, CharSet=CharSet.Auto, EntryPoint="RasDeleteEntry")]
	internal static extern int /*DWORD*/ RasDeleteEntryNT(string /*LPCTSTR*/ lpszPhonebook, string /*LPCTSTR*/ lpszEntry);
	[DllImport(COREDLL, CharSet=CharSet.Auto, EntryPoint="RasDeleteEntry")]
	internal static extern int /*DWORD*/ RasDeleteEntryCF(string /*LPCTSTR*/ lpszPhonebook, string /*LPCTSTR*/ lpszEntry);
	/// <summary>
	/// Has only an NT variant, bound to rasdlg.dll. The int result is a Win32 BOOL: nonzero means
	/// the dialog connected.
	/// </summary>
	[DllImport("rasdlg.dll", CharSet=CharSet.Auto, EntryPoint="RasDialDlg")]
	internal static extern int /*BOOL*/ RasDialDlgNT(string /*LPCTSTR*/ lpszPhonebook, string /*LPCTSTR*/ lpszEntry, string /*LPCTSTR*/ lpszPhoneNumber, ref MY_RASDIALDLG lpInfo);
	#endregion Definitions

	/// <summary>
	/// Casts the generic value to string. A non-string throws InvalidCastException, and a null
	/// throws NullReferenceException on ToCharArray. For example, "ab" becomes ['a','b'].
	/// </summary>
	internal static char[] ConvertToCharArray<T0>(T0 value, int key1, int key2) where T0 : class
	{
		return ((string)(object)value).ToCharArray();
	}

	/// <summary>
	/// value is passed by ref but only read. The format goes through int.ToString: 255 with "X"
	/// gives "FF", and a null format behaves like "G".
	/// </summary>
	internal static string FormatToString<T0>(ref int value, T0 format, int key1, int key2) where T0 : class
	{
		return value.ToString((string)(object)format);
	}

	/// <summary>
	/// Returns the smaller of the two ints: first 3 and second 7 give 3.
	/// </summary>
	internal static int MinOf(int first, int second, char key1, char key2)
	{
		return Math.Min(first, second);
	}

	/// <summary>
	/// Uses culture-sensitive string.IndexOf. Searching "abc" for "c" gives 2, an absent value
	/// gives -1, and an empty value gives 0. A null value throws ArgumentNullException.
	/// </summary>
	internal static int IndexOfString<T0, T1>(T1 text, T0 value, short key1, short key2) where T0 : class where T1 : class
	{
		return ((string)(object)text).IndexOf((string)(object)value);
	}

	/// <summary>
	/// Value types are boxed before ToString is called. A null reference throws
	/// NullReferenceException.
	/// </summary>
	internal static string ObjectToString<T0>(T0 value, int key1, char key2)
	{
		return ((object)value).ToString();
	}

	/// <summary>
	/// Parses with the current culture: "42" gives 42. "-1" or anything above uint.MaxValue throws
	/// OverflowException, non-numeric text throws FormatException, and null throws
	/// ArgumentNullException.
	/// </summary>
	internal static uint ParseUInt<T0>(T0 value, int key1, int key2) where T0 : class
	{
		return uint.Parse((string)(object)value);
	}
}

}
