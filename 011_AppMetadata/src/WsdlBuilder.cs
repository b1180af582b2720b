/*
 * Produces a WSDL document describing one document/literal SOAP operation. GetServiceName supplies
 * the name that every part is built from: the request element, the Response element, the portType,
 * binding, service and port, all linked through the tns prefix. BuildWsdl writes the types, two
 * messages, portType, binding and service into one TextBuilder in that order, with the service
 * address set to the current URL plus ?@soap=. The response schema describes the Item, Attr, Name
 * and Value layout that SoapResponseWriter writes.
 */
namespace App.Metadata
{
    using System;
    using System.Reflection;
    using System.Data.SqlClient;

    using MelmeTro;

    /// <summary>
    /// This class is used to dump wsdl for a specific operation.
    /// </summary>
    internal sealed class WsdlBuilder
    {
        /// <summary>
        /// Takes the file name of the absolute path of the UriInfo built from config.L(). When that
        /// name has a dot after its first character, StringHelper.L is applied with 0 and the dot's
        /// index. When AppContext.Nu() is null, or any step throws, the fixed name RSBCall is
        /// returned, so callers always get a non-null name.
        /// </summary>
        internal static string GetServiceName()
        {
            if (AppContext.Nu() != null)
            {
                ServerConfig config = AppContext.Nu().u();
                try
                {
                    UriInfo url;
                    string name;
                    String serviceName;
                    int dot;
                    url = new UriInfo(config.L());
                    name = WebUtils.GetFileName(url.GetAbsolutePath());
                    dot = name.IndexOf('.');
                    if (dot > 0)
                    {
                        name = StringHelper.L(name, 0, dot);
                    }

                    serviceName = name;
                    return serviceName;
                }
                catch (Exception )
                {
                }
            }

            return "RSBCall";
        }

        /// <summary>
        /// Each of these is passed both to WriteMessage and to WritePortType, so a message's name
        /// and the portType's reference to it always agree.
        /// </summary>
        internal static string RequestMessage = "soapReq";
        internal static string ResponseMessage = "soapResp";

        internal static string SoapHttpTransport = "http://schemas.xmlsoap.org/soap/http";
        internal static string SoapBindingNamespace = "http://schemas.xmlsoap.org/wsdl/soap/";
        internal static string TargetPrefix = "tns";
        internal static string WsdlNamespace = "http://schemas.xmlsoap.org/wsdl/";
        internal static string XmlSchemaNamespace = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// Shared with SoapResponseWriter, which puts response elements in this namespace; it is
        /// also the schema target and the prefix of soapAction.
        /// </summary>
        internal static string TargetNamespaceUri = EngineHost.AnonymousNamespace;

        /**
        * Builds the wsdl for an operation from its inputs and the given item.
        * @param operation the operation to describe
        * @param item the item whose attributes decide which inputs are described
        * @return the wsdl document
        */
        public String BuildWsdl(OperationExporter operation, RsbItem item)
        {
            // Both element names derive from one GetServiceName call and are referred to from the
            // messages with the tns prefix.
            String baseUrl = this.GetBaseUrl();
            string targetNamespace = TargetNamespaceUri;
            String serviceName = GetServiceName();
            String requestElement = serviceName;
            String responseElement = serviceName + "Response";
            TextBuilder wsdl = new TextBuilder();
            wsdl
                .uk("<definitions name='MelmeTro' ")
                .uk("targetNamespace='")
                .uk(targetNamespace)
                .uk("' ")
                .uk("")
                .uk(targetNamespace)
                .uk("' ")
                .uk("")
                .uk(SoapBindingNamespace)
                .uk("' ")
                .uk("")
                .uk(WsdlNamespace)
                .uk("'>\r\n");
            wsdl.uk("<types>\r\n");
            // Apart from operation.Title in the service documentation, only operation.Inputs and
            // item shape the document; everything else depends on the service name, the fixed
            // namespaces and the current URL.
            this.WriteTypes(wsdl, requestElement, responseElement, operation.Inputs, item);
            wsdl.uk("</types>\r\n");
            this.WriteMessage(wsdl, RequestMessage, TargetPrefix + ":" + requestElement);
            this.WriteMessage(wsdl, WsdlBuilder.ResponseMessage, TargetPrefix + ":" + responseElement);
            this.WritePortType(wsdl, serviceName, RequestMessage, WsdlBuilder.ResponseMessage);
            this.WriteBinding(wsdl, serviceName);
            this.WriteService(wsdl, serviceName, operation.Title, baseUrl + "?@soap=");
            wsdl.uk("</definitions>");
            string result = wsdl.Nq();
            return result;
        }

        private String GetBaseUrl()
        {
            String url = WebUtils.GetCurrentUrl();
            return url;
        }

        /// <summary>
        /// True when the item has more than one attribute name; WriteTypes then limits the request
        /// schema to the inputs that hold a value on the item.
        /// </summary>
        private bool HasMultipleAttributes(RsbItem item)
        {
            bool result = item.FindNames("*").GetCount() > 1;
            return result;
        }

        /// <summary>
        /// Binds the portType to SOAP over HTTP in document style with literal bodies; soapAction
        /// is the target namespace, '#', and the service name.
        /// </summary>
        private void WriteBinding(TextBuilder builder, String serviceName)
        {
            builder
                .uk("<binding name='")
                .uk(serviceName)
                .uk("Binding' ")
                .uk("type='")
                .uk(TargetPrefix)
                .uk(':')
                .uk(serviceName)
                .uk("PortType'>\r\n")
                .uk("<soap:binding transport='")
                .uk(SoapHttpTransport)
                .uk("'/>\r\n")
                .uk("<operation name='")
                .uk(serviceName)
                .uk("'>\r\n")
                .uk("<soap:operation style='document' soapAction='")
                .uk(TargetNamespaceUri)
                .uk('#')
                .uk(serviceName)
                .uk("'/>\r\n")
                .uk("<input>")
                .uk("<soap:body use='literal'/>")
                .uk("</input>\r\n")
                .uk("<output>")
                .uk("<soap:body use='literal'/>")
                .uk("</output>\r\n")
                .uk("</operation>\r\n")
                .uk("</binding>\r\n");
        }

        private void WriteMessage(TextBuilder builder, String messageName, String element)
        {
            builder
                .uk("<message name='")
                .uk(messageName)
                .uk("'>\r\n")
                .uk("<part name='parameters' element='")
                .uk(element)
                .uk("'/>\r\n")
                .uk("</message>\r\n");
        }

        /// <summary>
        /// The portType is named serviceName plus PortType, the name WriteBinding refers to in its
        /// type attribute.
        /// </summary>
        private void WritePortType(TextBuilder builder, String serviceName, String inputMessage, String outputMessage)
        {
            builder
                .uk("<portType name='")
                .uk(serviceName)
                .uk("PortType'>\r\n")
                .uk("<operation name='")
                .uk(serviceName)
                .uk("'>\r\n")
                .uk("<input message='")
                .uk(TargetPrefix)
                .uk(':')
                .uk(inputMessage)
                .uk("'/>\r\n")
                .uk("<output message='")
                .uk(TargetPrefix)
                .uk(':')
                .uk(outputMessage)
                .uk("'/>\r\n")
                .uk("</operation>\r\n")
                .uk("</portType>\r\n");
        }

        /**
        * Writes the XML schema of the request and response elements.
        * Each input becomes a string element of the request; an input whose
        * name ends in '#' may occur any number of times.
        */
        private void WriteTypes(
            TextBuilder builder,
            String requestElement,
            String responseType,
            ObjectList inputs,
            RsbItem item)
        {
            // With at most one attribute name on the item, every input is described; with more, an
            // input is described only when the item holds at least one value for it.
            bool hasAttributes = this.HasMultipleAttributes(item);
            builder
                .uk("<schema targetNamespace='")
                .uk(TargetNamespaceUri)
                .uk("' ")
                .uk("")
                .uk(XmlSchemaNamespace)
                .uk("' ")
                .uk("elementFormDefault='qualified'>\r\n")
                .uk("<complexType name='RSBAttr'>\r\n")
                .uk("<sequence>\r\n")
                .uk("<element name='Name' type='string' />\r\n")
                .uk("<element name='Value' type='string' minOccurs='0' maxOccurs='unbounded' />\r\n")
                .uk("</sequence>\r\n")
                .uk("</complexType>\r\n")
                .uk("<complexType name='RSBItem'>\r\n")
                .uk("<sequence>\r\n")
                .uk("<element name='Attr' type='tns:RSBAttr' minOccurs='0' maxOccurs='unbounded' />\r\n")
                .uk("</sequence>\r\n")
                .uk("</complexType>\r\n")
                .uk("<element name='")
                .uk(requestElement)
                .uk("'>\r\n")
                .uk("<complexType><sequence>\r\n");

            int i;
            for (i = 0; i < inputs.GetCount(); i++)
            {
                ParameterInfo input = (ParameterInfo)inputs.GetItem(i);
                String name = input.o;
                int count = 0;
                // A failing CountAttrValues leaves count at 0, which drops the input only when
                // hasAttributes is true.
                try
                {
                    count = item.CountAttrValues(name);
                }
                catch (Exception )
                {

                }

                if (!hasAttributes || count > 0)
                {
                    String maxOccurs = "1";
                    // The test accepts a '#' at any position past the first, not only at the end.
                    // Such an input gets maxOccurs unbounded, and every input stays optional
                    // through minOccurs 0.
                    if (name.IndexOf('#') > 0)
                    {
                        name = StringHelper.L(name, 0, name.Length - 1);
                        maxOccurs = "unbounded";
                    }

                    builder
                        .uk("<element name='")
                        .uk(name)
                        .uk("' type='string' minOccurs='0' maxOccurs='")
                        .uk(maxOccurs)
                        .uk("' />\r\n");
                }
            }

            // The response type and its element share one name and hold any number of Item
            // elements of type RSBItem, the same Attr, Name and Value nesting that
            // SoapResponseWriter.WriteItem writes.
            builder
                .uk("</sequence></complexType>\r\n")
                .uk("</element>\r\n")
                .uk("<complexType name='")
                .uk(responseType)
                .uk("'><sequence>\r\n")
                .uk("<element name='Item' type='tns:RSBItem' minOccurs='0' maxOccurs='unbounded'/>")
                .uk("</sequence></complexType>\r\n")
                .uk("<element name='")
                .uk(responseType)
                .uk("' type='tns:")
                .uk(responseType)
                .uk("' />\r\n")
                .uk("</schema>\r\n");
        }

        /// <summary>
        /// The service is named serviceName plus Service, and its single port, serviceName plus
        /// Port, uses the binding that WriteBinding declares.
        /// </summary>
        private void WriteService(TextBuilder builder, String serviceName, String documentation, String location)
        {
            builder
                .uk("<service name='")
                .uk(serviceName)
                .uk("Service'>\r\n")
                .uk("<documentation>")
                .uk(documentation)
                .uk("</documentation>\r\n")
                .uk("<port name='")
                .uk(serviceName)
                .uk("Port' binding='")
                .uk(TargetPrefix)
                .uk(':')
                .uk(serviceName)
                .uk("Binding'>\r\n")
                .uk("<soap:address location='")
                .uk(location)
                .uk("'/>\r\n")
                .uk("</port>\r\n")
                .uk("</service>\r\n");
        }
    }
}
