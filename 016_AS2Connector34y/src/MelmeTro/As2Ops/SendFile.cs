/*
 * Sends a file, plus any attachments found by CheckAttachments, to a partner by handing one
 * FileSender per file to a WorkQueue pool. All senders share vectors that collect message ids,
 * outcomes and errors. After the loop the pool is told to finish and polled until every thread has
 * ended, then one output item is pushed per success. If any sender recorded an error, a single
 * RSBException listing all their messages is thrown after the successes are output.
 */
using System;
using System.Web;
using System.Threading;
using System.IO;
using MelmeTro;
using AS2Connector32g;

namespace MelmeTro.As2Ops {
public class SendFile: RSBOperation {

public string Info() {
  return "<rsb:info desc='Sends a file to a partner'>" + Util.NS +
	"<input name='selffeed' desc='The self infomation feed.' required='true'/>"  +
	"<input name='partnerfeed' desc='The trading partner feed.' required='true'/>"  +
	"<input name='file' desc='The file name.' required='true'/>" +
	"<input name='attachment#' desc='The attachment file.' />" +
	"<input name='localsettingsfeed' desc='The local settings feed.' />"  +
	"<input name='mailfeed' desc='The send mail feed.' />" +
	"<input name='isauto' desc='Determine the send type.' values='FALSE,TRUE' default='FALSE' />" +
	"<input name='allowrestart' desc='Determine if allow restart for the resend.' values='FALSE,TRUE' default='FALSE' />" +
	"<output name='result' desc='The result of the process.' />" +
	"<output name='messageid' desc='The message id of the transmission.' />" +
	"<output name='encodedmessageid' desc='The encoded message id of the transmission.' />" +
	"</rsb:info>";
}

public void Exec(RSBContext ctx) {
	LicenseInfo licenseInfo		= new LicenseInfo(ctx);
	SelfInfo selfInfo			= new SelfInfo(ctx);
	As2Info partnerInfo			= new As2Info(ctx);
	LocalSettingsInfo localSettings	= new LocalSettingsInfo(ctx);

	Vector errors				= new Vector();
	Vector success_ids			= new Vector();
	Vector encodedsuccess_ids	= new Vector();
	Vector success_outcomes		= new Vector();

	String fileName				= ctx.GetInput("file");
	var isAuto					= Helper.BoolValue(ctx.GetInput(As2Helper.INPUT_ISAUTO), false);
	var allowRestart			= Helper.BoolValue(ctx.GetInput("allowrestart"), false);

	//has to have the paid version for restart
	if (licenseInfo.GetPaidVersion() <= 0) {
		allowRestart			= false;
	}

	String uniqueID				= "";
	// Unpaid licences keep a cap of 5; paid ones use the configured maximum, where -1 removes the
	// cap.
	int resendLimit				= 5;
	
	//has to have the paid version for resend limit
	if (licenseInfo.GetPaidVersion() > 0) {
		resendLimit				= localSettings.getMaxSendRetries();
	}

	// The file list may hold more than the one named file.
	FileList filesToBeSent		= As2Helper.CheckAttachments(ctx, localSettings, fileName);

	// Each sender receives this shared object.
	Object waitFor				= new Object();
	WorkQueue pool				= new WorkQueue(localSettings.GetNumThreads());

	try {
		// The cap counts files queued, not retries: with a cap of 5 and 8 files, only the first 5
		// are queued; with -1 all 8 are.
		for (int i=0; (resendLimit == -1 || i < resendLimit) && (i < filesToBeSent.size()); i ++) {
			uniqueID		= Path.GetFullPath(filesToBeSent.get(i));
			FileSender sender	= new FileSender(ctx, uniqueID, isAuto, allowRestart, waitFor,
										licenseInfo, selfInfo, partnerInfo, localSettings,
										errors, encodedsuccess_ids, success_ids, success_outcomes);
			pool.Execute(sender);
		}
	} finally {
		// Finish sits in finally so worker threads are told to stop even if queuing threw.
		pool.Finish();

		//thread any output until all threads are done
		while (!pool.IsDone()) {
			try {
				Thread.Sleep(100);
			} catch (Exception) {
			}
		}
		// Vectors are paired by index, and the loop stops at the shorter of success_ids and
		// success_outcomes.
		for (int i=0; (i<success_ids.size()) && (i<success_outcomes.size()); i++) {
			ctx.SetOutput("encodedmessageid", (String) encodedsuccess_ids.get(i));
			ctx.SetOutput("messageid", (String) success_ids.get(i));
			ctx.SetOutput("result", (String) success_outcomes.get(i));
			ctx.PushItem();			
		}
		// Each recorded error must be an RSBException; their messages are joined with CRLF into
		// the thrown exception.
		if (errors.size() > 0) {
			String error			= "";
			for (int i=0; i<errors.size(); i++) {
				error				= error + ((RSBException) errors.get(i)).Message + "\r\n";
			}
			throw new RSBException("as2:sendfile", "SendFile operation failed.", error);
		}
	}
}

}
}
