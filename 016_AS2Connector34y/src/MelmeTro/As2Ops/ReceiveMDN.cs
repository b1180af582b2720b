using System;
using System.Web;
using MelmeTro;
using nsoftware.InEDI;
using AS2Connector32g;
namespace MelmeTro.As2Ops {
/// <summary>
/// Handles an incoming asynchronous MDN over HTTP, matches it to a pending transmission and files
/// the outcome in the partner's folders.
/// </summary>
public class ReceiveMDN : As2Base, RSBOperation {

public string Info() {
  return "<rsb:info desc='Receive MDN from a partner'>" + Util.NS +
	"<input name='selffeed' desc='The self infomation feed.' required='true'/>"  +
	"<input name='partnerfeed' desc='The trading partner feed.' required='true'/>"  +
	"<input name='localsettingsfeed' desc='The local settings feed.' />"  +
	"<input name='mailfeed' desc='The send mail feed.' />" +
      "</rsb:info>";
}

internal String messageId						= "";

public void Exec(RSBContext ctx) {
	LicenseInfo licenseInfo = new LicenseInfo(ctx);
	context = ctx;
	try {
		SelfInfo selfInfo = new SelfInfo(ctx);
		As2Info partnerInfo = new As2Info(ctx);
		LocalSettingsInfo localSettings = new LocalSettingsInfo(ctx);
		Receive(context, selfInfo, partnerInfo, licenseInfo, localSettings);
	} catch(Exception e) {
		string errorMessage = "[ReceiveMDN] ReceiveMDN Failed: " + Helper.errorString(e);
		throw Util.CreateException(""+errorCode, errorMessage);
	}
}

internal void Receive(RSBContext ctx, SelfInfo selfInfo, As2Info partnerInfo, 
	LicenseInfo licenseInfo, LocalSettingsInfo localSettings) {
	
	String exception_message			= "";
	AS2 mdnreceiver						= null;

	String tpID							= "";
	String selfID						= "";
	
	HttpRequest request					= As2Helper.GetRequest(ctx);
	HttpResponse response				= As2Helper.GetResponse(ctx);
	
	String encodedmessageid				= "";
	
	try {
		selfID							=	request.Headers[Util.AS2_FROM];
		tpID							=	request.Headers[Util.AS2_TO];
		EdiHelper.CheckInfos(this, selfInfo, partnerInfo, licenseInfo, tpID, selfID);

		mdnreceiver						=	EdiHelper.BuildAs2Sender(selfInfo, partnerInfo, licenseInfo, localSettings);
		if (partnerInfo.GetDirLogsAsyncMdn() != null)
			mdnreceiver.setDirLogs(partnerInfo.GetDirLogsAsyncMdn());
		mdnreceiver.Receive();

		encodedmessageid				= mdnreceiver.Config("EncodedMessageId");
		// Falls back to the raw message id when the component reports no encoded id, so the inbox
		// lookup below still has a name to use.
		encodedmessageid				=	((encodedmessageid.Length > 0) ?
											encodedmessageid : mdnreceiver.get_MessageId());
		string filename					= Helper.dirJoin(partnerInfo.GetDirIn(), encodedmessageid);
		LocalFile file					= new LocalFile(filename);
		// An MDN is only accepted when a file named after its message id already sits in the
		// partner's inbox folder; otherwise error 901 is raised before parsing.
		if (!file.exists()) {
			errorCode					= 901;
			throw Util.CreateException("receivemdn", "Did not expect an AsyncMDN for the message id: " + mdnreceiver.get_MessageId());
		}

		bool success					= false;
		try {
			// A parse failure is recorded rather than thrown, so the pending files are still filed
			// under the failed outcome and the partner still gets its 200 reply.
			mdnreceiver.ParseReceivedMdn();
			success						= true;
		} catch (Exception e) {
			if (e is InEDIException) {
				errorCode				= ((InEDIException)e).Code;
			}
			exception_message			= "[ReceiveMDN] ReceiveMDN Failed: " + Helper.errorString(e);
		}

		try {
			if ((encodedmessageid != null) && (encodedmessageid.Length > 0))
				ProcessPending(ctx, success, encodedmessageid, partnerInfo, localSettings, licenseInfo);
		} finally {
			//always find a way response as an acknowledgment
			//even if the response should have been 202, we just don't care
			//as this shouldn't even have been requested for an asynchronous receipt
			response.StatusCode			= 200;
			// The length of 8 matches the "200 OK\r\n" body written below; changing one without
			// the other breaks the reply.
			response.AppendHeader("Content-Length", "8");
			
			response.Write("200 OK\r\n");
			response.Flush();
		}
	} catch (Exception e) {
		exception_message				= "[ReceiveMDN] ReceiveMDN Failed: " + Helper.errorString(e);
		
		//if we don't have a partner... we're lost and won't log to anything
		if (!Helper.IsNullOrEmpty(partnerInfo.getName())) {
			//and any error logs well just be 400/Bad Request errors that don't
			//do us much good for processing
			exception_message			=	"[ReceiveMDN - " + partnerInfo.getName() + "] ReceiveMDN Failed: " + Helper.errorString(e);
			// The stack trace is appended only when the local settings ask for it.
			if (localSettings.Out()) {
				exception_message		=	exception_message + "\r\n" + Helper.stackTrace(e);
			}

			if (!Helper.IsNullOrEmpty(partnerInfo.Get())) {
				RSBLogService logService			= (RSBLogService) ctx.GetService("log.service");
				logService.LogError(exception_message);
			} else {
				Log(exception_message);
			}
		} 

		//return the error, though this will probable not make its way to the tp
		//or if it does the connection will have been lost and there will be no response
		response.StatusCode				= 400;
		response.Write("ERROR: " + exception_message);
		response.Flush();

		// Rethrown after the 400 reply so Exec can wrap it with the error code.
		throw e;
	} finally {
		if (mdnreceiver != null) {
			// Captured in finally so the message id and debug info are kept even when receiving
			// failed part way.
			messageId						= mdnreceiver.get_MessageId();
			debugInfo						= mdnreceiver.Config("debuginfo");
			OnProcessMDN(mdnreceiver, exception_message);
		}
	}
	// Reached only when no exception escaped, so the receiver is not null here.
	ctx.SetOutput("encodedmessageid", mdnreceiver.Config("EncodedMessageId"));
	ctx.SetOutput("messageid", mdnreceiver.get_MessageId());
	
	ctx.PushItem();	
}

/// <summary>
/// Errors here are only logged, so a filing problem never changes the reply already owed to the
/// partner.
/// </summary>
private void ProcessPending(RSBContext ctx, bool success, String messageID, As2Info partnerInfo, LocalSettingsInfo localSettings, LicenseInfo licenseInfo) {
	try {
		// Every pending file whose name starts with the message id and a dot belongs to this
		// transmission.
		String[] fileNames						= Helper.listFiles(partnerInfo.GetDirPending(), messageID + ".*");
		if (fileNames.Length > 0) {
			for (int i=0; i<fileNames.Length; i++) {
				As2Helper.ProcessAsynchronousResult(ctx, success, fileNames[i], partnerInfo.GetDirArchive(), partnerInfo.Get(), partnerInfo.GetDirSent(), localSettings);
			}
		} else {				//cannot find the right message, but move the mdn to the inbox so it can get resolved with the workflow
			// With no pending match, an empty .rcv or .fail marker is put in the inbox so the
			// workflow can still settle the message.
			String fileName				= Helper.joinFilename(ctx, messageID + (success ? ".rcv" : ".fail"), partnerInfo.GetDirIn());
			As2Helper.CreateFile(ctx, fileName, "", false);
		}
		
		// Runs after filing so the cleanup never removes the files just matched.
		As2Helper.DeleteXOldest(ctx, partnerInfo.GetDirIn(), partnerInfo.GetDirPending(), partnerInfo.GetDirArchive(), partnerInfo.Get(), partnerInfo.GetDirSent(), localSettings);
	} catch (Exception e) {
		Log(Helper.errorString(e));
	}
}

public string GetMessageId() {
	return messageId;
}

}
}
