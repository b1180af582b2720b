/*
 * Exposes reading the local profile as a bus operation: Info passes through the wrapped
 * operation's description, and Exec hands it the context's data directory through SetValue and
 * then runs it.
 */
using MelmeTro;
using nsoftware.InTransaction;
using System.Web;
using System.Security.Cryptography;

namespace MelmeTro.SftpconnectorOps
{
	public class As2profileGetSelf : RSBOperation
	{
		SFTPConnector10U.ProfileOperation  mControl = new SFTPConnector10U.ProfileOperation();

		public string Info()
		{
			string s = mControl.Info();
			return s;
		}

		public void Exec(RSBContext ctx)
		{
			// This wrapper passes the directory through SetValue rather than SetPath, as the
			// profile operation takes it.
			mControl.SetValue(Util.GetDataDirectory(ctx));
			mControl.Exec(ctx);
		}

		internal sealed class HashHolder
		{
			internal HashAlgorithm Hasher;
		}
	}
}
