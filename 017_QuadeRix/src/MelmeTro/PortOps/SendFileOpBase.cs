/*
 * Sends the files waiting in a port's send folder through the operation a subclass gives in
 * RunOperation. Exec checks the port and profile state after Setup and turns the file input into a
 * path kept inside the send folder. It then asks As2Connector for the messages ready to send. For
 * each one it locks the source path and the message id, runs the before-send hook, RunOperation
 * and the after-send step, then records a status and pushes a result item. The locks are released
 * in a finally block for each message, and OnFinish always ends the run.
 */
using System;
using System.Collections;
using System.IO;
using QuadeRix;

namespace MelmeTro.PortOps
{
	public abstract class SendFileOpBase : PortBase, RSBOperation
	{
		protected const string PortIdName = "portid";
		protected const string FileName = "file";
		protected const string AttachmentName = "attachment";

		/// <summary>
		/// When false, Exec still records status but pushes no result items, including for messages
		/// skipped because another run already holds their lock.
		/// </summary>
		protected bool PushResults = true;

		/// <summary>
		/// Returns the operation's inputs and outputs as a fixed markup string; the input names
		/// match the constants above, and result and messageid are the outputs PushResult sets.
		/// </summary>
		public virtual string Info()
		{
			return "<rsb:info title='SendFile' description='Sends a file for this port.'>    <input  name='portid'           desc='The id of the port.' required='true'/>    <input  name='file'             desc='The file name.'          required='true'/><input name='isauto' desc='Is automation.' def='false'/>    <input  name='attachment#'      desc='The attachment file.'/>    <output name='result'           desc='The result for the transaction.' />    <output name='messageid'        desc='The message Id.'/>  </rsb:info>";
		}

		public virtual void Exec(RSBContext context)
		{
			// Setup runs before the null checks because portInfo and profileInfo are only read
			// after it.
			GetLicenseInfo.RunWithEmptyBuffers(context);
			Setup(context);
			object fileName;
			string[] attachmentPaths;
			object fileDB;
			int item;
			if (portInfo == null)
			{
				throw new RSBException("SendFileOpBase", "PortInfo can't be null.");
			}
			if (profileInfo == null)
			{
				throw new RSBException("SendFileOpBase", "ProfileInfo can't be null.");
			}
			fileName = context.GetInput(FileName);
			if (isAutomation)
			{
				OnStart();
			}
			// An empty name or "*" means the whole port folder from portInfo.GetSendFolder().
			if (FileUtils.IsNullOrEmpty(fileName as string) || TextHelper2.Matches<string, string>((string)fileName, "*", 626, 581))
			{
				fileName = portInfo.GetSendFolder();
			}
			else
				if (!new FileInfoWrapper((string)fileName).IsRooted())
				{
					// The name is relative here: it is joined to the send folder and must still
					// resolve inside it, so a name like ..\x.txt that climbs out is rejected, and
					// the error quotes the input as given. Rooted names take the else branch and
					// are always rejected.
					object inputName = fileName;
					fileName = FileUtils.CombineRelativePath(portInfo.GetSendFolder(), fileName as string);
					if (!IsWithinFolder(portInfo.GetSendFolder(), (string)fileName))
					{
						throw new RSBException("SendFile", NoW_ReplaceText("Invalid file [", inputName as string, "].", '\u03e1', '\u03ea'));
					}
				}
				else
				{
					throw new RSBException("SendFile", NoW_ReplaceText("Invalid file [", fileName as string, "].", '\u03e1', '\u03ea'));
				}
			// The ready list depends on the port id, the resolved file or folder, the excluded
			// extensions and the licensed flag. Attachments are resolved once and shared by every
			// message.
			ArrayList files = As2Connector.GetFilesReadyToSend(portInfo.GetPortId(), (string)fileName, portInfo.GetExcludedExtensions(), licensed);
			attachmentPaths = GetAttachmentPaths();
			item = 0;
			try
			{
				IEnumerator fileDBEnum = MySqlKeys.GetItemEnumerator<ArrayList>(files, 784, 832);
				try
				{
					while (fileDBEnum.MoveNext())
					{
						fileDB = ((MimeMessage3)fileDBEnum.Current);
						// item counts every message handled, skipped ones too, because it is
						// increased in the outer finally; when licensed is true the loop stops
						// once five have been counted.
						if (licensed && item >= 5)
						{
							break;
						}
						object uniqueIdLockFile = null, messageIDLockFile = null;
						try
						{
							// The source-path lock is taken first. An empty result means another
							// run holds it, so the message is reported with status 5 and skipped,
							// and no lock is released for it below.
							uniqueIdLockFile = FileLockHelper.ReadLockedFile(context, portInfo.GetLockFolder(), ((MimeMessage3)fileDB).GetSourcePath());
							if (FileUtils.IsNullOrEmpty(uniqueIdLockFile as string))
							{
								((RSBLogService)context.GetService("log.service")).Log("debug", NoW_ReplaceText("[", ((MimeMessage3)fileDB).GetFileName(), "] is sending already, so skip.", '\u0342', '\u0349'));
								if (PushResults)
								{
									PushResult(5, fileDB as MimeMessage3);
								}
								continue;
							}
							// The message-id lock is taken only once the source lock is held, and
							// it is released in the finally whatever CanSend decides.
							messageIDLockFile = FileLockHelper.ReadLockedFile(context, portInfo.GetLockFolder(), (fileDB as MimeMessage3).GetMessageId());
							if (CanSend(fileDB as MimeMessage3))
							{
								int cm = 0;
								try
								{
									OpenLog((MimeMessage3)fileDB);
									OnBeforeSend((MimeMessage3)fileDB, attachmentPaths);
									WriteLog(As2Connector.ExecuteBeforeSend(context, portInfo, (MimeMessage3)fileDB));
									// RunOperation's code drives the rest. Code 6 skips this
									// message and 7 ends the whole loop; neither applies status
									// nor pushes a result, and the finally creates the log folder
									// instead. Any other code is logged as sent, and 2 also runs
									// the after-send step with the subclass's extra outputs.
									cm = RunOperation((MimeMessage3)fileDB, attachmentPaths);
									if (cm == 6)
										continue;
									if (cm == 7)
										break;
									WriteLog(NoW_ReplaceText("File [", (fileDB as MimeMessage3).GetFileName(), "] sent.", '\u0145', '\u014e'));
									OnSendResult(fileDB as MimeMessage3, attachmentPaths, cm, null);
									if (cm == 2)
									{
										WriteLog(As2Connector.RunAfterSendWithArgs(context, portInfo, (MimeMessage3)fileDB, null, GetExtraOutputs((MimeMessage3)fileDB, cm)));
									}
								}
								catch (Exception ex)
								{
									// A failure is recorded as code 3. The result hook and the
									// after-send step get the error message, the administrator may
									// be emailed in automation, and the exception is rethrown,
									// which ends Exec after the finally blocks apply status 3 and
									// release the locks.
									cm = 3;
									WriteError(NoW_ReplaceText("Unable to send file [", (fileDB as MimeMessage3).GetFileName(), "]", '\u0186', '\u018d'), ex);
									OnSendResult(fileDB as MimeMessage3, attachmentPaths, cm, ex);
									WriteLog(As2Connector.RunAfterSendWithArgs(context, portInfo, (MimeMessage3)fileDB, FileUtils.ExceptionMessage(ex), GetExtraOutputs(fileDB as MimeMessage3, cm)));
									// Give notification of a send failure if we are running in an automation.
									if (isAutomation && profileInfo.NotifyByEmail())
									{
										As2Connector.NotifyAdministrator(context, profileInfo, "Automation Failure: Send Failure.", FileUtils.ExceptionMessage(ex));
									}
									throw new RSBException("SendFile", FileUtils.ExceptionMessage(ex), ex);
								}
								finally
								{
									// Runs after success, skip, stop or failure, so the log is
									// closed in every case.
									CloseLog();
									if (cm != 6 && cm != 7)
									{
										ApplyStatus(fileDB as MimeMessage3, cm);
										if (PushResults)
										{
											PushResult(cm, fileDB as MimeMessage3);
										}
									}
									else
										FileUtils.CreateFolderRecursive(logPath);
								}
							}
						}
						catch (IOException err5)
						{
							throw new RSBException("SendFile", "Unable to get lock file: " + FileUtils.ExceptionMessage(err5), err5);
						}
						finally
						{
							// Failures to release a lock are logged and not thrown, so they do not
							// replace the send outcome or stop the loop.
							if (!FileUtils.IsNullOrEmpty(uniqueIdLockFile as string))
							{
								try
								{
									FileLockHelper.ReleaseLock(context, (string)uniqueIdLockFile);
								}
								catch (IOException err_21)
								{
									if (logger != null)
									{
										logger.LogError("Unable to delete lock file: " + FileUtils.ExceptionMessage(err_21));
										if (verboseLogging)
										{
											logger.Log("debug", 
												"Stack Trace: " + FileUtils.ExceptionText(err_21));
										}
									}
								}
							}
							if (!FileUtils.IsNullOrEmpty(messageIDLockFile as string))
							{
								try
								{
									FileLockHelper.ReleaseLock(context, messageIDLockFile as string);
								}
								catch (IOException err_22)
								{
									if (logger != null)
									{
										logger.LogError("Unable to delete message id lock file: " + FileUtils.ExceptionMessage(err_22));
										if (verboseLogging)
										{
											logger.Log("debug", 
												"Stack Trace: " + FileUtils.ExceptionText(err_22));
										}
									}
								}
							}
							item++;
						}
					}
				}
				finally
				{
					// The enumerator is disposed when it implements IDisposable, even when the
					// loop ends by break or by an exception.
					IDisposable disposableEnum = fileDBEnum as IDisposable;
					if (disposableEnum != null)
					{
						disposableEnum.Dispose();
					}
				}
			}
			finally
			{
				// OnFinish runs even when Exec throws, although OnStart was called only in
				// automation.
				OnFinish();
			}
		}

		protected abstract int RunOperation(MimeMessage3 message, string[] attachments);

		protected virtual void OnBeforeSend(MimeMessage3 message, string[] attachments)
		{
		}

		/// <summary>
		/// The default result hook passes the code and the log path to
		/// As2Connector.ApplySendStatus; a subclass that overrides it replaces this step.
		/// </summary>
		protected virtual void OnSendResult(MimeMessage3 message, string[] attachments, int cm, Exception err)
		{
			As2Connector.ApplySendStatus(portInfo, message, cm, logPath);
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnFinish()
		{
		}

		/// <summary>
		/// Outside automation every message may be sent. In automation a message is held back until
		/// its source file has passed the port's safe interval and the retry check allows another
		/// try; that check uses the port's maximum attempts and the retry interval multiplied by
		/// 60.
		/// </summary>
		protected virtual bool CanSend(MimeMessage3 message)
		{
			if (isAutomation && !As2Connector.IsTimedOut(message.GetSourcePath(), portInfo.GetSafeInterval()))
			{
				return false;
			}
			if (isAutomation && !As2Connector.ShouldRetryDelivery(message, portInfo.GetAutomationMaxAttempts(), portInfo.GetAutomationRetryInterval() * 60, 1))
			{
				return false;
			}
			return true;
		}

		protected virtual string[] GetExtraOutputs(MimeMessage3 message, int cm)
		{
			return null;
		}

		/// <summary>
		/// Called from Exec's finally for every code except 6 and 7, including 3 after a failure.
		/// </summary>
		protected virtual void ApplyStatus(MimeMessage3 message, int status)
		{
			WriteTransactionLog(message, status, 0);
		}

		/// <summary>
		/// Returns null when no attachment input is given, otherwise an array of the attachments
		/// that exist. Names that do not exist are dropped without error, while a name that leaves
		/// the send folder or names a directory throws.
		/// </summary>
		private string[] GetAttachmentPaths()
		{
			if (context.GetInputCount(AttachmentName) > 0)
			{
				TypedList<string> paths = new TypedList<string>();
				for (int v = 0; v < context.GetInputCount(AttachmentName); v++)
				{
					object attachment = context.GetInput(AttachmentName, v);
					if (!FileUtils.IsNullOrEmpty(attachment as string))
					{
						object fullPath = FileUtils.CombineRelativePath(portInfo.GetSendFolder(), attachment as string);
						if (!IsWithinFolder(portInfo.GetSendFolder(), fullPath as string))
						{
							throw new RSBException("GetAttachmentPaths", "Invalid attachment [" + (attachment as string) + "].");
						}
						if (FileUtils.FileExists(fullPath as string))
						{
							if (FileUtils.IsDirectory(fullPath as string))
							{
								throw new RSBException("GetAttachmentPaths",
									NoW_ReplaceText("Invalid attachment [", attachment as string, "]. Attachment can't be a directory.", '\u00e4', '\u00ef'));
							}
							else
							{
								SessionHandler.CollectState<ArrayList, object>(paths, FileUtils.CombineRelativePath(portInfo.GetSendFolder(), (string)fullPath), 776, 877);
							}
						}
					}
				}
				string[] result = new string[paths.CountItems()];
				ArrayUtil.A(MelmeTro.help.mft.pg_apiauthentication_rst.ToObjectArray<ArrayList>(paths, 689, 732), 0, result, 0, paths.CountItems());
				return result;
			}
			return null;
		}

		/// <summary>
		/// Both paths are made absolute and compared without case, and the folder gets one trailing
		/// separator. So C:\send\a.txt is inside C:\send, C:\sender\a.txt is not, and the folder
		/// itself counts as inside with or without a trailing separator. An empty folder means the
		/// current directory.
		/// </summary>
		private static bool IsWithinFolder(string folder, string path)
		{
			string root = Path.GetFullPath(FileUtils.IsNullOrEmpty(folder) ? "." : folder)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(path);
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar, root, StringComparison.OrdinalIgnoreCase);
		}

		private static string NoW_ReplaceText(string first, string second, string third, char key1, char key2)
		{
			return TransferPump.ReplaceText<string, string, string>(first, second, third, key1, key2);
		}

		/// <summary>
		/// Sets the result, message id and status text outputs and pushes them as one item;
		/// failures are only logged, so one bad push does not stop the run.
		/// </summary>
		private void PushResult(int status, MimeMessage3 message)
		{
			try
			{
				context.SetOutput("result", FileUtils.IntToString(status));
				context.SetOutput("messageid", message.GetMessageId());
				context.SetOutput("status", GetStatusText(status, 0));
				context.PushItem();
			}
			catch (Exception err)
			{
				WriteError("PushResult Error", err);
			}
		}

		/// <summary>
		/// The per-message log path is the message id joined to the port's log folder; portInfo
		/// must be set first.
		/// </summary>
		protected override string ResolveLogFileName(MimeMessage3 message)
		{
			object i;
			if (portInfo == null)
			{
				throw new RSBException("getLogFolder", "PortInfo can't be null.");
			}
			// The log file is named by message id inside the folder from portInfo.GetLogFolder().
			i = FileUtils.CombineRelativePath(portInfo.GetLogFolder(), message.GetMessageId());
			return i as string;
		}

		/// <summary>
		/// Compares both values as strings with ordinal, case-sensitive equality. The two int
		/// arguments are not used, and an argument that is not a string makes the cast throw.
		/// </summary>
		internal static bool AreEqual<T0, T1>(T0 first, T1 second, int key1, int key2) where T0 : class where T1 : class
		{
			return string.Equals((string)(object)first, (string)(object)second);
		}

		internal static bool AreEqual(string first, string second)
		{
			return string.Equals(first, second);
		}

		/// <summary>The attribute table of a vector item and whether its names compare with case.</summary>
		internal struct LockInfo
		{
			internal ObjectTable q;
			internal bool U;
		}
	}
}
