using System;
using System.Windows.Forms;
using MelmeTro;
using System.Collections;
using System.Collections.Generic;
using MelmeTro.includes;

namespace QuadeRix
{
  /// <summary>
  /// Turns RSS or Atom XML into script items. Until the first recognised element, state.Count stays
  /// -1 (format unknown). It becomes RssFeed (1) or AtomFeed (2) after that.
  /// </summary>
  internal sealed class FeedParser : IFolderWriter
  {
    internal FeedParser()
    {
      // The constructors differ only in context. Without one, ProcessEntry would fail on its first
      // element.
      this.state = new MelmeTro.FeedOps.Diff.DiffRunState();
      object obj = new ObjectTable();
      this.state.Groups = (ObjectTable)obj;
      this.stopped = false;
      IEnumerable<char> enumerable = null;
      // A null KeyName means no error so far. Input and entries are only handled while it stays
      // null.
      this.state.KeyName = (string)(enumerable as string);
      this.errorMessage = null;
      this.Prefix = "rss:";
      int num = -1;
      this.state.Count = num;
      long num2 = 0L;
      this.state.StartTicks = num2;
      // A maxItems of -1 means no limit. StartTicks counts the entries already handed to the
      // context.
      this.maxItems = -1L;
      this.IsActive = true;
      object obj2 = new NamespaceDeclaration();
      this.state.Progress = (NamespaceDeclaration)obj2;
      this.context = null;
      ProviderBase provider = new XmlStreamParser(this, this);
      this.state.Options = provider as XmlStreamParser;
      // This parser reports its events back to this object, so OnStartElement, OnCData and
      // ProcessEntry receive them.
      this.state.Options.Ej(true);
    }

    internal FeedParser(ScriptContext context)
    {
      this.state = new MelmeTro.FeedOps.Diff.DiffRunState();
      object obj = new ObjectTable();
      this.state.Groups = (ObjectTable)obj;
      this.stopped = false;
      IComparable<string> comparable = null;
      this.state.KeyName = (string)comparable;
      this.errorMessage = null;
      this.Prefix = "rss:";
      int num = -1;
      this.state.Count = num;
      long num2 = 0L;
      this.state.StartTicks = num2;
      this.maxItems = -1L;
      this.IsActive = true;
      object obj2 = new NamespaceDeclaration();
      this.state.Progress = (NamespaceDeclaration)obj2;
      this.context = context;
      ProviderBase provider = new XmlStreamParser(this, this);
      this.state.Options = provider as XmlStreamParser;
      this.state.Options.Ej(true);
    }

    public void ProcessBytes(byte[] data)
    {
      try
      {
        // Input is dropped once the item limit is reached, an error is recorded, or a script has
        // stopped the run. Example: with maxItems 5 and StartTicks 5, nothing more is parsed.
        bool flag = (this.maxItems == -1L || this.state.StartTicks < this.maxItems) && this.state.KeyName == null && !this.stopped;
        if (flag)
        {
          string @string = DataCodec.DecodeDefault(data);
          this.state.Options.EW(@string);
        }
      }
      catch (ProtocolException ex)
      {
        string text = "rsb:parse";
        // Setting the error code also blocks all later input, because the gate requires KeyName to
        // be null.
        this.state.KeyName = text;
        object[] array = new object[4];
        array[0] = "Could not parse the incoming feed, error on line :";
        array[1] = this.state.Options.lineNumber;
        array[2] = " Error: ";
        array[3] = ProtocolException.GetMessage(ex);
        object message = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(array, 279, 'Ŕ');
        this.errorMessage = message as string;
      }
    }

    public void ProcessText(string text)
    {
      try
      {
        // Same gate as ProcessBytes, without the byte decoding step.
        bool flag = (this.maxItems == -1L || this.state.StartTicks < this.maxItems) && this.state.KeyName == null && !this.stopped;
        if (flag)
        {
          this.state.Options.EW(text);
        }
      }
      catch (ProtocolException ex)
      {
        string value = "rsb:parse";
        this.state.KeyName = value;
        object[] array = new object[4];
        array[0] = "Could not parse the incoming feed, error on line :";
        array[1] = this.state.Options.lineNumber;
        array[2] = " Error: ";
        array[3] = ProtocolException.GetMessage(ex);
        this.errorMessage = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(array, 536, 'ɛ');
      }
    }

    public void ProcessChildren(ChannelInfo item, XPathNode parent)
    {
      object nodes = parent.CollectNodes();
      int i = 0;
      while (i < ((UntypedList)nodes).CountItems())
      {
        XPathNode child = (XPathNode)((UntypedList)nodes).GetAt(i);
        this.ProcessNode("", item, child);
        i++;
      }
    }

    /// <summary>
    /// Parses one standalone item document with a separate parser, then flattens its root's
    /// children into item.
    /// </summary>
    public void ParseFeed(ChannelInfo item, string text)
    {
      try
      {
        object obj = new XmlStreamParser(null, new object());
        (obj as XmlStreamParser).SetTreeEnabled(true);
        ((XmlStreamParser)obj).FeedText(text);
        object node = (obj as XmlStreamParser).SelectElement("/");
        // A root named entry switches this parser to Atom naming. The prefix then becomes "atom:",
        // and the empty SourceUrl stops later elements from matching as channel-level data.
        bool flag = TextHelper2.Matches<string, string>(((XPathNode)node).GetName(), "entry", 791, 800);
        if (flag)
        {
          this.state.Count = 2;
          this.state.Filter = (string)"entry";
          this.state.SourceUrl = (string)"";
          this.Prefix = "atom:";
        }
        this.ProcessChildren(item, (XPathNode)node);
      }
      catch (Exception)
      {
        // Any failure, including a parse error, is reported as one RSBException. The original
        // exception is not kept.
        throw new MelmeTro.RSBException("rsb:feed_parser", "MelmeTro feed parser could not parse an item in the feed.");
      }
    }

    /// <summary>
    /// Flattens node into item attributes. Nested names are joined with "_" (for example
    /// rss:image_url), and XML attributes are written through ReplaceText with the attribute key.
    /// </summary>
    private void ProcessNode(string parentPrefix, ChannelInfo item, XPathNode node)
    {
      try
      {
        bool emitValue = true;
        object childPrefix = "";
        bool processAttributes = true;
        bool processChildren = true;
        object name = "";
        int num = SocketSupport.IndexOfChar<string>(node.GetName(), ':', 733, 667);
        bool flag2 = TextHelper2.Matches<string, string>(parentPrefix, "", 404, 419);
        // Only top-level nodes get this.Prefix. A top-level name that already has a colon passes
        // its prefix part and the node value to item.SetCustomAttribute instead.
        if (flag2)
        {
          flag2 = (num == -1);
          if (flag2)
          {
            name = PathAndCryptoSupport.JoinPaths<string, string>(this.Prefix, node.GetQualifiedName(), 589, 618);
          }
          else
          {
            name = node.GetName();
            object obj3 = TextCodec.Substring(name as string, 0, num);
            item.SetCustomAttribute(obj3 as string, node.GetValue());
          }
        }
        else
        {
          name = PathAndCryptoSupport.JoinPaths<string, string>(parentPrefix, node.GetQualifiedName(), 42, 13);
        }
        // The text is captured before the children are walked, but written only after them.
        object obj4 = EdiHelpers.FormatAsString<object>(node.textBuffer, '\u0087', 193);
        childPrefix = PathAndCryptoSupport.JoinPaths<string, string>(name as string, "_", 557, 522);
        // Atom content_properties is unwrapped. Its children keep their own names with no prefix,
        // and the wrapper emits no value or attributes.
        flag2 = (this.state.Count == 2 && TextHelper2.Matches<string, string>(name as string, "atom:content_properties", 600, 623));
        if (flag2)
        {
          emitValue = false;
          processAttributes = false;
          childPrefix = "";
        }
        int i = 0;
        while (i < node.Namespaces.CountItems())
        {
          ServerEntry entry = (ServerEntry)node.Namespaces.PeekAt(i);
          string key = entry.Key;
          string value = entry.Extra;
          // In Atom, inline XML content (type application/xml) and elements marked null="true"
          // emit no value and no attributes. Their children are still processed.
          flag2 = (this.state.Count == 2 && TextHelper2.Matches<string, string>(name as string, "atom:content", 28, 43) && TextHelper2.Matches<string, string>(key, "type", 712, 767) && TextHelper2.Matches<string, string>(value, "application/xml", 116, 67));
          if (flag2)
          {
            emitValue = false;
            processAttributes = false;
          }
          else
          {
            flag2 = (this.state.Count == 2 && TextCodec.EqualsIgnoreCase(key, "null") && TextCodec.EqualsIgnoreCase(value, "true"));
            if (flag2)
            {
              emitValue = false;
              processAttributes = false;
            }
          }
          i++;
        }
        i = 0;
        while (processAttributes && i < node.Namespaces.CountItems())
        {
          ServerEntry entry = (ServerEntry)node.Namespaces.PeekAt(i);
          string key = entry.Key;
          string value = entry.Extra;
          // Attributes with a null key or value are skipped.
          flag2 = (key != null && value != null);
          if (flag2)
          {
            item.SetAttribute(TransferPump.ReplaceText<string, string, string>(name as string, "@", key, '͚', '͑'), value);
          }
          i++;
        }
        object children = node.CollectNodes();
        flag2 = (((UntypedList)children).CountItems() > 0 && processChildren);
        if (flag2)
        {
          int num2 = 0;
          while (num2 < ((UntypedList)children).CountItems())
          {
            XPathNode child = (XPathNode)((UntypedList)children).GetAt(num2);
            this.ProcessNode(childPrefix as string, item, child);
            num2++;
          }
        }
        flag2 = emitValue;
        if (flag2)
        {
          item.SetAttribute(name as string, obj4 as string);
        }
      }
      catch (MelmeTro.RSBException)
      {
      }
    }

    public void OnStartDocument(string text)
    {
    }

    public void OnEndDocument(string text)
    {
    }

    /// <summary>
    /// Handles each completed element. The Filter element (item or entry) becomes one item. Error
    /// elements in the BeldeVio namespace set the error state, and other children of channel or feed
    /// go to the top item.
    /// </summary>
    public void ProcessEntry(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
    {
      object root = this.state.Options.documentRoot;
      object item = this.context.PeekExtraItem();
      object name = ((XPathNode)root).GetQualifiedName();
      string value = (root as XPathNode).GetValue();
      ((ChannelInfo)item).SetCustomAttribute("atom", "http://www.w3.org/2005/Atom");
      bool flag = TextHelper2.Matches<string, string>(name as string, this.state.Filter, 420, 403);
      if (flag)
      {
        // Entries past the limit, after an error, or after a stop are not counted or sent.
        flag = ((this.maxItems == -1L || this.state.StartTicks < this.maxItems) && this.state.KeyName == null && !this.stopped);
        if (!flag)
        {
          return;
        }
        this.state.StartTicks += 1L;
        object children = (root as XPathNode).CollectNodes();
        int i = 0;
        while (i < ((UntypedList)children).CountItems())
        {
          XPathNode child = (XPathNode)((UntypedList)children).GetAt(i);
          this.ProcessNode("", (ChannelInfo)item, child);
          i++;
        }
        // CDATA captured for this entry is cleared, so it cannot leak into the next entry.
        TripleDesHelper.ClearTable<Hashtable>(this.state.Groups, 419, 'Ƃ');
        try
        {
          this.context.NotifyService((ChannelInfo)item);
        }
        catch (BreakOutsideLoopException)
        {
          // A script breaking out of its loop ends the feed. Later entries are ignored, and no
          // error is recorded.
          this.stopped = true;
        }
        catch (MelmeTro.RSBException ex)
        {
          // A script failure is stored as the error code and message, which also blocks further
          // input.
          this.state.KeyName = ConnectionEventSink2.ComposeErrorText<MelmeTro.RSBException>(ex, 782, 768) as string;
          this.errorMessage = TarArchiveComponent.GetExceptionMessage<MelmeTro.RSBException>(ex, 258, 267);
        }
        try
        {
          ((ChannelInfo)item).RemoveAttribute("*");
        }
        catch (MelmeTro.RSBException)
        {
        }
        return;
      }
      // Matches on the namespace value case-insensitively. The text becomes the error code and
      // halts further parsing.
      flag = (TextCodec.EqualsIgnoreCase(name as string, "ecode") && TextCodec.EqualsIgnoreCase(value, "http://www.melmetro.com/ns?BeldeVio/v2/"));
      if (flag)
      {
        this.state.KeyName = EdiHelpers.FormatAsString<object>(((XPathNode)root).textBuffer, 'ˌ', 650);
        return;
      }
      flag = (TextCodec.EqualsIgnoreCase(name as string, "emessage") && TextCodec.EqualsIgnoreCase(value, "http://www.melmetro.com/ns?BeldeVio/v2/"));
      if (flag)
      {
        this.errorMessage = EdiHelpers.FormatAsString<object>(((XPathNode)root).textBuffer, 'Ʃ', 495);
        return;
      }
      flag = (((XPathNode)root).GetParent() != null && TextHelper2.Matches<string, string>(((XPathNode)root).GetParent().GetQualifiedName(), this.state.SourceUrl, 757, 706));
      if (flag)
      {
        object top = this.context.PeekTopItem();
        // An info element is written as operation metadata. Any other channel-level element is
        // flattened like an entry field.
        bool flag2 = (root as XPathNode).GetName().Equals("info");
        if (flag2)
        {
          this.WriteOperationInfo((ChannelInfo)top, (XPathNode)root);
        }
        else
        {
          this.ProcessNode("", (ChannelInfo)top, root as XPathNode);
        }
      }
    }

    /// <summary>
    /// Copies the attributes of info onto item, then writes name, description, default, xs:type and
    /// key for each input, output and attr child. Missing attributes fall back to defaults; for
    /// example, xs:type becomes "string".
    /// </summary>
    private void WriteOperationInfo(ChannelInfo item, XPathNode node)
    {
      int num = 0;
      while (num < node.Namespaces.CountItems())
      {
        ServerEntry entry = (ServerEntry)node.Namespaces.PeekAt(num);
        string text = entry.Key;
        string text2 = entry.Extra;
        item.AddAttribute(PathAndCryptoSupport.JoinPaths<string, string>("info:operation@", text, 720, 759), text2);
        num++;
      }
      object children = node.CollectNodes();
      num = 0;
      while (num < ((UntypedList)children).CountItems())
      {
        XPathNode child = (XPathNode)((UntypedList)children).GetAt(num);
        bool flag = (TextHelper2.Matches<string, string>(child.GetQualifiedName(), "input", 82, 101) || TextHelper2.Matches<string, string>(child.GetQualifiedName(), "output", 439, 384) || TextHelper2.Matches<string, string>(child.GetQualifiedName(), "attr", 271, 312));
        if (flag)
        {
          ObjectTable values = new ObjectTable();
          string text4 = PathAndCryptoSupport.JoinPaths<string, string>("info:", child.GetQualifiedName(), 960, 999);
          this.AddAttributeValue("name", child.Namespaces, "", values, text4);
          this.AddAttributeValue("description", child.Namespaces, "", values, text4);
          this.AddAttributeValue("default", child.Namespaces, "", values, text4);
          this.AddAttributeValue("xs:type", child.Namespaces, "string", values, text4);
          this.AddAttributeValue("key", child.Namespaces, "false", values, text4);
          object keys = values.KeyList();
          while (((ListCursor)keys).HasNext())
          {
            string text5 = (string)((ListCursor)keys).Next();
            string text6 = (string)values.Get(text5);
            item.AddAttribute(text5, text6);
          }
        }
        num++;
      }
    }

    private void AddAttributeValue(string attributeName, UntypedList attributes, string defaultValue, ObjectTable values, string prefix)
    {
      int j;
      for (j = 0; j < attributes.CountItems(); j++)
      {
        ServerEntry entry = (ServerEntry)attributes.GetAt(j);
        bool flag = TextHelper2.Matches<string, string>(entry.GetKey(), attributeName, 653, 698);
        if (flag)
        {
          values.Set(TransferPump.ReplaceText<string, string, string>(prefix, "@", attributeName, 'Ɨ', 'Ɯ'), entry.GetExtra());
          break;
        }
      }
      bool flag2 = j >= attributes.CountItems();
      if (flag2)
      {
        values.Set(prefix + "@" + attributeName, defaultValue);
      }
    }

    public void OnComment(string text)
    {
    }

    public void NotifyRecordUpdated(int code, string text)
    {
    }

    public void OnAttributeList(string name, string[] values)
    {
    }

    public void OnEntityReference(string name)
    {
    }

    public void OnDoctype(string text)
    {
    }

    public void OnXmlDeclaration(string text)
    {
    }

    /// <summary>
    /// Only CDATA sections are stored, keyed by the current element name. A later section inside
    /// the same element replaces the earlier one.
    /// </summary>
    public void OnCData(string kind, string text)
    {
      bool flag = TextHelper2.Matches<string, string>(kind, "CDATA", 480, 471);
      if (flag)
      {
        this.state.Groups.Set(((XPathNode)this.state.Options.documentRoot).GetQualifiedName(), text);
      }
    }

    public void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
    {
      // The format is chosen once, from the first channel, feed or entry element. Later elements
      // never change it.
      bool flag = this.state.Count == -1;
      if (flag)
      {
        // RSS items sit under channel and keep the rss: prefix.
        flag = (localName == "channel");
        if (flag)
        {
          this.state.Count = 1;
          this.state.Filter = (string)"item";
          this.state.SourceUrl = (string)"channel";
        }
        else
        {
          flag = (localName == "feed");
          if (flag)
          {
            this.state.Count = 2;
            this.state.Filter = (string)"entry";
            this.state.SourceUrl = (string)"feed";
            this.Prefix = "atom:";
          }
          else
          {
            flag = (localName == "entry");
            if (flag)
            {
              this.state.Count = 2;
              this.state.Filter = (string)"entry";
              this.state.SourceUrl = (string)"";
              this.Prefix = "atom:";
            }
          }
        }
      }
    }

    public void OnEndElement(string namespaceUri, string name)
    {
    }

    public string GetErrorCode()
    {
      return (this.state.KeyName as string);
    }

    public string GetErrorMessage()
    {
      return this.errorMessage;
    }

    public void SetMaxItems(long value)
    {
      this.maxItems = value;
    }

    /// <summary>
    /// seed and check are not used by this method.
    /// </summary>
    internal static string GetKeyContainer(IntPtr handle, short seed, int check)
    {
      return nsoftware.Sys.Internal.Public.CertLib.GetPrivateKeyContainer(handle) as string;
    }

    private ScriptContext context;

    private bool stopped;

    private string errorMessage;

    public string Prefix;

    private long maxItems;

    public bool IsActive;

    private MelmeTro.FeedOps.Diff.DiffRunState state;

    private const int AtomFeed = 2;

    private const int RssFeed = 1;
  }
}
