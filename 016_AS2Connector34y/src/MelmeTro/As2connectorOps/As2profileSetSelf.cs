using System;
using System.IO;
using MelmeTro;
namespace MelmeTro.As2connectorOps{
  /// <summary>
  /// Adds and updates self (host) details to the AS2 Connector. Self details are required when sending messages to the partner remote system.
  ///  
  /// <rsb:operation name="As2profileSetSelf" mime-type="text/xml">
  /// <rsb:input name="name" desc="The name of the host." required="true"/> 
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
  public class As2profileSetSelf : RSBOperation
  {
		/// <summary>
		/// The local profile is written through its own wrapped type, separate from the partner
		/// operations.
		/// </summary>
		AS2Connector34y.LocalOrgSettingsOperation obj = new AS2Connector34y.LocalOrgSettingsOperation();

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
		/// Executes setSelf operation.
		///</summary> 
		public void Exec(RSBContext ctx)
    {
      // Passes the data directory through SetValue, matching As2profileGetSelf, before Exec writes the
      // self profile there.
      obj.SetValue(Util.GetDataDirectory(ctx));
			// No license check runs; the self profile can be set whatever the license state.
			obj.Exec(ctx);
    }
	}
}
