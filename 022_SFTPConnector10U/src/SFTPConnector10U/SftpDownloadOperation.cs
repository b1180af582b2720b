/*
 * Runs an RSSBus SFTP download. Exec builds SftpSettings, may skip a scheduled run, and calls
 * Connect. The Execute override reads the file mask, the local folder and the comma-separated
 * remote directories, then calls DownloadFiles for each directory. DownloadFiles lists remote
 * entries and, in sync mode, prunes them against local files. It writes each remaining file
 * locally, fires the AfterDownload event per file, and appends failures to FailedFilesErrorList.
 * When DebugEnabled is set it also recurses into subdirectories. Execute raises one combined
 * exception at the end if any file failed.
 */
using System;
using System.Collections;
using System.IO;
using nsoftware.BribeNex;
using nsoftware.BribeNexSSH;
using System.Security.Cryptography;
using MelmeTro;


namespace SFTPConnector10U
{
	public class SftpDownloadOperation : SftpTransferBase, MelmeTro.RSBOperation
	{
		internal static byte[] ScratchBuffer;
		/// <summary>
		/// Execute resets this to empty before each run. The per-file catch in DownloadFiles
		/// appends one line per failure, so every directory is tried before the failures are
		/// reported together.
		/// </summary>
		private string FailedFilesErrorList = "";
		/// <summary>
		/// Copied from Settings.DeleteDownloaded at the start of Execute. When true, each file's
		/// remote name is passed to Client.cR right after a successful transfer.
		/// </summary>
		private bool DeleteAfterRetrieval = false;

		/// <summary>
		/// TransferType becomes the first argument of every SftpHelpers.CreateException call in
		/// this class.
		/// </summary>
		public SftpDownloadOperation()
		{
			TransferType = "download";
			ActionName = "Download";
		}

		/// <summary>
		/// Returns a fixed XML descriptor. The namespace and server inputs come from SftpHelpers,
		/// and the firewall, path, mask, overwrite and delete inputs plus the log output are
		/// inlined.
		/// </summary>
		public string Info()
		{
			string sOut = "<rsb:info desc='Download a file from the remote " +
				"SFTP server to the RSSBus server.'>" + SftpHelpers.NamespaceXml + SftpHelpers.ServerInputsXml +
				"<input name='firewall_server' desc='IP Address or host name of the firewall.' " +
				"source='firewall_host' /><input name='firewall_port' desc='Port number of the " +
				"firewall.' source='firewall_port' /><input name='firewall_user' desc='User ID used to " +
				"authenticate with the firewall.' source='firewall_user' /><input name='firewall_password' " +
				"desc='Password used to authenticate with the firewall.' " +
				"source='firewall_password' /><input name='firewall_type' desc='The type of the firewall.' " +
				"values='NONE,TUNNEL,SOCKS4,SOCKS5' source='firewall_type' default='NONE'/><input " +
				"name=remotepath desc='Specify the remote file path to be downloaded.' " +
				"required=true /><input name=filemask desc='This will limit what kinds of files to download " +
				"from the server. Only files matching the pattern specified in the file mask will be retrieved.' required" +
				"=true/><input name=localpath desc='" +
				"The local path for store the downloaded files.' " +
				"required=true /><input name=overwrite desc='Overwrite " +
				"Local Files.' values='TRUE,FALSE' default='TRUE'/><input name=deleteafterdownload " +
				"desc='Delete Files after downloading.' values='FALSE,TRUE' default='FALSE'/>" +
				"<output name=log# desc='The server log for the SFTP session.' /></rsb:info>";
			return sOut;
		}


		public void Exec(RSBContext context)
		{
			object objA = new SftpSettings(context);
			object objLog = (RSBLogService)context.GetService("log.service");
			(objLog as RSBLogService).Log("debug", "SFTP download executing.");

			// Scheduling gate: with isauto true and IsUploadMode, the run returns early if
			// StringHelper.Js of the last poll and the polling interval compares later than
			// StringHelper.Q(). Any exception inside that check is swallowed, so the download then
			// goes ahead.
			bool IsTask = StringHelper.C(context.GetInput("isauto"), false);

            // check the task last execution time if its run from task manager
            if (IsTask && ((ConnectorBase)(objA as SftpSettings)).IsUploadMode())
			{
				try
				{
					DateTime LastExecTime = StringHelper.Js((objA as SftpSettings).LastPoll(), (objA as SftpSettings).PollingInterval());

                    if (LastExecTime.CompareTo(StringHelper.Q()) > 0)
                    {
                        (objLog as RSBLogService).Log("debug", "Skipping SFTP download.");
                        return;
                    }
				}
				catch (Exception)
				{
				}
			}

			// The finally block stores the poll time under the same condition as the gate, whether
			// Connect returns or throws.
			try
			{
				this.Connect(context);
			}
			catch (RSBException erse)
			{
				// Only an RSBException is handled here. It may fire AfterDownload with an empty
				// file name and FAIL status, depending on StringHelper.Z of FailedFilesErrorList,
				// and is then rethrown.
				if (StringHelper.Z(FailedFilesErrorList) == true)
				{
					UpdateConfiguration(context, Settings.J(), "", false,
						StringHelper.Qx(erse));
				}

				throw erse;
			}
			finally
			{
                // set the last exec time in task table
                if (IsTask && ((ConnectorBase)(objA as SftpSettings)).IsUploadMode())
                    (objA as SftpSettings).SetLastPoll(StringHelper.Q());
			}
		}


		protected internal override void OnLogWriterNeeded()
		{
			CreateLogFile(2);
		}

		protected internal override void Execute()
		{
			StatusText = Settings.SyncDownloadModel();
			// Sync mode is on when GetStringLength of the model is non-zero and the model is not
			// "None" (ignoring case). ConnectionInitialized carries this flag into DownloadFiles,
			// which uses it to filter against local files and to bypass the already-exists check.
			bool bk = HttpFileReceiver.GetStringLength<string>(StatusText, 690, '˧') != 0 && !PemEncoding.EqualsIgnoreCase(StatusText, "None"); // if sync action option is selected

			if (bk == false)
			{
				ConnectionInitialized = false;
			}
			else
			{
				ConnectionInitialized = true;
			}

			if (ConnectionInitialized == true)
			{
				// Only in sync mode: TransferredBytes is later handed to CheckFileConditions for
				// each remote file that matches a local one.
				TransferredBytes = MeasureTimeDifference(Crypto.x());
			}

			FailedFilesErrorList = "";
			FilePattern = Settings.GetDownloadFileMask();
			object objCorrespondingFolderName = Settings.GetLocalPath();
			ItemName = StringJoiner.JoinStrings<string, string>("download ", Settings.GetDownloadFileMask(), 274, 'Š');
			this.DeleteAfterRetrieval = Settings.DeleteDownloaded();

			try
			{

				string MultiplePaths = Settings.GetDownloadDir();
				ItemList aci = new ItemList();
				// If StringHelper.Z flags the directory string, a single empty entry is added, so
				// DownloadFiles still runs once and its Client.o call is skipped.
				bool bk1 = !StringHelper.Z(MultiplePaths);

				if (bk1 == false)
				{

					CipherDecryptor.AppendItem<System.Collections.ArrayList, object>(aci, "", '3', '\r');
				}
				else
				{
					object objSplitPaths;

					objSplitPaths = StringHelper.JJ(MultiplePaths, ",");

					bk1 = ((String[])objSplitPaths == null);

					if (bk1 == false)
					{
						for (int idx = 0; idx < (objSplitPaths as string[]).Length; idx++)
						{
							((String[])objSplitPaths)[idx] = PbkdfKeyDeriver.TrimString<string>((objSplitPaths as string[])[idx], 827, 780);

							bk1 = StringHelper.Z((objSplitPaths as string[])[idx]);

							if (bk1 == true)
							{
								continue;
							}

							CipherDecryptor.AppendItem<System.Collections.ArrayList, object>(aci as ItemList, (objSplitPaths as string[])[idx], 'ʻ', 'ʅ');
						}
					}
				}

				// Sync mode accepts at most one directory. Two or more entries with
				// ConnectionInitialized set throw before any transfer starts.
				bk1 = aci.CountItems() > 1 && ConnectionInitialized;

				if (bk1 == true)
				{
					// multiple paths are not supported
					throw SftpHelpers.CreateException(TransferType, "The specified synchronization settings for this connection does not support multiple download paths.");
				}

				for (int idx = 0; idx < (aci as ItemList).CountItems(); idx++)
				{
					// Every remote directory downloads into the same local folder from
					// Settings.GetLocalPath.
					this.DownloadFiles(ObjectStack.ConvertToStringOrNull<object>(aci.ValueAt(idx), 393, 'Ʒ'),
						(String)(object)objCorrespondingFolderName);
				}

			}
			catch (Exception e)
			{
				// Catches failures from splitting, from the multi-path check and from whatever in
				// DownloadFiles lies outside its per-file try. The error is logged and rethrown
				// with the host from Settings.J; per-file errors never reach here.
				WriteLog(StringHelper.Qx(e));
				throw SftpHelpers.CreateException(TransferType, "Error receiving from [" + Settings.J() + "]: " + StringHelper.Qx(e));
			}

			// Reached only when nothing escaped above. The failures collected per file are
			// reported in a single exception.
			bk = StringHelper.Z(FailedFilesErrorList) == false;

			if (bk)
			{
				throw SftpHelpers.CreateException(TransferType, "One or more files could not be received from ["
					+ Settings.J() + "]!\r\n\t" + FailedFilesErrorList);
			}
		}


		/// <summary>
		/// Fires AfterDownload.rsb synchronously with an item holding Host, Filename and Status
		/// (SUCCESS or FAIL). ErrorMessage is added only when GetStringLength reports it non-empty.
		/// Every exception here, including the one for a missing event service, is logged when a
		/// log service exists and is never rethrown, so event problems do not stop a download.
		/// </summary>
		private void UpdateConfiguration(RSBContext Context, string Host, string FileName,
			bool Status, string ErrorMessage)
		{
			try
			{
				RSBItem objItem = Context.GetInputItem();
				objItem = Context.CreateItem();

				(objItem as RSBItem).SetAttr("Host", Host);
				(objItem as RSBItem).SetAttr("Filename", FileName);

				(objItem as RSBItem).SetAttr("Status", Status ? "SUCCESS" : "FAIL");

				bool bk2 = HttpFileReceiver.GetStringLength<string>(ErrorMessage, 1, 'T') > 0;

				if (bk2)
				{
					(objItem as RSBItem).SetAttr("ErrorMessage", ErrorMessage);
				}

				object objEventSvc = (RSBEventService)Context.GetService("event.service");

				bk2 = (RSBEventService)objEventSvc != null;

				if (bk2)
				{
					(objEventSvc as RSBEventService).FireEventSync("~/sftpconnector/events/AfterDownload.rsb", (RSBItem)objItem);
				}
				else
				{
					throw new RSBException("event", "Unable to load the event service.");
				}
			}
			catch (Exception e1)
			{
				object objLog;

				objLog = (RSBLogService)Context.GetService("log.service");

				bool bk2 = (RSBLogService)objLog != null;

				if (bk2)
				{
					(objLog as RSBLogService).LogError(e1);
				}
			}
		}


		/// <summary>
		/// Resolves both paths with Path.GetFullPath and tests whether the path starts with the
		/// folder plus a trailing separator, ignoring case; an empty folder means ".". Example:
		/// folder C:\dl and path C:\dl\..\x.txt give base C:\dl\ and full path C:\x.txt, so the
		/// result is false. The added separator also rejects C:\dl2\a, and the folder itself fails
		/// the test. A resolving error returns false.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			try
			{
				string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
				if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					baseDir += Path.DirectorySeparatorChar;
				}
				string fullPath = Path.GetFullPath(path);
				return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void DownloadFiles(string FileMask, String FolderName)
		{
			StringHelper.r(Context, FolderName);

			if (Client.M() == false)
			{

				LogOn();

			}

			// The first parameter goes to Client.o only when StringHelper.Z is false for it.
			// Execute passes a remote directory here, while the recursion below passes a
			// subdirectory name and afterwards passes "..".
			if (StringHelper.Z(FileMask) == false)
			{
				Client.o(FileMask);

			}

			// btb holds RemoteFileInfo entries. In sync mode it is pruned, and then it drives the
			// transfer loop.
			ArrayList btb = ListFiles();
			ArrayList FilesToDelete = new ItemList();

			if (ConnectionInitialized == true)
			{
				for (int idx = 0; idx < ((ItemList)btb).CountItems(); idx++)
				{
					RemoteFileInfo relo = (RemoteFileInfo)((ItemList)btb).ValueAt(idx);

					// In sync mode, Client.y is first called with the name of every entry whose
					// IsDirectory is false, before any local comparison.
					bool bk1 = !(relo.IsDirectory == false);

					if (bk1 == true)
					{

						continue;
					}

					Client.y(relo.Name);

				}

				object objArray = StringHelper.H(FolderName, "*");

				for (int idx = 0; idx < ((String[])objArray).Length; idx++)
				{

					bool bk1;
					bool bool1 = true;
					String tempString = ((String[])objArray)[idx];
					System.IComparable<string> rc;
					// Each local entry from StringHelper.H is reduced by StringHelper.t and
					// compared with the names of remote non-directory entries; only the first
					// match counts.
					rc = (System.IComparable<string>)StringHelper.t(Context, tempString);

					for (int jdx = 0; jdx < ((ItemList)btb).CountItems(); jdx++)
					{
						RemoteFileInfo relo2 = (RemoteFileInfo)((ItemList)btb).ValueAt(jdx);

						bk1 = !(relo2.IsDirectory == true);

						if (bk1 == false)
						{
							continue;
						}

						bk1 = !CodeLengthEncoder.AreStringsEqual<string, string>((rc as string), relo2.Name, '\u0005', 49);
						

						if (bk1 == false)
						{
							bool1 = false;
							// A matched remote file stays in btb only when CheckFileConditions
							// returns true for the local path, remote path and size. Otherwise it
							// is removed and not downloaded.
							bk1 = CheckFileConditions(tempString, relo2.Path, StringHelper.r(relo2.Size), true, TransferredBytes);

							if (bk1 == false)
							{
								((ItemList)btb).RemoveAtIndex(jdx);
							}

							break;
						}
					}

					// A local entry with no matching remote file is queued only in Mirror mode
					// (ignoring case). The queued paths go to StringHelper.s after all transfers.
					if (bool1 && PemEncoding.EqualsIgnoreCase(StatusText, "Mirror"))
					{
						CipherDecryptor.AppendItem<System.Collections.ArrayList, object>(FilesToDelete as ItemList,
							tempString, 'Ɓ', 'ƿ');
					}
				}
			}

			// Transfer loop. Directory entries are skipped, and the source-name and date macros
			// for each file are set before BeforeGet or the local file scheme runs.
			for (int idx = 0; idx < ((ItemList)btb).CountItems(); idx++)
			{
				RemoteFileInfo relo3 = (RemoteFileInfo)((ItemList)btb).ValueAt(idx);

				bool bk = !(relo3.IsDirectory == false);

				if (bk == true)
				{

					continue;
				}

				Object objFileName = relo3.Name;

				Macros.B((Object)"SOURCEFILENAME", objFileName);
				Macros.B((Object)"SOURCEFILENAMENOEXT",
					StringHelper.s(Context, (string)(object)objFileName));
				Macros.B((Object)"SOURCEFILENAMEEXT",
					StringHelper.B((string)(object)objFileName));

				FillDateMacros(Macros, relo3.Path);

				// rd is the local name: the remote name, or the LocalizationLookup.l result when
				// upload mode and VerboseLogging hold and the local file scheme is set.
				object rd = (String)(object)objFileName;

				Boolean bakcup;

				bakcup = false;

				Object objCompleteFileName2 = null;
				String objPartialFileName = null;
				try
				{

					bk = !((ConnectorBase)Settings).IsUploadMode();

					if (bk == false)
					{

						bk = !VerboseLogging;

						if (bk == false)
						{

							this.ExecuteCommands(Settings.BeforeGet(), "BeforeGet");

							bk = !StringHelper.Z(((FtpConnectionSettings)Settings).GetLocalFileScheme());

							if (bk == true)
							{

								rd = LocalizationLookup.l(((FtpConnectionSettings)Settings).GetLocalFileScheme(), (String)(object)objFileName, Context);

							}

						}

					}

					WriteLog("Downloading " + (string)(object)objFileName + " to " + FolderName + "...");

					System.IComparable<string> sf = FolderName;

					object of = ((string)rd);
					// The write target of starts as rd. Under the same upload-mode and
					// VerboseLogging condition, a set TempDownloadPath replaces the folder and a
					// set TempDownloadExtension is appended. A "." is put in front of the
					// extension when CheckPrefix returns false.
					bk = !((ConnectorBase)Settings).IsUploadMode() || !VerboseLogging;

					if (bk == false)
					{

						bk = StringHelper.Z(Settings.TempDownloadPath());

						if (bk == false)
						{

							sf = Settings.TempDownloadPath();

						}


						object re = Settings.TempDownloadExtension();

						bk = StringHelper.Z((string)(object)re);

						if (bk == false)
						{

							bk = NameComponent.CheckPrefix<string, string>((string)re, ".", '˻', 'ʴ');

							if (bk == false)
							{
								re = StringJoiner.JoinStrings<string, string>(".", (string)(object)re, 945, 'σ');

							}

							of = StringJoiner.JoinStrings<string, string>((string)of, (string)re, 777, 'ͻ');
						}

					}

					of = StringHelper.i((string)sf, (String)(object)of);

					// Both the write target under sf and StringHelper.i(FolderName, rd) under
					// FolderName must pass IsInsideFolder. A failure becomes an ordinary per-file
					// error.
					if (!IsInsideFolder((string)sf, (string)(object)of) ||
						!IsInsideFolder(FolderName, (string)(object)StringHelper.i(FolderName, (String)rd)))
					{
						throw SftpHelpers.CreateException(TransferType, "Can not download " + (string)rd + ", the local path is outside the download folder.");
					}

					// The transfer proceeds if OverwriteLocal is set, if sync mode is on, or if
					// StringHelper.x is false for both the write target and the final path.
					bk = Settings.OverwriteLocal() || (!StringHelper.x((string)(object)of) && !StringHelper.x(StringHelper.i(FolderName, (String)rd))) || ConnectionInitialized;

					if (bk == false)
					{

						Exception fg = SftpHelpers.CreateException(TransferType, "Can not download " + (string)rd + ", it is already exists in download folder.");

						throw (Exception)fg;
					}

					// objPartialFileName is assigned only after StringHelper.G returns the stream.
					// The catch block therefore looks at a local file only when this attempt
					// opened one.
					objCompleteFileName2 = (StreamWrapper)StringHelper.G(Context, (String)(object)of, true);
					objPartialFileName = (String)(object)of;

					// The stream is passed to Client.cH before Client.y receives the remote name,
					// and Client.n follows. The success line is logged only after all three
					// return.
					this.Client.cH((System.IO.Stream)objCompleteFileName2);

					this.Client.y((String)(object)objFileName);

					this.Client.n();

					WriteLog((objFileName as string) + " was downloaded successfully.");

					bk = DeleteAfterRetrieval == true;

					// An exception from Client.cR falls into the catch below, so the file is
					// reported as FAIL even though its transfer finished.
					if (bk)
					{

						this.WriteLog("Deleting " + (string)objFileName + "...");

						this.Client.cR(objFileName as string);

						this.WriteLog(objFileName as string + " was deleted successfully.");

					}

					// From here rd is the full local path. That path is what DownloadedFiles
					// records and what AfterDownload reports.
					rd = StringHelper.i(FolderName, (String)rd);

					this.DownloadedFiles.B((object)(string)rd, (object)"");

					bk = ((ConnectorBase)Settings).IsUploadMode() && VerboseLogging;

					// Uses the same upload-mode and VerboseLogging condition that enabled
					// BeforeGet and the temp path.
					if (bk == true)
					{
						this.ExecuteCommands(Settings.AfterGet(), "AfterGet");

						bk = CodeLengthEncoder.AreStringsEqual<string, string>((((String)of)), (((String)rd)), 'ȟ', 555);

						if (bk == false)
						{

							StringHelper.P((string)of, (string)rd);

						}
						
						LocalizationLookup.F(Settings.JJ(), Settings.Jt(), this.Client,
							StringHelper.t(Context, (string)rd), (ConnectorBase)Settings);

					}

					UpdateConfiguration(Context, Settings.J(), (string)rd, true, "");

				}
				catch (Exception e)
				{
					// bakcup tells WriteTransferAudit in the finally block that this file failed.
					bakcup = true;

					// rd is still the bare local name if the failure came before the full-path
					// assignment above.
					UpdateConfiguration(Context, Settings.J(), (string)rd, false, StringHelper.Qx(e));

					bk = ((ConnectorBase)Settings).IsUploadMode() && VerboseLogging;

					if (bk == true)
					{

						LocalizationLookup.F(Settings.JB(), Settings.Ji(), this.Client, StringHelper.t(Context, (string)objFileName), (ConnectorBase)Settings);

					}

					WriteLog(StringHelper.Qx(e));

					// The stream is closed before the size check below, so the size is read from a
					// released file.
					bk = objCompleteFileName2 != null;

					if (bk == true)
					{
						(objCompleteFileName2 as StreamWrapper).Close();

					}

					object of = objPartialFileName;

					// A partial local file is removed only when its size differs from the remote
					// size and this download opened it for writing.
					bk = of != null && StringHelper.x((string)of) && StringHelper.Q((string)of) != relo3.Size;

					if (bk == true)
					{

						StringHelper.s((string)of);

					}

					// Each failure adds "Error downloading file <name>", a tab, the message and CR
					// LF.
					FailedFilesErrorList = FailedFilesErrorList + "Error downloading file " +
						(String)objFileName + "\t" + StringHelper.Qx(e) + "\r\n";
				}
				finally
				{
					// Runs once per file on success and on failure.
					WriteTransferAudit(((ITransferPaths)Settings).ShouldLogPackets(), (String)objFileName, bakcup,
						((ITransferPaths)Settings).GetTimeout());

				}
			}


			// Mirror cleanup for this folder runs after its transfers. Local entries from
			// StringHelper.V that match no directory in FileEntries go to StringHelper.l, and then
			// the queued paths go to StringHelper.s.
			if (ConnectionInitialized && CodeLengthEncoder.AreStringsEqual<string, string>(StatusText, "Mirror", 'ȧ', 531))
			{
				object objCorrespondingFileName = StringHelper.V(FolderName, "*");

				for (int idx = 0; idx < ((String[])objCorrespondingFileName).Length; idx++)
				{

					System.IEquatable<string> localName;

					bool fileFound = false;

					localName = StringHelper.t(Context, ((String[])objCorrespondingFileName)[idx]);

					for (int jdx = 0; jdx < FileEntries.CountItems(); jdx++)
					{
						RemoteFileInfo relo = (RemoteFileInfo)FileEntries.ValueAt(jdx);

						bool bk = relo.IsDirectory && CodeLengthEncoder.AreStringsEqual<string, string>(relo.Name, (string)localName, 'ΰ', 900);

						if (bk)
						{
							fileFound = true;

							break;
						}
					}

					bool bk1 = !fileFound;

					if (bk1)
					{

						StringHelper.l(((String[])objCorrespondingFileName)[idx]);
					}
				}

				for (int idx = 0; idx < ((ItemList)FilesToDelete).CountItems(); idx++)
				{
					StringHelper.s(ObjectStack.ConvertToStringOrNull<object>(((ItemList)FilesToDelete).ValueAt(idx), 553, 'ȗ'));
				}
			}

			// With DebugEnabled, each directory entry from av.T of FileEntries is processed
			// recursively into a same-named subfolder of FolderName. The subfolder is skipped if
			// IsInsideFolder rejects it, and ".." is passed to Client.o after each recursive call.
			if (DebugEnabled == true)
			{
				object objDir = (ItemList)av.T<ArrayList>(FileEntries, 'ϼ', 'Ώ');

				for (int idx = 0; idx < ((ItemList)objDir).CountItems(); idx++)
				{
					RemoteFileInfo myX = (RemoteFileInfo)((ItemList)objDir).ValueAt(idx);

					bool bk = !(myX.IsDirectory == false);

					if (bk == false)
					{

						continue;
					}


					object objCompleteFolderName = StringHelper.i(FolderName, myX.Name);

					if (!IsInsideFolder(FolderName, (string)objCompleteFolderName))
					{
						continue;
					}

					DownloadFiles(myX.Name, (string)objCompleteFolderName);

					Client.o("..");

				}
			}

		}
	}
}
