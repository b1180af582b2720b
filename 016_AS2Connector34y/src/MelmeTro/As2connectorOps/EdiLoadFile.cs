using System;
using System.Web;
using MelmeTro;

namespace MelmeTro.As2connectorOps
{
	/// <summary>
	/// Loads an EDI file. 
	/// 
	/// <rsb:operation name="EdiLoadFile" mime-type="text/xml">
  /// <rsb:input name="edi:fileName" desc="The name of the EDI file." property="edi:fileName" readonly="false"/>
  /// <rsb:output name="edi:fileName" desc="The name of the EDI file." property="edi:fileName" readonly="false"/>
	/// <rsb:output name="edi:fileContent" desc="When a filename is provided, you can see the file content here." property="edi:fileContent" readonly="false"/>
 	/// <rsb:output name="edi:interchangeHeader" desc="When a filename is provided, and interchange headers was detected in the EDI data, you can see them here." property="edi:interchangeHeader" readonly="false"/>
 	/// <rsb:output name="edi:interchangeFooter" desc="When a filename is provided, and interchange footers was detected in the EDI data, you can see them here." property="edi:interchangeFooter" readonly="false"/>
	/// <rsb:output name="edi:functionalGroupHeader" desc="When a filename is provided, and functional group headers was detected in the EDI data, you can see them here." property="edi:functionalGroupHeader" readonly="false"/>
	/// <rsb:output name="edi:functionalGroupFooter" desc="When a filename is provided, and functional group footers was detected in the EDI data, you can see them here." property="edi:functionalGroupFooter" readonly="false"/>
	/// <rsb:output name="edi:transHeader" desc="When a filename is provided, and transaction headers was detected in the EDI data, you can see them here." property="edi:transHeader" readonly="false"/>
	/// <rsb:output name="edi:transFooter" desc="When a filename is provided, and transaction footers was detected in the EDI data, you can see them here." property="edi:transFooter" readonly="false"/>
 
	///
	/// </rsb:operation>	
	///
	/// </summary>
	public class EdiLoadFile : RSBOperation
	{
		/// <summary>
		/// Loading is delegated to the wrapped operation, which fills the edi:* outputs.
		/// </summary>
		AS2Connector34y.BeginOperation obj = new AS2Connector34y.BeginOperation();

    public string Info()
    {
      String retVal = obj.Info();
			return retVal;
    }

		public void Exec(RSBContext ctx)
		{
			// The serial-number slot is a new array and discarded; only the partner count decides
			// access.
			int[] partnercount = new int[1];
			MelmeTro.PortOps.GetLicenseInfo.CheckLicense(ctx, new string[1], partnercount, new bool[1]);
			// The same rule as EdiGet applies: only a positive partner count allows loading. Both
			// zero and an unvalidated result are refused.
			if (partnercount[0] > 0)
			{
				obj.Exec(ctx);
			}
			else
			{
        // Thrown, not set as an output, so no edi:* values are produced on refusal.
        throw Util.CreateException("EdiLoadFile", "Loading EDI file, which is a paid feature. Please purchase a license in order to loading EDI file.");
      }
		}
  }
}
