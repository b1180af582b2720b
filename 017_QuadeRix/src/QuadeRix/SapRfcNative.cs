/*
 * Wraps three native RFC libraries behind instance methods: the classic ANSI librfc32, its Unicode
 * twin librfc32u, and the NetWeaver sapnwrfc. LoadLibraryPath must run first, because it
 * optionally passes the configured directory to NativeApi.A and then binds every static delegate
 * field to its extern entry point. Until then, each wrapper takes its unbound branch. Classic
 * wrappers pick the ANSI or Unicode delegate from isUnicodeMode on each call and round-trip
 * structs through managed byte buffers and native memory blocks. NetWeaver wrappers pass handles
 * and ErrorInfo straight through and, when raw-data logging is on, report values to WriteLog via
 * LogRawData. Flags set through ApplyConfigProperty decide which library GetAttachments loads and
 * which log lines are produced.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace QuadeRix {
    internal class SapRfcNative: ExpectSession {
        /// <summary>
        /// Single-character constants, each holding the character its name ends with: TypeCodeTwo
        /// is '2' (0x32), TypeCodeE is 'E' (0x45) and TypeCodeSpace is a space (0x20). Because they
        /// are public const fields, other assemblies that read them get the value compiled into
        /// their own build, so changing one here also means rebuilding those callers.
        /// </summary>
        public const char TypeCodeTwo = '\x32';
        public const char TypeCodeThree = '\x33';
        public const char TypeCodeE = '\x45';
        public const char TypeCodeR = '\x52';
        public const char TypeCodeF = '\x46';
        public const char TypeCodeSpace = '\x0020';
        public const char TypeCodeO = '\x4f';
        public const char TypeCodeM = '\x4d';
        public const char TypeCodeN = '\x4e';
        public const int MaxLogLength = 500;

        // General flags
        protected internal bool isUnicodeMode;
        /// <summary>
        /// Read only by GetAttachments, where it takes precedence: when true, sapnwrfc.dll is
        /// loaded and isUnicodeMode plays no part in choosing the file. The constructor sets it to
        /// true. The classic wrappers never look at this flag; they switch between ANSI and Unicode
        /// delegates on isUnicodeMode alone.
        /// </summary>
        protected internal bool useSapNwRfc;
        /// <summary>
        /// Gates every raw-data log line. The NetWeaver Get and Set wrappers test it before they
        /// build a value string, and LogRawData tests it again through GetTimeout, so a direct
        /// LogRawData call with the flag off writes nothing. It is set through the LogRawData
        /// configuration key.
        /// </summary>
        protected internal bool isRawDataLogged;
        /// <summary>
        /// Read through GetCurrentTable. When false, LogTiming returns before building any text. It
        /// is set through the LogPerformanceData key.
        /// </summary>
        protected internal bool isPerformanceLogged;
        /// <summary>
        /// Read through GetTransactionMode to gate LogStructureParse. It is set through the
        /// LogStructureParse key.
        /// </summary>
        protected internal bool isStructureParseLogged;
        /// <summary>
        /// Read through GetTableCount to gate LogProcess. It is set through the LogProcess key.
        /// </summary>
        protected internal bool isProcessLogged;

        /// <summary>
        /// Delegates bound to the librfc32 ANSI entry points. Each classic wrapper chooses between
        /// one of these and its Unicode counterpart on every call by reading isUnicodeMode, so the
        /// flag can change between calls and the next call follows it. The fields are static:
        /// LoadLibraryPath on any instance binds them for all instances, and until it runs each
        /// field is null and its wrapper returns a fallback value instead of calling native code.
        /// </summary>
        private static OpenConnectionDelegate isValidHandleAnsi;
        private static SetLogDelegate abortAnsi;
        private static CloseConnectionDelegate closeAnsi;
        private static ReceiveCallDelegate getAttributesAnsi;
        private static LastErrorDelegate lastErrorAnsi;
        private static OpenExDelegate openExAnsi;
        private static CallReceiveDelegate callReceiveAnsi;
        private static ConvertBcdToCharDelegate convertBcdToCharAnsi;
        private static ConvertCharToBcdDelegate convertCharToBcdAnsi;
        private static AcceptDelegate acceptAnsi;
        private static ListenDelegate listenAnsi;
        private static InstallTransactionControlDelegate installTransactionControlAnsi;
        private static LengthRowDelegate lengthRowAnsi;
        private static UpdateRowDelegate updateRowAnsi;
        private static DeleteRowDelegate deleteRowAnsi;
        private static AppendTableRowDelegate appendRowAnsi;
        private static GetCallInfoDelegate getCallInfoAnsi;
        private static GetTicketDelegate getTicketAnsi;
        private static DispatchDelegate dispatchAnsi;
        private static GetDataDelegate getDataAnsi;
        private static InstallFunctionDelegate installFunctionAnsi;
        private static RaiseDelegate raiseAnsi;
        private static SendDataDelegate sendDataAnsi;
        private static SetSystemTimeoutDelegate setSystemTimeoutAnsi;
        private static CreateTransIdDelegate createTransIdAnsi;
        private static IndirectCallDelegate indirectCallAnsi;
        private static ConfirmTransIdDelegate confirmTransIdAnsi;
        private static AppendLineDelegate appLineAnsi;
        private static CreateInternalTableDelegate itCreateAnsi;
        private static FillTableDelegate itFillAnsi;
        private static DeleteInternalTableDelegate itDeleteAnsi;
        private static GetLineDelegate getLineAnsi;
        private static TableLengthDelegate itLengAnsi;
        private static PutLineDelegate putLineAnsi;
        private static ResizeXStringNativeDelegate resizeXStringAnsi;
        /// <summary>
        /// Unicode counterparts, bound to the librfc32u entry points whose names end in U. There is
        /// one for each ANSI field above, with the same delegate type, so a wrapper swaps one for
        /// the other without changing how it makes the call.
        /// </summary>
        private static OpenConnectionDelegate isValidHandleUnicode;
        private static SetLogDelegate abortUnicode;
        private static CloseConnectionDelegate closeUnicode;
        private static ReceiveCallDelegate getAttributesUnicode;
        private static LastErrorDelegate lastErrorUnicode;
        private static OpenExDelegate openExUnicode;
        private static CallReceiveDelegate callReceiveUnicode;
        private static ConvertBcdToCharDelegate convertBcdToCharUnicode;
        private static ConvertCharToBcdDelegate convertCharToBcdUnicode;
        private static AcceptDelegate acceptUnicode;
        private static ListenDelegate listenUnicode;
        private static InstallTransactionControlDelegate installTransactionControlUnicode;
        private static LengthRowDelegate lengthRowUnicode;
        private static UpdateRowDelegate updateRowUnicode;
        private static DeleteRowDelegate deleteRowUnicode;
        private static AppendTableRowDelegate appendRowUnicode;
        private static GetCallInfoDelegate getCallInfoUnicode;
        private static GetTicketDelegate getTicketUnicode;
        private static DispatchDelegate dispatchUnicode;
        private static GetDataDelegate getDataUnicode;
        private static InstallFunctionDelegate installFunctionUnicode;
        private static RaiseDelegate raiseUnicode;
        private static SendDataDelegate sendDataUnicode;
        private static SetSystemTimeoutDelegate setSystemTimeoutUnicode;
        private static CreateTransIdDelegate createTransIdUnicode;
        private static IndirectCallDelegate indirectCallUnicode;
        private static ConfirmTransIdDelegate confirmTransIdUnicode;
        private static AppendLineDelegate appLineUnicode;
        private static CreateInternalTableDelegate itCreateUnicode;
        private static FillTableDelegate itFillUnicode;
        private static DeleteInternalTableDelegate itDeleteUnicode;
        private static GetLineDelegate getLineUnicode;
        private static TableLengthDelegate itLengUnicode;
        private static PutLineDelegate putLineUnicode;
        private static ResizeXStringNativeDelegate resizeXStringUnicode;
        /// <summary>
        /// Delegates bound to sapnwrfc entry points. Unlike the classic pairs, there is a single
        /// delegate per function, because every NetWeaver import is declared with CharSet.Unicode.
        /// When one of these is null, its wrapper calls SetNullHandlerError instead of invoking it.
        /// </summary>
        private static OpenConnectionNwDelegate openConnection;
        private static RegisterServerDelegate registerServer;
        private static StartServerDelegate startServer;
        private static CloseConnectionNwDelegate closeConnection;
        private static ResetServerContextDelegate resetServerContext;
        private static GetConnectionAttributesDelegate getConnectionAttributes;
        private static ListenAndDispatchDelegate listenAndDispatch;
        private static InvokeDelegate invoke;
        private static GetTransactionIdDelegate getTransactionId;
        private static CreateTransactionDelegate createTransaction;
        private static InvokeInTransactionDelegate invokeInTransaction;
        private static SubmitTransactionDelegate submitTransaction;
        private static ConfirmTransactionDelegate confirmTransaction;
        private static DestroyTransactionNwDelegate destroyTransaction;
        private static CreateFunctionDelegate createFunction;
        private static DestroyFunctionDelegate destroyFunction;
        private static CreateStructureDelegate createStructure;
        private static CloneStructureDelegate cloneStructure;
        private static DestroyStructureDelegate destroyStructure;
        private static InstallServerFunctionNwDelegate installServerFunction;
        private static InstallTransactionHandlersDelegate installTransactionHandlers;
        private static CreateTableDelegate createTable;
        private static CloneTableDelegate cloneTable;
        private static DestroyTableDelegate destroyTable;
        private static GetCurrentRowDelegate getCurrentRow;
        /// <summary>
        /// Holds RfcAppendNewRow. Its delegate type, DestroyTransactionDelegate, has the matching
        /// shape: a table handle and a ref ErrorInfo in, a row handle out as IntPtr.
        /// </summary>
        private static DestroyTransactionDelegate appendNewRow;
        private static InsertNewRowDelegate insertNewRow;
        private static AppendRowDelegate appendRow;
        private static InsertRowDelegate insertRow;
        private static DeleteAllRowsDelegate deleteAllRows;
        private static MoveToFirstRowDelegate moveToFirstRow;
        private static MoveToNextRowDelegate moveToNextRow;
        private static GetRowCountDelegate getRowCount;
        private static GetCharsDelegate getChars;
        private static GetNumDelegate getNum;
        private static GetDateDelegate getDate;
        private static GetTimeDelegate getTime;
        private static GetStringDelegate getString;
        private static GetBytesDelegate getBytes;
        private static GetXStringDelegate getXString;
        private static GetIntDelegate getInt;
        private static GetInt1Delegate getInt1;
        private static GetInt2Delegate getInt2;
        private static GetFloatDelegate getFloat;
        private static GetDecF16Delegate getDecF16;
        private static GetDecF34Delegate getDecF34;
        private static GetStructureDelegate getStructure;
        private static GetTableDelegate getTable;
        private static GetStringLengthDelegate getStringLength;
        private static SetCharsDelegate setChars;
        private static SetNumDelegate setNum;
        private static SetStringDelegate setString;
        private static SetDateDelegate setDate;
        private static SetTimeDelegate setTime;
        private static SetBytesDelegate setBytes;
        private static SetXStringDelegate setXString;
        private static SetIntDelegate setInt;
        private static SetInt1Delegate setInt1;
        private static SetInt2Delegate setInt2;
        private static SetFloatDelegate setFloat;
        private static SetDecF16Delegate setDecF16;
        private static SetDecF34Delegate setDecF34;
        private static SetStructureDelegate setStructure;
        private static SetTableDelegate setTable;
        private static GetFunctionDescDelegate getFunctionDesc;
        /// <summary>
        /// Holds RfcGetFunctionName through the CatalogMarker delegate type. Its signature is a
        /// function description handle, a char buffer for the name and a ref ErrorInfo.
        /// </summary>
        private static CatalogMarker getFunctionName;
        private static GetFieldCountDelegate getFieldCount;
        private static GetFieldDescByIndexDelegate getFieldDescByIndex;
        private static GetFieldDescByNameDelegate getFieldDescByName;
        private static GetTypeDescDelegate getTypeDesc;
        private static DescribeTypeDelegate describeType;
        private static DescribeFunctionDelegate describeFunction;
        private static GetTypeLengthDelegate getTypeLength;
        private static GetTypeNameDelegate getTypeName;
        private static CreateFunctionDescDelegate createFunctionDesc;
        private static GetParameterCountDelegate getParameterCount;
        private static GetParameterDescByIndexDelegate getParameterDescByIndex;
        private static GetParameterDescByNameDelegate getParameterDescByName;
        private static DestroyFunctionDescDelegate destroyFunctionDesc;
        /// <summary>
        /// Configured library location. The LibrfcPath key sets it, and LoadLibraryPath reads it.
        /// The constructor starts it with an empty Value, which makes LoadLibraryPath skip the
        /// directory step and go straight to binding.
        /// </summary>
        private CDataMySqlProvider.ProviderInfo librfcPath;

        /// <summary>
        /// Static fields typed as the callback delegates. A delegate handed to native code as a
        /// callback has to stay reachable for as long as the library may invoke it, because the
        /// garbage collector does not see references held by native code. Static fields outlive any
        /// single instance of this class.
        /// </summary>
        protected static TransactionControlCallback TransactionControlHandler = null;
        protected static TransactionCommitCallback TransactionCommitHandler = null;
        protected static TransactionRollbackCallback TransactionRollbackHandler = null;
        protected static TransactionCleanupCallback TransactionCleanupHandler = null;
        protected static ServerFunctionCallback FunctionHandler = null;
        protected static TransactionCallbackDelegate CheckTransactionHandler = null;
        protected static TransactionCommitDelegate CommitTransactionHandler = null;
        protected static TransactionRollbackDelegate RollbackTransactionHandler = null;
        protected static TransactionConfirmDelegate ConfirmTransactionHandler = null;
        protected static InstallServerFunctionDelegate ServerFunctionHandler = null;

        /// <summary>
        /// ANSI imports from librfc32. CharSet.Ansi marshals each string argument as a narrow,
        /// null-terminated string in the system code page. The wrappers in this class never call
        /// these externs by name; they reach them only through the delegate fields bound in
        /// LoadLibraryPath.
        /// </summary>
        [DllImport("librfc32", EntryPoint="RfcGetTicket", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcGetTicket(IntPtr rfcHandle, [Out] StringBuilder rfcTicket);

        /// <summary>
        /// Error info is passed as a raw pointer rather than a struct. IsValidHandle therefore
        /// fills a native block with the serialized ClassicErrorInfo so that the library can write
        /// into it.
        /// </summary>
        [DllImport("librfc32", EntryPoint="RfcIsValidHandle", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcIsValidHandle(IntPtr rfcHandle, IntPtr errorInfo);

        [DllImport("librfc32", EntryPoint="RfcAbort", CharSet = CharSet.Ansi)]
        internal static extern void RfcAbort(IntPtr rfcHandle, string message);

        [DllImport("librfc32", EntryPoint="RfcClose", CharSet = CharSet.Ansi)]
        internal static extern void RfcClose(IntPtr rfcHandle);

        /// <summary>
        /// Returns a plain int code rather than RfcResultCode. GetAttributes passes that int back
        /// to its caller unchanged.
        /// </summary>
        [DllImport("librfc32", EntryPoint="RfcGetAttributes", CharSet = CharSet.Ansi)]
        internal static extern int RfcGetAttributes(IntPtr rfcHandle, IntPtr rfcAttributes);

        [DllImport("librfc32", EntryPoint="RfcLastErrorEx", CharSet = CharSet.Ansi)]
        internal static extern int RfcLastErrorEx(IntPtr errorInfo);

        /// <summary>
        /// Returns the connection handle as IntPtr. The error block pointer works as it does for
        /// RfcIsValidHandle, and OpenEx reads it back after the call.
        /// </summary>
        [DllImport("librfc32", EntryPoint="RfcOpenEx", CharSet = CharSet.Ansi)]
        internal static extern IntPtr RfcOpenEx(string connectString, IntPtr errorInfo);

        /// <summary>
        /// exception is a ref IntPtr that the library may set to point at a string; CallReceive
        /// decodes it after the call. The three descriptor sets are passed as pointers to native
        /// copies of their serialized bytes.
        /// </summary>
        [DllImport("librfc32", EntryPoint="RfcCallReceive", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcCallReceive(IntPtr rfcHandle, string functionName, IntPtr exporting, IntPtr importing, IntPtr tables, ref IntPtr exception);

        /// <summary>
        /// precision is passed by reference so that the library's value reaches the caller. Byte
        /// arrays are blittable and are pinned for the duration of the call, so bytes the library
        /// writes into bcd or chars land directly in the managed arrays.
        /// </summary>
        [DllImport("librfc32", EntryPoint="RfcConvertCharToBcd", CharSet = CharSet.Ansi)]
        internal static extern int RfcConvertCharToBcd(byte[] chars, int charLength, ref int precision, byte[] bcd, int bcdLength);

        [DllImport("librfc32", EntryPoint="RfcConvertBcdToChar", CharSet = CharSet.Ansi)]
        internal static extern int RfcConvertBcdToChar(byte[] bcd, int bcdLength, int decimals, byte[] chars, int charLength);

        [DllImport("librfc32", EntryPoint="RfcAcceptExt", CharSet = CharSet.Ansi)]
        internal static extern IntPtr RfcAcceptExt(string commandLine);

        [DllImport("librfc32", EntryPoint="RfcListen", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcListen(IntPtr rfcHandle);

        /// <summary>
        /// The four callbacks are marshalled to native function pointers. The managed delegates
        /// must remain reachable after this call returns, for as long as the library may call them.
        /// </summary>
        [DllImport("librfc32", EntryPoint="RfcInstallTransactionControl2", CharSet = CharSet.Ansi)]
        internal static extern void RfcInstallTransactionControl2(TransactionControlCallback handleCallback, TransactionCommitCallback commitCallback, TransactionRollbackCallback rollbackCallback, TransactionCleanupCallback cleanupCallback);

        /// <summary>
        /// The It* imports work on internal table handles. Row numbers and lengths are unsigned,
        /// and several return uint, which the classic wrappers cast to int.
        /// </summary>
        [DllImport("librfc32", EntryPoint="ItLengthRow", CharSet = CharSet.Ansi)]
        internal static extern uint ItLengthRow(IntPtr tableHandle);

        [DllImport("librfc32", EntryPoint="ItUpdateRow", CharSet = CharSet.Ansi)]
        internal static extern int ItUpdateRow(IntPtr tableHandle, uint rowNum, IntPtr buffer, uint lineLength);

        [DllImport("librfc32", EntryPoint="ItDeleteRow", CharSet = CharSet.Ansi)]
        internal static extern int ItDeleteRow(IntPtr tableHandle, uint rowNum);

        [DllImport("librfc32", EntryPoint="ItAppendRow", CharSet = CharSet.Ansi)]
        internal static extern int ItAppendRow(IntPtr tableHandle, IntPtr buffer, uint lineLength);

        [DllImport("librfc32", EntryPoint="RfcGetCallInfo", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcGetCallInfo(IntPtr rfcHandle, IntPtr callInfo);

        [DllImport("librfc32", EntryPoint="RfcDispatch", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcDispatch(IntPtr rfcHandle);

        [DllImport("librfc32", EntryPoint="RfcGetData", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcGetData(IntPtr rfcHandle, IntPtr parameters, IntPtr tables);

        /// <summary>
        /// Under CharSet.Ansi, a char[] is marshalled as an array of narrow characters. The wrapper
        /// therefore passes the caller's array without converting it.
        /// </summary>
        [DllImport("librfc32", EntryPoint="RfcInstallFunction", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcInstallFunction(char[] functionName, ServerFunctionCallback entryPoint, string description);

        [DllImport("librfc32", EntryPoint="RfcRaise", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcRaise(IntPtr rfcHandle, string exception);

        [DllImport("librfc32", EntryPoint="RfcSendData", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcSendData(IntPtr rfcHandle, IntPtr parameters, IntPtr tables);

        [DllImport("librfc32", EntryPoint="RfcCreateTransID", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcCreateTransID(IntPtr rfcHandle, IntPtr transactionId);

        [DllImport("librfc32", EntryPoint="RfcIndirectCallEx", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcIndirectCallEx(IntPtr rfcHandle, string functionName, IntPtr exporting, IntPtr tables, IntPtr transactionId);

        [DllImport("librfc32", EntryPoint="RfcConfirmTransID", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcConfirmTransID(IntPtr rfcHandle, IntPtr transactionId);

        /// <summary>
        /// Takes the timeout in seconds. SetSystemTimeout forwards the caller's value untouched.
        /// </summary>
        [DllImport("librfc32", EntryPoint="RfcSetSystemTimeout", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcSetSystemTimeout(int seconds);

        [DllImport("librfc32", EntryPoint="ItAppLine", CharSet = CharSet.Ansi)]
        internal static extern IntPtr ItAppLine(IntPtr tableHandle);

        /// <summary>
        /// Creates an internal table from a name, line length, initial length and extension.
        /// CreateInternalTable passes 0 as the extension on every call.
        /// </summary>
        [DllImport("librfc32", EntryPoint="ItCreate", CharSet = CharSet.Ansi)]
        internal static extern IntPtr ItCreate(string name, uint lineLength, uint initialLength, uint extension);

        [DllImport("librfc32", EntryPoint="ItFill", CharSet = CharSet.Ansi)]
        internal static extern uint ItFill(IntPtr tableHandle);

        [DllImport("librfc32", EntryPoint="ItDelete", CharSet = CharSet.Ansi)]
        internal static extern uint ItDelete(IntPtr tableHandle);

        [DllImport("librfc32", EntryPoint="ItGetLine", CharSet = CharSet.Ansi)]
        internal static extern IntPtr ItGetLine(IntPtr tableHandle, uint rowNum);

        [DllImport("librfc32", EntryPoint="ItLeng", CharSet = CharSet.Ansi)]
        internal static extern uint ItLeng(IntPtr tableHandle);

        [DllImport("librfc32", EntryPoint="ItPutLine", CharSet = CharSet.Ansi)]
        internal static extern int ItPutLine(IntPtr tableHandle, uint rowNum, IntPtr line);

        /// <summary>
        /// StructHandle is passed by reference, so the library can store a new value in it during
        /// the resize. ResizeXString hands the caller's variable straight through.
        /// </summary>
        [DllImport("librfc32", EntryPoint="RfcResizeXString", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcResizeXString(ref NativeApi.StructHandle xstring, int length);

        /// <summary>
        /// Unicode imports from librfc32u. CharSet.Unicode marshals strings as UTF-16, two bytes
        /// per character. For that reason SetCurrentRowIndex, ConvertBcdToChar and ConvertCharToBcd
        /// adjust lengths by a factor of two when isUnicodeMode is set.
        /// </summary>
        [DllImport("librfc32u", EntryPoint="RfcGetTicketU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcGetTicketU(IntPtr rfcHandle, [Out] StringBuilder rfcTicket);

        [DllImport("librfc32u", EntryPoint="RfcIsValidHandleU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcIsValidHandleU(IntPtr rfcHandle, IntPtr errorInfo);

        [DllImport("librfc32u", EntryPoint="RfcAbortU", CharSet = CharSet.Unicode)]
        internal static extern void RfcAbortU(IntPtr rfcHandle, string message);

        [DllImport("librfc32u", EntryPoint="RfcCloseU", CharSet = CharSet.Unicode)]
        internal static extern void RfcCloseU(IntPtr rfcHandle);

        [DllImport("librfc32u", EntryPoint="RfcGetAttributesU", CharSet = CharSet.Unicode)]
        internal static extern int RfcGetAttributesU(IntPtr rfcHandle, IntPtr rfcAttributes);

        [DllImport("librfc32u", EntryPoint="RfcLastErrorExU", CharSet = CharSet.Unicode)]
        internal static extern int RfcLastErrorExU(IntPtr errorInfo);

        [DllImport("librfc32u", EntryPoint="RfcOpenExU", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcOpenExU(string connectString, IntPtr errorInfo);

        [DllImport("librfc32u", EntryPoint="RfcCallReceiveU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcCallReceiveU(IntPtr rfcHandle, string functionName, IntPtr exporting, IntPtr importing, IntPtr tables, ref IntPtr exception);

        [DllImport("librfc32u", EntryPoint="RfcConvertCharToBcdU", CharSet = CharSet.Unicode)]
        internal static extern int RfcConvertCharToBcdU(byte[] chars, int charLength, ref int precision, byte[] bcd, int bcdLength);

        [DllImport("librfc32u", EntryPoint="RfcConvertBcdToCharU", CharSet = CharSet.Unicode)]
        internal static extern int RfcConvertBcdToCharU(byte[] bcd, int bcdLength, int decimals, byte[] chars, int charLength);

        [DllImport("librfc32u", EntryPoint="RfcAcceptExtU", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcAcceptExtU(string commandLine);

        [DllImport("librfc32u", EntryPoint="RfcListenU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcListenU(IntPtr rfcHandle);

        [DllImport("librfc32u", EntryPoint="RfcInstallTransactionControl2U", CharSet = CharSet.Unicode)]
        internal static extern void RfcInstallTransactionControl2U(TransactionControlCallback handleCallback, TransactionCommitCallback commitCallback, TransactionRollbackCallback rollbackCallback, TransactionCleanupCallback cleanupCallback);

        [DllImport("librfc32u", EntryPoint="ItLengthRowU", CharSet = CharSet.Unicode)]
        internal static extern uint ItLengthRowU(IntPtr tableHandle);

        [DllImport("librfc32u", EntryPoint="ItUpdateRowU", CharSet = CharSet.Unicode)]
        internal static extern int ItUpdateRowU(IntPtr tableHandle, uint rowNum, IntPtr buffer, uint lineLength);

        [DllImport("librfc32u", EntryPoint="ItDeleteRowU", CharSet = CharSet.Unicode)]
        internal static extern int ItDeleteRowU(IntPtr tableHandle, uint rowNum);

        [DllImport("librfc32u", EntryPoint="ItAppendRowU", CharSet = CharSet.Unicode)]
        internal static extern int ItAppendRowU(IntPtr tableHandle, IntPtr buffer, uint lineLength);

        [DllImport("librfc32u", EntryPoint="RfcGetCallInfoU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcGetCallInfoU(IntPtr rfcHandle, IntPtr callInfo);

        [DllImport("librfc32u", EntryPoint="RfcDispatchU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcDispatchU(IntPtr rfcHandle);

        [DllImport("librfc32u", EntryPoint="RfcGetDataU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcGetDataU(IntPtr rfcHandle, IntPtr parameters, IntPtr tables);

        /// <summary>
        /// Under CharSet.Unicode, a char[] is blittable and goes to the library as UTF-16
        /// characters with no conversion.
        /// </summary>
        [DllImport("librfc32u", EntryPoint="RfcInstallFunctionU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcInstallFunctionU(char[] functionName, ServerFunctionCallback entryPoint, string description);

        [DllImport("librfc32u", EntryPoint="RfcRaiseU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcRaiseU(IntPtr rfcHandle, string exception);

        [DllImport("librfc32u", EntryPoint="RfcSendDataU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcSendDataU(IntPtr rfcHandle, IntPtr parameters, IntPtr tables);

        [DllImport("librfc32u", EntryPoint="RfcCreateTransIDU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcCreateTransIDU(IntPtr rfcHandle, IntPtr transactionId);

        [DllImport("librfc32u", EntryPoint="RfcIndirectCallExU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcIndirectCallExU(IntPtr rfcHandle, string functionName, IntPtr exporting, IntPtr tables, IntPtr transactionId);

        [DllImport("librfc32u", EntryPoint="RfcConfirmTransIDU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcConfirmTransIDU(IntPtr rfcHandle, IntPtr transactionId);

        [DllImport("librfc32u", EntryPoint="RfcSetSystemTimeoutU", CharSet = CharSet.Unicode)]
        internal static extern RfcResultCode RfcSetSystemTimeoutU(int seconds);

        [DllImport("librfc32u", EntryPoint="ItAppLineU", CharSet = CharSet.Unicode)]
        internal static extern IntPtr ItAppLineU(IntPtr tableHandle);

        [DllImport("librfc32u", EntryPoint="ItCreateU", CharSet = CharSet.Unicode)]
        internal static extern IntPtr ItCreateU(string name, uint lineLength, uint initialLength, uint extension);

        [DllImport("librfc32u", EntryPoint="ItFillU", CharSet = CharSet.Unicode)]
        internal static extern uint ItFillU(IntPtr tableHandle);

        [DllImport("librfc32u", EntryPoint="ItDeleteU", CharSet = CharSet.Unicode)]
        internal static extern uint ItDeleteU(IntPtr tableHandle);

        [DllImport("librfc32u", EntryPoint="ItGetLineU", CharSet = CharSet.Unicode)]
        internal static extern IntPtr ItGetLineU(IntPtr tableHandle, uint rowNum);

        [DllImport("librfc32u", EntryPoint="ItLengU", CharSet = CharSet.Unicode)]
        internal static extern uint ItLengU(IntPtr tableHandle);

        [DllImport("librfc32u", EntryPoint="ItPutLineU", CharSet = CharSet.Unicode)]
        internal static extern int ItPutLineU(IntPtr tableHandle, uint rowNum, IntPtr line);

        [DllImport("librfc32u", EntryPoint="RfcResizeXStringU", CharSet = CharSet.Ansi)]
        internal static extern RfcResultCode RfcResizeXStringU(ref NativeApi.StructHandle xstring, int length);

        /// <summary>
        /// NetWeaver imports from sapnwrfc, all with CharSet.Unicode. Each reports failure through
        /// a ref NativeApi.ErrorInfo, and what the library writes there reaches the caller's
        /// struct. For that reason the NetWeaver wrappers need no byte-buffer round trip for
        /// errors.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcOpenConnection", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcOpenConnection([MarshalAs(UnmanagedType.LPArray)] NativeApi.ConnectParam[] connectionParams, uint paramCount, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// connectionParams is marshalled as a C array, and paramCount tells the library how many
        /// entries to read. paramCount must therefore not exceed the array's length.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcRegisterServer", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcRegisterServer([MarshalAs(UnmanagedType.LPArray)] NativeApi.ConnectParam[] connectionParams, uint paramCount, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// argc and argv arrive as a count and a single wide string passed by reference. A string
        /// the marshaller brings back after the call replaces the caller's variable.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcStartServer", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcStartServer(int argc, [MarshalAs(UnmanagedType.LPWStr)] ref string argv, [MarshalAs(UnmanagedType.LPArray)] NativeApi.ConnectParam[] paramList, uint paramCount, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcCloseConnection", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcCloseConnection(IntPtr rfcHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcResetServerContext", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcResetServerContext(IntPtr rfcHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetConnectionAttributes", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetConnectionAttributes(IntPtr rfcHandle, ref NativeApi.NetAttributes attributes, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcListenAndDispatch", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcListenAndDispatch(IntPtr rfcHandle, int timeout, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcInvoke", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcInvoke(IntPtr rfcHandle, IntPtr functionHandle, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// transactionId is a caller-sized char buffer. As a blittable Unicode char array it is
        /// pinned during the call, so characters the library writes appear in the caller's array.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcGetTransactionID", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetTransactionID(IntPtr rfcHandle, char[] transactionId, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// queueName is a string passed by reference. The marshaller can replace the caller's
        /// variable with the value it brings back after the call.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcCreateTransaction", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcCreateTransaction(IntPtr rfcHandle, char[] transactionId, ref string queueName, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcInvokeInTransaction", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcInvokeInTransaction(IntPtr transactionHandle, IntPtr functionHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSubmitTransaction", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSubmitTransaction(IntPtr transactionHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcConfirmTransaction", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcConfirmTransaction(IntPtr transactionHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcDestroyTransaction", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcDestroyTransaction(IntPtr transactionHandle, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// systemId comes first as a char buffer. InstallServerFunction and
        /// InstallTransactionHandlers both pass a one-element array holding only '\0'.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcInstallServerFunction", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcInstallServerFunction(char[] systemId, IntPtr functionDesc, InstallServerFunctionDelegate handler, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// The four NetWeaver transaction callbacks are marshalled as function pointers. Their
        /// managed delegates must stay reachable while the library can still call them.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcInstallTransactionHandlers", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcInstallTransactionHandlers(char[] systemId, TransactionCallbackDelegate onCheck, TransactionCommitDelegate onCommit, TransactionRollbackDelegate onRollback, TransactionConfirmDelegate onConfirm, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcCreateFunction", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcCreateFunction(IntPtr functionDesc, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcDestroyFunction", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcDestroyFunction(IntPtr functionHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcCreateStructure", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcCreateStructure(IntPtr typeDesc, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcCloneStructure", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcCloneStructure(IntPtr structureHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcDestroyStructure", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcDestroyStructure(IntPtr structureHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcCreateTable", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcCreateTable(IntPtr typeDesc, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcCloneTable", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcCloneTable(IntPtr tableHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcDestroyTable", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcDestroyTable(IntPtr tableHandle, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// Row-level calls that create or fetch rows return handles as IntPtr, not a code. The
        /// wrappers for these calls that log on success therefore check only error.Code.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcGetCurrentRow", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcGetCurrentRow(IntPtr tableHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcAppendNewRow", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcAppendNewRow(IntPtr tableHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcInsertNewRow", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcInsertNewRow(IntPtr tableHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcAppendRow", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcAppendRow(IntPtr tableHandle, IntPtr structureHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcInsertRow", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcInsertRow(IntPtr tableHandle, IntPtr structureHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcDeleteAllRows", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcDeleteAllRows(IntPtr tableHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcMoveToFirstRow", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcMoveToFirstRow(IntPtr tableHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcMoveToNextRow", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcMoveToNextRow(IntPtr tableHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetRowCount", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetRowCount(IntPtr tableHandle, ref uint rowCount, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// Each Get call takes a container handle and a field name. char[] and byte[] buffers are
        /// pinned during the call, so values the library writes appear in the caller's arrays.
        /// valueLength gives the buffer size the library may fill.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcGetChars", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetChars(IntPtr containerHandle, string name, char[] value, uint valueLength, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetNum", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetNum(IntPtr containerHandle, string name, char[] value, uint valueLength, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetDate", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetDate(IntPtr containerHandle, string name, string value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetTime", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetTime(IntPtr containerHandle, string name, string value, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// RfcGetString and RfcGetXString also return, through resultLength, the number of units
        /// actually written. The logging wrappers use that number to trim what they record.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcGetString", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetString(IntPtr containerHandle, string name, string value, uint valueLength, ref uint resultLength, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetBytes", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetBytes(IntPtr containerHandle, string name, byte[] value, uint valueLength, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetXString", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetXString(IntPtr containerHandle, string name, byte[] value, uint valueLength, ref uint resultLength, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetInt", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetInt(IntPtr containerHandle, string name, ref int value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetInt1", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetInt1(IntPtr containerHandle, string name, ref byte value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetInt2", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetInt2(IntPtr containerHandle, string name, ref short value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetFloat", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetFloat(IntPtr containerHandle, string name, ref double value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetDecF16", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetDecF16(IntPtr containerHandle, string name, byte[] value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetDecF34", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetDecF34(IntPtr containerHandle, string name, byte[] value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetStructure", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetStructure(IntPtr containerHandle, string name, ref IntPtr structureHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetTable", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetTable(IntPtr containerHandle, string name, ref IntPtr tableHandle, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// Returns the length of a string field through stringLength, without copying the string
        /// itself.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcGetStringLength", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetStringLength(IntPtr containerHandle, string name, ref uint stringLength, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// The Set calls mirror the Gets with values passed in. Scalars travel by value, and
        /// buffers carry an explicit length, except for DecF16, DecF34, dates and times.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcSetChars", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetChars(IntPtr containerHandle, string name, char[] value, uint valueLength, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetNum", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetNum(IntPtr containerHandle, string name, char[] value, uint valueLength, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetString", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetString(IntPtr containerHandle, string name, string value, uint valueLength, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetDate", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetDate(IntPtr containerHandle, string name, string value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetTime", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetTime(IntPtr containerHandle, string name, string value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetBytes", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetBytes(IntPtr containerHandle, string name, byte[] value, uint valueLength, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetXString", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetXString(IntPtr containerHandle, string name, byte[] value, uint valueLength, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetInt", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetInt(IntPtr containerHandle, string name, int value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetInt1", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetInt1(IntPtr containerHandle, string name, byte value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetInt2", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetInt2(IntPtr containerHandle, string name, short value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetFloat", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetFloat(IntPtr containerHandle, string name, double value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetDecF16", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetDecF16(IntPtr containerHandle, string name, byte[] value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetDecF34", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetDecF34(IntPtr containerHandle, string name, byte[] value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetStructure", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetStructure(IntPtr containerHandle, string name, IntPtr value, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcSetTable", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcSetTable(IntPtr containerHandle, string name, IntPtr value, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// Metadata calls. Function, type, field and parameter descriptions come back either as
        /// handles or filled into ref structs such as FieldDesc and FuncParamDesc.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcGetFunctionDesc", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcGetFunctionDesc(IntPtr rfcHandle, string functionName, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// name is a char buffer that the library fills in. GetFunctionName allocates 31 characters
        /// for it.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcGetFunctionName", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetFunctionName(IntPtr functionDesc, char[] name, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetFieldCount", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetFieldCount(IntPtr typeDesc, ref uint count, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetFieldDescByIndex", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetFieldDescByIndex(IntPtr typeDesc, uint index, ref NativeApi.FieldDesc fieldDesc, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetFieldDescByName", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetFieldDescByName(IntPtr typeDesc, string name, ref NativeApi.FieldDesc fieldDesc, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetTypeDesc", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcGetTypeDesc(IntPtr rfcHandle, string typeName, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcDescribeType", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcDescribeType(IntPtr dataHandle, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcDescribeFunction", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcDescribeFunction(IntPtr functionHandle, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// A type reports two lengths, one in bytes and one for the Unicode layout. Both come back
        /// by reference.
        /// </summary>
        [DllImport("sapnwrfc", EntryPoint="RfcGetTypeLength", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetTypeLength(IntPtr typeDesc, ref uint byteLength, ref uint unicodeLength, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetTypeName", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetTypeName(IntPtr typeDesc, string name, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcCreateFunctionDesc", CharSet = CharSet.Unicode)]
        internal static extern IntPtr RfcCreateFunctionDesc(string functionName, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetParameterCount", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetParameterCount(IntPtr functionDesc, ref uint count, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetParameterDescByIndex", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetParameterDescByIndex(IntPtr functionDesc, uint index, ref NativeApi.FuncParamDesc parameterDesc, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcGetParameterDescByName", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcGetParameterDescByName(IntPtr functionDesc, string name, ref NativeApi.FuncParamDesc parameterDesc, ref NativeApi.ErrorInfo errorInfo);

        [DllImport("sapnwrfc", EntryPoint="RfcDestroyFunctionDesc", CharSet = CharSet.Unicode)]
        internal static extern RfcReturnCode RfcDestroyFunctionDesc(IntPtr functionDesc, ref NativeApi.ErrorInfo errorInfo);

        /// <summary>
        /// Passes ac to the ExpectSession base and sets defaults: NetWeaver library selected,
        /// Unicode mode off, empty library path and every log flag off. With these defaults,
        /// GetAttachments would load sapnwrfc.dll, LoadLibraryPath would skip the directory step,
        /// and no log line is written.
        /// </summary>
        public SapRfcNative(Object aa, Object ac)
            : base(ac) {
            // The provider info must exist before Value is assigned below, and before
            // ApplyConfigProperty or LoadLibraryPath reads or writes it.
            librfcPath = new CDataMySqlProvider.ProviderInfo();
            isUnicodeMode = false;
            useSapNwRfc = true;
            librfcPath.Value = "";
            isRawDataLogged = false;
            isPerformanceLogged = false;
            isStructureParseLogged = false;
            isProcessLogged = false;
        }

        /// <summary>
        /// Each known key is read when IsValueRequest() is true and written otherwise. A write returns "".
        /// Boolean options are reported as "True" or "False". Unknown keys are passed to the base
        /// class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet params_r){
            // LibrfcPath: the full path location of the librfc32.dll file
            if (params_r.Is("LibrfcPath")){
                // A read returns the stored path as it is, including the empty value the
                // constructor sets.
                if(params_r.IsValueRequest()){
                    return librfcPath.Value;
                }
                else{
                    // Within this class, the path is read only by LoadLibraryPath. It has to be
                    // set before that method runs to have any effect there.
                    librfcPath.Value = (params_r.AsString() as string);
                    return "";
                }
            }
            else if(params_r.Is("LogRawData")){
                if(params_r.IsValueRequest()){
                    return isRawDataLogged ? "True" : "False";
                }
                else{
                    // Takes effect from the next wrapper call on, because every NetWeaver Get and
                    // Set wrapper reads the flag on each call.
                    isRawDataLogged = params_r.AsBool();
                    return "";
                }
            }
            else if(params_r.Is("LogPerformanceData")){
                if(params_r.IsValueRequest()){
                    return isPerformanceLogged ? "True" : "False";
                }
                else{
                    // Only LogTiming consults this flag, through GetCurrentTable.
                    isPerformanceLogged = params_r.AsBool();
                    return "";
                }
            }
            else if(params_r.Is("LogStructureParse")){
                if(params_r.IsValueRequest()){
                    return isStructureParseLogged ? "True" : "False";
                }
                else{
                    // Only LogStructureParse consults this flag, through GetTransactionMode.
                    isStructureParseLogged = params_r.AsBool();
                    return "";
                }
            }
            else if(params_r.Is("LogProcess")){
                if(params_r.IsValueRequest()){
                    return isProcessLogged ? "True" : "False";
                }
                else{
                    // Only LogProcess consults this flag, through GetTableCount.
                    isProcessLogged = params_r.AsBool();
                    return "";
                }
            }
            else{
                return base.ApplyConfigProperty(params_r);
            }
        }

        /// <summary>
        /// Makes a number from a DateTime, not from any native call. OpmlReader.GetTimestamp
        /// supplies the DateTime, MimeEnvelope.GetTicks turns it into a tick count, and dividing by
        /// 10000 converts 100-nanosecond ticks into milliseconds. For example, 25,000,000 ticks
        /// give 2,500. Two DateTime values less than 10000 ticks apart can map to the same result.
        /// This static method is unrelated to the GetTransactionId overload that calls the
        /// NetWeaver library.
        /// </summary>
        public static long GetTransactionId(){
            DateTime now = OpmlReader.GetTimestamp(722, 724);
            long milliseconds = MimeEnvelope.GetTicks(ref now, 216, 193) / 10000L;
            return milliseconds;
        }

        /// <summary>
        /// Every log helper in this class ends here. The base version discards the text, so logging
        /// produces output only where a subclass overrides this method.
        /// </summary>
        public virtual void WriteLog(string text){
        }
        /// <summary>
        /// Converts a character count into the unit the active library uses. In Unicode mode it is
        /// doubled, because each UTF-16 character is two bytes; in ANSI mode it is unchanged. For
        /// example, 10 becomes 20 in Unicode mode and stays 10 otherwise. Counts above
        /// 1,073,741,823 overflow an int when doubled.
        /// </summary>
        protected internal int SetCurrentRowIndex(int chars){
            if (this.isUnicodeMode){
                chars *= 2;
            }
            return chars;
        }
        /// <summary>
        /// GetTimeout reports isRawDataLogged. LogRawData uses it as its guard.
        /// </summary>
        public bool GetTimeout()
        {
            return this.isRawDataLogged;
        }
        /// <summary>
        /// GetCurrentTable reports isPerformanceLogged and serves as LogTiming's guard.
        /// </summary>
        public bool GetCurrentTable()
        {
            return this.isPerformanceLogged;
        }
        /// <summary>
        /// Writes one timing line when performance logging is on. functionName and op are joined
        /// with no separator, so any space between them must come from op. For example,
        /// LogTiming("RfcInvoke", " call", 42) writes "RfcInvoke call time cost: 42 milliseconds."
        /// </summary>
        public void LogTiming(string functionName, string op, long cursor_r)
        {
            if (!this.GetCurrentTable()){
                return;
            }
            TextBuffer2 text = new TextBuffer2();
            text.Append(functionName);
            text.Append(op);
            text.Append(" time cost: ");
            text.AppendLong(cursor_r);
            text.Append(" milliseconds.");
            this.WriteLog(text.GetText());
        }
        /// <summary>
        /// GetTransactionMode reports isStructureParseLogged and guards LogStructureParse.
        /// </summary>
        public bool GetTransactionMode()
        {
            return this.isStructureParseLogged;
        }
        /// <summary>
        /// Writes one tab-separated line for a parsed field: structure type, column name, offset,
        /// length, decimals and the exid character, each after its own label. Nothing is built when
        /// structure-parse logging is off.
        /// </summary>
        public void LogStructureParse(string structureType, string columnName, int offset, int length, int decimals, char exid)
        {
            if (!this.GetTransactionMode()){
                return;
            }
            TextBuffer2 eles = new TextBuffer2();
            eles.Append("StructureParse\tstructure type: ");
            eles.Append(structureType);
            eles.Append("\tcolumn name: ");
            eles.Append(columnName);
            eles.Append("\toffset: ");
            eles.v(offset);
            eles.Append("\tlength: ");
            eles.v(length);
            eles.Append("\tdecimals: ");
            eles.v(decimals);
            eles.Append("\texid: ");
            eles.Append(exid);
            this.WriteLog(eles.GetText());
        }
        /// <summary>
        /// GetTableCount reports isProcessLogged and guards LogProcess.
        /// </summary>
        public bool GetTableCount()
        {
            return this.isProcessLogged;
        }
        /// <summary>
        /// Writes "Process:" followed by a tab and the step text. For example, LogProcess("open")
        /// writes "Process:\topen".
        /// </summary>
        public void LogProcess(string step)
        {
            if (!this.GetTableCount()){
                return;
            }
            TextBuffer2 text = new TextBuffer2();
            text.Append("Process:\t");
            text.Append(step);
            this.WriteLog(text.GetText());
        }

        /// <summary>
        /// Must run before any wrapper is used, because it binds all the static delegate fields.
        /// When librfcPath.Value is non-empty, the directory handed to NativeApi.A depends on the
        /// path. If its file attributes include FileAttributes.Directory, the path itself is used.
        /// Otherwise the value comes from GetDirectoryOf applied to the path.
        /// </summary>
        protected internal void LoadLibraryPath() {
            if (EncodeStream.GetStringLength<string>(librfcPath.Value, 225, 214) > 0){
                string directory = "";
                if ((ConfigKeys4.GetFileAttributes<string>(librfcPath.Value, 'ɽ', 597) & FileAttributes.Directory) == FileAttributes.Directory){
                    directory = librfcPath.Value;
                }
                else{
                    directory = MelmeTro.includes.uploadCertModal_rst.GetDirectoryOf<string>(librfcPath.Value, 931, 'Ο');
                }
                // An empty directory result is skipped, so NativeApi.A only ever receives a
                // non-empty string.
                if (EncodeStream.GetStringLength<string>(directory, 948, 899) > 0){
                    NativeApi.A(directory);
                }
            }
            // Binding happens even when librfcPath is empty. Both the ANSI and Unicode sets are
            // bound regardless of isUnicodeMode, so switching the flag later needs no rebinding.
            // Calling this method again replaces each field with a new delegate to the same extern
            // method.
            getTicketAnsi = new GetTicketDelegate(RfcGetTicket);
            abortAnsi = new SetLogDelegate(RfcAbort);
            closeAnsi = new CloseConnectionDelegate(RfcClose);
            getAttributesAnsi = new ReceiveCallDelegate(RfcGetAttributes);
            lastErrorAnsi = new LastErrorDelegate(RfcLastErrorEx);
            openExAnsi = new OpenExDelegate(RfcOpenEx);
            isValidHandleAnsi = new OpenConnectionDelegate(RfcIsValidHandle);
            setSystemTimeoutAnsi = new SetSystemTimeoutDelegate(RfcSetSystemTimeout);
            convertBcdToCharAnsi = new ConvertBcdToCharDelegate(RfcConvertBcdToChar);
            convertCharToBcdAnsi = new ConvertCharToBcdDelegate(RfcConvertCharToBcd);
            resizeXStringAnsi = new ResizeXStringNativeDelegate(RfcResizeXString);
            callReceiveAnsi = new CallReceiveDelegate(RfcCallReceive);
            createTransIdAnsi = new CreateTransIdDelegate(RfcCreateTransID);
            indirectCallAnsi = new IndirectCallDelegate(RfcIndirectCallEx);
            confirmTransIdAnsi = new ConfirmTransIdDelegate(RfcConfirmTransID);
            acceptAnsi = new AcceptDelegate(RfcAcceptExt);
            listenAnsi = new ListenDelegate(RfcListen);
            installTransactionControlAnsi = new InstallTransactionControlDelegate(RfcInstallTransactionControl2);
            getCallInfoAnsi = new GetCallInfoDelegate(RfcGetCallInfo);
            dispatchAnsi = new DispatchDelegate(RfcDispatch);
            getDataAnsi = new GetDataDelegate(RfcGetData);
            installFunctionAnsi = new InstallFunctionDelegate(RfcInstallFunction);
            raiseAnsi = new RaiseDelegate(RfcRaise);
            sendDataAnsi = new SendDataDelegate(RfcSendData);
            appLineAnsi = new AppendLineDelegate(ItAppLine);
            itCreateAnsi = new CreateInternalTableDelegate(ItCreate);
            itFillAnsi = new FillTableDelegate(ItFill);
            itDeleteAnsi = new DeleteInternalTableDelegate(ItDelete);
            getLineAnsi = new GetLineDelegate(ItGetLine);
            itLengAnsi = new TableLengthDelegate(ItLeng);
            putLineAnsi = new PutLineDelegate(ItPutLine);
            lengthRowAnsi = new LengthRowDelegate(ItLengthRow);
            updateRowAnsi = new UpdateRowDelegate(ItUpdateRow);
            deleteRowAnsi = new DeleteRowDelegate(ItDeleteRow);
            appendRowAnsi = new AppendTableRowDelegate(ItAppendRow);
            // The Unicode bindings mirror the ANSI list entry for entry, with the U-suffixed
            // externs.
            getTicketUnicode = new GetTicketDelegate(RfcGetTicketU);
            abortUnicode = new SetLogDelegate(RfcAbortU);
            closeUnicode = new CloseConnectionDelegate(RfcCloseU);
            getAttributesUnicode = new ReceiveCallDelegate(RfcGetAttributesU);
            lastErrorUnicode = new LastErrorDelegate(RfcLastErrorExU);
            openExUnicode = new OpenExDelegate(RfcOpenExU);
            isValidHandleUnicode = new OpenConnectionDelegate(RfcIsValidHandleU);
            setSystemTimeoutUnicode = new SetSystemTimeoutDelegate(RfcSetSystemTimeoutU);
            convertBcdToCharUnicode = new ConvertBcdToCharDelegate(RfcConvertBcdToCharU);
            convertCharToBcdUnicode = new ConvertCharToBcdDelegate(RfcConvertCharToBcdU);
            resizeXStringUnicode = new ResizeXStringNativeDelegate(RfcResizeXStringU);
            callReceiveUnicode = new CallReceiveDelegate(RfcCallReceiveU);
            createTransIdUnicode = new CreateTransIdDelegate(RfcCreateTransIDU);
            indirectCallUnicode = new IndirectCallDelegate(RfcIndirectCallExU);
            confirmTransIdUnicode = new ConfirmTransIdDelegate(RfcConfirmTransIDU);
            acceptUnicode = new AcceptDelegate(RfcAcceptExtU);
            listenUnicode = new ListenDelegate(RfcListenU);
            installTransactionControlUnicode = new InstallTransactionControlDelegate(RfcInstallTransactionControl2U);
            getCallInfoUnicode = new GetCallInfoDelegate(RfcGetCallInfoU);
            dispatchUnicode = new DispatchDelegate(RfcDispatchU);
            getDataUnicode = new GetDataDelegate(RfcGetDataU);
            installFunctionUnicode = new InstallFunctionDelegate(RfcInstallFunctionU);
            raiseUnicode = new RaiseDelegate(RfcRaiseU);
            sendDataUnicode = new SendDataDelegate(RfcSendDataU);
            appLineUnicode = new AppendLineDelegate(ItAppLineU);
            itCreateUnicode = new CreateInternalTableDelegate(ItCreateU);
            itFillUnicode = new FillTableDelegate(ItFillU);
            itDeleteUnicode = new DeleteInternalTableDelegate(ItDeleteU);
            getLineUnicode = new GetLineDelegate(ItGetLineU);
            itLengUnicode = new TableLengthDelegate(ItLengU);
            putLineUnicode = new PutLineDelegate(ItPutLineU);
            lengthRowUnicode = new LengthRowDelegate(ItLengthRowU);
            updateRowUnicode = new UpdateRowDelegate(ItUpdateRowU);
            deleteRowUnicode = new DeleteRowDelegate(ItDeleteRowU);
            appendRowUnicode = new AppendTableRowDelegate(ItAppendRowU);
            // NetWeaver bindings. Once these lines have run, no NetWeaver wrapper reaches
            // SetNullHandlerError.
            openConnection = new OpenConnectionNwDelegate(RfcOpenConnection);
            registerServer = new RegisterServerDelegate(RfcRegisterServer);
            startServer = new StartServerDelegate(RfcStartServer);
            closeConnection = new CloseConnectionNwDelegate(RfcCloseConnection);
            resetServerContext = new ResetServerContextDelegate(RfcResetServerContext);
            getConnectionAttributes = new GetConnectionAttributesDelegate(RfcGetConnectionAttributes);
            listenAndDispatch = new ListenAndDispatchDelegate(RfcListenAndDispatch);
            invoke = new InvokeDelegate(RfcInvoke);
            getTransactionId = new GetTransactionIdDelegate(RfcGetTransactionID);
            createTransaction = new CreateTransactionDelegate(RfcCreateTransaction);
            invokeInTransaction = new InvokeInTransactionDelegate(RfcInvokeInTransaction);
            submitTransaction = new SubmitTransactionDelegate(RfcSubmitTransaction);
            confirmTransaction = new ConfirmTransactionDelegate(RfcConfirmTransaction);
            destroyTransaction = new DestroyTransactionNwDelegate(RfcDestroyTransaction);
            createFunction = new CreateFunctionDelegate(RfcCreateFunction);
            destroyFunction = new DestroyFunctionDelegate(RfcDestroyFunction);
            createStructure = new CreateStructureDelegate(RfcCreateStructure);
            cloneStructure = new CloneStructureDelegate(RfcCloneStructure);
            destroyStructure = new DestroyStructureDelegate(RfcDestroyStructure);
            createTable = new CreateTableDelegate(RfcCreateTable);
            cloneTable = new CloneTableDelegate(RfcCloneTable);
            destroyTable = new DestroyTableDelegate(RfcDestroyTable);
            getCurrentRow = new GetCurrentRowDelegate(RfcGetCurrentRow);
            appendNewRow = new DestroyTransactionDelegate(RfcAppendNewRow);
            insertNewRow = new InsertNewRowDelegate(RfcInsertNewRow);
            appendRow = new AppendRowDelegate(RfcAppendRow);
            insertRow = new InsertRowDelegate(RfcInsertRow);
            deleteAllRows = new DeleteAllRowsDelegate(RfcDeleteAllRows);
            moveToFirstRow = new MoveToFirstRowDelegate(RfcMoveToFirstRow);
            moveToNextRow = new MoveToNextRowDelegate(RfcMoveToNextRow);
            getRowCount = new GetRowCountDelegate(RfcGetRowCount);
            getChars = new GetCharsDelegate(RfcGetChars);
            getNum = new GetNumDelegate(RfcGetNum);
            getDate = new GetDateDelegate(RfcGetDate);
            getTime = new GetTimeDelegate(RfcGetTime);
            getString = new GetStringDelegate(RfcGetString);
            getBytes = new GetBytesDelegate(RfcGetBytes);
            getXString = new GetXStringDelegate(RfcGetXString);
            getInt = new GetIntDelegate(RfcGetInt);
            getInt1 = new GetInt1Delegate(RfcGetInt1);
            getInt2 = new GetInt2Delegate(RfcGetInt2);
            getFloat = new GetFloatDelegate(RfcGetFloat);
            getDecF16 = new GetDecF16Delegate(RfcGetDecF16);
            getDecF34 = new GetDecF34Delegate(RfcGetDecF34);
            getStructure = new GetStructureDelegate(RfcGetStructure);
            getTable = new GetTableDelegate(RfcGetTable);
            getStringLength = new GetStringLengthDelegate(RfcGetStringLength);
            setChars = new SetCharsDelegate(RfcSetChars);
            setNum = new SetNumDelegate(RfcSetNum);
            setString = new SetStringDelegate(RfcSetString);
            setDate = new SetDateDelegate(RfcSetDate);
            setTime = new SetTimeDelegate(RfcSetTime);
            setBytes = new SetBytesDelegate(RfcSetBytes);
            setXString = new SetXStringDelegate(RfcSetXString);
            setInt = new SetIntDelegate(RfcSetInt);
            setInt1 = new SetInt1Delegate(RfcSetInt1);
            setInt2 = new SetInt2Delegate(RfcSetInt2);
            setFloat = new SetFloatDelegate(RfcSetFloat);
            setDecF16 = new SetDecF16Delegate(RfcSetDecF16);
            setDecF34 = new SetDecF34Delegate(RfcSetDecF34);
            setStructure = new SetStructureDelegate(RfcSetStructure);
            setTable = new SetTableDelegate(RfcSetTable);
            getFunctionDesc = new GetFunctionDescDelegate(RfcGetFunctionDesc);
            getFunctionName = new CatalogMarker(RfcGetFunctionName);
            getFieldCount = new GetFieldCountDelegate(RfcGetFieldCount);
            getFieldDescByIndex = new GetFieldDescByIndexDelegate(RfcGetFieldDescByIndex);
            getFieldDescByName = new GetFieldDescByNameDelegate(RfcGetFieldDescByName);
            getTypeDesc = new GetTypeDescDelegate(RfcGetTypeDesc);
            describeType = new DescribeTypeDelegate(RfcDescribeType);
            describeFunction = new DescribeFunctionDelegate(RfcDescribeFunction);
            getTypeLength = new GetTypeLengthDelegate(RfcGetTypeLength);
            getTypeName = new GetTypeNameDelegate(RfcGetTypeName);
            createFunctionDesc = new CreateFunctionDescDelegate(RfcCreateFunctionDesc);
            getParameterCount = new GetParameterCountDelegate(RfcGetParameterCount);
            getParameterDescByIndex = new GetParameterDescByIndexDelegate(RfcGetParameterDescByIndex);
            getParameterDescByName = new GetParameterDescByNameDelegate(RfcGetParameterDescByName);
            destroyFunctionDesc = new DestroyFunctionDescDelegate(RfcDestroyFunctionDesc);
            installServerFunction = new InstallServerFunctionNwDelegate(RfcInstallServerFunction);
            installTransactionHandlers = new InstallTransactionHandlersDelegate(RfcInstallTransactionHandlers);
        }

        /// <summary>
        /// Classic calls take their error info as a raw pointer, so the struct makes a round trip.
        /// ErrorInfoToBytes serializes it with the layout for the current mode, and the bytes are
        /// copied into a native block. The library writes into that block, the bytes are copied
        /// back, and ErrorInfoFromBytes rebuilds error from them. When the delegate is unbound, the
        /// method returns SystemException without touching error.
        /// </summary>
        protected RfcResultCode IsValidHandle(IntPtr handle, ref NativeApi.ClassicErrorInfo error){
            OpenConnectionDelegate function = isUnicodeMode ? isValidHandleUnicode : isValidHandleAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            byte[] buffer = (byte[])RfcStructMarshaller.ErrorInfoToBytes(error, isUnicodeMode);
            IntPtr pointer = HopRecord.AllocateNativeBlock(buffer.Length, 105, 11);
            LocalFileService.CopyBuffer(buffer, 0, pointer, buffer.Length, 562, 'Ț');
            RfcResultCode result = function(handle, pointer);
            // The copy out has to come after the call and before the block goes to
            // IsErrFunction.U, because until then the block is the only place the library's writes
            // exist.
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(pointer, buffer, 0, buffer.Length, '¿', 253);
            IsErrFunction.U(pointer, 53, '0');
            // error is rebuilt from the returned bytes whether the call succeeded or failed, so
            // callers can read the library's error details from it in either case.
            RfcStructMarshaller.ErrorInfoFromBytes(buffer, ref error, isUnicodeMode);
            return result;
        }

        /// <summary>
        /// Passes message to the selected abort entry point. With no bound delegate, the call does
        /// nothing and reports nothing.
        /// </summary>
        protected void Abort(IntPtr handle, string message){
            SetLogDelegate function = isUnicodeMode ? abortUnicode : abortAnsi;
            if (function != null){
                function(handle, message);
            }
        }

        /// <summary>
        /// Passes the handle to the selected close entry point. With no bound delegate, the call
        /// does nothing and leaves the handle untouched.
        /// </summary>
        protected void Close(IntPtr handle){
            CloseConnectionDelegate function = isUnicodeMode ? closeUnicode : closeAnsi;
            if (function != null){
                function(handle);
            }
        }

        /// <summary>
        /// Uses the same byte round trip as IsValidHandle, but with the attribute serializers, so
        /// attributes is rebuilt from what the library wrote. Returns 1 when unbound, otherwise the
        /// library's int result.
        /// </summary>
        protected int GetAttributes(IntPtr handle, ref NativeApi.ClassicAttributes attributes){
            ReceiveCallDelegate function = isUnicodeMode ? getAttributesUnicode : getAttributesAnsi;
            if (function == null){
                return 1;
            }
            byte[] buffer = (byte[])RfcStructMarshaller.AttributesToBytes(attributes, isUnicodeMode);
            IntPtr pointer = HopRecord.AllocateNativeBlock(buffer.Length, 314, 344);
            LocalFileService.CopyBuffer(buffer, 0, pointer, buffer.Length, 210, 'ú');
            int result = function(handle, pointer);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(pointer, buffer, 0, buffer.Length, 'Ϸ', 949);
            IsErrFunction.U(pointer, 766, '˻');
            RfcStructMarshaller.AttributesFromBytes(buffer, ref attributes, isUnicodeMode);
            return result;
        }

        /// <summary>
        /// Fills error with the last classic error through the same round trip. Returns 0 when
        /// unbound, otherwise the library's int result.
        /// </summary>
        protected int LastErrorEx(ref NativeApi.ClassicErrorInfo error){
            LastErrorDelegate function = isUnicodeMode ? lastErrorUnicode : lastErrorAnsi;
            if (function == null){
                return 0;
            }
            byte[] buffer = (byte[])RfcStructMarshaller.ErrorInfoToBytes(error, isUnicodeMode);
            IntPtr pointer = HopRecord.AllocateNativeBlock(buffer.Length, 930, 960);
            LocalFileService.CopyBuffer(buffer, 0, pointer, buffer.Length, 391, 'Ư');
            int result = function(pointer);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(pointer, buffer, 0, buffer.Length, 'Ǫ', 424);
            IsErrFunction.U(pointer, 747, 'ˮ');
            RfcStructMarshaller.ErrorInfoFromBytes(buffer, ref error, isUnicodeMode);
            return result;
        }

        /// <summary>
        /// Opens a classic connection from a connect string and returns its handle, or IntPtr.Zero
        /// when unbound. After every bound call, error is rebuilt from the native block, whatever
        /// the handle is.
        /// </summary>
        protected IntPtr OpenEx(string connectString, ref NativeApi.ClassicErrorInfo error){
            OpenExDelegate function = isUnicodeMode ? openExUnicode : openExAnsi;
            if (function == null){
                return IntPtr.Zero;
            }
            byte[] buffer = (byte[])RfcStructMarshaller.ErrorInfoToBytes(error, isUnicodeMode);
            IntPtr pointer = HopRecord.AllocateNativeBlock(buffer.Length, 672, 706);
            LocalFileService.CopyBuffer(buffer, 0, pointer, buffer.Length, 48, '\u0018');
            IntPtr result = function(connectString, pointer);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(pointer, buffer, 0, buffer.Length, 'ɝ', 543);
            IsErrFunction.U(pointer, 939, 'ή');
            RfcStructMarshaller.ErrorInfoFromBytes(buffer, ref error, isUnicodeMode);
            return result;
        }

        /// <summary>
        /// An [Out] StringBuilder is marshalled as a buffer of the builder's capacity. The caller
        /// must therefore give the builder enough capacity for the ticket before calling.
        /// </summary>
        protected RfcResultCode GetTicket(IntPtr handle, StringBuilder ticket){
            GetTicketDelegate function = isUnicodeMode ? getTicketUnicode : getTicketAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            return function(handle, ticket);
        }

        /// <summary>
        /// charLength arrives as a byte count and is halved in Unicode mode before the call. For
        /// example, 32 becomes 16, and an odd 33 also becomes 16. bcdLength and decimals pass
        /// through unchanged. Returns -1 when unbound, otherwise the library's int result.
        /// </summary>
        public int ConvertBcdToChar(byte[] bcd, int bcdLength, int decimals, byte[] chars, int charLength){
            ConvertBcdToCharDelegate function = convertBcdToCharAnsi;
            if (isUnicodeMode){
                function = convertBcdToCharUnicode;
                charLength /= 2;
            }
            if (function == null){
                return -1;
            }
            return function(bcd, bcdLength, decimals, chars, charLength);
        }

        /// <summary>
        /// Mirrors ConvertBcdToChar. charLength is halved in Unicode mode, and precision is passed
        /// by reference so the library's value reaches the caller. A return of -1 means the
        /// delegate is unbound.
        /// </summary>
        public int ConvertCharToBcd(byte[] chars, int charLength, ref int precision, byte[] bcd, int bcdLength){
            ConvertCharToBcdDelegate function = convertCharToBcdAnsi;
            if (isUnicodeMode){
                function = convertCharToBcdUnicode;
                charLength /= 2;
            }
            if (function == null){
                return -1;
            }
            return function(chars, charLength, ref precision, bcd, bcdLength);
        }

        /// <summary>
        /// Passes the caller's StructHandle by reference, so any value the library stores in it
        /// replaces the caller's copy. Returns SystemException when unbound.
        /// </summary>
        public RfcResultCode ResizeXString(ref NativeApi.StructHandle xstring, int length){
            ResizeXStringNativeDelegate function = isUnicodeMode ? resizeXStringUnicode : resizeXStringAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            return function(ref xstring, length);
        }

        /// <summary>
        /// A classic call with three descriptor sets. exporting, importing and tables are each
        /// serialized to bytes and copied into their own native block. After the call, each block
        /// is copied back and deserialized into the same ref array, so the caller sees every value
        /// the library changed. The exception text comes back separately through exceptionPointer.
        /// </summary>
        protected RfcResultCode CallReceive(IntPtr handle, string functionName, ref NativeApi.ParamDesc[] exporting, ref NativeApi.ParamDesc[] importing, ref NativeApi.TableDesc[] tables, ref string exception){
            CallReceiveDelegate function = isUnicodeMode ? callReceiveUnicode : callReceiveAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            byte[] exportBuffer = (byte[])RfcStructMarshaller.ParametersToBytes(exporting);
            byte[] importBuffer = (byte[])RfcStructMarshaller.ParametersToBytes(importing);
            byte[] tableBuffer = (byte[])RfcStructMarshaller.TablesToBytes(tables);
            IntPtr exportPointer = HopRecord.AllocateNativeBlock(exportBuffer.Length, 222, 188);
            IntPtr importPointer = HopRecord.AllocateNativeBlock(importBuffer.Length, 768, 866);
            IntPtr tablePointer = HopRecord.AllocateNativeBlock(tableBuffer.Length, 282, 376);
            LocalFileService.CopyBuffer(exportBuffer, 0, exportPointer, exportBuffer.Length, 137, '¡');
            LocalFileService.CopyBuffer(importBuffer, 0, importPointer, importBuffer.Length, 563, 'ț');
            LocalFileService.CopyBuffer(tableBuffer, 0, tablePointer, tableBuffer.Length, 806, '̎');
            // Starts at zero so that an untouched pointer decodes as null: Marshal.PtrToStringUni
            // and PtrToStringAnsi both return null for IntPtr.Zero.
            IntPtr exceptionPointer = IntPtr.Zero;
            RfcResultCode result = function(handle, functionName, exportPointer, importPointer, tablePointer, ref exceptionPointer);
            // All three copies back happen before the blocks go to IsErrFunction.U. The later
            // deserialization reads only the managed buffers.
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(exportPointer, exportBuffer, 0, exportBuffer.Length, 'ψ', 906);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(importPointer, importBuffer, 0, importBuffer.Length, 'Ǉ', 389);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(tablePointer, tableBuffer, 0, tableBuffer.Length, 'ǃ', 385);
            IsErrFunction.U(exportPointer, 54, '3');
            IsErrFunction.U(importPointer, 838, '̓');
            IsErrFunction.U(tablePointer, 231, 'â');
            RfcStructMarshaller.ParametersFromBytes(exportBuffer, ref exporting);
            RfcStructMarshaller.ParametersFromBytes(importBuffer, ref importing);
            RfcStructMarshaller.TablesFromBytes(tableBuffer, ref tables);
            // The exception string is decoded in the encoding of the library in use: UTF-16 for
            // librfc32u, narrow characters for librfc32.
            if (isUnicodeMode){
                exception = Marshal.PtrToStringUni(exceptionPointer);
            }
            else{
                exception = Marshal.PtrToStringAnsi(exceptionPointer);
            }
            return result;
        }

        /// <summary>
        /// Forwards a timeout in seconds to the selected library. Returns SystemException when
        /// unbound.
        /// </summary>
        protected RfcResultCode SetSystemTimeout(int seconds){
            SetSystemTimeoutDelegate function = isUnicodeMode ? setSystemTimeoutUnicode : setSystemTimeoutAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            return function(seconds);
        }

        /// <summary>
        /// transactionId serves as an in/out character buffer. Its characters become a string, and
        /// ThreadNamer.l turns that string into the native pointer the library receives.
        /// Afterwards, up to transactionId.Length characters are read back in the current mode's
        /// encoding and copied to the start of the same array. Array positions past the end of the
        /// read text keep their old values.
        /// </summary>
        protected RfcResultCode CreateTransId(IntPtr handle, ref char[] transactionId){
            CreateTransIdDelegate function = isUnicodeMode ? createTransIdUnicode : createTransIdAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            string text = new string(transactionId);
            IntPtr pointer = IntPtr.Zero;
            if (isUnicodeMode){
                pointer = ThreadNamer.l<string>(text, 172, 252);
            }
            else{
                pointer = ThreadNamer.l<string>(text, 77, 28);
            }
            RfcResultCode result = function(handle, pointer);
            if (isUnicodeMode){
                text = MelmeTro.help.mft.pg_RSBenum_rst.ReadUnicodeString(pointer, transactionId.Length, 808, '̖');
            }
            else{
                text = ConnectorBase4.ReadAnsiString(pointer, transactionId.Length, 142, '×');
            }
            // The pointer is passed to KeyValueEntry.FreeNative only after the text has been read
            // from it. The following CopyTo then uses only the managed string.
            KeyValueEntry.FreeNative(pointer, 417, 422);
            text.CopyTo(0, transactionId, 0, text.Length);
            return result;
        }

        /// <summary>
        /// Combines the descriptor round trip of CallReceive, applied to exporting and tables, with
        /// the transaction-id round trip of CreateTransId. Unlike CallReceive, there are no
        /// importing parameters and no exception text.
        /// </summary>
        protected RfcResultCode IndirectCall(IntPtr handle, string functionName, ref NativeApi.ParamDesc[] exporting, ref NativeApi.TableDesc[] tables, ref char[] transactionId){
            IndirectCallDelegate function = isUnicodeMode ? indirectCallUnicode : indirectCallAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            byte[] exportBuffer = (byte[])RfcStructMarshaller.ParametersToBytes(exporting);
            byte[] tableBuffer = (byte[])RfcStructMarshaller.TablesToBytes(tables);
            IntPtr exportPointer = HopRecord.AllocateNativeBlock(exportBuffer.Length, 787, 881);
            IntPtr tablePointer = HopRecord.AllocateNativeBlock(tableBuffer.Length, 232, 138);
            LocalFileService.CopyBuffer(exportBuffer, 0, exportPointer, exportBuffer.Length, 524, 'Ȥ');
            LocalFileService.CopyBuffer(tableBuffer, 0, tablePointer, tableBuffer.Length, 39, '\u000F');
            string text = new string(transactionId);
            IntPtr transactionPointer = IntPtr.Zero;
            if (isUnicodeMode){
                transactionPointer = ThreadNamer.l<string>(text, 914, 962);
            }
            else{
                transactionPointer = ThreadNamer.l<string>(text, 179, 226);
            }
            RfcResultCode result = function(handle, functionName, exportPointer, tablePointer, transactionPointer);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(exportPointer, exportBuffer, 0, exportBuffer.Length, '˶', 692);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(tablePointer, tableBuffer, 0, tableBuffer.Length, 'Ł', 259);
            if (isUnicodeMode){
                text = MelmeTro.help.mft.pg_RSBenum_rst.ReadUnicodeString(transactionPointer, transactionId.Length, 434, 'ƌ');
            }
            else{
                text = ConnectorBase4.ReadAnsiString(transactionPointer, transactionId.Length, 717, 'ʔ');
            }
            // The three native blocks are freed before parsing. Parsing reads only the managed
            // copies made above, so it no longer needs the blocks.
            Marshal.FreeHGlobal(exportPointer);
            Marshal.FreeHGlobal(tablePointer);
            Marshal.FreeCoTaskMem(transactionPointer);
            text.CopyTo(0, transactionId, 0, text.Length);
            RfcStructMarshaller.ParametersFromBytes(exportBuffer, ref exporting);
            RfcStructMarshaller.TablesFromBytes(tableBuffer, ref tables);
            return result;
        }

        /// <summary>
        /// The same transaction-id round trip as CreateTransId, but through the confirm entry
        /// point. The library's text replaces the leading characters of transactionId.
        /// </summary>
        protected RfcResultCode ConfirmTransId(IntPtr handle, ref char[] transactionId){
            ConfirmTransIdDelegate function = isUnicodeMode ? confirmTransIdUnicode : confirmTransIdAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            string text = new string(transactionId);
            IntPtr pointer = IntPtr.Zero;
            if (isUnicodeMode){
                pointer = ThreadNamer.l<string>(text, 594, 514);
            }
            else{
                pointer = ThreadNamer.l<string>(text, 171, 250);
            }
            RfcResultCode result = function(handle, pointer);
            if (isUnicodeMode){
                text = MelmeTro.help.mft.pg_RSBenum_rst.ReadUnicodeString(pointer, transactionId.Length, 341, 'ū');
            }
            else{
                text = ConnectorBase4.ReadAnsiString(pointer, transactionId.Length, 457, 'Ɛ');
            }
            KeyValueEntry.FreeNative(pointer, 116, 115);
            text.CopyTo(0, transactionId, 0, text.Length);
            return result;
        }

        /// <summary>
        /// Returns the handle that the accept entry point produces for commandLine, or IntPtr.Zero
        /// when unbound.
        /// </summary>
        protected IntPtr Accept(string commandLine){
            AcceptDelegate function = isUnicodeMode ? acceptUnicode : acceptAnsi;
            if (function == null){
                return IntPtr.Zero;
            }
            return function(commandLine);
        }

        /// <summary>
        /// Passes the handle to the selected listen entry point. Returns SystemException when
        /// unbound.
        /// </summary>
        protected RfcResultCode Listen(IntPtr handle){
            ListenDelegate function = isUnicodeMode ? listenUnicode : listenAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            return function(handle);
        }

        /// <summary>
        /// Registers the four classic transaction callbacks with the selected library. Nothing
        /// happens when unbound. The delegates become function pointers, so the caller must keep
        /// them reachable for as long as the library may call them.
        /// </summary>
        protected void InstallTransactionControl(TransactionControlCallback handleCallback, TransactionCommitCallback commitCallback, TransactionRollbackCallback rollbackCallback, TransactionCleanupCallback cleanupCallback){
            InstallTransactionControlDelegate function = isUnicodeMode ? installTransactionControlUnicode : installTransactionControlAnsi;
            if (function != null){
                function(handleCallback, commitCallback, rollbackCallback, cleanupCallback);
            }
        }

        /// <summary>
        /// Returns the row length of an internal table as an int, or -1 when unbound. The native
        /// uint is cast to int, so values above int.MaxValue do not fit in the result.
        /// </summary>
        protected int GetLengthRow(IntPtr table){
            LengthRowDelegate function = isUnicodeMode ? lengthRowUnicode : lengthRowAnsi;
            if (function == null){
                return -1;
            }
            return (int)function(table);
        }

        /// <summary>
        /// Forwards table, row, buffer and lineLength to the update entry point and returns its int
        /// result, or -1 when unbound.
        /// </summary>
        protected int UpdateRow(IntPtr table, uint row, IntPtr buffer, uint lineLength){
            UpdateRowDelegate function = isUnicodeMode ? updateRowUnicode : updateRowAnsi;
            if (function == null){
                return -1;
            }
            return function(table, row, buffer, lineLength);
        }

        /// <summary>
        /// Forwards the table and row number to the delete entry point. Returns -1 when unbound.
        /// </summary>
        protected int DeleteRow(IntPtr table, uint row){
            DeleteRowDelegate function = isUnicodeMode ? deleteRowUnicode : deleteRowAnsi;
            if (function == null){
                return -1;
            }
            return function(table, row);
        }

        /// <summary>
        /// Forwards the table, buffer and lineLength to the append entry point. Returns -1 when
        /// unbound.
        /// </summary>
        protected int AppendTableRow(IntPtr table, IntPtr buffer, uint lineLength){
            AppendTableRowDelegate function = isUnicodeMode ? appendRowUnicode : appendRowAnsi;
            if (function == null){
                return -1;
            }
            return function(table, buffer, lineLength);
        }

        /// <summary>
        /// Uses the same byte round trip as IsValidHandle with the call-info serializers, so
        /// callInfo is rebuilt from what the library wrote. Returns SystemException when unbound.
        /// </summary>
        protected RfcResultCode GetCallInfo(IntPtr handle, ref NativeApi.ClassicCallInfo callInfo){
            GetCallInfoDelegate function = isUnicodeMode ? getCallInfoUnicode : getCallInfoAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            byte[] buffer = (byte[])RfcStructMarshaller.CallInfoToBytes(callInfo, isUnicodeMode);
            IntPtr pointer = HopRecord.AllocateNativeBlock(buffer.Length, 168, 202);
            LocalFileService.CopyBuffer(buffer, 0, pointer, buffer.Length, 716, 'ˤ');
            RfcResultCode result = function(handle, pointer);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(pointer, buffer, 0, buffer.Length, 'Ǝ', 460);
            IsErrFunction.U(pointer, 607, 'ɚ');
            RfcStructMarshaller.CallInfoFromBytes(buffer, ref callInfo, isUnicodeMode);
            return result;
        }

        /// <summary>
        /// Passes the handle to the selected dispatch entry point. Returns SystemException when
        /// unbound.
        /// </summary>
        protected RfcResultCode Dispatch(IntPtr handle){
            DispatchDelegate function = isUnicodeMode ? dispatchUnicode : dispatchAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            return function(handle);
        }

        /// <summary>
        /// Follows the CallReceive pattern without importing parameters or exception text.
        /// parameters and tables are serialized, copied into native blocks the library can write
        /// to, copied back and rebuilt into the caller's arrays. The blocks are freed with
        /// Marshal.FreeHGlobal before the managed buffers are parsed.
        /// </summary>
        protected RfcResultCode GetData(IntPtr handle, ref NativeApi.ParamDesc[] parameters, ref NativeApi.TableDesc[] tables){
            GetDataDelegate function = isUnicodeMode ? getDataUnicode : getDataAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            byte[] parameterBuffer = (byte[])RfcStructMarshaller.ParametersToBytes(parameters);
            byte[] tableBuffer = (byte[])RfcStructMarshaller.TablesToBytes(tables);
            IntPtr parameterPointer = HopRecord.AllocateNativeBlock(parameterBuffer.Length, 171, 201);
            IntPtr tablePointer = HopRecord.AllocateNativeBlock(tableBuffer.Length, 520, 618);
            LocalFileService.CopyBuffer(parameterBuffer, 0, parameterPointer, parameterBuffer.Length, 832, 'ͨ');
            LocalFileService.CopyBuffer(tableBuffer, 0, tablePointer, tableBuffer.Length, 483, 'ǋ');
            RfcResultCode result = function(handle, parameterPointer, tablePointer);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(parameterPointer, parameterBuffer, 0, parameterBuffer.Length, '͟', 797);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(tablePointer, tableBuffer, 0, tableBuffer.Length, '˩', 683);
            Marshal.FreeHGlobal(parameterPointer);
            Marshal.FreeHGlobal(tablePointer);
            RfcStructMarshaller.ParametersFromBytes(parameterBuffer, ref parameters);
            RfcStructMarshaller.TablesFromBytes(tableBuffer, ref tables);
            return result;
        }

        /// <summary>
        /// The selected library marshals functionName in its own encoding. entryPoint becomes a
        /// function pointer and must stay reachable after this method returns, for as long as the
        /// library may call it.
        /// </summary>
        protected RfcResultCode InstallFunction(char[] functionName, ServerFunctionCallback entryPoint, string description){
            InstallFunctionDelegate function = isUnicodeMode ? installFunctionUnicode : installFunctionAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            return function(functionName, entryPoint, description);
        }

        /// <summary>
        /// Passes the exception name to the selected raise entry point. Returns SystemException
        /// when unbound.
        /// </summary>
        protected RfcResultCode Raise(IntPtr handle, string exception){
            RaiseDelegate function = isUnicodeMode ? raiseUnicode : raiseAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            return function(handle, exception);
        }

        /// <summary>
        /// Follows the same flow as GetData, but with the send entry point. parameters and tables
        /// are rebuilt from the native blocks after the call, so any change the library makes
        /// reaches the caller.
        /// </summary>
        protected RfcResultCode SendData(IntPtr handle, ref NativeApi.ParamDesc[] parameters, ref NativeApi.TableDesc[] tables){
            SendDataDelegate function = isUnicodeMode ? sendDataUnicode : sendDataAnsi;
            if (function == null){
                return RfcResultCode.SystemException;
            }
            byte[] parameterBuffer = (byte[])RfcStructMarshaller.ParametersToBytes(parameters);
            byte[] tableBuffer = (byte[])RfcStructMarshaller.TablesToBytes(tables);
            IntPtr parameterPointer = HopRecord.AllocateNativeBlock(parameterBuffer.Length, 415, 509);
            IntPtr tablePointer = HopRecord.AllocateNativeBlock(tableBuffer.Length, 697, 731);
            LocalFileService.CopyBuffer(parameterBuffer, 0, parameterPointer, parameterBuffer.Length, 880, '͘');
            LocalFileService.CopyBuffer(tableBuffer, 0, tablePointer, tableBuffer.Length, 817, '̙');
            RfcResultCode result = function(handle, parameterPointer, tablePointer);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(parameterPointer, parameterBuffer, 0, parameterBuffer.Length, '3', 113);
            MelmeTro.help.mft.pg_edifactacksoriginator_rst.CopyFromPointer(tablePointer, tableBuffer, 0, tableBuffer.Length, 'ɋ', 521);
            Marshal.FreeHGlobal(parameterPointer);
            Marshal.FreeHGlobal(tablePointer);
            RfcStructMarshaller.ParametersFromBytes(parameterBuffer, ref parameters);
            RfcStructMarshaller.TablesFromBytes(tableBuffer, ref tables);
            return result;
        }

        /// <summary>
        /// Returns the pointer that the append-line entry point gives for table, or IntPtr.Zero
        /// when unbound.
        /// </summary>
        protected IntPtr AppendLine(IntPtr table){
            AppendLineDelegate function = isUnicodeMode ? appLineUnicode : appLineAnsi;
            if (function == null){
                return IntPtr.Zero;
            }
            return function(table);
        }

        /// <summary>
        /// Passes 0 as the fourth argument, extension, on every call. name, lineLength and
        /// initialLength come from the caller.
        /// </summary>
        protected IntPtr CreateInternalTable(string name, uint lineLength, uint initialLength){
            CreateInternalTableDelegate function = isUnicodeMode ? itCreateUnicode : itCreateAnsi;
            if (function == null){
                return IntPtr.Zero;
            }
            return function(name, lineLength, initialLength, 0u);
        }

        /// <summary>
        /// Casts the native uint result to int. Returns -1 when unbound.
        /// </summary>
        protected int FillTable(IntPtr table){
            FillTableDelegate function = isUnicodeMode ? itFillUnicode : itFillAnsi;
            if (function == null){
                return -1;
            }
            return (int)function(table);
        }

        /// <summary>
        /// Casts the native uint result to int. Returns -1 when unbound.
        /// </summary>
        protected int DeleteInternalTable(IntPtr table){
            DeleteInternalTableDelegate function = isUnicodeMode ? itDeleteUnicode : itDeleteAnsi;
            if (function == null){
                return -1;
            }
            return (int)function(table);
        }

        /// <summary>
        /// Returns the pointer that the get-line entry point gives for the row, or IntPtr.Zero when
        /// unbound.
        /// </summary>
        protected IntPtr GetLine(IntPtr table, uint row){
            GetLineDelegate function = isUnicodeMode ? getLineUnicode : getLineAnsi;
            if (function == null){
                return IntPtr.Zero;
            }
            return function(table, row);
        }

        /// <summary>
        /// Casts the table length from uint to int. Returns -1 when unbound.
        /// </summary>
        protected int GetTableLength(IntPtr table){
            TableLengthDelegate function = isUnicodeMode ? itLengUnicode : itLengAnsi;
            if (function == null){
                return -1;
            }
            return (int)function(table);
        }

        /// <summary>
        /// Forwards table, row and the line pointer to the put-line entry point. Returns -1 when
        /// unbound.
        /// </summary>
        protected int PutLine(IntPtr table, uint row, IntPtr line){
            PutLineDelegate function = isUnicodeMode ? putLineUnicode : putLineAnsi;
            if (function == null){
                return -1;
            }
            return function(table, row, line);
        }

        /// <summary>
        /// Sets the pattern that every NetWeaver wrapper follows. A bound delegate is called
        /// directly with the caller's ErrorInfo. An unbound one leads to SetNullHandlerError and
        /// IntPtr.Zero. parameters is taken by ref, but only the array is passed on, and count must
        /// not exceed its length because the library reads count entries.
        /// </summary>
        public IntPtr OpenConnectionEx(ref NativeApi.ConnectParam[] parameters, uint count, ref NativeApi.ErrorInfo error){
            if (openConnection == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return openConnection(parameters, count, ref error);
        }

        /// <summary>
        /// Has the same contract as OpenConnectionEx, applied to the register-server entry point.
        /// </summary>
        public IntPtr RegisterServerEx(ref NativeApi.ConnectParam[] parameters, uint count, ref NativeApi.ErrorInfo error){
            if (registerServer == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return registerServer(parameters, count, ref error);
        }

        /// <summary>
        /// argv is forwarded by reference, so a string that comes back from the marshaller replaces
        /// the caller's variable. parameters and count follow the same rule as in OpenConnectionEx.
        /// </summary>
        public IntPtr StartServerEx(int argc, ref string argv, ref NativeApi.ConnectParam[] parameters, uint count, ref NativeApi.ErrorInfo error){
            if (startServer == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return startServer(argc, ref argv, parameters, count, ref error);
        }

        /// <summary>
        /// Returns UnknownError when unbound, matching the code that SetNullHandlerError writes
        /// into error. Otherwise returns the library's own code.
        /// </summary>
        public RfcReturnCode CloseConnection(IntPtr handle, ref NativeApi.ErrorInfo error){
            if (closeConnection == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return closeConnection(handle, ref error);
        }

        /// <summary>
        /// Forwards the handle and ErrorInfo to the reset entry point. Returns UnknownError when
        /// unbound.
        /// </summary>
        public RfcReturnCode ResetServerContext(IntPtr handle, ref NativeApi.ErrorInfo error){
            if (resetServerContext == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return resetServerContext(handle, ref error);
        }

        /// <summary>
        /// attributes is filled by reference, so the caller's struct holds the library's values
        /// after a bound call.
        /// </summary>
        public RfcReturnCode GetConnectionAttributes(IntPtr handle, ref NativeApi.NetAttributes attributes, ref NativeApi.ErrorInfo error){
            if (getConnectionAttributes == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return getConnectionAttributes(handle, ref attributes, ref error);
        }

        /// <summary>
        /// timeout is passed through as an int. Any RfcReturnCode the library produces comes back
        /// unchanged.
        /// </summary>
        public RfcReturnCode ListenAndDispatch(IntPtr handle, int timeout, ref NativeApi.ErrorInfo error){
            if (listenAndDispatch == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return listenAndDispatch(handle, timeout, ref error);
        }

        /// <summary>
        /// Forwards the connection handle and function handle to RfcInvoke. Returns UnknownError
        /// when unbound.
        /// </summary>
        public RfcReturnCode InvokeFunction(IntPtr handle, IntPtr function, ref NativeApi.ErrorInfo error){
            if (invoke == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return invoke(handle, function, ref error);
        }

        /// <summary>
        /// This overload asks the library to fill transactionId, a char array that the caller sizes
        /// and that is pinned during the call.
        /// </summary>
        public RfcReturnCode GetTransactionId(IntPtr handle, char[] transactionId, ref NativeApi.ErrorInfo error){
            if (getTransactionId == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return getTransactionId(handle, transactionId, ref error);
        }

        /// <summary>
        /// transactionId is passed as the caller filled it, and queueName by reference. Returns the
        /// transaction handle, or IntPtr.Zero when unbound.
        /// </summary>
        public IntPtr CreateTransaction(IntPtr handle, char[] transactionId, ref string queueName, ref NativeApi.ErrorInfo error){
            if (createTransaction == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return createTransaction(handle, transactionId, ref queueName, ref error);
        }

        /// <summary>
        /// InvokeInTransaction, SubmitTransaction, ConfirmTransaction and DestroyTransaction all
        /// take the transaction handle returned by CreateTransaction. Each returns the library's
        /// code unchanged, or UnknownError when unbound.
        /// </summary>
        public RfcReturnCode InvokeInTransaction(IntPtr transaction, IntPtr function, ref NativeApi.ErrorInfo error){
            if (invokeInTransaction == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return invokeInTransaction(transaction, function, ref error);
        }

        public RfcReturnCode SubmitTransaction(IntPtr transaction, ref NativeApi.ErrorInfo error){
            if (submitTransaction == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return submitTransaction(transaction, ref error);
        }

        public RfcReturnCode ConfirmTransaction(IntPtr transaction, ref NativeApi.ErrorInfo error){
            if (confirmTransaction == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return confirmTransaction(transaction, ref error);
        }

        /// <summary>
        /// Backed by destroyTransaction, whose type is DestroyTransactionNwDelegate. The similarly
        /// named DestroyTransactionDelegate type is the one used for appendNewRow.
        /// </summary>
        public RfcReturnCode DestroyTransaction(IntPtr transaction, ref NativeApi.ErrorInfo error){
            if (destroyTransaction == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return destroyTransaction(transaction, ref error);
        }

        /// <summary>
        /// Creates a function handle from a description handle. Like the other handle-returning
        /// wrappers, it returns IntPtr.Zero when unbound and leaves the caller to judge success
        /// from error.Code.
        /// </summary>
        public IntPtr CreateFunction(IntPtr functionDesc, ref NativeApi.ErrorInfo error){
            if (createFunction == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return createFunction(functionDesc, ref error);
        }

        /// <summary>
        /// Forwards the function handle to RfcDestroyFunction. Returns UnknownError when unbound.
        /// </summary>
        public RfcReturnCode DestroyFunction(IntPtr function, ref NativeApi.ErrorInfo error){
            if (destroyFunction == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return destroyFunction(function, ref error);
        }

        /// <summary>
        /// Returns a structure handle for the given type description, or IntPtr.Zero when unbound.
        /// </summary>
        public IntPtr CreateStructure(IntPtr typeDesc, ref NativeApi.ErrorInfo error){
            if (createStructure == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return createStructure(typeDesc, ref error);
        }

        /// <summary>
        /// Returns the handle of the copy made by RfcCloneStructure, or IntPtr.Zero when unbound.
        /// </summary>
        public IntPtr CloneStructure(IntPtr structure, ref NativeApi.ErrorInfo error){
            if (cloneStructure == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return cloneStructure(structure, ref error);
        }

        /// <summary>
        /// Forwards the structure handle to RfcDestroyStructure. Returns UnknownError when unbound.
        /// </summary>
        public RfcReturnCode DestroyStructure(IntPtr structure, ref NativeApi.ErrorInfo error){
            if (destroyStructure == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return destroyStructure(structure, ref error);
        }

        /// <summary>
        /// Returns a table handle for the given type description, or IntPtr.Zero when unbound.
        /// </summary>
        public IntPtr CreateTable(IntPtr typeDesc, ref NativeApi.ErrorInfo error){
            if (createTable == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return createTable(typeDesc, ref error);
        }

        /// <summary>
        /// Returns the handle from RfcCloneTable, or IntPtr.Zero when unbound.
        /// </summary>
        public IntPtr CloneTable(IntPtr table, ref NativeApi.ErrorInfo error){
            if (cloneTable == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return cloneTable(table, ref error);
        }

        /// <summary>
        /// Forwards the table handle to RfcDestroyTable. Returns UnknownError when unbound.
        /// </summary>
        public RfcReturnCode DestroyTable(IntPtr table, ref NativeApi.ErrorInfo error){
            if (destroyTable == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return destroyTable(table, ref error);
        }

        /// <summary>
        /// Returns the row handle from RfcGetCurrentRow, or IntPtr.Zero when unbound.
        /// </summary>
        public IntPtr GetCurrentRow(IntPtr table, ref NativeApi.ErrorInfo error){
            if (getCurrentRow == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return getCurrentRow(table, ref error);
        }

        /// <summary>
        /// The native call returns a row handle rather than a code, so success is judged only by
        /// error.Code.
        /// </summary>
        public IntPtr AppendNewRow(string source, string container, IntPtr table, ref NativeApi.ErrorInfo error){
            if (appendNewRow == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            IntPtr row = appendNewRow(table, ref error);
            // The log line has an empty name, and its value is the fixed text "Append New Row.",
            // since there is no field value to record.
            if (isRawDataLogged && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcAppendNewRow", container, "", "Append New Row.");
            }
            return row;
        }

        /// <summary>
        /// Unlike AppendNewRow, this wrapper takes no source or container and never logs.
        /// </summary>
        public IntPtr InsertNewRow(IntPtr table, ref NativeApi.ErrorInfo error){
            if (insertNewRow == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return insertNewRow(table, ref error);
        }

        /// <summary>
        /// Forwards the table and structure handles to RfcAppendRow. Returns UnknownError when
        /// unbound.
        /// </summary>
        public RfcReturnCode AppendRow(IntPtr table, IntPtr structure, ref NativeApi.ErrorInfo error){
            if (appendRow == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return appendRow(table, structure, ref error);
        }

        /// <summary>
        /// Forwards the table and structure handles to RfcInsertRow. Returns UnknownError when
        /// unbound.
        /// </summary>
        public RfcReturnCode InsertRow(IntPtr table, IntPtr structure, ref NativeApi.ErrorInfo error){
            if (insertRow == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return insertRow(table, structure, ref error);
        }

        public RfcReturnCode DeleteAllRows(string source, string container, IntPtr table, ref NativeApi.ErrorInfo error){
            if (deleteAllRows == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = deleteAllRows(table, ref error);
            // Get-style wrappers log only when both the return code and error.Code report Ok, so
            // failed calls leave no raw value in the log.
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                // The value column carries fixed text, because there is no field value to record.
                this.LogRawData(source, "RfcDeleteAllRows", container, "", "Delete all Rows.");
            }
            return result;
        }

        /// <summary>
        /// Logs on success with an empty name and the fixed text "Move to First Row." as the value.
        /// </summary>
        public RfcReturnCode MoveToFirstRow(string source, string container, IntPtr table, ref NativeApi.ErrorInfo error){
            if (moveToFirstRow == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = moveToFirstRow(table, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcMoveToFirstRow", container, "", "Move to First Row.");
            }
            return result;
        }

        /// <summary>
        /// Whatever code the library reports passes through unchanged, and this wrapper never logs.
        /// </summary>
        public RfcReturnCode MoveToNextRow(IntPtr table, ref NativeApi.ErrorInfo error){
            if (moveToNextRow == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return moveToNextRow(table, ref error);
        }

        /// <summary>
        /// On success, the log line uses container both as the container and as the name, with the
        /// row count as decimal text.
        /// </summary>
        public RfcReturnCode GetRowCount(string source, string container, IntPtr table, ref uint rowCount, ref NativeApi.ErrorInfo error){
            if (getRowCount == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getRowCount(table, ref rowCount, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetRowCount", container, container, rowCount.ToString());
            }
            return result;
        }

        /// <summary>
        /// value must hold at least length characters. On success, new string(value, 0, length)
        /// logs all length characters, trailing '\0' included, and it throws
        /// ArgumentOutOfRangeException if length exceeds value.Length.
        /// </summary>
        public RfcReturnCode GetChars(string source, string container, IntPtr handle, string name, char[] value, uint length, ref NativeApi.ErrorInfo error){
            if (getChars == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getChars(handle, name, value, length, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetChars", container, name, new string(value, 0, (int)length));
            }
            return result;
        }

        /// <summary>
        /// Follows the same flow and log rule as GetChars, with the RfcGetNum entry point.
        /// </summary>
        public RfcReturnCode GetNum(string source, string container, IntPtr handle, string name, char[] value, uint length, ref NativeApi.ErrorInfo error){
            if (getNum == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getNum(handle, name, value, length, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetNum", container, name, new string(value, 0, (int)length));
            }
            return result;
        }

        /// <summary>
        /// value is passed as a string, and that same string is logged on success.
        /// </summary>
        public RfcReturnCode GetDate(string source, string container, IntPtr handle, string name, string value, ref NativeApi.ErrorInfo error){
            if (getDate == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getDate(handle, name, value, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetDate", container, name, value);
            }
            return result;
        }

        /// <summary>
        /// Follows the same flow as GetDate, with the RfcGetTime entry point.
        /// </summary>
        public RfcReturnCode GetTime(string source, string container, IntPtr handle, string name, string value, ref NativeApi.ErrorInfo error){
            if (getTime == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getTime(handle, name, value, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetTime", container, name, value);
            }
            return result;
        }

        /// <summary>
        /// length is the buffer size, and resultLength is the count the library reports. The log
        /// keeps only the first resultLength characters, taken through
        /// MonthNameProvider.SubstringOf.
        /// </summary>
        public RfcReturnCode GetString(string source, string container, IntPtr handle, string name, string value, uint length, ref uint resultLength, ref NativeApi.ErrorInfo error){
            if (getString == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getString(handle, name, value, length, ref resultLength, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetString", container, name, MonthNameProvider.SubstringOf<string>(value, 0, (int)resultLength, 937, 1023));
            }
            return result;
        }

        /// <summary>
        /// The log lists the first length bytes, each as a number followed by a space. For example,
        /// the bytes {10, 255} are logged as "10 255 ".
        /// </summary>
        public RfcReturnCode GetBytes(string source, string container, IntPtr handle, string name, byte[] value, uint length, ref NativeApi.ErrorInfo error){
            if (getBytes == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getBytes(handle, name, value, length, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                TextBuffer2 text = new TextBuffer2();
                for (int index = 0; index < length; index++){
                    text.AppendLong((int)value[index]);
                    text.Append(' ');
                }
                this.LogRawData(source, "RfcGetBytes", container, name, text.GetText());
            }
            return result;
        }

        /// <summary>
        /// Unlike GetBytes, the log covers resultLength bytes, the count the library reports,
        /// rather than the buffer size length. With a 64-byte buffer and resultLength 3, only three
        /// numbers are written.
        /// </summary>
        public RfcReturnCode GetXString(string source, string container, IntPtr handle, string name, byte[] value, uint length, ref uint resultLength, ref NativeApi.ErrorInfo error){
            if (getXString == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getXString(handle, name, value, length, ref resultLength, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                TextBuffer2 text = new TextBuffer2();
                for (int index = 0; index < resultLength; index++){
                    text.AppendLong((int)value[index]);
                    text.Append(' ');
                }
                this.LogRawData(source, "RfcGetXString", container, name, text.GetText());
            }
            return result;
        }

        /// <summary>
        /// On success, the int is logged as its ToString text.
        /// </summary>
        public RfcReturnCode GetInt(string source, string container, IntPtr handle, string name, ref int value, ref NativeApi.ErrorInfo error){
            if (getInt == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getInt(handle, name, ref value, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetInt", container, name, value.ToString());
            }
            return result;
        }

        /// <summary>
        /// A byte prints as 0 to 255, so the log shows the unsigned value.
        /// </summary>
        public RfcReturnCode GetInt1(string source, string container, IntPtr handle, string name, ref byte value, ref NativeApi.ErrorInfo error){
            if (getInt1 == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getInt1(handle, name, ref value, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetInt1", container, name, value.ToString());
            }
            return result;
        }

        /// <summary>
        /// A short logs with its sign, from -32768 to 32767.
        /// </summary>
        public RfcReturnCode GetInt2(string source, string container, IntPtr handle, string name, ref short value, ref NativeApi.ErrorInfo error){
            if (getInt2 == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getInt2(handle, name, ref value, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetInt2", container, name, value.ToString());
            }
            return result;
        }

        /// <summary>
        /// double.ToString() without a format provider uses the current culture, so the logged
        /// decimal separator can differ between machines, for example "1.5" or "1,5".
        /// </summary>
        public RfcReturnCode GetFloat(string source, string container, IntPtr handle, string name, ref double value, ref NativeApi.ErrorInfo error){
            if (getFloat == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getFloat(handle, name, ref value, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetFloat", container, name, value.ToString());
            }
            return result;
        }

        /// <summary>
        /// The whole value array is logged byte by byte, whatever size the caller allocated,
        /// because no length is passed to this call.
        /// </summary>
        public RfcReturnCode GetDecF16(string source, string container, IntPtr handle, string name, byte[] value, ref NativeApi.ErrorInfo error){
            if (getDecF16 == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getDecF16(handle, name, value, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                TextBuffer2 text = new TextBuffer2();
                for (int index = 0; index < value.Length; index++){
                    text.AppendLong((int)value[index]);
                    text.Append(' ');
                }
                this.LogRawData(source, "RfcGetDecF16", container, name, text.GetText());
            }
            return result;
        }

        /// <summary>
        /// Follows the same flow as GetDecF16. The full array the caller passed is logged, not a
        /// fixed number of bytes.
        /// </summary>
        public RfcReturnCode GetDecF34(string source, string container, IntPtr handle, string name, byte[] value, ref NativeApi.ErrorInfo error){
            if (getDecF34 == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getDecF34(handle, name, value, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                TextBuffer2 text = new TextBuffer2();
                for (int index = 0; index < value.Length; index++){
                    text.AppendLong((int)value[index]);
                    text.Append(' ');
                }
                this.LogRawData(source, "RfcGetDecF34", container, name, text.GetText());
            }
            return result;
        }

        /// <summary>
        /// structureName is used only in the log line. The library receives only the handle and
        /// field name, and returns the structure handle through structure.
        /// </summary>
        public RfcReturnCode GetStructure(string source, string container, string structureName, IntPtr handle, string name, ref IntPtr structure, ref NativeApi.ErrorInfo error){
            if (getStructure == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getStructure(handle, name, ref structure, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetStructure", container, name, PathAndCryptoSupport.JoinPaths<string, string>("structureName: ", structureName, 537, 574));
            }
            return result;
        }

        /// <summary>
        /// tableName is used only in the log line. The table handle comes back through table.
        /// </summary>
        public RfcReturnCode GetTable(string source, string container, string tableName, IntPtr handle, string name, ref IntPtr table, ref NativeApi.ErrorInfo error){
            if (getTable == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getTable(handle, name, ref table, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetTable", container, name, PathAndCryptoSupport.JoinPaths<string, string>("tableName: ", tableName, 635, 604));
            }
            return result;
        }

        /// <summary>
        /// Returns the length through length and writes nothing to the log.
        /// </summary>
        public RfcReturnCode GetStringLength(IntPtr handle, string name, ref uint length, ref NativeApi.ErrorInfo error){
            if (getStringLength == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return getStringLength(handle, name, ref length, ref error);
        }

        /// <summary>
        /// Set wrappers log before calling the library, so a value appears in the log even when the
        /// call then fails. SetChars logs the whole array rather than only the first length
        /// characters.
        /// </summary>
        public RfcReturnCode SetChars(string source, string container, IntPtr handle, string name, char[] value, uint length, ref NativeApi.ErrorInfo error){
            if (setChars == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                this.LogRawData(source, "RfcSetChars", container, name, new string(value));
            }
            return setChars(handle, name, value, length, ref error);
        }

        /// <summary>
        /// Follows the same order as SetChars: the whole array is logged first, then length is
        /// passed to the library.
        /// </summary>
        public RfcReturnCode SetNum(string source, string container, IntPtr handle, string name, char[] value, uint length, ref NativeApi.ErrorInfo error){
            if (setNum == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                this.LogRawData(source, "RfcSetNum", container, name, new string(value));
            }
            return setNum(handle, name, value, length, ref error);
        }

        /// <summary>
        /// A nonzero length sends value as it is. A zero length replaces value with a string
        /// holding one '\0' and sends length 0, so the library receives a non-null string for empty
        /// input even when value was null.
        /// </summary>
        public RfcReturnCode SetString(string source, string container, IntPtr handle, string name, string value, uint length, ref NativeApi.ErrorInfo error){
            if (setString == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (length != 0u){
                if (isRawDataLogged){
                    this.LogRawData(source, "RfcSetString", container, name, value);
                }
                return setString(handle, name, value, length, ref error);
            }
            string empty = "\0";
            if (isRawDataLogged){
                this.LogRawData(source, "RfcSetString", container, name, empty);
            }
            return setString(handle, name, empty, 0u, ref error);
        }

        /// <summary>
        /// The date string is logged before the call and then passed unchanged.
        /// </summary>
        public RfcReturnCode SetDate(string source, string container, IntPtr handle, string name, string value, ref NativeApi.ErrorInfo error){
            if (setDate == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                this.LogRawData(source, "RfcSetDate", container, name, value);
            }
            return setDate(handle, name, value, ref error);
        }

        /// <summary>
        /// The time string is logged before the call and then passed unchanged.
        /// </summary>
        public RfcReturnCode SetTime(string source, string container, IntPtr handle, string name, string value, ref NativeApi.ErrorInfo error){
            if (setTime == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                this.LogRawData(source, "RfcSetTime", container, name, value);
            }
            return setTime(handle, name, value, ref error);
        }

        /// <summary>
        /// The log lists all value.Length bytes, while the library receives length. A 16-byte array
        /// sent with length 4 therefore logs sixteen numbers.
        /// </summary>
        public RfcReturnCode SetBytes(string source, string container, IntPtr handle, string name, byte[] value, uint length, ref NativeApi.ErrorInfo error){
            if (setBytes == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                TextBuffer2 text = new TextBuffer2();
                for (int index = 0; index < value.Length; index++){
                    text.AppendLong((int)value[index]);
                    text.Append(' ');
                }
                this.LogRawData(source, "RfcSetBytes", container, name, text.GetText());
            }
            return setBytes(handle, name, value, length, ref error);
        }

        /// <summary>
        /// As in SetBytes, the log covers the whole array regardless of the length passed to the
        /// library.
        /// </summary>
        public RfcReturnCode SetXString(string source, string container, IntPtr handle, string name, byte[] value, uint length, ref NativeApi.ErrorInfo error){
            if (setXString == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                TextBuffer2 text = new TextBuffer2();
                for (int index = 0; index < value.Length; index++){
                    text.AppendLong((int)value[index]);
                    text.Append(' ');
                }
                this.LogRawData(source, "RfcSetXString", container, name, text.GetText());
            }
            return setXString(handle, name, value, length, ref error);
        }

        /// <summary>
        /// The int is logged as its ToString text before the call.
        /// </summary>
        public RfcReturnCode SetInt(string source, string container, IntPtr handle, string name, int value, ref NativeApi.ErrorInfo error){
            if (setInt == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                this.LogRawData(source, "RfcSetInt", container, name, value.ToString());
            }
            return setInt(handle, name, value, ref error);
        }

        /// <summary>
        /// The byte is logged as 0 to 255 before the call.
        /// </summary>
        public RfcReturnCode SetInt1(string source, string container, IntPtr handle, string name, byte value, ref NativeApi.ErrorInfo error){
            if (setInt1 == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                this.LogRawData(source, "RfcSetInt1", container, name, value.ToString());
            }
            return setInt1(handle, name, value, ref error);
        }

        /// <summary>
        /// The short is logged with its sign before the call.
        /// </summary>
        public RfcReturnCode SetInt2(string source, string container, IntPtr handle, string name, short value, ref NativeApi.ErrorInfo error){
            if (setInt2 == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                this.LogRawData(source, "RfcSetInt2", container, name, value.ToString());
            }
            return setInt2(handle, name, value, ref error);
        }

        /// <summary>
        /// As with GetFloat, the logged text follows the current culture's number format.
        /// </summary>
        public RfcReturnCode SetFloat(string source, string container, IntPtr handle, string name, double value, ref NativeApi.ErrorInfo error){
            if (setFloat == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                this.LogRawData(source, "RfcSetFloat", container, name, value.ToString());
            }
            return setFloat(handle, name, value, ref error);
        }

        /// <summary>
        /// An empty array is replaced with an 8-byte zero-filled array before logging and sending,
        /// so empty input still reaches the library as an 8-byte buffer. Any other length is passed
        /// as it is.
        /// </summary>
        public RfcReturnCode SetDecF16(string source, string container, IntPtr handle, string name, byte[] value, ref NativeApi.ErrorInfo error){
            if (setDecF16 == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (value.Length == 0){
                value = new byte[8];
            }
            if (isRawDataLogged){
                TextBuffer2 text = new TextBuffer2();
                for (int index = 0; index < value.Length; index++){
                    text.AppendLong((int)value[index]);
                    text.Append(' ');
                }
                this.LogRawData(source, "RfcSetDecF16", container, name, text.GetText());
            }
            return setDecF16(handle, name, value, ref error);
        }

        /// <summary>
        /// An empty array is replaced with a 16-byte zero-filled array. Arrays of any other length
        /// go to the library unchanged.
        /// </summary>
        public RfcReturnCode SetDecF34(string source, string container, IntPtr handle, string name, byte[] value, ref NativeApi.ErrorInfo error){
            if (setDecF34 == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (value.Length == 0){
                value = new byte[16];
            }
            if (isRawDataLogged){
                TextBuffer2 text = new TextBuffer2();
                for (int index = 0; index < value.Length; index++){
                    text.AppendLong((int)value[index]);
                    text.Append(' ');
                }
                this.LogRawData(source, "RfcSetDecF34", container, name, text.GetText());
            }
            return setDecF34(handle, name, value, ref error);
        }

        /// <summary>
        /// value is a structure handle. structureName only labels the log line.
        /// </summary>
        public RfcReturnCode SetStructure(string source, string container, string structureName, IntPtr handle, string name, IntPtr value, ref NativeApi.ErrorInfo error){
            if (setStructure == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                this.LogRawData(source, "RfcSetStructure", container, name, PathAndCryptoSupport.JoinPaths<string, string>("structureName: ", structureName, 203, 236));
            }
            return setStructure(handle, name, value, ref error);
        }

        /// <summary>
        /// value is a table handle. tableName only labels the log line.
        /// </summary>
        public RfcReturnCode SetTable(string source, string container, string tableName, IntPtr handle, string name, IntPtr value, ref NativeApi.ErrorInfo error){
            if (setTable == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            if (isRawDataLogged){
                this.LogRawData(source, "RfcSetTable", container, name, PathAndCryptoSupport.JoinPaths<string, string>("tableName: ", tableName, 399, 424));
            }
            return setTable(handle, name, value, ref error);
        }

        /// <summary>
        /// Forwards the connection handle and functionName to RfcGetFunctionDesc and returns the
        /// description handle, or IntPtr.Zero when unbound.
        /// </summary>
        public IntPtr GetFunctionDesc(IntPtr handle, string functionName, ref NativeApi.ErrorInfo error){
            if (getFunctionDesc == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return getFunctionDesc(handle, functionName, ref error);
        }

        /// <summary>
        /// Allocates a fixed 31-character buffer and builds functionName from all of it. new
        /// string(char[]) keeps embedded '\0' characters, so if the library writes "ABC" and a
        /// terminator, the result is a 31-character string: "ABC" followed by 28 '\0'. A caller
        /// comparing names has to account for that padding.
        /// </summary>
        public RfcReturnCode GetFunctionName(IntPtr functionDesc, ref string functionName, ref NativeApi.ErrorInfo error){
            if (getFunctionName == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            char[] name = new char[31];
            RfcReturnCode result = getFunctionName(functionDesc, name, ref error);
            functionName = new string(name);
            return result;
        }

        /// <summary>
        /// Returns the number of fields in a type description through count.
        /// </summary>
        public RfcReturnCode GetFieldCount(IntPtr typeDesc, ref uint count, ref NativeApi.ErrorInfo error){
            if (getFieldCount == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return getFieldCount(typeDesc, ref count, ref error);
        }

        /// <summary>
        /// index selects a field, and fieldDesc is filled by reference.
        /// </summary>
        public RfcReturnCode GetFieldDescByIndex(IntPtr typeDesc, uint index, ref NativeApi.FieldDesc fieldDesc, ref NativeApi.ErrorInfo error){
            if (getFieldDescByIndex == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return getFieldDescByIndex(typeDesc, index, ref fieldDesc, ref error);
        }

        /// <summary>
        /// Selects the field by name instead of by index. fieldDesc is filled by reference.
        /// </summary>
        public RfcReturnCode GetFieldDescByName(IntPtr typeDesc, string name, ref NativeApi.FieldDesc fieldDesc, ref NativeApi.ErrorInfo error){
            if (getFieldDescByName == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return getFieldDescByName(typeDesc, name, ref fieldDesc, ref error);
        }

        /// <summary>
        /// Returns the type description handle for typeName. source labels the log line.
        /// </summary>
        public IntPtr GetTypeDesc(string source, IntPtr handle, string typeName, ref NativeApi.ErrorInfo error){
            if (getTypeDesc == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            IntPtr typeDesc = getTypeDesc(handle, typeName, ref error);
            // The call returns a handle, so the log condition rests on error.Code alone.
            if (isRawDataLogged && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetTypeDesc", "", "", PathAndCryptoSupport.JoinPaths<string, string>("typeName: ", typeName, 1003, 972));
            }
            return typeDesc;
        }

        /// <summary>
        /// Returns the type description behind a data handle. Logging depends on error.Code only,
        /// and the value column holds fixed text.
        /// </summary>
        public IntPtr DescribeType(string source, string container, IntPtr handle, ref NativeApi.ErrorInfo error){
            if (describeType == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            IntPtr typeDesc = describeType(handle, ref error);
            if (isRawDataLogged && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcDescribeType", container, "", "Describe Type.");
            }
            return typeDesc;
        }

        /// <summary>
        /// Returns the function description of a function handle, or IntPtr.Zero when unbound.
        /// </summary>
        public IntPtr DescribeFunction(IntPtr function, ref NativeApi.ErrorInfo error){
            if (describeFunction == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return describeFunction(function, ref error);
        }

        /// <summary>
        /// Both lengths come back by reference, but only byteLength is converted through ToStringOf
        /// and logged. unicodeLength is not recorded.
        /// </summary>
        public RfcReturnCode GetTypeLength(string source, string container, IntPtr typeDesc, ref uint byteLength, ref uint unicodeLength, ref NativeApi.ErrorInfo error){
            if (getTypeLength == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            RfcReturnCode result = getTypeLength(typeDesc, ref byteLength, ref unicodeLength, ref error);
            if (isRawDataLogged && result == RfcReturnCode.Ok && error.Code == RfcReturnCode.Ok){
                this.LogRawData(source, "RfcGetTypeLength", container, "", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)byteLength, 310, 315));
            }
            return result;
        }

        /// <summary>
        /// Forwards the type description and name to RfcGetTypeName. Returns UnknownError when
        /// unbound.
        /// </summary>
        public RfcReturnCode GetTypeName(IntPtr typeDesc, string name, ref NativeApi.ErrorInfo error){
            if (getTypeName == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return getTypeName(typeDesc, name, ref error);
        }

        /// <summary>
        /// Returns a new function description handle for functionName, or IntPtr.Zero when unbound.
        /// </summary>
        public IntPtr CreateFunctionDesc(string functionName, ref NativeApi.ErrorInfo error){
            if (createFunctionDesc == null){
                SetNullHandlerError(ref error);
                return IntPtr.Zero;
            }
            return createFunctionDesc(functionName, ref error);
        }

        /// <summary>
        /// Returns the parameter count of a function description through count.
        /// </summary>
        public RfcReturnCode GetParameterCount(IntPtr functionDesc, ref uint count, ref NativeApi.ErrorInfo error){
            if (getParameterCount == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return getParameterCount(functionDesc, ref count, ref error);
        }

        /// <summary>
        /// index selects a parameter, and parameterDesc is filled by reference.
        /// </summary>
        public RfcReturnCode GetParameterDescByIndex(IntPtr functionDesc, uint index, ref NativeApi.FuncParamDesc parameterDesc, ref NativeApi.ErrorInfo error){
            if (getParameterDescByIndex == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return getParameterDescByIndex(functionDesc, index, ref parameterDesc, ref error);
        }

        /// <summary>
        /// Selects the parameter by name. parameterDesc is filled by reference.
        /// </summary>
        public RfcReturnCode GetParameterDescByName(IntPtr functionDesc, string name, ref NativeApi.FuncParamDesc parameterDesc, ref NativeApi.ErrorInfo error){
            if (getParameterDescByName == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return getParameterDescByName(functionDesc, name, ref parameterDesc, ref error);
        }

        /// <summary>
        /// Forwards the description handle to RfcDestroyFunctionDesc. Returns UnknownError when
        /// unbound.
        /// </summary>
        public RfcReturnCode DestroyFunctionDesc(IntPtr functionDesc, ref NativeApi.ErrorInfo error){
            if (destroyFunctionDesc == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            return destroyFunctionDesc(functionDesc, ref error);
        }

        /// <summary>
        /// systemId is a one-element array holding only '\0'. The handler becomes a function
        /// pointer that the library may call later, so the delegate must stay reachable after this
        /// method returns.
        /// </summary>
        public RfcReturnCode InstallServerFunction(IntPtr functionDesc, InstallServerFunctionDelegate handler, ref NativeApi.ErrorInfo error){
            if (installServerFunction == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            char[] systemId = new char[1];
            systemId[0] = '\0';
            return installServerFunction(systemId, functionDesc, handler, ref error);
        }

        /// <summary>
        /// Uses the same one-element '\0' systemId. All four callbacks must stay reachable for as
        /// long as the library may call them.
        /// </summary>
        public RfcReturnCode InstallTransactionHandlers(TransactionCallbackDelegate onCheck, TransactionCommitDelegate onCommit, TransactionRollbackDelegate onRollback, TransactionConfirmDelegate onConfirm, ref NativeApi.ErrorInfo error){
            if (installTransactionHandlers == null){
                SetNullHandlerError(ref error);
                return RfcReturnCode.UnknownError;
            }
            char[] systemId = new char[1];
            systemId[0] = '\0';
            return installTransactionHandlers(systemId, onCheck, onCommit, onRollback, onConfirm, ref error);
        }

        /// <summary>
        /// Every NetWeaver wrapper calls this when its entry point was never bound. The caller then
        /// gets UnknownError both in the return value and in error.Code, with a readable message,
        /// instead of a NullReferenceException.
        /// </summary>
        private void SetNullHandlerError(ref NativeApi.ErrorInfo error){
            error.Code = RfcReturnCode.UnknownError;
            // Group is set to NativeApi.NetErrorGroup.A for every unbound call.
            error.Group = NativeApi.NetErrorGroup.A;
            // The message goes through ConfigKeys5.ConvertToChars, and Key is replaced by a new
            // one-element array, so no earlier key characters survive.
            error.Message = ConfigKeys5.ConvertToChars<string>("Null function handler", 144, 253);
            error.Key = new char[1];
        }

        /// <summary>
        /// Builds one tab-separated line. source, the tab separators, container, functionName and
        /// the name label pass through ExcelSession.N with the builder; then name, the value label
        /// and value are appended, and the result goes to WriteLog. GetTimeout repeats the
        /// raw-logging check, so a direct call with the flag off writes nothing.
        /// </summary>
        private void LogRawData(string source, string functionName, string container, string name, string value){
            if (!this.GetTimeout()){
                return;
            }
            StringBuilder text = new StringBuilder();
            ExcelSession.N<StringBuilder, string>(text, source, 105, 17);
            ExcelSession.N<StringBuilder, string>(text, "\t", 383, 263);
            ExcelSession.N<StringBuilder, string>(text, container, 1012, 908);
            ExcelSession.N<StringBuilder, string>(text, "\t", 78, 54);
            ExcelSession.N<StringBuilder, string>(text, functionName, 983, 943);
            ExcelSession.N<StringBuilder, string>(text, "\tname:\t", 275, 363);
            text.Append(name);
            text.Append("\tvalue:\t");
            text.Append(value);
            WriteLog(text.ToString());
        }

        /// <summary>
        /// Chooses the library file from the flags, with useSapNwRfc taking precedence. When it is
        /// true, the file is sapnwrfc.dll; otherwise it is librfc32u.dll in Unicode mode and
        /// librfc32.dll in ANSI mode. NativeApi.P receives the chosen name. An IntPtr.Zero result
        /// throws a ConnectionException with code 500, and any other handle goes to NativeApi.E.
        /// </summary>
        protected void GetAttachments(){
            string dll_name = null;
            if (useSapNwRfc){
                dll_name = "sapnwrfc.dll";
            }
            else{
                dll_name = "librfc32.dll";
                if( this.isUnicodeMode ) {
                    dll_name = "librfc32u.dll";
                }
            }

            IntPtr handle = NativeApi.P( dll_name );
            if( handle == IntPtr.Zero ){
                // The message names the file and points to the two checks: that the file exists,
                // and that the project and the DLL share an x86 or x64 target.
                throw new ConnectionException( 500, "Unable to load file \"" + dll_name + "\". " + "Verify the file exists and that both the project and dll were compiled "+ "with the same platform target (x86 or x64)." );
            }
            NativeApi.E( handle );
        }

        /// <summary>
        /// Hands the work to the virtual CreateResult, so the result depends on the runtime type.
        /// The base class returns Failure for any handle.
        /// </summary>
        protected RfcResultCode GetLastError(IntPtr rfcHandle){
            return this.CreateResult(rfcHandle);
        }

        /// <summary>
        /// The base version ignores rfcHandle and returns Failure. Subclasses can override it to
        /// produce a code from the handle.
        /// </summary>
        public virtual RfcResultCode CreateResult(IntPtr rfcHandle)
        {
            return RfcResultCode.Failure;
        }

        /// <summary>
        /// Delegate types for the bound function pointers. Each signature has to match its native
        /// export exactly, including ref parameters and marshalling attributes, because the call
        /// goes through the extern method with these argument types. DestroyTransactionDelegate has
        /// the shape of RfcAppendNewRow and is the type used for appendNewRow.
        /// </summary>
        public delegate IntPtr DestroyTransactionDelegate(IntPtr table, ref NativeApi.ErrorInfo error);
        /// <summary>
        /// The four NetWeaver transaction callback types share the shape of a connection handle
        /// plus a transaction id pointer, and all return RfcReturnCode.
        /// </summary>
        public delegate RfcReturnCode TransactionCallbackDelegate(IntPtr handle, IntPtr transactionId);
        /// <summary>
        /// The shape of a NetWeaver server function handler: a connection handle, a function handle
        /// and an ErrorInfo by reference.
        /// </summary>
        public delegate RfcReturnCode InstallServerFunctionDelegate(IntPtr handle, IntPtr function, ref NativeApi.ErrorInfo error);
        public delegate IntPtr CloneStructureDelegate(IntPtr structure, ref NativeApi.ErrorInfo error);
        public delegate IntPtr CreateTableDelegate(IntPtr typeDesc, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode InvokeInTransactionDelegate(IntPtr transaction, IntPtr function, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode DestroyStructureDelegate(IntPtr structure, ref NativeApi.ErrorInfo error);
        public delegate IntPtr InsertNewRowDelegate(IntPtr table, ref NativeApi.ErrorInfo error);
        public delegate IntPtr CreateStructureDelegate(IntPtr typeDesc, ref NativeApi.ErrorInfo error);
        public delegate IntPtr GetCurrentRowDelegate(IntPtr table, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode AppendRowDelegate(IntPtr table, IntPtr structure, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode TransactionCommitDelegate(IntPtr handle, IntPtr transactionId);
        public delegate RfcReturnCode DestroyTableDelegate(IntPtr table, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SubmitTransactionDelegate(IntPtr transaction, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode ConfirmTransactionDelegate(IntPtr transaction, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode InvokeDelegate(IntPtr handle, IntPtr function, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode TransactionConfirmDelegate(IntPtr handle, IntPtr transactionId);
        public delegate RfcReturnCode InstallTransactionHandlersDelegate(char[] systemId, TransactionCallbackDelegate onCheck, TransactionCommitDelegate onCommit, TransactionRollbackDelegate onRollback, TransactionConfirmDelegate onConfirm, ref NativeApi.ErrorInfo error);
        public delegate IntPtr CloneTableDelegate(IntPtr table, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode TransactionRollbackDelegate(IntPtr handle, IntPtr transactionId);
        public delegate RfcReturnCode DestroyFunctionDelegate(IntPtr function, ref NativeApi.ErrorInfo error);
        /// <summary>
        /// Matches RfcCreateTransaction, including queueName passed by reference.
        /// </summary>
        public delegate IntPtr CreateTransactionDelegate(IntPtr handle, char[] transactionId, ref string queueName, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode DestroyTransactionNwDelegate(IntPtr transaction, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetTransactionIdDelegate(IntPtr handle, char[] transactionId, ref NativeApi.ErrorInfo error);
        public delegate IntPtr CreateFunctionDelegate(IntPtr functionDesc, ref NativeApi.ErrorInfo error);
        /// <summary>
        /// Takes the handler as InstallServerFunctionDelegate, so the handler is marshalled as a
        /// function pointer of that shape.
        /// </summary>
        public delegate RfcReturnCode InstallServerFunctionNwDelegate(char[] systemId, IntPtr functionDesc, InstallServerFunctionDelegate handler, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetStringDelegate(IntPtr handle, string name, string value, uint length, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetDateDelegate(IntPtr handle, string name, string value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetXStringDelegate(IntPtr handle, string name, byte[] value, uint length, ref uint resultLength, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetDecF34Delegate(IntPtr handle, string name, byte[] value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetTableDelegate(IntPtr handle, string name, ref IntPtr table, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode MoveToNextRowDelegate(IntPtr table, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetStructureDelegate(IntPtr handle, string name, ref IntPtr structure, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetDateDelegate(IntPtr handle, string name, string value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetDecF16Delegate(IntPtr handle, string name, byte[] value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetNumDelegate(IntPtr handle, string name, char[] value, uint length, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetTimeDelegate(IntPtr handle, string name, string value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetTimeDelegate(IntPtr handle, string name, string value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetCharsDelegate(IntPtr handle, string name, char[] value, uint length, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetRowCountDelegate(IntPtr table, ref uint rowCount, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetCharsDelegate(IntPtr handle, string name, char[] value, uint length, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode InsertRowDelegate(IntPtr table, IntPtr structure, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetBytesDelegate(IntPtr handle, string name, byte[] value, uint length, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetInt1Delegate(IntPtr handle, string name, ref byte value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetStringLengthDelegate(IntPtr handle, string name, ref uint length, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetStringDelegate(IntPtr handle, string name, string value, uint length, ref uint resultLength, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetFloatDelegate(IntPtr handle, string name, ref double value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode MoveToFirstRowDelegate(IntPtr table, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetNumDelegate(IntPtr handle, string name, char[] value, uint length, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode DeleteAllRowsDelegate(IntPtr table, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetInt2Delegate(IntPtr handle, string name, ref short value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetIntDelegate(IntPtr handle, string name, ref int value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetParameterDescByNameDelegate(IntPtr functionDesc, string name, ref NativeApi.FuncParamDesc parameterDesc, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetDecF34Delegate(IntPtr handle, string name, byte[] value, ref NativeApi.ErrorInfo error);
        /// <summary>
        /// Matches RfcGetFunctionName and is used for getFunctionName.
        /// </summary>
        public delegate RfcReturnCode CatalogMarker(IntPtr functionDesc, char[] name, ref NativeApi.ErrorInfo error);
        public delegate IntPtr DescribeFunctionDelegate(IntPtr function, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetTypeNameDelegate(IntPtr typeDesc, string name, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetInt1Delegate(IntPtr handle, string name, byte value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetTypeLengthDelegate(IntPtr typeDesc, ref uint byteLength, ref uint unicodeLength, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode DestroyFunctionDescDelegate(IntPtr functionDesc, ref NativeApi.ErrorInfo error);
        public delegate IntPtr DescribeTypeDelegate(IntPtr handle, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetParameterDescByIndexDelegate(IntPtr functionDesc, uint index, ref NativeApi.FuncParamDesc parameterDesc, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetStructureDelegate(IntPtr handle, string name, IntPtr value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetParameterCountDelegate(IntPtr functionDesc, ref uint count, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetInt2Delegate(IntPtr handle, string name, short value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetFloatDelegate(IntPtr handle, string name, double value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetBytesDelegate(IntPtr handle, string name, byte[] value, uint length, ref NativeApi.ErrorInfo error);
        public delegate IntPtr GetFunctionDescDelegate(IntPtr handle, string functionName, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetFieldDescByIndexDelegate(IntPtr typeDesc, uint index, ref NativeApi.FieldDesc fieldDesc, ref NativeApi.ErrorInfo error);
        public delegate IntPtr CreateFunctionDescDelegate(string functionName, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetTableDelegate(IntPtr handle, string name, IntPtr value, ref NativeApi.ErrorInfo error);
        public delegate IntPtr GetTypeDescDelegate(IntPtr handle, string typeName, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetIntDelegate(IntPtr handle, string name, int value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetDecF16Delegate(IntPtr handle, string name, byte[] value, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode SetXStringDelegate(IntPtr handle, string name, byte[] value, uint length, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetFieldDescByNameDelegate(IntPtr typeDesc, string name, ref NativeApi.FieldDesc fieldDesc, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode GetFieldCountDelegate(IntPtr typeDesc, ref uint count, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode ResetServerContextDelegate(IntPtr handle, ref NativeApi.ErrorInfo error);
        /// <summary>
        /// The private delegate types serve only the classic wrappers and are not visible outside
        /// this class.
        /// </summary>
        private delegate uint FillTableDelegate(IntPtr table);
        private delegate int PutLineDelegate(IntPtr table, uint row, IntPtr line);
        /// <summary>
        /// The classic server function entry point: it receives the connection handle and returns
        /// an RfcResultCode.
        /// </summary>
        public delegate RfcResultCode ServerFunctionCallback(IntPtr handle);
        /// <summary>
        /// Repeats the LPArray marshalling of the import, so the array reaches native code in the
        /// same form when called through the delegate.
        /// </summary>
        public delegate IntPtr OpenConnectionNwDelegate([MarshalAs(UnmanagedType.LPArray)] NativeApi.ConnectParam[] parameters, uint count, ref NativeApi.ErrorInfo error);
        private delegate int ConvertBcdToCharDelegate(byte[] bcd, int bcdLength, int decimals, byte[] chars, int charLength);
        public delegate RfcResultCode SetSystemTimeoutDelegate(int seconds);
        public delegate RfcReturnCode GetConnectionAttributesDelegate(IntPtr handle, ref NativeApi.NetAttributes attributes, ref NativeApi.ErrorInfo error);
        /// <summary>
        /// The classic transaction callbacks differ by return type and arguments. Cleanup and
        /// commit return nothing, control returns an int, and rollback also takes an int state.
        /// </summary>
        public delegate void TransactionCleanupCallback(IntPtr handle, IntPtr transactionId);
        public delegate RfcReturnCode CloseConnectionNwDelegate(IntPtr handle, ref NativeApi.ErrorInfo error);
        public delegate RfcReturnCode ListenAndDispatchDelegate(IntPtr handle, int timeout, ref NativeApi.ErrorInfo error);
        private delegate uint DeleteInternalTableDelegate(IntPtr table);
        /// <summary>
        /// Repeats the LPWStr and LPArray attributes of RfcStartServer, so argv and the parameter
        /// array are marshalled the same way through the delegate.
        /// </summary>
        public delegate IntPtr StartServerDelegate(int argc, [MarshalAs(UnmanagedType.LPWStr)] ref string argv, [MarshalAs(UnmanagedType.LPArray)] NativeApi.ConnectParam[] parameters, uint count, ref NativeApi.ErrorInfo error);
        private delegate int ConvertCharToBcdDelegate(byte[] chars, int charLength, ref int precision, byte[] bcd, int bcdLength);
        private delegate IntPtr AppendLineDelegate(IntPtr table);
        private delegate RfcResultCode IndirectCallDelegate(IntPtr handle, string functionName, IntPtr exporting, IntPtr tables, IntPtr transactionId);
        private delegate uint TableLengthDelegate(IntPtr table);
        public delegate int TransactionControlCallback(IntPtr handle, IntPtr transactionId);
        public delegate IntPtr RegisterServerDelegate([MarshalAs(UnmanagedType.LPArray)] NativeApi.ConnectParam[] parameters, uint count, ref NativeApi.ErrorInfo error);
        private delegate IntPtr GetLineDelegate(IntPtr table, uint row);
        public delegate void TransactionRollbackCallback(IntPtr handle, IntPtr transactionId, int state);
        private delegate RfcResultCode ConfirmTransIdDelegate(IntPtr handle, IntPtr transactionId);
        private delegate IntPtr CreateInternalTableDelegate(string name, uint lineLength, uint initialLength, uint extension);
        public delegate void TransactionCommitCallback(IntPtr handle, IntPtr transactionId);
        private delegate RfcResultCode ResizeXStringNativeDelegate(ref NativeApi.StructHandle xstring, int length);
        private delegate RfcResultCode RaiseDelegate(IntPtr handle, string exception);
        /// <summary>
        /// The shape used for RfcGetAttributes: a handle and a pointer to the serialized attribute
        /// block, returning an int.
        /// </summary>
        private delegate int ReceiveCallDelegate(IntPtr handle, IntPtr attributes);
        private delegate RfcResultCode GetTicketDelegate(IntPtr handle, StringBuilder ticket);
        private delegate int DeleteRowDelegate(IntPtr table, uint row);
        private delegate RfcResultCode GetCallInfoDelegate(IntPtr handle, IntPtr callInfo);

        /// <summary>
        /// Return codes of the NetWeaver calls, with Ok = 0. The values are results of the native
        /// calls converted straight into this int-based enum, so each must keep its number.
        /// UnknownError (26) is also the code SetNullHandlerError writes.
        /// </summary>
        public enum RfcReturnCode : int {
            Ok = 0,
            CommunicationFailure = 1,
            LogonFailure = 2,
            AbapRuntimeFailure = 3,
            AbapMessage = 4,
            AbapException = 5,
            Closed = 6,
            Canceled = 7,
            Timeout = 8,
            MemoryInsufficient = 9,
            VersionMismatch = 10,
            InvalidProtocol = 11,
            SerializationFailure = 12,
            InvalidHandle = 13,
            Retry = 14,
            ExternalFailure = 15,
            Executed = 16,
            NotFound = 17,
            NotSupported = 18,
            IllegalState = 19,
            InvalidParameter = 20,
            CodepageConversionFailure = 21,
            ConversionFailure = 22,
            BufferTooSmall = 23,
            TableMoveBof = 24,
            TableMoveEof = 25,
            UnknownError = 26,
        }

        /// <summary>
        /// The remaining private classic delegate types each match one ANSI/Unicode import pair, so
        /// the same type can hold either variant.
        /// </summary>
        private delegate int AppendTableRowDelegate(IntPtr table, IntPtr buffer, uint lineLength);
        private delegate RfcResultCode SendDataDelegate(IntPtr handle, IntPtr parameters, IntPtr tables);
        private delegate int UpdateRowDelegate(IntPtr table, uint row, IntPtr buffer, uint lineLength);
        private delegate RfcResultCode InstallFunctionDelegate(char[] functionName, ServerFunctionCallback entryPoint, string description);
        private delegate RfcResultCode CreateTransIdDelegate(IntPtr handle, IntPtr transactionId);
        /// <summary>
        /// The shape used for RfcLastErrorEx: only the error block pointer, returning an int.
        /// </summary>
        private delegate int LastErrorDelegate(IntPtr errorInfo);
        private delegate RfcResultCode GetDataDelegate(IntPtr handle, IntPtr parameters, IntPtr tables);
        /// <summary>
        /// The shape used for RfcIsValidHandle: a handle and an error block pointer, returning an
        /// RfcResultCode.
        /// </summary>
        private delegate RfcResultCode OpenConnectionDelegate(IntPtr handle, IntPtr errorInfo);
        /// <summary>
        /// The shape used for RfcAbort: a handle and a message string, with no result.
        /// </summary>
        private delegate void SetLogDelegate(IntPtr handle, string message);
        private delegate RfcResultCode CallReceiveDelegate(IntPtr handle, string functionName, IntPtr exporting, IntPtr importing, IntPtr tables, ref IntPtr exception);
        private delegate RfcResultCode ListenDelegate(IntPtr handle);
        private delegate RfcResultCode DispatchDelegate(IntPtr handle);
        private delegate IntPtr OpenExDelegate(string connectString, IntPtr errorInfo);
        private delegate uint LengthRowDelegate(IntPtr table);

        /// <summary>
        /// Result codes of the classic calls, with Success = 0. SystemException (3) is what classic
        /// wrappers return when their delegate is unbound, and Failure (1) is what the base
        /// CreateResult returns.
        /// </summary>
        public enum RfcResultCode : int {
            Success = 0,
            Failure = 1,
            Exception = 2,
            SystemException = 3,
            Call = 4,
            InternalCommunication = 5,
            Closed = 6,
            Retry = 7,
            NoTid = 8,
            Executed = 9,
            Synchronize = 10,
            MemoryInsufficient = 11,
            VersionMismatch = 12,
            NotFound = 13,
            CallNotSupported = 14,
            NotOwner = 15,
            NotInitialized = 16,
            SystemCalled = 17,
            InvalidHandle = 18,
            InvalidParameter = 19,
            Canceled = 20,
            Conversion = 21,
            InvalidProtocol = 22,
            Timeout = 23,
        }

        /// <summary>
        /// The shapes for RfcClose, RfcInstallTransactionControl2 and RfcAcceptExt, used by both
        /// the ANSI and Unicode fields.
        /// </summary>
        private delegate void CloseConnectionDelegate(IntPtr handle);
        private delegate void InstallTransactionControlDelegate(TransactionControlCallback handleCallback, TransactionCommitCallback commitCallback, TransactionRollbackCallback rollbackCallback, TransactionCleanupCallback cleanupCallback);
        private delegate IntPtr AcceptDelegate(string commandLine);
    }
}
