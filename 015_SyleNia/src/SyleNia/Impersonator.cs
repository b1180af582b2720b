/*
 * Impersonate logs on with LogonUser and starts impersonating with the resulting token; Revert,
 * which Impersonate also calls first, ends the impersonation and closes the token.
 */
using System;

namespace SyleNia
{
	/// <summary>
	/// Holds at most one logon token and one impersonation context at a time. The finalizer closes
	/// the token if the caller never reverted.
	/// </summary>
	internal sealed class Impersonator
	{
		private System.Security.Principal.WindowsImpersonationContext context;
		private System.IntPtr token = System.IntPtr.Zero;


		internal const int LogonInteractive = 2;
		



		[System.Runtime.InteropServices.DllImport("advapi32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)]
		internal static extern bool DuplicateToken(IntPtr existingToken, int impersonationLevel, out IntPtr duplicateToken);

		[System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		internal static extern bool CloseHandle(System.IntPtr handle);

		internal const int ProviderDefault = 0;



		[System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError=true)]
		public static extern bool LogonUser(System.String userName, System.String domain, System.String password, int logonType, int logonProvider, out IntPtr phToken);


		internal const int LogonNetwork = 3;



		~Impersonator()
		{
			if (!(this.token == System.IntPtr.Zero))
			{
				CloseHandle(token);
			}
		}

		internal void Impersonate(string user, string password)
		{
			// Releases any earlier context and token so a second call does not leak a handle.
			Revert();
			System.Collections.IEnumerable domain = "";
			// Splits at the first backslash: "CORP\alice" gives domain "CORP" and user "alice";
			// without one the domain stays empty.
			int index = user.IndexOf(@"\");
			if (index > -1)
			{
				domain = user.Substring(0, index);
				user = ((string)user.Substring(index + 1));
			}
			// Uses logon type 3, the LogonNetwork value, and provider 0; failure is detected by
			// the token staying zero rather than by the return value.
			LogonUser(user, (System.String)domain, password, 3, 0, out token);
			if (this.token == System.IntPtr.Zero)
			{
				throw new nsoftware.Sys.Internal.Public.CSystemException();
			}
			context = System.Security.Principal.WindowsIdentity.Impersonate(token);
	}

		internal void Revert()
		{
			// Disposing the context ends the impersonation, which is done before the token it was
			// built from is closed.
			if (this.context != null)
			{
				((System.Security.Principal.WindowsImpersonationContext)context).Dispose();
			}
			context = null;

			if (!(this.token == System.IntPtr.Zero))
			{
				CloseHandle(token);
			}
			this.token = System.IntPtr.Zero;
		}

		
	}
}
