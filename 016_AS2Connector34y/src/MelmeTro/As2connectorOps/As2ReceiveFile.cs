using System;
using System.Web;
using MelmeTro;

namespace MelmeTro.As2connectorOps
{
	/// <summary>
	/// Receives files from the AS2 Connector. 
	/// 
	/// <rsb:operation name="As2ReceiveFile" mime-type="text/xml">
	/// <rsb:output property="payload:file" collection=""/> A collection of all payload files received in the current session
	/// <rsb:output property="message:id" desc="The identifier assigned to the message by the partner system."/>
	/// <rsb:output property="message:disposition" desc="The message disposition value returned by the partner system."/>
	/// <rsb:output property="message:receiveddate" desc="The local date and time when the file was received."/>
	/// <rsb:output property="message:partner" desc="The partner that sent the message."/>
	/// <rsb:output property="message:attributes:express" desc="TRUE if the file is received over Express Transport (as a internal attribute of the message)."/>
	/// <rsb:output property="message:attributes:malformedcontenttype" desc="TRUE if the Content-Type of the payload is malformed."/>
	/// <rsb:output property="message:attributes:containsvirus" desc="TRUE if virus detected in the payload."/>
	/// <rsb:output property="message:attributes:containsexternalcontenttypes" desc="If the partner is configured to allow any Content-Type and the payload has one that's not standard, this attribute will be set to True, and the payload's DataType set to Binary."/>
  /// <rsb:output property="message:reference" desc="The reference ID for incomplete transactions." />
  /// <rsb:output property="message:partner" desc="The sender of the message." />
  /// <rsb:output property="payload:file:path" desc="The path to the local file that contains the payload." />
  /// <rsb:output property="payload:file:contenttype" desc="The content type of the payload." />
  /// </rsb:operation>
	///
	/// </summary>
	public class As2ReceiveFile : RSBOperation
	{
		/// <summary>
		/// The receive logic and its output items all live in the wrapped operation.
		/// </summary>
		MelmeTro.As2portOps.ReceiveFile obj = new MelmeTro.As2portOps.ReceiveFile();

		///<summary>
		///Defines operation-specific metadata.
		///</summary> 
		public string Info()
		{
			var rs = obj.Info();
			return rs;
		}

		///<summary>
		///Executes As2ReceiveFile operation.
		///</summary>	
		public void Exec(RSBContext ctx)
		{
      // The license is checked first, so an invalid license stops the call before any file is
      // received.
      MelmeTro.PortOps.GetLicenseInfo.Run(ctx);
			obj.Exec(ctx);
		}
	}
}
