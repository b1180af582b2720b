/*
 * Holds the schema settings of an EDI session and the parser that matches its mode. SetMode stores
 * a mode code in the shared state and installs an X12Processor, EdifactInterchangeHandler,
 * EdiXmlConverter or StxHandler; SetPrintEnabled, GetHandler, FindLoop and the delimiter copies
 * then act on whichever parser is installed. Loop identifier, root element, version, type and
 * dictionary texts arrive through ApplyConfigProperty and are handed to the shared SchemaRuleSet
 * when SaveSchema or SaveDocument loads a schema. PrintSchemas walks the loaded results and writes
 * an indented tree of segments with their occurrence bounds.
 */
namespace QuadeRix
{
  using System.Windows.Forms;
  using MelmeTro;
  using System.Collections;

  internal class SchemaDefinition : ExpectSession
  {
    #region Private Fields

    /// <summary>
    /// Mode number passed to state.rules.Load and LoadStream; read and written through GetCount and
    /// SetCount.
    /// </summary>
    private int loopType;

    /// <summary>
    /// Loop identifier text, "Loop" after Init, changed through the XsdLoopIdentifier property.
    /// </summary>
    private TextBuffer2 loop;

    private TextBuffer2 sXmlFile;

    /// <summary>
    /// Flag given to each new X12Processor or EdiXmlConverter and forwarded by SetPrintEnabled;
    /// exposed as ISA11IsRepetitionSeparator and true after Init.
    /// </summary>
    private bool generateSegParUniqueNames;

    /// <summary>
    /// Returned by IsInitialized, exposed as JsonUseId and passed to state.rules.Load by
    /// SaveSchema; true after Init.
    /// </summary>
    private bool printErrorFields;

    /// <summary>
    /// Shared state: code is the mode, parser the active parser, rules the schema rule set, buffer
    /// the SchemaType text and flag the UseXMLComments value.
    /// </summary>
    private SolviTiaion2.ConnectionState2 state;
    #endregion	// Fields

    #region Internal Fields

    internal int rootCount;
    internal PathNode rootElement;
    internal TextBuffer2 schemaVersion;
    internal TextBuffer2 schemaType;
    internal TextBuffer2 useXmlComments;
    internal EdiDelimiters handler;
    internal TextBuffer2 jsonUseId;
    internal TextBuffer2 printSchemas;
    internal TextBuffer2 comments;
    internal bool useIdFlag;
    internal int depth;
    internal int position;
    internal EdiDocumentParser reader;
    internal EdiWriter token;
    internal StringList cursor;
    internal TextBuffer2 options;
    internal IConnectionEvents context;
    internal int lineNumber;
    internal int columnNumber;
    internal int errorCount;
    internal int startIndex;
    internal int endIndex;
    #endregion

    #region Constructors and Destructor

    /// <summary>
    /// Every buffer and the rule set are created before Init, because Init calls Reset and Set on
    /// them and would throw NullReferenceException on null fields.
    /// </summary>
    public SchemaDefinition(object aggregator)
      : base(aggregator)
    {
      state = new SolviTiaion2.ConnectionState2();

      loop = new TextBuffer2();
      base.q = new TextBuffer2();
      base.D = new TextBuffer2();
      state.buffer = new TextBuffer2();
      sXmlFile = new TextBuffer2();
      state.rules = new SchemaRuleSet();
      state.parser = new X12Processor();

      Init();
    }

    #endregion	// Constructors and Destructor

    private void Init()
    {
      // Init installs another X12Processor built without arguments, so a new instance starts in
      // mode 0 with that parser.
      state.parser = new X12Processor();
      state.code = 0;
      loopType = 0;
      loop.Set("Loop");
      base.q.Reset();
      base.D.Reset();
      state.buffer.Reset();
      sXmlFile.Reset();
      generateSegParUniqueNames = true;
      state.flag = false;
      printErrorFields = true;
    }

    public string GetCurrentValue()
    {
      object ret = state.parser.GetBufferText();
      return ret as string;
    }

    public int GetKind()
    {
      int rc = state.code;
      return (rc);
    }

    /// <summary>
    /// A code outside 0 to 3 is stored but leaves the current parser in place.
    /// </summary>
    public virtual void SetMode(int mode)
    {
      state.code = mode;
      switch (state.code)
      {
        case 0:
          // The new parser takes the current generateSegParUniqueNames value, so a SetPrintEnabled
          // call made before SetMode still reaches it.
          state.parser = new X12Processor(generateSegParUniqueNames);
          break;
        case 1:
          state.parser = new EdifactInterchangeHandler();
          break;
        case 2:
          state.parser = new EdiXmlConverter(generateSegParUniqueNames);
          break;
        case 3:
          state.parser = new StxHandler();
          break;
      }
    }

    public int GetCount()
    {
      return (loopType);
    }

    public void SetCount(int value)
    {
      loopType = value;
    }

    public bool GetPrintEnabled()
    {
      return (generateSegParUniqueNames);
    }

    public void SetPrintEnabled(bool value)
    {
      // The field is stored even in modes 1 and 3, where there is no parser to forward it to.
      generateSegParUniqueNames = value;
      // Only modes 0 and 2 have parsers that take the flag; the casts rely on state.code matching the
      // parser installed by SetMode.
      switch (state.code)
      {
        case 0:
          X12Processor processor = (X12Processor)state.parser;
          processor.SetStrictMode(value);
          break;
        case 2:
          EdiXmlConverter converter = (EdiXmlConverter)state.parser;
          converter.SetEnabled(value);
          break;
      }
    }

    public bool GetFlag()
    {
      return (state.flag);
    }

    public void SetFlag(bool value)
    {
      state.flag = value;
    }

    public bool IsInitialized()
    {
      return (printErrorFields);
    }

    public void SetInitialized(bool value)
    {
      printErrorFields = value;
    }

    public SchemaRuleSet GetAttachments()
    {
      // Returns the shared rule set itself, so changes made through the result affect this
      // session.
      return (SchemaRuleSet)(EdiNodeBase)state.rules;
    }

    public void SetOptions(SchemaRuleSet aggregation)
    {
      // Copies into the existing rule set rather than replacing it, so the object returned by
      // GetAttachments stays the same.
      state.rules.CopyFrom(aggregation);
    }

    protected internal void AddSegment(EdiDelimiters errorHandler)
    {
      // Copies the active parser's delimiters into errorHandler; InsertSegment copies the other
      // way.
      state.parser.CopyDelimitersTo(errorHandler);
    }

    protected internal void InsertSegment(EdiDelimiters errorHandler)
    {
      state.parser.CopyDelimitersFrom(errorHandler);
    }

    protected internal EdiParserBase GetHandler()
    {
      return (EdiParserBase)(EdiNodeBase)state.parser;
    }

    public virtual void SaveSchema(string file)
    {
      // All five texts are appended before Load so the load sees the current settings; the
      // JsonUseId flag goes in as the last argument.
      state.rules.AppendText(loop.GetText());
      state.rules.AppendPrefix(base.q.GetText());
      state.rules.AppendSuffix(base.D.GetText());
      state.rules.AppendSeparator(state.buffer.GetText());
      state.rules.AppendFooter(sXmlFile.GetText());
      state.rules.Load(file, loopType, IsInitialized());
    }

    public void SetAttribute(string typeName, string file)
    {
      // The builder gets the loop and root element texts before the type is looked up by name; if
      // the type is not an EdiWriter2, the as cast gives null and the call on it throws.
      XsdClassBuilder theGen = new XsdClassBuilder();
      theGen.SetLoopValue(loop.GetText());
      theGen.SetRawValue(base.q.GetText());
      object complexType = theGen.BuildComplexTypeByName(typeName);
      SessionBase session = (complexType as EdiWriter2).j();
      ((XmlParser)session).ReadDocumentTree(file);
    }

    public virtual void SaveDocument(StreamWrapper segment)
    {
      // Unlike SaveSchema, only the loop and root element texts are appended and no JsonUseId flag
      // is passed.
      state.rules.AppendText(loop.GetText());
      state.rules.AppendPrefix(base.q.GetText());
      state.rules.LoadStream(segment, loopType);
    }

    /// <summary>
    /// Each named property is read when value.IsValueRequest() is true and written otherwise; unknown names go
    /// to the base class. A write returns an empty string.
    /// </summary>
    protected internal override string ApplyConfigProperty(OptionSet value)
    {
      if (value.Is("XsdLoopIdentifier"))
      {
        if (value.IsValueRequest())
          return (loop.GetText());
        loop.Set(value.AsString());
      }
      else if (value.Is("XsdRootElement"))
      {
        if (value.IsValueRequest())
          return (base.q.GetText());
        base.q.Set(value.AsString());
      }
      else if (value.Is("ISA11IsRepetitionSeparator"))
      {
        // A bool joined with "" gives "True" or "False".
        if (value.IsValueRequest())
          return GetPrintEnabled() + "";
        SetPrintEnabled(value.AsBool());
      }
      else if (value.Is("printSchemas") && value.IsValueRequest())
      {
        TextBuffer2 schemas = new TextBuffer2();
        this.PrintSchemas(schemas);
        return schemas.GetText();
      }
      else if (value.Is("SchemaVersion"))
      {
        if (value.IsValueRequest())
          return (base.D.GetText());
        base.D.Set(value.AsString());
      }
      else if (value.Is("SchemaType"))
      {
        if (value.IsValueRequest())
          return (state.buffer.GetText());
        state.buffer.Set(value.AsString());
      }
      else if (value.Is("SchemaDictionaryFile"))
      {
        if (value.IsValueRequest())
          return (sXmlFile.GetText());
        sXmlFile.Set(value.AsString());
      }
      else if (value.Is("UseXMLComments"))
      {
        if (value.IsValueRequest())
          return "" + GetFlag();
        SetFlag(value.AsBool());
      }
      else if (value.Is("JsonUseId"))
      {
        if (value.IsValueRequest())
          return "" + IsInitialized();
        SetInitialized(value.AsBool());
      }
      else
      {
        return (base.ApplyConfigProperty(value));
      }

      return ("");
    }

    /// <summary>
    /// For each EdiWriter2 in the rule set results, writes a dashed divider and its name, then
    /// prints its ValidationSegment children indented two spaces; results of other types are
    /// skipped.
    /// </summary>
    private void PrintSchemas(TextBuffer2 theOtherFile)
    {
      ArrayList theAggregation;
      int i;
      int j;
      theAggregation = state.rules.GetResults();

      // The result list is cast to ElementList wherever it is used, so GetResults must return one.
      for (i = 0; i < ((ElementList)theAggregation).GetCount(); i++)
      {
        object errorLoop = ((ElementList)theAggregation).GetItem(i);

        if (errorLoop is EdiWriter2)
        {
          EdiWriter2 seg;
          int k = 0;
          theOtherFile.Append("\r\n------------------------------------------\r\n");
          seg = (EdiWriter2)errorLoop;
          theOtherFile.Append(seg.GetName());
          theOtherFile.Append(SessionBase.NewLine);
          k += 2;

          for (j = 0; j < seg.GetChildCount(); j++)
          {
            object error = seg.GetChild(j);
            if (error is ValidationSegment)
              printError(k, (ValidationSegment)error, theOtherFile);
          }
        }
      }
    }

    /// <summary>
    /// Writes one line of indentation, name and either "[NOT USED]" or the minimum and maximum
    /// occurrences in brackets, then recurses two spaces deeper: children of a top segment sit at 2
    /// spaces, theirs at 4, the next level at 6.
    /// </summary>
    private void printError(int numberSpaces, ValidationSegment idAndStatus, TextBuffer2 theFile)
    {
      int i;

      for (i = 0; i < numberSpaces; i++)
      {
        theFile.Append(" ");
      }

      theFile.Append(idAndStatus.GetName());

      if (idAndStatus.IsUnused())
      {
        theFile.Append("[NOT USED]");
      }
      else
      {
        theFile.Append("[");
        theFile.v(idAndStatus.GetMinOccurs());
        theFile.Append(",");
        theFile.v(idAndStatus.GetMaxOccurs());
        theFile.Append("]");
      }

      theFile.Append(SessionBase.NewLine);

      numberSpaces += 2;
      for (i = 0; i < idAndStatus.GetChildCount(); i++)
      {
        object subError;
        subError = idAndStatus.GetChild(i);
        if (subError is ValidationSegment)
          printError(numberSpaces, (ValidationSegment)subError, theFile);
      }
    }

    internal EdiWriter2 FindLoop(string theLoop)
    {
      ValidationSegment idAndStatus;
      // The lookup goes through the active parser, so the result depends on the current mode; a
      // result that is not an EdiWriter2 comes back as null.
      idAndStatus = state.rules.FindResult(GetHandler(), theLoop);

      return ((EdiWriter2)(idAndStatus as EdiWriter2));
    }

    internal char GetSeparator(OptionSet vData)
    {
      // Passing false means an empty value throws as well.
      char rc = this.ParseSeparator(vData, false);
      return (rc);
    }

    /// <summary>
    /// Accepts exactly one character, so "*" gives '*'; with checkEmpty an empty string gives '\0';
    /// anything else, such as "**", throws ConnectionException naming the property.
    /// </summary>
    internal char ParseSeparator(OptionSet vData, bool checkEmpty)
    {
      string s;
      char c;
      s = vData.AsString();
      if (s.Length == 1)
      {
        c = s[0];
      }
      else if (checkEmpty && s.Length == 0)
      {
        c = '\0';
      }
      else
      {
        throw new ConnectionException(0, "Invalid value for property: " + vData.NameText());
      }

      return (c);
    }

    internal static int CompareStrings<T0, T1>(T0 first, T1 second, bool ignoreCase, int key1, int key2)
      where T0 : class
      where T1 : class
    {
      // Both arguments are cast to string, so they must be strings or null, or the cast throws
      // InvalidCastException.
      return (string.Compare((string)(object)first, (string)(object)second, ignoreCase));
    }
  }
}
