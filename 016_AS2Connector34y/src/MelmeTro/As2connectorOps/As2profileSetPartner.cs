using System;
using System.IO;
using MelmeTro;
namespace MelmeTro.As2connectorOps{
  /// <summary>
  /// Adds and Updates a partner to the AS2 Connector.
  ///  
  /// <rsb:operation name="As2profileSetPartner" mime-type="text/xml">
  /// <rsb:input name="name" desc="The name of the partner." required="true"/>				
  /// <rsb:input name="localdir" desc="The default folder where the partner's files are stored. This is an absolute path."/>
  /// <rsb:input name="url" desc="The URL of the partner's system, which will be used to send messages."/>
  /// <rsb:input name="mdn" desc="Set to 1 to send a synchronous Message Disposition Notification (MDN)." values="0,1" default="0"/>
  /// <rsb:input name="mdnurl" desc="The URL where the partner's system will receive asynchronous MDNs."/>
  /// <rsb:input name="authtype" desc="0 = None, 1 = Basic, 2 = Certificate." values="0,1,2"/>
  /// <rsb:input name="authuser" desc="The username that will be sent with the partner for Basic Authentication."/>
  /// <rsb:input name="authpassword" desc="The password that will be sent with the partner for Basic Authentication." sensitive="true"/>
  /// <rsb:input name="authcert" desc="The subject string of the SSL certificate that will be sent to the partner."/>
  /// <rsb:input name="id" desc="The identification string that the partner uses for itself."/>
  /// <rsb:input name="ems" desc="The e-mail address of the partner."/>
  /// <rsb:input name="typecode" desc="0 = AS2, 1 = HTTP, 2 = EMAIL, 3 = FTP." values="0,1,2,3" default="0"/> 
  /// <rsb:input name="certencalg" desc="The encryption algorithm to be used. 1 = RC2 (128-bit), 2 = RC2 (64-bit), 3 = RC2 (40-bit), 4 = DES, 5 = 3DES." values="1,2,3,4,5"/>
  /// <rsb:input name="comp" desc="Set to TRUE to compress (ZIP) outgoing messages." values="0,1" default="0"/>
  /// <rsb:input name="certsign" desc="The signing certificate. This element is optional and used only when digitally signing files."/> 
  /// <rsb:input name="receivedencalg" desc="The encryption algorithm that is expected in the incoming message." values="1,2,3,4,5,6,7,8,9,10"/>
  /// <rsb:input name="receivedssigalg" desc="The signature algorithm that is expected in the incoming message." values="1,2,3,4,5,6,7"/> 
  /// <rsb:input name="subject" desc="The subject line of outgoing messages to the partner system. Available on Windows only."/> 
  /// <rsb:input name="keeporiginalfilename" desc="Set to True to rewrite the payload file by the original file name from file header if exists before sending the file to endpoint. Set to False if the file should not be renamed to original file name." values="0,1" default="0"/>
  /// <rsb:input name="sending:asyncmdn" desc="Set to 1 to receive a synchronous Message Disposition Notification (MDN)." values="0,1" default="0"/>
  /// <rsb:input name="sending:receivemdn" desc="Set to TRUE to indicate that a Message Disposition Notification (MDN) is required." values="0,1" default="1"/>
  /// <rsb:input name="sending:mdnresponsewaittimeout" desc="Set to the number of seconds to wait for a synchronous MDN from the partner system."/>
  /// <rsb:input name="sending:verifyurl" desc="Set to TRUE to verify the URL used to send messages to the partner system against the partner automatically generated MDN." values="0,1" default="1"/>
  /// <rsb:input name="sending:encryptsigningalg" desc="The message-digest algorithm. 0 = MD-5, 1 = SHA-1"/>
  /// <rsb:input name="sending:emsusage" desc="Set to 1 to send an e-mail receipt to the partner system when messages are received from the partner system." values="0,1" default="1"/>
  /// <rsb:input name="sending:asyncresponse" desc="Set to FALSE to receive synchronous MDN responses." values="0,1" default="1"/>
  /// <rsb:input name="sending:resendretrycount" desc="Set to the number of times a resend operation will be tried."/>
  /// <rsb:input name="sending:resendretrywait" desc="Set to the amount of time to wait between two consecutive resend operation attempts."/>
  /// <rsb:input name="sending:sendretrycount" desc="Set to the number of times to reattempt sending messages to the partner system when a send attempt fails."/>
  /// <rsb:input name="sending:sendretrywait" desc="Set to the number of minutes to wait between two consecutive message retrieval from outgoing folder."/>
  /// <rsb:input name="sending:droprequestheader" desc="Set to TRUE if the partner server does not accept request header while attempting send files to server." values="0,1" default="0"/>
  /// <rsb:input name="receiving:requiresigned" desc="Set to TRUE if the payload in the File element should be present in unsigned payload." values="0,1" default="1"/>				
  /// <rsb:input name="receiving:verifyid" desc=" Set to TRUE to validate the partner name against the sender's identification string." values="0,1" default="1"/>
  /// <rsb:input name="receiving:requirepayloadencrypt" desc="Set to TRUE to indicate that the payload to file element must be encrypted." values="0,1" default="1"/>
  /// <rsb:input name="receiving:incomingmdnurl" desc="The URL that the partner system can use to send asynchronous MDN messages back to."/>
  /// <rsb:input name="receiving:requireauthentication" desc="Set to TRUE to require the partner to supply a user name and password when receiving messages." values="0,1"/>  
  /// <rsb:input name="receiving:authentication:user" desc="The user name that the partner system must present when authenticating to the AS2 Connector to receive messages."/> 
  /// <rsb:input name="receiving:authentication:password" desc="The password that the partner system must present when authenticating to the AS2 Connector to receive messages." sensitive="true"/>
  /// <rsb:input name="receiving:requireasyncmdnauth" desc="Set to TRUE to require the partner system to supply a user name and password when posting asynchronous MDNs to the AS2 Connector." values="0,1" default="1"/>
  /// <rsb:input name="receiving:asyncmdnauthentication:user" desc="The user name that the partner system must present when authenticating to the AS2 Connector to post asynchronous MDNs."/> 
  /// <rsb:input name=" receiving:asyncmdnauthentication:password" desc="The password that the partner system must present when authenticating to the AS2 Connector to post asynchronous MDNs." sensitive="true"/>
  /// <rsb:output name="FileName" desc="The name of the updated partner"/>
  /// </rsb:operation>
  /// 
  /// </summary>
  public class As2profileSetPartner : RSBOperation
  {
    /// <summary>
    /// Declared but not assigned or read in this class.
    /// </summary>
    internal static char[] Alphabet;
		/// <summary>
		/// Writes go through PartnerConfigOperation, while reads in As2profileGetPartner go through
		/// PartnerConfigOperation2.
		/// </summary>
		AS2Connector34y.PartnerConfigOperation obj = new AS2Connector34y.PartnerConfigOperation();

		///<summary>
		///Defines operation metadata.
		///</summary> 
    public string Info()
    {
			  // Metadata, including input defaults and allowed values, comes from the wrapped
			  // object, not from the summary above.
			  String retVal = obj.Info();
        return retVal;
    }

		///<summary>
		/// Executes setPartner operation.
		///</summary> 
		public void Exec(RSBContext ctx)
    {
      // The data directory has to be set before Exec so the partner profile is written under this
      // context's data folder.
      obj.SetDataDirectory(Util.GetDataDirectory(ctx));
			// Adds a new partner or updates an existing one by name; no license check runs here,
			// even though the license can cap the partner count.
			obj.Exec(ctx);
    }
	}
}
