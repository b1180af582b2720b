/*
 * Exposes a flat get/set API over one OlapCubeCommand that the constructor stores in holder.q, and
 * relays that command's callbacks to an optional IConnectionStateSink. Most members read or write
 * one value, either on q itself, on an object q returns (a settings object, three objects with the
 * same certificate-style members, a selection range), or on an element of one of several
 * ArrayLists q returns, addressed by index. Setters and the code/name converters rethrow any
 * ConnectionException as ErrorCodeException2, while plain getters let exceptions pass through
 * unchanged. Several groups first cast q to RfcConnection, RfcConnection2 or SessionBase, so they
 * work only when the runtime object derives from that type. After Dispose, holder.q is null and
 * every member that reaches it throws NullReferenceException.
 */
using System;

namespace QuadeRix
{
	/// <summary>
	/// Implements ISessionService and IClientSession itself so that the constructor can pass this
	/// instance to OlapCubeCommand. The explicit IClientSession members at the end route into the
	/// virtual On* methods, which in turn route into the sink.
	/// </summary>
	internal class RemoteSession : ISessionService, IClientSession, System.IDisposable
	{
		/// <summary>
		/// Status codes 0 to 3 as public constants. Because they are const, callers compile the
		/// literal values into their own code, so changing one means rebuilding every assembly that
		/// uses it.
		/// </summary>
		public const int StatusNone = 0;

		public const int StatusPending = 1;

		public const int StatusDone = 2;

		public const int StatusFailed = 3;

		/// <summary>
		/// Level codes 0 to 2. They are const like the status codes and are subject to the same
		/// rebuild rule.
		/// </summary>
		public const int LevelLow = 0;

		public const int LevelMedium = 1;

		public const int LevelHigh = 2;

		/// <summary>
		/// Receiver for the On* callbacks. It may be null, because the parameterless constructor
		/// passes null, and SetHandler can replace it at any time, so each callback checks it
		/// before use.
		/// </summary>
		private IConnectionStateSink sink;

		/// <summary>
		/// Its q field holds the one command object that nearly every member works through. The
		/// constructor sets it and Dispose clears it. Only q is ever assigned here, never holder as
		/// a whole.
		/// </summary>
		private PgpSubkey.HandleHolder holder;

		/// <summary>
		/// Chains to the handler constructor with null, so callbacks are dropped until SetHandler
		/// supplies a sink.
		/// </summary>
		public RemoteSession()
			: this(null)
		{
		}

		public RemoteSession(IConnectionStateSink handler)
		{
			// The sink is stored before the command is built, so a callback made while the command
			// is being constructed or configured would already find it.
			sink = handler;
			// A ConnectionException from creating the command or from SetTimeout is swallowed, so
			// the constructor still returns. If the OlapCubeCommand constructor threw, holder.q
			// stays null and later accessors fail with NullReferenceException. If only SetTimeout
			// threw, the command exists without the 60 value applied.
			try
			{
				// Passes this instance for both constructor arguments.
				holder.q = new OlapCubeCommand(this, this);
				// Initial timeout of 60. SetTimeoutSeconds calls the same SetTimeout later, but
				// there a ConnectionException is wrapped rather than ignored.
				holder.q.SetTimeout(60);
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Disposes the command once and then nulls the reference, so a second Dispose does
		/// nothing. Any accessor called afterwards dereferences null.
		/// </summary>
		public void Dispose()
		{
			if (this.holder.q != null)
			{
				this.holder.q.Dispose();
				this.holder.q = null;
			}
		}

		/// <summary>
		/// Replaces the sink without a null check. Passing null silences all On* callbacks from
		/// then on without affecting the command.
		/// </summary>
		public void SetHandler(IConnectionStateSink handler)
		{
			this.sink = handler;
		}

		/// <summary>
		/// Plain getters like this one have no try/catch, so a ConnectionException from q reaches
		/// the caller unwrapped. The setters below wrap it instead.
		/// </summary>
		public int GetRetryCount()
		{
			int num = this.holder.q.GetCurrentAxisIndex();
			return num;
		}

		/// <summary>
		/// The setter pattern used throughout the file: a ConnectionException from q is rethrown as
		/// ErrorCodeException2 with the original passed to its constructor. Any other exception
		/// type passes through untouched.
		/// </summary>
		public void SetBatchSize(int value)
		{
			try
			{
				this.holder.q.SetCurrentAxisIndex(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Returns q's answer directly; it does not check holder.q for null first.
		/// </summary>
		public bool IsConnected()
		{
			bool result = this.holder.q.IsConnected();
			return result;
		}

		/// <summary>
		/// The result is cast with (string), which throws InvalidCastException for a non-null value
		/// that is not a string. Getters that use "as string" return null in that case instead.
		/// </summary>
		public string GetHostName()
		{
			IComparable comparable = this.holder.q.ThrowPendingErrors();
			return (string)comparable;
		}

		/// <summary>
		/// Like every setter here, it forwards the caller's string to q exactly as received, with
		/// no null or empty check.
		/// </summary>
		public void SetHostName(string value)
		{
			try
			{
				this.holder.q.SetResponseText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The (string) cast throws InvalidCastException if GetHashAlgorithm returns a non-null
		/// object that is not a string.
		/// </summary>
		public string GetUserName()
		{
			ICloneable cloneable = this.holder.q.GetHashAlgorithm();
			return (string)cloneable;
		}

		public void SetPassword(string value)
		{
			try
			{
				this.holder.q.LogProcess(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// "as string" yields null both for a null result and for any non-string object, so callers
		/// cannot tell those two cases apart.
		/// </summary>
		public string GetDomain()
		{
			System.Collections.IEnumerable enumerable = this.holder.q.GetDimensionName();
			return enumerable as string;
		}

		public int GetPort()
		{
			int num = this.holder.q.qq();
			return num;
		}

		public string GetDatabaseName()
		{
			IComparable comparable = this.holder.q.GetDimensionUniqueName();
			return comparable as string;
		}

		/// <summary>
		/// Reads a member of q other than the SetTimeout that the constructor and SetTimeoutSeconds
		/// call.
		/// </summary>
		public int GetTimeoutSeconds()
		{
			int num = this.holder.q.GetDimensionKind();
			return num;
		}

		public string GetProtocolName()
		{
			ICloneable cloneable = this.holder.q.GetDimensionDescription();
			return cloneable as string;
		}

		/// <summary>
		/// The field list is the ArrayList returned by the uncast q.GetSigningCertificate. Each
		/// Field member fetches it again on every call, so all of them act on whatever list q
		/// returns at that moment. Index handling is left to BusException.RemoveItemAt, and there
		/// is no try/catch here.
		/// </summary>
		public void RemoveFieldAt(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(this.holder.q.GetSigningCertificate(), index, 'Ů', 'Ĩ');
		}

		/// <summary>
		/// Clears the same field list through ListClearer.ClearList. Exceptions from that helper
		/// are not wrapped.
		/// </summary>
		public void ClearFields()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(this.holder.q.GetSigningCertificate(), 'ǖ', 'ƅ');
		}

		/// <summary>
		/// Passes the field list and a newly constructed, empty NameTextHolder to
		/// SessionHandler.CollectState. The indexed Field setters are the only way to give that
		/// element values from this class.
		/// </summary>
		public void AddField()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.holder.q.GetSigningCertificate(), new NameTextHolder(), 80, 53);
		}

		/// <summary>
		/// The count comes from Pop3Connection.CountItems over the field list. The indexed Field
		/// accessors take indexes into that same list.
		/// </summary>
		public int GetFieldCount()
		{
			int num = Pop3Connection.CountItems<System.Collections.ArrayList>(this.holder.q.GetSigningCertificate(), 378, 'Ķ');
			return num;
		}

		/// <summary>
		/// The element fetched at index is cast to NameTextHolder, so an element of any other type
		/// throws InvalidCastException. The name is then read through GetOsMajorVersion and cast
		/// with (string).
		/// </summary>
		public string GetFieldName(int index)
		{
			object result = ((NameTextHolder)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSigningCertificate(), index, 'ϩ', 984)).GetOsMajorVersion();
			return (string)result;
		}

		/// <summary>
		/// The try covers both fetching the element and calling SetHint on it, so a
		/// ConnectionException from either step becomes ErrorCodeException2.
		/// </summary>
		public void SetFieldName(int index, string value)
		{
			try
			{
				((NameTextHolder)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSigningCertificate(), index, 'ˎ', 767)).SetHint(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Same element lookup as GetFieldName, but reads GetDotNetLabelText and converts it with
		/// "as string", so a non-string result becomes null.
		/// </summary>
		public string GetFieldDisplayName(int index)
		{
			ICloneable cloneable = ((NameTextHolder)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSigningCertificate(), index, 'Ġ', 273)).GetDotNetLabelText();
			return cloneable as string;
		}

		/// <summary>
		/// Writes through SetName on the NameTextHolder at index. An InvalidCastException from a
		/// foreign element type is not wrapped.
		/// </summary>
		public void SetFieldDisplayName(int index, string value)
		{
			try
			{
				((NameTextHolder)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSigningCertificate(), index, 'Φ', 919)).SetName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Reads GetFrameworkLabel from the element and casts it with (string), which throws for
		/// non-string results.
		/// </summary>
		public string GetFieldTypeName(int index)
		{
			object result = ((NameTextHolder)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSigningCertificate(), index, 'ǜ', 493)).GetFrameworkLabel();
			return (string)result;
		}

		/// <summary>
		/// Writes the type name through SetText on the element at index. As in the other Field
		/// setters, the element is fetched anew for this call.
		/// </summary>
		public void SetFieldTypeName(int index, string value)
		{
			try
			{
				((NameTextHolder)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSigningCertificate(), index, 'ƚ', 427)).SetText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// GetMaxRows and SetMaxRows read and write q's current-dimension index through its getter
		/// and setter.
		/// </summary>
		public int GetMaxRows()
		{
			int num = this.holder.q.GetCurrentDimensionIndex();
			return num;
		}

		public void SetMaxRows(int value)
		{
			try
			{
				this.holder.q.SetCurrentDimensionIndex(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Returns null when GetDimensionHierarchyName yields null or a non-string.
		/// </summary>
		public string GetFilterText()
		{
			object value = this.holder.q.GetDimensionHierarchyName();
			return value as string;
		}

		/// <summary>
		/// The Sort members mirror the Field members but work on the ArrayList from
		/// q.GetDimensionProperties, whose elements are cast to SettingsEditor. A foreign element
		/// type throws InvalidCastException.
		/// </summary>
		public void RemoveSortAt(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, 'È', '\u008E');
		}

		/// <summary>
		/// Clears the sort list through ListClearer.ClearList. As with ClearFields, exceptions are
		/// not wrapped.
		/// </summary>
		public void ClearSorts()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), 'ʆ', '˕');
		}

		/// <summary>
		/// Passes the sort list and a new SettingsEditor to SessionHandler.CollectState. Its values
		/// can be filled in afterwards through the indexed Sort setters.
		/// </summary>
		public void AddSort()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.holder.q.GetDimensionProperties(), new SettingsEditor(), 734, 699);
		}

		/// <summary>
		/// Counts the sort list with Pop3Connection.CountItems. The indexed Sort accessors address
		/// the same list.
		/// </summary>
		public int GetSortCount()
		{
			int num = Pop3Connection.CountItems<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), 56, 't');
			return num;
		}

		/// <summary>
		/// Reads the element's GetDescription and converts it with "as string", so a non-string
		/// description becomes null.
		/// </summary>
		public string GetSortColumn(int index)
		{
			System.IConvertible convertible = ((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, '˪', 731)).GetDescription();
			return convertible as string;
		}

		public void SetSortColumn(int index, string value)
		{
			try
			{
				((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, 'ƾ', 399)).SetDescription(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Int values need no conversion beyond the SettingsEditor cast. The priority is read
		/// through GetLimit on the element at index.
		/// </summary>
		public int GetSortPriority(int index)
		{
			int num = ((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, '̀', 817)).GetLimit();
			return num;
		}

		/// <summary>
		/// Writes SetLimit on the element at index, which is the value GetSortPriority reads back
		/// through GetLimit.
		/// </summary>
		public void SetSortPriority(int index, int value)
		{
			try
			{
				((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, 'È', 249)).SetLimit(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Reads the element's GetStatus as the sort order. SetSortOrder writes the matching
		/// SetStatus.
		/// </summary>
		public int GetSortOrder(int index)
		{
			int num = ((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, 'ʄ', 693)).GetStatus();
			return num;
		}

		public void SetSortOrder(int index, int value)
		{
			try
			{
				((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, '˔', 741)).SetStatus(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Reads GetComment from the element, with null for a non-string result.
		/// </summary>
		public string GetSortExpression(int index)
		{
			IComparable comparable = ((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, 'g', 86)).GetComment();
			return comparable as string;
		}

		public void SetSortExpression(int index, string value)
		{
			try
			{
				((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, 'Y', 104)).SetComment(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Reads GetName from the element and converts it with "as string".
		/// </summary>
		public string GetSortLabel(int index)
		{
			IEquatable<string> equatable = ((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, '~', 79)).GetName();
			return equatable as string;
		}

		public void SetSortLabel(int index, string value)
		{
			try
			{
				((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, 'Ŝ', 365)).SetName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The element's IsEnabled flag is returned as the ascending flag. SetSortAscending writes
		/// the matching SetEnabled.
		/// </summary>
		public bool IsSortAscending(int index)
		{
			bool result = ((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, '̫', 794)).IsEnabled();
			return result;
		}

		public void SetSortAscending(int index, bool value)
		{
			try
			{
				((SettingsEditor)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetDimensionProperties(), index, 'Ƀ', 626)).SetEnabled(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public bool IsReadOnly()
		{
			bool result = this.holder.q.IsDimensionHierarchical();
			return result;
		}

		public void SetReadOnly(bool value)
		{
			try
			{
				this.holder.q.SetDimensionVisible(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Returns null when GetDimensionKey yields something other than a string.
		/// </summary>
		public string GetDescription()
		{
			object value = this.holder.q.GetDimensionKey();
			return value as string;
		}

		/// <summary>
		/// GetVersion and SetVersion read and write q's window-size member through its getter and
		/// setter.
		/// </summary>
		public int GetVersion()
		{
			int num = this.holder.q.GetWindowSize();
			return num;
		}

		public void SetVersion(int value)
		{
			try
			{
				this.holder.q.SetWindowSize(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The (string) cast throws InvalidCastException if GetMeasureName returns a non-string
		/// object.
		/// </summary>
		public string GetOwner()
		{
			ICloneable cloneable = this.holder.q.GetMeasureName();
			return (string)cloneable;
		}

		public int GetCapacity()
		{
			int num = this.holder.q.qF();
			return num;
		}

		public string GetLocation()
		{
			object value = this.holder.q.GetMeasureUniqueName();
			return (string)value;
		}

		public int GetCount()
		{
			int num = this.holder.q.GetMeasureKind();
			return num;
		}

		public string GetSource()
		{
			object value = this.holder.q.GetMeasureDescription();
			return value as string;
		}

		/// <summary>
		/// Reads the current measure index from q. SetLimit below writes through a different call,
		/// SelectRow.
		/// </summary>
		public int GetLimit()
		{
			int num = this.holder.q.GetCurrentMeasureIndex();
			return num;
		}

		public void SetLimit(int value)
		{
			try
			{
				this.holder.q.SelectRow(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Returns null when GetMeasureCaption yields null or a non-string.
		/// </summary>
		public string GetNotes()
		{
			System.Collections.IEnumerable enumerable = this.holder.q.GetMeasureCaption();
			return enumerable as string;
		}

		public bool IsActive()
		{
			bool result = this.holder.q.IsMeasureVisible();
			return result;
		}

		public void SetActive(bool value)
		{
			try
			{
				this.holder.q.BoolToString(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Casts GetMeasureFormat's result with (string), so a non-string object throws rather than
		/// yielding null.
		/// </summary>
		public string GetLabel()
		{
			ICloneable cloneable = this.holder.q.GetMeasureFormat();
			return (string)cloneable;
		}

		/// <summary>
		/// The Group members address the ArrayList from the uncast q.GetSystemAttributes, with
		/// elements cast to DbColumn. The Config members further down call a GetSystemAttributes on
		/// RfcConnection that yields an attribute object instead of a list.
		/// </summary>
		public int GetGroupCount()
		{
			int num = Pop3Connection.CountItems<System.Collections.ArrayList>(this.holder.q.GetSystemAttributes(), 491, 'Ƨ');
			return num;
		}

		/// <summary>
		/// Reads the element's GetColumnType and returns it as the group size.
		/// </summary>
		public int GetGroupSize(int index)
		{
			int num = ((DbColumn)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSystemAttributes(), index, 'Ō', 381)).GetColumnType();
			return num;
		}

		/// <summary>
		/// Reads the element's GetMaxLength and returns it as the group level.
		/// </summary>
		public int GetGroupLevel(int index)
		{
			int num = ((DbColumn)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSystemAttributes(), index, '̙', 808)).GetMaxLength();
			return num;
		}

		/// <summary>
		/// Returns the DbColumn name, or null if it is not a string.
		/// </summary>
		public string GetGroupName(int index)
		{
			IEquatable<string> equatable = ((DbColumn)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSystemAttributes(), index, 'Å', 244)).GetName();
			return equatable as string;
		}

		/// <summary>
		/// Reads GetIndex from the element at index.
		/// </summary>
		public int GetGroupOffset(int index)
		{
			int num = ((DbColumn)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSystemAttributes(), index, 'ǁ', 496)).GetIndex();
			return num;
		}

		/// <summary>
		/// Writes through the element's SetIndex, the same member that GetGroupOffset reads.
		/// </summary>
		public void SetGroupSize(int index, int value)
		{
			try
			{
				((DbColumn)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSystemAttributes(), index, 'Ģ', 275)).SetIndex(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The (byte[]) cast passes null through but throws InvalidCastException for any other
		/// non-array result.
		/// </summary>
		public byte[] GetGroupData(int index)
		{
			object result = ((DbColumn)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSystemAttributes(), index, 'ǈ', 505)).GetData();
			return (byte[])result;
		}

		/// <summary>
		/// Decodes the element's GetData with CodecHelper.GetString. The second argument is what
		/// q.GetSigningCertificate returns when q is viewed as SessionBase.
		/// </summary>
		public string GetGroupText(int index)
		{
			ICloneable cloneable;
			try
			{
				// The SessionBase cast throws InvalidCastException when q is not a SessionBase,
				// and the catch below does not wrap that exception.
				cloneable = CodecHelper.GetString(((DbColumn)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSystemAttributes(), index, 'ū', 346)).GetData(), ((SessionBase)this.holder.q).GetSigningCertificate());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return cloneable as string;
		}

		/// <summary>
		/// A null array is stored as null without calling SinkBase.CloneObject. A non-null array
		/// goes through CloneObject and is cast back to byte[] before it reaches SetRawBytes.
		/// </summary>
		public void SetGroupData(int index, byte[] value)
		{
			try
			{
				((DbColumn)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSystemAttributes(), index, 'ƴ', 389)).SetRawBytes((value == null) ? null : (byte[])SinkBase.CloneObject<System.Array>(value, 289, 'Ĭ'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Passes value, offset and count unchanged to EncodingHelper.SliceBytes and stores its
		/// result. Any range checking is left to that helper.
		/// </summary>
		public void SetGroupChunk(int index, byte[] value, int offset, int count)
		{
			try
			{
				((DbColumn)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSystemAttributes(), index, 'Ⱦ', 527)).SetRawBytes(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The text is turned into bytes by EncodingHelper.EncodeDefault and then goes through the
		/// same SetRawBytes used by SetGroupData and SetGroupChunk.
		/// </summary>
		public void SetGroupText(int index, string value)
		{
			try
			{
				((DbColumn)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSystemAttributes(), index, 'ǻ', 458)).SetRawBytes(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Reads q's GetRowCount2 and returns it as the mode.
		/// </summary>
		public int GetMode()
		{
			int num = this.holder.q.GetRowCount2();
			return num;
		}

		public int GetFlags()
		{
			int num = this.holder.q.GetCurrentRowIndex2();
			return num;
		}

		/// <summary>
		/// Writes q's current row index through SetCurrentRowIndex.
		/// </summary>
		public void SetMode(int value)
		{
			try
			{
				this.holder.q.SetCurrentRowIndex(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Each plain Config getter casts q to RfcConnection and reads one attribute from the
		/// object its GetSystemAttributes returns. None of them has a try/catch, so a wrong runtime
		/// type surfaces as InvalidCastException and attribute errors surface unwrapped.
		/// </summary>
		public string GetConfigLabel()
		{
			object value = ((RfcConnection)this.holder.q).GetSystemAttributes().GetDestination();
			return value as string;
		}

		/// <summary>
		/// The (string) cast throws for a non-string own-host value rather than returning null.
		/// </summary>
		public string GetConfigValue()
		{
			IComparable comparable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetOwnHost();
			return (string)comparable;
		}

		public string GetConfigKey()
		{
			IComparable<string> comparable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetPartnerHost();
			return (string)comparable;
		}

		/// <summary>
		/// Returns null if GetSystemNumber's result is not a string.
		/// </summary>
		public string GetConfigSource()
		{
			System.Collections.Generic.IEnumerable<char> enumerable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetSystemNumber();
			return enumerable as string;
		}

		public string GetConfigHost()
		{
			IComparable comparable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetSystemId();
			return (string)comparable;
		}

		public string GetConfigPath()
		{
			IComparable comparable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetClient();
			return (string)comparable;
		}

		public string GetConfigUser()
		{
			IComparable comparable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetUser();
			return (string)comparable;
		}

		public string GetConfigPassword()
		{
			IEquatable<string> equatable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetLanguage();
			return equatable as string;
		}

		/// <summary>
		/// Raw partner-type code, used by GetConfigTypeName for its lookup.
		/// </summary>
		public int GetConfigTypeCode()
		{
			int num = ((RfcConnection)this.holder.q).GetSystemAttributes().GetPartnerType();
			return num;
		}

		/// <summary>
		/// Maps the code from GetConfigTypeCode to a fixed name: 2 gives R3SERVER and 5 gives SHM.
		/// Any value outside 0 to 5, for example 6, builds a ConnectionException message through
		/// Asn1BitString.JoinValues, which the catch below turns into ErrorCodeException2.
		/// </summary>
		public string GetConfigTypeName()
		{
			string result;
			try
			{
				// Reading the code inside the try means a ConnectionException from the read is
				// wrapped as well, not only the invalid-value case.
				int num = this.GetConfigTypeCode();
				switch (num)
				{
				case 0:
					result = "UNKNOWN";
					break;
				case 1:
					result = "R2SERVER";
					break;
				case 2:
					result = "R3SERVER";
					break;
				case 3:
					result = "EXTERNAL";
					break;
				case 4:
					result = "REGISTERED_EXTERNAL";
					break;
				case 5:
					result = "SHM";
					break;
				default:
					// Thrown only to be caught a few lines down, so callers receive it as the
					// exception passed to ErrorCodeException2.
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 916, 1012));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		public string GetConfigOwner()
		{
			object value = ((RfcConnection)this.holder.q).GetSystemAttributes().GetIsoLanguage();
			return value as string;
		}

		public int GetConfigTimeout()
		{
			int num = ((RfcConnection)this.holder.q).GetSystemAttributes().GetCodepage();
			return num;
		}

		public string GetConfigDetail()
		{
			System.Collections.IEnumerable enumerable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetPartnerCodepage();
			return enumerable as string;
		}

		public string GetConfigCaption()
		{
			IEquatable<string> equatable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetRelease();
			return (string)equatable;
		}

		/// <summary>
		/// Raw RFC-type code, used by GetConfigLevelName.
		/// </summary>
		public int GetConfigLevel()
		{
			int num = ((RfcConnection)this.holder.q).GetSystemAttributes().GetRfcType();
			return num;
		}

		/// <summary>
		/// Covers the same range 0 to 5 as GetConfigTypeName but with its own string literals, so
		/// callers must compare results against exactly the strings in this switch. For example, 3
		/// gives EXTERNAL and -1 leads to the wrapped error.
		/// </summary>
		public string GetConfigLevelName()
		{
			string result;
			try
			{
				int num = this.GetConfigLevel();
				switch (num)
				{
				case 0:
					result = "UNKNOWN";
					break;
				case 1:
					result = "R2SERVER";
					break;
				case 2:
					result = "R3SERVER";
					break;
				case 3:
					result = "EXTERNAL";
					break;
				case 4:
					result = "REGESTERED_EXTERNAL";
					break;
				case 5:
					result = "SHM";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 727, 695));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		public string GetConfigAlias()
		{
			IEquatable<string> equatable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetPartnerRelease();
			return (string)equatable;
		}

		/// <summary>
		/// Raw password-state code, mapped by GetConfigStateName.
		/// </summary>
		public int GetConfigStateCode()
		{
			int num = ((RfcConnection)this.holder.q).GetSystemAttributes().GetPasswordState();
			return num;
		}

		/// <summary>
		/// Four states, 0 to 3: 2 gives STATE_EXPIRED. 4 or a negative code throws a
		/// ConnectionException, which is then wrapped.
		/// </summary>
		public string GetConfigStateName()
		{
			string result;
			try
			{
				int num = this.GetConfigStateCode();
				switch (num)
				{
				case 0:
					result = "STATE_UNKNOWN";
					break;
				case 1:
					result = "STATE_OK";
					break;
				case 2:
					result = "STATE_EXPIRED";
					break;
				case 3:
					result = "STATE_CANT_BE_CHANGED";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 1004, 908));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		public string GetConfigComment()
		{
			System.Collections.IEnumerable enumerable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetKernelRelease();
			return enumerable as string;
		}

		/// <summary>
		/// Raw RFC-role code, mapped by GetConfigKindName.
		/// </summary>
		public int GetConfigKindCode()
		{
			int num = ((RfcConnection)this.holder.q).GetSystemAttributes().GetRfcRole();
			return num;
		}

		/// <summary>
		/// Only 0 to 2 are named (UNKNOWN, CLIENT, SERVER). A role of 3 ends up as
		/// ErrorCodeException2.
		/// </summary>
		public string GetConfigKindName()
		{
			string result;
			try
			{
				int num = this.GetConfigKindCode();
				switch (num)
				{
				case 0:
					result = "UNKNOWN";
					break;
				case 1:
					result = "CLIENT";
					break;
				case 2:
					result = "SERVER";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 253, 157));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		public string GetConfigTarget()
		{
			object value = ((RfcConnection)this.holder.q).GetSystemAttributes().GetConversationId();
			return value as string;
		}

		public int GetConfigRank()
		{
			int num = ((RfcConnection)this.holder.q).GetSystemAttributes().GetTraceLevel();
			return num;
		}

		public bool IsConfigEnabled()
		{
			bool result = ((RfcConnection)this.holder.q).GetSystemAttributes().GetTrace();
			return result;
		}

		public string GetConfigTitle()
		{
			IEquatable<string> equatable = ((RfcConnection)this.holder.q).GetSystemAttributes().GetProgramName();
			return (string)equatable;
		}

		/// <summary>
		/// Hands q a newly built ConnectionSettings2 through SetSettings, using its parameterless
		/// constructor.
		/// </summary>
		public void AddEmptyConfigItem()
		{
			try
			{
				this.holder.q.SetSettings(new ConnectionSettings2());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Same as AddEmptyConfigItem, but the four strings go to the ConnectionSettings2
		/// constructor in the order the caller gave them, nulls included.
		/// </summary>
		public void AddConfigItem(string first, string second, string third, string fourth)
		{
			try
			{
				this.holder.q.SetSettings(new ConnectionSettings2(first, second, third, fourth));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The Settings members cast q to RfcConnection and work on the object returned by its
		/// LoadLibraryPath, which is fetched again on every call.
		/// </summary>
		public string GetSettingsList()
		{
			System.Collections.IEnumerable enumerable = ((RfcConnection)this.holder.q).LoadLibraryPath().GetClient();
			return enumerable as string;
		}

		public void SetSettingName(string value)
		{
			try
			{
				((RfcConnection)this.holder.q).LoadLibraryPath().SetClient(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Raw connection-type code that GetSettingsName maps and ParseSettingsName produces.
		/// </summary>
		public int GetSettingsCode()
		{
			int num = ((RfcConnection)this.holder.q).LoadLibraryPath().GetConnectionType();
			return num;
		}

		/// <summary>
		/// Inverse of ParseSettingsName: 0 to 4 map to NET_WEAVER, CLASSIC, CLASSIC_UNICODE, SOAP
		/// and JAVA_CONNECTOR. Any other code, such as 5, ends as ErrorCodeException2.
		/// </summary>
		public string GetSettingsName()
		{
			string result;
			try
			{
				int num = this.GetSettingsCode();
				switch (num)
				{
				case 0:
					result = "NET_WEAVER";
					break;
				case 1:
					result = "CLASSIC";
					break;
				case 2:
					result = "CLASSIC_UNICODE";
					break;
				case 3:
					result = "SOAP";
					break;
				case 4:
					result = "JAVA_CONNECTOR";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 1, 97));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		/// <summary>
		/// Stores the code without checking its range here. GetSettingsName later rejects values
		/// outside 0 to 4.
		/// </summary>
		public void SetSettingsCode(int value)
		{
			try
			{
				((RfcConnection)this.holder.q).LoadLibraryPath().SetConnectionType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Converts text to a code from 0 to 4 and stores it with SetSettingsCode. The text is
		/// passed through EnumParser.TrimText and then compared against the five names in turn with
		/// SendFileOpBase.AreEqual. For example, "SOAP" reaches SetSettingsCode(3) after three
		/// failed comparisons.
		/// </summary>
		public void ParseSettingsName(string value)
		{
			try
			{
				// Null is rejected before trimming, with its own message.
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 826, 819);
				// If TrimText yields anything other than a string, the value is treated as
				// invalid.
				if (obj is string)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "NET_WEAVER", 'ǁ', 'Ǽ'))
					{
						this.SetSettingsCode(0);
					}
					else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "CLASSIC", 'ȹ', 'Ȅ'))
					{
						this.SetSettingsCode(1);
					}
					else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "CLASSIC_UNICODE", 'ͨ', '͕'))
					{
						this.SetSettingsCode(2);
					}
					else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "SOAP", 'ʞ', 'ʣ'))
					{
						this.SetSettingsCode(3);
					}
					else
					{
						// The last name is tested in negated form, so an unmatched value throws
						// here instead of falling through.
						if (!MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "JAVA_CONNECTOR", 'W', 'j'))
						{
							// The message quotes the caller's original value, not the trimmed
							// text.
							throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
						}
						this.SetSettingsCode(4);
					}
				}
				else
				{
					throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Returns the settings destination cast with (string), which throws for a non-string
		/// non-null value.
		/// </summary>
		public string GetSettingsValue()
		{
			object value = ((RfcConnection)this.holder.q).LoadLibraryPath().GetDestination();
			return (string)value;
		}

		public void SetSettingsValue(string value)
		{
			try
			{
				((RfcConnection)this.holder.q).LoadLibraryPath().SetDestination(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSettingsLabel()
		{
			object value = ((RfcConnection)this.holder.q).LoadLibraryPath().GetFrameworkLabel();
			return (string)value;
		}

		public void SetSettingsLabel(string value)
		{
			try
			{
				((RfcConnection)this.holder.q).LoadLibraryPath().SetGatewayHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Returns null if the gateway service is not a string.
		/// </summary>
		public string GetSettingsHint()
		{
			System.IConvertible convertible = ((RfcConnection)this.holder.q).LoadLibraryPath().GetGatewayService();
			return convertible as string;
		}

		public void SetSettingsHint(string value)
		{
			try
			{
				((RfcConnection)this.holder.q).LoadLibraryPath().SetGatewayService(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSettingsNote()
		{
			ICloneable cloneable = ((RfcConnection)this.holder.q).LoadLibraryPath().GetLookupText();
			return (string)cloneable;
		}

		public void SetSettingsNote(string value)
		{
			try
			{
				((RfcConnection)this.holder.q).LoadLibraryPath().SetAppServerHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSettingsTag()
		{
			IEquatable<string> equatable = ((RfcConnection)this.holder.q).LoadLibraryPath().GetLanguage();
			return (string)equatable;
		}

		public void SetSettingsTag(string value)
		{
			try
			{
				((RfcConnection)this.holder.q).LoadLibraryPath().SetLanguage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSettingsOwner()
		{
			object value = ((RfcConnection)this.holder.q).LoadLibraryPath().GetPassword();
			return (string)value;
		}

		public void SetSettingsOwner(string value)
		{
			try
			{
				((RfcConnection)this.holder.q).LoadLibraryPath().SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Uses "as string", so a non-string auxiliary text comes back as null.
		/// </summary>
		public string GetSettingsScope()
		{
			object value = ((RfcConnection)this.holder.q).LoadLibraryPath().GetAuxiliaryText();
			return value as string;
		}

		public void SetSettingsScope(string value)
		{
			try
			{
				((RfcConnection)this.holder.q).LoadLibraryPath().SetAuxiliaryText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Reads the settings' system number as an int. SetSettingsRank writes the same member.
		/// </summary>
		public int GetSettingsRank()
		{
			int num = ((RfcConnection)this.holder.q).LoadLibraryPath().GetSystemNumber();
			return num;
		}

		public void SetSettingsRank(int value)
		{
			try
			{
				((RfcConnection)this.holder.q).LoadLibraryPath().SetSystemNumber(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSettingsSource()
		{
			object value = ((RfcConnection)this.holder.q).LoadLibraryPath().GetUser();
			return value as string;
		}

		public void SetSettingsSource(string value)
		{
			try
			{
				((RfcConnection)this.holder.q).LoadLibraryPath().SetUser(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Each Account member builds a CertificateRecord with one of its constructor overloads and
		/// passes it to q.SetFunction. This one uses the parameterless overload.
		/// </summary>
		public void AddAccount()
		{
			try
			{
				this.holder.q.SetFunction(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Passes the single string to the CertificateRecord constructor as given, null included.
		/// </summary>
		public void AddAccountNamed(string value)
		{
			try
			{
				this.holder.q.SetFunction(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// A non-null array is passed through SinkBase.CloneObject and cast to byte[] before
		/// construction. Null is passed on as null.
		/// </summary>
		public void AddAccountBytes(byte[] value)
		{
			try
			{
				this.holder.q.SetFunction(new CertificateRecord((value == null) ? null : ((byte[])SinkBase.CloneObject<System.Array>(value, 619, 'ɦ'))));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// kind and the three strings go to the constructor in their parameter order, with no
		/// conversion.
		/// </summary>
		public void AddAccountDetails(int kind, string first, string second, string third)
		{
			try
			{
				this.holder.q.SetFunction(new CertificateRecord(kind, first, second, third));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Only the trailing byte array goes through CloneObject. kind and both strings are passed
		/// as given.
		/// </summary>
		public void AddAccountKeyed(int kind, string first, string second, byte[] data)
		{
			try
			{
				this.holder.q.SetFunction(new CertificateRecord(kind, first, second, (data == null) ? null : ((byte[])SinkBase.CloneObject<System.Array>(data, 588, 'Ɂ'))));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Same overload pattern, but with the array in second position. Either array argument may
		/// be null independently.
		/// </summary>
		public void AddAccountBlob(int kind, byte[] data, string first, string second)
		{
			try
			{
				this.holder.q.SetFunction(new CertificateRecord(kind, (data == null) ? null : ((byte[])SinkBase.CloneObject<System.Array>(data, 894, 'ͳ')), first, second));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Both arrays are handled separately, so data can be null while extra is cloned, or the
		/// other way round.
		/// </summary>
		public void AddAccountBlobs(int kind, byte[] data, string first, byte[] extra)
		{
			try
			{
				this.holder.q.SetFunction(new CertificateRecord(kind, (data == null) ? null : ((byte[])SinkBase.CloneObject<System.Array>(data, 232, 'å')), first, (extra == null) ? null : ((byte[])SinkBase.CloneObject<System.Array>(extra, 661, 'ʘ'))));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The KeyStore members work on the object returned by q.GetEncryptionType, fetched again
		/// on every call. The Token members repeat this set on q.GetAttachments, and the Cipher
		/// members on RfcConnection2.GetSigningCertificate.
		/// </summary>
		public string GetKeyStoreName()
		{
			IEquatable<string> equatable = this.holder.q.GetEncryptionType().GetValidFromText();
			return (string)equatable;
		}

		/// <summary>
		/// Returns null when GetExportData's result is not a byte[].
		/// </summary>
		public byte[] GetKeyStoreBytes()
		{
			object value = this.holder.q.GetEncryptionType().GetExportData();
			return value as byte[];
		}

		/// <summary>
		/// One of three entry points into LoadFromData: a whole array (cloned when non-null), a
		/// slice through EncodingHelper.SliceBytes, or text through EncodingHelper.EncodeDefault.
		/// </summary>
		public void SetKeyStoreBytes(byte[] value)
		{
			try
			{
				this.holder.q.GetEncryptionType().LoadFromData((value == null) ? null : (byte[])SinkBase.CloneObject<System.Array>(value, 75, 'F'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// offset and count go unchanged to EncodingHelper.SliceBytes, and whatever it returns is
		/// loaded.
		/// </summary>
		public void SetKeyStoreRange(byte[] value, int offset, int count)
		{
			try
			{
				this.holder.q.GetEncryptionType().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Encodes the string with EncodingHelper.EncodeDefault before loading, so text and bytes
		/// end up on the same LoadFromData path.
		/// </summary>
		public void SetKeyStoreText(string value)
		{
			try
			{
				this.holder.q.GetEncryptionType().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetKeyStoreFormat()
		{
			object value = this.holder.q.GetEncryptionType().GetValidToText();
			return value as string;
		}

		public string GetKeyStoreAlias()
		{
			System.Collections.IEnumerable enumerable = this.holder.q.GetEncryptionType().GetEnhancedKeyUsage();
			return enumerable as string;
		}

		public void SetKeyStoreAlias(string value)
		{
			try
			{
				this.holder.q.GetEncryptionType().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetKeyStorePassword()
		{
			System.IConvertible convertible = this.holder.q.GetEncryptionType().GetSshPublicKey();
			return convertible as string;
		}

		public string GetKeyStoreLocation()
		{
			IComparable comparable = this.holder.q.GetEncryptionType().GetSerialNumber();
			return (string)comparable;
		}

		public string GetKeyStoreFile()
		{
			ICloneable cloneable = this.holder.q.GetEncryptionType().GetTextData();
			return (string)cloneable;
		}

		/// <summary>
		/// Returns HasPrivateKey from the KeyStore object as the locked flag.
		/// </summary>
		public bool IsKeyStoreLocked()
		{
			bool result = this.holder.q.GetEncryptionType().HasPrivateKey();
			return result;
		}

		public string GetKeyStoreProvider()
		{
			IComparable<string> comparable = this.holder.q.GetEncryptionType().GetKeyContainer();
			return comparable as string;
		}

		public string GetKeyStoreRoot()
		{
			object value = this.holder.q.GetEncryptionType().GetCharData();
			return value as string;
		}

		public string GetKeyStoreAuthority()
		{
			object value = this.holder.q.GetEncryptionType().GetKeyAlgorithmName();
			return (string)value;
		}

		public void SetKeyStoreAuthority(string value)
		{
			try
			{
				this.holder.q.GetEncryptionType().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The size is the KeyStore object's GetVersion value.
		/// </summary>
		public int GetKeyStoreSize()
		{
			int num = this.holder.q.GetEncryptionType().GetVersion();
			return num;
		}

		public string GetKeyStoreIdentifier()
		{
			IEquatable<string> equatable = this.holder.q.GetEncryptionType().GetFriendlyName();
			return (string)equatable;
		}

		public string GetKeyStoreLabel()
		{
			System.Collections.Generic.IEnumerable<char> enumerable = this.holder.q.GetEncryptionType().GetSubjectSummary();
			return enumerable as string;
		}

		/// <summary>
		/// The (byte[])(object) cast throws InvalidCastException if GetStoreBytes returns some
		/// other array type, for example an int[]. Null passes through.
		/// </summary>
		public byte[] GetKeyStoreArray()
		{
			System.Array value = this.holder.q.GetEncryptionType().GetStoreBytes();
			return (byte[])(object)value;
		}

		/// <summary>
		/// SetStoreData is a second load path, separate from LoadFromData, and is reached the same
		/// three ways: a cloned array, a slice, or encoded text.
		/// </summary>
		public void SetKeyStoreData(byte[] value)
		{
			try
			{
				this.holder.q.GetEncryptionType().SetStoreData((value == null) ? null : (byte[])SinkBase.CloneObject<System.Array>(value, 206, 'Ã'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetKeyStoreSlice(byte[] value, int offset, int count)
		{
			try
			{
				this.holder.q.GetEncryptionType().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The string is encoded and sent to SetStoreData, not to SetStorePath. SetKeyStoreEntry
		/// below is the one that passes text to SetStorePath.
		/// </summary>
		public void SetKeyStoreName(string value)
		{
			try
			{
				this.holder.q.GetEncryptionType().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The cast through object throws InvalidCastException if the result is a non-string
		/// enumerable.
		/// </summary>
		public string GetKeyStoreEntry()
		{
			System.Collections.IEnumerable enumerable = this.holder.q.GetEncryptionType().GetDotNetLabelText();
			return (string)(object)enumerable;
		}

		public void SetKeyStoreEntry(string value)
		{
			try
			{
				this.holder.q.GetEncryptionType().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Raw store-type code, named by GetKeyStoreKindName and set by the two KeyStoreKind
		/// setters.
		/// </summary>
		public int GetKeyStoreKind()
		{
			int num = this.holder.q.GetEncryptionType().GetStoreType();
			return num;
		}

		/// <summary>
		/// Names 18 store types, 0 to 17. For example, 6 gives PEMKEY_FILE and 17 gives XMLBLOB,
		/// while 18 ends as ErrorCodeException2. This switch and the dictionary in
		/// SetKeyStoreKindFromName must match entry for entry, or names will not round-trip.
		/// </summary>
		public string GetKeyStoreKindName()
		{
			string result;
			try
			{
				int num = this.GetKeyStoreKind();
				switch (num)
				{
				case 0:
					result = "USER";
					break;
				case 1:
					result = "MACHINE";
					break;
				case 2:
					result = "PFXFILE";
					break;
				case 3:
					result = "PFXBLOB";
					break;
				case 4:
					result = "JKSFILE";
					break;
				case 5:
					result = "JKSBLOB";
					break;
				case 6:
					result = "PEMKEY_FILE";
					break;
				case 7:
					result = "PEMKEY_BLOB";
					break;
				case 8:
					result = "PUBLIC_KEY_FILE";
					break;
				case 9:
					result = "PUBLIC_KEY_BLOB";
					break;
				case 10:
					result = "SSHPUBLIC_KEY_BLOB";
					break;
				case 11:
					result = "P7BFILE";
					break;
				case 12:
					result = "P7BBLOB";
					break;
				case 13:
					result = "SSHPUBLIC_KEY_FILE";
					break;
				case 14:
					result = "PPKFILE";
					break;
				case 15:
					result = "PPKBLOB";
					break;
				case 16:
					result = "XMLFILE";
					break;
				case 17:
					result = "XMLBLOB";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 262, 358));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		/// <summary>
		/// Stores any int. Range checks exist only in the name converters.
		/// </summary>
		public void SetKeyStoreKind(int value)
		{
			try
			{
				this.holder.q.GetEncryptionType().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Converts a store-type name to 0 to 17 through a cached dictionary and then calls
		/// SetKeyStoreKind. Null is rejected first, and a non-string trim result is treated as
		/// invalid.
		/// </summary>
		public void SetKeyStoreKindFromName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 762, 755);
				if (obj is string)
				{
					// The table is built on first use and kept in LookupTables.LookupTable153 for
					// every later call. Its capacity of 18 matches the 18 entries. Dictionary.Add
					// would throw on a repeated key, so the names must stay distinct.
					if (LookupTables.LookupTable153 == null)
					{
						System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>(18);
						dictionary.Add("USER", 0);
						dictionary.Add("MACHINE", 1);
						dictionary.Add("PFXFILE", 2);
						dictionary.Add("PFXBLOB", 3);
						dictionary.Add("JKSFILE", 4);
						dictionary.Add("JKSBLOB", 5);
						dictionary.Add("PEMKEY_FILE", 6);
						dictionary.Add("PEMKEY_BLOB", 7);
						dictionary.Add("PUBLIC_KEY_FILE", 8);
						dictionary.Add("PUBLIC_KEY_BLOB", 9);
						dictionary.Add("SSHPUBLIC_KEY_BLOB", 10);
						dictionary.Add("P7BFILE", 11);
						dictionary.Add("P7BBLOB", 12);
						dictionary.Add("SSHPUBLIC_KEY_FILE", 13);
						dictionary.Add("PPKFILE", 14);
						dictionary.Add("PPKBLOB", 15);
						dictionary.Add("XMLFILE", 16);
						dictionary.Add("XMLBLOB", 17);
						LookupTables.LookupTable153 = dictionary;
					}
					int index;
					// The default string comparer is ordinal and case-sensitive, so only the exact
					// text that TrimText returns is matched. For example, "PFXBLOB" yields 3 and
					// the switch calls SetKeyStoreKind(3).
					if (LookupTables.LookupTable153.TryGetValue(obj as string, out index))
					{
						switch (index)
						{
						case 0:
							this.SetKeyStoreKind(0);
							break;
						case 1:
							this.SetKeyStoreKind(1);
							break;
						case 2:
							this.SetKeyStoreKind(2);
							break;
						case 3:
							this.SetKeyStoreKind(3);
							break;
						case 4:
							this.SetKeyStoreKind(4);
							break;
						case 5:
							this.SetKeyStoreKind(5);
							break;
						case 6:
							this.SetKeyStoreKind(6);
							break;
						case 7:
							this.SetKeyStoreKind(7);
							break;
						case 8:
							this.SetKeyStoreKind(8);
							break;
						case 9:
							this.SetKeyStoreKind(9);
							break;
						case 10:
							this.SetKeyStoreKind(10);
							break;
						case 11:
							this.SetKeyStoreKind(11);
							break;
						case 12:
							this.SetKeyStoreKind(12);
							break;
						case 13:
							this.SetKeyStoreKind(13);
							break;
						case 14:
							this.SetKeyStoreKind(14);
							break;
						case 15:
							this.SetKeyStoreKind(15);
							break;
						case 16:
							this.SetKeyStoreKind(16);
							break;
						case 17:
							this.SetKeyStoreKind(17);
							break;
						default:
							// Reachable only if the table were to hold a value outside 0 to 17.
							throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ɏ', 'Ʌ'));
						}
					}
					else
					{
						// An unknown name lands here. The message is built with
						// TransferPump.ReplaceText from the caller's untrimmed value.
						throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ɏ', 'Ʌ'));
					}
				}
				else
				{
					throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ɏ', 'Ʌ'));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetKeyStoreMode()
		{
			object value = this.holder.q.GetEncryptionType().GetSubjectName();
			return (string)value;
		}

		/// <summary>
		/// Passes the text to LoadBySubject on the KeyStore object. GetKeyStoreMode reads
		/// GetSubjectName.
		/// </summary>
		public void SetKeyStoreMode(string value)
		{
			try
			{
				this.holder.q.GetEncryptionType().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetKeyStoreUser()
		{
			object value = this.holder.q.GetEncryptionType().GetSubjectAltNameText();
			return value as string;
		}

		public string GetKeyStoreDomain()
		{
			object value = this.holder.q.GetEncryptionType().GetThumbprintText();
			return value as string;
		}

		public string GetKeyStoreHost()
		{
			object value = this.holder.q.GetEncryptionType().GetIssuerText();
			return (string)value;
		}

		public string GetKeyStoreEndpoint()
		{
			System.Collections.Generic.IEnumerable<char> enumerable = this.holder.q.GetEncryptionType().GetKeyUsageText();
			return (string)enumerable;
		}

		/// <summary>
		/// Writes the key-usage text, which GetKeyStoreEndpoint reads back through GetKeyUsageText.
		/// </summary>
		public void SetKeyStoreEndpoint(string value)
		{
			try
			{
				this.holder.q.GetEncryptionType().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetKeyStoreTimeout()
		{
			int num = this.holder.q.GetEncryptionType().GetKeyUsageFlags();
			return num;
		}

		/// <summary>
		/// The int goes straight to SetKeyUsageFlags without any range or mask check here.
		/// </summary>
		public void SetKeyStoreTimeout(int value)
		{
			try
			{
				this.holder.q.GetEncryptionType().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetKeyStoreRealm()
		{
			IEquatable<string> equatable = this.holder.q.GetEncryptionType().GetPrivateKeyName();
			return equatable as string;
		}

		/// <summary>
		/// The KeyStore item members mirror the Account members with the same CertificateRecord
		/// overloads, but hand the record to q.SetCurrentFunction instead of SetFunction. This one
		/// uses the empty record.
		/// </summary>
		public void ResetKeyStoreItem()
		{
			try
			{
				this.holder.q.SetCurrentFunction(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void AddKeyStoreNamed(string value)
		{
			try
			{
				this.holder.q.SetCurrentFunction(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// A null array stays null. A non-null array is cloned through SinkBase.CloneObject before
		/// the record is built.
		/// </summary>
		public void AddKeyStoreBytes(byte[] value)
		{
			try
			{
				this.holder.q.SetCurrentFunction(new CertificateRecord((value == null) ? null : ((byte[])SinkBase.CloneObject<System.Array>(value, 421, 'ƨ'))));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void AddKeyStoreDetails(int kind, string first, string second, string third)
		{
			try
			{
				this.holder.q.SetCurrentFunction(new CertificateRecord(kind, first, second, third));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Only the byte[] argument is cloned. The other arguments pass unchanged.
		/// </summary>
		public void AddKeyStoreKeyed(int kind, string first, string second, byte[] data)
		{
			try
			{
				this.holder.q.SetCurrentFunction(new CertificateRecord(kind, first, second, (data == null) ? null : ((byte[])SinkBase.CloneObject<System.Array>(data, 227, 'î'))));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void AddKeyStoreBlob(int kind, byte[] data, string first, string second)
		{
			try
			{
				this.holder.q.SetCurrentFunction(new CertificateRecord(kind, (data == null) ? null : ((byte[])SinkBase.CloneObject<System.Array>(data, 980, 'ϙ')), first, second));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The two arrays are cloned independently, and each may be null.
		/// </summary>
		public void AddKeyStoreBlobs(int kind, byte[] data, string first, byte[] extra)
		{
			try
			{
				this.holder.q.SetCurrentFunction(new CertificateRecord(kind, (data == null) ? null : ((byte[])SinkBase.CloneObject<System.Array>(data, 141, '\u0080')), first, (extra == null) ? null : ((byte[])SinkBase.CloneObject<System.Array>(extra, 278, 'ě'))));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Start of the Token members, which use the object from q.GetAttachments and have the same
		/// members and cast rules as the KeyStore set.
		/// </summary>
		public string GetTokenName()
		{
			IComparable comparable = this.holder.q.GetAttachments().GetValidFromText();
			return (string)comparable;
		}

		/// <summary>
		/// The (byte[])(object) cast throws for a non-byte array result.
		/// </summary>
		public byte[] GetTokenBytes()
		{
			System.Array value = this.holder.q.GetAttachments().GetExportData();
			return (byte[])(object)value;
		}

		/// <summary>
		/// A whole array (cloned when non-null), a slice, or encoded text all end in LoadFromData
		/// on the attachments object.
		/// </summary>
		public void SetTokenBytes(byte[] value)
		{
			try
			{
				this.holder.q.GetAttachments().LoadFromData((value == null) ? null : (byte[])SinkBase.CloneObject<System.Array>(value, 985, 'ϔ'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetTokenRange(byte[] value, int offset, int count)
		{
			try
			{
				this.holder.q.GetAttachments().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetTokenText(string value)
		{
			try
			{
				this.holder.q.GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetTokenFormat()
		{
			object value = this.holder.q.GetAttachments().GetValidToText();
			return value as string;
		}

		public string GetTokenAlias()
		{
			object value = this.holder.q.GetAttachments().GetEnhancedKeyUsage();
			return value as string;
		}

		public void SetTokenAlias(string value)
		{
			try
			{
				this.holder.q.GetAttachments().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The cast through object throws if GetSshPublicKey returns a non-string enumerable.
		/// </summary>
		public string GetTokenLabel()
		{
			System.Collections.IEnumerable enumerable = this.holder.q.GetAttachments().GetSshPublicKey();
			return (string)(object)enumerable;
		}

		public string GetTokenLocation()
		{
			object value = this.holder.q.GetAttachments().GetSerialNumber();
			return value as string;
		}

		public string GetTokenFile()
		{
			object value = this.holder.q.GetAttachments().GetTextData();
			return (string)value;
		}

		public bool IsTokenLocked()
		{
			bool result = this.holder.q.GetAttachments().HasPrivateKey();
			return result;
		}

		public string GetTokenProvider()
		{
			System.Collections.Generic.IEnumerable<char> enumerable = this.holder.q.GetAttachments().GetKeyContainer();
			return (string)enumerable;
		}

		public string GetTokenRoot()
		{
			IComparable comparable = this.holder.q.GetAttachments().GetCharData();
			return (string)comparable;
		}

		public string GetTokenAuthority()
		{
			System.IConvertible convertible = this.holder.q.GetAttachments().GetKeyAlgorithmName();
			return convertible as string;
		}

		public void SetTokenAuthority(string value)
		{
			try
			{
				this.holder.q.GetAttachments().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetTokenSize()
		{
			int num = this.holder.q.GetAttachments().GetVersion();
			return num;
		}

		public string GetTokenIdentifier()
		{
			object value = this.holder.q.GetAttachments().GetFriendlyName();
			return (string)value;
		}

		public string GetTokenRecordSet()
		{
			System.Collections.IEnumerable enumerable = this.holder.q.GetAttachments().GetSubjectSummary();
			return enumerable as string;
		}

		/// <summary>
		/// The (byte[]) cast passes null through and throws for any other type.
		/// </summary>
		public byte[] GetTokenArray()
		{
			object value = this.holder.q.GetAttachments().GetStoreBytes();
			return (byte[])value;
		}

		/// <summary>
		/// The SetStoreData path for tokens, reached by the array, slice and text variants that
		/// follow.
		/// </summary>
		public void SetTokenData(byte[] value)
		{
			try
			{
				this.holder.q.GetAttachments().SetStoreData((value == null) ? null : (byte[])SinkBase.CloneObject<System.Array>(value, 876, '͡'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetTokenSlice(byte[] value, int offset, int count)
		{
			try
			{
				this.holder.q.GetAttachments().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetTokenName(string value)
		{
			try
			{
				this.holder.q.GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetTokenValue()
		{
			ICloneable cloneable = this.holder.q.GetAttachments().GetDotNetLabelText();
			return cloneable as string;
		}

		public void SetTokenEntry(string value)
		{
			try
			{
				this.holder.q.GetAttachments().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetTokenKind()
		{
			int num = this.holder.q.GetAttachments().GetStoreType();
			return num;
		}

		/// <summary>
		/// Same 18-name table as GetKeyStoreKindName, applied to the attachments' store type. It
		/// must stay in step with the LookupTable154 dictionary below.
		/// </summary>
		public string GetTokenKindName()
		{
			string result;
			try
			{
				int num = this.GetTokenKind();
				switch (num)
				{
				case 0:
					result = "USER";
					break;
				case 1:
					result = "MACHINE";
					break;
				case 2:
					result = "PFXFILE";
					break;
				case 3:
					result = "PFXBLOB";
					break;
				case 4:
					result = "JKSFILE";
					break;
				case 5:
					result = "JKSBLOB";
					break;
				case 6:
					result = "PEMKEY_FILE";
					break;
				case 7:
					result = "PEMKEY_BLOB";
					break;
				case 8:
					result = "PUBLIC_KEY_FILE";
					break;
				case 9:
					result = "PUBLIC_KEY_BLOB";
					break;
				case 10:
					result = "SSHPUBLIC_KEY_BLOB";
					break;
				case 11:
					result = "P7BFILE";
					break;
				case 12:
					result = "P7BBLOB";
					break;
				case 13:
					result = "SSHPUBLIC_KEY_FILE";
					break;
				case 14:
					result = "PPKFILE";
					break;
				case 15:
					result = "PPKBLOB";
					break;
				case 16:
					result = "XMLFILE";
					break;
				case 17:
					result = "XMLBLOB";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 268, 364));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		public void SetTokenKind(int value)
		{
			try
			{
				this.holder.q.GetAttachments().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Same algorithm as SetKeyStoreKindFromName, but with its own cached table,
		/// LookupTables.LookupTable154, and SetTokenKind as the target.
		/// </summary>
		public void SetTokenKindFromName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 378, 371);
				if (obj is string)
				{
					// Built once and then reused, with the same 18 entries as the KeyStore table
					// but a separate instance.
					if (LookupTables.LookupTable154 == null)
					{
						System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>(18);
						dictionary.Add("USER", 0);
						dictionary.Add("MACHINE", 1);
						dictionary.Add("PFXFILE", 2);
						dictionary.Add("PFXBLOB", 3);
						dictionary.Add("JKSFILE", 4);
						dictionary.Add("JKSBLOB", 5);
						dictionary.Add("PEMKEY_FILE", 6);
						dictionary.Add("PEMKEY_BLOB", 7);
						dictionary.Add("PUBLIC_KEY_FILE", 8);
						dictionary.Add("PUBLIC_KEY_BLOB", 9);
						dictionary.Add("SSHPUBLIC_KEY_BLOB", 10);
						dictionary.Add("P7BFILE", 11);
						dictionary.Add("P7BBLOB", 12);
						dictionary.Add("SSHPUBLIC_KEY_FILE", 13);
						dictionary.Add("PPKFILE", 14);
						dictionary.Add("PPKBLOB", 15);
						dictionary.Add("XMLFILE", 16);
						dictionary.Add("XMLBLOB", 17);
						LookupTables.LookupTable154 = dictionary;
					}
					int index;
					// For example, "XMLFILE" yields 16 and leads to SetTokenKind(16). Any name not
					// in the table goes to the else branch.
					if (LookupTables.LookupTable154.TryGetValue(obj as string, out index))
					{
						switch (index)
						{
						case 0:
							this.SetTokenKind(0);
							break;
						case 1:
							this.SetTokenKind(1);
							break;
						case 2:
							this.SetTokenKind(2);
							break;
						case 3:
							this.SetTokenKind(3);
							break;
						case 4:
							this.SetTokenKind(4);
							break;
						case 5:
							this.SetTokenKind(5);
							break;
						case 6:
							this.SetTokenKind(6);
							break;
						case 7:
							this.SetTokenKind(7);
							break;
						case 8:
							this.SetTokenKind(8);
							break;
						case 9:
							this.SetTokenKind(9);
							break;
						case 10:
							this.SetTokenKind(10);
							break;
						case 11:
							this.SetTokenKind(11);
							break;
						case 12:
							this.SetTokenKind(12);
							break;
						case 13:
							this.SetTokenKind(13);
							break;
						case 14:
							this.SetTokenKind(14);
							break;
						case 15:
							this.SetTokenKind(15);
							break;
						case 16:
							this.SetTokenKind(16);
							break;
						case 17:
							this.SetTokenKind(17);
							break;
						default:
							throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ʃ', 'ʈ'));
						}
					}
					else
					{
						throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ʃ', 'ʈ'));
					}
				}
				else
				{
					throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ʃ', 'ʈ'));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetTokenMode()
		{
			object value = this.holder.q.GetAttachments().GetSubjectName();
			return value as string;
		}

		/// <summary>
		/// Hands the text to LoadBySubject on the attachments object.
		/// </summary>
		public void SetTokenMode(string value)
		{
			try
			{
				this.holder.q.GetAttachments().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetTokenUser()
		{
			ICloneable cloneable = this.holder.q.GetAttachments().GetSubjectAltNameText();
			return (string)cloneable;
		}

		public string GetTokenDomain()
		{
			System.IConvertible convertible = this.holder.q.GetAttachments().GetThumbprintText();
			return convertible as string;
		}

		public string GetTokenHost()
		{
			object value = this.holder.q.GetAttachments().GetIssuerText();
			return value as string;
		}

		public string GetTokenEndpoint()
		{
			System.Collections.IEnumerable enumerable = this.holder.q.GetAttachments().GetKeyUsageText();
			return enumerable as string;
		}

		public void SetTokenEndpoint(string value)
		{
			try
			{
				this.holder.q.GetAttachments().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetTokenTimeout()
		{
			int num = this.holder.q.GetAttachments().GetKeyUsageFlags();
			return num;
		}

		public void SetTokenTimeout(int value)
		{
			try
			{
				this.holder.q.GetAttachments().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetTokenRealm()
		{
			IEquatable<string> equatable = this.holder.q.GetAttachments().GetPrivateKeyName();
			return equatable as string;
		}

		/// <summary>
		/// Start of the Cipher members: q is cast to RfcConnection2, whose GetSigningCertificate
		/// returns an object with certificate-style members. The uncast q.GetSigningCertificate
		/// used by the Field members returns an ArrayList instead.
		/// </summary>
		public string GetCipherName()
		{
			object value = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetValidFromText();
			return value as string;
		}

		public byte[] GetCipherBytes()
		{
			object value = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetExportData();
			return value as byte[];
		}

		/// <summary>
		/// Follows the same clone-or-null rule as the other byte-array setters before LoadFromData.
		/// </summary>
		public void SetCipherBytes(byte[] value)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().LoadFromData((value == null) ? null : (byte[])SinkBase.CloneObject<System.Array>(value, 457, 'Ǆ'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCipherRange(byte[] value, int offset, int count)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCipherText(string value)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The cast through object throws InvalidCastException for a non-string convertible value.
		/// </summary>
		public string GetCipherFormat()
		{
			System.IConvertible convertible = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetValidToText();
			return (string)(object)convertible;
		}

		public string GetCipherAlias()
		{
			System.IConvertible convertible = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetEnhancedKeyUsage();
			return convertible as string;
		}

		public void SetCipherAlias(string value)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCipherLabel()
		{
			System.IComparable comparable = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetSshPublicKey();
			return comparable as string;
		}

		public string GetCipherLocation()
		{
			System.IConvertible convertible = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetSerialNumber();
			return convertible as string;
		}

		public string GetCipherFile()
		{
			object value = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetTextData();
			return value as string;
		}

		public bool IsCipherLocked()
		{
			bool result = ((RfcConnection2)this.holder.q).GetSigningCertificate().HasPrivateKey();
			return result;
		}

		public string GetCipherProvider()
		{
			object value = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetKeyContainer();
			return (string)value;
		}

		public string GetCipherRoot()
		{
			System.Collections.IEnumerable enumerable = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetCharData();
			return enumerable as string;
		}

		public string GetCipherAuthority()
		{
			IEquatable<string> equatable = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetKeyAlgorithmName();
			return equatable as string;
		}

		public void SetCipherAuthority(string value)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCipherSize()
		{
			int num = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetVersion();
			return num;
		}

		public string GetCipherIdentifier()
		{
			System.Collections.IEnumerable enumerable = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetFriendlyName();
			return (string)(object)enumerable;
		}

		public string GetCipherEntry()
		{
			IComparable comparable = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetSubjectSummary();
			return comparable as string;
		}

		/// <summary>
		/// Uses "as byte[]" through object, so a different array type gives null here instead of
		/// the exception that GetKeyStoreArray would throw.
		/// </summary>
		public byte[] GetCipherArray()
		{
			System.Array value = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetStoreBytes();
			return (object)value as byte[];
		}

		public void SetCipherData(byte[] value)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().SetStoreData((value == null) ? null : (byte[])SinkBase.CloneObject<System.Array>(value, 895, 'Ͳ'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCipherSlice(byte[] value, int offset, int count)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCipherName(string value)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCipherTag()
		{
			System.Collections.Generic.IEnumerable<char> enumerable = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetDotNetLabelText();
			return enumerable as string;
		}

		public void SetCipherTag(string value)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCipherKind()
		{
			int num = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetStoreType();
			return num;
		}

		/// <summary>
		/// The 18-name table again, for the RfcConnection2 signing object's store type. It must
		/// match LookupTable155 below.
		/// </summary>
		public string GetCipherKindName()
		{
			string result;
			try
			{
				int num = this.GetCipherKind();
				switch (num)
				{
				case 0:
					result = "USER";
					break;
				case 1:
					result = "MACHINE";
					break;
				case 2:
					result = "PFXFILE";
					break;
				case 3:
					result = "PFXBLOB";
					break;
				case 4:
					result = "JKSFILE";
					break;
				case 5:
					result = "JKSBLOB";
					break;
				case 6:
					result = "PEMKEY_FILE";
					break;
				case 7:
					result = "PEMKEY_BLOB";
					break;
				case 8:
					result = "PUBLIC_KEY_FILE";
					break;
				case 9:
					result = "PUBLIC_KEY_BLOB";
					break;
				case 10:
					result = "SSHPUBLIC_KEY_BLOB";
					break;
				case 11:
					result = "P7BFILE";
					break;
				case 12:
					result = "P7BBLOB";
					break;
				case 13:
					result = "SSHPUBLIC_KEY_FILE";
					break;
				case 14:
					result = "PPKFILE";
					break;
				case 15:
					result = "PPKBLOB";
					break;
				case 16:
					result = "XMLFILE";
					break;
				case 17:
					result = "XMLBLOB";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 260, 356));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		public void SetCipherKind(int value)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Same lookup flow as the other kind parsers, with its cached dictionary in
		/// LookupTables.LookupTable155. For example, "PPKBLOB" becomes SetCipherKind(15).
		/// </summary>
		public void SetCipherKindFromName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 317, 308);
				if (obj is string)
				{
					// Filled once with 18 fixed entries and shared by all later calls.
					if (LookupTables.LookupTable155 == null)
					{
						System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>(18);
						dictionary.Add("USER", 0);
						dictionary.Add("MACHINE", 1);
						dictionary.Add("PFXFILE", 2);
						dictionary.Add("PFXBLOB", 3);
						dictionary.Add("JKSFILE", 4);
						dictionary.Add("JKSBLOB", 5);
						dictionary.Add("PEMKEY_FILE", 6);
						dictionary.Add("PEMKEY_BLOB", 7);
						dictionary.Add("PUBLIC_KEY_FILE", 8);
						dictionary.Add("PUBLIC_KEY_BLOB", 9);
						dictionary.Add("SSHPUBLIC_KEY_BLOB", 10);
						dictionary.Add("P7BFILE", 11);
						dictionary.Add("P7BBLOB", 12);
						dictionary.Add("SSHPUBLIC_KEY_FILE", 13);
						dictionary.Add("PPKFILE", 14);
						dictionary.Add("PPKBLOB", 15);
						dictionary.Add("XMLFILE", 16);
						dictionary.Add("XMLBLOB", 17);
						LookupTables.LookupTable155 = dictionary;
					}
					int index;
					if (LookupTables.LookupTable155.TryGetValue(obj as string, out index))
					{
						switch (index)
						{
						case 0:
							this.SetCipherKind(0);
							break;
						case 1:
							this.SetCipherKind(1);
							break;
						case 2:
							this.SetCipherKind(2);
							break;
						case 3:
							this.SetCipherKind(3);
							break;
						case 4:
							this.SetCipherKind(4);
							break;
						case 5:
							this.SetCipherKind(5);
							break;
						case 6:
							this.SetCipherKind(6);
							break;
						case 7:
							this.SetCipherKind(7);
							break;
						case 8:
							this.SetCipherKind(8);
							break;
						case 9:
							this.SetCipherKind(9);
							break;
						case 10:
							this.SetCipherKind(10);
							break;
						case 11:
							this.SetCipherKind(11);
							break;
						case 12:
							this.SetCipherKind(12);
							break;
						case 13:
							this.SetCipherKind(13);
							break;
						case 14:
							this.SetCipherKind(14);
							break;
						case 15:
							this.SetCipherKind(15);
							break;
						case 16:
							this.SetCipherKind(16);
							break;
						case 17:
							this.SetCipherKind(17);
							break;
						default:
							throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'έ', 'Φ'));
						}
					}
					else
					{
						throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'έ', 'Φ'));
					}
				}
				else
				{
					throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'έ', 'Φ'));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCipherMode()
		{
			object value = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetSubjectName();
			return value as string;
		}

		/// <summary>
		/// Passes the text to LoadBySubject on the RfcConnection2 signing object.
		/// </summary>
		public void SetCipherMode(string value)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCipherUser()
		{
			System.Collections.Generic.IEnumerable<char> enumerable = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetSubjectAltNameText();
			return (string)enumerable;
		}

		public string GetCipherDomain()
		{
			object value = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetThumbprintText();
			return (string)value;
		}

		public string GetCipherHost()
		{
			System.Collections.Generic.IEnumerable<char> enumerable = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetIssuerText();
			return (string)enumerable;
		}

		public string GetCipherEndpoint()
		{
			IEquatable<string> equatable = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetKeyUsageText();
			return equatable as string;
		}

		public void SetCipherEndpoint(string value)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCipherTimeout()
		{
			int num = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetKeyUsageFlags();
			return num;
		}

		public void SetCipherTimeout(int value)
		{
			try
			{
				((RfcConnection2)this.holder.q).GetSigningCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCipherRealm()
		{
			object value = ((RfcConnection2)this.holder.q).GetSigningCertificate().GetPrivateKeyName();
			return (string)value;
		}

		/// <summary>
		/// Reads q's current column index. SetSessionLimit writes through SetTransactionMode.
		/// </summary>
		public int GetSessionLimit()
		{
			int num = this.holder.q.GetCurrentColumnIndex();
			return num;
		}

		public void SetSessionLimit(int value)
		{
			try
			{
				this.holder.q.SetTransactionMode(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Needs q to be an RfcConnection2, and has no wrapping for an InvalidCastException.
		/// </summary>
		public int GetCipherRank()
		{
			int num = ((RfcConnection2)this.holder.q).GetCurrentTable();
			return num;
		}

		/// <summary>
		/// The same SetTimeout call the constructor uses with 60. Here, a ConnectionException is
		/// wrapped rather than ignored.
		/// </summary>
		public void SetTimeoutSeconds(int value)
		{
			try
			{
				this.holder.q.SetTimeout(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetMessage()
		{
			System.Collections.Generic.IEnumerable<char> enumerable = this.holder.q.GetVariableName();
			return (string)enumerable;
		}

		public int GetMessageCode()
		{
			int num = this.holder.q.GetVariableCount();
			return num;
		}

		public string GetMessageText()
		{
			IComparable comparable = this.holder.q.GetVariableCaption();
			return (string)comparable;
		}

		public int GetMessageSize()
		{
			int num = this.holder.q.GetCurrentVariableIndex();
			return num;
		}

		public void SetMessageSize(int value)
		{
			try
			{
				this.holder.q.SetCurrentVariableIndex(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The Record members use the ArrayList from q.GetSyncObject, with elements cast to
		/// SelectionOption. Removal, clearing and adding are not wrapped in try/catch.
		/// </summary>
		public void RemoveRecordAt(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(this.holder.q.GetSyncObject(), index, 'ʡ', '˧');
		}

		public void ClearRecords()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(this.holder.q.GetSyncObject(), '̹', 'ͪ');
		}

		/// <summary>
		/// Adds through SessionHandler.CollectState with a SelectionOption built by its
		/// parameterless constructor.
		/// </summary>
		public void AddRecord()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.holder.q.GetSyncObject(), new SelectionOption(), 88, 61);
		}

		/// <summary>
		/// lowValue, highValue, sign and option go to the SelectionOption constructor in that order
		/// before the element is passed to CollectState.
		/// </summary>
		public void AddRecordDetails(string lowValue, string highValue, int sign, int option)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.holder.q.GetSyncObject(), new SelectionOption(lowValue, highValue, sign, option), 331, 302);
		}

		/// <summary>
		/// Counts the record list with Pop3Connection.CountItems. The indexed Record accessors use
		/// the same list.
		/// </summary>
		public int GetRecordCount()
		{
			int num = Pop3Connection.CountItems<System.Collections.ArrayList>(this.holder.q.GetSyncObject(), 863, '̓');
			return num;
		}

		/// <summary>
		/// Reads GetOsMajorVersion from the SelectionOption at index. SetRecordName writes through
		/// SetLowValue.
		/// </summary>
		public string GetRecordName(int index)
		{
			IComparable comparable = ((SelectionOption)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSyncObject(), index, 'ħ', 278)).GetOsMajorVersion();
			return (string)comparable;
		}

		public void SetRecordName(int index, string value)
		{
			try
			{
				((SelectionOption)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSyncObject(), index, 'ˮ', 735)).SetLowValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Reads the element's GetHighValue and returns null for a non-string result.
		/// </summary>
		public string GetRecordLabel(int index)
		{
			System.IConvertible convertible = ((SelectionOption)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSyncObject(), index, '͇', 886)).GetHighValue();
			return convertible as string;
		}

		public void SetRecordLabel(int index, string value)
		{
			try
			{
				((SelectionOption)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSyncObject(), index, 'â', 211)).SetHighValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Reads GetIndex from the element. SetRecordKind writes the same member through SetIndex.
		/// </summary>
		public int GetRecordKind(int index)
		{
			int num = ((SelectionOption)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSyncObject(), index, '\u00AD', 156)).GetIndex();
			return num;
		}

		public void SetRecordKind(int index, int value)
		{
			try
			{
				((SelectionOption)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSyncObject(), index, 'ɸ', 585)).SetIndex(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Reads the element's GetOption. SetRecordPriority writes SetOption.
		/// </summary>
		public int GetRecordPriority(int index)
		{
			int num = ((SelectionOption)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSyncObject(), index, 'Ƀ', 626)).GetOption();
			return num;
		}

		public void SetRecordPriority(int index, int value)
		{
			try
			{
				((SelectionOption)ListItemGetter.x<System.Collections.ArrayList>(this.holder.q.GetSyncObject(), index, '9', 8)).SetOption(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The cast through object throws InvalidCastException for a non-string enumerable result.
		/// </summary>
		public string GetStatusText()
		{
			System.Collections.IEnumerable enumerable = this.holder.q.GetVariableReference();
			return (string)(object)enumerable;
		}

		public string GetStatusLabel()
		{
			object value = this.holder.q.GetVariableLabel();
			return (string)value;
		}

		public bool IsStatusActive()
		{
			bool result = this.holder.q.IsVariableMultiValue();
			return result;
		}

		/// <summary>
		/// Raw selection-type code, mapped by GetStatusName.
		/// </summary>
		public int GetStatusCode()
		{
			int num = this.holder.q.GetVariableSelectionType();
			return num;
		}

		/// <summary>
		/// Four names, 0 to 3: 1 gives INTERVAL and 3 gives MULTIPLE_SINGLE. Any other code becomes
		/// ErrorCodeException2.
		/// </summary>
		public string GetStatusName()
		{
			string result;
			try
			{
				int num = this.GetStatusCode();
				switch (num)
				{
				case 0:
					result = "SINGLE";
					break;
				case 1:
					result = "INTERVAL";
					break;
				case 2:
					result = "COMPLEX";
					break;
				case 3:
					result = "MULTIPLE_SINGLE";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 819, 851));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		/// <summary>
		/// Unlike AddRecord, this goes through q.SetVariableRange and is wrapped.
		/// </summary>
		public void AddStatusRecord()
		{
			try
			{
				this.holder.q.SetVariableRange(new SelectionOption());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The four arguments go to the SelectionOption constructor in the same order as in
		/// AddRecordDetails.
		/// </summary>
		public void AddStatusDetails(string lowValue, string highValue, int sign, int option)
		{
			try
			{
				this.holder.q.SetVariableRange(new SelectionOption(lowValue, highValue, sign, option));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The Filter members work on the object from q.GetTransactionId, which offers the same
		/// members that the Record accessors call on SelectionOption.
		/// </summary>
		public string GetFilterName()
		{
			System.IConvertible convertible = this.holder.q.GetTransactionId().GetOsMajorVersion();
			return convertible as string;
		}

		public void SetFilterName(string value)
		{
			try
			{
				this.holder.q.GetTransactionId().SetLowValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetFilterLabel()
		{
			IComparable comparable = this.holder.q.GetTransactionId().GetHighValue();
			return comparable as string;
		}

		public void SetFilterLabel(string value)
		{
			try
			{
				this.holder.q.GetTransactionId().SetHighValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Raw operator code, mapped by GetFilterOperatorName and set by the two operator setters.
		/// </summary>
		public int GetFilterOperatorCode()
		{
			int num = this.holder.q.GetTransactionId().GetIndex();
			return num;
		}

		/// <summary>
		/// Ten names, 0 to 9: 6 gives BETWEEN and 9 gives NOT_MATCHES_PATTERN. Anything else, such
		/// as 10, is wrapped as ErrorCodeException2. The literals must match the LookupTable156
		/// keys exactly for a round trip.
		/// </summary>
		public string GetFilterOperatorName()
		{
			string result;
			try
			{
				int num = this.GetFilterOperatorCode();
				switch (num)
				{
				case 0:
					result = "EQUALS";
					break;
				case 1:
					result = "NOT_EQUALS";
					break;
				case 2:
					result = "GREATE_THAN";
					break;
				case 3:
					result = "LESS_THAN";
					break;
				case 4:
					result = "GREATER_THAN_OR_EQUAL_TO";
					break;
				case 5:
					result = "LESS_THAN_OR_EQUAL_TO";
					break;
				case 6:
					result = "BETWEEN";
					break;
				case 7:
					result = "NOT_BETWEEN";
					break;
				case 8:
					result = "MATCHES_PATTERN";
					break;
				case 9:
					result = "NOT_MATCHES_PATTERN";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 287, 383));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		/// <summary>
		/// Stores any int through SetIndex. Only the name converters limit the range.
		/// </summary>
		public void SetFilterOperatorCode(int value)
		{
			try
			{
				this.holder.q.GetTransactionId().SetIndex(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Converts an operator name to 0 to 9 through the cached dictionary and then calls
		/// SetFilterOperatorCode. Null and non-string trim results are rejected.
		/// </summary>
		public void SetFilterOperatorName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 239, 230);
				if (obj is string)
				{
					// Built on first call with exactly ten entries, capacity 10, and reused
					// afterwards.
					if (LookupTables.LookupTable156 == null)
					{
						System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>(10);
						dictionary.Add("EQUALS", 0);
						dictionary.Add("NOT_EQUALS", 1);
						dictionary.Add("GREATE_THAN", 2);
						dictionary.Add("LESS_THAN", 3);
						dictionary.Add("GREATER_THAN_OR_EQUAL_TO", 4);
						dictionary.Add("LESS_THAN_OR_EQUAL_TO", 5);
						dictionary.Add("BETWEEN", 6);
						dictionary.Add("NOT_BETWEEN", 7);
						dictionary.Add("MATCHES_PATTERN", 8);
						dictionary.Add("NOT_MATCHES_PATTERN", 9);
						LookupTables.LookupTable156 = dictionary;
					}
					int index;
					// For example, "LESS_THAN" yields 3 and the switch calls
					// SetFilterOperatorCode(3). An unknown name falls to the else branch.
					if (LookupTables.LookupTable156.TryGetValue(obj as string, out index))
					{
						switch (index)
						{
						case 0:
							this.SetFilterOperatorCode(0);
							break;
						case 1:
							this.SetFilterOperatorCode(1);
							break;
						case 2:
							this.SetFilterOperatorCode(2);
							break;
						case 3:
							this.SetFilterOperatorCode(3);
							break;
						case 4:
							this.SetFilterOperatorCode(4);
							break;
						case 5:
							this.SetFilterOperatorCode(5);
							break;
						case 6:
							this.SetFilterOperatorCode(6);
							break;
						case 7:
							this.SetFilterOperatorCode(7);
							break;
						case 8:
							this.SetFilterOperatorCode(8);
							break;
						case 9:
							this.SetFilterOperatorCode(9);
							break;
						default:
							throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u001B', '\u0010'));
						}
					}
					else
					{
						throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u001B', '\u0010'));
					}
				}
				else
				{
					throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u001B', '\u0010'));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Raw include/exclude code read through GetOption on the transaction object.
		/// </summary>
		public int GetFilterMode()
		{
			int num = this.holder.q.GetTransactionId().GetOption();
			return num;
		}

		/// <summary>
		/// Only 0 (INCLUDE) and 1 (EXCLUDE) are named. A value of 2 becomes ErrorCodeException2.
		/// </summary>
		public string GetFilterModeName()
		{
			string result;
			try
			{
				int num = this.GetFilterMode();
				switch (num)
				{
				case 0:
					result = "INCLUDE";
					break;
				case 1:
					result = "EXCLUDE";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 842, 810));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		public void SetFilterMode(int value)
		{
			try
			{
				this.holder.q.GetTransactionId().SetOption(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Just two names, so it uses direct SendFileOpBase.AreEqual comparisons instead of a
		/// table. INCLUDE is tried first, then EXCLUDE, and the EXCLUDE test is negated so that a
		/// mismatch throws.
		/// </summary>
		public void SetFilterModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 933, 940);
				if (obj is string)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "INCLUDE", 'Ǔ', 'Ǯ'))
					{
						this.SetFilterMode(0);
					}
					else
					{
						if (!MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "EXCLUDE", 'ǎ', 'ǳ'))
						{
							throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0018', '\u0013'));
						}
						this.SetFilterMode(1);
					}
				}
				else
				{
					throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0018', '\u0013'));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Reads q.GetVariableType, which GetFilterScopeName maps to a name.
		/// </summary>
		public int GetFilterScope()
		{
			int num = this.holder.q.GetVariableType();
			return num;
		}

		/// <summary>
		/// Three names: 0 MEMBER, 1 NUMERIC, 2 HIERARCHY. Other codes become ErrorCodeException2.
		/// </summary>
		public string GetFilterScopeName()
		{
			string result;
			try
			{
				int num = this.GetFilterScope();
				switch (num)
				{
				case 0:
					result = "MEMBER";
					break;
				case 1:
					result = "NUMERIC";
					break;
				case 2:
					result = "HIERARCHY";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 111, 15));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
			return result;
		}

		/// <summary>
		/// This and the following actions each make a single call to q inside the usual wrapper.
		/// Any required order between them is enforced by q, not checked here.
		/// </summary>
		public void SetFilterExpression(string value)
		{
			try
			{
				this.holder.q.AbortCall(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void ResetFilter()
		{
			try
			{
				this.holder.q.Disconnect();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// Returning inside the try is fine, since only the call to q can throw. A non-string
		/// result comes back as null.
		/// </summary>
		public string EvaluateFilter(string value)
		{
			try
			{
				object obj = this.holder.q.GetConfigValue(value);
				return obj as string;
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void ClearFilter()
		{
			try
			{
				this.holder.q.Ih();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void ValidateFilter()
		{
			try
			{
				this.holder.q.ExecuteCurrentQuery();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void RefreshFilter()
		{
			try
			{
				this.holder.q.FetchAttributes();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void CommitFilter()
		{
			try
			{
				this.holder.q.FetchAllRows();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void DiscardFilter()
		{
			try
			{
				this.holder.q.LoadCubeMetadata();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void BeginFilter()
		{
			try
			{
				this.holder.q.Abort();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void EndFilter()
		{
			try
			{
				this.holder.q.Connect();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SaveFilter()
		{
			try
			{
				this.holder.q.Reset();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		/// <summary>
		/// The On* methods are virtual, so a subclass can intercept callbacks. The base versions
		/// forward to the sink only when one is set, and drop the call otherwise.
		/// </summary>
		public virtual void OnStop()
		{
			if (sink != null)
			{
				sink.Initialize();
			}
		}

		/// <summary>
		/// Forwards the code and message unchanged to HandleStatus.
		/// </summary>
		public virtual void OnSettingChanged(int code, string message)
		{
			if (sink != null)
			{
				sink.HandleStatus(code, message);
			}
		}

		/// <summary>
		/// The flags array is forwarded by reference, so any element the sink writes is visible to
		/// whoever raised the callback.
		/// </summary>
		public virtual void OnPayloadReceived(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (sink != null)
			{
				sink.SendPayload(data, first, second, third, flags);
			}
		}

		/// <summary>
		/// Forwards the message to the sink's OnMessage, if a sink is set.
		/// </summary>
		public virtual void OnMessageReceived(string message)
		{
			if (sink != null)
			{
				sink.OnMessage(message);
			}
		}

		/// <summary>
		/// Forwards the message to the sink's OnWarning, if a sink is set.
		/// </summary>
		public virtual void OnNotify(string message)
		{
			if (sink != null)
			{
				sink.OnWarning(message);
			}
		}

		/// <summary>
		/// Holds a single BigIntegerValue reference in target. The internal constructor leaves it
		/// null.
		/// </summary>
		internal sealed class CallbackHolder
		{
			internal BigIntegerValue target;

			internal CallbackHolder()
			{
			}
		}

		/// <summary>
		/// Explicit IClientSession member, so it is reachable only through that interface. It
		/// forwards to the virtual OnPayloadReceived, so overriding that method changes what this
		/// member does.
		/// </summary>
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			OnPayloadReceived(certificate, subject, issuer, status, accept);
		}

		/// <summary>
		/// Explicit IClientSession member that forwards the message to OnMessageReceived, and from
		/// there to the sink when one is set.
		/// </summary>
		void IClientSession.uN(string message)
		{
			OnMessageReceived(message);
		}
	}
}
