/*
 * Receives files for one script port by running the port's translation script and storing each
 * item it returns as a received message. Exec reads the port and its settings, may skip the run in
 * automated mode, then calls the script through the context and hands every result to
 * SaveReceivedFile. The instance fields carry state between the two methods: logfile is set in
 * Exec before SaveReceivedFile reads it, fullLog gathers per-file errors, and ise collects the
 * paths where the run's log is copied once the loop ends. In automated mode the last receive
 * timestamp is saved whether or not the run succeeded.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using MelmeTro;
using MelmeTro.RnifportOps;

namespace MelmeTro.ScriptportOps
{
  public class ReceiveFile : RSBOperation  
  {    
    public string Info()
    {      
      return  @"<rsb:info desc='Call script.'><input name=portid desc='The port id.' /><input name=isauto desc='Is automation.' /></rsb:info>";
    }

    // **************************************
    // Execute
    // **************************************  
    public void Exec(RSBContext context)
    {
			PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
			QuadeRix.Port2 portConfig = (QuadeRix.ScriptPort)QuadeRix.Port2.GetPort(QuadeRix.DbHelper.ReadDataPath(context), context.GetInput("portid"));
			QuadeRix.ConnectionProfile sendReceiveHistory = new QuadeRix.ConnectionProfile(QuadeRix.DbHelper.ReadDataPath(context));
			// A false default is passed, so the interval check and the timestamp update below
			// happen only for automated calls.
			bool isauto = QuadeRix.FileUtils.ParseBool(context.GetInput("isauto"), false);
			
      if (isauto)
      {
				// Through the ScriptPort cast, GetPortType returns the stored last receive
				// timestamp, or the value built from 0 when none is stored, and GetPortId returns
				// the receive interval, which is handed to SetHour.
				var lastReceivedTimestamp = ((QuadeRix.ScriptPort)portConfig).GetPortType();
				lastReceivedTimestamp.SetHour(((QuadeRix.ScriptPort)portConfig).GetPortId());
				// When the adjusted timestamp still compares later than now, the method returns
				// before the try, so the finally block that saves the timestamp is not reached.
				if (lastReceivedTimestamp.CompareValue(QuadeRix.FlexibleDateTime.Create()) > 0)
				{
					var log = (RSBLogService)context.GetService("log.service");
					log.Log("debug", $"Script Port: [{portConfig.GetPortId()}] Skip download.");
					return;
				}
      }

			try
			{
				string scriptPath = ((QuadeRix.ScriptPort)portConfig).GetScriptPath();
				
				// SaveReceivedFile reuses logfile to name each message's log, so it must be set
				// here before the results are processed.
				logfile = QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>(QuadeRix.FlexibleDateTime.Create().FormatWith(""), "-received", 13, 42);
				string workingDir = QuadeRix.FileUtils.CombineRelativePath(((QuadeRix.ScriptPort)portConfig).GetReceivedSubfolder(), logfile);

				// The run's log is written under the received subfolder with this name plus .log,
				// and is copied out in the finally block.
				string logPath = QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>(workingDir, ".log", 451, 484);
				var log2 = new QuadeRix.FileLogger("Script", logPath);
        
				try 
				{
					// A missing or empty script path is thrown inside this try so it is logged,
					// reported and rethrown like any other failure.
					if (QuadeRix.FileUtils.IsNullOrEmpty(scriptPath) || !QuadeRix.FileUtils.FileExists(scriptPath))
					{
						throw new RSBException("ReceiveFile", "Script not found.");
					}

					log2.WriteEntry("Start to translate");
  				
					// The script receives the port id and empty message, path and name attributes;
					// each item it returns becomes one received file.
					RSBItem input = context.CreateItem() as RSBItem;
					input.SetAttr("PortId", portConfig.GetPortId());
					input.SetAttr("MessageId", "");
					input.SetAttr("FilePath", "");
					input.SetAttr("FileName", "");
  
					var results = context.GetFeed(scriptPath, input);
  				
					if ((results != null) && (results.Length > 0))
					{
						foreach (var r in results)
						{
							SaveReceivedFile(context, (QuadeRix.ScriptPort)portConfig, r, log2);
						}
    
						// SaveReceivedFile records per-file errors in fullLog instead of throwing,
						// so once every result has been stored any collected error is raised here
						// and handled by the catch below.
						if (!QuadeRix.FileUtils.IsNullOrEmpty(fullLog))
						{
							throw new QuadeRix.BusException(fullLog);
						}
					}  
				}
				catch (Exception ex)
				{
					// Every failure leaves as an RSBException; in automated mode the administrator
					// is e-mailed first when the connection profile asks for notification.
					fullLog = QuadeRix.FileUtils.ExceptionMessage(ex);
					log2.WriteEntry(fullLog);
					if (isauto && sendReceiveHistory.NotifyByEmail())
					{
						QuadeRix.As2Connector.NotifyAdministrator(context, sendReceiveHistory, "Script Automation Failure: Receive Failure.", $"An attempt to receive files from [{portConfig.GetPortId()}] failed: \r\n{fullLog}");
					}
					throw new RSBException(nameof(ReceiveFile), QuadeRix.FileUtils.ExceptionMessage(ex), ex);
				}
				finally
				{
					// The logger is closed before copying so the file at logPath holds every entry
					// of this run.
					log2.Close();

					// Save the log content to the file system as log file.
					try
					{
						if (QuadeRix.FileUtils.FileExists(logPath))
						{
							// Each path in ise was added by one SaveReceivedFile call, so with
							// three results the same run log is copied three times, into each
							// message folder as .log or .err, overwriting existing files.
							for (int i = 0; i < ise.CountItems(); i++)
							{
								QuadeRix.FileUtils.CopyFile(logPath, ise.PeekAt(i), true);
							}
						}
					}
					catch (Exception ex)
					{
						throw new QuadeRix.BusException($"Exception happens during delete log: {logfile}");
					}
    
					// The run log is removed only when at least one copy target exists; with no
					// results it stays where it was written.
					if (ise.CountItems() > 0 && QuadeRix.FileUtils.FileExists(logPath))
					{
						QuadeRix.FileUtils.DeleteDirectory(logPath);
					}
				}
			}
			finally
			{
				// Runs after success and failure alike, so a failing script still moves the last
				// receive timestamp to now; a save error is only logged and does not replace the
				// exception already in flight.
				if (isauto)
				{
					try
					{
						((QuadeRix.ScriptPort)portConfig).SetLastReceiveTimestamp(QuadeRix.FlexibleDateTime.Create());
						((QuadeRix.PortBase2)portConfig).Save();
					}
					catch (Exception ex)
					{
						var log = (RSBLogService)context.GetService("log.service");
						if (log != null)
						{
							log.LogError("Unable to save LastDownloadTimestamp: " + ex);
						}
					}
				}
			}
    }
  
		/// <summary>
		/// Stores one script result as a received message with its own generated message id and
		/// folder under the received subfolder. Errors reading the result are caught, logged and
		/// appended to fullLog, and the finally block always applies the status, runs the
		/// after-receive step and writes a transaction row, so a bad result still appears with
		/// status "Receive Error".
		/// </summary>
		private void SaveReceivedFile(RSBContext context, QuadeRix.ScriptPort portConfig, RSBItem result, QuadeRix.FileLogger log)
    {
			var receiveMessage = new QuadeRix.MimeMessage3(QuadeRix.MimeMessage3.GenerateMessageId(((QuadeRix.Port2)portConfig).GetPortId()));
			var workingDir = QuadeRix.FileUtils.CombineRelativePath(portConfig.GetReceivedSubfolder(), receiveMessage.GetMessageId());
			string failure = null;
			try
			{
				// A result without a filename attribute is named after its message id, and missing
				// data gives an empty body.
				receiveMessage.SetFileName(QuadeRix.FileUtils.DefaultIfEmpty(result.GetAttr("filename"), receiveMessage.GetMessageId()));
				receiveMessage.SetBodyBytes(QuadeRix.FileUtils.GetUtf8Bytes(QuadeRix.FileUtils.DefaultIfEmpty(result.GetAttr("data"), "")));
				log.WriteEntry($"Output File: {receiveMessage.GetFileName()}");
				log.WriteEntry($"Output Length: {receiveMessage.GetDataLength()}");
			}
			catch (Exception e)
			{
				failure = QuadeRix.FileUtils.ExceptionMessage(e);
				log.WriteEntry(failure);
				fullLog = $"{fullLog}Error receiving file {receiveMessage.GetFileName()}\t{failure}\r\n";
			}
			
			finally
			{
				QuadeRix.FileUtils.EnsureDirectory(workingDir);
				// Status 2 is passed when the result was read and 1 when reading it failed.
				QuadeRix.As2Connector.ApplyReceiveStatus(((QuadeRix.Port2)portConfig), receiveMessage, (failure == null) ? 2 : 1, workingDir);
				log.WriteEntry(QuadeRix.As2Connector.RunAfterReceive(context, portConfig, receiveMessage, failure));

				// Save the transaction log to the database.
				try
				{
					RSBItem transaction = context.CreateItem() as RSBItem;
					transaction.SetAttr("portid", ((QuadeRix.Port2)portConfig).GetPortId());
					transaction.SetAttr("messageId", receiveMessage.GetMessageId());
					transaction.SetAttr("direction", "Receive");
					transaction.SetAttr("filename", receiveMessage.GetFileName());
					transaction.SetAttr("filepath", receiveMessage.GetSourcePath());
					transaction.SetAttr("filesize", $"{receiveMessage.GetDataLength()}");
					transaction.SetAttr("timestamp", $"{QuadeRix.FlexibleDateTime.Create().FormatWith("s")}");
					transaction.SetAttr("status", (failure == null) ? "Received" : "Receive Error");
					context.GetFeed(new MelmeTro.PortOps.SetTransactionLogs(), transaction);

					// Remember where the receive log is to be saved on the file system.
					QuadeRix.SessionHandler.CollectState<ArrayList, object>(ise, QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>(QuadeRix.FileUtils.CombineRelativePath(workingDir, logfile), failure == null ? ".log" : ".err", 542, 569), 889, 796);
				}
				catch (Exception ex)
				{
					var logFile = (RSBLogService)context.GetService("log.service");
					if (logFile != null)
					{
						logFile.LogError(ex);
					}
				}
      }
    }
  
		/// <summary>
		/// Collects one error line per failed result during Exec, which raises it as a single error
		/// after all results are saved.
		/// </summary>
		private string fullLog = "";
		private string logfile = null;
		/// <summary>
		/// Copy targets for the run log, one per saved result.
		/// </summary>
		private QuadeRix.TypedList<string> ise = new QuadeRix.TypedList<string>();
  }
}
