/*
 * Resends a stored AS2 transmission for a partner, identified by its etag, then files the sent
 * copy according to the partner's MDN mode. A per-etag lock prevents concurrent resends. Each run
 * pushes one output item with result, messageid and encodedmessageid, even when it fails. Failures
 * are logged and rethrown as an RSBException carrying errorCode.
 */
using System;
using System.Web;
using System.Threading;
using MelmeTro;
using AS2Connector32g;

namespace MelmeTro.As2Ops {
public class RestartFile : As2Base, RSBOperation {
	public string Info() {
		return "<rsb:info desc='Restart a session to a partner'>" + Util.NS +
			"<input name='selffeed' desc='The self infomation feed.' required='true'/>"  +
			"<input name='partnerfeed' desc='The trading partner feed.' required='true'/>"  +
			"<input name='etag' desc='The etag.' required='true'/>"  +
			"<input name='localsettingsfeed' desc='The local settings feed.' />"  +
			"<input name='mailfeed' desc='The send mail feed.' />"  +
			"<input name='filename' desc='The restart file name.'/>"  +
			"<output name='result' desc='The result of the process.' />"  +
			"</rsb:info>";
	}
	public void Exec(RSBContext ctx) {
		LicenseInfo licenseInfo = new LicenseInfo(ctx);
		context					= ctx;

		String etag				= ctx.GetInput("etag");
		String filename			= ctx.GetInput("filename");
		SelfInfo selfInfo		= new SelfInfo(ctx);
		As2Info partnerInfo		= new As2Info(ctx);
		LocalSettingsInfo loc	= new LocalSettingsInfo(ctx);

		AS2 sender				= new AS2();
		
		String lockfile			= null;
		try {
			// An empty lock file name means the lock was not obtained.
			lockfile			= LockHelper.Lock(ctx, partnerInfo.GetPartnerType(), etag);
			// The skip applies only when locking is enabled; with locking off the resend goes
			// ahead even without a lock file, and this path pushes no output.
			if (loc.GetLocking() && Helper.IsNullOrEmpty(lockfile)) {
				((RSBLogService)ctx.GetService("log.service")).Log("debug", "[" + etag + "] is sending already, so skip.");
				return;
			}
			try{
				sender.Config("HashLogNames=true");
				if (!Helper.IsNullOrEmpty(partnerInfo.GetDirLogsSend()))
					sender.setDirLogs(partnerInfo.GetDirLogsSend());
				if (!Helper.IsNullOrEmpty(partnerInfo.GetDirRestart()))
					sender.setDirRestart(partnerInfo.GetDirRestart());
				// The etag picks which saved restart data ResendPacket replays from the restart
				// directory.
				sender.setRestartParentId(etag);
				sender.ResendPacket();
				
				//successful restart, since no exception was thrown
				if (!(partnerInfo.IsMdnSync() || !partnerInfo.IsMdnRequest())) {
					if (!Helper.IsNullOrEmpty(filename)) {
						String markerFile		= Helper.dirJoin(partnerInfo.GetDirSent(), filename);
						// The pending name starts with the encoded message id so ReceiveMDN's
						// ProcessPending, which lists the pending directory for encodedmessageid +
						// ".*", can find it when the async MDN arrives.
						String encodedmessageid	= sender.Config("encodedmessageid") + "." + Helper.replaceFilename(context, markerFile);
						// The name is cut to 256 characters; the encoded id is kept first, so only
						// the tail of the file part is lost.
						if (encodedmessageid.Length > 256) {
							encodedmessageid	= encodedmessageid.Substring(0, 256);
						}
						String Archfile			= Helper.dirJoin(partnerInfo.GetDirPending(), encodedmessageid);
						Helper.fileMove(markerFile, Archfile);
					}
					// Result "1" means the file waits in pending for an async MDN; "2" below means
					// it is archived because no receipt will follow.
					ctx.SetOutput("result", ""+1);
				} else {
					if (!Helper.IsNullOrEmpty(filename)) {
						As2Helper.MoveFileWithPath(ctx, Helper.dirJoin(partnerInfo.GetDirSent(), filename), partnerInfo.GetDirArchive());
					}
					ctx.SetOutput("result", ""+2);
				}
			} catch (Exception e) {
				Log("[RestartFile] RestartFile Failed: " + Helper.errorString(e));
				ctx.SetOutput("result", "failed");
				throw e;
			} finally {
				// The lock is released and the output item is pushed on success and failure alike,
				// so a failed resend still reports "failed" with whatever message ids the sender
				// holds.
				if (!Helper.IsNullOrEmpty(lockfile))		LockHelper.DeleteLockFile(ctx, lockfile);
				ctx.SetOutput("messageid", sender.get_MessageId());
				ctx.SetOutput("encodedmessageid", sender.Config("encodedmessageid"));
				ctx.PushItem();			
			}
		} catch (Exception e) {
			// Out() adds the stack trace to the error log entry.
			if (loc.Out()) {
				RSBLogService logService			= (RSBLogService) ctx.GetService("log.service");
				logService.LogError(Helper.errorString(e) + Helper.stackTrace(e));
			} else {
				RSBLogService logService			= (RSBLogService) ctx.GetService("log.service");
				logService.LogError(Helper.errorString(e));
			}
			// Whatever failed, the caller receives an RSBException named by errorCode.
			throw Util.CreateException(""+errorCode, Helper.errorString(e));
		} 
	}

}
}
