/*
 * Builds an AtomPub service document in a text buffer and writes it to an output stream in pieces.
 * The header comes first: its title and xml:base are taken from an item popped off the
 * FeedContext. Collection elements follow through WriteCollection, and WriteServiceDocument then
 * closes the workspace and service. Every public step flushes the buffer. The m_bIsResponseOutput
 * flag is shared by all entry points, so the header is written at most once, whichever method runs
 * first. WriteErrorDocument appends error code and message elements in place of collections.
 */
using System;
using MelmeTro;
using FormulaEngine;

namespace FormulaEngine
{
    internal class AtomServiceDocumentWriter : FeedWriterBase, IFeedHost
    {
        /// <summary>
        /// Namespace URIs declared on the service element: AppNamespace as both the default and the
        /// app prefix, AtomNamespace as the atom prefix.
        /// </summary>
        private static string AppNamespace = "http://www.w3.org/2007/app";
        private static string AtomNamespace = "http://www.w3.org/2005/Atom";

        /// <summary>
        /// Two spaces per nesting level, so Indent2 is four spaces and Indent3 is six.
        /// </summary>
        private static string Indent1 = "  ";
        private static string Indent2 = Indent1+Indent1;
        private static string Indent3 = Indent2 + Indent1;

        /// <summary>
        /// Set by WriteServiceHeader and checked by every public writer, so a later call never
        /// writes a second XML declaration and service start tag.
        /// </summary>
        private bool m_bIsResponseOutput = false;
        /// <summary>
        /// The output of this SDO -- sending back a service document.
        /// </summary>
        protected internal TextBuilder outputBuffer = new TextBuilder();

        /// <summary>
        /// Optional destination; when it is null, FlushOutput falls back to the context's
        /// ResponseStream.
        /// </summary>
        public StreamWrapper3 outputStream = null;

        /// <summary>
        /// Writes the header only if no earlier call did, then closes the workspace and service and
        /// flushes. Called after WriteCollection calls, this yields header, collections and end in
        /// that order.
        /// </summary>
        public void WriteServiceDocument(FeedContext poctx)
        {
	        if (m_bIsResponseOutput == false) this.WriteServiceHeader(poctx);
	        this.WriteServiceEnd();
            this.FlushOutput(poctx);
        }         

	    /// <summary>
	    /// If no header has been written yet, it first takes an item from the context with PopItem
	    /// and sets that item's rss:title and rss:description to texts carrying the exception
	    /// message. It then writes the header. The ecode and emessage elements are appended
	    /// XML-escaped and flushed; no closing service tags are written here.
	    /// </summary>
	    public void WriteErrorDocument(FeedContext poctx, RSBException e)
	    {
	        AttributeItem oMetaRS = null;
	        string sMessage = "";
	        sMessage += e.GetMessage();

	        if (m_bIsResponseOutput == false){
                if (poctx != null && oMetaRS == null)
                    oMetaRS = poctx.PopItem();

                if (oMetaRS != null)
                {
                    oMetaRS.SetAttr("rss:title", "Error code: " + e.GetMessage());
                    oMetaRS.SetAttr("rss:description", "Error : " + e.GetMessage());
                }
		        this.WriteServiceHeader(poctx);
		        m_bIsResponseOutput = true;
	        }
	    
            this.outputBuffer.Append("<rsb:ecode>" + RequestHelpers.EscapeXmlText(e.GetCode()) + "</rsb:ecode>");
            this.outputBuffer.Append("<rsb:emessage>" + RequestHelpers.EscapeXmlText(sMessage) + "</rsb:emessage>");
	    
	        this.FlushOutput(poctx);
	    }
        /// <summary>
        /// Copies the content type, and the data service version with a semicolon added ("1.0;" by
        /// default), onto the HTTP headers item. It does nothing when the context has no such item.
        /// Overriding GetContentType or GetDataServiceVersion changes what is sent.
        /// </summary>
        public void SetResponseHeaders(FeedContext poctx)
        {
            if( poctx.GetItem(HttpHeadersItem.HttpHeadersLabel) != null )
            {
                poctx.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", this.GetContentType());
                poctx.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("DataServiceVersion", this.GetDataServiceVersion()+";");
            }
        }

        /// <summary>
        /// Attribute names are scanned in order, and each is split at its first colon into a prefix
        /// and a local name. The first name whose local part equals "title", ignoring case, is
        /// used: "rss:title" gives prefix "rss", and the value is read back with
        /// GetValue("rss:title"). With a null result or no title attribute, nothing but a possible
        /// header is written. The buffer is flushed in every case.
        /// </summary>
        public void WriteCollection(FeedContext context, AttributeItem poResult)
        {
            if (m_bIsResponseOutput == false) this.WriteServiceHeader(context);
            // get the collection name
            bool collectionFound = false;
            String collectionName = "";
            String collectionUri = "";

            if (poResult != null)
            {
                ObjectList3 enumResSetColumns;
                enumResSetColumns = poResult.ListAttributeNames(null, false);
                for (int i = 0; i < enumResSetColumns.CountItems(); i++)
                {
                    collectionName = (string)enumResSetColumns.GetObject(i);
                    int nIndex = collectionName.IndexOf(':');
                    if (nIndex != -1)
                    {
                        collectionUri = collectionName.Substring(0, nIndex);
                        collectionName = collectionName.Substring(nIndex + 1);

                    }
                    if (TextHelper.EqualsIgnoreCase(collectionName, "title"))
                    {
                        collectionFound = true;
                        break;
                    }
                }

                if (collectionFound == true)
                {
                    this.WriteCollectionElement(poResult.GetValue(collectionUri+":"+ collectionName));
                }
            }
            this.FlushOutput(context);
        }

        /// <summary>
        /// Writes the XML declaration, then the service element with svcUri as xml:base and the
        /// three namespace declarations, then the opening workspace and its atom:title. A null
        /// title becomes "Default". Title and URI are appended exactly as given.
        /// </summary>
        protected internal virtual void WriteServiceStart(string svcTitle, string svcUri)
        {
            outputBuffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n");

            outputBuffer.Append("<service xml:base=\"");
            if (svcTitle == null)
                 svcTitle = "Default";

            outputBuffer.Append(svcUri);
            outputBuffer.Append("\" ");
            outputBuffer.Append("xmlns:atom=\"" + AtomServiceDocumentWriter.AtomNamespace + "\" ");
            outputBuffer.Append("xmlns:app=\"" + AtomServiceDocumentWriter.AppNamespace + "\" ");
            outputBuffer.Append("xmlns=\"" + AtomServiceDocumentWriter.AppNamespace+"\">\r\n");
            outputBuffer.Append(AtomServiceDocumentWriter.Indent1+"<workspace>\r\n");
            outputBuffer.Append(AtomServiceDocumentWriter.Indent2+"<atom:title>" + svcTitle +"</atom:title>\r\n");   
        }


        /// <summary>
        /// Emits one collection element whose href and atom:title are both the XML-escaped name, at
        /// indent levels two and three inside the workspace.
        /// </summary>
        protected internal virtual void WriteCollectionElement(String svcName)
        {
            outputBuffer.Append(AtomServiceDocumentWriter.Indent2 + "<collection href=\"");
            outputBuffer.Append(RequestHelpers.EscapeXmlText(svcName));
            outputBuffer.Append("\">\r\n");

            outputBuffer.Append(AtomServiceDocumentWriter.Indent3 + "<atom:title>");
            outputBuffer.Append(RequestHelpers.EscapeXmlText(svcName));
            outputBuffer.Append("</atom:title>\r\n");

            outputBuffer.Append(AtomServiceDocumentWriter.Indent2 + "</collection>\r\n");
        }

        /// <summary>
        /// Closes the workspace and service opened by WriteServiceStart, so it has to follow the
        /// header for the document to be well formed.
        /// </summary>
        protected internal virtual void WriteServiceEnd()
        {
            outputBuffer.Append(AtomServiceDocumentWriter.Indent1 + "</workspace>\r\n</service>\r\n");
        }

        protected internal virtual String GetContentType()
        {
            String sHeader = "application/xml;charset=utf-8"; 
            return sHeader;
        }

        protected internal virtual String GetDataServiceVersion()
        {
            String sHeader = "1.0"; 
            return sHeader;
        }

        /// <summary>
        /// Encodes the whole buffer as UTF-8 and writes it to outputStream, or to the context's
        /// ResponseStream when outputStream is null; if both are null the bytes are dropped. The
        /// buffer is replaced either way, so each flush sends only the text added since the
        /// previous one. Any exception is rethrown as an RSBException carrying the original
        /// message.
        /// </summary>
        private void FlushOutput(FeedContext context)
        {
            try
            {
                byte[] m_oByteFeedArray = null;

                StreamWrapper3 oStream = outputStream;

                m_oByteFeedArray = TextConverter.StringToUtf8Bytes( outputBuffer.Text() );

                if (oStream != null || (context.ResponseStream != null))
                {
                    if (oStream == null)
                        oStream = context.ResponseStream;

                    if (oStream != null)
                    {
                        oStream.Write(m_oByteFeedArray);
                        oStream.Flush();
                    }
                }
                outputBuffer = new TextBuilder();
           }
            catch (Exception ex)
            {
                throw new RSBException("rsb:atom_repsonse", "Unable to write an ATOM feed to the response stream." +
                                "The write failed because of the following error." + CodedException.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Marks the header as written, then takes the next context item with PopItem and reads its
        /// title and rss:link; odata:title and odata:link override these when present. A link
        /// containing ".torratia" is cut four characters after the start of that text and a slash
        /// is added. The start elements are then written and flushed at once.
        /// </summary>
        private void WriteServiceHeader(FeedContext poContext)
        {
            m_bIsResponseOutput = true;
            AttributeItem oMetaRS = poContext.PopItem();
            String title = oMetaRS.GetValue("title");
            String link = oMetaRS.GetValue("rss:link");

            // override with atom properties if present
            if (oMetaRS != null && oMetaRS.GetValue("odata:title") != null)
            {
                title = oMetaRS.GetValue("odata:title");
            }

            if (oMetaRS != null && oMetaRS.GetValue("odata:link") != null)
            {
                link = oMetaRS.GetValue("odata:link");
                if (link == null)
                    link = "";
                int idxExt = link.IndexOf(".torratia");
                if (idxExt > -1)
                    link = link.Substring(0, idxExt + 4) + "/";
            }


            // write the response
            this.WriteServiceStart(title, link);
            this.FlushOutput(poContext);

        }
    }
}
