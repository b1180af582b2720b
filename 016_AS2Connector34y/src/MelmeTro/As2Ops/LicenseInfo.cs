/*
 * Holds the license data for a context. The constructor fills the single-element SERIAL_NUMBER and
 * MAX_TRADING_PARTNERS arrays through FG.BI; if that throws, the limit stays at UNPAID_VERSION,
 * which is 0. GetPaidVersion and GetMaxPartners return the same value, and callers treat anything
 * above 0 as paid.
 */
namespace MelmeTro.As2Ops
{
	using System;
	using System.Web;
	using System.Web.Security;
	using System.Security.Principal;
	using System.Security.Cryptography.X509Certificates;
	using MelmeTro.As2profileOps;

	public class LicenseInfo : AS2Connector32g.NG
	{
		public LicenseInfo(RSBContext ctx) : base(ctx)
		{
			ctxi = ctx;
			MAX_TRADING_PARTNERS[0] = UNPAID_VERSION;
			try
			{
				AS2Connector32g.FG.BI(ctx, SERIAL_NUMBER, MAX_TRADING_PARTNERS);
			}
			catch (Exception ex)
			{
				// no license provided for this connector instance; default paid value is 0
			}
		}


		public int GetPaidVersion()
		{
			return MAX_TRADING_PARTNERS[0];
		}


		public int GetMaxPartners()
		{
			return MAX_TRADING_PARTNERS[0];
		}

		public String GetSerialNumber() { return SERIAL_NUMBER[0]; }

		public const int UNPAID_VERSION = 0;
		private String[] SERIAL_NUMBER = new String[1];
		private int[] MAX_TRADING_PARTNERS = new int[1];
		private RSBContext ctxi = null;

	}
}
