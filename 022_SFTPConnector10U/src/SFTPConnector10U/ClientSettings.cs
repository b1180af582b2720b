/*
 * The nested ClientSettingsData class holds a flat set of connection, proxy, certificate and
 * policy fields with no logic of its own. The outer class only derives from AsnOctetStringElement
 * and adds nothing.
 */
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class ClientSettings : AsnOctetStringElement
	{
		public ClientSettings()
		{
		}

        /// <summary>
        /// The constructor sets no field, so every field starts at its default of false, 0 or null.
        /// Readers must therefore handle null strings, null references, and zero ports or sizes.
        /// </summary>
        internal sealed class ClientSettingsData
        {
            internal bool IsEnabled;
            internal string HostName;
            internal bool IsSecure;
            internal string UserName;
            internal string Password;
            internal int Port;
            internal ObjectList ProxySettings;
            internal string ProxyHost;
            internal int ProxyPort;
            internal Certificate PrimaryKey;
            internal Certificate SecondaryKey;
            internal Certificate TertiaryKey;
            internal Certificate QuaternaryKey;
            internal bool UseCompression;
            internal bool AllowRetry;
            internal string Fingerprint;
            internal EdiAttachment TimeoutPolicy;
            internal CertificateExchange RetryPolicy;
            internal string Subject;
            internal string Issuer;
            internal string Label;
            internal bool IsTrusted;
            internal FirewallSettings KeyStoreRef;
            internal ConnectionHandler Handler;
            internal ISessionSink Logger;
            internal int BufferSize;
            internal int MaxLength;
            internal string Alias;
            internal string Domain;

            internal ClientSettingsData()
            {
            }
        }
    }
}
