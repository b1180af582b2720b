/*
 * Runs a registered RFC server that accepts calls from an SAP system through either the classic
 * RFC SDK or the NetWeaver RFC SDK, with the SDK chosen at each step by useSapNwRfc.
 * RegisterServer opens a server handle and records it in the static instances map. SetListening
 * then polls that handle, either inline or on a new thread, until an error, Abort or
 * SetListening(false) stops it. Native callbacks arrive on static methods, which find the
 * RfcServer by handle and hand the call to HandleClassicCall or HandleNetWeaverCall; these fill
 * the parameter lists and tables, raise events to the owner's IPortClient, and send the reply.
 * When IdocMode is on, the two IDoc functions are split into per-document control and data
 * records, and transaction callbacks pass each transaction id to the same owner.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using MelmeTro;
using QuadeRix;

namespace QuadeRix
{
    /// <summary>
    /// Extends RfcConnection and uses its client connection (ConnectionHandle, Connect, Disconnect)
    /// alongside serverHandle. NetWeaver always needs that client connection for function metadata;
    /// classic needs it only when UseClientConnection is true.
    /// </summary>
    sealed class RfcServer : RfcConnection
    {
        /// <summary>
        /// Reported when RaiseException, GetEncryptionType or GenerateKeyParameters run while
        /// currentFunctionHandle is zero, which means outside a classic call being run by
        /// HandleClassicCall.
        /// </summary>
        public const int ErrorNotInFunctionCall = 850;
        /// <summary>
        /// Same value as the literal 851 that GetEncryptionType, GenerateKeyParameters,
        /// AddReceiveParam and AddImportParam pass to OnResult when UseClientConnection makes them
        /// unnecessary.
        /// </summary>
        public const int ErrorNotNeededWithClientConnection = 851;

        /// <summary>
        /// Loop condition of both inline listen loops and both worker loops. SetListening(false),
        /// Disconnect2 and ResetState clear it, and a running loop then ends at its next check
        /// without reporting an error.
        /// </summary>
        internal bool IsListening;
        /// <summary>
        /// Set by Abort. Each listen loop checks it first on every pass and stops with code 301.
        /// SetListening clears it before a new start, so an old Abort does not stop the next
        /// listen.
        /// </summary>
        internal bool IsInterrupted;
        /// <summary>
        /// True by default. When true, classic calls get their parameters and tables through the
        /// client connection's metadata and reply automatically. When false, the host declares,
        /// reads and replies by hand with AddReceiveParam, GenerateKeyParameters, AddImportParam
        /// and GetEncryptionType.
        /// </summary>
        internal bool UseClientConnection;
        /// <summary>
        /// Turns on the IDoc path for IDOC_INBOUND_ASYNCHRONOUS and INBOUND_IDOC_PROCESS. That path
        /// raises control-record and data-record events in place of the FunctionCall event.
        /// </summary>
        internal bool IdocMode;
        /// <summary>
        /// Read when listening starts. True starts a new polling thread and returns at once; false
        /// blocks the caller inside the poll loop.
        /// </summary>
        internal bool UseWorkerThread;
        /// <summary>
        /// Nonzero only while HandleClassicCall is running a call. RaiseException,
        /// GetEncryptionType and GenerateKeyParameters refuse to work when it is zero.
        /// </summary>
        protected IntPtr currentFunctionHandle;
        /// <summary>
        /// Name of the classic call in progress, used to label raw-data traces. It is reset to
        /// empty after the call and by ResetState.
        /// </summary>
        protected string currentFunctionName;
        /// <summary>
        /// Handle returned by Accept or RegisterServerEx. It is also the key of this instance in
        /// the static instances map, which is how the native callbacks find it.
        /// </summary>
        private IntPtr serverHandle;
        /// <summary>
        /// Reader receives every event this class raises. Writer holds the functions installed
        /// through InstallFunction and is replaced by an empty list on register, disconnect, abort
        /// and reset.
        /// </summary>
        private StreamText.ConverterState state;

        public RfcServer(object owner, object context)
            : base(owner, context)
        {
            state = new StreamText.ConverterState();
            state.Reader = null;
            IsListening = false;
            IsInterrupted = false;
            UseClientConnection = true;
            IdocMode = false;
            UseWorkerThread = true;
            state.Writer = new ElementList();
            this.currentFunctionHandle = IntPtr.Zero;
            currentFunctionName = "";
            serverHandle = IntPtr.Zero;
            // Events are delivered only when the owner implements IPortClient. Otherwise Reader
            // stays null, and every Fire method and notification below does nothing.
            if (owner is IPortClient)
                state.Reader = (IPortClient)owner;
            // Sets up the lists, descriptors and flags without disconnecting, because nothing is
            // connected yet. It also resets the flags set just above, which leaves them at the
            // same values.
            ResetState(false);
            // The callback delegates live in static fields and are bound to static methods. The
            // first RfcServer creates them and later instances reuse them. They are passed to the
            // native install calls, and these fields keep them referenced for the life of the
            // process.
            if (SapRfcNative.FunctionHandler == null)
            {
                SapRfcNative.FunctionHandler = new SapRfcNative.ServerFunctionCallback(OnClassicFunction);
                SapRfcNative.TransactionControlHandler = new SapRfcNative.TransactionControlCallback(OnCheckTransaction);
                SapRfcNative.TransactionCommitHandler = new SapRfcNative.TransactionCommitCallback(OnCommitTransaction);
                SapRfcNative.TransactionRollbackHandler = new SapRfcNative.TransactionRollbackCallback(OnRollbackTransaction);
                SapRfcNative.TransactionCleanupHandler = new SapRfcNative.TransactionCleanupCallback(OnConfirmTransaction);
                SapRfcNative.ServerFunctionHandler = new SapRfcNative.InstallServerFunctionDelegate(OnNetWeaverFunction);
                SapRfcNative.CheckTransactionHandler = new SapRfcNative.TransactionCallbackDelegate(OnNetWeaverCheck);
                SapRfcNative.CommitTransactionHandler = new SapRfcNative.TransactionCommitDelegate(OnNetWeaverCommit);
                SapRfcNative.RollbackTransactionHandler = new SapRfcNative.TransactionRollbackDelegate(OnNetWeaverRollback);
                SapRfcNative.ConfirmTransactionHandler = new SapRfcNative.TransactionConfirmDelegate(OnNetWeaverConfirm);
            }
        }

        /// <summary>
        /// Finalization runs ResetState(true), which disconnects through Disconnect2 and frees the
        /// parameter and table buffers.
        /// </summary>
        ~RfcServer()
        {
            GetSigningCertificate();
        }

        /// <summary>
        /// Forwards a code and message to the owner as NotifyItemChanged. This class uses it for
        /// non-fatal notices such as 815 and 851 in place of throwing.
        /// </summary>
        public override void OnResult(int code, string message)
        {
            if (state.Reader != null)
            {
                state.Reader.NotifyItemChanged(code, message);
            }
        }

        /// <summary>
        /// accept is a one-element array so the handler can write its decision back.
        /// CheckTransaction and CheckNetWeaverTransaction read accept[0] after this returns.
        /// </summary>
        public void FireCheckTransaction(string transactionId, bool[] accept)
        {
            if (state.Reader != null)
            {
                state.Reader.NotifyFlagsChanged(transactionId, accept);
            }
        }

        /// <summary>
        /// Called on transaction commit by CommitTransaction and CommitNetWeaverTransaction. It
        /// passes the id to the reader's NotifyNameRemoved.
        /// </summary>
        public void EnsureParentDirectory(string transactionId)
        {
            if (state.Reader != null)
            {
                state.Reader.NotifyNameRemoved(transactionId);
            }
        }

        /// <summary>
        /// Called on transaction confirm in both SDK paths and reported to the reader as
        /// NotifyNameAdded.
        /// </summary>
        public void FireConfirmTransaction(string transactionId)
        {
            if (state.Reader != null)
            {
                state.Reader.NotifyNameAdded(transactionId);
            }
        }

        /// <summary>
        /// Raised for each ordinary function call. In the classic path transactionId and callKind
        /// come from GetCallInfo; the NetWeaver path passes empty strings for both.
        /// </summary>
        public void FireFunctionCall(string functionName, string transactionId, string callKind)
        {
            if (state.Reader != null)
            {
                state.Reader.NotifyItemMoved(functionName, transactionId, callKind);
            }
        }

        /// <summary>
        /// Called on transaction rollback in both SDK paths and reported to the reader as
        /// NotifyRefresh.
        /// </summary>
        public void FireRollbackTransaction(string transactionId)
        {
            if (state.Reader != null)
            {
                state.Reader.NotifyRefresh(transactionId);
            }
        }

        /// <summary>
        /// Routes log text to the reader's NotifyUpdate.
        /// </summary>
        public override void WriteLog(string message)
        {
            if (state.Reader != null)
            {
                state.Reader.NotifyUpdate(message);
            }
        }

        /// <summary>
        /// Receives one IDoc control record as text. In the asynchronous path this is the raw
        /// decoded row; in the inbound path it is the record formatted by WriteControlRecord.
        /// </summary>
        public void FireIdocControlRecord(string record)
        {
            if (state.Reader != null)
            {
                state.Reader.NotifyItemRemoved(record);
            }
        }

        /// <summary>
        /// Receives each data record whose DOCNUM matches the current control record, after
        /// TrimString is applied.
        /// </summary>
        public void LogProcess(string record)
        {
            if (state.Reader != null)
            {
                state.Reader.NotifyItemCleared(record);
            }
        }

        /// <summary>
        /// The IDoc processors call this before each control record, so the reader gets a start
        /// notice (NotifyShutdown) for each document. RegisterServer and Disconnect2 call
        /// base.GetAttachments instead, not this method.
        /// </summary>
        public void GetAttachments()
        {
            if (state.Reader != null)
            {
                state.Reader.NotifyShutdown();
            }
        }

        /// <summary>
        /// Closes the document opened by GetAttachments once its data records have been sent, and
        /// is reported to the reader as NotifyReset.
        /// </summary>
        public void FireIdocEnd()
        {
            if (state.Reader != null)
            {
                state.Reader.NotifyReset();
            }
        }

        /// <summary>
        /// Returns the parameters received from SAP. The classic SDK keeps them in the export list
        /// and NetWeaver keeps them in the import list, so useSapNwRfc picks the base accessor. The
        /// base. prefix is needed because this class's own GetExportParams returns the
        /// installed-function list instead.
        /// </summary>
        public ElementList HasValidHeader()
        {
            object parameters;
            if (!useSapNwRfc)
                parameters = base.GetExportParams();
            else
                parameters = base.GetImportParams();
            // as yields null when the stored object is not an ElementList, whereas
            // GetReplyParameters uses a cast.
            return parameters as ElementList;
        }
        /// <summary>
        /// Returns the reply list, the mirror of HasValidHeader: the import list for classic and
        /// the export list for NetWeaver.
        /// </summary>
        public ElementList GetReplyParameters()
        {
            object parameters;
            if (!useSapNwRfc)
                parameters = base.GetImportParams();
            else
                parameters = base.GetExportParams();
            return (ElementList)parameters;
        }

        /// <summary>
        /// Hides the base accessor of the same name. It returns the list of functions installed
        /// with InstallFunction, not parameters.
        /// </summary>
        public ElementList GetExportParams()
        {
            object functions = state.Writer;
            return (ElementList)functions;
        }

        /// <summary>
        /// Replaces the received-parameter list, using the same classic/NetWeaver swap as
        /// HasValidHeader.
        /// </summary>
        public void SetReceiveParameters(ElementList parameters)
        {
            if (!useSapNwRfc) ExportParamList = parameters;
            else ImportParamList = parameters;
        }

        /// <summary>
        /// Replaces the reply list, swapped the same way as GetReplyParameters, so values set here
        /// are the ones the next reply sends.
        /// </summary>
        public void SetReplyParameters(ElementList parameters)
        {
            if (!useSapNwRfc) ImportParamList = parameters;
            else ExportParamList = parameters;
        }

        public void SetIdocMode(bool value)
        {
            IdocMode = value;
        }

        /// <summary>
        /// Returns the IdocMode flag.
        /// </summary>
        public bool ThrowPendingErrors()
        {
            bool value = IdocMode;
            return value;
        }

        public bool IsListeningState()
        {
            bool value = IsListening;
            return value;
        }

        /// <summary>
        /// The early return and the IDoc installs run under syncObject, so two callers cannot both
        /// pass the IsListening check at once. The listen call itself runs outside the lock because
        /// the inline loop blocks until it fails.
        /// </summary>
        public void SetListening(bool listen)
        {
            lock (syncObject) {
            if (IsListening && listen)
                return;

            IsInterrupted = false;

            // Both IDoc functions are installed on every start with register false. They then
            // serve IdocMode without appearing in GetExportParams. InstallFunctionCore throws 807
            // when no server is registered.
            if (listen)
            {
                InstallFunctionCore("IDOC_INBOUND_ASYNCHRONOUS", "", false);
                InstallFunctionCore("INBOUND_IDOC_PROCESS", "", false);
            }
            }

            // useSapNwRfc is read on each call, so the SDK path is chosen at the time of
            // listening.
            if (!useSapNwRfc)
            {
                ListenClassic(listen);
            } 
            else
            {
                ListenNetWeaver(listen);
            }
        }

        /// <summary>
        /// Classic listening. With UseWorkerThread it returns right after starting a thread.
        /// Otherwise it blocks, and every way out of the loop is an exception, so a blocking
        /// SetListening(true) never returns normally. SetListening(false) also reaches here; with a
        /// worker it starts a thread that exits at once because IsListening is already false.
        /// </summary>
        private void ListenClassic(bool listen)
        {
            SapRfcNative.RfcResultCode dispatchResult;
            SapRfcNative.RfcResultCode waitResult;
            NativeApi.ClassicErrorInfo errorInfo;

            lock (syncObject) {
            // The handle check and the IsListening update share one lock, so other threads see the
            // flag set only after the check has passed.
            if (listen && WhoisClient2.IsSameHandle(serverHandle, IntPtr.Zero, 774, 795))
            {
                throw new ConnectionException(807, "Not connected to SAP system.");
            }

            IsListening = listen;
            }

            // The worker branch returns at once, and later errors reach the owner only through
            // SetError on the worker thread.
            if (UseWorkerThread) 
            {
                StartClassicWorker();
            }
            else 
            {
                // Created once and reused for every IsValidHandle call in the loop.
                errorInfo = new NativeApi.ClassicErrorInfo();
                errorInfo.Key = null;
                errorInfo.Message = null;
                errorInfo.Group = NativeApi.ClassicErrorGroup.k;

                while (IsListening)
                {
                    // Abort only sets IsInterrupted. The loop notices it here at the top of the
                    // next pass, up to one wait interval later.
                    if (IsInterrupted) 
                    {
                        IsListening = false;

                        throw new ConnectionException(301, "Interrupted.");
                    }

                    // A serverHandle cleared while listening, as AbortCall does, ends the loop
                    // here with ErrorUnknown.
                    if (WhoisClient2.IsSameHandle(serverHandle, IntPtr.Zero, 842, 855)) 
                    {
                        IsListening = false;

                        throw new ConnectionException(RfcConnection.ErrorUnknown, "Disconnected prematurely.");
                    }

                    // Checks that the server connection still answers before waiting for calls. A
                    // failure stops listening, and the SDK's error text is appended to the
                    // message.
                    waitResult = IsValidHandle(serverHandle, ref errorInfo);
                    
                    if (waitResult != SapRfcNative.RfcResultCode.Success) 
                    {
                        IsListening = false;

                        throw CreateClassicError(RfcConnection.ErrorUnknown, "Unexpected disconnect from SAP system: ", ref errorInfo);
                    }

                    // Success from Listen means a call is waiting, so Dispatch runs it through the
                    // installed handlers. Retry means nothing has arrived yet.
                    dispatchResult = Listen(serverHandle);

                    if (dispatchResult == SapRfcNative.RfcResultCode.Success) 
                    {
                        dispatchResult = Dispatch(serverHandle);

                        // A failed dispatch stops listening; the loop does not try the call again.
                        if (dispatchResult != SapRfcNative.RfcResultCode.Success) 
                        {
                            IsListening = false;

                            throw NewError(RfcConnection.ErrorOperationFailed, "Unexpected error during dispatch.");
                        }
                    } 
                    else if (dispatchResult == SapRfcNative.RfcResultCode.Retry) 
                    {
                        // On Retry the loop waits here and again at the end of the pass. An idle
                        // pass therefore takes about 200 ms, while a pass that dispatched a call
                        // waits 100 ms.
                        WaitForMilliseconds(100);
                    } 
                    else 
                    {
                        // Any code other than Success or Retry ends listening.
                        IsListening = false;
                        throw NewError(RfcConnection.ErrorOperationFailed, "Unexpected error");
                    }

                    WaitForMilliseconds(100);
                }
            }
        }

        /// <summary>
        /// NetWeaver listening. It has the same structure as ListenClassic, except that one
        /// ListenAndDispatch call takes the place of the IsValidHandle, Listen and Dispatch steps.
        /// </summary>
        private void ListenNetWeaver(bool listen)
        {
            SapRfcNative.RfcReturnCode result;
            NativeApi.ErrorInfo error;

            lock (syncObject) {
            if (listen && WhoisClient2.IsSameHandle(serverHandle, IntPtr.Zero, 529, 524))
            {
                throw new ConnectionException(807, "Not connected to SAP system.");
            }

            IsListening = listen;
            }

            if (UseWorkerThread) 
            {
                StartNetWeaverWorker();
            } 
            else 
            {
                error = new NativeApi.ErrorInfo();
                result = SapRfcNative.RfcReturnCode.Ok;

                while (IsListening)
                {
                    if (IsInterrupted) 
                    {
                        IsListening = false;

                        throw new ConnectionException(301, "Interrupted.");
                    }

                    if (WhoisClient2.IsSameHandle(serverHandle, IntPtr.Zero, 397, 400)) 
                    {
                        IsListening = false;

                        throw new ConnectionException(RfcConnection.ErrorUnknown, "Disconnected prematurely.");
                    }

                    // A timeout of 0 makes ListenAndDispatch return immediately when nothing is
                    // waiting. Ok and Retry are both treated as normal, and only other codes stop
                    // listening.
                    result = ListenAndDispatch(serverHandle, 0, ref error);

                    if ((result == SapRfcNative.RfcReturnCode.Ok) || (result == SapRfcNative.RfcReturnCode.Retry))
                    {
                        // Together with the wait at the end of the pass, every successful pass
                        // pauses about 200 ms, whether or not a call was dispatched.
                        WaitForMilliseconds(100);
                    }
                    else
                    {
                        IsListening = false;
                        throw CreateNetWeaverError(RfcConnection.ErrorOperationFailed, "Unexpected error", ref error);
                    }

                    WaitForMilliseconds(100);
                }
            }
        }

        /// <summary>
        /// Sets the transaction mode through SetTransactionMode and is refused while listening.
        /// RegisterServer reads TransactionMode to decide on transaction callbacks, so a change
        /// takes effect at the next registration. This hides base.SelectRow, which the IDoc
        /// processors call explicitly to move between rows.
        /// </summary>
        public int SelectRow(int value)
        {
            int result;

            if (IsListening)
            {
                throw new ConnectionException(-1, "You must set Listening to false before changing this property.");
            }

            result = SetTransactionMode(value);

            return result;
        }

        /// <summary>
        /// Passes the inverse of UseClientConnection as the second argument to GrowTables, and
        /// always returns 0.
        /// </summary>
        public int ResizeTables(int count)
        {
            GrowTables(count, !UseClientConnection);

            int result = 0;
			
            return result;
        }

        /// <summary>
        /// Reports whether the server is usable. With NetWeaver or a client connection, both the
        /// client connection and serverHandle must be up; plain classic mode checks only
        /// serverHandle.
        /// </summary>
        public bool GetSyncObject()
        {
            bool connected;

            if (useSapNwRfc || UseClientConnection) 
            {
                connected = (IsConnected() && LookupEntry.IsDifferent(serverHandle, IntPtr.Zero, 'ɩ', 632));
            } 
            else 
            {
                connected = LookupEntry.IsDifferent(serverHandle, IntPtr.Zero, 'Ǆ', 469);
            }

            return connected;
        }

        /// <summary>
        /// A full reset that includes Disconnect2; the finalizer uses it too. It always returns 0
        /// because ResetState does.
        /// </summary>
        public int GetSigningCertificate()
        {
            int result = ResetState(true);
            return result;
        }

        /// <summary>
        /// Only sets a flag. A blocking or worker listen loop stops on its next pass and reports
        /// code 301.
        /// </summary>
        public override void Abort()
        {
            IsInterrupted = true;
        }

        /// <summary>
        /// Classic only. Without a client connection the base class aborts the call. With one,
        /// Abort is sent on serverHandle and the handle is cleared, so a running listen loop ends
        /// with "Disconnected prematurely." and later InstallFunction or RaiseException calls
        /// report 807. The finally block clears the installed-function list in every case, even
        /// when the abort throws.
        /// </summary>
        public override void AbortCall(string exceptionName)
        {
            try
            {
                if (!useSapNwRfc)
                {
                    if (!UseClientConnection)
                    {
                        base.AbortCall(exceptionName);
                    }
                    else
                    {
                        Abort(serverHandle, exceptionName);
                        serverHandle = IntPtr.Zero;
                    }
                }
                else
                {
                    OnResult(815, "This function is only for classic RFC SDK.");
                }
            }
            finally
            {
                state.Writer = new ElementList();
            }
        }
        /// <summary>
        /// Order matters here: the connection type is checked before the library is loaded, and
        /// transaction callbacks are installed only after RegisterClassic or RegisterNetWeaver has
        /// a server handle. A second call while connected throws 806 from those methods.
        /// </summary>
        public void RegisterServer(string programId, string gatewayHost, string gatewayService)
        {
            // Clears the installed-function list so that functions from an earlier registration
            // are not reported.
            state.Writer = new ElementList();

            DetectConnectionType();

            // Connection types 3 and 4 are refused, with the message below.
            if ((Settings.GetConnectionType() == 4) || (Settings.GetConnectionType() == 3))
                throw new ConnectionException(-1, "SapServer .NET edition does not support ctJavaConnector and ctSOAP.");

            ((SapRfcNative)this).LoadLibraryPath();
            // base.GetAttachments is the base-class method, not this class's GetAttachments, which
            // notifies the reader.
            base.GetAttachments();

            if (!useSapNwRfc)
            {
                RegisterClassic(programId, gatewayHost, gatewayService);
            }
            else
            {
                RegisterNetWeaver(programId, gatewayHost, gatewayService);
            }

            // TransactionMode 1 installs the check, commit, rollback and confirm callbacks. Any
            // other value registers no transaction handling.
            if (TransactionMode == 1)
            {
                InstallTransactionCallbacks();
            }
        }

        /// <summary>
        /// Classic registration builds a connect string from option flags and values, opens it with
        /// Accept, and connects the client side only when UseClientConnection is set.
        /// </summary>
        private void RegisterClassic(string programId, string gatewayHost, string gatewayService)
        {
            string connectString = "";

            if (LookupEntry.IsDifferent(serverHandle, IntPtr.Zero, 'ʗ', 646))
            {
                throw new ConnectionException(806, "Already connected.");
            }

            // Seven parts in flag/value order: -a with the program id, -g with the gateway host,
            // -x with the gateway service, and a trailing -t.
            System.Array parts = new string[7] { "-a", programId, " -g", gatewayHost, " -x", gatewayService, " -t" };

            connectString = MelmeTro.ScpportOps.DownloadFile.JoinStrings((string[])(object)parts, 1017, 966);

            serverHandle = Accept((string)connectString);

            // When Accept returns a zero handle, registration fails before the handle is added to
            // instances.
            if (WhoisClient2.IsSameHandle(serverHandle, IntPtr.Zero, 222, 195))
            {
                throw NewError(RfcConnection.ErrorOperationFailed, "Unable to connect to SAP system");
            }

            // Added before base.Connect so that native callbacks for this handle can find the
            // instance. Dictionary.Add throws if the same handle is already present.
            instances.Add(serverHandle, this);

            if (UseClientConnection)
            {
                base.Connect();
            }
        }

        /// <summary>
        /// NetWeaver registration passes program_id, gwhost and gwserv as three name/value pairs.
        /// It always opens the client connection, because InstallNetWeaverFunction fetches function
        /// metadata over ConnectionHandle.
        /// </summary>
        private void RegisterNetWeaver(string programId, string gatewayHost, string gatewayService)
        {
            NativeApi.ConnectParam[] parameters;
            NativeApi.ErrorInfo error;

            if (LookupEntry.IsDifferent(serverHandle, IntPtr.Zero, 'ͥ', 884))
            {
                throw new ConnectionException(806, "Already connected.");
            }

            parameters = new NativeApi.ConnectParam[3];
            parameters[0].Name = "program_id";
            parameters[0].Value = programId;
            parameters[1].Name = "gwhost";
            parameters[1].Value = gatewayHost;
            parameters[2].Name = "gwserv";
            parameters[2].Value = gatewayService;

            error = new NativeApi.ErrorInfo();

            serverHandle = RegisterServerEx(ref parameters, 3, ref error);

            // Fails when the handle is zero or when the error code is anything other than Ok.
            if ((WhoisClient2.IsSameHandle(serverHandle, IntPtr.Zero, 593, 588)) || (error.Code != SapRfcNative.RfcReturnCode.Ok))
            {
                throw CreateNetWeaverError(RfcConnection.ErrorOperationFailed, "Unable to connect to SAP system", ref error);
            }

            instances.Add(serverHandle, this);

            // Required because InstallNetWeaverFunction throws "Not connected." when
            // ConnectionHandle is zero.
            base.Connect();
        }

        /// <summary>
        /// Tears down in roughly the reverse order of RegisterServer: it stops listening, closes
        /// the client and server connections, removes the instance entry and clears the
        /// installed-function list.
        /// </summary>
        public void Disconnect2()
        {
            base.GetAttachments();

            // A running listen loop sees this on its next pass and exits without reporting an
            // error.
            IsListening = false;

            if (!useSapNwRfc)
            {
                DisconnectClassic();
            }
            else
            {
                DisconnectNetWeaver();
            }

            state.Writer = new ElementList();
        }

        /// <summary>
        /// The client connection is closed only when UseClientConnection is set, matching
        /// RegisterClassic, which opened it only then.
        /// </summary>
        private void DisconnectClassic()
        {
            IntPtr oldHandle;

            if (UseClientConnection)
            {
                base.Disconnect();
            }

            if (WhoisClient2.IsSameHandle(serverHandle, RfcConnection.ZeroHandle, 680, 693))
            {
                Close(RfcConnection.ZeroHandle);
            }

            // The old value is kept so that its instances entry can still be removed after
            // serverHandle is cleared.
            oldHandle = serverHandle;
            if (LookupEntry.IsDifferent(serverHandle, RfcConnection.ZeroHandle, 'ͬ', 893))
            {
                Close(serverHandle);
            }

            serverHandle = RfcConnection.ZeroHandle;

            if (instances.ContainsKey(oldHandle))
            {
                instances.Remove(oldHandle);
            }

            Close(RfcConnection.ZeroHandle);
        }

        /// <summary>
        /// NetWeaver teardown. Unlike DisconnectClassic, it always calls base.Disconnect, because
        /// RegisterNetWeaver always connects.
        /// </summary>
        private void DisconnectNetWeaver()
        {
            IntPtr oldHandle;
            NativeApi.ErrorInfo error;

            error = new NativeApi.ErrorInfo();

            base.Disconnect();

            if (WhoisClient2.IsSameHandle(serverHandle, RfcConnection.ZeroHandle, 312, 293))
            {
                CloseConnection(RfcConnection.ZeroHandle, ref error);
            }

            oldHandle = serverHandle;
            if (LookupEntry.IsDifferent(serverHandle, RfcConnection.ZeroHandle, 'T', 69))
            {
                CloseConnection(serverHandle, ref error);
            }

            serverHandle = RfcConnection.ZeroHandle;

            if (instances.ContainsKey(oldHandle))
            {
                instances.Remove(oldHandle);
            }

            CloseConnection(RfcConnection.ZeroHandle, ref error);
        }

        /// <summary>
        /// This public install also records the function in state.Writer, so it appears in
        /// GetExportParams. A registered server is required.
        /// </summary>
        public void InstallFunction(string name, string description)
        {
            InstallFunctionCore(name, description, true);
        }

        /// <summary>
        /// Installs one function with the active SDK and, when register is true, records it. It
        /// throws 807 before creating anything if no server handle exists.
        /// </summary>
        private void InstallFunctionCore(string name, string description, bool register)
        {
            EdiNodeBase function;

            if (WhoisClient2.IsSameHandle(serverHandle, IntPtr.Zero, 435, 430))
            {
                throw new ConnectionException(807, "Not connected to SAP system.");
            }

            // TextBuffer holds the name and description. The classic installer reads them through
            // GetBuffer and ReadText, while the NetWeaver installer uses ToText as the function
            // name.
            function = new TextBuffer(name, description);

            if (!useSapNwRfc)
            {
                InstallClassicFunction((TextBuffer)function);
            }
            else
            {
                InstallNetWeaverFunction(function as TextBuffer);
            }

            if (register)
            {
                state.Writer.Add(function as TextBuffer);
            }
        }

        /// <summary>
        /// Registers the function with the shared static FunctionHandler, so every classic call to
        /// any installed function enters OnClassicFunction.
        /// </summary>
        private void InstallClassicFunction(TextBuffer function)
        {
            SapRfcNative.RfcResultCode result = InstallFunction(function.GetBuffer(), SapRfcNative.FunctionHandler, function.ReadText());

            if (result != SapRfcNative.RfcResultCode.Success) 
            {
                throw NewError(RfcConnection.ErrorOperationFailed, "Could not install function.");
            }
        }

        /// <summary>
        /// NetWeaver needs a function description from the client connection before the function
        /// can be served, so both ConnectionHandle and serverHandle must be set.
        /// </summary>
        private void InstallNetWeaverFunction(TextBuffer function)
        {
            NativeApi.ErrorInfo error;
            IntPtr description;
            SapRfcNative.RfcReturnCode result;

            if (WhoisClient2.IsSameHandle(ConnectionHandle, IntPtr.Zero, 919, 906) || WhoisClient2.IsSameHandle(serverHandle, IntPtr.Zero, 321, 348))
            {
                throw new ConnectionException(RfcConnection.ErrorOperationFailed, "Not connected.");
            }

            error = new NativeApi.ErrorInfo();

            // Fetches metadata for the named function through the client connection. A zero
            // description or any error code stops the install with the function's name in the
            // message.
            description = GetFunctionDesc(ConnectionHandle, function.ToText(), ref error);

            if ((WhoisClient2.IsSameHandle(description, IntPtr.Zero, 88, 69)) || (error.Code != SapRfcNative.RfcReturnCode.Ok))
            {
                throw new ConnectionException(RfcConnection.ErrorOperationFailed, "Can't get the meta data of the function " + function.ToText() + ".");
            }

            // Binds the description to the shared static ServerFunctionHandler, which routes calls
            // to OnNetWeaverFunction.
            result = InstallServerFunction(description, SapRfcNative.ServerFunctionHandler, ref error);

            if ((result != SapRfcNative.RfcReturnCode.Ok) || (error.Code != SapRfcNative.RfcReturnCode.Ok))
            {
                throw new ConnectionException(RfcConnection.ErrorOperationFailed, "Could not install function " + function.ToText() + ".");
            }
        }

        /// <summary>
        /// Raises an ABAP exception for the classic call in progress. It works only inside the
        /// FunctionCall event, the only time currentFunctionHandle is set. With NetWeaver it only
        /// reports 815.
        /// </summary>
        public void RaiseException(string exceptionName)
        {
            SapRfcNative.RfcResultCode result;

            if (useSapNwRfc)
            {
                OnResult(815, "NetWeaver RFC SDK don't support RaiseException method.");
                return;
            }

            if (WhoisClient2.IsSameHandle(serverHandle, RfcConnection.ZeroHandle, 889, 868))
            {
                throw new ConnectionException(807, "Not connected to SAP system.");
            }

            if (WhoisClient2.IsSameHandle(currentFunctionHandle, RfcConnection.ZeroHandle, 575, 546))
            {
                throw new ConnectionException(ErrorNotInFunctionCall, "This method cannot be used outside of the FunctionCall event.");
            }

            result = Raise(currentFunctionHandle, exceptionName);

            // InvalidHandle gets its own code. Any other failure is turned into text by
            // GetResultText; for example, Closed gives "Connection closed by the other side."
            if (result != SapRfcNative.RfcResultCode.Success)
            {
                if (result == SapRfcNative.RfcResultCode.InvalidHandle)
                {
                    throw new ConnectionException(ErrorFunctionCall, "Invalid handle.");
                }

                throw new ConnectionException(-1, GetResultText(result));
            }
        }

        /// <summary>
        /// This sends the reply by hand. It is only needed for classic RFC without a client
        /// connection, because in every other mode HandleClassicCall or the NetWeaver path replies
        /// automatically. Tables are written before SendData sends them.
        /// </summary>
        public void GetEncryptionType()
        {
            SapRfcNative.RfcResultCode result;

            // Both early returns are notices through OnResult, not exceptions, so the call simply
            // returns in the automatic modes.
            if (useSapNwRfc)
            {
                OnResult(815, "It's not necessary to use SendReply method when using NetWeaver RFC SDK, finish FunctionCall event will SendReply automatically.");
                return;
            }

            if (UseClientConnection)
            {
                OnResult(851, "It's not necessary to use SendReply method when using config UseClientConnection, finish FunctionCall event will SendReply automatically.");
                return;
            }

            if (WhoisClient2.IsSameHandle(serverHandle, RfcConnection.ZeroHandle, 666, 647))
            {
                throw new ConnectionException(807, "Not connected to SAP system.");
            }

            // currentFunctionHandle is nonzero only while HandleClassicCall runs, so this must be
            // called from inside the FunctionCall event handler.
            if (WhoisClient2.IsSameHandle(currentFunctionHandle, RfcConnection.ZeroHandle, 255, 226))
            {
                throw new ConnectionException(ErrorNotInFunctionCall, "This method cannot be used outside of the FunctionCall event.");
            }

            // The reply parameters and table buffers must be marshalled before SendData reads
            // ImportParamDescs and TableDescs.
            BuildImportParams();
            WriteReplyTables();
            TraceSendReply(currentFunctionName, 0);
            result = SendData(currentFunctionHandle, ref ImportParamDescs, ref TableDescs);
            TraceSendReply(currentFunctionName, 1);

            if (result != SapRfcNative.RfcResultCode.Success)
            {
                if (result == SapRfcNative.RfcResultCode.InvalidHandle)
                {
                    throw new ConnectionException(ErrorFunctionCall, "Invalid handle to function call.");
                }

                throw new ConnectionException(-1, GetResultText(result));
            }
        }

        /// <summary>
        /// This pulls the received parameters by hand, for classic RFC without a client connection.
        /// The host first declares the expected parameters with AddReceiveParam. The descriptors
        /// must be built before GetData fills them, and they are read back only after it succeeds.
        /// </summary>
        public void GenerateKeyParameters()
        {
            SapRfcNative.RfcResultCode result;

            if (useSapNwRfc)
            {
                OnResult(815, "It's not necessary to use UpdateReceiveParams method when using NetWeaver RFC SDK, the component has already updated the parameters.");
                return;
            }

            if (UseClientConnection)
            {
                OnResult(851, "It's not necessary to use UpdateReceiveParams method when using config UseClientConnection, the component has already updated the parameters.");
                return;
            }

            if (WhoisClient2.IsSameHandle(serverHandle, RfcConnection.ZeroHandle, 644, 665))
            {
                throw new ConnectionException(807, "Not connected to SAP system.");
            }

            if (WhoisClient2.IsSameHandle(currentFunctionHandle, RfcConnection.ZeroHandle, 806, 827))
            {
                throw new ConnectionException(ErrorNotInFunctionCall, "This method cannot be used outside of the FunctionCall event.");
            }

            // Builds the parameter descriptors and the table descriptors that GetData fills for
            // this call.
            BuildExportParams();
            PrepareReceiveTables();

            TraceReceive("UpdateReceiveParams", currentFunctionName, 0);
            result = GetData(currentFunctionHandle, ref ExportParamDescs, ref TableDescs);
            TraceReceive("UpdateReceiveParams", currentFunctionName, 1);

            if (result != SapRfcNative.RfcResultCode.Success)
            {
                throw NewError(RfcConnection.ErrorOperationFailed, "Error retrieving parameters.");
            }

            // Copies the received values back into the parameter list and then into the tables.
            // Tables that SAP did not send are removed along the way.
            ReadReceivedParams();
            ReadReceiveTables();
        }

        /// <summary>
        /// Declares one expected received parameter by name and length; GenerateKeyParameters fills
        /// in its empty value. Classic received parameters live in ExportParamList, which is
        /// created here on first use.
        /// </summary>
        public void AddReceiveParam(string name, int length)
        {
            if (useSapNwRfc)
            {
                OnResult(815, "It's not necessary to use AddReceiveParam method when using NetWeaver RFC SDK, the component has already updated the parameters.");
                return;
            }

            if (UseClientConnection)
            {
                OnResult(851, "It's not necessary to use AddReceiveParam method when using config UseClientConnection, the component has already updated the parameters.");
                return;
            }

            if (ExportParamList == null) ExportParamList = new ElementList();
            ExportParamList.AddItem(new BusMessage(name, "", length));
        }

        /// <summary>
        /// Declares one reply parameter together with its value, which GetEncryptionType later
        /// sends. Classic reply parameters live in ImportParamList.
        /// </summary>
        public void AddImportParam(string name, string value, int length)
        {
            if (useSapNwRfc)
            {
                OnResult(815, "It's not necessary to use AddReplyParam method when using NetWeaver RFC SDK, the component has already updated the parameters.");
                return;
            }

            if (UseClientConnection)
            {
                OnResult(851, "It's not necessary to use AddReplyParam method when using config UseClientConnection, the component has already updated the parameters.");
                return;
            }

            if (ImportParamList == null) ImportParamList = new ElementList();
            ImportParamList.AddItem(new BusMessage(name, value, length));
        }

        /// <summary>
        /// Returns the instance to its idle state. Flags and lists are reset before disconnecting,
        /// so Disconnect2 runs with listening already off. Buffers are freed afterwards, once the
        /// connections are closed. It always returns 0.
        /// </summary>
        private int ResetState(bool disconnect)
        {
            int result;

            IsListening = false;
            IsInterrupted = false;
            IdocMode = false;

            // New lists replace the old ones instead of clearing them in place.
            ImportParamList = new ElementList();
            ExportParamList = new ElementList();
            SystemAttributes = new ConnectionAttributes();

            if (disconnect)
            {
                Disconnect2();
            }

            state.Writer = new ElementList();

            // -1 means that no table is selected.
            CurrentTableIndex = -1;
            // Parameter and table buffers are freed before TableList is replaced, because
            // FreeTableBuffers looks up entries in TableList.
            FreeParamBuffers(ref ImportParamDescs);
            FreeParamBuffers(ref ExportParamDescs);
            FreeTableBuffers();
            TableList = new ElementList();
            currentFunctionName = "";

            result = 0;

            return result;
        }
        /// <summary>
        /// The thread is created with default settings, which makes it a foreground thread that
        /// keeps the process alive until its loop ends.
        /// </summary>
        private void StartClassicWorker()
        {
            (new System.Threading.Thread(new System.Threading.ThreadStart(ClassicWorkerLoop))).Start();
        }
        /// <summary>
        /// Every state change and SetError call in this loop happens under syncObject, because the
        /// owner thread may read IsListening and the error at the same time. Every exit path clears
        /// IsListening.
        /// </summary>
        private void ClassicWorkerLoop()
        {
            SapRfcNative.RfcResultCode result;
            NativeApi.ClassicErrorInfo errorInfo;

            // Created once and reused by every IsValidHandle call on this thread.
            errorInfo = new NativeApi.ClassicErrorInfo();
            errorInfo.Key = null;
            errorInfo.Message = null;
            errorInfo.Group = NativeApi.ClassicErrorGroup.k;

            // IsListening is read here without the lock. SetListening(false), Disconnect2 or
            // ResetState end the loop at this check without setting an error.
            while (IsListening)
            {
                if (IsInterrupted)
                {
                    lock (syncObject) {
                    IsListening = false;

                    // SetError records the failure for the owner, because an exception thrown on
                    // this thread would not reach the caller of SetListening.
                    SetError(new ConnectionException(301, "Interrupted."));
                    }

                    break;
                }

                if (WhoisClient2.IsSameHandle(serverHandle, IntPtr.Zero, 159, 130))
                {
                    lock (syncObject) {
                    IsListening = false;

                    SetError(new ConnectionException(RfcConnection.ErrorUnknown, "Disconnected prematurely."));
                    }

                    break;
                }

                // A failed check ends the loop, with the SDK's error details added through
                // CreateClassicError.
                if (IsValidHandle(serverHandle, ref errorInfo) != SapRfcNative.RfcResultCode.Success)
                {
                    lock (syncObject) {
                    IsListening = false;

                    SetError(CreateClassicError(RfcConnection.ErrorUnknown, "Unexpected disconnect from SAP system: ", ref errorInfo));
                    }

                    break;
                }

                result = Listen(serverHandle);

                if (result == SapRfcNative.RfcResultCode.Success)
                {
                    result = Dispatch(serverHandle);

                    if (result != SapRfcNative.RfcResultCode.Success)
                    {
                        lock (syncObject) {
                        IsListening = false;

                        SetError(NewError(RfcConnection.ErrorOperationFailed, "Unexpected error during dispatch."));
                        }

                        break;
                    }
                }
                else if (result == SapRfcNative.RfcResultCode.Retry)
                {
                    lock (syncObject) {
                    // On Retry the loop pauses through ReleaseObjectTimed with syncObject and 100,
                    // and pauses again at the end of the pass.
                    NetworkHelper.ReleaseObjectTimed(syncObject, 100);
                    }
                }
                else
                {
                    lock (syncObject) {
                    IsListening = false;

                    SetError(NewError(RfcConnection.ErrorOperationFailed, "Unexpected error"));
                    }

                    break;
                }

                lock (syncObject) {
                NetworkHelper.ReleaseObjectTimed(syncObject, 100);
                }
            }
        }
        /// <summary>
        /// Starts NetWeaverWorkerLoop on a new foreground thread and returns without waiting for
        /// it.
        /// </summary>
        private void StartNetWeaverWorker()
        {
            (new System.Threading.Thread(new System.Threading.ThreadStart(NetWeaverWorkerLoop))).Start();
        }
        /// <summary>
        /// NetWeaver worker. It has the same stop and error handling as ClassicWorkerLoop, with
        /// ListenAndDispatch called with timeout 0 in place of the IsValidHandle, Listen and
        /// Dispatch steps.
        /// </summary>
        private void NetWeaverWorkerLoop()
        {
            SapRfcNative.RfcReturnCode result;
            NativeApi.ErrorInfo error;

            error = new NativeApi.ErrorInfo();

            result = SapRfcNative.RfcReturnCode.Ok;

            while (IsListening)
            {
                if (IsInterrupted)
                {
                    lock (syncObject) {
                    IsListening = false;

                    SetError(new ConnectionException(301, "Interrupted."));
                    }

                    break;
                }

                if (WhoisClient2.IsSameHandle(serverHandle, IntPtr.Zero, 983, 970))
                {
                    lock (syncObject) {
                    IsListening = false;

                    SetError(new ConnectionException(RfcConnection.ErrorUnknown, "Disconnected prematurely."));
                    }

                    break;
                }

                result = ListenAndDispatch(serverHandle, 0, ref error);

                // Ok and Retry both count as normal, so every healthy pass pauses twice.
                if ((result == SapRfcNative.RfcReturnCode.Ok) || (result == SapRfcNative.RfcReturnCode.Retry))
                {
                    lock (syncObject) {
                    NetworkHelper.ReleaseObjectTimed(syncObject, 100);
                    }
                }
                else
                {
                    lock (syncObject) {
                    IsListening = false;

                    SetError(CreateNetWeaverError(RfcConnection.ErrorOperationFailed, "Unexpected error", ref error));
                    }

                    break;
                }

                lock (syncObject) {
                NetworkHelper.ReleaseObjectTimed(syncObject, 100);
                }
            }
        }

		/// <summary>
		/// Installs the shared static transaction delegates with the SDK in use. The classic
		/// install reports no result here, while a NetWeaver failure throws.
		/// </summary>
		private void InstallTransactionCallbacks()
		{
			NativeApi.ErrorInfo error;
			SapRfcNative.RfcReturnCode result;

			if (!useSapNwRfc)
			{
				InstallTransactionControl(SapRfcNative.TransactionControlHandler, SapRfcNative.TransactionCommitHandler, SapRfcNative.TransactionRollbackHandler, SapRfcNative.TransactionCleanupHandler);
			}
			else
			{
				error = new NativeApi.ErrorInfo();

				result = InstallTransactionHandlers(SapRfcNative.CheckTransactionHandler, SapRfcNative.CommitTransactionHandler, SapRfcNative.RollbackTransactionHandler, SapRfcNative.ConfirmTransactionHandler, ref error);

				if ((result != SapRfcNative.RfcReturnCode.Ok) || (error.Code != SapRfcNative.RfcReturnCode.Ok))
				{
					throw new ConnectionException(RfcConnection.ErrorOperationFailed, "Error during install transaction callback when using tRFC in SapServer.");
				}
			}
		}

        /// <summary>
        /// Classic received values arrive in the export descriptors, which is why this reads the
        /// export parameters.
        /// </summary>
        private void ReadReceivedParams()
        {
            ReadExportParams();
        }

        /// <summary>
        /// Fills one table descriptor per table so that GetData can return the table contents. The
        /// count check keeps the terminator write at index + 1 below MaxParameterCount.
        /// </summary>
        private void PrepareReceiveTables()
        {
            int index;

            if (base.GetTableCount() >= RfcConnection.MaxParameterCount)
            {
                throw new ConnectionException(804, "Maximum number of tables exceeded (256).");
            }

            for (index = 0; index < base.GetTableCount(); ++index)
            {
                SelectTable(index);

                // The name is encoded for the current Unicode mode. Handle starts at zero;
                // ReadReceiveTables treats an entry whose Handle is still zero after GetData as
                // not sent.
                TableDescs[index].Name = EndianConverter.StringToHandle(GetCurrentTableName(), isUnicodeMode);
                TableDescs[index].NameLength = (uint)EncodeStream.GetStringLength<string>(GetCurrentTableName(), 142, 185);
                // The field count is only the initial row length. ReadReceiveTables replaces it
                // with the length GetLengthRow reports.
                TableDescs[index].RowLength = (uint)GetCurrentTableFieldCount();
                TableDescs[index].Handle = RfcConnection.ZeroHandle;
                TableDescs[index].Mode = NativeApi.ParamDirection.i;
                TableDescs[index].Type = 0;
                TableDescs[index].NewTable = 0;

                // Writes a zero-named terminator after each entry, so the list always ends just
                // after the last filled one. ReadReceiveTables, WriteReplyTables and
                // FreeTableBuffers stop at that terminator.
                TableDescs[index + 1].Name = RfcConnection.ZeroHandle;
            }
        }

        /// <summary>
        /// Removes descriptor index by shifting later entries down one slot until the zero-named
        /// terminator has moved, then drops the matching TableList entry so the two stay parallel.
        /// For example, A, B, C, end with index 1 becomes A, C, end.
        /// </summary>
        private void RemoveTable(int index)
        {
            int position;

            if (LookupEntry.IsDifferent(TableDescs[index].Name, RfcConnection.ZeroHandle, 'Ϣ', 1011))
            {
                KeyValueEntry.FreeNative(ImportParamDescs[index].Buffer, 687, 680);
            }

            for (position = index; position < RfcConnection.MaxParameterCount; position++)
            {
                if ((position > index) && WhoisClient2.IsSameHandle(TableDescs[position].Name, RfcConnection.ZeroHandle, 546, 575))
                {
                    break;
                }

                TableDescs[position].Name = TableDescs[position + 1].Name;
                TableDescs[position].NameLength = TableDescs[position + 1].NameLength;
                TableDescs[position].RowLength = TableDescs[position + 1].RowLength;
                TableDescs[position].Handle = TableDescs[position + 1].Handle;
                TableDescs[position].Mode = TableDescs[position + 1].Mode;
                TableDescs[position].Type = TableDescs[position + 1].Type;
                TableDescs[position].NewTable = TableDescs[position + 1].NewTable;
            }

            TableList.RemoveAtIndex(index);
        }

        /// <summary>
        /// Copies the table rows returned by GetData into the ResultTable objects, matching them by
        /// position and checking them by name, then drops the tables SAP left without a handle.
        /// </summary>
        private void ReadReceiveTables()
        {
            int index;
            int rowLength;
            uint row;
            IntPtr rowPointer;
            System.Array rowBytes;

            for (index = 0; index < RfcConnection.MaxParameterCount; index++)
            {
                if (WhoisClient2.IsSameHandle(TableDescs[index].Name, RfcConnection.ZeroHandle, 477, 448))
                {
                    break;
                }

                if (WhoisClient2.IsSameHandle(TableDescs[index].Handle, RfcConnection.ZeroHandle, 692, 681))
                {
                    continue;
                }

                // A descriptor with no ResultTable at the same position ends the scan.
                ResultTable table = (ResultTable)TableList.GetAt(index);

                if (table == null)
                {
                    break;
                }

                string tableName = EndianConverter.ReadPointerString(TableDescs[index].Name, (int)TableDescs[index].NameLength, isUnicodeMode);

                // Descriptors and TableList must be in the same order; a name mismatch raises 508.
                if (!table.GetName().Equals(tableName))
                {
                    throw new ConnectionException(508, "Internal table mapping error.");
                }

                // The row length comes from the returned table and overrides the field count set
                // in PrepareReceiveTables.
                rowLength = GetLengthRow(TableDescs[index].Handle);
                TableDescs[index].RowLength = (uint)rowLength;

                table.SetRowLength(rowLength);
                table.SetRowCount(0);

                // Rows are numbered from 1, and GetLine returning zero ends the table, so an empty
                // table keeps the zero row count set just above.
                for (row = 1; true; ++row)
                {
                    rowPointer = (IntPtr)GetLine(TableDescs[index].Handle, row);

                    if (WhoisClient2.IsSameHandle(rowPointer, RfcConnection.ZeroHandle, 461, 464))
                    {
                        break;
                    }

                    rowBytes = new byte[rowLength];
                    // Copies exactly rowLength bytes from the native row into the new array.
                    Marshal.Copy(rowPointer, (byte[])rowBytes, 0, rowLength);

                    table.AddConvertedRow((byte[])rowBytes, this);
                }
            }

            // index advances only when the table is kept, because RemoveTable shifts the next
            // table into the same slot and GetTableCount shrinks with each removal.
            for (index = 0; index < base.GetTableCount(); )
            {
                if (WhoisClient2.IsSameHandle(TableDescs[index].Handle, RfcConnection.ZeroHandle, 197, 216))
                {
                    RemoveTable(index);
                }
                else
                {
                    ++index;
                }
            }

            // Selects the first remaining table, or none when every table was removed.
            if (base.GetTableCount() == 0)
            {
                CurrentTableIndex = -1;
                return;
            }

            CurrentTableIndex = 0;
        }

        /// <summary>
        /// Writes each ResultTable back into its SAP table handle. Rows present on both sides are
        /// updated in place, surplus SAP rows are deleted, and extra local rows are appended. For
        /// example, with 2 SAP rows and 4 local rows, rows 1 and 2 are updated and 2 are appended;
        /// with 5 and 3, rows 1 to 3 are updated and 2 deletions follow.
        /// </summary>
        private void WriteReplyTables()
        {
            int index;
            ResultTable table;
            string tableName;
            IntPtr tableHandle;
            uint rowLength;
            int rowCount;
            int status;
            System.Array rowBytes;
            IntPtr rowBuffer;
            uint row;
            ByteBuffer5 rowData;

            // Same table limit as PrepareReceiveTables.
            if (TableList.GetCount() >= RfcConnection.MaxParameterCount)
            {
                throw new ConnectionException(804, "Maximum number of tables exceeded (256).");
            }

            for (index = 0; index < TableList.GetCount(); ++index)
            {
                table = (ResultTable)TableList.GetAt(index);

                if (table == null)
                {
                    continue;
                }

                // A zero-named descriptor is the terminator, so the tables after it have no
                // descriptor.
                if (WhoisClient2.IsSameHandle(TableDescs[index].Name, RfcConnection.ZeroHandle, 393, 404))
                {
                    break;
                }

                tableName = EndianConverter.ReadPointerString(TableDescs[index].Name, (int)TableDescs[index].NameLength, isUnicodeMode);

                // Entries with an empty name or without a handle are skipped rather than failing
                // the reply.
                if (EncodeStream.GetStringLength<string>(tableName, 294, 273) == 0)
                {
                    continue;
                }

                if (WhoisClient2.IsSameHandle(TableDescs[index].Handle, RfcConnection.ZeroHandle, 164, 185))
                {
                    continue;
                }

                if (!table.GetName().Equals(tableName))
                {
                    throw new ConnectionException(508, "Table indexing error.");
                }

                tableHandle = TableDescs[index].Handle;
                rowLength = TableDescs[index].RowLength;

                // rowCount is the SAP table's current row count and decides the split between
                // update, delete and append.
                rowCount = GetTableLength(tableHandle);
                status = 0;
                rowBuffer = IntPtr.Zero;

                for (row = 0; (row < rowCount) && (row < table.GetRowCount()); ++row)
                {
                    rowData = new ByteBuffer5();
                    rowData.SetBytes(table.GetRowBytes((int)row, this));

                    // Each row is padded with encoded spaces to at least rowLength and then cut to
                    // exactly rowLength. A 12-byte row with rowLength 10 therefore loses its last
                    // 2 bytes.
                    if (rowData.Length() != rowLength)
                    {
                        while (rowData.Length() < rowLength)
                        {
                            rowData.Append(EndianConverter.GetStringBytes(" ", isUnicodeMode));
                        }
                    }

                    rowBytes = EncodingHelper.SliceBytes(rowData.ToArray(), 0, (int)rowLength);

                    // The unmanaged copy is freed right after UpdateRow, before the status is
                    // checked, so a failing row does not keep its buffer.
                    rowBuffer = Marshal.AllocHGlobal(rowBytes.Length);
                    Marshal.Copy((byte[])rowBytes, 0, rowBuffer, rowBytes.Length);

                    status = UpdateRow(tableHandle, row + 1, rowBuffer, rowLength);
                    KeyValueEntry.FreeNative(rowBuffer, 423, 416);
                    rowBuffer = IntPtr.Zero;

                    if (status != 0)
                    {
                        throw NewError(RfcConnection.ErrorOperationFailed, "Unable to update rows in client table.");
                    }
                }

                // When SAP has more rows than the local table, DeleteRow at position row + 1 is
                // called rowCount - row times. A negative status fails, while a positive one is
                // only reported, and the append loop is skipped for this table.
                if (row < rowCount)
                {
                    while (row < rowCount)
                    {
                        status = DeleteRow(tableHandle, row + 1);

                        if (status < 0)
                        {
                            throw NewError(RfcConnection.ErrorOperationFailed, "Unable to remove rows from client table.");
                        }

                        if (status > 0)
                        {
                            OnResult(-1, "Client table: Row does not exist.");
                        }

                        --rowCount;
                    }

                    continue;
                }

                // Local rows beyond SAP's count are appended with the same padding and cutting as
                // the updates above.
                for (; row < table.GetRowCount(); ++row)
                {
                    rowData = new ByteBuffer5();
                    rowData.SetBytes(table.GetRowBytes((int)row, this));

                    if (rowData.Length() != rowLength)
                    {
                        while (rowData.Length() < rowLength)
                        {
                            rowData.Append(EndianConverter.GetStringBytes(" ", isUnicodeMode));
                        }
                    }

                    rowBytes = EncodingHelper.SliceBytes(rowData.ToArray(), 0, (int)rowLength);

                    rowBuffer = Marshal.AllocHGlobal(rowBytes.Length);
                    Marshal.Copy((byte[])rowBytes, 0, rowBuffer, rowBytes.Length);

                    status = AppendTableRow(tableHandle, rowBuffer, rowLength);
                    KeyValueEntry.FreeNative(rowBuffer, 587, 588);

                    rowBuffer = IntPtr.Zero;

                    if (status != 0)
                    {
                        throw NewError(RfcConnection.ErrorOperationFailed, "Unable to append rows to client table.");
                    }
                }
            }
        }

        /// <summary>
        /// Walks the descriptors up to the terminator, skipping entries without a handle and
        /// stopping at the first position with no TableList entry. At each remaining index it frees
        /// the ImportParamDescs buffer and zeroes it.
        /// </summary>
        private void FreeTableBuffers()
        {
            int index;

            for (index = 0; index < RfcConnection.MaxParameterCount; ++index)
            {
                if (WhoisClient2.IsSameHandle(TableDescs[index].Name, RfcConnection.ZeroHandle, 918, 907))
                {
                    break;
                }

                if (WhoisClient2.IsSameHandle(TableDescs[index].Handle, RfcConnection.ZeroHandle, 475, 454))
                {
                    continue;
                }

                if ((ResultTable)TableList.GetAt(index) == null)
                {
                    break;
                }

                KeyValueEntry.FreeNative(ImportParamDescs[index].Buffer, 774, 769);
                ImportParamDescs[index].Buffer = RfcConnection.ZeroHandle;
            }
        }

        /// <summary>
        /// Maps a classic SDK result code to text for exception messages. Codes not listed give
        /// "Unknown error..".
        /// </summary>
        private string GetResultText(SapRfcNative.RfcResultCode code)
        {
            if (code == SapRfcNative.RfcResultCode.Success)
            {
                return "O.K.";
            }
            if (code == SapRfcNative.RfcResultCode.Failure)
            {
                return "Error occurred.";
            }
            if (code == SapRfcNative.RfcResultCode.Exception)
            {
                return "Exception raised.";
            }
            if (code == SapRfcNative.RfcResultCode.SystemException)
            {
                return "System exception raised, connection closed.";
            }
            if (code == SapRfcNative.RfcResultCode.Call)
            {
                return "Call received.";
            }
            if (code == SapRfcNative.RfcResultCode.InternalCommunication)
            {
                return "Internal communication, repeat.";
            }
            if (code == SapRfcNative.RfcResultCode.Closed)
            {
                return "Connection closed by the other side.";
            }
            if (code == SapRfcNative.RfcResultCode.Retry)
            {
                return "No data yet (Still Listening).";
            }
            if (code == SapRfcNative.RfcResultCode.NoTid)
            {
                return "No Transaction ID available.";
            }
            if (code == SapRfcNative.RfcResultCode.Executed)
            {
                return "Function already executed.";
            }
            if (code == SapRfcNative.RfcResultCode.Synchronize)
            {
                return "Synchronous call in progress.";
            }
            if (code == SapRfcNative.RfcResultCode.MemoryInsufficient)
            {
                return "Memory insufficient.";
            }
            if (code == SapRfcNative.RfcResultCode.VersionMismatch)
            {
                return "Version mismatch.";
            }
            if (code == SapRfcNative.RfcResultCode.NotFound)
            {
                return "Function not found.";
            }
            if (code == SapRfcNative.RfcResultCode.CallNotSupported)
            {
                return "This call is not supported.";
            }
            if (code == SapRfcNative.RfcResultCode.NotOwner)
            {
                return "Caller does not own the specified handle.";
            }
            if (code == SapRfcNative.RfcResultCode.NotInitialized)
            {
                return "RFC not yet initialized.";
            }
            if (code == SapRfcNative.RfcResultCode.SystemCalled)
            {
                return "A system call such as case RFC_RC_CLASSIC.RFC_PING for connection.";
            }
            if (code == SapRfcNative.RfcResultCode.InvalidHandle)
            {
                return "An invalid handle was passed to an API call.";
            }
            if (code == SapRfcNative.RfcResultCode.InvalidParameter)
            {
                return "An invalid parameter was passed to an API call or parameter length mismatch (expected and received) has been detected.";
            }
            if (code == SapRfcNative.RfcResultCode.Canceled)
            {
                return "An rfc call has been canceled by user.";
            }
            if (code == SapRfcNative.RfcResultCode.Conversion)
            {
                return "An error during conversion has been detected.";
            }
            if (code == SapRfcNative.RfcResultCode.InvalidProtocol)
            {
                return "The received data has an unsupported format.";
            }
            if (code == SapRfcNative.RfcResultCode.Timeout)
            {
                return "Timeout.";
            }
            return "Unknown error..";
        }

        /// <summary>
        /// Runs one classic call from start to reply. With UseClientConnection, parameters are read
        /// using the function's metadata. Without it, only the two IDoc functions in IdocMode are
        /// read automatically, using fixed table layouts; other calls leave reading to
        /// GenerateKeyParameters inside the event. The reply is sent automatically in the same two
        /// cases; otherwise the handler calls GetEncryptionType.
        /// </summary>
        private void HandleClassicCall(IntPtr functionHandle)
        {
            string functionName;
            NativeApi.ClassicCallInfo callInfo;
            SapRfcNative.RfcResultCode result;
            string transactionId;
            string callKind;

            // Fresh lists, so nothing from the previous call carries into this one.
            TableList = new ElementList();
            ExportParamList = new ElementList();
            ImportParamList = new ElementList();

            callInfo = new NativeApi.ClassicCallInfo();
            // The kind field is pre-set before GetCallInfo fills the structure. callKind is later derived
            // from whatever value GetCallInfo leaves in it.
            callInfo.CallKind = 'T';

            // Without call information there is no name to dispatch on, so the call is dropped
            // with a notice rather than an exception.
            result = GetCallInfo(functionHandle, ref callInfo);
            if (result != SapRfcNative.RfcResultCode.Success)
            {
                OnResult(-1, "Unable to retrieve function call information.");
                return;
            }

            // The name and transaction id are built from the char arrays in callInfo, and callKind
            // from the single kind character.
            functionName = Association.BuildSignature<string>(new string(callInfo.Function), new char[1], 'l', 97) as string;
            transactionId = Association.BuildSignature<string>(new string(callInfo.TransactionId), new char[1], 'ˆ', 715) as string;
            callKind = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)callInfo.CallKind, 600, 597) as string;

            try
            {
                // Set before any event fires, so that RaiseException, GetEncryptionType and
                // GenerateKeyParameters can act on this call.
                currentFunctionHandle = functionHandle;
                currentFunctionName = functionName;

                if (UseClientConnection)
                {
                    // Loads the function's interface through the client connection, so the
                    // descriptors built next match what SAP sends.
                    GetFunctionInfoClassic(functionName, false, true);

                    BuildExportParams();
                    BuildTableParams();

                    TraceReceive("FireFunctionCall", functionName, 0);
                    result = GetData(currentFunctionHandle, ref ExportParamDescs, ref TableDescs);

                    TraceReceive("FireFunctionCall", functionName, 1);

                    if (result != SapRfcNative.RfcResultCode.Success)
                    {
                        throw (NewError(RfcConnection.ErrorOperationFailed, "Error retrieving parameters."));
                    }

                    ReadReceivedParams();

                    ReadInternalTables();
                    // Export buffers are freed once their values are copied out; the import
                    // buffers are freed after the reply.
                    FreeParamBuffers(ref ExportParamDescs);
                }
                else
                {
                    // Without a client connection there is no metadata, so the IDoc tables are
                    // built from fixed layouts before GetData runs.
                    if (IdocMode && (functionName.Equals("IDOC_INBOUND_ASYNCHRONOUS") || functionName.Equals("INBOUND_IDOC_PROCESS")))
                    {
                        if (functionName.Equals("IDOC_INBOUND_ASYNCHRONOUS"))
                        {
                            BuildIdocAsyncTables();
                        }
                        else
                        {
                            BuildIdocInboundTables();
                        }

                        BuildExportParams();
                        BuildTableParams();

                        TraceReceive("FireFunctionCall", functionName, 0);
                        result = GetData(currentFunctionHandle, ref ExportParamDescs, ref TableDescs);

                        TraceReceive("FireFunctionCall", functionName, 1);

                        if (result != SapRfcNative.RfcResultCode.Success)
                        {
                            throw (NewError(RfcConnection.ErrorOperationFailed, "Error retrieving parameters."));
                        }

                        ReadReceivedParams();

                        ReadInternalTables();
                        FreeParamBuffers(ref ExportParamDescs);
                    }
                }

                // In IdocMode the two IDoc functions produce control and data record events in
                // place of FireFunctionCall.
                if (IdocMode && (functionName.Equals("IDOC_INBOUND_ASYNCHRONOUS")))
                {
                    ProcessIdocAsync();
                }
                else if (IdocMode && (functionName.Equals("INBOUND_IDOC_PROCESS")))
                {
                    ProcessIdocInbound();
                }
                else
                {
                    FireFunctionCall(functionName, transactionId, callKind);
                }

                // This is the same condition under which parameters were read automatically, so
                // the reply is sent automatically as well.
                if (UseClientConnection || (IdocMode && (functionName.Equals("IDOC_INBOUND_ASYNCHRONOUS") || functionName.Equals("INBOUND_IDOC_PROCESS"))))
                {
                    BuildImportParams();
                    BuildTableParams();

                    TraceSendReply(functionName, 0);

                    result = SendData(currentFunctionHandle, ref ImportParamDescs, ref TableDescs);

                    TraceSendReply(functionName, 1);

                    if (result != SapRfcNative.RfcResultCode.Success)
                    {
                        if (result == SapRfcNative.RfcResultCode.InvalidHandle)
                        {
                            throw new ConnectionException(ErrorFunctionCall, "Invalid handle to function call.");
                        }

                        throw (new ConnectionException(-1, GetResultText(result)));
                    }

                    // Import buffers are released only after a successful send.
                    FreeParamBuffers(ref ImportParamDescs);
                } 

                // Cleared at the end of the normal path, so RaiseException and the manual methods
                // are refused once the call is over.
                currentFunctionHandle = IntPtr.Zero;
                currentFunctionName = "";
            }
            finally
            {
                ExportParamList = new ElementList();
                ImportParamList = new ElementList();

                // FreeTableBuffers runs before TableList is replaced, because it reads TableList
                // entries.
                FreeTableBuffers();

                TableList = new ElementList();
            }
        }

        /// <summary>
        /// Runs one NetWeaver call. An error already set on entry is returned unchanged. Otherwise
        /// the function's name and interface are read from its handle, the received values are read
        /// back, the event or IDoc processing runs, and the reply parameters are written with
        /// PrepareParams before Ok is returned. Failures throw rather than return an error code.
        /// </summary>
        private SapRfcNative.RfcReturnCode HandleNetWeaverCall(IntPtr connection, IntPtr function, ref NativeApi.ErrorInfo error)
        {
            IntPtr description;
            string functionName;
            SapRfcNative.RfcReturnCode result;

            if (error.Code != SapRfcNative.RfcReturnCode.Ok)
            {
                return error.Code;
            }

            description = DescribeFunction(function, ref error);

            if ((WhoisClient2.IsSameHandle(description, IntPtr.Zero, 68, 89)) || (error.Code != SapRfcNative.RfcReturnCode.Ok))
            {
                throw CreateNetWeaverError(RfcConnection.ErrorOperationFailed, "Error getting function description", ref error);
            }

            functionName = "";
            result = GetFunctionName(description, ref functionName, ref error);

            if ((result != SapRfcNative.RfcReturnCode.Ok) || (error.Code != SapRfcNative.RfcReturnCode.Ok))
            {
                throw CreateNetWeaverError(RfcConnection.ErrorOperationFailed, "Error getting function name", ref error);
            }

            // The name is trimmed with TrimChars before it is compared with the IDoc function
            // names.
            functionName = TextBuffer3.TrimChars<string>(functionName, new char[1], 650, '˲');

            // The interface is parsed from the description before ReadBackParams reads this
            // function's values.
            ParseFunctionInterface(description);

            ReadBackParams(functionName, function);

            if (IdocMode && (functionName.Equals("IDOC_INBOUND_ASYNCHRONOUS")))
            {
                ProcessIdocAsync();
            }
            else if (IdocMode && (functionName.Equals("INBOUND_IDOC_PROCESS")))
            {
                ProcessIdocInbound();
            }
            else
            {
                FireFunctionCall(functionName, "", "");
            }

            // Writes the reply into the function handle. As the GetEncryptionType notice states,
            // finishing the event sends the reply automatically in this path.
            PrepareParams(functionName, function, false);

            return SapRfcNative.RfcReturnCode.Ok;
        }

        /// <summary>
        /// Reads a transaction id with either the Unicode or the ANSI reader. The classic callbacks
        /// pass isUnicodeMode, and the NetWeaver ones always pass true.
        /// </summary>
        private string ReadTransactionId(IntPtr pointer, bool unicode)
        {
            object text;

            if (unicode)
            {
                text = MelmeTro.help.mft.pg_RSBenum_rst.ReadUnicodeString(pointer, 25, 176, '\u008e');
            }
            else
            {
                text = ConnectorBase4.ReadAnsiString(pointer, 25, 911, 'ϖ');
            }

            return (string)text;
        }

        /// <summary>
        /// Static entry point for the classic check callback. It finds the instance registered for
        /// handle and lets it raise the check event; calls for an unknown handle do nothing.
        /// </summary>
        public static int OnCheckTransaction(IntPtr transactionId, IntPtr handle)
        {
            RfcConnection server;
            int result;

            server = instances.ContainsKey(handle) ? (RfcConnection)instances[handle] : null;

            if ((RfcServer)server != null)
            {
                ((RfcServer)server).CheckTransaction(transactionId);
            }

            result = 0;
            return result;
        }

        /// <summary>
        /// Static classic commit entry point, using the same handle lookup as OnCheckTransaction.
        /// </summary>
        public static void OnCommitTransaction(IntPtr transactionId, IntPtr handle)
        {
            RfcConnection server;

            server = instances.ContainsKey(handle) ? (RfcConnection)instances[handle] : null;

            if (server as RfcServer != null)
            {
                ((RfcServer)server).CommitTransaction(transactionId);
            }
        }

        /// <summary>
        /// Static classic rollback entry point. reason is received but not passed on.
        /// </summary>
        public static void OnRollbackTransaction(IntPtr transactionId, IntPtr handle, int reason)
        {
            RfcConnection server;
            server = instances.ContainsKey(handle) ? (RfcConnection)instances[handle] : null;
            if (server as RfcServer != null)
            {
                ((RfcServer)server).RollbackTransaction(transactionId);
            }
        }

        /// <summary>
        /// Static classic confirm entry point, using the same handle lookup.
        /// </summary>
        public static void OnConfirmTransaction(IntPtr transactionId, IntPtr handle)
        {
            RfcConnection server;

            server = instances.ContainsKey(handle) ? (RfcConnection)instances[handle] : null;

            if ((RfcServer)server != null)
            {
                ((RfcServer)server).ConfirmTransaction(transactionId);
            }
        }

        /// <summary>
        /// accept[0] starts false, so the transaction is rejected with 1 unless the handler sets it
        /// to true, which returns 0.
        /// </summary>
        public int CheckTransaction(IntPtr transactionId)
        {
            bool[] accept;
            string id;

            accept = new bool[1];
            id = ReadTransactionId(transactionId, isUnicodeMode);

            accept[0] = false;

            FireCheckTransaction(id, accept);

            if (!accept[0])
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Reports a commit, with the id read in the instance's Unicode mode.
        /// </summary>
        public void CommitTransaction(IntPtr transactionId)
        {
            string id;

            id = ReadTransactionId(transactionId, isUnicodeMode);
            EnsureParentDirectory(id);
        }

        /// <summary>
        /// Reports a rollback, with the id read in the instance's Unicode mode.
        /// </summary>
        public void RollbackTransaction(IntPtr transactionId)
        {
            string id;

            id = ReadTransactionId(transactionId, isUnicodeMode);
            FireRollbackTransaction(id);
        }

        /// <summary>
        /// Reports a confirm, with the id read in the instance's Unicode mode.
        /// </summary>
        public void ConfirmTransaction(IntPtr transactionId)
        {
            string id;

            id = ReadTransactionId(transactionId, isUnicodeMode);
            FireConfirmTransaction(id);
        }

        /// <summary>
        /// Static entry point for every classic call. The instance is found by handle and runs
        /// HandleClassicCall, and Success is returned whether or not an instance was found.
        /// </summary>
        public static SapRfcNative.RfcResultCode OnClassicFunction(IntPtr handle)
        {
            RfcConnection server;
            server = instances.ContainsKey(handle) ? (RfcConnection)instances[handle] : null;

            if ((RfcServer)server != null)
            {
                (server as RfcServer).HandleClassicCall(handle);
            }

            return SapRfcNative.RfcResultCode.Success;
        }

        /// <summary>
        /// Static entry point for NetWeaver calls. An unknown handle returns Ok without running
        /// anything.
        /// </summary>
        public static SapRfcNative.RfcReturnCode OnNetWeaverFunction(IntPtr handle, IntPtr function, ref NativeApi.ErrorInfo error)
        {
            RfcConnection server;

            server = instances.ContainsKey(handle) ? (RfcConnection)instances[handle] : null;

            if ((RfcServer)server != null)
            {
                return ((RfcServer)server).HandleNetWeaverCall(handle, function, ref error);
            }

            return SapRfcNative.RfcReturnCode.Ok;
        }

        /// <summary>
        /// Static NetWeaver check entry point. Unknown handles get Ok, which accepts the
        /// transaction.
        /// </summary>
        public static SapRfcNative.RfcReturnCode OnNetWeaverCheck(IntPtr handle, IntPtr transactionId)
        {
            RfcConnection server;

            server = instances.ContainsKey(handle) ? (RfcConnection)instances[handle] : null;

            if ((RfcServer)server != null)
            {
                return ((RfcServer)server).CheckNetWeaverTransaction(handle, transactionId);
            }

            return SapRfcNative.RfcReturnCode.Ok;
        }

        /// <summary>
        /// Static NetWeaver commit entry point; unknown handles get Ok.
        /// </summary>
        public static SapRfcNative.RfcReturnCode OnNetWeaverCommit(IntPtr handle, IntPtr transactionId)
        {
            RfcConnection server;

            server = instances.ContainsKey(handle) ? (RfcConnection)instances[handle] : null;

            if ((RfcServer)server != null)
            {
                return ((RfcServer)server).CommitNetWeaverTransaction(handle, transactionId);
            }

            return SapRfcNative.RfcReturnCode.Ok;
        }

        /// <summary>
        /// Static NetWeaver rollback entry point; unknown handles get Ok.
        /// </summary>
        public static SapRfcNative.RfcReturnCode OnNetWeaverRollback(IntPtr handle, IntPtr transactionId)
        {
            RfcConnection server;

            server = instances.ContainsKey(handle) ? (RfcConnection)instances[handle] : null;

            if ((RfcServer)server != null)
            {
                return ((RfcServer)server).RollbackNetWeaverTransaction(handle, transactionId);
            }

            return SapRfcNative.RfcReturnCode.Ok;
        }

        /// <summary>
        /// Static NetWeaver confirm entry point; unknown handles get Ok.
        /// </summary>
        public static SapRfcNative.RfcReturnCode OnNetWeaverConfirm(IntPtr handle, IntPtr transactionId)
        {
            RfcConnection server;

            server = instances.ContainsKey(handle) ? (RfcConnection)instances[handle] : null;

            if ((RfcServer)server != null)
            {
                return ((RfcServer)server).ConfirmNetWeaverTransaction(handle, transactionId);
            }

            return SapRfcNative.RfcReturnCode.Ok;
        }

        /// <summary>
        /// NetWeaver commit, reported like the classic one but with the id always read as Unicode.
        /// It always returns Ok.
        /// </summary>
        public SapRfcNative.RfcReturnCode CommitNetWeaverTransaction(IntPtr handle, IntPtr transactionId)
        {
            string id;

            id = ReadTransactionId(transactionId, true);

            EnsureParentDirectory(id);

            return SapRfcNative.RfcReturnCode.Ok;
        }

        /// <summary>
        /// NetWeaver rollback, with the id always read as Unicode. It always returns Ok.
        /// </summary>
        public SapRfcNative.RfcReturnCode RollbackNetWeaverTransaction(IntPtr handle, IntPtr transactionId)
        {
            string id;

            id = ReadTransactionId(transactionId, true);

            FireRollbackTransaction(id);

            return SapRfcNative.RfcReturnCode.Ok;
        }

        /// <summary>
        /// NetWeaver confirm, with the id always read as Unicode. It always returns Ok.
        /// </summary>
        public SapRfcNative.RfcReturnCode ConfirmNetWeaverTransaction(IntPtr handle, IntPtr transactionId)
        {
            string id;

            id = ReadTransactionId(transactionId, true);

            FireConfirmTransaction(id);

            return SapRfcNative.RfcReturnCode.Ok;
        }

        /// <summary>
        /// This is the NetWeaver form of CheckTransaction. It also rejects by default and reports a
        /// rejection as RfcReturnCode.Executed rather than as 1. The transaction id is always read as
        /// Unicode here, whatever isUnicodeMode is set to.
        /// </summary>
        public SapRfcNative.RfcReturnCode CheckNetWeaverTransaction(IntPtr handle, IntPtr transactionId)
        {
            bool[] accept;
            string id;

            accept = new bool[1];

            accept[0] = false;

            id = ReadTransactionId(transactionId, true);

            FireCheckTransaction(id, accept);

            if (accept[0])
            {
                return SapRfcNative.RfcReturnCode.Ok;
            }
            else
            {
                return SapRfcNative.RfcReturnCode.Executed;
            }
        }

        /// <summary>
        /// Traces the reply parameters and tables for phase 0, before sending, or phase 1, after
        /// sending. It does nothing unless isRawDataLogged is set.
        /// </summary>
        private void TraceSendReply(string functionName, int phase)
        {
            if (!isRawDataLogged)
            {
                return;
            }

            TraceImportParams("SendReply", functionName, phase);
            TraceTableParams("SendReply", functionName, phase);
        }

        /// <summary>
        /// Receive-side counterpart of TraceSendReply, with the trace labelled by operation.
        /// </summary>
        private void TraceReceive(string operation, string functionName, int phase)
        {
            if (!isRawDataLogged)
            {
                return;
            }

            TraceExportParams(operation, functionName, phase);
            TraceTableParams(operation, functionName, phase);
        }

        /// <summary>
        /// Splits an IDOC_INBOUND_ASYNCHRONOUS call into documents. For each control row it raises
        /// a start notice, the raw control row, every data row with the same DOCNUM, and an end
        /// notice. The data table is scanned in full for each control row, so 3 control rows and
        /// 100 data rows mean 300 row visits.
        /// </summary>
        private void ProcessIdocAsync()
        {
            int controlIndex = -1;
            int dataIndex = -1;

            for (int i = 0; i < base.GetTableCount(); ++i)
            {
                SelectTable(i);

                if (GetCurrentTableName().Equals("IDOC_CONTROL_REC_40"))
                {
                    controlIndex = i;
                    break;
                }
            }

            // If no table matched, the last table the loop selected has a different name, so this
            // check throws.
            if (!GetCurrentTableName().Equals("IDOC_CONTROL_REC_40"))
            {
                throw new ConnectionException(RfcConnection.ErrorOperationFailed, "Can't get table parameter 'IDOC_CONTROL_REC_40'.");
            }

            for (int i = 0; i < base.GetTableCount(); ++i)
            {
                SelectTable(i);

                if (GetCurrentTableName().Equals("IDOC_DATA_REC_40"))
                {
                    dataIndex = i;
                    break;
                }
            }

            if (!GetCurrentTableName().Equals("IDOC_DATA_REC_40"))
            {
                throw new ConnectionException(RfcConnection.ErrorOperationFailed, "Can't get table parameter 'IDOC_DATA_REC_40'.");
            }

            SelectTable(controlIndex);
            int controlCount = GetRowCount();

            for (int i = 0; i < controlCount; ++i)
            {
                // The control table is reselected on each pass because the inner loop leaves the
                // data table current. base.SelectRow is used because this class's SelectRow sets
                // the transaction mode instead.
                SelectTable(controlIndex);
                base.SelectRow(i);

                GetAttachments();

                // A control row without a DOCNUM column leaves controlDocNum null, and then no
                // data rows match.
                string controlDocNum = null;
                for (int j = 0; j < GetColumnInfos().GetCount(); ++j)
                {
                    DbColumn column = ((DbColumn)(GetColumnInfos().GetItem(j)));
                    if (column.GetName().Equals("DOCNUM"))
                    {
                        controlDocNum = column.GetDataString();
                        break;
                    }
                }

                // The control row is decoded from its raw bytes without any field formatting.
                FireIdocControlRecord(EncodingHelper.DecodeBytesToText(GetRowData()));

                SelectTable(dataIndex);

                for (int row = 0; row < GetRowCount(); ++row)
                {
                    base.SelectRow(row);

                    string dataDocNum = null;
                    for (int j = 0; j < GetColumnInfos().GetCount(); ++j)
                    {
                        DbColumn column = ((DbColumn)(GetColumnInfos().GetItem(j)));

                        if (column.GetName().Equals("DOCNUM"))
                        {
                            dataDocNum = column.GetDataString();
                            break;
                        }
                    }

                    // Rows are matched by exact DOCNUM string. Rows without a DOCNUM column never
                    // match.
                    if (dataDocNum != null && controlDocNum != null && controlDocNum.Equals(dataDocNum))
                    {
                        LogProcess(EndianConverter.TrimString(EncodingHelper.DecodeBytesToText(GetRowData())));
                    }
                }

                // FireIdocEnd follows even when no data row matched.
                FireIdocEnd();
            }
        }

        /// <summary>
        /// Same document loop as ProcessIdocAsync, for INBOUND_IDOC_PROCESS, except that records
        /// are formatted: the control row through WriteControlRecord and each matching data row
        /// through WriteDataRecord. One TextBuffer2 is used per document and reset before each data
        /// row.
        /// </summary>
        private void ProcessIdocInbound()
        {
            int controlIndex = -1;
            int dataIndex = -1;

            for (int i = 0; i < base.GetTableCount(); ++i)
            {
                SelectTable(i);

                if (GetCurrentTableName().Equals("IDOC_CONTROL"))
                {
                    controlIndex = i;
                    break;
                }
            }

            if (!GetCurrentTableName().Equals("IDOC_CONTROL"))
            {
                throw new ConnectionException(RfcConnection.ErrorOperationFailed, "Can't get table parameter 'IDOC_CONTROL'.");
            }

            for (int i = 0; i < base.GetTableCount(); ++i)
            {
                SelectTable(i);

                if (GetCurrentTableName().Equals("IDOC_DATA"))
                {
                    dataIndex = i;
                    break;
                }
            }

            if (!GetCurrentTableName().Equals("IDOC_DATA"))
            {
                throw new ConnectionException(RfcConnection.ErrorOperationFailed, "Can't get table parameter 'IDOC_DATA'.");
            }

            SelectTable(controlIndex);
            int controlCount = GetRowCount();

            for (int i = 0; i < controlCount; ++i)
            {
                SelectTable(controlIndex);
                base.SelectRow(i);

                GetAttachments();

                string controlDocNum = null;
                for (int j = 0; j < GetColumnInfos().GetCount(); ++j)
                {
                    DbColumn column = ((DbColumn)(GetColumnInfos().GetItem(j)));

                    if (column.GetName().Equals("DOCNUM"))
                    {
                        controlDocNum = column.GetDataString();
                        break;
                    }
                }

                TextBuffer2 buffer = new TextBuffer2();
                WriteControlRecord(buffer);

                FireIdocControlRecord(buffer.GetText());

                SelectTable(dataIndex);

                for (int row = 0; row < GetRowCount(); ++row)
                {
                    base.SelectRow(row);

                    string dataDocNum = null;
                    for (int j = 0; j < GetColumnInfos().GetCount(); ++j)
                    {
                        DbColumn column = ((DbColumn)(GetColumnInfos().GetItem(j)));

                        if (column.GetName().Equals("DOCNUM"))
                        {
                            dataDocNum = column.GetDataString();
                            break;
                        }
                    }

                    if ((dataDocNum != null) && (controlDocNum != null) && controlDocNum.Equals(dataDocNum))
                    {
                        buffer.Reset();
                        WriteDataRecord(buffer);

                        LogProcess(EndianConverter.TrimString(buffer.GetText()));
                    }
                }

                FireIdocEnd();
            }
        }

        /// <summary>
        /// Copies the current control row into a SettingsBag by column name and lets IdocConnector
        /// format it. Columns with no branch here, such as DOCTYP in the IDOC_CONTROL layout, are
        /// left out.
        /// </summary>
        private void WriteControlRecord(TextBuffer2 buffer)
        {
            SettingsBag record;
            record = new SettingsBag();

            for (int i = 0; i < GetColumnInfos().GetCount(); ++i)
            {
                DbColumn column = ((DbColumn)(GetColumnInfos().GetItem(i)));

                if (column.GetName().Equals("TABNAM"))
                {
                    record.SetSpan(column.GetDataString());
                }
                else if (column.GetName().Equals("MANDT"))
                {
                    record.SetKind(column.GetDataString());
                }
                else if (column.GetName().Equals("DOCNUM"))
                {
                    record.SetVersion(column.GetDataString());
                }
                else if (column.GetName().Equals("DOCREL"))
                {
                    record.SetName(column.GetDataString());
                }
                else if (column.GetName().Equals("STATUS"))
                {
                    record.SetFlag(column.GetDataString());
                }
                else if (column.GetName().Equals("DIRECT"))
                {
                    record.SetTag(column.GetDataString());
                }
                else if (column.GetName().Equals("OUTMOD"))
                {
                    record.SetUser(column.GetDataString());
                }
                else if (column.GetName().Equals("EXPRSS"))
                {
                    record.SetPath(column.GetDataString());
                }
                else if (column.GetName().Equals("TEST"))
                {
                    record.SetCursor(column.GetDataString());
                }
                else if (column.GetName().Equals("IDOCTYP"))
                {
                    record.SetSource(column.GetDataString());
                }
                else if (column.GetName().Equals("CIMTYP"))
                {
                    record.SetHost(column.GetDataString());
                }
                else if (column.GetName().Equals("MESTYP"))
                {
                    record.SetLabel(column.GetDataString());
                }
                else if (column.GetName().Equals("MESCOD"))
                {
                    record.SetUrl(column.GetDataString());
                }
                else if (column.GetName().Equals("MESFCT"))
                {
                    record.SetData(column.GetDataString());
                }
                else if (column.GetName().Equals("STD"))
                {
                    record.SetRange(column.GetDataString());
                }
                else if (column.GetName().Equals("STDVRS"))
                {
                    record.SetLink(column.GetDataString());
                }
                else if (column.GetName().Equals("STDMES"))
                {
                    record.SetLimit(column.GetDataString());
                }
                else if (column.GetName().Equals("SNDPOR"))
                {
                    record.SetExtra(column.GetDataString());
                }
                else if (column.GetName().Equals("SNDPRT"))
                {
                    record.SetScope(column.GetDataString());
                }
                else if (column.GetName().Equals("SNDPFC"))
                {
                    record.SetValue(column.GetDataString());
                }
                else if (column.GetName().Equals("SNDPRN"))
                {
                    record.SetAlias(column.GetDataString());
                }
                else if (column.GetName().Equals("SNDSAD"))
                {
                    record.SetMark(column.GetDataString());
                }
                else if (column.GetName().Equals("SNDLAD"))
                {
                    record.SetFormat(column.GetDataString());
                }
                else if (column.GetName().Equals("RCVPOR"))
                {
                    record.SetToken(column.GetDataString());
                }
                else if (column.GetName().Equals("RCVPRT"))
                {
                    record.SetFile(column.GetDataString());
                }
                else if (column.GetName().Equals("RCVPFC"))
                {
                    record.SetPort(column.GetDataString());
                }
                else if (column.GetName().Equals("RCVPRN"))
                {
                    record.SetOwner(column.GetDataString());
                }
                else if (column.GetName().Equals("RCVSAD"))
                {
                    record.SetMode(column.GetDataString());
                }
                else if (column.GetName().Equals("RCVLAD"))
                {
                    record.SetGroup(column.GetDataString());
                }
                else if (column.GetName().Equals("CREDAT"))
                {
                    record.SetBody(column.GetDataString());
                }
                else if (column.GetName().Equals("CRETIM"))
                {
                    record.SetRegion(column.GetDataString());
                }
                else if (column.GetName().Equals("REFINT"))
                {
                    record.SetKey(column.GetDataString());
                }
                else if (column.GetName().Equals("REFGRP"))
                {
                    record.SetWire(column.GetDataString());
                }
                else if (column.GetName().Equals("REFMES"))
                {
                    record.SetNote(column.GetDataString());
                }
                else if (column.GetName().Equals("ARCKEY"))
                {
                    record.SetTitle(column.GetDataString());
                }
                else if (column.GetName().Equals("SERIAL"))
                {
                    record.SetUnit(column.GetDataString());
                }
            }

            IdocConnector.WriteControlRecordFields(record, buffer);
        }

        /// <summary>
        /// Writes the current data row as fixed-width fields passed to WritePaddedField, with
        /// widths 30 + 3 + 16 + 6 + 6 + 2 + 1000 = 1063, whatever widths the table uses. TABNAM and
        /// DTINT2 are not written.
        /// </summary>
        private void WriteDataRecord(TextBuffer2 buffer)
        {
            WriteField(buffer, "SEGNAM", 30);
            WriteField(buffer, "MANDT", 3);
            WriteField(buffer, "DOCNUM", 16);
            WriteField(buffer, "SEGNUM", 6);
            WriteField(buffer, "PSGNUM", 6);
            WriteField(buffer, "HLEVEL", 2);
            WriteField(buffer, "SDATA", 1000);
        }

        /// <summary>
        /// Uses the first column with the given name. A missing column is written as an empty value
        /// of the same width, so every record keeps the same layout.
        /// </summary>
        private void WriteField(TextBuffer2 buffer, string name, int length)
        {
            for (int i = 0; i < GetColumnInfos().GetCount(); ++i)
            {
                DbColumn column = ((DbColumn)(GetColumnInfos().GetItem(i)));

                if (column.GetName().Equals(name))
                {
                    IdocConnector.WritePaddedField(column.GetDataString(), length, buffer);
                    return;
                }
            }

            IdocConnector.WritePaddedField("", length, buffer);
        }

        /// <summary>
        /// Builds fixed layouts for the IDOC_INBOUND_ASYNCHRONOUS tables when no metadata is
        /// available. Every offset and width in the Unicode branch is twice the non-Unicode one,
        /// for example TABNAM 20 against 10 and a row length of 1048 against 524. Each row length
        /// equals the last column's offset plus its width: 1008 + 40 and 504 + 20.
        /// </summary>
        private void BuildIdocAsyncTables()
        {
            ResultTable controlTable = new ResultTable();

            controlTable.SetFireRows(false);
            controlTable.SetUnicode(isUnicodeMode);
            controlTable.SetIntegerOrder(IntType);
            controlTable.SetName("IDOC_CONTROL_REC_40");

            if (isUnicodeMode)
            {
                controlTable.SetRowLength(1048);

                controlTable.AddColumn("TABNAM", 0, 20, 'C');
                controlTable.AddColumn("MANDT", 20, 6, 'C');
                controlTable.AddColumn("DOCNUM", 26, 32, 'C');
                controlTable.AddColumn("DOCREL", 58, 8, 'C');
                controlTable.AddColumn("STATUS", 66, 4, 'C');
                controlTable.AddColumn("DIRECT", 70, 2, 'C');
                controlTable.AddColumn("OUTMOD", 72, 2, 'C');
                controlTable.AddColumn("EXPRSS", 74, 2, 'C');
                controlTable.AddColumn("TEST", 76, 2, 'C');
                controlTable.AddColumn("IDOCTYP", 78, 60, 'C');
                controlTable.AddColumn("CIMTYP", 138, 60, 'C');
                controlTable.AddColumn("MESTYP", 198, 60, 'C');
                controlTable.AddColumn("MESCOD", 258, 6, 'C');
                controlTable.AddColumn("MESFCT", 264, 6, 'C');
                controlTable.AddColumn("STD", 270, 2, 'C');
                controlTable.AddColumn("STDVRS", 272, 12, 'C');
                controlTable.AddColumn("STDMES", 284, 12, 'C');
                controlTable.AddColumn("SNDPOR", 296, 20, 'C');
                controlTable.AddColumn("SNDPRT", 316, 4, 'C');
                controlTable.AddColumn("SNDPFC", 320, 4, 'C');
                controlTable.AddColumn("SNDPRN", 324, 20, 'C');
                controlTable.AddColumn("SNDSAD", 344, 42, 'C');
                controlTable.AddColumn("SNDLAD", 386, 140, 'C');
                controlTable.AddColumn("RCVPOR", 526, 20, 'C');
                controlTable.AddColumn("RCVPRT", 546, 4, 'C');
                controlTable.AddColumn("RCVPFC", 550, 4, 'C');
                controlTable.AddColumn("RCVPRN", 554, 20, 'C');
                controlTable.AddColumn("RCVSAD", 574, 42, 'C');
                controlTable.AddColumn("RCVLAD", 616, 140, 'C');
                // CREDAT and CRETIM are the only columns typed as date ('D') and time ('T').
                controlTable.AddColumn("CREDAT", 756, 16, 'D');
                controlTable.AddColumn("CRETIM", 772, 12, 'T');
                controlTable.AddColumn("REFINT", 784, 28, 'C');
                controlTable.AddColumn("REFGRP", 812, 28, 'C');
                controlTable.AddColumn("REFMES", 840, 28, 'C');
                controlTable.AddColumn("ARCKEY", 868, 140, 'C');
                controlTable.AddColumn("SERIAL", 1008, 40, 'C');
            }
            else
            {
                controlTable.SetRowLength(524);

                controlTable.AddColumn("TABNAM", 0, 10, 'C');
                controlTable.AddColumn("MANDT", 10, 3, 'C');
                controlTable.AddColumn("DOCNUM", 13, 16, 'C');
                controlTable.AddColumn("DOCREL", 29, 4, 'C');
                controlTable.AddColumn("STATUS", 33, 2, 'C');
                controlTable.AddColumn("DIRECT", 35, 1, 'C');
                controlTable.AddColumn("OUTMOD", 36, 1, 'C');
                controlTable.AddColumn("EXPRSS", 37, 1, 'C');
                controlTable.AddColumn("TEST", 38, 1, 'C');
                controlTable.AddColumn("IDOCTYP", 39, 30, 'C');
                controlTable.AddColumn("CIMTYP", 69, 30, 'C');
                controlTable.AddColumn("MESTYP", 99, 30, 'C');
                controlTable.AddColumn("MESCOD", 129, 3, 'C');
                controlTable.AddColumn("MESFCT", 132, 3, 'C');
                controlTable.AddColumn("STD", 135, 1, 'C');
                controlTable.AddColumn("STDVRS", 136, 6, 'C');
                controlTable.AddColumn("STDMES", 142, 6, 'C');
                controlTable.AddColumn("SNDPOR", 148, 10, 'C');
                controlTable.AddColumn("SNDPRT", 158, 2, 'C');
                controlTable.AddColumn("SNDPFC", 160, 2, 'C');
                controlTable.AddColumn("SNDPRN", 162, 10, 'C');
                controlTable.AddColumn("SNDSAD", 172, 21, 'C');
                controlTable.AddColumn("SNDLAD", 193, 70, 'C');
                controlTable.AddColumn("RCVPOR", 263, 10, 'C');
                controlTable.AddColumn("RCVPRT", 273, 2, 'C');
                controlTable.AddColumn("RCVPFC", 275, 2, 'C');
                controlTable.AddColumn("RCVPRN", 277, 10, 'C');
                controlTable.AddColumn("RCVSAD", 287, 21, 'C');
                controlTable.AddColumn("RCVLAD", 308, 70, 'C');
                controlTable.AddColumn("CREDAT", 378, 8, 'D');
                controlTable.AddColumn("CRETIM", 386, 6, 'T');
                controlTable.AddColumn("REFINT", 392, 14, 'C');
                controlTable.AddColumn("REFGRP", 406, 14, 'C');
                controlTable.AddColumn("REFMES", 420, 14, 'C');
                controlTable.AddColumn("ARCKEY", 434, 70, 'C');
                controlTable.AddColumn("SERIAL", 504, 20, 'C');
            }

            // The control table is added first, so SelectTable(0) at the end selects it.
            TableList.AddItem(controlTable);

            ResultTable dataTable = new ResultTable();

            dataTable.SetFireRows(false);
            dataTable.SetUnicode(isUnicodeMode);
            dataTable.SetIntegerOrder(IntType);
            dataTable.SetName("IDOC_DATA_REC_40");

            // Data row lengths are 126 + 2000 = 2126 in Unicode and 63 + 1000 = 1063 otherwise.
            if (isUnicodeMode)
            {
                dataTable.SetRowLength(2126);

                dataTable.AddColumn("SEGNAM", 0, 60, 'C');
                dataTable.AddColumn("MANDT", 60, 6, 'C');
                dataTable.AddColumn("DOCNUM", 66, 32, 'C');
                dataTable.AddColumn("SEGNUM", 98, 12, 'C');
                // PSGNUM is typed 'N' here but 'C' in the INBOUND_IDOC_PROCESS data layout.
                dataTable.AddColumn("PSGNUM", 110, 12, 'N');
                dataTable.AddColumn("HLEVEL", 122, 4, 'C');
                dataTable.AddColumn("SDATA", 126, 2000, 'C');
            }
            else
            {
                dataTable.SetRowLength(1063);

                dataTable.AddColumn("SEGNAM", 0, 30, 'C');
                dataTable.AddColumn("MANDT", 30, 3, 'C');
                dataTable.AddColumn("DOCNUM", 33, 16, 'C');
                dataTable.AddColumn("SEGNUM", 49, 6, 'C');
                dataTable.AddColumn("PSGNUM", 55, 6, 'N');
                dataTable.AddColumn("HLEVEL", 61, 2, 'C');
                dataTable.AddColumn("SDATA", 63, 1000, 'C');
            }

            TableList.AddItem(dataTable);

            // Set to the two tables added above.
            FunctionTableCount = 2;

            SelectTable(0);
        }

        /// <summary>
        /// Fixed layouts for INBOUND_IDOC_PROCESS. The field order differs from the asynchronous
        /// layout: DOCTYP follows STATUS, MESTYP, IDOCTYP and CIMTYP come near the end and are
        /// narrower, and the data table also carries TABNAM and DTINT2. Unicode widths are again
        /// doubled, giving control rows of 926 + 2 = 928 against 463 + 1 = 464.
        /// </summary>
        private void BuildIdocInboundTables()
        {
            ResultTable controlTable = new ResultTable();

            controlTable.SetFireRows(false);
            controlTable.SetUnicode(isUnicodeMode);
            controlTable.SetIntegerOrder(IntType);
            controlTable.SetName("IDOC_CONTROL");

            if (isUnicodeMode)
            {
                controlTable.SetRowLength(928);

                controlTable.AddColumn("TABNAM", 0, 20, 'C');
                controlTable.AddColumn("MANDT", 20, 6, 'C');
                controlTable.AddColumn("DOCNUM", 26, 32, 'C');
                controlTable.AddColumn("DOCREL", 58, 8, 'C');
                controlTable.AddColumn("STATUS", 66, 4, 'C');
                controlTable.AddColumn("DOCTYP", 70, 16, 'C');
                controlTable.AddColumn("DIRECT", 86, 2, 'C');
                controlTable.AddColumn("RCVPOR", 88, 20, 'C');
                controlTable.AddColumn("RCVPRT", 108, 4, 'C');
                controlTable.AddColumn("RCVPRN", 112, 20, 'C');
                controlTable.AddColumn("RCVSAD", 132, 42, 'C');
                controlTable.AddColumn("RCVLAD", 174, 140, 'C');
                controlTable.AddColumn("STD", 314, 2, 'C');
                controlTable.AddColumn("STDVRS", 316, 12, 'C');
                controlTable.AddColumn("STDMES", 328, 12, 'C');
                controlTable.AddColumn("MESCOD", 340, 6, 'C');
                controlTable.AddColumn("MESFCT", 346, 6, 'C');
                controlTable.AddColumn("OUTMOD", 352, 2, 'C');
                controlTable.AddColumn("TEST", 354, 2, 'C');
                controlTable.AddColumn("SNDPOR", 356, 20, 'C');
                controlTable.AddColumn("SNDPRT", 376, 4, 'C');
                controlTable.AddColumn("SNDPRN", 380, 20, 'C');
                controlTable.AddColumn("SNDSAD", 400, 42, 'C');
                controlTable.AddColumn("SNDLAD", 442, 140, 'C');
                controlTable.AddColumn("REFINT", 582, 28, 'C');
                controlTable.AddColumn("REFGRP", 610, 28, 'C');
                controlTable.AddColumn("REFMES", 638, 28, 'C');
                controlTable.AddColumn("ARCKEY", 666, 140, 'C');
                controlTable.AddColumn("CREDAT", 806, 16, 'D');
                controlTable.AddColumn("CRETIM", 822, 12, 'T');
                controlTable.AddColumn("MESTYP", 834, 12, 'C');
                controlTable.AddColumn("IDOCTYP", 846, 16, 'C');
                controlTable.AddColumn("CIMTYP", 862, 16, 'C');
                controlTable.AddColumn("RCVPFC", 878, 4, 'C');
                controlTable.AddColumn("SNDPFC", 882, 4, 'C');
                controlTable.AddColumn("SERIAL", 886, 40, 'C');
                controlTable.AddColumn("EXPRSS", 926, 2, 'C');
            }
            else
            {
                controlTable.SetRowLength(464);

                controlTable.AddColumn("TABNAM", 0, 10, 'C');
                controlTable.AddColumn("MANDT", 10, 3, 'C');
                controlTable.AddColumn("DOCNUM", 13, 16, 'C');
                controlTable.AddColumn("DOCREL", 29, 4, 'C');
                controlTable.AddColumn("STATUS", 33, 2, 'C');
                controlTable.AddColumn("DOCTYP", 35, 8, 'C');
                controlTable.AddColumn("DIRECT", 43, 1, 'C');
                controlTable.AddColumn("RCVPOR", 44, 10, 'C');
                controlTable.AddColumn("RCVPRT", 54, 2, 'C');
                controlTable.AddColumn("RCVPRN", 56, 10, 'C');
                controlTable.AddColumn("RCVSAD", 66, 21, 'C');
                controlTable.AddColumn("RCVLAD", 87, 70, 'C');
                controlTable.AddColumn("STD", 157, 1, 'C');
                controlTable.AddColumn("STDVRS", 158, 6, 'C');
                controlTable.AddColumn("STDMES", 164, 6, 'C');
                controlTable.AddColumn("MESCOD", 170, 3, 'C');
                controlTable.AddColumn("MESFCT", 173, 3, 'C');
                controlTable.AddColumn("OUTMOD", 176, 1, 'C');
                controlTable.AddColumn("TEST", 177, 1, 'C');
                controlTable.AddColumn("SNDPOR", 178, 10, 'C');
                controlTable.AddColumn("SNDPRT", 188, 2, 'C');
                controlTable.AddColumn("SNDPRN", 190, 10, 'C');
                controlTable.AddColumn("SNDSAD", 200, 21, 'C');
                controlTable.AddColumn("SNDLAD", 221, 70, 'C');
                controlTable.AddColumn("REFINT", 291, 14, 'C');
                controlTable.AddColumn("REFGRP", 305, 14, 'C');
                controlTable.AddColumn("REFMES", 319, 14, 'C');
                controlTable.AddColumn("ARCKEY", 333, 70, 'C');
                controlTable.AddColumn("CREDAT", 403, 8, 'D');
                controlTable.AddColumn("CRETIM", 411, 6, 'T');
                controlTable.AddColumn("MESTYP", 417, 6, 'C');
                controlTable.AddColumn("IDOCTYP", 423, 8, 'C');
                controlTable.AddColumn("CIMTYP", 431, 8, 'C');
                controlTable.AddColumn("RCVPFC", 439, 2, 'C');
                controlTable.AddColumn("SNDPFC", 441, 2, 'C');
                controlTable.AddColumn("SERIAL", 443, 20, 'C');
                controlTable.AddColumn("EXPRSS", 463, 1, 'C');
            }

            TableList.AddItem(controlTable);

            ResultTable dataTable = new ResultTable();

            dataTable.SetFireRows(false);
            dataTable.SetUnicode(isUnicodeMode);
            dataTable.SetIntegerOrder(IntType);
            dataTable.SetName("IDOC_DATA");

            // Data row lengths are 110 + 2000 = 2110 in Unicode and 55 + 1000 = 1055 otherwise.
            if (isUnicodeMode)
            {
                dataTable.SetRowLength(2110);

                dataTable.AddColumn("TABNAM", 0, 20, 'C');
                dataTable.AddColumn("MANDT", 20, 6, 'C');
                dataTable.AddColumn("DOCNUM", 26, 32, 'C');
                dataTable.AddColumn("SEGNUM", 58, 12, 'C');
                dataTable.AddColumn("SEGNAM", 70, 20, 'C');
                dataTable.AddColumn("PSGNUM", 90, 12, 'C');
                dataTable.AddColumn("HLEVEL", 102, 4, 'C');
                dataTable.AddColumn("DTINT2", 106, 4, 'C');
                dataTable.AddColumn("SDATA", 110, 2000, 'C');
            }
            else
            {
                dataTable.SetRowLength(1055);

                dataTable.AddColumn("TABNAM", 0, 10, 'C');
                dataTable.AddColumn("MANDT", 10, 3, 'C');
                dataTable.AddColumn("DOCNUM", 13, 16, 'C');
                dataTable.AddColumn("SEGNUM", 29, 6, 'C');
                dataTable.AddColumn("SEGNAM", 35, 10, 'C');
                dataTable.AddColumn("PSGNUM", 45, 6, 'C');
                dataTable.AddColumn("HLEVEL", 51, 2, 'C');
                dataTable.AddColumn("DTINT2", 53, 2, 'C');
                dataTable.AddColumn("SDATA", 55, 1000, 'C');
            }

            TableList.AddItem(dataTable);

            FunctionTableCount = 2;

            SelectTable(0);
        }

        /// <summary>
        /// When IsValueRequest() is true, this reads the option and returns "True" or "False". Otherwise it sets
        /// the option and returns an empty string. Options not handled here are passed to the base
        /// class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            object value;

            if (option.Is("UseClientConnection"))
            {
                if (option.IsValueRequest())
                {
                    value = UseClientConnection ? "True" : "False";
                }
                else
                {
                    // HandleClassicCall and the manual-parameter methods read this flag on every
                    // call, so a change applies to the next call handled.
                    UseClientConnection = option.AsBool();
                    value = "";
                }
            }
            else
            {
                if (option.Is("UseWorkerThread"))
                {
                    if (option.IsValueRequest())
                    {
                        value = UseWorkerThread ? "True" : "False";
                    }
                    else
                    {
                        // Takes effect the next time listening starts.
                        UseWorkerThread = option.AsBool();
                        value = "";
                    }
                }
                else
                {
                    // Any other option is handled by the base class.
                    value = base.ApplyConfigProperty(option);
                }
            }

            return (string)value;
        }

        /// <summary>
        /// Shared by all instances and keyed by server handle. RegisterClassic and
        /// RegisterNetWeaver add to it, DisconnectClassic and DisconnectNetWeaver remove from it,
        /// and the static callbacks look up their instance here.
        /// </summary>
        private static Dictionary<IntPtr, RfcServer> instances = new Dictionary<IntPtr, RfcServer>();
    }
}
