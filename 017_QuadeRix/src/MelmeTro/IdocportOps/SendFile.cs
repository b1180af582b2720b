/*
 * Sends the IDoc files waiting in a port's send folder to an SAP system and pushes one result item
 * per file handled. Exec loads the port's connection and server profile from the data path, sets
 * the base-class fields, and hands over to the base class's Start; Execute is the override that
 * does the transfer. Execute lists the ready files and opens one session client for the whole
 * batch. For each file it takes a marker, parses the body through the shared idocSender, sends it,
 * then records status, logs and outputs. idocSender calls back the event methods at the end;
 * OnCode stores error text that ParseIDocFile and SendIDocFile check after their calls, and
 * per-file failures are collected in messageId and reported together after the loop.
 */
using System;

using MelmeTro;
using QuadeRix;





namespace MelmeTro.IdocportOps
{
	/// <summary>
	/// Send a file to a target SAP Server for processing
	/// </summary>
	public class SendFile : QuadeRix.TransferTaskBase, RSBOperation, QuadeRix.IPublicMetricsEvents {
		/// <summary>
		/// Created anew in OpenSAPConnection on each Execute run and shared by the parse, send and
		/// close helpers; it stays null until then.
		/// </summary>
		private QuadeRix.RemoteSessionClient idocSender = null;
		/// <summary>
		/// The file currently handled in Execute's loop; ParseIDocFile reads its body, and OnNotice
		/// reads its file name.
		/// </summary>
		private QuadeRix.MimeMessage3 dataFile = null;
		/// <summary>
		/// Error text set by OnCode; ParseIDocFile resets it to null before each parse, and a
		/// non-empty value makes ParseIDocFile or SendIDocFile throw after the client call returns.
		/// </summary>
		private string parseFailureText = null;



		/// <summary>
		/// Passes 1 to the base constructor and sets the base's logPath to this operation's name.
		/// </summary>
		public SendFile() : base(1)
		{
			logPath = "IDocSendFile";
		}


		public string Info()
		{
			return "<rsb:info desc='Send an IDoc file from the MelmeTro server to the target SAP server.'><input name=portid desc='Port ID' required=true /><input  name='file'   desc='The file name.' /><input  name='isauto' desc='Is automation.' def='false' /><output name='messageid'   desc='The message id for the transfer.' /><output name='result'      desc='The result for the transfer.' /></rsb:info>";
		}


		public void Exec(RSBContext context)
		{
			MelmeTro.PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);


			// portId, connection and serverInfo are base-class fields read later by Execute and
			// the helpers, so they are set before Start runs.
			portId = context.GetInput("portid");

			// The cast assumes the port with this id is an IDoc port; a port of another kind fails
			// with an InvalidCastException here, outside the try below.
			connection = (QuadeRix.IdocConnection)QuadeRix.Port2.GetPort(QuadeRix.DbHelper.ReadDataPath(context), portId);
			
			serverInfo = new QuadeRix.ConnectionProfile(QuadeRix.DbHelper.ReadDataPath(context));

			firstRun = false;

			try
			{
				RSBLogService logService;
				logService = (RSBLogService)context.GetService("log.service");
				logService.Log("debug", "SAPIDoc executing send operation.");

				Start(context, connection, serverInfo);
			}
			catch(RSBException ex)
			{
				// Per-file failures have already run RunAfterSend and filled messageId. When
				// messageId is empty, the failure came from elsewhere, for example the file-name
				// check. In that case the after-send step runs once here, with a newly generated
				// message id and the exception text.
				if(FileUtils.IsNullOrEmpty(messageId))
				{
					QuadeRix.As2Connector.RunAfterSend(context, (QuadeRix.Port2)connection, new QuadeRix.MimeMessage3(QuadeRix.MimeMessage3.GenerateMessageId(portId)), FileUtils.ExceptionMessage(ex));
				}

				throw ex as RSBException;
			}
		}

		protected internal override void Execute()
		{
			// Starts as the whole send folder. It is narrowed to one relative file only when a
			// name other than empty or "*" is given.
			object validFileNameFilter = ((QuadeRix.Port2)connection).GetSendFolder();
			object fileName = context.GetInput("file");
			if(!FileUtils.IsNullOrEmpty(fileName as string) && !"*".Equals(fileName as string))
			{
				// Names that could lead out of the send folder are refused before they are joined
				// to the folder path.
				if(!IsWithinSendFolder((string)fileName))
				{
					throw QuadeRix.PortRegistry.CreateError("SendFile", "Invalid file name [" + (string)fileName + "].");
				}
				validFileNameFilter = QuadeRix.FileUtils.CombineRelativePath(validFileNameFilter as string, (string)fileName);
			}

			// get file list
			object dataFileImpl = QuadeRix.As2Connector.GetFilesReadyToSend(portId, validFileNameFilter as string, connection.GetExcludedExtensions(), licensed);
			// A null or empty list skips everything, including creating the session client, and
			// pushes no output items.
			if( (QuadeRix.TypedList<QuadeRix.MimeMessage3>)dataFileImpl != null && (((QuadeRix.TypedList<QuadeRix.MimeMessage3>)dataFileImpl).CountItems() > 0) )
			{
				WriteLogFile("Starting to send IDOC file(s).");

				// login
				OpenSAPConnection();

				try
				{
					// Each file not skipped by the automation checks pushes exactly one item. Its
					// result is "sending" if the marker could not be taken, 2 if the send
					// succeeded, or 3 if it failed; files skipped by the automation checks push
					// nothing.
					for(int f = 0; f < (dataFileImpl as QuadeRix.TypedList<QuadeRix.MimeMessage3>).CountItems(); f++)
					{
						// 0 is only the starting value; the try below always leaves 2 (sent) or 3
						// (failed) before the finally reads it.
						int tran_result = 0;
						object err_msg = "";

						this.dataFile = ((QuadeRix.TypedList<QuadeRix.MimeMessage3>)dataFileImpl).PeekAt(f);
						object dataFileName = this.dataFile.GetMessageId();

						// skip files still within the safe interval
						if(isAutomated && (!QuadeRix.As2Connector.IsTimedOut(this.dataFile.GetSourcePath(), connection.GetSafeInterval())))
							continue;

						// skip files not due for another attempt
						if(isAutomated && (!QuadeRix.As2Connector.ShouldRetryDelivery(this.dataFile, connection.GetAutomationMaxAttempts(), connection.GetAutomationRetryInterval() * 60, 1)))
							continue;

						// Take the "sending" marker and skip if someone else holds it
						object clstr_sendMarker = QuadeRix.FileLockHelper.ReadLockedFile(context, connection.GetLockFolder(), dataFileName as string);
						// The value read back serves as the marker handle. An empty value is
						// treated as the marker being held by another run, so the file is reported
						// as "sending" and skipped without changing its status.
						if (FileUtils.IsNullOrEmpty((string)clstr_sendMarker))
						{
							WriteLogFile("[" + (string)dataFileName + "] is sending already, so skip.");
							context.SetOutput("result", "sending");
							context.PushItem();
							continue;
						}

						// A failure in the before-send, parse or send steps is confined to this
						// file. It is logged and appended to messageId, and the loop goes on with
						// the next file.
						try
						{
							WriteLogFile(QuadeRix.As2Connector.ExecuteBeforeSend(context, (QuadeRix.Port2)connection, this.dataFile));

							// Parse the file
							ParseIDocFile();

							WriteLogFile("IDoc is parsed. Ready to send.");

							// sendFile
							SendIDocFile();

							WriteLogFile("IDoc is sent.");

							tran_result = 2;
						}
						catch (Exception e)
						{
							tran_result = 3;

							err_msg = FileUtils.ExceptionMessage(e as System.Exception);

							WriteLogFile((string)err_msg);

							// messageId grows by one block per failed file. For example, two
							// failures give two "Error sending file" lines, each followed by a
							// tab-indented message line. After the loop, a non-empty messageId
							// turns into one error.
							messageId = string.Concat(new string[6] {(string)messageId, "Error sending file ", this.dataFile.GetSourcePath(), "\r\n\t", (string)err_msg, "\r\n"});
						}
						finally
						{
							// Always non-empty at this point, since files with an empty marker
							// were skipped above. The marker is released before the status and
							// logging steps.
							if(!FileUtils.IsNullOrEmpty((string)clstr_sendMarker))
							{
								// Kill the "sending" marker for this file
								FileLockHelper.ReleaseLock(context, (string)clstr_sendMarker);
							}

							// The status update, transfer log and after-send step run for both
							// outcomes, and tran_result tells them which outcome it was.
							As2Connector.ApplySendStatus(connection, this.dataFile, tran_result, null);

							LogFileTransfer(((QuadeRix.Port2)connection).GetSentSubfolder(), this.dataFile, dataFileName as string, tran_result);
	
							WriteLogFile(As2Connector.RunAfterSend(context, (QuadeRix.Port2)connection, this.dataFile, (string)err_msg));

							// result carries the numeric outcome as a string, "2" or "3".
							context.SetOutput("result", QuadeRix.FileUtils.IntToString(tran_result));
							context.SetOutput("messageid", this.dataFile.GetMessageId());
							context.PushItem();
						}
					}
				}
				catch (Exception ex)
				{
					// Reached when something outside the per-file try fails, such as a step in the
					// per-file finally. In automated mode with e-mail notification on, the
					// administrator is told before the failure is rethrown as a port error, and
					// the finally below still closes the connection.
					WriteLogFile(FileUtils.ExceptionMessage(ex));
					if(isAutomated && serverInfo.NotifyByEmail())
					{
						As2Connector.NotifyAdministrator(context, serverInfo, "SAPIDoc Automation Failure: send Failure.", "An attempt to send files to [" + ((QuadeRix.Port2)connection).GetPortId() + "] failed: \r\n" + FileUtils.ExceptionMessage(ex));
					}
					throw QuadeRix.PortRegistry.CreateError("SendFile", "Error sending to [" + ((QuadeRix.Port2)connection).GetPortId() + "]: " + FileUtils.ExceptionMessage(ex));
				}
				finally
				{
					// logout
					CloseSAPConnection();
				}

				// Runs only when the loop ended without an outer failure. Any collected per-file
				// error text turns the whole call into a failure, with a notice to the
				// administrator first in automated mode.
				if(!FileUtils.IsNullOrEmpty(this.messageId))
				{
					if(isAutomated && serverInfo.NotifyByEmail())
					{
						As2Connector.NotifyAdministrator(context, serverInfo, "SAPIDoc Automation Failure: send Failure." , "An attempt to send files to [" + ((QuadeRix.Port2)connection).GetPortId() + "] failed: \r\n" + this.messageId);
					}
					throw  QuadeRix.PortRegistry.CreateError("SendFile", "One or more files could not be sent to [" + ((QuadeRix.Port2)connection).GetPortId() + "]!\r\n\t" + this.messageId);
				}

				WriteLogFile("Finished send IDOC file(s).");				
			}

		}

		/// <summary>
		/// Accepts only relative names: a leading slash or backslash, or any colon, is refused. So
		/// is any path part of two or more characters made only of dots and spaces, such as ".." or
		/// ". .". A single "." and the empty parts from doubled separators pass, so "a//./b"
		/// returns true while "a/../b" returns false.
		/// </summary>
		private static bool IsWithinSendFolder(string name)
		{
			if(name.StartsWith("/") || name.StartsWith("\\") || name.IndexOf(':') >= 0)
				return false;
			foreach(string part in name.Split('/', '\\'))
			{
				if(part.Length > 1 && part.Trim(' ', '.').Length == 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Builds a new session client with this object as its event handler and copies the port's
		/// settings into it, logging each one. The Logon call happens later, in
		/// TransferTransactionToSAP.
		/// </summary>
		private void OpenSAPConnection()
		{
			this.idocSender = new QuadeRix.RemoteSessionClient(this);
			this.idocSender.SetLogLevel(2);
			// Load() returning true selects execution mode 1, logged as synchronous; false selects
			// mode 0, logged as asynchronous.
			if ( this.connection.Load())
			{
				this.idocSender.SetExecutionModeValue(1);
				WriteLogFile("Transfer Mode: Synchronous");
			}
			else
			{
				this.idocSender.SetExecutionModeValue(0);
				WriteLogFile("Transfer Mode: Asynchronous");
			}
			if(this.connection.IsLogDebug())
			{
				this.idocSender.Config("LogPerformanceData=True");
				this.idocSender.Config("LogRawData=True");
			}
			WriteLogFile("Setup IDoc Reader Connection:");
			this.idocSender.SetClient(this.connection.GetClient());
			WriteLogFile("\tClient: " + this.connection.GetClient());
			this.idocSender.SetProtocolByName(this.connection.GetConnectionType());
			WriteLogFile("\tConnectionType: " + this.connection.GetConnectionType());
			// Only the SOAP connection type gets a URL, taken from DataDirectory.
			if (string.Equals(this.connection.GetConnectionType(), "SOAP", StringComparison.OrdinalIgnoreCase))
			{
				this.idocSender.SetSoapUrl(this.connection.DataDirectory());
				WriteLogFile("\tSoapURL: " + this.connection.DataDirectory());
			}
			this.idocSender.SetUser(this.connection.GetUser());
			WriteLogFile("\tUser: " + this.connection.GetUser());
			this.idocSender.SetDestination(this.connection.GetDestination());
			WriteLogFile("\tDestination: " + this.connection.GetDestination());
			this.idocSender.SetGatewayHost(this.connection.GetGatewayHost());
			WriteLogFile("\tGatewayHost: " + this.connection.GetGatewayHost());
			this.idocSender.SetGatewayService(this.connection.GetGatewayService());
			WriteLogFile("\tGatewayService: " + this.connection.GetGatewayService());
			this.idocSender.SetHost(this.connection.GetSentFolder());
			WriteLogFile("\tHost: " + this.connection.GetSentFolder());
			this.idocSender.SetLanguage(this.connection.GetLanguage());
			WriteLogFile("\tLanguage: " + this.connection.GetLanguage());
			this.idocSender.SetSapPassword(this.connection.GetPortType());
			WriteLogFile("\tPassword length: " + this.connection.GetPortType().Length);
			this.idocSender.SetSystemNumber(this.connection.GetPortId());
			WriteLogFile("\tSystemNumber: " + this.connection.GetPortId());
			// The load-balancing values are passed as Config strings only when a message server is
			// set; Group and SystemID are then passed even if they are empty.
			if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetMessageServer()))
			{
				WriteLogFile("\tLoad balaning:");
				this.idocSender.Config("MessageServer=" + this.connection.GetMessageServer());
				WriteLogFile("\t\tMessageServer: " + this.connection.GetMessageServer());
				this.idocSender.Config("Group=" + this.connection.GetGroup());
				WriteLogFile("\t\tGroup: " + this.connection.GetGroup());
				this.idocSender.Config("SystemID=" + this.connection.GetSystemId());
				WriteLogFile("\t\tSystemID: " + this.connection.GetSystemId());
			}
			// The SNC values are likewise passed only when SNC mode is on, each as a "Name=value"
			// Config string.
			if (this.connection.IsSncMode())
			{
				WriteLogFile("\tSNC:");
				this.idocSender.Config("SncMode=" + this.connection.IsSncMode());
				WriteLogFile("\t\tSncMode: " + this.connection.IsSncMode());
				this.idocSender.Config("SncName=" + this.connection.GetSncName());
				WriteLogFile("\t\tSncName: " + this.connection.GetSncName());
				this.idocSender.Config("SncPartnerName=" + this.connection.GetSncPartnerName());
				WriteLogFile("\t\tSncPartnerName: " + this.connection.GetSncPartnerName());
				this.idocSender.Config("SncQop=" + this.connection.GetSncQop());
				WriteLogFile("\t\tSncQop: " + this.connection.GetSncQop());
				this.idocSender.Config("SncLibPath=" + this.connection.GetSncLibPath());
				WriteLogFile("\t\tSncLibPath: " + this.connection.GetSncLibPath());
			}
		}


		/// <summary>
		/// Feeds the current file's body to idocSender, and the Close call runs the parse. Errors
		/// reported through OnCode during these calls are only recorded, so parseFailureText is
		/// checked afterwards and turned into a BusException.
		/// </summary>
		private void ParseIDocFile()
		{
			System.IO.Stream idocContent = (System.IO.Stream)this.dataFile.GetBodyStream();
			
			try
			{
				this.parseFailureText = null;
			
				// Set input for IDoc reader
				this.idocSender.LoadStream((System.IO.Stream)idocContent);

				WriteLogFile("Starting parse IDoc.");

				// Execute the IDoc parsing
				this.idocSender.Close();

				// Release the input
				this.idocSender.LoadStream(null);

				if(!QuadeRix.FileUtils.IsNullOrEmpty(this.parseFailureText))
				{
					throw new BusException(this.parseFailureText);
				}
			}
			finally
			{
				// The body stream is closed whether or not the parse succeeded.
				idocContent.Close();

				WriteLogFile("Finished parsing.");
			}
		}

		/// <summary>
		/// Adjusts control-record values on the parsed document, then calls
		/// TransferTransactionToSAP and Dispose2. Error text set by OnCode during these calls is
		/// rethrown as a BusException.
		/// </summary>
		private void SendIDocFile()
		{
			try
			{
				// Any value other than "2" is replaced with "2", which the log line names the
				// inbound direction.
				if ( !"2".Equals(this.idocSender.GetDatabaseName()))
				{
					WriteLogFile("Change Direction(DIRECT) to Inbound(2).");
					this.idocSender.SetDatabaseName("2");
				}

				// A document number carried in by the file is cleared before sending.
				if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.idocSender.GetDomain()))
				{
					WriteLogFile("The doc number(DOCNUM: " + this.idocSender.GetDomain() + ") is not empty.");
					this.idocSender.SetDomain("");
				}

				// With overwrite on, each sender or receiver value from the port replaces the
				// file's value only when the port value is non-empty. An empty port setting leaves
				// the file's value as it was.
				if ( this.connection.IsOverwriteControlRecord())
				{
					WriteLogFile("Overwrite Receiver Information");
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetSapRelease()))
					{
						this.idocSender.SetCertificateName(this.connection.GetSapRelease());
						WriteLogFile("\tDOCREL: " + this.idocSender.GetCertificateName());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetTestFlag()))
					{
						this.idocSender.SetTest(this.connection.GetTestFlag());
						WriteLogFile("\tTEST: " + this.idocSender.GetTest());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetSenderPort()))
					{
						this.idocSender.SetSenderPort(this.connection.GetSenderPort());
						WriteLogFile("\tSNDPOR: " + this.idocSender.GetSenderPort());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetSenderPartnerType()))
					{
						this.idocSender.SetSenderPartnerType(this.connection.GetSenderPartnerType());
						WriteLogFile("\tSNDPRT: " + this.idocSender.GetSenderPartnerType());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetSenderPartnerFunction()))
					{
						this.idocSender.SetSenderPartnerFunction(this.connection.GetSenderPartnerFunction());
						WriteLogFile("\tSNDPFC: " + this.idocSender.GetSenderPartnerFunction());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetSenderPartnerNumber()))
					{
						this.idocSender.SetSenderPartnerNumber(this.connection.GetSenderPartnerNumber());
						WriteLogFile("\tSNDPRN: " + this.idocSender.GetSenderPartnerNumber());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetSenderAddress()))
					{
						this.idocSender.SetSenderAddress(this.connection.GetSenderAddress());
						WriteLogFile("\tSNDSAD: " + this.idocSender.GetSenderAddress());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetSenderLogicalAddress()))
					{
						this.idocSender.SetSenderLogicalAddress(this.connection.GetSenderLogicalAddress());
						WriteLogFile("\tSNDLAD: " + this.idocSender.GetSenderLogicalAddress());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetReceiverPort()))
					{
						this.idocSender.SetReceiverPort(this.connection.GetReceiverPort());
						WriteLogFile("\tRCVPOR: " + this.idocSender.GetReceiverPort());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetReceiverPartnerType()))
					{
						this.idocSender.SetReceiverPartnerType(this.connection.GetReceiverPartnerType());
						WriteLogFile("\tRCVPRT: " + this.idocSender.GetReceiverPartnerType());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetReceiverPartnerFunction()))
					{
						this.idocSender.SetReceiverPartnerFunction(this.connection.GetReceiverPartnerFunction());
						WriteLogFile("\tRCVPFC: " + this.idocSender.GetReceiverPartnerFunction());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetReceiverPartnerNumber()))
					{
						this.idocSender.SetReceiverPartnerNumber(this.connection.GetReceiverPartnerNumber());
						WriteLogFile("\tRCVPRN: " + this.idocSender.GetReceiverPartnerNumber());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetReceiverAddress()))
					{
						this.idocSender.SetReceiverAddress(this.connection.GetReceiverAddress());
						WriteLogFile("\tRCVSAD: " + this.idocSender.GetReceiverAddress());
					}
					if ( !QuadeRix.FileUtils.IsNullOrEmpty(this.connection.GetReceiverLogicalAddress()))
					{
						this.idocSender.SetReceiverLogicalAddress(this.connection.GetReceiverLogicalAddress());
						WriteLogFile("\tRCVLAD: " + this.idocSender.GetReceiverLogicalAddress());
					}
					// Stamps one current time: the first value is formatted "yyyyMMdd", and the
					// other two use FormatWith with an empty format.
					if ( this.connection.ShouldUseSystemDateTime())
					{
						object time = FlexibleDateTime.Create();
						this.idocSender.SetPassword(((FlexibleDateTime)time).FormatWith("yyyyMMdd"));
						this.idocSender.SetServerHost(((FlexibleDateTime)time).FormatWith(""));
						this.idocSender.SetSerial(((FlexibleDateTime)time).FormatWith(""));
						WriteLogFile("\tCREDAT: " + this.idocSender.GetPassword());
						WriteLogFile("\tCRETIM: " + this.idocSender.GetServerHost());
						WriteLogFile("\tSERIAL: " + this.idocSender.GetSerial());
					}
				}

				WriteLogFile("Starting send IDoc to SAP.");				
				// Logs on only when not yet connected, so one logon serves every file in the
				// batch.
				this.TransferTransactionToSAP();
				this.idocSender.Dispose2();
				WriteLogFile("IDoc doc number is : " + this.idocSender.GetDomain() + ".");

				if(!QuadeRix.FileUtils.IsNullOrEmpty(this.parseFailureText))
				{
					throw new BusException(this.parseFailureText);
				}
			}
			finally
			{
				WriteLogFile("Finished sending.");
			}
		}


		/// <summary>
		/// Called from Execute's finally. It does nothing when no logon took place, for example
		/// when every file was skipped or failed before sending.
		/// </summary>
		private void CloseSAPConnection()
		{
			if ( this.idocSender.IsConnected())
			{
				WriteLogFile("Closing connection.");
				this.idocSender.Flush();
				WriteLogFile("Connection is closed.");
			}
		}


		/// <summary>
		/// Logs on only when idocSender is not connected. It is called before each send and when a
		/// schema must be fetched from SAP, so repeat calls skip the logon.
		/// </summary>
		private void TransferTransactionToSAP()
		{
			if ( !this.idocSender.IsConnected())
			{
				WriteLogFile("Prepare to connect SAP.");
				this.idocSender.Logon();
				WriteLogFile("Connected to SAP successfully.");
			}
		}


		
		/// <summary>
		/// Callback from idocSender. It takes the document type from the client, or else from the
		/// current file, and gets a schema for it. Per its log lines, the schema is imported from
		/// an .xsd file in the port's sent subfolder when one exists; otherwise it is imported from
		/// SAP, logging on if needed, and exported to that file. Any failure here is only logged,
		/// so it does not stop the operation.
		/// </summary>
		public void OnNotice(string idocTypes)
		{
			LogControlRecord(this.idocSender);

			try{
				object idoctype = this.idocSender.GetProxyUser();
				if(QuadeRix.FileUtils.IsNullOrEmpty(idoctype as string))
				{
					idoctype = QuadeRix.FileUtils.ReadIDocType(context, dataFile.GetFileName());
				}
				WriteLogFile("IDoc doc type is : " + idoctype as string + ".");

				if (!QuadeRix.FileUtils.IsNullOrEmpty(idoctype as string))
				{
					// The schema path is the sent subfolder joined with the type name plus ".xsd".
					object schemaFileName = QuadeRix.FileUtils.CombineRelativePath(this.connection.GetSentSubfolder(), (string)idoctype + ".xsd");
					WriteLogFile("Try load schema from file: " + (string)schemaFileName + ".");

					if(QuadeRix.FileUtils.FileExists((string)schemaFileName))
					{
						// Import schema from file.
						WriteLogFile("Importing schema from file.");
						this.idocSender.RemoveItem(schemaFileName as string);
					}
					else
					{
						// Import schema from SAP.
						WriteLogFile("Schema file is not exist. Try import from SAP.");
						this.TransferTransactionToSAP();
						this.idocSender.SetPair(idoctype as string, this.idocSender.GetUserName());
						WriteLogFile("Import schema from SAP successfully.  Export schema to file.");
						this.idocSender.SetCommand((string)schemaFileName);
						WriteLogFile("Export schema to file successfully.");
					}

					WriteLogFile("Schema file is imported successfully.");
				}
			}
			catch(System.Exception ex){
				WriteLogFile("Error: fireControlRecord, " + FileUtils.ExceptionMessage(ex as System.Exception));
			}
		}


		/// <summary>
		/// This and the segment, field, certificate and status callbacks below only write debug log
		/// lines.
		/// </summary>
		public void OnEvent(string seg_name, string seg_num)
		{
			Debug("IDocReader Start Segment: " + seg_name);
		}


		/// <summary>
		/// Keeps only the latest error. For example, (12, "bad segment") gives "IDocReader Error:
		/// (12) bad segment", which ParseIDocFile or SendIDocFile then throws.
		/// </summary>
		public void OnCode(int error_no, string error_string)
		{
			parseFailureText = string.Concat(new object[4] {"IDocReader Error: (", error_no, ") ", error_string});
		}


		public void OnPair(string field_name, string field_value)
		{
			Debug("IDocReader Segment Field: name=" + field_name + ", value=" + field_value);
		}


		public void OnInfo(string end_segnum)
		{
			Debug("IDocReader End Segment: " + end_segnum);
		}


		public void OnBlob(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			Debug(string.Concat(new string[6] {"IDocReader SSLServerAuthentication: certSubject=", certSubject, ", certIssuer", certIssuer, ", status", status}));
		}


		public void OnCancel(string statusMessage)
		{
			Debug("IDocReader SSLStatus: " + statusMessage);
		}

		public void OnEnd(string statusMessage)
		{
			Debug("IDocReader Status: " + statusMessage);
		}

	}
}
