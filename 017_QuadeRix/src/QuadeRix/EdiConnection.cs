/*
 * Wraps an EDI parsing session behind an API of integers and names, and passes the session's parse
 * callbacks on to one replaceable listener. The constructor builds an EdiConnectorSession and
 * hands it this object twice. The explicit IParseListener members near the end send each engine
 * callback through a Raise method to whatever IEventDispatchSink is held in listenerState.
 * Setters, load calls and parse calls forward to the session and rethrow any ConnectionException
 * as MelmeTroCodeException, while plain getters pass every exception through. The Name methods
 * convert between the integer constants declared at the top and their upper-case text forms. After
 * Dispose, any member that touches the session fails with NullReferenceException.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
#pragma warning disable
namespace QuadeRix {
  internal class EdiConnection : EdiConnectionBase, IParseListener, IDisposable {
    /// <summary>
    /// Values for SetDocumentLevel and GetDocumentLevel; GetDocumentLevelName and
    /// SetDocumentLevelName map exactly these four numbers to and from text.
    /// </summary>
    public const int LevelEntireDocument = 0;
    public const int LevelInterchange = 1;
    public const int LevelTransaction = 2;
    public const int LevelNone = 3;
    /// <summary>
    /// Values for SetFormat and GetFormat; GetFormatName accepts 0 through 6 and throws for
    /// anything else.
    /// </summary>
    public const int FormatAutomatic = 0;
    public const int FormatBinary = 1;
    public const int FormatBizTalk = 2;
    public const int FormatSef = 3;
    public const int FormatBots = 4;
    public const int FormatAltova = 5;
    public const int FormatJson = 6;
    /// <summary>
    /// Values returned by GetCurrentLevel; GetCurrentLevelName names 0 through 11.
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
    /// Null after Dispose, and also when the EdiConnectorSession constructor itself threw during
    /// construction.
    /// </summary>
    private EdiConnectorSession session = null;
    /// <summary>
    /// Holds the current event sink in Result; while Result is null, every Raise method does
    /// nothing.
    /// </summary>
    private FormatEncoder.FormatState listenerState = new FormatEncoder.FormatState();
    /// <summary>
    /// Creates a connection with no listener, so events are dropped until SetListener supplies one.
    /// </summary>
    public EdiConnection() : this(null) {
    }

    public EdiConnection(IEventDispatchSink listener) {
      session = null;
      IEventDispatchSink initial = null;
      listenerState.Result = initial;
      IEventDispatchSink current = listener;
      listenerState.Result = current;
      // Sets the session to level 0 (entire document), format 0 (automatic) and an empty source,
      // which is the same call LoadSource makes. A ConnectionException from any of these steps is
      // swallowed, so construction completes. If the session constructor was the step that threw,
      // session stays null and later session calls throw NullReferenceException.
      try {{
          session = new EdiConnectorSession(this, this);
          session.SetParseState(0);
          session.SetCount(0);
          session.ValidateXPath("");
        }}
      catch (ConnectionException) {
      }
      return;
    }

    /// <summary>
    /// Disposes the session and clears the field, so a second call does nothing.
    /// </summary>
    public void Dispose() {
      bool isNull = session == null;
      if (!isNull) {
        session.Dispose();
        session = null;
      }
      return;
    }

    /// <summary>
    /// Replaces the listener at any time; passing null silences all events.
    /// </summary>
    public void SetListener(IEventDispatchSink listener) {
      EdiConnection self = this;
      object value = (object)listener;
      self.listenerState.Result = (IEventDispatchSink)value;
      return;
    }

    /// <summary>
    /// Reads the level straight from the session, with no range check and no exception wrapping.
    /// </summary>
    public int GetDocumentLevel() {
      int level = session.GetParseState();
      return level;
    }

    /// <summary>
    /// Every ConnectionException is wrapped in MelmeTroCodeException, including the one thrown here
    /// for an unknown level.
    /// </summary>
    public string GetDocumentLevelName() {
      int level = 0;
      object error = null;
      object name = null;
      try {{
          level = GetDocumentLevel();
          int value = level;
          // Example: a session level of 2 yields "TRANSACTION", while a level of 4 matches no case
          // and reaches default.
          switch (value) {
          case 0: {
              // Each case builds a new string instance with the same characters as the literal.
              name = new string("ENTIRE_DOCUMENT".ToCharArray());
              goto done;
            }
          case 1: {
              name = new string("INTERCHANGE".ToCharArray());
              goto done;
            }
          case 2: {
              name = new string("TRANSACTION".ToCharArray());
              goto done;
            }
          case 3: {
              name = new string("NONE".ToCharArray());
              goto done;
            }
          default: {
              throw (new ConnectionException(("The Enum value '" + level) + "' is invalid."));
            }
          }
        done:
          ;
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return name as string;
    }

    /// <summary>
    /// The level is not checked against the Level constants here; any checking happens in the
    /// session, and only its ConnectionException is wrapped.
    /// </summary>
    public void SetDocumentLevel(int level) {
      object error = null;
      try {{
          session.SetParseState(level);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    /// <summary>
    /// Name matching is exact and case-sensitive after trimming; null, an unknown name, or a null
    /// trim result all throw, wrapped as MelmeTroCodeException.
    /// </summary>
    public void SetDocumentLevelName(string value) {
      object error = null;
      try {{
          bool isNull = (object)value == null;
          if (isNull) {
            throw new ConnectionException("The Enum string value can't be null.");
          }
          string text = EnumParser.TrimText<string>(value, 818, 827);
          if ((object)text != null) {
            // Example: " INTERCHANGE" becomes "INTERCHANGE" after trimming and sets level 1, while
            // "interchange" matches nothing.
            if (text.Equals("ENTIRE_DOCUMENT")) {
              SetDocumentLevel(0);
              goto done;
            }
            if (text.Equals("INTERCHANGE")) {
              SetDocumentLevel(1);
              goto done;
            }
            if (text.Equals("TRANSACTION")) {
              SetDocumentLevel(2);
              goto done;
            }
            if (text.Equals("NONE")) {
              SetDocumentLevel(3);
              goto done;
            }
          }
          // The message quotes the caller's original value, not the trimmed text.
          throw (new ConnectionException(("The Enum string value '" +
          value) + "' is invalid."));
        done:
          ;
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    /// <summary>
    /// The session is cast to SchemaDefinition before the read; the as-cast gives null when the
    /// value is not a string.
    /// </summary>
    public string GetStringField() {
      object value = ((SchemaDefinition)session).GetCurrentValue();
      return value as string;
    }

    /// <summary>
    /// The as-cast returns null for a non-string value instead of throwing.
    /// </summary>
    public string GetStringValue() {
      IConvertible value = session.GetAttachments();
      return (object)value as string;
    }

    public long GetLongValue() {
      long value = session.GetPosition();
      return value;
    }

    /// <summary>
    /// Reads the session count that SetFormat writes, so the value round-trips with the Format
    /// constants.
    /// </summary>
    public int GetFormat() {
      int format = session.GetCount();
      return format;
    }

    /// <summary>
    /// Unlike GetDocumentLevelName, these cases assign the literals directly. Example: format 3
    /// gives "SEF", and 7 throws, rethrown as MelmeTroCodeException.
    /// </summary>
    public string GetFormatName() {
      int format = 0;
      object error = null;
      string name = null;
      try {{
          format = GetFormat();
          int value = format;
          switch (value) {
          case 0: {
              name = "AUTOMATIC";
              goto done;
            }
          case 1: {
              name = "BINARY";
              goto done;
            }
          case 2: {
              name = "BIZ_TALK";
              goto done;
            }
          case 3: {
              name = "SEF";
              goto done;
            }
          case 4: {
              name = "BOTS";
              goto done;
            }
          case 5: {
              name = "ALTOVA";
              goto done;
            }
          case 6: {
              name = "JSON";
              goto done;
            }
          default: {
              throw (new ConnectionException(("The Enum value '" + format) + "' is invalid."));
            }
          }
        done:
          ;
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return name;
    }

    /// <summary>
    /// As in SetDocumentLevel, nothing here checks the value against the Format constants.
    /// </summary>
    public void SetFormat(int format) {
      object error = null;
      try {{
          session.SetCount(format);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    /// <summary>
    /// Same rules as SetDocumentLevelName: a null value, a null trim result or an unknown name
    /// throws, wrapped as MelmeTroCodeException. Matching is case-sensitive, so "JSON" sets 6 while
    /// "json" throws.
    /// </summary>
    public void SetFormatName(string value) {
      object error = null;
      try {{
          bool isNull = (object)value == null;
          if (isNull) {
            throw new ConnectionException("The Enum string value can't be null.");
          }
          string text = EnumParser.TrimText<string>(value, 185, 176);
          if ((object)text != null) {
            switch (text) {
            case "AUTOMATIC": {
                SetFormat(0);
                goto done;
              }
            case "BINARY": {
                SetFormat(1);
                goto done;
              }
            case "BIZ_TALK": {
                SetFormat(2);
                goto done;
              }
            case "SEF": {
                SetFormat(3);
                goto done;
              }
            case "BOTS": {
                SetFormat(4);
                goto done;
              }
            case "ALTOVA": {
                SetFormat(5);
                goto done;
              }
            case "JSON": {
                SetFormat(6);
                goto done;
              }
            }
          }
          // Reached when the trimmed text is null or matched no case; the message quotes the
          // untrimmed input.
          throw new ConnectionException(("The Enum string value '" + value) + "' is invalid.");
        done:
          ;
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
    }

    /// <summary>
    /// Calls the session's int-returning GetCurrentValue, which is a different method from the one
    /// GetStringField reaches through the SchemaDefinition cast.
    /// </summary>
    public int GetEncodingCode() {
      int code = session.GetCurrentValue();
      return code;
    }

    /// <summary>
    /// Returns whatever CountItems computes over the session's node list, with the numeric
    /// arguments passed as they stand; the Element methods below index that same list.
    /// </summary>
    public int GetLevelCode() {
      ArrayList nodes = session.GetNodeObject();
      int count = Pop3Connection.CountItems<ArrayList>(nodes, 964, 'Έ');
      return count;
    }

    /// <summary>
    /// Each Element accessor fetches the session's node list, indexes it and casts the entry to
    /// RecordCursor. An index outside the list makes ArrayList throw ArgumentOutOfRangeException,
    /// and an entry that is not a RecordCursor throws InvalidCastException.
    /// </summary>
    public int GetElementLength(int index) {
      ArrayList nodes = session.GetNodeObject();
      ArrayList list = nodes;
      object node = list[index];
      int length = (((RecordCursor)node).GetElementCount());
      return length;
    }

    public int GetElementPosition(int index) {
      ArrayList nodes = session.GetNodeObject();
      ArrayList list = nodes;
      object node = list[index];
      int position = (((RecordCursor)node).GetCurrentPosition());
      return position;
    }

    /// <summary>
    /// Only the two Element setters wrap a ConnectionException from the cursor; the Element getters
    /// let every exception through.
    /// </summary>
    public void SetElementValue(int index, int value) {
      object error = null;
      try {{
          ArrayList nodes = session.GetNodeObject();
          ArrayList list = nodes;
          object node = list[index];
          ((RecordCursor)node).SetPosition(value);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    public string GetElementText(int index) {
      ArrayList nodes = session.GetNodeObject();
      ArrayList list = nodes;
      object node = list[index];
      // The as-cast yields null when the cursor returns a non-string.
      string text = (object)(((RecordCursor)node).GetFieldText()) as string;
      return text;
    }

    public string GetElementChars(int index) {
      ArrayList nodes = session.GetNodeObject();
      ArrayList list = nodes;
      object node = list[index];
      object chars = ((RecordCursor)node).GetFieldLengthText();
      return chars as string;
    }

    public string GetElementObject(int index) {
      ArrayList nodes = session.GetNodeObject();
      ArrayList list = nodes;
      object node = list[index];
      string name = (string)((((RecordCursor)node).GetFieldName()));
      return name;
    }

    public string GetElementRaw(int index) {
      ArrayList nodes = session.GetNodeObject();
      ArrayList list = nodes;
      object node = list[index];
      object raw = ((RecordCursor)node).GetTypeName();
      return raw as string;
    }

    public string GetElementList(int index) {
      ArrayList nodes = session.GetNodeObject();
      ArrayList list = nodes;
      object node = list[index];
      IEnumerable buffer = ((RecordCursor)node).GetBuffer();
      return (string)(object)buffer;
    }

    public int GetElementCount(int index) {
      ArrayList nodes = session.GetNodeObject();
      ArrayList list = nodes;
      object node = list[index];
      int count = (((RecordCursor)node).GetFrameworkLabel());
      return count;
    }

    /// <summary>
    /// Returns the cursor's repeat index, which SetElementIndex writes.
    /// </summary>
    public int GetElementIndex(int index) {
      ArrayList nodes = session.GetNodeObject();
      ArrayList list = nodes;
      object node = list[index];
      int repeatIndex = (((RecordCursor)node).GetRepeatIndex());
      return repeatIndex;
    }

    public void SetElementIndex(int index, int value) {
      object error = null;
      try {{
          ArrayList nodes = session.GetNodeObject();
          ArrayList list = nodes;
          object node = list[index];
          ((RecordCursor)node).SetRepeatIndex(value);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    public string GetElementKey(int index) {
      ArrayList nodes = session.GetNodeObject();
      ArrayList list = nodes;
      object node = list[index];
      object key = ((RecordCursor)node).GetCurrentAsString();
      return key as string;
    }

    public string GetCurrentSegment() {
      object text = session.GetBufferText();
      return (string)text;
    }

    /// <summary>
    /// Hands the source to the session's ValidateXPath, the call the constructor makes with an
    /// empty string.
    /// </summary>
    public void LoadSource(string source) {
      object error = null;
      try {{
          session.ValidateXPath(source);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    public string GetCurrentText() {
      object value = session.GetPrintEnabled();
      return value as string;
    }

    public int GetPosition() {
      int position = session.GetSigningCertificate2();
      return position;
    }

    /// <summary>
    /// The result pairs with the Segment constants, which GetCurrentLevelName turns into names.
    /// </summary>
    public int GetCurrentLevel() {
      int level = session.GetHashAlgorithm();
      return level;
    }

    public string GetCurrentLevelName() {
      int level = 0;
      object error = null;
      object name = null;
      try {{
          level = GetCurrentLevel();
          int value = level;
          // Example: 7 gives "TRANSACTION_SEGMENT" and 0 gives "NONE". Here 0 means NONE, whereas
          // in the document-level mapping NONE is 3.
          switch (value) {
          case 0: {
              name = new string("NONE".ToCharArray());
              goto done;
            }
          case 1: {
              name = new string("INTERCHANGE".ToCharArray());
              goto done;
            }
          case 2: {
              name = new string("FUNCTIONAL_GROUP".ToCharArray());
              goto done;
            }
          case 3: {
              name = new string("TRANSACTION".ToCharArray());
              goto done;
            }
          case 4: {
              name = new string("INTERCHANGE_HEADER".ToCharArray());
              goto done;
            }
          case 5: {
              name = new string("FUNCTIONAL_GROUP_HEADER".ToCharArray());
              goto done;
            }
          case 6: {
              name = new string("TRANSACTION_HEADER".ToCharArray());
              goto done;
            }
          case 7: {
              name = new string("TRANSACTION_SEGMENT".ToCharArray());
              goto done;
            }
          case 8: {
              name = new string("TRANSACTION_LOOP".ToCharArray());
              goto done;
            }
          case 9: {
              name = new string("TRANSACTION_FOOTER".ToCharArray());
              goto done;
            }
          case 10: {
              name = new string("FUNCTIONAL_GROUP_FOOTER".ToCharArray());
              goto done;
            }
          case 11: {
              name = new string("INTERCHANGE_FOOTER".ToCharArray());
              goto done;
            }
          default: {
              throw (new ConnectionException(
              ("The Enum value '" + level) +
              "' is invalid."));
            }
          }
        done:
          ;
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return name as string;
    }

    public string GetCurrentValue() {
      IConvertible value = session.GetCharsValue();
      return (object)value as string;
    }

    public string GetCurrentTag() {
      object tag = session.GetFlag();
      return tag as string;
    }

    /// <summary>
    /// Passes name and value unchanged to the session's SetAttribute.
    /// </summary>
    public void SetParameter(string name, string value) {
      object error = null;
      try {{
          session.SetAttribute(name, value);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    /// <summary>
    /// The session result is cast to IEnumerable inside the try and then to string outside it; an
    /// InvalidCastException from either cast is not wrapped.
    /// </summary>
    public string GetValueByKey(string key) {
      object error = null;
      IEnumerable value = null;
      try {{
          value = (IEnumerable)session.b(key);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return (string)(object)value;
    }

    /// <summary>
    /// Calls the session's CheckTransactionsClosed. Like the load and parse methods below, it makes
    /// one session call and rethrows only a ConnectionException as MelmeTroCodeException.
    /// </summary>
    public void ResetSession() {
      object error = null;
      try {{
          session.CheckTransactionsClosed();
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    /// <summary>
    /// Passes the text to the session's ParseString.
    /// </summary>
    public void LoadText(string text) {
      object error = null;
      try {{
          session.ParseString(text);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    /// <summary>
    /// Passes the text to the session's SaveSchema.
    /// </summary>
    public void ParseText(string text) {
      object error = null;
      try {{
          session.SaveSchema(text);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    /// <summary>
    /// The Stream is cast to StreamWrapper before the session receives it; ParseStream makes the
    /// same cast.
    /// </summary>
    public void LoadStream(Stream stream) {
      object error = null;
      try {{
          session.SaveDocument((StreamWrapper)stream);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    /// <summary>
    /// The path goes to the session's StringToString.
    /// </summary>
    public void LoadFile(string path) {
      object error = null;
      try {{
          session.StringToString(path);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    public void ParseStream(Stream stream) {
      object error = null;
      try {{
          session.ParseStream((StreamWrapper)stream);
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    /// <summary>
    /// Calls the session's Restart.
    /// </summary>
    public void FinishParse() {
      object error = null;
      try {{
          session.Restart();
        }}
      catch (ConnectionException exception) {
        error = exception;
        throw new MelmeTroCodeException((ConnectionException)error);
      }
      return;
    }

    /// <summary>
    /// Each Raise method forwards its arguments unchanged to the current listener when one is set.
    /// They are virtual, so a subclass can replace or extend the relay for any event.
    /// </summary>
    public virtual void RaiseInterchangeStart(String tag, String name, int index, String path) {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnInterchangeStart(tag, name, index, path);
      }
      return;
    }

    public virtual void RaiseInterchangeEnd(String tag, String name, String path) {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnInterchangeEnd(tag, name, path);
      }
      return;
    }

    public virtual void RaiseBatchComplete() {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnBatchComplete();
      }
      return;
    }

    public virtual void RaiseGroupStart(String tag, String name, int index, String path) {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnGroupStart(tag, name, index, path);
      }
      return;
    }

    public virtual void RaiseSegmentError(int code, String message) {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnSegmentError(code, message);
      }
      return;
    }

    public virtual void RaiseTransactionStart(String tag, String path) {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnTransactionStart(tag, path);
      }
      return;
    }

    public virtual void RaiseGroupEnd(String tag, String name, String value, String path) {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnGroupEnd(tag, name, value, path);
      }
      return;
    }

    public virtual void RaiseTransactionEnd(String tag, String name, String path) {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnTransactionEnd(tag, name, path);
      }
      return;
    }

    public virtual void RaiseSegmentStart(String tag, String name, String path) {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnSegmentStart(tag, name, path);
      }
      return;
    }

    public virtual void RaiseLoopStart(String path) {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnLoopStart(path);
      }
      return;
    }

    public virtual void RaiseSegmentEnd(String tag, String name, String value, String path) {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnSegmentEnd(tag, name, value, path);
      }
      return;
    }

    public virtual void RaiseElementRead(int code, String message, int index, String tag, String name, String value, String path,
        int position) {
      bool isNull = listenerState.Result == null;
      if (!isNull) {
        listenerState.Result.OnElementRead(code, message, index, tag, name, value, path, position);
      }
      return;
    }

    // The engine's events (IParseListener), each raised under the name it has here.
    void IParseListener.OnResult(int code, string message) { RaiseSegmentError(code, message); }
    /// <summary>
    /// Arguments pass on by position, so the listener receives standardVersion as its path
    /// argument.
    /// </summary>
    void IParseListener.OnEvent(string transactionCode, string standardVersion) { RaiseTransactionStart(transactionCode, standardVersion); }
    /// <summary>
    /// All eight arguments keep their order; for example, segmentNumber becomes index and
    /// elementPosition becomes position.
    /// </summary>
    void IParseListener.OnFullElement(int code, string message, int segmentNumber, string segmentTag, string technicalError, string segmentError, string elementError, int elementPosition) { RaiseElementRead(code, message, segmentNumber, segmentTag, technicalError, segmentError, elementError, elementPosition); }
    void IParseListener.OnSegmentStart(string tag, string controlNumber, string fullSegment) { RaiseSegmentStart(tag, controlNumber, fullSegment); }
    void IParseListener.OnElementEnd(string tag, string controlNumber, string fullSegment) { RaiseTransactionEnd(tag, controlNumber, fullSegment); }
    void IParseListener.OnCompositeStart(string tag, string controlNumber, string code, string fullSegment) { RaiseSegmentEnd(tag, controlNumber, code, fullSegment); }
    void IParseListener.OnText(string name) { RaiseLoopStart(name); }
    void IParseListener.OnClose() { RaiseBatchComplete(); }
    /// <summary>
    /// OnChars and OnEndSegment each pass their count on as the index argument of group start and
    /// interchange start respectively.
    /// </summary>
    void IParseListener.OnChars(string tag, string controlNumber, int count, string fullSegment) { RaiseGroupStart(tag, controlNumber, count, fullSegment); }
    void IParseListener.OnEndSegment(string tag, string controlNumber, int count, string fullSegment) { RaiseInterchangeStart(tag, controlNumber, count, fullSegment); }
    void IParseListener.OnEndInterchange(string tag, string controlNumber, string fullSegment) { RaiseInterchangeEnd(tag, controlNumber, fullSegment); }
    void IParseListener.OnProcessingInstruction(string tag, string name, string loopName, string fullSegment) { RaiseGroupEnd(tag, name, loopName, fullSegment); }

    /// <summary>
    /// Auto layout lets the runtime reorder these fields, so the struct has no fixed memory layout
    /// for interop.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct ParseState {
      internal TextBuffer2 Context;
      internal int Depth;
      internal int Position;
      internal int Length;
      internal int Mark;
      internal int Line;
      internal StringList Cursor;
      internal Segment Buffer;
      internal EdiWriter2 Reader;
      internal bool IsEndOfFile;
      internal IAckWriter Options;
      internal bool IsDirty;
      internal bool IsOpen;
      internal TextBuffer2 Fallback;
    }
  }
}
