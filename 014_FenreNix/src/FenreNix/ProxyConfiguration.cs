/*
 * Reads the current user's Windows proxy settings from the registry and turns them into ProxyEntry
 * objects. GetProxyServers reads ProxyEnable and, unless it equals "0", splits the ProxyServer
 * value on semicolons. FindMatchingProxy parses each part and returns the first whose scheme
 * matches the normalized argument. GetProxyAddress and GetProxyPort take their host or port from
 * that match. The registry is read again on every call, so nothing is cached.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Win32;

namespace FenreNix
{
	internal sealed class ProxyConfiguration
	{
		private const string InternetSettingsKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";

		internal static string GetProxyAddress(string b)
		{
			object obj = ProxyConfiguration.FindMatchingProxy(b);
			return ((ProxyEntry)obj) != null ? (obj as ProxyEntry).Host : string.Empty;
		}
		
		internal static int GetProxyPort(string b)
		{
			object obj = ProxyConfiguration.FindMatchingProxy(b);
			return ((ProxyEntry)obj) != null ? (obj as ProxyEntry).Port : 0;
		}
		
		private static string ReadRegistryValue(RegistryKey b, string c, string d)
		{
			object result;
			try
			{
				result = DeflaterEngine.E<object>(ContentInfoHandler.L<string, RegistryKey>(PathNode.w<string, RegistryKey>(b, c, 81, 25), d, '\u0170', '\u014F'), '\u008D', 237);
			}
			catch
			{
				// Any exception while opening or reading the key becomes an empty string, so
				// callers never see a registry failure.
				result = string.Empty;
			}
			return result as string;
		}
		
		private static string[] GetProxyServers()
		{
			string[] result;
			// A disabled proxy gives an empty array, so every lookup then finds nothing.
			if (StringMatcher.StringEquals<string, string>(ProxyConfiguration.ReadRegistryValue(Registry.CurrentUser, InternetSettingsKey, "ProxyEnable"), "0", '-', '9'))
			{
				result = new string[0];
			}
			
			else
			{
				result = DataContent.SplitText<string>(ProxyConfiguration.ReadRegistryValue(Registry.CurrentUser, InternetSettingsKey, "ProxyServer"), new char[] { ';' }, 270, '\u016E') as string[];
			}
			return result;
		}

		internal static ProxyEntry FindMatchingProxy(string b)
		{
			string[] array = ProxyConfiguration.GetProxyServers();
			// The requested scheme goes through the same NormalizeText helper that ProxyEntry
			// applies to parsed schemes before the two are compared.
			b = SignerInfoHandler.NormalizeText<string>(b, 523, 593);
			int i = 0;
			while (i < array.Length)
			{
				string b2 = array[i];
				ProxyEntry entry = new ProxyEntry(b2);
				if (StringMatcher.StringEquals<string, string>(b, entry.Scheme, '\u0113', '\u0107'))
				{
					return entry;
				}
				i++;
			}
			// No match, including an empty server list, returns null; GetProxyAddress and
			// GetProxyPort turn that into an empty host and port 0.
			return null;
		}

		internal static ProxyEntry[] GetProxyEntries()
		{
			string[] array = ProxyConfiguration.GetProxyServers();
			ProxyEntry[] array2 = new ProxyEntry[array.Length];
			int num = 0;
			while (num < array.Length)
			{
				array2[num] = new ProxyEntry(array[num]);
				num++;
			}
			return array2;
		}

		internal static int GetDay(ref DateTime b, int c, int d)
		{
			// Returns only the day of the month; c and d are ignored.
			return b.Day;
		}

		internal static Stream EndGetRequestStream<T0, T1>(T1 b, T0 c, short d, short e) where T0 : IAsyncResult where T1 : WebRequest
		{
			// Returns null unless d xor e equals 31; only then is the request stream ended.
			if ((d ^ e) != 31)
			{
				return null;
			}
			return b.EndGetRequestStream(c);
		}
	}
}
