/*
 * Parses one proxy-list item, either "scheme=host:port" or just "host:port", into its scheme, host
 * and port fields.
 */
namespace SyleNia
{
    using System;
    using System.IO;

    internal sealed class ProxyEntry
    {
        internal string Scheme;
        internal string Host;
        internal int Port;

        internal ProxyEntry(string value)
        {
            int start = value.IndexOf('=');
            // Without '=' the scheme defaults to "http"; otherwise the text before '=' goes
            // through Win32ServiceMonitor.NormalizeDirectory.
            this.Scheme = (start != -1) ? Win32ServiceMonitor.NormalizeDirectory<string>(value.Substring(0, start), 206, 200) : "http";
            // With no '=' this turns -1 into 0, so the host starts at the beginning. For
            // "https=proxy:8080", start is 6, the colon is at 11, Host is "proxy" and Port is
            // 8080.
            start += 1;
            int colon = value.IndexOf(':', start);
            if (colon == -1)
            {
                this.Host = value.Substring(start);
            }
            else
            {
                this.Host = value.Substring(start, colon - start);
                try
                {
                    // A missing or non-numeric port leaves Port at 0.
                    this.Port = int.Parse(value.Substring(colon + 1));
                }
                catch
                {
                }
            }
        }

        internal static bool DirectoryExists<T0>(T0 path, short key1, short key2) where T0 : class
        {
            return Directory.Exists(path as string);
        }
    }
}
