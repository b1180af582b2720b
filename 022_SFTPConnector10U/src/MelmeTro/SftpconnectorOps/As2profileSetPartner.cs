/*
 * Exposes saving a partner as a bus operation: Info passes through the configurator's description,
 * and Exec sets the configurator's path to the context's data directory before running it. Each
 * wrapper instance keeps one configurator in a field and reuses it for every Exec call.
 */
using MelmeTro;
using nsoftware.InTransaction;
using System.Web;
using System.Security.Cryptography;

namespace MelmeTro.SftpconnectorOps
{
	public class As2profileSetPartner : RSBOperation
	{
		SFTPConnector10U.PartnerConfigurator  mControl = new SFTPConnector10U.PartnerConfigurator();

		public string Info()
		{
			string s = mControl.Info();
			return s;
		}

		public void Exec(RSBContext ctx)
		{
			// The path is set on each call, so it follows whatever data directory the current
			// context reports.
			mControl.SetPath(Util.GetDataDirectory(ctx));
			mControl.Exec(ctx);
		}

		internal sealed class PartnerState
		{
			internal bool Verbose;
			internal bool Trusted;
			internal bool Strict;
			internal bool Compressed;
			internal string UserName;
			internal string Password;
			internal HttpOpsl.ObjectList Store;
			internal QuadeRix.MimeMessage Handler;
			internal SFTPConnector10U.IBlockReader Options;
		}
	}
}
