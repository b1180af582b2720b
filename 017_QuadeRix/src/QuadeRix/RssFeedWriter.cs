/*
 * Streams an RSS 2.0 document in pieces. Whichever of AddItem, WriteEnd or WriteError runs first
 * writes the channel header, and FeedEntryConverter turns each item into XML. Every call ends with
 * Flush, which sends the buffered text out and starts a new buffer. FeedBuffers pairs that text
 * buffer with a table of namespace prefixes already declared, which is shared with each converter
 * so prefixes are not declared twice. ReadExNonRssFlag must run before the header is written for
 * operation info to appear in it.
 */
using MelmeTro;
using QuadeRix;

namespace QuadeRix
{
  internal sealed class RssFeedWriter : IProgressHandler, IItemReporter
  {

    /// <summary>
    /// The first item also supplies the header's namespaces and list info. Id generation is
    /// switched off when a context is given and its Format.khi is false; with a null context the
    /// converter's own setting stands.
    /// </summary>
    public void AddItem(ScriptContext context, ChannelInfo item)
    {
      if (!headerWritten)
      {
        WriteHeader(context, item);
        headerWritten = true;
      }
      var converter = new FeedEntryConverter(buffers.Target, false, item);
      if (context != null && !context.Format.khi)
      {
        (converter as FeedEntryConverter).generateIds = false;
      }
      buffers.Source.Append((converter as FeedEntryConverter).ToXml());
      Flush(context);
    }
    /// <summary>
    /// Chooses operationInfo from the top of context.Format.Validity when that is not empty.
    /// Otherwise it uses the Operations entry named by Context's _opname attribute, taking Context
    /// from the base item if it is not set.
    /// </summary>
    public void ReadExNonRssFlag(ScriptContext context)
    {
      HelpPageBase page;
      if (Context == null) Context = context.PeekBaseItem();
      if (context.Format.Validity.Depth() > 0)
      {
        page = (HelpPageBase)context.Format.Validity.A();
        if (page != null)
        {
          operationInfo = page.E();
        }
      }
      else
      {
        var operationName = Context.ResolveAttribute("_opname", false);
        if (operationName as string != null)
        {
          operationInfo = (OperationInfo)context.Format.Operations.Get(operationName as string);
        }
      }
    }
    /// <summary>
    /// Closes channel and rss. For an empty feed the header is written first, so the output is
    /// still a complete document.
    /// </summary>
    public void WriteEnd(ScriptContext context)
    {
      if (!headerWritten)
      {
        this.WriteHeader(context, null);
        headerWritten = true;
      }
      buffers.Source.Append("</channel>\n");
      buffers.Source.Append("</rss>\n");
      Flush(context);
    }
    /// <summary>The feed text being written (Source) and the namespaces it declares (Target).</summary>
    internal sealed class FeedBuffers
    {
      internal TextBuilder Source;
      internal ObjectTable Target;
    }
    private FeedBuffers buffers;
    /// <summary>
    /// HTTP status code 501, Not Implemented.
    /// </summary>
    public const int NotImplementedStatus = 501;
    /// <summary>
    /// Set once the header is in the buffer; keeps AddItem, WriteEnd and WriteError from writing it
    /// again.
    /// </summary>
    private bool headerWritten;
    /// <summary>
    /// Channel-level item: it supplies header namespaces, the generator, treatas and the channel
    /// entry, and receives the error title and description.
    /// </summary>
    public ChannelInfo Context;
    /// <summary>
    /// Destination for Flush; when it is not an InputStream, the context's configSource is used
    /// instead.
    /// </summary>
    public InputStream Output;
    private OperationInfo operationInfo;
    /// <summary>
    /// For each child name with a prefix, such as x:price where the item has an attribute x holding
    /// a namespace, writes an ls:sort element with label and CXMLElement price. Names without a
    /// colon or with an unknown prefix are skipped. A null item writes nothing, not even the
    /// treatAs marker.
    /// </summary>
    private void WriteListInfo(ChannelInfo item)
    {
      if (item != null)
      {
        buffers.Source.Append("<ls:treatAs>list</ls:treatAs>\n");
        buffers.Source.Append("<ls:listinfo>\n");
        var names = item.FindChildList("*");
        for (var i = 0; i < (names as UntypedList).CountItems(); i++)
        {
          var name = (string)(names as UntypedList).GetAt(i);
          var colon = SocketSupport.IndexOfChar<string>(name, ':', 28, 90);
          if (colon != -1)
          {
            var ns = item.GetAttrNull(TextCodec.Substring(name, 0, colon));
            if (ns != null)
            {
              name = TextCodec.TailOfString(name, colon + 1);
              buffers.Source.Append("<ls:sort ns=\"" + (ns as string) + "\" label=\"" + name + "\" CXMLElement=\"" + name + "\"/>\n");
            }
          }
        }
        buffers.Source.Append("</ls:listinfo>\n");
      }
    }
    public const string Generator = "MelmeTro - http://www.melmetro.com";
    public const string ContentType = "application/xml";
    private NamespaceDeclaration namespaceDecl;
    /// <summary>
    /// Order matters: first the fixed rsb, ls, dc and x declarations, then Context's
    /// attribute-table prefixes not yet in Target, then namespaces added by AddXmlNamespaces for
    /// Context and item. All of these come before the closing &gt; of the rss tag, and only then
    /// does channel content follow.
    /// </summary>
    private void WriteHeader(ScriptContext context, ChannelInfo item)
    {
      headerWritten = true;
      buffers.Source.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
      buffers.Source.Append("<rss version=\"2.0\" ");
      buffers.Source.Append("xmlns:rsb=\"http://www.melmetro.com/ns?BeldeVio/v2/\" ");
      buffers.Source.Append("xmlns:ls=\"http://www.microsoft.com/schemas/rss/core/2005\" ");
      buffers.Source.Append("xmlns:dc=\"http://purl.org/dc/elements/1.1/\" ");
      buffers.Target.Set("rsb", "xmlns:rsb=\"http://www.melmetro.com/ns?BeldeVio/v2/\"");
      buffers.Source.Append("xmlns:x=\"http://www.melmetro.com/ns?BeldeVio/v2/anonymous/\" ");
      buffers.Target.Set("x", "xmlns:x=\"http://www.melmetro.com/ns?BeldeVio/v2/anonymous/\"");
      buffers.Target.Set("ls", "xmlns:ls=\"http://www.microsoft.com/schemas/rss/core/2005");
      buffers.Target.Set("dc", "xmlns:dc=\"http://purl.org/dc/elements/1.1/\"");
      if (context != null && Context == null)
      {
        Context = context.PeekBaseItem();
      }
      if (Context != null)
      {
        Context.TrySetAttr("rss:generator", RsbUtilities.EscapeXml(RssFeedWriter.Generator));
        var attributes = Context.CreateAttributeTable();
        var cursor = (ListCursor)RsbUtilities.GetCurrentRecord((ObjectTable)attributes);
        while (cursor.HasNext())
        {
          var prefix = (string)cursor.Next();
          var uri = (string)((ObjectTable)attributes).Get(prefix);
          this.namespaceDecl.BuildDeclaration(prefix, uri);
          if (buffers.Target.Get(prefix) == null)
          {
            buffers.Target.Set(prefix, this.namespaceDecl.Declaration);
            buffers.Source.Append(" " + this.namespaceDecl.Declaration);
          }
        }
        buffers.Source.Append(RsbUtilities.AddXmlNamespaces(Context, buffers.Target, false));
      }
      if (item != null)
      {
        buffers.Source.Append(RsbUtilities.AddXmlNamespaces(item, buffers.Target, false));
      }
      buffers.Source.Append(">");
      buffers.Source.Append("<channel>\n");
      // When Context has a rss:treatas attribute, list info is written only if it matches list,
      // and the attribute is cleared before the channel entry is built from Context below. With no
      // such attribute, list info is written whenever an item is given.
      if (Context != null && Context.GetAttrValues("rss:treatas", false) != null)
      {
        if (TextHelper2.Matches<string, string>(Context.ResolveAttribute("rss:treatas", false), "list", 50, 5))
        {
          this.WriteListInfo(item);
        }
        Context.SetAttr("rss:treatas", (string)null);
      }
      else
      {
        this.WriteListInfo(item);
      }
      if (operationInfo != null)
      {
        buffers.Source.Append(operationInfo.BuildInfoXml());
      }
      // The channel entry itself is converted from Context without ids; with no Context only a
      // generator element is written.
      if (Context != null)
      {
        var converter = new FeedEntryConverter(buffers.Target, true, Context);
        (converter as FeedEntryConverter).generateIds = false;
        buffers.Source.Append((converter as FeedEntryConverter).ToXml());
      }
      else
      {
        buffers.Source.Append("<generator>" + RsbUtilities.EscapeXml(RssFeedWriter.Generator) + "</generator>");
      }
    }
    /// <summary>
    /// Before any header exists, the error becomes the channel title and description, so it shows
    /// even in an otherwise empty feed. In every case escaped rsb:ecode and rsb:emessage elements
    /// follow. The channel is left open.
    /// </summary>
    public void WriteError(ScriptContext context, RSBException error)
    {
      System.IConvertible message = "";
      message = (message as string) + TarArchiveComponent.GetExceptionMessage<RSBException>(error, 662, 671);
      if (!headerWritten)
      {
        if (context != null && Context == null)
        {
          Context = context.PeekBaseItem();
        }
        Context.WriteAttr("rss:title", "Error: " + (string)message);
        Context.WriteAttr("rss:description", "Error Code: " + ConnectionEventSink2.ComposeErrorText<RSBException>(error, 382, 368) + " -- Error Description: " + (string)message);
        WriteHeader(context, null);
        headerWritten = true;
      }
      buffers.Source.Append("<rsb:ecode>" + RsbUtilities.EscapeXml(ConnectionEventSink2.ComposeErrorText<RSBException>(error, 7, 9)) + "</rsb:ecode>");
      buffers.Source.Append("<rsb:emessage>" + RsbUtilities.EscapeXml(message as string) + "</rsb:emessage>");
      Flush(context);
    }
    public RssFeedWriter()
    {
      buffers = new FeedBuffers();
      headerWritten = false;
      Context = null;
      Output = null;
      buffers.Source = new TextBuilder();
      operationInfo = null;
      this.namespaceDecl = new NamespaceDeclaration();
      buffers.Target = new ObjectTable();
    }
    /// <summary>
    /// Encodes the whole buffer and writes it out; the buffer is replaced afterwards even when no
    /// stream was found, so that text is dropped. Any failure is rethrown as an RSBException
    /// rsb:rss_repsonse with the cause's message appended, and the buffer is left as it was.
    /// </summary>
    private void Flush(ScriptContext context)
    {
      try
      {
        System.Array bytes = null;
        var output = Output;
        bytes = DataCodec.EncodeDefaultAlt(EdiHelpers.FormatAsString<object>(buffers.Source, 'W', 17));
        if (!(output is InputStream) && context != null && context.configSource != null)
        {
          output = context.configSource;
        }
        if (output as InputStream != null)
        {
          (output as InputStream).uOW((byte[])bytes);
          (output as InputStream).FlushOut();
        }
        buffers.Source = new TextBuilder();
      }
      catch (System.Exception ex)
      {
        throw new RSBException("rsb:rss_repsonse", "Unable to write RSS to the response." + "The write failed because of the following error." + ProtocolException.GetMessage(ex));
      }
    }
    internal sealed class FeedEntry
    {
      internal string Name;
      internal string Label;
      internal string Detail;
      internal string Source;
      internal bool Enabled;
      internal StreamWrapper Handler;
      internal int Index;
      internal string Tag;
      internal FeedEntry()
      {
      }
    }
  }
}
