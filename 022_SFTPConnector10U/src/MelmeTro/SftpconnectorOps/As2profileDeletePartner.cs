/*
 * Exposes partner deletion as a bus operation: Info passes through the wrapped operation's
 * description, and Exec points that operation at the context's data directory before running it.
 */
using MelmeTro;
using nsoftware.InTransaction;
using System.Web;
using System.Security.Cryptography;

namespace MelmeTro.SftpconnectorOps
{
	public class As2profileDeletePartner : RSBOperation
	{
		SFTPConnector10U.DeletePartnerOperation  mControl = new SFTPConnector10U.DeletePartnerOperation();

		public string Info()
		{
			string s = mControl.Info();
			return s;
		}

		public void Exec(RSBContext ctx)
		{
			// The data directory must be set before Exec, since the wrapped operation is handed it
			// only through this call.
			mControl.SetPath(Util.GetDataDirectory(ctx));
			mControl.Exec(ctx);
		}
	}
}
