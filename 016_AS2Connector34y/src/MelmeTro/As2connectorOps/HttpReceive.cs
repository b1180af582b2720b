using System;
using MelmeTro;
using AS2Connector34y;

namespace MelmeTro.As2connectorOps
{
	public class HttpReceive : RSBOperation
	{
		public String Info()
		{
			return obj.Info();
		}

		public void Exec(RSBContext ctx)
		{
			LicenseValidator.CheckLicense(ctx);
			obj.Exec(ctx);
		}

		ReceiveFileOperation obj = new ReceiveFileOperation();
	}
}
