/*
 * Parses XML or loosely formed HTML one character at a time: AppendCharacter records each
 * character and hands it to ProcessChar, a state machine whose current state lives in ReadOffset.
 * Text gathers in state.Destination, while names, attribute values and markup bodies gather in
 * tokenBuffer, and each finished piece goes as an event to the optional state.Session handler.
 * With BuildDOM on, StartElement and EndElement also build an XmlTreeNode tree, which SelectNode
 * and TrySelectNode later walk by slash-separated paths. Initialize must allocate the buffers
 * before ResetState works on them, and CheckEndState checks the state at the end of input.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
namespace SyleNia
{
internal sealed class XmlTextParser : SessionBase
{

/// <summary>
///The buffer size (10K) for reading input text.
///</summary>
public const int BufferSize = 10000;
/// <summary>
/// Used as the error code when an end tag's name differs from the innermost open element while
/// balance checking (IsClosed) is on.
/// </summary>
public const int StateTagOpenName = 201;
/// <summary>
///Invalid element index.
///</summary>
public const int StateTagCloseName = 202;
/// <summary>
/// Used as the error code for an attribute prefix that no namespace declaration in scope binds.
/// </summary>
public const int StateMarkupDecl = 203;
/// <summary>
/// Used as the error code for characters after "--" in a comment other than '&gt;', and for
/// malformed tags when IsClosed is on.
/// </summary>
public const int StateCommentBody = 204;
/// <summary>
///Invalid end state for parser.
///</summary>
public const int StateCdataBody = 205;
/// <summary>
/// Used as the error code by CheckEndState when elements are still open at the end of input.
/// </summary>
public const int StateProcessingInstruction = 206;
/// <summary>
///Invalid XPath.
///</summary>
public const int StateAttributeName = 207;
public const int StateAttributeValue = 208;
public const int StateEntityRef = 209;
/// <summary>
///Markup tree not available. (Set BuildDOM property to true.)
///</summary>
public const int StateDoctype = 210;
public const int MaxNameLength = 107;
public const int ErrorCodeBase = 10201;

/// <summary>
/// Scanner states kept in ReadOffset. ProcessChar switches on them, and only ScanText and
/// ScanAfterTag count as valid end states in CheckEndState.
/// </summary>
private const int ScanText = 0;
private const int ScanTagName = 1;
private const int ScanTagOpen = 2;
private const int ScanInTag = 3;
private const int ScanAttrName = 4;
private const int ScanAfterAttrName = 5;
private const int ScanAfterEquals = 6;
private const int ScanUnquotedValue = 7;
private const int ScanAfterTag = 8;
/// <summary>
/// Inside a quoted attribute value, where '&gt;' and whitespace are ordinary characters.
/// </summary>
private const int ScanSingleQuoted = 11;
private const int ScanDoubleQuoted = 12;
private const int ScanEndTagName = 13;
private const int ScanAfterEndTagName = 29;
/// <summary>
/// Entity-reference states. Each one remembers which text or value context to go back to once the
/// entity name ends.
/// </summary>
private const int ScanTextEntity = 14;
private const int ScanUnquotedEntity = 15;
private const int ScanSingleQuotedEntity = 16;
private const int ScanDoubleQuotedEntity = 17;
private const int ScanEndTagClose = 18;
/// <summary>
/// Comment states: ScanCommentDash follows "&lt;!-", ScanComment is the body, ScanCommentHyphen
/// follows one '-' in the body, and ScanCommentEnd follows "--".
/// </summary>
private const int ScanCommentDash = 19;
private const int ScanComment = 20;
private const int ScanCommentHyphen = 30;
private const int ScanCommentEnd = 31;
private const int ScanPi = 21;
/// <summary>
/// ScanBang follows "&lt;!". ScanDeclaration collects a declaration body, ScanBracket a
/// marked-section keyword after "&lt;![", and ScanCdata the section body.
/// </summary>
private const int ScanBang = 22;
private const int ScanDeclaration = 23;
private const int ScanCdata = 24;
private const int ScanBracket = 25;
/// <summary>
/// Quoted parts and the bracketed subset of a declaration, inside which '&gt;' does not end the
/// declaration.
/// </summary>
private const int ScanDeclSingleQuote = 26;
private const int ScanDeclDoubleQuote = 27;
private const int ScanDeclSubset = 28;

/// <summary>
/// Bit flags kept in WriteCount. The constructor sets both of them, so by default unknown prefixes
/// are reported instead of thrown.
/// </summary>
private const int FlagIgnoreAttributePrefixes = 1;
private const int FlagIgnoreElementPrefixes = 2;

/// <summary>
/// Modes for FlushBuffer, which decide how the pending text in state.Destination is sent to the
/// handler.
/// </summary>
private const int FlushAsText = 0;
private const int FlushAsWhitespace = 1;
private const int FlushTrimmed = 2;
private const int FlushKeepTrailing = 3;

/// <summary>
/// Passed as the bool argument of StartElement, EndElement and the start and end events to mark a
/// "/&gt;" element.
/// </summary>
private static bool SelfClosing;
private static bool NotSelfClosing;
/// <summary>
/// Pseudo-attribute pattern for processing instructions such as &lt;?xml version="1.0"?&gt;. It is
/// built in the static constructor.
/// </summary>
private static AttributePattern pseudoAttributePattern;

    /// <summary>
    /// The previous two characters processed. ProcessChar checks them to detect "?&gt;", "]]&gt;",
    /// "--", "/&gt;" and "&lt;/".
    /// </summary>
    private char lastChar;
    private char previousChar;
    /// <summary>
    /// Holds the current element name, attribute name or value, comment body or declaration. Each
    /// handler routine reads it and then calls g(0) on it.
    /// </summary>
    private StringBuilderWrapper tokenBuffer;
    /// <summary>
    /// Non-null only while capturing. AppendCharacter appends every raw input character to it, and
    /// GetCapturedText hands the text out.
    /// </summary>
    private StringBuilderWrapper rawBuffer;
    /// <summary>
    /// When non-null, it receives a copy of every input character. GetOuterXml and GetInnerXml take
    /// ranges from it using offsets stored in tree nodes.
    /// </summary>
    protected internal StringBuilderWrapper cacheBuffer;
    /// <summary>
    /// Stack of qualified names of open elements. It is kept only while IsClosed is on, and
    /// EndElement checks it to detect unbalanced tags.
    /// </summary>
    protected internal ObjectList openElements;
    /// <summary>
    /// One slot per open element scope. A slot is null until AddScopeNamespace stores a list of
    /// that element's namespace declarations.
    /// </summary>
    protected internal ObjectList elementStack;
    protected internal ObjectList namespaceList;
    /// <summary>
    /// Cache of resolved names. It is keyed by the qualified name alone and also by "qualified
    /// name:namespace uri" (see RegisterElement).
    /// </summary>
    protected internal ExtendedHashtable namespaceMap;
    private String currentXPath;
    private bool resolveXPathOnSet;
    /// <summary>
    /// Attributes collected for the element being parsed. After TrySelectNode it refers to the
    /// selected node's Attributes instead.
    /// </summary>
    protected internal ObjectList nodeList;
    /// <summary>
    /// While parsing, the innermost open tree node. EndElement moves it to the node's owner, so
    /// after the outermost element closes it holds that element.
    /// </summary>
    protected internal XmlTreeNode rootNode;
    /// <summary>
    /// Node chosen by TrySelectNode. Many getters return "" or 0 while it is null.
    /// </summary>
    protected internal XmlTreeNode currentNode;
    /// <summary>
    /// Characters that IsWhitespaceChar also treats as whitespace. SetEntityText only ever appends
    /// to it.
    /// </summary>
    private String extraWhitespace;
    /// <summary>
    /// When true, each newline in text triggers a FlushKeepTrailing flush, so text reaches the
    /// handler line by line instead of at the next tag.
    /// </summary>
    private bool ignoreWhitespace;
    private bool errorOnEmptyAttr;


/// <summary>
/// Number of characters fed so far. AppendCharacter increments it before ProcessChar runs, so
/// during processing it is one past the current character's zero-based offset.
/// </summary>
internal int position;
/// <summary>
/// Starts at 1 and is incremented for each '\n' read. Tree nodes store it when created.
/// </summary>
internal int lineNumber;
internal int columnStart;
internal int elementDepth;
internal String stringData;
internal String emptyText;


/// <summary>
/// Parser flags and buffers. Destination is the pending text, Buffer the entity name, Title the
/// element name, Key the attribute name, IsConnected means BuildDOM, IsSecure means HTMLComments,
/// IsValid means PreserveWhitespace, IsPending means include namespaces, IsRunning means inside
/// SCRIPT, IsDisposed means check after each character, Label is the element-name filter, Target is
/// the default namespace, Tag holds extra name characters and Session is the handler.
/// </summary>
private WrappedEncoding.SessionState state;

    public XmlTextParser(Object o, Object v) : base(v) 
    {
        // An empty namespace entry that ResetState assigns to state.Target as the default
        // namespace.
        state.Source = new XmlAttribute("", "");
        ReadOffset = ScanText;
        lastChar = '\0';
        previousChar = '\0';
        state.Destination = null;
        state.Buffer = null;
        tokenBuffer = null;
        Writer = null;
        rawBuffer = null;
        cacheBuffer = null;
        state.Title = (String) null;
        state.Key = (String) null;
        this.IsClosed = false;
        state.IsConnected = false;
        state.IsSecure = false;
        openElements = null;
        elementStack = null;
        namespaceList = null;
        namespaceMap = new ExtendedHashtable();
        state.IsPending = true;
        currentXPath = "";
        resolveXPathOnSet = true;
        nodeList = null;
        rootNode = null;
        currentNode = null;
        state.Target = null;
        state.Tag = "";
        extraWhitespace = "";
        // Both ignore-prefix flags start set, so unknown element and attribute prefixes are
        // reported through ReportError rather than thrown.
        WriteCount = FlagIgnoreAttributePrefixes | FlagIgnoreElementPrefixes;
        ignoreWhitespace = true;
        state.IsRunning = false;
        state.IsValid = false;
        errorOnEmptyAttr = false;
        position = 0;
        ReadCount = 0;
        state.Session = null;
        // With IsDisposed on, ProcessChar calls base.RethrowPending after every character, and
        // ReadSource also calls it after every chunk.
        state.IsDisposed = true;
        lineNumber = 1;
        columnStart = 0;
        elementDepth = 0;
        stringData = "string-data";
        emptyText = "";
        state.Label = (String) null;
        // Only an IPathOperations handler is kept. Any other object leaves the parser without a
        // handler, so every Emit method does nothing.
        if (o is IPathOperations)
        {
            state.Session = (IPathOperations) o;
        }
        // Allocates the buffers and lists that the assignments above set to null, then resets the
        // scanner.
        Initialize();
    }

    public void SetHandler(Object o)
    {
        if (o is IPathOperations)
        {
            state.Session = (IPathOperations) o;
        }
    }

    protected internal override String ApplyConfigProperty(ExtractOptions o)
    {
        // Each branch either returns the current setting as a string, when o.Q() is false, or
        // stores the value from the options object. Unmatched names go to the base class.
        if (o.Q("IgnoreBadAttributePrefixes"))
        {
            if (! o.Q())
            {
                // This class redeclares RethrowPending to test the attribute-prefix flag, so this
                // returns that setting and does not call the base method.
                return "" + RethrowPending();
            }
            SetIgnoreBadAttributePrefixes(o.IE());
        }
        else if (o.Q("IgnoreBadElementPrefixes"))
        {
            if (! o.Q())
            {
                return "" + GetIgnoreBadElementPrefixes();
            }
            SetIgnoreBadElementPrefixes(o.IE());
        }
        else if (o.Q("CacheContent"))
        {
            if (! o.Q())
            {
                return "" + this.IsCacheEnabled();
            }
            EnableCache(o.IE());
        }
        else if (o.Q("HTMLComments"))
        {
            if (! o.Q())
            {
                return "" + state.IsSecure;
            }
            state.IsSecure = o.IE();
        }
        else if (o.Q("ResolveXPathOnSet"))
        {
            if (! o.Q())
            {
                return "" + resolveXPathOnSet;
            }
            resolveXPathOnSet = o.IE();
        }
        else if (o.Q("CustomNamespace"))
        {
            // CustomNamespace has no readable value, and setting it calls SetSocketOptions in this
            // class with a "prefix:uri" string.
            if (! o.Q())
            {
                return "";
            }
            SetSocketOptions(o.V());
        }
        else if (o.Q("PreserveWhitespace"))
        {
            if (! o.Q())
            {
                return "" + state.IsValid;
            }
            state.IsValid = o.IE();
        }
        else if (o.Q("ErrorOnEmptyAttr"))
        {
            if (! o.Q())
            {
                return "" + errorOnEmptyAttr;
            }
            errorOnEmptyAttr = o.IE();
        }
        else if (o.Q("HasXPath") && ! o.Q())
        {
            return "" + HasXPathNode(o.V());
        }
        else if (o.Q("CheckPendingException"))
        {
            if (! o.Q())
            {
                return "" + state.IsDisposed;
            }
            state.IsDisposed = o.IE();
        }
        else
        {
            return base.ApplyConfigProperty(o);
        }

        // Every setter that matches returns an empty string.
        return "";
    }

    public bool IsCaching()
    {
        return cacheBuffer != null;
    }

    /// <summary>
    /// Turning caching on keeps an existing cache buffer and its contents. EnableCache, by
    /// contrast, always replaces it.
    /// </summary>
    public void SetCaching(bool o)
    {
        if (o && cacheBuffer == null)
        {
            cacheBuffer = new StringBuilderWrapper();
        }
        else if (!o)
        {
            cacheBuffer = null;
        }
    }


    /// <summary>
    /// Returns the PreserveWhitespace setting. Because of `new`, a caller typed as SessionBase
    /// reaches the base member instead.
    /// </summary>
    protected internal new bool GetResultCount()
    {
        return state.IsValid;
    }

    protected internal void SetPreserveWhitespace(bool o)
    {
        state.IsValid = o;
    }

    /// <summary>
    /// Takes "prefix:uri" split at the first colon, so "x:urn:a" gives prefix "x" and uri "urn:a".
    /// A string without a colon is ignored.
    /// </summary>
    public new void SetSocketOptions(String o)
    {
        int v = o.IndexOf(":");
        if (v > - 1)
        {
          String z = o.Substring(0, v);
          String aa = o.Substring(v + 1);
          XmlAttribute ab = new XmlAttribute(aa, z);

          if (state.IsPending)
          {
            // Include it as an in-scope namespace.
            namespaceList.Add(ab);
          }
          // When names are already cached, each cached name that has this prefix and an empty
          // namespace uri gets the new uri.
          if (SystemHelpers2.GetDictionaryCount(namespaceMap) > 0)
          {
            // Also map it as a known prefix (for convenience).
            IEnumerator ag = SystemHelpers2.GetKeysEnumerator(namespaceMap);
            while (ag.MoveNext())
            {
              String ah = (String) ag.Current;
              ServerAddress ai = (ServerAddress) SystemHelpers2.GetDictionaryValue(namespaceMap, ah);
              if (ai.Address.Equals(z) && ai.BasePath.Equals(""))
              {
                ai.BasePath = aa;
              }
            }
          }
          else
          {
            // Add it as a current element scope attribute.
            if (elementStack.GetCount() == 0)
            {
              // Before any element is open there is no scope slot, so one is added to hold
              // document-level declarations.
              elementStack.Add(null);
            }
            int aj = elementStack.GetCount() - 1;
            ObjectList ak = (ObjectList) elementStack.GetValue(aj);
            // A null slot means the scope has no declarations yet, so a list is created for it.
            if (ak == null)
            {
              ak = new ObjectList();
              elementStack.InsertItemAt(ak, aj);
            }
            ak.Add(ab);
          }
        }
    }

    /// <summary>
    /// Hides the base GetStringValue. The base value is the encoding name, which ReadStream reaches
    /// through a cast to SessionBase.
    /// </summary>
    public new bool GetStringValue()
    {
        return resolveXPathOnSet;
    }

    public void SetResolveXPathOnSet(bool o)
    {
        resolveXPathOnSet = o;
    }

    /// <summary>
    /// Changes whichever entry state.Target refers to: state.Source after a reset, or whatever
    /// FindNamespace("") returned when the last element closed, which may be null.
    /// </summary>
    public void SetDefaultNamespace(String o)
    {
        state.Target.SetValue(o);
    }

    public void SetIgnoreBadAttributePrefixes(bool o)
    {
        // Sets or clears only this bit and leaves the other flags in WriteCount as they are.
        WriteCount = o ? WriteCount | FlagIgnoreAttributePrefixes : WriteCount & ~ FlagIgnoreAttributePrefixes;
    }

    /// <summary>
    /// Hides the base RethrowPending and returns the attribute-prefix flag. The call sites that
    /// want the base behaviour use base.RethrowPending explicitly.
    /// </summary>
    public new bool RethrowPending()
    {
        return (WriteCount & FlagIgnoreAttributePrefixes) != 0;
    }

    public void SetIgnoreBadElementPrefixes(bool o)
    {
        WriteCount = o ? WriteCount | FlagIgnoreElementPrefixes : WriteCount & ~ FlagIgnoreElementPrefixes;
    }

    public bool GetIgnoreBadElementPrefixes()
    {
        return (WriteCount & FlagIgnoreElementPrefixes) != 0;
    }

    public bool IsCapturing()
    {
        return rawBuffer != null;
    }

    public void SetCapturing(bool o)
    {
        rawBuffer = o ? new StringBuilderWrapper() : null;
    }

    /// <summary>
    /// Returns the text captured since the last call and then calls g(0) on the buffer. Requires
    /// capturing to be on, because rawBuffer is dereferenced.
    /// </summary>
    public String GetCapturedText()
    {
        String o = rawBuffer.ToString();
        int v = ParseIntKey(o);
        rawBuffer.g(0);

        // When the scanner is between markup and the character before index v is '<', that '<' is
        // cut from the returned text and put back into the buffer, so the next capture includes
        // it.
        if ((ReadOffset == ScanAfterTag || ReadOffset == ScanText) && v >= 1 && o[v - 1] == '<')
        {
            o = o.Substring(0, v - 1);
            rawBuffer.AppendChar('<');
        }
        return o;
    }

    public void SetIncludeNamespaces(bool o)
    {
        state.IsPending = o;
    }

    /// <summary>
    /// Runs once from the constructor. ResetState dereferences all of these objects, so it must not
    /// run before this.
    /// </summary>
    private void Initialize()
    {

        state.Destination = new StringBuilderWrapper();
        state.Buffer = new StringBuilderWrapper(16);
        tokenBuffer = new StringBuilderWrapper(16);
        Writer = new StringBuilderWrapper(16);
        openElements = new ObjectList();
        elementStack = new ObjectList();
        nodeList = new ObjectList();
        namespaceList = new ObjectList();
        ResetState();
    }

    /// <summary>
    /// Returns the scanner to its start state for a new document. currentXPath, lineNumber and the
    /// option flags are left as they are.
    /// </summary>
    private void ResetState()
    {
        ReadOffset = ScanText;
        // A space is used so that look-back checks on lastChar and previousChar, such as "/>" or
        // "]]>", cannot match on the first characters.
        lastChar = (char) 32;
        previousChar = (char) 32;
        state.IsRunning = false;
        state.Destination.g(0);
        state.Buffer.g(0);
        tokenBuffer.g(0);
        Writer.g(0);
        state.Title = "";
        state.Key = "";
        position = 0;
        ReadCount = 0;
        openElements.Clear();
        elementStack.Clear();
        rootNode = null;
        currentNode = null;
        nodeList.Clear();
        namespaceList.Clear();
        // The default namespace goes back to the empty entry created in the constructor.
        state.Target = state.Source;
        if (cacheBuffer != null)
        {
            cacheBuffer.g(0);
        }
        if (rawBuffer != null)
        {
            rawBuffer.g(0);
        }
        ((SessionBase) this).SetSocketOptions("utf-8");
    }

    internal int GetNodeCount()
    {
        return nodeList.GetCount();
    }

    internal String GetNodeText(int o)
    {
        // Index into nodeList: the attributes of the tag being parsed, or of the selected node
        // after TrySelectNode.
        XmlAttribute2 v = (XmlAttribute2) nodeList.GetItem(o);
        return v.GetQuoteText();
    }

    internal String GetNodeName(int o)
    {
        XmlAttribute2 v = (XmlAttribute2) nodeList.GetItem(o);
        return v.GetMajorVersion();
    }

    /// <summary>
    /// Linear search that returns the value of the first attribute whose GetQuoteText equals the
    /// name. A missing name gives "", or error 107 when ErrorOnEmptyAttr is set.
    /// </summary>
    internal String FindAttributeValue(String o)
    {
        for (int v = 0; v < nodeList.GetCount(); ++v)
        {
          XmlAttribute2 z = (XmlAttribute2) nodeList.GetItem(v);
          if (z.GetQuoteText().Equals(o))
          {
            return z.GetMajorVersion();
          }
        }
        if (errorOnEmptyAttr)
        {
            throw new SslChainException(107, "Attribute does not exist.");
        }
        return "";
    }

    public String GetAttributeValue(String o)
    {
        String v = FindAttributeValue(o);
        return v;
    }

    public void SetEndOfDocument()
    {
        // Passing true also requires a tree to exist when BuildDOM is on.
        CheckEndState(true);
    }

    public void AppendText(String o)
    {
        AppendChars(o);
    }

    /// <summary>
    /// Resolves against the selected node when there is one, otherwise against the current tree
    /// node, and gives "" before any tree exists.
    /// </summary>
    public String GetNodeValue(String o)
    {
        String v;

        if (currentNode != null)
        {
            v = currentNode.LookupNamespace(o);
        }
        else if (rootNode != null)
        {
            v = rootNode.LookupNamespace(o);
        }
        else
        {
            v = "";
        }
        return v;
    }

    public void ReadStream(ByteStream o)
    {

        try
        {

            // The encoding is chosen once, from the base class value, when the reader is created,
            // so an encoding declaration read from this stream does not change how the stream is
            // decoded.
            TextReader v = new StreamReader((Stream) o, Encoding.GetEncoding(((SessionBase) this).GetStringValue()));
            char[] z = new char[4096];
            int aa;

            while ((aa = v.Read(z, 0, z.Length)) > 0)
            {
                // Chunks of up to 4096 characters go through the same per-character path as string
                // input. CheckEndState is not called here.
                AppendChars(z, 0, aa);
            }
        }
        catch (IOException ab)
        {
            // IOException is wrapped with error code 305.
            throw new SslChainException(ab, 305, SslChainException.GetMessage(ab));
        }
    }

    public void ReadSource(String o)
    {

        TextReader v = null;
        try
        {

            v = SystemHelpers2.CreateStreamReader(new FileStreamWrapper(o));
            char[] z = new char[BufferSize];
            int aa;

            while ((aa = v.Read(z, 0, z.Length)) > 0)
            {
                // Characters are fed one at a time, so the parser keeps its state across chunk
                // boundaries.
                for (int ab = 0; ab < aa; ++ab)
                {
                    AppendCharacter(z[ab]);
                }
                if (state.IsDisposed)
                {
                    base.RethrowPending();
                }
            }

            // After the whole file, the tree root, if one was built, becomes the current node.
            if (rootNode != null)
            {
                ValidateXPath("/");
            }
        }
        catch (IOException ag)
        {
            throw new SslChainException(ag, 303, "Could not parse XML file: " + SslChainException.GetMessage(ag));
        }
        finally
        {
            if (v != null)
            {
                // Errors while closing are ignored, so they cannot hide an earlier exception or
                // the parse result.
                try
                {
                    v.Close();
                }
                catch (IOException)
                {

                }
            }
        }
    }

    public void FinishParsing()
    {
        ResetParser();
    }

    public void ApplyHandler(String o)
    {

        TreeDeserializer v = new TreeDeserializer();
        v.Load(this, o);
    }

    public bool HasXPathMatch(String o)
    {
        return HasXPathNode(o);
    }

    public void BuildDomTree(String o)
    {


        // Serializing needs the tree built during parsing, so BuildDOM must have been on before
        // the input was read.
        if (! state.IsConnected || rootNode == null)
        {
            throw new SslChainException(StateDoctype, "BuildDOM must have been enabled when parsing the file");
        }

        TreeSerializer v = new TreeSerializer();
        v.Save(this, o);
    }

    public void EnableCache(bool o)
    {
        // Starts with room for 65536 characters. Enabling discards any earlier cached text, and
        // the offsets in existing tree nodes refer to the old buffer.
        cacheBuffer = o ? new StringBuilderWrapper(65536) : null;
    }

    public bool IsCacheEnabled()
    {
        return cacheBuffer != null;
    }

    public ObjectList GetNodeList()
    {
        // With a node selected this is its attribute list. Otherwise it is the list filled by the
        // parse.
        Object v = currentNode != null ? currentNode.Attributes : nodeList;
        return (ObjectList) v;
    }

    public String GetNodeTextAt(int o)
    {
        String v = ((XmlAttribute2) GetNodeList().GetValue(o)).GetQuoteText();
        return v;
    }

    public String GetNodeNameAt(int o)
    {
        String v = ((XmlAttribute2) GetNodeList().GetValue(o)).GetMajorVersion();
        return v;
    }

    internal void AddAttribute(String o, String v, String z, String aa)
    {
        // Argument order is name, namespace uri, prefix, value, as EndAttribute passes them.
        nodeList.Add(new XmlAttribute2(o, v, z, aa));
    }

    public XmlTreeNode GetNodeAt(int o)
    {
        // Requires a selected node. Valid indexes are 0 through currentNode.GetDepth() - 1.
        CheckNodeIndex(o);
        XmlTreeNode v = currentNode.GetChildAt(o);
        return v;
    }

    internal void CheckNodeIndex(int o)
    {
        // GetDepth serves as the child count here, as it does in GetChildCount.
        if (o < 0 || o >= currentNode.GetDepth())
        {
            throw new SslChainException(StateTagCloseName, "Invalid ElementIndex.");
        }
    }

    public ObjectList GetChildNodes()
    {
        ObjectList o;
        if (currentNode == null)
        {
            // A fresh empty list is returned rather than null when nothing is selected.
            o = new ObjectList();
        }
        else
        {
            o = currentNode.GetAncestors();
        }
        return o;
    }

    public int GetChildCount()
    {
        int o;
        if (currentNode == null)
        {
            o = 0;
        }
        else
        {
            o = currentNode.GetDepth();
        }
        return o;
    }

    public XmlAttribute GetNamespaceAt(int o)
    {

        // Valid indexes are 0 through GetNamespaceCount() - 1. After TrySelectNode this list is
        // the selected node's ChildNodes.
        CheckNamespaceIndex(o);
        XmlAttribute v = (XmlAttribute) namespaceList.GetItem(o);
        return v;
    }

    internal void CheckNamespaceIndex(int o)
    {
        if (o < 0 || o >= namespaceList.GetCount())
        {
          throw new SslChainException(StateTagCloseName, "Invalid NamespaceIndex.");
        }
    }

    public ObjectList GetNamespaces()
    {
        Object o = namespaceList;
        return (ObjectList) o;
    }

    public int GetNamespaceCount()
    {
        return namespaceList.GetCount();
    }

    public String GetPrefixText()
    {
        return state.Tag;
    }

    public void SetPrefixText(String o)
    {
        // Characters are only ever added. IsNameChar accepts every character in state.Tag as part
        // of a name.
        if (o != null)
        {
            state.Tag = state.Tag + o;
        }
    }

    public String GetEntityText()
    {
        return extraWhitespace;
    }

    public void SetEntityText(String o)
    {
        // Characters are only ever added. IsWhitespaceChar treats each of them as whitespace.
        if (o != null)
        {
            extraWhitespace = extraWhitespace + o;
        }
    }

    public int GetParseFlags()
    {
        return WriteCount;
    }

    public void SetParseFlags(int o)
    {
        WriteCount = o;
    }

    public bool GetIgnoreWhitespace()
    {
        return ignoreWhitespace;
    }

    public void SetIgnoreWhitespace(bool o)
    {
        ignoreWhitespace = o;
    }

    public bool GetBuildDom()
    {
        return state.IsConnected;
    }

    public void SetBuildDom(bool o)
    {
        // Turning BuildDOM on also turns on balance and namespace checks (IsClosed). Turning it
        // off leaves IsClosed as it was.
        state.IsConnected = o;
        if (o)
        {
            IsClosed = true;
        }
    }

    public bool HasUnbalancedElements()
    {
        return IsClosed;
    }

    public void SetUnbalanced(bool o)
    {
        IsClosed = o;
    }

    public int GetPosition()
    {
        return position;
    }

    public void Parse(String o, bool v)
    {
        ParseFragment(o, v, true);
    }

    public void ParseFragment(String o, bool v, bool z)
    {

        // When z is false the earlier scanner state, tree and open elements carry over, so input
        // can arrive in pieces. Each piece must still end between markup, or CheckEndState throws.
        if (z)
        {
            ResetParser();
        }
        // Parsing through this path always builds a tree and therefore enforces well-formedness.
        SetBuildDom(true);
        AppendChars(o);
        CheckEndState(v);
        // Makes the tree root the current node. It throws when no tree was built.
        ValidateXPath("/");
    }

    public void AppendChars(String o)
    {

        int v = o.Length;
        for (int z = 0; z < v; ++z)
        {
            AppendCharacter(o[z]);
        }
    }

    public void AppendChars(char[] o, int v, int z)
    {

        // A null array or a negative start is ignored.
        if (o == null || v < 0)
        {
            return;
        }
        // The count is clipped to the end of the array. For a 10-element array with v = 8 and z =
        // 5, z becomes 2 and elements 8 and 9 are fed.
        if (v + z > o.Length)
        {
            z = o.Length - v;
        }

        for (int aa = v; aa < z + v; ++aa)
        {
            AppendCharacter(o[aa]);
        }
    }

    public void FlushPendingText(bool o)
    {
        if (! o)
        {
            return;
        }

        // Sends all pending text as one text event and appends it to the current tree node's text.
        FlushBuffer(FlushAsText);
    }

    public void FlushAndReset(bool o)
    {
        if (o)
        {
            FlushBuffer(FlushAsText);
        }
        // Unlike ResetParser, this keeps currentXPath and does not call RecordException.
        ResetState();
    }

    public void ResetParser()
    {
        FlushBuffer(FlushAsText);
        ResetState();


        currentXPath = "";

        // Passes null to the inherited RecordException after the parser state is reset.
        RecordException((Exception) null);
    }

    internal void CheckEndState(bool o)
    {
        // Trailing whitespace of the pending text goes out as a whitespace event, separate from
        // the text before it.
        FlushBuffer(FlushTrimmed);
        if (IsClosed)
        {
            // Any element still open at the end is an error, for example "<a><b></b>".
            if (openElements.GetCount() > 0)
            {
                throw new SslChainException(StateProcessingInstruction, "Document contains unbalanced elements.");
            }
        }
        if (state.IsConnected)
        {
            if (o && rootNode == null)
            {
                throw new SslChainException(StateDoctype, "DOM tree unavailable: no XML markup was found in input text.");
            }
        }

        // Input that ends inside markup, such as "<a" or "<!-- x", leaves the scanner in another
        // state and is rejected.
        if (ReadOffset != ScanText && ReadOffset != ScanAfterTag)
        {
            throw new SslChainException(StateCdataBody, "Invalid end state for parser.");
        }
    }

    public String GetOuterXml()
    {
        if (currentNode == null || cacheBuffer == null)
        {
            return "";
        }
        else
        {
            // Outer range runs from the node's LineNumber to its Ordinal, which EndElement sets to
            // the offset just past the end tag's '>'.
            return GetXmlRange(currentNode.LineNumber, currentNode.Ordinal);
        }
    }

    public String GetInnerXml()
    {
        if (currentNode == null || cacheBuffer == null)
        {
            return "";
        }
        else
        {
            // Inner range runs from ColumnNumber to Flags2. For a "/>" element EndElement sets
            // Flags2 to ColumnNumber, so the range is empty.
            return GetXmlRange(currentNode.ColumnNumber, currentNode.Flags2);
        }
    }

    public String GetXmlRange(int o, int v)
    {
        String z = ByteArrayHelper.O(cacheBuffer, o, v);
        return z;
    }

    public String GetLocalName()
    {
        if (currentNode == null)
        {
            return "";
        }
        else
        {
            return currentNode.GetInnerText();
        }
    }

    public String GetNodeValueText()
    {
        if (currentNode == null)
        {
            return "";
        }
        else
        {
            return ((String) currentNode.GetLocalName());
        }
    }

    public String GetNodeQualifiedText()
    {
        if (currentNode == null)
        {
            return "";
        }
        else
        {
            return ((String) currentNode.GetBaseUri());
        }
    }

    public String GetNamespaceUri()
    {
        if (currentNode == null)
        {
            return "";
        }
        else
        {
            return (String) currentNode.GetNamespaceUri();
        }
    }

    public String GetNextSiblingText()
    {
        if (currentNode == null || currentNode.GetOwner() == null)
        {
        return "";
        }
        else
        {
            return (String) currentNode.GetOwner().GetLocalName();
        }
    }

    public int GetSiblingCount()
    {
        if (currentNode == null)
        {
            return 0;
        }
        else
        {
            return currentNode.GetOrdinal();
        }
    }

    public String GetNodeBaseUri()
    {
        if (currentNode == null)
        {
            return "";
        }
        else
        {
            return (String) currentNode.GetValue();
        }
    }

    public String GetNodeTypeName()
    {
        if (currentNode == null)
        {
          return "";
        }
        else
        {
            // Text gathered while this node was the innermost open one: text flushed as text
            // events and CDATA bodies.
            return currentNode.TextBuffer.ToString();
        }
    }

    public String GetCurrentText()
    {
        String o = currentXPath;
        return o;
    }

    public bool HasXPathNode(String o)
    {

        bool v;

        // Null, "" and "." are treated as no path and give false. A missing tree also gives false,
        // whereas TrySelectNode throws in that case.
        if (o != null && ! o.Equals("") && ! o.Equals("."))
        {
        if (rootNode == null)
        {
            v = false;
        }
        else
        {
            v = SelectNode(o) != null;
        }
        }
        else
        {
            v = false;
        }
        return v;
    }

    public XmlTreeNode SelectNode(String o)
    {

        bool v = false;
        XmlTreeNode z;

        // A leading '/' makes the path absolute from the tree root. Otherwise it is relative to
        // the selected node, or to the root when nothing is selected.
        if (o.StartsWith("/"))
        {
            v = true;
            o = o.Substring(1);
        }

        if (v || currentNode == null)
        {
            z = rootNode;
        }
        else
        {
            z = currentNode;
        }

        // For "/" no tokens remain after the slash is removed, so the root itself is returned. For
        // "/a/b", the tokens "a" and "b" are passed to SelectFrom.
        StringTokenizer aa = new StringTokenizer(o, "/");
        if (aa.HasMoreTokens() && z != null)
        {
          z = z.SelectFrom(aa, v) as XmlTreeNode;
        }
        return z;
    }

    public void ValidateXPath(String o)
    {

        // Ignores null, "" and "." but throws when a real path matches nothing.
        if (o != null && ! o.Equals("") && ! o.Equals("."))
        {
            if (! TrySelectNode(o))
            {
                throw new SslChainException(StateAttributeName, "Invalid XPath.");
            }
        }
    }

    public bool TrySelectNode(String o)
    {

        if (o != null && ! o.Equals("") && ! o.Equals("."))
        {
        // Unlike HasXPathNode, a missing tree is an error here rather than a false result.
        if (rootNode == null)
        {
            throw new SslChainException(StateDoctype, "DOM tree unavailable (set BuildDOM to true and reparse).");
        }
        XmlTreeNode v = SelectNode(o);
        if (v != null)
        {
            // On success the node lists are switched to the selected node's own lists, so the
            // index-based getters read that node. On failure nothing changes.
            currentNode = v;
            nodeList = currentNode.Attributes;
            namespaceList = currentNode.ChildNodes;
        if (resolveXPathOnSet)
        {
            // With ResolveXPathOnSet on, the node's own path is stored instead of the string that
            // was passed in.
            o = v.GetPath();
        }
        currentXPath = o;
        }
        return v != null;
        }
        else
        {
            return false;
        }
    }

    public void SetStringData(String o)
    {
        // Sets the prefix that IsAcceptedElement requires of element names. Null accepts every
        // name.
        state.Label = o;
    }

    public String SelectText(String o, String v)
    {

        try
        {
            // Selecting the path changes the current node as a side effect. Any exception,
            // including a missing attribute with ErrorOnEmptyAttr on, becomes "".
            if (HasXPathNode(o))
            {
                ValidateXPath(o);
                return FindAttributeValue(v);
            }
        }
        catch (Exception)
        {

        }
        return "";
    }

    public String SelectFirstText(String o)
    {

        try
        {
            if (HasXPathNode(o))
            {
                ValidateXPath(o);
                // Returns the selected node's gathered text. As in SelectText, errors give "".
                return GetNodeTypeName();
            }
        }
        catch (Exception)
        {

        }
        return "";
    }

    protected internal bool IsWhitespaceChar(char o)
    {

        // The five ASCII whitespace characters plus any added through SetEntityText.
        bool v = o == ' ' || o == '\t' || o == '\n' || o == '\r' || o == '\f' || extraWhitespace.IndexOf(o) != - 1;
        return v;
    }

    protected internal bool IsNameChar(char o)
    {

        // Name characters: every start character plus '-', '.', digits, U+00B7, U+0300 to U+036F
        // and U+203F to U+2040, the extra name characters of the XML 1.0 NameChar production, plus
        // the characters in state.Tag.
        bool v = IsNameStartChar(o) || o == '-' || o == '.' || o >= '0' && o <= '9' || o == 183 || o >= 768 && o <= 879 || o >= 8255 && o <= 8256 || state.Tag.IndexOf(o) != - 1;
        return v;
    }

    protected internal bool IsNameStartChar(char o)
    {


        // The ranges match the XML 1.0 NameStartChar production except the range above U+FFFF,
        // which a single char cannot hold.
        return o == ':' || o >= 'A' && o <= 'Z' || o == '_' || o >= 'a' && o <= 'z' || o >= 192 && o <= 214 || o >= 216 && o <= 246 || o >= 248 && o <= 767 || o >= 880 && o <= 893 || o >= 895 && o <= 8191 || o >= 8204 && o <= 8205 || o >= 8304 && o <= 8591 || o >= 11264 && o <= 12271 || o >= 12289 && o <= 55295 || o >= 63744 && o <= 64975 || o >= 65008 && o <= 65533;
    }

    private bool IsAcceptedElement(StringBuilderWrapper o)
    {

        bool v;

        // With Label "x", a name such as "y" is rejected, and the scanner then writes "<y" back
        // into the text instead of opening an element.
        if (state.Label == null || o.ToString().StartsWith(state.Label))
        {
            v = true;
        }
        else
        {
            v = false;
        }

        return v;
    }

    private void AppendTextChar(char o)
    {
        state.Destination.AppendChar(o);
    }

    private void AppendTextString(String o)
    {
        state.Destination.AppendString(o);
    }

    private void FlushBuffer(int o)
    {

        // Empty pending text produces no event in any mode.
        if (state.Destination.Length == 0)
        {
            return;
        }

        String v;
        int z;

        switch (o)
        {

        // The whole buffer becomes one text event and is also added to the text of the innermost
        // tree node.
        case FlushAsText:
            v = state.Destination.ToString();
            EmitTextNode(v);
            if (state.IsConnected && rootNode != null)
            {
                rootNode.TextBuffer.AppendString(v);
            }

            break;
        // The whole buffer goes out as whitespace and is not added to the node's text.
        case FlushAsWhitespace:
            EmitWhitespace(state.Destination.ToString());

            break;
        case FlushTrimmed:
            // z ends just past the last position for which IsWhitespaceChar returned false, or at
            // 0 when every position was whitespace.
            for (z = state.Destination.Length; z > 0; )
            {
            if (! IsWhitespaceChar(ByteArrayHelper.KT(state.Destination, --z)))
            {
                z++;
                break;
            }
            }

            // With PreserveWhitespace on, trailing whitespace is not split off, so the whole
            // buffer goes out as text.
            if (state.IsValid)
            {
            z = state.Destination.Length;

            }
            // For pending "ab  \n" (and PreserveWhitespace off), z is 2: "ab" becomes a text event
            // and "  \n" a whitespace event. All-whitespace input produces only the whitespace
            // event.
            if (z > 0)
            {
                v = ByteArrayHelper.O(state.Destination, 0, z);
                EmitTextNode(v);
                if (state.IsConnected && rootNode != null)
                {
                    rootNode.TextBuffer.AppendString(v);
                }
            }

            if (z < state.Destination.Length)
            {
                EmitWhitespace(ByteArrayHelper.Kc(state.Destination, z));
            }

            break;
        // Like FlushTrimmed, but the trailing whitespace is kept as the new pending text instead
        // of being emitted. The early return keeps it from the g(0) call at the end.
        case FlushKeepTrailing:
            for (z = state.Destination.Length; z > 0; )
            {
            if (! IsWhitespaceChar(ByteArrayHelper.KT(state.Destination, --z)))
            {
                z++;
                break;
            }
            }

            if (z > 0)
            {
                v = ByteArrayHelper.O(state.Destination, 0, z);
                EmitTextNode(v);
                if (state.IsConnected && rootNode != null)
                {
                    rootNode.TextBuffer.AppendString(v);
                }
            }
            state.Destination = new StringBuilderWrapper(ByteArrayHelper.Kc(state.Destination, z));
            return;

        default:
            break;
        }

        state.Destination.g(0);
    }

    private void ResolveEntity(char o)
    {

        // Pending text is flushed first, so the entity's text follows it as a separate piece.
        FlushBuffer(FlushAsText);
        Writer.g(0);
        String v = state.Buffer.ToString();
        // Named and numeric references are resolved only with BuildDOM on. Otherwise every
        // reference stays literal.
        if (state.IsConnected)
        {
            if (v.Equals("lt"))
            {
            Writer.AppendString("<");
            }
            else if (v.Equals("gt"))
            {
            Writer.AppendString(">");
            }
            else if (v.Equals("amp"))
            {
            Writer.AppendString("&");
            }
            else if (v.Equals("apos"))
            {
            Writer.AppendString("'");
            }
            else if (v.Equals("quot"))
            {
            Writer.AppendString("\"");
            }
            else if (v.StartsWith("#"))
            {
                char z;
                try
                {
                    // Names starting with "#x" go through ByteArrayHelper.xu and other "#" names
                    // through Int32.Parse. An exception leaves Writer empty, so the reference
                    // stays literal.
                    if (v.StartsWith("#x"))
                    {
                        z = (char) ByteArrayHelper.xu(ByteArrayHelper.KS(v, 2));
                    }
                    else
                    {
                        z = (char) Int32.Parse(ByteArrayHelper.KS(v, 1));
                    }

                    Writer.AppendChar(z);
                }
                catch (Exception)
                {

                }
            }
        }

        // An unresolved reference is kept as '&' plus the name, with ';' only if that ended it.
        // "&foo;" stays "&foo;", while "&foo " gives "&foo" and the space is processed again by
        // the caller.
        if (Writer.Length == 0)
        {
            Writer.AppendChar('&');
            Writer.AppendString(v);
            if (o == ';')
            {
                Writer.AppendChar(o);
            }
        }

        // The handler can replace the text in Writer before the caller appends Writer to text or
        // to an attribute value.
        EmitPi(v, Writer);
        state.Buffer.g(0);
    }

    private void BeginElement()
    {

        FlushBuffer(FlushAsText);
        // tokenBuffer holds the element name gathered by ProcessTagNameChar.
        state.Title = tokenBuffer.ToString();
        tokenBuffer.g(0);
        state.Key = "";

        // The scope is pushed before the attributes are read, so xmlns attributes on this tag land
        // in this element's own scope.
        PushScope();

        if (IsClosed)
        {
            openElements.AddItem(state.Title);
        }
    }

    private void EndAttributeName()
    {

        state.Key = tokenBuffer.ToString();
        tokenBuffer.g(0);
    }

    private void EndAttribute()
    {

        // Namespace declarations are handled only while IsClosed is on. Otherwise "xmlns"
        // attributes are kept as ordinary attributes.
        if (IsClosed && state.Key.StartsWith("xmlns"))
        {
            String o = "";
            // "xmlns:p" gives prefix "p". A plain "xmlns" gives the empty prefix, which declares
            // the default namespace.
            int v = state.Key.IndexOf(':');
            if (v > 0)
            {
                o = state.Key.Substring(v + 1);
            }

            String z = tokenBuffer.ToString();
            XmlAttribute aa = new XmlAttribute(z, o);

            if (o.Equals("xmlns"))
            {
            state.Target = aa;
            }
            if (state.IsPending)
            {
            // Include it as an in-scope namespace.
            namespaceList.Add(aa);
            }

            AddScopeNamespace(aa);
            EmitNamespace(o, z);
        }
        else
        {

            ServerAddress ab = null;
            try
            {
                // An unresolvable prefix throws only when attribute prefixes are not ignored. The
                // exception is caught here, so the attribute is still kept with a plain name.
                ab = ResolveAttributeName(state.Key);
            }
            catch (SslChainException)
            {
                ab = new ServerAddress(state.Key);
            }

            // An attribute without a value, as in "<a checked>", reaches here with tokenBuffer
            // empty and gets the value "".
            AddAttribute(ab.Name, ab.BasePath, ab.Address, tokenBuffer.ToString());
        }
        state.Key = "";
        tokenBuffer.g(0);
    }

    private void EmitEmptyElement()
    {
        // StartElement clears state.Title, and EndElement reads the name from tokenBuffer, so the
        // name is copied there first.
        tokenBuffer.g(0);
        tokenBuffer.AppendString(state.Title);
        StartElement(SelfClosing);
        EndElement(SelfClosing);
    }

    private void CloseStartTag()
    {
        // lastChar is '/' exactly when the tag ended with "/>".
        if (lastChar == '/')
        {
            EmitEmptyElement();
        }
        else
        {
            StartElement(NotSelfClosing);
        }
        ReadOffset = ScanAfterTag;
    }

    private void StartElement(bool o)
    {

        ServerAddress v = null;
        if (IsClosed)
        {
            // Namespace resolution happens only while IsClosed is on. Otherwise the name is kept
            // as written.
            v = ResolveElementName(state.Title);
        }
        else
        {
            v = new ServerAddress(state.Title);
        }

        // Inside SCRIPT, ProcessTagNameChar turns "<name" back into text until a SCRIPT end tag.
        // The length test is a quick check before the case-insensitive compare.
        if (state.Title.Length == 6 && TextCodec.EqualsIgnoreCase(state.Title, "SCRIPT"))
        {
            state.IsRunning = true;
        }

        EmitStartElement(v.BasePath, v.Name, state.Title, o);

        if (state.IsConnected)
        {
            // The new node takes the previous innermost node as owner, the attributes and
            // namespaces gathered for this tag, the offset of its '<' (ReadCount), the offset just
            // past its '>' (position) and the line number.
            rootNode = new XmlTreeNode(rootNode, v, nodeList, namespaceList, ReadCount, position, this, lineNumber);
        }

        // The new node keeps the old list, and the next element's attributes go to a fresh one.
        nodeList = new ObjectList();
        state.Title = "";
    }

    private void EndElement(bool o)
    {

        FlushBuffer(FlushAsText);
        String v = tokenBuffer.ToString();
        ServerAddress z = null;

        if (IsClosed)
        {
            z = ResolveElementName(v);
        }
        else
        {
            z = new ServerAddress(v);
        }

        if (state.IsRunning && TextCodec.EqualsIgnoreCase(v, "SCRIPT"))
        {
            state.IsRunning = false;
        }

        EmitEndElement(z.BasePath, z.Name, v, o);

        if (state.IsConnected && rootNode != null)
        {
            // The node is finished here and attached to its owner, and its owner becomes the
            // innermost node again. The outermost node has no owner, so it stays in rootNode.
            rootNode.Ordinal = position;
            if (o)
            {
                rootNode.Flags2 = rootNode.ColumnNumber;
            }
            else
            {
                // For a normal element the inner range ends at the '<' of its end tag, whose
                // offset was stored in ReadCount.
                rootNode.Flags2 = ReadCount;
            }
            if (rootNode.GetOwner() != null)
            {
                rootNode.GetOwner().AppendChild(rootNode);
                rootNode = rootNode.GetOwner();
            }
        }

        if (IsClosed)
        {
            // "<a><b></a>" fails here because "a" is compared with the innermost open name "b".
            if (openElements.IsEmpty() || ! v.Equals(openElements.PeekLast()))
            {
              throw new SslChainException(StateTagOpenName, "Unbalanced element tag: " + v);
            }
            openElements.SetCount(openElements.GetCount() - 1);
            ObjectList ab = (ObjectList) elementStack.GetValue(elementStack.GetCount() - 1);
            if (ab != null)
            {
                // Each namespace declared on the closing element produces an end-of-scope event
                // with the declaration's value.
                for (int ag = 0; ag < ab.GetCount(); ++ag)
                {
                    XmlAttribute ah = (XmlAttribute) ab.GetValue(ag);
                    EmitEndTextNode(ah.GetValue());
                }
            }
        }

        PopScope();

        // After the scope is popped, the default namespace is the nearest remaining empty-prefix
        // declaration, or null.
        state.Target = FindNamespace("");
        tokenBuffer.g(0);
    }

    private void EmitComment()
    {

        FlushBuffer(FlushAsText);
        EmitCommentText(tokenBuffer.ToString());
        tokenBuffer.g(0);
    }

    private void EmitProcessingInstruction()
    {

        FlushBuffer(FlushAsText);
        String o = tokenBuffer.ToString();
        int v = o.IndexOf(' ');
        if (v > - 1)
        {
            String z = o.Substring(v + 1);
            MatchReader aa = pseudoAttributePattern.vx(z);
            if (aa.HasMatch())
            {
                do
                {
                    String ab = aa.GetGroupValue(1);
                    String ag = aa.GetGroupValue(3);
                    if (TextCodec.EqualsIgnoreCase(ab, "encoding"))
                    {
                        ((SessionBase) this).SetSocketOptions(ag);
                    }
                    nodeList.Add(new XmlAttribute2(ab, "", "", ag));
                }
                while (aa.MoveNextMatch());
            }
        }

        EmitDocumentType(o);
        nodeList.Clear();
        tokenBuffer.g(0);
    }

    private void EmitDeclaration()
    {

        FlushBuffer(FlushAsText);
        EmitCdataText(tokenBuffer.ToString());
        tokenBuffer.g(0);
    }

    private void EmitCdata()
    {

        EmitMarkedSection(tokenBuffer.ToString(), state.Destination.ToString());

        if (state.IsConnected && tokenBuffer.ToString().Equals("CDATA") && rootNode != null)
        {
            rootNode.TextBuffer.AppendBuilder(state.Destination);
        }
        tokenBuffer.g(0);
        state.Destination.g(0);
    }

    private ServerAddress ResolveElementName(String o)
    {

        // A cached name is checked again against the current scopes, because the same prefix may
        // be bound to another uri in this part of the document.
        ServerAddress v = LookupName(o);

        if (v != null)
        {
            String z = ResolveElementNamespace(v.Address);
            if (! z.Equals(v.BasePath))
            {
                v = RegisterElement(o, v.Address, v.Name, z);
            }
        }
        else
        {
            String aa = o;
            int ab = aa.IndexOf(":");
            // With no colon, the index is -1, so the whole name becomes the local name. For
            // "x:item" the prefix is "x", and for ":a" the prefix is "" and the local name "a".
            String ag = aa.Substring(ab + 1);
            String ah = "";
            if (ab > 0)
            {
                ah = aa.Substring(0, ab);
            }
            String ai = ResolveElementNamespace(ah);
            v = RegisterElement(o, ah, ag, ai);
        }

        return v;

    }

    private String ResolveElementNamespace(String o)
    {

        // Unprefixed names look up the empty prefix too, so without a default xmlns declaration in
        // scope they also take the error path.
        XmlAttribute v = FindNamespace(o);
        if (v == null)
        {
            SslChainException z = new SslChainException(StateTagCloseName, "Unknown element prefix (can't find namespace).");
            // With the ignore flag set (the default), the error is reported, not thrown, and the
            // name gets an empty namespace.
            if (! GetIgnoreBadElementPrefixes())
            {
                throw z;
            }
            ReportError(z);

            return "";
        }
        else
        {
            return v.GetValue();
        }
    }

    private String ResolveAttributeNamespace(String o)
    {

        // Unlike elements, an unprefixed attribute never needs a declaration and always has an
        // empty namespace.
        if (o == null || o.Length == 0)
        {
            return "";
        }

        XmlAttribute v = FindNamespace(o);
        if (v == null)
        {
            SslChainException z = new SslChainException(StateMarkupDecl, "Unknown attribute prefix (can't find namespace).");
            if (! RethrowPending())
            {
                throw z;
            }
            ReportError(z);

            return "";
        }

        return v.GetValue();
    }

    private ServerAddress LookupName(String o)
    {

        ServerAddress v = (ServerAddress) SystemHelpers2.GetDictionaryValue(namespaceMap, o);
        return v;
    }

    internal ServerAddress RegisterElement(String o, String v, String z, String aa)
    {

        // The key adds the namespace uri, so "x:a" bound to "urn:1" is cached as "x:a:urn:1". An
        // existing entry under that key is returned unchanged.
        String ab = o;
        if (aa != null && aa.Length > 0)
        {
            ab = ab + ":" + aa;
        }

        ServerAddress ag = (ServerAddress) SystemHelpers2.GetDictionaryValue(namespaceMap, ab);
        if (ag == null)
        {
            ag = new ServerAddress(v, z, aa, o);
            SystemHelpers2.SetDictionaryValue(namespaceMap, ab, ag);
            // The bare qualified name is pointed at the newest binding, so the next LookupName for
            // "x:a" finds it and then checks it again.
            if (aa != null && aa.Length > 0)
            {
            SystemHelpers2.SetDictionaryValue(namespaceMap, o, ag);
            }
        }
        return ag;
    }

    private void PopScope()
    {
        // Guarded so that an end tag without a matching start cannot make the count negative.
        if (elementStack.GetCount() > 0)
        {
            elementStack.SetCount(elementStack.GetCount() - 1);
        }
    }

    private void PushScope()
    {
        // A null slot stands for a scope without declarations. AddScopeNamespace creates the list
        // when it is needed.
        elementStack.Add(null);
    }

    private void AddScopeNamespace(XmlAttribute o)
    {

        // Targets the innermost scope, which BeginElement has just pushed for the current tag.
        int v = elementStack.GetCount() - 1;
        ObjectList z = (ObjectList) elementStack.GetValue(v);
        if (z == null)
        {
            z = new ObjectList();
            elementStack.InsertItemAt(z, v);
        }
        z.Add(o);
    }

    private XmlAttribute FindNamespace(String o)
    {
        o = o == null ? "" : o;

        // Searches from the innermost scope outwards, and within a scope in declaration order, so
        // an inner declaration hides an outer one with the same prefix.
        for (int v = elementStack.GetCount() - 1; v >= 0; --v)
        {
            ObjectList z = (ObjectList) elementStack.GetValue(v);
            if (z != null)
            {
                for (int aa = 0; aa < z.GetCount(); ++aa)
                {
                    XmlAttribute ab = (XmlAttribute) z.GetValue(aa);
                    if (o.Equals(ab.GetRuntimeName()))
                    {
                        return ab;
                    }
                }
            }
        }
        return null;
    }

    private ServerAddress ResolveAttributeName(String o)
    {

        ServerAddress v = LookupName(o);

        // Names with the "xml" prefix always take the parse path below, which binds them to the
        // fixed XML namespace without a scope lookup.
        if (v != null && ! v.Address.Equals("xml"))
        {
            String z = ResolveAttributeNamespace(v.Address);
            if (! z.Equals(v.BasePath))
            {
                v = RegisterElement(o, v.Address, v.Name, z);
            }
        }
        else
        {

            String aa = o;
            String ab = "";
            String ag = "";
            int ah = o.IndexOf(":");
            if (ah > 0)
            {
                ag = o.Substring(0, ah);
                if (ag.Equals("xml"))
                {
                    ab = "http://www.w3.org/XML/1998/namespace";
                }
                aa = o.Substring(ah + 1);
            }
            if (! ag.Equals("xml"))
            {
                ab = ResolveAttributeNamespace(ag);
            }
            v = RegisterElement(o, ag, aa, ab);
        }

        return v;
    }

    protected internal void AppendCharacter(char o)
    {

        // The caches receive the character before it is processed, so captured or cached text
        // includes it even if processing throws.
        if (cacheBuffer != null)
        {
            cacheBuffer.AppendChar(o);
        }
        if (rawBuffer != null)
        {
            rawBuffer.AppendChar(o);
        }
        if (o == '\n')
        {
            lineNumber++;
        }
        // After this increment, position is one past the character's zero-based offset. The first
        // character gives position 1.
        position++;

        ProcessChar(o);
    }

    private void ProcessTextChar(char o)
    {
        switch (o)
        {
        case '&':
            state.Buffer.g(0);
            ReadOffset = ScanTextEntity;
            break;
        case '<':
            // position already counts this '<', so position - 1 is its zero-based offset, later
            // stored in the tree node as the element's start.
            ReadCount = position - 1;
            // Trailing whitespace before a tag goes out as whitespace, separate from the text.
            FlushBuffer(FlushTrimmed);
            tokenBuffer.g(0);
            ReadOffset = ScanTagOpen;
            break;
        // The newline itself is included in the flush. FlushKeepTrailing then keeps the whitespace
        // at the end as pending text.
        case '\n':
            AppendTextChar(o);
            if (ignoreWhitespace)
            {
                // Flush.
                FlushBuffer(FlushKeepTrailing);
            }
            break;
        default:
            AppendTextChar(o);
            break;
        }
    }

    private bool ProcessTagNameChar(char o)
    {
        // Letters of a name accumulate until some other character ends it.
        if (IsNameChar(o))
        {
            tokenBuffer.AppendChar(o);
            return true;
        }
        if (o == '!')
        {
            // Markup after "<!" or "<?" starts with an empty token, and the text before it is
            // flushed.
            tokenBuffer.g(0);
            FlushBuffer(FlushAsText);
            ReadOffset = ScanBang;
            return true;
        }
        if (o == '?')
        {
            tokenBuffer.g(0);
            FlushBuffer(FlushAsText);
            ReadOffset = ScanPi;
            return true;
        }
        // '/' counts as an end tag only directly after '<'. Otherwise it ends the name, as in
        // "<br/>".
        if (o == '/' && lastChar == '<')
        {
            ReadOffset = ScanEndTagName;
            return true;
        }
        // The "<name" read so far is given back as text, and the character is processed again in
        // text state. The false result tells the caller not to update lastChar again.
        if (state.IsRunning || ! IsAcceptedElement(tokenBuffer))
        {
            AppendTextChar('<');
            AppendTextString(tokenBuffer.ToString());
            ReadOffset = ScanText;
            ProcessChar(o);
            return false;
        }
        // For "<a b", the space ends the name "a", BeginElement runs and the scanner moves on to
        // read attributes.
        BeginElement();
        if (o == '>')
        {
            CloseStartTag();
        }
        else
        {
            ReadOffset = ScanInTag;
        }
        return true;
    }

    private void ProcessChar(char o)
    {

        switch (ReadOffset)
        {

        case ScanAfterTag:
            // Whitespace right after markup is held back until the next non-whitespace character
            // shows where it belongs.
            if (IsWhitespaceChar(o))
            {
                AppendTextChar(o);
                break;
            }
            // Before a tag, or with PreserveWhitespace off, the held whitespace becomes a
            // whitespace event. With it on, "<a>  x" sends "  x" as one text.
            if (o == '<' || ! state.IsValid)
            {
                FlushBuffer(FlushAsWhitespace);
            }
            ReadOffset = ScanText;
            ProcessTextChar(o);
            break;
        case ScanText:
            ProcessTextChar(o);
            break;
        case ScanTextEntity:
            if (IsNameChar(o) || o == '#')
            {
                state.Buffer.AppendChar(o);
                break;
            }
            if (! IsCapturing())
            {
                ResolveEntity(o);
                AppendTextString(Writer.ToString());
            }
            else
            {
                // While capturing, the entity name and its terminator are kept as text without
                // resolution. The '&' is kept in front of them.
                AppendTextChar('&');
                AppendTextString(state.Buffer.ToString());
                AppendTextChar(o);
                state.Buffer.g(0);
            }
            ReadOffset = ScanText;
            if (o != ';')
            {
                // The character that ended the entity is not part of it. It is fed back in text
                // state, so "&amp<b>" still opens a tag. The return skips the update of lastChar
                // below, because the nested call already did it.
                ProcessChar(o);
                return;
            }
            break;
        case ScanUnquotedEntity:
            if (IsNameChar(o) || o == '#')
            {
                state.Buffer.AppendChar(o);
                break;
            }
            // Entities in unquoted values are resolved here whether or not capturing is on.
            ResolveEntity(o);
            tokenBuffer.AppendString(Writer.ToString());
            ReadOffset = ScanUnquotedValue;
            if (o != ';')
            {
                ProcessChar(o);
                return;
            }
            break;
        case ScanSingleQuotedEntity:
            if (IsNameChar(o) || o == '#')
            {
                state.Buffer.AppendChar(o);
                break;
            }
            if (! IsCapturing())
            {
                ResolveEntity(o);
                tokenBuffer.AppendString(Writer.ToString());
            }
            else
            {
                tokenBuffer.AppendString("&");
                tokenBuffer.AppendString(state.Buffer.ToString());
                tokenBuffer.AppendChar(o);
                state.Buffer.g(0);
            }
            ReadOffset = ScanSingleQuoted;
            if (o != ';')
            {
                ProcessChar(o);
                return;
            }
            break;
        case ScanDoubleQuotedEntity:
            if (IsNameChar(o) || o == '#')
            {
                state.Buffer.AppendChar(o);
                break;
            }
            // Same as the unquoted case, but afterwards scanning returns to the double-quoted
            // value.
            ResolveEntity(o);
            tokenBuffer.AppendString(Writer.ToString());
            ReadOffset = ScanDoubleQuoted;
            if (o != ';')
            {
                ProcessChar(o);
                return;
            }
            break;
        case ScanPi:
            if (o == '>' && lastChar == '?')
            {
                // The '?' was already appended to tokenBuffer on the previous character, before
                // the '>' showed that it closed the instruction.
                if (tokenBuffer.Length > 0)
                {
                    tokenBuffer.g(tokenBuffer.Length - 1);
                }
                EmitProcessingInstruction();
                ReadOffset = ScanAfterTag;
            }
            else
            {
                tokenBuffer.AppendChar(o);
            }
            break;
        case ScanCommentDash:
            // The first '-' was appended to tokenBuffer in ScanBang, and the second one opens the
            // comment body.
            if (o == '-')
            {
                tokenBuffer.g(0);
                ReadOffset = ScanComment;
            }
            else
            {
                ReadOffset = ScanDeclaration;
                tokenBuffer.AppendChar(o);
            }
            break;
        case ScanComment:
            if (o == '-')
            {
                ReadOffset = ScanCommentHyphen;
            }
            else
            {
                tokenBuffer.AppendChar(o);
            }
            break;
        case ScanCommentHyphen:
            if (o == '-')
            {
                // A comment is emitted at "--" unless capturing is on. While capturing, it is
                // emitted only once the closing '>' arrives.
                if (! IsCapturing())
                {
                    EmitComment();
                }
                ReadOffset = ScanCommentEnd;
            }
            else
            {
                // A lone '-' was only a hyphen in the body, so it is put back together with the
                // current character. "a-b" stays "a-b".
                tokenBuffer.AppendChar(lastChar);
                tokenBuffer.AppendChar(o);
                ReadOffset = ScanComment;
            }
            break;
        case ScanCommentEnd:
            // With HTMLComments on, whitespace after "--" is skipped, and a further '-' moves to
            // ScanCommentDash, where one more '-' opens a new comment body.
            if (state.IsSecure)
            {
                // HTML Comments
                if (o == '-')
                {
                    ReadOffset = ScanCommentDash;
                    break;
                }
                if (char.IsWhiteSpace(o))
                {
                    break;
                }
            }
            // In XML mode nothing but '>' may follow "--", so "<!-- a -- b -->" is rejected.
            if (o != '>')
            {
                throw new SslChainException(StateCommentBody, "Invalid XML: extra characters in comment declaration.");
            }
            if (IsCapturing())
            {
                EmitComment();
            }
            ReadOffset = ScanAfterTag;
            break;
        case ScanBracket:
            if (o == '[')
            {
                ReadOffset = ScanCdata;
            }
            else if (o == '>' && lastChar == ']')
            {
                tokenBuffer.g(tokenBuffer.Length - 1);
                EmitCdata();
                ReadOffset = ScanText;
            }
            else
            {
                tokenBuffer.AppendChar(o);
            }
            break;
        case ScanCdata:
            // The body gathers in state.Destination, which was flushed when "<!" started. The "]]"
            // of the terminator was appended before the '>' appeared.
            if (o == '>' && lastChar == ']' && previousChar == ']')
            {
                state.Destination.g(state.Destination.Length - 2);
                EmitCdata();
                ReadOffset = ScanText;
            }
            else
            {
                state.Destination.AppendChar(o);
            }
            break;
        case ScanBang:
            if (o == '[')
            {
                ReadOffset = ScanBracket;
            }
            else if (o == '-')
            {
                tokenBuffer.AppendChar(o);
                ReadOffset = ScanCommentDash;
            }
            else if (o == '>')
            {
                // An empty declaration "<!>" produces no event.
                ReadOffset = ScanAfterTag;
            }
            else
            {
                ReadOffset = ScanDeclaration;
                tokenBuffer.AppendChar(o);
            }
            break;
        case ScanDeclaration:
            if (o == '>')
            {
                ReadOffset = ScanAfterTag;
                EmitDeclaration();
                break;
            }
            // Brackets and quotes are tracked so that a '>' inside an internal subset or a quoted
            // literal does not end the declaration.
            if (o == '[')
            {
                ReadOffset = ScanDeclSubset;
            }
            else if (o == '"')
            {
                ReadOffset = ScanDeclDoubleQuote;
            }
            else if (o == '\'')
            {
                ReadOffset = ScanDeclSingleQuote;
            }
            tokenBuffer.AppendChar(o);
            break;
        case ScanDeclSubset:
            if (o == ']')
            {
                ReadOffset = ScanDeclaration;
            }
            tokenBuffer.AppendChar(o);
            break;
        case ScanDeclSingleQuote:
            if (o == '\'')
            {
                ReadOffset = ScanDeclaration;
            }
            tokenBuffer.AppendChar(o);
            break;
        case ScanDeclDoubleQuote:
            if (o == '"')
            {
                ReadOffset = ScanDeclaration;
            }
            tokenBuffer.AppendChar(o);
            break;
        case ScanTagOpen:
            // position has moved one past the '<', so position - 2 is again the '<' offset.
            ReadCount = position - 2;
            // A character that cannot start a tag makes the '<' literal text, so in "a < b" the
            // '<' stays in the text and the space is processed again.
            if (! (IsNameStartChar(o) || o == '/' || o == '?' || o == '!'))
            {
                AppendTextChar('<');
                ReadOffset = ScanText;
                ProcessChar(o);
                return;
            }
            ReadOffset = ScanTagName;
            // A false result means the character was already processed again as text, including
            // the lastChar update.
            if (! ProcessTagNameChar(o))
            {
                return;
            }
            break;
        case ScanTagName:
            if (! ProcessTagNameChar(o))
            {
                return;
            }
            break;
        case ScanInTag:
            // A '/' is skipped here and is left in lastChar. For "<br/>", CloseStartTag then sees
            // '/' before '>' and emits an empty element.
            if (IsWhitespaceChar(o) || o == '/')
            {
                break;
            }
            if (o == '>')
            {
                CloseStartTag();
                break;
            }
            tokenBuffer.AppendChar(o);
            ReadOffset = ScanAttrName;
            break;
        case ScanAttrName:
            if (IsWhitespaceChar(o) || o == '>' || o == '=' || o == '/')
            {
                EndAttributeName();
                if (IsWhitespaceChar(o))
                {
                    ReadOffset = ScanAfterAttrName;
                    break;
                }
                // A name ended by '>' or '/' has no value, so it is stored at once with value "".
                if (o != '=')
                {
                    EndAttribute();
                }
                if (o == '>')
                {
                    CloseStartTag();
                    break;
                }
                ReadOffset = o == '=' ? ScanAfterEquals : ScanInTag;
            }
            else
            {
                tokenBuffer.AppendChar(o);
            }
            break;
        case ScanAfterAttrName:
            if (IsWhitespaceChar(o))
            {
                // Eat white space.
                break;
            }
            switch (o)
            {
            case '>':
                EndAttribute();
                CloseStartTag();
                break;
            case '=':
                ReadOffset = ScanAfterEquals;
                break;
            case '/':
                EndAttribute();
                ReadOffset = ScanInTag;
                break;
            // A new name after whitespace means the previous attribute had no value.
            default:
                EndAttribute();
                tokenBuffer.AppendChar(o);
                ReadOffset = ScanAttrName;
                break;
            }
            break;
        case ScanAfterEquals:
            if (IsWhitespaceChar(o))
            {
                // Eat white space.
                break;
            }
            switch (o)
            {
            case '>':
                // With IsClosed on, "=" followed by '>' is rejected. Otherwise the attribute gets
                // an empty value.
                if (IsClosed)
                {
                    // If DOM support enabled, entire document must be well formed.
                    throw new SslChainException(StateCommentBody, "Invalid XML markup.");
                }
                EndAttribute();
                CloseStartTag();
                break;
            case '\'':
                ReadOffset = ScanSingleQuoted;
                break;
            case '"':
                ReadOffset = ScanDoubleQuoted;
                break;
            case '&':
                state.Buffer.g(0);
                ReadOffset = ScanUnquotedEntity;
                break;
            default:
                tokenBuffer.AppendChar(o);
                ReadOffset = ScanUnquotedValue;
                break;
            }
            break;
        case ScanUnquotedValue:
            if (o == '&')
            {
                state.Buffer.g(0);
                ReadOffset = ScanUnquotedEntity;
            }
            else if (IsWhitespaceChar(o) || o == '>')
            {
                // In "<a b=c/>" the '/' was appended to the value. It is taken back off before
                // storing, so the value is "c" and lastChar '/' still makes the element empty.
                if (o == '>' && lastChar == '/')
                {
                    tokenBuffer.g(tokenBuffer.Length - 1);
                }
                EndAttribute();
                if (o == '>')
                {
                    CloseStartTag();
                    break;
                }
                ReadOffset = ScanInTag;
            }
            else
            {
                tokenBuffer.AppendChar(o);
            }
            break;
        case ScanSingleQuoted:
            // Only the matching quote ends the value. '<', '>' and the other quote are kept as
            // value characters.
            switch (o)
            {
            case '&':
                state.Buffer.g(0);
                ReadOffset = ScanSingleQuotedEntity;
                break;
            case '\'':
                EndAttribute();
                ReadOffset = ScanInTag;
                break;
            default:
                tokenBuffer.AppendChar(o);
                break;
            }
            break;
        case ScanDoubleQuoted:
            switch (o)
            {
            case '&':
                state.Buffer.g(0);
                ReadOffset = ScanDoubleQuotedEntity;
                break;
            case '"':
                EndAttribute();
                ReadOffset = ScanInTag;
                break;
            default:
                tokenBuffer.AppendChar(o);
                break;
            }
            break;
        case ScanEndTagName:
            // lastChar '/' means this is the first character after "</". A character that cannot
            // start a name makes "</" literal text.
            if (lastChar == '/' && ! IsNameStartChar(o))
            {
                AppendTextString("</");
                ReadOffset = ScanText;
                ProcessChar(o);
            }
            else if (IsNameChar(o))
            {
                tokenBuffer.AppendChar(o);
            }
            else
            {
                // The first character that is not part of the name ends it and is processed again
                // in the next state.
                ReadOffset = ScanAfterEndTagName;
                ProcessChar(o);
            }
            break;
        case ScanAfterEndTagName:
            if (! IsWhitespaceChar(o))
            {
                // The same Label filter as for start tags. A rejected name is written back as
                // text.
                if (! IsAcceptedElement(tokenBuffer))
                {
                    AppendTextString("</");
                    AppendTextString(tokenBuffer.ToString());
                    ReadOffset = ScanText;
                    ProcessChar(o);
                    return;
                }
                EndElement(NotSelfClosing);
                // Anything but '>' after the name leaves the scanner waiting for '>'. EndElement
                // has already run at that point.
                ReadOffset = o != '>' ? ScanEndTagClose : ScanAfterTag;
            }
            break;
        case ScanEndTagClose:
            // Extra characters before the end tag's '>' are an error with IsClosed on and skipped
            // otherwise.
            if (IsClosed)
            {
                throw new SslChainException(StateCommentBody, "Invalid XML markup.");
            }
            if (o == '>')
            {
                ReadOffset = ScanText;
            }
            break;
        default:
            break;

        }

        // Skipped by the early returns above, whose nested ProcessChar call has already updated
        // this history.
        previousChar = lastChar;
        lastChar = o;

        if (state.IsDisposed)
        {
            // Calls the base class member, not the attribute-prefix test that this class declares
            // under the same name.
            base.RethrowPending();
        }
    }
    /*
    ---- EVENTS ----
    The following forward the events for different
    markup to the handler, if one is set.
    */

    public void EmitTextNode(String o)
    {
        // Each event method below does nothing when no handler is set, and otherwise passes its
        // arguments on to the handler.
        if (state.Session != null)
        {
            state.Session.j(o);
        }
    }

    public void EmitNamespace(String o, String v)
    {
        if (state.Session != null)
        {
            state.Session.p(o, v);
        }
    }

    public void EmitEndTextNode(String o)
    {
        if (state.Session != null)
        {
            state.Session.m(o);
        }
    }

    public void EmitWhitespace(String o)
    {
        if (state.Session != null)
        {
            state.Session.a(o);
        }
    }

    public void EmitPi(String o, StringBuilderWrapper v)
    {

        if (state.Session != null)
        {
            // The text goes in a one-element array, and whatever the array holds after the call is
            // written back into v, so the handler can change the text that ResolveEntity produced.
            String[] z = new String[1];
            z[0] = v.ToString();
            state.Session.a(o, z);
            v.g(0);
            v.AppendString(z[0]);
        }
    }

    public void EmitStartElement(String o, String v, String z, bool aa)
    {
        if (state.Session != null)
        {
            state.Session.x(o, v, z, aa);
        }
    }

    public void EmitEndElement(String o, String v, String z, bool aa)
    {
        if (state.Session != null)
        {
            state.Session.l(o, v, z, aa);
        }
    }

    public void EmitDocumentType(String o)
    {
        if (state.Session != null)
        {
            state.Session.s(o);
        }
    }

    public void EmitCommentText(String o)
    {
        if (state.Session != null)
        {
            state.Session.y(o);
        }
    }

    public void EmitMarkedSection(String o, String v)
    {
        if (state.Session != null)
        {
            state.Session.K(o, v);
        }
    }

    public void EmitCdataText(String o)
    {
        if (state.Session != null)
        {
            state.Session.d(o);
        }
    }


    public override void OnStatus(int o, String v)
    {
        if (state.Session != null)
        {
            state.Session.O(o, v);
        }
    }


    public void OnParseComplete()
    {
    }

    static XmlTextParser()
    {

        // The static constructor runs before the first use of the class, so these values are set
        // before any parsing.
        SelfClosing = true;
        NotSelfClosing = false;
        // Group 1 is the name, group 2 the optional opening quote and group 3 the value. The
        // lookbehinds pick the run up to the matching quote, a bare value takes word characters
        // only, and \2? allows the closing quote. For version="1.0" encoding='utf-8', the result
        // is ("version","1.0") and ("encoding","utf-8").
        pseudoAttributePattern = new AttributePattern("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
    }

}
}
