/*
 * Kerberos is a thin front over one zalvodor.SspiAuthContext. Each instance method forwards to the
 * context built in the constructor, and the static methods call static SspiAuthContext members for
 * credential caching, cache lifetime and domain controller lookup, so they touch no instance. The
 * methods add no checks or state of their own, so any call-order rules and error reporting are
 * those of SspiAuthContext.
 */
namespace nsoftware.Sys.Internal.Public
{
    using System;

    public class Kerberos
    {
        /// <summary>
        /// The one context that every instance method uses; it is created in the constructor and
        /// never reassigned, so it is non-null for the object's whole life.
        /// </summary>
        private zalvodor.SspiAuthContext kerberos = null;
        /// <summary>
        /// Appends the character; position (its place in the current item) is not used.
        /// </summary>
        internal static void t(System.Text.StringBuilder builder, int position, char value, int reserved1, char reserved2)
        {
            builder.Append(value);
        }

        public Kerberos()
        {
            this.kerberos = new zalvodor.SspiAuthContext();
        }

        public void Dispose()
        {
            // Only forwards to the context's Dispose; the field stays set, so later calls still
            // reach the same context.
            this.kerberos.Dispose();
        }

        /// <summary>
        /// Static, so the setting goes to SspiAuthContext as a whole rather than to this.kerberos.
        /// </summary>
        public static void SetCacheCredentials(bool val)
        {
            zalvodor.SspiAuthContext.SetCachingEnabled(val);
        }

        public static bool GetCacheCredentials()
        {
            return zalvodor.SspiAuthContext.IsCachingEnabled();
        }

        public static void ReleaseCachedCredentials()
        {
            zalvodor.SspiAuthContext.CloseAllContexts();
        }

        public static int GetCredentialExpiration()
        {
            return zalvodor.SspiAuthContext.GetCacheLifetime();
        }

        public static void SetCredentialExpiration(int secs)
        {
            // secs is passed on unchanged, with no range check here.
            zalvodor.SspiAuthContext.SetCacheLifetime(secs);
        }

        public static string GetDefaultDC(string[] refAddress)
        {
            return zalvodor.SspiAuthContext.GetDomainControllerName(refAddress);
        }

        public bool IsKerberos()
        {
            return this.kerberos.UsesKerberos();
        }

        public void SetProtocol(string protocol)
        {
            this.kerberos.SetPackageName(protocol);
        }

        public void SetCredentials(string user, string domain, string password)
        {
            this.kerberos.SetCredentials(user, domain, password);
        }

        public void AcquireCredentials(string principal, bool serverSide)
        {
            this.kerberos.InitializeContext(principal, serverSide);
        }

        public string GetUserName()
        {
            return this.kerberos.GetUserName();
        }

        public IntPtr GetTokenHandle()
        {
            return this.kerberos.GetSecurityToken();
        }

        public void CloseTokenHandle(IntPtr handle)
        {
            this.kerberos.CloseToken(handle);
        }

        public bool Authenticate(string principal, bool withDelegation, bool serverSide, byte[] inputData, out byte[] outData)
        {
            // One negotiation step: the result and outData come straight from NegotiateToken,
            // which must assign outData whenever it returns normally, as out requires.
            return this.kerberos.NegotiateToken(principal, withDelegation, serverSide, inputData, out outData);
        }

        public byte[] Sign(byte[] toSign)
        {
            return this.kerberos.WrapMessage(toSign);
        }

        public void VerifySignature(byte[] toSign, byte[] signature)
        {
            // Returns nothing, so a mismatch can only be reported by VerifyMessage itself.
            this.kerberos.VerifyMessage(toSign, signature);
        }

        public string GetDefaultRealm(string targetHost)
        {
            return this.kerberos.QueryDomainController(targetHost);
        }
    }
}
