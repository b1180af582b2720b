/*
 * Gives one authentication session a flat set of calls. Instance methods forward to the session
 * created in the constructor, and Dispose releases it. Static methods change credential-cache
 * settings held by the session type, so they apply to every instance rather than one.
 */
namespace nsoftware.Sys.Internal.Public
{
	using System;

	public class Kerberos
	{
		/// <summary>
		/// Created once per instance and used by every instance method; after Dispose it must not
		/// be used.
		/// </summary>
		SFTPConnector10U.KerberosSession kerberos = null;

		public Kerberos()
		{
			this.kerberos = new SFTPConnector10U.KerberosSession();
		}

		public void Dispose()
		{
			kerberos.Dispose();
		}

		/// <summary>
		/// Enables or disables credential caching for all sessions, not only this one.
		/// </summary>
		public static void SetCacheCredentials(bool val) 
		{
			SFTPConnector10U.KerberosSession.SetCacheEnabled(val);
		}

		public static bool GetCacheCredentials() 
		{
			return SFTPConnector10U.KerberosSession.IsCacheEnabled();
		}

		public static void ReleaseCachedCredentials() 
		{
			SFTPConnector10U.KerberosSession.ClearSessions();
		}

		public static int GetCredentialExpiration() 
		{
			return SFTPConnector10U.KerberosSession.GetCacheLifetime();
		}

		/// <summary>
		/// Seconds are passed to the session type unchanged, with no range check here.
		/// </summary>
		public static void SetCredentialExpiration(int secs) 
		{
			SFTPConnector10U.KerberosSession.SetCacheLifetime(secs);
		}

		public static string GetDefaultDC(string[] refAddress) 
		{
			return SFTPConnector10U.KerberosSession.GetDomainName(refAddress);
		}

		public bool IsKerberos() 
		{
			return this.kerberos.IsKerberosPackage();
		}

		public void SetProtocol(string protocol) 
		{
			this.kerberos.SetPackageName(protocol);
		}

		public void SetCredentials(string user, string domain, string password) 
		{
			this.kerberos.SetCredentials(user, domain, password);
		}

		/// <summary>
		/// Forwards to EnsureContext, so it needs the credentials or package set earlier on the
		/// same session.
		/// </summary>
		public void AcquireCredentials(string principal, bool serverSide) 
		{
			this.kerberos.EnsureContext(principal, serverSide);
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
			this.kerberos.CloseTokenHandle(handle);
		}

		/// <summary>
		/// Returns the session's result and passes its output token back through outData for the
		/// caller to send to the peer.
		/// </summary>
		public bool Authenticate(String principal, bool withDelegation, bool serverSide, Byte[] inputData, out Byte[] outData) 
		{
			return this.kerberos.AuthenticateToken(principal, withDelegation, serverSide, inputData, out outData);
		}


		/// <summary>
		/// Returns whatever buffer ProcessBuffer produces for the input.
		/// </summary>
		public byte[] Sign(byte[] toSign) 
		{
			return kerberos.ProcessBuffer(toSign);
		}

		/// <summary>
		/// Returns nothing, so callers learn of a failed check only through what ProcessBufferInto
		/// raises.
		/// </summary>
		public void VerifySignature(byte[] toSign, byte[] signature) 
		{
			kerberos.ProcessBufferInto(toSign, signature);
		}

		public string GetDefaultRealm(String targetHost) 
		{
			return kerberos.GetDomainControllerName(targetHost);
		}
	}
}
