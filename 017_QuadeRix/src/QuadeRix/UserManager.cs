/*
 * Logs a Windows account on with LogonUser and makes the current thread impersonate it until
 * RevertImpersonation is called. The token handle and the impersonation context are kept between
 * these two calls. ImpersonateUser always reverts first, so it may be called repeatedly, and the
 * finalizer closes a token that is still open.
 */
namespace QuadeRix
{
    using MelmeTro.As2portOps;
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Principal;

    internal sealed class UserManager
    {
        internal const int LogonInteractive = 2;
        internal const int LogonNetwork = 3;
        internal const int ProviderDefault = 0;

        private IntPtr token;
        private RssElement.ImpersonationHolder holder;

        [DllImport("advapi32.dll", EntryPoint = "DuplicateToken", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool DuplicateToken(IntPtr existingToken, int impersonationLevel, out IntPtr duplicateToken);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", CharSet = CharSet.Auto)]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", EntryPoint = "LogonUser", SetLastError = true)]
        public static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        public UserManager()
        {
            this.holder = new RssElement.ImpersonationHolder();
            this.token = IntPtr.Zero;
        }

        ~UserManager()
        {
            if (this.token != IntPtr.Zero)
            {
                CloseHandle(this.token);
            }
        }

        internal void ImpersonateUser(string user, string password)
        {
            this.RevertImpersonation();
            string domain = "";
            // A name such as "CORP\svc" is split at the backslash into domain "CORP" and user
            // "svc"; with no backslash, the whole string is used as the user name.
            int index = ConnectionHandlerBase2.FindTextIndex<string, string>(user, "\\", 52, 92);
            if (index > -1)
            {
                domain = MonthNameProvider.SubstringOf<string>(user, 0, index, 835, 789);
                user = OpmlReader.SliceFrom<string>(user, index + 1, 933, 939);
            }
            // Uses a network logon with the default provider; the Boolean result is not read, and
            // failure is judged from the returned token instead.
            LogonUser(user, domain, password, LogonNetwork, ProviderDefault, out this.token);
            if (WhoisClient2.IsSameHandle(this.token, IntPtr.Zero, 404, 393))
            {
                throw new nsoftware.Sys.Internal.Public.CSystemException();
            }
            this.holder.impersonation = WindowsIdentity.Impersonate(this.token);
        }

        internal void RevertImpersonation()
        {
            if (this.holder.impersonation != null)
            {
                AutomationService.UndoImpersonation<WindowsImpersonationContext>(this.holder.impersonation, 'ʸ', 664);
            }
            // The context is cleared and the token zeroed after release, so a second call, or the
            // finalizer, does not undo or close the same handle again.
            this.holder.impersonation = null;
            if (LookupEntry.IsDifferent(this.token, IntPtr.Zero, 'ʷ', 678))
            {
                CloseHandle(this.token);
            }
            this.token = IntPtr.Zero;
        }
    }
}
