/*
 * Restarts an interrupted send of one outbound file, identified by its etag. A task lock on the
 * etag is taken first; in thread-safe mode an empty session id means another run holds it, and the
 * operation returns with no output. The client is configured and disconnected, and then the
 * restart file is either moved to the pending directory under a new name (result 1) or marked sent
 * (result 2). The finally block releases the lock and pushes the ids, and failures are logged and
 * rethrown with StatusCode as the error code.
 */
using System;
using System.Text.RegularExpressions;
using MelmeTro;

namespace AS2Connector34y
{
	public class RestartFileOperation : ConnectorBase, RSBOperation
	{
		public string Info()
		{
			const string INFO = "<rsb:info desc='Restart a session to a partner'><ns prefix='as2' name='http://www.rssbus.com/ns?As2Ops/v2/'/><input name='selffeed' desc='The self infomation feed.' required='true'/><input name='partnerfeed' desc='The trading partner feed.' required='true'/><input name='etag' desc='The etag.' required='true'/><input name='localsettingsfeed' desc='The local settings feed.' /><input name='mailfeed' desc='The send mail feed.' /><input name='filename' desc='The restart file name.'/><output name='result' desc='The result of the process.' /></rsb:info>";
			return INFO;
		}

		public void Exec(RSBContext context)
		{
			PartnerStatus status = new PartnerStatus(context);
			Context = context;
			string etag = (string)context.GetInput("etag");
			object restartFileName = context.GetInput("filename");

			SelfFeedSettings self = new SelfFeedSettings(context);
			As2PartnerConfig partner = new As2PartnerConfig(context);
			LocalSettingsFeed settings = new LocalSettingsFeed(context);
			ProtocolClient client = new ProtocolClient();
			try {
				// When thread safety is off, an empty session id is not an error and the restart
				// runs without holding a lock.
				string sessionId = TaskLock.AcquireLock(context, partner.LocksDirectory(), etag);
				if (settings.IsThreadSafe()) {
					if (FileHelper.IsEmpty(sessionId)) {
						((RSBLogService)context.GetService("log.service")).Log("debug", "[" + etag + "] is sending already, so skip.");
						return;
					}
				}
				try {
					client.ReadAlias("HashLogNames=true");
					client.ReadAlias("GuiAvailable=false");
					if (!FileHelper.IsEmpty(partner.SentMessagePath())) {
						client.SetNotes(partner.SentMessagePath());
					}
					if (!FileHelper.IsEmpty(partner.DirRestart())) {
						client.SetEncoding(partner.DirRestart());
					}
					client.SetSubjectLine(etag);
					client.Disconnect();
					if (!partner.OrganizationName() && partner.OutboundDirectory()) {
						if (!FileHelper.IsEmpty((string)restartFileName)) {
							String sourceFileName = FileHelper.PathCombine(((PartnerConfigBase)partner).OutboundDirectory(), (string)restartFileName);
							// The pending name is the encoded message id, a dot and the original
							// file name, cut to 256 characters. A 40-character id with a
							// 250-character name gives 291 characters, of which the first 256 are
							// kept.
							String destFileName = client.ReadAlias("EncodedMessageId") + "." + FileHelper.GetFileName(context, sourceFileName);
							if (destFileName.Length > 256) {
								destFileName = StringUtil.SubstringRange(destFileName, 0, 256);
							}
							String destPath = FileHelper.PathCombine(partner.PendingDirectory(), destFileName);
							FileHelper.MoveFile(sourceFileName, destPath);
						}
						context.SetOutput("result", FileHelper.IntToStr(1));
					} else {
						if (!FileHelper.IsEmpty((string)restartFileName)) {
							As2Helper.MarkFileSent(context, FileHelper.PathCombine(((PartnerConfigBase)partner).OutboundDirectory(), (string)restartFileName), partner.SentDirectory());
						}
						context.SetOutput("result", FileHelper.IntToStr(2));
					}
				} catch (Exception e) {
					LogError2("[RestartFile] RestartFile Failed: " + FileHelper.GetFullExceptionMessage(e));
					// The result is set to failed before the finally block pushes the item, so the
					// caller still gets the ids on error.
					context.SetOutput("result", "failed");
					throw;
				} finally {
					// The lock is released only when one was actually acquired.
					if (!FileHelper.IsEmpty(sessionId)) {
						TaskLock.ReleaseLock(context, sessionId);
					}
					context.SetOutput("messageid", client.GetTargetState());
					context.SetOutput("encodedmessageid", client.ReadAlias("EncodedMessageId"));
					context.PushItem();
				}
			} catch (Exception e) {
				// Debug mode also logs the inner messages; either way the exception is rethrown
				// with StatusCode as its code.
				if (settings.IsLogDebug()) {
					((RSBLogService)context.GetService("log.service")).LogError(FileHelper.GetFullExceptionMessage(e) + FileHelper.GetFullInnerMessage(e));
					if (e.InnerException != null) {
						((RSBLogService)context.GetService("log.service")).LogError("Inner Exception: " + FileHelper.GetFullExceptionMessage(e.InnerException) + FileHelper.GetFullInnerMessage(e.InnerException));
					}
				} else {
					((RSBLogService)context.GetService("log.service")).LogError(FileHelper.GetFullExceptionMessage(e));
				}
				throw ContextHelper.CreateException(FileHelper.IntToStr(StatusCode), FileHelper.GetFullExceptionMessage(e));
			}
		}

		internal static Match MatchPattern<T0, T1>(T0 regex, T1 input, char seed, int key) where T0 : Regex where T1 : class
		{
			return regex.Match(input as string);
		}
	}
}
