/*
 * Reads a named value under a key path of HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER and returns it
 * as text. A missing key, a missing value or a read that throws all come back as an empty string.
 */
namespace EltaFen
{
    using System;
    using Microsoft.Win32;

    internal sealed class RegistryReader
    {
        public static string ReadLocalMachineValue(string path, string name)
        {
            return (string) ReadValue(Registry.LocalMachine, path, name);
        }

        public static string ReadCurrentUserValue(string path, string name)
        {
            return ReadValue(Registry.CurrentUser, path, name) as string;
        }

        private static string ReadValue(RegistryKey regKey, string path, string name)
        {
           object valueObj = null;
           RegistryKey key = regKey.OpenSubKey(path);

           if (key as RegistryKey == null)
           {
                return string.Empty;
           }

           try
           {
           	  // Convert.ToString turns a null result for a missing value into an empty string, and
           	  // non-string values such as numbers into their text form.
           	  valueObj = Convert.ToString(key.GetValue(name));
           }
            catch (Exception)
            {
				valueObj = string.Empty;
			}

           return valueObj as string;
        }
    }
}
