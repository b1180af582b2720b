/*
 * Picks, once per process, which native remote-access entry points the rest of the code reaches
 * through a set of public static delegate fields. The static constructor first clears every field,
 * then reads the OS platform and binds each field to either the Compact Framework (CF) or the NT
 * variant in RasNativeMethods. Callers never pick a variant themselves: they invoke the field, and
 * the runtime runs the static constructor before the first field access. On WinCE the dial-dialog
 * field stays null, so code that uses it must check for null first.
 */
using System;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
  /// <summary>
  /// Only holds delegate types and the fields bound to them; it has no instance members, so it is
  /// only used through its static fields.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class Ras 
  {
    /// <summary>
    /// Each delegate returns an int status code from the bound native method, and callers read
    /// results through it and through ref or out parameters.
    /// </summary>
    public delegate int RasConnectionNotificationDelegate(IntPtr hrasconn, IntPtr hEvent, int dwFlags);
    public delegate int RasDeleteEntryDelegate(string lpszPhonebook, string lpszEntry);
    /// <summary>
    /// lphRasConn is passed by ref so the bound method can write back the connection handle. The
    /// notifier is typed object, so a callback delegate or another handle can be passed without
    /// changing the signature.
    /// </summary>
    public delegate int RasDialDelegate(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, object lpvNotifier, ref IntPtr lphRasConn);
    /// <summary>
    /// The dialog info struct is passed by ref so the bound method can read its fields and write
    /// its results back.
    /// </summary>
    public delegate int RasDialDlgDelegate(string lpszPhonebook, string lpszEntry, string lpszPhoneNumber, ref MY_RASDIALDLG lpInfo);
    /// <summary>
    /// The buffer pointer, ref size and out count follow the shape of the Win32 RAS enumeration
    /// calls: lpcb carries the buffer size in bytes in and the needed size out, and the count
    /// receives how many items were written. The device and phonebook-entry delegates below use the
    /// same pattern.
    /// </summary>
    public delegate int RasEnumConnectionsDelegate(IntPtr lprasconn, ref int lpcb, out int lpcConnections);
    public delegate int RasEnumDevicesDelegate(IntPtr lpRasDevInfo, ref int lpcb, out int lpcDevices);
    public delegate int RasEnumEntriesDelegate(string reserved, string lpszPhonebook, IntPtr lprasentryname, ref int lpcb, out int lpcEntries);
    public delegate int RasGetAutodialAddressDelegate(string lpszAddress, int lpdwReserved, IntPtr lpAutoDialEntries, ref int lpdwcbAutoDialEntries, out int lpdwcAutoDialEntries);
    public delegate int RasGetConnectStatusDelegate(IntPtr hrasconn, IntPtr lpRasConnStatus);
    public delegate int RasGetConnectionStatisticsDelegate(IntPtr hRasConn, ref RasStats lpStatistics);
    public delegate int RasGetCredentialsDelegate(string lpszPhonebook, string lpszEntry, IntPtr lpCredentials);
    public delegate int RasGetEntryDialParamsDelegate(string lpszPhonebook, IntPtr lprasdialparams, ref bool lpfPassword);
    public delegate int RasGetEntryPropertiesDelegate(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, ref int lpdwEntryInfoSize, int lpbDeviceInfo, int lpdwDeviceInfoSize);
    /// <summary>
    /// The caller allocates the char array and passes its length in cBufSize. The bound method
    /// fills that array with the message text for uErrorValue.
    /// </summary>
    public delegate int RasGetErrorStringDelegate(int uErrorValue, char[] lpszErrorString, [In] int cBufSize);
    public delegate int RasHangUpDelegate(IntPtr hrasconn);
    public delegate int RasSetEntryDialParamsDelegate(string lpszPhoneBook, IntPtr lpRasDialParams, bool fRemovePassword);
    public delegate int RasSetEntryPropertiesDelegate(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, int dwEntryInfoSize, IntPtr lpbDeviceInfo, int dwDeviceInfoSize);
    public delegate int RasValidateEntryNameDelegate(string lpszPhonebook, string lpszEntry);
    
    /// <summary>
    /// Runs once, before the first access to any field, so every call through a field already sees
    /// the platform-specific binding.
    /// </summary>
    static Ras() 
    {
      // Every field is cleared up front. Any field that the chosen branch does not bind then stays
      // null instead of holding a stale delegate, and on WinCE that is what leaves RasDialDlg
      // null.
      RasDial = null;
      RasHangUp = null;
      RasGetErrorString = null;         
      RasEnumConnections = null;
      RasEnumDevices = null;
      RasGetConnectStatus = null;            
      RasConnectionNotification = null;
      RasGetCredentials = null;        
      RasGetAutodialAddress = null;           
      RasGetEntryDialParams = null;
      RasSetEntryDialParams = null;  
      RasGetConnectionStatistics = null; 
      RasEnumEntries = null;
      RasGetEntryProperties = null;
      RasSetEntryProperties = null;
      RasValidateEntryName = null;
      RasDeleteEntry = null;
      RasDialDlg = null;

      // The platform value alone decides the branch. WinCE gets the CF bindings, and every other
      // platform, including desktop Windows and any non-Windows value, gets the NT bindings.
      PlatformID pid = System.Environment.OSVersion.Platform;
    	
      // This branch binds seventeen of the eighteen fields. It has no RasDialDlg assignment, so
      // that field keeps the null set above.
      if (pid == PlatformID.WinCE) 
      {
        /* The Compact Framework is running. */
        RasDial = new RasDialDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasDialHelperCF);
        RasHangUp = new RasHangUpDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasHangUpCF);
        RasGetErrorString = new RasGetErrorStringDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetErrorStringCF);         
        RasEnumConnections = new RasEnumConnectionsDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasEnumConnectionsCF);
        RasEnumDevices = new RasEnumDevicesDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasEnumDevicesCF);
        RasGetConnectStatus = new RasGetConnectStatusDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetConnectStatusCF);            
        RasConnectionNotification = new RasConnectionNotificationDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasConnectionNotificationCF);
        RasGetCredentials = new RasGetCredentialsDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetCredentialsCF);        
        RasGetAutodialAddress = new RasGetAutodialAddressDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetAutodialAddressCF);           
        RasGetEntryDialParams = new RasGetEntryDialParamsDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetEntryDialParamsCF);
        RasSetEntryDialParams = new RasSetEntryDialParamsDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasSetEntryDialParamsCF);  
        RasGetConnectionStatistics = new RasGetConnectionStatisticsDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetConnectionStatisticsCF); 
        RasEnumEntries = new RasEnumEntriesDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasEnumEntriesCF);
        RasGetEntryProperties = new RasGetEntryPropertiesDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetEntryPropertiesCF);
        RasSetEntryProperties = new RasSetEntryPropertiesDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasSetEntryPropertiesCF);
        RasValidateEntryName = new RasValidateEntryNameDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasValidateEntryNameCF);
        RasDeleteEntry = new RasDeleteEntryDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasDeleteEntryCF);
      } 
      else 
      {
        // The NT branch binds the same seventeen fields to their NT counterparts and also binds
        // RasDialDlg, so all eighteen fields are non-null here.
        RasDial = new RasDialDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasDialHelperNT);
        RasHangUp = new RasHangUpDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasHangUpNT);
        RasGetErrorString = new RasGetErrorStringDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetErrorStringNT);         
        RasEnumConnections = new RasEnumConnectionsDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasEnumConnectionsNT);
        RasEnumDevices = new RasEnumDevicesDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasEnumDevicesNT);
        RasGetConnectStatus = new RasGetConnectStatusDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetConnectStatusNT);            
        RasConnectionNotification = new RasConnectionNotificationDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasConnectionNotificationNT);
        RasGetCredentials = new RasGetCredentialsDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetCredentialsNT);        
        RasGetAutodialAddress = new RasGetAutodialAddressDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetAutodialAddressNT);           
        RasGetEntryDialParams = new RasGetEntryDialParamsDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetEntryDialParamsNT);
        RasSetEntryDialParams = new RasSetEntryDialParamsDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasSetEntryDialParamsNT);  
        RasGetConnectionStatistics = new RasGetConnectionStatisticsDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetConnectionStatisticsNT); 
        RasEnumEntries = new RasEnumEntriesDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasEnumEntriesNT);
        RasGetEntryProperties = new RasGetEntryPropertiesDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasGetEntryPropertiesNT);
        RasSetEntryProperties = new RasSetEntryPropertiesDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasSetEntryPropertiesNT);
        RasValidateEntryName = new RasValidateEntryNameDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasValidateEntryNameNT);
        RasDeleteEntry = new RasDeleteEntryDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasDeleteEntryNT);
        // Only this branch binds the dial-dialog delegate. On WinCE, invoking RasDialDlg without a
        // null check throws NullReferenceException.
        RasDialDlg = new RasDialDlgDelegate(nsoftware.Sys.Internal.Public.RasNativeMethods.RasDialDlgNT);
      }
    }
  	    
    /// <summary>
    /// The fields are public, static and writable, so any code can replace a binding at run time. A
    /// new value affects every later caller in the process.
    /// </summary>
    public static RasDialDelegate RasDial;                   
    public static RasHangUpDelegate RasHangUp;
    public static RasGetErrorStringDelegate RasGetErrorString;
    public static RasEnumConnectionsDelegate RasEnumConnections;          
    public static RasEnumDevicesDelegate RasEnumDevices;
    public static RasGetConnectStatusDelegate RasGetConnectStatus;
    public static RasConnectionNotificationDelegate RasConnectionNotification;  
    public static RasGetCredentialsDelegate RasGetCredentials;        
    public static RasGetAutodialAddressDelegate RasGetAutodialAddress;           
    public static RasGetEntryDialParamsDelegate RasGetEntryDialParams;
    public static RasSetEntryDialParamsDelegate RasSetEntryDialParams;  
    public static RasGetConnectionStatisticsDelegate RasGetConnectionStatistics; 
    public static RasEnumEntriesDelegate RasEnumEntries;
    public static RasGetEntryPropertiesDelegate RasGetEntryProperties;
    public static RasSetEntryPropertiesDelegate RasSetEntryProperties;
    public static RasValidateEntryNameDelegate RasValidateEntryName;
    public static RasDeleteEntryDelegate RasDeleteEntry;
    public static RasDialDlgDelegate RasDialDlg;
  }
}
