/*
 * Reads the current user's Internet Settings proxy values from the registry and turns them into
 * ProxyEntry objects. GetProxyServers splits the semicolon-separated server list. FindProxy and
 * GetProxies parse each item. GetProxyHost and GetProxyPort unwrap the first matching entry,
 * falling back to "" or 0 when none matches.
 */
namespace SyleNia
{
    using System;
    using System.Windows.Forms;
    using Microsoft.Win32;

    internal sealed class ProxySettings
    {
        private const string InternetSettingsKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        internal static string GetProxyHost(string scheme)
        {
            ProxyEntry entry = FindProxy(scheme);
            return entry != null ? entry.Host : "";
        }

        internal static int GetProxyPort(string scheme)
        {
            ProxyEntry entry = FindProxy(scheme);
            return entry != null ? entry.Port : 0;
        }

        private static string ReadRegistryValue(RegistryKey root, string subKey, string name)
        {
            try
            {
                // Any failure, such as a missing key or value, lands in the catch, so callers get
                // "" instead of an exception.
                return root.OpenSubKey(subKey).GetValue(name).ToString();
            }
            catch
            {
            }
            return "";
        }

        private static string[] GetProxyServers()
        {
            // Only an exact "0" disables the list. A missing ProxyEnable value reads as "", so the
            // server list is still read.
            if (ReadRegistryValue(Registry.CurrentUser, InternetSettingsKey, "ProxyEnable") == "0")
            {
                return new string[0];
            }
            string servers = ReadRegistryValue(Registry.CurrentUser, InternetSettingsKey, "ProxyServer");
            // A missing ProxyServer value gives "", which splits into one empty item. ProxyEntry
            // parses that as scheme "http" with an empty host and port 0.
            return servers.Split(';');
        }

        internal static ProxyEntry FindProxy(string scheme)
        {
            string[] servers = GetProxyServers();
            // The requested scheme is passed through the same helper that ProxyEntry applies to
            // scheme prefixes, so both sides of the comparison below go through one function.
            scheme = Win32ServiceMonitor.NormalizeDirectory<string>(scheme, 340, 338);
            for (int i = 0; i < servers.Length; i++)
            {
                var entry = new ProxyEntry(servers[i]);
                // The first matching item wins. Later items with the same scheme are ignored, and
                // null means no match.
                if (scheme == entry.Scheme)
                {
                    return entry;
                }
            }
            return null;
        }

        internal static ProxyEntry[] GetProxies()
        {
            string[] servers = GetProxyServers();
            // There is one entry per split item, including empty ones, so the array is never null.
            var entries = new ProxyEntry[servers.Length];
            for (int i = 0; i < servers.Length; i++)
            {
                entries[i] = new ProxyEntry(servers[i]);
            }
            return entries;
        }

        internal static void SetSelectionStart<T0>(T0 textBox, int start, char key1, char key2) where T0 : TextBoxBase
        {
            textBox.SelectionStart = start;
        }

        internal static string NormalizeCase<T0>(T0 value, short key1, short key2) where T0 : class
        {
            // A value that is not a string makes the cast null, and the call throws a
            // NullReferenceException.
            return (value as string).ToLowerInvariant();
        }
    }
}
