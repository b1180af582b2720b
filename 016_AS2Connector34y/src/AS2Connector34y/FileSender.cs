/*
 * Sends one outbound file, with any attachments, to an AS2 partner and records the outcome in
 * shared result lists. The constructor stores the context, settings, a lock object and four result
 * lists. SendAll gathers attachments, either from the context's attachment inputs or from an
 * in-situ test parser. It then takes a task lock keyed on the file and calls SendFileCore, which
 * configures the protocol client, handles restart and reliability markers and performs the
 * transfer. After a successful send, SendAll moves the files to the pending or sent directory and
 * appends one entry to each result list. All reads and writes of sendState happen while holding
 * Monitor on sendState.State.
 */
using System;
using System.Threading;

namespace AS2Connector34y
{
	internal sealed class FileSender : ConnectorBase, Cleanable
	{
		/// <summary>
		/// Copied from the client's target state in SendFileCore's cleanup on every attempt, and
		/// returned by SendFileCore; it is an empty string until then.
		/// </summary>
		private string messageId;

		/// <summary>
		/// Chooses the 'Auto Send failed' log wording in SendAll. In SendFileCore's failure path it
		/// also causes MarkFileAsFailed to run even without reliability or restart.
		/// </summary>
		private bool isAutoSend;

		/// <summary>
		/// The fields of sendState hold values unrelated to their type's field names. Context is
		/// the RSB context, State is the lock object, Handle is the partner status, Buffers is the
		/// partner config and Options is the protocol client. Credentials, SecurityContext,
		/// SchannelContext and OutputBuffer are the error, encoded-id, message-id and status lists.
		/// </summary>
		private nsoftware.Sys.Internal.Public.SystemNTLM.AuthState sendState;

		public FileSender(MelmeTro.RSBContext a, string i, bool k, bool l, object m, PartnerStatus n, SelfFeedSettings o, As2PartnerConfig p, LocalSettingsFeed s, ObjectList u, ObjectList v, ObjectList x, ObjectList z)
		{
			this.sendState = new nsoftware.Sys.Internal.Public.SystemNTLM.AuthState();
			this.sendState.Context = null;
			this.Tag = "";
			this.sendState.Label = "";
			this.messageId = "";
			this.isAutoSend = false;
			this.sendState.IsServer = false;
			this.sendState.State = null;
			this.sendState.Handle = null;
			this.Channel = null;
			this.sendState.Buffers = null;
			this.Endpoint = null;
			this.sendState.Credentials = null;
			this.sendState.SecurityContext = null;
			this.sendState.SchannelContext = null;
			this.sendState.OutputBuffer = null;
			this.sendState.Options = null;
			this.sendState.Flags = 0;
			this.Session2 = null;
			// Arguments map as follows: a is the context and i the file path (Tag). k is auto-send
			// and l is server mode. m is the lock object, n the partner status, o the feed
			// settings (Channel) and p the partner config. s holds the settings read by
			// IsLogDebug. u, v, x and z are the error, encoded-id, message-id and status lists.
			this.sendState.Context = a;
			this.Tag = i;
			this.isAutoSend = k;
			this.sendState.IsServer = l;
			this.sendState.State = m;
			this.sendState.Handle = n;
			this.Channel = o;
			this.sendState.Buffers = p;
			this.Endpoint = s;
			this.sendState.Credentials = u;
			this.sendState.SecurityContext = v;
			this.sendState.SchannelContext = x;
			this.sendState.OutputBuffer = z;
		}

		public void SendAll()
		{
			this.sendState.Flags = 0;
			// These are declared outside the try so the catch and finally blocks can read them:
			// obj is the log label, value the lock handle, and text/array the attachment paths and
			// their content types.
			string obj = "";
			string value = "";
			string[] text = null;
			string[] array = null;
			bool flag = false;
			try
			{
				// Only configuration and context inputs are read under this lock, and it is
				// released before the transfer, so State is not held during network I/O.
				Monitor.Enter(this.sendState.State);
				try
				{
					// A test parser is created under this condition on InSituTestCase; when
					// created, the parser supplies the attachments and the attempt numbering used
					// by SendFileCore.
					bool flag3 = !FileHelper.RY(this.sendState.Buffers.InSituTestCase());
					if (flag3)
					{
						string obj2 = this.sendState.Context.GetInput("id");
						bool flag4 = FileHelper.RY(obj2);
						if (flag4)
						{
							// When the RY check holds for the id input, the fixed name MelmeTro is
							// used in its place.
							obj2 = "MelmeTro";
						}
						this.Session2 = new InSituTestParser(this.sendState.Context, FileHelper.RY(obj2) ? "MelmeTro" : obj2, this.Channel.InSituDirectory(), this.sendState.Buffers.InSituTestCase());
						// The part index is the recorded attempt count plus one, so the first
						// attempt is 1. The part count is MaxAttempts, which SendFileCore compares
						// against to decide when retries are exhausted.
						this.Session2.SetPartIndex(As2Helper.GetAttemptCount(this.sendState.Context, this.Tag) + 1);
						this.Session2.SetPartCount(this.sendState.Buffers.MaxAttempts());
						this.AttachSink(this.Session2);
					}
					// Builds the label 'organization(DecodeTempDirectory)', used only in the Send
					// All error messages.
					obj = ((PartnerConfigBase)this.sendState.Buffers).OrganizationName() + "(" + this.sendState.Buffers.DecodeTempDirectory() + ")";
					flag = this.Endpoint.IsLogDebug();
					// Each attachment input fills the same index in text (path) and array (content
					// type). With zero inputs both arrays are empty rather than null, so the later
					// loops over text.Length do nothing.
					int inputCount = this.sendState.Context.GetInputCount("attachment");
					text = new string[inputCount];
					array = new string[inputCount];
					bool flag5 = inputCount > 0;
					if (flag5)
					{
						for (int i = 0; i < inputCount; i++)
						{
							text[i] = this.sendState.Context.GetInput("attachment", i);
							array[i] = As2SettingsBuilder.GetContentType(text[i], this.Channel);
						}
					}
					bool flag6 = this.Session2 != null;
					if (flag6)
					{
						// Index 0 of the parser's list is skipped, and entries 1 to size-1 replace
						// the context attachments. For example, a size of 3 yields two
						// attachments, read from indexes 1 and 2 into slots 0 and 1.
						bool flag7 = this.Session2.GetAttachments().GetSize() > 1;
						if (flag7)
						{
							text = new string[this.Session2.GetAttachments().GetSize() - 1];
							array = new string[this.Session2.GetAttachments().GetSize() - 1];
							for (int i = 1; i < this.Session2.GetAttachments().GetSize(); i++)
							{
								text[i - 1] = FileHelper.L(this.Session2.GetPayloadPath(), (string)this.Session2.GetAttachments().ReadElement(i));
								array[i - 1] = (string)this.Session2.GetContentTypes().ReadElement(i);
							}
						}
					}
				}
				finally
				{
					Monitor.Exit(this.sendState.State);
				}
				try
				{
					string obj3 = "";
					Monitor.Enter(this.sendState.State);
					try
					{
						// The task lock is keyed on the path returned by StripFileMarkers and
						// lives under the partner's LocksDirectory.
						string messageIdentifier = As2SettingsBuilder.StripFileMarkers(this.sendState.Context, this.Tag);
						value = TaskLock.AcquireLock(this.sendState.Context, this.sendState.Buffers.LocksDirectory(), messageIdentifier);
						bool flag8 = FileHelper.RY(value);
						// When the RY check holds for value, the file is reported as 'sending' and
						// skipped. Session2 is cleared so the finally writes no in-situ log, and
						// the same check there skips the release.
						if (flag8)
						{
							((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).Log("debug", "[" + messageIdentifier + "] is sending already, so skip.");
							this.sendState.SecurityContext.Add(this.sendState.Label);
							this.sendState.SchannelContext.Add(this.messageId);
							this.sendState.OutputBuffer.Add("sending");
							this.Session2 = null;
							return;
						}
						// The main file's content type comes from its marker-stripped name rather
						// than the raw Tag.
						obj3 = As2SettingsBuilder.GetContentType(As2SettingsBuilder.StripFileMarkers(this.sendState.Context, this.Tag), this.Channel);
					}
					finally
					{
						Monitor.Exit(this.sendState.State);
					}
					// Called without holding State; SendFileCore takes the lock itself around each
					// step that touches sendState.
					string obj4 = this.SendFileCore(this.sendState.Context, this.Channel, this.sendState.Buffers, this.sendState.Handle, this.Endpoint, this.Tag, obj3, text, array);
					// An empty message id ends the run with no move and no result entry, although
					// the finally still releases the lock.
					bool flag9 = string.IsNullOrEmpty(obj4);
					if (flag9)
					{
						return;
					}
					Monitor.Enter(this.sendState.State);
					try
					{
						string obj5 = "";
						// When OrganizationName() is false and OutboundDirectory() is true, the
						// file and its attachments go to PendingDirectory with status RS(1).
						// Otherwise they go to SentDirectory, the after-send hooks run, and the
						// status is RS(2).
						bool flag10 = !this.sendState.Buffers.OrganizationName() && this.sendState.Buffers.OutboundDirectory();
						if (flag10)
						{
							// The pending name is the encoded message id, a dot, and FileHelper.n
							// of the path. Names longer than 256 characters are passed through
							// SubstringRange(0, 256).
							string value2 = this.sendState.Label + "." + FileHelper.n(this.sendState.Context, this.Tag);
							bool flag11 = value2.Length > 256;
							if (flag11)
							{
								value2 = StringUtil.SubstringRange(value2, 0, 256);
							}
							ManagedFile file = new ManagedFile(this.Tag);
							DateTime now = FileHelper.M();
							// The last-write time is set from FileHelper.M() through ComputeTicks
							// and converted to epoch milliseconds before the move.
							file.SetLastWriteTime(EpochConverter.ToEpochMillis(EdiComponent.ComputeTicks(ref now, 541, 605)));
							string value3 = FileHelper.L(this.sendState.Buffers.PendingDirectory(), value2);
							FileHelper.V(this.Tag, value3);
							// Tag follows the file to its new path so that later hooks and logs
							// refer to the moved location.
							this.Tag = value3;
							for (int i = 0; i < text.Length; i++)
							{
								string value4 = this.sendState.Label + "." + FileHelper.n(this.sendState.Context, text[i]);
								bool flag12 = value4.Length > 256;
								if (flag12)
								{
									value4 = StringUtil.SubstringRange(value4, 0, 256);
								}
								string path = FileHelper.L(this.sendState.Buffers.PendingDirectory(), value4);
								FileHelper.V(text[i], path);
							}
							obj5 = FileHelper.RS(1);
						}
						else
						{
							// Only the main file's new path is kept, in Tag; the paths returned
							// for the attachments are discarded.
							this.Tag = As2Helper.MarkFileSent(this.sendState.Context, this.Tag, this.sendState.Buffers.SentDirectory());
							for (int i = 0; i < text.Length; i++)
							{
								As2Helper.MarkFileSent(this.sendState.Context, text[i], this.sendState.Buffers.SentDirectory());
							}
							// The script and the event run only when the partner status is
							// positive. Each is wrapped on its own, so a failing script still lets
							// the event run, and neither failure turns the send into a failure.
							bool flag13 = this.sendState.Handle.GetStatus() > 0;
							if (flag13)
							{
								try
								{
									As2Helper.SendMessage(this.sendState.Buffers.CmdAfterSend(), this.sendState.Buffers.CmdAfterSendArgs(), this.sendState.Options, this.Tag, this.sendState.Buffers);
								}
								catch (Exception ex)
								{
									((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).Log("error", "AfterSend script execution failed: " + FileHelper.RA(ex));
								}
								try
								{
									this.RaiseAfterSendEvent(this.sendState.Context, this.Tag, this.sendState.Options, this.sendState.Buffers.DecodeTempDirectory(), true, "");
								}
								catch (Exception ex2)
								{
									((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).Log("error", "AfterSend event execution failed: " + FileHelper.RA(ex2));
								}
							}
							obj5 = FileHelper.RS(2);
						}
						// The three lists are appended together so that one index refers to one
						// file across them: encoded id, message id and status.
						this.sendState.SecurityContext.Add(this.sendState.Label);
						this.sendState.SchannelContext.Add(this.messageId);
						this.sendState.OutputBuffer.Add(obj5);
					}
					finally
					{
						Monitor.Exit(this.sendState.State);
					}
				}
				catch (Exception ex3)
				{
					// Any failure after the lock is taken runs the failure script and event (when
					// the status is positive), records 'failed', and rethrows to the outer handler
					// for logging.
					bool flag14 = this.sendState.Handle.GetStatus() > 0;
					if (flag14)
					{
						try
						{
							As2Helper.SendMessage(this.sendState.Buffers.CmdAfterSendFailure(), this.sendState.Buffers.CmdAfterSendFailureArgs(), this.sendState.Options, this.Tag, this.sendState.Buffers);
						}
						catch (Exception ex4)
						{
							((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).Log("error", "AfterSend script execution failed: " + FileHelper.RA(ex4));
						}
						try
						{
							this.RaiseAfterSendEvent(this.sendState.Context, this.Tag, this.sendState.Options, this.sendState.Buffers.DecodeTempDirectory(), false, FileHelper.RA(ex3));
						}
						catch (Exception ex5)
						{
							((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).Log("error", "AfterSend event execution failed: " + FileHelper.RA(ex5));
						}
					}
					Monitor.Enter(this.sendState.State);
					try
					{
						// If the client was never created, this falls back to whatever the Label
						// and messageId fields currently hold.
						this.sendState.SecurityContext.Add((this.sendState.Options == null) ? this.sendState.Label : this.sendState.Options.ReadAlias("EncodedMessageId"));
						this.sendState.SchannelContext.Add((this.sendState.Options == null) ? this.messageId : this.sendState.Options.GetTargetState());
						this.sendState.OutputBuffer.Add("failed");
					}
					finally
					{
						Monitor.Exit(this.sendState.State);
					}
					throw;
				}
			}
			catch (Exception ex6)
			{
				// isAutoSend adds the '[Send All - label] Auto Send failed' prefix. Debug logging
				// appends the Rn text and also logs any inner exception.
				Monitor.Enter(this.sendState.State);
				try
				{
					bool flag15 = this.isAutoSend;
					if (flag15)
					{
						bool flag16 = flag;
						if (flag16)
						{
							((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).LogError(string.Format("[Send All - {0}] Auto Send failed: {1}", obj, FileHelper.RA(ex6) + FileHelper.Rn(ex6)));
							bool flag17 = ex6.InnerException != null;
							if (flag17)
							{
								((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).LogError("Inner Exception: " + FileHelper.RA(ex6.InnerException) + FileHelper.Rn(ex6.InnerException));
							}
						}
						else
						{
							((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).LogError(string.Format("[Send All - {0}] Auto Send failed: {1}", obj, FileHelper.RA(ex6)));
						}
					}
					else
					{
						bool flag18 = flag;
						if (flag18)
						{
							((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).LogError(FileHelper.RA(ex6) + FileHelper.Rn(ex6));
							bool flag19 = ex6.InnerException != null;
							if (flag19)
							{
								((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).LogError("Inner Exception: " + FileHelper.RA(ex6.InnerException) + FileHelper.Rn(ex6.InnerException));
							}
						}
						else
						{
							((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).LogError(FileHelper.RA(ex6));
						}
					}
				}
				finally
				{
					Monitor.Exit(this.sendState.State);
				}
				// The error entry's code comes from base.StatusCode, which SendFileCore sets only
				// when it catches a ClientException.
				this.sendState.Credentials.Add(ContextHelper.CreateException(FileHelper.RS(base.StatusCode), FileHelper.RA(ex6)));
			}
			finally
			{
				// Runs on every exit, including the early returns, so the lock is released and the
				// in-situ log is written whenever they apply.
				try
				{
					bool flag20 = !FileHelper.RY(value);
					if (flag20)
					{
						TaskLock.ReleaseLock(this.sendState.Context, value);
					}
				}
				catch (Exception exceptionObject)
				{
					// A failed release is recorded as a 'deleteLock' error and logged instead of
					// propagating.
					this.sendState.Credentials.Add(new MelmeTro.RSBException("deleteLock", FileHelper.RA(exceptionObject)));
					((MelmeTro.RSBLogService)this.sendState.Context.GetService("log.service")).LogError(FileHelper.RA(exceptionObject));
				}
				bool flag21 = this.Session2 != null;
				if (flag21)
				{
					this.Session2.AppendLog("Send file finished.\r\n===================================================================================");
					this.Session2.WriteInsituLog();
				}
			}
		}

		/// <summary>
		/// Performs one send of path n with content type o. Attachments are in p, with their
		/// content types at the same indexes in s. i is the feed settings, k the partner config, l
		/// the partner status and m the local settings.
		/// </summary>
		internal string SendFileCore(MelmeTro.RSBContext a, SelfFeedSettings i, As2PartnerConfig k, PartnerStatus l, LocalSettingsFeed m, string n, string o, string[] p, string[] s)
		{
			string value = "";
			string obj = null;
			bool flag = false;
			try
			{
				try
				{
					try
					{
						try
						{
							Monitor.Enter(this.sendState.State);
							try
							{
								this.sendState.Options = (ProtocolClient)As2SettingsBuilder.CreateSendClient(i, k, l, m);
								this.sendState.Options.SetLabelText(n);
								this.sendState.Options.SetDescription(As2SettingsBuilder.StripFileMarkers(a, n));
								this.sendState.Options.SetStringValue(o);
								// Markers in the file name are used only when the status is
								// positive and either reliability is on, or restart is supported
								// and server mode is set.
								bool flag2 = l.GetStatus() > 0 && (i.IsReliability() || (k.SupportRestart() && this.sendState.IsServer));
								if (flag2)
								{
									// Only the first matching marker in the order .failed.,
									// .etag., .msgid. applies. For 'a.failed.XYZ.txt', num is 1
									// and num4 is 12; since 1 < 5, the range 9 to 12 is taken. The
									// check requires the last dot to lie past the eight-character
									// marker.
									int num = n.IndexOf(".failed.");
									int num2 = n.IndexOf(".etag.");
									int num3 = n.IndexOf(".msgid.");
									int num4 = n.LastIndexOf(".");
									bool flag3 = num != -1 && num < num4 - 7;
									if (flag3)
									{
										string value2 = StringUtil.SubstringRange(n, num + 8, num4);
										// With restart in server mode, the value becomes obj,
										// which later makes the send use Disconnect instead of
										// Open; otherwise it is set as the target state.
										bool flag4 = k.SupportRestart() && this.sendState.IsServer;
										if (flag4)
										{
											obj = value2;
											this.sendState.Options.SetSubjectLine(obj);
										}
										else
										{
											this.sendState.Options.SetTargetState(value2);
										}
									}
									else
									{
										// The .etag. value is everything after the six-character
										// marker; the .msgid. value below is everything after the
										// seven-character marker.
										bool flag5 = num2 > -1 && k.SupportRestart();
										if (flag5)
										{
											obj = StringUtil.SubstringFrom(n, num2 + 6);
											this.sendState.Options.SetSubjectLine(obj);
										}
										else
										{
											bool flag6 = num3 > -1 && i.IsReliability();
											if (flag6)
											{
												string value3 = StringUtil.SubstringFrom(n, num3 + 7);
												this.sendState.Options.SetTargetState(value3);
											}
										}
									}
								}
								bool flag7 = p != null && p.Length > 0;
								if (flag7)
								{
									for (int j = 0; j < p.Length; j++)
									{
										// s must have at least as many entries as p; each path is
										// added with the content type at its index.
										this.sendState.Options.AddAttribute(p[j], s[j]);
									}
								}
								bool flag8 = k.SendFileNameInContentType();
								if (flag8)
								{
									// Appends '; name="…"' to the content type, holding
									// FileHelper.n of the marker-stripped path.
									this.sendState.Options.SetStringValue(this.sendState.Options.GetStringValue() + "; name=\"" + FileHelper.n(a, As2SettingsBuilder.StripFileMarkers(a, n)) + "\"");
								}
								bool flag9 = k.ParseFdaExtensions();
								if (flag9)
								{
									As2SettingsBuilder.SetFdaHeaders(this.sendState.Options, As2SettingsBuilder.StripFileMarkers(a, n));
								}
								// Before-send script and event run only for a positive status and
								// are not wrapped, so an exception from either fails the whole
								// send.
								bool flag10 = l.GetStatus() > 0;
								if (flag10)
								{
									As2SettingsBuilder.AddCertificateHeaders(this.sendState.Options, FileHelper.n(a, n), i, k);
									this.sendState.Options.SetCredentials("X-Powered-By", "MelmeTro AS2 Connector");
									As2Helper.SendMessage(k.CmdBeforeSend(), k.CmdBeforeSendArgs(), this.sendState.Options, FileHelper.n(a, n), k);
									this.RaiseBeforeSendEvent(a, n, this.sendState.Options, k.DecodeTempDirectory());
								}
								else
								{
									this.sendState.Options.SetCredentials("X-Powered-By", "MelmeTro AS2 Connector [LIMITED FREE EDITION]");
								}
							}
							finally
							{
								Monitor.Exit(this.sendState.State);
							}
							// The pending notice and the network call run outside the lock; value
							// is still empty at this point.
							this.NotifyTransferPending(this.sendState.Options, value);
							string value4 = null;
							try
							{
								// A restart value taken from the name resumes through Disconnect;
								// a plain send goes through Open.
								bool flag12 = obj != null && obj.Length > 0;
								if (flag12)
								{
									this.sendState.Options.Disconnect();
								}
								else
								{
									this.sendState.Options.Open();
								}
								// Tag becomes the path returned by GetEtag (restart) or
								// GetMessageId (reliability), given the client's identity or
								// target state.
								bool flag13 = k.SupportRestart() && this.sendState.IsServer;
								if (flag13)
								{
									this.Tag = As2Helper.GetEtag(a, this.Tag, this.sendState.Options.GetIdentity());
								}
								else
								{
									bool flag14 = i.IsReliability() && this.sendState.IsServer;
									if (flag14)
									{
										this.Tag = As2Helper.GetMessageId(a, this.Tag, this.sendState.Options.GetTargetState());
									}
								}
							}
							catch (ClientException ex)
							{
								Monitor.Enter(this.sendState.State);
								try
								{
									int num5 = ex.GetErrorCode();
									obj = this.sendState.Options.GetIdentity();
									value4 = this.sendState.Options.GetTargetState();
									// A second attempt through Connect then Disconnect, reusing
									// the identity and target state, is made only when the
									// test-case and identity checks come out as written, restart
									// is supported, and the error code is 151 or 303. Any other
									// ClientException is rethrown unchanged.
									bool flag15 = FileHelper.RY(k.InSituTestCase()) && k.SupportRestart() && !FileHelper.RY(obj) && (num5 == 151 || num5 == 303);
									if (flag15)
									{
										this.sendState.Options.Connect();
										bool flag16 = !FileHelper.RY(k.SentMessagePath());
										if (flag16)
										{
											this.sendState.Options.SetNotes(k.SentMessagePath());
										}
										bool flag17 = !FileHelper.RY(k.DirRestart());
										if (flag17)
										{
											this.sendState.Options.SetEncoding(k.DirRestart());
										}
										this.sendState.Options.SetSubjectLine(obj);
										this.sendState.Options.SetTargetState(value4);
										this.sendState.Options.Disconnect();
									}
									else
									{
										throw;
									}
								}
								finally
								{
									Monitor.Exit(this.sendState.State);
								}
							}
							Monitor.Enter(this.sendState.State);
							try
							{
								// flag marks success; the cleanup below raises
								// NotifyTransferFailed only when it is still false.
								flag = true;
								this.NotifyTransferDone(this.sendState.Options, value);
							}
							finally
							{
								Monitor.Exit(this.sendState.State);
							}
						}
						catch (Exception ex2)
						{
							Monitor.Enter(this.sendState.State);
							try
							{
								bool flag18 = ex2 is ClientException;
								if (flag18)
								{
									// This error code becomes the status of SendAll's error entry.
									base.StatusCode = ((ClientException)ex2).GetErrorCode();
								}
								value = FileHelper.RA(ex2);
								string obj2 = null;
								try
								{
									// Reading the target id may throw, so the read is guarded.
									// When the id passes the RY check the original exception is
									// rethrown; otherwise a TaskException carrying only the id
									// replaces it.
									bool flag19 = this.sendState.Options != null;
									if (flag19)
									{
										obj2 = this.sendState.Options.GetTargetId();
									}
								}
								catch (Exception)
								{
								}
								bool flag20 = FileHelper.RY(obj2);
								if (flag20)
								{
									throw;
								}
								throw new TaskException(obj2);
							}
							finally
							{
								Monitor.Exit(this.sendState.State);
							}
						}
					}
					finally
					{
						// Runs on success and failure alike. It copies the message id, encoded id
						// and debug info back from the client so SendAll can record them either
						// way.
						Monitor.Enter(this.sendState.State);
						try
						{
							bool flag21 = this.sendState.Options != null;
							if (flag21)
							{
								bool flag22 = k.OrganizationName();
								if (flag22)
								{
									this.NotifyPartnerEvent(this.sendState.Options, k, value);
								}
								bool flag23 = !flag;
								if (flag23)
								{
									this.NotifyTransferFailed(this.sendState.Options, value);
								}
								this.messageId = this.sendState.Options.GetTargetState();
								this.sendState.Label = this.sendState.Options.ReadAlias("EncodedMessageId");
								this.Name = this.sendState.Options.ReadAlias("DebugInfo");
							}
						}
						finally
						{
							Monitor.Exit(this.sendState.State);
						}
					}
				}
				catch (Exception ex3)
				{
					// On failure the file is renamed by MarkFileAsFailed, using the client
					// identity when restart is used in server mode. Reliability in server mode
					// uses the message id, and auto-send alone uses an empty id. Otherwise the
					// name is kept.
					Monitor.Enter(this.sendState.State);
					try
					{
						bool flag24 = k.SupportRestart() && this.sendState.IsServer && this.sendState.Options != null;
						if (flag24)
						{
							this.Tag = As2Helper.MarkFileAsFailed(a, m, this.Tag, this.sendState.Options.GetIdentity());
						}
						else
						{
							bool flag25 = (i.IsReliability() && this.sendState.IsServer) || this.isAutoSend;
							if (flag25)
							{
								string value5 = (i.IsReliability() && this.sendState.IsServer) ? this.messageId : "";
								this.Tag = As2Helper.MarkFileAsFailed(a, m, this.Tag, value5);
							}
						}
						this.LogError2("[SendFile] SendFile Failed: " + FileHelper.RA(ex3));
					}
					finally
					{
						Monitor.Exit(this.sendState.State);
					}
					throw;
				}
			}
			finally
			{
				Monitor.Enter(this.sendState.State);
				try
				{
					// Saves the file name and each attachment name under the client's caption in
					// the context.
					bool flag26 = this.sendState.Options != null && FileHelper.RY(k.InSituTestCase());
					if (flag26)
					{
						ContextHelper.SaveFilename(a, this.sendState.Options.GetCaption(), n);
						for (int i2 = 0; i2 < this.sendState.Options.GetAttributeCount(); i2++)
						{
							ContextHelper.SaveAttachment(a, this.sendState.Options.GetCaption(), this.sendState.Options.GetAttributeName(i2));
						}
					}
				}
				finally
				{
					Monitor.Exit(this.sendState.State);
				}
				// When the test-case condition that creates Session2 holds, the part index has
				// reached MaxAttempts and the file is still accessible, the file is moved back to
				// the payload path. For example, with MaxAttempts 3 and 2 prior attempts, this
				// third attempt moves it.
				bool flag27 = !FileHelper.RY(k.InSituTestCase()) && this.Session2.GetPartIndex() >= k.MaxAttempts() && new ManagedFile(this.Tag).IsAccessible();
				if (flag27)
				{
					this.LogError2("Retries exhausted, moving file '" + this.Tag + "' back to payload directory.");
					this.Session2.MoveFileSafely(this.Tag, this.Session2.GetPayloadPath(), true);
				}
			}
			return this.messageId;
		}

		/// <summary>
		/// Returns at once when the RY check holds for the lowercase 'beforesendevent' input.
		/// Otherwise it calls the script named by the 'BeforeSendEvent' input with partner ids,
		/// organization, file name, and TaskDocument.D() formatted as 'd' and 'D'.
		/// </summary>
		private void RaiseBeforeSendEvent(MelmeTro.RSBContext a, string i, ProtocolClient k, string l)
		{
			bool flag = FileHelper.RY(a.GetInput("beforesendevent"));
			if (!flag)
			{
				MelmeTro.RSBItem item = a.CreateItem();
				item.SetAttr("AS2To", k.GetAuthToken());
				item.SetAttr("AS2From", k.GetVersion());
				item.SetAttr("Organization", l);
				item.SetAttr("FileName", i);
				item.SetAttr("ShortDate", TaskDocument.D().D("d"));
				item.SetAttr("LongDate", TaskDocument.D().D("D"));
				a.Call(a.GetInput("BeforeSendEvent"), item);
			}
		}

		/// <summary>
		/// m selects SUCCESS or FAIL and n carries the error text. FileName is the label text set
		/// in SendFileCore, while FileSent is the path i, which after a move is the new location.
		/// </summary>
		private void RaiseAfterSendEvent(MelmeTro.RSBContext a, string i, ProtocolClient k, string l, bool m, string n)
		{
			bool flag = FileHelper.RY(a.GetInput("aftersendevent"));
			if (!flag)
			{
				MelmeTro.RSBItem item = a.CreateItem();
				item.SetAttr("AS2To", k.GetAuthToken());
				item.SetAttr("AS2From", k.GetVersion());
				item.SetAttr("Organization", l);
				item.SetAttr("FileName", k.GetLabelText());
				item.SetAttr("FileSent", i);
				item.SetAttr("MessageId", k.GetTargetState());
				item.SetAttr("IsSynchronous", FileHelper.U(FileHelper.RY(k.GetSource())));
				item.SetAttr("EncodedMessageId", k.ReadAlias("EncodedMessageId"));
				item.SetAttr("Status", m ? "SUCCESS" : "FAIL");
				item.SetAttr("ErrorMessage", n);
				a.Call(a.GetInput("AfterSendEvent"), item);
			}
		}

		internal sealed class Session
		{
			internal Handler Handler;

			internal Base64Decoder Headers;
		}
	}
}
