/*
 * Sends outbound files to a partner through a pool of workers. In auto mode, pending files whose
 * asynchronous MDN is overdue are first moved back for resending. Candidate files are filtered by
 * the safe interval and, in auto mode, by retry limits. At most threadNumber of them are queued as
 * FileSender workers that share one lock object and four result lists. After the pool stops, one
 * item is pushed per result; if any worker recorded exceptions, one failed item is pushed per
 * exception and a combined exception is thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using MelmeTro;

namespace AS2Connector34y
{
	public class SendFileOperation : RSBOperation
	{
		/// <summary>
		/// Auto layout lets the runtime order these fields as it chooses.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct SBParms {
			internal int    logLevel;
			internal int    maxEtags;
			internal byte[] publicCert;
			internal byte[] privateCert;
			internal Base64Decoder decoder;
		}

		public string Info()
		{
			const string INFO = "<rsb:info desc='Sends a file to a partner'><ns prefix='as2' name='http://www.rssbus.com/ns?As2Ops/v2/'/><input name='selffeed' desc='The self infomation feed.' required='true'/><input name='partnerfeed' desc='The trading partner feed.' required='true'/><input name='file' desc='The file name.' required='true'/><input name='attachment#' desc='The attachment file.' /><input name='localsettingsfeed' desc='The local settings feed.' /><input name='mailfeed' desc='The send mail feed.' /><input name='isauto' desc='Determine the send type.' values='FALSE,TRUE' default='FALSE' /><input name='allowrestart' desc='Determine if allow restart for the resend.' values='FALSE,TRUE' default='FALSE' /><input name='beforesendevent' desc='This event is fired before sending a file.' /><input name='aftersendevent' desc='This event is fired after sending a file.' /><output name='result' desc='The result of the process.' /><output name='messageid' desc='The message id of the transmission.' /><output name='encodedmessageid' desc='The encoded message id of the transmission.' /><output name='excode' desc='The exception code.' /><output name='exmessage' desc='The exception message.' /><output name='exdetail' desc='The detail message.' /></rsb:info>";
			return INFO;
		}

		public void Exec(RSBContext context)
		{
			((RSBLogService)context.GetService("log.service")).Log("debug", "AS2 executing send operation.");
			PartnerStatus status = new PartnerStatus(context);
			SelfFeedSettings self = new SelfFeedSettings(context);
			As2PartnerConfig partner = new As2PartnerConfig(context);
			LocalSettingsFeed settings = new LocalSettingsFeed(context);
			ObjectList asBeginsWithResendFilenames = new ObjectList();
			ObjectList outMessageIds = new ObjectList();
			ObjectList outEncodedMessageIds = new ObjectList();
			ObjectList outResults = new ObjectList();
			string file = (string)context.GetInput("file");
			bool isAuto = FileHelper.CBool(context.GetInput("isauto"), false);
			bool allowRestart = FileHelper.CBool(context.GetInput("allowrestart"), false);
			// A status of zero or below disables restarts even when allowrestart is TRUE.
			if (status.GetStatus() <= 0) {
				allowRestart = false;
			}
			if (isAuto) {
				sendProcessingAuto(context, self, partner, settings);
			}
			string etag = "";
			// The default limit is five queued files; a positive status takes the limit from
			// settings instead, and a value of -1 lifts it.
			int threadNumber = 5;
			if (status.GetStatus() > 0) {
				threadNumber = settings.MaxFilesPerPartnerPerThread();
			}
			RecordList resendFilenames = (RecordList)As2Helper.CollectFiles(context, settings, file);
			RecordList validResendFilenames = new RecordList();
			for (int i = 0; i < resendFilenames.GetSize(); i++) {
				etag = (String)resendFilenames.ReadElement(i);
				// The retry interval is multiplied by 60 before the check, so 5 is passed as 300;
				// outside auto mode only the safe interval matters.
				if (As2Helper.IsExpired(etag, partner.SafeInterval()) && (!isAuto || As2Helper.CanProcessFile(context, etag, partner.MaxAttempts(), partner.RetryInterval() * 60))) {
					validResendFilenames.Add(etag);
				}
			}
			object SBlock = new object();
			WorkerPool pool = new WorkerPool(settings.MaxConcurrentThreads());
			try {
				for (int i = 0; i < validResendFilenames.GetSize(); i++) {
					// With a limit of 5 and 8 valid files, only the first 5 are queued and the
					// other 3 are not sent in this run.
					if (threadNumber != -1 && i >= threadNumber) {
						break;
					}
					etag = (String)validResendFilenames.ReadElement(i);
					FileSender syncSend = new FileSender(context, etag, isAuto, allowRestart, SBlock, status, self, partner, settings, asBeginsWithResendFilenames, outEncodedMessageIds, outMessageIds, outResults);

					pool.Enqueue(syncSend);
				}
			} finally {
				// Runs even if queuing throws: the pool is shut down and polled every 100 ms until
				// every worker has stopped, so the shared lists are complete before they are read.
				pool.Shutdown();
				while (!pool.AllWorkersStopped()) {
					try {
						Thread.Sleep(100);
					} catch (Exception e) {
					}
				}
				// The lists are paired by index and read up to the shorter of the message-id and
				// result lists.
				for (int i = 0; i < outMessageIds.GetCount() && i < outResults.GetCount(); i++) {
					context.SetOutput("encodedmessageid", (String)outEncodedMessageIds.GetItem(i));
					context.SetOutput("messageid", (String)outMessageIds.GetItem(i));
					context.SetOutput("result", (String)outResults.GetItem(i));
					context.PushItem();
				}

				// This list holds the RSBException objects the workers recorded; their messages
				// are joined with CRLF into the detail of the thrown exception.
				if (asBeginsWithResendFilenames.GetCount() > 0) {
					string exceptionMessages = "";
					for (int i = 0; i < asBeginsWithResendFilenames.GetCount(); i++) {
						RSBException ree = (RSBException)asBeginsWithResendFilenames.GetItem(i);
						exceptionMessages = exceptionMessages + SafeContentsCodec.GetErrorMessage(ree, 748, '\u02F6') + "\r\n";

						context.SetOutput("excode", ErrorDescriber.FormatErrorInfo(ree, 319, 383));
						context.SetOutput("exmessage", SafeContentsCodec.GetErrorMessage(ree, 216, '\u00C2'));
						context.SetOutput("exdetail", ErrorDescriber.FormatErrorInfo(ree, 703, 766));
						context.SetOutput("result", "failed");
						context.PushItem();
					}
					throw new RSBException("as2:sendfile", "SendFile operation failed.", exceptionMessages);
				}
			}
		}

		/// <summary>
		/// Scans the pending directory and moves back, as unverified, each non-ignored entry whose
		/// retry is due, with the poll delay multiplied by 60. The moved file gets its earlier
		/// write time back instead of the time of the move. Errors, including a missing directory,
		/// are logged rather than thrown, so Exec goes on sending.
		/// </summary>
		private void sendProcessingAuto(RSBContext context, SelfFeedSettings self, As2PartnerConfig partner, LocalSettingsFeed settings)
		{
			try {
				ManagedFile di = new ManagedFile(partner.PendingDirectory());
				if (di.IsAccessible() && di.Exists()) {
					Array entries = FileHelper.Split(partner.PendingDirectory(), "*");
					for (int i = 0; i < ((string[])entries).Length; i++) {
						String etag = ((string[])entries)[i];
						if (FileHelper.IsIgnoredFile(etag))
							continue;
						if (As2Helper.IsRetryDue(context, etag, partner.MaxAttempts(), partner.PollDelay() * 60)) {
							long modifyTime = new ManagedFile(etag).GetLastWriteTime();
							String originalEtag = As2Helper.MoveFileToFolder(context, false, etag, partner.SentDirectory(), partner.LogsDirectory(), ((PartnerConfigBase)partner).OutboundDirectory(), ((PartnerConfigBase)partner).PendingInfoDirectory(), settings);
							if (!FileHelper.IsEmpty(originalEtag)) {
								((RSBLogService)context.GetService("log.service")).LogError("The file " + As2SettingsBuilder.StripFileMarkers(context, originalEtag) + " has exceeded its resend interval while waiting for an asynchronous MDN receipt and is being moved back to the outgoing directory to be resent.");
								new ManagedFile(originalEtag).SetLastWriteTime(modifyTime);
								// In an in-situ test, a file that has used up its attempts is
								// moved to the payload path under the test directory.
								if (!FileHelper.IsEmpty(partner.InSituTestCase()) && As2Helper.GetAttemptCount(context, originalEtag) >= partner.MaxAttempts() && new ManagedFile(originalEtag).IsAccessible()) {
									FileHelper.MoveFile(originalEtag, FileHelper.PathCombine(self.InSituDirectory(), "payload"));
								}
							}
						}
					}
				} else {
					throw new RSBException("sendfile", "The pending files could not be moved: The directory was not found.");
				}
			} catch (Exception e) {
				((RSBLogService)context.GetService("log.service")).LogError(e);
			}
		}

		internal static int GetErrorCode<T0>(T0 exception, short seed, short key) where T0 : ExternalException
		{
			// ErrorCode is the exception's HRESULT.
			return exception.ErrorCode;
		}

	}
}
