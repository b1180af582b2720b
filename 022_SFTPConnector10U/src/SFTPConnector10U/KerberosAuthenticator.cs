/*
 * Thin wrapper over nsoftware.Sys.Internal.Public.Kerberos. Instance methods forward to one
 * Kerberos object created in the constructor, while static methods forward to class-level settings
 * shared by every instance: credential caching and expiration. Authenticate passes an input token
 * in, receives the output token through its out parameter, and returns the library's result
 * unchanged.
 */
namespace SFTPConnector10U
{
    using nsoftware.Sys.Internal.Public;
    using System;

    internal sealed class KerberosAuthenticator
    {
        /// <summary>
        /// Created once in the constructor. Release disposes it, and nothing recreates it.
        /// </summary>
        private nsoftware.Sys.Internal.Public.Kerberos kerberos;

        public KerberosAuthenticator()
        {
            this.kerberos = null;
            this.kerberos = new nsoftware.Sys.Internal.Public.Kerberos();
        }

        /// <summary>
        /// Static: this acts on the library's shared credential cache, not on this instance.
        /// </summary>
        public static void ReleaseCachedCredentials()
        {
            nsoftware.Sys.Internal.Public.Kerberos.ReleaseCachedCredentials();
        }

        public string GetDefaultRealm(string host)
        {
            IConvertible convertible = this.kerberos.GetDefaultRealm(host);
            return (convertible as string);
        }

        /// <summary>
        /// Static setting shared across all authenticators.
        /// </summary>
        public static void SetCacheCredentials(bool cache)
        {
            nsoftware.Sys.Internal.Public.Kerberos.SetCacheCredentials(cache);
        }

        public static int GetCredentialExpiration()
        {
            int credentialExpiration = nsoftware.Sys.Internal.Public.Kerberos.GetCredentialExpiration();
            return credentialExpiration;
        }

        public static bool GetCacheCredentials()
        {
            bool cacheCredentials = nsoftware.Sys.Internal.Public.Kerberos.GetCacheCredentials();
            return cacheCredentials;
        }

        /// <summary>
        /// outputToken is assigned by the library call, and the bool is passed through unchanged.
        /// </summary>
        public bool Authenticate(string target, bool mutual, bool delegation, byte[] inputToken, out byte[] outputToken)
        {
            bool flag = this.kerberos.Authenticate(target, mutual, delegation, inputToken, out outputToken);
            return flag;
        }

        /// <summary>
        /// Static: the expiration value applies to every instance.
        /// </summary>
        public static void SetCredentialExpiration(int expiration)
        {
            nsoftware.Sys.Internal.Public.Kerberos.SetCredentialExpiration(expiration);
        }

        public bool IsKerberos()
        {
            bool flag = this.kerberos.IsKerberos();
            return flag;
        }

        public void AcquireCredentials(string principal, bool inbound)
        {
            this.kerberos.AcquireCredentials(principal, inbound);
        }

        public void SetProtocol(string protocol)
        {
            this.kerberos.SetProtocol(protocol);
        }

        public void SetCredentials(string username, string domain, string password)
        {
            this.kerberos.SetCredentials(username, domain, password);
        }

        public string GetUserName()
        {
            string userName = this.kerberos.GetUserName();
            return userName;
        }

        /// <summary>
        /// The as-cast yields null if the library returns something other than a byte array.
        /// </summary>
        public byte[] SignData(byte[] data)
        {
            object obj2 = this.kerberos.Sign(data);
            return (obj2 as byte[]);
        }

        /// <summary>
        /// Disposes the wrapped object without clearing the field, so later instance calls reach
        /// the disposed object.
        /// </summary>
        public void Release()
        {
            this.kerberos.Dispose();
        }
    }
}
