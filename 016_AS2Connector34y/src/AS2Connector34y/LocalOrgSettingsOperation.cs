/*
 * Gathers the local organization's settings from the operation's inputs and writes them as
 * name-value mappings into a store named "self", labelled with the data directory. Exec chooses
 * that directory, calls UpdateSelf, turns any failure into a protocol exception and runs PushItem
 * whether or not UpdateSelf threw. UpdateSelf creates a SecureStoreClient with this object as its
 * sink, then sets the label, connects the "self" store, adds mappings through SetProp and finally
 * calls RemoveStore. SetProp skips only null values, so empty strings are still written.
 */
namespace AS2Connector34y
{
#region Using directives


using System;

using System.IO;


using System.Net.Sockets;




using System.Windows.Forms;


using MelmeTro;

#endregion

/// <summary>
///  Sets the configuration of the local organization.
/// </summary>
public class LocalOrgSettingsOperation: ValueHolder,
						// RSBOperation interface, for general methods
						RSBOperation,
						QuadeRix.IRouteTableSink
{

	/// <summary>
	///  Returns this operation's info in XML format
	/// </summary>
	/// <returns> The XML definition of this Operation</returns>
	public string Info()
	{
		// Inputs whose names end in # are repeated inputs, read by index in UpdateSelf. The
		// sslenabledprotocols input defaults to TLSv1.1.
		return @"<rsb:info desc='Sets configuration for the local organization'><ns prefix='a2p' name='http://ns.example/ns?As2profileOps/v1/'/><input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/><input name='orgname' desc='The organization Name.(AS2 identifier)'/><input name='email' desc='The Email Address' /><input name='sendurl' desc='The automated send url' /><input name='certpfx' desc='Path for personal certificate PFX file' /><input name='certpassword' desc='Personal Certificate password' /><input name='encryptioncertsubject' desc='The encryption cert subject' /><input name='publiccert' desc='The public certificate.' /><input name='asyncmdnurl' desc='URL where asynchronous MDNs should be posted' /><input name='asyncmdnsslurl' desc='URL where asynchronous SSL MDNs should be posted' /><input name='recvurl' desc='The Receiving URL' /><input name='enablepublicprofile' desc='Enable public profile.' /><input name='publicprofilebanner' desc='The public welcome banner.' /><input name='smtpserver' desc='The SMTP server hostname or IP address.' /><input name='smtpuser' desc='The SMTP username.' /><input name='smtppassword' desc='The SMTP password.' /><input name='headername#' desc='The custom header name.' /><input name='headervalue#' desc='The custom header value.' /><input name='fwtype' desc='Firewall Type. none,tunnel,socks4,socks5,http' /><input name='fwhost' desc='Firewall host name' /><input name='fwport' desc='Firewall port' /><input name='fwuser' desc='Firewall user name' /><input name='fwpassword' desc='Firewall password' /><input name='isreliability' desc='Transfer reliability for as2 transofer' /><input name='allownonfipscompliantalgorithms' desc='Allows the application to use algorithms that are not FIPS compliant, such as MD5 and AES.' /><input name='extensionmap' desc='A set of name value pairs for content-types to match to a given extension (Ex: .ext=value,.ext=value,.ext=value).'  /><input name='receviedfilenameformat'  desc='Received file name format.'/><input name='clientssidcode' desc='The client SSID code.'/><input name='clientpassword' desc='The client password.'/><input name='oftpserverport' desc='The port for incoming OFTP connections.'/><input name='usesslincoming' desc='Require SSL for incoming connections.'/><input name='sslservercert' desc='Path for ssl server certificate PFX file.'/><input name='sslpubliccert' desc='Path for ssl server public certificate file.'/><input name='sslcertpassword' desc='SSL Server Certificate password.'/><input name='authchallengepfx' desc='Certificate used for the OFTP authentication challenge.'/><input name='authchallengepfxpassword' desc='Authentication challenge certificate password.'/><input name='authchallengepubliccert' desc='Authentication challenge public certificate.'/><input name='signpfx' desc='OFTP data verification certificate.'/><input name='signpfxpassword' desc='Data signing certificate password.'/><input name='signpubliccert' desc='Data signing public certificate.'/><input name='rolloverdecryptionpfx' desc='OFTP rollover decryption certificate.'/><input name='rolloverdecryptionpfxpassword' desc='Rollover decryption certificate password.'/><input name='rolloverdecryptionpubliccert' desc='Rollover decryption public certificate.'/><input name='verifycerts' desc='Enable certificate verification.'/><input name='certtslfile' desc='Certificate TSL file.' /><input name='useplatformsecurityapi' desc='Use platform security api.' /><input name='insitudirectory' desc='The insitu directory.' /><input name='sslenabledprotocols#' desc='SSL protocols that are enabled when connecting to your trading partner.' values='SSLv2,SSLv3,TLSv1.0,TLSv1.1,TLSv1.2' default='TLSv1.1'/><output name='warning#' desc='Any warning messages during an update'  /></rsb:info>";

	} //Info

	/// <summary>
	///  Executes the operation.
	/// </summary>
	/// <param name='context'> The context of the RSBOperation operation </param>
	/// <exception cref='RSBException'> If any internal processing error occurs during this operation </exception>
	public void Exec(RSBContext context)
	{
		
		// The try covers both choosing the directory and the whole update, so a failure in either
		// one is wrapped the same way.
		try
		{

			// A preset Value wins. Only a null or zero-length Value falls back to the datadir
			// input.
			if (Value == null || Value.Length==0	)
			{
				// The input is passed through MapPath, so UpdateSelf gets a path the file helpers
				// can use and not the raw input text.
				Value = context.MapPath(context.GetInput("datadir"));
			}		
			// The resolved directory becomes both the store label and the base for the SSL public
			// certificate path.
			UpdateSelf(Value, context);
			return ;
		}
		catch (Exception e_sml__)
		{
			// Every exception, including an RSBException thrown inside UpdateSelf, is rewrapped.
			// CreateProtocolException adds its prefix, so the error code becomes "a2p:SetSelf" and
			// the message comes from ExceptionMessage.
			throw MiscHelpers.CreateProtocolException("SetSelf", QuadeRix.FileUtils.ExceptionMessage(e_sml__));
		}
		finally 
		{
			// PushItem is in the finally block, so it runs after a successful update and also when
			// the catch above throws.
			context.PushItem();
		}
	}
	
	/// <summary>
	///  Update the local trading partner config
	/// </summary>
	/// <exception cref='RSBException'> If any internal processing error occurs during this operation </exception>
	private void UpdateSelf(string datadir, RSBContext context)
	{
		// Passing this makes the client report to the IRouteTableSink methods below. Those methods
		// have empty bodies.
		QuadeRix.SecureStoreClient setpartner = new QuadeRix.SecureStoreClient(this);
		// A fresh data folder (the program's profiles folder) is made here, where the profile is written.
		if (!QuadeRix.FileUtils.IsNullOrEmpty(datadir)) QuadeRix.FileUtils.EnsureDirectory(datadir);
		// The label must be set before ConnectStore. If datadir is null or empty, no directory is
		// created and the label gets that value as it is.
		setpartner.SetLabel(datadir);
		setpartner.ConnectStore("self");
		string org = context.GetInput("orgname");
		// Organization and Email are guarded against empty as well as null, so an empty orgname or
		// email leaves the stored value untouched. The later SetProp calls write an empty string
		// when the input is empty.
		if (!QuadeRix.FileUtils.IsNullOrEmpty(org))
			SetProp(setpartner, "Organization", org);

		string email = context.GetInput("email");
		if (!QuadeRix.FileUtils.IsNullOrEmpty(email))
			SetProp(setpartner, "Email", email);

		SetProp(setpartner, "AutomatedSendUrl", context.GetInput("sendurl"));
		SetProp(setpartner, "EncryptionCert", context.GetInput("certpfx"));
		SetProp(setpartner, "EncryptionCertPassword", context.GetInput("certpassword"));
		SetProp(setpartner, "EncryptionCertSubject", context.GetInput("encryptioncertsubject"));
		SetProp(setpartner, "PublicCert", context.GetInput("publiccert"));
		SetProp(setpartner, "AsyncMDNUrl", context.GetInput("asyncmdnurl"));
		SetProp(setpartner, "AsyncMDNSSLUrl", context.GetInput("asyncmdnsslurl"));
		SetProp(setpartner, "ReceiveUrl", context.GetInput("recvurl"));
		SetProp(setpartner, "EnablePublicProfile", context.GetInput("enablepublicprofile"));
		SetProp(setpartner, "PublicProfileBanner", context.GetInput("publicprofilebanner"));
		SetProp(setpartner, "SMTPServer", context.GetInput("smtpserver"));
		SetProp(setpartner, "SMTPUser", context.GetInput("smtpuser"));
		SetProp(setpartner, "SMTPPassword", context.GetInput("smtppassword"));
		SetProp(setpartner, "IsReliability", context.GetInput("isreliability"));

		// The count comes from headername only. Each headervalue is read at the same index, and
		// the name is stored with a "Header_" prefix, for example headername "X-Id" becomes the
		// property "Header_X-Id". A pair with an empty name is skipped. A headervalue that is not
		// a string becomes null through "as", and SetProp then drops it.
		int headerCount = context.GetInputCount("headername");
		for (int i = 0; i < headerCount; i++)
		{
			try
			{
				object headerName = context.GetInput("headername", i);
				object headerValue = context.GetInput("headervalue", i);
				if (!QuadeRix.FileUtils.IsNullOrEmpty((string) headerName))
					SetProp(setpartner, ("Header_"+ (string)headerName), headerValue as string);
			}
			catch (RSBException) {
			}
		}
		
		
		// The firewall block runs only when fwtype is non-empty. Host, port, user, password and
		// ProxyAuthScheme are written only inside it.
		object fwtype = context.GetInput("fwtype");
		if (!QuadeRix.FileUtils.IsNullOrEmpty(fwtype as string))
		{
			
			// The input is lower-cased and then mapped: none→"0", tunnel→"1", socks4→"2",
			// socks5→"3", http→"4". Any other text is stored lower-cased, so "HTTP" becomes "4"
			// but "Direct" is stored as "direct".
			fwtype = ((string)fwtype).ToLower();
			if ("none".Equals(fwtype as string))
			{
				fwtype = "0";
			}
			else if ("tunnel".Equals((string) fwtype))
			{
				fwtype = "1";
			}
			else if ("socks4".Equals((string) fwtype))
			{
				fwtype = "2";
			}
			else if ("socks5".Equals((string) fwtype))
			{
				fwtype = "3";
			}
			else if ("http".Equals(fwtype as string))
			{
				fwtype = "4";
			}
			SetProp(setpartner, "FirewallType", fwtype as string);
			SetProp(setpartner, "FirewallHost", context.GetInput("fwhost"));
			SetProp(setpartner, "FirewallPort", context.GetInput("fwport"));
			SetProp(setpartner, "FirewallUser", context.GetInput("fwuser"));
			SetProp(setpartner, "FirewallPassword", context.GetInput("fwpassword"));
			
			object proxyauthscheme = context.GetInput("pxauthscheme");
			// The pxauthscheme input is read here, inside the firewall block. A non-empty value is
			// lower-cased and mapped: basic→"0", digest→"1", proprietary→"2", none→"3", ntlm→"4".
			// Unmatched text is kept lower-cased.
			if (!QuadeRix.FileUtils.IsNullOrEmpty((string) proxyauthscheme))
			{
				
				proxyauthscheme = ((string) proxyauthscheme).ToLower();
				if ("basic".Equals((string) proxyauthscheme))
				{
					proxyauthscheme = "0";
				}
				else if ("digest".Equals((string) proxyauthscheme))
				{
					proxyauthscheme = "1";
				}
				else if ("proprietary".Equals((string) proxyauthscheme))
				{
					proxyauthscheme = "2";
				}
				else if ("none".Equals((string) proxyauthscheme))
				{
					proxyauthscheme = "3";
				}
				else if ("ntlm".Equals((string) proxyauthscheme))
				{
					proxyauthscheme = "4";
				}
			}
			// An empty scheme reaches this line unchanged. A null scheme is dropped by SetProp.
			SetProp(setpartner, "ProxyAuthScheme", (string) proxyauthscheme);
		}
		SetProp(setpartner, "AllowNonFIPSCompliantAlgorithms", context.GetInput("allownonfipscompliantalgorithms"));
		SetProp(setpartner, "UsePlatformSecurityAPI", context.GetInput("useplatformsecurityapi"));
		SetProp(setpartner, "InsituDirectory", context.GetInput("insitudirectory"));
		SetProp(setpartner, "ExtensionMap", context.GetInput("extensionmap"));
		SetProp(setpartner, "SignNERPCreator", context.GetInput("signnerpcreator"));
		SetProp(setpartner, "ClientSSIDCode", context.GetInput("clientssidcode"));
		SetProp(setpartner, "ClientPassword", context.GetInput("clientpassword"));
		SetProp(setpartner, "OFTPServerPort", context.GetInput("oftpserverport"));
		SetProp(setpartner, "OFTPDecryptionCert", context.GetInput("oftpdecryptioncert"));
		SetProp(setpartner, "OFTPDecryptionCertPassword", context.GetInput("oftpdecryptioncertpassword"));
		SetProp(setpartner, "OFTPDecryptionPublicCert", context.GetInput("oftpdecryptionpubliccert"));
		SetProp(setpartner, "UseSSLIncoming", context.GetInput("usesslincoming"));
		SetProp(setpartner, "SSLServerCert", context.GetInput("sslservercert"));
		SetProp(setpartner, "SSLCertPassword", context.GetInput("sslcertpassword"));
		// ResolvePath keeps the given path if that file exists. Otherwise it uses datadir combined
		// with the path when that file exists, and failing both it returns the input unchanged, so
		// a relative name can resolve against the data folder.
		SetProp(setpartner, "SSLPublicCert", MiscHelpers.ResolvePath(datadir, context.GetInput("sslpubliccert")));
		SetProp(setpartner, "AuthChallengePFX", context.GetInput("authchallengepfx"));
		SetProp(setpartner, "AuthChallengePFXPassword", context.GetInput("authchallengepfxpassword"));
		SetProp(setpartner, "AuthChallengePublicCert", context.GetInput("authchallengepubliccert"));
		SetProp(setpartner, "SignPFX", context.GetInput("signpfx"));
		SetProp(setpartner, "SignPFXPassword", context.GetInput("signpfxpassword"));
		SetProp(setpartner, "SignPublicCert", context.GetInput("signpubliccert"));
		SetProp(setpartner, "ReceiptSignPFX", context.GetInput("receiptsignpfx"));
		SetProp(setpartner, "ReceiptSignPFXPassword", context.GetInput("receiptsignpfxpassword"));
		SetProp(setpartner, "ReceiptSignPublicCert", context.GetInput("receiptsignpubliccert"));
		SetProp(setpartner, "RolloverDecryptionPFX", context.GetInput("rolloverdecryptionpfx"));
		SetProp(setpartner, "RolloverDecryptionPFXPassword", context.GetInput("rolloverdecryptionpfxpassword"));
		SetProp(setpartner, "RolloverDecryptionPublicCert", context.GetInput("rolloverdecryptionpubliccert"));
		SetProp(setpartner, "VerifyCerts", context.GetInput("verifycerts"));
		SetProp(setpartner, "CertTSLFile", context.GetInput("certtslfile"));
		SetProp(setpartner, "ReceviedFileNameFormat", context.GetInput("receviedfilenameformat"));
		
		// The repeated protocol inputs are joined with commas, for example TLSv1.1 and TLSv1.2
		// give "TLSv1.1,TLSv1.2". With no inputs the value stays "", which is not null, so an
		// empty OFTPSSLEnabledProtocols is still written.
		object protocols = "";
		for(int i = 0; i < context.GetInputCount("sslenabledprotocols"); i++)
		{
			protocols = (string)protocols + (i > 0 ? "," : "") + context.GetInput("sslenabledprotocols",i);
		}
		SetProp(setpartner, "OFTPSSLEnabledProtocols", (string) protocols);
		
		
		// This line is reached only if every earlier step returned normally. An exception above
		// skips it and goes straight to the catch in Exec.
		setpartner.RemoveStore("self");
	} //UpdateSelf



	
	/// <summary>
	///  Sets a property if the value is not null.
	/// </summary>
	/// <param name='name'> The name of the property </param>
	/// <param name='val'> The value of the property </param>
	private void SetProp(QuadeRix.SecureStoreClient p, string name, string val)
	{
		// A null value means the setting is not touched. An empty string does not take this branch
		// and is written as a mapping.
		if (val == null)
			return;
		
		// One mapping is added per call, under the exact name given, including the "Header_" names
		// built from user input.
		p.AddStoreMapping(name, val);
	} //SetProp

	/// <summary>
	/// The IRouteTableSink callbacks below do nothing, so notifications from QuadeRix.SecureStoreClient are
	/// dropped.
	/// </summary>
	public void  MapProfileSetting(System.String name, System.String value)
	{
	}

	public void  ReservedSettingHook(int code, System.String message)
	{
	}

	public void  RemovePartnerEntry(System.String name, System.String message)
	{
	}

	public void  ReservedListHook(System.String name, System.String[] files)
	{
	}



} //LocalOrgSettingsOperation
}
