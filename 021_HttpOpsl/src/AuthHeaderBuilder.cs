/*
 * Builds the OAuth authorization value for one request and percent-encodes strings for it.
 * CreateSignedUrl copies the values from an OAuthSettings into a new HashComputer, including
 * connection and proxy attributes through ApplyConnectionSettings. It then asks that signer for
 * the result for the given method and URL. UrlEncode is the encoder HashComputer uses for base
 * strings and header values.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace HttpOpsl
{
    public class AuthHeaderBuilder
    {
        /**
         * Gets the authorization header string given the parts.
         */
        public static string CreateSignedUrl(OAuthSettings settings, string method, string url)
        {
            // A new signer for each call means no parameters, nonce or timestamp carry over from
            // an earlier request. The context only decides whether attribute calls are stored at
            // all.
            HashComputer f = new HashComputer(settings.GetContext());
            f.SetConsumerKey(settings.GetClientId());

            f.SetConsumerSecret(settings.GetClientSecret());

            f.SetSignatureMethod(settings.GetSignatureMethod());
            f.SetCallbackUrl(settings.GetCallbackUrl());

            f.SetContentType(settings.GetContentType());

            f.SetVersion(settings.GetVersion());
            f.SetAuthorizationCode(settings.GetAuthorizationCode());

            f.SetLogFile(settings.GetLogFile());
            f.SetVerbosity(settings.GetVerbosity());

            // The settings payload becomes the key bytes. For RSA-SHA1 a non-null value is used as
            // the signature bytes, and null makes the signer obtain them itself.
            f.SetKeyBytes(settings.GetPayload());

            ApplyConnectionSettings(f, settings);

            // Any exception while reading or storing the request body is rethrown wrapped in a
            // WrappedBusException.
            try
            {
                f.SetRequestBody(settings.GetRequestMessage());
            }
            catch (Exception e)
            {
                throw new WrappedBusException(e);
            }

            f.SetOAuthToken(settings.GetToken());
            f.SetTokenSecret(settings.GetTokenSecret());

            // This must come last, because the signer reads every value set above when it builds
            // the result.
            return f.BuildAuthenticatedUrl(method, url);
        }





        /// <summary>CreateSignedUrl and UrlEncode under the names the HTTP operations call.</summary>
        public static string generateAuthSignature(OAuthSettings settings, string method, string url) { return CreateSignedUrl(settings, method, url); }
        public static string urlEncode(string value) { return UrlEncode(value); }

        /**
         * Url encodes a string according to the spec.
         */
        public static string UrlEncode(string value)
        {
            byte[] bytes = null;

            // Encoding works on UTF-8 bytes, so each byte of a non-ASCII character gets its own
            // escape: 'é' becomes '%C3%A9'.
            bytes = new UTF8Encoding().GetBytes(value);

            StringBuilder sb = new StringBuilder();

            for (int j = 0; j < bytes.Length; j++)
            {
                byte current = bytes[j];
                char ch = (char)current;
                // Only these unreserved characters pass through unchanged. Everything else, space
                // included, is escaped, so 'a b~' becomes 'a%20b~'.
                if ("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~".IndexOf(ch) >= 0)
                {
                    sb.Append(ch);
                }
                else
                {
                    // Hex digits are upper-cased and padded to two, so byte 0x0A becomes '%0A' and
                    // '/' becomes '%2F'.
                    sb.Append("%" + Convert.ToString((current > 0 ? current : current + 256), 16).ToUpper().PadLeft(2, '0'));
                }
            }
            return sb.ToString();
        }



        /// <summary>
        /// Copies the connection, firewall, proxy and recording options onto the signer's context
        /// item under fixed attribute names. When the signer has no context these calls have no
        /// effect.
        /// </summary>
        private static void ApplyConnectionSettings(HashComputer signer, OAuthSettings settings)
        {
            signer.SetAttribute("SSLCert", settings.GetSslCert());
            signer.SetAttribute("firewall_server", settings.GetFirewallServer());
            signer.SetAttribute("firewall_type", settings.GetFirewallType());
            signer.SetAttribute("firewall_user", settings.GetFirewallUser());
            signer.SetAttribute("firewall_password", settings.GetFirewallPassword());
            signer.SetAttribute("firewall_port", settings.GetFirewallPort());
            signer.SetAttribute("proxy_auto", settings.GetProxyAuto());
            signer.SetAttribute("proxy_authscheme", settings.GetProxyAuthScheme());
            signer.SetAttribute("proxy_ssltype", settings.GetProxySslType());
            signer.SetAttribute("proxy_server", settings.GetProxyServer());
            signer.SetAttribute("proxy_user", settings.GetProxyUser());
            signer.SetAttribute("proxy_password", settings.GetProxyPassword());
            signer.SetAttribute("proxy_port", settings.GetProxyPort());
            signer.SetAttribute("recordtofile", settings.GetRecordToFile());
        
        }
    }
}
