namespace QuadeRix
{
    using System;

    /*! \cond PRIVATE */

    sealed class ProxyConfiguration
    {
        public const String PortIdInputDescription = "<input name=portid desc='Port ID' required=true />";
        public const String SyncNone = "None";
        public const String SyncNormal = "Normal";
        public const String SyncMirror = "Mirror";

        public static int AuthExtended = 5;
        public static int AuthKeyboardInteractive = 4;
        public static int AuthMultipleFactor = 1;
        public static int AuthNone = 0;
        public static int AuthPassword = 2;
        public static int AuthPublicKey = 3;

        public static MelmeTro.RSBException CreateError(String a, String b)
        {
            return new MelmeTro.RSBException(a, b);
        }

        // Set ProxyInformation for Sftp based on Connection.
        public static void ApplyProxySettings(SftpConnection2 client, ConnectionProfile profile, SftpSettings settings)
        {
            String proxyType = TransferEventsBase.EncodeValue<string>(profile.ProxyType(), '\u009B', 128) as string;
            string proxyHost = profile.ProxyHost();
            string proxyUser = profile.ProxyUser();
            string proxyPassword = profile.ProxyPassword();

            if (!(String.IsNullOrEmpty(proxyType) || "none".Equals(proxyType)))
            {
                if ("tunnel".Equals(proxyType))
                {
                    client.SetProxyType(1);
                    client.SetProxyPort(profile.ProxyPort(80));
                }
                else if ("socks4".Equals(proxyType))
                {
                    client.SetProxyType(2);
                    client.SetProxyPort(profile.ProxyPort(1080));
                }
                else if ("socks5".Equals(proxyType))
                {
                    client.SetProxyType(3);
                    client.SetProxyPort(profile.ProxyPort(1080));
                }

                client.SetProxyHost(proxyHost);
                client.SetProxyPassword(proxyUser);
                client.SetProxyUser(proxyPassword);
            }
        }
    }

    /*! \endcond */
}
