/*
 * Turns a received SAP IDoc message into XML or IDoc output through a BusConnection5 translator,
 * and acts as that translator's IAuditSink. TranslateIDoc stores the context, connection, profile
 * and logger in fields, builds and configures a fresh translator, and points it at the input body
 * stream and a cloned output message's content stream before running FlushBuffers. OnStatement
 * handles the control record: it finds the IDoc type, then loads that type's .xsd schema from disk
 * or imports it from SAP and saves it as a file. The other callbacks only log. Closing the SAP
 * session and both streams happens in a finally block, whatever the outcome.
 */
namespace QuadeRix
{
using System;
using System.IO;
using MelmeTro;

public class IDocTranslator : IAuditSink {
	internal sealed class CapturedValues {
		internal bool isReady;
		internal TextBuffer2 primary, secondary;
	}
	/// <summary>A streamed OpenPGP data packet's source, the bytes left in its chunk and whether more chunks follow.</summary>
	internal sealed class CapturedCounters {
		internal int count;
		internal bool done;
		internal IByteCounter source;
	}

	/// <summary>
	/// Operation codes for TranslateIDoc's opType. ModeXml gives an .xml file name and format index
	/// 0; any other value, ModeIdoc included, gives .idoc and index 1.
	/// </summary>
	public const int ModeXml = 1;
	public const int ModeIdoc = 2;
	
	/// <summary>
	/// Both are set on each TranslateIDoc call. The log service may come back null, and every
	/// logging path then skips it.
	/// </summary>
	protected internal RSBContext context;
	protected internal RSBLogService logService;

	/// <summary>
	/// Rebuilt by initIdocTranslator on every TranslateIDoc call, so its settings never carry over
	/// between translations. OnStatement and logControlRecord read control-record values from it.
	/// </summary>
	private BusConnection5 translator;
	private ConnectionProfile profile;
	private FileLogger logger;
	/// <summary>
	/// Copied from the connection's log-debug flag on each TranslateIDoc call. When true, log()
	/// also copies event messages to the file logger.
	/// </summary>
	private bool _debug;
	private IdocConnection connection;
	private MimeMessage3 inputFile;
	/// <summary>
	/// Starts true. While true, OnStatement dumps every control-record field to the file logger
	/// before it resolves the schema.
	/// </summary>
	private bool _diagnostics;
	
	public IDocTranslator() {
		context = null;
		logService = null;
		translator = null;
		connection = null;
		profile = null;
		logger = null;
		inputFile = null;
		_debug = false;
		_diagnostics = true;
	}
	
	/// <summary>
	/// The context and the connection are dereferenced before the try block, so both must be
	/// non-null. Returns the cloned message whose content stream received the converted output.
	/// </summary>
	public MimeMessage3 TranslateIDoc(RSBContext ctxt, IdocConnection conSet, ConnectionProfile conn, FileLogger converter, 
			MimeMessage3 input, int opType) {
		context = ctxt;
		logService = (RSBLogService)context.GetService("log.service");
		connection = conSet;
		profile = conn;
		logger = converter;
		inputFile = input;
		_debug = connection.IsLogDebug();
		
		initIdocTranslator();
		// The output is a clone of the input without its file headers. Its content stream becomes
		// the translator's destination.
		MimeMessage3 outputFile = As2Connector.CloneWithoutFileHeaders(inputFile);
		Stream inStream = inputFile.GetBodyStream();
		Stream outStream = outputFile.GetContentStream();
		
		
		String fileName;
		try {
			// The new name is the input's base name plus .xml or .idoc, resolved as a template
			// path inside the connection's receive folder.
			fileName = FileUtils.GetPathName(FileUtils.ResolveTemplatePath(context, FileUtils.GetBaseName(context, inputFile.GetFileName()) 
					+ ((opType == ModeXml) ? ".xml" : ".idoc"), connection.GetReceiveFolder()));
			outputFile.SetFileName(fileName);
			
			// ModeXml selects format index 0 and every other opType selects 1, matching the
			// extension chosen above.
			translator.SetFormatIndex((opType == ModeXml) ? 0 : 1);
			translator.SetInputStream(inStream);
			translator.SetOutputStream(outStream);
			
			debug("Starting translate IDoc file from " + inputFile.GetFileName()  + " to " + fileName 
					+ ".");
			translator.FlushBuffers();
			debug("Finished translating.");
		}
		finally {
			// Every cleanup step runs even if an earlier one throws. Each failure overwrites
			// exCaptured, so only the last one is rethrown, and by language rules a throw from
			// this finally replaces any exception from the try body.
			Exception exCaptured = null;
			try
			{
				Close();
			}
			catch (System.Exception e)
			{
				exCaptured = e;
			}
			
			if (inStream != null) {
				try	{
					inStream.Close();
				}
				catch (System.Exception e) {
					exCaptured = e;
				}
			}
			
			if (outStream != null) {
				try	{
					outStream.Close();
				}
				catch (System.Exception e) {
					exCaptured = e;
				}
			}
			
			// RSBException and IOException are rethrown with their type intact. Anything else is
			// wrapped in a BusException that carries its message.
			if (exCaptured != null) {
				if (exCaptured is RSBException) {
					throw (RSBException)exCaptured;
				}
				if (exCaptured is IOException) {
					throw (IOException)exCaptured;
				}
				throw new BusException(FileUtils.ExceptionMessage(exCaptured));
			}
		}
		return outputFile;		
	}
	
	public void SetDiagnostics(bool check) {
		_diagnostics = check;
	}
	
	/*
	 * 
	 * Setup Idoc Translator connection.
	 * 
	 */
	private void initIdocTranslator()  {
		// Passing this gives the new translator the object as its IAuditSink.
		translator = new BusConnection5(this);
		
		// Raw and performance logging in the translator are switched on only when the connection
		// asks for debug logging.
		if (connection.IsLogDebug()) {
			translator.QueryValue("LogPerformanceData=True");
			translator.QueryValue("LogRawData=True");
		}
		
		/* Setup IDoc Translator connection. */
		debug("Setup IDoc Translator Connection:");
		translator.SetClient(connection.GetClient());
		debug("\tClient: " + connection.GetClient());

		translator.SetCachePolicyName(connection.GetConnectionType());
		debug("\tConnectionType: " + connection.GetConnectionType());
		
		// Only a connection type equal to SOAP, compared case-insensitively, gets the data
		// directory as its auxiliary text; it is logged as the SOAP URL.
		if(FileUtils.EqualsIgnoreCase(connection.GetConnectionType(), "SOAP")) {						
			translator.SetAuxiliaryText(connection.DataDirectory());
			debug("\tSoapURL: " + connection.DataDirectory());
		}
		translator.SetUser(connection.GetUser());
		debug("\tUser: " + connection.GetUser());
		translator.SetDestination(connection.GetDestination());
		debug("\tDestination: " + connection.GetDestination());
		translator.SetGatewayHost(connection.GetGatewayHost());
		debug("\tGatewayHost: " + connection.GetGatewayHost());
		translator.SetGatewayService(connection.GetGatewayService());
		debug("\tGatewayService: " + connection.GetGatewayService());
		// The sent folder value serves as the application server host.
		translator.SetAppServerHost(connection.GetSentFolder());
		debug("\tHost: " + connection.GetSentFolder());
		translator.SetLanguage(connection.GetLanguage());
		debug("\tLanguage: " + connection.GetLanguage());
		// The port type value is used as the password and only its length is logged. The port id
		// on the next line becomes the system number.
		translator.SetPassword(connection.GetPortType());
		debug("\tPassword length: " + connection.GetPortType().Length);
		translator.SetSystemNumber(connection.GetPortId());
		debug("\tSystemNumber: " + connection.GetPortId());
		
		/* Load balaning */			
		if(!FileUtils.IsNullOrEmpty(connection.GetMessageServer()))
		{
			debug("\tLoad balaning:");
			translator.QueryValue("MessageServer=" + connection.GetMessageServer());
			debug("\t\tMessageServer: " + connection.GetMessageServer());
			translator.QueryValue("Group=" + connection.GetGroup());
			debug("\t\tGroup: " + connection.GetGroup());
			translator.QueryValue("SystemID=" + connection.GetSystemId());
			debug("\t\tSystemID: " + connection.GetSystemId());
		}
		
		/* SNC */
		if (connection.IsSncMode()) {
			debug("\tSNC:");
			translator.QueryValue("SncMode=" + connection.IsSncMode());
			debug("\t\tSncMode: " + connection.IsSncMode());
			translator.QueryValue("SncName=" + connection.GetSncName());
			debug("\t\tSncName: " + connection.GetSncName());
			translator.QueryValue("SncPartnerName=" + connection.GetSncPartnerName());
			debug("\t\tSncPartnerName: " + connection.GetSncPartnerName());
			translator.QueryValue("SncQop=" + connection.GetSncQop());
			debug("\t\tSncQop: " + connection.GetSncQop());
			translator.QueryValue("SncLibPath=" + connection.GetSncLibPath());
			debug("\t\tSncLibPath: " + connection.GetSncLibPath());
		}
		
		// Auto-commit and UTF-8 encoding are set last, for every connection.
		translator.SetAutoCommit(true);
		translator.QueryValue("Encoding=utf-8");
	}
	
	/*
	 * 
	 * Close connection.
	 * 
	 */
	private void Close()  {
		// Acts only when the translator reports an authenticated session, such as one that Open
		// started while importing a schema.
		if (translator.IsAuthenticated())	{
			/* Close connection. */
			debug("Closing connection.");
			translator.BeginTransaction();
			debug("Connection is closed.");
		}
	}
	
	/*
	 * 
	 * Connect to SAP Server.
	 * 
	 */
	private void Open()  {
		// Connects only when not already authenticated, so repeated calls within one translation
		// reuse the session.
		if (! translator.IsAuthenticated())	{		
			/* Connect to SAP Server. */
			debug("Prepare to connect SAP.");
			translator.Connect();
			debug("Connected to SAP successfully.");
		}
	}
	
	/*
	 *
	 * With normal log level, create log.
	 *
	 */
	private void debug(String msg) {
		// Writes only when a file logger was supplied. An RSBException from writing goes to the
		// log service if there is one and is otherwise dropped; other exception types still
		// propagate.
		if (logger != null) {
			try {
				logger.WriteEntry(msg);
			} catch (RSBException ex) {
					if (logService != null) {
						logService.LogError(ex);
					}
			}
		}
	}
	
	/*
	 * 
	 * Log the messages.
	 *
	 */
	private void log(String msg) {
		// Every event message always goes to the log service with type debug. It is copied to the
		// file logger only when _debug is set.
		LogManager("debug", msg);
		if(_debug) {
			debug(msg);
		}
	}
	
	/*
	 *
	 * With detail log level, create log.
	 *
	 */
	private void LogManager(String type, String msg) {
		if (logService != null) {
			logService.Log(type, msg);
		}
	}

	/// <summary>
	/// Called only from OnStatement while diagnostics are on. It writes one labelled line per
	/// control-record getter of the translator.
	/// </summary>
	private void logControlRecord()  {
		debug("The Control Record Info:");
		debug("\tARCKEY: " + translator.GetControlSpan());
		debug("\tCIMTYP: " + translator.GetControlUrl());
		debug("\tCREDAT: " + translator.GetControlMark());
		debug("\tCRETIM: " + translator.GetControlFlag());
		debug("\tDIRECT: " + translator.GetControlVersion());
		debug("\tDOCNUM: " + translator.GetControlBody());
		debug("\tDOCREL: " + translator.GetControlRegion());
		debug("\tEXPRSS: " + translator.GetControlPath());
		debug("\tIDOCTYP: " + translator.GetControlKind());
		debug("\tMANDT: " + translator.GetControlHost());
		debug("\tMESCOD: " + translator.GetControlLabel());
		debug("\tMESFCT: " + translator.GetControlUser());
		debug("\tMESTYP: " + translator.GetControlData());
		debug("\tOUTMOD: " + translator.GetControlName());
		debug("\tRCVLAD: " + translator.GetControlScope());
		debug("\tRCVPFC: " + translator.GetControlValue());
		debug("\tRCVPOR: " + translator.GetControlUnit());
		debug("\tRCVPRN: " + translator.GetControlExtra());
		debug("\tRCVPRT: " + translator.GetControlFormat());
		debug("\tRCVSAD: " + translator.GetControlAlias());
		debug("\tREFGRP: " + translator.GetControlLimit());
		debug("\tREFINT: " + translator.GetControlRange());
		debug("\tREFMES: " + translator.GetControlLink());
		debug("\tSERIAL: " + translator.GetControlCursor());
		debug("\tSNDLAD: " + translator.GetControlNote());
		debug("\tSNDPFC: " + translator.GetControlMode());
		debug("\tSNDPOR: " + translator.GetControlOwner());
		debug("\tSNDPRN: " + translator.GetControlWire());
		debug("\tSNDPRT: " + translator.GetControlFile());
		debug("\tSNDSAD: " + translator.GetControlKey());
		debug("\tSTATUS: " + translator.GetControlTag());
		debug("\tSTD: " + translator.GetControlGroup());
		debug("\tSTDMES: " + translator.GetControlToken());
		debug("\tSTDVRS: " + translator.GetControlPort());
		debug("\tTABNAM: " + translator.GetControlTitle());
		debug("\tTEST: " + translator.GetControlSource());
	}
	
	/*
	 * 
	 * Handle ControlRecord event.
	 * 
	 */
	public void OnStatement(String idocText)  {
		if (_diagnostics) {
			logControlRecord();
		}
		
		try {
			// If the control record names no IDoc type, the input file's base name from
			// FileUtils.GetBaseName is used for the schema lookup.
			String idocName = translator.GetControlKind();
			if (FileUtils.IsNullOrEmpty(idocName)) {
				idocName = FileUtils.GetBaseName(context, inputFile.GetFileName());
			}
			debug("IDoc doc type is : " + idocName + ".");
			
			if (FileUtils.IsNullOrEmpty(idocName) == false) {
				// The schema path is the sent subfolder plus the type and .xsd. An existing file
				// is loaded directly. Otherwise the schema is imported from SAP and exported to
				// that path, so a later IDoc of the same type loads it from disk without
				// connecting.
				String idocSchemaFile = FileUtils.CombineRelativePath(connection.GetSentSubfolder(), idocName + ".xsd");
				debug ("Try load schema from file: " + idocSchemaFile + ".");
				if(FileUtils.FileExists(idocSchemaFile)) {
					debug("Importing schema from file.");
					translator.ExecuteQuery(idocSchemaFile);
				}else{
					debug("Schema file is not exist. Try import from SAP.");
					Open();
					
					/* Import Schema from SAP */
					translator.ImportSchema(idocName, translator.GetControlUrl());
					debug("Import schema from SAP successfully.  Export schema to file.");
					
					/* Export Schema to file */
					translator.ExportSchema(idocSchemaFile);
					debug("Export schema to file successfully.");
				}
				debug("Schema file is imported successfully.");
			}
		}
		catch (System.Exception e) {
			// Failures are logged here and not rethrown, so no exception from schema handling
			// leaves this event handler.
			if(logService != null) {
				logService.LogError("Error: fireControlRecord, " + FileUtils.ExceptionMessage(e));
			}
		}
	}

	/*
	 * 
	 * the IDoc Proxy fires EndSegment event.
	 * 
	 */
	public void OnCatalog(String name)  {
		log("IDocTranslator End Segment: "
				+ name);
	}

	/*
	 * 
	 * Handle Error event.
	 * 
	 */
	public void OnMessage(int errorCode, String cause)  {
		// Errors reported by the translator are only logged through log(); nothing is thrown.
		log("IDocTranslator Error: (" + errorCode + ") " 
				+ cause);
	}

	/*
	 * 
	 * Handle Field event.
	 * 
	 */
	public void OnNameValue(String name,
			String value)  {
		log("IDocTranslator Segment Field: name=" + name + ", value=" + value);
	}
	
	/*
	 * 
	 * Firing StartSegment event. 
	 * 
	 */
	public void OnAttributeSet(String sname, String value)  {
		// Logs only the segment name; the value argument is not part of the message.
		log("IDocTranslator Start Segment: "
				+ sname);
	}
	
	/*
	 * 
	 * the IDoc Proxy fires SSLServerAuthentication event.
	 * 
	 */
	public void OnBinaryData(byte[] certEncoded,
			String certSubject,
			String certIssuer,
			String status,
			bool[] accept)  {
		log("IDocTranslator SSLServerAuthentication: certSubject=" + certSubject + ", certIssuer"
				+ certIssuer + ", status" + status);
	}
	/*
	 * 
	 * the IDoc Proxy fires SSLStatus event.
	 * 
	 */
	public void OnNotice(String message)  {
		log("IDocTranslator SSLStatus: "
				+ message);
	}
	/*
	 * 
	 * the IDoc Proxy fires Status event.
	 * 
	 */
	public void OnDebug(String status)  {
		log("IDocTranslator Status: "
				+ status);
	}
}
}
