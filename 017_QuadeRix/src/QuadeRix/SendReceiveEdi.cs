/*
 * Adapts an EDI parsing connector to a flat API of getters and setters that take either integer
 * codes or upper-case names, and passes the connector's parse events on to an optional
 * IRequestWriter. The constructor builds the connector with this object as its event sink and sets
 * scope, standard and format to code 0; the state field holds the connector and the listener, and
 * every member goes through it. String setters run the input through EnumParser.TrimText, match
 * the result to a name and call the int setter, while name getters map the int code back, so an
 * unknown value in either direction surfaces as MelmeTroErrorException. Connector events arrive
 * through the explicit IParseListener methods, pass to virtual Notify methods, and reach the
 * listener only when one is set. EdiListenerBase gives subclasses empty IDataWriter hooks to
 * override.
 */
using System;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Wraps one EdiConnector and exposes its settings as numeric codes and as names; it passes
	/// itself to the connector as the parse-event sink and forwards each event to the optional
	/// listener held in state.Listener.
	/// </summary>
	internal class EdiConnection2 : IParseListener, System.IDisposable
	{
		/// <summary>
		/// These codes match the literals in the switches of GetScope and SetScope(string): 0 is
		/// ENTIRE_DOCUMENT and 3 is NONE. The switches use the literals, not these constants, so a
		/// changed value here must also be changed there.
		/// </summary>
		public const int ScopeEntireDocument = 0;
		public const int ScopeInterchange = 1;
		public const int ScopeTransaction = 2;
		public const int ScopeNone = 3;
		/// <summary>
		/// Codes mapped by GetStandard and SetStandard(string): 0 is X12 and 1 is EDIFACT.
		/// </summary>
		public const int StandardX12 = 0;
		public const int StandardEdifact = 1;
		/// <summary>
		/// Codes mapped by GetFormat and SetFormat(string), from 0 for AUTOMATIC to 6 for JSON.
		/// </summary>
		public const int FormatAutomatic = 0;
		public const int FormatBinary = 1;
		public const int FormatBizTalk = 2;
		public const int FormatSef = 3;
		public const int FormatBots = 4;
		public const int FormatAltova = 5;
		public const int FormatJson = 6;
		/// <summary>
		/// Codes mapped by GetSegmentKind, from 0 for NONE to 11 for INTERCHANGE_FOOTER, in the
		/// same order as that switch.
		/// </summary>
		public const int SegmentNone = 0;
		public const int SegmentInterchange = 1;
		public const int SegmentFunctionalGroup = 2;
		public const int SegmentTransaction = 3;
		public const int SegmentInterchangeHeader = 4;
		public const int SegmentFunctionalGroupHeader = 5;
		public const int SegmentTransactionHeader = 6;
		public const int SegmentTransactionSegment = 7;
		public const int SegmentTransactionLoop = 8;
		public const int SegmentTransactionFooter = 9;
		public const int SegmentFunctionalGroupFooter = 10;
		public const int SegmentInterchangeFooter = 11;
		/// <summary>
		/// Holds the connector and the listener; every member except the constructors and
		/// SetListener reads state.Connector, and every Notify method reads state.Listener.
		/// </summary>
		private CountOrValueResult.EdiConnectionState state;

		public EdiConnection2() :
				this((IRequestWriter)null)
		{
		}

		/// <summary>
		/// A null listener is allowed; every Notify method checks state.Listener for null before
		/// forwarding.
		/// </summary>
		public EdiConnection2(IRequestWriter listener)
		{
			state.Connector = null;
			state.Listener = null;
			state.Listener = listener;
			// A ConnectionException while building or priming the connector is swallowed, so the
			// object can be left with a null or partly set-up state.Connector, and later members then fail
			// on first use rather than here.
			try
			{
				// The same object is passed twice, so the connector reports its events back
				// through this class's IParseListener methods.
				state.Connector = new EdiConnector(this, this);
				// Sets scope, standard and format to code 0 (ENTIRE_DOCUMENT, X12, AUTOMATIC by
				// the name mappings) before any setter is called.
				state.Connector.SetParseState(0);
				state.Connector.SetMode(0);
				state.Connector.SetCount(0);
				state.Connector.ValidateXPath("");
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Calling Dispose more than once is allowed, because state.Connector is set to null after the
		/// first call; any other member used after disposal will dereference null.
		/// </summary>
		public void Dispose()
		{
			if (state.Connector != null)
			{
				state.Connector.Dispose();
				state.Connector = null;
			}
		}

		/// <summary>
		/// Notify methods read state.Listener on every event, so a new listener gets the next
		/// event, and null stops forwarding without an error.
		/// </summary>
		public void SetListener(IRequestWriter listener)
		{
			state.Listener = listener;
		}

		/// <summary>
		/// Unlike most members, this getter does not wrap connector exceptions in
		/// MelmeTroErrorException.
		/// </summary>
		public int GetState()
		{
			int rv;
			rv = state.Connector.GetParseState();
			return rv;
		}

		public string GetScope()
		{
			int rv;
			try
			{
				// The int comes from GetState, and an unknown code throws inside the try, so
				// callers see only MelmeTroErrorException. For example, 2 returns "TRANSACTION",
				// while 4 fails with the message "The Enum value '4' is invalid."
				rv = this.GetState();
				switch (rv)
				{
					case 0:
						return "ENTIRE_DOCUMENT";
					case 1:
						return "INTERCHANGE";
					case 2:
						return "TRANSACTION";
					case 3:
						return "NONE";
					default: throw new ConnectionException("The Enum value '" + rv + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetScope(int value)
		{
			try
			{
				// The value goes to SetParseState as given; this method does not check it against
				// the 0 to 3 range that GetScope can name.
				state.Connector.SetParseState(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// A null string and an unknown name both end as MelmeTroErrorException, because the inner
		/// ConnectionException is caught by the same try block. The error message quotes the raw
		/// input, not the trimmed text.
		/// </summary>
		public void SetScope(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 682, 675);
				// The switch compares the TrimText result exactly and is case-sensitive, so
				// "TRANSACTION" calls SetScope(2) but "transaction" ends in the invalid-value
				// error.
				switch (text)
				{
					case "ENTIRE_DOCUMENT":
						SetScope(0);
						return;
					case "INTERCHANGE":
						SetScope(1);
						return;
					case "TRANSACTION":
						SetScope(2);
						return;
					case "NONE":
						SetScope(3);
						return;
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetStandardCode()
		{
			int rv;
			// Reads the code through a cast to SchemaDefinition and GetKind, while SetStandard
			// writes it through SetMode. If the connector is not a SchemaDefinition, the cast
			// throws InvalidCastException, which is not wrapped.
			rv = ((SchemaDefinition)state.Connector).GetKind();
			return rv;
		}

		public string GetStandard()
		{
			int rv;
			try
			{
				rv = this.GetStandardCode();
				switch (rv)
				{
					case 0:
						return "X12";
					case 1:
						return "EDIFACT";
					default: throw new ConnectionException("The Enum value '" + rv + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetStandard(int value)
		{
			try
			{
				// No range check here either; GetStandard can name only 0 and 1.
				state.Connector.SetMode(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetStandard(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 838, 847);
				// Exact, case-sensitive match: "EDIFACT" becomes SetStandard(1).
				switch (text)
				{
					case "X12":
						SetStandard(0);
						return;
					case "EDIFACT":
						SetStandard(1);
						return;
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSettingText()
		{
			string rv;
			// The as-cast gives null when the value is not a string, whereas the (string)(object)
			// casts in other getters throw InvalidCastException in that case.
			rv = ((SchemaDefinition)state.Connector).GetCurrentValue() as string;
			return rv;
		}

		public string GetSettingValue()
		{
			string rv;
			rv = (string)(object)state.Connector.GetAttachments();
			return rv;
		}

		public long GetSettingSize()
		{
			long rv;
			rv = state.Connector.GetPosition();
			return rv;
		}

		public int GetFormatCode()
		{
			int rv;
			// The format code is read with GetCount and written by SetFormat with SetCount; the
			// constructor's SetCount(0) makes AUTOMATIC the starting value.
			rv = state.Connector.GetCount();
			return rv;
		}

		public string GetFormat()
		{
			int rv;
			try
			{
				rv = this.GetFormatCode();
				// Codes 0 to 6 map to names in the order of the Format constants, for example 2 to
				// "BIZ_TALK"; any other code is wrapped as MelmeTroErrorException.
				switch (rv)
				{
					case 0:
						return "AUTOMATIC";
					case 1:
						return "BINARY";
					case 2:
						return "BIZ_TALK";
					case 3:
						return "SEF";
					case 4:
						return "BOTS";
					case 5:
						return "ALTOVA";
					case 6:
						return "JSON";
					default: throw new ConnectionException("The Enum value '" + rv + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetFormat(int value)
		{
			try
			{
				state.Connector.SetCount(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetFormat(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 878, 871);
				// The names must match exactly, including the underscore in "BIZ_TALK", which
				// becomes SetFormat(2).
				switch (text)
				{
					case "AUTOMATIC":
						this.SetFormat(0);
						return;
					case "BINARY":
						this.SetFormat(1);
						return;
					case "BIZ_TALK":
						this.SetFormat(2);
						return;
					case "SEF":
						this.SetFormat(3);
						return;
					case "BOTS":
						this.SetFormat(4);
						return;
					case "ALTOVA":
						this.SetFormat(5);
						return;
					case "JSON":
						this.SetFormat(6);
						return;
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetCount()
		{
			int rv;
			// GetCurrentValue is called on the connector's own type and returns an int here;
			// GetSettingText reaches a GetCurrentValue through SchemaDefinition instead.
			rv = state.Connector.GetCurrentValue();
			return rv;
		}

		public int GetElementCount()
		{
			int rv;
			// The count of the collection returned by GetNodeObject; valid indexes for the
			// GetElement and SetElement members run from 0 to this count minus one.
			rv = state.Connector.GetNodeObject().Count;
			return rv;
		}

		public int GetElementSize(int index)
		{
			int rv;
			// Each element accessor calls GetNodeObject again and casts the entry at index to
			// RecordCursor; nothing is cached, and the getters do not wrap exceptions from the
			// indexer or the cast.
			rv = ((RecordCursor)state.Connector.GetNodeObject()[index]).GetElementCount();
			return rv;
		}

		public int GetElementLevel(int index)
		{
			int rv;
			// Reads through GetCurrentPosition, while SetElementNumber writes through SetPosition.
			rv = ((RecordCursor)state.Connector.GetNodeObject()[index]).GetCurrentPosition();
			return rv;
		}

		public void SetElementNumber(int index, int value)
		{
			try
			{
				((RecordCursor)state.Connector.GetNodeObject()[index]).SetPosition(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetElementText(int index)
		{
			string rv;
			// The (string)(object) cast throws InvalidCastException when the value is not a
			// string, unlike the as-casts in GetElementName and GetElementLabel, which return
			// null.
			rv = (string)(object)((RecordCursor)state.Connector.GetNodeObject()[index]).GetFieldText();
			return rv;
		}

		public string GetElementName(int index)
		{
			string rv;
			rv = ((RecordCursor)state.Connector.GetNodeObject()[index]).GetFieldLengthText() as string;
			return rv;
		}

		public string GetElementValue(int index)
		{
			string rv;
			rv = (string)(object)((RecordCursor)state.Connector.GetNodeObject()[index]).GetFieldName();
			return rv;
		}

		public string GetElementKey(int index)
		{
			string rv;
			rv = (string)(object)((RecordCursor)state.Connector.GetNodeObject()[index]).GetTypeName();
			return rv;
		}

		public string GetElementLabel(int index)
		{
			string rv;
			rv = ((RecordCursor)state.Connector.GetNodeObject()[index]).GetBuffer() as string;
			return rv;
		}

		public int GetElementPosition(int index)
		{
			int rv;
			rv = ((RecordCursor)state.Connector.GetNodeObject()[index]).GetFrameworkLabel();
			return rv;
		}

		public int GetElementOffset(int index)
		{
			int rv;
			// GetElementOffset reads GetRepeatIndex for the entry, and SetElementFlag writes it
			// with SetRepeatIndex.
			rv = ((RecordCursor)state.Connector.GetNodeObject()[index]).GetRepeatIndex();
			return rv;
		}

		public void SetElementFlag(int index, int value)
		{
			try
			{
				((RecordCursor)state.Connector.GetNodeObject()[index]).SetRepeatIndex(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetElementTag(int index)
		{
			string rv;
			// The as-cast after (object) gives null rather than an exception when the result is
			// not a string.
			rv = (object)((RecordCursor)state.Connector.GetNodeObject()[index]).GetCurrentAsString() as string;
			return rv;
		}

		public string GetSessionId()
		{
			string rv;
			rv = (string)(object)state.Connector.GetBufferText();
			return rv;
		}

		public void SetSessionValue(string value)
		{
			try
			{
				// The same call the constructor made with an empty string; here a
				// ConnectionException is wrapped instead of swallowed.
				state.Connector.ValidateXPath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionLabel()
		{
			string rv;
			rv = (string)(object)state.Connector.GetPrintEnabled();
			return rv;
		}

		public int GetSessionFlag()
		{
			int rv;
			rv = state.Connector.GetSigningCertificate2();
			return rv;
		}

		public int GetSegmentCode()
		{
			int rv;
			// The int that GetSegmentKind turns into a name.
			rv = state.Connector.GetHashAlgorithm();
			return rv;
		}

		public string GetSegmentKind()
		{
			int rv;
			try
			{
				rv = this.GetSegmentCode();
				// Codes 0 to 11 map to names in the order of the Segment constants, for example 7
				// to "TRANSACTION_SEGMENT"; a code of 12 or more is wrapped as
				// MelmeTroErrorException.
				switch (rv)
				{
					case 0:
						return "NONE";
					case 1:
						return "INTERCHANGE";
					case 2:
						return "FUNCTIONAL_GROUP";
					case 3:
						return "TRANSACTION";
					case 4:
						return "INTERCHANGE_HEADER";
					case 5:
						return "FUNCTIONAL_GROUP_HEADER";
					case 6:
						return "TRANSACTION_HEADER";
					case 7:
						return "TRANSACTION_SEGMENT";
					case 8:
						return "TRANSACTION_LOOP";
					case 9:
						return "TRANSACTION_FOOTER";
					case 10:
						return "FUNCTIONAL_GROUP_FOOTER";
					case 11:
						return "INTERCHANGE_FOOTER";
					default: throw new ConnectionException("The Enum value '" + rv + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSessionText()
		{
			string rv;
			rv = (string)(object)state.Connector.GetCharsValue();
			return rv;
		}

		public string GetSessionName()
		{
			string rv;
			rv = (string)(object)state.Connector.GetFlag();
			return rv;
		}

		public void SetSessionPair(string name, string value)
		{
			try
			{
				// Both arguments go to SetAttribute unchanged.
				state.Connector.SetAttribute(name, value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ResolveSessionValue(string name)
		{
			object rv;
			try
			{
				rv = state.Connector.GetConfigValue(name);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			// The cast is outside the try, so a non-string result throws InvalidCastException
			// unwrapped; a null result is returned as null.
			return (string)rv;
		}

		public void ResetSession()
		{
			try
			{
				// Like the other action methods below, this passes one call to the connector and
				// changes only the exception type.
				state.Connector.CheckTransactionsClosed();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void LoadSource(string text)
		{
			try
			{
				// The text goes to ParseString, and parse events raised during the call come back
				// through the IParseListener methods to the listener.
				state.Connector.ParseString(text);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ExecuteCommand(string text)
		{
			try
			{
				state.Connector.SaveSchema(text);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ImportStream(Stream stream)
		{
			try
			{
				// ImportStream hands the stream to SaveDocument, and ExportStream hands it to
				// ParseStream; only a ConnectionException is converted to MelmeTroErrorException.
				state.Connector.SaveDocument((StreamWrapper)stream);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void LoadFile(string path)
		{
			try
			{
				// The path goes to StringToString unchanged.
				state.Connector.StringToString(path);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ExportStream(Stream stream)
		{
			try
			{
				state.Connector.ParseStream((StreamWrapper)stream);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Finish()
		{
			try
			{
				// Finish calls Restart on the connector.
				state.Connector.Restart();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Reached from IParseListener.OnEndSegment. Each Notify method is virtual, so a subclass
		/// override changes what happens to the connector's event, because the explicit interface
		/// methods call these methods.
		/// </summary>
		public virtual void NotifyIssueFound(string name, string text, int code, string detail)
		{
			if (state.Listener != null)
			{
				state.Listener.OnSessionOpened(name, text, code, detail);
			}
		}

		/// <summary>
		/// Reached from OnEndInterchange and forwarded as OnSessionClosed.
		/// </summary>
		public virtual void NotifyFileSaved(string name, string text, string detail)
		{
			if (state.Listener != null)
			{
				state.Listener.OnSessionClosed(name, text, detail);
			}
		}

		public virtual void NotifyDone()
		{
			if (state.Listener != null)
			{
				state.Listener.OnReset();
			}
		}

		/// <summary>
		/// Reached from OnChars, with the count passed as code.
		/// </summary>
		public virtual void NotifyWarning(string name, string text, int code, string detail)
		{
			if (state.Listener != null)
			{
				state.Listener.OnRetry(name, text, code, detail);
			}
		}

		public virtual void NotifyMessage(int code, string text)
		{
			if (state.Listener != null)
			{
				state.Listener.OnProgress(code, text);
			}
		}

		/// <summary>
		/// Reached from OnEvent, with transactionCode and standardVersion passed as name and text.
		/// </summary>
		public virtual void NotifyRecordUpdated(string name, string text)
		{
			if (state.Listener != null)
			{
				state.Listener.OnWarning(name, text);
			}
		}

		public virtual void NotifyErrorDetail(string name, string text, string detail, string extra)
		{
			if (state.Listener != null)
			{
				state.Listener.OnCertificateFound(name, text, detail, extra);
			}
		}

		/// <summary>
		/// Reached from OnElementEnd, while NotifyBatchEnd is reached from OnSegmentStart; the
		/// routing crosses, so keep both sides in step when changing either.
		/// </summary>
		public virtual void NotifyBatchStart(string name, string text, string detail)
		{
			if (state.Listener != null)
			{
				state.Listener.OnAliasFound(name, text, detail);
			}
		}

		public virtual void NotifyBatchEnd(string name, string text, string detail)
		{
			if (state.Listener != null)
			{
				state.Listener.OnLoaded(name, text, detail);
			}
		}

		public virtual void NotifyReferenceAdded(string text)
		{
			if (state.Listener != null)
			{
				state.Listener.OnCancel(text);
			}
		}

		/// <summary>
		/// Reached from OnCompositeStart and forwarded as OnFinished with the same four strings.
		/// </summary>
		public virtual void NotifyValidationError(string name, string text, string detail, string extra)
		{
			if (state.Listener != null)
			{
				state.Listener.OnFinished(name, text, detail, extra);
			}
		}

		/// <summary>
		/// Reached from OnFullElement, which passes its eight arguments in order; elementPosition
		/// arrives here as length.
		/// </summary>
		public virtual void NotifyFullSegment(int code, string name, int position, string tag, string text, string detail, string extra, int length)
		{
			if (state.Listener != null)
			{
				state.Listener.OnDetailed(code, name, position, tag, text, detail, extra, length);
			}
		}

		// The connector's events, each passed to the Notify method that reports it.
		void IParseListener.OnResult(int code, string message) { NotifyMessage(code, message); }
		/// <summary>
		/// Explicit implementations can be called only through IParseListener, so only code holding
		/// the interface, such as the connector, triggers the forwarding.
		/// </summary>
		void IParseListener.OnEvent(string transactionCode, string standardVersion) { NotifyRecordUpdated(transactionCode, standardVersion); }
		void IParseListener.OnFullElement(int code, string message, int segmentNumber, string segmentTag, string technicalError, string segmentError, string elementError, int elementPosition) { NotifyFullSegment(code, message, segmentNumber, segmentTag, technicalError, segmentError, elementError, elementPosition); }
		void IParseListener.OnSegmentStart(string tag, string controlNumber, string fullSegment) { NotifyBatchEnd(tag, controlNumber, fullSegment); }
		void IParseListener.OnElementEnd(string tag, string controlNumber, string fullSegment) { NotifyBatchStart(tag, controlNumber, fullSegment); }
		void IParseListener.OnCompositeStart(string tag, string controlNumber, string code, string fullSegment) { NotifyValidationError(tag, controlNumber, code, fullSegment); }
		void IParseListener.OnText(string name) { NotifyReferenceAdded(name); }
		void IParseListener.OnClose() { NotifyDone(); }
		void IParseListener.OnChars(string tag, string controlNumber, int count, string fullSegment) { NotifyWarning(tag, controlNumber, count, fullSegment); }
		void IParseListener.OnEndSegment(string tag, string controlNumber, int count, string fullSegment) { NotifyIssueFound(tag, controlNumber, count, fullSegment); }
		void IParseListener.OnEndInterchange(string tag, string controlNumber, string fullSegment) { NotifyFileSaved(tag, controlNumber, fullSegment); }
		void IParseListener.OnProcessingInstruction(string tag, string name, string loopName, string fullSegment) { NotifyErrorDetail(tag, name, loopName, fullSegment); }

		/// <summary>
		/// A plain field holder with internal access; its empty constructor leaves strings and
		/// references null, numbers 0 and flags false.
		/// </summary>
		internal sealed class ConnectionState2
		{
			internal string interchangeId;
			internal string senderId;
			internal int retryCount;
			internal bool isEnabled;
			internal int batchSize;
			internal long maxBytes;
			internal bool isCompressed;
			internal bool isValidated;
			internal ObjectTable headerInfo;
			internal NameEscaper footerInfo;
			internal string receiverId;
			internal string fileName;

			internal ConnectionState2()
			{
			}
		}
	}

	/// <summary>
	/// Gives empty virtual IDataWriter methods, so a subclass overrides only the hooks it needs,
	/// and the others ignore their calls.
	/// </summary>
	internal abstract class EdiListenerBase : IDataWriter
	{
		public virtual void NotifyStatus(int code, string text)
		{
		}

		public virtual void NotifyData(byte[] data)
		{
		}

		public virtual void NotifyRecord(int code, string name, int position, string tag, string text, string detail, int length)
		{
		}

		/// <summary>
		/// Protected, so only derived classes can create instances.
		/// </summary>
		protected EdiListenerBase()
		{
		}

		/// <summary>
		/// Holds one CipherSetup reference, which is null until it is assigned.
		/// </summary>
		internal sealed class ListenerContext
		{
			internal CipherSetup context;

			internal ListenerContext()
			{
			}
		}
	}
}
