/*
 * Wraps one RfcServer instance behind a flat set of get, set and action calls, and forwards the
 * server-side callbacks to an optional IConnectionEvents listener. Every accessor goes through the
 * single server field. That field gives access to four ArrayList collections (DbColumn items,
 * TextBuffer items and two BusMessage lists), a system-attributes object, a connection-parameter
 * object from LoadLibraryPath, and table, row and timeout state. Setters and actions catch
 * ConnectionException and rethrow it wrapped in ErrorCodeException2, while plain getters let
 * exceptions pass through unchanged. Several integer codes have matching name getters, and the
 * protocol and transaction codes also have name-based setters built on the same tables. Dispose
 * must come last: it is the only member using the server that checks the field for null.
 */
using System;
using System.Collections;

namespace QuadeRix {
	
	internal class ConnectionProxy2 : IPortClient, IDisposable {
		/// <summary>
		/// Mode numbers handed to SelectRow. The constructor selects OptionNone (0), which is the
		/// same number SetTransactionModeFromName sends for NOT_TRANSACTIONAL.
		/// </summary>
		public const int OptionNone=0;
		public const int OptionEnabled=1;
		
		/// <summary>
		/// Builds the proxy with no listener. Every Notify method then returns without doing
		/// anything until SetListener supplies one.
		/// </summary>
		public ConnectionProxy2() : this(null) {
		}
		
		/// <summary>
		/// The one server every accessor goes through. It is null after Dispose, and also null if
		/// the RfcServer constructor threw during construction of this proxy.
		/// </summary>
		private RfcServer server=null;
		/// <summary>
		/// Receiver for the forwarded callbacks. It may be null; each Notify method reads it again
		/// at call time, so it can be swapped while the proxy is in use.
		/// </summary>
		private IConnectionEvents listener=null;
		
		/// <summary>
		/// Passes this object to RfcServer for both constructor parameters. It then sets the
		/// timeout to 60 through the same SetTimeout call that SetSessionOffset uses, and selects
		/// mode OptionNone through SelectRow, in that order.
		/// </summary>
		public ConnectionProxy2(IConnectionEvents a) {
			listener=a;
			try {
				server=new RfcServer(this, this);
				server.SetTimeout(60);
				server.SelectRow(OptionNone);
			}
			catch (ConnectionException) {
				// A ConnectionException here is swallowed. If RfcServer's constructor threw,
				// server stays null and later calls fail with NullReferenceException. If
				// SetTimeout or SelectRow threw, the server exists but the remaining set-up steps
				// were skipped.
				;
			}
		}
		
		/// <summary>
		/// Disposes the server once and clears the field, so a second call does nothing. Any other
		/// member that uses the server throws NullReferenceException after this.
		/// </summary>
		public void Dispose() {
			if (server!=null) {
				server.Dispose();
				server=null;
			}
		}
		
		/// <summary>
		/// Replaces the listener; passing null turns forwarding off. The Notify methods read the
		/// field on each call, so the change applies from the next callback on.
		/// </summary>
		public void SetListener(IConnectionEvents a) {
			listener=a;
		}
		
		/// <summary>
		/// The Value members all act on the list returned by server.GetColumnInfos(). This one
		/// hands that list and index a to BusException.RemoveItemAt. No try/catch is used, so a
		/// ConnectionException from the helper is not wrapped.
		/// </summary>
		public void RemoveValueAt(int a) {
			BusException.RemoveItemAt<ArrayList>(server.GetColumnInfos(), a, '\u0098', '\u00DE');
		}
		
		/// <summary>
		/// Hands the column list to ListClearer.ClearList. Like the remove, add and count calls of
		/// this group, it does no ConnectionException wrapping.
		/// </summary>
		public void ClearValues() {
			ListClearer.ClearList<ArrayList>(server.GetColumnInfos(), '\u0353', '\u0300');
		}
		
		/// <summary>
		/// Stores a new default DbColumn through SessionHandler.AddToList. Every Value getter and
		/// setter casts items of this list to DbColumn, so an item of any other type makes those
		/// casts throw InvalidCastException.
		/// </summary>
		public void AddValue() {
			SessionHandler.AddToList<ArrayList, object>(server.GetColumnInfos(), new DbColumn(), 282, 383);
		}
		
		/// <summary>
		/// Reports the column list's size as computed by Pop3Connection.CountItems. The getters and
		/// setters below take their index a into this same list.
		/// </summary>
		public int ValueCount() {
			int d=Pop3Connection.CountItems<ArrayList>(server.GetColumnInfos(), 137, '\u00C5');
			return d;
		}
		
		/// <summary>
		/// Each Value getter fetches item a with ListItemGetter.GetItem, casts it to DbColumn and
		/// returns one accessor. This one returns the item's GetColumnType result. There is no
		/// try/catch, so lookup errors reach the caller unwrapped.
		/// </summary>
		public int GetValueLength(int a) {
			int d=((DbColumn)ListItemGetter.GetItem<ArrayList>(server.GetColumnInfos(), a, '\u0233', 514)).GetColumnType();
			return d;
		}
		
		/// <summary>
		/// Returns the GetMaxLength value of DbColumn a.
		/// </summary>
		public int GetValueCode(int a) {
			int d=((DbColumn)ListItemGetter.GetItem<ArrayList>(server.GetColumnInfos(), a, '\u0326', 791)).GetMaxLength();
			return d;
		}
		
		/// <summary>
		/// Returns GetName of DbColumn a. The (string) cast lets null through and throws
		/// InvalidCastException for any other non-string object.
		/// </summary>
		public string GetValueText(int a) {
			object d=((DbColumn)ListItemGetter.GetItem<ArrayList>(server.GetColumnInfos(), a, '\u038A', 955)).GetName();
			return (string)d;
		}
		
		/// <summary>
		/// Returns GetIndex of DbColumn a; SetValueCode writes the same field through SetIndex.
		/// </summary>
		public int GetValueSize(int a) {
			int d=((DbColumn)ListItemGetter.GetItem<ArrayList>(server.GetColumnInfos(), a, '\u0185', 436)).GetIndex();
			return d;
		}
		
		/// <summary>
		/// Writes d through SetIndex on DbColumn a. A ConnectionException from the lookup or the
		/// write is rethrown as ErrorCodeException2, the error type callers of every wrapping
		/// setter in this class receive.
		/// </summary>
		public void SetValueCode(int a, int d) {
			try {
				((DbColumn)ListItemGetter.GetItem<ArrayList>(server.GetColumnInfos(), a, '\u0181', 432)).SetIndex(d);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2(h as ConnectionException);
			}
		}
		
		/// <summary>
		/// Returns the column's GetData result cast to byte[]. A non-byte array in that field would
		/// make the cast throw InvalidCastException.
		/// </summary>
		public byte[] GetValueBytes(int a) {
			Array d=((DbColumn)ListItemGetter.GetItem<ArrayList>(server.GetColumnInfos(), a, '6', 7)).GetData();
			return (byte[])d;
		}
		
		/// <summary>
		/// Decodes the column's GetData bytes to text with CodecHelper.GetString. The second
		/// argument is the GetSigningCertificate result, read by casting server to SessionBase; an
		/// InvalidCastException from that cast is not caught, since only ConnectionException is.
		/// </summary>
		public string GetValueDecoded(int a) {
			object d;
			try {
				d=CodecHelper.GetString(((DbColumn)ListItemGetter.GetItem<ArrayList>(server.GetColumnInfos(), a, '\u0346', 887)).GetData(), ((SessionBase)server).GetSigningCertificate());
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
			return (string)d;
		}
		
		/// <summary>
		/// A null d is stored as null without calling SinkBase.CloneObject; any other array goes
		/// through CloneObject before SetRawBytes. SetFileBytes, SetEntryBytes, AddFile and
		/// AddEntry use the same null guard.
		/// </summary>
		public void SetValueBytes(int a, byte[] d) {
			try {
				((DbColumn)ListItemGetter.GetItem<ArrayList>(server.GetColumnInfos(), a, '\u00E7', 214)).SetRawBytes(d!=null ? (byte[])SinkBase.CloneObject<Array>(d, 252, '\u00F1') : null);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// Stores whatever EncodingHelper.SliceBytes builds from d, f and h as the column's raw
		/// bytes. f and h are passed to the helper without any check here.
		/// </summary>
		public void SetValueSlice(int a, byte[] d, int f, int h) {
			try {
				((DbColumn)ListItemGetter.GetItem<ArrayList>(server.GetColumnInfos(), a, '\u02A7', 662)).SetRawBytes(EncodingHelper.SliceBytes(d, f, h));
			}
			catch (ConnectionException i) {
				Exception k=i;
				throw new ErrorCodeException2(k as ConnectionException);
			}
		}
		
		/// <summary>
		/// Encodes d with EncodingHelper.EncodeDefault and stores the result through SetRawBytes.
		/// GetValueDecoded reads text back through CodecHelper.GetString rather than
		/// EncodingHelper.
		/// </summary>
		public void SetValueString(int a, string d) {
			try {
				((DbColumn)ListItemGetter.GetItem<ArrayList>(server.GetColumnInfos(), a, '\u001C', 45)).SetRawBytes(EncodingHelper.EncodeDefault(d));
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// Returns the bool from server.GetSyncObject() directly. Like the other plain getters, it
		/// does not wrap ConnectionException.
		/// </summary>
		public bool IsOpen() {
			bool d=server.GetSyncObject();
			return d;
		}
		
		/// <summary>
		/// Counts the list returned by GetExportParams, whose items the two Status getters cast to
		/// TextBuffer. This group offers reads only, with no add, remove or set.
		/// </summary>
		public int StatusCount() {
			int d=Pop3Connection.CountItems<ArrayList>(server.GetExportParams(), 990, '\u0392');
			return d;
		}
		
		/// <summary>
		/// Returns ReadText of TextBuffer a. GetStatusName below returns ToText of the same item.
		/// </summary>
		public string GetStatusText(int a) {
			object d=((TextBuffer)ListItemGetter.GetItem<ArrayList>(server.GetExportParams(), a, '\u0277', 582)).ReadText();
			return (string)d;
		}
		
		public string GetStatusName(int a) {
			object d=((TextBuffer)ListItemGetter.GetItem<ArrayList>(server.GetExportParams(), a, '\u01F7', 454)).ToText();
			return (string)d;
		}
		
		/// <summary>
		/// Returns server.IsListeningState(). SetEnabledFlag changes that state through
		/// SetListening.
		/// </summary>
		public bool IsReady() {
			bool d=server.IsListeningState();
			return d;
		}
		
		/// <summary>
		/// Forwards a to server.SetListening and wraps any ConnectionException as
		/// ErrorCodeException2.
		/// </summary>
		public void SetEnabledFlag(bool a) {
			try {
				server.SetListening(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Returns the bool result of server.ThrowPendingErrors(). No wrapping is done, so any
		/// ConnectionException that call raises reaches the caller directly.
		/// </summary>
		public bool IsEnabledFlag() {
			bool d=server.ThrowPendingErrors();
			return d;
		}
		
		/// <summary>
		/// Forwards a to server.SetIdocMode and wraps any ConnectionException.
		/// </summary>
		public void SetExclusive(bool a) {
			try {
				server.SetIdocMode(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// The File members work on the BusMessage list returned by server.HasValidHeader(). The
		/// Entry members further down mirror them one for one on the list from
		/// GetReplyParameters().
		/// </summary>
		public void RemoveFileAt(int a) {
			BusException.RemoveItemAt<ArrayList>(server.HasValidHeader(), a, '\u0125', '\u0163');
		}
		
		public void ClearFiles() {
			ListClearer.ClearList<ArrayList>(server.HasValidHeader(), '\u0001', 'R');
		}
		
		/// <summary>
		/// Stores a BusMessage made by its parameterless constructor through
		/// SessionHandler.AddToList.
		/// </summary>
		public void AddFileEntry() {
			SessionHandler.AddToList<ArrayList, object>(server.HasValidHeader(), new BusMessage(), 332, 297);
		}
		
		/// <summary>
		/// Calls ArrayList.Add directly instead of SessionHandler.AddToList, so the new BusMessage
		/// goes to the end of the list. d passes through CloneObject unless it is null.
		/// </summary>
		public void AddFile(string a, byte[] d, int f, int h) {
			server.HasValidHeader().Add(new BusMessage(a, d!=null ? (byte[])SinkBase.CloneObject<Array>(d, 51, '>') : null, f, h));
		}
		
		/// <summary>
		/// Stores a BusMessage built from two strings and an int through SessionHandler.AddToList.
		/// </summary>
		public void AddFileRecord(string a, string d, int f) {
			SessionHandler.AddToList<ArrayList, object>(server.HasValidHeader(), new BusMessage(a, d, f), 247, 146);
		}
		
		/// <summary>
		/// Returns the size of the File list as computed by Pop3Connection.CountItems.
		/// </summary>
		public int FileCount() {
			int d=Pop3Connection.CountItems<ArrayList>(server.HasValidHeader(), 474, '\u0196');
			return d;
		}
		
		/// <summary>
		/// Returns GetOffset of BusMessage a; SetFileMode writes that value with SetOffset.
		/// </summary>
		public int GetFileKind(int a) {
			int d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u02A5', 660)).GetOffset();
			return d;
		}
		
		public void SetFileMode(int a, int d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u0316', 807)).SetOffset(d);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// Returns GetLabel of item a, the value SetFileLabel writes with SetLabel.
		/// </summary>
		public string GetFileLabel(int a) {
			object d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, 'z', 75)).GetLabel();
			return (string)d;
		}
		
		public void SetFileLabel(int a, string d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u01EB', 474)).SetLabel(d);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// Returns GetKind of item a; the matching setter SetFileFlags calls SetKind.
		/// </summary>
		public int GetFileFlags(int a) {
			int d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u02CB', 762)).GetKind();
			return d;
		}
		
		public void SetFileFlags(int a, int d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u0210', 545)).SetKind(d);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// Returns GetFrameworkLabel of item a. The paired setter SetFileCodeValue writes through
		/// SetFlags, so the two go through different BusMessage accessors.
		/// </summary>
		public int GetFileCode(int a) {
			int d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u0104', 309)).GetFrameworkLabel();
			return d;
		}
		
		public void SetFileCodeValue(int a, int d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u02D5', 740)).SetFlags(d);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// Returns GetDotNetLabelText of item a; there is no setter for it in this class.
		/// </summary>
		public string GetFileText(int a) {
			object d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u02DD', 748)).GetDotNetLabelText();
			return (string)d;
		}
		
		/// <summary>
		/// Returns GetBytes of item a cast to byte[].
		/// </summary>
		public byte[] GetFileBytes(int a) {
			object d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u0152', 355)).GetBytes();
			return (byte[])d;
		}
		
		/// <summary>
		/// Decodes the item's GetBytes with CodecHelper.GetString and the SessionBase
		/// signing-certificate value, the same way GetValueDecoded does for columns.
		/// </summary>
		public string GetFileDecoded(int a) {
			object d;
			try {
				d=CodecHelper.GetString(((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u008E', 191)).GetBytes(), ((SessionBase)server).GetSigningCertificate());
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
			return (string)d;
		}
		
		/// <summary>
		/// Stores null as is and any other array after CloneObject, through SetBytes.
		/// </summary>
		public void SetFileBytes(int a, byte[] d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u01A1', 400)).SetBytes(d!=null ? (byte[])SinkBase.CloneObject<Array>(d, 787, '\u031E') : null);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// Stores the EncodingHelper.SliceBytes result for d, f and h through SetBytes.
		/// </summary>
		public void SetFileSlice(int a, byte[] d, int f, int h) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u00E8', 217)).SetBytes(EncodingHelper.SliceBytes(d, f, h));
			}
			catch (ConnectionException i) {
				Exception k=i;
				throw new ErrorCodeException2((ConnectionException)k);
			}
		}
		
		/// <summary>
		/// Encodes d with EncodingHelper.EncodeDefault before SetBytes.
		/// </summary>
		public void SetFileString(int a, string d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.HasValidHeader(), a, '\u020C', 573)).SetBytes(EncodingHelper.EncodeDefault(d));
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// The Entry group performs the same operations as the File group, but on
		/// server.GetReplyParameters(). Each Entry method calls the same BusMessage accessor as its
		/// File counterpart.
		/// </summary>
		public void RemoveEntryAt(int a) {
			BusException.RemoveItemAt<ArrayList>(server.GetReplyParameters(), a, 'a', '\'');
		}
		
		public void ClearEntries() {
			ListClearer.ClearList<ArrayList>(server.GetReplyParameters(), '\u0391', '\u03C2');
		}
		
		public void AddEntryDefault() {
			SessionHandler.AddToList<ArrayList, object>(server.GetReplyParameters(), new BusMessage(), 226, 135);
		}
		
		/// <summary>
		/// Like AddFile, this appends at the end with ArrayList.Add rather than through
		/// SessionHandler.
		/// </summary>
		public void AddEntry(string a, byte[] d, int f, int h) {
			server.GetReplyParameters().Add(new BusMessage(a, d!=null ? (byte[])SinkBase.CloneObject<Array>(d, 692, '\u02B9') : null, f, h));
		}
		
		public void AddEntryRecord(string a, string d, int f) {
			SessionHandler.AddToList<ArrayList, object>(server.GetReplyParameters(), new BusMessage(a, d, f), 259, 358);
		}
		
		public int EntryCount() {
			int d=Pop3Connection.CountItems<ArrayList>(server.GetReplyParameters(), 396, '\u01C0');
			return d;
		}
		
		/// <summary>
		/// Returns GetOffset of entry a; SetEntryMode writes it with SetOffset.
		/// </summary>
		public int GetEntryKind(int a) {
			int d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u02CD', 764)).GetOffset();
			return d;
		}
		
		public void SetEntryMode(int a, int d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u0202', 563)).SetOffset(d);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		public string GetEntryLabel(int a) {
			object d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u00FA', 203)).GetLabel();
			return (string)d;
		}
		
		public void SetEntryLabel(int a, string d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u016B', 346)).SetLabel(d);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		public int GetEntryFlags(int a) {
			int d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u01C9', 504)).GetKind();
			return d;
		}
		
		public void SetEntryFlags(int a, int d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, 't', 69)).SetKind(d);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// Reads GetFrameworkLabel, while SetEntryCode below writes SetFlags, mirroring GetFileCode
		/// and SetFileCodeValue.
		/// </summary>
		public int GetEntryCode(int a) {
			int d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u00A8', 153)).GetFrameworkLabel();
			return d;
		}
		
		public void SetEntryCode(int a, int d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u02CC', 765)).SetFlags(d);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		public string GetEntryText(int a) {
			object d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u01CC', 509)).GetDotNetLabelText();
			return (string)d;
		}
		
		public byte[] GetEntryBytes(int a) {
			Array d=((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u025F', 622)).GetBytes();
			return (byte[])d;
		}
		
		/// <summary>
		/// Decodes entry a's bytes with CodecHelper.GetString and the SessionBase
		/// signing-certificate value.
		/// </summary>
		public string GetEntryDecoded(int a) {
			object d;
			try {
				d=CodecHelper.GetString(((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u00AB', 154)).GetBytes(), ((SessionBase)server).GetSigningCertificate());
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
			return (string)d;
		}
		
		/// <summary>
		/// Applies the null guard before CloneObject, then calls SetBytes.
		/// </summary>
		public void SetEntryBytes(int a, byte[] d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u0208', 569)).SetBytes(d!=null ? (byte[])SinkBase.CloneObject<Array>(d, 832, '\u034D') : null);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		public void SetEntrySlice(int a, byte[] d, int f, int h) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u01E3', 466)).SetBytes(EncodingHelper.SliceBytes(d, f, h));
			}
			catch (ConnectionException i) {
				Exception k=i;
				throw new ErrorCodeException2((ConnectionException)k);
			}
		}
		
		public void SetEntryString(int a, string d) {
			try {
				((BusMessage)ListItemGetter.GetItem<ArrayList>(server.GetReplyParameters(), a, '\u031D', 812)).SetBytes(EncodingHelper.EncodeDefault(d));
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// Returns server.GetRowCount(). SetSessionState writes through a different server member,
		/// SetFieldOffset.
		/// </summary>
		public int GetSessionState() {
			int d=server.GetRowCount();
			return d;
		}
		
		public void SetSessionState(int a) {
			try {
				server.SetFieldOffset(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Returns GetRowData cast to byte[]. The three setters below all store through SetRowData:
		/// as raw bytes, as a SliceBytes result, or as EncodeDefault text.
		/// </summary>
		public byte[] GetSessionBytes() {
			object d=server.GetRowData();
			return (byte[])d;
		}
		
		public void SetSessionBytes(byte[] a) {
			try {
				server.SetRowData(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		public void SetSessionSlice(byte[] a, int d, int f) {
			try {
				server.SetRowData(EncodingHelper.SliceBytes(a, d, f));
			}
			catch (ConnectionException h) {
				Exception i=h;
				throw new ErrorCodeException2((ConnectionException)i);
			}
		}
		
		public void SetSessionString(string a) {
			try {
				server.SetRowData(EncodingHelper.EncodeDefault(a));
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Returns GetCurrentRowIndex(). SetSessionValue changes the row through
		/// RfcConnection.SelectRow.
		/// </summary>
		public int GetSessionLength() {
			int d=server.GetCurrentRowIndex();
			return d;
		}
		
		/// <summary>
		/// Casts server to RfcConnection before calling SelectRow, so the call binds to
		/// RfcConnection's member. SetTransactionMode calls SelectRow on the RfcServer-typed field
		/// instead.
		/// </summary>
		public void SetSessionValue(int a) {
			try {
				((RfcConnection)server).SelectRow(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Each attribute getter from here on calls GetSystemAttributes() afresh and returns one
		/// field of the object it returns, without wrapping exceptions.
		/// </summary>
		public string GetSessionLabel() {
			object d=server.GetSystemAttributes().GetDestination();
			return (string)d;
		}
		
		public string GetSessionName() {
			object d=server.GetSystemAttributes().GetOwnHost();
			return (string)d;
		}
		
		public string GetSessionTitle() {
			object d=server.GetSystemAttributes().GetPartnerHost();
			return (string)d;
		}
		
		public string GetSessionId() {
			object d=server.GetSystemAttributes().GetSystemNumber();
			return (string)d;
		}
		
		public string GetSessionCaption() {
			object d=server.GetSystemAttributes().GetSystemId();
			return (string)d;
		}
		
		public string GetSessionDetail() {
			object d=server.GetSystemAttributes().GetClient();
			return (string)d;
		}
		
		public string GetSessionNote() {
			object d=server.GetSystemAttributes().GetUser();
			return (string)d;
		}
		
		public string GetSessionTag() {
			object d=server.GetSystemAttributes().GetLanguage();
			return (string)d;
		}
		
		/// <summary>
		/// Integer code that GetSessionKindName turns into a name.
		/// </summary>
		public int GetSessionKind() {
			int d=server.GetSystemAttributes().GetPartnerType();
			return d;
		}
		
		/// <summary>
		/// Maps GetSessionKind's code to a name, 0 UNKNOWN through 5 SHM. Any other code, for
		/// example 6, throws a ConnectionException reading "The Enum value '6' is invalid.", which
		/// the catch at once rethrows as ErrorCodeException2. Errors from GetSessionKind itself are
		/// wrapped the same way, since the call sits inside the try.
		/// </summary>
		public string GetSessionKindName() {
			int d;
			object f;
			try {
				d=GetSessionKind();
				int h=d;
				switch (h) {
					case 0:
						f="UNKNOWN";
						break;
					case 1:
						f="R2SERVER";
						break;
					case 2:
						f="R3SERVER";
						break;
					case 3:
						f="EXTERNAL";
						break;
					case 4:
						f="REGISTERED_EXTERNAL";
						break;
					case 5:
						f="SHM";
						break;
					default:
						throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
			}
			catch (ConnectionException i) {
				Exception j=i;
				throw new ErrorCodeException2((ConnectionException)j);
			}
			return (string)f;
		}
		
		public string GetSessionOwner() {
			object d=server.GetSystemAttributes().GetIsoLanguage();
			return (string)d;
		}
		
		/// <summary>
		/// Returns GetCodepage as an int, whereas GetSessionRegion returns GetPartnerCodepage as a
		/// string.
		/// </summary>
		public int GetSessionLevel() {
			int d=server.GetSystemAttributes().GetCodepage();
			return d;
		}
		
		public string GetSessionRegion() {
			object d=server.GetSystemAttributes().GetPartnerCodepage();
			return (string)d;
		}
		
		public string GetSessionHost() {
			object d=server.GetSystemAttributes().GetRelease();
			return (string)d;
		}
		
		/// <summary>
		/// Integer code that GetSessionTypeName turns into a name.
		/// </summary>
		public int GetSessionType() {
			int d=server.GetSystemAttributes().GetRfcType();
			return d;
		}
		
		/// <summary>
		/// Uses the same switch shape as GetSessionKindName, applied to GetRfcType. Codes outside 0
		/// to 5 end in ErrorCodeException2.
		/// </summary>
		public string GetSessionTypeName() {
			int d;
			object f;
			try {
				d=this.GetSessionType();
				int h=d;
				switch (h) {
					case 0:
						f="UNKNOWN";
						break;
					case 1:
						f="R2SERVER";
						break;
					case 2:
						f="R3SERVER";
						break;
					case 3:
						f="EXTERNAL";
						break;
					case 4:
						f="REGESTERED_EXTERNAL";
						break;
					case 5:
						f="SHM";
						break;
					default:
						throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
			}
			catch (ConnectionException i) {
				Exception j=i;
				throw new ErrorCodeException2((ConnectionException)j);
			}
			return (string)f;
		}
		
		public string GetSessionPath() {
			object d=server.GetSystemAttributes().GetPartnerRelease();
			return (string)d;
		}
		
		public int GetSessionStatus() {
			int d=server.GetSystemAttributes().GetPasswordState();
			return d;
		}
		
		/// <summary>
		/// Maps GetPasswordState to one of four STATE_ names for codes 0 to 3. For example, 2 gives
		/// STATE_EXPIRED, while 4 ends in ErrorCodeException2.
		/// </summary>
		public string GetSessionStatusName() {
			int d;
			object f;
			try {
				d=this.GetSessionStatus();
				int h=d;
				switch (h) {
					case 0:
						f="STATE_UNKNOWN";
						break;
					case 1:
						f="STATE_OK";
						break;
					case 2:
						f="STATE_EXPIRED";
						break;
					case 3:
						f="STATE_CANT_BE_CHANGED";
						break;
					default:
						throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
			}
			catch (ConnectionException i) {
				Exception j=i;
				throw new ErrorCodeException2((ConnectionException)j);
			}
			return (string)f;
		}
		
		public string GetSessionUser() {
			object d=server.GetSystemAttributes().GetKernelRelease();
			return (string)d;
		}
		
		public int GetSessionRole() {
			int d=server.GetSystemAttributes().GetRfcRole();
			return d;
		}
		
		/// <summary>
		/// Maps GetRfcRole: 0 gives UNKNOWN, 1 gives CLIENT and 2 gives SERVER. Anything else is
		/// rethrown as ErrorCodeException2.
		/// </summary>
		public string GetSessionRoleName() {
			int d;
			object f;
			try {
				d=this.GetSessionRole();
				int h=d;
				switch (h) {
					case 0:
						f="UNKNOWN";
						break;
					case 1:
						f="CLIENT";
						break;
					case 2:
						f="SERVER";
						break;
					default:
						throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
			}
			catch (ConnectionException i) {
				Exception j=i;
				throw new ErrorCodeException2((ConnectionException)j);
			}
			return (string)f;
		}
		
		public string GetSessionSource() {
			object d=server.GetSystemAttributes().GetConversationId();
			return (string)d;
		}
		
		public int GetSessionPriority() {
			int d=server.GetSystemAttributes().GetTraceLevel();
			return d;
		}
		
		public bool IsSessionActive() {
			bool d=server.GetSystemAttributes().GetTrace();
			return d;
		}
		
		public string GetSessionAlias() {
			object d=server.GetSystemAttributes().GetProgramName();
			return (string)d;
		}
		
		/// <summary>
		/// Hands a ConnectionSettings2 made by its parameterless constructor to SetSettings.
		/// ConfigureSession does the same with a ConnectionSettings2 built from four caller
		/// strings.
		/// </summary>
		public void ResetSession() {
			try {
				server.SetSettings(new ConnectionSettings2());
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		public void ConfigureSession(string a, string d, string f, string h) {
			try {
				server.SetSettings(new ConnectionSettings2(a, d, f, h));
			}
			catch (ConnectionException i) {
				Exception k=i;
				throw new ErrorCodeException2((ConnectionException)k);
			}
		}
		
		/// <summary>
		/// The Protocol members, together with GetSessionKey and SetSessionKey, read and write the
		/// object from ((RfcConnection)server).LoadLibraryPath(). That method is called again for
		/// every get and set; this getter reads its GetClient value.
		/// </summary>
		public string GetSessionKey() {
			object d=((RfcConnection)server).LoadLibraryPath().GetClient();
			return (string)d;
		}
		
		public void SetSessionKey(string a) {
			try {
				((RfcConnection)server).LoadLibraryPath().SetClient(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Code that GetProtocolName turns into a name and that SetProtocolFromName produces from a
		/// name.
		/// </summary>
		public int GetProtocolKind() {
			int d=((RfcConnection)server).LoadLibraryPath().GetConnectionType();
			return d;
		}
		
		/// <summary>
		/// Maps codes 0 to 4 to five fixed names, the same table SetProtocolFromName reads in
		/// reverse. Any other code ends in ErrorCodeException2.
		/// </summary>
		public string GetProtocolName() {
			int d;
			object f;
			try {
				d=GetProtocolKind();
				int h=d;
				switch (h) {
					case 0:
						f="NET_WEAVER";
						break;
					case 1:
						f="CLASSIC";
						break;
					case 2:
						f="CLASSIC_UNICODE";
						break;
					case 3:
						f="SOAP";
						break;
					case 4:
						f="JAVA_CONNECTOR";
						break;
					default:
						throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
			}
			catch (ConnectionException i) {
				Exception j=i;
				throw new ErrorCodeException2((ConnectionException)j);
			}
			return (string)f;
		}
		
		public void SetProtocolKind(int a) {
			try {
				((RfcConnection)server).LoadLibraryPath().SetConnectionType(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Validates before acting. Null throws at once. Otherwise the text goes through
		/// EnumParser.TrimText, and a null result, or one for which AreEqual is false against all
		/// five names, throws with the caller's original string in the message. Only then does the
		/// if/else chain pick the code; for example, "SOAP" becomes SetProtocolKind(3), the inverse
		/// of GetProtocolName.
		/// </summary>
		public void SetProtocolFromName(string a) {
			try {
				if (a==null)
					throw new ConnectionException("The Enum string value can't be null.");
				string d;
				if ((d=(string)EnumParser.TrimText<string>(a, 120, 113))==null || (!MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "NET_WEAVER", '\u0234', '\u0209') && !MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "CLASSIC", '\u0394', '\u03A9') && !MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "CLASSIC_UNICODE", '\u0224', '\u0219') && !MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "SOAP", '\u0246', '\u027B') && !MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "JAVA_CONNECTOR", '\u00F6', '\u00CB')))
					throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
				if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "NET_WEAVER", '\u0234', '\u0209'))
					SetProtocolKind(0);
				else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "CLASSIC", '\u0394', '\u03A9'))
					SetProtocolKind(1);
				else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "CLASSIC_UNICODE", '\u0224', '\u0219'))
					SetProtocolKind(2);
				else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "SOAP", '\u0246', '\u027B'))
					SetProtocolKind(3);
				else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "JAVA_CONNECTOR", '\u00F6', '\u00CB'))
					SetProtocolKind(4);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		public string GetProtocolLabel() {
			object d=((RfcConnection)server).LoadLibraryPath().GetDestination();
			return (string)d;
		}
		
		public void SetProtocolLabel(string a) {
			try {
				((RfcConnection)server).LoadLibraryPath().SetDestination(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Reads GetFrameworkLabel, while SetProtocolOwner writes through SetGatewayHost, so this
		/// getter and setter use different accessors.
		/// </summary>
		public string GetProtocolOwner() {
			object d=((RfcConnection)server).LoadLibraryPath().GetFrameworkLabel();
			return (string)d;
		}
		
		public void SetProtocolOwner(string a) {
			try {
				((RfcConnection)server).LoadLibraryPath().SetGatewayHost(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Reads GetGatewayService; SetProtocolTag writes the same field with SetGatewayService.
		/// </summary>
		public string GetProtocolTag() {
			object d=((RfcConnection)server).LoadLibraryPath().GetGatewayService();
			return (string)d;
		}
		
		public void SetProtocolTag(string a) {
			try {
				((RfcConnection)server).LoadLibraryPath().SetGatewayService(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Reads GetLookupText, while SetProtocolLines writes SetAppServerHost.
		/// </summary>
		public string GetProtocolLines() {
			object d=((RfcConnection)server).LoadLibraryPath().GetLookupText();
			return (string)d;
		}
		
		public void SetProtocolLines(string a) {
			try {
				((RfcConnection)server).LoadLibraryPath().SetAppServerHost(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		public string GetProtocolId() {
			object d=((RfcConnection)server).LoadLibraryPath().GetLanguage();
			return (string)d;
		}
		
		public void SetProtocolId(string a) {
			try {
				((RfcConnection)server).LoadLibraryPath().SetLanguage(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Passes the value straight from GetPassword of the parameter object. SetProtocolAlias
		/// stores its argument with SetPassword, with no further handling here.
		/// </summary>
		public string GetProtocolAlias() {
			object d=((RfcConnection)server).LoadLibraryPath().GetPassword();
			return (string)d;
		}
		
		public void SetProtocolAlias(string a) {
			try {
				((RfcConnection)server).LoadLibraryPath().SetPassword(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		public string GetProtocolNote() {
			object d=((RfcConnection)server).LoadLibraryPath().GetAuxiliaryText();
			return (string)d;
		}
		
		public void SetProtocolNote(string a) {
			try {
				((RfcConnection)server).LoadLibraryPath().SetAuxiliaryText(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Returns an int system number, unlike GetSessionId, which returns the attributes object's
		/// system number as a string.
		/// </summary>
		public int GetProtocolLevel() {
			int d=((RfcConnection)server).LoadLibraryPath().GetSystemNumber();
			return d;
		}
		
		public void SetProtocolLevel(int a) {
			try {
				((RfcConnection)server).LoadLibraryPath().SetSystemNumber(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		public string GetProtocolRegion() {
			object d=((RfcConnection)server).LoadLibraryPath().GetUser();
			return (string)d;
		}
		
		public void SetProtocolRegion(string a) {
			try {
				((RfcConnection)server).LoadLibraryPath().SetUser(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Reads GetTableCount through the RfcConnection cast. SetSessionLevel writes with
		/// SetTableCount on the server field directly.
		/// </summary>
		public int GetProtocolCount() {
			int d=((RfcConnection)server).GetTableCount();
			return d;
		}
		
		public void SetSessionLevel(int a) {
			try {
				server.SetTableCount(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Returns the current table index; SetSessionSize changes it through SelectTable.
		/// </summary>
		public int GetSessionSize() {
			int d=server.GetCurrentTableIndex();
			return d;
		}
		
		public void SetSessionSize(int a) {
			try {
				server.SelectTable(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Returns GetCurrentTableName, while SetSessionCode calls SetFieldName.
		/// </summary>
		public string GetSessionCode() {
			object d=server.GetCurrentTableName();
			return (string)d;
		}
		
		public void SetSessionCode(string a) {
			try {
				server.SetFieldName(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Returns the field count of the current table as reported by the server.
		/// </summary>
		public int GetSessionIndex() {
			int d=server.GetCurrentTableFieldCount();
			return d;
		}
		
		/// <summary>
		/// Reads the timeout back through GetTimeoutSeconds. The constructor starts it at 60
		/// through the same SetTimeout call this setter pair uses.
		/// </summary>
		public int GetSessionOffset() {
			int d=server.GetTimeoutSeconds();
			return d;
		}
		
		public void SetSessionOffset(int a) {
			try {
				server.SetTimeout(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Reads the mode through the RfcConnection cast; SetTransactionMode writes it with
		/// SelectRow on the server field.
		/// </summary>
		public int GetTransactionMode() {
			int d=((RfcConnection)server).GetTransactionMode();
			return d;
		}
		
		/// <summary>
		/// Maps two codes: 0 gives NOT_TRANSACTIONAL and 1 gives TRANSACTIONAL. For example, 2 ends
		/// in ErrorCodeException2 with "The Enum value '2' is invalid."
		/// </summary>
		public string GetTransactionModeName() {
			int d;
			object f;
			try {
				d=GetTransactionMode();
				int h=d;
				switch (h) {
					case 0:
						f="NOT_TRANSACTIONAL";
						break;
					case 1:
						f="TRANSACTIONAL";
						break;
					default:
						throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
			}
			catch (ConnectionException i) {
				Exception j=i;
				throw new ErrorCodeException2((ConnectionException)j);
			}
			return (string)f;
		}
		
		/// <summary>
		/// Writes the mode with server.SelectRow, the same call the constructor made with
		/// OptionNone.
		/// </summary>
		public void SetTransactionMode(int a) {
			try {
				server.SelectRow(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Follows the same validate-then-dispatch steps as SetProtocolFromName, with two names.
		/// For example, "TRANSACTIONAL" leads to SetTransactionMode(1) and so to SelectRow(1).
		/// </summary>
		public void SetTransactionModeFromName(string a) {
			try {
				if (a==null)
					throw new ConnectionException("The Enum string value can't be null.");
				string d;
				if ((d=(string)EnumParser.TrimText<string>(a, 994, 1003))==null || (!MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "NOT_TRANSACTIONAL", '\u0106', '\u013B') && !MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "TRANSACTIONAL", '\u00AD', '\u0090')))
					throw new ConnectionException("The Enum string value '"+a+"' is invalid.");
				if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "NOT_TRANSACTIONAL", '\u0106', '\u013B'))
					SetTransactionMode(0);
				else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(d, "TRANSACTIONAL", '\u00AD', '\u0090'))
					SetTransactionMode(1);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Aborts the current call with the given text.
		/// </summary>
		public void AbortCall(string a) {
			// Wraps a ConnectionException from the server the same way the setters do.
			try {
				server.AbortCall(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Forwards the three strings unchanged, in order, to server.RegisterServer.
		/// </summary>
		public void AddSessionRecord(string a, string d, string f) {
			try {
				server.RegisterServer(a, d, f);
			}
			catch (ConnectionException i) {
				Exception h=i;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// Forwards the name and int to server.AddReceiveParam.
		/// </summary>
		public void SetSessionEntry(string a, int d) {
			try {
				server.AddReceiveParam(a, d);
			}
			catch (ConnectionException h) {
				Exception f=h;
				throw new ErrorCodeException2((ConnectionException)f);
			}
		}
		
		/// <summary>
		/// Forwards two strings and an int to server.AddImportParam.
		/// </summary>
		public void SetSessionPair(string a, string d, int f) {
			try {
				server.AddImportParam(a, d, f);
			}
			catch (ConnectionException i) {
				Exception h=i;
				throw new ErrorCodeException2((ConnectionException)h);
			}
		}
		
		/// <summary>
		/// Runs server.Disconnect2() and rethrows any ConnectionException as ErrorCodeException2.
		/// </summary>
		public void CommitSession() {
			try {
				server.Disconnect2();
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Looks up a through server.GetConfigValue. The final (string) cast sits outside the try,
		/// so a non-string result throws InvalidCastException unwrapped.
		/// </summary>
		public string GetSessionSetting(string a) {
			object d;
			try {
				d=server.GetConfigValue(a);
			}
			catch (ConnectionException f) {
				Exception h=f;
				throw new ErrorCodeException2((ConnectionException)h);
			}
			return (string)d;
		}
		
		/// <summary>
		/// Runs server.WaitShort() and wraps any ConnectionException.
		/// </summary>
		public void BeginSession() {
			try {
				server.WaitShort();
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Runs server.FetchAttributes() and wraps any ConnectionException.
		/// </summary>
		public void EndSession() {
			try {
				server.FetchAttributes();
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Passes both strings to server.InstallFunction.
		/// </summary>
		public void SetSessionAttribute(string a, string d) {
			try {
				server.InstallFunction(a, d);
			}
			catch (ConnectionException h) {
				Exception f=h;
				throw new ErrorCodeException2((ConnectionException)f);
			}
		}
		
		/// <summary>
		/// Runs server.Abort() and wraps any ConnectionException.
		/// </summary>
		public void FlushSession() {
			try {
				server.Abort();
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Passes a to server.RaiseException. A ConnectionException that call throws reaches the
		/// caller as ErrorCodeException2.
		/// </summary>
		public void RemoveSession(string a) {
			try {
				server.RaiseException(a);
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Calls server.GetSigningCertificate() and discards the result. Only that call's side
		/// effects and any wrapped ConnectionException matter here.
		/// </summary>
		public void CloseSession() {
			try {
				server.GetSigningCertificate();
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Calls server.GetEncryptionType() and discards the result, wrapping any
		/// ConnectionException.
		/// </summary>
		public void OpenSession() {
			try {
				server.GetEncryptionType();
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Calls server.GenerateKeyParameters() and wraps any ConnectionException.
		/// </summary>
		public void DisposeSession() {
			try {
				server.GenerateKeyParameters();
			}
			catch (ConnectionException f) {
				Exception d=f;
				throw new ErrorCodeException2((ConnectionException)d);
			}
		}
		
		/// <summary>
		/// Each callback forwards its arguments to one fixed IConnectionEvents method when a
		/// listener is set, and does nothing otherwise. Being virtual, a subclass can replace the
		/// forwarding. The listener method reached does not share the callback's name, so check the
		/// mapping: this one calls HandleFlagsChanged.
		/// </summary>
		public virtual void NotifyFlagsChanged(string a, bool[] d) {
			if (listener!=null) {
				listener.HandleFlagsChanged(a, d);
			}
		}
		
		/// <summary>
		/// Forwards a to OnInfo.
		/// </summary>
		public virtual void NotifyNameRemoved(string a) {
			if (listener!=null) {
				listener.OnInfo(a);
			}
		}
		
		/// <summary>
		/// Forwards a to OnError.
		/// </summary>
		public virtual void NotifyNameAdded(string a) {
			if (listener!=null) {
				listener.OnError(a);
			}
		}
		
		/// <summary>
		/// Passes the int and the string, in the same order, to OnCodeReceived.
		/// </summary>
		public virtual void NotifyItemChanged(int a, string d) {
			if (listener!=null) {
				listener.OnCodeReceived(a, d);
			}
		}
		
		/// <summary>
		/// Passes the three strings unchanged, in order, to OnRequestComplete.
		/// </summary>
		public virtual void NotifyItemMoved(string a, string d, string f) {
			if (listener!=null) {
				listener.OnRequestComplete(a, d, f);
			}
		}
		
		/// <summary>
		/// Forwards a to OnOpen.
		/// </summary>
		public virtual void NotifyItemRemoved(string a) {
			if (listener!=null) {
				listener.OnOpen(a);
			}
		}
		
		/// <summary>
		/// Forwards a to OnClose.
		/// </summary>
		public virtual void NotifyItemCleared(string a) {
			if (listener!=null) {
				listener.OnClose(a);
			}
		}
		
		/// <summary>
		/// Reaches OnStart with no arguments; NotifyShutdown below reaches OnStop the same way.
		/// </summary>
		public virtual void NotifyReset() {
			if (listener!=null) {
				listener.OnStart();
			}
		}
		
		public virtual void NotifyShutdown() {
			if (listener!=null) {
				listener.OnStop();
			}
		}
		
		/// <summary>
		/// Forwards a to OnData.
		/// </summary>
		public virtual void NotifyUpdate(string a) {
			if (listener!=null) {
				listener.OnData(a);
			}
		}
		
		/// <summary>
		/// Forwards a to OnTimeout.
		/// </summary>
		public virtual void NotifyRefresh(string a) {
			if (listener!=null) {
				listener.OnTimeout(a);
			}
		}
	}
}
