/*
 * Holds the proxy host, port, credentials, kind, authentication mode and enabled flag, and keeps
 * AuthorizationHeader consistent with them. Setting the user name or password recomputes the
 * header through UpdateAuthorization. Switching the auth mode clears the header, and setting the
 * header directly forces mode 2. Static readers fetch the ProxyEnable and ProxyServer values of
 * the current user's Internet Settings through RegistryReader. RegistryReader turns a missing key
 * or a failed read into an empty string.
 */
using System;
using System.Security.Cryptography;

namespace XmlOpsu
{
    internal sealed class ProxySettings : SecurityHelperBase
    {
        public string AuthorizationHeader = ProviderInfo.EmptyString;
        private string password = ProviderInfo.EmptyString;
        private int port = 80;
        private string host = ProviderInfo.EmptyString;
        private int proxyKind = 0;
        private string userName = ProviderInfo.EmptyString;
        private int authMode = 0;
        private bool enabled = false;
        public ProxySettings()
        { }

        /// <summary>
        /// Produces settings with empty credentials, proxy kind 0 and enabled false.
        /// </summary>
        public ProxySettings(string host, int port) : this(host, port, "", "", 0, false)
        {
        }
        /// <summary>
        /// Credentials are applied while authMode is still 0. Setting the password first, with the
        /// user name still empty, leaves the header cleared. Setting the user name then builds the
        /// Basic header, once both values are non-empty.
        /// </summary>
        public ProxySettings(string host, int port, string userName, string password, int proxyKind, bool enabled)
        { this.SetHost(host);
            this.SetPassword(password);
            this.SetPort(port);
            this.SetProxyKind(proxyKind);
            this.SetUserName(userName);
            this.SetEnabled(enabled);
        }

        public int GetAuthMode()
        { int result = authMode;
            return result;
        }
        public string GetAuthorizationHeader()
        { string result = this.AuthorizationHeader;
            return result;
        }
        public string GetPassword()
        { string result = this.password;
            return result;
        }
        public int GetPort()
        { int result = port;
            return result;
        }
        public string GetHost()
        { string result = host;
            return result;
        }
        public int GetProxyKind()
        { int result = proxyKind;
            return result;
        }
        public int GetProxyKindOrDefault(bool useDefault)
        { int result;
            // The default applies only when the kind is 0 and useDefault is true. Example: kind 0
            // with true gives 3, kind 0 with false gives 0, and kind 2 gives 2 either way.
            bool keep = (proxyKind != 0) || (!useDefault);

            if (!keep)
            {
                result = 3;
            }        else
            {
                result = proxyKind;
            }
            return result;
        }
        public string GetUserName()
        { string result = this.userName;
            return result;
        }
        public bool IsEnabled()
        { bool result = enabled;
            return result;
        }
        /// <summary>
        /// Setting the same mode again keeps the header. A different mode clears the header, and
        /// mode 3 also clears both credentials. The header is not rebuilt here, so it stays empty
        /// until a credential setter runs.
        /// </summary>
        public void SetAuthMode(int mode)
        { bool unchanged = authMode == mode;

            if (!unchanged)
            {
                this.AuthorizationHeader = "";
                unchanged = !(mode == 3);

                if (!unchanged)
                {
                    userName = password = "";
                }
            }    authMode = mode;
        }
        /// <summary>
        /// This assigns mode 2 directly rather than through SetAuthMode, so the credentials
        /// survive. Because mode 2 leaves the header alone in UpdateAuthorization, this header is
        /// kept unless a later credential setter receives an empty value.
        /// </summary>
        public void SetAuthorizationHeader(string value)
        {         this.AuthorizationHeader = value == null ? ProviderInfo.EmptyString : value;
            authMode = 2;
        }
        public void SetPassword(string value)
        { password = ArrayHelper.hM(value);
            UpdateAuthorization();
        }
        public void SetPort(int value)
        {         port = value;
        }
        public void SetHost(string value)
        { host = value != null ? value : ProviderInfo.EmptyString;
        }
        public void SetProxyKind(int value)
        {         proxyKind = value;
        }
        public void SetUserName(string value)
        { userName = ArrayHelper.hM(value);
            UpdateAuthorization();
        }
        public void SetEnabled(bool value)
        {         enabled = value;
        }
        public static bool ReadProxyEnable(bool throwOnError)
        { bool result;

            try
            {
                // Only the string "1" counts as enabled. Any exception yields false, unless
                // throwOnError is set, in which case it is rethrown with its stack intact.
                result = HmacSha1.StringsEqual(RegistryReader.ReadRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable"), "1", 594, 536);
            }
            catch
            {
                if (throwOnError)
                {
                    throw;
                }
                result = false;
            }

            return result;
        }
        public static string ReadProxyServer(bool throwOnError)
        { string result;

            try
            {
                // Failures yield an empty string unless throwOnError is set. A missing key already
                // comes back as an empty string without any exception.
                result = RegistryReader.ReadRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
            }
            catch
            {
                if (throwOnError)
                {
                    throw;
                }
                result = "";
            }
            return result;
        }
        /// <summary>
        /// The header is cleared, and not rebuilt, when either credential is empty. Otherwise mode 0
        /// builds a Basic header; the other modes leave the header unchanged.
        /// </summary>
        private void UpdateAuthorization()
        { bool missing = !((CryptoProvider.GetStringLength(userName, 66, 33) != 0) && (CryptoProvider.GetStringLength(password, 385, 482) != 0));

            if (missing)
            {
                this.AuthorizationHeader = ProviderInfo.EmptyString;
                return;
            }
            switch (authMode)
            {
            case 0:
                // The header is built from the user name, BufferDefaults.jv and the password,
                // concatenated and passed to ArrayHelper.A with 1, after the "Basic " prefix.
                this.AuthorizationHeader = "Basic " + ArrayHelper.A(1, NoMoreElementsException.ConcatStrings(userName, BufferDefaults.jv, password, 95, 103));
                break;
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            case 4:
                break;
            }
        }
        /// <summary>
        /// This is a shallow copy, but every field is a string, int or bool. Changing the clone
        /// through its setters therefore never affects the original.
        /// </summary>
        public override object Clone()
        { object copy = MemberwiseClone();
            return copy;
        }
    }
    /// <summary>
    /// Reads string values from under HKEY_CURRENT_USER.
    /// </summary>
    internal sealed class RegistryReader
    {
        public static string ReadRegistryValue(string keyPath, string valueName)
        { string result = ReadValue(Microsoft.Win32.Registry.CurrentUser, keyPath, valueName);
            return result;
        }
        private static string ReadValue(Microsoft.Win32.RegistryKey root, string keyPath, string valueName)
        { string value;

            // A missing subkey and a failed read or conversion both return an empty string, so
            // callers cannot tell them apart from a stored empty value. Exceptions from opening
            // the key are not caught here.
            Microsoft.Win32.RegistryKey key = HmacSha1.OpenRegistrySubKey(root, keyPath, 594, 597);

            string result;
            bool found = !(key == null);

            if (!found)
            {
                result = string.Empty;
            }        else
            {
                try
                {
                    value = HmacSha384.ObjectToString(FileTransport.ReadRegistryValue(key, valueName, 565, 574), 499, 445);
                }
                catch (Exception)
                {
                    value = string.Empty;
                }                result = value;
            }
            return result;
        }
        internal static System.Collections.Specialized.NameObjectCollectionBase.KeysCollection GetKeysCollection(System.Collections.Specialized.NameObjectCollectionBase collection, int check, int salt)
        {
            return collection.Keys;
        }
    }
}
