/*
 * Declares interfaces only, so nothing here holds state, runs code or fixes an order of calls; any
 * sequencing belongs to the classes that implement them and to the code that calls them. Most are
 * sets of void notification methods whose parameters recur in a few shapes: a code with text, a
 * name with a value, a name, code and text triple, a byte array with name, type, info and flags,
 * or an int code, long offset, int length and byte array. A few return values instead, to read
 * settings, drain buffered bytes, test a file against a cutoff or join arguments. Several extend
 * others, and many pairs share parameter layouts under different method names without being
 * related by inheritance.
 */
namespace QuadeRix {
    /// <summary>
    /// Each class that declares this interface must implement all eight methods, so adding a member
    /// breaks every implementer unless it gets a default body; the same holds for every interface
    /// below.
    /// </summary>
    internal interface IChunkWriter {
        void OnMessage(string name, int code, string text);
        void OnCode(int code);
        void OnStatus(int code, string text);
        void OnPair(string name, string value);
        void OnItem(int code, string text, int index);
        void OnWarning(int code, string text);
        void OnEnd(int code);
        /// <summary>
        /// The offset is a long while length is an int, so a position past int.MaxValue
        /// (2,147,483,647) can be passed but one call's length cannot exceed it; the signature does
        /// not tie length to data.Length. The trailing bool named last also appears on
        /// IBatchWriter.OnChunk but not on the four-argument chunk methods elsewhere.
        /// </summary>
        void OnChunk(int code, long offset, int length, byte[] data, bool last);
    }
    /// <summary>
    /// None of these methods carries bytes: OnDataReceived passes a code, long offset and int
    /// length with no array, unlike the chunk methods of IChunkWriter or ICommandSink.
    /// </summary>
    internal interface IRecordSink {
        void OnMessageSent(string name, int code, string text);
        void OnStatusChanged(int code);
        void OnErrorReceived(int code, string text);
        void OnLoginFailed(string text);
        void OnResponseReceived(int code, string text);
        void OnTimeout(int code);
        void OnDataReceived(int code, long offset, int length);
    }
    /// <summary>
    /// Its OnChunk takes IChunkWriter.OnChunk's arguments without the trailing bool, so a class
    /// implementing both interfaces needs two separate OnChunk overloads.
    /// </summary>
    internal interface ICommandSink {
        void OnStatus(int code, string text);
        void OnMessage(string name, int code, string text);
        void OnWarning(int code, string text);
        void OnCode(int code);
        void OnError(int code, string text);
        void OnHeader(string name, string value);
        void OnPair(string name, string value);
        /// <summary>
        /// The nine strings are positional and share one type, so swapping two arguments compiles
        /// without warning; named arguments at the call site are the only guard on their order.
        /// </summary>
        void OnEntry(int code, string field1, string field2, string field3, string field4, string field5, string field6, string field7, string field8, string field9);
        /// <summary>
        /// The signature fixes no length for the bool array, so an implementer must cope with
        /// whatever size the caller passes.
        /// </summary>
        void OnFlags(string name, bool[] flags);
        /// <summary>
        /// This (name, value, type, source, target, flag) layout recurs in more than a dozen
        /// interfaces here, among them ISessionSink, IMessageSink and IErrorSink, under different
        /// method names.
        /// </summary>
        void OnRecord(string name, string value, string type, string source, string target, bool flag);
        void OnEnd(int code);
        void OnNotice(string name, int code, string text);
        void OnChunk(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// Shares OnMessage, OnCode, OnStatus, OnWarning, OnPair, OnEnd and the five-argument OnChunk
    /// with IChunkWriter, so a class implementing both satisfies each of those pairs with one
    /// public method; OnItem differs, (name, index, count, flag) here against (code, text, index)
    /// there, so it needs two overloads.
    /// </summary>
    internal interface IBatchWriter {
        void OnMessage(string name, int code, string text);
        void OnCode(int code);
        void OnStatus(int code, string text);
        void OnItem(string name, int index, int count, bool flag);
        /// <summary>
        /// value1 and value2 sit between field5 and field6, so the strings are not contiguous and
        /// each argument must match its position exactly.
        /// </summary>
        void OnEntry(int code, string field1, string field2, string field3, string field4, string field5, int value1, int value2, string field6);
        void OnWarning(int code, string text);
        void OnPair(string name, string value);
        void OnError(int code, string text);
        void OnEnd(int code);
        void OnChunk(int code, long offset, int length, byte[] data, bool last);
    }
    /// <summary>
    /// Its two methods match OnStatus and OnCode of IChunkWriter, ICommandSink and IBatchWriter by
    /// signature, yet none of those extends it, so an object typed as one of them is not assignable
    /// to IStatusSink unless its class also lists this interface.
    /// </summary>
    internal interface IStatusSink {
        void OnStatus(int code, string text);
        void OnCode(int code);
    }
    /// <summary>
    /// OnEnd here takes no arguments, unlike the OnEnd(int) of IChunkWriter and others, and OnData
    /// takes an int offset beside its array rather than the long offset of the chunk methods, plus
    /// a name, type and int flags.
    /// </summary>
    internal interface IResultReader {
        void OnStatus(int code, string text);
        void OnMessage(string name, int code, string text);
        void OnWarning(int code, string text);
        void OnError(int code, string text);
        /// <summary>
        /// values is the only int array among these signatures, and its length is not fixed by the
        /// type.
        /// </summary>
        void OnEntry(string field1, string field2, string field3, string field4, int value1, int value2, int value3, string field5, int[] values);
        void OnItem(string name, int index, int count, string text);
        void OnData(int code, byte[] data, int offset, int length, string name, string type, int flags);
        void OnEnd();
    }
    internal interface IValueSink {
        void OnAuthPrompt(string name, int code, string text);
        void OnRequest(int code, string text);
        void OnResponseReceived(int code, string text);
    }
    /// <summary>
    /// OnRequestSent and OnResponseReceived take identical (code, name, index, text) arguments, so
    /// the two events differ only by which method is called.
    /// </summary>
    internal interface IFieldWriter {
        void OnItemAdded(int code, string text);
        void OnHeaderChanged(string name, int code, string text);
        void OnItemRemoved(int code, string text);
        void OnItemUpdated(int code, string text);
        void OnDataPacket(int code, string name, int index, string type, string text, byte[] data);
        void OnRequestSent(int code, string name, int index, string text);
        void OnResponseReceived(int code, string name, int index, string text);
        void OnOptionsChanged(int code, string name, int index, string text, bool[] flags);
        void OnSessionClosed(int code, string text);
        void OnSessionOpened(int code, string text);
    }
    internal interface IBlobSink {
        void OnItemSet(string name, int code, string text);
        void OnFlagsChanged(string name, int code, bool[] flags);
        void OnBlobStored(string name, byte[] data, bool flag);
        void OnValueChanged(string name, int code, string text);
        void OnNameChanged(string name, int code, string text);
        void OnClosed(string text);
    }
    internal interface IBlockWriter {
        void OnStatus(int code, string text);
        void OnDataReceived(int code, string name, byte[] data);
        void OnDisconnected(int code);
    }
    /// <summary>
    /// OnDataReceived pairs a byte array with a bool named last but carries no offset, so any
    /// position tracking across calls is left to the implementer.
    /// </summary>
    internal interface IStreamSink {
        void OnStarted(int code, string text);
        void OnRecordChanged(string name, int code, string text);
        void OnDataReceived(byte[] data, bool last);
        void OnMessage(int code, string text);
        void OnWarning(int code, string text);
        void OnFinished();
    }
    /// <summary>
    /// Matches IPageWriter type for type in four methods: OnLogEntry, OnQueryExecuted,
    /// OnBatchCompleted and OnTransferCompleted take the same parameters as its OnMessage,
    /// OnFileTransfer, OnTableChanged and OnTransferStatus.
    /// </summary>
    internal interface IQueryWriter {
        void OnLogEntry(string name, int code, string text);
        void OnStateChanged(int code);
        void OnErrorReceived(int code, string text);
        void OnHeaderAdded(string name, string value);
        void OnFieldUpdated(string name, string value, string text);
        void OnRecordInserted(string name, string value, string text);
        void OnQueryExecuted(string field1, string field2, string field3, string field4, string field5, long size);
        void OnBatchCompleted(string name, long size, string field1, string field2, string field3, string field4, string field5, string field6, string field7);
        void OnWarningRaised(int code, string text);
        void OnProgressChanged(int code);
        void OnTransferCompleted(int code, long offset, int length, string text);
    }
    /// <summary>
    /// OnFileData receives bytes alone, with no name, code or length, and OnPathChanged and
    /// OnLabelChanged a single string; the other methods follow the code-and-text and
    /// name-and-value shapes.
    /// </summary>
    internal interface IPayloadSink {
        void OnFileData(byte[] data);
        void OnCodeChanged(int code, string text);
        void OnItemAdded(string name, int code, string text);
        void OnResultSet(int code, string text);
        void OnPathChanged(string path);
        void OnErrorRaised(int code, string text);
        void OnNamedValueSet(string name, string value);
        void OnLabelChanged(string text);
        void OnFlagsUpdated(string name, bool[] flags);
        void OnSessionUpdated(string name, string value, string type, string source, string target, bool flag);
        void OnOpened(string text);
        void OnItemRemoved(string name, int code, string text);
    }
    /// <summary>
    /// HandleRecordEvent takes three ints in a row, index, count and length, so their order is
    /// checked only by position.
    /// </summary>
    internal interface IRowWriter {
        void HandleTextEvent(int code, string text);
        void HandleRecordEvent(int code, string name, string value, int index, int count, int length, string text, bool flag);
    }
    internal interface IFlagSink {
        void HandleControlText(int code, string text);
    }
    /// <summary>
    /// The cutoff arrives as a string, so how it is parsed and how an unparsable value is treated
    /// are up to each implementer; FileFilterBase extends this interface without adding members.
    /// </summary>
    internal interface ICutoffChecker {
        bool IsBeforeCutoff(FileInfoWrapper file, string cutoff);
    }
    /// <summary>A filter of a folder's entries, by the folder and the entry's name.</summary>
    internal interface FileFilterBase : ICutoffChecker {
    }
    /// <summary>
    /// Every member is a parameterless getter returning a string or a bool, so callers cannot pass
    /// context and implementers supply values on demand; being public, any type used in a new
    /// member here must be public too.
    /// </summary>
    public interface IMetadataReader {
        string GetDataDirectory();
        bool IsOriginatorLocal();
        string GetAs2To();
        string GetHeaderSource();
        string GetProtocol();
        string GetPayloadPath();
        string GetLegacyValue();
        bool IsAsyncMdn();
        bool NeedsMdn();
    }
    /// <summary>
    /// Its first four methods have the same names and signatures as members of IMessageSink, so a
    /// class implementing both satisfies each pair with a single public method; OnArraysUpdated
    /// exists only here.
    /// </summary>
    internal interface IEventSink {
        void OnAllocate(int code, string text);
        void OnNameChanged(string name, string value);
        void OnFieldsWritten(string field1, string field2, string field3, string field4);
        void OnValueSet(string name, string value, string text);
        void OnArraysUpdated(string name, string[] values, string text, bool[] flags);
    }
    /// <summary>
    /// Parallels the public IConnectionSink parameter for parameter and in the same order, but four
    /// methods carry different names (OnFileEntry, OnProtocolLine, OnCertificate, OnSslMessage), so
    /// a class implementing both needs separate or explicit implementations for those four.
    /// </summary>
    internal interface IPacketWriter {
        void OnMessage(string name, int code, string text);
        void OnFileEntry(string name, string path, bool isDirectory, long size, string text);
        void OnProgress(int percent);
        void OnStatus(int code, string text);
        void OnProtocolLine(int code, string text);
        void OnCertificate(byte[] data, string name, string type, string info, bool[] flags);
        void OnSslMessage(string text);
        void OnAlert(int code);
        void OnDataReceived(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// Public, so each parameter type of a member must be at least as accessible; adding an
    /// internal type such as CertificateRecord or Segment to a signature here would not compile.
    /// </summary>
    public interface IMessageSink {
        void NotifyStatus(int code, string text);
        void NotifyWarning(int code, string text);
        void NotifyCode(int code);
        void OnAllocate(int code, string text);
        void NotifyMessage(string name, string value);
        void OnNameChanged(string name, string value);
        void OnFieldsWritten(string field1, string field2, string field3, string field4);
        void NotifyFullRecord(string name, string value, string type, string source, string target, bool flag);
        void OnValueSet(string name, string value, string text);
        void NotifyAttachment(byte[] data, string name, string type, string info, bool[] flags);
        void NotifyText(string text);
        void NotifyIndex(int index);
        void NotifyBlock(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// Has the same shape as IAckWriter: NotifyStatus, NotifyData and NotifyRecord take the same
    /// argument types as its OnMessage, OnDataReceived and OnFileInfo.
    /// </summary>
    internal interface IDataWriter {
        void NotifyStatus(int code, string text);
        void NotifyData(byte[] data);
        void NotifyRecord(int code, string name, int index, string field1, string field2, string field3, int value);
    }
    /// <summary>
    /// Has IOffsetWriter's layouts under other names: OnBlobStored and OnRecordFull both take an
    /// array with name, type, info and an int offset and length, and OnErrorReported and
    /// OnRecordNamed both end in an int after the text.
    /// </summary>
    internal interface IFrameSink {
        void OnBlobStored(byte[] data, string name, string type, string info, int offset, int length);
        void OnFlagStored(byte[] data, string name, string type, string info, bool flag);
        void OnStatusChanged(int code, string text);
        void OnErrorReported(string name, int code, string text, int value);
        void OnMessage(string text);
    }
    /// <summary>
    /// OnFileTransferred uses the (name, path, isDirectory, size, text) layout shared with
    /// IConnectionSink.AddFileEntry, IPacketWriter.OnFileEntry, IBindingWriter.OnTransferProgress,
    /// IParameterSink.OnTransferProgress and IFieldSink.HandleResponse; size is a long, so values
    /// above int.MaxValue fit.
    /// </summary>
    internal interface IBufferWriter {
        void OnStatusChanged(string name, int code, string text);
        void OnFileTransferred(string name, string path, bool isDirectory, long size, string text);
        void OnProgress(int percent);
        void OnWarning(int code, string text);
        void OnError(int code, string text);
        void OnMessage(string name, string value);
        void OnDataReceived(byte[] data, string name, string type, string info, bool[] flags);
        void OnStarted(string text);
        void OnCompleted(int code);
        void OnChunkReceived(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// OnPayloadReceived's (data, name, type, info, flags) layout appears in more than a dozen
    /// interfaces here, and OnDataChunk uses the common (code, offset, length, data) chunk form.
    /// </summary>
    public interface ISessionSink {
        void OnSessionStatus(int code, string text);
        void OnSessionMessage(int code, string text);
        void OnErrorCode(int code);
        void OnErrorReported(int code, string text);
        void OnRecordUpdate(string name, string value);
        void OnQueryComplete(string name, string value, string type, string source, string target, bool flag);
        void OnPayloadReceived(byte[] data, string name, string type, string info, bool[] flags);
        void OnDisconnected(string text);
        void OnProgress(int percent);
        void OnDataChunk(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// OnDetailed has the same argument types as IDetailSink.ReportError, (code, name, index, four
    /// strings, value), and OnReset is the only parameterless method here.
    /// </summary>
    internal interface IRequestWriter {
        void OnSessionOpened(string name, string value, int code, string text);
        void OnSessionClosed(string name, string value, string text);
        void OnReset();
        void OnRetry(string name, string value, int code, string text);
        void OnProgress(int code, string text);
        void OnWarning(string name, string value);
        void OnCertificateFound(string field1, string field2, string field3, string field4);
        void OnAliasFound(string name, string value, string text);
        void OnLoaded(string name, string value, string text);
        void OnCancel(string text);
        void OnFinished(string field1, string field2, string field3, string field4);
        void OnDetailed(int code, string name, int index, string field1, string field2, string field3, string field4, int value);
    }
    /// <summary>
    /// Public counterpart of IPacketWriter; its members use only built-in types, as the public
    /// accessibility requires of any member added here.
    /// </summary>
    public interface IConnectionSink {
        void OnMessage(string name, int code, string text);
        void AddFileEntry(string name, string path, bool isDirectory, long size, string text);
        void OnProgress(int percent);
        void OnStatus(int code, string text);
        void LogProtocolLine(int code, string text);
        void ValidateCertificate(byte[] data, string name, string type, string info, bool[] flags);
        void LogSslMessage(string text);
        void OnAlert(int code);
        void OnDataReceived(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// Overlaps three contracts: OnEntries, OnBlockStart and OnEnd match IBaseWriter, OnProgress
    /// matches IBaseWriter.ReportProgress in types only, and the text methods from OnTransferStart
    /// to OnNamedValue repeat IConfigSink exactly and IEnvelopeWriter except OnWarning, which takes
    /// a code there.
    /// </summary>
    internal interface ITextSink {
        void OnProgress(byte[] data, string name, long offset, int length);
        void OnEntries(string[] names, bool[] flags);
        void OnBlockStart(int index, bool[] flags);
        void OnEnd(int code);
        void OnStatus(int code, string text);
        void OnData(byte[] data);
        void OnText(string text);
        void OnTransferStart(string name, string path, string type, bool flag);
        void OnNotice(string text);
        void OnLines(string name, string[] lines);
        void OnWarning(string text);
        void OnInfo(string text);
        void OnDebug(string text);
        void OnHeader(string name, string value);
        void OnTransferEnd(string name, string path, string type, bool flag);
        void OnNamedValue(string name, string value);
    }
    /// <summary>
    /// OnFileStart is identical to IBaseWriter.OnFileStart, so an IBaseWriter implementer already
    /// has a matching method; OnProgress takes ReportProgress's name, offset and length without the
    /// byte array.
    /// </summary>
    internal interface IRangeWriter {
        void OnFileStart(string name, int index, int count, string text, bool[] flags);
        void OnProgress(string name, long offset, int length);
    }
    /// <summary>
    /// An implementer is itself an IChunkWriter2 and is handed another one through SetOutput, so
    /// instances can be linked one to the next; passing an instance to its own SetOutput
    /// type-checks, so nothing in the types prevents a cycle.
    /// </summary>
    internal interface IChainedSink : IChunkWriter2 {
        void SetOutput(IChunkWriter2 output);
    }
    /// <summary>
    /// OnPayload passes an int length beside the array, but the signature does not tie it to
    /// data.Length; OnClose takes no arguments.
    /// </summary>
    internal interface IHandleSink {
        void OnPayload(byte[] data, string name, int length);
        void OnValueText(int code, string text);
        void OnClose();
    }
    /// <summary>
    /// Mixes code-first methods such as OnNotice(code, text) with name-first ones such as
    /// OnAddress(name, code, text), so the argument order has to be checked per method.
    /// </summary>
    internal interface IListWriter {
        void OnInfo(int code, string text);
        void OnAuthRequest(string name, int code, string text);
        void OnHeaders(string field1, string field2, string field3, string field4, string field5, string field6);
        void OnProgress(int code, string text);
        void OnCode(int code);
        void OnNotice(int code, string text);
        void OnPair(string name, string value);
        void OnFlags(string name, bool[] flags);
        void OnValue(string name, string value);
        void OnSecureHeaders(string name, string value, string type, string source, string target, bool flag);
        void OnIndex(int index);
        void OnAddress(string name, int code, string text);
        void OnChunk(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// A four-method contract with code-only OnOpen and OnEnd around the common (code, offset,
    /// length, data) OnBlock.
    /// </summary>
    internal interface ICursorSink {
        void OnOpen(int code);
        void OnStatusText(int code, string text);
        void OnEnd(int code);
        void OnBlock(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// Its eleven methods line up in order and parameter types with IErrorSink's and IRangeSink's
    /// and with the first eleven of IIndexWriter, while IKeySink follows the same sequence except
    /// that its last method has no byte array. OnCodeReceived and OnStatusCode share a lone-int
    /// signature.
    /// </summary>
    internal interface IParamWriter {
        void OnChannelMessage(int code, string text);
        void OnRecordUpdate(string name, int code, string text);
        void OnStatusText(int code, string text);
        void OnCodeReceived(int code);
        void OnErrorReport(int code, string text);
        void OnNameChanged(string name, string value);
        void OnFlagsChanged(string name, bool[] flags);
        void OnRequestDetails(string name, string value, string type, string source, string target, bool flag);
        void OnStatusCode(int code);
        void OnEntryAdded(string name, int code, string text);
        void OnPayloadReceived(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// HandleDatagram takes eleven parameters, with the byte array placed between a bool and the
    /// text and an int length last.
    /// </summary>
    internal interface IRecordBuilder {
        void HandleMessage(int code, string text);
        void HandleDatagram(int code, string name, int index, string field1, string field2, string field3, string field4, bool flag, byte[] data, string text, int length);
    }
    /// <summary>
    /// OnCode, OnStatus, OnCount, OnSize and OnTimeout all take a lone int, OnData and OnChunk a
    /// lone byte array, and OnCodeText, OnIdText and OnStatusText a code and text, so many events
    /// differ only by which method is called.
    /// </summary>
    internal interface ITableWriter {
        void OnCode(int code);
        void OnCodeText(int code, string text);
        void OnNamedValue(string name, int code, string text);
        void OnData(byte[] data);
        void OnIdText(int code, string text);
        void OnStatus(int code);
        void OnCount(int count);
        void OnStatusText(int code, string text);
        void OnComplete();
        void OnChunk(byte[] data);
        void OnSize(int size);
        void OnTimeout(int code);
    }
    /// <summary>
    /// OnProgressChanged takes a chunk's code, long offset and int length with no data, like
    /// IRecordSink.OnDataReceived, ILockWriter.OnRecord and IPageSink.ReportProgress.
    /// </summary>
    internal interface IKeySink {
        void OnRecordReceived(int code, string text);
        void OnHeaderReceived(string name, int code, string text);
        void OnResponseReceived(int code, string text);
        void OnCountChanged(int count);
        void OnErrorReceived(int code, string text);
        void OnNameChanged(string name, string value);
        void OnFlagsChanged(string name, bool[] flags);
        void OnSessionChanged(string name, string value, string type, string source, string target, bool flag);
        void OnTimeoutChanged(int code);
        void OnMessageReceived(string name, int code, string text);
        void OnProgressChanged(int code, long offset, int length);
    }
    /// <summary>
    /// OnCancelled, OnClosed and OnStateChanged share a lone-int signature; OnStateChanged follows
    /// the eleven methods that match IParamWriter's sequence.
    /// </summary>
    internal interface IIndexWriter {
        void OnStatusChanged(int code, string text);
        void OnRequestAdded(string name, int code, string text);
        void OnErrorReported(int code, string text);
        void OnCancelled(int code);
        void OnWarning(int code, string text);
        void OnProgressText(string name, string value);
        void OnFlagsChanged(string name, bool[] flags);
        void OnRecordUpdated(string name, string value, string type, string source, string target, bool flag);
        void OnClosed(int code);
        void OnMessageReceived(string name, int code, string text);
        void OnDataReceived(int code, long offset, int length, byte[] data);
        void OnStateChanged(int code);
    }
    internal interface IDescriptorSink {
        void OnProgressReport(int code, string text);
        void OnLogEntry(string name, int code, string text);
        void OnDebugInfo(int code, string text);
        void OnTransferStarted(int code, string text);
    }
    internal interface IStreamBuilder {
        void OnStatusChanged(int code, string text);
        void OnDataReceived(string name, int code, string text);
        void OnErrorReceived(int code, string text);
        void OnWarningReceived(int code, string text);
        void OnInfoReceived(string name, string value);
        void OnBinaryReceived(byte[] data, string name, string type, string info, bool[] flags);
        void OnTextReceived(string text);
        void OnFileReceived(string name, int code, string text);
    }
    /// <summary>
    /// With twenty-one methods it shares many names and signatures with ITextSink and IConfigSink
    /// but is related to neither by inheritance, so an object typed as one cannot be passed as
    /// another.
    /// </summary>
    internal interface IEnvelopeWriter {
        void OnData(byte[] data);
        void OnText(string text);
        void OnStatus(int code, string text);
        void OnMessage(string name, int code, string text);
        void OnWarning(int code, string text);
        void OnTransferStart(string name, string path, string type, bool flag);
        void OnNotice(string text);
        void OnError(int code, string text);
        void OnLines(string name, string[] lines);
        void OnHeader(string name, string value);
        void OnInfo(string text);
        void OnDebug(string text);
        void OnLabel(string text);
        void OnFlags(string name, bool[] flags);
        void OnRecord(string name, string value, string type, string source, string target, bool flag);
        void OnPair(string name, string value);
        void OnPayload(byte[] data, string name, string type, string info, bool[] flags);
        void OnClose(string text);
        void OnTransferEnd(string name, string path, string type, bool flag);
        void OnNamedValue(string name, string value);
        void OnEntry(string name, int code, string text);
    }
    /// <summary>
    /// Public; OnRecordUpdated places a long size between value and five positional strings, and
    /// OnRequestCompleted an int index among strings, so argument order is enforced only by
    /// position.
    /// </summary>
    public interface IPackageSink {
        void OnSessionOpened(string field1, string field2, string field3, string field4, string field5);
        void OnStatusChanged(int code, string text);
        void OnErrorReceived(int code, string text);
        void OnHeartbeat(int code);
        void OnNotificationReceived(int code, string text);
        void OnUserJoined(string name, string value);
        void OnRecordUpdated(string name, string value, long size, string field1, string field2, string field3, string field4, string field5);
        void OnRequestCompleted(int code, string name, string value, int index, string field1, string field2, string field3);
        void OnMessageReceived(string name, string value);
        void OnFileChunkReceived(byte[] data, string name, string type, string info, bool[] flags);
        void OnWarning(string text);
        void OnTimeout(int code);
        void OnCommandAcknowledged(string name, int code, string text);
        void OnDataPacketReceived(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// OnRecordUpdated takes seventeen strings with one int after the sixth, the longest parameter
    /// list here; a call that shifts one string argument by a place still compiles.
    /// </summary>
    internal interface IRecordCollector {
        void OnStatusChanged(string name, string value);
        void OnMessageReceived(string name, string value);
        void OnErrorCode(int code, string text);
        void OnSessionOpened(string field1, string field2, string field3, string field4, bool flag, string field5, string field6, string field7, string field8, string field9);
        void OnRecordUpdated(string field1, string field2, string field3, string field4, string field5, string field6, int value, string field7, string field8, string field9, string field10, string field11, string field12, string field13, string field14, string field15, string field16, string field17);
        void OnWarningReceived(string name, string value);
        void OnPacketDelivered(string name, string value, string text);
        void OnFileReceived(byte[] data, string name, string type, string info, bool[] flags);
        void OnDisconnected(string text);
    }
    /// <summary>
    /// OnSessionUpdated interleaves strings with a long size, a bool, an int value and a trailing
    /// long total, fifteen parameters in all, and OnRecordReceived takes two longs in a row.
    /// </summary>
    internal interface IJobWriter {
        void OnStatusChanged(int code, string text);
        void OnWarning(int code, string text);
        void OnTimeout(int code);
        void OnNotice(int code, string text);
        void OnAliasChanged(string name, string value);
        void OnSessionUpdated(int code, string name, long size, string field1, bool flag, string field2, string field3, string field4, string field5, string field6, string field7, int value, string field8, string field9, long total);
        void OnProgressUpdated(string field1, string field2, string field3, string field4, int value);
        void OnRecordReceived(string field1, string field2, string field3, long size, long total, string field4, string field5);
        void OnPayloadReceived(byte[] data, string name, string type, string info, bool[] flags);
        void OnHint(string text);
        void OnCodeChanged(int code);
        void OnAttributeSet(string name, int code, string text);
        void OnBlockReceived(int code, long offset, int length, byte[] data);
        void OnSummaryReady(string field1, string field2, string field3, string field4, int value, long size);
    }
    internal interface IChunkReader {
        void OnStatusChanged(int code, string text);
        void OnErrorReceived(string text);
        void OnDataReceived(byte[] data, string name, string type, string info, bool[] flags);
        void OnMessageReceived(string text);
    }
    internal interface IBlobCollector {
        void OnSessionOpen(string name, string value, string text);
        void OnMessage(string text);
        void OnStatusChanged(int code, string text);
        void OnError(string text);
        void OnDataReceived(string name, string value);
        void OnBinaryReceived(byte[] data, string name, string type, string info, bool[] flags);
        void OnClosed(string text);
    }
    /// <summary>
    /// Unlike the notification sinks, this one is driven by its caller: it reports and drains
    /// buffered bytes, sends data, and takes settings through setters. ConsumeBufferedData has the
    /// (buffer, offset, count) form of System.IO.Stream.Read and returns an int. Session values
    /// travel as object, so GetResumeSession's result must be cast and SetResumeSession accepts any
    /// object.
    /// </summary>
    internal interface IBinaryStream {
        bool HasBufferedData();
        int ConsumeBufferedData(byte[] buffer, int offset, int count);
        void SendApplicationData(byte[] buffer, int offset, int count);
        void WriteData(byte[] buffer, int offset, int count, int type);
        object GetResumeSession();
        object GetEmptySession();
        /// <summary>
        /// The interface enforces no call order, so whether the setters must come before
        /// BeginHandshake depends on the implementing class.
        /// </summary>
        void BeginHandshake(IBufferProcessor processor);
        void SetCipherSpec(string cipherSpec);
        void SetServerName(string serverName);
        void SetAuthenticateClients(bool authenticate);
        void SetLocalCertificate(CertificateRecord certificate);
        void SetResumeSession(object session);
        void SetProtocolFlags(int flags);
        void SetSessionStore(CacheManager store);
        void SetSessionResumable(bool resumable);
        void SetChainComplete(bool complete);
        void SetObserver(IClientSession observer);
        void CloseConnection();
        void SetRenegotiationAllowed(bool allowed);
    }
    /// <summary>
    /// ExecRSB takes a ScriptContext and returns nothing, so its output can only be a side effect
    /// on that context or on the implementer.
    /// </summary>
    internal interface IKeywordResolver {
        HelpPageBase GetRootKeyWord();
        void ExecRSB(ScriptContext context);
    }
    internal interface INodeVisitor {
        void AttachChild(XPathNode node);
    }
    /// <summary>
    /// Public with a single (code, text) method, the same shape as IFlagSink.HandleControlText and
    /// IRowWriter.HandleTextEvent.
    /// </summary>
    public interface IRequestSink {
        void OnNumericEvent(int code, string text);
    }
    /// <summary>
    /// The ProcessSend methods take an EdiClient2, with ProcessSendMessages also taking an AS2Port,
    /// while SetRequestLogOptions, ProcessReceivedReport and ProcessMdnSend take a
    /// ConnectionWrapper4; AppendLog and WriteInSituLog take no such object.
    /// </summary>
    internal interface IScopeWriter {
        void AppendLog(string text);
        void WriteInSituLog();
        void ProcessSendInstructions(EdiClient2 client, string text);
        void ProcessSendBody(EdiClient2 client, string text);
        void ProcessSendEnd(EdiClient2 client, string text);
        void ProcessSendMessages(EdiClient2 client, AS2Port port, string text);
        void SetRequestLogOptions(ConnectionWrapper4 connection, string text);
        void ProcessReceivedReport(ConnectionWrapper4 connection, string text);
        void ProcessMdnSend(ConnectionWrapper4 connection, string name, string text);
    }
    /// <summary>
    /// Matches ISchemaWriter type for type in six methods: OnMessageBase, OnMessageFull,
    /// OnPresenceDetail, OnFullEvent, OnFlags and OnBinaryEvent take the same parameters as
    /// OnBatchDownloaded, OnRecordWritten, OnSchemaLoaded, OnDocumentParsed, OnFileStored and
    /// OnTransferCompleted.
    /// </summary>
    internal interface ICommandBuilder {
        void OnCode(int code);
        void OnCodeText(int code, string text);
        void OnTextCodeText(string name, int code, string text);
        void OnCodeData(int code, string text);
        void OnCodeDataFlag(int code, string name, string text, bool flag);
        void OnCodeInfo(int code, string text);
        void OnMessageBase(string field1, string field2, string field3, string field4, bool[] flags);
        void OnMessageFull(string field1, string field2, string field3, string field4, int value, string field5, string field6, string field7, string field8, string field9);
        void OnCodeDetail(int code, string text);
        void OnPresenceDetail(string field1, string field2, string field3, int value, string field4);
        void OnStart();
        void OnFullEvent(int code, string field1, string field2, string field3, string field4, string[] values, string field5, long size, bool[] flags);
        void OnFlags(string name, string value, bool[] flags);
        void OnEnd();
        void OnBinaryEvent(int code, string name, string value, long offset, int length, byte[] data, bool[] flags);
    }
    /// <summary>
    /// Public version of most of ITextSink's text methods; OnBinaryData, OnTextReceived and
    /// OnNumericStatus take the same types as ITextSink's OnData, OnText and OnStatus under other
    /// names.
    /// </summary>
    public interface IConfigSink {
        void OnBinaryData(byte[] data);
        void OnTextReceived(string text);
        void OnTransferStart(string name, string path, string type, bool flag);
        void OnNotice(string text);
        void OnNumericStatus(int code, string text);
        void OnLines(string name, string[] lines);
        void OnWarning(string text);
        void OnInfo(string text);
        void OnDebug(string text);
        void OnHeader(string name, string value);
        void OnTransferEnd(string name, string path, string type, bool flag);
        void OnNamedValue(string name, string value);
    }
    /// <summary>
    /// Gives an implementer two outputs, WriteTo against a ScriptContext and Compile against a
    /// CodeWriter, both returning nothing.
    /// </summary>
    internal interface ISyntaxVisitor {
        void WriteTo(ScriptContext context);
        void Compile(CodeWriter writer);
    }
    /// <summary>
    /// It does not extend System.IDisposable, so a using statement will not accept it; its only
    /// member is a parameterless Send.
    /// </summary>
    public interface IDisposableSink {
        void Send();
    }
    /// <summary>
    /// Matches ISlotWriter method for method in parameter types and order under Event-prefixed
    /// names, so one class can implement both only with eight separate methods or explicit
    /// implementations.
    /// </summary>
    internal interface IRowSink {
        void OnEventNamed(string name, int code, string text);
        void OnEventCount(int count);
        void OnEventValue(int code, string text);
        void OnEventLabel(int code, string text);
        void OnEventFlags(byte[] data, string name, string type, string info, bool[] flags);
        void OnEventText(string text);
        void OnEventIndex(int index);
        void OnEventRange(int code, long offset, int length);
    }
    internal interface IBindingWriter {
        void OnNodeConnected(string name, int code, string text);
        void OnTransferProgress(string name, string path, bool isDirectory, long size, string text);
        void OnRetryDelay(int delay);
        void OnErrorReported(int code, string text);
        void OnWarningReported(int code, string text);
        void OnBufferReceived(byte[] data, string name, string type, string info, bool[] flags);
        void OnStatusChanged(string text);
        void OnTimeoutElapsed(int code);
        void OnPacketSent(int code, long offset, int length, byte[] data);
    }
    internal interface IOffsetWriter {
        void OnRecordFull(byte[] data, string name, string type, string info, int offset, int length);
        void OnRecordFlag(byte[] data, string name, string type, string info, bool flag);
        void OnRecordCount(int code, string text);
        void OnRecordNamed(string name, int code, string text, int value);
        void OnRecordText(string text);
    }
    internal interface ISlotWriter {
        void OnMessage(string name, int code, string text);
        void OnCount(int count);
        void OnValue(int code, string text);
        void OnLabel(int code, string text);
        void OnFlags(byte[] data, string name, string type, string info, bool[] flags);
        void OnText(string text);
        void OnIndex(int index);
        void OnRange(int code, long offset, int length);
    }
    /// <summary>
    /// Every method here also appears with the same name and signature in IMarkerWriter, which adds
    /// OnDetail and OnPair; since neither extends the other, an IMarkerWriter cannot be passed
    /// where an ITagWriter is expected unless its class also declares ITagWriter.
    /// </summary>
    internal interface ITagWriter {
        void OnMessage(int code, string text);
        void OnRecord(string name, int code, string text);
        void OnError(int code, string text);
        void OnCount(int count);
        void OnWarning(int code, string text);
        void OnAttribute(string name, string value);
        void OnFlags(string name, bool[] flags);
        void OnColumnDefinition(string name, string value, string type, string source, string target, bool flag);
        void OnBlob(byte[] data, string name, string type, string info, bool[] flags);
        void OnTableName(string name);
        void OnResultCount(int count);
        void OnField(string name, int code, string text);
        void OnChunk(int code, long offset, int length, byte[] data);
    }
    internal interface IMarkerWriter {
        void OnMessage(int code, string text);
        void OnRecord(string name, int code, string text);
        void OnError(int code, string text);
        void OnCount(int count);
        void OnWarning(int code, string text);
        void OnDetail(string field1, string field2, string field3, string field4);
        void OnAttribute(string name, string value);
        void OnPair(string name, string value);
        void OnFlags(string name, bool[] flags);
        void OnColumnDefinition(string name, string value, string type, string source, string target, bool flag);
        void OnBlob(byte[] data, string name, string type, string info, bool[] flags);
        void OnTableName(string name);
        void OnResultCount(int count);
        void OnField(string name, int code, string text);
        void OnChunk(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// Its Send-prefixed methods take the same layouts as the On-prefixed sinks, such as SendBlock
    /// with the (code, offset, length, data) chunk form and SendBinary with the (data, name, type,
    /// info, flags) form.
    /// </summary>
    internal interface IMessageWriter {
        void SendCode(int code, string text);
        void SendFrame(string name, int code, string text);
        void SendStatus(int code, string text);
        void Acknowledge(int code);
        void SendNotice(int code, string text);
        void SendPair(string name, string value);
        void SendFlags(string name, bool[] flags);
        void SendRecord(string name, string value, string type, string source, string target, bool flag);
        void SendBinary(byte[] data, string name, string type, string info, bool[] flags);
        void SendCommand(string command);
        void Reset(int code);
        void SendEvent(string name, int code, string text);
        void SendBlock(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// ConfigureConnection, ReceiveData and SendFile have the parameter types of IOutputSink2's
    /// OnFileEvent, OnDataEvent and OnTransferEvent, and SubmitRequest and StoreBytes those of
    /// IBaseSink's RaiseAuthRequest and RaiseSignatureRequest; RemoveItem and DeleteItem share a
    /// lone-name signature.
    /// </summary>
    internal interface IRecordReader {
        void NotifyStatus(int code, string text);
        void WriteRecord(string name, int code, string text);
        void NotifyError(int code, string text);
        void ReportProgress(int code, string text);
        void ReceiveName(string name);
        void ReceiveData(string name, byte[] data);
        void RemoveItem(string name);
        void DeleteItem(string name);
        void ConfigureConnection(string host, string user, string path, int port, string text, int mode, bool[] flags);
        void SelectFolder(string folder);
        void SendFile(string name, string path, byte[] data);
        void ReceiveNames(string[] names);
        void SubmitRequest(string name, string value, string text, string[] values, bool flag);
        void StoreBytes(byte[] data, string name, string type, bool[] flags);
        void ProcessCommand(string command);
    }
    internal interface IPageWriter {
        void OnMessage(string name, int code, string text);
        void OnProgress(int percent);
        void OnWarning(int code, string text);
        void OnColumnInfo(string name, string value);
        void OnRowInserted(string name, string value, string text);
        void OnRowUpdated(string name, string value, string text);
        void OnFileTransfer(string field1, string field2, string field3, string field4, string field5, long size);
        void OnTableChanged(string name, long size, string field1, string field2, string field3, string field4, string field5, string field6, string field7);
        void OnSessionState(int code, string text);
        void OnBlockReceived(byte[] data, string name, string type, string info, bool[] flags);
        void OnDisconnect(string text);
        void OnRetryAttempt(int attempt);
        void OnTransferStatus(int code, long offset, int length, string text);
    }
    /// <summary>
    /// Extends IBaseSink, so an implementer must also provide its four Raise methods; a base
    /// interface must be at least as accessible as one that extends it, so making this interface
    /// public would require IBaseSink to become public too.
    /// </summary>
    internal interface IOutputSink2 : IBaseSink {
        void OnKeyboardPrompt(int code, string text);
        void OnAuthBanner(string name, int code, string text);
        void OnHostKeyEvent(int code, string text);
        void OnChannelEvent(int code, string text);
        void OnStatusEvent(string text);
        void OnDataEvent(string name, byte[] data);
        void OnErrorEvent(string text);
        void OnFileEvent(string name, string path, string type, int size, string text, int mode, bool[] flags);
        void OnTransferEvent(string name, string path, byte[] data);
        void OnCloseEvent(string text);
    }
    /// <summary>
    /// OnDataReceived and OnDataSent both take a lone byte array, and OnError and OnWarning both
    /// take a code and text, so these events differ only by which method is called.
    /// </summary>
    internal interface IOutputBuffer : IBaseSink {
        void OnDebugMessage(int code, string text);
        void OnHostKeyReceived(string name, int code, string text);
        void OnError(int code, string text);
        void OnWarning(int code, string text);
        void OnDataReceived(byte[] data);
        void OnDataSent(byte[] data);
    }
    /// <summary>
    /// Not an IBaseSink, yet OnPrompt and OnData have the same parameter types as IBaseSink's
    /// RaiseAuthRequest and RaiseSignatureRequest.
    /// </summary>
    internal interface ITokenWriter {
        void OnWarning(int code, string text);
        void OnStatus(int code, string text);
        void OnDetail(string name, int code, string text);
        void OnProgress(int code, string text);
        void OnMessage(string name, string value);
        void OnPrompt(string name, string value, string text, string[] values, bool flag);
        void OnError(string text);
        void OnData(byte[] data, string name, string type, bool[] flags);
    }
    /// <summary>
    /// Uses the Raise prefix like its base IBaseSink, so a class implementing it provides eleven
    /// Raise methods.
    /// </summary>
    internal interface IDocumentSink : IBaseSink {
        void RaiseStatusChanged(int code, string text);
        void RaiseAuthPrompt(string name, int code, string text);
        void RaiseDataReceived(int code, string text);
        void RaiseServerBanner(int code, string field1, string field2, string field3, string field4);
        void RaiseOptionsChanged(int code, string field1, string field2, string field3, string[] values);
        /// <summary>
        /// Extends the chunk layout with a name, path and type ahead of the long offset, int length
        /// and byte array.
        /// </summary>
        void RaiseTransferProgress(int code, string name, string path, string type, long offset, int length, byte[] data);
        void RaiseHostKeyReceived(int code, string name, string value, string text);
    }
    /// <summary>
    /// OnPrompt and OnChallenge take identical (name, value, data, flags) parameters, and
    /// OnSignature takes the same without flags.
    /// </summary>
    internal interface IResultBuilder : IBaseSink {
        void OnMessage(int code, string text);
        void OnNotify(string name, int code, string text);
        void OnWarning(int code, string text);
        void OnError(int code, string text);
        void OnBanner(string text);
        void OnData(string name, byte[] data);
        void OnPrompt(string name, string value, byte[] data, bool[] flags);
        void OnOpen(string text);
        void OnChallenge(string name, string value, byte[] data, bool[] flags);
        void OnSignature(string name, string value, byte[] data);
        void OnClose(string text);
    }
    /// <summary>
    /// OnDataReceived and OnCodeReceived take identical (code, name, value) parameters, and
    /// OnPacketReceived appends an offset, length, byte array and flags to that prefix.
    /// </summary>
    internal interface IParameterSink : IBaseSink {
        void OnStatusChanged(int code, string text);
        void OnMessageReceived(string name, int code, string text);
        void OnTransferProgress(string name, string path, bool isDirectory, long size, string text);
        void OnErrorRaised(int code, string text);
        void OnDataReceived(int code, string name, string value);
        void OnAuthPrompt(int code, string name, string value, string text);
        void OnCodeReceived(int code, string name, string value);
        void OnPacketReceived(int code, string name, string value, long offset, int length, byte[] data, bool[] flags);
    }
    /// <summary>
    /// Has IOutputBuffer's shape under other names: OnBytesReceived and OnBytesWritten mirror
    /// OnDataReceived and OnDataSent, and the other four methods match it by type.
    /// </summary>
    internal interface IQueueWriter : IBaseSink {
        void OnStatusChanged(int code, string text);
        void OnMessageReceived(string name, int code, string text);
        void OnPromptReceived(int code, string text);
        void OnWarningReceived(int code, string text);
        void OnBytesReceived(byte[] data);
        void OnBytesWritten(byte[] data);
    }
    /// <summary>
    /// Base of IOutputSink2, IOutputBuffer, IDocumentSink, IResultBuilder, IParameterSink and
    /// IQueueWriter, so adding a member here obliges every class that implements any of them to
    /// provide it.
    /// </summary>
    internal interface IBaseSink {
        void RaiseAuthRequest(string name, string value, string text, string[] values, bool flag);
        void RaiseWarning(string text);
        void RaiseSignatureRequest(byte[] data, string name, string type, bool[] flags);
        void RaiseChannelList(string[] channels);
    }
    internal interface ILinkWriter {
        void RecordReceived(int code, string text);
        void DetailReceived(int code, string name, int index, string text, bool flag);
    }
    /// <summary>
    /// ReportError is name-first while ReportMessage and ReportWarning are code-first, and
    /// ReportState and ReportCode share a lone-int signature.
    /// </summary>
    internal interface IPageSink {
        void ReportError(string name, int code, string text);
        void ReportState(int state);
        void ReportMessage(int code, string text);
        void ReportWarning(int code, string text);
        void ReportCode(int code);
        void ReportProgress(int code, long offset, int length);
    }
    internal interface IStatementWriter {
        void OnSessionMessage(int code, string text);
        void OnRequestReceived(string name, int code, string text);
        void OnStatusUpdate(int code, string text);
        void OnCodeReceived(int code);
        void OnErrorReceived(int code, string text);
        void OnDocumentPublished(string field1, string field2, string field3, string field4);
        void OnSubscribed(string name, string value);
        void OnUnsubscribed(string name, string value);
        void OnFlagsUpdated(string name, bool[] flags);
        void OnRecordChanged(string name, string value, string type, string source, string target, bool flag);
        void OnCountChanged(int count);
        void OnItemAdded(string name, int code, string text);
        void OnBlockReceived(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// HandleMessage, HandleResponse and HandleData take the same types as IPacketWriter's
    /// OnMessage, OnFileEntry and OnDataReceived under Handle-prefixed names.
    /// </summary>
    internal interface IFieldSink {
        void HandleMessage(string name, int code, string text);
        void HandleResponse(string name, string path, bool isDirectory, long size, string text);
        void HandleCode(int code);
        void HandleText(int code, string text);
        void HandleLabel(int code, string text);
        void HandleState(int state);
        void HandleData(int code, long offset, int length, byte[] data);
    }
    internal interface ISchemaWriter {
        void OnStatusChanged(int code);
        void OnRowFetched(int code, string text);
        void OnQueryError(string name, int code, string text);
        void OnResultCounted(int code, string text);
        void OnFieldUpdated(int code, string name, string value, bool flag);
        void OnWarningRaised(int code, string text);
        void OnBatchDownloaded(string field1, string field2, string field3, string field4, bool[] flags);
        void OnRecordWritten(string field1, string field2, string field3, string field4, int value, string field5, string field6, string field7, string field8, string field9);
        void OnProgressReported(int code, string text);
        void OnSchemaLoaded(string field1, string field2, string field3, int value, string field4);
        void OnSessionClosed();
        void OnPayloadReceived(byte[] data, string name, string type, string info, bool[] flags);
        void OnMessageLogged(string text);
        void OnDocumentParsed(int code, string field1, string field2, string field3, string field4, string[] values, string field5, long size, bool[] flags);
        void OnFileStored(string name, string value, bool[] flags);
        void OnRetryScheduled();
        void OnTransferCompleted(int code, string name, string value, long offset, int length, byte[] data, bool[] flags);
    }
    /// <summary>
    /// Its verb-named methods follow the same eleven-step parameter sequence as IParamWriter and
    /// IRangeSink, so one class could back all three with shared code through separate or explicit
    /// implementations.
    /// </summary>
    internal interface IErrorSink {
        void SendIntAndText(int code, string text);
        void SendTextNumberText(string name, int code, string text);
        void ReceiveIntAndText(int code, string text);
        void ReleaseHandle(int handle);
        void UpdateIntAndText(int code, string text);
        void ApplyTwoTexts(string name, string value);
        void SetFlags(string name, bool[] flags);
        void ConfigureRecord(string name, string value, string type, string source, string target, bool flag);
        void ResetCounter(int code);
        void AddEntry(string name, int code, string text);
        void WriteBlock(int code, long offset, int length, byte[] data);
    }
    internal interface IUpdateWriter {
        void OnMessage(int code, string text);
        void OnRecord(string name, int code, string text);
        void OnStatus(int code, string text);
        void OnCode(int code);
        void OnError(int code, string text);
        void OnPair(string name, string value);
        void OnFlags(string name, bool[] flags);
        void OnDetails(string name, string value, string type, string source, string target, bool flag);
        void OnPayload(byte[] data, string name, string type, string info, bool[] flags);
        void OnText(string text);
        void OnCount(int count);
        void OnEntry(string name, int code, string text);
        void OnChunk(int code, long offset, int length, byte[] data);
        void OnEnd(int code);
    }
    internal interface ILockWriter {
        void OnLogged(string name, int code, string text);
        void OnPing(int code);
        void OnHeader(int code, string text);
        void OnResponse(int code, string text);
        void OnCancel(int code);
        void OnRecord(int code, long offset, int length);
    }
    internal interface IRangeSink {
        void OnNoteReceived(int code, string text);
        void OnTagUpdated(string name, int code, string text);
        void OnNameChanged(int code, string text);
        void OnCodeReceived(int code);
        void OnLabelChanged(int code, string text);
        void OnPairReceived(string name, string value);
        void OnFlagsReceived(string name, bool[] flags);
        void OnRecordReceived(string name, string value, string type, string source, string target, bool flag);
        void OnCountReceived(int count);
        void OnValueReceived(string name, int code, string text);
        void OnBlockReceived(int code, long offset, int length, byte[] data);
    }
    /// <summary>
    /// Five start methods take a Segment, but only elements have a matching end method, and
    /// NotifyEndOfDocument takes nothing; NotifyTransactionId and LookupSegment take a string, and
    /// NotifySchemaValue alone takes an EdiParserBase.
    /// </summary>
    internal interface IPacketVisitor {
        void NotifySegmentStart(Segment segment);
        void NotifyGroupStart(Segment segment);
        void NotifyTransactionStart(Segment segment);
        void NotifyDetailStart(Segment segment);
        void NotifyElementStart(Segment segment);
        void NotifyElementEnd(Segment segment);
        void NotifyTransactionId(string id);
        void NotifyEndOfDocument();
        void ReadSegment(Segment segment);
        void LookupSegment(string name);
        void ProcessPending(Segment segment);
        void NotifySchemaValue(EdiParserBase parser, string value);
    }
    internal interface IDetailSink {
        void ReportError(int code, string name, int index, string field1, string field2, string field3, string field4, int value);
    }
    internal interface IAckWriter {
        void OnMessage(int code, string text);
        void OnFileInfo(int code, string name, int index, string field1, string field2, string field3, int value);
        void OnDataReceived(byte[] data);
    }
    /// <summary>
    /// WriteDataFile takes a path with a (data, offset, count) slice; the interface does not
    /// require callers to check IsEnabled first.
    /// </summary>
    internal interface IReader {
        void WriteDataFile(string path, byte[] data, int offset, int count);
        bool IsEnabled();
    }
    /// <summary>
    /// Extends IBaseWriter, so implementers also supply its five methods; OnFilesListed adds a code
    /// with a string array.
    /// </summary>
    internal interface IListSink : IBaseWriter {
        void OnFilesListed(int code, string[] files);
    }
    /// <summary>
    /// ReportProgress has the same types as ITextSink.OnProgress, (data, name, long offset, int
    /// length), but the names differ, so a class implementing both needs two methods.
    /// </summary>
    internal interface IBaseWriter {
        void ReportProgress(byte[] data, string name, long offset, int length);
        void OnEntries(string[] names, bool[] flags);
        void OnFileStart(string name, int index, int count, string text, bool[] flags);
        void OnBlockStart(int index, bool[] flags);
        void OnEnd(int code);
    }
    /// <summary>
    /// A single-method contract taking one string, the same shape as ILogger.Write under another
    /// name.
    /// </summary>
    internal interface IHandler {
        void Send(string text);
    }
    /// <summary>
    /// Extends IMessageSink2, so it can be no more accessible than that interface; JoinArguments
    /// takes and returns object, leaving how the elements are combined to the implementer and a
    /// cast to the caller.
    /// </summary>
    internal interface IFactory : IMessageSink2 {
        object JoinArguments(object[] arguments);
    }
    internal interface ILogger {
        void Write(string text);
    }
}
