/*
 * Translates files waiting in a script port's send folder by running the port's script on each one
 * and recording the results. Exec resolves the requested file or the whole folder, filters
 * candidates during automation, takes a per-file lock and calls TranslateFile. TranslateFile
 * copies the body to a temp file and hands it to the script, passing this object as the callback.
 * Each item the script fires reaches FireItem and SaveScriptOutput, which use fields set by
 * TranslateFile to save a new message to the receive folder. Send and receive outcomes are written
 * as transaction logs, and results are pushed as output items.
 */
using System;
using System.IO;
using MelmeTro;
using QuadeRix;
using MelmeTro.PortOps;

namespace MelmeTro.ScriptportOps
{
	/// <summary>
	/// Implements both the operation and the callback so the same instance can run a script and
	/// receive the items that script fires.
	/// </summary>
	public class SendFile : RSBOperation, RSBCallback
	{
		public string Info() => "<rsb:info desc='Translating file(s).'>" +
				"<input name=PortId      desc='Port ID' required=true />" +
				"<input name='File'      desc='The source file.' required=true />" +
				"<input name='IsAuto'    desc='Is automation.' def='false' />" +
				"<output name='Messageid'   desc='The message id for the transfer.' />" +
				"<output name='Result'      desc='The result for the transfer.' />" +
			"</rsb:info>";

		/// <summary>
		/// Original file name of the message being translated; SaveScriptOutput uses it when an
		/// output item gives no filename.
		/// </summary>
		private string        linfo_src   = null;
		/// <summary>
		/// Port and context of the current translation, kept in fields so the FireItem callback,
		/// which receives only an item, can save outputs and write logs.
		/// </summary>
		private ScriptPort    portObj_src = null;
		private RSBContext    context_src = null;
		/// <summary>
		/// Translation log for the current file, opened in TranslateFile, written by the callback
		/// methods and closed when translation ends.
		/// </summary>
		private FileLogger    error       = null;
		/// <summary>
		/// Message that script outputs are cloned from; FireItem generates a fresh message id
		/// instead when this is null.
		/// </summary>
		private MimeMessage3  linfo_orig  = null;
		/// <summary>
		/// Number of outputs fired for the current file, reset before each script run and used to
		/// choose message id suffixes.
		/// </summary>
		private int           sc_count    = 0;
		/// <summary>
		/// An empty or missing file input does nothing and pushes no output. An RSBException from
		/// resolving or translating stops the loop over the remaining files and is rethrown after
		/// the optional notification.
		/// </summary>
		public void Exec(RSBContext context)
		{
			GetLicenseInfo.RunWithEmptyBuffers(context);

			object     portObj        = (ScriptPort)Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
			PortBase2  notifyService  = new ConnectionProfile(DbHelper.ReadDataPath(context));
			string     sourceFile     = context.GetInput("file");
			bool       isAutomation   = FileUtils.ParseBool(context.GetInput("isauto"), false);
			if ( !FileUtils.IsNullOrEmpty(sourceFile) )
			{
				// send a file.
				try
				{
					// "*" selects the whole send folder; any other value is taken relative to it.
					sourceFile = (String.Compare(sourceFile as string, "*") == 0) ? (portObj as ScriptPort).GetSendFolder() : FileUtils.CombineRelativePath(((ScriptPort)portObj).GetSendFolder(), sourceFile);
					// Rejects input that resolves outside the send folder, for example a relative
					// path that climbs out with "..".
					if ( !IsWithinFolder(((ScriptPort)portObj).GetSendFolder(), sourceFile) )
						throw new RSBException("Send", "The file must be located in the send folder.");
					object translistObj = As2Connector.GetFilesReadyToSend(((Port2)(portObj as ScriptPort)).GetPortId(), sourceFile, ((ScriptPort)portObj).GetExcludedExtensions(), GetLicenseInfo.IsEnabled());
					foreach (MimeMessage3  transObj in (translistObj as TypedList<MimeMessage3>))
					{
						// In automation, a file is skipped for this run unless IsTimedOut reports
						// it past the port's safe interval.
						if ( isAutomation && !As2Connector.IsTimedOut(transObj.GetSourcePath(), ((ScriptPort)portObj).GetSafeInterval()) )
							continue;

						// Automation also skips files that ShouldRetryDelivery rejects; manual
						// sends bypass both checks.
						if ( isAutomation && !As2Connector.ShouldRetryDelivery(transObj as MimeMessage3, 0, 0, 1) )
							continue;
						
						// Declared outside the try so the finally block can release whatever lock
						// this run obtained.
						string lockfile = null;
						try
						{
							// An empty result means another run already holds this file, so it
							// is reported as "sending" and skipped.
							lockfile = FileLockHelper.ReadLockedFile(context, (portObj as ScriptPort).GetLockFolder(), transObj.GetSourcePath());
							if ( FileUtils.IsNullOrEmpty(lockfile) )
							{
								string message = "[" + transObj.GetSourcePath() + "] is translating already, so skip.";
								RSBLogService log = (RSBLogService)context.GetService("log.service");
								if ( log != null )
									(log as RSBLogService).Log("Debug", message);
								context.SetOutput("result", "sending");
								context.SetOutput("exmessage", message);
								context.PushItem();
								continue;
							}
							// translate the file.
							TranslateFile(context, portObj as ScriptPort, transObj);
						}
						catch (IOException x)
						{
							// IO failures become RSBException so the outer handler can send a
							// notification before rethrowing.
							throw new RSBException("Send", FileUtils.ExceptionMessage(x), x as IOException);
						}
						finally
						{
							// Only a lock this run obtained is released, and a failed release is
							// logged instead of thrown so it cannot replace the outcome of the
							// translation.
							if ( !FileUtils.IsNullOrEmpty(lockfile) )
							{
								try
								{
									FileLockHelper.ReleaseLock(context, lockfile as string);
								}
								catch (IOException x)
								{
									RSBLogService log = (RSBLogService)context.GetService("log.service");
									if ( log != null )
										(log as RSBLogService).LogError("Unable to delete Lock: " + FileUtils.ExceptionMessage(x));
								}
							}
						}
					}
				}
				catch (RSBException e)
				{
					// An email notification is sent only for automated runs whose connection
					// profile enables it; the exception is rethrown in every case.
					if ( isAutomation && (notifyService as ConnectionProfile).NotifyByEmail() )
						As2Connector.NotifyAdministrator(context, notifyService as ConnectionProfile, "Script Automation Failure: Translate Failure.", "An attempt to translate files to [" + ((Port2)(ScriptPort)portObj).GetPortId() + "] failed: \r\n" + FileUtils.ExceptionMessage(e));

					throw e;
				}
			}
		}

		/// <summary>
		/// translateStatus stays 0 until success sets it to 2 or any exception sets it to 3. The
		/// finally block writes a transaction log and pushes result and messageid outputs even when
		/// the error is rethrown.
		/// </summary>
		private void TranslateFile(RSBContext context, ScriptPort portObj, MimeMessage3 linfo)
		{
			string	scriptname   = portObj.GetScriptPath();
			string	datafile     = linfo.GetMessageId();
			// Each message gets its own folder under the sent subfolder, named by message id,
			// which holds its TranslationLog.log.
			string	outputdir    = FileUtils.CombineRelativePath(portObj.GetSentSubfolder(), datafile);
			error    = new  FileLogger("Script", FileUtils.CombineRelativePath(outputdir, "TranslationLog.log"));
			int    translateStatus = 0;
			string rmessageident = null;
			try
			{
				// A missing script is handled by the catch below, so the file is still marked with
				// status 3.
				if ( FileUtils.IsNullOrEmpty(scriptname) || !FileUtils.FileExists(scriptname) )
					throw new RSBException("SendFile", "Script not found.");

				//initial parameters.
				linfo_src = linfo.GetFileName();
				// These fields must be set before the script runs because FireItem reads them
				// during the call.
				context_src = context;
				portObj_src = portObj;
				// The script receives a temporary copy of the body through FilePath, not the
				// source file; the finally block deletes the copy.
				rmessageident = CopyToTempFile(linfo);
				
				FileUtils.EnsureDirectory(outputdir);

				error.WriteEntry("Start to translate");
				error.WriteEntry("Data File: " + linfo.GetFileName());
				error.WriteEntry("Message ID: " + datafile);

				// Run the script.
				object item  = context.CreateItem();
				(item as RSBItem).SetAttr("PortId", ((Port2)portObj).GetPortId());
				((RSBItem)item ).SetAttr("MessageId"   , datafile as string);
				((RSBItem)item ).SetAttr("FilePath"    , rmessageident as string);
				((RSBItem)item ).SetAttr("FileName"    , linfo.GetFileName());

				As2Connector.ExecuteBeforeSend(context, (Port2)portObj, linfo);

				// init script output message id.
				linfo_orig = linfo;
				// Reset for each file so the first output keeps the original message id and later
				// outputs get suffixes.
				sc_count = 0;
				// Comparing write times before and after the call detects a script that rewrote
				// the source file. The message is then reloaded so the status and after-send steps
				// use the new content, and linfo_orig is updated with it.
				long modifiedTime = GetFileModifiedTime(linfo.GetSourcePath());
				// Passes this object as the RSBCallback, whose FireItem method saves the output
				// items.
				context.Call(scriptname as string, (RSBItem)item, this);
				if ( modifiedTime != GetFileModifiedTime(linfo.GetSourcePath()) )
					linfo_orig = linfo = MimeMessage3.LoadMessage(((Port2)portObj_src).GetPortId(), linfo.GetSourcePath() );

				// Status 2 is recorded as Sent and 3 as Send Error in the transaction log below.
				translateStatus = 2;
				error.WriteEntry("Translating done.");

				As2Connector.ApplySendStatus(portObj, linfo, translateStatus, outputdir as string);
				As2Connector.RunAfterSend(context, (Port2)portObj, linfo, "");
				error.WriteEntry("Moved Data File to Sent directory.");
			}
			catch (Exception e)
			{
				// Any failure, including one from the status or after-send steps above, marks the
				// file with status 3 and is rethrown wrapped as RSBException.
				error.WriteEntry(FileUtils.ExceptionMessage(e as Exception));
				translateStatus = 3;
				As2Connector.ApplySendStatus(portObj, linfo, translateStatus, outputdir);
				As2Connector.RunAfterSend(context, (Port2)portObj, linfo, FileUtils.ExceptionMessage( e ));
				error.WriteEntry("Moved Data File to Send directory.");
				throw new RSBException("SendFile", FileUtils.ExceptionMessage( e ), e as Exception);
			}
			finally
			{
				error.Close();

				if ( !FileUtils.IsNullOrEmpty(rmessageident) && FileUtils.FileExists(rmessageident) )
				{
					FileUtils.DeleteDirectory(rmessageident);
				}
				try
				{
					// A failure while writing the transaction log is logged and swallowed so it
					// cannot hide the translation result.
					object log = context.CreateItem();
					(log as RSBItem).SetAttr("portid",    ((Port2)portObj).GetPortId());
					(log as RSBItem).SetAttr("messageId", datafile);
					(log as RSBItem).SetAttr("direction", "Send");
					(log as RSBItem).SetAttr("filename",  linfo.GetFileName());
					(log as RSBItem).SetAttr("filepath",  linfo.GetSourcePath());
					(log as RSBItem).SetAttr("filesize",  "" + linfo.GetDataLength());
					(log as RSBItem).SetAttr("timestamp", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
					if ( translateStatus == 2 )
						(log as RSBItem).SetAttr("status", "Sent");
					else if ( translateStatus == 3 )
						(log as RSBItem).SetAttr("status", "Send Error");
					else
						(log as RSBItem).SetAttr("status", "Unknown");

					context.GetFeed(new SetTransactionLogs(), (RSBItem)log);
				}
				catch (Exception x)
				{
					RSBLogService log = (RSBLogService)context.GetService("log.service");
					if ( log != null )
						(log as RSBLogService).LogError(x as Exception);
				}

				// The result is the numeric status as text, for example "2" after success.
				context.SetOutput("result", FileUtils.IntToString(translateStatus));
				context.SetOutput("messageid", datafile as string);
				context.PushItem();
			}
		}
		
		/// <summary>
		/// Copies the message body into a new temp file in 10,240-byte chunks and returns the temp
		/// file's path. Both streams are closed even if a read or write fails.
		/// </summary>
		private string CopyToTempFile(MimeMessage3 rc)
		{
            object TMP1   = FileInfoWrapper.CreateTempFile("MelmeTro", null);
            object data  = rc.GetBodyStream();
            System.IDisposable output  = new QuadeRix.BufferedStream(new ArchiveWriter2(TMP1 as FileInfoWrapper, false));
            byte[]   buffer;
            int length;
            try
            {
                buffer     = new byte[0x2800];
                length     = (data as Stream).Read(buffer, 0, (buffer as byte[]).Length);
                while ( length  > 0)
                {
                    (output as Stream).Write(buffer, 0, length);
                    length     = (data as Stream).Read(buffer, 0, buffer.Length);
                }
            }
            finally
            {
                bool TMP2   = data as Stream != null;
                if ( TMP2 )
                {
                    ((Stream)data).Close();
                }
                TMP2 = (Stream)output != null;
                if ( TMP2 )
                {
                    ((Stream)output).Close();
                }
            }
            
			return ((FileInfoWrapper)TMP1).GetPath() as string;
		}
		
		/// <summary>
		/// Resolves both paths to full form, trims trailing separators and compares them ignoring
		/// case. On Windows, with folder C:\send, C:\send\a.txt passes, C:\sendx\a.txt fails
		/// because the prefix must end in a separator, and C:\send\..\x fails after it resolves to
		/// C:\x. An empty argument stands for the current directory.
		/// </summary>
		private static bool IsWithinFolder(string folder, string path)
		{
			string baseFull = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string full = Path.GetFullPath(String.IsNullOrEmpty(path) ? "." : path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			return String.Equals(full, baseFull, StringComparison.OrdinalIgnoreCase)
				|| full.StartsWith(baseFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns the last write time as a file-time number so two readings can be compared
		/// directly.
		/// </summary>
		private static long  GetFileModifiedTime(string path)
        {
            object info;
            long time;
            info  = new FileInfo(path);
            DateTime TMP1     = (info as FileInfo).LastWriteTime;
            time     = TMP1.ToFileTime();
            return time;
        }
        
		/// <summary>
		/// The item's filename defaults to the original name, and its data, or empty text when
		/// absent, becomes the UTF-8 body, which is saved to the receive folder. On failure the
		/// message is reset and an RSBException is thrown. In either case the after-receive step
		/// runs with the error text, null on success, and a Receive transaction log is written.
		/// </summary>
		private void SaveScriptOutput(MimeMessage3 linfo, RSBItem item)
        {
            string err = null;
            try
            {
                linfo.SetFileName(FileUtils.DefaultIfEmpty((string)item.GetAttr("filename"), linfo_src));
                linfo.SetBodyBytes(FileUtils.GetUtf8Bytes((string)FileUtils.DefaultIfEmpty((string)item.GetAttr("data"), "")));
                error.WriteEntry("Output File: " + linfo.GetFileName());
                error.WriteEntry("Output Length: " + linfo.GetDataLength());
                linfo.AddProcessResult(((Port2)portObj_src).GetPortId(), 0);
                linfo.SaveWithRawOption(portObj_src.GetReceiveFolder(), portObj_src.IsMessageFormat());
            }
            catch (Exception x)
            {
                err     = FileUtils.ExceptionMessage(x);
                linfo.Reset();
                throw new RSBException("ScriptOutput", err);
            }
            finally
            {
                // The text returned by the after-receive step is written into the translation log.
                error.WriteEntry(As2Connector.RunAfterReceive(context_src,portObj_src,linfo,err));
                try
                {
                    object log  = context_src.CreateItem();
                    (log as RSBItem).SetAttr("portid",    ((Port2)portObj_src).GetPortId());
                    (log as RSBItem).SetAttr("messageId", linfo.GetMessageId());
                    (log as RSBItem).SetAttr("direction", "Receive");
                    (log as RSBItem).SetAttr("filename",  linfo.GetFileName());
                    (log as RSBItem).SetAttr("filepath", linfo.GetSourcePath());
                    (log as RSBItem).SetAttr("filesize",  "" + linfo.GetDataLength());
                    (log as RSBItem).SetAttr("timestamp", FlexibleDateTime.Create().FormatWith("yyyy-MM-dd'T'HH:mm:ss.fff"));
                    (log as RSBItem).SetAttr("status",    err is string ? "Receive Error" : "Received");
                    context_src.GetFeed(new SetTransactionLogs(), (RSBItem)log); 
                }
                catch(Exception x)
                {
                    RSBLogService log =(RSBLogService)context_src.GetService("log.service");
                    if (log != null)
                        (log as RSBLogService).LogError(x as Exception);
                }
            }
        }
		
		/// <summary>
		/// Null items are ignored and do not advance the output count.
		/// </summary>
		public void FireItem(RSBItem item)
        {
            if ( item != null)
            {
                MimeMessage3 linfo;
                // Cloning without file headers gives each output its own copy of the original
                // message.
                if (linfo_orig != null)
                    linfo     = As2Connector.CloneWithoutFileHeaders(linfo_orig);
                else
                    linfo     = new MimeMessage3(MimeMessage3.GenerateMessageId(portObj_src != null ? ((Port2)portObj_src).GetPortId() : ""));
                // The first output keeps the original id and later ones add a letter from
                // sc_count: for id M1, the outputs are M1, M1_A, M1_B.
                if (linfo_orig != null && sc_count > 0 )
                    linfo.SetMessageId(  String.Format( linfo_orig.GetMessageId() + "_{0}", (char)(0x41 + (sc_count - 1))) );
                sc_count ++;
                error.WriteEntry("The new message id is: " + linfo.GetMessageId());
                SaveScriptOutput(linfo as MimeMessage3,item);
            }
        }
	}
}
