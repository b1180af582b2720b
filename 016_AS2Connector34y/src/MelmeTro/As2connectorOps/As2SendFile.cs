using System.Web;
using MelmeTro;

namespace MelmeTro.As2connectorOps
{
	/// <summary>
	/// Sends messages to a partner system. 
	/// 
	/// <rsb:operation name="As2SendFile" mime-type="text/xml">    
  /// <rsb:input name="payload:file:path" desc="The path to the local file that will be sent as a payload." required="Required" />
  /// <rsb:input name="payload:file:contenttype" desc="The content type of the payload."/>
  /// <rsb:input name="payload:file:overrideFileNameInHeader" desc="Set to True to rewrite the payload file by this 'payload:file:filename' Property." />
  /// <rsb:input name="payload:file:filename" desc="This property allows to specify the payload file name to use, this will be used if the 'payload:file:overrideFileNameInHeader' Property is True, otherwise that Property is used." />
  /// <rsb:input name="partner" desc="The name of the partner system that the message should be sent to." />
  /// <rsb:output name="message:id" desc="The message identifier of the newly created file." />
  /// <rsb:output name="message:partner" desc="The name of the partner that the message was sent to." />
  /// <rsb:output name="message:disposition" desc="The result of the message transaction." />
  /// </rsb:operation>
	///
	/// </summary>
	public class As2SendFile : RSBOperation
	{
		/// <summary>
		/// Sending is delegated in full; the input properties are read by the wrapped operation.
		/// </summary>
		MelmeTro.As2portOps.SendFile obj = new MelmeTro.As2portOps.SendFile();

		///<summary>
		///Defines operation-specific metadata.
		///</summary> 
		public string Info()
		{
			var rs = obj.Info();
			return rs;
		}

		///<summary>
		///Executes As2SendFile operation.
		///</summary>
		public void Exec(RSBContext ctx)
		{
			// The license check comes first so an invalid license stops the send before anything
			// goes to the partner.
			MelmeTro.PortOps.GetLicenseInfo.Run(ctx);
			obj.Exec(ctx);
		}
	}
}
