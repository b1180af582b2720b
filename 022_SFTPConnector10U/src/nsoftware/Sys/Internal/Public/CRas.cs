/*
 * Declares P/Invoke bindings to the Windows Remote Access Service API, almost always in pairs: the
 * NT variant imports from rasapi32.dll and the CF variant imports the same entry point from
 * coredll.dll. The class never picks a variant itself, so the caller must call the one whose
 * library exists on the running platform. Each call returns 0 on success or a RAS error code,
 * which RasGetErrorString can turn into text. Structures passed as IntPtr are allocated and laid
 * out by the caller. The two helpers let both RasDial variants be called with one Object-typed
 * notifier.
 */
namespace nsoftware.Sys.Internal.Public
{
	using System;
	using System.Runtime.InteropServices;
	using Wintypes = nsoftware.WinSSL.Wintypes;
	
	/// <summary>
	/// Class providing access to RAS functions.
	/// </summary>
	/// <remarks>
	/// This is an internal support class and should not be used for any reason. Future versions may change
	/// the namespace and entire structure of this package.
	/// </remarks>
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class CRas
	{
		#region Constants

		/// <summary>
		/// Library for the NT variants; with CharSet.Auto the runtime resolves the Unicode or ANSI
		/// export of each entry point.
		/// </summary>
		internal const string RASDLL = "rasapi32.dll";
		/// <summary>
		/// Library for the CF variants, which share names and argument lists with their NT
		/// partners.
		/// </summary>
		internal const string COREDLL = "coredll.dll";

		#endregion
		
		#region Natives

		/// <summary>
		/// The notifier is marshaled from a managed delegate to a native callback, so the delegate
		/// must stay referenced for as long as notifications can arrive. On return lphRasConn holds
		/// the connection handle used by RasHangUp and RasGetConnectStatus.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasDial", CharSet=CharSet.Auto)]
		internal static extern int RasDialNT(IntPtr lpRasDialExtensions, 
			string lpszPhonebook, IntPtr lpRasDialParams, 
			int dwNotifierType, Delegate lpvNotifier, 
			ref IntPtr lphRasConn); 

		/// <summary>
		/// Unlike the NT binding, the notifier here is passed as a raw pointer value, not as a
		/// delegate.
		/// </summary>
		[DllImport(COREDLL, EntryPoint="RasDial", CharSet=CharSet.Auto)]
		internal static extern int RasDialCF(IntPtr lpRasDialExtensions, 
			string lpszPhonebook, IntPtr lpRasDialParams, 
			int dwNotifierType, IntPtr lpvNotifier, 
			ref IntPtr lphRasConn); 
 
		[DllImport(RASDLL, EntryPoint="RasHangUp", CharSet=CharSet.Auto)]
		internal static extern int RasHangUpNT(IntPtr hrasconn); 

		[DllImport(COREDLL, EntryPoint="RasHangUp", CharSet=CharSet.Auto)]
		internal static extern int RasHangUpCF(IntPtr hrasconn); 

		/// <summary>
		/// The message is written into the caller's char array; cBufSize gives that array's
		/// capacity.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasGetErrorString", CharSet=CharSet.Auto)]
		internal static extern int RasGetErrorStringNT(int uErrorValue, 
			char[] lpszErrorString, [In]int cBufSize); 

		[DllImport(COREDLL, EntryPoint="RasGetErrorString", CharSet=CharSet.Auto)]
		internal static extern int RasGetErrorStringCF(int uErrorValue, 
			char[] lpszErrorString, [In]int cBufSize); 

		/// <summary>
		/// Enumeration calls follow the RAS sizing pattern: lpcb carries the buffer size in bytes
		/// on input and the required size on output, and the out count reports how many items were
		/// written.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasEnumConnections", CharSet=CharSet.Auto)]
		internal static extern int RasEnumConnectionsNT(IntPtr lprasconn, 
			ref int lpcb, out int lpcConnections); 

		[DllImport(COREDLL, EntryPoint="RasEnumConnections", CharSet=CharSet.Auto)]
		internal static extern int RasEnumConnectionsCF(IntPtr lprasconn, 
			ref int lpcb, out int lpcConnections); 

		/// <summary>
		/// Uses the same size-in, size-out and count-out convention as RasEnumConnections.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasEnumDevices", CharSet=CharSet.Auto)]
		internal static extern int RasEnumDevicesNT(IntPtr lpRasDevInfo, 
			ref int lpcb, out int lpcDevices); 

		[DllImport(COREDLL, EntryPoint="RasEnumDevices", CharSet=CharSet.Auto)]
		internal static extern int RasEnumDevicesCF(IntPtr lpRasDevInfo, 
			ref int lpcb, out int lpcDevices); 

		/// <summary>
		/// Fills the caller-allocated status buffer for the connection handle returned by RasDial.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasGetConnectStatus", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectStatusNT(IntPtr hrasconn, IntPtr lpRasConnStatus);

		[DllImport(COREDLL, EntryPoint="RasGetConnectStatus", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectStatusCF(IntPtr hrasconn, IntPtr lpRasConnStatus);

		/// <summary>
		/// Takes the notification flags as a raw int.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationNT(IntPtr hrasconn,
			IntPtr hEvent, int dwFlags);

		[DllImport(COREDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationCF(IntPtr hrasconn,
			IntPtr hEvent, int dwFlags);

		/// <summary>
		/// Binds the same entry point as the int overload, so callers can pass the flags as a
		/// RASNOTIFICATION value instead.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationNT(IntPtr hrasconn,
			IntPtr hEvent, RASNOTIFICATION dwFlags);

		[DllImport(COREDLL, EntryPoint="RasConnectionNotification", CharSet=CharSet.Auto)]
		internal static extern int RasConnectionNotificationCF(IntPtr hrasconn,
			IntPtr hEvent, RASNOTIFICATION dwFlags);

		[DllImport(RASDLL, EntryPoint="RasGetCredentials", CharSet=CharSet.Auto)]
		internal static extern int RasGetCredentialsNT(string lpszPhonebook, string lpszEntry, IntPtr lpCredentials);

		[DllImport(COREDLL, EntryPoint="RasGetCredentials", CharSet=CharSet.Auto)]
		internal static extern int RasGetCredentialsCF(string lpszPhonebook, string lpszEntry, IntPtr lpCredentials);

 		/// <summary>
 		/// Uses the size-in, size-out pattern for the autodial entry buffer; the reserved argument
 		/// is passed by value.
 		/// </summary>
 		[DllImport(RASDLL, EntryPoint="RasGetAutodialAddress", CharSet=CharSet.Auto)]
 		internal static extern int RasGetAutodialAddressNT(string lpszAddress, 
			int lpdwReserved, IntPtr lpAutoDialEntries, 
			ref int lpdwcbAutoDialEntries, out int lpdwcAutoDialEntries);

		[DllImport(COREDLL, EntryPoint="RasGetAutodialAddress", CharSet=CharSet.Auto)]
		internal static extern int RasGetAutodialAddressCF(string lpszAddress, 
			int lpdwReserved, IntPtr lpAutoDialEntries, 
			ref int lpdwcbAutoDialEntries, out int lpdwcAutoDialEntries);

		/// <summary>
		/// lpfPassword is marshaled in both directions, so its value after the call comes from the
		/// native side.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasGetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryDialParamsNT(string lpszPhonebook, IntPtr lprasdialparams, ref bool lpfPassword);

		[DllImport(COREDLL, EntryPoint="RasGetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryDialParamsCF(string lpszPhonebook, IntPtr lprasdialparams, ref bool lpfPassword);

		/// <summary>
		/// fRemovePassword tells the native side whether to clear the stored password instead of
		/// saving it.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasSetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryDialParamsNT(string lpszPhoneBook, IntPtr lpRasDialParams, bool fRemovePassword);

		[DllImport(COREDLL, EntryPoint="RasSetEntryDialParams", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryDialParamsCF(string lpszPhoneBook, IntPtr lpRasDialParams, bool fRemovePassword);

		/// <summary>
		/// RasStats is passed by reference, so the structure is copied to native code and the
		/// filled values are copied back.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasGetConnectionStatistics", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectionStatisticsNT(IntPtr hRasConn, ref RasStats lpStatistics);

		[DllImport(COREDLL, EntryPoint="RasGetConnectionStatistics", CharSet=CharSet.Auto)]
		internal static extern int RasGetConnectionStatisticsCF(IntPtr hRasConn, ref RasStats lpStatistics);

		/// <summary>
		/// Uses the same sizing convention as the other enumeration calls; lpcEntries receives the
		/// number of entry names written.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasEnumEntries", CharSet=CharSet.Auto)]
		internal static extern int RasEnumEntriesNT(string reserved, 
			string lpszPhonebook, IntPtr lprasentryname, 
			ref int lpcb, out int lpcEntries);

		[DllImport(COREDLL, EntryPoint="RasEnumEntries", CharSet=CharSet.Auto)]
		internal static extern int RasEnumEntriesCF(string reserved, 
			string lpszPhonebook, IntPtr lprasentryname, 
			ref int lpcb, out int lpcEntries);

		/// <summary>
		/// lpdwEntryInfoSize is in and out: it gives the buffer size and receives the required
		/// size. The device-info arguments are declared as plain ints here.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasGetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryPropertiesNT(
			 string lpszPhonebook, string lpszEntry, 
			 IntPtr lpRasEntry, ref int lpdwEntryInfoSize, 
			 int lpbDeviceInfo, int lpdwDeviceInfoSize);

		[DllImport(COREDLL, EntryPoint="RasGetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasGetEntryPropertiesCF(
			 string lpszPhonebook, string lpszEntry, 
			 IntPtr lpRasEntry, ref int lpdwEntryInfoSize, 
			 int lpbDeviceInfo, int lpdwDeviceInfoSize);

		/// <summary>
		/// Unlike the getter, this takes the entry size and the device-info pointer by value.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasSetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryPropertiesNT(
			 string lpszPhonebook, string lpszEntry, 
			 IntPtr lpRasEntry, int dwEntryInfoSize, 
			 IntPtr lpbDeviceInfo, int dwDeviceInfoSize);

		[DllImport(COREDLL, EntryPoint="RasSetEntryProperties", CharSet=CharSet.Auto)]
		internal static extern int RasSetEntryPropertiesCF(
			 string lpszPhonebook, string lpszEntry, 
			 IntPtr lpRasEntry, int dwEntryInfoSize, 
			 IntPtr lpbDeviceInfo, int dwDeviceInfoSize);

		/// <summary>
		/// Returns 0 when the entry name is acceptable for the given phonebook, otherwise an error
		/// code.
		/// </summary>
		[DllImport(RASDLL, EntryPoint="RasValidateEntryName", CharSet=CharSet.Auto)]
		internal static extern int RasValidateEntryNameNT(string lpszPhonebook, string lpszEntry);

		[DllImport(COREDLL, EntryPoint="RasValidateEntryName", CharSet=CharSet.Auto)]
		internal static extern int RasValidateEntryNameCF(string lpszPhonebook, string lpszEntry);

		[DllImport(RASDLL, EntryPoint="RasDeleteEntry", CharSet=CharSet.Auto)]
		internal static extern int RasDeleteEntryNT(string lpszPhonebook, string lpszEntry);

		[DllImport(COREDLL, EntryPoint="RasDeleteEntry", CharSet=CharSet.Auto)]
		internal static extern int RasDeleteEntryCF(string lpszPhonebook, string lpszEntry);

		/// <summary>
		/// Binds rasdlg.dll with no coredll.dll counterpart, so the dial dialog is available only
		/// through this NT binding. The dialog structure is marshaled in both directions by
		/// reference.
		/// </summary>
		[DllImport("rasdlg.dll", EntryPoint="RasDialDlg", CharSet=CharSet.Auto)]
		internal static extern int RasDialDlgNT(string lpszPhonebook, 
			string lpszEntry, string lpszPhoneNumber, ref MY_RASDIALDLG lpInfo);
	  #endregion


	  #region Helpers

		/// <summary>
		/// Lets callers hold the notifier as Object so one call shape serves both variants.
		/// </summary>
		internal static int RasDialHelperNT(IntPtr lpRasDialExtensions, 
			string lpszPhonebook, IntPtr lpRasDialParams, 
			int dwNotifierType, Object lpvNotifier, 
			ref IntPtr lphRasConn)
		{
			// The cast throws InvalidCastException when the object is not a delegate. A null
			// notifier passes through as null.
			int retval = RasDialNT(lpRasDialExtensions, lpszPhonebook, lpRasDialParams, dwNotifierType, 
				(Delegate)lpvNotifier, ref lphRasConn);
			return retval;
		}

		internal static int RasDialHelperCF(IntPtr lpRasDialExtensions, 
			string lpszPhonebook, IntPtr lpRasDialParams, 
			int dwNotifierType, Object lpvNotifier, 
			ref IntPtr lphRasConn)
		{
			// Unboxes the notifier, so it must be a boxed IntPtr. A null object throws
			// NullReferenceException, and any other type throws InvalidCastException.
			int retval = RasDialCF(lpRasDialExtensions, lpszPhonebook, lpRasDialParams, dwNotifierType, 
				(IntPtr)lpvNotifier, ref lphRasConn);
			return retval;
		}
		
	  #endregion
 
	}
}
