using System;

namespace nsoftware.Sys.Internal.Public
{
    /// <summary>
    /// Sets properties to use in Kerberos authentication
    /// </summary>
    public class Kerberos
    {
        /// <summary>
        /// Every instance method forwards to this authenticator, while the static members act on
        /// state shared by all instances.
        /// </summary>
        private AS2Connector34y.KerberosAuthenticator kerberos = null;

        /// <summary>
        ///  Default constructor.
        ///</summary>
        public Kerberos() { kerberos = new AS2Connector34y.KerberosAuthenticator(); }

        /// <summary>
        /// Releases the wrapped authenticator; the instance methods forward to that same object.
        /// </summary>
        public void Dispose()
        {
            kerberos.Dispose();
        }

        /// <summary>
        ///<para> Enable or disable credential caching.  </para>
        ///</summary>
        ///<param name="val">True to cache credentials, False otherwise.</param>
        public static void SetCacheCredentials(System.Boolean val)
        {
            AS2Connector34y.KerberosAuthenticator.SetCacheEnabled(val);

        }

        /// <summary>
        ///<para> Determine if credential caching has been enabled.  </para>
        ///</summary>
        ///<returns> True if credential caching is enabled and False if not.</returns>
        public static System.Boolean GetCacheCredentials()
        {
            bool ret = AS2Connector34y.KerberosAuthenticator.IsCacheEnabled();
            return ret;
        }

        /// <summary>
        ///<para> Free all cached credentials.  </para>
        ///</summary>
        public static void ReleaseCachedCredentials()
        {
            AS2Connector34y.KerberosAuthenticator.ExpireCredentials();

        }

        /// <summary>
        ///<para> Get the credential cache expiration time.</para>
        ///</summary>
        public static int GetCredentialExpiration()
        {
            int ret = AS2Connector34y.KerberosAuthenticator.GetCacheTimeout();
            return ret;
        }

        /// <summary>
        ///<para> Set the credential cache expiration time.</para>
        ///</summary>
        public static void SetCredentialExpiration(System.Int32 secs)
        {
            AS2Connector34y.KerberosAuthenticator.SetCacheTimeout(secs);

        }

        /// <summary>
        ///<para> Find the appropriate domain controller.</para>
        ///</summary>
        public static System.String GetDefaultDC(System.String[] refAddress)
        {
            string ret = AS2Connector34y.KerberosAuthenticator.FindDomainController(refAddress);
            return ret;
        }

        /// <summary>
        ///<para> Check if Windows is using Kerberos.</para>
        ///</summary>
        ///<returns> True if Kerberos is in use, and False otherwise.</returns>
        public System.Boolean IsKerberos()
        {
            bool ret = kerberos.UsesKerberos();
            return ret;
        }

        /// <summary>
        ///<para> Select the Kerberos security protocol to use.</para>
        ///</summary>
        public void SetProtocol(System.String protocol)
        {
            kerberos.SetPackageName(protocol);

        }

        /// <summary>
        ///<para> Set user credentials to log in as.</para>
        ///</summary>
        ///<param name="user">Username for login credentials.</param>
        ///<param name="domain">Domain for login credentials.</param>
        ///<param name="password">Password for login credentials.</param>
        public void SetCredentials(System.String user, System.String domain, System.String password)
        {
            kerberos.SetCredentials(user, domain, password);

        }

        /// <summary>
        ///<para> Aquire the logged in user credentials.</para>
        ///</summary>
        ///<param name="principal">The name of the clients kerberos principal.</param>
        ///<param name="serverSide">Determines if the credentials are for a client or a server.</param>
        public void AcquireCredentials(System.String principal, System.Boolean serverSide)
        {
            kerberos.InitializeContext(principal, serverSide);

        }

        /// <summary>
        ///<para> Get the user name to be used for subsequent Kerberos authentication.</para>
        ///</summary>
        public System.String GetUserName()
        {
            string ret = kerberos.GetUserName();
            return ret;
        }

        /// <summary>
        ///<para> Return a handle to the security token for user authentication.</para>
        ///</summary>
        public System.IntPtr GetTokenHandle()
        {
            IntPtr ret = kerberos.GetSecurityToken();
            return ret;
        }

        /// <summary>
        ///<para> Close a security handle acquired by using GetTokenHandle.</para>
        ///</summary>
        ///<param name="handle">The handle to close.</param>
        public void CloseTokenHandle(System.IntPtr handle)
        {
            kerberos.CloseToken(handle);

        }

        /// <summary>
        ///<para> Authenticate the Kerberos session for a specific service.</para>
        ///</summary>
        ///<param name="principal">The service principal.</param>
        ///<param name="withDelegation">Indicates if trusted delegation will be used.</param>
        ///<param name="serverSide">Indicates if this is a client or server side authentication request.</param>
        ///<param name="inputData">The token input data for authenticating. May be Empty.</param>
        ///<param name="outData">The token output data from the authentication</param>
        public System.Boolean Authenticate(System.String principal, System.Boolean withDelegation, System.Boolean serverSide, System.Byte[] inputData, out System.Byte[] outData)
        {
            bool ret = kerberos.GenerateToken(principal, withDelegation, serverSide, inputData, out outData);
            return ret;
        }

        /// <summary>
        ///<para> Sign the input token for encryption purposes.</para>
        ///</summary>
        ///<param name="toSign">The data to be signed.</param>
        public System.Byte[] Sign(System.Byte[] toSign)
        {
            byte[] ret = kerberos.EncryptMessage(toSign);
            return ret;
        }

        /// <summary>
        ///<para> Verify the signed data packet containing the client SASL/Kerberos signature.</para>
        ///</summary>
        ///<param name="toSign">The data to be verified.</param>
        ///<param name="signature">The encrypted signature to be verified.</param>
        public void VerifySignature(System.Byte[] toSign, System.Byte[] signature)
        {
            kerberos.VerifyMessage(toSign, signature);

        }

        /// <summary>
        ///<para> Retrieve the default realm of a target host.</para>
        ///</summary>
        ///<param name="targetHost">The target server to obtain the realm from.</param>
        public System.String GetDefaultRealm(System.String targetHost)
        {
            string ret = kerberos.FindDomainControllerForDomain(targetHost);
            return ret;
        }

        internal sealed class ConnectionState
        {
            internal AS2Connector34y.IntegerEncoder Primary;
            internal AS2Connector34y.IntegerEncoder Secondary;
            internal AS2Connector34y.IntegerEncoder Tertiary;
        }
    }
}
