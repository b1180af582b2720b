/*
 * Writes a WSDL 1.1 description of one document/literal SOAP operation named after the requested
 * script. BuildWsdl appends the sections in WSDL order into one OutputBuffer: definitions, types,
 * messages, portType, binding and service. The Write helpers derive their names from the service
 * name (NamePortType, NameBinding, NameService, NamePort) so the sections refer to each other. The
 * request element lists the script's input columns, and the response wraps a list of items built
 * from name and value attributes.
 */
using System;

using MelmeTro;
using MelmeTro.BeldeVio;

namespace shared30l
{
	sealed class WsdlGenerator {
        static internal string RequestMessageName = "soapReq";
		static internal string ResponseMessageName = "soapResp";
		static internal string SoapTransportUri = "http://schemas.xmlsoap.org/soap/http";
		static internal string SoapWsdlNamespace = "http://schemas.xmlsoap.org/wsdl/soap/";
		static internal string TargetPrefix = "tns";
		static internal string WsdlNamespace = "http://schemas.xmlsoap.org/wsdl/";
		static internal string XmlSchemaNamespace = "http://www.w3.org/2001/XMLSchema";

		static internal string TargetNamespace    = RssRequestProcessor.AnonymousUser;

		/// <summary>
		/// Takes the service name from the current request's default attribute: the path is
		/// resolved to an item name, and when a dot follows its first character, the name, 0 and
		/// the dot position are passed to AttributeNameMatcher.o. Without a request context, or if
		/// any step throws, the name is RSBCall.
		/// </summary>
		static internal string GetServiceName()
		{
			if (RequestContextFactory.CreateRequestContext() != null)
			{
				IAttributeSet attributes = RequestContextFactory.CreateRequestContext().MW();
				try
				{
                    UriInfo serverUtil = new UriInfo(attributes.GetDefault());

                    string s = WebUtils.ResolveItemName(serverUtil.PathAndQuery());
                    int idx = s.IndexOf('.');
                    if (idx > 0)
                        s = AttributeNameMatcher.o(s, 0, idx);

                    return s;
				}
				catch(Exception)
				{
				}
			}

			return "RSBCall";
		}

        public string BuildWsdl(OperationDocument serverMeta, ItemAttributes qp)
		{
			string root = this.GetRootUrl();
			string targetNameSpace = WsdlGenerator.TargetNamespace;
			string serviceName = WsdlGenerator.GetServiceName();
			string RSBCallRequest = serviceName;
			string RSBCallResponse = serviceName + "Response";

			// output the WSDL response
            	OutputBuffer resp = new OutputBuffer();

			resp.     nq("<definitions name='MelmeTro' ")
				    .nq("targetNamespace='").nq(targetNameSpace).nq("' ")
				    .nq("xmlns:").nq(WsdlGenerator.TargetPrefix).nq("='").nq(targetNameSpace).nq("' ")
				    .nq("xmlns:").nq(WsdlGenerator.SoapWsdlNamespace).nq("='").nq(WsdlGenerator.SoapWsdlNamespace).nq("' ")
				    .nq("xmlns:").nq(WsdlGenerator.WsdlNamespace).nq("='").nq(WsdlGenerator.WsdlNamespace).nq("'>\r\n");

			resp.nq("<types>\r\n");
			// The request element's columns come from serverMeta.cnx, and WriteSchema may filter
			// them by the column sets in qp.
			this.WriteSchema(resp, RSBCallRequest, RSBCallResponse, serverMeta.cnx, qp);
			resp.nq("</types>\r\n");

			// The messages soapReq and soapResp point at the request and response elements through
			// the tns prefix, and WritePortType refers to the messages by the same names.
			this.WriteMessage(resp, WsdlGenerator.RequestMessageName, WsdlGenerator.TargetPrefix + ":" + RSBCallRequest);
			this.WriteMessage(resp, WsdlGenerator.ResponseMessageName, WsdlGenerator.TargetPrefix + ":" + RSBCallResponse);
			this.WritePortType(resp, serviceName, WsdlGenerator.RequestMessageName, WsdlGenerator.ResponseMessageName);
			this.WriteBinding(resp, serviceName);
			this.WriteService(resp, serviceName, serverMeta.coc, root + "?@soap");

			resp.    nq("</definitions>");
			return resp.h();
		}

		private string GetRootUrl()
		{
            string root = WebUtils.GetSiteUrl();
			return root;
		}

		/// <summary>
		/// The query attributes count as having column sets when qp.ListNames("*").nU() is greater
		/// than 1.
		/// </summary>
		private bool HasColumnSets(ItemAttributes qp)
		{
			bool hasColumnSets = qp.ListNames("*").nU() > 1;
			return hasColumnSets;
		}

		/// <summary>
		/// Binds the port type to SOAP over HTTP with document style and literal bodies; soapAction
		/// is TargetNamespace, then #, then the operation name.
		/// </summary>
		private void WriteBinding(OutputBuffer resp, string name)
		{
			// add the binding to the WSDL
			resp.nq("<binding name='").nq(name).nq("Binding' ")
				.nq("type='").nq(WsdlGenerator.TargetPrefix).nq(':').nq(name).nq("PortType'>\r\n")
				.nq("<soap:binding transport='").nq(WsdlGenerator.SoapTransportUri).nq("'/>\r\n")
				.nq("<operation name='").nq(name).nq("'>\r\n")
				.nq("<soap:operation style='document' soapAction='").nq(WsdlGenerator.TargetNamespace).nq('#').nq(name).nq("'/>\r\n")
				.nq("<input>").nq("<soap:body use='literal'/>").nq("</input>\r\n")
				.nq("<output>").nq("<soap:body use='literal'/>").nq("</output>\r\n")
				.nq("</operation>\r\n")
				.nq("</binding>\r\n");
		}

		// output a message
		private void WriteMessage(OutputBuffer resp, string request, string ele)
		{
			// Each message has a single part named parameters that points at a schema element, as
			// document/literal style expects.
			resp.nq("<message name='").nq(request).nq("'>\r\n")
				.nq("<part name='parameters' element='").nq(ele).nq("'/>\r\n")
				.nq("</message>\r\n");
		}

		// add method
		private void WritePortType(OutputBuffer resp, string name, string request, string response)
		{
			// Declares one operation whose input and output use the tns-prefixed message names
			// passed in.
			resp   .nq("<portType name='").nq(name).nq("PortType'>\r\n")
			     .nq("<operation name='").nq(name).nq("'>\r\n")
			       .nq("<input message='").nq(WsdlGenerator.TargetPrefix).nq(':').nq(request).nq("'/>\r\n")
				 .nq("<output message='").nq(WsdlGenerator.TargetPrefix).nq(':').nq(response).nq("'/>\r\n")
				.nq("</operation>\r\n")
				.nq("</portType>\r\n");

		}

		/// <summary>
		/// Writes the shared RSBAttr and RSBItem types, then the request element with one optional
		/// string element per schema column, then the response type and an element of the same
		/// name.
		/// </summary>
		private void WriteSchema(OutputBuffer resp, string request, string response, StringList schemaCols, ItemAttributes protocolQueries)
		{
			bool hasColumnSets = this.HasColumnSets(protocolQueries);

			// output the schema
			resp.nq("<schema targetNamespace='").nq(WsdlGenerator.TargetNamespace).nq("' ")
				.nq("xmlns='").nq(WsdlGenerator.XmlSchemaNamespace).nq("' ")
				.nq("elementFormDefault='qualified'>\r\n")

				// add the MelmeTroAttr
				.nq("<complexType name='RSBAttr'>\r\n")
				.nq("<sequence>\r\n")
				.nq("<element name='Name' type='string' />\r\n")
				.nq("<element name='Value' type='string' minOccurs='0' maxOccurs='unbounded' />\r\n")
				.nq("</sequence>\r\n")
				.nq("</complexType>\r\n")

				// add the MelmeTroItem
				.nq("<complexType name='RSBItem'>\r\n")
				.nq("<sequence>\r\n")
				.nq("<element name='Attr' type='tns:RSBAttr' minOccurs='0' maxOccurs='unbounded' />\r\n")
				.nq("</sequence>\r\n")
				.nq("</complexType>\r\n")

				// RSBCallQuery
				.nq("<element name='")   .nq(request)   .nq("'>\r\n")
					.nq("<complexType><sequence>\r\n");

			// When column sets are present, a column is written only if protocolQueries has at
			// least one attribute of that name, and a CountAttr failure counts as zero; without
			// column sets, every column is written.
			for(int i = 0; i < schemaCols.nU(); i++)
			{
				ProviderOptions c = (ProviderOptions)schemaCols.N(i);
				string colName = c.Realm;
				int set = 0;
				try
				{
					set = protocolQueries.CountAttr(colName);
				}
				catch(Exception)
				{
				}

				if(hasColumnSets && (set <= 0))
					continue;

				string maxOccurs = "1";
				// A column whose name has # after its first character loses its last character and
				// may repeat, so tag# becomes tag with maxOccurs unbounded; other columns occur at
				// most once.
				if(colName.IndexOf('#') > 0)
				{
					colName = colName.Substring(0, colName.Length - 1);
					maxOccurs = "unbounded";
				}

				resp.nq("<element name='").nq(colName).nq("' type='string' minOccurs='0' maxOccurs='").nq(maxOccurs).nq("' />\r\n");
			}

			// MelmeTroQuery
			resp  .nq("</sequence></complexType>\r\n")

				.nq("</element>\r\n")

				// MelmeTroResponse
				.nq("<complexType name='").nq(response).nq("'><sequence>\r\n")
				.nq("<element name='Item' type='tns:RSBItem' minOccurs='0' maxOccurs='unbounded'/>")
				.nq("</sequence></complexType>\r\n")
				.nq("<element name='").nq(response).nq("' type='tns:").nq(response).nq("' />\r\n")
			 .nq("</schema>\r\n");
		}

		// output the service
		private void WriteService(OutputBuffer resp, string name, string svcDesc, string url)
		{
			// The documentation element carries svcDesc as given, and the port address is the url
			// passed in from BuildWsdl.
			resp.nq("<service name='").nq(name).nq("Service'>\r\n")
			  .nq("<documentation>").nq(svcDesc).nq("</documentation>\r\n")
			  .nq("<port name='").nq(name).nq("Port' binding='").nq(WsdlGenerator.TargetPrefix).nq(':').nq(name).nq("Binding'>\r\n")
			  .nq("<soap:address location='").nq(url).nq("'/>\r\n")
				.nq("</port>\r\n")
				.nq("</service>\r\n");
		}
	}
}
