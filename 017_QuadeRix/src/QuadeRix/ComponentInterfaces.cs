/*
 * Declares the internal contracts, interfaces plus two delegates, that the program's components
 * use to pass events, byte ranges, settings, BigIntegerValue getters and request data to one
 * another; no member has a body, so all behaviour sits in the implementing classes. Many event
 * interfaces reuse a few parameter shapes, such as (int, string), (string, int, string), (string,
 * string), (string, bool[]) and (int, long, int, byte[]). A class implementing several of them can
 * forward calls without reordering arguments and, where name and signature coincide, satisfy two
 * interfaces with one method. Some interfaces are built from others, for example IFileAccessor
 * hands out IFileInfoReader, IDirectoryWriter and IPathListReader objects. Interfaces cannot fix a
 * call order, so any order an implementation depends on has to be checked inside that
 * implementation.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Web;

namespace QuadeRix
{
	/// <summary>
	/// Callback set built from the recurring shapes: id plus property name, data source plus int
	/// plus log file, data source plus URI, data source plus bool array, and a six-argument form
	/// ending in a bool. OnChunkReceived keeps the offset as long and the count as int, so an
	/// offset such as 3,000,000,000, past int.MaxValue (2,147,483,647), still fits, while one
	/// chunk's length cannot exceed int range.
	/// </summary>
	internal interface IRecordWriter3
	{
		void OnStatusChanged(int intConnectionId, string strPropertyName);
		void OnErrorRaised(string strDataSource, int intVerbosity, string strLogFile);
		void OnDataReceived(int intConnectionId, string strPropertyName);
		void OnCookieReceived(string strDataSource, string strUri);
		/// <summary>
		/// The bool array is passed as a reference, so any element the implementer writes is
		/// visible to the caller after the call returns; the signature fixes no length, so both
		/// sides must agree on how many flags it holds.
		/// </summary>
		void OnFlagsChanged(string strDataSource, bool[] blnOutputArray);
		void OnAuthenticationRequired(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal);
		void OnConnectionLost(string strDataSource, int intLogPriority, string strLogMessage);
		/// <summary>
		/// All six parameters are strings, so swapping two of them still compiles; passing them as
		/// named arguments makes a misordered call visible at the call site.
		/// </summary>
		void OnTransferProgress(string strDataSource, string strConnectionString, string strAction, string strConfirmActionObject, string strConfirmActionText, string strHideCategories);
		void OnMessage(string strDataSource, string strUri);
		void OnRetry(int intConnectionId);
		/// <summary>
		/// Nothing in the signature ties intBytesToRead to bBytes.Length, so an implementer reading
		/// from bBytes has to bound the read by both values, for example reading at most
		/// Math.Min(intBytesToRead, bBytes.Length) bytes.
		/// </summary>
		void OnChunkReceived(int intConnectionId, long lngOffset, int intBytesToRead, byte[] bBytes);
		void OnTimeout(int intConnectionId);
		void OnHeaderReceived(int intConnectionId, string strPropertyName);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Reader-side set with the same recurring shapes under other names; OnDataBlock uses the same
	/// (int, long, int, byte[]) order as IRecordWriter3.OnChunkReceived, so a class implementing
	/// both can hand the arguments straight across.
	/// </summary>
	internal interface IRecordReader2
	{
		void OnProgress(int intConnectionId, string strPropertyName);
		/// <summary>
		/// Same signature as IRowCounter.OnMessage, so a class implementing both interfaces serves
		/// both with one public method unless it uses explicit interface implementation to tell
		/// them apart.
		/// </summary>
		void OnMessage(string strDataSource, int intVerbosity, string strLogFile);
		void OnWarning(int intConnectionId, string strPropertyName);
		void OnNotice(string strDataSource, string strUri);
		void OnFlagsReceived(string strDataSource, bool[] blnOutputArray);
		void OnComplete(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal);
		/// <summary>
		/// Error, abort and close events carry nothing but the connection id, so an implementer
		/// that needs more context has to look it up by that id.
		/// </summary>
		void OnError(int intConnectionId);
		void OnFileReceived(string strDataSource, int intLogPriority, string strLogMessage);
		void OnAbort(int intConnectionId);
		void OnDataBlock(int intConnectionId, long lngOffset, int intBytesTosend, byte[] bTBytes);
		void OnClosed(int intConnectionId);
		void OnSessionOpened(int intConnectionId, string strPropertyName);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Two raise methods keyed by connection id; RaiseDatagram packs eleven positional arguments,
	/// among them a byte array, a bool and a trailing int status, into a single call.
	/// </summary>
	internal interface IChunkHeader
	{
		void RaiseMessage(int intConnectionId, string strDataSource);
		/// <summary>
		/// Several adjacent parameters share the type string, so swapping strURLBase,
		/// strURLAccessPoint and strRequestPath compiles silently; bData and strContent are
		/// separate arguments and nothing in the types says which one wins when both are set.
		/// </summary>
		void RaiseDatagram(int intConnectionId, string strOperationType, int intCustomOptions, string strURLBase, string strURLAccessPoint, string strRequestPath, string strContent, bool blnAccumulateData, byte[] bData, string strError, int intStatusCode);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Callback set with parameterless OnStart and OnEnd members; the types do not force them to
	/// bracket the other calls, so that ordering has to be kept by the caller or checked by the
	/// implementer.
	/// </summary>
	internal interface IBatchSink
	{
		void OnTextCodeText(string strDataSource, int intVerbosity, string strLogFile);
		void OnCodeText(int intConnectionId, string strPropertyName);
		void OnCodeData(int intConnectionId, string strPropertyName);
		void OnStart();
		void OnCodeInfo(int intConnectionId, string strPropertyName);
		void OnCodeDetail(int intConnectionId, string strPropertyName);
		/// <summary>
		/// Eight of the ten parameters are strings and one int sits in the middle, so only a
		/// misplaced intValidityPeriod is caught by the compiler.
		/// </summary>
		void OnMessageFull(string strDataSource, string strConnectionString, string strIdentity, string strSignature, int intValidityPeriod, string strValidityPeriodFormat, string strConnection, string strCertificate, string strSecret, string strSecretType);
		void OnPresenceDetail(string strDataSource, string strInid, string strSitekey, int intAction, string strPageURL);
		void OnFlags(string strDataSource, string strColumns, bool[] blnOutputArray);
		void OnMessageBase(string strDataSource, string strService, string strServiceURL, string strFolder, bool[] blnOutputArray);
		void OnEnd();
		void OnCode(int intConnectionId);
		/// <summary>
		/// lOrderByColumns and blnSummarize are arrays passed by reference, and llimit is a long,
		/// so limits above int.MaxValue can be expressed.
		/// </summary>
		void OnFullEvent(int intConnectionId, string lrowRule, string lColumn, string lFrom, string lWhereClause, string[] lOrderByColumns, string lUser_Defined_View, long llimit, bool[] blnSummarize);
		/// <summary>
		/// Shares its first three parameters with OnFullEvent, but llimit is the fourth argument
		/// here and the eighth there, so code adapted from one call to the other must move it.
		/// </summary>
		void OnBinaryEvent(int intConnectionId, string lrowRule, string lColumn, long llimit, int lMetadataScanMode, byte[] bMetadataProperties, bool[] blnSummarize);
		void OnCodeDataFlag(int intConnectionId, string lrowRule, string lColumn, bool lUser_Defined_View);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Its single member has the common (int, string) shape, so an adapter around any of the larger
	/// sinks can implement it by forwarding one call.
	/// </summary>
	internal interface IStatusNotifier
	{
		void OnStatus(int intConnectionId, string strPropertyName);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// OnStatusChanged has exactly the signature of IRecordWriter3.OnStatusChanged, so a class
	/// implementing both satisfies both with one public method.
	/// </summary>
	internal interface ICursorHandler
	{
		void OnStatusChanged(int intConnectionId, string strPropertyName);
		void OnLineReceived(string strDataSource, int intVerbosity, string strLogFile);
		void OnProgress(int intConnectionId, string strPropertyName);
		void OnError(int intConnectionId, string strPropertyName);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Start and end events carry only the id; RaiseBlock keeps the (int, long, int, byte[]) order
	/// used by IRecordWriter3.OnChunkReceived.
	/// </summary>
	internal interface IBlobWriter
	{
		void RaiseStatusText(int intConnectionId, string strDataSource);
		void RaiseEnd(int intConnectionId);
		void RaiseBlock(int intConnectionId, long lngOffset, int intBytesToRead, byte[] bBytes);
		void RaiseStart(int intConnectionId);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Notify-named version of the recurring event shapes; NotifyDataReceived takes offset, count
	/// and bytes in the same order as IRecordReader2.OnDataBlock.
	/// </summary>
	internal interface IRowWriter3
	{
		void NotifyStatusChanged(int intConnectionId, string strPropertyName);
		void NotifyRequestAdded(string strDataSource, int intVerbosity, string strLogFile);
		void NotifyErrorReported(int intConnectionId, string strPropertyName);
		void NotifyProgressText(string strDataSource, string strUri);
		void NotifyFlagsChanged(string strDataSource, bool[] blnOutputArray);
		void NotifyRecordUpdated(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal);
		void NotifyMessageReceived(string strDataSource, int intLogPriority, string strLogMessage);
		void NotifyClosed(int intConnectionId);
		void NotifyDataReceived(int intConnectionId, long lngOffset, int intBytesTosend, byte[] bTBytes);
		void NotifyCancelled(int intConnectionId);
		void NotifyWarning(int intConnectionId, string strPropertyName);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// GetValue returns object, so an int passed to SetValue arrives boxed and reading it back
	/// needs a cast such as (int)GetValue(); IObjectHolder declares the same four members, so one
	/// class can implement both with a single set of methods.
	/// </summary>
	internal interface IValueHolder
	{
		void SetValue(object value);
		object GetValue();
		string GetName();
		int GetIndex();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Mixes byte-array-only events (RaiseData, RaiseChunk), id-only events and the parameterless
	/// RaiseComplete, so an implementer cannot rely on every call carrying a connection id.
	/// </summary>
	internal interface IStreamReceiver
	{
		void RaiseCode(int intConnectionId);
		void RaiseCodeText(int intConnectionId, string strPropertyName);
		void RaiseNamedValue(string strDataSource, int intVerbosity, string strLogFile);
		void RaiseData(byte[] bLogData);
		void RaiseIdText(int intConnectionId, string strPropertyName);
		void RaiseStatus(int intConnectionId);
		void RaiseCount(int intConnectionId);
		void RaiseStatusText(int intConnectionId, string strPropertyName);
		void RaiseComplete();
		void RaiseChunk(byte[] bErrData);
		void RaiseSize(int intConnectionId);
		void RaiseTimeout(int intConnectionId);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Relay-named version of the common shapes; RelayLongValue keeps the (int, long, int) order
	/// without a byte array, the same shape as IRowCounter.OnTransfer and ILogWriter.OnTransfer.
	/// </summary>
	internal interface IFieldWriter3
	{
		void RelayPair(int intConnectionId, string strDataSource);
		void RelayTriple(string strDataSource, int intVerbosity, string strLogFile);
		void RelayIdValue(int intConnectionId, string strPropertyName);
		void RelayStringPair(string strDataSource, string strUri);
		void RelayFlagArray(string strDataSource, bool[] blnOutputArray);
		void RelayFullRequest(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal);
		void RelayOrderedTriple(string strDataSource, int intLogPriority, string strLogMessage);
		void RelayCount(int intConnectionId);
		void RelayLongValue(int intConnectionId, long lngOffset, int intBytesToWrite);
		void RelayIndex(int intConnectionId);
		void RelayIndexedValue(int intConnectionId, string strPropertyName);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Its six members match ISegmentWriter's six shape for shape and in the same order: (int,
	/// string), (string, int, string), (byte[], bool), (int, string), (int, string) and a
	/// parameterless finish, so one can be adapted to the other member by member.
	/// </summary>
	internal interface IHeaderParser
	{
		void NotifyStarted(int intConnectionId, string pPropertyName);
		void NotifyRecordChanged(string pDataSource, int pLogVerbosity, string pLogPath);
		void NotifyDataReceived(byte[] bErrData, bool blnError);
		void NotifyMessage(int intConnectionId, string pDataSource);
		void NotifyWarning(int intConnectionId, string pPropertyName);
		void NotifyFinished();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// AddPacket takes length as a separate int, which may differ from data.Length; an implementer
	/// copying from data has to bound the copy by both.
	/// </summary>
	internal interface IPacketBuffer
	{
		void AddPacket(int id, int kind, byte[] data, int length, string text);
		void SetStatus(int id, string text);
		void Clear();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// The overloads differ in argument count, two versus four, so Send(3, "x") binds to the first
	/// and Send(3, "n", "t", 7) to the second; the int comes first in both, with a second int last
	/// in the longer one.
	/// </summary>
	internal interface IMessageSender
	{
		// Methods
		void Send(int code, string text);
		void Send(int id, string name, string text, int code);
	}
}
namespace QuadeRix
{
	internal interface IErrorReporter
	{
		/// <summary>
		/// source is typed object, so any value, including a boxed number or null, compiles here;
		/// implementers must handle whatever they receive.
		/// </summary>
		void ReportError(object source, string text, string name, string detail, string location);
		void ReportWarning(string location, string text);
		void ReportCode(int code, string text);
		void ReportMessage(string text);
		void ReportDetail(int id, int code, string text, string name);
	}
}
namespace QuadeRix
{
	internal interface IBinaryEncoder
	{
		void WriteText(string text);
		void WriteField(int id, string text);
		/// <summary>
		/// Nine consecutive int parameters, value1 to value9, sit between the text and the byte
		/// array, so a shifted argument still compiles; named arguments keep the call readable.
		/// </summary>
		void WriteRecord(string name, int code, string text, int value1, int value2, int value3, int value4, int value5, int value6, int value7, int value8, int value9, byte[] data);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// OnProgressRange takes start and end as plain ints with no check in the types that start is
	/// not greater than end.
	/// </summary>
	internal interface IProgressListener
	{
		void OnProgress(int id, string text);
		void OnProgressDetail(int id, string text, int value);
		void OnProgressRange(int start, int end, string text);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Exposes connection settings as Get/Set method pairs rather than C# properties, so they
	/// cannot be used with property syntax or object initializers; a few setters break the Set
	/// prefix (ReplaceSocket, TrySetReceiveBufferSize, TrySetSendBufferSize, RequestReconnect).
	/// </summary>
	internal interface IDataReaderWriter
	{
		/// <summary>
		/// Returns object, so callers need a cast to whatever socket type the implementer keeps,
		/// and a wrong direct cast throws InvalidCastException at run time instead of failing
		/// compilation.
		/// </summary>
		object GetSocket();
		void ReplaceSocket(object value);
		string GetLocalHost();
		void SetLocalHost(string value);
		int GetLocalPort();
		void SetLocalPort(int value);
		string GetRemoteHost();
		void SetRemoteHost(string value);
		int GetRemotePort();
		void SetRemotePort(int value);
		bool IsSocketConnected();
		bool GetCloseOnError();
		void SetCloseOnError(bool value);
		bool GetBlocking();
		void SetBlocking(bool value);
		/// <summary>
		/// The timeout is a long while the linger and keep-alive times below are ints, so values
		/// read from one cannot be passed to the others without a conversion.
		/// </summary>
		long GetExpectedTimeout();
		void SetExpectedTimeout(long value);
		bool IsActive();
		void SetActive(bool value);
		bool GetStatusFlag();
		void SetStatusFlag(bool value);
		bool GetUseIPv6();
		void SetUseIPv6(bool value);
		bool GetSecureFlag();
		void SetSecureFlag(bool value);
		int GetReceiveLimit();
		void SetReceiveLimit(int value);
		bool GetKeepOpen();
		void SetKeepOpen(bool value);
		bool GetLingerEnabled();
		void SetLingerEnabled(bool value);
		int GetLingerTime();
		void SetLingerTime(int value);
		bool GetOutOfBandInline();
		void SetOutOfBandInline(bool value);
		bool GetNoDelay();
		void SetNoDelay(bool value);
		bool GetKeepAlive();
		/// <summary>
		/// SetKeepAlive further down takes the same bool; both must be implemented, and
		/// GetKeepAlive is the one getter for either of them.
		/// </summary>
		void SetKeepAlive2(bool value);
		int GetKeepAliveTime();
		void SetKeepAliveTime(int value);
		int GetKeepAliveInterval();
		void SetKeepAliveInterval(int value);
		int GetReceiveBufferSize();
		void TrySetReceiveBufferSize(int value);
		int GetSendBufferSize();
		void TrySetSendBufferSize(int value);
		byte[] GetPendingData();
		void SetPendingData(byte[] value);
		/// <summary>
		/// Position is an int here, while ILengthReader.GetPosition returns long; a class
		/// implementing both needs explicit interface implementation for at least one, since C#
		/// cannot overload on return type alone.
		/// </summary>
		int GetPosition();
		void SetPosition(int value);
		bool IsReconnectRequested();
		void RequestReconnect(bool value);
		void SetKeepAlive(bool value);
		bool IsStopRequested();
		void SetStopRequested(bool value);
		bool GetRetainFlag();
		void SetRetainFlag(bool value);
		bool HasConnected();
		void SetConnected(bool value);
		void ProcessAll();
		void SetReceiveEnabled(bool value);
		void ConnectCore(bool value, bool value2);
		void SendUrgentData(byte[] value);
		/// <summary>Whether received data is already waiting on the socket.</summary>
		bool HasPendingData();
		/// <summary>
		/// SendWithCheck takes a buffer with index and count; SendRaw adds a fourth int after them,
		/// so calls moved from one to the other need that extra argument.
		/// </summary>
		void SendWithCheck(byte[] value, int index, int count);
		void SendRaw(byte[] value, int index, int count, int offset);
		int GetSavedArgument();
		void Send(byte[] value);
		void Cancel();
		/// <summary>
		/// AttachHandler and GetHandler form a pair over IBinaryStream, so a handler set through
		/// one is read back through the other.
		/// </summary>
		void AttachHandler(IBinaryStream value);
		IBinaryStream GetHandler();
		void OnStart();
		/// <summary>
		/// OnErrorSet, OnDisconnected and OnError all take a ConnectionException, while OnClose and
		/// OnStart take nothing, so close and start handlers get no error object.
		/// </summary>
		void OnErrorSet(ConnectionException value);
		void OnDisconnected(ConnectionException value);
		void OnDataReceived(byte[] value, bool value2);
		void OnError(ConnectionException value);
		void OnClose();
		void OnPacket(int value, byte[] value2);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Parallels IBufferStream member for member in the same order: range read returning int,
	/// five-argument send, resend of a byte array, failure callback, idle or closed callback, bool
	/// reset and a parameterless tick; the failure argument is a ConnectionException here and a
	/// ProtocolException there.
	/// </summary>
	internal interface IBufferProcessor
	{
		// Methods
		int ReadChunk(byte[] b, int begin, int len);
		/// <summary>
		/// Besides offset and length this send takes two further ints, bookmark and count, all
		/// positional, so their order at the call site matters.
		/// </summary>
		void SendWithBookmark(byte[] buffer, int offset, int length, int bookmark, int count);
		void ResendSaved(byte[] data);
		void OnFailure(ConnectionException error);
		void OnIdle();
		void ResetTransfer(bool flag);
		void Tick();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Same shape as IByteSink: Update feeds a byte range, one getter returns a byte array and
	/// another a long, so one class can implement both with its Update shared and two pairs of
	/// getters.
	/// </summary>
	internal interface IByteSource
	{
		// Methods
		void Update(byte[] b, int begin, int len);
		byte[] GetChecksumBytes();
		long GetChecksumValue();
	}
}
namespace QuadeRix
{
	internal interface IChunkWriter3
	{
		/// <summary>
		/// iMax is the last argument after the kind string; WriteHeader takes the row count before
		/// the column text.
		/// </summary>
		void WriteChunk(byte[] bData, string sKind, int iMax);
		void WriteHeader(int intRows, string strCols);
		void Complete();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Mostly id-first events; NotifyCompare adds a bool array passed by reference, and
	/// NotifyControlResult carries both a string value and a byte array value.
	/// </summary>
	internal interface IEventDispatcher
	{
		void NotifyBindResult(int intConnectionId, string strPropertyName);
		void NotifySearchEntry(string lDataSource, int lVerbosity, string lLogFile);
		void NotifyModify(int intConnectionId, string strPropertyName);
		void NotifyAdd(int intConnectionId, string strPropertyName);
		void NotifyDelete(int intConnectionId, string strSchemaName, int intOptions, string strSchemaFolder);
		void NotifyRename(int intConnectionId, string strTableName, int intValueIndex, string strValue);
		void NotifyCompare(int intConnectionId, string strTableName, int intValueIndex, string strValue, bool[] blnOutputArray);
		void NotifyExtended(int intConnectionId, string strTableName);
		void NotifyAbandon(int intConnectionId, string strSchemaName);
		/// <summary>
		/// Two int-indexed column arguments sit among four strings; only indexColumn and the byte
		/// array differ in type from their neighbours.
		/// </summary>
		void NotifyControlResult(int intConnectionId, string lException, int indexColumn, string lstrColumn, string strValue, byte[] bValue);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// OnHeaderReceived, OnFlagsChanged and OnAuthenticationRequired have the same names and
	/// signatures as in IRecordWriter3, so a class implementing both serves each with one method;
	/// OnMessage here takes one string and there two, so such a class ends up with two overloads.
	/// </summary>
	internal interface IQueryWriter2
	{
		void OnHeaderReceived(int intConnectionId, string strPropertyName);
		void OnLogMessage(string strDataSource, int intVerbosity, string strLogFile);
		void OnProgress(int intConnectionId, string strPropertyName);
		void OnWarning(int intConnectionId, string strPropertyName);
		void OnInfo(string strDataSource, string strUri);
		void OnFlagsChanged(string strDataSource, bool[] blnOutputArray);
		void OnAuthenticationRequired(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal);
		void OnStatusUpdate(string strDataSource, int intLogPriority, string strLogMessage);
		/// <summary>
		/// Receives raw bytes with no offset or length, so the whole array is the payload as far as
		/// the signature shows.
		/// </summary>
		void OnDataReceived(byte[] bLogData);
		void OnMessage(string strDataSource);
		void OnClosed(string strDataSource);
		void OnSessionEnded(string strDataSource);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// NotifyDetail mixes an index int and a trailing bool with two strings, so its argument order
	/// matters.
	/// </summary>
	internal interface IRangeHandler
	{
		// Methods
		void NotifyRecord(int intConnectionId, string strPropertyName);
		void NotifyDetail(int intConnectionId, string lSchema, int intIndex, string lSchemaPath, bool blnTypeName);
	}
}
namespace QuadeRix
{
	internal interface IRangeNotifier
	{
		void NotifyRange(int intConnectionId, string strPropertyName);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Also the base of IRemoteReader, so a remote reader implementation must supply these six
	/// members too.
	/// </summary>
	internal interface IRowCounter
	{
		void OnMessage(string strDataSource, int intVerbosity, string strLogFile);
		void OnPair(int intConnectionId, string strPropertyName);
		void OnValue(int intConnectionId, string strPropertyName);
		void OnCount(int intConnectionId);
		/// <summary>
		/// Same (int, long, int) shape as ILogWriter.OnTransfer and IFieldWriter3.RelayLongValue,
		/// with no byte array.
		/// </summary>
		void OnTransfer(int intConnectionId, long lngOffset, int intBytesToWrite);
		void OnCode(int intConnectionId);
	}
}
namespace QuadeRix
{
	internal interface IStatementSink
	{
		void ForwardTextEvent(int intConnectionId, string strPropertyName);
		/// <summary>
		/// minValue, maxValue and stepValue are three adjacent ints, so the compiler cannot catch
		/// them being swapped, and nothing in the types keeps minValue at or below maxValue.
		/// </summary>
		void ForwardRecordEvent(int intConnectionId, string tableName, string columnName, int minValue, int maxValue, int stepValue, string whereClause, bool generateQuery);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Also the base of IRemoteSession; the timeouts in OnFetchEvent and OnHeaderEvent are long,
	/// while OnProgress pairs a long offset with an int count.
	/// </summary>
	internal interface IMetadataWriter
	{
		// Methods
		void OnMessageEvent(string lDataSource, int lVerbosity, string lLogFile);
		void OnTextChanged(string strDataSource, string strOAuthSettingsLocation);
		void OnMailboxEvent(string strDataSource, string strAccessToken, string strAccessTokenSecret);
		void OnDeliveryEvent(string lDataSource, string lAuthToken, string AuthMethod);
		void OnFetchEvent(string strDataSource, string strUser, string strPassword, string strSecurityToken, string strSForce, long lngTimeout);
		/// <summary>
		/// Takes nine arguments, eight strings around a single long, so named arguments are the
		/// practical way to keep them straight; the batch size and the error-continuation flag are
		/// strings, not numbers or bools.
		/// </summary>
		void OnHeaderEvent(string strDataSource, long lngTimeout, string strBulkLoadPath, string strBatchId, string strBatchSize, string strConcurrencyMode, string strContinueOnError, string strAssignmentRules, string strApiType);
		void OnItemNamed(int intConnectionId, string strPropertyName);
		void OnIndexChanged(int intConnectionId);
		void OnProgress(int intConnectionId, long lngOffset, int intBytesToWrite, string strExportLocation);
		void OnCountChanged(int intConnectionId);
		void OnItemChanged(int intConnectionId, string strPropertyName);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Column events over the recurring shapes; OnColumnData uses the (int, long, int, byte[])
	/// order shared with IRecordWriter3.OnChunkReceived.
	/// </summary>
	internal interface IColumnWriter
	{
		// Methods
		void OnColumnStatus(int lConnectionID, string lPropertyName);
		void OnLogConfigured(string lDataSource, int intVerbosity, string lLogFile);
		void OnColumnValue(int intConnectionId, string strPropertyName);
		void OnColumnCount(int intConnectionId);
		void OnColumnQuery(int intConnectionId, string strPropertyName);
		void OnColumnPair(string strDataSource, string strUri);
		void OnColumnFlags(string strDataSource, bool[] blnOutputArray);
		void OnColumnSource(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal);
		void OnColumnClosed(int intConnectionId);
		void OnColumnLog(string lDataSource, int lLogLevel, string lLogMessage);
		void OnColumnData(int intConnectionId, long lngOffset, int intBytesToRead, byte[] bBytes);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// The overloads are (int, string) and (int, int, string), so WriteIndex(1, "s") selects the
	/// first and WriteIndex(1, 2, "s") the second.
	/// </summary>
	internal interface IIndexWriter3
	{
		void WriteIndex(int intConnectionId, string strDataSource);
		void WriteIndex(int intConnectionId, int Concurrency, string strDataSource);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Inherits IClientSession's members; OnPairsReceived takes two string arrays, and nothing in
	/// the signature ties their lengths together.
	/// </summary>
	internal interface ICommandSink2 : IClientSession
	{
		void OnPairsReceived(string strConnectionString, string strAction, string[] strValues, string[] strColumns);
		void OnListReceived(string strDataSource, string[] strColumns);
		void OnStatusChanged(int intConnectionId, string strPropertyName);
		void OnDataReceived(string strDataSource, int intVerbosity, string strLogFile);
		void OnErrorReceived(int intConnectionId, string strPropertyName);
		void OnCodeReceived(int intConnectionId);
		void OnHeaderReceived(int intConnectionId, string strPropertyName);
		void OnMessageReceived(string strDataSource, string strUri);
		void OnFlagsReceived(string strDataSource, bool[] blnOutputArray);
		void OnFullDataReceived(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal);
		void OnRecordReceived(string strDataSource, int intLogPriority, string strLogMessage);
		void OnCountReceived(int intConnectionId);
		void OnBlockReceived(int intConnectionId, long lngOffset, int intBytesToWrite, byte[] bBytes);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// OnWrite adds a trailing bool to the (int, long, int, byte[]) shape, so it does not match
	/// IConnectionWriter.OnWrite and a class implementing both gets two overloads.
	/// </summary>
	internal interface ITransactionSink
	{
		void OnLogConfigured(string strDataSource, int intVerbosity, string strLogFile);
		void OnSettingsConfigured(string strDataSource, int intDepth, int intStackSize, bool blnLocalizeReturnedDateTimes);
		/// <summary>
		/// strNumRows is a string, not an int, so any numeric parsing falls to the implementer.
		/// </summary>
		void OnGenerate(int intConnectionId, string strGenerator, string strSchemaName, string strColumnName, string strFilter, string strNumRows, int intKeyPrecision, int intNumericPrecision, string strText);
		void OnStatus(int intConnectionId, string strPropertyName);
		void OnPair(string strDataSource, string strPropertyName);
		void OnValue(int intConnectionId, string strPropertyName);
		void OnBegin(int intConnectionId);
		void OnWrite(int intConnectionId, long lngOffset, int intBytesToWrite, byte[] bBytes, bool asynchWritingAllowed);
		void OnEnd(int intConnectionId);
		void OnProperty(int intConnectionId, string strPropertyName);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// OnPairUpdated and OnPairChanged both take (string, string); they are separate members, and
	/// each must be implemented.
	/// </summary>
	internal interface IResultWriter
	{
		void OnEntrySet(int intConnectionId, string strPropertyName);
		void OnRecordWritten(string lDataSource, int lVerbosity, string lLogFile);
		void OnEntryChanged(int intConnectionId, string strPropertyName);
		void OnPairUpdated(string strDataSource, string strUri);
		void OnFlagsUpdated(string strDataSource, bool[] blnOutputArray);
		void OnProfileSaved(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal);
		void OnStatusPosted(string lDataSource, int lLogPriority, string lLogMessage);
		void OnCodeReported(int intConnectionId);
		void OnProgressReported(int intConnectionId, long lngOffset, int intBytesToWrite, byte[] bBytes);
		void OnIndexSelected(int intConnectionId);
		void OnSlotUpdated(int intConnectionId, string strPropertyName);
		void OnPairChanged(string strDataSource, string strUri);
		/// <summary>
		/// After the id, all nine arguments are strings, including throwErrors, so flag-like values
		/// arrive as text.
		/// </summary>
		void OnBatchCompleted(int intConnectionId, string strOperationType, string strOperationPath, string strRequestParams, string strRequestProperties, string requestBody, string restVersion, string returnHeaders, string returnRaw, string throwErrors);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Every member starts with a data source string; NotifyFlagsChanged passes a bool array by
	/// reference, and NotifyBlobStored a byte array plus a bool.
	/// </summary>
	internal interface IParameterWriter
	{
		void NotifyItemSet(string strDataSource, int intFormat, string strTypeName);
		void NotifyFlagsChanged(string strDataSource, int intVerbosity, bool[] blnOutputArray);
		void NotifyBlobStored(string strDataSource, byte[] inputResponse, bool blnBuildFlatModel);
		void NotifyValueChanged(string strDataSource, int intSchemaFormat, string strKeyword);
		void NotifyNameChanged(string lDataSource, int lSafeMode, string lResource);
		void NotifyClosed(string strDataSource);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Same (byte[], int, int) shape as IByteWriter.WriteQuietly, IWriteBuffer.WriteBytes and
	/// IStreamSession.WriteData, so adapters between them can forward the arguments unchanged.
	/// </summary>
	internal interface IBlockWriter2
	{
		// Methods
		void Write(byte[] b, int begin, int len);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// OnWrite here is (int, long, int, byte[]) with no extra bool, unlike
	/// ITransactionSink.OnWrite.
	/// </summary>
	internal interface IConnectionWriter
	{
		void OnOpen(string strDataSource);
		void OnFieldDefined(string strDataSource, string strFieldName, string strFieldType, string strDisplayType);
		void OnFieldEncoding(string strDataSource, string strFieldName, bool blnElementEncoding);
		void OnStatus(int intConnectionId, string strPropertyName);
		void OnValue(int intConnectionId, string strPropertyName);
		void OnBegin(int intConnectionId);
		void OnProperty(int intConnectionId, string strPropertyName);
		void OnKey(string strDataSource, string strPublicKey);
		void OnSource(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal);
		void OnEnd(int intConnectionId);
		void OnLog(string lDataSource, int lLogLevel, string lLogMessage);
		void OnWrite(int intConnectionId, long lngOffset, int intBytesToWrite, byte[] bBytes);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Also a base interface of IRemoteWriter, so remote writer implementations supply these
	/// members as well.
	/// </summary>
	internal interface ILogWriter
	{
		// Methods
		void OnSendStatus(string lDataSource, int lVerbosity, string lLogFile);
		void OnHeaderReceived(int intConnectionId, string strPropertyName);
		void OnLineReceived(int intConnectionId, string strPropertyName);
		void OnProgress(int intConnectionId);
		void OnTransfer(int intConnectionId, long lngOffset, int intBytesToWrite);
		void OnResponseCode(int intConnectionId);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Nineteen notification members; five take a single data source string and NotifyPairData and
	/// NotifyPair share the (string, string) shape, so the member name is what tells otherwise
	/// identical calls apart.
	/// </summary>
	internal interface IDocumentWriter2
	{
		void NotifyIndexedText(int intConnectionId, string strPropertyName);
		void NotifyTripleData(string strDataSource, int intVerbosity, string strLogFile);
		void NotifyIndexedPair(int intConnectionId, string strPropertyName);
		void NotifyPairData(string strDataSource, string strUri);
		void NotifyFlagArray(string strDataSource, bool[] blnOutputArray);
		void NotifyDetailedChange(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal);
		void NotifyProgress(string strDataSource, int intLogPriority, string strLogMessage);
		void NotifyRawData(byte[] bLogData);
		void NotifyText(string strDataSource);
		void NotifyQuadData(string strDataSource, string strUsername, string strPassword, bool blnOverwrite);
		void NotifyNameChange(string strDataSource);
		void NotifyIndexedValue(int intConnectionId, string strPropertyName);
		/// <summary>
		/// The string array is passed by reference and may be of any length, including zero.
		/// </summary>
		void NotifyArrayData(string strDataSource, string[] strValues);
		void NotifyRemoval(string strDataSource);
		void NotifyLabelChange(string strDataSource);
		void NotifyMessage(string strDataSource);
		void NotifyPair(string strDataSource, string strUri);
		void NotifyCompletion(string strDataSource, string strPath, string strSql, bool blnOverwrite);
		void NotifyStatus(string strDataSource, string strTable);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// NotifyDataChanged takes the content as a byte array with no separate length, so the array's
	/// own length bounds the data.
	/// </summary>
	internal interface IAttributeWriter
	{
		void NotifyItemRemoved(int intConnectionId);
		void NotifyTextChanged(int intConnectionId, string strPropertyName);
		void NotifyDataChanged(int intConnectionId, string lschemaName, byte[] lcontent);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Another set over the recurring shapes; NotifyFullChange and NotifyTextChanged both lead with
	/// a data source and a table path.
	/// </summary>
	internal interface IValueWriter2
	{
		// Methods
		void NotifyFullChange(string strDataSource, string tableFullPath, string columnName, string dataFilePath);
		void NotifyTextChanged(string strDataSource, string tableFullPath);
		void NotifyItemChanged(int intConnectionId, string strPropertyName);
		void NotifyRecordChanged(string lDataSource, int lVerbosity, string lLogFile);
		void NotifyValueChanged(int intConnectionId, string strPropertyName);
		void NotifyPairChanged(string strDataSource, string strUri);
		void NotifyFlagsChanged(string strDataSource, bool[] blnOutputArray);
		void NotifyEventCreated(string strDataSource, string strService, string strServiceURL, string strFolder, string strResourceName, bool blnOriginal);
		void NotifyLinkChanged(string lDataSource, int lLogLevel, string lLogMessage);
		void NotifyCountChanged(int intConnectionId);
		void NotifyDataChanged(int intConnectionId, long lngOffset, int intBytesToWrite, byte[] BBytes);
		void NotifyStatusChanged(int intConnectionId);
		void NotifyNameChanged(int intConnectionId, string strPropertyName);
	}
}
namespace QuadeRix
{
	internal interface ILengthWriter
	{
		void OnValue(int intConnectionId, string strPropertyName);
		void OnComplete(int intConnectionId);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// NotifySubmit's blnOutputArray is an int array, unlike the bool arrays of the same name
	/// elsewhere, so an array from those interfaces cannot be passed here.
	/// </summary>
	internal interface IRecordBuilder2
	{
		// Methods
		void NotifyMessage(string lDataSource, int lVerbosity, string lLogFile);
		void NotifyStatus(int intConnectionId, string strPropertyName);
		void NotifyError(int intConnectionId, string strPropertyName);
		void NotifyClosed();
		void NotifyConnect(int intConnectionId, string strPropertyName);
		void NotifySubmit(string strDataSource, string strUsername, string strPassword, string strCloudUrl, int intApiType, int intSampleType, int intSampleSeed, string strSampleRowCount, int[] blnOutputArray);
		void NotifyDelivery(string strDataSource, int intVerbosity, int intLogInitialJSONGet, string strLogFile);
		/// <summary>
		/// The file chunk arrives with separate length and start ints plus name, folder and a
		/// trailing int, so the byte array alone does not say which slice is meant.
		/// </summary>
		void NotifyData(int intConnectionId, byte[] filechunk, int filelength, int chunkstart, string filename, string folder, int push);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Three members, each on one of the recurring shapes.
	/// </summary>
	internal interface INodeWriter
	{
		void OnClientError(string lDataSource, int lVerbosity, string lLogFile);
		void OnStatusChanged(int intConnectionId, string strPropertyName);
		void OnDataReceived(int intConnectionId, string strPropertyName);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// OnProgress has the same (long, int, int, bool[]) shape as IExtendedWriter.ReportProgress.
	/// </summary>
	internal interface IStreamFlusher
	{
		// Methods
		void OnResult(int intConnectionId, string strPropertyName);
		void OnSignatureInfo(string strDataSource, bool asyncUtilize);
		void OnLog(string strDataSource);
		void OnProgress(long offset, int start, int length, bool[] partial);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// IOffsetWriter2, IOffsetReader, ISizeWriter and ILongReader share one shape, SetSource(int,
	/// string) then a (long, int) range call, so callers are expected to use SetSource and the
	/// range method on the same object.
	/// </summary>
	internal interface IOffsetWriter2
	{
		// Methods
		void SetSource(int intConnectionId, string strDataSource);
		void WriteRange(long lngOffset, int intBytesToRead);
	}
}
namespace QuadeRix
{
	internal interface IOffsetReader
	{
		// Methods
		void SetSource(int intConnectionId, string pDataSource);
		void ReadRange(long lngOffset, int intBytesToRead);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// WriteByte takes an int rather than a byte, so a value outside 0 to 255 still compiles;
	/// WriteBytes takes a buffer plus a single count.
	/// </summary>
	internal interface IStreamControl
	{
		void FinishEncode(bool thispartical);
		void Flush();
		void WriteByte(int num);
		void WriteBytes(byte[] buff, int num);
	}
}
namespace QuadeRix
{
	internal interface ISizeWriter
	{
		// Methods
		void SetSource(int intConnectionId, string pDataSource);
		void WriteRange(long lngOffset, int intBytesToWrite);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Single long argument, the same width as the timeouts elsewhere in this file.
	/// </summary>
	internal interface ILongWriter
	{
		// Methods
		void UpdateProgress(long lngTimeout);
	}
}
namespace QuadeRix
{
	internal interface ILongReader
	{
		// Methods
		void SetSource(int intConnectionId, string strDataSource);
		void ReadRange(long lngOffset, int intBytesToWrite);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// ReadDecoded takes a buffer and a start index but no count, so the array's length is the only
	/// bound.
	/// </summary>
	internal interface IByteCounter
	{
		int GetZero();
		int ReadByte();
		int ReadDecoded(byte[] b, int begin);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Both members take a TextBuffer2, one for read progress and one for write progress.
	/// </summary>
	internal interface IKeyedWriter
	{
		void OnReadProgress(TextBuffer2 buffer);
		void OnWriteProgress(TextBuffer2 buffer);
	}
}
namespace QuadeRix
{
	internal interface IBaseWriter2
	{
		void SetKeyParameters(string name, int size, string value);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Same shape as IIndexedWriter's SetItem and RemoveItem, (int, string) and (int), under
	/// different names.
	/// </summary>
	internal interface IIntWriter
	{
		void SetProcessorInput(int index, string value);
		void ClearProcessorInput(int index);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Mixes get/set pairs whose names do not always match, such as GetPosition2 with SetPosition
	/// over a long, and int range bounds with separate start and end members.
	/// </summary>
	internal interface IStreamPosition
	{
		int GetLogLevel();
		void LogIfAboveLevel(string message, int level);
		long GetPosition2();
		void SetPosition(long position);
		int GetRangeStart();
		void SetRangeStart(int start);
		int GetRangeEnd();
		void SetRangeEnd(int end);
		// Methods
		void UpdateProgress(long position, int start, int end, int current, int total, bool[] flags);
		void ReportPercent(int current, int total, bool[] flags);
		/// <summary>
		/// current is a long while total is an int, so the running count can exceed int range while
		/// the total cannot.
		/// </summary>
		void ReportBytes(long current, int total, bool[] flags);

		bool GetReadFromProgressEvent();
		bool GetWriteToProgressEvent();
		void SetIsResolved(bool value);
		bool GetIsResolved();
		bool GetIsInitialized();
		void SetIsInitialized(bool value);
		void WriteText(string text);
		string GetText();
		void AppendText(string text);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Implementers also supply SetKeyParameters from IBaseWriter2; ReportProgress shares its shape
	/// with IStreamFlusher.OnProgress.
	/// </summary>
	internal interface IExtendedWriter : IBaseWriter2
	{
		void OnResult(int id, string value);
		void WriteLogMessage(string value);
		void ReportProgress(long offset, int start, int length, bool[] IPartial);
	}
}
namespace QuadeRix
{
	internal interface IPermissionChecker
	{
		// Methods
		bool HasQueuedTemplate(FileWrapper file, string prop);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// ImportGenerated and ImportCertificate take the same nine-parameter list in the same order,
	/// and OpenStore, CloseStore, SetHandle, GetHandle, HasPrivateKey and GetKeyContainerName also
	/// appear with the same signatures in IFileSessionWriter.
	/// </summary>
	internal interface IFileSession
	{
		void ImportGenerated(string pPackageName, int pType, int pAccess, CertificateRecord pFixedDimensions, ConnectionSettings14 pCatalog, ElementList pOperations, string pSType, int pOptions, string pLibrarypath);
		void ExportCertificates(CertificateStore store);
		void RemoveCertificate(string name);
		/// <summary>
		/// The two Lookup overloads differ only in the second argument's type; a literal null
		/// matches both byte[] and string, so Lookup(name, null) is a compile-time ambiguity unless
		/// the caller casts, for example (string)null.
		/// </summary>
		ConnectionSettings14 Lookup(string name, byte[] data);
		ConnectionSettings14 Lookup(string name, string value);
		void ExportToFile(string fileName, string password);
		CertificateRecord[] FindCertificates(string filter);
		/// <summary>
		/// nint is a native-sized integer, 32 bits in a 32-bit process and 64 in a 64-bit one, so
		/// storing the handle in an int can truncate it in a 64-bit process.
		/// </summary>
		nint GetHandle();
		int GetPosition();
		string ExportPrivateKeyPem(string lrowName, string lcolName);
		bool HasPrivateKey(string name);
		string GetKeyContainerName(string name);
		AsymmetricKey GetPrivateKey(string name, string password);
		string ExportPublicKeyPem(string name, byte[] data);
		CertificateResult GetPublicKey2(string name, byte[] data);
		void ImportFromFile(string dataSource, string uid, string pword, int pFlag);
		void InstallCertificate(byte[] dataset, string uid, string pword, int pFlag);
		void ImportCertificate(string pPackageName, int pType, int pAccess, CertificateRecord pFixedDimensions, ConnectionSettings14 pCatalog, ElementList pOperations, string pSType, int pOptions, string pLibrarypath);
		void OpenStore(int funcID, byte[] funcParams, string Rs);
		void CloseStore();
		void SetHandle(nint handle);
		string CreateCertificateRequest(byte[] dataset, long pKeepAlive, int pKeepOpen, string pTable);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// OnRecord takes an int followed by nine strings, so only the leading type argument is checked
	/// by the compiler.
	/// </summary>
	internal interface ITextWriter
	{
		// Methods
		void OnPair(string name, string value);
		void OnRecord(int pType, string pClassName, string pPackageName, string pSignature, string pApi, string pSType, string pSource, string pExtension, string pDescription, string pDir);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Same shape as IListHolder, a string array getter plus a bool getter, so one class can
	/// implement both with a shared GetNames.
	/// </summary>
	internal interface IListReader
	{
		// Methods
		string[] GetNames();
		bool GetCertificate();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// A C# interface can extend only interfaces, so ConnectionBase6 is an interface too; its three
	/// members have the (string, string, string[]), (string) and (long, int) shapes also used by
	/// IRemoteReader, IRemoteSession, IRemoteTransfer and IRemoteQuery.
	/// </summary>
	internal interface IRemoteWriter : ConnectionBase6, ILogWriter, IClientSession
	{
		// Methods
		void ForwardListEvent(string value, string cType, string[] cParams);
		void ForwardText(string value);
		void ForwardProgressEvent(long value, int offset);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Combines IMailClient, IRowCounter and IClientSession with three members on the shared remote
	/// shapes.
	/// </summary>
	internal interface IRemoteReader : IMailClient, IRowCounter, IClientSession
	{
		// Methods
		void OnMessageReceived(string value, string cType, string[] cParams);
		void OnAuthenticated(string value);
		void OnTimeout(long value, int offset);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Combines IMailMessages, IMetadataWriter and IClientSession; the extra members take a second
	/// string or an int after the value.
	/// </summary>
	internal interface IRemoteSession : IMailMessages, IMetadataWriter, IClientSession
	{
		// Methods
		void OnAttachmentAdded(string value, string cType, string[] cParams);
		void OnFolderCreated(string value);
		void OnSizeChanged(long value, int offset);
		void OnDateChanged(string value, string password);
		void OnRecipientChanged(string value, string BulkLoadPath, string BatchId);
		void OnQuotaChanged(string value, int Count);
	}
}
namespace QuadeRix
{
	internal interface IRemoteCommands
	{
		void NY(int value, string value2);
		void C(string BaseUrl, string ClientId, string ClientSecret, string RedirectUri, string ResponseType, string OAuthResource, int Verbosity, int AuthMode);
		void uu(string token, string Username, string Password, bool AsApp, string jwtCertectPath, int jwtExpires);
		void Yp(string value, string cType, string[] cParams);
		void s(string authToken, string authSecret, string apiKey, int option, int mode, string clientId, string clientSecret, string batchsize, bool verbose);
		void Md(string value);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// ConnectionBase8 is an interface as well, since it appears in an interface's base list.
	/// </summary>
	internal interface IRemoteTransfer : ConnectionBase8, IRowWriter2, IClientSession
	{
		// Methods
		void ForwardMultipart(string value, string cType, string[] cParams);
		void ForwardDetail(string value);
		void ForwardBytes(long value, int offset);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// ILongSink and ILongListener both take (long, int) under different member names, so one class
	/// can implement both without a clash.
	/// </summary>
	internal interface ILongSink
	{
		void ReportProgress(long value, int offset);
	}
}
namespace QuadeRix
{
	internal interface ILongListener
	{
		void ReportProgressAlt(long value, int offset);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// ConnectionBase7 must be an interface, as it is listed as a base of an interface; OnInfo and
	/// OnData repeat the extra-string shapes of IRemoteSession.
	/// </summary>
	internal interface IRemoteQuery : ConnectionBase7, IBulkWriter, IClientSession
	{
		// Methods
		void OnList(string value, string cType, string[] cParams);
		void OnPath(string value);
		void OnBytes(long value, int offset);
		void OnInfo(string value, string password);
		void OnData(string value, string BulkLoadPath, string BatchId);
		void OnLine(string value, int max);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// By extending ICryptoTransform and IDisposable, implementers must also provide
	/// TransformBlock, TransformFinalBlock, the block-size and capability properties and Dispose,
	/// and an instance can be handed to CryptoStream; GetTag and SetTag add a byte array on top.
	/// </summary>
	internal interface ITransformWrapper : System.Security.Cryptography.ICryptoTransform, System.IDisposable
	{
		// Methods
		byte[] GetTag();
		void SetTag(byte[] tag);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Four write members share the (byte[], int, int) shape and differ only by name, so the member
	/// chosen is the only thing that routes the bytes.
	/// </summary>
	internal interface IBlockSink
	{
		void WriteEncrypted(byte[] buffer, int offset, int count);
		void WriteSignedLayer(byte[] buffer, int offset, int count);
		void WriteCompressedLayer(byte[] buffer, int offset, int count);
		void WritePlainContent(byte[] buffer, int offset, int count);
		void SetPendingText(string text);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Update feeds a byte range; the byte-array and long getters return results without taking
	/// arguments.
	/// </summary>
	internal interface IByteSink
	{
		// Methods
		void Update(byte[] data, int start, int length);
		byte[] GetDigest();
		long GetValue();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// SetItem has the same signature as IKeyWriter.SetItem, so a class implementing both satisfies
	/// both with one method.
	/// </summary>
	internal interface IIndexedWriter
	{
		void SetItem(int index, string value);
		void RemoveItem(int index);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// BeginTag and OnEndTag are separate calls with no link in the types, so nesting has to be
	/// tracked by the implementer.
	/// </summary>
	internal interface IPathWriter
	{
		// Methods
		void AppendText(string lDataSource);
		void CommitValue(string lDataSource);
		void SetError(int lLogLevel, string lMsg);
		void OnEndTag(string lDataSource);
		void BeginTag(string lDataSource);
	}
}
namespace QuadeRix
{
	internal interface IListHolder
	{
		string[] GetNames();
		bool GetStoreName();
	}
}
namespace QuadeRix
{
	internal interface IKeyWriter
	{
		void SetItem(int index, string value);
	}
}
namespace QuadeRix
{
	internal interface IItemHandler
	{
		// Methods
		void ApplyDebugOutput(ScriptContext op);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Extends an interface from another namespace; most members take a leading path string
	/// followed by names or a source and destination pair.
	/// </summary>
	internal interface IFileService : MelmeTro.RSBFileService
	{
		void MoveFile(string path, string source, string destination);
		void DeleteFile(string path, string name);
		void CreateDirectory(string path, string name);
		RequestInfo[] ListFiles(string path, string directory, string pattern);
		bool FileExists(string path, string name);
		string GetFileType(string path, string name);
		string GetContentType(string name);
		void CopyFile(string path, string source, string destination);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Returns a long, while IDataReaderWriter.GetPosition and IFileSession.GetPosition return int;
	/// a class implementing this and either of those must implement at least one explicitly.
	/// </summary>
	internal interface ILengthReader
	{
		long GetPosition();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Through IEntryReader it already inherits IPrivateKey, IEntryBytes and IEntryNamer, so
	/// listing them again changes nothing in C#; an implementer supplies GetEncoded, GetModulus and
	/// GetPublicExponent plus the six getters here and IPrivateKey's members.
	/// </summary>
	internal interface IEntryBuilder : IEntryReader, IPrivateKey, IEntryBytes, IEntryNamer
	{
		BigIntegerValue GetPrivateExponent();
		BigIntegerValue GetPrimeP();
		BigIntegerValue GetPrimeQ();
		BigIntegerValue GetPrimeExponentP();
		BigIntegerValue GetPrimeExponentQ();
		BigIntegerValue GetCrtCoefficient();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Returned by IEntrySource.GetParameters; its GetPrimeP has the same signature as
	/// IEntryBuilder.GetPrimeP, so one class implementing both shares a single method.
	/// </summary>
	internal interface IEntryGroup
	{
		BigIntegerValue GetPrimeP();
		BigIntegerValue GetSubprimeQ();
		BigIntegerValue GetGeneratorG();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Adds one BigIntegerValue getter to the modulus and encoded-bytes getters it inherits.
	/// </summary>
	internal interface IEntryReader : IPrivateKey, IEntryBytes, IEntryNamer
	{
		BigIntegerValue GetPublicExponent();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Mirrors IEntryReader with ICertificate in place of IPrivateKey; since both declare
	/// GetPublicExponent, a class implementing both needs only one such method.
	/// </summary>
	internal interface IEntryAccessor : ICertificate, IEntryBytes, IEntryNamer
	{
		BigIntegerValue GetPublicExponent();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// IEntryUpdater and IEntryLoader both reach the group through IEntrySource and add one
	/// BigIntegerValue getter, differing by ICertificate versus IPrivateKey in their bases.
	/// </summary>
	internal interface IEntryUpdater : IEntrySource, ICertificate, IEntryBytes
	{
		BigIntegerValue GetPublicValue();
	}
}
namespace QuadeRix
{
	internal interface IEntryLoader : IEntrySource, IPrivateKey, IEntryBytes
	{
		BigIntegerValue GetPrivateValue();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Base of IEntryReader, IEntryAccessor and, through them, IEntryBuilder.
	/// </summary>
	internal interface IEntryNamer
	{
		// Methods
		BigIntegerValue GetModulus();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Shared by every IEntry interface that carries encoded bytes, so each such implementer must
	/// produce a byte array.
	/// </summary>
	internal interface IEntryBytes
	{
		// Methods
		byte[] GetEncoded();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Links IEntryUpdater and IEntryLoader to an IEntryGroup.
	/// </summary>
	internal interface IEntrySource
	{
		// Methods
		IEntryGroup GetParameters();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Accepted by IStreamSession.SetLogger; ValidateCredentials takes a byte array, three strings
	/// and a bool array passed by reference.
	/// </summary>
	internal interface IBlobHandler
	{
		void AppendText(string op);
		void ValidateCredentials(byte[] bErrData, string name, string value, string detail, bool[] b);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// The object IStreamSession.StartHandshake takes; its failure callback takes a
	/// ProtocolException, unlike IBufferProcessor's ConnectionException.
	/// </summary>
	internal interface IBufferStream
	{
		// Methods
		int ReceiveData(byte[] b, int begin, int len);
		void SendWithCount(byte[] buffer, int offset, int length, int bookmark, int count);
		void OnSent(byte[] data);
		void OnSocketError(ProtocolException error);
		void OnClosed();
		void CloseHandler(bool flag);
		void ProcessCallbacks();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Four int or string settings come as get/set pairs, the certificate as a pair over
	/// Certificate, and three bool members are read-only.
	/// </summary>
	internal interface IItemProperties
	{
		void SetSslProvider(string Value);
		string GetSslProvider();
		void SetSslCipherStrength(int Value);
		int GetSslCipherStrength();
		void SetSslProtocols(int Value);
		int GetSslProtocols();
		void SetSslSecurityFlags(int Value);
		int GetSslSecurityFlags();
		void OnFlagChanged(bool Value);
		bool IsFlagged();
		bool IsSslClientMode();
		bool UseDefaultCredentials();
		void SetSslCertificate(Certificate Value);
		Certificate GetSslCertificate();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Base of IByteChain, with the same (byte[], int, int) shape as IBlockWriter2.Write.
	/// </summary>
	internal interface IByteWriter
	{
		// Methods
		void WriteQuietly(byte[] b, int begin, int len);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Separate start and end calls for documents and elements; the types do not pair them, so
	/// balancing them is up to the caller.
	/// </summary>
	internal interface IFolderWriter
	{
		void OnStartDocument(string lDataSource);
		void OnEndDocument(string lDataSource);
		void ProcessEntry(string lDataSource, string domain, string user, bool srcDomain);
		void OnComment(string lDataSource);
		void NotifyRecordUpdated(int lLogLevel, string lLogMessage);
		void OnAttributeList(string lPropertyName, string[] lScopes);
		void OnEntityReference(string lDataSource);
		void OnDoctype(string lDataSource);
		void OnXmlDeclaration(string lDataSource);
		void OnCData(string lPropertyName, string lToken);
		/// <summary>
		/// Three strings and a trailing bool, so only the last argument is type-checked against its
		/// neighbours.
		/// </summary>
		void OnStartElement(string lDataSource, string lExtendedProperties, string lOverrideKeychain, bool lOpenAsTemporaryFile);
		void OnEndElement(string lPropertyName, string lToken);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// IContextHandler and IContextCollector share SetContext; the collector adds AddItems, so any
	/// collector can also be used where only the SetContext shape is needed by a caller holding it
	/// by that method.
	/// </summary>
	internal interface IContextHandler
	{
		void SetContext(MelmeTro.RSBContext context);
	}
}
namespace QuadeRix
{
	internal interface IContextCollector
	{
		void SetContext(MelmeTro.RSBContext context);
		void AddItems(ListWrapper<MelmeTro.RSBItem> items);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Adds WriteBatch to the five IArrayWriter members, so implementers provide six methods.
	/// </summary>
	internal interface IIntArrayHandler : IArrayWriter
	{
		void WriteBatch(int lBatchCounter, string[] resultCollArr);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Same four members as IValueHolder; values pass as object, so value types are boxed going in
	/// and need a cast coming out.
	/// </summary>
	internal interface IObjectHolder
	{ 
		// Methods
		void SetValue(object value);
		object GetValue();
		string GetName();
		int GetIndex();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Member-for-member counterpart of IHeaderParser with the same shapes in the same order.
	/// </summary>
	internal interface ISegmentWriter
	{
		// Methods
		void OnStatus(int num, string data);
		void OnLog(string input, int num, string data);
		void OnData(byte[] bData, bool blnError);
		void OnMessage(int num, string data);
		void OnWarning(int num, string data);
		void OnFinished();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// SetTimeout and SetRedirectLimit take only a connection id, so any new value has to come from
	/// state the implementer already holds.
	/// </summary>
	internal interface IPropertyWriter
	{
		void OnStatusReceived(int lConnectionID, string lPropertyName);
		void OnCookieReceived(string lDataSource, int lVerbosity, string lLogFile);
		void OnHeaderStatus(int lConnectionID, string lPropertyName);
		void SetTimeout(int lConnectionID);
		void OnInfo(int lConnectionID, string lPropertyName);
		void OnWarning(string lDataSource, string lFileName);
		void OnFlags(string lDataSource, bool[] lStatus);
		void OnSslInfo(string lDataSource, string lBrowserOptions, string lCodeBlock, string lSaveToFile, string lCustomParams, bool lDownloadOnly);
		void OnAuthHeader(string lDataSource, int lLogPriority, string lLogMessage);
		void SetRedirectLimit(int lConnectionID);
		void OnDataChunk(int lConnectionID, long lngOffset, int intBytesToWrite, byte[] lBytes);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// WriteData and WriteFile both take a query string and an int byte count; only WriteData
	/// carries a long offset.
	/// </summary>
	internal interface IArrayWriter
	{
		// Methods
		void WriteData(byte[] bTBytes, string query, long lngOffset, int intBytesToWrite);
		void WriteResults(string[] result, bool[] blnOutputArray);
		void WriteFile(string query, int intConnectionId, int intBytesToWrite, string srcfile, bool[] blnOutputArray);
		void WriteFlags(int intConnectionId, bool[] blnOutputArray);
		void Finish(int intConnectionId);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// SetCallbacks takes any IByteWriter, including another IByteChain, so instances can be linked
	/// one after another.
	/// </summary>
	internal interface IByteChain : IByteWriter
	{
		void SetCallbacks(IByteWriter data);
	}
}
namespace QuadeRix
{
	internal interface ITransferHandler
	{
		// Methods
		void SetContent(string newDB);
		void ReadFile(ScriptContext op, bool doNotAddCommand);
		/// <summary>
		/// Takes the same ScriptContext that ReadFile receives and returns an OperationInfo.
		/// </summary>
		OperationInfo GetInfo(ScriptContext op);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Get and set are keyed by the same string, with arrays of ObjectTable as values.
	/// </summary>
	internal interface IMappingStore
	{
		ObjectTable[] GetMappings(string keyname);
		void SetMappings(string keyname, ObjectTable[] options);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Callback receiving the ScriptContext; it returns nothing.
	/// </summary>
	internal delegate void ItemCallback(ScriptContext op);
	/// <summary>
	/// Takes the exception and the ScriptContext and returns a bool, so the caller decides what the
	/// result means.
	/// </summary>
	internal delegate bool ErrorCallback(MelmeTro.RSBException ex, ScriptContext op);
}
namespace QuadeRix
{
		/// <summary>
		/// Public while nearly all other contracts here are internal, so it can be implemented
		/// outside the assembly; all its members use strings only.
		/// </summary>
		public interface IRemoteSettings
		{
			// Methods
			string GetValue(string name);
			/// <summary>
			/// Takes the fallback as a second string, so callers supply it rather than relying on a
			/// null result.
			/// </summary>
			string GetValueOrDefault(string name, string defaultValue);
			void SetValue(string name, string value);
			string[] GetNames();
			string GetName();
		}
}
namespace QuadeRix
{
	/// <summary>
	/// Most members pair a byte array or source string with paths, ids and int flags.
	/// </summary>
	internal interface IFileWriter
	{
		void SetChainStatus(byte[] BLOb, string BLOBPath, string Id, string tableName, int IsEscaped, int BlobType);
		void AddCertificateName(byte[] BlobValue, string idValue, string updateDir, string fileName, bool overwriteValue);
		void OnChainItem(string src, int type, string file, int localfile);
		void OnCertificateStart(int lConnectionID, string lPropertyName);
		void OnChainEnd(string lDataSource);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Parallels IFileSession, with OpenStore, CloseStore, SetHandle, GetHandle, HasPrivateKey and
	/// GetKeyContainerName matching exactly; its key getters return IPrivateKey and ICertificate
	/// from the IEntry family's bases.
	/// </summary>
	internal interface IFileSessionWriter
	{
		void ImportCertificate(string DataSource, int Tables, int SampleSeed, Certificate RowCount, CertificateInfo2 Request, UntypedList Options, string StoreConfig, int ResponseFormat, string SampleStore);
		void ExportChain(CertificateManager options);
		void DeleteCertificate(string lDataSource);
		CertificateInfo2 GetCertificateInfo(string value, byte[] output);
		void ExportPfx(string value, string type);
		Certificate[] FindCertificates(string value);
		nint GetHandle();
		int GetSlotIndex();
		string ExportPrivateKey(string lrowName, string lcolName);
		bool HasPrivateKey(string name);
		string GetKeyContainerName(string name);
		IPrivateKey GetPrivateKeyInfo(string name, string password);
		string ExportPublicKey(string name, byte[] data);
		ICertificate GetPublicKeyInfo(string name, byte[] dset);
		void ImportPfxFile(string dataSource, string uid, string pword, int pFlag);
		void ImportWithKeyContainer(byte[] dattaset, string uid, string pword, int pFlag);
		void ImportRawCertificate(string pPackageName, int pFixedDimensions, int pAccess, Certificate pCatalog, CertificateInfo2 pOperations, UntypedList pSType, string pOptions, int pLibrarypath, string pSource);
		void OpenStore(int funcID, byte[] funcParams, string Rs);
		void CloseStore();
		void SetHandle(nint handle);
		/// <summary>
		/// Same name as IFileSession.CreateCertificateRequest but with three trailing parameters
		/// instead of four, so the two cannot be swapped at a call site.
		/// </summary>
		string CreateCertificateRequest(byte[] dataset, long pOptions, int pStringLength);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// StartHandshake takes an IBufferStream and SetLogger an IBlobHandler; the other setters take
	/// plain values and the resumable session is passed as object, so callers need a cast to read
	/// it.
	/// </summary>
	internal interface IStreamSession
	{
		// Methods
		bool HasPendingPlaintext();
		int ReadPending(byte[] b, int begin, int len);
		void WriteData(byte[] b, int begin, int len);
		void ReadDecryptedData(byte[] b, int begin, int len, int offset);
		object GetResumableSession();
		void StartHandshake(IBufferStream data);
		void SetServerName(string value);
		void SetTargetHost(string value);
		void SetRequireClientCertificate(bool value);
		void SetLocalCertificate(Certificate value);
		void SetResumableSession(object value);
		void SetProtocolFlags(int value);
		void SetSessionCache(EntryCache value);
		void SetAllowSessionResume(bool value);
		void SetLogger(IBlobHandler value);
		void Close();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// SetStatusCode2 pairs with GetStatusCode, and SetBuffering with GetBuffering.
	/// </summary>
	internal interface IDirectoryWriter
	{
		// Methods
		void SetHeader(string lcolName, string colValue);
		void SetCookie(string lSubQuery, string ldefinition);
		void Close();
		void SetStatus(int lcolIndex, string lcolName);
		bool IsClientConnected();
		void SetStatusCode2(int value);
		int GetStatusCode();
		void SetStatusDescription(string value);
		void WriteAndFlush(string value);
		void Redirect(string value);
		void SetBuffering(bool value);
		string GetRedirectLocation();
		bool GetBuffering();
		void WriteFile(string path);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Most members are string getters; GetBrowser returns an InputStream, and ReadBodyText returns
	/// the body as a string.
	/// </summary>
	internal interface IFileInfoReader
	{
		bool IsLocal();
		bool IsUserInRole(string strColName);
		string GetRawUrl();
		string[] GetCookieNames();
		string GetCookieValue(string Cells);
		string GetQueryString();
		string[] GetAcceptTypes();
		string GetFormValue(string lName);
		string GetApplicationPath();
		string GetUserHostAddress();
		string GetFilePath();
		string GetHeaderValue2(string rangeAddress);
		string[] GetFormKeys();
		int GetContentLength();
		string GetHostName();
		string GetPathInfo();
		string GetHttpMethod();
		string ReadBodyText();
		InputStream GetBrowser();
		string GetItem(string columnAddress);
		string[] GetQueryKeys();
		string[] GetParameterValues(string Cells);
		string GetQueryValue(string lName);
		string GetFormField(string RangeAddress);
		string[] GetServerVariableNames();
		string[] GetAllParameterNames();
		string GetRequestPath();
		string GetRequestUri();
		void TransferTo(string row_index);
		string GetServerVariable(string name);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Name and value strings set through SetValue are read back by GetValue, and GetValues returns
	/// a string array.
	/// </summary>
	internal interface IPathListReader
	{
		string[] GetValues();
		string GetValue(string RefersTo);
		void SetValue(string Name, string Value);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Factory that hands out the request reader, response writer and session list used together.
	/// </summary>
	internal interface IFileAccessor
	{
		string GetAuthenticationType();
		IFileInfoReader CreateRequest();
		IDirectoryWriter CreateResponse();
		IPathListReader CreateSession();
		string GetUserName();
		bool IsSecure();
		bool IsInRole2(string sSSNVal);
		string MapPath(string sMacroText);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Public, like IRemoteSettings, and maps a string to a System.Type.
	/// </summary>
	public interface IDataTypeResolver
	{
		System.Type ResolveType(string value);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Most settings are exposed as string or int get/set pairs; GetContentType and GetContentType2
	/// are two separate parameterless members, and SetDataSource and GetPostBody have no
	/// counterpart in this interface.
	/// </summary>
	internal interface IFileItem
	{
		void SetResponseHandler(IMessageWriter msg);
		void AddFormField(string lresultName, string lvalue);
		void SetRequestHeader(string lresultName, string lvalue);
		void AddHeader(string lresultName, string lvalue);
		string GetText();
		string GetTextFrom(string lDefaultValue);
		string PostText();
		string PostTextTo(string lDefaultValue);
		string PutText();
		string PutTextTo(string lDefaultValue);
		string DeleteText();
		string DeleteTextFrom(string lDefaultValue);
		string HeadText();
		string HeadTextFrom(string lDefaultValue);
		string UploadTextFrom(string lDefaultValue);
		void ResetState();
		string GetStatusLine();
		int GetStatusCode();
		string GetContentType();
		string GetErrorText();
		string ReadResponse();
		byte[] GetResponseBytes();
		/// <summary>
		/// Returns a System.IO.Stream, which is IDisposable, so the caller holding it can wrap it
		/// in a using block.
		/// </summary>
		System.IO.Stream GetResponseStream();
		ObjectTable GetQueryParams();
		ObjectTable GetFormFields();
		string GetAccept();
		string GetAcceptLanguage();
		string GetHttpVersion();
		void SetHttpVersion(string pMessage);
		string GetUrl();
		void SetUrl(string pDefaultValue);
		ObjectTable GetHeaders();
		void SetHeaders(ObjectTable pResults);
		string GetUserName();
		void SetUserName(string pDefaultValue);
		string GetPassword();
		void SetPassword(string pDefaultValue);
		string GetAuthScheme();
		void SetAuthScheme(string pDefaultValue);
		string GetProxyServer();
		void SetProxyServer(string pDefaultValue);
		int GetProxyPort();
		void SetProxyPort(int pDefaultValue);
		string GetProxyUser();
		void SetProxyUser(string pDefaultValue);
		string GetProxyPassword();
		void SetProxyPassword(string pDefaultValue);
		string GetProxyAuthScheme();
		void SetProxyAuthScheme(string pDefaultValue);
		string GetProxyAuthToken();
		void SetProxyAuthToken(string pDefaultValue);
		void SetProxySslType(string pDefaultValue);
		string GetProxySslType();
		string GetFirewallServer();
		void SetFirewallServer(string pDefaultValue);
		int GetFirewallPort();
		void SetFirewallPort(int pDefaultValue);
		void SetFirewallUser(string pDefaultValue);
		string GetFirewallUser();
		void SetFirewallPassword(string pDefaultValue);
		string GetFirewallPassword();
		string GetFirewallType();
		void SetFirewallType(string pDefaultValue);
		ObjectTable GetCookies();
		void SetCookies(ObjectTable pResults);
		/// <summary>
		/// Headers, query parameters, form fields and cookies are all exposed as ObjectTable.
		/// </summary>
		void AddCookie(string name, string value);
		int GetTimeout();
		void SetTimeout(int pDefaultValue);
		string GetContentType2();
		void SetData(string pDefaultValue);
		string GetData();
		void SetDataSource(string pDefaultValue);
		string GetPostBody();
		void SetIfModifiedSince(string pDefaultValue);
		string GetIfModifiedSince();
		bool GetFollowRedirects();
		void SetFollowRedirects(bool pDefaultValue);
		string GetReferer();
		void SetReferer(string pDefaultValue);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// LoadModule returns another IFolderNavigator, so the result can be navigated again;
	/// IFolderTransfer extends it.
	/// </summary>
	internal interface IFolderNavigator
	{
		IFolderNavigator LoadModule(string strColumnName);
		TypeHandle FindFormatter(string TableName, int RowsAffected);
	}
}
namespace QuadeRix
{
	internal interface IFolderTransfer : IFolderNavigator
	{
		ConnectionSettings16 GetSettings();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// ResolveType has the same (string, int) shape as IFolderNavigator.FindFormatter and returns
	/// the same TypeHandle.
	/// </summary>
	internal interface IFolderLookup
	{
		void ImportLibrary(string tablename, string columnname, string columnvalue);
		TypeHandle ResolveType(string TableName, int RowsAffected);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Zip-style writer: BeginEntry takes a ZipEntry and CloseEntry takes nothing, so the
	/// implementer has to track which entry is open.
	/// </summary>
	internal interface IWriteBuffer
	{
		void SetLevel(int size);
		void SetTrackCrc(bool truncate);
		void BeginEntry(ZipEntry entry);
		void CloseEntry();
		void SetIgnoreStreamEnd(bool append);
		void WriteBytes(byte[] b, int begin, int len);
		void WriteByte(int lcolIndex);
		void FinishArchive();
		void Close();
		void SetComment(string value);
		void SetOffset(long value);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// MarkRestorePoint, TryRestore and CanRestore work with string names; TryRestore returns a
	/// bool, so callers can test the outcome.
	/// </summary>
	internal interface IReadBuffer
	{
		// Methods
		void SetCloseInner(bool closeInner);
		void WriteBlocks(byte[] b, int begin, int len);
		void WriteByteValue(int start_time);
		void FinishOutput();
		void FlushInner();
		void MarkRestorePoint(string name);
		bool TryRestore(string name);
		void ResetUnsupported();
		bool CanRestore();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Takes a path and a culture string.
	/// </summary>
	internal interface IPathResolver
	{
		string Localize(string path, string culture);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// RemoveItem returns a bool, so callers can test its result.
	/// </summary>
	internal interface INameProvider
	{
		void AddItem(string lDirectory);
		bool RemoveItem(string lFileName);
		string LookupNamespace(string lFileName);
		string GetDefaultNote();
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Extends IItemReporter, and WriteError uses the same exception type as ErrorCallback.
	/// </summary>
	internal interface IProgressHandler : IItemReporter
	{
		void WriteEnd(ScriptContext op);
		void WriteError(ScriptContext op, MelmeTro.RSBException e);
		void ReadExNonRssFlag(ScriptContext op);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Reads from an IFileInfoReader and returns a ChannelInfo, the type IItemReporter.AddItem
	/// accepts.
	/// </summary>
	internal interface IItemFactory
	{
		ChannelInfo ReadSoapInput(ScriptContext op, IFileInfoReader data);
	}
}
namespace QuadeRix
{
	internal interface IItemReporter
	{
		void AddItem(ScriptContext op, ChannelInfo context);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Both members take two strings.
	/// </summary>
	internal interface IFileMover
	{
		void ProcessProperty(string attr, string value);
		void SetOutputValue(string pname, string value);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Separate from Object.Equals, so implementing Matches does not change ==, Equals or
	/// hash-based collections.
	/// </summary>
	internal interface IEqualityChecker
	{
		bool Matches(object other);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// ForwardBatch takes a session id and a directory array.
	/// </summary>
	internal interface IMessageWriter2
	{
		void ForwardRecordUpdate(int intSpecialization, string strConnectionString);
		void ForwardBatch(string strSessionId, string[] strDirs);
		void ForwardStatus(string strSrcPath);
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Three single-string log members.
	/// </summary>
	internal interface INameWriter
	{
		void LogInfo(string strSessionId);
		void LogDetail(string strSessionId);
		void LogTrace(string strId);
	}
}
