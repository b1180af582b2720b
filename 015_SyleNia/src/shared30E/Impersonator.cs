/*
 * Switches the calling thread to another Windows account. Impersonate logs the account on with a
 * network logon and impersonates the returned token, keeping the token and context in fields until
 * Revert undoes the identity and closes the handle. The finalizer closes a token that Revert never
 * released.
 */
using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace shared30E
{
	internal sealed class Impersonator
	{
		internal const int LogonInteractive = 2;
		internal const int LogonNetwork = 3;
		internal const int ProviderDefault = 0;

		~Impersonator()
		{
			if (token != IntPtr.Zero)
				CloseHandle(token);
		}

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool LogonUser(string lpszUserName,
			string lpszDomain,
			string lpszPassword,
			int dwLogonType,
			int dwLogonProvider,
			out IntPtr phToken);

		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool DuplicateToken(IntPtr ExistingTokenHandle,
			int SECURITY_IMPERSONATION_LEVEL,
			out IntPtr DuplicateTokenHandle);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		internal static extern bool CloseHandle(IntPtr handle);

		private IntPtr token = IntPtr.Zero;

		private WindowsImpersonationContext impersonationContext;

		internal void Impersonate(string username, string password)
		{
			// Releasing any earlier impersonation first keeps a repeated call from leaking the
			// previous token.
			Revert();

			// Extract domain from username, if any
			string domain = "";
			// "CORP\alice" gives domain "CORP" and user "alice"; without a backslash the domain
			// stays empty.
			int slash = username.IndexOf("\\");
			if (slash > -1)
			{
				domain = username.Substring(0, slash);
				username = username.Substring(slash + 1);
			}

			LogonUser(username, domain, password, LogonNetwork, 0, out token);
			// Failure is judged by the token still being zero, not by the Boolean result.
			if (token == IntPtr.Zero)
			{
				throw new nsoftware.Sys.Internal.Public.CSystemException();
			}

			impersonationContext = WindowsIdentity.Impersonate(token);
		}

		internal void Revert()
		{
			if (impersonationContext != null)
				impersonationContext.Undo();
			impersonationContext = null;

			if (token != IntPtr.Zero)
				CloseHandle(token);
			token = IntPtr.Zero;
		}
	}
}
