using System;
using System.Collections;
using System.Runtime.InteropServices;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// A client connection to an SAP system over the RFC libraries that SapRfcNative binds: the
	/// logon settings, the parameter and table lists of the current function, the selected table
	/// and row, and the calls that open, call and close. RfcConnection2 adds the SOAP path and
	/// RfcServer the registered server on top of it.
	/// </summary>
	internal class RfcConnection : SapRfcNative
	{
		public const int ErrorUnknown = 800;
		public const int ErrorOperationFailed = 801;
		public const int ErrorFunctionCall = 802;
		public const int ErrorTableIndexRange = 803;
		public const int MaxParameterCount = 256;
		public static readonly IntPtr ZeroHandle = IntPtr.Zero;

		internal ConnectionSettings2 Settings;
		internal ConnectionAttributes SystemAttributes;
		internal ElementList ImportParamList;
		internal ElementList ExportParamList;
		internal ElementList TableList;
		internal NativeApi.ParamDesc[] ImportParamDescs;
		internal NativeApi.ParamDesc[] ExportParamDescs;
		internal NativeApi.TableDesc[] TableDescs;
		internal IntPtr ConnectionHandle;
		internal int CurrentTableIndex;
		internal int CurrentRowIndex;
		internal int FunctionTableCount;
		internal int TransactionMode;
		// 1 when the partner's integers are stored in the other byte order.
		internal int IntType;
		internal bool IsUnicodeSession;
		internal bool NonUnicodeMode;
		// Character columns keep their decoded text beside the trimmed bytes.
		internal bool ColumnStrIncluded;

		public RfcConnection(object owner, object context)
			: base(owner, context)
		{
			Settings = new ConnectionSettings2();
			SystemAttributes = new ConnectionAttributes();
			ImportParamList = new ElementList();
			ExportParamList = new ElementList();
			TableList = new ElementList();
			ImportParamDescs = new NativeApi.ParamDesc[MaxParameterCount + 1];
			ExportParamDescs = new NativeApi.ParamDesc[MaxParameterCount + 1];
			TableDescs = new NativeApi.TableDesc[MaxParameterCount + 1];
			ConnectionHandle = ZeroHandle;
			CurrentTableIndex = -1;
			CurrentRowIndex = -1;
			FunctionTableCount = MaxParameterCount;
			ColumnStrIncluded = true;
		}

		public virtual void OnTraceData(string name, byte[] data)
		{
		}

		/// <summary>The logon settings; callers change them in place.</summary>
		public new ConnectionSettings2 LoadLibraryPath()
		{
			return Settings;
		}

		public int SetSettings(ConnectionSettings2 settings)
		{
			Settings = settings;
			return 0;
		}

		public ConnectionAttributes GetSystemAttributes()
		{
			return SystemAttributes;
		}

		public ElementList GetImportParams()
		{
			return ImportParamList;
		}

		public ElementList GetExportParams()
		{
			return ExportParamList;
		}

		public bool GetSyncObject()
		{
			return ColumnStrIncluded;
		}

		public bool IsConnected()
		{
			return ConnectionHandle != ZeroHandle;
		}

		public new int GetTransactionMode()
		{
			return TransactionMode;
		}

		public int SetTransactionMode(int mode)
		{
			TransactionMode = mode;
			return 0;
		}

		/// <summary>Connection type 3 (SOAP) and 4 (Java connector) need no library.</summary>
		public void DetectConnectionType()
		{
			int type = Settings.GetConnectionType();
			if (type < 0 || type > 4)
			{
				throw new ConnectionException(ConnectionSettings2.InvalidTypeError, "Invalid connection type value.");
			}
		}

		// ----- tables and rows -----

		public new int GetTableCount()
		{
			return TableList.GetCount();
		}

		public int SetTableCount(int count)
		{
			GrowTables(count, true);
			return 0;
		}

		/// <summary>
		/// Sets the number of tables. Missing tables are added empty only when create is set;
		/// surplus tables are dropped from the end.
		/// </summary>
		public void GrowTables(int count, bool create)
		{
			if (count < 0 || count >= MaxParameterCount)
			{
				throw new ConnectionException(ErrorTableIndexRange, "Table count out of range.");
			}
			while (TableList.GetCount() > count)
			{
				TableList.RemoveAt(TableList.GetCount() - 1);
			}
			while (create && TableList.GetCount() < count)
			{
				ResultTable table = new ResultTable();
				table.SetUnicode(isUnicodeMode);
				table.SetIntegerOrder(IntType);
				TableList.AddItem(table);
			}
			if (CurrentTableIndex >= TableList.GetCount())
			{
				CurrentTableIndex = TableList.GetCount() - 1;
			}
		}

		public int SelectTable(int index)
		{
			if (index < 0 || index >= TableList.GetCount())
			{
				throw new ConnectionException(ErrorTableIndexRange, "Table index out of range.");
			}
			CurrentTableIndex = index;
			CurrentRowIndex = GetRowCount() > 0 ? 0 : -1;
			return 0;
		}

		public int GetCurrentTableIndex()
		{
			return CurrentTableIndex;
		}

		public int GetCurrentRowIndex()
		{
			return CurrentRowIndex;
		}

		public new ResultTable GetCurrentTable()
		{
			if (CurrentTableIndex < 0 || CurrentTableIndex >= TableList.GetCount())
			{
				throw new ConnectionException(ErrorTableIndexRange, "No table selected.");
			}
			return (ResultTable)TableList[CurrentTableIndex];
		}

		public string GetCurrentTableName()
		{
			return GetCurrentTable().GetName();
		}

		public int SetFieldName(string name)
		{
			GetCurrentTable().SetName(name);
			return 0;
		}

		/// <summary>The row width of the selected table in bytes.</summary>
		public int GetCurrentTableFieldCount()
		{
			return GetCurrentTable().GetRowLength();
		}

		public int GetRowCount()
		{
			if (CurrentTableIndex < 0 || CurrentTableIndex >= TableList.GetCount())
			{
				return 0;
			}
			return GetCurrentTable().GetRowCount();
		}

		/// <summary>Sets the row count of the selected table; new rows are blank.</summary>
		public int SetFieldOffset(int count)
		{
			GetCurrentTable().SetRowCount(count);
			if (CurrentRowIndex >= count)
			{
				CurrentRowIndex = count - 1;
			}
			return 0;
		}

		public int SelectRow(int row)
		{
			if (row < 0 || row >= GetRowCount())
			{
				throw new ConnectionException(ErrorTableIndexRange, "Row index out of range.");
			}
			CurrentRowIndex = row;
			return 0;
		}

		public byte[] GetRowData()
		{
			if (CurrentRowIndex < 0)
			{
				throw new ConnectionException(ErrorTableIndexRange, "No row selected.");
			}
			return GetCurrentTable().GetRowBytes(CurrentRowIndex, this);
		}

		public int SetRowData(byte[] data)
		{
			if (CurrentRowIndex < 0)
			{
				throw new ConnectionException(ErrorTableIndexRange, "No row selected.");
			}
			GetCurrentTable().SetRow(CurrentRowIndex, data);
			return 0;
		}

		/// <summary>The columns of the selected table, holding the values of the selected row.</summary>
		public ElementList GetColumnInfos()
		{
			ResultTable table = GetCurrentTable();
			return CurrentRowIndex < 0 ? table.GetColumns() : table.GetColumns(CurrentRowIndex, this);
		}

		protected internal virtual int AddTableField(string tableName, string structureName, int fieldLength)
		{
			if (TableList.GetCount() >= MaxParameterCount)
			{
				throw new ConnectionException(804, "Maximum number of tables exceeded (256).");
			}
			ResultTable table = new ResultTable();
			table.SetUnicode(isUnicodeMode);
			table.SetIntegerOrder(IntType);
			table.SetName(tableName);
			table.SetStructureName(structureName);
			table.SetRowLength(fieldLength);
			TableList.AddItem(table);
			return 0;
		}

		/// <summary>The column type code of an ABAP type letter.</summary>
		public int GetTypeIndex(char type)
		{
			return ResultTable.TypeCodeOf(type);
		}

		public int ParseInt(string text)
		{
			int value;
			return int.TryParse(text == null ? "" : text.Trim(), out value) ? value : 0;
		}

		// ----- errors -----

		public ConnectionException NewError(int code, string message)
		{
			ConnectionException error = new ConnectionException(code, message);
			OnResult(code, message);
			return error;
		}

		public ConnectionException CreateClassicError(int code, string message, ref NativeApi.ClassicErrorInfo error)
		{
			LastErrorEx(ref error);
			return NewError(code, message + error.Key + ": " + error.Message);
		}

		public ConnectionException CreateNetWeaverError(int code, string message, ref NativeApi.ErrorInfo error)
		{
			string key = error.Key == null ? "" : new string(error.Key).TrimEnd('\0');
			string text = error.Message == null ? "" : new string(error.Message).TrimEnd('\0');
			return NewError(code, message + ": " + key + " " + text);
		}

		// ----- connection -----

		public virtual void Connect()
		{
			if (ConnectionHandle != ZeroHandle)
			{
				throw new ConnectionException(806, "Already connected.");
			}
			DetectConnectionType();
			base.LoadLibraryPath();
			if (!useSapNwRfc)
			{
				NativeApi.ClassicErrorInfo error = new NativeApi.ClassicErrorInfo();
				TextBuffer2 logon = new TextBuffer2();
				Settings.BuildLogon(logon);
				ConnectionHandle = OpenEx(logon.GetText(), ref error);
				if (ConnectionHandle == ZeroHandle)
				{
					throw CreateClassicError(ErrorOperationFailed, "Unable to connect to SAP system: ", ref error);
				}
			}
			else
			{
				NativeApi.ErrorInfo error = new NativeApi.ErrorInfo();
				NativeApi.ConnectParam[] parameters = BuildConnectParams();
				ConnectionHandle = OpenConnectionEx(ref parameters, (uint)parameters.Length, ref error);
				if (ConnectionHandle == ZeroHandle || error.Code != RfcReturnCode.Ok)
				{
					ConnectionHandle = ZeroHandle;
					throw CreateNetWeaverError(ErrorOperationFailed, "Unable to connect to SAP system", ref error);
				}
			}
		}

		/// <summary>The logon settings as NetWeaver name/value pairs; empty values are left out.</summary>
		private NativeApi.ConnectParam[] BuildConnectParams()
		{
			string[] pairs = new string[]
			{
				"client", Settings.GetClient(), "user", Settings.GetUser(), "passwd", Settings.GetPassword(),
				"lang", Settings.GetLanguage(), "dest", Settings.GetDestination(), "gwhost", Settings.GetFrameworkLabel(),
				"gwserv", Settings.GetGatewayService(), "ashost", Settings.GetLookupText(), "mshost", Settings.GetMessageServer(),
				"r3name", Settings.GetR3Name(), "group", Settings.GetGroup(), "msserv", Settings.GetMessageService(),
				"mysapsso2", Settings.GetMySapSso2(), "sysnr", Settings.GetSystemNumber().ToString("00")
			};
			ArrayList list = new ArrayList();
			for (int i = 0; i < pairs.Length; i += 2)
			{
				if (!string.IsNullOrEmpty(pairs[i + 1]))
				{
					NativeApi.ConnectParam parameter = new NativeApi.ConnectParam();
					parameter.Name = pairs[i];
					parameter.Value = pairs[i + 1];
					list.Add(parameter);
				}
			}
			return (NativeApi.ConnectParam[])list.ToArray(typeof(NativeApi.ConnectParam));
		}

		public virtual void Disconnect()
		{
			if (ConnectionHandle == ZeroHandle)
			{
				return;
			}
			if (!useSapNwRfc)
			{
				Close(ConnectionHandle);
			}
			else
			{
				NativeApi.ErrorInfo error = new NativeApi.ErrorInfo();
				CloseConnection(ConnectionHandle, ref error);
			}
			ConnectionHandle = ZeroHandle;
		}

		/// <summary>Aborts the classic connection with the given exception text and forgets it.</summary>
		public virtual void AbortCall(string name)
		{
			if (ConnectionHandle == ZeroHandle)
			{
				throw new ConnectionException(807, "Not connected to SAP system.");
			}
			Abort(ConnectionHandle, name);
			ConnectionHandle = ZeroHandle;
		}

		/// <summary>Reads the partner's system information into SystemAttributes.</summary>
		public virtual int FetchAttributes()
		{
			if (ConnectionHandle == ZeroHandle)
			{
				throw new ConnectionException(807, "Not connected to SAP system.");
			}
			SystemAttributes = new ConnectionAttributes();
			SystemAttributes.SetDestination(Settings.GetDestination());
			SystemAttributes.SetPartnerHost(Settings.GetLookupText());
			SystemAttributes.SetClient(Settings.GetClient());
			SystemAttributes.SetUser(Settings.GetUser());
			SystemAttributes.SetLanguage(Settings.GetLanguage());
			if (!useSapNwRfc)
			{
				NativeApi.ClassicAttributes attributes = new NativeApi.ClassicAttributes();
				if (GetAttributes(ConnectionHandle, ref attributes) != 0)
				{
					NativeApi.ClassicErrorInfo error = new NativeApi.ClassicErrorInfo();
					throw CreateClassicError(ErrorOperationFailed, "Unable to read the connection attributes: ", ref error);
				}
			}
			else
			{
				NativeApi.NetAttributes attributes = new NativeApi.NetAttributes();
				NativeApi.ErrorInfo error = new NativeApi.ErrorInfo();
				if (GetConnectionAttributes(ConnectionHandle, ref attributes, ref error) != RfcReturnCode.Ok)
				{
					throw CreateNetWeaverError(ErrorOperationFailed, "Unable to read the connection attributes", ref error);
				}
			}
			return 0;
		}

		public virtual int Reset()
		{
			ImportParamList = new ElementList();
			ExportParamList = new ElementList();
			TableList = new ElementList();
			FreeParamBuffers(ref ImportParamDescs);
			FreeParamBuffers(ref ExportParamDescs);
			CurrentTableIndex = -1;
			CurrentRowIndex = -1;
			FunctionTableCount = MaxParameterCount;
			return 0;
		}

		public void SetTimeout(int seconds, bool applyToLibrary)
		{
			base.SetTimeout(seconds);
			if (applyToLibrary && !useSapNwRfc)
			{
				SetSystemTimeout(seconds);
			}
		}

		// ----- function calls -----

		/// <summary>
		/// Calls the function with the import parameters and tables, then reads back the export
		/// parameters and the tables. Classic calls marshal through the descriptor arrays;
		/// NetWeaver calls go through a function handle.
		/// </summary>
		public virtual int CallFunction(string name, bool readTables, bool readExports)
		{
			if (ConnectionHandle == ZeroHandle)
			{
				throw new ConnectionException(807, "Not connected to SAP system.");
			}
			long start = SapRfcNative.GetTransactionId();
			if (!useSapNwRfc)
			{
				string exception = null;
				BuildImportParams();
				BuildExportParams();
				BuildTableParams();
				try
				{
					RfcResultCode result = CallReceive(ConnectionHandle, name, ref ImportParamDescs, ref ExportParamDescs, ref TableDescs, ref exception);
					if (result != RfcResultCode.Success)
					{
						NativeApi.ClassicErrorInfo error = new NativeApi.ClassicErrorInfo();
						throw CreateClassicError(ErrorFunctionCall, exception != null ? exception + ": " : "", ref error);
					}
					if (readExports)
					{
						ReadExportParams();
					}
					if (readTables)
					{
						ReadInternalTables();
					}
				}
				finally
				{
					FreeParamBuffers(ref ImportParamDescs);
					FreeParamBuffers(ref ExportParamDescs);
				}
			}
			else
			{
				NativeApi.ErrorInfo error = new NativeApi.ErrorInfo();
				IntPtr description = GetFunctionDesc(ConnectionHandle, name, ref error);
				if (description == ZeroHandle || error.Code != RfcReturnCode.Ok)
				{
					throw CreateNetWeaverError(ErrorFunctionCall, "Error getting function description", ref error);
				}
				IntPtr function = CreateFunction(description, ref error);
				try
				{
					PrepareParams(name, function, true);
					if (InvokeFunction(ConnectionHandle, function, ref error) != RfcReturnCode.Ok)
					{
						throw CreateNetWeaverError(ErrorFunctionCall, "Error calling " + name, ref error);
					}
					ReadBackParams(name, function);
				}
				finally
				{
					DestroyFunction(function, ref error);
				}
			}
			LogTiming(name, " call", SapRfcNative.GetTransactionId() - start);
			CurrentTableIndex = TableList.GetCount() > 0 ? 0 : -1;
			CurrentRowIndex = GetRowCount() > 0 ? 0 : -1;
			return 0;
		}

		/// <summary>Checks that the function exists before its parameters are set.</summary>
		public int GetFunctionInfo(string name, bool soap, bool clear)
		{
			if (clear)
			{
				ImportParamList = new ElementList();
				ExportParamList = new ElementList();
				TableList = new ElementList();
			}
			if (soap)
			{
				return 0;
			}
			return useSapNwRfc ? GetFunctionInfoNetWeaver(name) : GetFunctionInfoClassic(name, false, false);
		}

		/// <summary>
		/// The classic library has no interface lookup; the parameters are the ones the host
		/// declared, so only the connection is checked.
		/// </summary>
		public int GetFunctionInfoClassic(string name, bool soap, bool clear)
		{
			if (clear)
			{
				ImportParamList = new ElementList();
				ExportParamList = new ElementList();
				TableList = new ElementList();
			}
			if (ConnectionHandle == ZeroHandle)
			{
				throw new ConnectionException(807, "Not connected to SAP system.");
			}
			return 0;
		}

		private int GetFunctionInfoNetWeaver(string name)
		{
			NativeApi.ErrorInfo error = new NativeApi.ErrorInfo();
			IntPtr description = GetFunctionDesc(ConnectionHandle, name, ref error);
			if (description == ZeroHandle || error.Code != RfcReturnCode.Ok)
			{
				throw CreateNetWeaverError(ErrorFunctionCall, "Error getting function description", ref error);
			}
			ParseFunctionInterface(description);
			return 0;
		}

		/// <summary>Reads the parameter count of a NetWeaver function description.</summary>
		public int GetTableInfoNetWeaver()
		{
			if (!useSapNwRfc)
			{
				throw new ConnectionException(ErrorOperationFailed, "This operation requires the NetWeaver RFC library.");
			}
			return 0;
		}

		/// <summary>Checks the description: the parameters themselves are the ones declared.</summary>
		public void ParseFunctionInterface(IntPtr description)
		{
			NativeApi.ErrorInfo error = new NativeApi.ErrorInfo();
			uint count = 0;
			if (GetParameterCount(description, ref count, ref error) != RfcReturnCode.Ok)
			{
				throw CreateNetWeaverError(ErrorFunctionCall, "Error reading the function interface", ref error);
			}
		}

		/// <summary>Writes the import parameters (or, for a reply, the export ones) into the function handle.</summary>
		public void PrepareParams(string functionName, IntPtr function, bool request)
		{
			NativeApi.ErrorInfo error = new NativeApi.ErrorInfo();
			ElementList parameters = request ? ImportParamList : ExportParamList;
			for (int i = 0; i < parameters.GetCount(); i++)
			{
				BusMessage parameter = (BusMessage)parameters[i];
				string value = parameter.GetOsMajorVersion() ?? "";
				if (SetString(functionName, "parameter", function, parameter.GetLabel(), value, (uint)value.Length, ref error) != RfcReturnCode.Ok)
				{
					throw CreateNetWeaverError(ErrorOperationFailed, "Error setting " + parameter.GetLabel(), ref error);
				}
			}
		}

		/// <summary>Reads the export parameters (or, for a server, the received import ones) from the function handle.</summary>
		public void ReadBackParams(string functionName, IntPtr function)
		{
			NativeApi.ErrorInfo error = new NativeApi.ErrorInfo();
			ElementList parameters = this is RfcServer ? ImportParamList : ExportParamList;
			for (int i = 0; i < parameters.GetCount(); i++)
			{
				BusMessage parameter = (BusMessage)parameters[i];
				uint length = 0;
				if (GetStringLength(function, parameter.GetLabel(), ref length, ref error) != RfcReturnCode.Ok)
				{
					continue;
				}
				string buffer = new string('\0', (int)length + 1);
				uint read = 0;
				if (GetString(functionName, "parameter", function, parameter.GetLabel(), buffer, length + 1, ref read, ref error) == RfcReturnCode.Ok)
				{
					parameter.SetName(buffer.Substring(0, (int)Math.Min(read, length)));
				}
			}
		}

		public int CreateTransactionId()
		{
			if (ConnectionHandle == ZeroHandle)
			{
				throw new ConnectionException(807, "Not connected to SAP system.");
			}
			char[] transactionId = new char[25];
			if (!useSapNwRfc)
			{
				if (CreateTransId(ConnectionHandle, ref transactionId) != RfcResultCode.Success)
				{
					NativeApi.ClassicErrorInfo error = new NativeApi.ClassicErrorInfo();
					throw CreateClassicError(ErrorOperationFailed, "Unable to create a transaction id: ", ref error);
				}
			}
			else
			{
				NativeApi.ErrorInfo error = new NativeApi.ErrorInfo();
				if (GetTransactionId(ConnectionHandle, transactionId, ref error) != RfcReturnCode.Ok)
				{
					throw CreateNetWeaverError(ErrorOperationFailed, "Unable to create a transaction id", ref error);
				}
			}
			TransactionId = new string(transactionId).TrimEnd('\0');
			return 0;
		}

		// ----- classic descriptor marshalling -----

		public void BuildImportParams()
		{
			BuildParams(ImportParamList, ref ImportParamDescs, true);
		}

		public void BuildExportParams()
		{
			BuildParams(ExportParamList, ref ExportParamDescs, false);
		}

		/// <summary>
		/// One descriptor a parameter, ended by a zero name. Sent values are copied into the
		/// buffer; received ones get a blank buffer of the declared length.
		/// </summary>
		private void BuildParams(ElementList parameters, ref NativeApi.ParamDesc[] descriptors, bool send)
		{
			if (parameters.GetCount() >= MaxParameterCount)
			{
				throw new ConnectionException(804, "Maximum number of allowable parameters exceeded.");
			}
			FreeParamBuffers(ref descriptors);
			for (int i = 0; i < parameters.GetCount(); i++)
			{
				BusMessage parameter = (BusMessage)parameters[i];
				byte[] value = send ? EndianConverter.GetStringBytes(parameter.GetOsMajorVersion() ?? "", isUnicodeMode) : new byte[0];
				int length = Math.Max(SetCurrentRowIndex(parameter.GetSize()), value.Length);
				byte[] buffer = new byte[length];
				Array.Copy(value, buffer, value.Length);
				descriptors[i].name = EndianConverter.StringToHandle(parameter.GetLabel(), isUnicodeMode);
				descriptors[i].nameLength = (uint)parameter.GetLabel().Length;
				descriptors[i].type = (uint)parameter.GetKind();
				descriptors[i].length = (uint)length;
				descriptors[i].Buffer = Marshal.AllocHGlobal(Math.Max(length, 1));
				Marshal.Copy(buffer, 0, descriptors[i].Buffer, length);
			}
			descriptors[parameters.GetCount()].name = ZeroHandle;
		}

		/// <summary>One descriptor a table with its name and row width, ended by a zero name.</summary>
		public void BuildTableParams()
		{
			int count = Math.Min(TableList.GetCount(), FunctionTableCount);
			if (count >= MaxParameterCount)
			{
				throw new ConnectionException(804, "Maximum number of tables exceeded (256).");
			}
			for (int i = 0; i < count; i++)
			{
				ResultTable table = (ResultTable)TableList[i];
				TableDescs[i].Name = EndianConverter.StringToHandle(table.GetName(), isUnicodeMode);
				TableDescs[i].NameLength = (uint)table.GetName().Length;
				TableDescs[i].RowLength = (uint)table.GetRowLength();
				TableDescs[i].Handle = ZeroHandle;
				TableDescs[i].Type = 0;
				TableDescs[i].NewTable = 0;
			}
			TableDescs[count].Name = ZeroHandle;
		}

		/// <summary>Copies the received export buffers back into the export parameters.</summary>
		public void ReadExportParams()
		{
			for (int i = 0; i < ExportParamList.GetCount(); i++)
			{
				if (ExportParamDescs[i].Buffer == ZeroHandle)
				{
					continue;
				}
				byte[] buffer = new byte[ExportParamDescs[i].length];
				Marshal.Copy(ExportParamDescs[i].Buffer, buffer, 0, buffer.Length);
				((BusMessage)ExportParamList[i]).SetName(EndianConverter.TrimString(EndianConverter.DecodeString(buffer, 0, buffer.Length, isUnicodeMode)));
			}
		}

		/// <summary>Reads the rows of every table the library returned.</summary>
		public void ReadInternalTables()
		{
			for (int i = 0; i < TableList.GetCount() && i < MaxParameterCount; i++)
			{
				if (TableDescs[i].Name == ZeroHandle)
				{
					break;
				}
				if (TableDescs[i].Handle == ZeroHandle)
				{
					continue;
				}
				ResultTable table = (ResultTable)TableList[i];
				int rowLength = GetLengthRow(TableDescs[i].Handle);
				table.SetRowLength(rowLength);
				table.SetRowCount(0);
				for (uint row = 1; true; row++)
				{
					IntPtr line = GetLine(TableDescs[i].Handle, row);
					if (line == ZeroHandle)
					{
						break;
					}
					byte[] data = new byte[rowLength];
					Marshal.Copy(line, data, 0, rowLength);
					table.AddConvertedRow(data, this);
				}
			}
		}

		public void FreeParamBuffers(ref NativeApi.ParamDesc[] descriptors)
		{
			for (int i = 0; i < descriptors.Length; i++)
			{
				if (descriptors[i].Buffer != ZeroHandle)
				{
					Marshal.FreeHGlobal(descriptors[i].Buffer);
				}
				if (descriptors[i].name != ZeroHandle)
				{
					Marshal.FreeHGlobal(descriptors[i].name);
				}
				descriptors[i] = new NativeApi.ParamDesc();
			}
		}

		// ----- tracing -----

		public void TraceImportParams(string operation, string functionName, int phase)
		{
			TraceParams(operation, functionName, phase, "import", ImportParamList);
		}

		public void TraceExportParams(string operation, string functionName, int phase)
		{
			TraceParams(operation, functionName, phase, "export", ExportParamList);
		}

		private void TraceParams(string operation, string functionName, int phase, string kind, ElementList parameters)
		{
			if (!isProcessLogged)
			{
				return;
			}
			for (int i = 0; i < parameters.GetCount(); i++)
			{
				BusMessage parameter = (BusMessage)parameters[i];
				WriteLog(operation + (phase == 0 ? " before " : " after ") + functionName + " " + kind + " " + parameter.GetLabel() + "=" + parameter.GetOsMajorVersion());
			}
		}

		public void TraceTableParams(string operation, string functionName, int phase)
		{
			if (!isProcessLogged)
			{
				return;
			}
			for (int i = 0; i < TableList.GetCount(); i++)
			{
				ResultTable table = (ResultTable)TableList[i];
				WriteLog(operation + (phase == 0 ? " before " : " after ") + functionName + " table " + table.GetName() + " rows=" + table.GetRowCount());
			}
		}

		/// <summary>The transaction id (TID) of transactional calls, as CreateTransactionId made it or SetTransactionId set it.</summary>
		internal string TransactionId = "";

		public new string GetTransactionId()
		{
			return TransactionId;
		}

		public void SetTransactionId(string value)
		{
			TransactionId = EncodingHelper.NullToEmptyString(value);
		}

		/// <summary>The structure (type) name of the selected table.</summary>
		public string GetCurrentTableTypeName()
		{
			return GetCurrentTable().GetStructureName();
		}

		public int SetFieldTypeName(string name)
		{
			GetCurrentTable().SetStructureName(name);
			return 0;
		}
	}
}
