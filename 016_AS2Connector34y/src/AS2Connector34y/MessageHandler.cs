/*
 * Reads a code-list XML file into the EdiContext's value table. Each field element starts a new
 * list and records its Name attribute in ValueSink, each value element adds its Code attribute to
 * the current list, and the end of the field stores that list under the recorded name through
 * StoreValues. EdiBuilder later fetches these lists by element name when it builds elements.
 */
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace AS2Connector34y
{
    internal sealed class MessageHandler : XmlParser
    {
        private ProtocolClient.Holder holder;
        private EdiContext context;
        /// <summary>
        /// Reset the handler and parse the file
        /// </summary>
        public void Initialize(string fileName)
        {
            // Drops any list left from an earlier parse before the next file starts.
            this.holder.Payload = null;
            ValueSink.A();

            this.Restart();
            this.SetDomMode(false);
            this.ParseFile(fileName);
        }
        /// <summary>
        /// Start a field or collect a value of the current field
        /// </summary>
        public override void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            HeaderEntry element = new HeaderEntry();
            element.L(localName);
            element.V();

            if (element.b("field"))
            {
                this.holder.Payload = new SegmentArrayList();
                ValueSink.L(GetAttributeText("Name"));
            }
            else if (element.b("value"))
            {
                this.holder.Payload.Add(GetAttributeText("Code"));
            }
        }

        /// <summary>
        /// Save the values collected for the field under its name
        /// </summary>
        public override void OnEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            HeaderEntry element = new HeaderEntry();
            element.L(qualifiedName);
            element.V();

            if (element.b("field"))
            {
                context.StoreValues(ValueSink.b(), this.holder.Payload);
                // The name and list are then released so the next field builds its own list.
                ValueSink.A();
                this.holder.Payload = null;
            }
        }
    }

}
