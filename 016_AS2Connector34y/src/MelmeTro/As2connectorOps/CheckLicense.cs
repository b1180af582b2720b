using System.Web;
using MelmeTro;

namespace MelmeTro.As2connectorOps
{
	/// <summary>
	/// Checks the license for the AS2 Connector. 
	/// 
  /// <rsb:operation name="CheckLicense" mime-type="text/xml">
  /// <rsb:output name="license:serialnumber" desc="The serial number of the license, if applicable." />
  /// <rsb:output name="license:maxpartners" desc="The maximum number of partners (and self) allowed using this license. A zero is returned if the license is not tied to a number of partners." />
  /// </rsb:operation>	
	///
	/// </summary>
	public class CheckLicense : RSBOperation
	{
		/// <summary>
		/// Not referenced in this class.
		/// </summary>
		const int UNPAID_VERSION = 0;

		public string Info()
		{
			var rs = "<rsb:info desc='Check license for AS2 Connector.'></rsb:info>";
			return rs;
		}

		public void Exec(RSBContext ctx)
		{
			// The validator fills single-element arrays as out parameters; index 0 holds the
			// result.
			string[] serialnumber = new string[1];
			int[] partnercount = new int[1];
			MelmeTro.PortOps.GetLicenseInfo.CheckLicense(ctx, serialnumber, partnercount, new bool[1]);
			// The output is set even if the validator leaves the serial number null.
			ctx.SetOutput("license:serialnumber", serialnumber[0]);
			ctx.SetOutput("license:maxpartners", partnercount[0].ToString());
			// Exactly one item is pushed, holding both outputs.
			ctx.PushItem();
		}
	}
}
