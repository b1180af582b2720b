/*
 * Sends one file, plus any attachment inputs, to an AS2 partner, with every use of the shared
 * context, profile, license and list objects guarded by a lock on syncObj. Run reads partner
 * settings and attachments, applies the partner's file filter and, for automatic runs, a readiness
 * check, then calls Send. Send claims the file with a send temp marker, builds the As2Sender,
 * posts or resumes it, runs optional scripts and event hooks, and copies the message ids into
 * fields. Run then moves the files to the pending or sent folder and adds one entry to each shared
 * id and result list, or adds to the exceptions list on failure.
 */
using System;


namespace MelmeTro.As2Ops {
	/// <summary>
	/// Each instance handles one file with its own As2Sender, while syncObj and the SyncList
	/// arguments are passed in, so several instances can add to the same lists under one lock.
	/// </summary>
	internal sealed class FileSender : As2Base, Runnable {
		private RSBContext ctx = null;
		private String curFile = "";
		/// <summary>
		/// Set in Send's finally block from the As2Sender after a post attempt; Run uses it to name
		/// pending files and adds both ids to the shared lists.
		/// </summary>
		private String encodedMessageId = "";
		private String messageId = "";
		private Boolean isAuto = false;
		private Boolean allowRestart = false;
		private Object syncObj = null;
		private LicenseInfo licenseInfo = null;
		private ProfileInfo selfInfo = null;
		private As2Info partnerInfo = null;
		private LocalSettings localSettings = null;
		private SyncList exceptions = null;
		private SyncList encodedmessageids = null;
		private SyncList messageids = null;
		private SyncList results = null;
		private As2Sender as2Sender = null;
		/// <summary>
		/// Reset at the start of Run and set from FileUtils.IncrementAttempts when Send fails in
		/// restart or auto mode.
		/// </summary>
		private int attempts = 0;

		public FileSender(RSBContext ctx, String curFile, Boolean isAuto, Boolean allowRestart,
			   Object syncObj, LicenseInfo licenseInfo, ProfileInfo selfInfo, As2Info partnerInfo,
			   LocalSettings localSettings, SyncList exceptions, SyncList encodedmessageids,
			   SyncList messageids, SyncList results) {
			this.ctx = ctx;
			this.curFile = curFile;
			this.isAuto = isAuto;
			this.allowRestart = allowRestart;
			this.syncObj = syncObj;
			this.licenseInfo = licenseInfo;
			this.selfInfo = selfInfo;
			this.partnerInfo = partnerInfo;
			this.localSettings = localSettings;
			this.exceptions = exceptions;
			this.encodedmessageids = encodedmessageids;
			this.messageids = messageids;
			this.results = results;
		}

		/// <summary>
		/// Returns early and adds nothing to any list when the file fails the partner filter, is
		/// not ready in auto mode, or Send returns null or empty.
		/// </summary>
		public void Run() {
			attempts = 0;
			int paidVersion = 0;
			String partnerName = "";
			String[] attachments = null;
			String[] attachmentTypes = null;
			Boolean bSyncLocalSettings = false;
			Boolean hasPartnerCerts = false;
			try {
				lock (syncObj) {
					partnerName = partnerInfo.GetInternalName() + "(" + partnerInfo.GetFriendlyName() + ")";
					bSyncLocalSettings = localSettings.IsLogStackTrace();
					paidVersion = licenseInfo.GetPaidVersion();
					hasPartnerCerts = partnerInfo.HasCertificates();
					//get attachments
					Int32 num = ctx.GetInputCount("attachment");
					attachments = new string[num];
					attachmentTypes = new string[num];
					if (num > 0) {
						for (int i = 0; i < num; i++) {
							attachments[i] = ctx.GetInput("attachment", i);
							attachmentTypes[i] = EdiHelper.GetContentType(attachments[i], selfInfo);
						}
					}
					if (!FileUtils.FilenameMatchesFilter(curFile, partnerInfo.GetFileFilter())) {
						return;
					}
				}
				try {
					string ediType = "";
					lock (syncObj) {
						// Manual runs always go ahead; auto runs first need
						// FileReadyForProcessing, with the partner's minutes turned into seconds,
						// e.g. 5 minutes gives 300.
						if (!isAuto || (isAuto && FileUtils.FileReadyForProcessing(ctx, curFile, partnerInfo.GetFileReadyCheck(), partnerInfo.GetFileReadyMinutes() * 60))) {
							ediType = EdiHelper.GetContentType(EdiHelper.TrimFilename(ctx, curFile), selfInfo);
						} else {
							return;
						}
					}

					String result = Send(ctx, selfInfo, partnerInfo, licenseInfo, localSettings, curFile, ediType, attachments, attachmentTypes);
					if (result == null || result.Length == 0) {
						return;
					}
					lock (syncObj) {
						String targetDir = "";
						// When an asynchronous MDN is requested, the file and each attachment move
						// under the pending folder with names prefixed by the encoded message id;
						// otherwise they go to the sent folder.
						if (!partnerInfo.IsMdnSync() && partnerInfo.IsMdnRequest()) {
							string file_encodedMessageId = encodedMessageId + "." + FileUtils.GetFilenameBase(ctx, curFile);
							// StringUtils.Left cuts the name to 256 characters, e.g. a
							// 40-character id, a dot and a 300-character base name (341 in all)
							// keep only the first 256.
							if (file_encodedMessageId.Length > 256) {
								file_encodedMessageId = StringUtils.Left(file_encodedMessageId, 256);
							}
							String tmpDir = FileUtils.BuildPath(partnerInfo.GetDirPending(), file_encodedMessageId);

							FileUtils.TargetPath(curFile, tmpDir);
							for (int i = 0; i < attachments.Length; i++) {
								String file_encodedMessageId2 = encodedMessageId + "." + FileUtils.GetFilenameBase(ctx, attachments[i]);
								if (file_encodedMessageId2.Length > 256) {
									file_encodedMessageId2 = StringUtils.Left(file_encodedMessageId2, 256);
								}
								String tmpDir2 = FileUtils.BuildPath(partnerInfo.GetDirPending(), file_encodedMessageId2);

								FileUtils.TargetPath(attachments[i], tmpDir2);
							}
							// "1" marks pending and "2" marks sent; these are the values added to
							// results, next to "failed" from the catch below.
							targetDir = "1";
						}
						else {
							FileUtils.TargetFilePath(ctx, curFile, partnerInfo.GetDirSent());
							for (int i = 0; i < attachments.Length; i++) {
								FileUtils.TargetFilePath(ctx, attachments[i], partnerInfo.GetDirSent());
							}
							targetDir = "2";
						}

						// Both this path and the catch add exactly one entry to each of the three
						// lists, keeping them in step.
						encodedmessageids.Add(encodedMessageId);
						messageids.Add(messageId);
						results.Add(targetDir);
					}
				}
				catch (Exception) {
					lock (syncObj) {
						// Uses the sender's current ids when Send got as far as building one,
						// otherwise the field values.
						encodedmessageids.Add(as2Sender == null ? encodedMessageId : as2Sender.Config("encodedmessageid"));
						messageids.Add(as2Sender == null ? messageId : as2Sender.GetMessageId());
						results.Add("failed");
					}
					// Rethrown so the outer catch logs the error and adds to the exceptions list.
					throw;
				}
			}
			catch (Exception e) {
				// Logging depends on isAuto, which adds the partner name prefix, and on
				// bSyncLocalSettings, taken from IsLogStackTrace, which adds GetException1 text
				// after GetException2.
				lock (syncObj) {
					if (isAuto) {
						if (bSyncLocalSettings) {
							((RSBLogService)ctx.GetService("log.service")).LogError(String.Format("[Send All - {0}] Auto Send failed: {1}", partnerName, ExceptionUtils.GetException2(e) + ExceptionUtils.GetException1(e)));
						}
						else {
							((RSBLogService)ctx.GetService("log.service")).LogError(String.Format("[Send All - {0}] Auto Send failed: {1}", partnerName, ExceptionUtils.GetException2(e)));
						}
					}
					else {
						if (bSyncLocalSettings) {
							((RSBLogService)ctx.GetService("log.service")).LogError(ExceptionUtils.GetException2(e) + ExceptionUtils.GetException1(e));
						}
						else {
							((RSBLogService)ctx.GetService("log.service")).LogError(ExceptionUtils.GetException2(e));
						}
					}
				}
				// Added outside the lock; errorCode is set by Send only when the failure is an
				// InEDIException.
				exceptions.Add(Util.CreateException(Convert.ToString(errorCode), ExceptionUtils.GetException2(e)));
			}
		}

		/// <summary>
		/// Returns "" when the send temp cannot be claimed, otherwise messageId as copied in the
		/// finally block; failures are rethrown, as an InEDIProcessingException when the sender has
		/// its own error message.
		/// </summary>
		internal String Send(RSBContext ctx, ProfileInfo selfInfo, As2Info partnerInfo,
			 LicenseInfo licenseInfo, LocalSettings localSettings, String fileName, String ediType, String[] attachments, String[] attachmentTypes) {
			String debugInfo = "";
			String reqMessageId = null;
			Boolean success = false;
			String curMessageId = "";

			String trimmedFilename = EdiHelper.TrimFilename(ctx, fileName);
			try {
				try {
					lock (syncObj) {
						// indicate file is sending, to avoid duplicate sending in other stand-alone SendFile service or Windows service
						curMessageId = FileUtils.CreateSendTemp(ctx, partnerInfo.GetDirSend(), trimmedFilename);
						// An empty id means the claim failed; a non-empty one is passed to
						// CleanSendTemp once the attempt ends.
						if (StringUtils.IsEmpty(curMessageId)) {
							((RSBLogService)ctx.GetService("log.service")).Log("debug", "[" + trimmedFilename + "] is sending already, so skip.");
							// Both finally blocks still run; curMessageId is empty, so no temp
							// file is cleaned.
							return "";
						}
					}

					try {
						lock (syncObj) {
							as2Sender = EdiHelper.BuildAs2Sender(selfInfo, partnerInfo, licenseInfo, localSettings);
							as2Sender.SetEdiFile(fileName);
							as2Sender.SetFileName(EdiHelper.TrimFilename(ctx, fileName));
							as2Sender.SetEdiType(ediType);

							//check if need to restart only in paid version
							if (licenseInfo.GetPaidVersion() > 0) {
								if (selfInfo.IsRestartEnabled() || ((partnerInfo.IsSupportRestart() && allowRestart))) {
									// Marker precedence: ".failed." first, then ".etag.", then
									// ".msgid.".
									int restartpos = fileName.IndexOf(".failed.");
									int etagpos = fileName.IndexOf(".etag.");
									int msgidpos = fileName.IndexOf(".msgid.");
									int extpos = fileName.LastIndexOf(".");
									// The check keeps the last dot after the ".failed." marker;
									// e.g. for "a.failed.XY.edi", restartpos is 1 and extpos is
									// 11, giving Substring(9, 2) = "XY".
									if (restartpos != -1 && restartpos < extpos - 7) {
										String startpos = fileName.Substring(restartpos + 8, extpos - restartpos - 8);
										// The ".failed." value becomes the ETag when the partner
										// supports restart and allowRestart is set, otherwise the
										// restart message id.
										if (partnerInfo.IsSupportRestart() && allowRestart) {
											reqMessageId = startpos;
											as2Sender.SetETag(reqMessageId);
										}
										else {
											as2Sender.SetRestartMessageId(startpos);
										}
									}
									else if (etagpos > -1 && partnerInfo.IsSupportRestart()) {
										// Takes the rest of the name, e.g. "x.etag.Q1" gives "Q1".
										reqMessageId = fileName.Substring(etagpos + 6);
										as2Sender.SetETag(reqMessageId);
									}
									else if (msgidpos > -1 && selfInfo.IsRestartEnabled()) {
										String startpos = fileName.Substring(msgidpos + 7);
										as2Sender.SetRestartMessageId(startpos);
									}
								}
							}

							//add attachments
							if (attachments != null && attachments.Length > 0) {
								// attachmentTypes must be at least as long as attachments; Run
								// builds both arrays with the same length.
								for (int i = 0; i < attachments.Length; i++) {
									as2Sender.AddAttachment(attachments[i], attachmentTypes[i]);
								}
							}

							//if set, fill in filename
							if (partnerInfo.IsSendFilenameInContentType()) {
								// Appends the trimmed file's base name as a name parameter to the
								// EDI type string, e.g. a type of application/edi-x12 with base
								// po1 becomes application/edi-x12; name="po1".
								as2Sender.SetEdiType(as2Sender.GetEdiType() + "; name=\"" + FileUtils.GetFilenameBase(ctx, trimmedFilename) + "\"");
							}
							if (licenseInfo.GetPaidVersion() > 0) {
								EdiHelper.SetOtherHeaders(as2Sender, FileUtils.GetFilenameBase(ctx, fileName), selfInfo);
								Util.InvokeScript(partnerInfo.GetPrePostScript(), partnerInfo.GetPrePostScriptParams(), as2Sender, FileUtils.GetFilenameBase(ctx, fileName), partnerInfo);
							}
						}
						OnBeforePost(as2Sender, debugInfo);

						String transmitedBytes = null;
						try {
							// Resume is used only when an ETag came from a ".failed." or ".etag."
							// name; otherwise a fresh Post.
							if (reqMessageId != null && reqMessageId.Length > 0) {
								as2Sender.Resume();
							}
							else {
								as2Sender.Post();
							}
							// After a send that did not throw, stores the ETag or message id for
							// curFile through Util.
							if (partnerInfo.IsSupportRestart() && allowRestart) {
								Util.writeendkey(ctx, curFile, as2Sender.GetETag());
							}
							else if (selfInfo.IsRestartEnabled() && allowRestart) {
								Util.writereqkey(ctx, curFile, as2Sender.GetMessageId());
							}
						}
						catch (nsoftware.InEDI.InEDIException e) {
							lock (syncObj) {
								int code = e.dM();
								reqMessageId = as2Sender.GetETag();
								transmitedBytes = as2Sender.GetMessageId();
								// One retry, only when GetTc() returns null, the partner supports
								// restart, an ETag exists and the code is 151 or 303: the sender
								// is reset, its log and restart folders are set again, and it
								// resumes with the saved ETag and message id. A failing Resume
								// goes to the catch below.
								if (partnerInfo.GetTc() == null && partnerInfo.IsSupportRestart() && !StringUtils.IsEmpty(reqMessageId) && (code == 151 || code == 303)) {
									as2Sender.Reset();
									if (!StringUtils.IsEmpty(partnerInfo.GetDirLogsSend())) {
										as2Sender.SetLogDirectory(partnerInfo.GetDirLogsSend());
									}
									if (! StringUtils.IsEmpty(partnerInfo.GetDirRestart())) {
										as2Sender.SetRestartDirectory(partnerInfo.GetDirRestart());
									}
									as2Sender.SetETag(reqMessageId);
									as2Sender.SetRestartMessageId(transmitedBytes);
									as2Sender.Resume();
								}
								else {
									//Execute the PostError script if one was provided and the license is for paid use only
									if (licenseInfo.GetPaidVersion() > 0) {
										try {
											Util.InvokeScript(partnerInfo.GetPostErrorScript(), partnerInfo.GetPostErrorScriptParams(), as2Sender, FileUtils.GetFilenameBase(ctx, fileName), partnerInfo);
										}
										catch (Exception) { }
									}
									throw e;
								}
							}
						}
						lock (syncObj) {
							//Execute the PostPost script if one was provided and the license is for paid use only
							if (licenseInfo.GetPaidVersion() > 0) {
								// PostPost script errors are ignored, so success is still set and
								// OnSuccessPost still runs.
								try {
									Util.InvokeScript(partnerInfo.GetPostPostScript(), partnerInfo.GetPostPostScriptParams(), as2Sender, FileUtils.GetFilenameBase(ctx, fileName), partnerInfo);
								}
								catch (Exception) {
								}
							}
							success = true;
							OnSuccessPost(as2Sender, debugInfo);
						}
					}
					catch (Exception e) {
						lock (syncObj) {
							// errorCode changes only for InEDIException; any other failure leaves
							// its earlier value.
							if (e is nsoftware.InEDI.InEDIException) {
								errorCode = ((nsoftware.InEDI.InEDIException)e).dM();
							}

							debugInfo = ExceptionUtils.GetException2(e);
							String bm = null;
							try {
								if (as2Sender != null) {
									bm = as2Sender.GetErrorMessage();
								}
							}
							catch (Exception) {
							}

							// Errors while reading the sender's message are ignored; with no
							// message the original exception is rethrown.
							if (StringUtils.IsEmpty(bm)) {
								throw e;
							}
							throw new InEDIProcessingException(bm);
						}
					}
					finally {
						// delete sending temp file, since done already.
						if (StringUtils.HasValue(curMessageId)) {
							FileUtils.CleanSendTemp(ctx, curMessageId);
						}

						lock (syncObj) {
							if (as2Sender != null) {
								// A synchronous MDN is processed whether the post succeeded or
								// not.
								if (partnerInfo.IsMdnSync()) {
									OnProcessMDN(as2Sender, debugInfo);
								}

								if (!success) {
									OnFailPost(as2Sender, debugInfo);
								}

								messageId = as2Sender.GetMessageId();
								encodedMessageId = as2Sender.Config("EncodedMessageId");
								// Writes the field this.debugInfo, not the local variable of the
								// same name passed to the hooks.
								this.debugInfo = as2Sender.Config("debuginfo");
							}
						}
					}
				}
				catch (Exception ex) {
					lock (syncObj) {
						// Attempts are keyed by ETag when the partner supports restart and
						// allowRestart is set; otherwise, for restart-enabled or auto sends, by
						// messageId or by "" when restart is off.
						if (partnerInfo.IsSupportRestart() && allowRestart && as2Sender != null) {
							attempts = FileUtils.IncrementAttempts(ctx, localSettings, curFile, as2Sender.GetETag());
						}
						else if (selfInfo.IsRestartEnabled() || isAuto) {
							String restartKey = selfInfo.IsRestartEnabled() ? messageId : "";
							attempts = FileUtils.IncrementAttempts(ctx, localSettings, curFile, restartKey);
						}
						Log("[SendFile] SendFile Failed: " + ExceptionUtils.GetException2(ex));
					}
					// Rethrown so Run records the ids, the "failed" result and the exception.
					throw;
				}
			}
			finally {
				lock (syncObj) {
					// Filename and attachment logs are written against the sender's log file after
					// every attempt that built a sender, when GetTc() returns null.
					if (as2Sender != null && partnerInfo.GetTc() == null) {
						Util.CreateFilenameLog(ctx, as2Sender.GetLogFile(), fileName);
						for (int i = 0; i < as2Sender.GetAttachmentCount(); i++) {
							Util.CreateAttachmentLog(ctx, as2Sender.GetLogFile(), as2Sender.GetAttachment(i));
						}
					}
				}
			}

			return messageId;
		}
	}
}
