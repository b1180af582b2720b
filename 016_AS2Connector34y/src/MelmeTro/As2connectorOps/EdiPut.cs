/*
 * Runs an EDI write operation only when the license check puts a value above zero in its int slot.
 * Otherwise it throws a named exception and the wrapped operation never runs. Info is taken from
 * the wrapped operation.
 */
using System;
using MelmeTro;
using AS2Connector34y;

namespace MelmeTro.As2connectorOps
{
	public  class EdiPut : RSBOperation
	{
		public String Info()
		{
			return obj.Info();
		}

		public void Exec(RSBContext ctx)
		{
			int[] errorCode = new int[1];
			MelmeTro.PortOps.GetLicenseInfo.CheckLicense(ctx, new String[1], errorCode, new bool[1]);
			if (errorCode[0] > 0)
				obj.Exec(ctx);
			else
				throw Util.CreateException("EdiPut", "Writing EDI file, which is a paid feature. Please purchase a license in order to writing EDI file.");
		}

		WriteElementsOperation obj = new WriteElementsOperation();
	}
}
