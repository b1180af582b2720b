/*
 * Exposes saving the local profile as a bus operation: Info passes through the wrapped operation's
 * description, and Exec hands it the context's data directory through SetValue and then runs it.
 */
using MelmeTro;
using nsoftware.InTransaction;
using System.Web;
using System.Security.Cryptography;

namespace MelmeTro.SftpconnectorOps
{
	public class As2profileSetSelf : RSBOperation
	{
		SFTPConnector10U.As2ProfileConfigOperation  mControl = new SFTPConnector10U.As2ProfileConfigOperation();

		public string Info()
		{
			string s = mControl.Info();
			return s;
		}

		public void Exec(RSBContext ctx)
		{
			mControl.SetValue(Util.GetDataDirectory(ctx));
			mControl.Exec(ctx);
		}
	}
}
