/*
 * Reports the license serial number and partner limit as one output item. Failures of the license
 * check are swallowed, so a failed check still outputs an item, with a null serial number and a
 * limit of 0.
 */
using System;
using MelmeTro;
using AS2Connector34y;

namespace MelmeTro.As2connectorOps
{
	public  class GetLicenseInfo : RSBOperation
	{
		public String Info()
		{
			return "<rsb:info desc='Gets license info for AS2 Connect.'></rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			string[] serialNumber = new string[1];
			int[] maxPartners = new int[1];
			maxPartners[0] = 0;
			try
			{
				MelmeTro.PortOps.GetLicenseInfo.CheckLicense(ctx, serialNumber, maxPartners, new bool[1]);
			}
			catch (Exception)
			{
				//Void
			}

			ctx.SetOutput("license:serialnumber", serialNumber[0]);
			ctx.SetOutput("license:maxpartners", maxPartners[0].ToString());
			ctx.PushItem();
		}
	}
}
