/*
 * Wraps one connection object, created in the constructor, behind flat get, set and action
 * methods, and forwards callbacks from that connection to an optional listener. Getters, setters
 * and actions all reach the connection through the state field, so calling them after Dispose, or
 * after a constructor whose connection creation failed, dereferences a null connection. Three
 * index-addressed lists (columns, import parameters, export parameters) and three certificate-like
 * objects (encryption type, attachments, signing certificate) are each exposed through parallel
 * families of Field, Parameter, Option, Payload/Archive, Spool and Cache members. Members that
 * write to the connection or run a connection action convert a ConnectionException into
 * ErrorCodeException2, while plain getters and the list add, remove, clear and count calls let
 * exceptions pass unchanged. Format and Parse members convert between integer codes and fixed
 * upper-case names, and throw for codes or names outside their tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuadeRix {

	/// <summary>
	/// Implements ISessionHandle, IClientSession and IDisposable over a single connection. It hands
	/// itself to the connection's constructor and releases the connection in Dispose.
	/// </summary>
	internal class SessionWrapper : ISessionHandle, IClientSession, IDisposable {
		/// <summary>
		/// Off (0) and On (1) are transaction-mode codes. The constructor passes Off,
		/// FormatTransactionMode maps 0 to NOT_TRANSACTIONAL and 1 to TRANSACTIONAL, and
		/// ParseTransactionMode goes the other way.
		/// </summary>
		public const int Off = 0;
		public const int On = 1;

		/// <summary>
		/// Holds the connection (Connection) and the optional listener (Progress). Every connection
		/// call and every callback goes through this one field, so replacing either member affects
		/// all later calls.
		/// </summary>
		private MelmeTro.FtpportOps.MakeDirectory.OperationState state;

		/// <summary>
		/// Frees the handle through FreeHLocal only when key1 XOR key2, minus 120, is zero. For any
		/// other pair it returns without touching the handle. The handle is passed by ref, so
		/// FreeHLocal can update the caller's variable.
		/// </summary>
		internal static void ReleaseHandle(ref IntPtr handle, int key1, int key2) {
			// Worked example: key1 = 100 and key2 = 28 give 100 ^ 28 = 120, so the difference is 0
			// and the handle is freed. key1 = 100 with key2 = 29 gives 121, so nothing happens.
			if ((key1 ^ key2) - 120 == 0) {
				nsoftware.Sys.Internal.Public.NSSystem.FreeHLocal(ref handle);
			}
		}

		/// <summary>
		/// Builds a wrapper with no listener. Until SetListener supplies one, each callback member
		/// finds null and does nothing.
		/// </summary>
		public SessionWrapper() : this((IConnectionPayloadSink)null) {
		}

		/// <summary>
		/// Stores the listener before the connection exists, so the listener is already in place
		/// when the connection receives this object.
		/// </summary>
		public SessionWrapper(IConnectionPayloadSink listener) {
			// Connection is explicitly null before construction is attempted, so Dispose and the
			// null checks see null if the RfcConnection2 constructor throws.
			state.Connection = null;
			state.Progress = listener;

			// A ConnectionException from creating or configuring the connection is swallowed. If
			// the constructor threw, Connection stays null and later connection members throw
			// NullReferenceException. If one of the setters threw, the remaining settings are
			// skipped and the partly configured connection is kept.
			try {
				// Passes this wrapper for both constructor arguments. It implements ISessionHandle
				// and IClientSession, and the explicit IClientSession members at the end of the
				// class route calls made through that interface to the listener.
				state.Connection = new RfcConnection2(this, this);

				// Initial settings are an empty field name, a timeout of 60, an empty transaction
				// id and transaction mode Off. SetDirectory and SetConnectionText, SetRetryCount,
				// SetRetryLabel and SetTransactionMode later change these same four settings.
				state.Connection.SetFieldName("");
				state.Connection.SetTimeout(60);
				state.Connection.SetTransactionId("");
				state.Connection.SetTransactionMode(Off);
			} catch (ConnectionException) { }
		}

		/// <summary>
		/// Disposes the connection and nulls the field, so a second Dispose does nothing. Members
		/// that use the connection afterwards throw NullReferenceException.
		/// </summary>
		public void Dispose() {
			if (state.Connection != null) {
				state.Connection.Dispose();
				state.Connection = null;
			}
		}

		/// <summary>
		/// Can be called at any time. Passing null silences all callbacks, because each one checks
		/// the listener for null before forwarding.
		/// </summary>
		public void SetListener(IConnectionPayloadSink listener) {
			state.Progress = listener;
		}

		/// <summary>
		/// The column members work on the ArrayList returned by GetColumnInfos. These list
		/// operations have no try block, so any exception from the helpers propagates unconverted.
		/// </summary>
		public void RemoveFieldAt(int index) {
			BusException.RemoveItemAt<ArrayList>(state.Connection.GetColumnInfos(), index, 'ŷ', 'ı');
		}
		public void ClearFields() {
			ListClearer.ClearList<ArrayList>(state.Connection.GetColumnInfos(), 'ɲ', 'ȡ');
		}
		public void AddField() {
			// Creates a new default DbColumn and passes it, with the column list, to CollectState.
			// Its properties are then set through the indexed Field setters.
			SessionHandler.CollectState<ArrayList, object>(state.Connection.GetColumnInfos(), new DbColumn(), 695, 722);
		}
		public int FieldCount() {
			// Counts the column list through CountItems. The indexed Field members address
			// elements of this same list.
			int ret = Pop3Connection.CountItems<ArrayList>(state.Connection.GetColumnInfos(), 47, 'c');
			return ret;
		}
		public int GetFieldKind(int index) {
			// Each indexed getter casts the element to DbColumn. An element of another type throws
			// InvalidCastException, which is not converted the way ConnectionException is in the
			// setters.
			int ret = ((DbColumn)ListItemGetter.x<ArrayList>(state.Connection.GetColumnInfos(), index, 'ϸ', 969)).GetColumnType();
			return ret;
		}
		public int GetFieldLength(int index) {
			int ret = ((DbColumn)ListItemGetter.x<ArrayList>(state.Connection.GetColumnInfos(), index, 'ʇ', 694)).GetMaxLength();
			return ret;
		}
		public string GetFieldName(int index) {
			// The name comes back as an IEnumerable and is returned with 'as', so a non-string
			// value gives null instead of throwing.
			System.Collections.IEnumerable ret = ((DbColumn)ListItemGetter.x<ArrayList>(state.Connection.GetColumnInfos(), index, 'Ķ', 263)).GetName();
			return ret as string;
		}
		public int GetFieldScale(int index) {
			// Reads DbColumn.GetIndex. SetFieldLength writes through SetIndex, so a value set
			// there is what this getter reports, while GetFieldLength reads GetMaxLength.
			int ret = ((DbColumn)ListItemGetter.x<ArrayList>(state.Connection.GetColumnInfos(), index, 'f', 87)).GetIndex();
			return ret;
		}
		public void SetFieldLength(int index, int value) {
			// Only a ConnectionException is converted. The original is passed to the
			// ErrorCodeException2 constructor, and other exception types pass through unchanged.
			try {
				((DbColumn)ListItemGetter.x<ArrayList>(state.Connection.GetColumnInfos(), index, 'ȋ', 570)).SetIndex(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		/// <summary>
		/// Returns whatever GetData yields, cast to byte[]. A null value comes back as null, and a
		/// value of another type throws InvalidCastException.
		/// </summary>
		public byte[] GetFieldBytes(int index) {
			object ret = ((DbColumn)ListItemGetter.x<ArrayList>(state.Connection.GetColumnInfos(), index, 'ǻ', 458)).GetData();
			return (byte[])ret;
		}
		public string GetFieldText(int index) {
			IEquatable<string> ret;
			try {
				// Turns the column bytes into text through CodecHelper.GetString. It passes along
				// the object from GetSigningCertificate, called on the connection cast to
				// SessionBase. GetParameterText and GetOptionText use the same pair for their
				// lists.
				ret = CodecHelper.GetString(((DbColumn)ListItemGetter.x<ArrayList>(state.Connection.GetColumnInfos(), index, ' ', 17)).GetData(), ((SessionBase)state.Connection).GetSigningCertificate());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
			return ret as string;
		}
		/// <summary>
		/// Stores a clone of the caller's array, so later edits to data do not reach the column,
		/// and null is stored as null. The Submit, Queue, AddParameter, AddOption, Parameter,
		/// Option, Payload, Archive, Spool and Cache byte setters clone the same way. SetBuffer
		/// hands its array over without a clone.
		/// </summary>
		public void SetFieldBytes(int index, byte[] data) {
			try {
				((DbColumn)ListItemGetter.x<ArrayList>(state.Connection.GetColumnInfos(), index, '̰', 769)).SetRawBytes(data == null ? null : (byte[])data.Clone());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		/// <summary>
		/// Passes EncodingHelper.SliceBytes(data, offset, length) instead of the whole array. Every
		/// Range setter in this class uses the same helper with the same argument order.
		/// </summary>
		public void SetFieldRange(int index, byte[] data, int offset, int length) {
			try {
				((DbColumn)ListItemGetter.x<ArrayList>(state.Connection.GetColumnInfos(), index, 'ˠ', 721)).SetRawBytes(EncodingHelper.SliceBytes(data, offset, length));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		/// <summary>
		/// Stores the result of EncodingHelper.EncodeDefault(text). GetFieldText converts stored
		/// bytes back through CodecHelper.GetString, so text round-trips only as far as those two
		/// helpers agree.
		/// </summary>
		public void SetFieldText(int index, string text) {
			try {
				((DbColumn)ListItemGetter.x<ArrayList>(state.Connection.GetColumnInfos(), index, 'Ȉ', 569)).SetRawBytes(EncodingHelper.EncodeDefault(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		/// <summary>
		/// Returns the connection's IsConnected result directly, with no exception conversion.
		/// </summary>
		public bool IsAtEnd() {
			bool ret;
			ret = state.Connection.IsConnected();
			return ret;
		}

		public string GetCurrentName() {
			// Reads GetTableCount without a cast and casts the result to string, which throws
			// InvalidCastException for a non-string value. GetConnectionMode calls GetTableCount
			// through an RfcConnection cast and receives an int, so the two calls can bind to
			// different members.
			IComparable ret = state.Connection.GetTableCount();
			return (string)ret;
		}

		public void SetDirectory(string path) {
			try {
				// Writes the connection's field name, which the constructor initialised to an
				// empty string. SetConnectionText writes the same setting through an RfcConnection
				// cast.
				state.Connection.SetFieldName(path);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		/// <summary>
		/// The Parameter members mirror the column members, but address the import-parameter list
		/// from GetImportParams, whose elements are cast to BusMessage.
		/// </summary>
		public void RemoveParameterAt(int index) {
			BusException.RemoveItemAt<ArrayList>(state.Connection.GetImportParams(), index, 'ʥ', 'ˣ');
		}
		public void ClearParameters() {
			ListClearer.ClearList<ArrayList>(state.Connection.GetImportParams(), 'ß', '\u008C');
		}
		public void AddDefaultParameter() {
			// Creates a default BusMessage and hands it to CollectState with the import list, as
			// AddField does for columns.
			SessionHandler.CollectState<ArrayList, object>(state.Connection.GetImportParams(), new BusMessage(), 644, 737);
		}
		public void AddParameter(string name, byte[] data, int offset, int length) {
			// Unlike AddDefaultParameter and AddNamedParameter, this adds directly with
			// ArrayList.Add. It passes a clone of data, together with offset and length, to the
			// BusMessage constructor.
			state.Connection.GetImportParams().Add(new BusMessage(name, data == null ? null : (byte[])data.Clone(), offset, length));
		}
		public void AddNamedParameter(string name, string value, int kind) {
			// Builds a BusMessage from name, value and kind, then passes it to CollectState with
			// the import list.
			SessionHandler.CollectState<ArrayList, object>(state.Connection.GetImportParams(), new BusMessage(name, value, kind), 16, 117);
		}
		public int ParameterCount() {
			int ret = Pop3Connection.CountItems<ArrayList>(state.Connection.GetImportParams(), 480, 'Ƭ');
			return ret;
		}
		public int GetParameterDirection(int index) {
			// Parameter direction lives in the BusMessage offset. It is read here with GetOffset
			// and written by SetParameterDirection with SetOffset.
			int ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, 'Ϙ', 1001)).GetOffset();
			return ret;
		}
		public void SetParameterDirection(int index, int value) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, 'Ö', 231)).SetOffset(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetParameterName(int index) {
			// The label comes back as IEnumerable<char> and is cast through object to string, so a
			// non-string sequence throws InvalidCastException.
			IEnumerable<char> ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, 'Ř', 361)).GetLabel();
			return (string)(object)ret;
		}
		public void SetParameterName(int index, string name) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, '\u0094', 165)).SetLabel(name);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetParameterSize(int index) {
			// Parameter size is the BusMessage kind. It is read with GetKind and written with
			// SetKind by SetParameterSize.
			int ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, '˶', 711)).GetKind();
			return ret;
		}
		public void SetParameterSize(int index, int value) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, 'C', 114)).SetKind(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetParameterPrecision(int index) {
			// Reads GetFrameworkLabel, while SetParameterPrecision writes through SetFlags, so
			// getter and setter go through different BusMessage members.
			int ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, 'Ɠ', 418)).GetFrameworkLabel();
			return ret;
		}
		public void SetParameterPrecision(int index, int value) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, '̕', 804)).SetFlags(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetParameterValue(int index) {
			// Value text comes from GetDotNetLabelText, cast to string. There are no matching
			// setters for it here.
			IComparable ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, 'ǖ', 487)).GetDotNetLabelText();
			return (string)ret;
		}
		public byte[] GetParameterBytes(int index) {
			Array ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, '̑', 800)).GetBytes();
			return (byte[])ret;
		}
		public string GetParameterText(int index) {
			object ret;
			try {
				// Applies the same CodecHelper.GetString conversion as GetFieldText to the
				// BusMessage bytes from GetBytes. The result is returned with 'as', so a
				// non-string result gives null.
				ret = CodecHelper.GetString(((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, 'ʄ', 693)).GetBytes(), ((SessionBase)state.Connection).GetSigningCertificate());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
			return ret as string;
		}
		public void SetParameterBytes(int index, byte[] data) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, 'ȷ', 518)).SetBytes(data == null ? null : (byte[])data.Clone());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		/// <summary>
		/// Slices the caller's array with SliceBytes and stores the slice through SetBytes, the
		/// same member SetParameterBytes and SetParameterText write.
		/// </summary>
		public void SetParameterBytesRange(int index, byte[] data, int offset, int length) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, 'P', 97)).SetBytes(EncodingHelper.SliceBytes(data, offset, length));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetParameterText(int index, string text) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetImportParams(), index, 'Ǒ', 480)).SetBytes(EncodingHelper.EncodeDefault(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		/// <summary>
		/// The Option members repeat the Parameter members one for one against the export-parameter
		/// list from GetExportParams, with the same casts, clones and exception handling.
		/// </summary>
		public void RemoveOptionAt(int index) {
			BusException.RemoveItemAt<ArrayList>(state.Connection.GetExportParams(), index, '\u0097', 'Ñ');
		}
		public void ClearOptions() {
			ListClearer.ClearList<ArrayList>(state.Connection.GetExportParams(), 'Ȱ', 'ɣ');
		}
		public void AddDefaultOption() {
			SessionHandler.CollectState<ArrayList, object>(state.Connection.GetExportParams(), new BusMessage(), 590, 555);
		}
		public void AddOption(string name, byte[] data, int offset, int length) {
			// Adds directly with ArrayList.Add and a cloned array, just as AddParameter does for
			// the import list.
			state.Connection.GetExportParams().Add(new BusMessage(name, data == null ? null : (byte[])data.Clone(), offset, length));
		}
		public void AddNamedOption(string name, string value, int kind) {
			SessionHandler.CollectState<ArrayList, object>(state.Connection.GetExportParams(), new BusMessage(name, value, kind), 505, 412);
		}
		public int OptionCount() {
			int ret = Pop3Connection.CountItems<ArrayList>(state.Connection.GetExportParams(), 672, 'ˬ');
			return ret;
		}
		public int GetOptionDirection(int index) {
			// Option direction is stored in the BusMessage offset, read with GetOffset and written
			// with SetOffset.
			int ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'Ƃ', 435)).GetOffset();
			return ret;
		}
		public void SetOptionDirection(int index, int value) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'ȇ', 566)).SetOffset(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetOptionName(int index) {
			IEnumerable<char> ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'Ɲ', 428)).GetLabel();
			return (string)(object)ret;
		}
		public void SetOptionName(int index, string name) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'Ȃ', 563)).SetLabel(name);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetOptionSize(int index) {
			int ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'Ƣ', 403)).GetKind();
			return ret;
		}
		public void SetOptionSize(int index, int value) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'ʈ', 697)).SetKind(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetOptionPrecision(int index) {
			// As with parameters, precision is read with GetFrameworkLabel, while
			// SetOptionPrecision writes through SetFlags.
			int ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'ł', 371)).GetFrameworkLabel();
			return ret;
		}
		public void SetOptionPrecision(int index, int value) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'Ħ', 279)).SetFlags(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetOptionValue(int index) {
			IConvertible ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'Ų', 323)).GetDotNetLabelText();
			// Value text from GetDotNetLabelText, cast through object to string, so a non-string
			// value throws InvalidCastException.
			return (string)(object)ret;
		}
		public byte[] GetOptionBytes(int index) {
			object ret = ((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'Ž', 332)).GetBytes();
			return (byte[])ret;
		}
		public string GetOptionText(int index) {
			IComparable ret;
			try {
				// Same conversion as GetParameterText, applied to the export list. Here the result
				// is cast rather than taken with 'as', so a non-string result throws.
				ret = CodecHelper.GetString(((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'Ć', 311)).GetBytes(), ((SessionBase)state.Connection).GetSigningCertificate());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
			return (string)(object)ret;
		}
		public void SetOptionBytes(int index, byte[] data) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'ʙ', 680)).SetBytes(data == null ? null : (byte[])data.Clone());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetOptionBytesRange(int index, byte[] data, int offset, int length) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'ř', 360)).SetBytes(EncodingHelper.SliceBytes(data, offset, length));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetOptionText(int index, string text) {
			try {
				((BusMessage)ListItemGetter.x<ArrayList>(state.Connection.GetExportParams(), index, 'Ŋ', 379)).SetBytes(EncodingHelper.EncodeDefault(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetStatusCode() {
			int ret;
			// Returns the connection's row count.
			ret = state.Connection.GetRowCount();
			return ret;
		}
		public void SetMode(int mode) {
			try {
				// The mode is forwarded to SetFieldOffset unchanged.
				state.Connection.SetFieldOffset(mode);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public byte[] GetBufferBytes() {
			// Returns the current row data cast to byte[]. A null value stays null, and another
			// array type throws InvalidCastException.
			Array ret = state.Connection.GetRowData();
			return (byte[])ret;
		}
		public void SetBuffer(byte[] data) {
			try {
				// Passes the caller's array straight to SetRowData, without the Clone the other
				// byte setters use. Whether later edits to data are seen therefore depends on
				// SetRowData.
				state.Connection.SetRowData(data);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetBufferRange(byte[] data, int offset, int length) {
			try {
				// Stores a slice from SliceBytes, and SetBufferText below stores EncodeDefault
				// output, both through the same SetRowData call.
				state.Connection.SetRowData(EncodingHelper.SliceBytes(data, offset, length));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetBufferText(string text) {
			try {
				state.Connection.SetRowData(EncodingHelper.EncodeDefault(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetFlags() {
			int ret;
			// Pairs with SetFlags: this reads GetCurrentRowIndex, and SetFlags passes its argument
			// to SelectRow.
			ret = state.Connection.GetCurrentRowIndex();
			return ret;
		}
		public void SetFlags(int flags) {
			try {
				state.Connection.SelectRow(flags);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The system-attribute getters each read one value from GetSystemAttributes on the
		/// connection cast to RfcConnection. The plain getters catch nothing, and this group has no
		/// setters.
		/// </summary>
		public string GetHostName() {
			object ret;
			// Throws InvalidCastException if the connection is not an RfcConnection, and that
			// exception is not converted.
			ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetDestination();
			return (string)ret;
		}

		public string GetUserName() {
			// Returns the own-host attribute. 'as' turns a non-string value into null.
			object ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetOwnHost();
			return ret as string;
		}

		public string GetPassword() {
			// Returns the partner-host attribute, cast through object to string.
			IConvertible ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetPartnerHost();
			return (string)(object)ret;
		}

		public string GetDomain() {
			// Returns the system-number attribute as a string.
			IEquatable<string> ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetSystemNumber();
			return (string)ret;
		}

		public string GetRemotePath() {
			IComparable<string> ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetSystemId();
			return ret as string;
		}

		public string GetLocalPath() {
			IComparable ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetClient();
			return (string)ret;
		}

		public string GetTargetName() {
			System.Collections.IEnumerable ret;
			ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetUser();
			return (string)(object)ret;
		}

		public string GetLabel() {
			IConvertible ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetLanguage();
			return ret as string;
		}

		/// <summary>
		/// Integer partner type, which FormatServerKind turns into a name.
		/// </summary>
		public int GetServerKind() {
			int ret;
			ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetPartnerType();
			return ret;
		}

		public string FormatServerKind() {
			int ret;
			try {
				// GetServerKind runs inside the try, so a ConnectionException from it is converted
				// as well. For a code outside 0 to 5, for example 6, the default case throws a
				// ConnectionException that the catch below immediately rethrows as
				// ErrorCodeException2.
				ret = this.GetServerKind();
				switch(ret) {
					case 0:
						return "UNKNOWN";
					case 1:
						return "R2SERVER";
					case 2:
						return "R3SERVER";
					case 3:
						return "EXTERNAL";
					case 4:
						return "REGISTERED_EXTERNAL";
					case 5:
						return "SHM";
					default:
						// JoinValues receives the prefix, the code and the suffix to build the
						// message.
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", ret, "' is invalid.", 351, 319));
				}
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetVersionText() {
			ICloneable ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetIsoLanguage();
			return ret as string;
		}

		public int GetPort() {
			int ret;
			ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetCodepage();
			return ret;
		}

		public string GetAuthority() {
			System.Collections.IEnumerable ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetPartnerCodepage();
			return ret as string;
		}

		public string GetSignature() {
			IComparable ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetRelease();
			return (string)ret;
		}

		public int GetProtocolKind() {
			int ret;
			// RFC type code, named by FormatProtocolKind over the same 0 to 5 range as
			// FormatServerKind.
			ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetRfcType();
			return ret;
		}

		public string FormatProtocolKind() {
			int ret;
			try {
				// For example, code 3 returns EXTERNAL. A code above 5 or below 0 leaves as
				// ErrorCodeException2.
				ret = this.GetProtocolKind();
				switch(ret) {
					case 0:
						return "UNKNOWN";
					case 1:
						return "R2SERVER";
					case 2:
						return "R3SERVER";
					case 3:
						return "EXTERNAL";
					case 4:
						return "REGESTERED_EXTERNAL";
					case 5:
						return "SHM";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", ret, "' is invalid.", 923, 1019));
				}
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSecret() {
			IConvertible ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetPartnerRelease();
			return (string)(object)ret;
		}

		public int GetStateCode() {
			int ret;
			// Password-state code from 0 to 3, named by FormatStateCode.
			ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetPasswordState();
			return ret;
		}

		public string FormatStateCode() {
			int ret;
			try {
				// For example, 2 returns STATE_EXPIRED, while 4 or a negative code throws and is
				// converted like the other Format members.
				ret = this.GetStateCode();
				switch(ret) {
					case 0:
						return "STATE_UNKNOWN";
					case 1:
						return "STATE_OK";
					case 2:
						return "STATE_EXPIRED";
					case 3:
						return "STATE_CANT_BE_CHANGED";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", ret, "' is invalid.", 258, 354));
				}
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetTokenText() {
			IEquatable<string> ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetKernelRelease();
			return (string)ret;
		}

		public int GetKindCode() {
			int ret;
			// RFC role code from 0 to 2, named by FormatKindCode.
			ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetRfcRole();
			return ret;
		}

		public string FormatKindCode() {
			int ret;
			try {
				// 1 returns CLIENT and 2 returns SERVER. Any other code throws.
				ret = this.GetKindCode();
				switch(ret) {
					case 0:
						return "UNKNOWN";
					case 1:
						return "CLIENT";
					case 2:
						return "SERVER";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", ret, "' is invalid.", 579, 547));
				}
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetPathLabel() {
			IComparable ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetConversationId();
			return (string)ret;
		}

		public int GetLimit() {
			int ret;
			// Trace level as an int. IsEnabled reads the separate trace flag.
			ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetTraceLevel();
			return ret;
		}

		public bool IsEnabled() {
			bool ret;
			ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetTrace();
			return ret;
		}

		public string GetDescription() {
			object ret;
			ret = ((RfcConnection)state.Connection).GetSystemAttributes().GetProgramName();
			return ret as string;
		}

		/// <summary>
		/// Replaces the connection settings with a new ConnectionSettings2 built without arguments.
		/// OpenWith builds one from its four strings in the order given.
		/// </summary>
		public void Open() {
			try {
				state.Connection.SetSettings(new ConnectionSettings2());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void OpenWith(string first, string second, string third, string fourth) {
			try {
				state.Connection.SetSettings(new ConnectionSettings2(first, second, third, fourth));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSessionName() {
			object ret;
			// The login-parameter members call LoadLibraryPath on each use instead of keeping the
			// object it returns.
			ret = state.Connection.LoadLibraryPath().GetClient();
			return (string)ret;
		}

		public void SetSessionName(string value) {
			try {
				state.Connection.LoadLibraryPath().SetClient(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetSessionKind() {
			int ret;
			// Connection-type code from 0 to 4, named by FormatSessionKind and settable by name
			// through ParseSessionKind.
			ret = state.Connection.LoadLibraryPath().GetConnectionType();
			return ret;
		}

		public string FormatSessionKind() {
			int ret;
			try {
				// 0 returns NET_WEAVER and 4 returns JAVA_CONNECTOR. 5 or above, or a negative
				// code, throws.
				ret = this.GetSessionKind();
				switch(ret) {
					case 0:
						return "NET_WEAVER";
					case 1:
						return "CLASSIC";
					case 2:
						return "CLASSIC_UNICODE";
					case 3:
						return "SOAP";
					case 4:
						return "JAVA_CONNECTOR";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", ret, "' is invalid.", 930, 962));
				}
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSessionKind(int kind) {
			try {
				state.Connection.LoadLibraryPath().SetConnectionType(kind);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Rejects null before trimming. Otherwise it compares the text from TrimText against each
		/// name in turn, and the first match sets its code. For example, CLASSIC calls
		/// SetSessionKind(1), which FormatSessionKind maps back to CLASSIC.
		/// </summary>
		public void ParseSessionKind(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// A null result from TrimText skips every comparison and falls through to the
				// invalid-value exception.
				string name = EnumParser.TrimText<string>(value, 345, 336) as string;
				if (name != null) {
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NET_WEAVER", '\t', '4')) {
						SetSessionKind(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "CLASSIC", '˗', '˪')) {
						SetSessionKind(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "CLASSIC_UNICODE", 'ơ', 'Ɯ')) {
						SetSessionKind(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOAP", 'Ä', 'ù')) {
						SetSessionKind(3);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "JAVA_CONNECTOR", 'Ɩ', 'ƫ')) {
						SetSessionKind(4);
						return;
					}
				}
				// The message quotes the value as passed in, before trimming.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSessionId() {
			object ret;
			ret = state.Connection.LoadLibraryPath().GetDestination();
			return (string)ret;
		}

		public void SetSessionId(string value) {
			try {
				state.Connection.LoadLibraryPath().SetDestination(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSessionOwner() {
			System.Collections.IEnumerable ret;
			// Reads GetFrameworkLabel, while SetSessionOwner writes SetGatewayHost, so this getter
			// and that setter go through different members.
			ret = state.Connection.LoadLibraryPath().GetFrameworkLabel();
			return ret as string;
		}

		public void SetSessionOwner(string value) {
			try {
				state.Connection.LoadLibraryPath().SetGatewayHost(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSessionTag() {
			IEquatable<string> ret;
			// Gateway service, read and written through the same pair of members by this getter
			// and SetSessionTag.
			ret = state.Connection.LoadLibraryPath().GetGatewayService();
			return ret as string;
		}

		public void SetSessionTag(string value) {
			try {
				state.Connection.LoadLibraryPath().SetGatewayService(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSessionUri() {
			// Reads GetLookupText, while SetSessionUri writes SetAppServerHost.
			IComparable ret = state.Connection.LoadLibraryPath().GetLookupText();
			return ret as string;
		}

		public void SetSessionUri(string value) {
			try {
				state.Connection.LoadLibraryPath().SetAppServerHost(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSessionRealm() {
			IComparable ret = state.Connection.LoadLibraryPath().GetLanguage();
			return ret as string;
		}

		public void SetSessionRealm(string value) {
			try {
				state.Connection.LoadLibraryPath().SetLanguage(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSessionDisplay() {
			object ret;
			// Reads GetPassword from the login parameters, cast to string. SetSessionDisplay
			// writes SetPassword.
			ret = state.Connection.LoadLibraryPath().GetPassword();
			return (string)ret;
		}

		public void SetSessionDisplay(string value) {
			try {
				state.Connection.LoadLibraryPath().SetPassword(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSessionSecret() {
			ICloneable ret;
			ret = state.Connection.LoadLibraryPath().GetAuxiliaryText();
			return ret as string;
		}

		public void SetSessionSecret(string value) {
			try {
				state.Connection.LoadLibraryPath().SetAuxiliaryText(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetSessionFlags() {
			int ret;
			// Session flags are the system number, read and written as an int.
			ret = state.Connection.LoadLibraryPath().GetSystemNumber();
			return ret;
		}

		public void SetSessionFlags(int value) {
			try {
				state.Connection.LoadLibraryPath().SetSystemNumber(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSessionLabel() {
			IEnumerable<char> ret = state.Connection.LoadLibraryPath().GetUser();
			return (string)(object)ret;
		}

		public void SetSessionLabel(string value) {
			try {
				state.Connection.LoadLibraryPath().SetUser(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}
		public void SubmitEmpty() {
			try {
				// Each Submit overload builds a CertificateRecord and hands it to SetFunction. The
				// overloads differ only in which arguments are strings and which are byte arrays,
				// and every byte-array argument is cloned first.
				state.Connection.SetFunction(new CertificateRecord());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SubmitText(string text) {
			try {
				state.Connection.SetFunction(new CertificateRecord(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SubmitBytes(byte[] data) {
			try {
				state.Connection.SetFunction(new CertificateRecord(data == null ? null : (byte[])data.Clone()));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SubmitRecord(int kind, string store, string password, string subject) {
			try {
				state.Connection.SetFunction(new CertificateRecord(kind, store, password, subject));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SubmitRecordBytes(int kind, string store, string password, byte[] subject) {
			try {
				state.Connection.SetFunction(new CertificateRecord(kind, store, password, subject == null ? null : (byte[])subject.Clone()));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SubmitBytesRecord(int kind, byte[] store, string password, string subject) {
			try {
				state.Connection.SetFunction(new CertificateRecord(kind, store == null ? null : (byte[])store.Clone(), password, subject));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SubmitDualBytes(int kind, byte[] store, string password, byte[] subject) {
			try {
				state.Connection.SetFunction(new CertificateRecord(kind, store == null ? null : (byte[])store.Clone(), password, subject == null ? null : (byte[])subject.Clone()));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetPayloadText() {
			System.Collections.IEnumerable ret;
			// The Payload and Archive members read and write the object from GetEncryptionType.
			// The Spool members make the same calls on GetAttachments and the Cache members on
			// GetSigningCertificate, though the wrapper names differ between the groups.
			ret = state.Connection.GetEncryptionType().GetValidFromText();
			return ret as string;
		}

		public byte[] GetPayloadBytes() {
			object ret;
			ret = state.Connection.GetEncryptionType().GetExportData();
			return (byte[])ret;
		}

		public void SetPayloadBytes(byte[] data) {
			try {
				// LoadFromData receives a clone. SetPayloadRange and SetPayloadText feed the same
				// call with a slice or with encoded text.
				state.Connection.GetEncryptionType().LoadFromData(data == null ? null : (byte[])data.Clone());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetPayloadRange(byte[] data, int offset, int length) {
			try {
				state.Connection.GetEncryptionType().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetPayloadText(string text) {
			try {
				state.Connection.GetEncryptionType().LoadFromData(EncodingHelper.EncodeDefault(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetArchiveName() {
			ICloneable ret;
			// GetArchiveName reads GetValidToText, while SetArchiveName writes
			// SetEnhancedKeyUsage, the member GetArchiveLabel reads.
			ret = state.Connection.GetEncryptionType().GetValidToText();
			return ret as string;
		}

		public string GetArchiveLabel() {
			IConvertible ret = state.Connection.GetEncryptionType().GetEnhancedKeyUsage();
			return ret as string;
		}

		public void SetArchiveName(string value) {
			try {
				state.Connection.GetEncryptionType().SetEnhancedKeyUsage(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetArchiveSecret() {
			IEquatable<string> ret;
			ret = state.Connection.GetEncryptionType().GetSshPublicKey();
			return ret as string;
		}

		public string GetArchiveTag() {
			object ret;
			ret = state.Connection.GetEncryptionType().GetSerialNumber();
			return (string)ret;
		}

		public string GetArchiveRealm() {
			object ret;
			ret = state.Connection.GetEncryptionType().GetTextData();
			return ret as string;
		}

		public bool IsArchiveReady() {
			bool ret;
			// Reports HasPrivateKey on the encryption-type object.
			ret = state.Connection.GetEncryptionType().HasPrivateKey();
			return ret;
		}

		public string GetArchiveUri() {
			ICloneable ret;
			ret = state.Connection.GetEncryptionType().GetKeyContainer();
			return ret as string;
		}

		public string GetArchiveOwner() {
			ICloneable ret;
			ret = state.Connection.GetEncryptionType().GetCharData();
			return (string)(object)ret;
		}

		public string GetArchiveId() {
			IComparable<string> ret = state.Connection.GetEncryptionType().GetKeyAlgorithmName();
			return (string)ret;
		}

		public void SetArchiveId(string value) {
			try {
				state.Connection.GetEncryptionType().SetKeyAlgorithm(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetArchiveCount() {
			int ret;
			// GetArchiveCount returns GetVersion as an int.
			ret = state.Connection.GetEncryptionType().GetVersion();
			return ret;
		}

		public string GetArchiveDisplay() {
			IConvertible ret = state.Connection.GetEncryptionType().GetFriendlyName();
			return (string)(object)ret;
		}

		public string GetArchiveEntries() {
			System.Collections.IEnumerable ret;
			ret = state.Connection.GetEncryptionType().GetSubjectSummary();
			return (string)(object)ret;
		}

		public byte[] GetArchiveBytes() {
			object ret;
			ret = state.Connection.GetEncryptionType().GetStoreBytes();
			// Uses 'as', so a non-byte[] value gives null instead of throwing. GetSpoolBytesOut
			// uses a cast and would throw.
			return ret as byte[];
		}

		public void SetArchiveBytes(byte[] data) {
			try {
				state.Connection.GetEncryptionType().SetStoreData(data == null ? null : (byte[])data.Clone());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetArchiveRange(byte[] data, int offset, int length) {
			try {
				state.Connection.GetEncryptionType().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetArchiveText(string text) {
			try {
				state.Connection.GetEncryptionType().SetStoreData(EncodingHelper.EncodeDefault(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetArchiveTitle() {
			// GetArchiveTitle reads GetDotNetLabelText, while SetArchiveTitle writes SetStorePath.
			IConvertible ret = state.Connection.GetEncryptionType().GetDotNetLabelText();
			return ret as string;
		}

		public void SetArchiveTitle(string value) {
			try {
				state.Connection.GetEncryptionType().SetStorePath(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetArchiveMode() {
			int ret;
			// Store-type code from 0 to 17, named by FormatArchiveMode and set by name through
			// ParseArchiveMode.
			ret = state.Connection.GetEncryptionType().GetStoreType();
			return ret;
		}

		public string FormatArchiveMode() {
			int ret;
			try {
				// Codes 0 to 17 map to fixed names, for example 10 to SSHPUBLIC_KEY_BLOB and 13 to
				// SSHPUBLIC_KEY_FILE. 18 or any negative code throws and is converted to
				// ErrorCodeException2.
				ret = this.GetArchiveMode();
				switch(ret) {
					case 0:
						return "USER";
					case 1:
						return "MACHINE";
					case 2:
						return "PFXFILE";
					case 3:
						return "PFXBLOB";
					case 4:
						return "JKSFILE";
					case 5:
						return "JKSBLOB";
					case 6:
						return "PEMKEY_FILE";
					case 7:
						return "PEMKEY_BLOB";
					case 8:
						return "PUBLIC_KEY_FILE";
					case 9:
						return "PUBLIC_KEY_BLOB";
					case 10:
						return "SSHPUBLIC_KEY_BLOB";
					case 11:
						return "P7BFILE";
					case 12:
						return "P7BBLOB";
					case 13:
						return "SSHPUBLIC_KEY_FILE";
					case 14:
						return "PPKFILE";
					case 15:
						return "PPKBLOB";
					case 16:
						return "XMLFILE";
					case 17:
						return "XMLBLOB";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", ret, "' is invalid.", 832, 800));
				}
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetArchiveMode(int mode) {
			try {
				state.Connection.GetEncryptionType().SetStoreType(mode);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Uses the same null and trim handling as ParseSessionKind, but matches through a
		/// dictionary instead of a chain of comparisons.
		/// </summary>
		public void ParseArchiveMode(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = EnumParser.TrimText<string>(value, 607, 598) as string;
				if (name != null) {
					// The table is built on first use and kept in LookupTables, where every
					// wrapper shares it. Two threads arriving together may each build one, and
					// both tables hold the same 18 entries.
					if (LookupTables.LookupTable150 == null) {
						// The capacity of 18 matches the entries added. The default string
						// comparer makes lookups ordinal and case-sensitive on the text TrimText
						// returns.
						Dictionary<string, int> modes = new Dictionary<string, int>(18);
						modes.Add("USER", 0);
						modes.Add("MACHINE", 1);
						modes.Add("PFXFILE", 2);
						modes.Add("PFXBLOB", 3);
						modes.Add("JKSFILE", 4);
						modes.Add("JKSBLOB", 5);
						modes.Add("PEMKEY_FILE", 6);
						modes.Add("PEMKEY_BLOB", 7);
						modes.Add("PUBLIC_KEY_FILE", 8);
						modes.Add("PUBLIC_KEY_BLOB", 9);
						modes.Add("SSHPUBLIC_KEY_BLOB", 10);
						modes.Add("P7BFILE", 11);
						modes.Add("P7BBLOB", 12);
						modes.Add("SSHPUBLIC_KEY_FILE", 13);
						modes.Add("PPKFILE", 14);
						modes.Add("PPKBLOB", 15);
						modes.Add("XMLFILE", 16);
						modes.Add("XMLBLOB", 17);
						LookupTables.LookupTable150 = modes;
					}
					int mode;
					// For example, PEMKEY_BLOB finds 7 and calls SetArchiveMode(7), which
					// FormatArchiveMode turns back into PEMKEY_BLOB. An unknown name falls through
					// to the exception.
					if (LookupTables.LookupTable150.TryGetValue(name, out mode)) {
						SetArchiveMode(mode);
						return;
					}
				}
				// ReplaceText receives the prefix, the untrimmed value and the suffix for the
				// message.
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ˏ', '˄'));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetArchiveFormat() {
			IComparable ret = state.Connection.GetEncryptionType().GetSubjectName();
			return (string)ret;
		}

		public void SetArchiveFormat(string value) {
			try {
				// Passes the value to LoadBySubject. GetArchiveFormat reads GetSubjectName.
				state.Connection.GetEncryptionType().LoadBySubject(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetArchiveAlias() {
			IEquatable<string> ret;
			ret = state.Connection.GetEncryptionType().GetSubjectAltNameText();
			return (string)ret;
		}

		public string GetArchiveHost() {
			System.Collections.IEnumerable ret;
			ret = state.Connection.GetEncryptionType().GetThumbprintText();
			return (string)(object)ret;
		}

		public string GetArchivePath() {
			object ret;
			ret = state.Connection.GetEncryptionType().GetIssuerText();
			return (string)ret;
		}

		public string GetArchiveScheme() {
			IConvertible ret = state.Connection.GetEncryptionType().GetKeyUsageText();
			return (string)(object)ret;
		}

		public void SetArchivePath(string value) {
			try {
				// GetArchiveScheme reads GetKeyUsageText and SetArchivePath writes
				// SetKeyUsageText, while GetArchivePath reads GetIssuerText.
				state.Connection.GetEncryptionType().SetKeyUsageText(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetArchiveSize() {
			int ret;
			// Key-usage flags as an int. SetArchiveSize writes the same member.
			ret = state.Connection.GetEncryptionType().GetKeyUsageFlags();
			return ret;
		}

		public void SetArchiveSize(int value) {
			try {
				state.Connection.GetEncryptionType().SetKeyUsageFlags(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetArchiveVersion() {
			IEquatable<string> ret;
			ret = state.Connection.GetEncryptionType().GetPrivateKeyName();
			return (string)ret;
		}

		public void QueueEmpty() {
			try {
				// The Queue overloads build the same CertificateRecord shapes as the Submit
				// overloads, with the same clones, but pass them to SetCurrentFunction instead of
				// SetFunction.
				state.Connection.SetCurrentFunction(new CertificateRecord());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void QueueText(string text) {
			try {
				state.Connection.SetCurrentFunction(new CertificateRecord(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void QueueBytes(byte[] data) {
			try {
				state.Connection.SetCurrentFunction(new CertificateRecord(data == null ? null : (byte[])data.Clone()));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void QueueRecord(int kind, string store, string password, string subject) {
			try {
				state.Connection.SetCurrentFunction(new CertificateRecord(kind, store, password, subject));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void QueueRecordBytes(int kind, string store, string password, byte[] subject) {
			try {
				state.Connection.SetCurrentFunction(new CertificateRecord(kind, store, password, subject == null ? null : (byte[])subject.Clone()));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void QueueBytesRecord(int kind, byte[] store, string password, string subject) {
			try {
				state.Connection.SetCurrentFunction(new CertificateRecord(kind, store == null ? null : (byte[])store.Clone(), password, subject));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void QueueDualBytes(int kind, byte[] store, string password, byte[] subject) {
			try {
				state.Connection.SetCurrentFunction(new CertificateRecord(kind, store == null ? null : (byte[])store.Clone(), password, subject == null ? null : (byte[])subject.Clone()));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSpoolText() {
			IEnumerable<char> ret;
			// The Spool members mirror the Payload and Archive members call for call, against the
			// attachments object.
			ret = state.Connection.GetAttachments().GetValidFromText();
			return ret as string;
		}

		public byte[] GetSpoolBytes() {
			object ret;
			ret = state.Connection.GetAttachments().GetExportData();
			return (byte[])ret;
		}

		public void SetSpoolBytes(byte[] data) {
			try {
				// Stores a clone through LoadFromData. SetSpoolRange and SetSpoolText use the same
				// call with a slice or with encoded text.
				state.Connection.GetAttachments().LoadFromData(data == null ? null : (byte[])data.Clone());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSpoolRange(byte[] data, int offset, int length) {
			try {
				state.Connection.GetAttachments().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSpoolText(string text) {
			try {
				state.Connection.GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSpoolLabel() {
			IConvertible ret = state.Connection.GetAttachments().GetValidToText();
			return ret as string;
		}

		public string GetSpoolDisplay() {
			object ret;
			ret = state.Connection.GetAttachments().GetEnhancedKeyUsage();
			return ret as string;
		}

		public void SetSpoolName(string value) {
			try {
				state.Connection.GetAttachments().SetEnhancedKeyUsage(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSpoolSecret() {
			System.Collections.IEnumerable ret;
			ret = state.Connection.GetAttachments().GetSshPublicKey();
			return ret as string;
		}

		public string GetSpoolTag() {
			object ret;
			ret = state.Connection.GetAttachments().GetSerialNumber();
			return (string)ret;
		}

		public string GetSpoolRealm() {
			IComparable<string> ret = state.Connection.GetAttachments().GetTextData();
			return (string)ret;
		}

		public bool IsSpoolReady() {
			bool ret;
			// Reports HasPrivateKey on the attachments object.
			ret = state.Connection.GetAttachments().HasPrivateKey();
			return ret;
		}

		public string GetSpoolUri() {
			object ret;
			ret = state.Connection.GetAttachments().GetKeyContainer();
			return ret as string;
		}

		public string GetSpoolOwner() {
			System.Collections.IEnumerable ret;
			ret = state.Connection.GetAttachments().GetCharData();
			return (string)(object)ret;
		}

		public string GetSpoolId() {
			IEquatable<string> ret = state.Connection.GetAttachments().GetKeyAlgorithmName();
			return (string)ret;
		}

		public void SetSpoolId(string value) {
			try {
				state.Connection.GetAttachments().SetKeyAlgorithm(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetSpoolCount() {
			int ret;
			ret = state.Connection.GetAttachments().GetVersion();
			return ret;
		}

		public string GetSpoolTitle() {
			ICloneable ret;
			ret = state.Connection.GetAttachments().GetFriendlyName();
			return (string)(object)ret;
		}

		public string GetSpoolEntries() {
			System.Collections.IEnumerable ret;
			ret = state.Connection.GetAttachments().GetSubjectSummary();
			return ret as string;
		}

		public byte[] GetSpoolBytesOut() {
			// Cast rather than 'as', so a value that is not a byte[] throws InvalidCastException
			// here.
			Array ret = state.Connection.GetAttachments().GetStoreBytes();
			return (byte[])ret;
		}

		public void SetSpoolBytesOut(byte[] data) {
			try {
				state.Connection.GetAttachments().SetStoreData(data == null ? null : (byte[])data.Clone());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSpoolBytesRange(byte[] data, int offset, int length) {
			try {
				state.Connection.GetAttachments().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSpoolTextOut(string text) {
			try {
				state.Connection.GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSpoolContent() {
			IEnumerable<char> ret = state.Connection.GetAttachments().GetDotNetLabelText();
			return (string)(object)ret;
		}

		public void SetSpoolTitle(string value) {
			try {
				state.Connection.GetAttachments().SetStorePath(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetSpoolMode() {
			int ret;
			// Store-type code from 0 to 17, using the same names as the archive group.
			ret = state.Connection.GetAttachments().GetStoreType();
			return ret;
		}

		public string FormatSpoolMode() {
			int ret;
			try {
				// For example, 15 returns PPKBLOB. 18 or a negative code throws.
				ret = this.GetSpoolMode();
				switch(ret) {
					case 0:
						return "USER";
					case 1:
						return "MACHINE";
					case 2:
						return "PFXFILE";
					case 3:
						return "PFXBLOB";
					case 4:
						return "JKSFILE";
					case 5:
						return "JKSBLOB";
					case 6:
						return "PEMKEY_FILE";
					case 7:
						return "PEMKEY_BLOB";
					case 8:
						return "PUBLIC_KEY_FILE";
					case 9:
						return "PUBLIC_KEY_BLOB";
					case 10:
						return "SSHPUBLIC_KEY_BLOB";
					case 11:
						return "P7BFILE";
					case 12:
						return "P7BBLOB";
					case 13:
						return "SSHPUBLIC_KEY_FILE";
					case 14:
						return "PPKFILE";
					case 15:
						return "PPKBLOB";
					case 16:
						return "XMLFILE";
					case 17:
						return "XMLBLOB";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", ret, "' is invalid.", 404, 500));
				}
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSpoolMode(int mode) {
			try {
				state.Connection.GetAttachments().SetStoreType(mode);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void ParseSpoolMode(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Same flow as ParseArchiveMode, but with its own table, LookupTable151, built
				// with the same 18 entries.
				string name = EnumParser.TrimText<string>(value, 372, 381) as string;
				if (name != null) {
					if (LookupTables.LookupTable151 == null) {
						Dictionary<string, int> modes = new Dictionary<string, int>(18);
						modes.Add("USER", 0);
						modes.Add("MACHINE", 1);
						modes.Add("PFXFILE", 2);
						modes.Add("PFXBLOB", 3);
						modes.Add("JKSFILE", 4);
						modes.Add("JKSBLOB", 5);
						modes.Add("PEMKEY_FILE", 6);
						modes.Add("PEMKEY_BLOB", 7);
						modes.Add("PUBLIC_KEY_FILE", 8);
						modes.Add("PUBLIC_KEY_BLOB", 9);
						modes.Add("SSHPUBLIC_KEY_BLOB", 10);
						modes.Add("P7BFILE", 11);
						modes.Add("P7BBLOB", 12);
						modes.Add("SSHPUBLIC_KEY_FILE", 13);
						modes.Add("PPKFILE", 14);
						modes.Add("PPKBLOB", 15);
						modes.Add("XMLFILE", 16);
						modes.Add("XMLBLOB", 17);
						LookupTables.LookupTable151 = modes;
					}
					int mode;
					// For example, XMLFILE finds 16 and calls SetSpoolMode(16).
					if (LookupTables.LookupTable151.TryGetValue(name, out mode)) {
						SetSpoolMode(mode);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ν', 'Ζ'));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSpoolFormat() {
			IComparable<string> ret = state.Connection.GetAttachments().GetSubjectName();
			return (string)ret;
		}

		public void SetSpoolFormat(string value) {
			try {
				state.Connection.GetAttachments().LoadBySubject(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSpoolAlias() {
			IComparable ret = state.Connection.GetAttachments().GetSubjectAltNameText();
			return (string)ret;
		}

		public string GetSpoolHost() {
			IEnumerable<char> ret;
			ret = state.Connection.GetAttachments().GetThumbprintText();
			return ret as string;
		}

		public string GetSpoolPath() {
			System.Collections.IEnumerable ret;
			ret = state.Connection.GetAttachments().GetIssuerText();
			return ret as string;
		}

		public string GetSpoolScheme() {
			IEnumerable<char> ret = state.Connection.GetAttachments().GetKeyUsageText();
			return ret as string;
		}

		public void SetSpoolPath(string value) {
			try {
				state.Connection.GetAttachments().SetKeyUsageText(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetSpoolSize() {
			int ret;
			ret = state.Connection.GetAttachments().GetKeyUsageFlags();
			return ret;
		}

		public void SetSpoolSize(int value) {
			try {
				state.Connection.GetAttachments().SetKeyUsageFlags(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSpoolVersion() {
			ICloneable ret;
			ret = state.Connection.GetAttachments().GetPrivateKeyName();
			return (string)(object)ret;
		}

		public string GetCacheName() {
			ICloneable ret;
			// The Cache members repeat the same calls against GetSigningCertificate. The Field,
			// Parameter and Option text getters also call GetSigningCertificate, but through a
			// SessionBase cast.
			ret = state.Connection.GetSigningCertificate().GetValidFromText();
			return ret as string;
		}

		public byte[] GetCacheBytes() {
			object ret;
			ret = state.Connection.GetSigningCertificate().GetExportData();
			return (byte[])ret;
		}

		public void SetCacheBytes(byte[] data) {
			try {
				// Stores a clone through LoadFromData. SetCacheRange and SetCacheText use the same
				// call with a slice or with encoded text.
				state.Connection.GetSigningCertificate().LoadFromData(data == null ? null : (byte[])data.Clone());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCacheRange(byte[] data, int offset, int length) {
			try {
				state.Connection.GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCacheText(string text) {
			try {
				state.Connection.GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCacheLabel() {
			System.Collections.IEnumerable ret;
			ret = state.Connection.GetSigningCertificate().GetValidToText();
			return ret as string;
		}

		public string GetCacheDisplay() {
			IComparable<string> ret = state.Connection.GetSigningCertificate().GetEnhancedKeyUsage();
			return (string)ret;
		}

		public void SetCacheName(string value) {
			try {
				state.Connection.GetSigningCertificate().SetEnhancedKeyUsage(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCacheSecret() {
			object ret;
			ret = state.Connection.GetSigningCertificate().GetSshPublicKey();
			return ret as string;
		}

		public string GetCacheTag() {
			IEquatable<string> ret = state.Connection.GetSigningCertificate().GetSerialNumber();
			return (string)ret;
		}

		public string GetCacheRealm() {
			IEnumerable<char> ret;
			ret = state.Connection.GetSigningCertificate().GetTextData();
			return ret as string;
		}

		public bool IsCacheReady() {
			bool ret;
			ret = state.Connection.GetSigningCertificate().HasPrivateKey();
			return ret;
		}

		public string GetCacheUri() {
			object ret;
			ret = state.Connection.GetSigningCertificate().GetKeyContainer();
			return (string)ret;
		}

		public string GetCacheOwner() {
			IEquatable<string> ret = state.Connection.GetSigningCertificate().GetCharData();
			return (string)ret;
		}

		public string GetCacheId() {
			IEquatable<string> ret = state.Connection.GetSigningCertificate().GetKeyAlgorithmName();
			return ret as string;
		}

		public void SetCacheId(string value) {
			try {
				state.Connection.GetSigningCertificate().SetKeyAlgorithm(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCacheCount() {
			int ret;
			ret = state.Connection.GetSigningCertificate().GetVersion();
			return ret;
		}

		public string GetCacheTitle() {
			object ret;
			ret = state.Connection.GetSigningCertificate().GetFriendlyName();
			return (string)ret;
		}

		public string GetCacheEntries() {
			object ret;
			ret = state.Connection.GetSigningCertificate().GetSubjectSummary();
			return (string)ret;
		}

		public byte[] GetCacheBytesOut() {
			Array ret = state.Connection.GetSigningCertificate().GetStoreBytes();
			// Uses 'as', like GetArchiveBytes, so a non-byte[] value gives null.
			return ret as byte[];
		}

		public void SetCacheBytesOut(byte[] data) {
			try {
				state.Connection.GetSigningCertificate().SetStoreData(data == null ? null : (byte[])data.Clone());
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCacheBytesRange(byte[] data, int offset, int length) {
			try {
				state.Connection.GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCacheTextOut(string text) {
			try {
				state.Connection.GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCacheContent() {
			IComparable<string> ret = state.Connection.GetSigningCertificate().GetDotNetLabelText();
			return (string)ret;
		}

		public void SetCacheTitle(string value) {
			try {
				state.Connection.GetSigningCertificate().SetStorePath(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCacheMode() {
			int ret;
			// Store-type code from 0 to 17 for the signing-certificate object.
			ret = state.Connection.GetSigningCertificate().GetStoreType();
			return ret;
		}

		public string FormatCacheMode() {
			int ret;
			try {
				// For example, 3 returns PFXBLOB. 18 or a negative code throws.
				ret = this.GetCacheMode();
				switch(ret) {
					case 0:
						return "USER";
					case 1:
						return "MACHINE";
					case 2:
						return "PFXFILE";
					case 3:
						return "PFXBLOB";
					case 4:
						return "JKSFILE";
					case 5:
						return "JKSBLOB";
					case 6:
						return "PEMKEY_FILE";
					case 7:
						return "PEMKEY_BLOB";
					case 8:
						return "PUBLIC_KEY_FILE";
					case 9:
						return "PUBLIC_KEY_BLOB";
					case 10:
						return "SSHPUBLIC_KEY_BLOB";
					case 11:
						return "P7BFILE";
					case 12:
						return "P7BBLOB";
					case 13:
						return "SSHPUBLIC_KEY_FILE";
					case 14:
						return "PPKFILE";
					case 15:
						return "PPKBLOB";
					case 16:
						return "XMLFILE";
					case 17:
						return "XMLBLOB";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", ret, "' is invalid.", 134, 230));
				}
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCacheMode(int mode) {
			try {
				state.Connection.GetSigningCertificate().SetStoreType(mode);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void ParseCacheMode(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Third independent table, LookupTable152, with the same 18 entries as the archive
				// and spool tables.
				string name = EnumParser.TrimText<string>(value, 891, 882) as string;
				if (name != null) {
					if (LookupTables.LookupTable152 == null) {
						Dictionary<string, int> modes = new Dictionary<string, int>(18);
						modes.Add("USER", 0);
						modes.Add("MACHINE", 1);
						modes.Add("PFXFILE", 2);
						modes.Add("PFXBLOB", 3);
						modes.Add("JKSFILE", 4);
						modes.Add("JKSBLOB", 5);
						modes.Add("PEMKEY_FILE", 6);
						modes.Add("PEMKEY_BLOB", 7);
						modes.Add("PUBLIC_KEY_FILE", 8);
						modes.Add("PUBLIC_KEY_BLOB", 9);
						modes.Add("SSHPUBLIC_KEY_BLOB", 10);
						modes.Add("P7BFILE", 11);
						modes.Add("P7BBLOB", 12);
						modes.Add("SSHPUBLIC_KEY_FILE", 13);
						modes.Add("PPKFILE", 14);
						modes.Add("PPKBLOB", 15);
						modes.Add("XMLFILE", 16);
						modes.Add("XMLBLOB", 17);
						LookupTables.LookupTable152 = modes;
					}
					int mode;
					// A name such as PFXFILE finds 2 and calls SetCacheMode(2).
					if (LookupTables.LookupTable152.TryGetValue(name, out mode)) {
						SetCacheMode(mode);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ˇ', 'ˌ'));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCacheFormat() {
			ICloneable ret;
			ret = state.Connection.GetSigningCertificate().GetSubjectName();
			return (string)(object)ret;
		}

		public void SetCacheFormat(string value) {
			try {
				state.Connection.GetSigningCertificate().LoadBySubject(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCacheAlias() {
			IConvertible ret = state.Connection.GetSigningCertificate().GetSubjectAltNameText();
			return ret as string;
		}

		public string GetCacheHost() {
			ICloneable ret;
			ret = state.Connection.GetSigningCertificate().GetThumbprintText();
			return ret as string;
		}

		public string GetCachePath() {
			IConvertible ret = state.Connection.GetSigningCertificate().GetIssuerText();
			return (string)(object)ret;
		}

		public string GetCacheScheme() {
			IEquatable<string> ret;
			ret = state.Connection.GetSigningCertificate().GetKeyUsageText();
			return ret as string;
		}

		public void SetCachePath(string value) {
			try {
				state.Connection.GetSigningCertificate().SetKeyUsageText(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCacheSize() {
			int ret;
			ret = state.Connection.GetSigningCertificate().GetKeyUsageFlags();
			return ret;
		}

		public void SetCacheSize(int value) {
			try {
				state.Connection.GetSigningCertificate().SetKeyUsageFlags(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCacheVersion() {
			ICloneable ret;
			ret = state.Connection.GetSigningCertificate().GetPrivateKeyName();
			return ret as string;
		}

		public int GetConnectionMode() {
			int ret;
			// Reads GetTableCount through an RfcConnection cast as an int. GetCurrentName makes
			// the un-cast call instead.
			ret = ((RfcConnection)state.Connection).GetTableCount();
			return ret;
		}

		/// <summary>
		/// Forwards the value to SetTableCount, and SetPoolSize selects the current table. The table
		/// getters nearby report on whichever table is selected.
		/// </summary>
		public void SetConnectionLimit(int value) {
			// A ConnectionException from SetTableCount leaves as ErrorCodeException2.
			try {
				state.Connection.SetTableCount(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetPoolSize() {
			int ret;
			// Returns the current table index that SetPoolSize changes through SelectTable.
			ret = state.Connection.GetCurrentTableIndex();
			return ret;
		}

		public void SetPoolSize(int value) {
			try {
				state.Connection.SelectTable(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetConnectionText() {
			// Name of the current table, cast through object to string.
			IEnumerable<char> ret = state.Connection.GetCurrentTableName();
			return (string)(object)ret;
		}

		public void SetConnectionText(string value) {
			// Writes SetFieldName through an RfcConnection cast. SetDirectory writes the same name
			// without the cast.
			try {
				((RfcConnection)state.Connection).SetFieldName(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetTimeout() {
			int ret;
			// GetTimeout reports the current table's field count, not the timeout that
			// SetRetryCount sets.
			ret = state.Connection.GetCurrentTableFieldCount();
			return ret;
		}

		public string GetLockTag() {
			ICloneable ret;
			ret = state.Connection.GetCurrentTableTypeName();
			return ret as string;
		}

		public void SetLockTag(string value) {
			// Writes SetFieldTypeName through an RfcConnection cast, while GetLockTag reads the
			// current table's type name.
			try {
				((RfcConnection)state.Connection).SetFieldTypeName(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetRetryCount() {
			int ret;
			// GetRetryCount returns GetCurrentTable, while SetRetryCount changes the timeout the
			// constructor set to 60.
			ret = state.Connection.GetCurrentTable();
			return ret;
		}

		public void SetRetryCount(int value) {
			try {
				state.Connection.SetTimeout(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetRetryLabel() {
			ICloneable ret;
			// Reads the transaction id through an RfcConnection cast. SetRetryLabel writes it
			// without the cast, and the constructor started it as an empty string.
			ret = ((RfcConnection)state.Connection).GetTransactionId();
			return ret as string;
		}

		public void SetRetryLabel(string value) {
			try {
				state.Connection.SetTransactionId(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetTransactionMode() {
			int ret;
			ret = state.Connection.GetTransactionMode();
			return ret;
		}

		public string FormatTransactionMode() {
			int ret;
			try {
				// 0 returns NOT_TRANSACTIONAL and 1 returns TRANSACTIONAL, the Off and On
				// constants. Any other code throws.
				ret = this.GetTransactionMode();
				switch(ret) {
					case 0:
						return "NOT_TRANSACTIONAL";
					case 1:
						return "TRANSACTIONAL";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", ret, "' is invalid.", 332, 300));
				}
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetTransactionMode(int mode) {
			try {
				state.Connection.SetTransactionMode(mode);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Accepts only the two names, compared after trimming: NOT_TRANSACTIONAL sets 0 and
		/// TRANSACTIONAL sets 1. Null, or anything else, ends as ErrorCodeException2.
		/// </summary>
		public void ParseTransactionMode(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = EnumParser.TrimText<string>(value, 904, 897) as string;
				if (name != null) {
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NOT_TRANSACTIONAL", 'ɪ', 'ɗ')) {
						SetTransactionMode(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TRANSACTIONAL", 'Ų', 'ŏ')) {
						SetTransactionMode(1);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ō', 'ņ'));
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Each action member from here to CopyTo makes one connection call whose name differs from
		/// the wrapper's. SetTransactionPath calls AbortCall, ResetConnection
		/// GenerateKeyParameters, FlushConnection Disconnect, Disconnect ExecuteTransactional,
		/// Commit FetchAttributes, Start ExecuteUnsupportedSoap, Stop Abort, Pause Connect, Resume
		/// Reset and CopyTo GetRequestParameter.
		/// </summary>
		public void SetTransactionPath(string value) {
			try {
				state.Connection.AbortCall(value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void ResetConnection() {
			try {
				state.Connection.GenerateKeyParameters();
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void FlushConnection() {
			try {
				state.Connection.Disconnect();
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public string ReadConnection(string name) {
			object ret;
			try {
				// A ConnectionException is converted before the cast is reached. The result is
				// returned with 'as', so a non-string result becomes null.
				ret = state.Connection.b(name);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
			return ret as string;
		}

		public void Disconnect() {
			try {
				state.Connection.ExecuteTransactional();
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void Rollback() {
			try {
				state.Connection.Ih();
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void Commit() {
			try {
				state.Connection.FetchAttributes();
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void Close() {
			try {
				// The id read here is discarded. The method's only effects are those of
				// GetTransactionId itself and the exception conversion.
				state.Connection.GetTransactionId();
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void Start() {
			try {
				state.Connection.ExecuteUnsupportedSoap();
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void Stop() {
			try {
				state.Connection.Abort();
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void Pause() {
			try {
				state.Connection.Connect();
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void Resume() {
			try {
				state.Connection.Reset();
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		public void CopyTo(string name, string value) {
			try {
				// Passes name and value in that order, and nothing is returned to the caller.
				state.Connection.GetRequestParameter(name, value);
			} catch(ConnectionException ex) {
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Each callback reads the listener once into a local, so the null check and the call use
		/// the same reference even if SetListener runs in between. The callbacks are virtual, so a
		/// subclass can replace the forwarding.
		/// </summary>
		public virtual void OnSubmitText(int code, string text) {
			IConnectionPayloadSink listener = state.Progress;
			if (listener != null) {
				listener.HandleStatus(code, text);
			}
		}

		/// <summary>
		/// The flags array is passed on as the same array object, so any element the listener
		/// changes is visible to whoever called OnPayload.
		/// </summary>
		public virtual void OnPayload(byte[] data, string first, string second, string third, bool[] flags) {
			IConnectionPayloadSink listener = state.Progress;
			if (listener != null) {
				listener.SendPayload(data, first, second, third, flags);
			}
		}

		public virtual void OnDirectory(string text) {
			IConnectionPayloadSink listener = state.Progress;
			if (listener != null) {
				// Routes the text to the listener's OnMessage.
				listener.OnMessage(text);
			}
		}

		public virtual void OnTarget(string text) {
			IConnectionPayloadSink listener = state.Progress;
			if (listener != null) {
				// Routes the text to the listener's OnWarning.
				listener.OnWarning(text);
			}
		}

		public virtual void OnNamedBytes(string name, byte[] data) {
			IConnectionPayloadSink listener = state.Progress;
			if (listener != null) {
				// Calls the listener's two-argument OnPayload, which is distinct from the
				// SendPayload call used by this class's OnPayload.
				listener.OnPayload(name, data);
			}
		}

		/// <summary>
		/// Explicit IClientSession member. It forwards certificate, subject, issuer, status and the
		/// accept array to the virtual OnPayload, so an override of OnPayload also sees these
		/// calls.
		/// </summary>
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			OnPayload(certificate, subject, issuer, status, accept);
		}

		/// <summary>
		/// Explicit IClientSession member. It routes the message to OnDirectory and from there to
		/// the listener's OnMessage.
		/// </summary>
		void IClientSession.uN(string message)
		{
			OnDirectory(message);
		}
	}
}
