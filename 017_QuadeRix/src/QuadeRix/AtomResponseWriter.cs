using System;
using System.Web;
using MelmeTro;

namespace QuadeRix
{
    internal sealed class AtomResponseWriter : ODataResponseWriter
    {
        protected internal bool headerWritten = false;
        protected internal int itemCount = 0;

        public AtomResponseWriter()
        {
        }

        /// <summary>
        /// Flushes an atom feed out to the client.
        /// </summary>
        /// <param name="context"> The context to flush the feed for.</param>
        public override void WriteEnd(ScriptContext context)
        {
            if (headerWritten)
                WriteFeedFooter();

            if (entityType == null || entityType.Outputs.CountItems() <= 0)
                SetStatusCode(NoContentStatus);

            FlushResponse(context);
        }

        /// <summary>
        /// Writes a single entry out to the client, starting the feed first if needed.
        /// </summary>
        /// <param name="context">The context to use.</param>
        /// <param name="item">The item to write.</param>
        public override void AddItem(ScriptContext context, ChannelInfo item)
        {
            if (!headerWritten)
            {
                DataNamespace();
                headerWritten = true;
            }

            this.WriteEntry(item);
            
            itemCount++;

            if (itemCount > 150)
            {
                FlushResponse(context);
                itemCount = 0;
            }
        }

        /// <summary>
        /// Builds the beginning of the Response in the Atom protocol.
        /// </summary>
        protected internal new void DataNamespace()
        {
            textWriter.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
            textWriter.Append("<" + feedTitle + " xmlns=\"http://www.w3.org/2005/Atom\" ");
            textWriter.Append("xmlns:m=\"" + MetadataNamespace() + "\" >\r\n");
        }

        protected internal void WriteEntry(ChannelInfo item)
        {
            string type = string.Concat(new string[] { "\"Internal", this.containerName, "Schema.", feedTitle, "Output\"" });
            textWriter.Append(IndentString + "<element m:type=" + type + ">\r\n");

            if (entityType.Outputs.CountItems() != 1 || ((ConnectionOptions)entityType.Outputs.PeekAt(0)).domain != "*")
            {
                for (int m = 0; m < entityType.Outputs.CountItems(); m++)
                {
                    ConnectionOptions output = (ConnectionOptions)entityType.Outputs.PeekAt(m);
                    string name = output.domain;
                    string value = item.GetAttr(name);

                    if (value != null)
                    {
                        textWriter.Append(DoubleIndent + "<" + name + ">");
                        textWriter.Append(RsbUtilities.EscapeXml(value));
                        textWriter.Append("</" + name + ">\r\n");
                    }
                    else
                    {
                        textWriter.Append(DoubleIndent + "<" + name + " m:null=\"true\"/>\r\n");
                    }
                }
            }
            else
            {
                UntypedList attrs = item.ListAttrs("*");

                for (int j = 0; j < attrs.CountItems(); j++)
                {
                    string name = (string)attrs.PeekAt(j);

                    if (name.EndsWith("@type"))
                        continue;

                    string value = item.GetAttr(name);

                    if (value != null)
                    {
                        textWriter.Append(DoubleIndent + "<" + name + ">");
                        textWriter.Append(RsbUtilities.EscapeXml(value));
                        textWriter.Append("</" + name + ">\r\n");
                    }
                    else
                    {
                        textWriter.Append(DoubleIndent + "<" + name + " m:null=\"true\"/>\r\n");
                    }
                }
            }

            textWriter.Append(IndentString + "</element>\r\n");
        }

        /// <summary>
        /// Closes the open feed element.
        /// </summary>
        protected internal void WriteFeedFooter()
        {
            textWriter.Append("</" + feedTitle + ">");
        }

        protected internal void SetStatusCode(int status)
        {
            IFileAccessor accessor = ContextFactory.CreateWrapper() as IFileAccessor;
            if (accessor != null)
            {
                if (accessor.CreateResponse().GetStatusCode() < 400)
                    accessor.CreateResponse().SetStatusCode2(status);
            }
        }
    }
}
