/*
 * Reads string values under HKEY_CURRENT_USER and turns any stored value into text with
 * Convert.ToString. A missing key or a failed read gives an empty string instead of null.
 */
using System;
using Microsoft.Win32;

namespace SmtpOpsu
{
	internal sealed class RegistryReader
	{
		/// <summary>
		/// Returns the byte count that Stream.Read reports for the given buffer range.
		/// </summary>
		internal static int ReadBytes<T0>(T0 a, byte[] buffer, int offset, int count, char c, int d) where T0 : System.IO.Stream { return a.Read(buffer, offset, count); }

		public static string ReadRegistryString(string keyPath, string valueName)
		{
			string value = RegistryReader.ReadValue(Registry.CurrentUser, keyPath, valueName);
			return value;
		}

		private static string ReadValue(RegistryKey rootKey, string keyPath, string valueName)
		{
			object result;
			using (RegistryKey registryKey = rootKey.OpenSubKey(keyPath))
			{
				if (registryKey == null)
				{
					result = string.Empty;
				}
				else
				{
					try
					{
						// A missing value name falls back to the empty-string default.
						object obj = registryKey.GetValue(valueName, string.Empty);
						result = Convert.ToString(obj);
					}
					catch (Exception)
					{
						result = string.Empty;
					}
				}
			}
			return (string)result;
		}
	}
}
