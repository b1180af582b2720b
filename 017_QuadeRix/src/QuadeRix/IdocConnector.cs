/*
 * Builds, sends and writes IDoc documents on top of the RfcConnection2 base. A schema is first
 * loaded into Records, a flat list of IdocSegment definitions. It comes either from the remote
 * function IDOCTYPE_READ_COMPLETE (ImportIdocSchema) or from an XML schema file (LoadSchema).
 * Callers then start data segments by type name with SetSource, which copies a schema record into
 * the tree under RootSegment, and fill their fields with SetConfig. Execute sends the control
 * record and that tree through IDOC_INBOUND_ASYNCHRONOUS or IDOC_INBOUND_SINGLE, while the Write
 * helpers render the same data as XML or fixed-width text to a stream, a file or memory.
 */
using System;
using System.Collections;
using System.IO;

namespace QuadeRix
{
  internal class IdocConnector : RfcConnection2
  {
    /// <summary>
    /// Transfer modes as stored in transferModeState.Count: Execute calls SendAsync for 0 and
    /// SendSync for 1, and SetFieldPosition accepts no other value.
    /// </summary>
    private const int TransferModeAsync = 0;
    private const int TransferModeSync = 1;
    protected internal const int StateIdle4 = 0;
    protected internal const int StateActive = 1;
    /// <summary>
    /// Error codes passed to ConnectionException; ErrorSchemaImport is also raised by SetFormat and
    /// SetSource, and ErrorDataEmpty by SetConfig, Execute and the send methods.
    /// </summary>
    public const int ErrorSchemaImport = 840;
    public const int ErrorInvalidSuffix = 842;
    public const int ErrorCloseStream = 841;
    private const int ErrorInvalidTransferMode = 843;
    public const int ErrorWriteData = 844;
    public const int ErrorDataEmpty = 847;
    public const int ErrorSoapUnsupported = 848;
    public const int ErrorInvalidXmlSchema = 849;
    /// <summary>
    /// Values of LineEndingMode read by WriteLineEnding; SetLineEndingMode rejects anything outside
    /// 0 to 2.
    /// </summary>
    protected internal const int LineEndingNone = 0;
    protected internal const int LineEndingCr = 1;
    protected internal const int LineEndingLf = 2;
    /// <summary>
    /// Control record values: WriteControlRecord, WriteControlRecordFields and FillControlRecord
    /// read the same getters. For example, GetVersion supplies DOCNUM and GetKind supplies MANDT in
    /// all three.
    /// </summary>
    protected internal SettingsBag controlRecord;
    /// <summary>
    /// Filled by ReadIdocStatus with the last status of the document named by the control record's
    /// document number.
    /// </summary>
    private ICloseRequest statusRecord;
    /// <summary>
    /// Schema segment definitions, one per segment type, filled by ImportIdocSchema or LoadSchema
    /// and searched by FindRecordByName; CurrentIndex points into this list, not into the data
    /// tree.
    /// </summary>
    protected internal ElementList Records;
    /// <summary>
    /// Index into Records used by the Get* accessors; -1 after ResetState, and any value out of
    /// range makes those accessors return -1 or an empty string.
    /// </summary>
    protected internal int CurrentIndex;
    /// <summary>
    /// Container of the data tree: its children are the top-level data segments, each with its own
    /// child segments, as built by SetSource.
    /// </summary>
    protected internal IdocSegment RootSegment;
    /// <summary>
    /// Schema description, taken from the DESCRP export of ImportIdocSchema or from the schema's
    /// top documentation node in LoadSchema.
    /// </summary>
    protected internal TextBuffer2 DescriptionBuilder;
    /// <summary>
    /// Encoding name handed to CreateWriter; starts as "ASCII", is readable and settable through
    /// the "Encoding" config property, and is not changed by ResetState.
    /// </summary>
    protected internal TextBuffer2 EncodingBuilder;
    protected internal int LineEndingMode;
    protected internal int Format;
    /// <summary>
    /// In-memory output: WriteText sends text here when there is neither a file name nor an output
    /// stream, and GetBinaryData reads it back.
    /// </summary>
    protected internal ByteBuffer BinaryData;
    /// <summary>
    /// Holds the output file name: SetTextBuffer passes the name to it, and WriteData uses its c()
    /// value as the file to open.
    /// </summary>
    protected internal HeaderCollection TextBuffer;
    /// <summary>
    /// Overwrite and Append2 decide what OpenFileWriter does with an existing file; with both false
    /// an existing file is an error.
    /// </summary>
    protected internal bool Overwrite;
    protected internal bool Append2;
    /// <summary>
    /// Next number for WriteFlatSegment; starts at 0 after ResetState and rises by one for each
    /// written line.
    /// </summary>
    protected internal int SegmentCounter;
    /// <summary>
    /// Caller-supplied stream; WriteData prefers it over a file name, and CloseWriter leaves it
    /// open.
    /// </summary>
    protected internal StreamWrapper OutputStream;
    /// <summary>
    /// Writer made by CreateWriter; while it is null, WriteText sends nothing to a file or stream.
    /// </summary>
    protected internal TextWriter Writer;
    private MacData.MacState transferModeState;
    internal bool IsDirty;
    /// <summary>
    /// Segment most recently started by SetSource, which SetConfig fills; null until then and after
    /// ResetState.
    /// </summary>
    internal IdocSegment CurrentSegment;
    internal IClientBase segmentTracker;

    /// <summary>
    /// The holders are all created here so that the accessors can use them without null checks. The
    /// root gets the type "root", so a type lookup starting at RootSegment would not match a real
    /// segment.
    /// </summary>
    public IdocConnector(object owner, object settings) : base(owner, settings)
    {
      transferModeState = new MacData.MacState();
      controlRecord = new SettingsBag();
      statusRecord = new ICloseRequest();
      Records = new ElementList();
      RootSegment = new IdocSegment();
      DescriptionBuilder = new TextBuffer2();
      EncodingBuilder = new TextBuffer2();
      BinaryData = new ByteBuffer();
      TextBuffer = new HeaderCollection();
      OutputStream = null;
      Writer = null;
      EncodingBuilder.Set("ASCII");
      RootSegment.SetSegmentType("root");
    }

    /// <summary>
    /// Returns every per-document value to its start state: the selection, the flags and modes, the
    /// buffers, the control and status records, the schema Records and the data tree. If an output
    /// stream is still set, it is closed. EncodingBuilder keeps its value.
    /// </summary>
    private void ResetState()
    {
      CurrentIndex = -1;
      transferModeState.Count = 0;
      Overwrite = false;
      Append2 = false;
      LineEndingMode = 0;
      Format = 0;
      CurrentSegment = null;
      SegmentCounter = 0;
      BinaryData.y();
      TextBuffer.S();
      DescriptionBuilder.Reset();
      controlRecord.ResetAll();
      // Empties the schema list, so a new schema must be loaded before SetSource can find segments
      // again.
      ListClearer.ClearList<ArrayList>(Records, 'ł', 'đ');
      // Despite its name, GetEncryptionType only clears the children of RootSegment, that is the
      // data tree.
      GetEncryptionType();
      statusRecord.j();
      if (OutputStream != null)
      {
        try
        {
          try
          {
            // A close failure is rethrown as ErrorCloseStream with the exception text attached.
            OutputStream.Close();
            OutputStream.Flush();
          }
          catch (IOException ex)
          {
            throw new ConnectionException(ErrorCloseStream, PathAndCryptoSupport.JoinPaths<string, string>("Error when closing output stream: ", ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 905, 986), 871, 832));
          }
        }
        finally
        {
          // The finally block clears the reference even when closing throws, so a later reset does
          // not try to close the same stream again.
          OutputStream = null;
        }
      }
    }

    /// <summary>
    /// Does nothing here. WriteText calls it with the encoded form of every non-null piece of
    /// output before deciding where the text goes, so a subclass override receives all output.
    /// </summary>
    public virtual void WriteBytes(byte[] data)
    {
    }

    /// <summary>
    /// Local state is reset before the base state, and the base result is what the caller gets.
    /// </summary>
    public override int Reset()
    {
      ResetState();
      int result = base.Reset();
      return result;
    }

    /// <summary>
    /// Returns the field list of the selected schema record through an as-cast, or a new empty list
    /// when CurrentIndex is out of range.
    /// </summary>
    public ElementList GetTimeoutValue()
    {
      if (SelectTable(CurrentIndex))
      {
        return GetCurrentSegment().GetFields() as ElementList;
      }
      return new ElementList();
    }

    public SettingsBag GetAttachments()
    {
      return controlRecord;
    }

    public void SetControlRecord(SettingsBag record)
    {
      controlRecord = record;
    }

    public ICloseRequest GetSyncObject()
    {
      return statusRecord;
    }

    public void SetStatusRecord(ICloseRequest record)
    {
      statusRecord = record;
    }

    /// <summary>
    /// Returns the transfer mode (0 asynchronous, 1 synchronous) held in transferModeState.Count.
    /// </summary>
    public int GetSigningCertificate2()
    {
      return transferModeState.Count;
    }

    /// <summary>
    /// Stores the transfer mode read by Execute. Any value other than 0 or 1 throws
    /// ErrorInvalidTransferMode and leaves the old mode in place. Returns 0 on success.
    /// </summary>
    public int SetFieldPosition(int mode)
    {
      if (mode != TransferModeAsync && mode != TransferModeSync)
      {
        throw new ConnectionException(ErrorInvalidTransferMode, "Invalid transfer mode.");
      }
      transferModeState.Count = mode;
      return 0;
    }

    /// <summary>
    /// Checks that index falls inside Records and changes nothing. This differs from
    /// base.SelectTable, which the send and import methods use to step through the remote
    /// function's table parameters.
    /// </summary>
    protected internal bool SelectTable(int index)
    {
      return index >= 0 && index < Records.GetCount();
    }

    /// <summary>
    /// Has no range check of its own; every caller first checks SelectTable(CurrentIndex).
    /// </summary>
    protected internal IdocSegment GetCurrentSegment()
    {
      return (IdocSegment)Records.GetItem(CurrentIndex);
    }

    /// <summary>
    /// Counts the top-level data segments. Execute refuses to send when this is 0, and
    /// GetRootSegment bounds its index by it.
    /// </summary>
    protected internal int LoadLibraryPath()
    {
      return RootSegment.GetChildCount();
    }

    protected internal void AddRootSegment(IdocSegment segment)
    {
      RootSegment.AddChild(segment);
    }

    protected internal void GetEncryptionType()
    {
      RootSegment.ClearChildren();
    }

    /// <summary>
    /// Returns the top-level data segment at index, or null when index is negative or past the last
    /// one.
    /// </summary>
    protected internal IdocSegment GetRootSegment(int index)
    {
      if (index >= 0 && index < LoadLibraryPath())
      {
        return RootSegment.GetChild(index) as IdocSegment;
      }
      return null;
    }

    /// <summary>
    /// Searches each top-level data tree depth-first and compares name with each segment's
    /// GetNumberText, not with its type. The first match in tree order is returned, or null.
    /// </summary>
    protected internal IdocSegment LogProcess(string name)
    {
      for (int index = 0; index < RootSegment.GetChildCount(); index++)
      {
        IdocSegment found = FindSegmentIn(name, RootSegment.GetChild(index) as IdocSegment);
        if (found != null)
        {
          return found;
        }
      }
      return null;
    }

    /// <summary>
    /// Starts from the node the parser reports at "/" and searches for an xs element whose name
    /// attribute equals name. The result is set only on success, so callers reset it first and
    /// treat a length of 0 as not found. When the search succeeds, the parser is left positioned on
    /// the matching node.
    /// </summary>
    protected internal void BuildSchemaPath(XmlParser parser, string name, TextBuffer2 result)
    {
      TextBuffer2 path = new TextBuffer2();
      parser.ValidateXPath("/");
      path.Set(parser.GetLocalValue());
      CollectElementPaths(parser, name, path.GetText(), 0, result);
    }

    /// <summary>
    /// Depth-first search below basePath. In mode 0 it matches an "element" node whose name
    /// attribute equals name; in mode 1 it matches a node whose prefix equals name. The first
    /// match's path goes into result and the search stops.
    /// </summary>
    protected internal void CollectElementPaths(XmlParser parser, string name, string basePath, int mode, TextBuffer2 result)
    {
      TextBuffer2 path = new TextBuffer2();
      path.Set(basePath);
      // Every ValidateXPath moves the parser's current node, so each test first re-selects the
      // path it is testing.
      parser.ValidateXPath(path.GetText());
      if (mode == 0 && CompareOrdinal(parser.GetNodePrefix(), "element") == 0 && CompareOrdinal(parser.GetAttributeValueByName("name"), name) == 0)
      {
        result.Set(path.GetText());
        return;
      }
      if (mode == 1 && CompareOrdinal(parser.GetNodePrefix(), name) == 0)
      {
        result.Set(path.GetText());
        return;
      }
      // Children are addressed by 1-based position. With basePath P, the second child is "P/[2]",
      // and its own children become "P/[2]/[1]" and so on.
      int childCount = parser.GetNodeIndex();
      int baseLength = path.GetLength();
      for (int child = 1; child <= childCount; child++)
      {
        // Each child's path is built from the base length recorded before the loop, so the
        // recursive call below cannot leave its own text behind.
        path.bt(baseLength);
        path.Append("/[");
        path.v(child);
        path.Append("]");
        parser.ValidateXPath(path.GetText());
        if (mode == 0 && CompareOrdinal(parser.GetNodePrefix(), "element") == 0 && CompareOrdinal(parser.GetAttributeValueByName("name"), name) == 0)
        {
          result.Set(path.GetText());
          return;
        }
        if (mode == 1 && CompareOrdinal(parser.GetNodePrefix(), name) == 0)
        {
          result.Set(path.GetText());
          return;
        }
        CollectElementPaths(parser, name, path.GetText(), mode, result);
        // The search stops once the recursion has put a path into result, which is why result must
        // be empty on entry.
        if (result.GetLength() > 0)
        {
          return;
        }
      }
    }

    /// <summary>
    /// Checks this segment and then its children in order, matching on GetNumberText with an
    /// ordinal comparison.
    /// </summary>
    private IdocSegment FindSegmentIn(string name, IdocSegment segment)
    {
      if (CompareOrdinal(name, segment.GetNumberText()) == 0)
      {
        return segment;
      }
      for (int index = 0; index < segment.GetChildCount(); index++)
      {
        IdocSegment found = FindSegmentIn(name, (IdocSegment)segment.GetChild(index));
        if (found != null)
        {
          return found;
        }
      }
      return null;
    }

    /// <summary>
    /// Number of schema records in Records, the valid range for SetFieldLength.
    /// </summary>
    public int GetTimeout()
    {
      return Records.GetCount();
    }

    /// <summary>
    /// This and the accessors that follow each report one property of the schema record selected by
    /// CurrentIndex: -1 for numbers and "" for text when there is no valid selection.
    /// </summary>
    public int ExecuteUnsupportedSoap()
    {
      if (SelectTable(CurrentIndex))
      {
        return GetCurrentSegment().GetLength();
      }
      return -1;
    }

    public string GetCurrentName()
    {
      if (SelectTable(CurrentIndex))
      {
        return GetCurrentSegment().GetDescription();
      }
      return "";
    }

    public int GetTableCount()
    {
      if (SelectTable(CurrentIndex))
      {
        return GetCurrentSegment().GetMinOccurs();
      }
      return -1;
    }

    public int GetCurrentIndex()
    {
      return CurrentIndex;
    }

    /// <summary>
    /// Selects a schema record for the Get* accessors. An index outside Records, including -1,
    /// throws ErrorTableIndexRange, so a selection cannot be cleared this way. Returns 0 on
    /// success.
    /// </summary>
    public int SetFieldLength(int index)
    {
      if (SelectTable(index))
      {
        CurrentIndex = index;
      }
      else
      {
        throw new ConnectionException(RfcConnection.ErrorTableIndexRange, "Invalid index (out of bounds).");
      }
      return 0;
    }

    public int GetCurrentType()
    {
      if (SelectTable(CurrentIndex))
      {
        return GetCurrentSegment().GetMaxOccurs();
      }
      return -1;
    }

    public int GetCurrentSize()
    {
      if (SelectTable(CurrentIndex))
      {
        return GetCurrentSegment().GetLevel();
      }
      return -1;
    }

    public string GetCurrentText()
    {
      if (SelectTable(CurrentIndex))
      {
        return GetCurrentSegment().GetSegmentType();
      }
      return "";
    }

    /// <summary>
    /// Returns the selected record's definition; the "SegmentType" config property reads its value
    /// through this method.
    /// </summary>
    public string GetCurrentValue()
    {
      if (SelectTable(CurrentIndex))
      {
        return GetCurrentSegment().GetDefinition();
      }
      return "";
    }

    public string GetCurrentPath()
    {
      if (SelectTable(CurrentIndex))
      {
        return GetCurrentSegment().GetParentName();
      }
      return "";
    }

    public int GetCurrentLength()
    {
      if (SelectTable(CurrentIndex))
      {
        return GetCurrentSegment().GetNumber();
      }
      return -1;
    }

    public bool GetOverwrite()
    {
      return Overwrite;
    }

    public int SetOverwrite(bool value)
    {
      Overwrite = value;
      return 0;
    }

    public bool GetAppend()
    {
      return Append2;
    }

    public int SetAppend(bool value)
    {
      Append2 = value;
      return 0;
    }

    /// <summary>
    /// Returns what WriteText collected in memory while neither a file name nor an output stream
    /// was set.
    /// </summary>
    public byte[] GetBinaryData()
    {
      return BinaryData.o() as byte[];
    }

    public string GetTextData()
    {
      return TextBuffer.c();
    }

    /// <summary>
    /// Mirrors SetOutputStream: once the name is stored, the stream reference is dropped whenever
    /// TextBuffer.F() is positive, so WriteData opens the file instead.
    /// </summary>
    public void SetTextBuffer(string fileName)
    {
      TextBuffer.H(fileName);
      if (TextBuffer.F() > 0)
      {
        OutputStream = null;
      }
    }

    public int GetLineEndingMode()
    {
      return LineEndingMode;
    }

    /// <summary>
    /// Accepts only 0, 1 or 2 (see the LineEnding constants); any other value throws
    /// ErrorInvalidSuffix and keeps the old mode.
    /// </summary>
    public int SetLineEndingMode(int mode)
    {
      if (mode < 0 || mode > 2)
      {
        throw new ConnectionException(ErrorInvalidSuffix, "Invalid suffix value.");
      }
      LineEndingMode = mode;
      return 0;
    }

    public int GetFormat()
    {
      return Format;
    }

    /// <summary>Sets the output format: 0 plain text (flat records), 1 XML.</summary>
    public int SetFormat(int format)
    {
      // Any value other than 0 or 1 throws ErrorSchemaImport, and Format stays unchanged.
      if (format != 0 && format != 1)
      {
        throw new ConnectionException(ErrorSchemaImport, "Invalid format value.");
      }
      Format = format;
      return 0;
    }

    /// <summary>
    /// Starts a segment of the named schema type, its fields empty, under the latest started
    /// segment of its parent type (at the top level when there is none); SetConfig fills it.
    /// </summary>
    public void SetSource(string name)
    {
      // FindSegmentByName also tries altered spellings of the name, so the record found may carry
      // a type that differs from the name passed in.
      IdocSegment schema = FindSegmentByName(name);
      if (schema == null)
      {
        throw new ConnectionException(ErrorSchemaImport, "Invalid segment name, not found in IDoc type schema, segment name: " + name + ".");
      }
      // The new data segment is a copy of the schema record. The schema record in Records is left
      // as it is, so the same type can be started any number of times.
      IdocSegment segment = new IdocSegment();
      schema.CopySchemaTo(segment);
      IdocSegment parent = null;
      // Walks from the last top-level segment down each last child, keeping the deepest segment
      // whose type equals the schema's parent name. For example, if the last branch is A, then its
      // last child B, then B's last child C, a type whose parent is B is added to B after C.
      // Segments in earlier branches are never searched.
      for (IdocSegment open = GetRootSegment(LoadLibraryPath() - 1); open != null; open = open.GetChildCount() > 0 ? (IdocSegment)open.GetChild(open.GetChildCount() - 1) : null)
      {
        if (CompareOrdinal(open.GetSegmentType(), schema.GetParentName()) == 0)
        {
          parent = open;
        }
      }
      // No open segment matched the parent type (or the schema has no parent), so the segment
      // becomes a new top-level tree.
      if (parent == null)
      {
        AddRootSegment(segment);
      }
      else
      {
        parent.AddChild(segment);
      }
      // Becomes the target of SetConfig until the next SetSource or ResetState.
      CurrentSegment = segment;
    }

    /// <summary>Sets a field of the segment SetSource started last.</summary>
    public void SetConfig(string name, string value)
    {
      // Throws ErrorDataEmpty when no segment has been started since construction or the last
      // reset.
      if (CurrentSegment == null)
      {
        throw new ConnectionException(ErrorDataEmpty, "No segment started.");
      }
      CurrentSegment.SetFieldValue(name, value);
    }

    public void ImportIdocSchema(string idocType, string extensionType)
    {
      // Clears the old schema before import, so the result holds only this IDoc type's segments.
      ListClearer.ClearList<ArrayList>(Records, 'Ÿ', 'ī');
      SetFieldName("IDOCTYPE_READ_COMPLETE");
      GetTransactionId();
      GetRequestParameter("PI_IDOCTYP", idocType);
      GetRequestParameter("PI_CIMTYP", extensionType);
      // The call asks for version "3" with a release of four spaces; GenerateKeyParameters is then
      // called after all request parameters are set.
      GetRequestParameter("PI_VERSION", "3");
      GetRequestParameter("PI_RELEASE", "    ");
      GenerateKeyParameters();
      // Takes the first export parameter labelled DESCRP as the schema description; without one,
      // DescriptionBuilder keeps its earlier value.
      for (int index = 0; index < ExportParamList.F(); index++)
      {
        BusMessage param = (BusMessage)ExportParamList.k(index);
        if (CompareOrdinal(param.GetLabel(), "DESCRP") == 0)
        {
          DescriptionBuilder.Set(param.GetOsMajorVersion());
          break;
        }
      }

      // Steps through the table parameters until PT_SEGMENTS is current. If none matches, the last
      // table stays selected, which is why the name is checked again after the loop.
      for (int table = 0; table < ((RfcConnection)this).GetTableCount(); table++)
      {
        base.SelectTable(table);
        if (CompareOrdinal(GetCurrentTableName(), "PT_SEGMENTS") == 0)
        {
          break;
        }
      }
      if (CompareOrdinal(GetCurrentTableName(), "PT_SEGMENTS") != 0)
      {
        throw new ConnectionException(ErrorSchemaImport, "Error importing IDoc Schema (PT_SEGMENTS table parameter not found).");
      }
      // Each PT_SEGMENTS row becomes one schema record. Columns are matched by name, so their
      // order does not matter, and a missing column leaves its buffer empty.
      for (int row = 0; row < GetRowCount(); row++)
      {
        SelectRow(row);
        TextBuffer2 segmentType = new TextBuffer2();
        TextBuffer2 segmentDef = new TextBuffer2();
        TextBuffer2 parentNumberText = new TextBuffer2();
        TextBuffer2 description = new TextBuffer2();
        TextBuffer2 maxOccurs = new TextBuffer2();
        TextBuffer2 minOccurs = new TextBuffer2();
        TextBuffer2 level = new TextBuffer2();
        TextBuffer2 number = new TextBuffer2();
        TextBuffer2 segmentLength = new TextBuffer2();
        for (int column = 0; column < GetColumnInfos().F(); column++)
        {
          TextBuffer2 columnName = new TextBuffer2();
          ByteBuffer columnValue = new ByteBuffer();
          DbColumn info = (DbColumn)GetColumnInfos().k(column);
          columnName.Set(info.GetName());
          columnValue.j(info.GetData());
          if (columnName.dn("SEGMENTTYP"))
          {
            segmentType.Set(columnValue.F());
          }
          else if (columnName.dn("SEGMENTDEF"))
          {
            segmentDef.Set(columnValue.F());
          }
          else if (columnName.dn("DESCRP"))
          {
            description.Set(columnValue.F());
          }
          else if (columnName.dn("PARPNO"))
          {
            parentNumberText.Set(columnValue.F());
          }
          else if (columnName.dn("OCCMAX"))
          {
            maxOccurs.Set(columnValue.F());
          }
          else if (columnName.dn("OCCMIN"))
          {
            minOccurs.Set(columnValue.F());
          }
          else if (columnName.dn("HLEVEL"))
          {
            level.Set(columnValue.F());
          }
          else if (columnName.dn("NR"))
          {
            number.Set(columnValue.F());
          }
          else if (columnName.dn("SEGLEN"))
          {
            segmentLength.Set(columnValue.F());
          }
        }
        IdocSegment segment = new IdocSegment();
        segment.SetNumber(number.iy());
        segment.SetSegmentType(segmentType.GetText());
        segment.SetDefinition(segmentDef.GetText());
        segment.SetDescription(description.GetText());
        segment.SetLevel(level.iy());
        segment.SetMaxOccurs(maxOccurs.iy());
        segment.SetMinOccurs(minOccurs.iy());
        segment.SetLength(segmentLength.iy());
        // A parent number of 0 means no parent. Otherwise it is turned into a type name by
        // searching the records already imported, so a parent row must come before its children
        // for the link to be made.
        int parentNumber = parentNumberText.iy();
        if (parentNumber != 0)
        {
          TextBuffer2 parentName = new TextBuffer2();
          for (int index = 0; index < Records.GetCount(); index++)
          {
            IdocSegment candidate = (IdocSegment)Records.GetItem(index);
            if (candidate.GetNumber() == parentNumber)
            {
              parentName.Set(candidate.GetSegmentType());
              break;
            }
          }
          // When no earlier record has that number, the segment gets no parent name and SetSource
          // treats it as top-level.
          if (parentName.GetLength() > 0)
          {
            segment.SetParentName(parentName.GetText());
          }
        }
        // Hands the finished record and Records to SessionHandler.CollectState; the parent lookups
        // above and the PT_FIELDS pass below read records back from Records.
        SessionHandler.CollectState<ArrayList, object>(Records, segment, 110, 11);
      }

      for (int table = 0; table < ((RfcConnection)this).GetTableCount(); table++)
      {
        base.SelectTable(table);
        if (CompareOrdinal(GetCurrentTableName(), "PT_FIELDS") == 0)
        {
          break;
        }
      }
      if (CompareOrdinal(GetCurrentTableName(), "PT_FIELDS") != 0)
      {
        throw new ConnectionException(ErrorSchemaImport, "Error importing IDoc Schema (PT_FIELDS table parameter not found).");
      }
      // Each PT_FIELDS row becomes a field of the first record with the same segment type. Rows
      // with an empty or unknown segment type are dropped.
      for (int row = 0; row < GetRowCount(); row++)
      {
        SelectRow(row);
        TextBuffer2 segmentType = new TextBuffer2();
        TextBuffer2 fieldName = new TextBuffer2();
        TextBuffer2 description = new TextBuffer2();
        TextBuffer2 dataType = new TextBuffer2();
        TextBuffer2 length = new TextBuffer2();
        TextBuffer2 firstByte = new TextBuffer2();
        for (int column = 0; column < GetColumnInfos().F(); column++)
        {
          TextBuffer2 columnName = new TextBuffer2();
          ByteBuffer columnValue = new ByteBuffer();
          DbColumn info = (DbColumn)GetColumnInfos().k(column);
          columnName.Set(info.GetName());
          columnValue.j(info.GetData());
          if (columnName.dn("SEGMENTTYP"))
          {
            segmentType.Set(columnValue.F());
          }
          else if (columnName.dn("FIELDNAME"))
          {
            fieldName.Set(columnValue.F());
          }
          else if (columnName.dn("EXTLEN"))
          {
            length.Set(columnValue.F());
          }
          else if (columnName.dn("DESCRP"))
          {
            description.Set(columnValue.F());
          }
          else if (columnName.dn("DATATYPE"))
          {
            dataType.Set(columnValue.F());
          }
          else if (columnName.dn("BYTE_FIRST"))
          {
            firstByte.Set(columnValue.F());
          }
        }
        if (segmentType.GetLength() > 0)
        {
          IdocSegment owner = null;
          for (int index = 0; index < Records.GetCount(); index++)
          {
            IdocSegment candidate = (IdocSegment)Records.GetItem(index);
            if (CompareOrdinal(candidate.GetSegmentType(), segmentType.GetText()) == 0)
            {
              owner = candidate;
              break;
            }
          }
          if (owner != null)
          {
            // The field's offset is the BYTE_FIRST value minus 64, and its length comes from the
            // EXTLEN column.
            owner.AddField(fieldName.GetText(), description.GetText(), dataType.GetText(), length.iy(), firstByte.iy() - 64);
          }
        }
      }
      // The IDoc type goes into the value that WriteControlRecord emits as IDOCTYP, and the
      // extension type goes in through SetHost.
      controlRecord.SetSource(idocType);
      controlRecord.SetHost(extensionType);
    }

    /// <summary>
    /// Reads an XML schema file into Records as an alternative to ImportIdocSchema. Unlike
    /// ImportIdocSchema, it does not clear Records first.
    /// </summary>
    public void LoadSchema(string fileName)
    {
      XmlParser parser = new XmlParser(null, this);
      parser.ResetParser();
      parser.SetBuildDom(true);
      parser.ReadFile(fileName);
      TextBuffer2 path = new TextBuffer2();
      path.Set("/schema/element/annotation/documentation");
      // When the documentation node is missing, the description is cleared rather than kept from
      // an earlier schema.
      if (parser.ExistsNode(path.GetText()))
      {
        parser.ValidateXPath(path.GetText());
        DescriptionBuilder.Set(parser.GetNodeTextCache());
      }
      else
      {
        DescriptionBuilder.Reset();
      }
      path.Reset();
      // The schema must declare an element named IDOC; its sequence children become the level-1
      // segments, parsed with no parent name.
      BuildSchemaPath(parser, "IDOC", path);
      if (path.GetLength() == 0)
      {
        throw new ConnectionException(ErrorInvalidXmlSchema, "Invalid XML schema file, can not find xml element with name 'IDOC'.");
      }
      path.Append("/complexType/sequence");
      parser.ValidateXPath(path.GetText());
      int baseLength = path.GetLength();
      int childCount = parser.GetNodeIndex();
      // Children are numbered from 1 in the path, so the loop index is shifted by one.
      for (int child = 0; child < childCount; child++)
      {
        path.bt(baseLength);
        path.Append("/[");
        path.v(child + 1);
        path.Append("]");
        ParseSchemaElement("", parser, path.GetText(), 1);
      }
    }

    /// <summary>
    /// Reads the last status of the document whose number is in the control record. It calls
    /// EDI_DOCUMENT_OPEN_FOR_READ, then EDI_DOCUMENT_READ_LAST_STATUS, then
    /// EDI_DOCUMENT_CLOSE_READ, each after its own SetFieldName and request parameters.
    /// </summary>
    public void ReadIdocStatus()
    {
      // Throws ErrorSoapUnsupported when IsRfcMode() is true, the case the message calls SOAP.
      if (IsRfcMode())
      {
        throw new ConnectionException(ErrorSoapUnsupported, "This method is not supported when using SOAP.");
      }
      // An AddSignedElementId result of 0 for the document number is reported as an empty DOCNUM.
      if (AddSignedElementId(controlRecord.GetVersion()) == 0)
      {
        throw new ConnectionException(ErrorSoapUnsupported, "Document number is empty, please set DOCNUM property in ControlRecordData.");
      }
      // The status calls run with transaction mode 0, the same mode SendSync uses.
      base.SetTransactionMode(0);
      SetFieldName("EDI_DOCUMENT_OPEN_FOR_READ");
      GetTransactionId();
      GetRequestParameter("DOCUMENT_NUMBER", controlRecord.GetVersion());
      GetRequestParameter("DB_READ_OPTION", "Y");
      GenerateKeyParameters();
      SetFieldName("EDI_DOCUMENT_READ_LAST_STATUS");
      GetTransactionId();
      GetRequestParameter("DOCUMENT_NUMBER", controlRecord.GetVersion());
      GenerateKeyParameters();
      // After the loop the current table is STATUS or the last one tried, so the name is checked
      // again before reading.
      for (int table = 0; table < ((RfcConnection)this).GetTableCount(); table++)
      {
        base.SelectTable(table);
        if (CompareOrdinal(GetCurrentTableName(), "STATUS") == 0)
        {
          break;
        }
      }
      if (CompareOrdinal(GetCurrentTableName(), "STATUS") != 0)
      {
        throw new ConnectionException(ErrorSoapUnsupported, "Error getting IDoc Status (STATUS structure parameter not found)");
      }
      TextBuffer2 status = new TextBuffer2();
      TextBuffer2 statusText = new TextBuffer2();
      TextBuffer2 param1 = new TextBuffer2();
      TextBuffer2 param2 = new TextBuffer2();
      TextBuffer2 param3 = new TextBuffer2();
      TextBuffer2 param4 = new TextBuffer2();
      TextBuffer2 createDate = new TextBuffer2();
      TextBuffer2 createTime = new TextBuffer2();
      // Only the first row of STATUS is read; columns are matched by exact ordinal name.
      SelectRow(0);
      for (int column = 0; column < GetColumnInfos().F(); column++)
      {
        TextBuffer2 columnName = new TextBuffer2();
        ByteBuffer columnValue = new ByteBuffer();
        DbColumn info = (DbColumn)GetColumnInfos().k(column);
        columnName.Set(info.GetName());
        columnValue.j(info.GetData());
        if (CompareOrdinal(columnName.GetText(), "STATUS") == 0)
        {
          status.Set(columnValue.F());
        }
        else if (CompareOrdinal(columnName.GetText(), "STATXT") == 0)
        {
          statusText.Set(columnValue.F());
        }
        else if (CompareOrdinal(columnName.GetText(), "STAPA1") == 0)
        {
          param1.Set(columnValue.F());
        }
        else if (CompareOrdinal(columnName.GetText(), "STAPA2") == 0)
        {
          param2.Set(columnValue.F());
        }
        else if (CompareOrdinal(columnName.GetText(), "STAPA3") == 0)
        {
          param3.Set(columnValue.F());
        }
        else if (CompareOrdinal(columnName.GetText(), "STAPA4") == 0)
        {
          param4.Set(columnValue.F());
        }
        else if (CompareOrdinal(columnName.GetText(), "CREDAT") == 0)
        {
          createDate.Set(columnValue.F());
        }
        else if (CompareOrdinal(columnName.GetText(), "CRETIM") == 0)
        {
          createTime.Set(columnValue.F());
        }
      }
      // The values STAPA1 to STAPA4 are passed to statusText.NX together with the markers "&1" to
      // "&4".
      statusText.NX("&1", param1.GetText());
      statusText.NX("&2", param2.GetText());
      statusText.NX("&3", param3.GetText());
      statusText.NX("&4", param4.GetText());
      // statusRecord is refilled from the status code, text, creation date and creation time; the
      // close-read call below runs only after this.
      statusRecord.j();
      statusRecord.D(status.GetText());
      statusRecord.v(statusText.GetText());
      statusRecord.j(createDate.GetText());
      statusRecord.w(createTime.GetText());
      SetFieldName("EDI_DOCUMENT_CLOSE_READ");
      GetTransactionId();
      GetRequestParameter("DOCUMENT_NUMBER", controlRecord.GetVersion());
      GenerateKeyParameters();
    }

    /// <summary>
    /// Sends the data tree. Nothing is sent when RootSegment has no children, and when IsRfcMode()
    /// is true only the synchronous mode is allowed. Both cases throw ErrorDataEmpty.
    /// </summary>
    public virtual void Execute()
    {
      if (LoadLibraryPath() == 0)
      {
        throw new ConnectionException(ErrorDataEmpty, "Data record is empty.");
      }
      if (IsRfcMode() && transferModeState.Count == 0)
      {
        throw new ConnectionException(ErrorDataEmpty, "TransferMode must be set to Sync when using SOAP.");
      }
      if (transferModeState.Count == 0)
      {
        SendAsync();
      }
      else
      {
        SendSync();
      }
    }

    /// <summary>
    /// Counterpart of SetTextBuffer: setting a stream clears a stored file name whenever
    /// TextBuffer.F() is positive, so WriteData writes to the stream.
    /// </summary>
    public void SetOutputStream(StreamWrapper stream)
    {
      OutputStream = stream;
      if (TextBuffer.F() > 0)
      {
        TextBuffer.S();
      }
    }

    /// <summary>
    /// Central output routine for the Write helpers. Null text is ignored. Otherwise the encoded
    /// bytes go to WriteBytes, then the text goes to BinaryData when no target is set, or else
    /// through Writer.
    /// </summary>
    protected internal void WriteText(string text)
    {
      if (text == null)
      {
        return;
      }
      WriteBytes(EncodingHelper.EncodeDefault(text));
      // With a target set but no Writer yet (WriteData not called), the text reaches only
      // WriteBytes.
      if (TextBuffer.F() == 0 && OutputStream == null)
      {
        BinaryData.q(text);
      }
      else if (Writer != null)
      {
        try
        {
          JsonServiceDocumentWriter.WriteText<string, TextWriter>(Writer, text, 'ơ', 'Ǘ');
        }
        catch (IOException ex)
        {
          // Write failures are rethrown as ErrorWriteData with the exception text.
          throw new ConnectionException(ErrorWriteData, PathAndCryptoSupport.JoinPaths<string, string>("Error when writing data: ", ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 23, 68), 773, RfcConnection.ErrorOperationFailed));
        }
      }
    }

    /// <summary>
    /// Mode 1 writes "\r", mode 2 writes "\n", and mode 0 (or anything else) writes
    /// SessionBase.NewLine.
    /// </summary>
    protected internal void WriteLineEnding()
    {
      if (LineEndingMode == LineEndingCr)
      {
        WriteText("\r");
      }
      else if (LineEndingMode == LineEndingLf)
      {
        WriteText("\n");
      }
      else
      {
        WriteText(SessionBase.NewLine);
      }
    }

    /// <summary>
    /// Appends the control record as an EDI_DC40 element with 36 child elements in fixed order.
    /// Each child takes the same getter as the matching column in FillControlRecord.
    /// </summary>
    protected internal void WriteControlRecord(TextBuffer2 output)
    {
      output.Append("<EDI_DC40>");
      WriteElement("TABNAM", controlRecord.GetSpan(), output);
      WriteElement("MANDT", controlRecord.GetKind(), output);
      WriteElement("DOCNUM", controlRecord.GetVersion(), output);
      WriteElement("DOCREL", controlRecord.GetName(), output);
      WriteElement("STATUS", controlRecord.GetFlag(), output);
      WriteElement("DIRECT", controlRecord.GetTag(), output);
      WriteElement("OUTMOD", controlRecord.GetUser(), output);
      WriteElement("EXPRSS", controlRecord.GetPath(), output);
      WriteElement("TEST", controlRecord.GetCursor(), output);
      WriteElement("IDOCTYP", controlRecord.GetSource(), output);
      WriteElement("CIMTYP", controlRecord.GetFrameworkLabel(), output);
      WriteElement("MESTYP", controlRecord.GetLabel(), output);
      WriteElement("MESCOD", controlRecord.GetUrl(), output);
      WriteElement("MESFCT", controlRecord.GetData(), output);
      WriteElement("STD", controlRecord.GetRange(), output);
      WriteElement("STDVRS", controlRecord.GetLink(), output);
      WriteElement("STDMES", controlRecord.GetLimit(), output);
      WriteElement("SNDPOR", controlRecord.GetExtra(), output);
      WriteElement("SNDPRT", controlRecord.GetScope(), output);
      WriteElement("SNDPFC", controlRecord.GetValue(), output);
      WriteElement("SNDPRN", controlRecord.GetAlias(), output);
      WriteElement("SNDSAD", controlRecord.GetMark(), output);
      WriteElement("SNDLAD", controlRecord.GetFormat(), output);
      WriteElement("RCVPOR", controlRecord.GetToken(), output);
      WriteElement("RCVPRT", controlRecord.GetFile(), output);
      WriteElement("RCVPFC", controlRecord.GetPort(), output);
      WriteElement("RCVPRN", controlRecord.GetOwner(), output);
      WriteElement("RCVSAD", controlRecord.GetMode(), output);
      WriteElement("RCVLAD", controlRecord.GetGroup(), output);
      WriteElement("CREDAT", controlRecord.GetBody(), output);
      WriteElement("CRETIM", controlRecord.GetLookupText(), output);
      WriteElement("REFINT", controlRecord.GetKey(), output);
      WriteElement("REFGRP", controlRecord.GetWire(), output);
      WriteElement("REFMES", controlRecord.GetNote(), output);
      WriteElement("ARCKEY", controlRecord.GetTitle(), output);
      WriteElement("SERIAL", controlRecord.GetUnit(), output);
      output.Append("</EDI_DC40>");
    }

    /// <summary>
    /// Produces "&lt;name&gt;value&lt;/name&gt;"; the tag name is appended as given, while the
    /// value is appended through ba.
    /// </summary>
    protected internal void WriteElement(string name, string value, TextBuffer2 output)
    {
      output.Append("<");
      output.Append(name);
      output.Append(">");
      output.ba(value);
      output.Append("</");
      output.Append(name);
      output.Append(">");
    }

    /// <summary>
    /// Creates Writer for the output target: the stream if one is set, else the stored file name,
    /// both in the EncodingBuilder encoding. With neither, no writer is made and WriteText keeps
    /// output in memory.
    /// </summary>
    protected internal void WriteData()
    {
      if (OutputStream != null)
      {
        CreateWriter(OutputStream, EncodingBuilder.GetText());
      }
      else if (TextBuffer.F() > 0)
      {
        OpenFileWriter(TextBuffer.c(), EncodingBuilder.GetText());
      }
    }

    /// <summary>
    /// Writes the XML declaration, then an opening tag named after the control record's GetLabel
    /// value (the MESTYP field) when AddSignedElementId reports it as non-empty, then
    /// "&lt;IDOC&gt;". For a label "M1", the output is the declaration followed by
    /// "&lt;M1&gt;&lt;IDOC&gt;".
    /// </summary>
    protected internal void WriteDocumentStart()
    {
      TextBuffer2 header = new TextBuffer2();
      header.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
      if (AddSignedElementId(controlRecord.GetLabel()) > 0)
      {
        header.Append("<");
        header.Append(controlRecord.GetLabel());
        header.Append(">");
      }
      header.Append("<IDOC>");
      WriteText(header.GetText());
    }

    /// <summary>
    /// Does nothing when no writer exists. Writer is set to null on success, so a second call
    /// returns at once.
    /// </summary>
    protected internal void CloseWriter()
    {
      if (Writer == null)
      {
        return;
      }
      try
      {
        WriterHelper.y<TextWriter>(Writer, 144, 225);
        // The writer itself is closed only when it was opened on a file; closing a StreamWriter
        // also closes its underlying stream, so a caller-supplied stream is left open.
        if (OutputStream == null)
        {
          WriteException.CloseWriter<TextWriter>(Writer, 'ʜ', 679);
        }
        Writer = null;
      }
      catch (IOException ex)
      {
        // Close failures are rethrown as ErrorWriteData.
        throw new ConnectionException(ErrorWriteData, string.Concat("Error when closing stream ", ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 35, 112)));
      }
    }

    /// <summary>
    /// Closes in the reverse order of WriteDocumentStart: "&lt;/IDOC&gt;" first, then the label
    /// element under the same condition.
    /// </summary>
    protected internal void WriteDocumentEnd()
    {
      TextBuffer2 footer = new TextBuffer2();
      footer.Append("</IDOC>");
      if (AddSignedElementId(controlRecord.GetLabel()) > 0)
      {
        footer.Append("</");
        footer.Append(controlRecord.GetLabel());
        footer.Append(">");
      }
      WriteText(footer.GetText());
    }

    /// <summary>
    /// Opens fileName for writing according to Overwrite and Append2. An existing file with both
    /// flags false throws error 306 before anything is touched; that exception is not an
    /// IOException, so it passes the catch unchanged.
    /// </summary>
    private void OpenFileWriter(string fileName, string encoding)
    {
      try
      {
        FileWrapper file = new FileWrapper(fileName);
        if (file.Exists() && !Append2 && !Overwrite)
        {
          string message = TransferPump.ReplaceText<string, string, string>("File \"", fileName, "\" exists, but Overwrite and Append properties are both false.", 'ʰ', 'ʻ');
          throw new ConnectionException(306, message);
        }
        // When both flags are true, Overwrite wins: the file is removed, and the new stream is
        // then opened with Append2 on an empty file.
        if (file.Exists() && Overwrite)
        {
          file.TryRemove();
        }
        FileWriteStream stream = new FileWriteStream(file, Append2);
        CreateWriter(stream, encoding);
      }
      catch (IOException ex)
      {
        throw new ConnectionException(ErrorWriteData, "Error when opening file: " + ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 344, 267));
      }
    }

    /// <summary>
    /// Wraps the stream in a StreamWriter, with the encoding looked up from its name; creation
    /// failures are rethrown as ErrorWriteData.
    /// </summary>
    private void CreateWriter(StreamWrapper stream, string encoding)
    {
      try
      {
        Writer = new StreamWriter((Stream)stream, MelmeTro.FeedOps.Sql.GetTextEncoding<string>(encoding, 'J', 13));
      }
      catch (IOException ex)
      {
        throw new ConnectionException(ErrorWriteData, PathAndCryptoSupport.JoinPaths<string, string>("Error when creating stream writer: ", ConnectionException.GetExceptionText(ex), 973, 1002));
      }
    }

    /// <summary>
    /// Flat output starts at level 1 with "000000" as the parent number; XML output lets the
    /// segment render itself.
    /// </summary>
    protected internal void WriteSegmentTree(IdocSegment segment, bool flat)
    {
      if (flat)
      {
        WriteFlatSegment(segment, "000000", 1);
      }
      else
      {
        WriteXmlSegment(segment);
      }
    }

    /// <summary>
    /// Writes one fixed-layout text line per segment and then recurses into its children. The line
    /// holds the name padded to 30, the MANDT value to 3 and DOCNUM to 16, then the segment number,
    /// the parent number, the level and the trimmed data.
    /// </summary>
    private void WriteFlatSegment(IdocSegment segment, string parentNumber, int level)
    {
      TextBuffer2 line = new TextBuffer2();
      TextBuffer2 segmentNumber = new TextBuffer2();
      TextBuffer2 levelText = new TextBuffer2();
      TextBuffer2 data = new TextBuffer2();
      // The segment's own number comes from SegmentCounter at width 6, and the level is formatted
      // at width 2.
      IdocSegment.AppendPadded(SegmentCounter, 6, segmentNumber);
      IdocSegment.AppendPadded(level, 2, levelText);
      segment.WriteData(data);
      // The definition name is used when AddSignedElementId reports it as non-empty, otherwise the
      // segment type, the same choice FillDataRecords makes for SEGNAM.
      WritePaddedField(AddSignedElementId(segment.GetDefinition()) > 0 ? segment.GetDefinition() : segment.GetSegmentType(), 30, line);
      WritePaddedField(controlRecord.GetKind(), 3, line);
      WritePaddedField(controlRecord.GetVersion(), 16, line);
      line.Append(segmentNumber.GetText());
      line.Append(parentNumber);
      line.Append(levelText.GetText());
      data.Set(EndianConverter.TrimString(data.GetText()));
      line.Append(data.GetText());
      WriteText(line.GetText());
      WriteLineEnding();
      // The counter rises before the children are written, so numbering is depth-first. For
      // example, a root segment written at counter 0 is followed by its first child at counter 1,
      // and that child gets the root's number text as its parent number.
      SegmentCounter++;
      for (int index = 0; index < segment.GetChildCount(); index++)
      {
        WriteFlatSegment((IdocSegment)segment.GetChild(index), segmentNumber.GetText(), level + 1);
      }
    }

    /// <summary>
    /// The segment renders its own XML into a buffer, which then goes out in one WriteText call.
    /// </summary>
    private void WriteXmlSegment(IdocSegment segment)
    {
      TextBuffer2 xml = new TextBuffer2();
      segment.WriteXml(xml);
      WriteText(xml.GetText());
    }

    protected internal void AppendControlRecord(TextBuffer2 output)
    {
      WriteControlRecordFields(controlRecord, output);
    }

    /// <summary>
    /// Appends the control record as fixed-width columns in the same field order as
    /// WriteControlRecord. When no value exceeds its width, the record is exactly 524 characters
    /// long.
    /// </summary>
    public static void WriteControlRecordFields(SettingsBag record, TextBuffer2 output)
    {
      WritePaddedField(record.GetSpan(), 10, output);
      WritePaddedField(record.GetKind(), 3, output);
      WritePaddedField(record.GetVersion(), 16, output);
      WritePaddedField(record.GetName(), 4, output);
      WritePaddedField(record.GetFlag(), 2, output);
      WritePaddedField(record.GetTag(), 1, output);
      WritePaddedField(record.GetUser(), 1, output);
      WritePaddedField(record.GetPath(), 1, output);
      WritePaddedField(record.GetCursor(), 1, output);
      WritePaddedField(record.GetSource(), 30, output);
      WritePaddedField(record.GetFrameworkLabel(), 30, output);
      WritePaddedField(record.GetLabel(), 30, output);
      WritePaddedField(record.GetUrl(), 3, output);
      WritePaddedField(record.GetData(), 3, output);
      WritePaddedField(record.GetRange(), 1, output);
      WritePaddedField(record.GetLink(), 6, output);
      WritePaddedField(record.GetLimit(), 6, output);
      WritePaddedField(record.GetExtra(), 10, output);
      WritePaddedField(record.GetScope(), 2, output);
      WritePaddedField(record.GetValue(), 2, output);
      WritePaddedField(record.GetAlias(), 10, output);
      WritePaddedField(record.GetMark(), 21, output);
      WritePaddedField(record.GetFormat(), 70, output);
      WritePaddedField(record.GetToken(), 10, output);
      WritePaddedField(record.GetFile(), 2, output);
      WritePaddedField(record.GetPort(), 2, output);
      WritePaddedField(record.GetOwner(), 10, output);
      WritePaddedField(record.GetMode(), 21, output);
      WritePaddedField(record.GetGroup(), 70, output);
      WritePaddedField(record.GetBody(), 8, output);
      WritePaddedField(record.GetLookupText(), 6, output);
      WritePaddedField(record.GetKey(), 14, output);
      WritePaddedField(record.GetWire(), 14, output);
      WritePaddedField(record.GetNote(), 14, output);
      WritePaddedField(record.GetTitle(), 70, output);
      WritePaddedField(record.GetUnit(), 20, output);
    }

    /// <summary>
    /// Pads a value with spaces up to width: "AB" at width 5 becomes "AB" followed by three spaces.
    /// A value longer than width is passed to bt(width) instead of being padded.
    /// </summary>
    protected internal static void WritePaddedField(string value, int width, TextBuffer2 output)
    {
      TextBuffer2 field = new TextBuffer2();
      field.Set(value);
      if (field.GetLength() > width)
      {
        field.bt(width);
      }
      else
      {
        int padding = width - field.GetLength();
        while (padding-- > 0)
        {
          field.Append(' ');
        }
      }
      output.Append(field.GetText());
    }

    /// <summary>
    /// Asynchronous send: transaction mode 1 and IDOC_INBOUND_ASYNCHRONOUS. The control record
    /// table and the data table are both filled before GenerateKeyParameters runs.
    /// </summary>
    private void SendAsync()
    {
      base.SetTransactionMode(1);
      SetFieldName("IDOC_INBOUND_ASYNCHRONOUS");
      GetTransactionId();
      for (int table = 0; table < ((RfcConnection)this).GetTableCount(); table++)
      {
        base.SelectTable(table);
        if (CompareOrdinal(GetCurrentTableName(), "IDOC_CONTROL_REC_40") == 0)
        {
          break;
        }
      }
      // After the search loop the last table stays current when no name matched, so the name is
      // checked again; a missing table throws ErrorDataEmpty.
      if (CompareOrdinal(GetCurrentTableName(), "IDOC_CONTROL_REC_40") != 0)
      {
        throw new ConnectionException(ErrorDataEmpty, "Table parameter IDOC_CONTROL_REC_40 not found.");
      }
      FillControlRecord();
      int count = LoadLibraryPath();
      if (count > 0)
      {
        for (int table = 0; table < ((RfcConnection)this).GetTableCount(); table++)
        {
          base.SelectTable(table);
          if (CompareOrdinal(GetCurrentTableName(), "IDOC_DATA_REC_40") == 0)
          {
            break;
          }
        }
        if (CompareOrdinal(GetCurrentTableName(), "IDOC_DATA_REC_40") != 0)
        {
          throw new ConnectionException(ErrorDataEmpty, "Table parameter IDOC_DATA_REC_40 not found.");
        }
        // Each top-level tree is added with parent number 0 and level 1; FillDataRecords numbers
        // the rows across all trees.
        for (int index = 0; index < LoadLibraryPath(); index++)
        {
          FillDataRecords(GetRootSegment(index), 0, 1);
        }
      }
      GenerateKeyParameters();
    }

    /// <summary>
    /// Synchronous send: transaction mode 0 and IDOC_INBOUND_SINGLE with PI_DO_COMMIT set to "X".
    /// The control record and data rows are filled first, then the export parameters are read back.
    /// </summary>
    private void SendSync()
    {
      base.SetTransactionMode(0);
      SetFieldName("IDOC_INBOUND_SINGLE");
      GetTransactionId();
      GetRequestParameter("PI_DO_COMMIT", "X");
      for (int table = 0; table < ((RfcConnection)this).GetTableCount(); table++)
      {
        base.SelectTable(table);
        if (CompareOrdinal(GetCurrentTableName(), "PI_IDOC_CONTROL_REC_40") == 0)
        {
          break;
        }
      }
      if (CompareOrdinal(GetCurrentTableName(), "PI_IDOC_CONTROL_REC_40") != 0)
      {
        throw new ConnectionException(ErrorDataEmpty, "Structure parameter PI_IDOC_CONTROL_REC_40 not found.");
      }
      FillControlRecord();
      int count = LoadLibraryPath();
      if (count > 0)
      {
        for (int table = 0; table < ((RfcConnection)this).GetTableCount(); table++)
        {
          base.SelectTable(table);
          if (CompareOrdinal(GetCurrentTableName(), "PT_IDOC_DATA_RECORDS_40") == 0)
          {
            break;
          }
        }
        if (CompareOrdinal(GetCurrentTableName(), "PT_IDOC_DATA_RECORDS_40") != 0)
        {
          throw new ConnectionException(ErrorDataEmpty, "Table parameter PT_IDOC_DATA_RECORDS_40 not found.");
        }
        for (int index = 0; index < count; index++)
        {
          FillDataRecords(GetRootSegment(index), 0, 1);
        }
      }
      GenerateKeyParameters();
      bool failed = false;
      // PE_IDOC_NUMBER is stored as the control record's document number, the value DOCNUM fields
      // read later.
      for (int index = 0; index < ExportParamList.F(); index++)
      {
        BusMessage param = (BusMessage)ExportParamList.k(index);
        if (CompareOrdinal(param.GetLabel(), "PE_IDOC_NUMBER") == 0)
        {
          controlRecord.SetVersion(param.GetOsMajorVersion());
        }
        else if (CompareOrdinal(param.GetLabel(), "PE_ERROR_PRIOR_TO_APPLICATION") == 0)
        {
          if (CompareOrdinal(param.GetOsMajorVersion(), "X") == 0)
          {
            failed = true;
          }
        }
      }
      // A PE_ERROR_PRIOR_TO_APPLICATION value of "X" is reported through OnResult with
      // ErrorDataEmpty rather than thrown.
      if (failed)
      {
        OnResult(ErrorDataEmpty, "Sync send IDoc failed.");
      }
    }

    /// <summary>
    /// Looks up a schema record by type name with fallbacks. A name for which AddSignedElementId
    /// gives less than 3 returns null at once. Otherwise up to four candidates are tried in order,
    /// and the first match wins; when none matches, found is still null and is returned.
    /// </summary>
    protected internal IdocSegment FindSegmentByName(string name)
    {
      if (AddSignedElementId(name) < 3)
      {
        return null;
      }
      TextBuffer2 candidate = new TextBuffer2();
      TextBuffer2 alternate = new TextBuffer2();
      candidate.Set(name);
      IdocSegment found = FindRecordByName(candidate.GetText());
      if (found != null)
      {
        return found;
      }
      // The second candidate is the name after bt(GetLength() - 3).
      candidate.bt(candidate.GetLength() - 3);
      found = FindRecordByName(candidate.GetText());
      if (found != null)
      {
        return found;
      }
      candidate.Set(name);
      // The third candidate joins two pieces of the name with "1" between them when the name's
      // character at index 1 is '2', and with "2" otherwise.
      bool isSecondVersion = candidate.CharAt(1) == '2';
      candidate.H(0, 1);
      alternate.Set(candidate.GetText());
      alternate.Append(isSecondVersion ? "1" : "2");
      candidate.Set(name);
      candidate.db(2);
      alternate.Append(candidate.GetText());
      candidate.Set(alternate.GetText());
      found = FindRecordByName(candidate.GetText());
      if (found != null)
      {
        return found;
      }
      // The fourth candidate is the third one after H(0, GetLength() - 3).
      candidate.H(0, candidate.GetLength() - 3);
      found = FindRecordByName(candidate.GetText());
      if (found != null)
      {
        return found;
      }
      candidate.H(0, candidate.GetLength() - 1);
      return found;
    }

    /// <summary>
    /// Linear search of Records by exact ordinal type name; the first match is returned, or null.
    /// </summary>
    private IdocSegment FindRecordByName(string name)
    {
      for (int index = 0; index < Records.GetCount(); index++)
      {
        IdocSegment segment = (IdocSegment)Records.GetItem(index);
        if (CompareOrdinal(segment.GetSegmentType(), name) == 0)
        {
          return segment;
        }
      }
      return null;
    }

    /// <summary>
    /// Turns one schema element into a segment record and recurses into nested segments. Simple
    /// child elements become fields, and complex child elements become child segments at level + 1
    /// with this segment's type as parent.
    /// </summary>
    private void ParseSchemaElement(string parentName, XmlParser parser, string elementPath, int level)
    {
      TextBuffer2 path = new TextBuffer2();
      path.Set(elementPath);
      parser.ValidateXPath(path.GetText());
      int pathLength = path.GetLength();
      TextBuffer2 name = new TextBuffer2();
      TextBuffer2 minOccurs = new TextBuffer2();
      TextBuffer2 maxOccurs = new TextBuffer2();
      TextBuffer2 description = new TextBuffer2();
      TextBuffer2 reference = new TextBuffer2();
      for (int attribute = 0; attribute < parser.GetAttributeCount(); attribute++)
      {
        if (CompareOrdinal("name", parser.GetAttributeLocalName(attribute)) == 0)
        {
          name.Set(parser.GetAttributeValue(attribute));
        }
        else if (CompareOrdinal("minOccurs", parser.GetAttributeLocalName(attribute)) == 0)
        {
          minOccurs.Set(parser.GetAttributeValue(attribute));
        }
        else if (CompareOrdinal("maxOccurs", parser.GetAttributeLocalName(attribute)) == 0)
        {
          maxOccurs.Set(parser.GetAttributeValue(attribute));
        }
        else if (CompareOrdinal("ref", parser.GetAttributeLocalName(attribute)) == 0)
        {
          reference.Set(parser.GetAttributeValue(attribute));
        }
      }
      // For a ref attribute, the named element is found and the parser is left on it, so its name
      // and occurrence attributes replace those read above. Attributes the referenced element
      // lacks keep their earlier values.
      if (reference.GetLength() > 0)
      {
        path.Reset();
        BuildSchemaPath(parser, reference.GetText(), path);
        pathLength = path.GetLength();
        if (pathLength == 0)
        {
          throw new ConnectionException(ErrorInvalidXmlSchema, "Invalid xml schema, can't find xml tag reference.");
        }
        for (int attribute = 0; attribute < parser.GetAttributeCount(); attribute++)
        {
          if (CompareOrdinal("name", parser.GetAttributeLocalName(attribute)) == 0)
          {
            name.Set(parser.GetAttributeValue(attribute));
          }
          else if (CompareOrdinal("minOccurs", parser.GetAttributeLocalName(attribute)) == 0)
          {
            minOccurs.Set(parser.GetAttributeValue(attribute));
          }
          else if (CompareOrdinal("maxOccurs", parser.GetAttributeLocalName(attribute)) == 0)
          {
            maxOccurs.Set(parser.GetAttributeValue(attribute));
          }
        }
      }
      if (name.GetLength() == 0)
      {
        return;
      }
      // The control record element yields no segment; only its IDOCTYP and CIMTYP values are read.
      if (name.dn("EDI_DC40"))
      {
        ReadControlRecordSchema(parser, path.GetText());
        return;
      }
      path.Append("/annotation/documentation");
      if (parser.ExistsNode(path.GetText()))
      {
        parser.ValidateXPath(path.GetText());
        description.Set(parser.GetNodeTextCache());
      }
      // The path is brought back to the element itself before the sequence path is appended.
      path.bt(pathLength);
      IdocSegment segment = new IdocSegment();
      segment.SetSegmentType(name.GetText());
      // Records are numbered 1, 2, 3 by their position in Records. A segment is added before its
      // children are parsed, so nested segments get higher numbers.
      segment.SetNumber(Records.GetCount() + 1);
      segment.SetMaxOccurs(maxOccurs.iy());
      segment.SetMinOccurs(minOccurs.iy());
      segment.SetParentName(parentName);
      segment.SetDescription(description.GetText());
      segment.SetLevel(level);
      SessionHandler.CollectState<ArrayList, object>(Records, segment, 498, 407);
      path.Append("/complexType/sequence");
      parser.ValidateXPath(path.GetText());
      int recordIndex = Records.GetCount() - 1;
      int childCount = parser.GetNodeIndex();
      TextBuffer2 childPath = new TextBuffer2();
      int offset = 0;
      // A referenced child is resolved first, so its annotations, type and length are read from
      // the referenced element.
      for (int child = 0; child < childCount; child++)
      {
        childPath.Set(path.GetText());
        childPath.Append("/[");
        childPath.v(child + 1);
        childPath.Append("]");
        parser.ValidateXPath(childPath.GetText());
        string childReference = parser.GetAttributeValueByName("ref");
        if (AddSignedElementId(childReference) > 0)
        {
          childPath.Reset();
          BuildSchemaPath(parser, childReference, childPath);
          if (childPath.GetLength() == 0)
          {
            throw new ConnectionException(ErrorInvalidXmlSchema, "Invalid xml schema, can't find xml tag reference.");
          }
          parser.ValidateXPath(childPath.GetText());
        }
        if (IsSimpleElement(parser))
        {
          TextBuffer2 fieldName = new TextBuffer2();
          TextBuffer2 fieldDescription = new TextBuffer2();
          TextBuffer2 fieldLength = new TextBuffer2();
          TextBuffer2 fieldType = new TextBuffer2();
          int childPathLength = childPath.GetLength();
          for (int attribute = 0; attribute < parser.GetAttributeCount(); attribute++)
          {
            if (CompareOrdinal("name", parser.GetAttributeLocalName(attribute)) == 0)
            {
              fieldName.Set(parser.GetAttributeValue(attribute));
            }
            else if (CompareOrdinal("type", parser.GetAttributeLocalName(attribute)) == 0)
            {
              fieldType.Set(parser.GetAttributeValue(attribute));
            }
          }
          childPath.Append("/annotation/documentation");
          if (parser.ExistsNode(childPath.GetText()))
          {
            parser.ValidateXPath(childPath.GetText());
            fieldDescription.Set(parser.GetNodeTextCache());
          }
          childPath.bt(childPathLength);
          childPath.Append("/simpleType/restriction");
          if (parser.ExistsNode(childPath.GetText()))
          {
            parser.ValidateXPath(childPath.GetText());
            for (int attribute = 0; attribute < parser.GetAttributeCount(); attribute++)
            {
              if (CompareOrdinal("base", parser.GetAttributeLocalName(attribute)) == 0)
              {
                fieldType.Set(parser.GetAttributeValue(attribute));
                break;
              }
            }
          }
          childPath.bt(childPathLength);
          childPath.Append("/simpleType/restriction/maxLength");
          if (parser.ExistsNode(childPath.GetText()))
          {
            parser.ValidateXPath(childPath.GetText());
            for (int attribute = 0; attribute < parser.GetAttributeCount(); attribute++)
            {
              if (CompareOrdinal("value", parser.GetAttributeLocalName(attribute)) == 0)
              {
                fieldLength.Set(parser.GetAttributeValue(attribute));
                break;
              }
            }
          }
          // Fields are packed one after another. For example, lengths 10 and 3 give offsets 0 and
          // 10, and the segment length becomes 13.
          segment.AddField(fieldName.GetText(), fieldDescription.GetText(), fieldType.GetText(), fieldLength.iy(), offset);
          offset += fieldLength.iy();
          segment.SetLength(offset);
          Records.InsertBefore(segment, recordIndex);
        }
        else
        {
          ParseSchemaElement(segment.GetSegmentType(), parser, childPath.GetText(), level + 1);
        }
      }
    }

    /// <summary>
    /// An element counts as simple when it has a type attribute. Otherwise its child nodes are
    /// scanned in order: the first simpleType means true and the first complexType means false.
    /// With neither, the result is false.
    /// </summary>
    private bool IsSimpleElement(XmlParser parser)
    {
      if (AddSignedElementId(parser.GetAttributeValueByName("type")) > 0)
      {
        return true;
      }
      for (int index = 0; index < parser.GetNodeIndex(); index++)
      {
        string nodeName = (string)parser.GetNodeAt(index).GetValueText();
        if (CompareStrings(nodeName, "simpleType") == 0)
        {
          return true;
        }
        if (CompareStrings(nodeName, "complexType") == 0)
        {
          return false;
        }
      }
      return false;
    }

    /// <summary>
    /// Reads the children of EDI_DC40's sequence. Children for which nodeName.bd("element") is
    /// false are skipped, and a ref that cannot be found throws ErrorInvalidXmlSchema.
    /// </summary>
    private void ReadControlRecordSchema(XmlParser parser, string elementPath)
    {
      TextBuffer2 path = new TextBuffer2();
      path.Set(elementPath);
      path.Append("/complexType/sequence");
      parser.ValidateXPath(path.GetText());
      int baseLength = path.GetLength();
      int childCount = parser.GetNodeIndex();
      for (int child = 0; child < childCount; child++)
      {
        path.bt(baseLength);
        path.Append("/[");
        path.v(child + 1);
        path.Append("]");
        parser.ValidateXPath(path.GetText());
        TextBuffer2 nodeName = new TextBuffer2();
        nodeName.Set(parser.GetNodeLocalName());
        if (!nodeName.bd("element"))
        {
          continue;
        }
        bool isIdocType = false;
        bool isExtensionType = false;
        string reference = parser.GetAttributeValueByName("ref");
        if (AddSignedElementId(reference) > 0)
        {
          TextBuffer2 referencePath = new TextBuffer2();
          BuildSchemaPath(parser, reference, referencePath);
          if (referencePath.GetLength() == 0)
          {
            throw new ConnectionException(ErrorInvalidXmlSchema, "Invalid xml schema, can't find xml tag reference.");
          }
        }
        // After a ref is resolved the parser sits on the referenced element, so the attributes
        // below are read from there.
        for (int attribute = 0; attribute < parser.GetAttributeCount(); attribute++)
        {
          if (CompareOrdinal(parser.GetAttributeLocalName(attribute), "name") == 0)
          {
            if (CompareOrdinal(parser.GetAttributeValue(attribute), "IDOCTYP") == 0)
            {
              isIdocType = true;
              break;
            }
            if (CompareOrdinal(parser.GetAttributeValue(attribute), "CIMTYP") == 0)
            {
              isExtensionType = true;
              break;
            }
          }
        }
        // The fixed value of IDOCTYP becomes the control record's IDoc type, as ImportIdocSchema
        // sets it; the fixed value of CIMTYP goes in through SetHost.
        if (isIdocType)
        {
          for (int attribute = 0; attribute < parser.GetAttributeCount(); attribute++)
          {
            if (CompareOrdinal(parser.GetAttributeLocalName(attribute), "fixed") == 0)
            {
              controlRecord.SetSource(parser.GetAttributeValue(attribute));
              break;
            }
          }
        }
        if (isExtensionType)
        {
          for (int attribute = 0; attribute < parser.GetAttributeCount(); attribute++)
          {
            if (CompareOrdinal(parser.GetAttributeLocalName(attribute), "fixed") == 0)
            {
              controlRecord.SetHost(parser.GetAttributeValue(attribute));
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds one data table row for segment and then, recursively, for its children. Top-level calls
    /// pass parent 0 and level 1.
    /// </summary>
    private void FillDataRecords(IdocSegment segment, int parentNumber, int level)
    {
      TextBuffer2 data = new TextBuffer2();
      // The new row goes after the existing rows. With 3 rows present, row is 3, SetFieldOffset
      // gets 4, and SEGNUM is built from 4.
      int row = GetRowCount();
      SetFieldOffset(row + 1);
      SelectRow(row);
      segment.WriteData(data);
      data.Set(EndianConverter.TrimString(data.GetText()));
      // Columns are matched by name, so the table's column order does not matter, and columns with
      // other names are left unset.
      for (int column = 0; column < GetColumnInfos().F(); column++)
      {
        TextBuffer2 columnName = new TextBuffer2();
        DbColumn info = (DbColumn)GetColumnInfos().k(column);
        columnName.Set(info.GetName());
        if (columnName.dn("SEGNAM"))
        {
          SetColumnValue(column, AddSignedElementId(segment.GetDefinition()) > 0 ? segment.GetDefinition() : segment.GetSegmentType());
        }
        else if (columnName.dn("MANDT"))
        {
          SetColumnValue(column, controlRecord.GetKind());
        }
        else if (columnName.dn("DOCNUM"))
        {
          SetColumnValue(column, controlRecord.GetVersion());
        }
        else if (columnName.dn("SEGNUM"))
        {
          TextBuffer2 number = new TextBuffer2();
          number.v(row + 1);
          SetColumnValue(column, number.GetText());
        }
        else if (columnName.dn("PSGNUM"))
        {
          TextBuffer2 parent = new TextBuffer2();
          parent.v(parentNumber);
          SetColumnValue(column, parent.GetText());
        }
        else if (columnName.dn("HLEVEL"))
        {
          TextBuffer2 levelText = new TextBuffer2();
          levelText.v(level);
          SetColumnValue(column, levelText.GetText());
        }
        else if (columnName.dn("SDATA"))
        {
          SetColumnValue(column, data.GetText());
        }
      }
      // Each child gets this row's SEGNUM value as its PSGNUM and level + 1, so the rows come out
      // in depth-first order.
      for (int index = 0; index < segment.GetChildCount(); index++)
      {
        FillDataRecords((IdocSegment)segment.GetChild(index), row + 1, level + 1);
      }
    }

    /// <summary>
    /// Fills the single row of the control record table. Columns are matched by name to the same
    /// getters that WriteControlRecord uses for its elements.
    /// </summary>
    private void FillControlRecord()
    {
      SetFieldOffset(1);
      SelectRow(0);
      for (int column = 0; column < GetColumnInfos().F(); column++)
      {
        TextBuffer2 columnName = new TextBuffer2();
        DbColumn info = (DbColumn)GetColumnInfos().k(column);
        columnName.Set(info.GetName());
        if (columnName.dn("TABNAM"))
        {
          SetColumnValue(column, controlRecord.GetSpan());
        }
        else if (columnName.dn("MANDT"))
        {
          SetColumnValue(column, controlRecord.GetKind());
        }
        else if (columnName.dn("DOCNUM"))
        {
          SetColumnValue(column, controlRecord.GetVersion());
        }
        else if (columnName.dn("DOCREL"))
        {
          SetColumnValue(column, controlRecord.GetName());
        }
        else if (columnName.dn("STATUS"))
        {
          SetColumnValue(column, controlRecord.GetFlag());
        }
        else if (columnName.dn("DIRECT"))
        {
          SetColumnValue(column, controlRecord.GetTag());
        }
        else if (columnName.dn("OUTMOD"))
        {
          SetColumnValue(column, controlRecord.GetUser());
        }
        else if (columnName.dn(""))
        {
          SetColumnValue(column, controlRecord.GetPath());
        }
        else if (columnName.dn("TEST"))
        {
          SetColumnValue(column, controlRecord.GetCursor());
        }
        else if (columnName.dn("IDOCTYP"))
        {
          SetColumnValue(column, controlRecord.GetSource());
        }
        else if (columnName.dn("CIMTYP"))
        {
          SetColumnValue(column, controlRecord.GetFrameworkLabel());
        }
        else if (columnName.dn("MESTYP"))
        {
          SetColumnValue(column, controlRecord.GetLabel());
        }
        else if (columnName.dn("MESCOD"))
        {
          SetColumnValue(column, controlRecord.GetUrl());
        }
        else if (columnName.dn("MESFCT"))
        {
          SetColumnValue(column, controlRecord.GetData());
        }
        else if (columnName.dn("STD"))
        {
          SetColumnValue(column, controlRecord.GetRange());
        }
        else if (columnName.dn(""))
        {
          SetColumnValue(column, controlRecord.GetLink());
        }
        else if (columnName.dn("STDMES"))
        {
          SetColumnValue(column, controlRecord.GetLimit());
        }
        else if (columnName.dn("SNDPOR"))
        {
          SetColumnValue(column, controlRecord.GetExtra());
        }
        else if (columnName.dn(""))
        {
          SetColumnValue(column, controlRecord.GetScope());
        }
        else if (columnName.dn(""))
        {
          SetColumnValue(column, controlRecord.GetValue());
        }
        else if (columnName.dn(""))
        {
          SetColumnValue(column, controlRecord.GetAlias());
        }
        else if (columnName.dn("SNDSAD"))
        {
          SetColumnValue(column, controlRecord.GetMark());
        }
        else if (columnName.dn("SNDLAD"))
        {
          SetColumnValue(column, controlRecord.GetFormat());
        }
        else if (columnName.dn("RCVPOR"))
        {
          SetColumnValue(column, controlRecord.GetToken());
        }
        else if (columnName.dn(""))
        {
          SetColumnValue(column, controlRecord.GetFile());
        }
        else if (columnName.dn(""))
        {
          SetColumnValue(column, controlRecord.GetPort());
        }
        else if (columnName.dn(""))
        {
          SetColumnValue(column, controlRecord.GetOwner());
        }
        else if (columnName.dn("RCVSAD"))
        {
          SetColumnValue(column, controlRecord.GetMode());
        }
        else if (columnName.dn("RCVLAD"))
        {
          SetColumnValue(column, controlRecord.GetGroup());
        }
        else if (columnName.dn("CREDAT"))
        {
          SetColumnValue(column, controlRecord.GetBody());
        }
        else if (columnName.dn("CRETIM"))
        {
          SetColumnValue(column, controlRecord.GetLookupText());
        }
        else if (columnName.dn("REFINT"))
        {
          SetColumnValue(column, controlRecord.GetKey());
        }
        else if (columnName.dn("REFGRP"))
        {
          SetColumnValue(column, controlRecord.GetWire());
        }
        else if (columnName.dn("REFMES"))
        {
          SetColumnValue(column, controlRecord.GetNote());
        }
        else if (columnName.dn("ARCKEY"))
        {
          SetColumnValue(column, controlRecord.GetTitle());
        }
        else if (columnName.dn("SERIAL"))
        {
          SetColumnValue(column, controlRecord.GetUnit());
        }
      }
    }

    /// <summary>
    /// Writes value as text into the column info at that index of GetColumnInfos.
    /// </summary>
    private void SetColumnValue(int column, string value)
    {
      DbColumn info = (DbColumn)GetColumnInfos().k(column);
      info.SetDataFromString(value);
    }

    /// <summary>
    /// Handles two properties itself and passes every other to the base class. "Encoding" reads or
    /// sets EncodingBuilder. "SegmentType" returns the selected record's definition on a read and
    /// ignores a set. Both return "" after a set.
    /// </summary>
    protected internal override string ApplyConfigProperty(OptionSet option)
    {
      if (option.Is("Encoding"))
      {
        if (option.IsValueRequest())
        {
          return EncodingBuilder.GetText();
        }
        EncodingBuilder.Set(option.AsString());
      }
      else if (option.Is("SegmentType"))
      {
        if (option.IsValueRequest())
        {
          return GetCurrentValue();
        }
      }
      else
      {
        return base.ApplyConfigProperty(option);
      }
      return "";
    }
  }
}
