/*
 * Reads a named value under a current-user registry key as a string and returns an empty string
 * when the key cannot be opened or the value cannot be read.
 */
using System;

namespace AS2Connector34y
{
	internal sealed class RegistryHelper
	{
		public static string ReadCurrentUserValue(string keyPath, string valueName)
		{
			object result = RegistryHelper.ReadValue(Microsoft.Win32.Registry.CurrentUser, keyPath, valueName);
			return result as string;
		}

		private static string ReadValue(Microsoft.Win32.RegistryKey rootKey, string keyPath, string valueName)
		{
			Microsoft.Win32.RegistryKey registryKey = rootKey.OpenSubKey(keyPath);
			IConvertible convertible;
			if (registryKey == null)
			{
				convertible = string.Empty;
			}
			else
			{
				try
				{
					// GetValue returns null for a missing value, so ToString throws here and the
					// catch turns that into an empty string.
					convertible = registryKey.GetValue(valueName).ToString();
				}
				catch (Exception)
				{
					convertible = string.Empty;
				}
			}
			return (string)convertible;
		}
	}
}
