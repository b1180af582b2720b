/*
 * Exposes listing partners as a bus operation: Info passes through the wrapped operation's
 * description, and Exec sets that operation's path to the context's data directory and then runs
 * it against the same context.
 */
using MelmeTro;
using nsoftware.InTransaction;
using System.Web;
using System.Security.Cryptography;

namespace MelmeTro.SftpconnectorOps
{
	public class As2profileListPartners : RSBOperation
	{
		SFTPConnector10U.PartnerListOperation  mControl = new SFTPConnector10U.PartnerListOperation();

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

		internal sealed class PartnerListHolder
		{
			internal uint[] Values;
		}
	}
}
