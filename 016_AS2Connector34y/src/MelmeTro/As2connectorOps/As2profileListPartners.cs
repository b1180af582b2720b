using System;
using System.IO;
using MelmeTro;
namespace MelmeTro.As2connectorOps{
  /// <summary>
  /// Retrieves a list of partners and their details from the AS2 Connector.
  ///  
  /// <rsb:operation name="As2profileListPartners" mime-type="text/xml">
  /// <rsb:output name="name" desc="The name of the partner."/>				
  /// <rsb:output name="localdir" desc="The default folder where the partner's files are stored. This is an absolute path."/>
  /// <rsb:output name="url" desc="The URL of the partner's system, which will be used to send messages."/>
  /// <rsb:output name="mdn" desc="Set to 1 to send a synchronous Message Disposition Notification (MDN)."/> 
  /// <rsb:output name="mdnurl" desc="The URL where the partner's system will receive asynchronous MDNs."/>
  /// <rsb:output name="authtype" desc="0 = None, 1 = Basic, 2 = Certificate."/>
  /// <rsb:output name="authuser" desc="The username that will be sent with the partner for Basic Authentication."/>
  /// <rsb:output name="authpassword" desc="The password that will be sent with the partner for Basic Authentication." sensitive="true"/>
  /// <rsb:output name="authcert" desc="The subject string of the SSL certificate that will be sent to the partner."/>
  /// <rsb:output name="id" desc="The identification string that the partner uses for itself."/>
  /// <rsb:output name="ems" desc="The e-mail address of the partner."/>
  /// <rsb:output name="typecode" desc="0 = AS2, 1 = HTTP, 2 = EMAIL, 3 = FTP."/>
  /// <rsb:output name="certencalg" desc="The encryption algorithm to be used. 1 = RC2 (128-bit), 2 = RC2 (64-bit), 3 = RC2 (40-bit), 4 = DES, 5 = 3DES."/>
  /// <rsb:output name="comp" desc="Set to TRUE to compress (ZIP) outgoing messages."/>
  /// <rsb:output name="certsign" desc="The signing certificate. This element is optional and used only when digitally signing files."/>
  /// <rsb:output name="receivedencalg" desc="The encryption algorithm that is expected in the incoming message."/>
  /// <rsb:output name="receivedssigalg" desc="The signature algorithm that is expected in the incoming message."/>
  /// <rsb:output name="subject" desc="The subject line of outgoing messages to the partner system. Available on Windows only."/> 
  /// <rsb:output name="keeporiginalfilename" desc="Set to True to rewrite the payload file by the original file name from file header if exists before sending the file to endpoint. Set to False if the file should not be renamed to original file name."/>
  /// <rsb:output name="sending:asyncmdn" desc="Set to 1 to receive a synchronous Message Disposition Notification (MDN)."/>
  /// <rsb:output name="sending:receivemdn" desc="Set to TRUE to indicate that a Message Disposition Notification (MDN) is required."/>
  /// <rsb:output name="sending:mdnresponsewaittimeout" desc="Set to the number of seconds to wait for a synchronous MDN from the partner system."/>
  /// <rsb:output name="sending:verifyurl" desc="Set to TRUE to verify the URL used to send messages to the partner system against the partner automatically generated MDN."/>
  /// <rsb:output name="sending:encryptsigningalg" desc="The message-digest algorithm. 0 = MD-5, 1 = SHA-1."/>
  /// <rsb:output name="sending:emsusage" desc="Set to 1 to send an e-mail receipt to the partner system when messages are received from the partner system."/>
  /// <rsb:output name="sending:asyncresponse" desc="Set to FALSE to receive synchronous MDN responses."/>
  /// <rsb:output name="sending:resendretrycount" desc="Set to the number of times a resend operation will be tried."/>
  /// <rsb:output name="sending:resendretrywait" desc="Set to the amount of time to wait between two consecutive resend operation attempts."/>
  /// <rsb:output name="sending:sendretrycount" desc="Set to the number of times to reattempt sending messages to the partner system when a send attempt fails."/>
  /// <rsb:output name="sending:sendretrywait" desc="Set to the number of minutes to wait between two consecutive message retrieval from outgoing folder."/>
  /// <rsb:output name="sending:droprequestheader" desc="Set to TRUE if the partner server does not accept request header while attempting send files to server."/>
  /// <rsb:output name="receiving:requiresigned" desc="Set to TRUE if the payload in the File element should be present in unsigned payload."/>				
  /// <rsb:output name="receiving:verifyid" desc=" Set to TRUE to validate the partner name against the sender's identification string."/> 
  /// <rsb:output name="receiving:requirepayloadencrypt" desc="Set to TRUE to indicate that the payload to file element must be encrypted."/> 
  /// <rsb:output name="receiving:incomingmdnurl" desc="The URL that the partner system can use to send asynchronous MDN messages back to."/> 
  /// <rsb:output name="receiving:requireauthentication" desc="Set to TRUE to require the partner to supply a user name and password when receiving messages."/> 
  /// <rsb:output name="receiving:authentication:user" desc="The user name that the partner system must present when authenticating to the AS2 Connector to receive messages."/> 
  /// <rsb:output name="receiving:authentication:password" desc="The password that the partner system must present when authenticating to the AS2 Connector to receive messages." sensitive="true"/> 
  /// <rsb:output name="receiving:requireasyncmdnauth" desc="Set to TRUE to require the partner system to supply a user name and password when posting asynchronous MDNs to the AS2 Connector."/> 
  /// <rsb:output name="receiving:asyncmdnauthentication:user" desc="The user name that the partner system must present when authenticating to the AS2 Connector to post asynchronous MDNs."/> 
  /// <rsb:output name="receiving:asyncmdnauthentication:password" desc="The password that the partner system must present when authenticating to the AS2 Connector to post asynchronous MDNs." sensitive="true"/> 
  /// </rsb:operation>
  /// 
  /// </summary>
  public class As2profileListPartners : RSBOperation
  {
		/// <summary>
		/// Listing uses a dedicated wrapped type; each partner is expected to come back as its own
		/// output item.
		/// </summary>
		AS2Connector34y.As2PartnerListOperation obj = new AS2Connector34y.As2PartnerListOperation();

		///<summary>
		///Defines operation metadata.
		///</summary> 
    public string Info()
    {
			  // Metadata is delegated to the wrapped object.
			  String retVal = obj.Info();
        return retVal;
    }

		///<summary>
		/// Executes listPartner operation.
		///</summary> 
		public void Exec(RSBContext ctx)
    {
      // The data directory is set first so the wrapped operation enumerates partners under this
      // context's data folder.
      obj.SetDataDirectory(Util.GetDataDirectory(ctx));
			// No license check runs before the listing.
			obj.Exec(ctx);
    }
	}
}
