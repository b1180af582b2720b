/*
 * Streams an RSS 2.0 response in parts. Whichever of WriteResult, WriteEnd and WriteError runs
 * first also writes the XML prolog, the opening rss tag with its namespace declarations, and the
 * channel opening and metadata; later calls add only item or error markup. Text collects in a
 * TextBuffer, and every public write call ends with FlushOutput, which sends that text and starts
 * a new buffer. The header is written only while state.L is false, and state.F keeps the declared
 * prefixes that every FeedBuilder receives. SetOperation only changes the output when it runs
 * before the header is written.
 */
using System;
using MelmeTro;

namespace EltaFen {
internal sealed class RssResponseWriter : EntryCollection, FeedBase
{
  public const int ErrorStatus = 501;
  public const string GeneratorName = "MelmeTro - http://www.feeds.example";
  public const string ContentType = "application/xml";

    /// <summary>
    /// Channel-level item; when it is null, WriteHeader, WriteError or SetOperation takes it from
    /// the context's PeekItem.
    /// </summary>
    public FeedData Document;
    public StreamAdapter2 Response;
    private TextBuffer output;
    private OperationInfo operation;

    /// <summary>
    /// L is tested and set around header writing, F maps each declared prefix to its declaration
    /// text, and A is a reused declaration that GetDeclaration fills.
    /// </summary>
    private MelmeTro.BeldeVio.ListFormatters.ListState state;



    /// <summary>
    /// Writes ls:sort only for names whose prefix before the colon, passed to qF, gives a string.
    /// For "dc:title" it writes ns as that string and both label and CXMLElement as "title". Names
    /// without a colon or with an unresolved prefix are skipped, and a null item writes nothing,
    /// not even the list markers.
    /// </summary>
    private void WriteListInfo(FeedData item)
    {
        if (item == null) { return; }
        output.Append("<ls:treatAs>list</ls:treatAs>\n");
        output.Append("<ls:listinfo>\n");
        object names = item.a("*"); string name;
        int i; int j;
        for (i = 0; i < (names as ObjectList).t(); i++)
        {
            name = (string)(names as ObjectList).v(i);
            j = name.IndexOf(':');
            if (j != -1)
            {
              object ns = item.qF(name.Substring(0, j));
              if (ns is string)
              {
                name = name.Substring(j + 1); // cut out the namespace
                output.Append("<ls:sort ns=\"" + (ns as string) + "\" label=\"" + name + "\" CXMLElement=\"" + name + "\"/>\n");
              }
            }
        }
        output.Append("</ls:listinfo>\n");
    }


    private void WriteHeader(BusContext b, FeedData d)
    {
        state.L = true;
        output.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
        output.Append(@"<rss version=""2.0"" ");
        output.Append("");


        // these are the default namespaces we always declare
        output.Append(@"xmlns:ls=""http://www.microsoft.com/schemas/rss/core/2005"" ");
        output.Append(@"xmlns:dc=""http://purl.org/dc/elements/1.1/"" ");
        state.F.p("mirorel", @"xmlns:mirorel=""http://www.feeds.example/ns/v2/""");
        output.Append(@"xmlns:x=""http://www.feeds.example/ns/v2/anonymous/"" ");
        state.F.p("x", @"xmlns:x=""http://www.feeds.example/ns/v2/anonymous/""");
        state.F.p("ls", @"xmlns:ls=""http://www.microsoft.com/schemas/rss/core/2005""");
        state.F.p("dc", @"xmlns:dc=""http://purl.org/dc/elements/1.1/""");

        if (b != null && Document == null) { Document = b.PeekItem(); }
        if (Document != null)
        {
            Document.yP("rss:generator", ValueConverter.Q(GeneratorName));
            object namespaces = Document.qq();
            object cursor = ValueConverter.Gm(namespaces as ArgumentTable);
            while ((cursor as ListCursor).HasNext())
            {
                string prefix = (string)(cursor as ListCursor).Next();
                string uri = (string)(namespaces as ArgumentTable).X(prefix);

                state.A.GetDeclaration(prefix, uri);
                // Only prefixes missing from state.F are added and written, so a document
                // namespace that reuses a fixed prefix such as dc is not declared twice.
                if (state.F.X(prefix) == null) { state.F.p(prefix, state.A.Declaration); output.Append(" " + state.A.Declaration); }
            }


            output.Append(ValueConverter.R(Document, state.F, false));
        }
        if (d != null) { output.Append(ValueConverter.R(d, state.F, false)); }
        output.Append(">");

        output.Append("<channel>\n");

        // If yw finds rss:treatas on Document, list info is written only when yC gives "list", and
        // yV then nulls that key before the channel builder runs; otherwise list info is written
        // for d, which does nothing when d is null, as from WriteEnd or WriteError.
        if (Document != null && Document.yw("rss:treatas", false) != null)
        {
            if ("list".Equals(Document.yC("rss:treatas", false))) { WriteListInfo(d); }
            Document.yV("rss:treatas", (string)null);
        }
        else { WriteListInfo(d); }
        if (operation != null) { output.Append(operation.BuildInfoXml()); }
        if (Document != null) { FeedBuilder builder = new FeedBuilder(state.F, true, Document); builder.emitGuid = false; output.Append(builder.ToXmlString()); }
        else { output.Append("<generator>" + ValueConverter.Q(GeneratorName) + "</generator>"); }
    }
    /// <summary>
    /// Writes the header on the first call, then serializes d with the shared prefix table; GUIDs
    /// are left out when b.Options.e is false, and the text is flushed right away.
    /// </summary>
    public void WriteResult(BusContext b, FeedData d)
    {
        if (state.L == false)
        {
            WriteHeader(b, d);
            state.L = true;
        }
        FeedBuilder builder = new FeedBuilder(state.F, false, d);
        if (b != null && b.Options.e == false) { builder.emitGuid = false; }
        output.Append(builder.ToXmlString());

        this.FlushOutput(b);
    }

    public void WriteEnd(BusContext b)
    {
        // With nothing written yet, the header comes first, so an empty result still opens a
        // channel before closing it.
        if (state.L == false) { WriteHeader(b, null); state.L = true; }
        output.Append("</channel>\n");
        output.Append("");
        this.FlushOutput(b);
    }



    /// <summary>
    /// Encodes the buffer with CertificateCodec.EncodeAsciiBytes, then writes and flushes it. The
    /// buffer is replaced only after the write succeeds, and any failure is rethrown as an
    /// RSBException carrying the cause's text. With both Response and Source null, nothing is sent,
    /// but the buffer is still cleared.
    /// </summary>
    private void FlushOutput(BusContext b)
    {
        try
        {
            byte[] data = null;

            object target = Response;
            data = CertificateCodec.EncodeAsciiBytes(output.ToString());

            if (!(target is StreamAdapter2) && b != null && b.Source != null) { target = b.Source; }
            StreamAdapter2 stream = (StreamAdapter2)target;
            if (stream != null) { stream.Write(data); stream.Flush(); }
            output = new TextBuffer();
        }
        catch (Exception e)
        {
            throw new RSBException("mirorel:rss_repsonse", "Unable to write RSS to the response." +
              "The write failed because of the following error." + ArchiveException.k(e));
        }
    }

    /// <summary>
    /// Before the header is written, the message goes into Document's title and description so that
    /// the channel metadata reports it; after the header, only the ecode and emessage elements
    /// follow the items already sent. Adding "" turns a null message into an empty string.
    /// </summary>
    public void WriteError(BusContext b, RSBException d)
    {
        string message = "" + d.Message;
        if (state.L == false)
        {
            if (b != null && Document == null) { Document = b.PeekItem(); }
            Document.yO("rss:title", "Error: " + message);
            Document.yO(
              "rss:description",
              "Error Code: " + MelmeTro.FeedOps.Union.A<RSBException>(d, 389, 453) + " -- Error Description: " +
              message);
            this.WriteHeader(b, null);
            state.L = true;
        }
        output.Append("<mirorel:ecode>" + ValueConverter.Q(MelmeTro.FeedOps.Union.A<RSBException>(d, 430, 494)) + "</mirorel:ecode>");
        output.Append("<mirorel:emessage>" + ValueConverter.Q(message) + "</mirorel:emessage>");
        this.FlushOutput(b);
    }

    public void SetOperation(BusContext b)
    {
        // When b.Options.I.Q() is above zero, the operation comes from the TemplateResult that
        // I.m() returns; otherwise it is looked up in b.Options.k by Document's _opname. b must
        // not be null.
        if (Document == null) { Document = b.PeekItem(); }
        if (b.Options.I.Q() > 0)
        {
            TemplateResult result = (TemplateResult)b.Options.I.m();
            if (result != null) { operation = result.v(); }
        }
        else
        {
            string opName = Document.yC("_opname", false);

            if (opName != null) { operation = (OperationInfo)b.Options.k.X(opName); }
        }
    }


    public RssResponseWriter()
    {
        state = new MelmeTro.BeldeVio.ListFormatters.ListState();

        state.L = false;
        Document = null; Response = null; output = new TextBuffer();
        operation = null;
        state.A = new NamespaceDeclaration();
        state.F = new ArgumentTable();
    }
}



}
