using System;

namespace App.Operations
{
	/// <summary>
	/// This class is responsible for auto-generating the WSDL 
	/// information for the SOAP binding.
	/// </summary>
	internal sealed class WsdlBuilder
	{
		#region Static fields.
		/// <summary>
		/// Name of the request message.
		/// </summary>
		internal static string RequestMessageName = "soapReq";
		
		/// <summary>
		/// Name of the response message.
		/// </summary>
		internal static string ResponseMessageName = "soapResp";
		
		/// <summary>
		/// The URI of the SOAP HTTP transport.
		/// </summary>
		internal static string SoapHttpTransport = "http://schemas.xmlsoap.org/soap/http";
		
		/// <summary>
		/// The WSDL SOAP binding namespace to use. 
		/// </summary>
		internal static string WsdlSoapNamespace = "http://schemas.xmlsoap.org/wsdl/soap/";
		
		/// <summary>
		/// Prefix that denotes the target namespace where the SOAP binding definitions are located.
		/// </summary>
		internal static string TargetPrefix = "tns";
		
		/// <summary>
		/// WSDL grammar.
		/// </summary>
		internal static string WsdlNamespace = "http://schemas.xmlsoap.org/wsdl/";
		
		/// <summary>
		/// XML schema namespace.
		/// </summary>
		internal static string XmlSchemaNamespace = "http://www.w3.org/2001/XMLSchema";
		
		/// <summary>
		/// The target namespace is better described as the scope of the definitions that 
		/// follow. All definitions within the boundary of the WSDL document that allows or 
		/// requires a symbolic reference to another definition needs to have the target 
		/// namespace string inferred.
		/// </summary>
		internal static string TargetNamespace = Constants.atf;

		#endregion

		/// <summary>
		/// Gets the service name from the address of the current host,
		/// or MIRORELCall if it cannot be determined.
		/// </summary>
		/// <returns>The service name.</returns>
		internal static string GetServiceName()
		{
			string name;
			if (HostRegistry.ns() != null)
			{
				ServerInfo server = HostRegistry.ns().s();
				try
				{
					UriComponents uri = new UriComponents(server.M());
					name = WebHelpers.GetFileName(uri.sM());
					int dot = name.IndexOf('.');
					if (dot > 0)
						name = name.Substring(0, dot);
					return name;
				}
				catch(System.Exception)
				{
				}
			}
			name = "MIRORELCall";
			return name;
		}
		
		/// <summary>
		/// Generates a single WSDL file given the endpoint in.
		/// </summary>
		/// <param name="service">The service the WSDL is generated for.</param>
		/// <param name="item">The hash of parameters parsed from the URL.</param>
		/// <returns>A properly formed WSDL file in the form of a string.</returns>
		public string BuildWsdl(OperationService service, Feed item)
		{
			string location;			

			// Get the location of the service.
			location = this.GetServiceLocation();
			
			string targetNamespace = TargetNamespace;
		
			string serviceName = WsdlBuilder.GetServiceName();  
			string requestName = serviceName;
			string responseName = serviceName + "Response";
			
			OutputBuilder builder = new OutputBuilder();
			
			// Start.
			builder.sj("<definitions name='RSSBus' ")
			.sj("targetNamespace='").sj(targetNamespace).sj("' ")
			.sj("").sj(targetNamespace).sj("' ")
			.sj("").sj(WsdlSoapNamespace).sj("' ")
			.sj("").sj(WsdlNamespace).sj("'>\r\n");

			// Generate local schemas.
			builder.sj("<types>\r\n");
		
			this.WriteTypes(builder, requestName, responseName, service.inputs, item);
        
			builder.sj("</types>\r\n");
		
			// Input/Output messages.
			this.WriteMessage(builder, RequestMessageName, TargetPrefix + ":" + requestName);
			this.WriteMessage(builder, ResponseMessageName, TargetPrefix + ":" + responseName);
			
			this.WritePortType(builder, serviceName, RequestMessageName, ResponseMessageName);
			this.WriteBinding(builder, serviceName);
			this.WriteService(builder, serviceName, service.Title,
				location + "?@soap=");

			builder.sj("</definitions>");
			string wsdl = builder.ng();
			return wsdl;
		}		
		/// <summary>
		/// Gets the location of the service.
		/// </summary>
		/// <returns>The URL of the current server.</returns>
		private string GetServiceLocation()
		{
			string location = WebHelpers.GetCurrentServerUrl();
			return location;
		}

		/// <summary>
		/// Whether the hash has more than one attribute.
		/// </summary>
		/// <param name="item">The hash to check.</param>
		/// <returns>True if there is more than one attribute.</returns>
		private bool HasMultipleAttributes(Feed item)
		{
			bool multiple = item.so("*").ItemCount() > 1;
			return multiple;
		}

		/// <summary>
		/// Creates the SOAP binding.
		/// </summary>
		/// <param name="output">The WSDL being built.</param>
		/// <param name="name">The service name.</param>
		private void WriteBinding(OutputBuilder output, string name)
		{
			output.sj("<binding name='")
			.sj(name ).sj("Binding' ")
			.sj("type='").sj(TargetPrefix ).sj(':' ).sj(name ).sj("PortType'>\r\n")
			.sj("<soap:binding transport='" ).sj(SoapHttpTransport ).sj("'/>\r\n")
			.sj("<operation name='" ).sj(name ).sj("'>\r\n")
			.sj("<soap:operation style='document' soapAction='").sj(TargetNamespace ).sj('#' ).sj(name ).sj("'/>\r\n")
			.sj("<input>" ).sj("<soap:body use='literal'/>" ).sj("</input>\r\n")
			.sj("<output>" ).sj("<soap:body use='literal'/>" ).sj("</output>\r\n")
			.sj("</operation>\r\n")
			.sj("</binding>\r\n");				
		}

		/// <summary>
		/// Generate a single message. 
		/// </summary>
		/// <param name="output">The WSDL being built.</param>
		/// <param name="messageName">The name of the message.</param>
		/// <param name="elementName">The element of the message part.</param>
		private void WriteMessage(OutputBuilder output, string messageName, string elementName)
		{
			output.sj("<message name='" ).sj(messageName ).sj("'>\r\n")
			.sj("<part name='parameters' element='").sj(elementName ).sj("'/>\r\n")
			.sj("</message>\r\n");			
		}

		/// <summary>
		/// Creates the middle of the definition.
		/// </summary>
		/// <param name="output">The WSDL being built.</param>
		/// <param name="name">The service name.</param>
		/// <param name="inputMessage">The input message name.</param>
		/// <param name="outputMessage">The output message name.</param>
		private void WritePortType(OutputBuilder output, string name, string inputMessage, string outputMessage)
		{
			output.sj("<portType name='").sj(name ).sj("PortType'>\r\n")
			.sj("<operation name='").sj(name ).sj("'>\r\n")
			.sj("<input message='").sj(TargetPrefix ).sj(':' ).sj(inputMessage ).sj("'/>\r\n")
			.sj("<output message='").sj(TargetPrefix ).sj(':' ).sj(outputMessage ).sj("'/>\r\n")
			.sj("</operation>\r\n")
			.sj("</portType>\r\n");			
		}

		/// <summary>
		/// Writes the schema of the request and response elements.
		/// </summary>
		/// <param name="output">The WSDL being built.</param>
		/// <param name="requestName">The request element name.</param>
		/// <param name="responseName">The response element name.</param>
		/// <param name="inputs">The inputs of the service.</param>
		/// <param name="item">The hash of parameters parsed from the URL.</param>
		private void WriteTypes(OutputBuilder output, string requestName, string responseName, ObjectList inputs, Feed item)
		{
			bool multiple = this.HasMultipleAttributes(item);
			
			output.sj("<schema targetNamespace='").sj(TargetNamespace ).sj("' ")
			.sj("").sj(XmlSchemaNamespace ).sj("' ")
			.sj("elementFormDefault='qualified'>\r\n")
			.sj("<complexType name='MIRORELAttr'>\r\n")
			.sj("<sequence>\r\n")
			.sj("<element name='Name' type='string' />\r\n")
			.sj("<element name='Value' type='string' minOccurs='0' maxOccurs='unbounded' />\r\n")
			.sj("</sequence>\r\n")
			.sj("</complexType>\r\n")

			// item. attributes.
			.sj("<complexType name='RSBItem'>\r\n")
			.sj("<sequence>\r\n")
			.sj("<element name='Attr' type='tns:MIRORELAttr' minOccurs='0' maxOccurs='unbounded' />\r\n")
			.sj("</sequence>\r\n")
			.sj("</complexType>\r\n")
			
			//  MIRORELCall.
			.sj("<element name='" ).sj(requestName ).sj("'>\r\n")
			.sj("<complexType><sequence>\r\n");
			
			// Generate data schemas.
			// All attributes are typed as string.
			for (int index = 0; index < inputs.ItemCount(); index++)
			{	
				OperationAttribute attribute = (OperationAttribute)inputs.ItemAt(index);
				string name = attribute.t;
				int count = 0;
				try
				{
					count = item.sM(name);
				}
				catch(System.Exception) 
				{}
				
				if (!multiple || count > 0) // Don't show unaddressed attributes.
				{					
					string maxOccurs = "1";				  
					if (name.IndexOf('#' ) > 0)
					{	// Multiple valued attribute.
						name = name.Substring(0, name.Length - 1 );
						maxOccurs = "unbounded";
					}
					output.sj("<element name='")
					.sj(name ).sj("' type='string' minOccurs='0' maxOccurs='" ).sj(maxOccurs ).sj("' />\r\n" );						
				}
			}									
				
			output.sj("</sequence></complexType>\r\n")
			.sj("</element>\r\n")

			// MIRORELCallResponse.
			.sj("<complexType name='").sj(responseName ).sj("'><sequence>\r\n")
			.sj("<element name='Item' type='tns:RSBItem' minOccurs='0' maxOccurs='unbounded'/>" )
			.sj("</sequence></complexType>\r\n")
			.sj("<element name='" ).sj(responseName ).sj("' type='tns:" ).sj(responseName ).sj("' />\r\n")
			
			// End.
			.sj("</schema>\r\n");
		}

		/// <summary>
		/// Finally.
		/// </summary>
		/// <param name="output">The WSDL being built.</param>
		/// <param name="name">The service name.</param>
		/// <param name="title">The documentation of the service.</param>
		/// <param name="location">The address of the service.</param>
		private void WriteService(OutputBuilder output, string name, string title, string location)
		{
			output.sj("<service name='").sj(name ).sj("Service'>\r\n")
			.sj("<documentation>" ).sj(title ).sj("</documentation>\r\n")
			.sj("<port name='" ).sj(name ).sj("Port' binding='" ).sj(TargetPrefix ).sj(':' ).sj(name ).sj("Binding'>\r\n")
			.sj("<soap:address location='" ).sj(location ).sj("'/>\r\n")
			.sj("</port>\r\n")
			.sj("</service>\r\n");			
		}
	}
}
