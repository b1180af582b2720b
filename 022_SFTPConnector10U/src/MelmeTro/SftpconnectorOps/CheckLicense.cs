/*
 * Reports the license as one output item: Exec has the license manager fill a serial number and a
 * host limit, and copies both into outputs. Any license failure from the manager is left to
 * propagate to the caller.
 */
using MelmeTro;
using nsoftware.InTransaction;
using System.Collections;
using System.Web;


namespace MelmeTro.SftpconnectorOps
{
	public class CheckLicense : RSBOperation
	{
		public string Info()
		{
			string info = @"<rsb:info desc='Check license for SFTP Connector.'></rsb:info>";
			return info;
		}

		public void Exec(RSBContext ctx)
		{
			// One-element arrays act as out slots that ApplyLicense fills in place.
			string[] serialNumber = new string[1];
			int[] maxHosts = new int[1];

			SFTPConnector10U.LicenseManager.ApplyLicense(ctx, serialNumber, maxHosts);

			ctx.SetOutput("license:serialnumber", serialNumber[0]);
			// The empty-string concatenation turns the host count into text, such as 5 becoming
			// "5".
			ctx.SetOutput("license:maxhosts", "" + maxHosts[0]);
			ctx.PushItem();
		}

		internal sealed class LicenseState
		{
			internal ArrayList Serials;
			internal int MaxHosts;
		}
	}
}
