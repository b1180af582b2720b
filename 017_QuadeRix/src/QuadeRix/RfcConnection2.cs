/*
 * Sends function calls, connection checks, system information queries and structure lookups as
 * SOAP requests when the settings select connection type 3, and otherwise leaves most operations
 * to the RfcConnection base class. A typical call runs in this order: SetFieldName stores the
 * function name, GetTransactionId loads its definition and sets the state's IsUp flag, and
 * GenerateKeyParameters checks that flag and calls CallFunction. In SOAP mode CallFunction hands
 * ImportParamList, ExportParamList and TableList to InvokeSoap. InvokeSoap builds the request
 * through PrepareSoapRequest, posts it through SendSoapRequest and writes the response back into
 * the same parameter and table objects. All SOAP traffic goes through the TraceWriter kept in the
 * state entry, and events go to the sender object when that object implements ISessionHandle.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using MelmeTro;

namespace QuadeRix
{
	internal class RfcConnection2 : RfcConnection
	{
		/// <summary>
		/// Stays null unless the sender passed to the constructor implements ISessionHandle; each
		/// forwarding method checks it and drops the event when it is null.
		/// </summary>
		private ISessionHandle handler;
		/// <summary>
		/// Name of the function to call. SetFieldName replaces it and clears IsUp, GetTableCount
		/// reads it back, and ResetState empties it.
		/// </summary>
		private TextBuffer2 functionName;
        /// <summary>
        /// When true, GenerateKeyParameters no longer requires GetTransactionId to have run first.
        /// It is set through the OverrideInfoCheck option and cleared by ResetState.
        /// </summary>
        private bool overrideInfoCheck;
        /// <summary>
        /// Shared by nearly every method. Its Info is the TraceWriter that holds all SOAP request,
        /// response and option state, and IsUp records whether the current function's definition
        /// has been loaded.
        /// </summary>
        private NetworkAdapterReader.AdapterEntry state;
		internal TextBuffer2 requestBuffer;
		internal int lastError2;
		internal IConnectionBase functionHandle;
		internal TextBuffer2 responseBuffer;
		internal int tableCount;
		internal int fieldCount;
		internal int rowCount;
		internal int returnCode;
		internal ResultTable table;
		internal bool isTransactional;
		internal StringList paramList;
		internal bool isConnected;
		internal bool isSoapMode;
		internal int depth;
		internal int lengthLimit;
		internal bool isOpen;
		internal TextBuffer2 nameBuffer;
		internal TextBuffer2 errorBuffer;
		internal int nextIndex;
		internal int tableIndex;
		internal TableRow settings;

        public RfcConnection2(object senderinfo, object clientinfo) : base(senderinfo, clientinfo)
		{
            state = new NetworkAdapterReader.AdapterEntry();
			handler = null;
			functionName = new TextBuffer2();
			// Any other sender type leaves handler null, so every event forwarded below is
			// discarded.
			if(senderinfo is ISessionHandle)
				handler = (ISessionHandle) senderinfo;

			TraceWriterBase loginInfo = new TraceWriter(this, clientinfo);
			((NetworkAdapterReader.AdapterEntry) state).Info = (TraceWriter) loginInfo;
			// ResetState dereferences state.Info, so it must run after Info has been assigned on
			// the line above.
			ResetState();
		}

		public override void OnTraceData(string name, byte[] data)
		{
			// InvokeSoap calls this once for each returned table row when row firing is on,
			// passing the table name and that row's bytes.
			if(handler != null)
                handler.OnNamedBytes(name, data);
        }

		public override void WriteLog(string message)
		{
			if(handler != null)
				handler.OnTarget(message);
		}

		public override void OnResult(int code, string description)
		{
			// SendSoapRequest calls this with the error code and the fault or exception text just
			// before it rethrows.
			if(handler != null)
				handler.OnSubmitText(code, description);
		}

		public virtual void SetName(string text)
		{
			if(handler != null)
				handler.uN(text);
		}

		public virtual void SendBuffer(byte[] data, string first,
			string second, string third, bool[] flags)
		{
			if(handler != null)
				handler.J(data, first, second, third, flags);
		}

		/// <summary>
		/// The direct cast throws if the stored certificate is not a CertificateRecord; the two
		/// getters below use 'as' and return null in that case.
		/// </summary>
		public CertificateRecord GetEncryptionType()
		{
			EdiNodeBase rv;
			rv = ((NetworkAdapterReader.AdapterEntry) state).Info.GetTrustedServerCertificate();
			return (CertificateRecord) (object) rv;
		}

		public void SetFunction(CertificateRecord rv)
		{
			((NetworkAdapterReader.AdapterEntry) state).Info.SetTrustedServerCertificate(rv);
		}

		public CertificateRecord GetAttachments()
		{
			IListReader rv;
			rv = ((NetworkAdapterReader.AdapterEntry) state).Info.GetSslClientCertificate();
			return (object) rv as CertificateRecord;
		}

		public void SetCurrentFunction(CertificateRecord rv)
		{
			((NetworkAdapterReader.AdapterEntry) state).Info.SetSslClientCertificate(rv);
		}

		public CertificateRecord GetSigningCertificate()
		{
			object rv;
			rv = ((NetworkAdapterReader.AdapterEntry) state).Info.GetPeerCertificate();
			return rv as CertificateRecord;
		}

		/// <summary>
		/// Returns the stored function name, or null if GetText yields something other than a
		/// string.
		/// </summary>
		public string GetTableCount()
		{
			IEnumerable<char> rv;
			rv = this.functionName.GetText();
			return rv as string;
		}

		/// <summary>
		/// Changing the name invalidates any definition already loaded, so IsUp is cleared and
		/// GenerateKeyParameters requires GetTransactionId to run again.
		/// </summary>
		public int SetFieldName(string name)
		{
			int rv;
			((NetworkAdapterReader.AdapterEntry) state).IsUp = false;
			rv = this.functionName.Set(name);
			return rv;
		}

		public override void SetTimeout(int timeout)
		{
			// In SOAP mode only the SOAP client's timeout changes; otherwise the two-argument
			// overload is used with false.
			if(IsRfcMode())
                ((NetworkAdapterReader.AdapterEntry) state).Info.SetTimeoutSetting(timeout);
			else
				SetTimeout(timeout, false);
		}

		public int GetCurrentTable()
        {
			int rv;
			// Reads the timeout from the same place SetTimeout writes it for the current mode.
			if(IsRfcMode())
				rv = ((NetworkAdapterReader.AdapterEntry) state).Info.GetTimeoutSetting();
			else
				rv = this.GetTimeoutSeconds();
			return rv;
		}

		public override int FetchAttributes()
		{
			int rv = IsRfcMode() ? FetchSoapSystemInfo() : base.FetchAttributes();
			return rv;
		}

		/// <summary>
		/// In SOAP mode the abort goes to the SOAP client, which is where any request in flight is
		/// running.
		/// </summary>
		public override void Abort()
        {
			if(IsRfcMode())
				((NetworkAdapterReader.AdapterEntry) state).Info.AbortAction();
			else
				base.Abort();
		}

		public override void Connect()
		{
			// SOAP mode has no session to open, so reachability is checked with an RFC_PING round
			// trip; a failure arrives as the ConnectionException thrown by SendSoapRequest.
			if(IsRfcMode())
			{
				object importParams;
				object exportParams;
				ArrayList tables;

				importParams = new ElementList();
				exportParams = new ElementList();
				tables = new ElementList();
				// The three lists are empty, so no parameters or tables are serialized or read
				// back.
				InvokeSoap("RFC_PING", (ElementList) importParams,
					(ElementList) exportParams, (ElementList) tables as ElementList, false);
			}
			else
				base.Connect();
		}

		public override void Disconnect()
		{
			// Disconnect and AbortCall do nothing in SOAP mode.
			if(!IsRfcMode())
				base.Disconnect();
		}

		public override void AbortCall(string name)
		{
			if(!IsRfcMode())
				base.AbortCall(name);
		}

		public int GenerateKeyParameters()
		{
			int rv;
            // Without the override, GetTransactionId must have run since the last SetFieldName or
            // reset. For example, SetFieldName("X") followed directly by this call throws.
            if (!overrideInfoCheck && !((NetworkAdapterReader.AdapterEntry) state).IsUp)
			{
				throw new ConnectionException(-1,
					"Retrieve the function's definition and structure with the GetFunctionInfo method " +
					"before attempting this operation.");
			}
			// Calls the stored function. In SOAP mode both flags are ignored, because
			// CallSoapFunction takes only the name.
			rv = CallFunction(GetTableCount(), false, true);
			return rv;
		}

		public override int CallFunction(string name, bool flag1, bool flag2)
		{
			// Runs before IsRfcMode is consulted, so the path chosen reflects whatever connection
			// type it detects.
			DetectConnectionType();
			int rv;
			if(IsRfcMode())
				rv = CallSoapFunction(name);
			else
				rv = base.CallFunction(name, flag1, flag2);
			return rv;
		}


		/// <summary>
		/// Always returns 0 and changes nothing.
		/// </summary>
		public int GetSystemAttributes()
		{
			int rv = 0;
			return rv;
		}

		public override int Reset()
		{
			int rv = ResetState();
			return rv;
		}

		/// <summary>
		/// Returns every setting this class manages to its default. The constructor and Reset both
		/// call it.
		/// </summary>
		private int ResetState()
		{
			int rv = 0;
			TransactionMode = 0;
			((NetworkAdapterReader.AdapterEntry) state).IsUp = false;
			overrideInfoCheck = false;
			// IsUnicodeSession is the row-firing flag passed to InvokeSoap, so after a reset
			// returned rows are reported again.
			IsUnicodeSession = true;
			functionName.Reset();
			((NetworkAdapterReader.AdapterEntry) state).Info.ResetAll();
			((NetworkAdapterReader.AdapterEntry) state).Info.b("PreserveWhitespace=True");
			base.Reset();
			((NetworkAdapterReader.AdapterEntry) state).Info.SetTimeoutSetting(this.GetTimeoutSeconds());
			return rv;
		}


        /// <summary>
        /// Loads the definition of the stored function, passing whether SOAP mode is active. IsUp
        /// is set only after GetFunctionInfo returns, so it stays false if that call throws. Always
        /// returns 0.
        /// </summary>
        public int GetTransactionId()
        {
            int rv = 0;
            DetectConnectionType();
            GetFunctionInfo(GetTableCount(), IsRfcMode(), true);
            ((NetworkAdapterReader.AdapterEntry) state).IsUp = true;
            return rv;
        }

		/// <summary>
		/// Only the non-SOAP path can serve this request, so SOAP mode is rejected before any work
		/// is done.
		/// </summary>
		public int ExecuteUnsupportedSoap()
		{
			int rv;
			if(IsRfcMode())
			{
				throw new ConnectionException(RfcConnection.ErrorOperationFailed,
					"This operation is not supported when using the SOAP connection type.");
			}
			rv = GetTableInfoNetWeaver();
			return rv;
		}

		/// <summary>
		/// Scans ImportParamList in order and gives the value to the first parameter whose label
		/// matches name. The result of SetName is returned.
		/// </summary>
		public int GetRequestParameter(string name, string value)
		{
			BusMessage param;
            int rv = 0;

			for (; rv < ImportParamList.GetCount(); ++rv)
            {
				param = (BusMessage) ImportParamList.GetAt(rv);
                if (CompareOrdinal(param.GetLabel(), name) == 0)
                {
                    return param.SetName(value);
                }
			}

			// Reached only when no import parameter carries the label; an empty list always ends
			// here.
			object message = new TextBuffer2();
			(message as TextBuffer2).Set("Parameter '");
			(message as TextBuffer2).Append(name);
			(message as TextBuffer2).Append("' not found in the RequestParameters collection.");

			throw new ConnectionException(RfcConnection.ErrorTableIndexRange, (message as TextBuffer2).GetText());
		}

		/// <summary>
		/// Same lookup as GetRequestParameter, but stores raw bytes through SetBytes.
		/// </summary>
		public int SetRequestParameter(string name, byte[] data)
		{
			BusMessage param;
            int rv = 0;

			for (; rv < ImportParamList.GetCount(); ++rv)
            {
				param = (BusMessage) ImportParamList.GetAt(rv);
                if (CompareOrdinal(param.GetLabel(), name) == 0)
                {
                    return param.SetBytes(data);
                }
			}

			object message = new TextBuffer2();
			(message as TextBuffer2).Set("Parameter '");
			(message as TextBuffer2).Append(name);
			(message as TextBuffer2).Append("' not found in the RequestParameters collection.");

			throw new ConnectionException(RfcConnection.ErrorTableIndexRange, (message as TextBuffer2).GetText());
		}

		public int ExecuteTransactional()
		{
			int rv;

			if(IsRfcMode())
			{
				throw new ConnectionException(-1,
					"This operation is not supported when using the SOAP connection type.");
			}

			// ResetState sets TransactionMode to 0, so after any reset it must be set to 1 again
			// before this call succeeds.
			if(TransactionMode != 1)
			{
				throw new ConnectionException(811,
					"This operation requires TransactionMode be set to Transactional.");
			}

			rv = CreateTransactionId();
			return rv;
		}

		/// <summary>
		/// Always throws, in either connection mode.
		/// </summary>
		public int GetSignatureAlgorithm()
		{
			throw new ConnectionException(-1, "This functionality has not yet been implemented.");
		}

        /// <summary>
        /// Each branch either writes the option, when IsValueRequest is false, or returns its
        /// current value as text. Writes return an empty string.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
		{
			IEnumerable<char> rv = "";
			if(option.Is("OverrideInfoCheck"))
			{
				// When IsValueRequest() is true the option is being read, and the current value is returned as
				// "True" or "False". When it is a write, an empty string is returned.
				if(!option.IsValueRequest())
				{
                    this.overrideInfoCheck = option.AsBool();
				}
				else
				{
                    rv = this.overrideInfoCheck ? "True" : "False";
				}

			}
			else if(option.Is("ProxyAutoDetect"))
			{
				// Proxy auto-detection belongs to the SOAP client's request proxy, so both the
				// read and the write go there.
				if(!option.IsValueRequest())
					((NetworkAdapterReader.AdapterEntry) state).Info.GetRequestProxy().yH(option.AsBool());
				else
					rv = ((NetworkAdapterReader.AdapterEntry) state).Info.GetRequestProxy().X() ? "True" : "False";

           }
			else if(option.Is("ProxyAuthorization") || option.Is("ProxyAuthScheme")
				|| option.Is("ProxyPassword") || option.Is("ProxyPort") || option.Is("ProxyServer")
				|| option.Is("ProxyUser") || option.Is("FirewallAutoDetect")
				|| option.Is("FirewallHost") || option.Is("FirewallPassword")
				|| option.Is("FirewallPort") || option.Is("FirewallUser")
				|| option.Is("FirewallType") || option.Is("RaiseProxyReadErrors"))
			{
				// These proxy and firewall options are handed to the SOAP client as they are, and
				// its returned text becomes the result.
				rv = ((NetworkAdapterReader.AdapterEntry) state).Info.ApplyOption(option);
			}
			else if(option.Is("LocalHost"))
			{
				// LocalHost is stored with SetRangeHeader and read back with GetRangeHeader on the
				// SOAP client.
				if(!option.IsValueRequest())
					((NetworkAdapterReader.AdapterEntry) state).Info.SetRangeHeader(option.AsString());
				else
					rv = ((NetworkAdapterReader.AdapterEntry) state).Info.GetRangeHeader();
			}
			else if(option.Is("SOAPFireTableRow"))
			{
				// This flag is what CallSoapFunction passes as InvokeSoap's fireRows, so it
				// decides whether returned rows are reported through OnTraceData.
				if(!option.IsValueRequest())
					IsUnicodeSession = option.AsBool();
				else
					rv = IsUnicodeSession ? "True" : "False";
			}
			else
				rv = base.ApplyConfigProperty(option);
			// The cast is safe because rv is only ever assigned string values.
			return (string) rv;
		}

		protected internal bool IsRfcMode()
		{
			// Connection type 3 selects the SOAP path used throughout this class.
			bool rv = Settings.GetConnectionType() == 3;
			return rv;
		}

		/// <summary>
		/// Fills SystemAttributes from an RFC_GET_SYSTEM_INFO response. The program name, client
		/// and user are set before the request, so they are present even if the response lacks the
		/// export element.
		/// </summary>
		private int FetchSoapSystemInfo()
        {
			int rv = 0;
			SystemAttributes.SetProgramName("Example SAP Integrator");
			SystemAttributes.SetClient(Settings.GetClient());
			SystemAttributes.SetUser(Settings.GetUser());

			// The request has no parameters, so it is prepared and sent directly instead of
			// through InvokeSoap.
			PrepareSoapRequest("RFC_GET_SYSTEM_INFO");
			SendSoapRequest();

			object path = new TextBuffer2();
			(path as TextBuffer2).Set("/Envelope/Body/[1]/RFCSI_EXPORT");

			// If the export element is missing, the loop is skipped and only the three attributes
			// set above are filled.
			if(((NetworkAdapterReader.AdapterEntry) state).Info.HasElement((path as TextBuffer2).GetText()))
			{
				((NetworkAdapterReader.AdapterEntry) state).Info.SelectElement((path as TextBuffer2).GetText());
				// Each child path is rebuilt from this base length, so the index suffix never
				// piles up across iterations.
				int baseLength = (path as TextBuffer2).GetLength();
                int count = ((NetworkAdapterReader.AdapterEntry) state).Info.GetChildCount();
                // Child indexes are 1-based. For count 3 the paths are RFCSI_EXPORT/[1],
                // RFCSI_EXPORT/[2] and RFCSI_EXPORT/[3].
                for(int index = 1; index <= count; ++index)
                {
					((TextBuffer2) path).bt(baseLength);
					((TextBuffer2) path).Append("/[");
					((TextBuffer2) path).v(index);
					((TextBuffer2) path).Append(']');
					((NetworkAdapterReader.AdapterEntry) state).Info.SelectElement((path as TextBuffer2).GetText());
					// Only these six element names are copied; any other child is read and
					// ignored.
					if(CompareStrings(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementName(), "RFCCHARTYP") == 0)
                        SystemAttributes.SetPartnerCodepage(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementText());
                    else if(CompareStrings(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementName(), "RFCDEST") == 0)
                        SystemAttributes.SetDestination(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementText());
                    else if(CompareStrings(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementName(), "RFCKERNRL") == 0)
                        SystemAttributes.SetKernelRelease(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementText());
                    else if(CompareStrings(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementName(), "RFCIPADDR") == 0)
                        SystemAttributes.SetPartnerHost(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementText());
                    else if(CompareStrings(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementName(), "RFCSYSID") == 0)
                        SystemAttributes.SetSystemId(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementText());
                    else if(CompareStrings(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementName(), "RFCSAPRL") == 0)
                        SystemAttributes.SetPartnerRelease(((NetworkAdapterReader.AdapterEntry) state).Info.GetElementText());
                }
			}
			// Always 0; request failures arrive as exceptions from SendSoapRequest.
			return rv;
		}

        protected internal override int AddTableField(string tableName, string structureName,
			int fieldLength)
		{
			int rv;
			// The SOAP path builds the table's columns from structure metadata fetched with extra
			// calls.
			if(!IsRfcMode())
				rv = base.AddTableField(tableName, structureName, fieldLength);
			else
				rv = AddSoapTableField(tableName, structureName, fieldLength);
			return rv;
		}

		/// <summary>
		/// Calls RFC_GET_STRUCTURE_DEFINITION for structureName. In non-Unicode mode it adds the
		/// returned fields to resultTable and returns false. Otherwise it only checks whether row 0
		/// refers to another structure by name: on EXID 'L' it copies that row's FIELDNAME into
		/// referencedName and returns true.
		/// </summary>
		private bool GetStructureDefinition(string structureName, TextBuffer2 referencedName,
			ResultTable resultTable)
		{
			ArrayList importParams = new ElementList();
			ArrayList exportParams = new ElementList();
			object tables = new ElementList();
			BusMessage tableNameParam = new BusMessage();
			BusMessage tableLengthParam = new BusMessage();
			ResultTable fieldsTable = new ResultTable();

			// Limits InvokeSoap's table loops to the first table, FIELDS.
			FunctionTableCount = 1;
			fieldsTable.SetIntegerOrder(IntType);
			tableNameParam.SetLabel("TABNAME");
			tableNameParam.SetName(structureName);
			tableNameParam.SetKind(0);

			tableLengthParam.SetLabel("TABLENGTH");
			tableLengthParam.SetName("4");
			tableLengthParam.SetKind(8);

			fieldsTable.SetFireRows(false);
			fieldsTable.SetName("FIELDS");
			// Each column starts where the previous one ends (0+30=30, 30+30=60, 60+4=64 and so
			// on), giving a 77-byte row ending with the 1-byte EXID at 76.
			fieldsTable.AddColumn("TABNAME", 0, 30, 'C');
			fieldsTable.AddColumn("FIELDNAME", 30, 30, 'C');
			fieldsTable.AddColumn("POSITION", 60, 4, 'I');
			fieldsTable.AddColumn("OFFSET", 64, 4, 'I');
			fieldsTable.AddColumn("INTLENGTH", 68, 4, 'I');
			fieldsTable.AddColumn("DECIMALS", 72, 4, 'I');
			fieldsTable.AddColumn("EXID", 76, 1, 'C');

			((ElementList) importParams).AddItem(tableNameParam);
			((ElementList) exportParams).AddItem(tableLengthParam);
			(tables as ElementList).AddItem(fieldsTable);

			InvokeSoap("RFC_GET_STRUCTURE_DEFINITION", (ElementList) importParams,
				(ElementList) exportParams, tables as ElementList, false);

			bool rv;
			// Unicode mode only inspects row 0; the field layout itself is fetched afterwards by
			// AddSoapTableField.
			if(!NonUnicodeMode)
			{
				ResultTable fields;
				TextBuffer2 exid;
				TableRow row;

				fields = (ResultTable) ((ElementList) tables).GetAt(0);
				exid = new TextBuffer2();
				row = (TableRow) (object) fields.GetRow(0);
				exid.Set(row.GetText("EXID"));

				// When EXID is empty or not 'L', referencedName keeps the value the caller put in
				// it.
				if(exid.GetLength() == 0
					|| exid.CharAt(0) != 'L')
				{
					rv = false;
				}
				else
				{
					referencedName.Set(row.GetText("FIELDNAME"));
					referencedName.b();
					rv = true;
				}
			}
			else
			{
				ResultTable fields = (ResultTable) ((ElementList) tables).GetAt(0);
				BusMessage lengthParam = (BusMessage) ((ElementList) exportParams).GetAt(0);
				// The row length comes from the TABLENGTH export, read as text through
				// GetOsMajorVersion and then parsed.
				resultTable.SetRowLength(ParseInt(lengthParam.GetOsMajorVersion()));

				TextBuffer2 fieldName = new TextBuffer2();
				TextBuffer2 offset = new TextBuffer2();
				TextBuffer2 length = new TextBuffer2();
				TextBuffer2 decimals = new TextBuffer2();
				TextBuffer2 exid = new TextBuffer2();

				for(int i = 0; i < fields.GetRowCount(); ++i)
				{
					TableRow row = (TableRow) (object) fields.GetRow(i);
					fieldName.Set(row.GetText("FIELDNAME"));
					offset.Set(row.GetText("OFFSET"));
					length.Set(row.GetText("INTLENGTH"));
					decimals.Set(row.GetText("DECIMALS"));
					exid.Set(row.GetText("EXID"));

					// Rows with no EXID, or with EXID 'L', add no column.
					if(exid.GetLength() == 0 || exid.CharAt(0) == 'L')
						continue;
					LogStructureParse(structureName, fieldName.GetText(), ParseInt(offset.GetText()),
						ParseInt(length.GetText()), ParseInt(decimals.GetText()), exid.CharAt(0));
					resultTable.AddColumn(fieldName.GetText(), ParseInt(offset.GetText()),
						ParseInt(length.GetText()), ParseInt(decimals.GetText()), exid.CharAt(0), "");
				}
				rv = false;
			}
			return rv;
		}

		/// <summary>
		/// Builds a ResultTable for tableName from structure metadata and always appends it to
		/// TableList. In Unicode mode a second lookup supplies the field layout, with
		/// RFC_GET_NAMETAB used when that lookup reports certain errors.
		/// </summary>
		private int AddSoapTableField(string tableName, string structureName, int fieldLength)
		{
            int rv = 0;
			TextBuffer2 referencedName = new TextBuffer2();
			ResultTable resultTable = new ResultTable();
			referencedName.Set(structureName);
			resultTable.SetFireRows(false);
			resultTable.SetIntegerOrder(IntType);
			resultTable.SetName(tableName);
			resultTable.SetStructureName(structureName);

            // In Unicode mode this may replace referencedName with the referenced structure's
            // name, which the lookups below then use.
            GetStructureDefinition(structureName, referencedName, resultTable);

            // Non-Unicode mode already has its columns from GetStructureDefinition, so it goes
            // straight to adding the table.
            if (!NonUnicodeMode)
			{
				object importParams = new ElementList();
				object exportParams = new ElementList();
				object tables = new ElementList();
				BusMessage tableNameParam = new BusMessage();
				BusMessage tableLengthParam = new BusMessage();
				ResultTable fieldsTable = new ResultTable();
				FunctionTableCount = 1;
				fieldsTable.SetFireRows(false);
				fieldsTable.SetIntegerOrder(IntType);

				tableNameParam.SetLabel("TABNAME");
				tableNameParam.SetName(referencedName.GetText());
				tableNameParam.SetKind(0);

                tableLengthParam.SetLabel("B1_TABLENGTH");
				tableLengthParam.SetName("4");
				tableLengthParam.SetKind(8);

				fieldsTable.SetName("FIELDS");
				fieldsTable.AddColumn("TABNAME", 0, 30, 'C');
				fieldsTable.AddColumn("FIELDNAME", 30, 30, 'C');
				fieldsTable.AddColumn("POSITION", 60, 4, 'I');
				// EXID occupies only byte 64 while DECIMALS starts at 68, so bytes 65 to 67 lie
				// between them; the last column ends at 96.
				fieldsTable.AddColumn("EXID", 64, 1, 'C');
				fieldsTable.AddColumn("DECIMALS", 68, 4, 'I');
				fieldsTable.AddColumn("OFFSET_B1", 72, 4, 'I');
				fieldsTable.AddColumn("LENGTH_B1", 76, 4, 'I');
				fieldsTable.AddColumn("OFFSET_B2", 80, 4, 'I');
				fieldsTable.AddColumn("LENGTH_B2", 84, 4, 'I');
				fieldsTable.AddColumn("OFFSET_B4", 88, 4, 'I');
				fieldsTable.AddColumn("LENGTH_B4", 92, 4, 'I');

				((ElementList) importParams).AddItem(tableNameParam);
				((ElementList) exportParams).AddItem(tableLengthParam);
				((ElementList) tables).AddItem(fieldsTable);

				// Set when the Unicode lookup fails with an error that RFC_GET_NAMETAB can
				// replace, so the parsing below is skipped.
				bool fallback = false;
				try
				{
					InvokeSoap("RFC_GET_UNICODE_STRUCTURE", (ElementList) importParams,
						(ElementList) exportParams, (ElementList) tables as ElementList, false);
				}
				catch(ConnectionException ex)
				{
					// The error code of a handled failure becomes this method's return value;
					// otherwise it returns 0.
					rv = ex.ReadErrorCode();
					TextBuffer2 errorText = new TextBuffer2();
					errorText.Set(ConnectionException.GetExceptionText(ex));

                   // Only these two error texts lead to the fallback; any other
                   // ConnectionException is rethrown.
                   if (errorText.dy("TABLE_NOT_ACTIVE") || errorText.dy("UNSUPPORTED_TYPE"))
                    {
                        fallback = true;
                        // Falls back to the original structure name when referencedName is empty.
                        GetNameTab((referencedName.GetLength() > 0
                                ? referencedName.GetText() : structureName), resultTable);
                    }
                    else
                        throw ex;
				}

				if(!fallback)
				{
					BusMessage lengthParam = (BusMessage) ((ElementList) exportParams).GetAt(0);
					ResultTable fields = (ResultTable) ((ElementList) tables).GetAt(0);
					// The row length comes from the B1_TABLENGTH export, parsed from its text
					// value.
					resultTable.SetRowLength(ParseInt(lengthParam.GetOsMajorVersion()));

                    TextBuffer2 fieldName = new TextBuffer2();
                    TextBuffer2 offset = new TextBuffer2();
                    TextBuffer2 length = new TextBuffer2();
                    TextBuffer2 decimals = new TextBuffer2();
                    TextBuffer2 exid = new TextBuffer2();

					for(int i = 0; i < fields.GetRowCount(); ++i)
					{
						TableRow row = (TableRow) (object) fields.GetRow(i);
						fieldName.Set(row.GetText("FIELDNAME"));
						// Only the B1 offset and length pairs are used; the B2 and B4 columns are
						// requested but not read.
						offset.Set(row.GetText("OFFSET_B1"));
						length.Set(row.GetText("LENGTH_B1"));
						decimals.Set(row.GetText("DECIMALS"));
						exid.Set(row.GetText("EXID"));

						// Unlike the other field loops, this one skips only rows with an empty
						// EXID; an 'L' row still becomes a column.
						if(exid.GetLength() == 0)
							continue;
						LogStructureParse(structureName, fieldName.GetText(), ParseInt(offset.GetText()),
							ParseInt(length.GetText()), ParseInt(decimals.GetText()), exid.CharAt(0));
						resultTable.AddColumn(fieldName.GetText(), ParseInt(offset.GetText()),
							ParseInt(length.GetText()), ParseInt(decimals.GetText()), exid.CharAt(0), "");
					}
				}
			}
			// The table is added even if no column was found.
			TableList.AddItem(resultTable);
			return rv;
		}

		/// <summary>
		/// Fills resultTable's row length and columns from RFC_GET_NAMETAB, whose numeric fields
		/// arrive as raw bytes instead of text.
		/// </summary>
		private void GetNameTab(string structureName, ResultTable resultTable)
		{
			object importParams = new ElementList();
			object exportParams = new ElementList();
			object tables = new ElementList();
            BusMessage tableNameParam = new BusMessage();
			BusMessage headerParam = new BusMessage();
			ResultTable nameTabTable = new ResultTable();
			ResultTable headerTable = new ResultTable();
			// Restricts InvokeSoap's table loops to NAMETAB. HEADER is also declared as a kind 17
			// export parameter, and InvokeSoap reads that kind into the table at the parameter's
			// GetFrameworkLabel index.
			FunctionTableCount = 1;
			nameTabTable.SetIntegerOrder(IntType);
			headerTable.SetIntegerOrder(IntType);

			tableNameParam.SetLabel("TABNAME");
			tableNameParam.SetName(structureName);
			tableNameParam.SetKind(0);
			headerParam.SetLabel("HEADER");
			headerParam.SetKind(17);
			headerParam.SetStoredText("X030L");
			headerParam.SetFlags(1);
			nameTabTable.SetFireRows(false);
			nameTabTable.SetName("NAMETAB");
			nameTabTable.SetStructureName("X031L");
			// Columns are packed back to back with no gaps, so each offset is the previous offset
			// plus its width; the last column ends at 237+2=239.
			nameTabTable.AddColumn("TABNAME", 0, 30, 'C');
			nameTabTable.AddColumn("POSITION", 30, 2, 'X');
			nameTabTable.AddColumn("FLAG1", 32, 1, 'X');
			nameTabTable.AddColumn("FLAG2", 33, 1, 'X');
			nameTabTable.AddColumn("FLAG3", 34, 1, 'X');
			nameTabTable.AddColumn("FLAG4", 35, 1, 'X');
			nameTabTable.AddColumn("DBTABPOS", 36, 2, 'X');
			nameTabTable.AddColumn("FIELDTYPE", 38, 1, 'X');
			nameTabTable.AddColumn("OFFSET", 39, 4, 'X');
			nameTabTable.AddColumn("DBLENGTH", 43, 2, 'X');
			nameTabTable.AddColumn("DBLENGTH2", 45, 4, 'X');
			nameTabTable.AddColumn("EXLENGTH", 49, 2, 'X');
			nameTabTable.AddColumn("DECIMALS", 51, 1, 'X');
			nameTabTable.AddColumn("DEPTH", 52, 1, 'X');
			nameTabTable.AddColumn("FLDALIGN", 53, 1, 'X');
			nameTabTable.AddColumn("FIELDNAME", 54, 30, 'C');
			nameTabTable.AddColumn("ROLLNAME", 84, 30, 'C');
			nameTabTable.AddColumn("ABTYPE", 114, 1, 'X');
			nameTabTable.AddColumn("DTYP", 115, 4, 'C');
			nameTabTable.AddColumn("EXID", 119, 1, 'C');
			nameTabTable.AddColumn("REFTABLE", 120, 30, 'C');
			nameTabTable.AddColumn("REFFIELD", 150, 30, 'C');
			nameTabTable.AddColumn("PRECFIELD", 180, 2, 'X');
			nameTabTable.AddColumn("CONVEXIT", 182, 5, 'C');
			nameTabTable.AddColumn("MEMORYID", 187, 20, 'C');
			nameTabTable.AddColumn("CHECKTABLE", 207, 30, 'C');
			nameTabTable.AddColumn("DIGITS", 237, 2, 'X');

			headerTable.SetFireRows(false);
			headerTable.SetName("HEADER");
			headerTable.SetStructureName("X030L");
			// Also packed back to back, ending at 145+2=147; TABLEN is the 4-byte field at 91.
			headerTable.AddColumn("TABNAME", 0, 30, 'C');
			headerTable.AddColumn("DBASE", 30, 1, 'C');
			headerTable.AddColumn("UUID", 31, 16, 'X');
			headerTable.AddColumn("CRSTAMP", 47, 14, 'C');
			headerTable.AddColumn("ABSTAMP", 61, 14, 'C');
			headerTable.AddColumn("DYSTAMP", 75, 14, 'C');
			headerTable.AddColumn("FLDCNT", 89, 2, 'X');
			headerTable.AddColumn("TABLEN", 91, 4, 'X');
			headerTable.AddColumn("KEYCNT", 95, 1, 'X');
			headerTable.AddColumn("KEYLEN", 96, 2, 'X');
			headerTable.AddColumn("CLPOS", 98, 1, 'X');
			headerTable.AddColumn("TABTYPE", 99, 1, 'C');
			headerTable.AddColumn("TABFORM", 100, 1, 'C');
			headerTable.AddColumn("REFNAME", 101, 30, 'C');
			headerTable.AddColumn("FLAGBYTE", 131, 1, 'X');
			headerTable.AddColumn("EXROUT", 132, 1, 'X');
			headerTable.AddColumn("FLAG3", 133, 1, 'X');
			headerTable.AddColumn("FLAG4", 134, 1, 'X');
			headerTable.AddColumn("FLAG5", 135, 1, 'X');
			headerTable.AddColumn("FLAG6", 136, 1, 'X');
			headerTable.AddColumn("BUFSTATE", 137, 1, 'C');
			headerTable.AddColumn("BUFPARM", 138, 2, 'X');
			headerTable.AddColumn("ALIGN", 140, 1, 'X');
			headerTable.AddColumn("POINTERLG", 141, 1, 'X');
			headerTable.AddColumn("UNICODELG", 142, 1, 'X');
			headerTable.AddColumn("COMPCNT", 143, 2, 'X');
			headerTable.AddColumn("LEAFCNT", 145, 2, 'X');

			((ElementList) importParams).AddItem(tableNameParam);
			((ElementList) exportParams).AddItem(headerParam);
			((ElementList) tables).AddItem(nameTabTable);
			((ElementList) tables).AddItem(headerTable);

			InvokeSoap("RFC_GET_NAMETAB", (ElementList) importParams,
				(ElementList) exportParams, (ElementList) tables as ElementList, false);

			ResultTable nameTab = (ResultTable) ((ElementList) tables).GetAt(0);
			ResultTable header = (ResultTable) ((ElementList) tables).GetAt(1);
			TableRow headerRow = (TableRow) (object) header.GetRow(0);

			int tableLength;
			// TABLEN is 4 bytes wide, so all of it is read as one 32-bit integer starting at byte
			// 0.
			tableLength = EndianConverter.ReadBigEndianInt32((byte[]) headerRow.GetData("TABLEN"), 0);
			resultTable.SetRowLength(tableLength);
			TextBuffer2 fieldName = new TextBuffer2();
			TextBuffer2 exid = new TextBuffer2();

			for(int i = 0; i < nameTab.GetRowCount(); ++i)
			{
				TableRow row = (TableRow) (object) nameTab.GetRow(i);
				fieldName.Set(row.GetText("FIELDNAME"));

				int offset;
				offset = EndianConverter.ReadBigEndianInt32((byte[]) row.GetData("OFFSET"), 0);
				int dbLength;
				// DBLENGTH2 is read instead of DBLENGTH because it is the 4-byte length column;
				// DBLENGTH is only 2 bytes.
				dbLength = EndianConverter.ReadBigEndianInt32((byte[]) row.GetData("DBLENGTH2"), 0);
				int decimals;
				// DECIMALS is a single byte, so its value is used directly, from 0 to 255.
				decimals = ((byte[]) row.GetData("DECIMALS"))[0];

				exid.Set(row.GetText("EXID"));

				// Entries with no EXID, or with EXID 'L', add no column.
				if(exid.GetLength() == 0 || exid.CharAt(0) == 'L')
					continue;
				LogStructureParse(structureName, fieldName.GetText(), offset, dbLength,
					decimals, exid.CharAt(0));
				resultTable.AddColumn(fieldName.GetText(), offset, dbLength,
					decimals, exid.CharAt(0), "");
			}
		}

		private int CallSoapFunction(string name)
		{
			int rv = 0;
			// The SOAPFireTableRow option, held in IsUnicodeSession, decides whether each returned
			// row is forwarded through OnTraceData.
			rv = InvokeSoap(name, ImportParamList, ExportParamList, TableList, IsUnicodeSession);

			// Places the cursor after the call. With no tables both indexes become -1; otherwise
			// the first table is current and its row index is 0, or -1 if it is empty.
			if(TableList.GetCount() == 0)
			{
				CurrentTableIndex = -1;
				CurrentRowIndex = -1;
			}
			else
			{
				CurrentTableIndex = 0;
				CurrentRowIndex = GetRowCount() > 0 ? 0 : -1;
			}
			return rv;
		}

        /// <summary>
        /// Runs one SOAP call in three steps. It serializes the import parameters and the first
        /// tableLimit tables, sends the request, then copies matching return values into the export
        /// parameters and reads the same tables back. The lists are changed in place. Always
        /// returns 0; errors arrive as exceptions.
        /// </summary>
        private int InvokeSoap(string name, ElementList importParams,
           ElementList exportParams, ElementList tables, bool fireRows)
		{
			int rv = 0;
			TextBuffer2 inputParams = new TextBuffer2();
            TextBuffer2 value = new TextBuffer2();

            // The check uses >=, so each list may hold at most MaxParameterCount - 1 entries
            // before 804 is thrown.
            if(importParams.GetCount() >= RfcConnection.MaxParameterCount)
            {
                throw new ConnectionException(804,
                    "Maximum number of allowable parameters exceeded.");
            }
           if(exportParams.GetCount() >= RfcConnection.MaxParameterCount)
            {
                throw new ConnectionException(804,
                    "Maximum number of allowable parameters exceeded.");
            }

            if(tables.GetCount() >= RfcConnection.MaxParameterCount)
            {
				inputParams.Set("Maximum number of tables exceeded (");
                inputParams.v(RfcConnection.MaxParameterCount);
                (inputParams as TextBuffer2).Append(").");
                throw new ConnectionException(804, (inputParams as TextBuffer2).GetText());
            }

            // Resets the client's previous call and sets the action, method, URL and credentials
            // before any parameter is added.
            PrepareSoapRequest(name);

            for(int i = 0; i < importParams.GetCount(); ++i)
            {
                BusMessage param = (BusMessage) importParams.GetAt(i);

                // A parameter is skipped when AddSignedElementId returns 0 for its label; the
                // table and export loops use the same test.
                if (AddSignedElementId(param.GetLabel()) == 0)
                    continue;
                value.Reset();
                 // Kinds 5 and 17 are serialized from the table at the parameter's
                 // GetFrameworkLabel index, and kind 4 from its raw bytes. Any other kind is sent
                 // as XML-escaped text.
                 if(param.GetKind() == 5 || param.GetKind() == 17)
                {
                    int idx = param.GetFrameworkLabel();
                    ResultTable fieldRow = (ResultTable) tables.GetAt(idx);
                    if(fieldRow != null)
                    {
                        fieldRow.AppendSoapValue(value, param.GetKind() == 17, (RfcConnection) this, true);
                    }
                }
                else if(param.GetKind() == 4)
                {
                    value.ND(param.GetBytes(), param.ReadCount());
                }
                else
                {
                    value.Set(param.GetOsMajorVersion());
                    ResultTable.EscapeXml(value);
                }

                ((NetworkAdapterReader.AdapterEntry) state).Info.AddParameter(param.GetLabel(), value.GetText());
            }

            // Only the smaller of the table count and FunctionTableCount is sent and read. For
            // example, 2 tables with FunctionTableCount 1 gives 1.
            int tableLimit = tables.GetCount();
            if(FunctionTableCount < tableLimit)
                tableLimit = FunctionTableCount;

            for(int i = 0; i < tableLimit; ++i)
            {
                ResultTable fieldRow = (ResultTable) tables.GetAt(i);
                if(fieldRow == null)
                    continue;
                if (AddSignedElementId(fieldRow.GetName()) == 0)
                    continue;
                ((NetworkAdapterReader.AdapterEntry) state).Info.WJ(1);

                // The buffer is reused, so it is cleared before each table's rows are appended.
                inputParams.Reset();
                fieldRow.AppendSoapRows(inputParams, (RfcConnection) this, false);
                ((NetworkAdapterReader.AdapterEntry) state).Info.AddParameter(fieldRow.GetName(), inputParams.GetText());
            }

            SendSoapRequest();

            // Each export parameter takes the first return value whose lookup text matches its
            // label. Parameters with no match keep their previous value.
            for(int i = 0; i < exportParams.GetCount(); ++i)
            {
                BusMessage param = (BusMessage) exportParams.GetAt(i);
                if(AddSignedElementId(param.GetLabel()) == 0)
                    continue;

                int responseCount = ((NetworkAdapterReader.AdapterEntry) state).Info.GetReturnValueCount();
                for(int j = 0; j < responseCount; ++j)
                {
                    SmsMessage entry = (SmsMessage) ((NetworkAdapterReader.AdapterEntry) state).Info.GetReturnValues().b(j);

                    if(CompareStrings(param.GetLabel(), entry.GetLookupText()) == 0)
                    {
                        value.Set(entry.GetDotNetLabelText());

                        if(param.GetKind() == 5 || param.GetKind() == 17)
                        {
                            int idx = param.GetFrameworkLabel();
                            ResultTable fieldRow = (ResultTable) tables.GetAt(idx);
                            if(fieldRow != null)
                            {
                                fieldRow.ReadSoapRows((ISoapClientEngine) ((NetworkAdapterReader.AdapterEntry) state).Info
                                    , param.GetKind() == 17, ColumnStrIncluded);
                            }
                        }
                        else if(param.GetKind() == 4)
                        {
                            // Byte values are converted in the buffer by iA before being appended
                            // to the parameter as bytes.
                            value.iA();
                            param.AppendBytes(value.ToArray(), value.GetLength());
                        }
                        else if(param.GetKind() == 1)
                        {
                            // Kinds 1 and 3 are converted from their SOAP text form to the RFC
                            // form before being stored.
                            ResultTable.SoapDateToRfc(value);
                            param.SetName(value.GetText());
                        }
                        else if(param.GetKind() == 3)
                        {
                            ResultTable.SoapTimeToRfc(value);
                            param.SetName(value.GetText());
                        }
                        else
                            param.SetName(value.GetText());

                        break;
                    }
                }
            }

            for(int i = 0; i < tableLimit; ++i)
            {
                ResultTable fieldRow = (ResultTable) tables.GetAt(i);
                if(fieldRow == null)
                    continue;
                if (AddSignedElementId(fieldRow.GetName()) == 0)
                    continue;

                // Tables are read back in the same order and with the same skip rules as they were
                // sent.
                fieldRow.ReadSoapTable((ISoapClientEngine) ((NetworkAdapterReader.AdapterEntry) state).Info, ColumnStrIncluded);

                // With firing on, every row is reported through OnTraceData, one call per row.
                if(fireRows && fieldRow.GetRowCount() > 0)
                {
                    for(int j = 0; j < fieldRow.GetRowCount(); ++j)
                    {
                        OnTraceData(fieldRow.GetName(), fieldRow.GetRowBytes(j, (SapRfcNative) this));
                    }
                }
            }

            return rv;
		}

		/// <summary>
		/// Throws before touching the client when the SOAP URL setting fails the AddSignedElementId
		/// check. The SOAP action is a fixed prefix followed by the function name.
		/// </summary>
		private int PrepareSoapRequest(string name)
		{
			int rv;

			if (AddSignedElementId(Settings.GetAuxiliaryText()) == 0)
			{
                throw new ConnectionException(-1, "SoapURL not specified.");
            }

            rv = 0;
            object url = new TextBuffer2();


            ((NetworkAdapterReader.AdapterEntry) state).Info.ResetCall();
            (url as TextBuffer2).Set("http://www.sap.com/");
			(url as TextBuffer2).Append(name);
			((NetworkAdapterReader.AdapterEntry) state).Info.SetSoapAction((url as TextBuffer2).GetText());
			((NetworkAdapterReader.AdapterEntry) state).Info.SetMethodUri("urn:sap-com:document:sap:rfc:functions");
			((NetworkAdapterReader.AdapterEntry) state).Info.SetMethod(name);

			(url as TextBuffer2).Set(Settings.GetAuxiliaryText());
			(url as TextBuffer2).z();

			// The client number is added only when the URL does not already mention sap-client. A
			// URL with no query gets '?' and one that already has one gets '&', so client 800
			// gives "...?sap-client=800".
			if(AddSignedElementId(Settings.GetClient()) > 0 && ((TextBuffer2) url).IndexOf("sap-client") < 0)
			{
				(url as TextBuffer2).Append((url as TextBuffer2).dj('?') > 0 ? '&' : '?');
				(url as TextBuffer2).Append("sap-client=");
				(url as TextBuffer2).Append(Settings.GetClient());
			}

			((NetworkAdapterReader.AdapterEntry) state).Info.SetTargetUrl((url as TextBuffer2).GetText());
            // Credentials are set only when a user or password is present; otherwise the request
            // carries none.
            if (AddSignedElementId(Settings.GetUser()) > 0 || AddSignedElementId(Settings.GetPassword()) > 0)
            {
                ((NetworkAdapterReader.AdapterEntry) state).Info.SetAuthScheme(0);
                ((NetworkAdapterReader.AdapterEntry) state).Info.SetRequestUser(Settings.GetUser());
                ((NetworkAdapterReader.AdapterEntry) state).Info.SetRequestPassword(Settings.GetPassword());
            }

            return rv;
		}

		/// <summary>
		/// Builds and posts the prepared request, timing the post when GetCurrentTable on
		/// SapRfcNative returns true. Any ConnectionException is reported through OnResult and
		/// rethrown with a clearer message.
		/// </summary>
		private int SendSoapRequest()
        {
			int errorCode = 0;

			try
			{
				long elapsed;
				((NetworkAdapterReader.AdapterEntry) state).Info.BuildRequest();

				elapsed = 0;
				// The start time is taken just before PostRequest, so the logged time covers only
				// the post, not request building.
				if(((SapRfcNative) this).GetCurrentTable())
					elapsed = SapRfcNative.GetTransactionId();

				((NetworkAdapterReader.AdapterEntry) state).Info.PostRequest();

				if(((SapRfcNative) this).GetCurrentTable())
				{
					elapsed = SapRfcNative.GetTransactionId() - elapsed;
					LogTiming("Send SOAP request ", ((NetworkAdapterReader.AdapterEntry) state).Info.GetMethod(), elapsed);
				}
			}
			catch(ConnectionException ex)
			{
				object message;
				message = new TextBuffer2();

				// Code 173 takes its message from the SOAP fault, as fault code, ':' and fault
				// string; every other code uses the exception's own description.
				if((errorCode = ex.ReadErrorCode()) == 173)
				{
					((TextBuffer2) message).Set(((NetworkAdapterReader.AdapterEntry) state).Info.GetFaultCode());
					((TextBuffer2) message).Append(':');
					(message as TextBuffer2).Append(((NetworkAdapterReader.AdapterEntry) state).Info.GetFaultString());
				}
				else
					(message as TextBuffer2).Set(ex.Describe());
				OnResult(errorCode, (message as TextBuffer2).GetText());
				// A new exception is thrown with the original code and the composed message.
				throw new ConnectionException(ex.ReadErrorCode(),
					((TextBuffer2) message).GetText());
			}
			// Reached only when nothing failed, so it always returns 0.
			return errorCode;
		}

		/// <summary>The keys select the operation: 45 (their exclusive or) lower-cases a name, else the path is made full.</summary>
		internal static string BuildPath<T0>(T0 text, int key1, int key2) where T0 : class
		{
			// For example, keys 40 and 5 give 40 ^ 5 = 45, so the text is lower-cased. Keys 40 and
			// 4 give 44, so it becomes a full path. In both branches T0 must be string or the cast
			// throws.
			if ((key1 ^ key2) == 45)
			{
				return ((string)(object)text).ToLowerInvariant();
			}
			return System.IO.Path.GetFullPath((string)(object)text);
		}

		/// <summary>Processes the events that wait (DoEvents): one short wait slice.</summary>
		public void Ih() { WaitShort(); }
		/// <summary>A configuration setting (GetConfigValue).</summary>
		public string b(string setting) { return GetConfigValue(setting); }
	}
}
