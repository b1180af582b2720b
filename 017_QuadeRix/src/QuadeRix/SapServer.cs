/*
 * Runs a listening SAP server connection for one port and stores each IDoc it receives as a
 * message. Execute configures a ConnectionProxy2 from the port's IdocConnection settings,
 * registers a program id on a gateway and enables it; ValidateConnection later compares the
 * current port settings with the values captured there. The proxy's callbacks drive one cycle per
 * IDoc: OnStop resets state, OnOpen and OnClose append text to a shared buffer, and OnStart or an
 * in-IDoc OnCodeReceived hands the buffer to doProcessDoc. The retries field carries the outcome:
 * 0 while collecting, 2 on success, 1 on failure. Only a successful IDoc in XML mode is translated
 * with IDocTranslator.
 */
namespace QuadeRix
{
 
using System;
using MelmeTro;
using MelmeTro.PortOps;

public class SapServer : TransferTaskBase, IConnectionEvents { 
	private IDocTranslator _idocTranslator;
	/// <summary>
	/// These four values are captured by Execute and compared by ValidateConnection against the
	/// port's current settings.
	/// </summary>
	private string _connectionType;
	private string _programId;
	private string _gatewayHost;
	private string _gatewayService;
	/// <summary>
	/// True from OnStop until doProcessDoc finishes. It decides whether an error event fails the
	/// current IDoc or is only traced.
	/// </summary>
	private bool _inIdoc;
	/// <summary>
	/// Collects each received text followed by FileUtils.ValueSeparator. It is emptied at the start
	/// of every IDoc and written out as UTF-8 by doProcessDoc.
	/// </summary>
	private TextBuilder _idocBuffer;
	/// <summary>
	/// Set by OnOpen to the proxy user and the domain joined by a hyphen. doProcessDoc uses it as
	/// the stored file's base name.
	/// </summary>
	private String _idocType;
	
	public SapServer(String PortId):base(2)
	{
		fileHandler = null;
		_idocTranslator = null;
		retries = 0;
		_inIdoc = false;
		// The buffer is created once, with 1048576 as its size argument, and reused for every
		// IDoc.
		_idocBuffer = new TextBuilder(1048576);
		_idocType = "";
		_connectionType = null;
		_programId = null;
		_gatewayHost = null;
		_gatewayService = null;
		portId = PortId;
	}

	public String GetDescription()	{
		return "<rsb:info desc='Starts listening for incoming OFTP requests.'><input name='PortId'  desc='The Port Id.' /></rsb:info>";
	}

	/// <summary>
	/// Takes the port id from the portid input, falling back to the constructor value. It then
	/// loads that port and the profile and passes both to Start.
	/// </summary>
	public void Configure(RSBContext ctxt)	{
		GetLicenseInfo.RunWithEmptyBuffers(ctxt);
		portId = FileUtils.DefaultIfEmpty(ctxt.GetInput("portid"), portId);
		connection = (IdocConnection)Port2.GetPort(DbHelper.ReadDataPath(ctxt), portId);
		serverInfo = new ConnectionProfile(DbHelper.ReadDataPath(ctxt));
		firstRun = false;
		Start(ctxt, connection, serverInfo);
	}
	
	/// <summary>
	/// Returns true only when the handler exists and is ready and the port's stored connection
	/// type, program id and effective gateway host and service still equal those Execute
	/// registered. Any exception while reading the port yields false. String == compares by value.
	/// </summary>
	public bool ValidateConnection(RSBContext ctxt)	{
		if (connection != null && fileHandler != null && fileHandler.IsReady())	{
			try	{
				IdocConnection info = (IdocConnection)Port2.GetPort(DbHelper.ReadDataPath(ctxt), ctxt.GetInput("portid"));
				if ( (info.GetConnectionType() == _connectionType) && (info.GetProgramId() == _programId) ) {
					String gatewayHost = info.GetGatewayHost();
					String gatewayService = info.GetGatewayService();
					// Uses the same fallback as Execute when either gateway value is missing. The
					// host comes from the sent folder, and the service is sapgw plus TailOfString
					// of "00" + system number at its length minus 2; for system number 5 that is
					// TailOfString("005", 1).
					if (FileUtils.IsNullOrEmpty(gatewayHost) || FileUtils.IsNullOrEmpty(gatewayService)) {
						gatewayHost = info.GetSentFolder();
						gatewayService = "00" + info.GetPortId();
						gatewayService = "sapgw" + TextCodec.TailOfString(gatewayService, gatewayService.Length - 2);
					}
					
					return (gatewayHost == _gatewayHost)
							&& (gatewayService == _gatewayService);
				}
			}
			catch (System.Exception)	{
			}			
		}
		return false;
	}
	
	/// <summary>
	/// Disables and commits only an open session, but always drops the handler, so
	/// ValidateConnection returns false afterwards.
	/// </summary>
	public void Disconnect()	{
		if (fileHandler != null && fileHandler.IsOpen())
		{
			fileHandler.SetEnabledFlag(false);
			fileHandler.CommitSession();
		}
		fileHandler = null;
	}
	
	/// <summary>
	/// Builds a new handler and a new translator each time. The translator's diagnostics are turned
	/// off, so control records are not dumped for every IDoc.
	/// </summary>
	protected internal override void Execute()	{
		fileHandler = new ConnectionProxy2(this);  
		_idocTranslator = new IDocTranslator();
		_idocTranslator.SetDiagnostics(false);
		
		debugEnabled = false;

		_connectionType = connection.GetConnectionType();
		if (connection.IsLogDebug()) {
			fileHandler.GetSessionSetting("LogPerformanceData=True");
			fileHandler.GetSessionSetting("LogRawData=True");
		}
		// Client-connection mode is set for every server. The settings below follow
		// IDocTranslator's setup, with the port type as password and the port id as system number.
		fileHandler.GetSessionSetting("UseClientConnection=True");
		Debug("Setup SAP Server Connection:");
		fileHandler.SetSessionKey(connection.GetClient());
		Debug("\tClient: " + connection.GetClient());
		fileHandler.SetProtocolFromName(_connectionType);
		Debug("\tConnectionType: " + _connectionType);
		fileHandler.SetProtocolRegion(connection.GetUser());
		Debug("\tUser: " + connection.GetUser());
		fileHandler.SetProtocolLabel(connection.GetDestination());
		Debug("\tDestination: " + connection.GetDestination());
		
		fileHandler.SetProtocolOwner(connection.GetGatewayHost());
		Debug("\tGatewayHost: " + connection.GetGatewayHost());
		fileHandler.SetProtocolTag(connection.GetGatewayService());
		Debug("\tGatewayService: " + connection.GetGatewayService());
		fileHandler.SetProtocolLines(connection.GetSentFolder());
		Debug("\tHost: " + connection.GetSentFolder());
		
		fileHandler.SetProtocolId(connection.GetLanguage());
		Debug("\tLanguage: " + connection.GetLanguage());
		fileHandler.SetProtocolAlias(connection.GetPortType());
		Debug("\tPassword length: " + connection.GetPortType().Length);
		fileHandler.SetProtocolLevel(connection.GetPortId());
		Debug("\tSystemNumber: " + connection.GetPortId());
		
		if (! FileUtils.IsNullOrEmpty(connection.GetMessageServer()))  {   //LoadBalance
			Debug("\tLoad balaning:");
			fileHandler.GetSessionSetting("MessageServer=" + connection.GetMessageServer());
			Debug("\t\tMessageServer: " + connection.GetMessageServer());
			fileHandler.GetSessionSetting("Group=" + connection.GetGroup());
			Debug("\t\tGroup: " + connection.GetGroup());
			fileHandler.GetSessionSetting("SystemID=" + connection.GetSystemId());
			Debug("\t\tSystemID: " + connection.GetSystemId());
		}
		
		if (connection.IsSncMode()) {
			Debug("\tSNC:");
			fileHandler.GetSessionSetting("SncMode=" + connection.IsSncMode());
			Debug("\t\tSncMode: " + connection.IsSncMode());
			fileHandler.GetSessionSetting("SncName=" + connection.GetSncName());
			Debug("\t\tSncName: " + connection.GetSncName());
			fileHandler.GetSessionSetting("SncPartnerName=" + connection.GetSncPartnerName());
			Debug("\t\tSncPartnerName: " + connection.GetSncPartnerName());
			fileHandler.GetSessionSetting("SncQop=" + connection.GetSncQop());
			Debug("\t\tSncQop: " + connection.GetSncQop());
			fileHandler.GetSessionSetting("SncLibPath=" + connection.GetSncLibPath());
			Debug("\t\tSncLibPath: " + connection.GetSncLibPath());
		}

		fileHandler.SetExclusive(true);
		fileHandler.SetTransactionMode(1);

		// If registration fails, the handler is disconnected first so no half-enabled handler
		// remains, and the error then surfaces as a BusException.
		try	{
			_programId = connection.GetProgramId();
			_gatewayHost = connection.GetGatewayHost();
			_gatewayService = connection.GetGatewayService();
			
			if (FileUtils.IsNullOrEmpty(_gatewayHost) || FileUtils.IsNullOrEmpty(_gatewayService)) {
				_gatewayHost = connection.GetSentFolder();
				_gatewayService = "00" + connection.GetPortId();
				_gatewayService = "sapgw" + TextCodec.TailOfString(_gatewayService, _gatewayService.Length - 2);
			}
			// Registration uses the captured values, which is why ValidateConnection recomputes
			// the same fallback before comparing.
			fileHandler.AddSessionRecord(_programId, _gatewayHost, _gatewayService);
			fileHandler.GetSessionSetting("UseWorkerThread=True");
			fileHandler.SetEnabledFlag(true);
		}
		catch (System.Exception ec)
		{
			Disconnect();
			throw new BusException(FileUtils.ExceptionMessage(ec));
		}
	}

	/// <summary>
	/// Stores the buffered IDoc whatever the outcome. The inner try builds and converts the
	/// message; the finally always logs the transfer, runs after-receive processing, may notify an
	/// administrator, and calls Finish. The outer finally ends the IDoc by clearing _inIdoc and
	/// debugEnabled.
	/// </summary>
	private void doProcessDoc()  {
		try	{
			try {
				String idocId = MimeMessage3.GenerateMessageId(portId);
				MimeMessage3 idocFile = new MimeMessage3(idocId);
				String receivedPath = FileUtils.CombineRelativePath(connection.GetReceivedSubfolder(), idocId);
				bool bxmlFormat = FileUtils.EqualsIgnoreCase(connection.GetIdocFormat(), "xml");
				try {
					try {
						// With type ORDERS-X the name is ORDERS-X.idoc, and with no type the
						// message id becomes the base name. In XML mode the name stays bare;
						// otherwise it is resolved into the receive folder.
						String fileName = FileUtils.DefaultIfEmpty(_idocType, idocId) + ".idoc";
						idocFile.SetFileName(bxmlFormat ? fileName : FileUtils.GetFileName3(context, FileUtils.ResolveTemplatePath(context, fileName, connection.GetReceiveFolder())));
						idocFile.SetBodyBytes(FileUtils.GetUtf8Bytes(_idocBuffer.ToString()));
						idocFile = preProcessDoc(idocFile, bxmlFormat, connection.GetReceiveFolder(), receivedPath);
					}
					catch (System.Exception e) {
						// A build failure marks the transfer as failed, resets the message and
						// stores the error text in messageId, which can then trigger notification.
						retries = 1;
						idocFile.Reset();
						messageId = FileUtils.ExceptionMessage(e);
						WriteLogFile(messageId);
					}
				}
				finally {
					LogFileTransfer(connection.GetReceivedSubfolder(), idocFile, idocId, retries);
					WriteLogFile(As2Connector.RunAfterReceive(context, connection, idocFile, messageId));
					// An administrator email goes out only when an error text exists, the port's
					// automationenabled value parses as true (default false), and the profile
					// enables email notification.
					if (!FileUtils.IsNullOrEmpty(messageId)
							&& FileUtils.ParseBool(connection.GetValue("automationenabled"), false)
							&& serverInfo.NotifyByEmail()) {
						As2Connector.NotifyAdministrator(context, serverInfo, "SAPServer Receive Failure.", messageId);
					}
					Finish();
				}
			}
			catch (RSBException exRcvException) {
				LogException(exRcvException);
			}
		}
		finally	{	
			debugEnabled = false;
			_inIdoc = false;
		}
	}

	/// <summary>
	/// Only a successful IDoc (retries 2) in XML mode is translated with ModeXml. The raw IDoc is
	/// saved to receivedPath, and the translated message replaces it. A translation failure keeps
	/// the raw message and sets retries to 1.
	/// </summary>
	private MimeMessage3 preProcessDoc(MimeMessage3 exRcvFile, bool bxmlFormat, String directory, String receivedPath) {
		if (bxmlFormat && retries == 2) {
			try {
				MimeMessage3 translateFile = _idocTranslator.TranslateIDoc(context, connection, serverInfo, logWriter, exRcvFile, 1);
				exRcvFile.SaveWithRawOption(receivedPath, false);
				exRcvFile = translateFile;
			} catch (System.Exception e) {
				messageId = "Translate failed. " + FileUtils.ExceptionMessage(e);
				retries = 1;
				WriteLogFile(messageId);
			}
		}
		
		// Receive status is applied after translation, so it reflects a translation failure.
		As2Connector.ApplyReceiveStatus(connection, exRcvFile, retries, receivedPath);
		
		// An XML-mode message that did not succeed still has the bare name from doProcessDoc, so
		// the name is resolved into the receive folder here. If resolution throws, the error is
		// logged and the unresolved name is kept.
		if (retries != 2 && bxmlFormat) {
			String idocFilePath = FileUtils.FirstNonEmpty(exRcvFile.GetFileName(), ".idoc", ".xml");
			try {
				idocFilePath = FileUtils.GetFileName3(context, FileUtils.ResolveTemplatePath(context, idocFilePath, connection.GetReceiveFolder()));
			} catch (System.Exception e) {
				WriteLogFile(FileUtils.ExceptionMessage(e));
			}
			exRcvFile.SetFileName(idocFilePath);
		}
		
		return exRcvFile;
	}
	
	public void OnRequestComplete(String functionName, String xid, String type) {
		Debug("SAPServer Function Call: functionName="
				+ functionName + ", transactionId=" + xid + ", callType=" + type);
		// Traces each value the handler reports for the call as its name and decoded value.
		for (int i = 0; i < fileHandler.ValueCount(); i++)	{
			Debug("\t" + fileHandler.GetValueText(i)
					+ ": " + fileHandler.GetValueDecoded(i));
		}
	}

	/// <summary>
	/// Starts a new IDoc: resets the outcome to 0, clears log entries, the buffer and the error
	/// text, and takes the debug flag from the connection. A failure while reading that flag is
	/// logged and does not stop the IDoc.
	/// </summary>
	public void OnStop() {
		WriteLogFile("SAPServer IDoc Start");
		retries = 0;
		logEntries.Clear();
		_idocBuffer.SetLength(0);
		messageId = null;
		_inIdoc = true;
		try
		{
			debugEnabled = connection.IsLogDebug();
		}
		catch (RSBException se)
		{	
			WriteLogFile(FileUtils.ExceptionMessage(se));
		}
	}
	
	/// <summary>
	/// Appends the control-record text, then parses it with a RemoteSessionClient to name the IDoc.
	/// A parse failure is logged, and the text stays in the buffer.
	/// </summary>
	public void OnOpen(String messageText) {
		_idocBuffer.Append(messageText).Append(FileUtils.ValueSeparator);		
		try {
			RemoteSessionClient helper = new RemoteSessionClient();
			helper.SetLogLevel(0);
			helper.SetInputText(messageText);
			helper.Close();
			LogControlRecord(helper);
			_idocType = helper.GetProxyUser() 
					+ "-"
					+ helper.GetDomain(); 
			WriteLogFile("IDoc doc type is : " 
					+ helper.GetProxyUser() + "."); 
		}
		catch (System.Exception exRcvException)
		{	
			LogException(exRcvException);
		}
	}

	public void OnClose(String messageText)	{
		_idocBuffer.Append(messageText).Append(FileUtils.ValueSeparator);
	}

	/// <summary>
	/// An error inside an IDoc marks it as failed and stores it immediately. Outside an IDoc the
	/// error is only traced, and messageId is cleared so it triggers no notification.
	/// </summary>
	public void OnCodeReceived(int eid, String emsg)	{
		messageId = "SAPServer Error: (" + eid + ") " + emsg;
		if (_inIdoc) {
			WriteLogFile(messageId);
			retries = 1;
			doProcessDoc();
		} else {
			Debug(messageId);
			messageId = null;
		}
	}
	
	/// <summary>
	/// Marks the current IDoc as successful and stores it.
	/// </summary>
	public void OnStart()	{
		WriteLogFile("SAPServer IDoc End");
		retries = 2;
		doProcessDoc();
	}
		
	public void HandleFlagsChanged(String tid, bool[] bRemove) {
		Debug("SAPServer CheckId: transactionId=" + tid);
		// Sets the first element to true for every transaction id, so the array must have at least
		// one element.
		bRemove[0] = true;
	}

	public void OnInfo(String tid)	{
		Debug("SAPServer Commit: transactionId=" + tid);
	}

	public void OnError(String tid)	{
		Debug("SAPServer ConfirmId: transactionId=" + tid);
	}

	public void OnData(String tid)	{
		Debug("SAPServer RollBack: transactionId=" + tid);
	}

	public void OnTimeout(String tid)	{
		Debug("SAPServer Status: " + tid);
	}
}
}
