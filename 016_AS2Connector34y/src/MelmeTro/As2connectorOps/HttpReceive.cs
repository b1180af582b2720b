/*
 * Runs the license routine first, then passes the same context to a wrapped HTTP receive
 * operation.
 */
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
			MelmeTro.PortOps.GetLicenseInfo.Run(ctx);
			obj.Exec(ctx);
		}

		MelmeTro.HttpOps.Receive obj = new MelmeTro.HttpOps.Receive();
	}
}
