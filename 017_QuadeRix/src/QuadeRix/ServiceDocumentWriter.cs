/*
 * Writes an OData service document as an AtomPub service element with one workspace, listing
 * entity sets as collections and, from version four, singletons. Initialize runs lazily on the
 * first AddItem or WriteEnd: it sets isBatch so it runs once, derives BaseUrl from the base
 * channel item, writes the header and flushes. Each AddItem then appends at most one resource, and
 * WriteEnd appends the footer. Every call flushes. JsonServiceDocumentWriter replaces the header,
 * footer and AddItem while keeping this flow.
 */
using System.Security.Cryptography;
using System.Net.Mail;

using MelmeTro;

namespace QuadeRix {
  internal class ServiceDocumentWriter : ODataResponseWriter {
    /// <summary>
    /// Initializing here means a document with no items still gets its header before the footer
    /// closes the workspace and service.
    /// </summary>
    public override void WriteEnd(ScriptContext a) {
      if (!isBatch) {
        Initialize(a);
      }
      WriteFooter();
      FlushResponse(a);
    }

    public override void AddItem(ScriptContext a, ChannelInfo d) {
      if (!isBatch) {
        Initialize(a);
      }

      // Both kind and name must be non-empty, and the kind goes through EncodeValue before it is
      // matched against the lower-case word. An entity set becomes a collection, a singleton is
      // written only when maxVersion is at least four, and any other kind adds nothing.
      if (d != null && !FileUtils.IsNullOrEmpty(d.GetAttributeValue("odata:kind")) && !FileUtils.IsNullOrEmpty(d.GetAttributeValue("odata:name")) && TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(d.GetAttributeValue("odata:kind"), 'ř', 322), "entityset", 433, 390)) {
        WriteCollection(d.GetAttributeValue("odata:name"));
      }
      else if (d != null && !FileUtils.IsNullOrEmpty(d.GetAttributeValue("odata:kind")) && !FileUtils.IsNullOrEmpty(d.GetAttributeValue("odata:name")) && TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(d.GetAttributeValue("odata:kind"), '¢', 185), "singleton", 864, 855) && maxVersion >= ODataResponseWriter.VersionFour) {
        WriteResource("metadata:singleton", d.GetAttributeValue("odata:name"));
      }
      FlushResponse(a);
    }

    protected internal virtual void WriteHeader(string a) {
      textWriter.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n");
      textWriter.Append("<service xml:base=\"");
      // A null title falls back to Default; the title only fills atom:title, while xml:base always
      // comes from BaseUrl.
      if (a == null) {
        a = "Default";
      }
      textWriter.Append(this.BaseUrl);
      textWriter.Append("\" ");
      textWriter.Append("xmlns:atom=\"http://www.w3.org/2005/Atom\" ");
      textWriter.Append("xmlns:app=\"http://www.w3.org/2007/app\" ");
      // The OData metadata namespace and the $metadata context are declared only for version four
      // and up, which matches the metadata:singleton elements that AddItem emits only there.
      if (maxVersion >= ODataResponseWriter.VersionFour) {
        textWriter.Append("xmlns:metadata=\"").Append("http://docs.oasis-open.org/odata/ns/metadata").Append("\" ");
        textWriter.Append("metadata:context=\"$metadata\" ");
      }
      textWriter.Append("xmlns=\"http://www.w3.org/2007/app\">\r\n");
      textWriter.Append(PathAndCryptoSupport.JoinPaths<string, string>(ODataResponseWriter.IndentString, "<workspace>\r\n", 57, 30));
      textWriter.Append(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(ODataResponseWriter.DoubleIndent, "<atom:title>", a, "</atom:title>\r\n", 'Ǘ', 499));
    }

    protected internal virtual void WriteCollection(string a) {
      WriteResource("collection", a);
    }

    /// <summary>
    /// The element name is written as given, so metadata:singleton relies on the prefix declared in
    /// WriteHeader; the href and the title are both the XML-escaped name.
    /// </summary>
    protected internal virtual void WriteResource(string a, string d) {
      textWriter.Append(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(ODataResponseWriter.DoubleIndent, "<", a, " href=\"", 'ɰ', 596));
      textWriter.Append(RsbUtilities.EscapeXml(d));
      textWriter.Append("\">\r\n");
      textWriter.Append(PathAndCryptoSupport.JoinPaths<string, string>(ODataResponseWriter.TripleIndent, "<atom:title>", 830, 793));
      textWriter.Append(RsbUtilities.EscapeXml(d));
      textWriter.Append("</atom:title>\r\n");
      textWriter.Append(ODataResponseWriter.DoubleIndent + "</" + a + ">\r\n");
    }

    protected internal virtual void WriteFooter() {
      textWriter.Append(PathAndCryptoSupport.JoinPaths<string, string>(ODataResponseWriter.IndentString, "</workspace>\r\n</service>\r\n", 42, 13));
    }

    protected internal void Initialize(ScriptContext a) {
      // Set first so that later AddItem and WriteEnd calls skip initialization and the header is
      // written only once.
      isBatch = true;
      object d = a.PeekBaseItem();
      // rss:link is the default, and a non-null odata:link replaces it.
      BaseUrl = (d as ChannelInfo).GetAttributeValue("rss:link");
      if (d is ChannelInfo && ((ChannelInfo)d).GetAttributeValue("odata:link") != null) {
        BaseUrl = (d as ChannelInfo).GetAttributeValue("odata:link");
        if (BaseUrl == null) {
          BaseUrl = "";
        }
        int j = ConnectionHandlerBase2.FindTextIndex<string, string>(BaseUrl, ".torratia", 715, 675);
        if (j > -1) {
          BaseUrl = PathAndCryptoSupport.JoinPaths<string, string>(BaseUrl.Substring(0,j + ".torratia".Length), "/", 834, 869);
        }
        // A non-empty user name taken from the current context is added after the base URL
        // together with "@" and "/".
        var k = RestrictKeyword.ExtractUserName(ContextFactory.CreateWrapper());
        if (!FileUtils.IsNullOrEmpty((object)k as string)) {
          BaseUrl = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(BaseUrl, "@", (object)k as string, "/", '˲', 726);
        }
      }
      WriteHeader(feedTitle);
      FlushResponse(a);
    }

    protected internal override string GetContentType(ScriptContext a) {
      var d = a.PeekBaseItem();
      // An explicit odata:format wins over the Accept header. Only xml or application/atom+xml,
      // ignoring case, or an Accept value containing either XML type selects application/xml;
      // everything else, including a missing Accept header, gives application/atomsvc+xml.
      var j = (d as ChannelInfo).GetAttributeValue("odata:format");
      if (RsbUtilities.IsNullOrEmpty(j as string)) {
        var k = a.LookupItem(HttpHeaderItem.HttpHeaderName).GetAttributeValue("Accept");
        if (!RsbUtilities.IsNullOrEmpty(k as string)) {
          if (ConnectionHandlerBase2.FindTextIndex<string, string>(k, "application/xml", 304, 344) > -1 || ConnectionHandlerBase2.FindTextIndex<string, string>(k, "application/atom+xml", 505, 401) > -1) {
            return "application/xml;charset=utf-8";
          } else {
            return "application/atomsvc+xml;charset=utf-8";
          }
        } else {
          return "application/atomsvc+xml;charset=utf-8";
        }
      } else {
        if (TextCodec.EqualsIgnoreCase(j as string, "xml") || TextCodec.EqualsIgnoreCase(j as string, "application/atom+xml")) {
          return "application/xml;charset=utf-8";
        } else {
          return "application/atomsvc+xml;charset=utf-8";
        }
      }
    }


    /// <summary>
    /// Starts empty and is set by Initialize before the header reads it for xml:base.
    /// </summary>
    protected internal string BaseUrl = "";
    internal static void RemoveEntryFromList<T0, T1>(T1 list, T0 key, int key1, char key2) where T1 : System.Collections.SortedList { list.Remove(key); }
  }
}
