/*
 * Writes nodes of one chosen kind to an XML writer. Exec gets the writer from HandleRegistry:
 * either the registered writer named by the handle input, or a new one opened from the uri input.
 * It maps the type input to one of HandleRegistry's write codes and gathers the numbered name,
 * value and namespace inputs into three lists. It then passes them to HandleRegistry.WriteNodes,
 * which pairs the lists by position.
 */
using System;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.XmlOps {
    public class Put : RSBOperation {
        /// <summary>
        /// Returns the operation's description as markup that lists its inputs, the allowed type
        /// values and its output.
        /// </summary>
        public string Info() {
            return "<rsb:info desc='Puts values to an XML document. '> " +
            "<input name='uri' desc='An XML file URI. ' />" +
            "<input name='handle' desc='The handle of the specified XML reader.' />" +
            "<input name='type' desc='The input type.' values='ELEMENT,ENDELEMENT,ATTRIBUTE,STRING,CDATA,COMMENT,RAW' default='ELEMENT'/>" +
            "<input name='name#' desc='The name of ELEMENT or ATTRIBUTE.'/>" +
            "<input name='value#' desc='The value of ELEMENT or ATTRIBUTE.  Or, the value of the CDATA, COMMENT or RAW type.  A value of ELEMENT means a simple XML element with no attributes and the specified value between the opening and closing tags.'/>" +
            "<input name='namespace#' desc='The namespace of ELEMENT or ATTRIBUTE.'/>" +
            "<output name='edi:warning#' desc='The warnings of the specified XML writer.' />" +
            "</rsb:info>";
        }
        public void Exec(RSBContext context) {
            XmlWriterHandle writer = HandleRegistry.GetWriter(context, context.GetInput("handle"));
            try {
                object typeObj = context.GetInput("type");
                int type = -1;
                // string.Equals is exact and case-sensitive, so only the seven uppercase names
                // listed in Info are accepted; anything else, such as "element", reaches the
                // BusException below.
                if ("ELEMENT".Equals(typeObj)) {
                    type = HandleRegistry.WriteElement;
                } else if ("ENDELEMENT".Equals(typeObj)) {
                    type = HandleRegistry.WriteEndElement;
                } else if ("ATTRIBUTE".Equals(typeObj)) {
                    type = HandleRegistry.WriteAttribute;
                } else if ("STRING".Equals(typeObj as string)) {
                    type = HandleRegistry.WriteString;
                } else if ("CDATA".Equals(typeObj as string)) {
                    type = HandleRegistry.WriteCData;
                } else if ("COMMENT".Equals(typeObj as string)) {
                    type = HandleRegistry.WriteComment;
                } else if ("RAW".Equals(typeObj)) {
                    type = HandleRegistry.WriteRaw;
                } else {
                    throw new BusException("Unknown input type.");
                }
                
                // The lists keep input order, so name n, value n and namespace n line up; with
                // names [a, b] and the single value x, WriteNodes writes a with x and writes b
                // with no value.
                object names = new TypedList<string>();
                int nameNum = context.GetInputCount("name");
                for (int n = 0; n < nameNum; n++) {
                    ((TypedList<string>)names).Add(context.GetInput("name", n));
                }
                object values = new TypedList<string>();
                int valueNum = context.GetInputCount("value");
                for (int n = 0; n < valueNum; n++) {
                    ((TypedList<string>)values).Add(context.GetInput("value", n));
                }
                object namespaces = new TypedList<string>();
                int namespaceNum = context.GetInputCount("namespace");
                for (int n = 0; n < namespaceNum; n++) {
                    ((TypedList<string>)namespaces).Add(context.GetInput("namespace", n));
                }
                HandleRegistry.WriteNodes(writer, type, (TypedList<string>)names, (TypedList<string>)values, (TypedList<string>)namespaces);
            } finally {
                // This closes the writer only when no handle was given, which means a writer
                // opened from uri for this one call is closed even after an exception, while a
                // registered writer stays open until CloseHandle.
                if (writer != null && FileUtils.IsNullOrEmpty(context.GetInput("handle"))) {
                    writer.CloseConnection();
                }
            }
        }

        internal static int ReadBlock<T0>(T0 stream, byte[] buffer, int offset, int count, int key1, int key2) where T0 : System.IO.Stream
        {
            return stream.Read(buffer, offset, count);
        }
    }
}
