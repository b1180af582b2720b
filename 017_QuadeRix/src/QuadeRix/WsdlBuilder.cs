/*
 * Builds a WSDL document as text for one operation exposed over SOAP with document/literal
 * binding. CreateWsdl writes the definitions root, then the types schema built from the
 * operation's inputs and outputs, then the two messages, the portType, the binding and the
 * service, in the order WSDL expects. A single operation name from GetOperationName prefixes every
 * part, so references such as tns:ordersBinding resolve to elements written in the same document.
 * The ChannelInfo decides which schema elements appear when the request carries more than one
 * attribute.
 */
using System;

namespace QuadeRix
{
    /// <summary>
    /// Builds the WSDL document that describes an operation as a SOAP service.
    /// </summary>
    internal sealed class WsdlBuilder
    {
        internal const string RequestMessageName = "soapReq";
        internal const string ResponseMessageName = "soapResp";
        internal const string SoapTransportUri = "http://schemas.xmlsoap.org/soap/http";
        internal const string WsdlSoapNamespace = "http://schemas.xmlsoap.org/wsdl/soap/";
        internal const string TargetPrefix = "tns";
        internal const string WsdlNamespace = "http://schemas.xmlsoap.org/wsdl/";
        internal const string XmlSchemaNamespace = "http://www.w3.org/2001/XMLSchema";
        internal const string RsbNamespace = "http://www.melmetro.com/ns?BeldeVio/v2/anonymous/";

        /// <summary>
        /// Takes the current request's host name, maps it through RsbUtilities.MapVirtualPath and
        /// keeps the text before the first dot, so "orders.example" becomes "orders". With no
        /// wrapper or on any exception, including a null mapped name, the result is "RSBCall".
        /// </summary>
        internal static string GetOperationName()
        {
            if (ContextFactory.CreateWrapper() != null)
            {
                object current = ContextFactory.CreateWrapper().CreateRequest();
                try
                {
                    UriWrapper uri = new UriWrapper((current as IFileInfoReader).GetHostName());
                    string name = RsbUtilities.MapVirtualPath(uri.GetHost()) as string;
                    int index = name.IndexOf('.');
                    // A name with no dot, or one that starts with a dot, is kept whole.
                    if (index > 0)
                    {
                        name = TextCodec.Substring(name, 0, index);
                    }
                    return name;
                }
                catch (Exception)
                {
                }
            }
            return "RSBCall";
        }

        public string CreateWsdl(OperationInfo info, ChannelInfo input)
        {
            string baseUrl = GetBaseUrl();
            string targetNamespace = RsbNamespace;
            string operationName = GetOperationName();
            // The request element uses the operation name and the response type adds "Response",
            // for example "orders" and "ordersResponse".
            string requestElement = operationName;
            string responseType = operationName + "Response";
            TextBuilder sb = new TextBuilder();
            // The tns prefix is bound to the same namespace as the schema targetNamespace, so tns:
            // references in messages and types resolve.
            sb.Append("<definitions name='MelmeTro' ").Append("targetNamespace='").Append(targetNamespace).Append("' ").Append("xmlns:tns='").Append(targetNamespace).Append("' ").Append("xmlns:soap='").Append(WsdlSoapNamespace).Append("' ").Append("xmlns='").Append(WsdlNamespace).Append("'>\r\n");
            sb.Append("<types>\r\n");
            WriteSchema(sb, requestElement, responseType, info.Inputs, info.Outputs, input);
            sb.Append("</types>\r\n");
            WriteMessage(sb, RequestMessageName, "tns:" + requestElement);
            WriteMessage(sb, ResponseMessageName, "tns:" + responseType);
            WritePortType(sb, operationName, RequestMessageName, ResponseMessageName);
            WriteBinding(sb, operationName);
            // The operation title becomes the service documentation, and the endpoint is the
            // server base URL followed by "?@soap=".
            WriteService(sb, operationName, info.Title, baseUrl + "?@soap=");
            sb.Append("</definitions>");
            return sb.ToString();
        }

        private string GetBaseUrl()
        {
            return RsbUtilities.GetServerBaseUrl() as string;
        }

        /// <summary>
        /// True when the input reports more than one attribute name for the "*" pattern;
        /// WriteSchema uses this to turn on filtering.
        /// </summary>
        private bool HasMultipleInputs(ChannelInfo input)
        {
            return input.GetAttrNames("*").CountItems() > 1;
        }

        private void WriteBinding(TextBuilder sb, string operationName)
        {
            sb.Append("<binding name='").Append(operationName).Append("Binding' ").Append("type='").Append(TargetPrefix).Append(':').Append(operationName).Append("PortType'>\r\n").Append("<soap:binding transport='").Append(SoapTransportUri).Append("'/>\r\n").Append("<operation name='").Append(operationName).Append("'>\r\n").Append("<soap:operation style='document' soapAction='").Append(RsbNamespace).Append('#').Append(operationName).Append("'/>\r\n").Append("<input>").Append("<soap:body use='literal'/>").Append("</input>\r\n").Append("<output>").Append("<soap:body use='literal'/>").Append("</output>\r\n").Append("</operation>\r\n").Append("</binding>\r\n");
        }

        private void WriteMessage(TextBuilder sb, string messageName, string element)
        {
            sb.Append("<message name='").Append(messageName).Append("'>\r\n").Append("<part name='parameters' element='").Append(element).Append("'/>\r\n").Append("</message>\r\n");
        }

        private void WritePortType(TextBuilder sb, string operationName, string requestMessage, string responseMessage)
        {
            sb.Append("<portType name='").Append(operationName).Append("PortType'>\r\n").Append("<operation name='").Append(operationName).Append("'>\r\n").Append("<input message='").Append(TargetPrefix).Append(':').Append(requestMessage).Append("'/>\r\n").Append("<output message='").Append(TargetPrefix).Append(':').Append(responseMessage).Append("'/>\r\n").Append("</operation>\r\n").Append("</portType>\r\n");
        }

        private void WriteSchema(TextBuilder sb, string requestElement, string responseType, UntypedList inputs, UntypedList outputs, ChannelInfo input)
        {
            // When filtering is on, WriteElement omits any input or output element whose name has
            // no attributes in the request.
            bool filtered = HasMultipleInputs(input);
            sb.Append("<schema targetNamespace='").Append(RsbNamespace).Append("' ").Append("xmlns='").Append(XmlSchemaNamespace).Append("' ").Append("elementFormDefault='qualified'>\r\n");
            bool genericItems = false;
            // If TextHelper2.Matches reports a match against "*" for any output domain, the
            // response switches to the generic RSBItem and RSBAttr types.
            for (int n = 0; n < outputs.CountItems(); n++)
            {
                ConnectionOptions attr = (ConnectionOptions)outputs.PeekAt(n);
                if (TextHelper2.Matches(attr.domain, "*", 197, 242))
                {
                    genericItems = true;
                }
            }
            if (genericItems)
            {
                // In generic form an item is a list of Attr entries, each holding one Name and
                // zero or more Value elements.
                sb.Append("<complexType name='RSBAttr'>\r\n").Append("<sequence>\r\n").Append("<element name='Name' type='string' />\r\n").Append("<element name='Value' type='string' minOccurs='0' maxOccurs='unbounded' />\r\n").Append("</sequence>\r\n").Append("</complexType>\r\n").Append("<complexType name='RSBItem'>\r\n").Append("<sequence>\r\n").Append("<element name='Attr' type='tns:RSBAttr' minOccurs='0' maxOccurs='unbounded' />\r\n").Append("</sequence>\r\n").Append("</complexType>\r\n");
            }
            else
            {
                // Otherwise a named item type gets one element per output, in output order.
                sb.Append("<complexType name='" + responseType + "Item'>\r\n").Append("<sequence>\r\n");
                for (int n = 0; n < outputs.CountItems(); n++)
                {
                    WriteElement(sb, (ConnectionOptions)outputs.PeekAt(n), input, filtered);
                }
                sb.Append("</sequence>\r\n").Append("</complexType>\r\n");
            }
            // The request element wraps one element per input, filtered the same way as the
            // outputs.
            sb.Append("<element name='").Append(requestElement).Append("'>\r\n").Append("<complexType><sequence>\r\n");
            for (int n = 0; n < inputs.CountItems(); n++)
            {
                WriteElement(sb, (ConnectionOptions)inputs.PeekAt(n), input, filtered);
            }
            sb.Append("</sequence></complexType>\r\n").Append("</element>\r\n").Append("<complexType name='").Append(responseType).Append("'><sequence>\r\n");
            // The response type holds zero or more Item elements of whichever item type was
            // written above.
            if (genericItems)
            {
                sb.Append("<element name='Item' type='tns:RSBItem' minOccurs='0' maxOccurs='unbounded'/>");
            }
            else
            {
                sb.Append("<element name='Item' type='tns:" + responseType + "Item' minOccurs='0' maxOccurs='unbounded'/>");
            }
            sb.Append("</sequence></complexType>\r\n").Append("<element name='").Append(responseType).Append("' type='tns:").Append(responseType).Append("' />\r\n").Append("</schema>\r\n");
        }

        /// <summary>
        /// Writes one schema element for an input or output. Under filtering, an element is skipped
        /// when the request has no attribute of that name.
        /// </summary>
        private void WriteElement(TextBuilder sb, ConnectionOptions attr, ChannelInfo input, bool filtered)
        {
            string name = attr.domain;
            int count = 0;
            try
            {
                // If counting throws, count stays 0, so under filtering the element is dropped.
                count = input.GetAttributeCount(name);
            }
            catch (Exception)
            {
            }
            if (filtered && count <= 0)
            {
                return;
            }
            string maxOccurs = "1";
            // A '#' anywhere after the first character removes the final character and allows
            // repeats, so "tag#" becomes element "tag" with maxOccurs unbounded.
            if (name.IndexOf('#') > 0)
            {
                name = TextCodec.Substring(name, 0, name.Length - 1);
                maxOccurs = "unbounded";
            }
            // Every element is optional (minOccurs 0), whether single or repeating.
            sb.Append(string.Concat(new string[] { "<element name='", name, "' type='", GetTypeName(attr), "' minOccurs='0' maxOccurs='", maxOccurs, "' />\r\n" }));
        }

        private void WriteService(TextBuilder sb, string operationName, string documentation, string location)
        {
            sb.Append("<service name='").Append(operationName).Append("Service'>\r\n").Append("<documentation>").Append(documentation).Append("</documentation>\r\n").Append("<port name='").Append(operationName).Append("Port' binding='").Append(TargetPrefix).Append(':').Append(operationName).Append("Binding'>\r\n").Append("<soap:address location='").Append(location).Append("'/>\r\n").Append("</port>\r\n").Append("</service>\r\n");
        }

        /// <summary>
        /// certificateSubject is used as the schema type name, and the type falls back to "string"
        /// when it is null or empty.
        /// </summary>
        private string GetTypeName(ConnectionOptions attr)
        {
            if (RsbUtilities.IsNullOrEmpty(attr.certificateSubject))
            {
                return "string";
            }
            return attr.certificateSubject;
        }
    }
}
