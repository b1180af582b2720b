using System;
using System.Web;
using MelmeTro;

namespace MelmeTro.As2connectorOps
{
	/// <summary>
	/// Receives MDNs from the AS2 Connector. 
	/// 
	/// <rsb:operation name="As2ReceiveMDN" mime-type="text/xml">
	/// <rsb:output property="mdn:file" collection="" /> A collection of all MDN (payload) files received in the current session
	/// <rsb:output property="message:id" desc="The identifier assigned to the message by the partner system."/>
	/// <rsb:output property="message:disposition" desc="The message disposition value returned by the partner system."/>
	/// <rsb:output property="message:receiveddate" desc="The local date and time when the file was received."/>
	/// <rsb:output property="message:partner" desc="The partner that sent the message."/>
	/// <rsb:output property="message:attributes:express" desc="TRUE if the file is received over Express Transport (as a internal attribute of the message)."/>
	/// <rsb:output property="message:attributes:malformedcontenttype" desc="TRUE if the Content-Type of the payload is malformed."/>
	/// <rsb:output property="message:attributes:containsvirus" desc="TRUE if virus detected in the payload."/>
  /// <rsb:output property="message:reference" desc="The reference ID for incomplete transactions." />
  /// <rsb:output property="message:partner" desc="The sender of the message." />
  /// <rsb:output property="mdn:file:path" desc="The path to the local MDN file that contains the payload." />
  /// <rsb:output property="mdn:file:contenttype" desc="The content type of the received MDN." />
  /// <rsb:output name="MsgId" desc="The message ID of the sent message for which the receipt was received"/>
  /// </rsb:operation>
	///
	/// </summary>
	public class As2ReceiveMDN : RSBOperation
	{
		/// <summary>
		/// MDN receipts are handled by a separate wrapped type from payload files.
		/// </summary>
		MelmeTro.As2portOps.ReceiveMDN obj = new MelmeTro.As2portOps.ReceiveMDN();

		///<summary>
		///Defines operation-specific metadata.
		///</summary> 
		public string Info()
		{
			var rs = obj.Info();
			return rs;
		}

		///<summary>
		///Executes As2ReceiveMDN operation.
		///</summary>
		public void Exec(RSBContext ctx)
		{
      // The license is checked before receiving, so with an invalid license no MDN is taken in.
      MelmeTro.PortOps.GetLicenseInfo.Run(ctx);
			obj.Exec(ctx);
		}
  }
}
