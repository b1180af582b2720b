/*
 * Reads string values from the Windows registry under HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER,
 * with both public readers passing through ReadValue. ReadValue turns a key that is not found, or
 * any exception while the value is read, into an empty string. Callers therefore get a string
 * instead of an exception from those steps.
 */
using System;

namespace FenreNix {
internal sealed class RegistryHelper
{
	public static string ReadLocalMachineValue(string keyPath, string valueName) {
		object obj = ReadValue(Microsoft.Win32.Registry.LocalMachine, keyPath, valueName);
		return (string)obj;
	}

	public static string ReadCurrentUserValue(string keyPath, string valueName) {
		object obj = ReadValue(Microsoft.Win32.Registry.CurrentUser, keyPath, valueName);
		return (string)obj;
	}

	private static string ReadValue(Microsoft.Win32.RegistryKey root, string keyPath, string valueName) {
		object obj;
		// A null here means the key path was not opened; the empty string is returned without
		// reading a value.
		Microsoft.Win32.RegistryKey registryKey = PathNode.w<string, Microsoft.Win32.RegistryKey>(root, keyPath, 545, 617);
		if (registryKey == null) {
			obj = string.Empty;
		}
		else {
			try {
				obj = DeflaterEngine.E<object>(ContentInfoHandler.L<string, Microsoft.Win32.RegistryKey>(registryKey, valueName, '˧', '˘'), 'Ȩ', 584);
			}
			catch (Exception) {
				obj = string.Empty;
			}
		}
		return (string)obj;
	}

	internal static System.Globalization.DateTimeFormatInfo GetDateTimeFormat<T0>(T0 culture, int check1, short check2) where T0 : System.Globalization.CultureInfo {
		return culture.DateTimeFormat;
	}

	/// <summary>
	/// The result goes through as, so anything that is not a SecHandle comes back as null; check1
	/// and check2 are not read.
	/// </summary>
	internal static nsoftware.Sys.Internal.Public.SecHandle AcquireCredentialsHandle<T0, T1, T2>(int mode, bool flag1, bool flag2, bool flag3, int options, T2 principal, T0 package, nint authData, T1 handle, char check1, short check2) where T0 : class where T1 : nsoftware.Sys.Internal.Public.SecHandle where T2 : class {
		object result = nsoftware.Sys.Internal.Public.CertLib.AcquireCredentials(mode, flag1, flag2, flag3, options, (string)(object)principal, (string)(object)package, authData, (nsoftware.Sys.Internal.Public.SecHandle)handle);
		return result as nsoftware.Sys.Internal.Public.SecHandle;
	}
}
}
