/*
 * Declares several dozen callback interfaces and one delegate, with no implementations and no
 * shared state. Most members pass one of a few recurring argument shapes to an implementer: a
 * numeric code with message text, name/value strings, a byte array with descriptive strings and a
 * bool array, or an index/offset/length/data chunk. Members return void except in
 * IFileNameResolver, IAuthTokenSource and ISequenceNumberSource, so almost everything flows one
 * way, from caller to implementer. Call order and threading are decided by the classes that
 * implement or invoke these contracts, not here. Ten interfaces are public and the rest internal,
 * and many repeat one parameter layout under different member names.
 */
using System.Runtime;

namespace QuadeRix {
/// <summary>
/// Seven void members, so the implementer has no return value to report failure with; an exception
/// thrown from a notification propagates into whichever code raised it.
/// </summary>
internal interface IFileStatusReporter {
    void NotifyMessage(string name, string type, string value);
    void NotifyStatus(string text);
    void NotifyCode(int code, string message);
    void NotifyWarning(string text);
    void NotifyProgress(string name, string value);
    void NotifyError(string text);
    /// <summary>
    /// The signature fixes no length for flags and keeps data and flags as separate arrays. Any
    /// pairing between their elements is agreed by caller and implementer; the type does not check
    /// it.
    /// </summary>
    void NotifyBinaryData(byte[] data, string name, string type, string description, bool[] flags);
}
/// <summary>
/// Eleven members that mix code/message pairs, single int arguments, name/value text and one chunk
/// write. OnResult has the same signature as IFileErrorSink.OnResult, so a class implementing both
/// serves both with one public method unless it uses explicit interface implementation.
/// </summary>
internal interface IFileWriteSink {
    void OnMessage(int code, string message);
    void WriteRecord(string name, int code, string message);
    void OnData(int code, string message);
    void ClearRow(int value);
    void OnResult(int code, string message);
    void WriteText(string name, string value);
    void OnFlags(string name, bool[] flags);
    void OnDetails(string name, string type, string value, string source, string target, bool flag);
    void OnFile(string name, int code, string message);
    void RemoveColumn(int value);
    /// <summary>
    /// offset is long while length is int. A position such as 3,000,000,000 can be passed, but one
    /// call's length is capped at 2,147,483,647, and nothing ties length to data.Length.
    /// </summary>
    void WriteBlock(int index, long offset, int length, byte[] data);
}
/// <summary>
/// Twelve members. OnDataChunk has the same (int, long, int, byte[]) layout as
/// IFileWriteSink.WriteBlock, and OnBinaryData matches IFileStatusReporter.NotifyBinaryData, so
/// chunks and blobs can be relayed between these contracts without reshaping arguments.
/// </summary>
internal interface IFileTransferEvents {
    void OnStatus(int code, string message);
    void OnError(int code, string message);
    void OnHeader(string name, string value);
    void OnDataChunk(int index, long offset, int length, byte[] data);
    void OnWarning(int code, string message);
    void OnStarted(int value);
    void OnEnded(int value);
    void OnLog(string name, int code, string message);
    void OnDetails(string name, string type, string value, string description);
    void OnPair(string name, string value);
    void OnMessage(string text);
    void OnBinaryData(byte[] data, string name, string type, string description, bool[] flags);
}
/// <summary>
/// Four members. Two take a code with a message or a single string, and OnDataReceived uses the
/// same five-argument blob layout as the neighbouring sinks.
/// </summary>
internal interface IFileReadSink {
    void OnEntrySet(int code, string message);
    void OnNameChanged(string text);
    void OnMessageReceived(string text);
    void OnDataReceived(byte[] data, string name, string type, string description, bool[] flags);
}
/// <summary>
/// One of only three interfaces here with non-void members: two string getters and a bool result.
/// The contract does not say whether the strings may be null, so callers should not assume either
/// way.
/// </summary>
internal interface IFileNameResolver {
    string GetResponseFileName();
    string GetLogFilename();
    void SetCustomHeaderPrefix(string prefix);
    /// <summary>
    /// The bool is the method's only success signal. A caller that discards it cannot tell what
    /// happened to the buffer it passed in.
    /// </summary>
    bool WriteTransactionId(TextBuffer3 buffer, string id);
}
/// <summary>
/// Three members. OnResult duplicates IFileWriteSink.OnResult, and ReportProgress has the (string,
/// string) shape used for name/value pairs elsewhere.
/// </summary>
internal interface IFileErrorSink {
    void OnResult(int code, string message);
    void ReportMessage(string name, string type, string value);
    void ReportProgress(string name, string value);
}
/// <summary>
/// Public, so outside code can implement it. Every parameter is a built-in type, because the
/// compiler rejects a public member whose signature names an internal type. Adding a member breaks
/// every external implementer. The ten members have the same parameter lists in the same order as
/// IBlobReadEvents, so a class can relay each call to the other directly.
/// </summary>
public interface IPublicStreamSink {
    void OnConnect(int code, string message);
    void OnConnectionStatus(string name, int code, string message);
    void OnDisconnect(int code, string message);
    void OnError(int code, string message);
    void OnPrompt(string[] items);
    /// <summary>
    /// The only member here mixing a string array with a bool. Its first five arguments repeat the
    /// ExecuteQuery layout in IBlobReadEvents.
    /// </summary>
    void OnPasswordPrompt(string name, string type, string value, string[] items, bool flag);
    void OnServerAuthentication(byte[] data, string name, string type, bool[] flags);
    void OnStatus(string text);
    /// <summary>
    /// Like OnStdout, this receives only an array, with no offset or length. As far as the
    /// signature shows, the whole array is the payload.
    /// </summary>
    void OnStderr(byte[] data);
    void OnStdout(byte[] data);
}
/// <summary>
/// Five members with the same parameter lists, in the same order, as IRecordBatchWriter. An adapter
/// between the two needs no argument conversion.
/// </summary>
internal interface IChunkedWriter {
    /// <summary>
    /// offset and length are both int here, unlike the long-offset chunk members in other
    /// interfaces. Positions above 2,147,483,647 cannot be passed through this call.
    /// </summary>
    void OnBlobRecord(byte[] data, string name, string type, string value, int offset, int length);
    void OnBlobFlagRecord(byte[] data, string name, string type, string value, bool flag);
    void OnIdRecord(int code, string message);
    void OnNamedRecord(string name, int code, string message, int length);
    void OnTextRecord(string text);
}
/// <summary>
/// Twelve members with the same layouts, in order, as the public IPublicDiagnosticsEvents. The
/// internal side can therefore be surfaced outside the assembly by a pass-through class.
/// </summary>
internal interface IStreamTransferLog {
    void OnError(int code, string message);
    void OnAttribute(string name, int code, string message);
    /// <summary>
    /// The bool sits between the second string and the long size. Swapping string arguments when
    /// forwarding compiles silently, because three of the five parameters are strings.
    /// </summary>
    void OnFileInfo(string name, string path, bool flag, long size, string value);
    void OnStatus(int code, string message);
    void OnMessage(int code, string name, string message);
    void OnRecordUpdate(int code, string name, string type, string value);
    void OnNameList(string[] items);
    void OnQueryResult(string name, string type, string value, string[] items, bool flag);
    void OnBinaryData(byte[] data, string name, string type, bool[] flags);
    void OnClose(string text);
    void OnWarning(int code, string name, string message);
    /// <summary>
    /// Seven arguments: an int index, two strings, a long offset, an int length, the data and a
    /// flag array. As elsewhere, length is not tied to data.Length by the type.
    /// </summary>
    void OnBlockTransfer(int index, string name, string path, long offset, int length, byte[] data, bool[] flags);
}
/// <summary>
/// Eight members. OnBlobBatch uses a four-argument blob form without the description string carried
/// by the five-argument form most other sinks use.
/// </summary>
internal interface IStreamErrorSink {
    void OnSessionStarted(int code, string message);
    void OnSessionRenamed(string name, int code, string message);
    void OnSessionClosed(int code, string message);
    void OnSessionFlagged(int code, string message);
    void OnSessionPair(string name, string value);
    void OnBatchOpened(string name, string type, string value, string[] items, bool flag);
    void OnBlobBatch(byte[] data, string name, string type, bool[] flags);
    void OnMessage(string text);
}
/// <summary>
/// Public and limited to built-in parameter types. Its eleven members resemble IStreamTransferLog
/// but differ in OnRecordInserted, OnWarning, OnBatchResult and OnFileChunk, so the two cannot be
/// relayed member for member.
/// </summary>
public interface IPublicChunkSink {
    void OnStatusChanged(int code, string message);
    void OnMessageReceived(string name, int code, string message);
    void OnErrorReported(int code, string message);
    void OnRecordUpdated(int code, string name, string type, string value);
    void OnRecordInserted(int code, string name, string type, string value, string description);
    void OnListReceived(string[] items);
    void OnSearchResult(string name, string type, string value, string[] items, bool flag);
    void OnBinaryReceived(byte[] data, string name, string type, bool[] flags);
    void OnWarning(string text);
    void OnBatchResult(int code, string name, string type, string value, string[] items);
    /// <summary>
    /// Three strings come before the long offset here. Code forwarding from the (index, offset,
    /// length, data) shape must supply them explicitly.
    /// </summary>
    void OnFileChunk(int index, string name, string path, string type, long offset, int length, byte[] data);
}
/// <summary>
/// Sixteen members. OnRecordData and OnRecordUpdate have identical signatures, so an implementation
/// can tell them apart only by which member was called.
/// </summary>
internal interface IBlobTransferSink {
    void OnStatus(int code, string message);
    void OnError(string name, int code, string message);
    void OnNotice(int code, string message);
    void OnProgress(int code, string message);
    void OnMessage(string text);
    /// <summary>
    /// The name precedes the data here, the reverse of the byte-array-first order used by most blob
    /// members in this file.
    /// </summary>
    void OnBinaryData(string name, byte[] data);
    void OnStart(string text);
    void OnEnd(string text);
    void OnRecordData(string name, string value, byte[] data, bool[] flags);
    void OnCancel(string text);
    void OnRecordUpdate(string name, string value, byte[] data, bool[] flags);
    void OnFieldData(string name, string value, byte[] data);
    void OnColumns(string[] items);
    void OnTableDescribed(string name, string type, string value, string[] items, bool flag);
    void OnRowData(byte[] data, string name, string type, bool[] flags);
    void OnDone(string text);
}
/// <summary>
/// Ten members matching IPublicStreamSink position for position. The first four take (int, string)
/// or (string, int, string), and the last two each take a bare byte array.
/// </summary>
internal interface IBlobReadEvents {
    void SendMessage(int code, string message);
    void SetHeader(string name, int code, string message);
    void ReportError(int code, string message);
    void NotifyStatus(int code, string message);
    void ProcessItems(string[] items);
    void ExecuteQuery(string name, string type, string value, string[] items, bool flag);
    void WriteBlob(byte[] data, string name, string type, bool[] flags);
    void LogMessage(string text);
    /// <summary>
    /// WriteBytes and ReadBytes share one signature and return void. Whatever either does can only
    /// be observed through the caller's array or through state in the implementer.
    /// </summary>
    void WriteBytes(byte[] data);
    void ReadBytes(byte[] data);
}
/// <summary>
/// Twelve members. Apart from the extra OnTextReceived after the third member, the layouts follow
/// the same order as IRecordFilter and IRecordBatchReader.
/// </summary>
internal interface IQueueMessageSink {
    void OnTaggedMessage(string name, int code, string message);
    void OnCountChanged(int value);
    void OnCodedText(int code, string message);
    void OnTextReceived(string text);
    void OnNamedList(string name, string value, string[] items);
    void OnCodedError(int code, string message);
    /// <summary>
    /// Carries a long offset and an int length with no data array, so only a position and size
    /// reach the implementer.
    /// </summary>
    void OnLargeValue(long offset, int length);
    void OnBinaryBlock(byte[] data, string name, string type, string description, bool[] flags);
    void OnLabelChanged(string text);
    void OnIndexChanged(int value);
    void OnKeyChanged(string text);
    void OnRangeUpdate(int index, long offset, int length);
}
/// <summary>
/// Seven void members. LogProgress passes three numbers and a flag array but no data.
/// </summary>
internal interface IQueueReader {
    void LogCodedMessage(int code, string message);
    void LogPassphraseInfo(string name, string value, string[] items);
    /// <summary>
    /// Three numeric parameters of mixed width (long, int, int). A caller holding only int values
    /// converts the first implicitly, while a long total would need an explicit narrowing cast.
    /// </summary>
    void LogProgress(long offset, int length, int total, bool[] flags);
    void LogKeyAlgorithm(string name, string value);
    void LogSigningInfo(string name, string type, string value);
    void LogMessage(string text);
    void LogKeyStatus(string name, int code);
}
/// <summary>
/// Six members with long runs of same-typed parameters. Forwarding arguments by position between
/// these is where a transposition compiles without warning.
/// </summary>
internal interface IRecordWriter {
    void OnKeyEvent(int code, string message);
    void OnKeyFound(string name, string type, string value, bool flag, string description, int code);
    void OnKeyIds(string name, string value, string[] items);
    /// <summary>
    /// Six strings followed by two ints. The order differs from OnKeyDescribed, which interleaves
    /// ints between its strings.
    /// </summary>
    void OnKeyDetails(string name, string type, string value, string description, string source, string target, int code, int length);
    void OnKeyError(string text);
    void OnKeyDescribed(string name, string type, string value, int code, int length, string description, string source, string target, bool flag);
}
/// <summary>
/// Three members: a code with text, a code with a name and bytes, and a single total.
/// </summary>
internal interface IRecordCounter {
    void ReportCount(int code, string message);
    void ReportData(int code, string name, byte[] data);
    void ReportTotal(int value);
}
/// <summary>
/// Nineteen members, the largest set of row and query notifications in the file. Most return
/// nothing and take only strings and numbers.
/// </summary>
internal interface IRecordEventSink {
    void OnStatusMessage(string name, int code, string message);
    void OnProgress(int value);
    void OnWarning(int code, string message);
    void OnColumnValue(string name, string value);
    void OnParametersSet(string name, string value, string[] items);
    void OnTableChanged(string name, string type, string value);
    void OnSchemaChanged(string name, string type, string value);
    void OnRowInserted(string name, string type, string value, string source, string target, long size);
    /// <summary>
    /// Nine parameters with the long size in second position, whereas OnRowInserted carries its
    /// long size last. The two cannot share a forwarding helper without reordering.
    /// </summary>
    void OnRowUpdated(string name, long size, string type, string value, string source, string target, string description, string user, string date);
    void OnIndexed(int code, string message);
    void OnBatchCompleted(long offset, int length);
    void OnCatalogLoaded(string name, string value);
    void OnTransactionStarted(string name, string type, string value);
    void OnBlobReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnConnectionOpened(string text);
    void OnConnectionClosed(int value);
    void OnQueryStarted(string text);
    /// <summary>
    /// Pairs an int index, long offset and int length with trailing text rather than a byte array.
    /// </summary>
    void OnQueryCompleted(int index, long offset, int length, string text);
    void OnTimeout(string name, int code);
}
/// <summary>
/// Eleven members with the same layouts, in the same order, as IRecordBatchReader.
/// </summary>
internal interface IRecordFilter {
    void OnFileStart(string name, int code, string message);
    void OnFileEnd(int value);
    void OnFileError(int code, string message);
    void OnFileMatch(string name, string value, string[] items);
    void OnFileProgress(int code, string message);
    /// <summary>
    /// Offset and length arrive without data, so the callback reports where and how much rather
    /// than the bytes.
    /// </summary>
    void OnBytesWritten(long offset, int length);
    void OnDataBlock(byte[] data, string name, string type, string description, bool[] flags);
    void OnWarning(string text);
    void OnEntryCount(int value);
    void OnMessage(string text);
    void OnSizeReport(int index, long offset, int length);
}
/// <summary>
/// Matches IChunkedWriter member for member, including the int-only offset and length in
/// SendPacket.
/// </summary>
internal interface IRecordBatchWriter {
    void SendPacket(byte[] data, string name, string type, string value, int offset, int length);
    void SendBlock(byte[] data, string name, string type, string value, bool flag);
    void ReportProgress(int code, string message);
    void LogEntry(string name, int code, string message, int length);
    void OnClosed(string text);
}
/// <summary>
/// The mirror of IRecordFilter: identical parameter lists in identical order under different names.
/// </summary>
internal interface IRecordBatchReader {
    void OnRecordReceived(string name, int code, string message);
    void OnStatusCodeChanged(int value);
    void OnErrorReported(int code, string message);
    void OnListUpdated(string name, string value, string[] items);
    void OnSessionAssigned(int code, string message);
    void OnTimeoutElapsed(long offset, int length);
    void OnPayloadReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnNameResolved(string text);
    void OnRetryScheduled(int value);
    void OnWarningRaised(string text);
    void OnProgressChanged(int index, long offset, int length);
}
/// <summary>
/// Sixteen members covering single values, lists, blobs and chunks.
/// </summary>
internal interface IRecordStreamSink {
    void OnStatusMessage(string name, int code, string message);
    void OnErrorCode(int value);
    void OnFieldValue(int code, string message);
    void OnTextValue(string name, string value);
    void OnListValues(string name, string value, string[] items);
    void OnIndexedValue(int code, string name, int length);
    void OnRowValue(int code, string message);
    void OnLargeCount(long offset, int length);
    void OnKeyValue(string name, string value);
    void OnRecordFields(string name, string type, string value);
    void OnBinaryPayload(byte[] data, string name, string type, string description, bool[] flags);
    void OnTextMessage(string text);
    void OnCountReceived(int value);
    void OnWarning(string text);
    /// <summary>
    /// Unlike the four-argument chunk members, this adds a trailing bool. Implementers cannot infer
    /// it from offset and length, since the type does not relate them to any total.
    /// </summary>
    void OnBlockReceived(int index, long offset, int length, byte[] data, bool last);
    void OnNamedNumber(string name, int code);
}
/// <summary>
/// Eleven members. OnStart and OnStop are the only parameterless ones, and most others take a
/// single string.
/// </summary>
internal interface IConnectionEvents {
    void HandleFlagsChanged(string name, bool[] flags);
    void OnInfo(string text);
    void OnError(string text);
    void OnCodeReceived(int code, string message);
    void OnRequestComplete(string name, string type, string value);
    void OnOpen(string text);
    void OnClose(string text);
    void OnStart();
    void OnStop();
    void OnData(string text);
    void OnTimeout(string text);
}
/// <summary>
/// Three members. OnBatchReceived takes (string, string[]), while the similarly named
/// IConnectionLogSink.NotifyBatchReceived has an extra string before the array.
/// </summary>
internal interface IConnectionNotifier {
    void OnRecordUpdated(int code, string message);
    void OnBatchReceived(string name, string[] items);
    void OnStatusChanged(string text);
}
/// <summary>
/// Four members. HandleStatus has the same signature as in IConnectionStateSink and
/// IConnectionPayloadSink, so one method can satisfy all three on a shared implementer.
/// </summary>
internal interface IConnectionErrorSink {
    void HandleStatus(int code, string message);
    void HandleData(byte[] data, string name, string type, string description, bool[] flags);
    void HandleWarning(string text);
    void HandleCompletion(string text);
}
/// <summary>
/// Five members. Initialize takes no arguments. The other four appear with identical signatures in
/// IConnectionPayloadSink, which drops Initialize and adds OnPayload.
/// </summary>
internal interface IConnectionStateSink {
    void Initialize();
    void HandleStatus(int code, string message);
    void SendPayload(byte[] data, string name, string type, string description, bool[] flags);
    void OnMessage(string text);
    void OnWarning(string text);
}
/// <summary>
/// Two members: a code with text, and a name/value pair followed by a string array.
/// </summary>
internal interface IConnectionLogSink {
    void NotifyRecordUpdated(int code, string message);
    void NotifyBatchReceived(string name, string value, string[] items);
}
/// <summary>
/// Four members. SendPayload duplicates the identically named member of IConnectionStateSink and
/// IConnectionPayloadSink.
/// </summary>
internal interface IConnectionTimeoutSink {
    void HandleNotice(int code, string message);
    void SendPayload(byte[] data, string name, string type, string description, bool[] flags);
    void LogMessage(string text);
    void ReportError(string text);
}
/// <summary>
/// Five members. OnPayload puts the name before the bytes, unlike SendPayload in the same
/// interface.
/// </summary>
internal interface IConnectionPayloadSink {
    void HandleStatus(int code, string message);
    void SendPayload(byte[] data, string name, string type, string description, bool[] flags);
    void OnMessage(string text);
    void OnWarning(string text);
    void OnPayload(string name, byte[] data);
}
/// <summary>
/// A single-member interface. Unlike a delegate, it cannot be satisfied by a lambda, so callers
/// need a class or struct that implements it.
/// </summary>
internal interface IConnectionCloseSink {
    void OnMessage(int code, string message);
}
/// <summary>
/// Five members. The first takes (string, int, string) and the next two (int, string).
/// </summary>
internal interface ISessionEvents {
    void HandleNotification(string name, int code, string message);
    void OnStatusChanged(int code, string message);
    void OnErrorReported(int code, string message);
    void OnPacketReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnMessageReceived(string text);
}
/// <summary>
/// Ten members. SubmitQuery has nine parameters ending with an int array, and Reset takes none.
/// </summary>
internal interface ISessionBatchSink {
    void HandleStatus(int code, string message);
    void HandleError(string name, int code, string message);
    void HandleNotice(int code, string message);
    void HandleWarning(int code, string message);
    void SubmitQuery(string name, string type, string value, string description, int code, int offset, int length, string text, int[] values);
    void ReadRecord(string name, int offset, int length, string text);
    /// <summary>
    /// Here offset and length come after the data array, the reverse of the (index, offset, length,
    /// data) order used elsewhere. Relayed chunks must be reordered deliberately.
    /// </summary>
    void WriteBlock(int index, byte[] data, int offset, int length, string name, string type, int code);
    void Reset();
    void ApplyOptions(byte[] data, string name, string type, string description, bool[] flags);
    void Log(string text);
}
/// <summary>
/// Nine members with the same layouts, in order, as IHeartbeatSink. OnWarning, OnInfo and OnData
/// also share names and signatures with it.
/// </summary>
internal interface ISessionStatusSink {
    void OnProgress(string name, int code, string message);
    void OnTimeout(int value);
    void OnWarning(int code, string message);
    void OnInfo(string text);
    void OnResult(int code, string message);
    void OnData(byte[] data, string name, string type, string description, bool[] flags);
    void OnMessage(string text);
    void OnCounter(int value);
    void OnRangeUpdate(int index, long offset, int length);
}
/// <summary>
/// Fifteen members. Most names and signatures recur in ISessionErrorSink and ISessionLogSink, so a
/// class implementing all three can serve each shared member with one method.
/// </summary>
internal interface ISessionPayloadSink {
    void OnStatus(int code, string message);
    void OnNotification(string name, int code, string message);
    /// <summary>
    /// Six string parameters in a row. Positional mistakes between them are invisible to the
    /// compiler.
    /// </summary>
    void OnHeaders(string name, string type, string value, string description, string source, string target);
    void OnError(int code, string message);
    void OnCode(int value);
    void OnWarning(int code, string message);
    void OnPair(string name, string value);
    void OnFlags(string name, bool[] flags);
    void OnNamedValue(string name, string value);
    void OnRecord(string name, string type, string value, string source, string target, bool flag);
    void OnBinaryData(byte[] data, string name, string type, string description, bool[] flags);
    void OnMessage(string text);
    void OnCount(int value);
    void OnEntry(string name, int code, string message);
    void OnChunk(int index, long offset, int length, byte[] data);
}
/// <summary>
/// Thirteen members. It lacks OnHeaders and OnNamedValue, and ends with OnProgress, which carries
/// index, offset and length but no data, unlike OnChunk in its siblings.
/// </summary>
internal interface ISessionErrorSink {
    void OnStatus(int code, string message);
    void OnNotification(string name, int code, string message);
    void OnError(int code, string message);
    void OnCode(int value);
    void OnWarning(int code, string message);
    void OnPair(string name, string value);
    void OnFlags(string name, bool[] flags);
    void OnRecord(string name, string type, string value, string source, string target, bool flag);
    void OnBinaryData(byte[] data, string name, string type, string description, bool[] flags);
    void OnMessage(string text);
    void OnCount(int value);
    void OnEntry(string name, int code, string message);
    void OnProgress(int index, long offset, int length);
}
/// <summary>
/// Fifteen members. It shares most of ISessionPayloadSink but swaps OnHeaders for the ten-argument
/// OnDetails.
/// </summary>
internal interface ISessionLogSink {
    void OnStatus(int code, string message);
    void OnNotification(string name, int code, string message);
    void OnError(int code, string message);
    void OnCode(int value);
    void OnWarning(int code, string message);
    void OnPair(string name, string value);
    void OnNamedValue(string name, string value);
    /// <summary>
    /// One int followed by nine strings. Forwarding code must keep their order exactly, since any
    /// permutation still compiles.
    /// </summary>
    void OnDetails(int code, string name, string type, string value, string description, string source, string target, string user, string date, string text);
    void OnFlags(string name, bool[] flags);
    void OnRecord(string name, string type, string value, string source, string target, bool flag);
    void OnBinaryData(byte[] data, string name, string type, string description, bool[] flags);
    void OnMessage(string text);
    void OnCount(int value);
    void OnEntry(string name, int code, string message);
    void OnChunk(int index, long offset, int length, byte[] data);
}
/// <summary>
/// Twenty-one members. ISubscriptionEvents has the same layouts in the same order except
/// ReceiveBlob and ReceiveValue, which sit between ReceivePair and ReceiveFlaggedEntry.
/// </summary>
internal interface ISessionChannelSink {
    void ReceiveBytes(byte[] data);
    void ReceiveText(string text);
    void ReceiveIndexedText(int code, string message);
    void ReceiveTextIndexedText(string name, int code, string message);
    void ReceiveNumberedText(int code, string message);
    void ReceiveFlaggedTriple(string name, string type, string value, bool flag);
    void ReceiveName(string text);
    void ReceiveNamedIndex(int code, string message);
    void ReceiveNameList(string name, string[] items);
    void ReceiveNamePair(string name, string value);
    void ReceiveLabel(string text);
    void ReceiveTitle(string text);
    void ReceiveCaption(string text);
    void ReceiveFlagList(string name, bool[] flags);
    void ReceiveRecord(string name, string type, string value, string source, string target, bool flag);
    void ReceivePair(string name, string value);
    void ReceiveBlob(byte[] data, string name, string type, string description, bool[] flags);
    void ReceiveValue(string text);
    void ReceiveFlaggedEntry(string name, string type, string value, bool flag);
    void ReceiveKeyValue(string name, string value);
    void ReceiveEntry(string name, int code, string message);
}
/// <summary>
/// Fourteen members. Six take a single int, and OnReset takes none.
/// </summary>
internal interface ISessionCloseSink {
    void OnCodeReceived(int value);
    void OnErrorReported(int code, string message);
    void OnMessageLogged(string name, int code, string message);
    void OnDataReceived(byte[] data);
    void OnWarningRaised(int code, string message);
    void OnProgressChanged(int value);
    void OnStateChanged(int value);
    void OnInfoRaised(int code, string message);
    void OnReset();
    void OnRecordsFetched(byte[] data, string name, string type, string description, bool[] flags);
    void OnNameChanged(string text);
    void OnBufferFlushed(byte[] data);
    void OnCountChanged(int value);
    void OnTimeoutElapsed(int value);
}
/// <summary>
/// Thirteen members. The layouts follow ISessionErrorSink in order, except the last, which adds a
/// byte array.
/// </summary>
internal interface ISessionRetrySink {
    void OnStatusMessage(int code, string message);
    void OnNamedValue(string name, int code, string message);
    void OnCodeMessage(int code, string message);
    void OnCodeReceived(int value);
    void OnProgressMessage(int code, string message);
    void OnPairReceived(string name, string value);
    void OnFlagsReceived(string name, bool[] flags);
    void OnRecordReceived(string name, string type, string value, string source, string target, bool flag);
    void OnBlockReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnTextReceived(string text);
    void OnCountReceived(int value);
    void OnNamedCountReceived(string name, int code, string message);
    void OnChunkReceived(int index, long offset, int length, byte[] data);
}
/// <summary>
/// Nine members, two of which return bool. A caller must check RestoreTo's result, since the void
/// members give no feedback.
/// </summary>
internal interface IAuthTokenSource {
    void SetDirectWrite(bool enabled);
    /// <summary>
    /// Takes an array with an offset and count rather than a whole array. The type does not
    /// guarantee that offset + count stays within buffer.Length.
    /// </summary>
    void Write(byte[] buffer, int offset, int count);
    void WriteByte(int value);
    void Flush();
    void Close();
    void MarkRestorePoint(string name);
    bool RestoreTo(string name);
    void RewindToMark();
    bool IsSeekable();
}
/// <summary>
/// Eleven void members. SetDirectWrite and Flush share names and signatures with IAuthTokenSource,
/// so a class implementing both uses one method for each unless it implements them explicitly.
/// </summary>
internal interface IAuthCredentialSink {
    void SetCompressionLevel(int level);
    void SetZip64(bool enabled);
    void PutEntry(ArchiveEntry entry);
    void CloseEntry();
    void SetDirectWrite(bool enabled);
    void WriteBlock(byte[] buffer, int offset, int count);
    void Write(int value);
    void FinishArchive();
    void Flush();
    void SetComment(string comment);
    /// <summary>
    /// The only long parameter in this interface, so values beyond the int range can be passed.
    /// </summary>
    void SetOffset(long offset);
}
/// <summary>
/// Maps object to object. Value-type arguments are boxed, results need a cast back, and invoking a
/// null delegate instance throws NullReferenceException.
/// </summary>
internal delegate object ObjectTransform(object value);
/// <summary>
/// Twelve members. OnTransferProgress uses int offset and length, while OnChunkReceived uses a long
/// offset plus a trailing bool.
/// </summary>
internal interface IMessageRouter {
    void OnConnectionOpened(string name, int code, string message);
    void OnRetryAttempt(int value);
    void OnMessageReceived(int code, string message);
    void OnTransferProgress(string name, int offset, int length, bool flag);
    /// <summary>
    /// Nine parameters with int offset and length between strings, followed by one more string.
    /// </summary>
    void OnRecordUpdated(int code, string name, string type, string value, string source, string target, int offset, int length, string text);
    void OnWarning(int code, string message);
    void OnStatusChanged(string name, string value);
    void OnErrorReported(int code, string message);
    void OnPayloadReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnTopicChanged(string text);
    void OnQueueDepthChanged(int value);
    void OnChunkReceived(int index, long offset, int length, byte[] data, bool last);
}
/// <summary>
/// Eight members. NotifyIdAndText, NotifyIdText and NotifyIdTextAlt all take (int, string), so they
/// differ only by which member is invoked.
/// </summary>
internal interface IMessageBusEvents {
    void NotifyIdAndText(int code, string message);
    void NotifyTextAttribute(string name, int code, string message);
    void NotifyBinaryFlag(byte[] data, bool flag);
    void NotifyIdText(int code, string message);
    void NotifyIdTextAlt(int code, string message);
    void NotifyCompleted();
    void NotifyRecordFull(byte[] data, string name, string type, string description, bool[] flags);
    void NotifyNameOnly(string text);
}
/// <summary>
/// Fifteen members covering messages, headers, lists, flags, records, documents, blobs and chunks.
/// </summary>
internal interface IMessageDispatchSink {
    void OnMessage(int code, string message);
    void OnError(string name, int code, string message);
    void OnWarning(int code, string message);
    void OnStateChanged(int value);
    void OnRowRead(int code, string message);
    void OnHeaderReceived(string name, string value);
    void OnListValueReceived(string name, string[] items);
    void OnFlagsReceived(string name, bool[] flags);
    /// <summary>
    /// names and values are separate arrays. The signature does not require equal lengths, so an
    /// implementer indexing both in step must handle a mismatch itself.
    /// </summary>
    void OnRecordReceived(string name, string type, string[] names, string[] values);
    void OnDocumentReceived(string name, string type, string value, string source, string target, bool flag);
    void OnBinaryDataReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnInfo(string text);
    void OnCodeReceived(int value);
    void OnNotificationReceived(string name, int code, string message);
    void OnChunkReceived(int index, long offset, int length, byte[] data);
}
/// <summary>
/// Fourteen members. Five take a single string, and OnPayloadWithFlags uses the common
/// five-argument blob layout.
/// </summary>
internal interface IMessagePublishSink {
    void OnBytesReceived(byte[] data);
    void OnIntTextMessage(int code, string message);
    void OnTripleFieldMessage(string name, int code, string message);
    void OnStatusUpdate(int code, string message);
    void OnTextReceived(string text);
    void OnErrorReport(int code, string message);
    void OnNamedValue(string name, string value);
    void OnCommandReceived(string text);
    void OnFlagsUpdate(string name, bool[] flags);
    void OnFullRecordReceived(string name, string type, string value, string source, string target, bool flag);
    void OnPayloadWithFlags(byte[] data, string name, string type, string description, bool[] flags);
    void OnKeyReceived(string text);
    void OnWarningReceived(string text);
    void OnCounterMessage(string name, int code, string message);
}
/// <summary>
/// Eight members. OnStringAttribute, OnIntStringAttribute and OnIntStringEvent share the (string,
/// int, string) signature.
/// </summary>
internal interface IMessageSubscriptionSink {
    void OnStringAttribute(string name, int code, string message);
    void OnBoolArrayAttribute(string name, int code, bool[] flags);
    void OnBinaryFlag(string name, byte[] data, bool flag);
    void OnIntStringAttribute(string name, int code, string message);
    void OnIntStringEvent(string name, int code, string message);
    void OnNameOnly(string text);
    /// <summary>
    /// The name comes before the data here, and the three strings and flags follow it. This differs
    /// from the byte-array-first blob members in neighbouring interfaces.
    /// </summary>
    void OnFullRecord(string name, byte[] data, string type, string value, string description, bool[] flags);
    void OnPairUpdate(string name, string value);
}
/// <summary>
/// Twelve members. OnRecordUpdated and OnRecordInserted have identical signatures, and
/// OnDataReceived puts an int length before the data array rather than after it.
/// </summary>
internal interface IMessageAckSink {
    void OnInfo(int code, string message);
    void OnWarning(string name, int code, string message);
    void OnError(int code, string message);
    void OnDebug(int code, string message);
    void OnDataReceived(int code, string name, int length, string type, string value, byte[] data);
    void OnRecordUpdated(int code, string name, int length, string value);
    void OnRecordInserted(int code, string name, int length, string value);
    void OnRecordFlagged(int code, string name, int length, string value, bool[] flags);
    void OnPrompt(int code, string message);
    void OnAlert(int code, string message);
    void OnBinaryReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnClosed(string text);
}
/// <summary>
/// Fourteen void members. ISubscriptionSink has the same layouts in the same order except
/// SendPayload and SetTopic.
/// </summary>
internal interface IMessageQueueEvents {
    void SetStatusMessage(int code, string message);
    void SetErrorMessage(int code, string message);
    /// <summary>
    /// Takes int. IEventBatchSink.SetTimeout takes long, so a class implementing both needs two
    /// overloads.
    /// </summary>
    void SetTimeout(int timeout);
    void SetUserName(string user);
    void SetCredentials(string name, string type, string value, string description);
    void NotifyProgress(int code, string message);
    void SetHeader(string name, string value);
    void SetOption(string name, string value, bool flag);
    void ConfigureEndpoint(string name, string type, string value, string source, string target, bool flag);
    void SendPayload(byte[] data, string name, string type, string description, bool[] flags);
    void SetTopic(string text);
    void SetRetryCount(int value);
    void SetQueuePath(string name, int code, string message);
    void WriteChunk(int index, long offset, int length, byte[] data);
}
/// <summary>
/// Ten members with the same layouts, in order, as ISchemaValidationSink.
/// </summary>
internal interface IMessageRetrySink {
    void OnWarning(string name, int code, string message);
    void OnStatusChanged(int value);
    void OnRecordInserted(int code, string message);
    void OnFieldUpdated(string name, string value);
    void OnRowCount(int code, string name, int length);
    void OnMessage(int code, string message);
    void OnBinaryData(byte[] data, string name, string type, string description, bool[] flags);
    void OnClosed(string text);
    void OnProgress(int value);
    void OnChunkReceived(int index, long offset, int length, byte[] data, bool last);
}
/// <summary>
/// Three members. OnRowDetail carries seven parameters, ending with an int position after four
/// strings.
/// </summary>
internal interface IEventLogWriter {
    void OnLog(int code, string message);
    void OnData(byte[] data);
    void OnRowDetail(int code, string name, int length, string type, string value, string description, int position);
}
/// <summary>
/// Ten members. OnStart and OnEnd take no arguments, and OnLength takes a long.
/// </summary>
internal interface IEventStreamSink {
    void OnSegment(string name, int code, string message);
    void OnStart();
    void OnValue(int code, string message);
    void OnPair(string name, string value);
    void OnIndexed(int code, string message);
    void OnNamed(string name, string value);
    void OnBlock(byte[] data, string name, string type, string description, bool[] flags);
    void OnText(string text);
    void OnEnd();
    void OnLength(long length);
}
/// <summary>
/// Twelve members with the same parameter lists, in the same order, as the public IPublicEventSink.
/// Each call can be relayed across the assembly boundary unchanged.
/// </summary>
internal interface IEventDispatchSink {
    void OnInterchangeStart(string name, string type, int code, string value);
    void OnInterchangeEnd(string name, string type, string value);
    void OnBatchComplete();
    void OnGroupStart(string name, string type, int code, string value);
    void OnSegmentError(int code, string message);
    void OnTransactionStart(string name, string value);
    void OnGroupEnd(string name, string type, string value, string description);
    void OnTransactionEnd(string name, string type, string value);
    void OnSegmentStart(string name, string type, string value);
    void OnLoopStart(string text);
    void OnSegmentEnd(string name, string type, string value, string description);
    /// <summary>
    /// Eight parameters: an int, a string, an int length, four strings and an int position.
    /// Same-typed neighbours make positional swaps easy to miss.
    /// </summary>
    void OnElementRead(int code, string name, int length, string type, string value, string description, string text, int position);
}
/// <summary>
/// Public mirror of IEventDispatchSink. It is part of the assembly's outward surface, so adding or
/// changing a member breaks external implementers.
/// </summary>
public interface IPublicEventSink {
    void OnInterchangeBegin(string name, string type, int code, string value);
    void OnInterchangeClose(string name, string type, string value);
    void OnBatchDone();
    void OnGroupBegin(string name, string type, int code, string value);
    void OnSegmentFault(int code, string message);
    void OnTransactionBegin(string name, string value);
    void OnGroupClose(string name, string type, string value, string description);
    void OnTransactionClose(string name, string type, string value);
    void OnSegmentBegin(string name, string type, string value);
    void OnLoopBegin(string text);
    void OnSegmentClose(string name, string type, string value, string description);
    void OnElementParsed(int code, string name, int length, string type, string value, string description, string text, int position);
}
/// <summary>
/// Nine void members. Reset and Disconnect take no arguments, and SetTimeout takes a long.
/// </summary>
internal interface IEventBatchSink {
    void SendMessage(string name, int code, string message);
    void Reset();
    void SetOption(int code, string message);
    void SetHeader(string name, string value);
    void SetErrorMessage(int code, string message);
    void SendRequest(byte[] data, string name, string type, string description, bool[] flags);
    void OpenSession(string text);
    void Disconnect();
    void SetTimeout(long timeout);
}
/// <summary>
/// Public, eight members. OnFlagsUpdated is the only one pairing two strings with a flag array.
/// </summary>
public interface IPublicEventNotifier {
    void OnStatusChanged(string name, string value);
    void OnNotificationReceived(string name, string value);
    void OnFlagsUpdated(string name, string value, bool[] flags);
    void OnErrorReported(int code, string message);
    void OnTopicPublished(string name, string type, string value);
    void OnMessageReceived(string name, string value);
    void OnPayloadReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnDisconnected(string text);
}
/// <summary>
/// Twelve members. OnErrorText and OnErrorCode split text and numeric reports into separate calls.
/// </summary>
internal interface IEventPayloadSink {
    void OnWriteMessage(int code, string message);
    void OnReadMessage(int code, string message);
    void OnStatusCode(int value);
    void OnAlertMessage(int code, string message);
    void OnCertificateInfo(string name, string value);
    void OnHandshakeDetails(string name, string type, string value, string description);
    void OnHostResolved(string name, string value);
    void OnTokenReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnErrorText(string text);
    void OnErrorCode(int value);
    void OnPeerInfo(string name, int code, string message);
    void OnDataChunk(int index, long offset, int length, byte[] data);
}
/// <summary>
/// Five members. NotifyRecordUpdate ends its four strings with an int.
/// </summary>
internal interface IEventRouteSink {
    void NotifyStatus(int code, string message);
    void NotifyBinaryPayload(byte[] data, string name, string type, string description, bool[] flags);
    void NotifyMessage(string text);
    void NotifyRecordUpdate(string name, string type, string value, string description, int code);
    void NotifyWarning(string text);
}
/// <summary>
/// A single getter returning long, so totals above 2,147,483,647 can be reported without overflow.
/// </summary>
internal interface ISequenceNumberSource {
    long GetTotalRead();
}
/// <summary>
/// Matches ISessionStatusSink's layouts in order, and several members also share its names.
/// Relaying between the two needs no argument changes.
/// </summary>
internal interface IHeartbeatSink {
    void OnError(string name, int code, string message);
    void OnProgress(int value);
    void OnWarning(int code, string message);
    void OnInfo(string text);
    void OnStatus(int code, string message);
    void OnData(byte[] data, string name, string type, string description, bool[] flags);
    void OnStart(string text);
    void OnRowsAffected(int value);
    void OnBytesTransferred(int index, long offset, int length);
}
/// <summary>
/// Five members. NotifyArrays passes a string array and a flag array separately, with nothing in
/// the signature pairing their lengths.
/// </summary>
internal interface IDiagnosticsSink {
    void NotifyStatus(int code, string message);
    void NotifyPair(string name, string value);
    void NotifyQuad(string name, string type, string value, string description);
    void NotifyTriple(string name, string type, string value);
    void NotifyArrays(string name, string[] items, string value, bool[] flags);
}
/// <summary>
/// Public mirror of IStreamTransferLog, with identical parameter lists in identical order and only
/// built-in types.
/// </summary>
public interface IPublicDiagnosticsEvents {
    void NotifyError(int code, string message);
    void NotifyFileInfo(string name, int code, string message);
    void NotifyTransferState(string name, string path, bool flag, long size, string value);
    void NotifyWarning(int code, string message);
    void NotifyMessage(int code, string name, string message);
    void NotifyDetailedEvent(int code, string name, string type, string value);
    void NotifyNameList(string[] items);
    void NotifyRecordUpdate(string name, string type, string value, string[] items, bool flag);
    void NotifyBinaryData(byte[] data, string name, string type, bool[] flags);
    void NotifyStatusText(string text);
    void NotifyResultCode(int code, string name, string message);
    void NotifyFullRecord(int index, string name, string path, long offset, int length, byte[] data, bool[] flags);
}
/// <summary>
/// Public, twelve members, mostly single strings or pairs. OnRecord and OnDetailsReceived share the
/// (string, string, string, bool) layout.
/// </summary>
public interface IPublicTraceSink {
    void OnBytes(byte[] data);
    void OnText(string text);
    void OnRecord(string name, string type, string value, bool flag);
    void OnLine(string text);
    void OnIndexed(int code, string message);
    void OnArray(string name, string[] items);
    void OnHeader(string text);
    void OnFooter(string text);
    void OnSignal(string text);
    void OnPairing(string name, string value);
    void OnDetailsReceived(string name, string type, string value, bool flag);
    void OnReply(string name, string value);
}
/// <summary>
/// Six members. OnProgress takes an int, a string and an int length.
/// </summary>
internal interface IMetricsSink {
    void OnNotify(int code, string message);
    void OnData(byte[] data);
    void OnRecord(byte[] data, string name, string type, string description, bool[] flags);
    void OnWarning(string text);
    void OnInfo(string text);
    void OnProgress(int code, string name, int length);
}
/// <summary>
/// Public, eight members, with the same layouts in the same order as IAuditSink.
/// </summary>
public interface IPublicMetricsEvents {
    void OnNotice(string text);
    void OnInfo(string text);
    void OnCode(int code, string message);
    void OnPair(string name, string value);
    void OnBlob(byte[] data, string name, string type, string description, bool[] flags);
    void OnCancel(string text);
    void OnEvent(string name, string value);
    void OnEnd(string text);
}
/// <summary>
/// Internal counterpart of IPublicMetricsEvents: eight members whose parameter lists match it
/// position for position.
/// </summary>
internal interface IAuditSink {
    void OnStatement(string text);
    void OnCatalog(string text);
    void OnMessage(int code, string message);
    void OnNameValue(string name, string value);
    void OnBinaryData(byte[] data, string name, string type, string description, bool[] flags);
    void OnNotice(string text);
    void OnAttributeSet(string name, string value);
    void OnDebug(string text);
}
/// <summary>
/// Four members: a code/message response, the five-argument blob layout, and two text-only notices.
/// </summary>
internal interface IAuditLogWriter {
    void HandleResponse(int code, string message);
    void HandleDataBatch(byte[] data, string name, string type, string description, bool[] flags);
    void OnError(string text);
    void OnWarning(string text);
}
/// <summary>
/// Public, fifteen members, several with very long parameter lists mixing strings, ints and
/// parallel arrays. Every change here breaks outside implementers.
/// </summary>
public interface IPublicSchemaSink {
    void OnDataBlock(string name, string type, string value, int count, int[] sizes, bool[] flags, int[] values, string[] items);
    /// <summary>
    /// Ten parameters containing two bool arrays and two string arrays. Same-typed arrays in
    /// adjacent slots can be swapped without a compile error.
    /// </summary>
    void OnRecordUpdate(string name, string type, string value, string description, string source, bool[] flags, string[] names, bool[] options, int[] sizes, string[] items);
    void OnStatusChanged(string name, string value, int code);
    void OnWarning(string name, int code, string message);
    void OnFlagsReceived(string name, int code, bool[] flags);
    void OnMessage(string name, int code, string message);
    /// <summary>
    /// Twelve parameters including an int port and a user string in the middle. Callers must match
    /// the exact order.
    /// </summary>
    void OnSessionOpened(string name, string type, string value, string description, string source, string target, string host, int port, string user, string[] items, string text, int code);
    void OnTransferProgress(string name, int code, string type, string value, string source, string target, long size, string text, bool[] flags);
    void OnError(string name, int code, string message);
    /// <summary>
    /// data and length are passed separately, and the signature does not require length to equal
    /// data.Length.
    /// </summary>
    void OnBinaryChunk(string name, int code, byte[] data, int length, string text);
    void OnClosed(string text);
    void OnFileReceived(string name, byte[] data, string type, string value, string description, bool[] flags);
    void OnAttributeSet(string name, string value);
    void OnListReceived(string name, int code, string[] items, string type, string value, string description, string text);
    void OnPayloadReceived(string name, int code, string type, string value, string source, string target, long size, byte[] data);
}
/// <summary>
/// Ten members mirroring IMessageRetrySink's layouts in order, including the trailing bool on the
/// chunk member.
/// </summary>
internal interface ISchemaValidationSink {
    void OnRecordUpdated(string name, int code, string message);
    void OnRetryCountChanged(int value);
    void OnErrorReceived(int code, string message);
    void OnKeyValueChanged(string name, string value);
    void OnRowChanged(int code, string name, int length);
    void OnMessageReceived(int code, string message);
    void OnBinaryDataReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnStatusTextReceived(string text);
    void OnCodeReceived(int value);
    void OnPacketReceived(int index, long offset, int length, byte[] data, bool last);
}
/// <summary>
/// Public, nine members. WriteRecord takes eleven parameters, and SendBuffer passes an explicit
/// length next to its array.
/// </summary>
public interface IPublicRouteSink {
    void SetSessionKey(string name, int code);
    void WriteRecord(string name, string type, string value, string description, string source, string target, int port, string user, string[] items, string text, int code);
    void WriteRow(int code, string name, string type, string value, string description, long size, string text, bool[] flags);
    void SetStatus(int code, string message);
    void SendBuffer(int code, byte[] data, int length, string text);
    void SendPacket(byte[] data, string name, string type, string description, bool[] flags);
    void Log2(string text);
    void SendList(int code, string[] items, string name, string type, string value, string description);
    void WriteBlob(int code, string name, string type, string value, string description, long size, byte[] data);
}
/// <summary>
/// Four members taking a code with text, a name/value pair, or a name with a string array.
/// </summary>
internal interface IRouteTableSink {
    void ReservedSettingHook(int code, string message);
    void RemovePartnerEntry(string name, string value);
    void ReservedListHook(string name, string[] items);
    void MapProfileSetting(string name, string value);
}
/// <summary>
/// Ten members. IPublicRouteNotifier has the same layouts in the same order plus an extra
/// OnFlagsUpdated after its fifth member.
/// </summary>
internal interface IRouteEventSink {
    void OnItemChanged(int code, string message);
    void OnItemAdded(int code, string message);
    void OnItemRemoved(int value);
    void OnItemUpdated(int code, string message);
    void OnNameChanged(string name, string value);
    void OnRecordReceived(string name, string type, string value, string source, string target, bool flag);
    void OnFileReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnMessage(string text);
    void OnStatus(int value);
    void OnDataReceived(int index, long offset, int length, byte[] data);
}
/// <summary>
/// Eight members. The layouts follow IHeartbeatSink in order, except that this interface has no
/// single-string member between OnWarning and OnProgress.
/// </summary>
internal interface IRouteStatusSink {
    void OnMessageReceived(string name, int code, string message);
    void OnCodeReceived(int value);
    void OnWarning(int code, string message);
    void OnProgress(int code, string message);
    void OnPacketReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnHeaderReceived(string text);
    void OnStateChanged(int value);
    void OnBytesTransferred(int index, long offset, int length);
}
/// <summary>
/// Public, eleven members, all using built-in types. It ends with a four-argument chunk member
/// carrying a long offset.
/// </summary>
public interface IPublicRouteNotifier {
    void OnErrorReceived(int code, string message);
    void OnWarningReceived(int code, string message);
    void OnProgressChanged(int value);
    void OnInfoReceived(int code, string message);
    void OnRecordUpdated(string name, string value);
    void OnFlagsUpdated(string name, bool[] flags);
    void OnDocumentRetrieved(string name, string type, string value, string source, string target, bool flag);
    void OnBinaryDataReceived(byte[] data, string name, string type, string description, bool[] flags);
    void OnStatusReceived(string text);
    void OnCodeReceived(int value);
    void OnPacketReceived(int index, long offset, int length, byte[] data);
}
/// <summary>
/// Nineteen members whose layouts follow ISessionChannelSink in order, without that interface's
/// blob and single-value members.
/// </summary>
internal interface ISubscriptionEvents {
    void OnBytes(byte[] data);
    void OnText(string text);
    void OnStatus(int code, string message);
    void OnNotification(string name, int code, string message);
    void OnError(int code, string message);
    void OnFlaggedTriple(string name, string type, string value, bool flag);
    void OnName(string text);
    void OnIndexed(int code, string message);
    void OnList(string name, string[] items);
    void OnPair(string name, string value);
    void OnLabel(string text);
    void OnTitle(string text);
    void OnCaption(string text);
    void OnFlags(string name, bool[] flags);
    void OnRecord(string name, string type, string value, string source, string target, bool flag);
    void OnNamedValue(string name, string value);
    void OnFlaggedEntry(string name, string type, string value, bool flag);
    void OnKeyValue(string name, string value);
    void OnEntry(string name, int code, string message);
}
/// <summary>
/// Twelve members matching IMessageQueueEvents in order, apart from the payload and topic members
/// that interface adds.
/// </summary>
internal interface ISubscriptionSink {
    void OnStatus(int code, string message);
    void OnError(int code, string message);
    void OnTimeout(int value);
    void OnUserName(string text);
    void OnCredentials(string name, string type, string value, string description);
    void OnProgress(int code, string message);
    void OnHeader(string name, string value);
    void OnOption(string name, string value, bool flag);
    void OnEndpoint(string name, string type, string value, string source, string target, bool flag);
    void OnRetryCount(int value);
    void OnQueuePath(string name, int code, string message);
    void OnChunk(int index, long offset, int length, byte[] data);
}
} // namespace QuadeRix
