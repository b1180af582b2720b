/*
 * Reads a registry value as text under HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER. It returns an
 * empty string instead of throwing when the key or value is absent.
 */
using System;
using Microsoft.Win32;

namespace shared30l
{
	internal sealed class RegistryReader
	{
		public static string ReadLocalMachineValue(string path, string name)
		{
			string result = RegistryReader.ReadValue(Registry.LocalMachine, path, name);
			return result;
		}
		
		public static string ReadCurrentUserValue(string path, string name)
		{
			string result = RegistryReader.ReadValue(Registry.CurrentUser, path, name);
			return result;
		}
		
		private static string ReadValue(RegistryKey root, string path, string name)
		{
			string value;
			RegistryKey key = root.OpenSubKey(path);
			string result;
			bool missing = key == null;
			if (missing)
			{
				result = string.Empty;
			}
			else
			{
				try
				{
					// A missing value makes GetValue return null, and the exception from ToString
					// is caught to yield an empty string.
					value = key.GetValue(name).ToString();
				}
				catch (Exception)
				{
					value = string.Empty;
				}
				result = value;
			}
			return result;
		}
	}
}
