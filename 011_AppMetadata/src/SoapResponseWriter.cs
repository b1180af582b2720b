/*
 * Turns the items of a request into a SOAP response. AddRecord stores the result of
 * RsbItem.Duplicate for each item. WriteResponse then builds the whole envelope in buffer and
 * writes it to context.responseStream. The envelope holds either one response element with an Item
 * per stored record or, if SetError was called first, a soap:Fault. Nothing is sent before
 * WriteResponse, and Complete adds nothing.
 */
namespace App.Metadata
{
    using System;
    using MelmeTro;

    /*
        class NAME: SoapResponseWriter
        functionality:
            This class generates the SOAP response based on the items produced by the query.
    */
    internal sealed class SoapResponseWriter : HandlerBase, IItemWriter
    {
        internal static String SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        private ObjectList items;
        private TextBuilder buffer;
        XmlNamespaceDeclaration namespaceDeclaration;
        DatePartMap namespaces;
        /// <summary>
        /// Stays null unless SetError is called; a non-null value makes WriteResponse write a fault
        /// and none of the stored items.
        /// </summary>
        MelmeTro.RSBException error = null;
        /// <summary>
        /// The default namespace is WsdlBuilder.TargetNamespaceUri, the target namespace of the
        /// schema WsdlBuilder writes, so the response element matches its declaration there.
        /// </summary>
        private void OpenElement(String name)
        {
            buffer.uk('<').uk(name).uk(" xmlns='").uk(WsdlBuilder.TargetNamespaceUri).uk("'>");
        }

        /**
        * Writes the XML declaration and opens the SOAP envelope and body
        * before the serialized items are written.
        */
        private void WriteEnvelopeStart(RequestContext context)
        {
            buffer.uk("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            buffer
                .uk("<soap:Envelope xmlns:soap='")
                .uk(SoapResponseWriter.SoapEnvelopeNamespace)
                .uk("'>")
                .uk("<soap:Body>");
        }

        private void CloseElement(String name)
        {
            buffer.uk("</").uk(name).uk(">");
        }

        private void WriteEnvelopeEnd()
        {
            buffer.uk("</soap:Body></soap:Envelope>");
        }

        public SoapResponseWriter()
        {
            items = new ObjectList();
            buffer = new TextBuilder();
            namespaceDeclaration = new XmlNamespaceDeclaration();
            namespaces = new DatePartMap();
        }

        public void AddRecord(RequestContext context, RsbItem item)
        {
            RsbItem copy = RsbItem.Duplicate(item, false);
            items.Add(copy);
        }

        public void WriteResponse(RequestContext context)
        {
            this.WriteEnvelopeStart(context);
            string responseName;
            
            int i;
            if (error == null)
            {
                // The name is the service name plus Response, the same name WsdlBuilder.BuildWsdl
                // gives the response element in its schema.
                responseName = WsdlBuilder.GetServiceName() + "Response";
                this.OpenElement(responseName);
                for (i = 0; i < items.GetCount(); i++)
                {
                    RsbItem item = (RsbItem)items.GetItem(i);
                    this.WriteItem(item);
                }

                this.CloseElement(responseName);
            }
            else
            {
                this.WriteFault();
            }

            this.WriteEnvelopeEnd();

            this.WriteToStream(context);
        }

        /// <summary>
        /// When responseStream is null the built text is dropped without error. Any failure is
        /// rethrown with its own code, and the caught exception, passed through
        /// ExceptionFormatter.uL, is appended to the message.
        /// </summary>
        private void WriteToStream(RequestContext context)
        {
            try
            {
                byte[] data = NameMatcher.ut(buffer.Nq());
                OutputStreamWrapper stream;
                stream = context.responseStream;
                if (stream != null)
                {
                    stream.Write(data);
                    stream.Flush();
                }
            }
            catch (Exception ex)
            {
                throw new MelmeTro.RSBException(
                    "rsb:soap_repsonse",
                    "Unable to write SOAP to the response."
                        + "The write failed because of the following error."
                        + ExceptionFormatter.uL(ex));
            }
        }

        public void SetError(RequestContext context, MelmeTro.RSBException exception)
        {
            error = exception;
        }

        /// <summary>
        /// Names are sorted first, so the order of Attr elements does not depend on the order in
        /// which attributes were set. Values are read at positions 1 to CountAttrValues and
        /// XML-escaped, while the name is written as it is.
        /// </summary>
        private void WriteItem(RsbItem item)
        {
            buffer.uk("<Item>");
            ObjectList names = item.FindNames("*");
            int i;
            if (names.GetCount() > 0)
            {
                names.Sort();
            }

            for (i = 0; i < names.GetCount(); i++)
            {
                buffer.uk("<Attr>").uk("<Name");
                String name = (String)names.GetItem(i);
                int colon = name.IndexOf(':');
                // A colon after the first character marks a prefixed name. Its namespace comes
                // from the item, with a fixed URI used when the item has none for that prefix.
                if (colon > 0)
                {
                    string prefix = StringHelper.L(name, 0, colon);
                    string uri = item.GetNamespaceUri(prefix);
                    if (uri == null)
                    {
                        uri = "http://backend.userland.com/rss2";
                    }

                    buffer.uk("").uk(prefix).uk("='").uk(uri).uk("'");
                }

                buffer.uk(">").uk(name).uk("</Name>");
                for (int index = 1; index <= item.CountAttrValues(name); index++)
                {
                    //serialize - the value should be escaped.
                    String value = WebUtils.XmlEscape(item.GetAttrValueAt(name, index));
                    buffer.uk("<Value>").uk(value).uk("</Value>");
                }

                buffer.uk("</Attr>");
            }

            buffer.uk("</Item>");
        }

        private void WriteFault()
        {
            // The fault text is the exception's ToString, XML-escaped, under the fault code
            // soap:Server.
            String message = error.ToString();
            buffer
                .uk("<soap:Fault>")
                .uk("<faultcode>soap:Server</faultcode>")
                .uk("")
                .uk(WebUtils.XmlEscape(message))
                .uk("")
                .uk("</soap:Fault>");
        }

        public void Complete(RequestContext context)
        {
        }
    }
}
