/*
 * Reads a registry value as a string from HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER. The key is
 * opened read-only, and String.Empty comes back whenever the key or value is missing or the read
 * throws.
 */
using System;
using Microsoft.Win32;

namespace QuadeRix
{
	internal sealed class RegistryReader2
	{
		static public String ReadLocalMachineValue(String keyName, String valueName)
		{
			return getRegValue(Registry.LocalMachine, keyName, valueName);
		}

		static public String ReadCurrentUserValue(String keyName, String valueName)
		{
			return getRegValue(Registry.CurrentUser, keyName, valueName);
		}

		static private String getRegValue(RegistryKey root, String keyName, String valueName)
		{
			Microsoft.Win32.RegistryKey dynamicRef_ = root.OpenSubKey(keyName, false);
			if ((dynamicRef_ == null))
			{
				return String.Empty;
			}
			try
			{
				// Values that are not strings come back through ToString.
				return (String)(dynamicRef_.GetValue(valueName) == null ? String.Empty : dynamicRef_.GetValue(valueName).ToString());
			}
			catch (Exception)
			{
				return String.Empty;
			}
		}

	}
}
