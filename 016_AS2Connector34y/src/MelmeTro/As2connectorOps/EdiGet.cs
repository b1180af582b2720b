using System;
using System.Web;
using MelmeTro;

namespace MelmeTro.As2connectorOps
{
	/// <summary>
	/// Parses an EDI file. 
	/// 
	/// <rsb:operation name="EdiGet" mime-type="text/xml">
  /// <rsb:input name="fileName" desc="The name of the EDI file." required="true" />
	/// <rsb:input name="onlyHeaderLength" desc="The length in characters to read from the EDI file, this is useful to parse larger files starting with header information." required="false" />
	/// <rsb:output name="interchangeHeaderCount" desc="The number of interchange headers found in the file content." />
	/// <rsb:output name="interchangeFooterCount" desc="The number of interchange footers found in the file content." />
	/// <rsb:output name="functionalGroupHeaderCount" desc="The number of functional group headers found in the file content." />
	/// <rsb:output name="functionalGroupFooterCount" desc="The number of functional group footers found in the file content." />
	/// <rsb:output name="transHeaderCount" desc="The number of transaction headers found in the file content." />
	/// <rsb:output name="transFooterCount" desc="The number of transaction footers found in the file content." />
	/// <rsb:output name="isAs2Mdn" desc="True of false, if the content was an AS2 MDN message." />
	/// 
	/// </rsb:operation>	
	///
	/// </summary>
	public class EdiGet : RSBOperation
	{
		/// <summary>
		/// Parsing is delegated to the wrapped operation once the license gate passes.
		/// </summary>
		AS2Connector34y.GetFeedOperation obj = new AS2Connector34y.GetFeedOperation();

    public string Info()
    {
      String retVal = obj.Info();
      return retVal;
    }

		public void Exec(RSBContext ctx)
		{
			// Only the partner count is used here; the serial-number slot is passed as a new array
			// and discarded.
			int[] partnercount = new int[1];
			MelmeTro.PortOps.GetLicenseInfo.CheckLicense(ctx, new string[1], partnercount, new bool[1]);
			// The gate is a partner count above zero. A license reporting zero, documented as not
			// tied to a partner count, is refused as well.
			if (partnercount[0] > 0)
			{
				obj.Exec(ctx);
			}
			else
			{
				// Refusal is thrown rather than set as an output, so the caller receives no items.
				throw Util.CreateException("EdiGet", "Parsing EDI file, which is a paid feature. Please purchase a license in order to parsing EDI file.");
			}
		}
  }
}
