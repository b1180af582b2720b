/*
 * Holds a SecHandle and releases it at most once, through Dispose or the finalizer, and stores a
 * set of settings (kind, flag, protocols and credential details) that Configure writes and Matches
 * compares. Equality compares the handle's dwLower and dwUpper values.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using nsoftware.Sys.Internal.Public;namespace QuadeRix
{
	internal sealed class SecHandleHolder: IDisposable
	{
		private int kind;
		private bool flag;
		private int protocols;
		private ThreePartSequenceParser.CredentialInfo info;

		/// <summary>
		/// The finalizer passes false, but Dispose(bool) does the same release either way, so an
		/// undisposed handle is still freed on collection.
		/// </summary>
		~SecHandleHolder()
		{
			Dispose(false);
		}

		public SecHandleHolder(SecHandle h) {
			this.secHandle = h;
		}
		public SecHandle GetHandle()
		{
			return this.secHandle as SecHandle;
		}

		private nsoftware.Sys.Internal.Public.SecHandle secHandle = null;

		private bool disposed = false;

		public void Dispose()
		{
			this.Dispose(true);

			// Runs after the handle has been released and cleared, and hands over this instance
			// itself.
			MelmeTro.help.mft.pg_startoftpsendreceive_rst.ReleaseResource(

					this

				, 392

				, 462

			);

 
		}

		private void Dispose(bool disposing) 
		{
			// After the first call the field is null and disposed is true, so later calls release
			// nothing.
			if (!this.disposed && (secHandle != null)) 
			{

				// Any exception from the release is discarded, and finally still clears the field,
				// so a failed release is not retried.
				try
				{
					LongKeyCipher.FreeCredentials(

							this.secHandle

							, '˗'
							, 738

						);

				}
				catch
				{
				}
				finally
				{
					this.secHandle = null;
				}
			}
			this.disposed = true;
		}

		public override bool Equals(object obj) {
			if ((obj == null) || !(obj is SecHandleHolder))
				return false;

			var sechandle = obj as SecHandleHolder;

			// A holder without a handle, including a disposed one, equals no holder, not even
			// itself.
			if (this.secHandle == null || (sechandle as SecHandleHolder).GetHandle() == null)
				return false;

			return 
				( this.secHandle.dwLower == (sechandle as SecHandleHolder).GetHandle().dwLower )
				&& ( this.secHandle.dwUpper == (sechandle as SecHandleHolder).GetHandle().dwUpper )
			;
		}

		public override int GetHashCode()
		{
			int thisHashCode = base.GetHashCode();
			return thisHashCode;
		}
	public void Configure(int newKind, bool newFlag, bool hasPrivateKey, bool isDefault, int newProtocols, string subject, string issuer, System.IntPtr handle)
		{
			this.kind = newKind;
			this.flag = newFlag;
			this.info.HasPrivateKey = hasPrivateKey;

			this.info.IsDefault = isDefault;


			this.protocols = newProtocols;
			this.info.Subject = subject as string;
			this.info.Issuer = (string)issuer;
			this.info.Handle = handle;


		}
	public bool Matches(int otherKind, bool otherFlag, bool hasPrivateKey, bool isDefault, int otherProtocols, string subject, string issuer, System.IntPtr handle)
		{
			// Subject and issuer match when both are null, or when the stored value is non-null
			// and TextHelper2.Matches accepts the pair, so a stored null never matches a given
			// value.
			bool o = this.kind == otherKind && this.flag == otherFlag && this.info.HasPrivateKey == hasPrivateKey && this.info.IsDefault == isDefault && this.protocols == otherProtocols && ((this.info.Subject == null && subject == null) || (this.info.Subject != null && TextHelper2.Matches(this.info.Subject, subject, 378, 333))) && ((this.info.Issuer == null && issuer == null) || (this.info.Issuer != null && TextHelper2.Matches(this.info.Issuer, issuer, 242, 197))) && WhoisClient2.IsSameHandle(this.info.Handle, handle, 520, 533);
			return o;
		}
	}
}
