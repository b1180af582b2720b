/*
 * Exposes partner lookup as a bus operation: Info passes through the wrapped operation's
 * description, and Exec gives that operation the context's data directory and then runs it.
 */
using MelmeTro;
using nsoftware.InTransaction;
using System.Web;
using System.Security.Cryptography;

namespace MelmeTro.SftpconnectorOps
{
	public class As2profileGetPartner : RSBOperation
	{
		SFTPConnector10U.PartnerConfigOperation  mControl = new SFTPConnector10U.PartnerConfigOperation();

		public string Info()
		{
			string s = mControl.Info();
			return s;
		}

		public void Exec(RSBContext ctx)
		{
			mControl.SetPath(Util.GetDataDirectory(ctx));
			mControl.Exec(ctx);
		}
	}
}
