/*
 * Reports license details without failing: Exec asks the license manager for the serial number and
 * host limit, ignores any exception from it, and outputs whatever values were filled.
 */
using System;
using MelmeTro;
using nsoftware.InTransaction;
using System.Web;


namespace MelmeTro.SftpconnectorOps
{
	public class GetLicenseInfo: RSBOperation
	{
		public string Info()
		{
            string info = @"<rsb:info desc='Gets license info for FTP Connector.'></rsb:info>";
            return info;
		}

		public void Exec(RSBContext ctx)
		{
            string[] serialNumber = new string[1];
			int[] maxHosts = new int[1];
            // The host count starts at 0, so a failed license lookup reports 0 hosts; the serial
            // slot keeps its default null unless filled.
            maxHosts[0] = 0;

            try
            {
				// Exceptions are swallowed on purpose, so an item is pushed even without a valid
				// license.
				SFTPConnector10U.LicenseManager.ApplyLicense(ctx, serialNumber, maxHosts);
            }
            catch (Exception)
            {
                //Do not throw license errors, we want this operation to come back even without a license
            }
            
            ctx.SetOutput("license:serialnumber", serialNumber[0]);
            ctx.SetOutput("license:maxhosts", "" + maxHosts[0]);
            ctx.PushItem();
        }
	}
}
