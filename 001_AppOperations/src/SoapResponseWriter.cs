using System;
using System.Data.RSSBus;

namespace App.Operations
{
	/// <summary>
	/// This class is responsible for generating XML for the response.
	/// </summary>
	internal sealed class SoapResponseWriter : FeedWriterBase, IFeedWriter
	{
		/// <summary>
		/// SOAP envelope namespace.
		/// </summary>
		internal static string SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		/// <summary>
		/// Holds the result set.
		/// </summary>
		private ObjectList items = new ObjectList();

		/// <summary>
		/// Character stream containing the raw XML.
		/// </summary>
		private OutputBuilder output = new OutputBuilder();

		/// <summary>
		/// Holds the exception.
		/// </summary>
		private RSBException error = null;

		private AttributeWriter attributeWriter = new AttributeWriter();

		private AttributeCollection attributeCollection = new AttributeCollection();

		#region XML generation.

		/// <summary>
		/// Opens an element in the target namespace.
		/// </summary>
		/// <param name="name">The name of the element.</param>
		private void WriteStartElement(string name)
		{
			output.sj('<').sj(name).sj(" xmlns='").sj(WsdlBuilder.TargetNamespace).sj("'>");
		}

		/// <summary>
		/// Writes the XML declaration and opens the SOAP envelope and body.
		/// </summary>
		/// <param name="context">The current request.</param>
		private void WriteEnvelopeStart(RequestContext context)
		{			
			output.sj("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			output.sj("<soap:Envelope xmlns:soap='").sj(SoapEnvelopeNamespace).sj("'>").sj("<soap:Body>");
		}

		/// <summary>
		/// Closes an element.
		/// </summary>
		/// <param name="name">The name of the element.</param>
		private void WriteEndElement(string name)
		{
			output.sj("</").sj(name).sj(">");
		}

		/// <summary>
		/// Closes the SOAP body and envelope.
		/// </summary>
		private void WriteEnvelopeEnd()
		{
			output.sj("</soap:Body></soap:Envelope>");
		}

		#endregion

		#region Serialization.
		/// <summary>
		/// Adds an item to the result set.
		/// </summary>
		/// <param name="context">The current request.</param>
		/// <param name="item">The item to add.</param>
		public void AddItem(RequestContext context, Feed item)
		{
			// Always copy the item for SOAP.
			Feed copy = Feed.sr(item, false);			
			items.Add(copy);
		}

		/// <summary>
		/// Writes the SOAP response (the results or a fault) to the request.
		/// </summary>
		/// <param name="context">The current request.</param>
		public void WriteResponse(RequestContext context)
		{
			this.WriteEnvelopeStart(context);

			bool succeeded = error == null;
			if (succeeded)
			{
				// Output the results.
				string responseName = WsdlBuilder.GetServiceName() + "Response";
				this.WriteStartElement(responseName);
				for (int index = 0; index < items.ItemCount(); index++)
				{
					Feed item = (Feed)items.ItemAt(index);
					this.WriteItem(item);
				}
				this.WriteEndElement(responseName);
			}
			else
			{
				this.WriteFault();
			}
			
			// Close the envelope.
			this.WriteEnvelopeEnd();
			
			this.WriteToStream(context);
		}

		/// <summary>
		/// Writes the generated XML to the response stream.
		/// </summary>
		/// <param name="context">The current request.</param>
		private void WriteToStream(RequestContext context)
		{
			try
			{
				byte[] bytes = ByteConverter.su(output.ng());				
				StreamAdapter stream = context.asy;
				if (stream != null)
				{
					stream.Write(bytes);
					stream.Flush();
				}
			}
			catch(System.Exception ex)
			{
				throw new RSBException("mirorel:soap_repsonse", "Unable to write SOAP to the response." +
					"The write failed because of the following error." + ExceptionFormatter.sM(ex));
			}
		}

		#endregion

		#region Deserialization.

		/// <summary>
		/// An error occurred.
		/// </summary>
		/// <param name="context">The current request.</param>
		/// <param name="error">The error to report.</param>
		public void SetError(RequestContext context, RSBException error)
		{
			this.error = error;
		}
		
		/// <summary>
		/// Generates the RSSBus XML for a single hash.
		/// </summary>
		/// <param name="item">The hash to convert to XML.</param>
		private void WriteItem(Feed item)
		{			
			output.sj("<Item>");
			 		
			ObjectList names = item.so("*");
				
			if (names.ItemCount() > 0) // Sort the attribute names.
				names.Sort();
				
			for (int index = 0; index < names.ItemCount(); index++)
			{
				output.sj("<Attr>" ).sj("<Name");
										
				string name = (string)names.ItemAt(index);

				// Get out the prefix, if present.
				int colon = name.IndexOf(':');

					
				if (colon > 0)
				{	
					string prefix = name.Substring(0, colon);

					// Try to look up the namespace if any.
					string uri = item.ss(prefix);
					
					// If not defined in the row, then use the default.
					if (uri == null)
						uri = "http://backend.userland.com/rss2";

					output.sj(" xmlns:").sj(prefix).sj("='").sj(uri).sj("'");

				}
				
				output.sj(">" ).sj(name ).sj("</Name>");
									
				for (int valueIndex = 1; valueIndex <= item.sM(name ); valueIndex++)
				{												
					string value = item.sX(name, valueIndex );

					value = WebHelpers.XmlEncode(value);					
					output.sj("<Value>").sj(value ).sj("</Value>");
				}

				output.sj("</Attr>");
			}
			output.sj("</Item>");
		}

		/// <summary>
		/// Writes the stored error as a SOAP fault.
		/// </summary>
		private void WriteFault()
		{			
			// Send a SOAP Fault.			
			string message = error.ToString();
			output.sj("<soap:Fault>" ).sj("<faultcode>soap:Server</faultcode>" ).sj("") .sj(WebHelpers.XmlEncode(message)).sj("" ).sj("</soap:Fault>");
		}
		#endregion

		#region Unused..
		
		/// <summary>
		/// SOAP does not need this.
		/// </summary>
		public void Finish(RequestContext context)
		{}

		#endregion
	}
}
